using System;
using System.Collections;
using System.Collections.Generic;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Encapsulates a field defined in a Dexterity System
	/// </summary>
	public interface IDexField : IEnumerable
	{
		DexProduct Product
		{
			get;
		}

		string Name
		{
			get;
		}

		string Qualifier
		{
			get;
		}

		string QualifiedName
		{
			get;
		}

		IDexField ParentField
		{
			get;
		}

		/// <summary>
		/// Position of this field under ParentField, usable with the parent's int indexer.
		/// </summary>
		int ChildIndex
		{
			get;
		}

		string PhysicalName
		{
			get;
		}

		IDexDataType DataType
		{
			get;
		}

		DexFieldValueType ValueType
		{
			get;
		}

		/// <summary>
		/// Number of child fields reachable through the indexers and the enumerator.
		/// </summary>
		int ChildCount
		{
			get;
		}

		/// <summary>
		/// Gets the child field at the specified index.
		/// </summary>
		IDexField this[int childIndex]
		{
			get;
		}

		/// <summary>
		/// Gets the child field with the specified name.
		/// </summary>
		IDexField this[string componentName]
		{
			get;
		}
	}

	/// <summary>
	/// Adds a read-write Value, Clear and Fill to the read-only field contract.
	/// </summary>
	public interface IDexModifiableField : IDexField, IEnumerable
	{
		object Value
		{
			get;
			set;
		}

		void Clear();

		void Fill();
	}
}
