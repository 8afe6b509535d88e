using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Specialized;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using Nolics.ORMapper.Base;

using Telerik;
using Telerik.DataAccess;
using Telerik.Personalization;
using Telerik.Security;

namespace Telerik.Personalization.Data
{
	/// <summary>
	/// Represents a personalization provider that stores values using Nolics.
	/// </summary>
	public class NolicsProvider : PersonalizationProvider
	{
		/// <summary>
		/// Module name under which application-wide values are stored, so global values share the
		/// same table and key shape as module values. A module really named "global" would read and
		/// write the same rows.
		/// </summary>
		private const string GLOBAL_VALUE = "global";

		/// <summary>
		/// Variable name holding the assembly version that last upgraded the schema. Initialize
		/// compares it against the running assembly to decide whether to upgrade.
		/// </summary>
		private const string ASSEMBLY_VERSION = "assemblyVersion";

		private string _applicationName;
		private OdbDataProvider _odbProvider;

		/// <summary>
		/// Evaluated once per AppDomain when the type is first used. Reads and writes skip the
		/// binary form entirely when the permission is missing and rely on the XML form.
		/// </summary>
		private static readonly bool hasBinarySerializationPermission = HasBinarySerializationPermission();

		/// <summary>
		/// Gets the name of the application to store and retrieve personalization information for. 
		/// </summary>
		/// <value>
		/// The name of the application.
		/// </value>
		public override string ApplicationName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _applicationName;
			}
		}

		/// <summary>
		/// Gets the name of the current user.
		/// </summary>
		/// <value>
		/// The name of the user.
		/// </value>
		private static string CurrentUser
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Anonymous or missing contexts yield an empty name. The public API treats an
				// empty name as "no user", so such calls return the default or save nothing.
				string userName = string.Empty;

				HttpContext context = HttpContext.Current;
				if (context != null
					&& context.User != null
					&& context.User.Identity != null
					&& context.User.Identity.IsAuthenticated)
				{
					userName = context.User.Identity.Name;
				}

				return userName;
			}
		}

		/// <summary>
		/// Initializes the provider.
		/// </summary>
		/// <param name="name">The friendly name of the provider. The default value is NolicsPersonalizationProvider.</param>
		/// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
		public override void Initialize(string name, NameValueCollection config)
		{
			// Locks on the instance so two concurrent Initialize calls cannot both run the version
			// check and the schema upgrade.
			lock (this)
			{
				if (string.IsNullOrEmpty(name))
				{
					name = "NolicsPersonalizationProvider";
				}

				// An empty description is replaced rather than appended, so the collection never
				// holds two description entries.
				if (string.IsNullOrEmpty(config["description"]))
				{
					config.Remove("description");
					config.Add("description", "NolicsPersonalizationProvider");
				}

				_applicationName = ApplicationHelper.GetApplication(config);

				#region Initialize the database connection

                System.Reflection.Assembly currentAssembly = this.GetType().Assembly;

                // Must run before SetConnection and GetVariable, which rely on the mapped types of
                // this assembly being registered.
                DataConnection.Initialize(false, currentAssembly);

				_odbProvider = NolicsHelper.SetConnection(
						config["connectionStringName"],
						name);

				bool requireDbUpgrade = false;

				var currentAssemblyVersion = currentAssembly.GetName().Version;
				
				// Any failure while reading the stored version, such as a missing table on a fresh
				// database or an unparsable version string, is treated as "upgrade needed" rather
				// than as an error.
				try
				{
					string oldAssemblyVersion = GetVariable(ASSEMBLY_VERSION);

					if (string.IsNullOrEmpty(oldAssemblyVersion))
					{
						requireDbUpgrade = true;
					}
					else
					{
						var storedAssemblyVersion = new Version(oldAssemblyVersion);

						// if the stored assembly version is lower
						// than the current assembly version,
						// then an update is required
						if (storedAssemblyVersion < currentAssemblyVersion)
						{
							requireDbUpgrade = true;
						}
					}
				}
				catch
				{
					requireDbUpgrade = true; 
				}

				if (requireDbUpgrade)
				{
					// The upgrade only runs under full trust. In partial trust, Initialize throws
					// instead of continuing against an outdated schema.
					var unrestrictedPermission = new SecurityPermission(PermissionState.Unrestricted);
					if (SecurityManager.IsGranted(unrestrictedPermission))
					{
						_odbProvider.Upgrade();
						// The version is recorded only after Upgrade returns. If Upgrade fails,
						// the next Initialize tries again.
						SetVariable(ASSEMBLY_VERSION, currentAssemblyVersion.ToString());
					}
					else
					{
						throw new DatabaseUpgradeSecurityException("Database needs to be upgraded.");
					}
				}
				#endregion

				// Runs after the database is ready, so a failed upgrade leaves the base provider
				// uninitialized.
				base.Initialize(name, config);

				// These keys are consumed by this provider and removed after base.Initialize has
				// seen them.
				config.Remove("name");
				config.Remove("connectionStringName");
			}
		}

		#region Personalization API

		#region Global values

		/// <summary>
		/// Gets the application-wide value for the specified user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="defaultValue">If the value does not exist, return this value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetGlobalValue<T>(string userName, string keyName, T defaultValue)
		{
			return GetModuleValue<T>(userName, keyName, NolicsProvider.GLOBAL_VALUE, defaultValue);
		}

		/// <summary>
		/// Gets the application-wide value for the current user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="defaultValue">If the value does not exist, return this value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetGlobalValue<T>(string keyName, T defaultValue)
		{
			return GetModuleValue<T>(keyName, NolicsProvider.GLOBAL_VALUE, defaultValue);
		}

		/// <summary>
		/// Gets the application-wide value for the specified user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetGlobalValue<T>(string userName, string keyName)
		{
			return GetGlobalValue<T>(userName, keyName, default(T));
		}

		/// <summary>
		/// Gets the application-wide value for the current user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetGlobalValue<T>(string keyName)
		{
			return GetGlobalValue<T>(keyName, default(T));
		}

		/// <summary>
		/// Gets the multiple application-wide values for the specified user and specified keys.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized values.</param>
		/// <param name="keyNames">List of key names whose values to retrieve.</param>
		/// <returns>
		/// The personalized key value pairs.
		/// </returns>
		public override IDictionary<string, T> GetGlobalValues<T>(string userName, string[] keyNames)
		{
			return GetModuleValues<T>(userName, GLOBAL_VALUE, keyNames);
		}

		/// <summary>
		/// Gets the multiple application-wide values for the current user and specified keys.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyNames">List of key names whose values to retrieve.</param>
		/// <returns>
		/// The personalized key value pairs.
		/// </returns>
		public override IDictionary<string, T> GetGlobalValues<T>(string[] keyNames)
		{
			return GetModuleValues<T>(GLOBAL_VALUE, keyNames);
		}

		/// <summary>
		/// Saves the application-wide value for the specified user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="value">The personalized value to save.</param>
		public override void SaveGlobalValue<T>(string userName, string keyName, T value)
		{
			SaveModuleValue<T>(userName, keyName, GLOBAL_VALUE, value);
		}

		/// <summary>
		/// Saves the application-wide value for the current user and specified key.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="value">The personalized value to save.</param>
		public override void SaveGlobalValue<T>(string keyName, T value)
		{
			SaveModuleValue<T>(keyName, GLOBAL_VALUE, value);
		}

		/// <summary>
		/// Saves the multiple application-wide values for the specified user keys.
		/// </summary>
		/// <typeparam name="T">The type of the personalized values.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized values.</param>
		/// <param name="keyValuePairs">Key value pairs to be saved as personalized values.</param>
		public override void SaveGlobalValues<T>(string userName, IDictionary<string, T> keyValuePairs)
		{
			SaveModuleValues<T>(userName, GLOBAL_VALUE, keyValuePairs);
		}

		/// <summary>
		/// Saves the multiple application-wide values for the current user keys.
		/// </summary>
		/// <typeparam name="T">The type of the personalized values.</typeparam>
		/// <param name="keyValuePairs">Key value pairs to be saved as personalized values.</param>
		public override void SaveGlobalValues<T>(IDictionary<string, T> keyValuePairs)
		{
			SaveModuleValues<T>(GLOBAL_VALUE, keyValuePairs);
		}

		#endregion

		#region Module values

		/// <summary>
		/// Gets the value for the specified user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which the value applies.</param>
		/// <param name="defaultValue">If the value does not exist, return this value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetModuleValue<T>(string userName, string keyName, string moduleName, T defaultValue)
		{
			// Empty key, empty user or an unknown user all return defaultValue without touching
			// the personalization table. The user lookup goes through UserManager.Default on every
			// call.
			if (string.IsNullOrEmpty(keyName))
			{
				return defaultValue;
			}

			if (string.IsNullOrEmpty(userName))
			{
				return defaultValue;
			}

			User user = UserManager.Default.GetUser(userName);
			if (user == null)
			{
				return defaultValue;
			}

			// Get also returns defaultValue when no row exists or neither stored form can be
			// deserialized into T.
			return Get<T>(userName, keyName, moduleName, defaultValue);
		}

		/// <summary>
		/// Gets the value for the current user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which the value applies.</param>
		/// <param name="defaultValue">If the value does not exist, return this value.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetModuleValue<T>(string keyName, string moduleName, T defaultValue)
		{
			return GetModuleValue<T>(CurrentUser, keyName, moduleName, defaultValue);
		}

		/// <summary>
		/// Gets the value for the specified user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which the value applies.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetModuleValue<T>(string userName, string keyName, string moduleName)
		{
			return GetModuleValue<T>(userName, keyName, moduleName, default(T));
		}

		/// <summary>
		/// Gets the value for the current user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which the value applies.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		public override T GetModuleValue<T>(string keyName, string moduleName)
		{
			return GetModuleValue<T>(keyName, moduleName, default(T));
		}

		/// <summary>
		/// Gets the multiple values for the specified user, specified keys and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized values.</param>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <param name="keyNames">List of key names whose values to retrieve.</param>
		/// <returns>
		/// The personalized key value pairs.
		/// </returns>
		public override IDictionary<string, T> GetModuleValues<T>(string userName, string moduleName, string[] keyNames)
		{
			// Always returns a dictionary, never null. It is empty when there are no keys, no user
			// name or an unknown user.
			Dictionary<string, T> result = new Dictionary<string, T>();

			if (keyNames != null && keyNames.Length > 0)
			{
				if (!string.IsNullOrEmpty(userName))
				{
					User user = UserManager.Default.GetUser(userName);
					if (user != null)
					{
						for (int index = 0; index < keyNames.Length; index++)
						{
							string keyName = keyNames[index];

							// A missing or unreadable key yields default(T) rather than being left
							// out. Duplicate names in keyNames make Add throw ArgumentException.
							T value = Get<T>(userName, keyName, moduleName, default(T));
							result.Add(keyName, value);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the multiple values for the current user, specified keys and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <param name="keyNames">List of key names whose values to retrieve.</param>
		/// <returns>
		/// The personalized key value pairs.
		/// </returns>
		public override IDictionary<string, T> GetModuleValues<T>(string moduleName, string[] keyNames)
		{
			return GetModuleValues<T>(CurrentUser, moduleName, keyNames);
		}

		/// <summary>
		/// Saves the value for the specified user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which this value applies.</param>
		/// <param name="value">The personalized value to save.</param>
		public override void SaveModuleValue<T>(string userName, string keyName, string moduleName, T value)
		{
			// Invalid input is ignored silently, matching the read side, so the caller gets no
			// signal that nothing was saved.
			if (string.IsNullOrEmpty(keyName))
			{
				return;
			}

			if (string.IsNullOrEmpty(userName))
			{
				return;
			}

			User user = UserManager.Default.GetUser(userName);
			if (user == null)
			{
				return;
			}

			// Null transaction: Set opens and commits its own transaction for this single value.
			Set<T>(userName, keyName, moduleName, value, null);
		}

		/// <summary>
		/// Saves the value for the current user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which this value applies.</param>
		/// <param name="value">The personalized value to save.</param>
		public override void SaveModuleValue<T>(string keyName, string moduleName, T value)
		{
			SaveModuleValue<T>(CurrentUser, keyName, moduleName, value);
		}

		/// <summary>
		/// Saves the multiple values for the specified user keys and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized values.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized values.</param>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <param name="keyValuePairs">Key value pairs to be saved as personalized values.</param>
		public override void SaveModuleValues<T>(string userName, string moduleName, IDictionary<string, T> keyValuePairs)
		{
			if (keyValuePairs == null || keyValuePairs.Count == 0)
			{
				return;
			}

			if (string.IsNullOrEmpty(userName))
			{
				return;
			}

			User user = UserManager.Default.GetUser(userName);
			if (user == null)
			{
				return;
			}

			// All pairs share one transaction, so they are committed together. If any Set throws,
			// Commit is skipped and disposing the transaction ends it without committing.
			using (Transaction transaction = new Transaction())
			{
				foreach (KeyValuePair<string, T> item in keyValuePairs)
				{
					Set(userName, item.Key, moduleName, item.Value, transaction);
				}

				transaction.Commit();
			}
		}

		/// <summary>
		/// Saves the multiple values for the current user keys and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized values.</typeparam>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <param name="keyValuePairs">Key value pairs to be saved as personalized values.</param>
		public override void SaveModuleValues<T>(string moduleName, IDictionary<string, T> keyValuePairs)
		{
			SaveModuleValues<T>(CurrentUser, moduleName, keyValuePairs);
		}

		#endregion

		#region Storage

		/// <summary>
		/// Saves the value for the specified user, specified key, specified module in the specified transaction.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which this value applies.</param>
		/// <param name="value">The personalized value to save.</param>
		/// <param name="transaction">The transaction in which to save the value.</param>
		private void Set<T>(string userName, string keyName, string moduleName, T value, Transaction transaction)
		{
			// Each value is stored in both forms where possible. Binary is tried first only when
			// the permission allows it. Failures of either serializer are swallowed here and
			// checked together below.
			byte[] binaryValue = null;
			if (hasBinarySerializationPermission)
			{
				try
				{
					binaryValue = BinarySerialize<T>(value);
				}
				catch (SerializationException)
				{
				}
				catch (ArgumentNullException)
				{
					// BinaryFormatter takes no null value; the XML form holds it.
				}
			}

			string xmlValue = null;
			try
			{
				xmlValue = XmlSerialize<T>(value);
			}
			catch (InvalidOperationException)
			{
			}
			catch (NotSupportedException)
			{
				// XmlSerializer takes no dictionary or interface type; the binary form holds it.
			}

			// Only when neither form could be produced does the save fail, and it fails before any
			// database work starts.
			if ((binaryValue == null || binaryValue.Length == 0)
				&& string.IsNullOrEmpty(xmlValue))
			{
				throw new SerializationException();
			}

			// The row is looked up outside the transaction, so two concurrent first saves of the
			// same key can both find no row and both create one. Reads then return whichever row
			// the query lists first.
			PersonalizationValue row = GetRow(userName, keyName, moduleName);

			bool hasOwnTransaction = false;

			try
			{
				if (transaction == null)
				{
					transaction = new Transaction();
					hasOwnTransaction = true;
				}

				if (row == null)
				{
					row = new PersonalizationValue();

					// The row is registered with the transaction before its fields are set. The
					// key fields are assigned once, only on creation.
					transaction.Create(row, _odbProvider);

					row.Application = ApplicationName;
					row.UserName = userName;
					row.KeyName = keyName;
					row.ModuleName = moduleName;
				}
				else
				{
					transaction.Join(row);
				}

				// The binary column always takes the new form, or none, so that Get, which prefers
				// it, never reads an older value. An XML form that could not be produced leaves the
				// stored XML column untouched.
				row.BinaryValue = binaryValue;

				if (!string.IsNullOrEmpty(xmlValue))
				{
					row.XmlValue = xmlValue;
				}

				// With a caller-supplied transaction, committing and disposing stay with the
				// caller.
				if (hasOwnTransaction)
				{
					transaction.Commit();
				}
			}
			finally
			{
				if (hasOwnTransaction)
				{
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets the value for the specified user, specified key and specified module.
		/// </summary>
		/// <typeparam name="T">The type of the personalized value.</typeparam>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <param name="defaultValue">The default value to return if a value does not exist for the specified parameters.</param>
		/// <returns>
		/// The personalized value stored in the data source.
		/// </returns>
		private T Get<T>(string userName, string keyName, string moduleName, T defaultValue)
		{
			PersonalizationValue row = GetRow(userName, keyName, moduleName);
			if (row != null)
			{
				// Binary is preferred when allowed and present. XML is the fallback only when
				// binary deserialization throws SerializationException. A bad cast of the binary
				// result throws InvalidCastException, which is not caught.
				if (hasBinarySerializationPermission
					&& row.BinaryValue != null
					&& row.BinaryValue.Length > 0)
				{
					try
					{
						return BinaryDeserialize<T>(row.BinaryValue);
					}
					catch (SerializationException)
					{
						if (!string.IsNullOrEmpty(row.XmlValue))
						{
							try
							{
								return XmlDeserialize<T>(row.XmlValue);
							}
							catch (InvalidOperationException)
							{
							}
						}
					}
				}
				else
				{
					// Without the permission, the binary column is ignored even if it holds data.
					if (!string.IsNullOrEmpty(row.XmlValue))
					{
						try
						{
							return XmlDeserialize<T>(row.XmlValue);
						}
						catch (InvalidOperationException)
						{
						}
					}
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// Gets a personalization value row for the specified user, specified key and specified module.
		/// </summary>
		/// <param name="userName">The name of the user that will receive the personalized value.</param>
		/// <param name="keyName">Key name of the value.</param>
		/// <param name="moduleName">Module name to which these values apply.</param>
		/// <returns>
		/// The personalization value row
		/// </returns>
		private PersonalizationValue GetRow(string userName, string keyName, string moduleName)
		{
			GetPersonalizationQuery query = new GetPersonalizationQuery();
			query.Application = ApplicationName;
			query.UserName = userName;
			query.KeyName = keyName;
			query.ModuleName = moduleName;

			query.Load();

			// The query can return several rows for one application, user, key and module. Only
			// the first is used.
			if (query.Count > 0)
			{
				return query[0];
			}

			return null;
		}

		/// <summary>
		/// Serializes an object to a byte array.
		/// </summary>
		/// <typeparam name="T">The type of the object to serialize.</typeparam>
		/// <param name="target">The target object to serialize.</param>
		/// <returns>
		/// The serialized object
		/// </returns>
		private static byte[] BinarySerialize<T>(T target)
		{
			byte[] result;

			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter binFormatter = new BinaryFormatter();

				binFormatter.Serialize(stream, target);
				stream.Seek(0, SeekOrigin.Begin);

				// Equivalent to stream.ToArray(). The stream is rewound so the read starts at
				// offset 0.
				result = new byte[stream.Length];
				stream.Read(result, 0, result.Length);
			}

			return result;
		}

		/// <summary>
		/// Deserializes an object from a byte array.
		/// </summary>
		/// <typeparam name="T">The type of the object to deserialize.</typeparam>
		/// <param name="binaryValue">The data containing the object to deserialize.</param>
		/// <returns>
		/// The deserialized object.
		/// </returns>
		private static T BinaryDeserialize<T>(byte[] binaryValue)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Throws NullReferenceException for a null array. Get only calls this with a
				// non-empty array.
				stream.Write(binaryValue,0,binaryValue.Length);
				stream.Seek(0, SeekOrigin.Begin);

				BinaryFormatter binFormatter = new BinaryFormatter();
				return (T)binFormatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Serializes an object to an XML string.
		/// </summary>
		/// <typeparam name="T">The type of the object to serialize.</typeparam>
		/// <param name="target">The target object to serialize.</param>
		/// <returns>
		/// The serialized object.
		/// </returns>
		private static string XmlSerialize<T>(T target)
		{
			StringBuilder buffer = new StringBuilder();

			using (XmlWriter xmlWriter = XmlWriter.Create(buffer))
			{
				if (xmlWriter != null)
				{
					// The serializer uses typeof(T), as deserialization does: a null value is
					// written as nil, and a value of a derived type throws InvalidOperationException,
					// which Set catches.
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
					xmlSerializer.Serialize(xmlWriter, target);
				}
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Deserializes an object from an XML string.
		/// </summary>
		/// <typeparam name="T">The type of the object to deserialize.</typeparam>
		/// <param name="xmlValue">The XML containing the object to deserialize.</param>
		/// <returns>
		/// The deserialized object.
		/// </returns>
		private static T XmlDeserialize<T>(string xmlValue)
		{
			using (StringReader stringReader = new StringReader(xmlValue))
			{
				using (XmlReader xmlReader = XmlReader.Create(stringReader))
				{
					// XmlSerialize writes the XML for T itself.
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
					return (T)xmlSerializer.Deserialize(xmlReader);
				}
			}
		}

		/// <summary>
		/// Determines whether the current code contains binary serialization permission.
		/// </summary>
		/// <returns>
		/// true if the current code has serialization permission; otherwise, false.
		/// </returns>
		private static bool HasBinarySerializationPermission()
		{
			// SerializationFormatter is the permission BinaryFormatter demands.
			return SecurityManager.IsGranted(new SecurityPermission(SecurityPermissionFlag.SerializationFormatter));
		}

		/// <summary>
		/// Gets the variable.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <returns>
		/// The value of the variable
		/// </returns>
		private string GetVariable(string name)
		{
			// The lookup is by primary key built from the application and variable name, through
			// the data cache. A missing variable reads as empty, which Initialize treats as
			// "upgrade needed".
			Variable target = new Variable();
			target.Application = ApplicationName;
			target.Name = name;

			Variable loadedTarget = (Variable)OdbClass.LoadByPrimaryKey(target, _odbProvider, ObDataCache.Current);
			if (loadedTarget == null)
			{
				return string.Empty;
			}

			return loadedTarget.Value;
		}

		/// <summary>
		/// Sets the variable.
		/// </summary>
		/// <param name="name">The name of the variable.</param>
		/// <param name="value">The value of the variable.</param>
		private void SetVariable(string name, string value)
		{
			// Read, create-or-join and assignment happen in one transaction, so the value is only
			// persisted on Commit.
			using (Transaction transaction = new Transaction())
			{
				Variable target = new Variable();
				target.Application = ApplicationName;
				target.Name = name;

				Variable loadedTarget = (Variable)OdbClass.LoadByPrimaryKey(target, _odbProvider, ObDataCache.Current);
				if (loadedTarget == null)
				{
					loadedTarget = target;

					transaction.Create(loadedTarget, _odbProvider);
				}
				else
				{
					transaction.Join(loadedTarget);
				}

				loadedTarget.Value = value;

				transaction.Commit();
			}
		}

		#endregion

		#endregion
	}
}
