using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;

using Example;
using Nolics.ORMapper.Base;
using Telerik.Personalization.Data;
using Xunit;

// The tests share DataDirectory, HttpContext.Current and the ORM's default connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs each test on a fresh SQLite file in a folder of its own, with the member "alice"
	/// signed up and nobody signed in.
	/// </summary>
	public abstract class DatabaseTest : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

		protected DatabaseTest()
		{
			Directory.CreateDirectory(folder);
			AppDomain.CurrentDomain.SetData("DataDirectory", folder);
			Host.SignUp("alice");
		}

		public void Dispose()
		{
			HttpContext.Current = null;
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Starts a provider as a host's configuration would.
		/// </summary>
		protected static NolicsProvider Start(string name = "Personalization")
		{
			NolicsProvider provider = new NolicsProvider();
			NameValueCollection config = new NameValueCollection();
			config.Add("connectionStringName", "Personalization");
			config.Add("applicationName", "Tests");
			provider.Initialize(name, config);
			return provider;
		}

		/// <summary>
		/// The rows stored for alice in application "Tests" under the key and module.
		/// </summary>
		protected static int Rows(string keyName, string moduleName)
		{
			return GetPersonalizationQuery.GetResults(moduleName, keyName, "alice", "Tests").Count;
		}

		/// <summary>
		/// The stored variable of application "Tests", or null.
		/// </summary>
		protected static Variable LoadVariable(string name)
		{
			Variable key = new Variable();
			key.Application = "Tests";
			key.Name = name;
			return (Variable)OdbClass.LoadByPrimaryKey(key, DataConnection.DefaultProvider, ObDataCache.Current);
		}
	}
}
