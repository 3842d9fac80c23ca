using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a table in a product.
	/// </summary>
	public sealed class DexTable : IDexTable
	{
		// Private member variables.
		private DexProduct _product;
		/// <summary>
		/// The resource ID is also the hash code, so it must not change after construction.
		/// </summary>
		private short _resourceId;
		private string _name;
		private DexTableFieldCollection _fields;
		private DexKeyCollection _keys;
		private DexDBType _defaultDatabaseType;
		private bool _isTemp;
		private string _displayName;
		private string _physicalName;
		private DexDataSeriesType _series;

		// Constructors

		internal DexTable(DexProduct product, object[] tableData)
		{
			_product = product;
			// The casts assume the row layout written by AppendCommonDataReturnLogic; an integer
			// value must arrive as a short or the unboxing throws InvalidCastException.
			_resourceId = (short)tableData[0];
			_name = (string)tableData[1];
			// A table that does not exist comes back with a resource ID below 1, an empty name or
			// "[Not Found]" (in any case); all three throw ArgumentOutOfRangeException, which the
			// collection's name indexer relies on.
			if (_resourceId < 1 || _name == null || _name.Length == 0 || _name.ToLower().Equals("[not found]"))
				throw new ArgumentOutOfRangeException("tableData", "Table not found.");
			_series = (DexDataSeriesType)(short)tableData[2];
			_displayName = (string)tableData[3];
			_physicalName = (string)tableData[4];
			_isTemp = (bool)tableData[5];
			_defaultDatabaseType = (DexDBType)(short)tableData[6];
			_fields = new DexTableFieldCollection(this);
			_keys = new DexKeyCollection(this);
		}

		/// <summary>
		/// The name lookup runs a script first, so a missing table throws before any fields or keys
		/// are built.
		/// </summary>
		internal DexTable(DexProduct _product, string _name) : 
			this(_product, GetDexTableData(_product, _name)) {}

		/// <summary>
		/// Represents the method that will handle an event sent by a database object.
		/// To register a handler for any given database operation, add your delegate to the event named
		/// after the operation.  For example, to register for a read trigger event for table "Customer",
		/// add the following code:
		/// 
		/// Customer.Read += new DatabaseEventHandler(Customer_OnRead);
		/// 
		/// To cancel the database transaction that caused the event to be triggered, simply set the Cancel property
		/// of the passed in DatabaseEventArgs object to true from within your trigger handler.
		/// </summary>
		public event DatabaseEventHandler Read
		{
			// Each add or remove goes through the application's dispatcher, keyed on this table
			// and operation with no form; the Read event maps to ReadWithoutLock.
			add {_product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, null, DexTableOperations.ReadWithoutLock, value);}
			remove {_product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, null, DexTableOperations.ReadWithoutLock, value);}
		}

		/// <summary>
		/// Read with lock trigger.
		/// </summary>
		public event DatabaseEventHandler ReadLock
		{
			add {_product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, null, DexTableOperations.ReadWithLock, value);}
			remove {_product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, null, DexTableOperations.ReadWithLock, value);}
		}

		/// <summary>
		/// Add trigger.
		/// </summary>
		public event DatabaseEventHandler Add
		{
			add {_product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, null, DexTableOperations.Add, value);}
			remove {_product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, null, DexTableOperations.Add, value);}
		}

		/// <summary>
		/// Updatetrigger.
		/// </summary>
		public event DatabaseEventHandler Update
		{
			add {_product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, null, DexTableOperations.Update, value);}
			remove {_product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, null, DexTableOperations.Update, value);}
		}

		/// <summary>
		/// Delete trigger.
		/// </summary>
		public event DatabaseEventHandler Delete
		{
			add {_product.Application.TriggerDispatcher.AddDatabaseEventHandler(this, null, DexTableOperations.Delete, value);}
			remove {_product.Application.TriggerDispatcher.RemoveDatabaseEventHandler(this, null, DexTableOperations.Delete, value);}
		}

		/// <summary>
		/// Returns the name of this table.
		/// </summary>
		public string Name {get {return _name;}}

		/// <summary>
		/// Indicates what data series the table is part of.
		/// </summary>
		public DexDataSeriesType Series {get {return _series;}}

		/// <summary>
		/// Returns the user-assigned display name of this table.
		/// </summary>
		public string DisplayName {get {return _displayName;}}

		/// <summary>
		/// Returns the name of the physical table in the database used by this table.
		/// </summary>
		public string PhysicalName {get {return _physicalName;}}

		/// <summary>
		/// Returns the unique ID of this table, unique w/in the set of resource types.
		/// </summary>
		public short ResourceId {get {return _resourceId;}}

		/// <summary>
		/// Indicates what type of resource this is.
		/// </summary>
		public DexResourceType ResourceType {get {return DexResourceType.Table;}}

		/// <summary>
		/// Returns the qualified name of this resource.
		/// </summary>
		public string QualifiedName {get {return "'" + this.Name + "'";}}

		/// <summary>
		/// Returns the DexProduct this table is part of.
		/// </summary>
		public DexProduct Product {get {return _product;}}

		/// <summary>
		/// Returns the default DBType for this table (if none is specified in the DEF file(s) when the service was created).
		/// </summary>
		public DexDBType DefaultDatabaseType {get {return _defaultDatabaseType;}}

		/// <summary>
		/// Indicates whether this is a temporary table or a table with a physical store.
		/// </summary>
		public bool IsTempTable {get {return _isTemp;}}

		/// <summary>
		/// Returns a reference to the field set for this table.
		/// </summary>
		public DexTableFieldCollection Fields {get {return _fields;}}

		/// <summary>
		/// Returns a collection of this table's keys.
		/// </summary>
		public DexKeyCollection Keys {get {return _keys;}}

		/// <summary>
		/// Indicates whether or not this object is equal to the one specified.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is DexTable)) return false;
			DexTable t = (DexTable)obj;
			// Equality uses the name and product, while GetHashCode uses the resource ID. Equal
			// tables share both name and ID, so the two stay consistent.
			return this._name.Equals(t._name) && _product.Equals(t._product);
		}

		/// <summary>
		/// Unmaps all event handlers of all types from the specified event target.  That is, unregisters
		/// all event handlers that have this event target object as their destination.
		/// </summary>
		/// <param name="eventTarget">The target of the event handlers to unregister.</param>
		public void UnMapEvents(object eventTarget)
		{
			// This removes only delegates whose Target equals eventTarget, so handlers from static
			// methods (null Target) are never removed here.
			_product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
		}

		/// <summary>
		/// Overrides default ToString() to make everything a little cleaner and more predictable when debugging.
		/// </summary>
		public override string ToString() {return Name;}

		/// <summary>
		/// Overrides default GetHashCode to use the table's resource ID as its hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// The short resource ID widens to int without loss.
			return _resourceId;
		}

		/// <summary>
		/// Returns the encoded dex table data associated with the specified table.
		/// </summary>
		private static object[] GetDexTableData(DexProduct _product, string _name)
		{
			DexApplication dexApp = _product.Application;
			MultiDimensionalArrayDataHandler dataHandler = new MultiDimensionalArrayDataHandler(7);
			using (DexScript script = dexApp.CreateScript(dataHandler))
			{
				// This leading return statement is emitted before the table data, and only
				// DataRows[0] is read back.
				script.AddIntegerReturnStatement("1");
				// The name is inserted between quotes as it is, so a name containing a quote would
				// break the generated script.
				script.Append("lTableName = \"" + _name + "\";\r\n");
				script.Append("lResourceID = Resource_GetID(" + _product.IdString + ", " + 1.ToString() + ", lTableName);\r\n");
				DexTable.AppendCommonDataReturnLogic(_product, script);
				script.Execute(_product);
			}
			// If the script returns no rows, indexing [0] throws instead of returning an empty
			// table.
			return dataHandler.DataRows[0];
		}

		/// <summary>
		/// Appends sanscript to the specified script that defines the common set of data retrieved about tables via the runtime.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexProduct _product, DexScript script)
		{
			// Several callers declare lResourceID before calling this method, so the Locals
			// collection is expected to tolerate the same name twice.
			script.Locals.Add("lResourceID", DexPrimitiveDataType.Integer);
			script.Locals.Add("lTableName", DexPrimitiveDataType.String);
			script.Locals.Add("lDbType", DexPrimitiveDataType.Integer);
			script.Locals.Add("lIsTemp", DexPrimitiveDataType.Boolean);
			script.Locals.Add("lPhysicalName", DexPrimitiveDataType.String);
			// The order of these return statements sets the seven-column row layout read by
			// DexTable's constructor; reordering them breaks the casts there.
			script.AddIntegerAndStringReturnStatement("lResourceID", "lTableName");
			script.AddIntegerReturnStatement("Table_GetSeries(" + _product.IdString + ", lTableName)");
			script.AddStringReturnStatement("Table_GetDisplayName(" + _product.IdString + ", lTableName)");
			// One system call fills the physical name, temp flag and DB type at once, so their
			// return statements must come after it.
			script.Append("system 5194, lResourceID, lPhysicalName, lIsTemp, lDbType;\r\n");
			script.AddStringReturnStatement("lPhysicalName");
			script.AddBooleanReturnStatement("lIsTemp");
			script.AddIntegerReturnStatement("lDbType");
		}
	}
}
