/*
 * Signs up the member named on the command line, initializes the provider on the "Personalization"
 * connection under application "Example", and signs that member in. It then saves the value under
 * the key, once for module "example" and once application-wide, and prints both read back.
 */
using System;
using System.Collections.Specialized;

using Telerik.Personalization.Data;

namespace Example
{
	/// <summary>
	/// Starts the provider as a host would, and saves and reads a value for a signed-in member.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			// Exit code 2 marks wrong usage; 0 marks success.
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: mono Example.exe USER KEY VALUE");
				return 2;
			}
			string userName = args[0];
			string keyName = args[1];
			string value = args[2];

			Host.SignUp(userName);

			NolicsProvider provider = new NolicsProvider();
			NameValueCollection config = new NameValueCollection();
			config.Add("connectionStringName", "Personalization");
			config.Add("applicationName", "Example");
			provider.Initialize("NolicsPersonalizationProvider", config);

			// The overloads without a user name act for the current user, so sign-in must come
			// before the saves.
			Host.SignIn(userName);

			provider.SaveModuleValue(keyName, "example", value);
			provider.SaveGlobalValue(keyName, value);

			Console.WriteLine("module example, " + keyName + ": " + provider.GetModuleValue<string>(keyName, "example"));
			Console.WriteLine("global, " + keyName + ": " + provider.GetGlobalValue<string>(keyName));
			return 0;
		}
	}
}
