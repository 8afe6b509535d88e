// Stand-in for the ORM's object model: the interfaces that the mapped classes in src/ implement,
// the state rules that their generated code calls, keys, and loading by primary key. Written from
// those callers and their comments.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Nolics.ORMapper.Base
{
	/// <summary>
	/// An object that can be loaded from a row.
	/// </summary>
	public interface IOdbView
	{
		OdbDataProvider Provider { get; }

		ObDataCache Cache { get; }

		IOdbView LoadDSData(OdbSerializationLoad serInfo);

		void LoadedDSData(GroupLoader loader);

		void SaveDSData(OdbSerializationSave serInfo);

		void Attach(OdbDataProvider provider, ObDataCache cache);
	}

	/// <summary>
	/// An object that is created, changed and deleted through a Transaction.
	/// </summary>
	public interface IOdbClass
	{
		OdbObjectStates CurrentState { get; }

		Transaction CurrentTransaction { get; }

		ObKey GetPrimaryKey();

		ObKey GetForeignKey(int index);

		ObKey GetForeignKey(Type keyType);

		void Undelete();

		void BeginCommit();

		void Join(Transaction tran);

		void Leave(Transaction tran, bool undo);
	}

	/// <summary>
	/// New: constructed, not stored. PendingNew: created in a transaction. Old: stored.
	/// PendingOld: stored and joined to a transaction. PendingDelete: deleted, to be removed when
	/// its transaction commits. Deleted: removed.
	/// </summary>
	public enum OdbObjectStates
	{
		New,
		PendingNew,
		Old,
		PendingOld,
		PendingDelete,
		Deleted
	}

	/// <summary>
	/// The state rules that the mapped classes' generated code calls.
	/// </summary>
	public static class OdbClassHelper
	{
		/// <summary>
		/// A constructed object starts as New, the default state; there is nothing else to set.
		/// </summary>
		public static void ContructClass(IOdbClass obj)
		{
		}

		/// <summary>
		/// Key columns can only be assigned before the row is stored.
		/// </summary>
		public static void CheckCPAssign(IOdbClass obj, string name, object oldValue, object newValue)
		{
			if (obj.CurrentState != OdbObjectStates.New && obj.CurrentState != OdbObjectStates.PendingNew)
			{
				throw new NotSupportedException("The key " + name + " of a stored object cannot change.");
			}
		}

		/// <summary>
		/// A stored object changes only while it is joined to a transaction.
		/// </summary>
		public static void CheckAssign(IOdbClass obj, string name, object oldValue, object newValue)
		{
			if (obj.CurrentState != OdbObjectStates.New
				&& obj.CurrentState != OdbObjectStates.PendingNew
				&& obj.CurrentState != OdbObjectStates.PendingOld)
			{
				throw new NotSupportedException(name + " can only change in a transaction.");
			}
		}

		public static void PropertyChanged(PropertyChangedEventHandler handler, object sender, string propertyName)
		{
			if (handler != null)
			{
				handler(sender, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Nothing to prepare: the load overwrites every field.
		/// </summary>
		public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
		{
		}

		public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo,
			ref OdbObjectStates state, ref Transaction transaction, ref OdbDataProvider provider, ref ObDataCache cache)
		{
			state = OdbObjectStates.Old;
			transaction = null;
			provider = serInfo.Provider;
			cache = serInfo.Cache;
			return obj;
		}

		/// <summary>
		/// Hands over the object's table; its column values follow.
		/// </summary>
		public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
		{
			serInfo.Mapping = Mapping.Of(obj.GetType());
		}

		public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
			ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			if (state != OdbObjectStates.New && state != OdbObjectStates.Deleted)
			{
				throw new NotSupportedException("Only a new or deleted object can be created.");
			}
			state = OdbObjectStates.PendingNew;
			objProvider = provider;
			objCache = cache;
			tran.Add(obj);
		}

		public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			if (state != OdbObjectStates.PendingDelete)
			{
				throw new NotSupportedException("Only a deleted object can be undeleted.");
			}
			state = obj.CurrentTransaction != null ? OdbObjectStates.PendingOld : OdbObjectStates.Old;
		}

		public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
			ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
		{
			objProvider = provider;
			objCache = cache;
		}

		/// <summary>
		/// A stored object that is not being changed is marked for deletion; joining a transaction
		/// and committing it removes the row.
		/// </summary>
		public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
		{
			if (state != OdbObjectStates.Old && state != OdbObjectStates.PendingDelete)
			{
				throw new NotSupportedException("Only a stored object that is not being changed can be deleted.");
			}
			state = OdbObjectStates.PendingDelete;
		}

		/// <summary>
		/// The class's own nn_verifyData checks its fields; there is nothing more to verify.
		/// </summary>
		public static void VerifyClass(IOdbClass obj)
		{
		}

		public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction transaction, ref OdbObjectStates state)
		{
			if (transaction == tran)
			{
				return;
			}
			if (transaction != null || (state != OdbObjectStates.Old && state != OdbObjectStates.PendingDelete))
			{
				throw new NotSupportedException("Only a stored object outside another transaction can join one.");
			}
			transaction = tran;
			if (state == OdbObjectStates.Old)
			{
				state = OdbObjectStates.PendingOld;
			}
			tran.Add(obj);
		}

		public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction transaction, ref OdbObjectStates state)
		{
			transaction = null;
			switch (state)
			{
				case OdbObjectStates.PendingNew:
					state = undo ? OdbObjectStates.New : OdbObjectStates.Old;
					break;
				case OdbObjectStates.PendingOld:
					state = OdbObjectStates.Old;
					break;
				case OdbObjectStates.PendingDelete:
					state = undo ? OdbObjectStates.Old : OdbObjectStates.Deleted;
					break;
			}
		}
	}

	public static class OdbClass
	{
		/// <summary>
		/// Loads the stored row whose key equals obj's key into a new object, or gives null when
		/// there is none or the key is null.
		/// </summary>
		public static IOdbClass LoadByPrimaryKey(IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
		{
			ObKey key = obj.GetPrimaryKey();
			if (key.IsNull)
			{
				return null;
			}
			List<IOdbView> rows = provider.Load(obj.GetType(), Mapping.Of(obj.GetType()).Keys, key.Keys(), cache);
			return rows.Count > 0 ? (IOdbClass)rows[0] : null;
		}
	}

	/// <summary>
	/// The primary key of an object; two keys are equal when their classes say their values are.
	/// </summary>
	public abstract class ObKey
	{
		protected ObKey(OdbDataProvider provider)
		{
		}

		protected ObKey(ObKey key)
		{
			IsNull = key.IsNull;
		}

		/// <summary>
		/// A null key: the object's key is not assigned yet.
		/// </summary>
		protected ObKey(OdbDataProvider provider, DBNull value)
		{
			IsNull = true;
		}

		public bool IsNull { get; private set; }

		protected abstract bool KeysEqual(ObKey key);

		protected abstract int KeysHash();

		public abstract object[] Keys();

		public static int AddHash(int hash, int value)
		{
			return hash * 31 + value;
		}

		public override bool Equals(object obj)
		{
			ObKey key = obj as ObKey;
			return key != null && key.GetType() == GetType() && key.IsNull == IsNull && (IsNull || KeysEqual(key));
		}

		public override int GetHashCode()
		{
			return IsNull ? 0 : KeysHash();
		}
	}

	/// <summary>
	/// The stand-in keeps no objects in a cache: every load reads the database.
	/// </summary>
	public class ObDataCache
	{
		private static readonly ObDataCache current = new ObDataCache();

		public static ObDataCache Current
		{
			get { return current; }
		}
	}

	/// <summary>
	/// Handed to LoadedDSData after a load; the mapped classes here have no related objects to load.
	/// </summary>
	public class GroupLoader
	{
	}

	public class LengthException : Exception
	{
		public LengthException(string field, int length)
			: base(field + " is longer than " + length + " characters.")
		{
		}
	}

	public class MandatoryException : Exception
	{
		public MandatoryException(string field)
			: base(field + " must have a value.")
		{
		}
	}
}
