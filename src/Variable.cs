using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Nolics.ORMapper.Base;

namespace Telerik.Personalization.Data
{
	/// <summary>
	/// Row of sf_Pers_Variables keyed by (Application, Name). Each column has a current field and
	/// an original field; the original is what undo restores and what a save compares against.
	/// </summary>
	[DataSource(),
	NObject(TableName = "sf_Pers_Variables", ClassName = "PersonalizationVariable")]
	public class Variable : IOdbClass, IOdbView, INotifyPropertyChanged
	{
		private OdbDataProvider nn_provider = null;
		private ObDataCache nn_cache = null;
		private Transaction nn_transaction = null;
		/// <summary>
		/// State, transaction, provider and cache are written only by OdbClassHelper through ref
		/// parameters, never directly by this class.
		/// </summary>
		private OdbObjectStates nn_state;
		private string _fld__Application;
		private string _org__Application;
		private string _fld__Name;
		private string _org__Name;
		private string _fld__Value;
		private string _org__Value;

		/// <summary>
		/// No arguments constructor (initializes an empty object).
		/// </summary>
		public Variable()
		{
			OdbClassHelper.ContructClass(this);
		}

		OdbDataProvider IOdbView.Provider
		{
			get { return nn_provider; }
		}

		ObDataCache IOdbView.Cache
		{
			get { return nn_cache; }
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get { return nn_state; }
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get { return nn_transaction; }
		}

		[NControlProperty(NControlPropertyTypes.PrimaryKey),
		StringValue(Length=50)]
		public virtual string Application
		{
			get { return _fld__Application; }
			set 
			{
				// Key columns go through CheckCPAssign, Value through CheckAssign. The check runs
				// before the field is overwritten, so it still sees the old value, and
				// PropertyChanged fires only after the write.
				OdbClassHelper.CheckCPAssign(this, "Application", _fld__Application, value);
				_fld__Application = value; 
				FirePropertyChanged("Application");
			}
		}

		[NControlProperty(NControlPropertyTypes.PrimaryKey, Ordinal = 1),
		StringValue(Length=50)]
		public virtual string Name
		{
			get { return _fld__Name; }
			set 
			{
				OdbClassHelper.CheckCPAssign(this, "Name", _fld__Name, value);
				_fld__Name = value; 
				FirePropertyChanged("Name");
			}
		}

		[StringValue(Length=256)]
		public virtual string Value
		{
			get { return _fld__Value; }
			set 
			{
				OdbClassHelper.CheckAssign(this, "Value", _fld__Value, value);
				_fld__Value = value; 
				FirePropertyChanged("Value");
			}
		}

		/// <summary>
		/// Occurs when a value of a property changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged; 

		/// <summary>
		/// Fires the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The name of the property that changed.</param>
		/// <remarks>This method should be called by every generated code in setter of non-read-only property.</remarks>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
		}

		/// <summary>
		/// Retrieves the primary key of this object.
		/// </summary>
		/// <returns>Object related key to this object.</returns>
		ObKey IOdbClass.GetPrimaryKey()
		{
			// If either key part is null, the key is built from DBNull. A key with a null part is
			// therefore never built here, which KeysHash relies on because it calls GetHashCode on
			// both parts.
			if (_fld__Application == null || _fld__Name == null)
			{
				return new PrimaryKey(nn_provider, DBNull.Value);
			}
			return new PrimaryKey(nn_provider, _fld__Application, _fld__Name);
		}

		/// <summary>
		/// Prepares this object to load data.
		/// </summary>
		/// <param name="serInfo">The SerializationInfo.</param>
		/// <returns>A reference to this object.</returns>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Begin, field load, End must run in this order: EndLoadClass sets state, transaction,
			// provider and cache only after the fields are filled.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Loads data to properties of this object.
		/// </summary>
		/// <param name="serInfo">The serialization object information.</param>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// GetValue with false reads the current value and with true the original, so a load
			// also sets the undo baseline.
			_fld__Application = (string)serInfo.GetValue("Application", false);
			_org__Application = (string)serInfo.GetValue("Application", true);
			_fld__Name = (string)serInfo.GetValue("Name", false);
			_org__Name = (string)serInfo.GetValue("Name", true);
			_fld__Value = (string)serInfo.GetValue("Value", false);
			_org__Value = (string)serInfo.GetValue("Value", true);
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		/// <summary>
		/// Called when the loading is finished.
		/// </summary>
		/// <param name="loader">The GroupLoader instance doing load process.</param>
		/// <remarks>This method should be implemented in sub-classes.</remarks>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}

		/// <summary>
		/// Sets the information to be saved.
		/// </summary>
		/// <param name="serInfo">The serialization information</param>
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// Class-level data is saved before the column values.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Sets the information to be saved.
		/// </summary>
		/// <param name="serInfo">The serialization information</param>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Both current and original values are handed over, so the key columns carry their
			// pre-edit values alongside the new ones.
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
			serInfo.SetValue("Value", this, _fld__Value, _org__Value, typeof(string));
		}

		/// <summary>
		/// Initializes this object so it can be saved. This object becomes PENDING_INSERT.
		/// </summary>
		/// <param name="tran">The transaction used 
		/// to control the insert.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="cache">The data cache.</param>
		/// <exception cref="NotSupportedException">
		/// Call to Create is permitted only after NObject is 
		/// constructed or deleted.
		/// </exception>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Copying current values into originals first means a later undo returns to the values
			// held at Create, not to values from an earlier load.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Prepares the object to be undeleted.
		/// </summary>
		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		/// <summary>
		/// Attaches this object to a new provider and cache.
		/// </summary>
		/// <param name="provider">The new provider.</param>
		/// <param name="cache">The new cache.</param>
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Initializes this object so it can be saved. This object becomes  PENDING_DELETE.
		/// </summary>
		/// <exception cref="NotSupportedException">
		/// Call to Delete is not permitted when this object is in New, PendingNew, Deleted or PendingOld States.
		/// </exception>
		public virtual void Delete()
		{
			// The subclass hook runs while the object is still in its pre-delete state.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		/// <summary>
		/// Implements the object's Delete() method.
		/// </summary>
		/// <remarks>
		/// Does nothing it just exists to be implemented by classes that inherit from Variable.
		/// </remarks>
		protected virtual void nn_DeleteObject()
		{
		}

		/// <summary>
		/// Initializes the commit of the object main table code.
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			// Lengths are enforced only at commit; setters accept strings of any length.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		/// <summary>
		/// Verify the state of this object data.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			// Limits match the StringValue lengths: 50, 50 and 256. A 51-character Name throws
			// LengthException("Name", 50); null values are not checked.
			if (this.Application != null && this.Application.Length > 50) 
			{
				throw new LengthException("Application", 50);
			}
			if (this.Name != null && this.Name.Length > 50) 
			{
				throw new LengthException("Name", 50);
			}
			if (this.Value != null && this.Value.Length > 256) 
			{
				throw new LengthException("Value", 256);
			}
		}

		/// <summary>
		/// Joins a transaction.
		/// </summary>
		/// <param name="tran">The transaction to join.</param>
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// Releases a transaction.
		/// </summary>
		/// <param name="tran">A reference to the transaction.</param>
		/// <param name="undo">Indicates if the release is for undo.</param>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// The transaction is released before fields change. Undo restores the originals;
			// otherwise the current values become the new originals.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo) 
			{
				nn_undo();
			}
			else 
			{
				nn_committed();
			}
		}

		/// <summary>
		/// Undo of local variable data.
		/// </summary>
		protected virtual void nn_undo()
		{
			// Restores bypass the setters, so no assign checks run and no PropertyChanged events
			// fire.
			_fld__Application = _org__Application;
			_fld__Name = _org__Name;
			_fld__Value = _org__Value;
		}

		/// <summary>
		/// Resets the object's original values once its changes have been committed to the database.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__Application = _fld__Application;
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
		}

		/// <summary>
		/// Retrieves the foreign key of this object for the relation at the specified index.
		/// </summary>
		/// <param name="index">The index of the relation.</param>
		/// <returns>Object related key to this object or null.</returns>
		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		/// <summary>
		/// Retrieves the foreign key of this object for the relation of the specified type.
		/// </summary>
		/// <param name="keyType">The key type that must be equal to the specified on relation attribute.</param>
		/// <returns>Object related key to this object or null.</returns>
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Retrieves the foreign key of this object for the relation at the specified index.
		/// </summary>
		/// <param name="index">The index of the relation.</param>
		/// <returns>Object related key to this object or null.</returns>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Variable declares no relations, so no foreign key is ever returned.
			return null;
		}

		/// <summary>
		/// Retrieves the foreign key of this object for the relation of the specified type.
		/// </summary>
		/// <param name="keyType">The key type that must be equal to the specified on relation attribute.</param>
		/// <returns>Object related key to this object or null.</returns>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}

		/// <summary>
		/// Represents the primary key class of Variable.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private string f__Application;
			private string f__Name;

			/// <summary>
			/// Key values constructor.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, string p__Application, string p__Name) : 
					base(_provider)
			{
				f__Application = p__Application;
				f__Name = p__Name;
			}

			/// <summary>
			/// Duplicate info constructor.
			/// </summary>
			/// <param name="key">The key.</param>
			public PrimaryKey(ObKey key) : base(key)
			{
				// Position 0 is Application and position 1 is Name, the same order Keys() writes,
				// so the two must change together.
				object[] keyValues = key.Keys();
				f__Application = (string)keyValues[0];
				f__Name = (string)keyValues[1];
			}

			/// <summary>
			/// Used internally by the ODB system when the primary key is left null.
			/// </summary>
			public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// Casts without a type check, so the argument must be a Variable.PrimaryKey.
				// String comparison is ordinal and case-sensitive.
				return f__Application == ((PrimaryKey)key).f__Application && f__Name == ((PrimaryKey)key).f__Name;
			}

			protected override int KeysHash()
			{
				// Throws NullReferenceException if either part is null.
				return ObKey.AddHash(f__Application.GetHashCode(), f__Name.GetHashCode());
			}

			public override object[] Keys()
			{
				object[] keys = new object[2];
				keys[0] = f__Application;
				keys[1] = f__Name;
				return keys;
			}
		}
	}
}
