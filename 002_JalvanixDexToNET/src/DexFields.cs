/*
 * Exposes a product's fields and global fields as cached .NET objects, getting their metadata by
 * building scripts that run in the host application and read rows back through data handlers.
 * DexFieldCollection and DexGlobalFieldCollection look items up by name or resource ID. When the
 * current product's Id is above 1, they first defer to the application's main product. They cache
 * every object they build, so repeated lookups and enumeration return the same instances. Array
 * elements and composite components are modelled by child-field classes, created lazily and
 * addressed by 1-based index or component name. DexField's static helpers build names by walking
 * the parent chain and run clear, fill, get and set scripts for any modifiable field, including
 * globals reached through DexFieldReference.
 */
using System;
using System.Collections;

namespace Jalvanix.DexToNET
{
	public sealed class DexFieldCollection : IEnumerable
	{
		private DexProduct _product;
		/// <summary>
		/// Filled once by EnumeratedFields and then kept; fields built later by the indexers are
		/// cached in the tables but never appended to this array.
		/// </summary>
		private DexField[] _enumeratedFields;

		/// <summary>
		/// Name lookups ignore case, so 'Customer Name' and 'CUSTOMER NAME' hit the same entry.
		/// Every path that builds a DexField adds it to both tables, which keeps them in step.
		/// </summary>
		private	Hashtable _fieldsByName = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private	Hashtable _fieldsById = new Hashtable();

		
		internal DexFieldCollection(DexProduct product)
		{
			_product = product;
		}

		public DexProduct Product
		{
			get { return _product; }
		}

		/// <summary>
		/// Returns the cached field for a resource ID, or builds it with one script call. IDs below
		/// 22000 asked of a product whose Id is above 1 are handed to the main product's
		/// collection: ID 500 in product 3 goes there, while ID 22005 is built here. An unknown ID
		/// lets the constructor's ArgumentOutOfRangeException reach the caller.
		/// </summary>
		public DexField this[short fieldId]
		{
			get
			{
				DexField field = (DexField)_fieldsById[fieldId];
				if(field == null)
				{
					if(fieldId < 22000 && _product.Id > 1)
					{
						return _product.Application.MainProduct.Fields[fieldId];
					}
					else
					{
						field = new DexField(_product, fieldId);
						_fieldsById.Add(fieldId, field);
						_fieldsByName.Add(field.Name, field);
					}
				}
				return field;
			}
		}

		/// <summary>
		/// Tries this product's cache first. For products with Id above 1 it then tries the main
		/// product, where the ArgumentOutOfRangeException thrown by DexField marks a miss. Only
		/// after that is the field built for this product; if it is missing here too, the same
		/// exception reaches the caller.
		/// </summary>
		public DexField this[string fieldName]
		{
			get
			{
				DexField field = (DexField)_fieldsByName[fieldName];
				if(field == null)
				{
					if(_product.Id > 1)
					{
						try
						{
							return _product.Application.MainProduct.Fields[fieldName];
						}
						catch(ArgumentOutOfRangeException)
						{
							// Field is not defined at the main product's level, so it is created below.
						}
					}
					field = new DexField(_product, fieldName);
					// The resource ID reported by the script becomes the ID key, so a later lookup
					// by number finds this same object.
					_fieldsById.Add(field.ResourceId, field);
					_fieldsByName.Add(fieldName, field);
				}
				return field;
			}
		}

		public int Count
		{
			// Counting runs the full enumeration script on first use.
			get { return EnumeratedFields.Length; }
		}
		
		/// <summary>
		/// Lists every field of the product with one script that loops over a range of resource IDs
		/// and returns a five-column row per existing field; the list is built once and kept.
		/// </summary>
		private DexField[] EnumeratedFields
		{
			get
			{
				if(_enumeratedFields == null)
				{
					DexApplication application = _product.Application;
					int integerTypeCount = _product.DataTypes.Count;
					object[][] fieldData;
					Handlers.MultiDimensionalArrayDataHandler dataHandler = new Handlers.MultiDimensionalArrayDataHandler(5);
					DexField field;

					using(DexScript script = application.CreateScript(dataHandler))
					{
						script.Locals.Add("lMaxInt", DexPrimitiveDataType.Integer);
						script.Locals.Add("lResourceID", DexPrimitiveDataType.Integer);

						script.Append("fill lMaxInt;\r\n");
						// The scanned range depends on the product. Products with Id above 1 scan
						// from 22000 to lMaxInt - 1, the main product in runtime mode scans 0 to
						// 21999, and otherwise the scan runs from 0 to lMaxInt - 1. Each branch
						// emits one integer return before the loop.
						if(_product.Id > 1)
						{
							script.AddIntegerReturnStatement("512"); // 512 is the number of configurable objects per product.
							script.Append("for lResourceID = 22000 to (lMaxInt - 1) do\r\n");
						}
						else if(application.IsRuntimeMode)
						{
							script.AddIntegerReturnStatement("9000");
							script.Append("for lResourceID = 0 to 21999 do\r\n");
						}
						else
						{
							script.AddIntegerReturnStatement("9512");
							script.Append("for lResourceID = 0 to (lMaxInt - 1) do\r\n");
						}		

						script.Append("lFieldName = Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						// The same resource type argument is used by GetDexFieldData, so
						// enumeration and single lookups query the same kind of resource.
						script.Append(18);
						script.Append(", lResourceID);\r\n");

						// These tests skip IDs whose name is the not-found marker or empty. The
						// DexField constructor rejects the same values, so every returned row
						// converts to a field without throwing.
						script.Append("if lFieldName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lFieldName) > 0 then\r\n");

						// Appends returns in the order ID, name, data type, array size, physical
						// name, which is the column order read back below and by the DexField row
						// constructor.
						DexField.AppendCommonDataReturnLogic(_product, script);
					
						script.Append("end if;\r\n");
						script.Append("end if;\r\n");
						script.Append("end for;\r\n");
						script.Execute(_product);
					}

					fieldData = dataHandler.DataRows;
					_enumeratedFields = new DexField[fieldData.Length];
					for(int i = 0; i < fieldData.Length; i++)
					{
						// A field already fetched through an indexer is reused rather than
						// rebuilt. This keeps one instance per resource ID and avoids the
						// duplicate-key exception Hashtable.Add would throw.
						if(_fieldsById.ContainsKey((short)fieldData[i][0]))
						{
							field = (DexField)_fieldsById[(short)fieldData[i][0]];
						}
						else
						{
							field = new DexField(_product, fieldData[i]);
							_fieldsById.Add(field.ResourceId, field);
							_fieldsByName.Add(field.Name, field);
						}
						_enumeratedFields[i] = field;
					}
				}
				return _enumeratedFields;
			}
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return EnumeratedFields.GetEnumerator();
		}
	}


	/// <summary>
	/// One field of a product, built from a five-value metadata row; apart from the lazily filled
	/// child cache, nothing changes after construction.
	/// </summary>
	public sealed class DexField : IDexField, IEnumerable, IDexResource
	{
		private DexProduct _product;
		private string _name;
		private short _resourceId;
		private string _physicalName;

		private DexDataType _dataType;
		/// <summary>
		/// Zero for non-arrays; a positive value makes the field an array with that many elements.
		/// </summary>
		private int _arrayLength;

		/// <summary>
		/// Child wrappers cached by child index minus one, allocated on first child access.
		/// </summary>
		private DexChildField[] _childFields;

		/// <summary>
		/// Both lookup constructors run one script to fetch the metadata row and then defer to the
		/// row constructor.
		/// </summary>
		internal DexField(DexProduct product, short fieldId)
			: this(product, GetDexFieldData(product, fieldId))
		{
		}

		internal DexField(DexProduct product, string fieldName)
			: this(product, GetDexFieldData(product, fieldName))
		{
		}
		
		/// <summary>
		/// Row layout is [0] resource ID, [1] name, [2] data type ID, [3] array length, [4]
		/// physical name, all produced by AppendCommonDataReturnLogic.
		/// </summary>
		internal DexField(DexProduct product, object[] fieldData)
		{
			_product		= product;

			_resourceId 	= (short)fieldData[0];
			_name 			= (string)fieldData[1];
			// Any of these conditions means the lookup failed: an ID below 1, a missing or empty
			// name, or the not-found marker in any casing. The collections' name indexers catch
			// this exception to fall back or give up.
			if(_resourceId < 1 || _name == null || _name.Length == 0 || _name.ToLower().Equals("[not found]"))
			{
				throw new ArgumentOutOfRangeException("fieldData", "Field not found.");
			}

			_dataType 		= _product.DataTypes[(short)fieldData[2]];
			_arrayLength	= (short)fieldData[3];
			// Spaces become underscores, so a physical name 'Item Qty' is stored as 'Item_Qty'.
			_physicalName 	= ((string)fieldData[4]).Replace(" ", "_");
		}
		
		public string Name
		{
			get { return _name; }
		}

		public string Qualifier
		{
			// Plain fields carry no qualifier; DexGlobalField supplies one, and child fields take
			// their parent's.
			get { return String.Intern(""); }
		}

		public string QualifiedName
		{
			get { return GetQualifiedName(this); }
		}

		IDexField IDexField.ParentField
		{
			get { return null; }
		}

		int IDexField.ChildIndex
		{
			get { return 0; }
		}

		public string PhysicalName
		{
			get { return _physicalName; }
		}
		
		public short ResourceId
		{
			get { return _resourceId; }
		}

		public DexResourceType ResourceType
		{
			get { return DexResourceType.Field; }
		}

		public DexProduct Product
		{
			get { return _product; }
		}

		IDexDataType IDexField.DataType
		{
			get { return DataType; }
		}

		public DexDataType DataType
		{
			get { return _dataType; }
		}
		
		/// <summary>
		/// Array wins over composite. A field with array length 3 whose type is composite reports
		/// Array, and its elements then report Composite from their own data type.
		/// </summary>
		public DexFieldValueType ValueType
		{
			get
			{
				if(_arrayLength > 0)
				{
					return DexFieldValueType.Array;
				}
				else if(DataType.ControlType == DexControlType.Composite)
				{
					return DexFieldValueType.Composite;
				}
				else 
				{
					return DexFieldValueType.Single;
				}
			}
		}

		/// <summary>
		/// An array reports its element count; a composite reports how many component names its
		/// data type's StaticValues holds.
		/// </summary>
		public int ChildCount
		{
			get 
			{ 
				switch(ValueType)
				{
					case DexFieldValueType.Array:
						return _arrayLength;
					case DexFieldValueType.Composite:
						return _dataType.StaticValues.Length;
					default:
						return 0;
				}
			}
		}
		
		/// <summary>
		/// Child indexes are 1-based, so index 1 uses slot 0. Index 0, or one above ChildCount,
		/// fails on the array access, and a field with no children fails for every index. Each
		/// child is created once and then returned from the cache.
		/// </summary>
		public DexChildField this[int childIndex]
		{
			get
			{
				if(_childFields == null)
				{
					_childFields = new DexChildField[ChildCount];
				}
				DexChildField childField = _childFields[childIndex-1];
				if(childField == null)
				{
					childField = new DexChildField(this, childIndex);
					_childFields[childIndex-1] = childField;
				}
				return childField;
			}
		}

		IDexField IDexField.this[int childIndex]
		{
			get { return this[childIndex]; }
		}

		public DexChildField this[string componentName]
		{
			get { return (DexChildField)GetChildFieldByName(this, componentName); }
		}

		IDexField IDexField.this[string componentName]
		{
			get { return this[componentName]; }
		}
		

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public DexChildFieldEnumerator GetEnumerator()
		{
			return new DexChildFieldEnumerator(this);
		}

		public override string ToString()
		{
			return Name;
		}
		
		/// <summary>
		/// The hash uses only the resource ID, and Equals also compares the product, so equal
		/// fields still hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return _resourceId;
		}

		public override bool Equals(object obj)
		{
			if(obj is DexField)
			{
				DexField field = (DexField)obj;
				return _product.Equals(field._product) && _resourceId == field._resourceId;
			}
			return false;
		}

		/// <summary>
		/// Runs a one-row script for a known resource ID, resolving its name before the common
		/// returns are appended; only the first returned row is used.
		/// </summary>
		private static object[] GetDexFieldData(DexProduct product, short fieldId)
		{
			DexApplication application = product.Application;
			Handlers.MultiDimensionalArrayDataHandler dataHandler = new Handlers.MultiDimensionalArrayDataHandler(5);
			using(DexScript script = application.CreateScript(dataHandler))
			{
				script.AddIntegerReturnStatement("1");
				script.Append("lResourceID = "+Convert.ToString(fieldId)+";\r\n");
				script.Append("lFieldName = Resource_GetResourceName("+product.IdString+", "+Convert.ToString(18)+", lResourceID);\r\n");

				AppendCommonDataReturnLogic(product, script);
			
				script.Execute(product);	
			}

			object[] fieldData = dataHandler.DataRows[0];
			return fieldData;
		}
		
		/// <summary>
		/// Works like the ID overload but starts from the name, which is escaped into a script
		/// literal and resolved to an ID with Resource_GetID.
		/// </summary>
		private static object[] GetDexFieldData(DexProduct product, string fieldName)
		{
			DexApplication application = product.Application;
			Handlers.MultiDimensionalArrayDataHandler dataHandler = new Handlers.MultiDimensionalArrayDataHandler(5);
			using(DexScript script = application.CreateScript(dataHandler))
			{
				script.AddIntegerReturnStatement("1");
				script.Append("lFieldName = "+DexApplication.EscapeString(fieldName)+";\r\n");
				script.Append("lResourceID = Resource_GetID("+product.IdString+", "+Convert.ToString(18)+", lFieldName);\r\n");

				AppendCommonDataReturnLogic(product, script);
			
				script.Execute(product);	
			}

			object[] fieldData = dataHandler.DataRows[0];
			return fieldData;
		}

		/// <summary>
		/// Declares the locals and appends the returns that yield one metadata row. The caller's
		/// script must set lResourceID and lFieldName before this code runs, and the return order
		/// here fixes the column indexes the row constructor reads.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexProduct _product, DexScript script)
		{	
			script.Locals.Add("lResourceID", DexPrimitiveDataType.Integer);
			script.Locals.Add("lFieldName", DexPrimitiveDataType.String);
			script.Locals.Add("lTechName", DexPrimitiveDataType.String);
			script.Locals.Add("lPhysicalName", DexPrimitiveDataType.String);
			script.Locals.Add("lArraySize", DexPrimitiveDataType.Integer);
			script.Locals.Add("lDatatypeId", DexPrimitiveDataType.Integer);

			script.AddIntegerAndStringReturnStatement("lResourceID", "lFieldName");
			script.Append("system SYS_OLFD_SET_DICT, "+_product.IdString+";\r\n");
			script.Append("system SYS_OLFD_FIELD_MISCINFO, lResourceID, lArraySize, lDatatypeId;");
			// Data type is returned before array size, matching fieldData[2] and fieldData[3],
			// even though the system call produces them in the reverse order.
			script.AddIntegerReturnStatement("lDatatypeId");
			script.AddIntegerReturnStatement("lArraySize");

			script.Append("system SYS_OLFD_FIELD_BYID, lResourceID, lTechName, lPhysicalName;\r\n");
			script.AddStringReturnStatement("lPhysicalName");

		}
		
		/// <summary>
		/// Builds a child's name from its direct parent. For an array parent 'Lines', child 2 is
		/// 'Lines[2]'. For a composite parent 'Period' with components Start and End, child 2 is
		/// 'Period:End'.
		/// </summary>
		internal static string GetName(IDexField field)
		{
			IDexField parentField = field.ParentField;
			if(parentField == null)
			{
				throw new InvalidOperationException("GetName cannot be used with "
													+" non-child field objects.");
			}
			else
			{
				if(parentField.ValueType == DexFieldValueType.Array)
				{
					return parentField.Name+"["+Convert.ToString(field.ChildIndex)+"]";
				}
				else
				{
					return parentField.Name+":"+parentField.DataType.StaticValues[field.ChildIndex-1];
				}
			}
		}

		internal static string GetQualifiedName(IDexField field)
		{
			return GetQualifiedName(field, true);
		}
		
		/// <summary>
		/// Walks up the parent chain, quoting names and components and adding [index] for array
		/// elements. The recursive calls pass false, so the qualifier is added once, at the
		/// outermost call. Element 3 of a global array Items gives 'Items'[3] of globals.
		/// </summary>
		private static string GetQualifiedName(IDexField field, bool appendQualifier)
		{
			IDexField parentField = field.ParentField;
			string qualifiedName;

			if(parentField == null)
			{
				qualifiedName = "'"+field.Name+"'";
			}
			else if(parentField.ValueType == DexFieldValueType.Array)
			{
				qualifiedName = GetQualifiedName(parentField, false)
								+"["+Convert.ToString(field.ChildIndex)+"]";
			}
			else if(parentField.ValueType == DexFieldValueType.Composite)
			{
				qualifiedName = GetQualifiedName(parentField, false)
								+":'"+parentField.DataType.StaticValues[field.ChildIndex-1]+"'";
			}
			else
			{
				throw new InvalidOperationException("Only array and composite fields "
													+" can have child fields associated with them.");
			}

			if(appendQualifier)
			{
				return qualifiedName+field.Qualifier;
			}
			else
			{
				return qualifiedName;
			}
		}

		/// <summary>
		/// Uses the child index for both arrays and composites. Element 4 of a field stored as
		/// Item_Qty becomes Item_Qty_4, and component 2 of that element becomes Item_Qty_4_2.
		/// </summary>
		internal static string GetPhysicalName(IDexField field)
		{
			IDexField parentField = field.ParentField;

			if(parentField == null)
			{
				return field.PhysicalName;
			}
			else if(parentField.ValueType == DexFieldValueType.Array 
					|| parentField.ValueType == DexFieldValueType.Composite)
			{
				return GetPhysicalName(parentField)+"_"+Convert.ToString(field.ChildIndex);
			}
			else
			{
				throw new InvalidOperationException("Only array and composite fields "
													+" can have child fields associated with them.");
			}
		}

		/// <summary>
		/// Compares component names exactly and case-sensitively, then turns the 0-based position
		/// into the 1-based child index, so a second component End is returned as field[2].
		/// </summary>
		internal static IDexField GetChildFieldByName(IDexField field, string componentName)
		{
			if(field.ValueType != DexFieldValueType.Composite)
			{
				throw new InvalidOperationException("Field is not a composite.");
			}

			string[] componentNames = field.DataType.StaticValues;

			for(int i = 0; i < componentNames.Length; i++)
			{
				if(componentNames[i].Equals(componentName))
				{
					return field[(i+1)];
				}
			}
			throw new ArgumentOutOfRangeException("Specified field component \""
													+componentName+"\" does not exist.");
		}

		/// <summary>
		/// Clears the specified field. In the event that the specified field is an 
		/// array, each element of the array is cleared.
		/// </summary>
		internal static void Clear(IDexModifiableField field)
		{
			switch(field.DataType.ControlType)
			{
				case DexControlType.RadioButton:
				case DexControlType.PushButton:
				case DexControlType.TreeView:
				case DexControlType.ListView:
					throw new InvalidOperationException("Clear operation invalid for field with "
															+"control type \""+field.DataType.ControlType+"\".");
				default:
				{
					using(DexScript script = field.Product.Application.CreateScript())
					{
						// Non-array fields, composites included, are cleared by one statement on
						// the whole field. Arrays get one statement per element, all sent in a
						// single script execution.
						if(field.ValueType != DexFieldValueType.Array)
						{
							script.Append("clear field "+field.QualifiedName+";");
						}
						else
						{
							for(int i = 1; i <= field.ChildCount; i++)
							{
								script.Append("clear field "
												+(((IDexField)field)[i] as IDexModifiableField).QualifiedName+";\r\n");
							}
						}
						script.Execute(field.Product);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Fills the specified field. In the event that the specified field is an 
		/// array, each element of the array is filled.
		/// </summary>
		internal static void Fill(IDexModifiableField field)
		{
			// Fill rejects more control types than Clear: ButtonDropList and Reference are also
			// refused.
			switch(field.DataType.ControlType)
			{
				case DexControlType.RadioButton:
				case DexControlType.PushButton:
				case DexControlType.TreeView:
				case DexControlType.ButtonDropList:
				case DexControlType.Reference:
				case DexControlType.ListView:
					throw new InvalidOperationException("Fill operation invalid for field with "
															+"control type \""+field.DataType.ControlType+"\".");
				default:
				{
					using(DexScript script = field.Product.Application.CreateScript())
					{
						if(field.ValueType != DexFieldValueType.Array)
						{
							script.Append("fill "+field.QualifiedName+";");
						}
						else
						{
							for(int i = 1; i <= field.ChildCount; i++)
							{
								script.Append("fill "
												+(((IDexField)field)[i] as IDexModifiableField).QualifiedName+";\r\n");
							}
						}
						script.Execute(field.Product);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Gets the value of the field, or if the field is an array 
		/// returns an array containing the values of the array's elements.
		/// </summary>
		internal static object GetValue(IDexModifiableField field)
		{
			switch(field.DataType.ControlType)
			{
				case DexControlType.PushButton:
				case DexControlType.TreeView:
				case DexControlType.Reference:
				case DexControlType.ListView:
					throw new InvalidOperationException("Get value operation invalid for field with "
															+"control type \""+field.DataType.ControlType+"\".");
				default:
				{
					// Arrays are read element by element, each element running its own script, so
					// a 10-element array costs 10 executions and yields an object[10] in element
					// order.
					if(field.ValueType == DexFieldValueType.Array)
					{
						object[] fieldValue = new object[field.ChildCount];
						for(int i = 0; i < fieldValue.Length; i ++)
						{
							fieldValue[i] = (((IDexField)field)[i+1] as IDexModifiableField).Value;
						}
						return fieldValue;
					}
					else
					{
						// A one-slot handler receives the single value the script returns for the
						// field.
						Handlers.ArrayDataHandler dataHandler = new Handlers.ArrayDataHandler(1);
						using(DexScript script = field.Product.Application.CreateScript(dataHandler))
						{
							script.AddReturnStatement(field);
							script.Execute(field.Product);
						}
						return dataHandler.GetObject(0);
					}
				}
			}
		}

		/// <summary>
		/// Changes the value of the specified field. The field must be a "single" field 
		/// (i.e the value type must not be "array" or "composite"). 
		/// </summary>
		internal static void SetValue(IDexModifiableField field, object newValue)
		{
			// The value type is checked before the control type, so an array of any control type
			// is refused with this message.
			if(field.ValueType != DexFieldValueType.Single)
			{
				throw new InvalidOperationException("Set value not permitted directly on "
													+"Dexterity array or composite fields. "
													+"Child field values must be set "
													+"individually for array and composite fields.");
			}
			switch(field.DataType.ControlType)
			{
				case DexControlType.PushButton:
				case DexControlType.TreeView:
				case DexControlType.Reference:
				case DexControlType.ListView:
					throw new InvalidOperationException("Set value operation invalid for field with "
															+"control type \""+field.DataType.ControlType+"\".");
				default:
				{
					using(DexScript script = field.Product.Application.CreateScript())
					{
						script.AppendFieldAssignment(field, newValue);
						script.Execute(field.Product);
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Walks a field's children by 1-based index. _index starts at 0, so Current is meaningful only
	/// after MoveNext has returned true. For ChildCount 2, MoveNext yields true, true, then false.
	/// </summary>
	public sealed class DexChildFieldEnumerator : IEnumerator
	{
		private IDexField _field;
		private int _index;
		
		internal DexChildFieldEnumerator(IDexField field)
		{
			_field = field;
			Reset();
		}
		
		object IEnumerator.Current
		{
			get { return _field[_index]; }
		}

		public IDexField Current
		{
			get { return _field[_index]; }
		}
		
		public bool MoveNext()
		{
			_index ++;
			return _index <= _field.ChildCount;
		}
		
		public void Reset()
		{
			_index = 0;
		}
	}

	/// <summary>
	/// Read-only element of an array or component of a composite. Its names are derived from the
	/// parent chain, and its data type comes from a base field.
	/// </summary>
	public sealed class DexChildField : IDexField, IEnumerable
	{
		private IDexField _parentField;
		private IDexField _baseField;
		private int _childIndex;
		private DexChildField[] _childFields;

		internal DexChildField(IDexField parentField, int childIndex)
		{
			_parentField = parentField;
			_childIndex = childIndex;
			// An array element shares its parent's data type, so the parent serves as its base
			// field. A composite component is backed by the product field named after it:
			// component 2 of a type whose StaticValues are Start and End is backed by
			// Product.Fields["End"].
			if(parentField.ValueType == DexFieldValueType.Array)
			{
				_baseField = parentField;
			}
			else
			{
				_baseField = parentField.Product.Fields[parentField.DataType.StaticValues[childIndex-1]];
			}
		}

		IDexField IDexField.ParentField
		{
			get { return _parentField; }
		}

		int IDexField.ChildIndex
		{
			get { return _childIndex; }
		}

		public string Name
		{
			get { return DexField.GetName(this); }
		}

		public string QualifiedName
		{
			get { return DexField.GetQualifiedName(this); }
		}
		
		public string Qualifier
		{
			get { return _parentField.Qualifier; }
		}

		public string PhysicalName
		{
			get { return DexField.GetPhysicalName(this); }
		}

		/// <summary>
		/// The DexProduct containing this field.
		/// </summary>
		public DexProduct Product
		{
			get { return _parentField.Product; }
		}

		public IDexDataType DataType
		{
			get { return _baseField.DataType; }
		}
		
		/// <summary>
		/// A child never reports Array, even as an element of an array field; it is Single or
		/// Composite according to its own data type.
		/// </summary>
		public DexFieldValueType ValueType
		{
			get
			{
				if(DataType.ControlType == DexControlType.Composite)
				{
					return DexFieldValueType.Composite;
				}
				else 
				{
					return DexFieldValueType.Single;
				}
			}
		}

		public int ChildCount
		{
			get 
			{ 
				switch(ValueType)
				{
					case DexFieldValueType.Composite:
						return DataType.StaticValues.Length;
					default:
						return 0;
				}
			}
		}
		
		public DexChildField this[int childIndex]
		{
			get
			{
				if(_childFields == null)
				{
					_childFields = new DexChildField[ChildCount];
				}
				DexChildField childField = _childFields[childIndex-1];
				if(childField == null)
				{
					childField = new DexChildField(this, childIndex);
					_childFields[childIndex-1] = childField;
				}
				return childField;
			}
		}
		
		IDexField IDexField.this[int childIndex]
		{
			get { return this[childIndex]; }
		}

		public DexChildField this[string componentName]
		{
			get { return (DexChildField)DexField.GetChildFieldByName(this, componentName); }
		}

		IDexField IDexField.this[string componentName]
		{
			get { return this[componentName]; }
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public DexChildFieldEnumerator GetEnumerator()
		{
			return new DexChildFieldEnumerator(this);
		}
		
		public override string ToString()
		{
			return Name;
		}
		
		public override int GetHashCode()
		{
			// The hash follows the qualified name, which is fixed by the same parent chain and
			// index that Equals compares.
			return QualifiedName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(obj is DexChildField)
			{
				DexChildField field	= (DexChildField)obj;
				// Compares the index first, then the parent, which recurses up to DexField or
				// DexFieldReference equality.
				return _childIndex == field._childIndex && _parentField.Equals(field._parentField);
			}
			return false;
		}
	}

	/// <summary>
	/// Counterpart of DexChildField whose own children are modifiable too; its value, clear and
	/// fill operations all go through DexField's static helpers.
	/// </summary>
	public sealed class DexModifiableChildField : IDexField, IEnumerable, IDexModifiableField
	{
		private IDexField _parentField;
		private IDexField _baseField;
		private int _childIndex;
		private DexModifiableChildField[] _childFields;

		internal DexModifiableChildField(IDexField parentField, int childIndex)
		{
			_parentField = parentField;
			_childIndex = childIndex;
			if(parentField.ValueType == DexFieldValueType.Array)
			{
				_baseField = parentField;
			}
			else
			{
				_baseField = parentField.Product.Fields[parentField.DataType.StaticValues[childIndex-1]];
			}
		}
		
		IDexField IDexField.ParentField
		{
			get { return _parentField; }
		}

		int IDexField.ChildIndex
		{
			get { return _childIndex; }
		}

		public string Name
		{
			get { return DexField.GetName(this); }
		}
		
		public string QualifiedName
		{
			get { return DexField.GetQualifiedName(this); }
		}
		
		public string Qualifier
		{
			get { return _parentField.Qualifier; }
		}

		public string PhysicalName
		{
			get { return DexField.GetPhysicalName(this); }
		}

		/// <summary>
		/// The DexProduct containing this field.
		/// </summary>
		public DexProduct Product
		{
			get { return _parentField.Product; }
		}

		public IDexDataType DataType
		{
			get { return _baseField.DataType; }
		}
		
		public DexFieldValueType ValueType
		{
			get
			{
				if(DataType.ControlType == DexControlType.Composite)
				{
					return DexFieldValueType.Composite;
				}
				else 
				{
					return DexFieldValueType.Single;
				}
			}
		}

		public int ChildCount
		{
			get 
			{ 
				switch(ValueType)
				{
					case DexFieldValueType.Composite:
						return DataType.StaticValues.Length;
					default:
						return 0;
				}
			}
		}
		
		public DexModifiableChildField this[int childIndex]
		{
			get
			{
				if(_childFields == null)
				{
					_childFields = new DexModifiableChildField[ChildCount];
				}
				DexModifiableChildField childField = _childFields[childIndex-1];
				if(childField == null)
				{
					childField = new DexModifiableChildField(this, childIndex);
					_childFields[childIndex-1] = childField;
				}
				return childField;
			}
		}

		IDexField IDexField.this[int childIndex]
		{
			get { return this[childIndex]; }
		}
		
		IDexField IDexField.this[string componentName]
		{
			get { return this[componentName]; }
		}

		public DexModifiableChildField this[string componentName]
		{
			get { return (DexModifiableChildField)DexField.GetChildFieldByName(this, componentName); }
		}
		
		public object Value
		{
			// For a composite this returns whatever the one-slot script yields for the whole
			// field.
			get
			{
				if(ValueType == DexFieldValueType.Array)
				{
					object[] fieldValue = new object[ChildCount];
					for(int i = 0; i < fieldValue.Length; i ++)
					{
						fieldValue[i] = this[i+1].Value;
					}
					return fieldValue;
				}
				else
				{
					return DexField.GetValue(this);
				}
			}
			set
			{
				// The same check runs again inside DexField.SetValue.
				if(ValueType != DexFieldValueType.Single)
				{
					throw new InvalidOperationException("Set value not permitted on "
														+"Dexterity array or composite fields. "
														+"Child values must be set "
														+"individually for array and composite fields.");
				}
				else
				{
					DexField.SetValue(this, value);
				}
			}
		}

		/// <summary>
		/// Clears the field.
		/// </summary>
		public void Clear()
		{
			DexField.Clear(this);
		}

		/// <summary>
		/// Fills the field.
		/// </summary>
		public void Fill()
		{
			DexField.Fill(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public DexChildFieldEnumerator GetEnumerator()
		{
			return new DexChildFieldEnumerator(this);
		}
		
		public override string ToString()
		{
			return Name;
		}

		public override int GetHashCode()
		{
			return QualifiedName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if(obj is DexModifiableChildField)
			{
				DexModifiableChildField field	= (DexModifiableChildField)obj;
				return _childIndex == field._childIndex && _parentField.Equals(field._parentField);
			}
			return false;
		}
	}


	/// <summary>
	/// A common reference to a Dexterity field. 
	/// </summary>
	/// <remarks>
	/// This class is CLSCompliant.
	/// </remarks>
	public abstract class DexFieldReference : IDexField, IEnumerable, IDexResource
	{
		private DexProduct _product;
		/// <summary>
		/// The wrapped field supplies names, data type, value type and child count; the subclass
		/// supplies the qualifier and the child-wrapper type.
		/// </summary>
		[CLSCompliant(false)]
		protected IDexField _baseField;

		[CLSCompliant(false)]
		protected IDexField[] _childFields;

		internal DexFieldReference(DexProduct product, IDexField baseField)
		{
			_product = product;
			_baseField = baseField;
		}

		/// <summary>
		/// The DexProduct containing this field.
		/// </summary>
		public DexProduct Product
		{
			get { return _product; }
		}
		
		public string Name
		{
			get { return _baseField.Name; }
		}

		public string QualifiedName
		{
			get { return DexField.GetQualifiedName(this); }
		}

		public abstract string Qualifier
		{
			get;
		}

		/// <summary>
		/// Reports the base field's parent. A reference to a top-level DexField therefore has no
		/// parent, and its qualified name starts from its own quoted name.
		/// </summary>
		IDexField IDexField.ParentField
		{
			get { return _baseField.ParentField; }
		}

		int IDexField.ChildIndex
		{
			get { return _baseField.ChildIndex; }
		}

		public string PhysicalName
		{
			get { return _baseField.PhysicalName; }
		}
		
		/// <summary>
		/// Uses the base field's own ID when it is a resource, otherwise its parent's when that is
		/// a resource; with neither, the property throws.
		/// </summary>
		public short ResourceId
		{
			get 
			{
				if(_baseField is IDexResource)
				{
					return (_baseField as IDexResource).ResourceId;
				}
				else if(_baseField.ParentField != null 
						&& _baseField.ParentField is IDexResource)
				{
					return (_baseField.ParentField as IDexResource).ResourceId;
				}
				else
				{
					throw new NotSupportedException("ResourceId property not supported for "
													+"local window fields.");
				}
			}
		}

		public virtual DexResourceType ResourceType
		{
			get { return DexResourceType.Field; }
		}

		public IDexDataType DataType
		{
			get { return _baseField.DataType; }
		}
		
		public DexFieldValueType ValueType
		{
			get { return _baseField.ValueType; }
		}

		public int ChildCount
		{
			get { return _baseField.ChildCount; }
		}
		
		/// <summary>
		/// Children are built by the subclass with this reference as parent, so they inherit its
		/// qualifier; DexGlobalField children print with ' of globals'.
		/// </summary>
		IDexField IDexField.this[int childIndex]
		{
			get 
			{
				if(_childFields == null)
				{
					_childFields = new IDexField[ChildCount];
				}
				IDexField childField = _childFields[childIndex-1];
				if(childField == null)
				{
					childField = CreateChildField(this, childIndex);
					_childFields[childIndex-1] = childField;
				}
				return childField;
			}
		}
		
		IDexField IDexField.this[string componentName]
		{
			// GetChildFieldByName calls back into the integer indexer above, so the cached child
			// is returned.
			get { return DexField.GetChildFieldByName(this, componentName); }
		}

		public IEnumerator GetEnumerator()
		{
			return new DexChildFieldEnumerator(this);
		}
		
		public override string ToString()
		{
			return Name;
		}

		public override int GetHashCode()
		{
			return QualifiedName.GetHashCode();
		}

		/// <summary>
		/// Two references are equal only when their qualified names, qualifier included, match and
		/// their base fields are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is DexFieldReference)
			{
				DexFieldReference field	= (DexFieldReference)obj;
				return QualifiedName.Equals(field.QualifiedName) 
						&& _baseField.Equals(field._baseField);
			}
			return false;
		}

		protected abstract IDexField CreateChildField(IDexField parentField, int childIndex);
	}
	
	public class DexGlobalFieldCollection : IEnumerable
	{
		private DexProduct _product;
		private DexGlobalField[] _enumeratedGlobals;

		/// <summary>
		/// The default Hashtable comparer makes global names case-sensitive, unlike the field
		/// collection.
		/// </summary>
		private	Hashtable _globalsByName = new Hashtable();

		internal DexGlobalFieldCollection(DexProduct product)
		{
			_product = product;
		}

		public DexProduct Product
		{
			get { return _product; }
		}

		/// <summary>
		/// Uses the same main-product fallback as the field name indexer. The caught exception
		/// comes from DexGlobalField's base call to product.Fields[globalName], so a name with no
		/// field definition fails.
		/// </summary>
		public DexGlobalField this[string globalName]
		{
			get
			{
				DexGlobalField global = (DexGlobalField)_globalsByName[globalName];
				if(global == null)
				{
					if(_product.Id > 1)
					{
						try
						{
							return _product.Application.MainProduct.Globals[globalName];
						}
						catch(ArgumentOutOfRangeException)
						{
							// Global is not defined at the main product's level, so it is created below.
						}
					}
					global = new DexGlobalField(_product, globalName);
					_globalsByName.Add(globalName, global);
				}
				return global;
			}
		}

		/// <summary>
		/// Zero-based position in the enumerated list, unlike child indexes; the first use runs the
		/// enumeration script.
		/// </summary>
		public DexGlobalField this[int index]
		{
			get { return EnumeratedGlobalFields[index]; }
		}

		public int Count
		{
			get { return EnumeratedGlobalFields.Length; }
		}
		
		/// <summary>
		/// For each field name in the scanned ID range, runs a generated script that refers to the
		/// name as a global through execute(). Only names with result 0 are returned, one column
		/// per row.
		/// </summary>
		private DexGlobalField[] EnumeratedGlobalFields
		{
			get
			{
				if(_enumeratedGlobals == null)
				{
					DexApplication application = _product.Application;
					object[][] fieldData;
					Handlers.MultiDimensionalArrayDataHandler dataHandler
						= new Handlers.MultiDimensionalArrayDataHandler(1);
					DexGlobalField global;

					using(DexScript script = application.CreateScript(dataHandler))
					{	
						script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
						script.Locals.Add("lFieldName", DexPrimitiveDataType.String);
						script.Locals.Add("lScript", DexPrimitiveDataType.String);
						script.Locals.Add("lScriptErrors", DexPrimitiveDataType.String);
						script.Locals.Add("lIntResult", DexPrimitiveDataType.Integer);

						if(_product.Id > 1)
						{
							script.AddIntegerReturnStatement("256");
							script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
						}
						else if(application.IsRuntimeMode)
						{
							script.AddIntegerReturnStatement("512");
							script.Append("for lResourceId = 0 to 21999 do\r\n");
						}
						else
						{
							script.AddIntegerReturnStatement("756");
							script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
						}		
						
						script.Append("lFieldName = Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						script.Append(18);
						script.Append(", lResourceId);\r\n");
										
						script.Append("if lFieldName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lFieldName) > 0 then\r\n");

						// The inner script becomes statements that assign its text to lScript.
						// $FieldName$ is replaced by a string concatenation, so the outer script
						// splices in the current lFieldName as it runs. For the name Batch Total,
						// the executed text contains datatype('Batch Total' of globals).
						using(DexScript tempScript = application.CreateScript())
						{
							tempScript.Append("abort script;\r\n");
							tempScript.Append("datatype('$FieldName$' of globals);");
							script.Append(tempScript.ToEmbeddableScriptString("lScript", "char(13)")
												.Replace("$FieldName$", "\" + lFieldName + \""));
						}
						
						script.Append("lIntResult = execute(lScript, lScriptErrors);\r\n");
						
						// A non-zero result from execute() leaves the name out of the returned
						// rows.
						script.Append("if lIntResult = 0 then\r\n");
						script.AddStringReturnStatement("lFieldName");
						script.Append("end if;\r\n");
										
						script.Append("end if;\r\n");
						script.Append("end if;\r\n");
										
						script.Append("end for;\r\n");
						script.Execute(_product);
					}

					fieldData = dataHandler.DataRows;
					_enumeratedGlobals = new DexGlobalField[fieldData.Length];
					for(int i = 0; i < fieldData.Length; i++)
					{
						// Reuses a global already fetched by name, keeping one instance per name
						// and avoiding a duplicate-key Add.
						if(_globalsByName.ContainsKey((string)fieldData[i][0]))
						{
							global = (DexGlobalField)_globalsByName[(string)fieldData[i][0]];
						}
						else
						{
							global = new DexGlobalField(_product, (string)fieldData[i][0]);
							_globalsByName.Add(global.Name, global);
						}
						_enumeratedGlobals[i] = global;
					}
				}
				return _enumeratedGlobals;
			}
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return EnumeratedGlobalFields.GetEnumerator();
		}
	}
	
	/// <summary>
	/// A reference to a Dexterity global field. 
	/// </summary>
	/// <remarks>
	/// This class is CLSCompliant.
	/// </remarks>
	public class DexGlobalField : DexFieldReference, IDexModifiableField
	{
		/// <summary>
		/// A global reuses the metadata of the product field with the same name, fetched through
		/// the field collection.
		/// </summary>
		internal DexGlobalField(DexProduct product, string fieldName)
			: base(product, product.Fields[fieldName])
		{
		}

		public override DexResourceType ResourceType
		{
			get { return DexResourceType.Global; }
 		}
 
		public override string Qualifier
		{
			get { return String.Intern(" of globals"); }
		}

		/// <summary>
		/// The casts hold because CreateChildField builds DexModifiableChildField instances, and
		/// the name lookup reaches the same integer indexer.
		/// </summary>
		public DexModifiableChildField this[int childIndex]
		{
			get { return (DexModifiableChildField)((IDexField)this)[childIndex]; }
		}
		
		public DexModifiableChildField this[string componentName]
		{
			get { return (DexModifiableChildField)((IDexField)this)[componentName]; }
		}
		
		/// <summary>
		/// Getting an array global returns an object[] of element values; setting is allowed only
		/// for Single globals.
		/// </summary>
		public object Value
		{
			get
			{
				return DexField.GetValue(this);
			}
			set
			{
				DexField.SetValue(this, value);
			}
		}

		/// <summary>
		/// Clears the field. In the event that the field is an array, each
		/// element of the array is cleared.
		/// </summary>
		public void Clear()
		{
			DexField.Clear(this);
		}

		/// <summary>
		/// Fills the field. In the event that the field is an array, each
		/// element of the array is filled.
		/// </summary>
		public void Fill()
		{
			DexField.Fill(this);
		}


		/// <summary>
		/// Gives globals modifiable children, so their elements and components can be read, set,
		/// cleared and filled.
		/// </summary>
		protected override IDexField CreateChildField(IDexField parentField, int childIndex)
		{
			return new DexModifiableChildField(parentField, childIndex);
		}
		
	}


}
