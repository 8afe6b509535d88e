// Stand-in for the ORM's database side: the registry of mapped classes, their mapping, the
// connection with its schema upgrade and counters, and the values handed between objects and SQL.
// Written from the callers in src/; SQL runs through ADO.NET with parameters.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Text;

namespace Nolics.ORMapper.Base
{
	public static class DataConnection
	{
		private static readonly List<Type> registered = new List<Type>();

		/// <summary>
		/// The connection that queries run on, set when the application opens its database.
		/// </summary>
		public static OdbDataProvider DefaultProvider { get; set; }

		/// <summary>
		/// Registers the assembly's mapped classes, so that Upgrade creates their tables.
		/// </summary>
		/// <param name="reset">Not used by the stand-in; registering again is harmless.</param>
		/// <param name="assembly">The assembly that holds the mapped classes.</param>
		public static void Initialize(bool reset, Assembly assembly)
		{
			lock (registered)
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.IsDefined(typeof(DataSourceAttribute), false) && !registered.Contains(type))
					{
						registered.Add(type);
					}
				}
			}
		}

		internal static Type[] Registered
		{
			get
			{
				lock (registered)
				{
					return registered.ToArray();
				}
			}
		}
	}

	/// <summary>
	/// The table, columns, primary key and indexes that a mapped class's attributes declare.
	/// </summary>
	internal class Mapping
	{
		private static readonly Dictionary<Type, Mapping> mappings = new Dictionary<Type, Mapping>();

		internal readonly string Table;
		internal readonly List<KeyValuePair<string, string>> Columns = new List<KeyValuePair<string, string>>();
		internal readonly List<string> Keys;
		internal readonly Dictionary<string, SortedList<int, string>> Indexes = new Dictionary<string, SortedList<int, string>>();

		private Mapping(Type type)
		{
			Table = ((NObjectAttribute)Attribute.GetCustomAttribute(type, typeof(NObjectAttribute))).TableName;
			SortedList<int, string> keys = new SortedList<int, string>();
			foreach (PropertyInfo property in type.GetProperties())
			{
				ValueAttribute value = (ValueAttribute)Attribute.GetCustomAttribute(property, typeof(ValueAttribute));
				if (value == null)
				{
					continue;
				}
				Columns.Add(new KeyValuePair<string, string>(property.Name, value.SqlType));
				NControlPropertyAttribute key = (NControlPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(NControlPropertyAttribute));
				if (key != null)
				{
					keys.Add(key.Ordinal, property.Name);
				}
				foreach (IndexAttribute index in property.GetCustomAttributes(typeof(IndexAttribute), true))
				{
					if (!Indexes.ContainsKey(index.Name))
					{
						Indexes[index.Name] = new SortedList<int, string>();
					}
					Indexes[index.Name].Add(index.Order, property.Name);
				}
			}
			Keys = new List<string>(keys.Values);
		}

		internal static Mapping Of(Type type)
		{
			lock (mappings)
			{
				Mapping mapping;
				if (!mappings.TryGetValue(type, out mapping))
				{
					mappings[type] = mapping = new Mapping(type);
				}
				return mapping;
			}
		}
	}

	/// <summary>
	/// A database, reached through the ADO.NET provider that its connection string names.
	/// </summary>
	public class OdbDataProvider
	{
		private readonly string connectionString;
		private readonly DbProviderFactory factory;
		/// <summary>
		/// Per counter name, the last value handed out and the last value reserved in the database.
		/// </summary>
		private readonly Dictionary<string, long[]> counters = new Dictionary<string, long[]>();

		public OdbDataProvider(string connectionString, string providerName)
		{
			this.connectionString = connectionString;
			factory = DbProviderFactories.GetFactory(providerName);
		}

		/// <summary>
		/// Creates what is missing of the ORM's counter table and of the registered classes'
		/// tables and indexes.
		/// </summary>
		public void Upgrade()
		{
			using (DbConnection connection = Open())
			{
				Execute(connection, null, "CREATE TABLE IF NOT EXISTS odb_Counters (Name varchar(256), Value integer, PRIMARY KEY (Name))");
				foreach (Type type in DataConnection.Registered)
				{
					Mapping mapping = Mapping.Of(type);
					List<string> columns = mapping.Columns.ConvertAll(column => column.Key + " " + column.Value);
					Execute(connection, null, "CREATE TABLE IF NOT EXISTS " + mapping.Table + " ("
						+ string.Join(", ", columns) + ", PRIMARY KEY (" + string.Join(", ", mapping.Keys) + "))");
					foreach (KeyValuePair<string, SortedList<int, string>> index in mapping.Indexes)
					{
						Execute(connection, null, "CREATE INDEX IF NOT EXISTS " + index.Key + " ON " + mapping.Table
							+ " (" + string.Join(", ", index.Value.Values) + ")");
					}
				}
			}
		}

		/// <summary>
		/// Gives the next value of the named counter. Values are reserved in the database a block
		/// of cacheSize at a time, so no two providers or runs get the same one.
		/// </summary>
		public long NextCounterValue(string name, int cacheSize)
		{
			lock (counters)
			{
				long[] range;
				if (!counters.TryGetValue(name, out range) || range[0] == range[1])
				{
					using (DbConnection connection = Open())
					using (DbTransaction transaction = connection.BeginTransaction())
					{
						if (Execute(connection, transaction, "UPDATE odb_Counters SET Value = Value + @p0 WHERE Name = @p1", cacheSize, name) == 0)
						{
							Execute(connection, transaction, "INSERT INTO odb_Counters (Value, Name) VALUES (@p0, @p1)", cacheSize, name);
						}
						long last;
						using (DbCommand command = Command(connection, transaction, "SELECT Value FROM odb_Counters WHERE Name = @p0", name))
						{
							last = Convert.ToInt64(command.ExecuteScalar());
						}
						transaction.Commit();
						counters[name] = range = new long[] { last - cacheSize, last };
					}
				}
				return ++range[0];
			}
		}

		internal DbConnection Open()
		{
			DbConnection connection = factory.CreateConnection();
			connection.ConnectionString = connectionString;
			connection.Open();
			return connection;
		}

		internal static int Execute(DbConnection connection, DbTransaction transaction, string sql, params object[] values)
		{
			using (DbCommand command = Command(connection, transaction, sql, values))
			{
				return command.ExecuteNonQuery();
			}
		}

		private static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, params object[] values)
		{
			DbCommand command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			for (int index = 0; index < values.Length; index++)
			{
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@p" + index;
				parameter.Value = values[index] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		/// <summary>
		/// "column = @pN AND ..." for the columns, numbering the parameters from first.
		/// </summary>
		internal static string Where(IList<string> columns, int first)
		{
			StringBuilder where = new StringBuilder();
			for (int index = 0; index < columns.Count; index++)
			{
				where.Append(index == 0 ? "" : " AND ").Append(columns[index]).Append(" = @p").Append(first + index);
			}
			return where.ToString();
		}

		/// <summary>
		/// Loads the rows of type's table whose columns equal the values into new objects.
		/// </summary>
		internal List<IOdbView> Load(Type type, IList<string> columns, object[] values, ObDataCache cache)
		{
			List<IOdbView> result = new List<IOdbView>();
			using (DbConnection connection = Open())
			using (DbCommand command = Command(connection, null,
				"SELECT * FROM " + Mapping.Of(type).Table + " WHERE " + Where(columns, 0), values))
			using (DbDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					Dictionary<string, object> row = new Dictionary<string, object>();
					for (int index = 0; index < reader.FieldCount; index++)
					{
						row[reader.GetName(index)] = reader.IsDBNull(index) ? null : reader.GetValue(index);
					}
					IOdbView obj = ((IOdbView)Activator.CreateInstance(type)).LoadDSData(new OdbSerializationLoad(row, this, cache));
					obj.LoadedDSData(new GroupLoader());
					result.Add(obj);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// One loaded row, read by column name.
	/// </summary>
	public class OdbSerializationLoad
	{
		private readonly Dictionary<string, object> row;

		internal OdbSerializationLoad(Dictionary<string, object> row, OdbDataProvider provider, ObDataCache cache)
		{
			this.row = row;
			Provider = provider;
			Cache = cache;
		}

		public OdbDataProvider Provider { get; private set; }

		public ObDataCache Cache { get; private set; }

		/// <summary>
		/// The column's value, null for a database NULL. A row just loaded is unchanged, so its
		/// original value is the same.
		/// </summary>
		public object GetValue(string name, bool original)
		{
			object value;
			row.TryGetValue(name, out value);
			return value;
		}
	}

	/// <summary>
	/// The current and original values that an object or a query hands over, by property name.
	/// </summary>
	public abstract class OdbSerialization
	{
		internal readonly List<string> Names = new List<string>();
		internal readonly List<object> Current = new List<object>();
		internal readonly List<object> Original = new List<object>();

		public void SetValue(string name, object obj, object current, object original, Type type)
		{
			Names.Add(name);
			Current.Add(current);
			Original.Add(original);
		}
	}

	/// <summary>
	/// What a mapped object saves: its table and column values.
	/// </summary>
	public class OdbSerializationSave : OdbSerialization
	{
		internal Mapping Mapping;
	}

	/// <summary>
	/// What a query hands over: its condition values.
	/// </summary>
	public class OdbQuerySerialization : OdbSerialization
	{
	}
}
