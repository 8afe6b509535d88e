/*
 * Maps one row of the sf_Personalization table to an object for the Nolics mapper, and
 * NolicsProvider's Set and Get in this document create, join and read such rows. Each column is
 * held twice: a current value that the properties read and write, and an original value from the
 * last load or commit. The load and save hooks move both copies to and from the mapper's
 * serialization objects. On leaving a transaction, nn_undo copies originals back over current
 * values on rollback, and nn_committed copies current values into originals otherwise. Create
 * assigns the ID, and BeginCommit checks lengths and required columns before a commit.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;

using Nolics.ORMapper.Base;

namespace Telerik.Personalization.Data
{
	/// <summary>
	/// Application, UserName, KeyName and ModuleName share the index idx_Personalization in that
	/// order, matching the four fields NolicsProvider's GetRow filters on.
	/// </summary>
	[DataSource]
	[NObject(TableName="sf_Personalization")]
	public class PersonalizationValue :
		IOdbView,
		IOdbClass,
		INotifyPropertyChanged
	{
		#region Constructor
		
		public PersonalizationValue():
			base()
		{
			OdbClassHelper.ContructClass(this);
		}

		#endregion

		#region Runtime variables

		/// <summary>
		/// Runtime state, filled through ref parameters by the OdbClassHelper calls in load,
		/// create, attach and the transaction members.
		/// </summary>
		private OdbDataProvider nn_provider;
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;

		/// <summary>
		/// Each _fld__ field is the current value and its _org__ twin the original; nn_undo and
		/// nn_committed copy between the pairs.
		/// </summary>
		private int _fld__ID;
		private int _org__ID;

		private string _fld__Application;
		private string _org__Application;

		private string _fld__UserName;
		private string _org__UserName;

		private string _fld__KeyName;
		private string _org__KeyName;

		private string _fld__ModuleName;
		private string _org__ModuleName;

		private byte[] _fld__BinaryValue;
		private byte[] _org__BinaryValue;

		private string _fld__XmlValue;
		private string _org__XmlValue;

		#endregion

		#region IOdbView Members

		OdbDataProvider IOdbView.Provider
		{ 
			get 
			{ 
				return nn_provider; 
			} 
		}

		ObDataCache IOdbView.Cache
		{ 
			get 
			{ 
				return nn_cache; 
			} 
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get
			{
				return nn_state;
			}
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get
			{
				return nn_transaction;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// An ID of 0 means not yet assigned: GetPrimaryKey then returns a DBNull key and Create
		/// draws a number from the provider counter.
		/// </summary>
		[IntegerValue(AutoGenID=true)]
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		public virtual int ID
		{
			get
			{
				return _fld__ID;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "ID", _fld__ID, value);

				_fld__ID = value;

				FirePropertyChanged("ID");
			}
		}

		/// <summary>
		/// The length and mandatory limits declared here are enforced again in nn_verifyData, so
		/// both places must change together.
		/// </summary>
		[IndexAttribute("idx_Personalization")]
		[StringValue(
			Length=50, 
			Mandatory=true)] 
		public virtual string Application
		{
			get
			{
				return _fld__Application;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Application", _fld__Application, value);

				_fld__Application = value;

				FirePropertyChanged("Application");
			}
		}

		[IndexAttribute("idx_Personalization", Order = 1)]
		[StringValue(
			Length=250, 
			Mandatory=true)] 
		public virtual string UserName
		{
			get
			{
				return _fld__UserName;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "UserName", _fld__UserName, value);

				_fld__UserName = value;

				FirePropertyChanged("UserName");
			}
		}

		[IndexAttribute("idx_Personalization", Order = 2)]
		[StringValue(
			Length=256, 
			Mandatory=true)] 
		public virtual string KeyName
		{
			get
			{
				return _fld__KeyName;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "KeyName", _fld__KeyName, value);

				_fld__KeyName = value;

				FirePropertyChanged("KeyName");
			}
		}

		/// <summary>
		/// Unlike the other three indexed columns, ModuleName is not mandatory, and nn_verifyData
		/// lets null through.
		/// </summary>
		[IndexAttribute("idx_Personalization", Order = 3)]
		[StringValue(Length=256)] 
		public virtual string ModuleName
		{
			get
			{
				return _fld__ModuleName;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "ModuleName", _fld__ModuleName, value);

				_fld__ModuleName = value;

				FirePropertyChanged("ModuleName");
			}
		}

		/// <summary>
		/// No length limit is declared or checked for the binary column.
		/// </summary>
		[BinaryValue] 
		public virtual byte[] BinaryValue
		{
			get
			{
				return _fld__BinaryValue;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "BinaryValue", _fld__BinaryValue, value);

				_fld__BinaryValue = value;

				FirePropertyChanged("BinaryValue");
			}
		}

		[StringValue] 
		public virtual string XmlValue
		{
			get
			{
				return _fld__XmlValue;			
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "XmlValue", _fld__XmlValue, value);

				_fld__XmlValue = value;

				FirePropertyChanged("XmlValue");
			}
		}

		#endregion

		#region INotifyPropertyChanged Members

		private PropertyChangedEventHandler PropertyChangedEvent;

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe
			// calls do not lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				PropertyChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				PropertyChangedEvent -= value;
			}
		}

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChangedEvent, this, propertyName);
		}

		#endregion

		#region Primary & foreign keys

		/// <summary>
		/// Key object wrapping the single integer ID, used by the mapper for equality and hashing.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private int f__ID;

		
			#region Constructors

			public PrimaryKey(OdbDataProvider _provider, 
				int p__ID):
				base(_provider)
			{ 
				f__ID = p__ID;

        	}

			public PrimaryKey(ObKey key) : 
					base(key)
			{
				object[] values = key.Keys();

				// Takes the first element of the given key's values and casts it to int, so a key
				// whose first value is not an int throws InvalidCastException.
				f__ID = (int)values[0];
			}

			public PrimaryKey(OdbDataProvider _provider, DBNull _null): 
				base(_provider, _null)
			{

			}

			#endregion

			#region Primary key handling

			protected override bool KeysEqual(ObKey key)
			{
				// Casts the other key to PrimaryKey; a key of another type throws
				// InvalidCastException rather than returning false.
				return f__ID == ((PrimaryKey)key).f__ID;
			}

			protected override int KeysHash()
			{
				return f__ID.GetHashCode();
			}

			public override object[] Keys()
			{
				return new object[] {
																			f__ID
															};
			}

			#endregion
		}
	
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__ID == 0)
			{
				return new PrimaryKey(nn_provider,
					DBNull.Value);
			}
			return new PrimaryKey(nn_provider,
				_fld__ID);
		}

		#endregion

		#region Data store operations

		#region Load

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			// Column values are read between BeginLoadClass and EndLoadClass, and the latter
			// receives the runtime fields by ref to set them.
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// The false argument fetches the current value and true the original, so both halves
			// of each pair come from the data source.
			_fld__ID = IntegerValueAttribute.ValueFromDS(
						serInfo.GetValue("ID", false));
			_org__ID = IntegerValueAttribute.ValueFromDS(
						serInfo.GetValue("ID", true));

			_fld__Application = (string)
						serInfo.GetValue("Application", false);
			_org__Application = (string)
						serInfo.GetValue("Application", true);

			_fld__UserName = (string)
						serInfo.GetValue("UserName", false);
			_org__UserName = (string)
						serInfo.GetValue("UserName", true);

			_fld__KeyName = (string)
						serInfo.GetValue("KeyName", false);
			_org__KeyName = (string)
						serInfo.GetValue("KeyName", true);

			_fld__ModuleName = (string)
						serInfo.GetValue("ModuleName", false);
			_org__ModuleName = (string)
						serInfo.GetValue("ModuleName", true);

			_fld__BinaryValue = (byte[])
						serInfo.GetValue("BinaryValue", false);
			_org__BinaryValue = (byte[])
						serInfo.GetValue("BinaryValue", true);

			_fld__XmlValue = (string)
						serInfo.GetValue("XmlValue", false);
			_org__XmlValue = (string)
						serInfo.GetValue("XmlValue", true);
		}

		#endregion

		#region After load

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);

		}

		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}

		#endregion

		#region Save

		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Every column is passed with both its current and original value and its type.
			serInfo.SetValue("ID", this, IntegerValueAttribute.ValueToDS(_fld__ID), IntegerValueAttribute.ValueToDS(_org__ID), typeof(int));
			serInfo.SetValue("Application", this, _fld__Application, _org__Application, typeof(string));
			serInfo.SetValue("UserName", this, _fld__UserName, _org__UserName, typeof(string));
			serInfo.SetValue("KeyName", this, _fld__KeyName, _org__KeyName, typeof(string));
			serInfo.SetValue("ModuleName", this, _fld__ModuleName, _org__ModuleName, typeof(string));
			serInfo.SetValue("BinaryValue", this, _fld__BinaryValue, _org__BinaryValue, typeof(byte[]));
			serInfo.SetValue("XmlValue", this, _fld__XmlValue, _org__XmlValue, typeof(string));
		}

		#endregion

		#region Create

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			if (_fld__ID == 0)
			{
				// Only an unassigned ID (0) is replaced, so an ID set beforehand is kept.
				_fld__ID = (int)provider.NextCounterValue("ID", 256);
			}
			// Makes the originals equal the new current values before the object is handed to
			// CreateClass, so a later rollback restores these values rather than nulls.
			nn_committed();

			OdbClassHelper.CreateClass(this, tran,
				provider, cache,
				ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);

		}

		#endregion

		#region Attach

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache,
				ref nn_state,
				ref nn_provider, ref nn_cache);
		}

		#endregion

		#region Delete

		public virtual void Delete()
		{
			// The delete hook runs before the helper changes the object's state; it is empty here
			// and only overriding classes can add work.
			nn_DeleteObject();

			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		protected virtual void nn_DeleteObject()
		{
		}

		#endregion

		#region Verify

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		protected virtual void nn_verifyData()
		{
			// Checks run in property order and stop at the first failure; for example, a
			// 60-character Application throws LengthException("Application", 50) before UserName
			// is examined.
			if (Application != null)
			{
				if (Application.Length > 50)
				{
					throw new LengthException("Application", 50);
				}
			}
			else
			{
				throw new MandatoryException("Application");
			}
			if (UserName != null)
			{
				if (UserName.Length > 250)
				{
					throw new LengthException("UserName", 250);
				}
			}
			else
			{
				throw new MandatoryException("UserName");
			}
			if (KeyName != null)
			{
				if (KeyName.Length > 256)
				{
					throw new LengthException("KeyName", 256);
				}
			}
			else
			{
				throw new MandatoryException("KeyName");
			}
			// A null ModuleName is accepted; only its length is checked when present.
			if (ModuleName != null)
			{
				if (ModuleName.Length > 256)
				{
					throw new LengthException("ModuleName", 256);
				}
			}
		}

			#endregion

		#region Transactions

		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran,
				ref nn_transaction, ref nn_state);
		}

		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo,
				ref nn_transaction, ref nn_state);

			// The helper leaves the transaction first; then a rollback restores originals, while a
			// commit accepts the current values as the new originals.
			if (undo)
			{
				nn_undo();
			}
			else
			{
				nn_committed();
			}
		}
		
		protected virtual void nn_undo()
		{
			// For example, if Set assigned new BinaryValue bytes and the transaction rolls back,
			// the bytes loaded earlier are restored here.
			_fld__ID = _org__ID;
			_fld__Application = _org__Application;
			_fld__UserName = _org__UserName;
			_fld__KeyName = _org__KeyName;
			_fld__ModuleName = _org__ModuleName;
			_fld__BinaryValue = _org__BinaryValue;
			_fld__XmlValue = _org__XmlValue;
		}

		protected virtual void nn_committed()
		{
			_org__ID = _fld__ID;
			_org__Application = _fld__Application;
			_org__UserName = _fld__UserName;
			_org__KeyName = _fld__KeyName;
			_org__ModuleName = _fld__ModuleName;
			_org__BinaryValue = _fld__BinaryValue;
			_org__XmlValue = _fld__XmlValue;
		}

		#endregion

		#endregion

		#region Foreign key handling

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// The table has no foreign keys, so both overloads return null for any index or type.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
					return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
					return null;
		}

		#endregion
	}
}
