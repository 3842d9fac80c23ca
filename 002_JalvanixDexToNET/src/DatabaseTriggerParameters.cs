using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Encapsulates all the parameters and data of a database event handler registration.
	/// </summary>
	internal sealed class DatabaseTriggerParameters : TriggerParameters
	{
		private IDexTable _table;
		private DexForm _form;
		private DexTableOperations _tableOperation;
		/// <summary>
		/// The hash is computed once, since every input is fixed after construction.
		/// </summary>
		private int _hashCode;

		/// <summary>
		/// Creates a new DatabaseTriggerParameters instance encapsulating all the relevant information that identifies a database
		/// event handler registration.
		/// </summary>
		internal DatabaseTriggerParameters(IDexTable table, DexForm form, DexTableOperations tableOperation) : base(table)
		{
			// A null table is rejected here, but base(table) has already stored it by then.
			if (table == null) throw new ArgumentNullException("table");
			// A form from a different product cannot scope a trigger on this table, so the pair is
			// rejected.
			if (form != null && !table.Product.Equals(form.Product)) throw new ArgumentException("Table and form objects must be part of the same product.");
			_table = table;
			_form = form;
			_tableOperation = tableOperation;
			// The hash covers the application instance, product, table, form name and operation. A
			// null form hashes the same as a form with an empty name, but Equals still tells the
			// two apart.
			_hashCode = ("database-" + table.Product.Application.InstanceId + "-" + table.Product.IdString + 
				"-" + table.QualifiedName + "-" + (form != null ? form.Name : "") + "-" + ((short)tableOperation).ToString()).GetHashCode();
		}

		/// <summary>
		/// Returns the table this set of parameters is associated with.
		/// </summary>
		internal IDexTable Table {get {return _table;}}

		/// <summary>
		/// Returns the table operation this set of parameters is associated with.
		/// </summary>
		internal DexTableOperations TableOperation {get {return _tableOperation;}}

		/// <summary>
		/// Overrides and provides a better hash code implementation.
		/// </summary>
		public override int GetHashCode() {return _hashCode;}

		/// <summary>
		/// Overrides to provide a better equality evaluator for database event trigger parameters.
		/// </summary>
		public override bool Equals(object objectRef)
		{
			if (objectRef is DatabaseTriggerParameters)
			{
				DatabaseTriggerParameters otp = (DatabaseTriggerParameters)objectRef;
				// Forms are equal when both are null or when this form Equals the other; a null
				// form never matches a non-null one.
				return this._table.Equals(otp._table) && (this._form != null && this._form.Equals(otp._form) || this._form == null && otp._form == null)
					&& this._tableOperation == otp._tableOperation;
			}
			else return false;
		}
	}

	/// <summary>
	/// Encapsulates the core set of parameters and data common to all trigger event handler registrations.
	/// </summary>
	internal abstract class TriggerParameters
	{
		/// <summary>
		/// The resource that the event handler is being registered for.
		/// </summary>
		protected IDexResource _dexResource;

		/// <summary>
		/// The tag-based representation of the trigger event for the product to identify what object/module scope to attach the trigger to.
		/// </summary>
		protected short _triggerTag;

		/// <summary>
		/// The multicast event handler delegate.
		/// </summary>
		protected Delegate _eventHandlers;

		/// <summary>
		/// Creates a new set of parameters around the fields common to all trigger registrations.
		/// </summary>
		internal TriggerParameters(IDexResource dexResource)
		{
			// The resource is the sender passed to every handler that is fired for this
			// registration.
			_dexResource = dexResource;
		}

		/// <summary>
		/// Returns the resource that the event handler is being registered for.
		/// </summary>
		internal IDexResource DexResource {get {return _dexResource;}}

		/// <summary>
		/// Returns the product-specific tag that corresponds to the set of technical parameters that the event is being registered for.
		/// </summary>
		internal short TriggerTag {get {return _triggerTag;}}

		/// <summary>
		/// Returns and allows you to set backing reference to the multicast event handler delegate.
		/// </summary>
		internal Delegate EventHandlers
		{
			get {return _eventHandlers;}
			set {_eventHandlers = value;}
		}

		/// <summary>
		/// Sets the product-specific trigger tag that is used to logically bind an event to a specific set of product-specific resource parameters.
		/// </summary>
		/// <param name="triggerTag">The trigger tag to bind to.</param>
		internal void SetTriggerTag(short triggerTag)
		{
			// The tag is zero until registration succeeds, and the dispatcher uses it as the key
			// in its lookup tables.
			_triggerTag = triggerTag;
		}
	}
}
