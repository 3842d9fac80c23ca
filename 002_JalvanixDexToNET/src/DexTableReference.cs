using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a reference to a DexTable object.  From within your trigger handler code you can access
	/// a wrapper to whatever table you're awaiting a trigger for, however DexTableReference instances provide a method
	/// to acquire a wrapper to another table object from within the trigger handler for the original table.
	/// For example, if you're within the BeforeRead event handler of CustomerBase, you can access the CustomerBase DexTable
	/// object via the "sender" parameter of your event handler, but you can acquire a handle to the Customer DexTable object
	/// by accessing the CustomerBase DexTable object's "Master" property rather than by referring to the "Customer" global
	/// variable.  The "Master" property of the CustomerBase instance will give you the same handle that you would receive
	/// if you did refer to the "Customer" global variable, but it also makes sure that the referenced table has been instantiated
	/// and DexToNET wrappers initialized.  This class, given "read-only" access to DexTable objects from within your trigger handler code
	/// is the same kind of guarantee.
	/// </summary>
	public class DexTableReference : IDexTable
	{
		/// <summary>
		/// Protected member that maintains the reference to the table object, accessible to subclasses.
		/// </summary>
		protected DexTable _baseTable;

		/// <summary>
		/// Constructs a DexTableReference around the specified DexTable object.
		/// </summary>
		internal DexTableReference(DexTable baseTable)
		{
			// A null base table is rejected up front so that no later property can fail with
			// NullReferenceException.
			if (baseTable == null)
				throw new ArgumentNullException("baseTable");
			_baseTable = baseTable;
		}

		/// <summary>
		/// Returns the name of this table.
		/// </summary>
		public string Name {get {return _baseTable.Name;}}

		/// <summary>
		/// Indicates what data series the table is part of.
		/// </summary>
		public DexDataSeriesType Series {get {return _baseTable.Series;}}

		/// <summary>
		/// Returns the user-assigned display name of this table.
		/// </summary>
		public string DisplayName {get {return _baseTable.DisplayName;}}

		/// <summary>
		/// Returns the name of the physical table in the database used by this table.
		/// </summary>
		public string PhysicalName {get {return _baseTable.PhysicalName;}}

		/// <summary>
		/// Returns the unique ID of this table, unique w/in the set of resource types.
		/// </summary>
		public short ResourceId {get {return _baseTable.ResourceId;}}

		/// <summary>
		/// Indicates what type of resource this is.
		/// </summary>
		public DexResourceType ResourceType {get {return _baseTable.ResourceType;}}

		/// <summary>
		/// Returns the qualified name of this resource.
		/// </summary>
		public string QualifiedName {get {return _baseTable.QualifiedName;}}

		/// <summary>
		/// Returns the DexProduct this table is part of.
		/// </summary>
		public DexProduct Product {get {return _baseTable.Product;}}

		/// <summary>
		/// Returns the default DBType for this table (if none is specified in the DEF file(s) when the service was created).
		/// </summary>
		public DexDBType DefaultDatabaseType {get {return _baseTable.DefaultDatabaseType;}}

		/// <summary>
		/// Indicates whether this is a temporary table or a table with a physical store.
		/// </summary>
		public bool IsTempTable {get {return _baseTable.IsTempTable;}}

		/// <summary>
		/// Returns a reference to the field set for this table.
		/// </summary>
		public DexTableFieldCollection Fields {get {return _baseTable.Fields;}}

		/// <summary>
		/// Returns a collection of this table's keys.
		/// </summary>
		public DexKeyCollection Keys {get {return _baseTable.Keys;}}

		/// <summary>
		/// Overrides default ToString() to make everything a little cleaner and more predictable when debugging.
		/// </summary>
		public override string ToString() {return _baseTable.Name;}
	}
}
