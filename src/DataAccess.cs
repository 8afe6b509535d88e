using System;
using System.Configuration;
using System.Web.Configuration;

using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
	/// <summary>
	/// Thrown when the database needs an upgrade that the code is not trusted to run.
	/// </summary>
	public class DatabaseUpgradeSecurityException : Exception
	{
		public DatabaseUpgradeSecurityException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Opens the database that a provider's configuration names.
	/// </summary>
	public static class NolicsHelper
	{
		/// <summary>
		/// Gets the database of the named connection string and makes it the connection that
		/// queries run on.
		/// </summary>
		/// <param name="connectionStringName">The name of the connection string in the configuration.</param>
		/// <param name="name">The name of the provider that asks for the connection.</param>
		/// <returns>The database of the connection string.</returns>
		public static OdbDataProvider SetConnection(string connectionStringName, string name)
		{
			ConnectionStringSettings settings = WebConfigurationManager.ConnectionStrings[connectionStringName];

			DataConnection.DefaultProvider = new OdbDataProvider(settings.ConnectionString, settings.ProviderName);
			return DataConnection.DefaultProvider;
		}
	}
}
