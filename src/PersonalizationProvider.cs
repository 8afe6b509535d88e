using System.Collections.Generic;
using System.Configuration.Provider;

namespace Telerik.Personalization
{
	/// <summary>
	/// Defines the contract that a provider implements to store per-user values, for one module or
	/// application-wide, and that a host loads from its configuration. The overloads without a user
	/// name act for the current user.
	/// </summary>
	public abstract class PersonalizationProvider : ProviderBase
	{
		/// <summary>
		/// Gets the name of the application to store and retrieve personalization information for.
		/// </summary>
		public abstract string ApplicationName { get; }

		#region Global values

		public abstract T GetGlobalValue<T>(string userName, string keyName, T defaultValue);

		public abstract T GetGlobalValue<T>(string keyName, T defaultValue);

		public abstract T GetGlobalValue<T>(string userName, string keyName);

		public abstract T GetGlobalValue<T>(string keyName);

		public abstract IDictionary<string, T> GetGlobalValues<T>(string userName, string[] keyNames);

		public abstract IDictionary<string, T> GetGlobalValues<T>(string[] keyNames);

		public abstract void SaveGlobalValue<T>(string userName, string keyName, T value);

		public abstract void SaveGlobalValue<T>(string keyName, T value);

		public abstract void SaveGlobalValues<T>(string userName, IDictionary<string, T> keyValuePairs);

		public abstract void SaveGlobalValues<T>(IDictionary<string, T> keyValuePairs);

		#endregion

		#region Module values

		public abstract T GetModuleValue<T>(string userName, string keyName, string moduleName, T defaultValue);

		public abstract T GetModuleValue<T>(string keyName, string moduleName, T defaultValue);

		public abstract T GetModuleValue<T>(string userName, string keyName, string moduleName);

		public abstract T GetModuleValue<T>(string keyName, string moduleName);

		public abstract IDictionary<string, T> GetModuleValues<T>(string userName, string moduleName, string[] keyNames);

		public abstract IDictionary<string, T> GetModuleValues<T>(string moduleName, string[] keyNames);

		public abstract void SaveModuleValue<T>(string userName, string keyName, string moduleName, T value);

		public abstract void SaveModuleValue<T>(string keyName, string moduleName, T value);

		public abstract void SaveModuleValues<T>(string userName, string moduleName, IDictionary<string, T> keyValuePairs);

		public abstract void SaveModuleValues<T>(string moduleName, IDictionary<string, T> keyValuePairs);

		#endregion
	}
}
