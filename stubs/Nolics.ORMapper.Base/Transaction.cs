// Stand-in for the ORM's transaction, written from the callers in src/: objects are created in or
// joined to it, and Commit writes them all in one database transaction.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
	public class Transaction : IDisposable
	{
		private readonly List<IOdbClass> objects = new List<IOdbClass>();

		/// <summary>
		/// Runs the class's own public Create(Transaction, OdbDataProvider, ObDataCache), which
		/// prepares the object and adds it to this transaction.
		/// </summary>
		public void Create(IOdbClass obj, OdbDataProvider provider)
		{
			MethodInfo create = obj.GetType().GetMethod("Create", new Type[] { typeof(Transaction), typeof(OdbDataProvider), typeof(ObDataCache) });
			((Action<Transaction, OdbDataProvider, ObDataCache>)Delegate.CreateDelegate(
				typeof(Action<Transaction, OdbDataProvider, ObDataCache>), obj, create))(this, provider, ObDataCache.Current);
		}

		public void Join(IOdbClass obj)
		{
			obj.Join(this);
		}

		internal void Add(IOdbClass obj)
		{
			if (!objects.Contains(obj))
			{
				objects.Add(obj);
			}
		}

		/// <summary>
		/// Verifies every object, then inserts, updates or deletes their rows in one database
		/// transaction, and makes their current values the committed ones.
		/// </summary>
		public void Commit()
		{
			foreach (IOdbClass obj in objects)
			{
				obj.BeginCommit();
			}
			if (objects.Count > 0)
			{
				using (DbConnection connection = ((IOdbView)objects[0]).Provider.Open())
				using (DbTransaction transaction = connection.BeginTransaction())
				{
					foreach (IOdbClass obj in objects)
					{
						Write(obj, connection, transaction);
					}
					transaction.Commit();
				}
			}
			foreach (IOdbClass obj in objects)
			{
				obj.Leave(this, false);
			}
			objects.Clear();
		}

		private static void Write(IOdbClass obj, DbConnection connection, DbTransaction transaction)
		{
			OdbSerializationSave values = new OdbSerializationSave();
			((IOdbView)obj).SaveDSData(values);
			Mapping mapping = values.Mapping;
			// Updated and deleted rows are found by their key as it was loaded.
			List<object> key = mapping.Keys.ConvertAll(name => values.Original[values.Names.IndexOf(name)]);
			switch (obj.CurrentState)
			{
				case OdbObjectStates.PendingNew:
					List<string> parameters = values.Names.ConvertAll(name => "@p" + values.Names.IndexOf(name));
					OdbDataProvider.Execute(connection, transaction, "INSERT INTO " + mapping.Table + " (" + string.Join(", ", values.Names)
						+ ") VALUES (" + string.Join(", ", parameters) + ")", values.Current.ToArray());
					break;
				case OdbObjectStates.PendingOld:
					List<object> arguments = new List<object>(values.Current);
					arguments.AddRange(key);
					OdbDataProvider.Execute(connection, transaction, "UPDATE " + mapping.Table + " SET "
						+ OdbDataProvider.Where(values.Names, 0).Replace(" AND ", ", ")
						+ " WHERE " + OdbDataProvider.Where(mapping.Keys, values.Names.Count), arguments.ToArray());
					break;
				case OdbObjectStates.PendingDelete:
					OdbDataProvider.Execute(connection, transaction, "DELETE FROM " + mapping.Table + " WHERE " + OdbDataProvider.Where(mapping.Keys, 0), key.ToArray());
					break;
			}
		}

		/// <summary>
		/// Ends the transaction; objects that were not committed get their committed values back.
		/// </summary>
		public void Dispose()
		{
			foreach (IOdbClass obj in objects)
			{
				obj.Leave(this, true);
			}
			objects.Clear();
		}
	}
}
