using System;
using System.Collections;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Provides access to <see cref="DexLocalField"/>s of a <see cref="DexForm"/>.
	/// </summary>
	internal sealed class DexLocalFieldCollection
	{
		private DexForm _form;
		private Hashtable _fieldsByName = new Hashtable();

		internal DexLocalFieldCollection(DexForm form)
		{
			_form = form;
		}

		/// <summary>
		/// Gets the <see cref="DexLocalField"/> with the specified name in the specified
		/// <see cref="DexWindowBase"/>.
		/// </summary>
		/// <exception cref="ArgumentException">
		/// Specified window does not belong to the <see cref="DexForm"/> that this collection
		/// belongs to.
		/// </exception>
		internal DexLocalField this[DexWindowBase window, string fieldName]
		{
			get
			{
				// Fields are cached by name only, so a window from another form could otherwise
				// return or pollute entries that belong to this form.
				if (!window.Form.Equals(_form))
					throw new ArgumentException("Specified window belongs to different " +
						"DexForm than collection.", "window");

				// Attempt to find local field object in existing cache
				DexLocalField foundLocalField = (DexLocalField)_fieldsByName[fieldName];
				if (foundLocalField != null)
					return foundLocalField;

				// Otherwise attempt to discover field type information
				string refinedFieldName;
				DexFieldValueType discoveredValueType;
				DexControlType discoveredControlType;

				Int16ArrayDataHandler dataHandler = new Int16ArrayDataHandler(1);
				DexScript script = _form.Product.Application.CreateScript(dataHandler);
				try
				{
					script.AddIntegerReturnStatement("datatype(anonymous('" +
						fieldName + "' of window " + window.QualifiedName + "))");
					script.Execute(_form.Product);
					refinedFieldName = fieldName;
					discoveredValueType = DexFieldValueType.Single;
					// The host returns the datatype code as the one Int16 slot of the handler, and
					// it is cast straight to DexControlType.
					discoveredControlType = (DexControlType)dataHandler.Array[0];
				}
				catch (SanscriptException)
				{
					// Unable to get value as single, try to get value as array & strip off
					// index component to send to sanscript
					try
					{
						// A name such as "Amount[3]" gives position 6; below 1 means no bracket,
						// or a bracket with no name in front of it, so the original
						// SanscriptException is rethrown and the outer handler records the field
						// as unknown.
						int indexStartPosition = fieldName.LastIndexOf('[');
						if (indexStartPosition < 1)
						{
							throw;
						}
						// The text from the last '[' on, trimmed of brackets, must parse as an
						// integer. "Amount[x]" throws FormatException, which the inner catch does
						// not handle, so it leaves the indexer.
						int indexValue = Int32.Parse(
							fieldName.Substring(indexStartPosition).Trim(new char[]{'[',']'}));
						refinedFieldName = fieldName.Substring(0, indexStartPosition);
						// The same script object is reused for the second attempt, so its body is
						// cleared first; otherwise the failed single-value statement would run
						// again.
						script.ClearBody();
						script.AddIntegerReturnStatement("datatype(anonymous('" +
							refinedFieldName + "'[" + Convert.ToString(indexValue) +
							"] of window " + window.QualifiedName + "))");
						script.Execute(_form.Product);
						discoveredValueType = DexFieldValueType.Array;
						discoveredControlType = (DexControlType)dataHandler.Array[0];
					}
					catch (SanscriptException)
					{
						// Not array either, value & control type unknown
						refinedFieldName = fieldName;
						discoveredValueType = DexFieldValueType.Single;
						discoveredControlType = DexControlType.Unknown;
					}
				}
				finally
				{
					((IDisposable)script).Dispose();
				}

				// Create local field object & cache for future use
				foundLocalField = (DexLocalField)_fieldsByName[fieldName];
				if (foundLocalField == null)
				{
					foundLocalField = new DexLocalField(_form, refinedFieldName,
						discoveredValueType, discoveredControlType);
					// The cache key is the name as requested ("Amount[3]"), while the field holds
					// the name without the index ("Amount"). Each indexed request therefore gets
					// its own entry, and each of those entries reports the base name.
					_fieldsByName.Add(fieldName, foundLocalField);
				}

				return foundLocalField;
			}
		}
	}

	/// <summary>
	/// Provides access to a local field of a <see cref="DexForm"/>.
	/// </summary>
	public sealed class DexLocalField : IDexField, IEnumerable
	{
		private DexForm _form;
		private string _name;
		private DexFieldValueType _valueType;
		private DexLocalDataType _dataType;

		internal DexLocalField(DexForm form, string fieldName, DexFieldValueType valueType,
			DexControlType controlType)
		{
			_form = form;
			_name = fieldName;
			_valueType = valueType;
			_dataType = new DexLocalDataType(this, controlType);
		}

		/// <summary>
		/// The name of the field.
		/// </summary>
		public string Name
		{
			get {return _name;}
		}

		/// <summary>
		/// The qualifer for the field (consisting of the form).
		/// </summary>
		public string Qualifier
		{
			get {return " of form " + _form.QualifiedName;}
		}

		/// <summary>
		/// The fully qualified name of the field (qualifier + fieldName).
		/// </summary>
		public string QualifiedName
		{
			get {return DexField.GetQualifiedName(this);}
		}

		/// <summary>
		/// Local fields have no parent or children: the parent is null, the child index is 0, and
		/// the indexers are not supported.
		/// </summary>
		IDexField IDexField.ParentField
		{
			get {return null;}
		}

		int IDexField.ChildIndex
		{
			get {return 0;}
		}

		/// <summary>
		/// The <see cref="DexProduct"/> that the field belongs to.
		/// </summary>
		public DexProduct Product
		{
			get {return _form.Product;}
		}

		/// <summary>
		/// The physical name of the field in the database.
		/// </summary>
		/// <remarks>
		/// Always returns an empty string as this information is not available.
		/// </remarks>
		public string PhysicalName
		{
			get {return "";}
		}

		IDexDataType IDexField.DataType
		{
			get {return DataType;}
		}

		/// <summary>
		/// The <see cref="DexDataType"/> this field holds data as.
		/// </summary>
		public DexLocalDataType DataType
		{
			get {return _dataType;}
		}

		/// <summary>
		/// The <see cref="DexFieldValueType"/> of the field.
		/// </summary>
		public DexFieldValueType ValueType
		{
			get {return _valueType;}
		}

		/// <summary>
		/// The number of child fields.
		/// </summary>
		/// <remarks>
		/// Always returns 0.
		/// </remarks>
		public int ChildCount
		{
			get {return 0;}
		}

		IDexField IDexField.this[int childIndex]
		{
			get {throw new NotSupportedException();}
		}

		IDexField IDexField.this[string componentName]
		{
			get {throw new NotSupportedException();}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new DexChildFieldEnumerator(this);
		}

		/// <summary>
		/// Returns the <see cref="Name"/>.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		public override int GetHashCode()
		{
			// The hash comes from QualifiedName, which is built from the name and the form,
			// matching the fields compared in Equals.
			return QualifiedName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is DexLocalField)
			{
				DexLocalField field = (DexLocalField)obj;
				return _name.Equals(field._name) && _form.Equals(field._form);
			}
			return false;
		}
	}

	/// <summary>
	/// Provides access to the key fields of a <see cref="DexKey"/>.
	/// </summary>
	public sealed class DexKeyFieldCollection : IEnumerable
	{
		private DexKey _key;
		private IDexField[] _enumeratedFields;
		private Hashtable _fieldsByName = new Hashtable();

		internal DexKeyFieldCollection(DexKey key)
		{
			_key = key;
		}

		/// <summary>
		/// The <see cref="DexKey"/> that the key fields belong to.
		/// </summary>
		public DexKey Key
		{
			get {return _key;}
		}

		/// <summary>
		/// Gets the <see cref="IDexField"/> with the specified name.
		/// </summary>
		/// <param name="fieldName">
		/// The name of the key field.
		/// </param>
		public IDexField this[string fieldName]
		{
			get
			{
				// We're just ensuring that the EnumeratedFields variable gets set
				if (EnumeratedFields == null)
				{}
				IDexField fieldReference = (IDexField)_fieldsByName[fieldName];
				if (fieldReference == null)
					throw new ArgumentOutOfRangeException("fieldName", fieldName,
						"Key field not found.");
				return fieldReference;
			}
		}

		/// <summary>
		/// Gets the key field at the specified index location.
		/// </summary>
		public IDexField this[int index]
		{
			get {return EnumeratedFields[index];}
		}

		/// <summary>
		/// Gets the number of key fields.
		/// </summary>
		public int Count
		{
			get {return EnumeratedFields.Length;}
		}

		internal IDexField[] EnumeratedFields
		{
			get
			{
				if (_enumeratedFields == null)
				{
					DexProduct product = _key.Table.Product;
					DexApplication application = product.Application;
					IDexTable table = _key.Table;

					string[] fieldNames;
					string arrayIndex;
					StringArrayDataHandler dataHandler = new StringArrayDataHandler();
					using (DexScript script = application.CreateScript(dataHandler))
					{
						script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
						script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
						script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
						script.Locals.Add("lRecordSize", DexPrimitiveDataType.Integer);
						// The dictionary is set before listing key fields and the file is released
						// afterwards. The list is filled into the helper form's list box and read
						// back item by item after the count.
						script.Append("system SYS_OLFD_SET_DICT, ");
						script.Append(product.IdString);
						script.Append(";\r\n");
						script.Append("system SYS_OLFD_LIST_KEYFIELDS, " +
							DexApplication.EscapeString(_key.Table.Name) + ", ");
						script.Append(_key.Number);
						script.Append(", '(L) lstData' of window 'D2N_DexToNET' ");
						script.Append("of form 'D2N_DexToNET';\r\n");
						script.Append("system SYS_OLFD_RELEASE_FILE;\r\n");
						script.Append("lCount = countitems('(L) lstData' of window " +
							"'D2N_DexToNET' of form 'D2N_DexToNET');\r\n");
						script.AddIntegerReturnStatement("lCount");
						script.Append("for lIndex = 1 to lCount do\r\n");
						script.AddStringReturnStatement("itemname('(L) lstData' of window " +
							"'D2N_DexToNET' of form 'D2N_DexToNET', lIndex)");
						script.Append("end for;\r\n");
						// The application is locked for the run because the scripts share the
						// 'D2N_DexToNET' list box.
						using (application.Lock())
							script.Execute(application.DexToNETProductId);
					}
					fieldNames = dataHandler.Array;

					ArrayList enumeratedFields = new ArrayList(fieldNames.Length);
					for (int i = 0; i < fieldNames.Length; i++)
					{
						IDexField field;
						try
						{
							// Just to check whether there's array index information
							field = table.Fields[fieldNames[i]];
							arrayIndex = null;
						}
						catch
						{
							// Key field names that are not found in the table are taken as
							// "name:index". A name with no ':' or with ':' at position 0 rethrows
							// the lookup failure.
							int separatorIndex = fieldNames[i].LastIndexOf(":");
							if (separatorIndex <= 0)
								throw;
							field = table.Fields[fieldNames[i].Substring(0, separatorIndex)];
							arrayIndex = fieldNames[i].Substring(separatorIndex + 1);
						}

						if (field.ValueType != DexFieldValueType.Array)
						{
							if (arrayIndex == null)
							{
								// Hashtable.Add throws if two key fields resolve to the same Name,
								// and _enumeratedFields then stays null, so the next access runs
								// the whole script again.
								_fieldsByName.Add(field.Name, field);
								enumeratedFields.Add(field);
							}
							else
							{
								field = field[arrayIndex];
								_fieldsByName.Add(field.Name, field);
								enumeratedFields.Add(field);
							}
						}
						else if (arrayIndex == null)
						{
							_fieldsByName.Add(field.Name, field);
							enumeratedFields.Add(field);
						}
						else
						{
							// An array field with an index yields one key field per child, each
							// indexed by arrayIndex. So one returned name can add several entries.
							foreach (IDexField childField in field)
							{
								field = childField[arrayIndex];
								_fieldsByName.Add(field.Name, field);
								enumeratedFields.Add(field);
							}
						}
					}
					_enumeratedFields = (IDexField[])enumeratedFields.ToArray(typeof(IDexField));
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
	/// Provides access to <see cref="DexTableField"/>s of a <see cref="IDexTable"/>.
	/// </summary>
	public sealed class DexTableFieldCollection : IEnumerable
	{
		private IDexTable _table;
		private DexTableField[] _enumeratedFields;
		private Hashtable _fieldsByName = new Hashtable();

		internal DexTableFieldCollection(IDexTable table)
		{
			_table = table;
		}

		/// <summary>
		/// The <see cref="IDexTable"/> that the table fields belong to.
		/// </summary>
		public IDexTable Table
		{
			get {return _table;}
		}

		/// <summary>
		/// Gets the <see cref="DexTableField"/> with the specified name.
		/// </summary>
		/// <param name="fieldName">
		/// The name of the table field.
		/// </param>
		public DexTableField this[string fieldName]
		{
			get
			{
				// We're just ensuring that the EnumeratedFields variable gets set
				if (EnumeratedFields == null)
				{}
				DexTableField field = (DexTableField)_fieldsByName[fieldName];
				if (field == null)
					throw new ArgumentOutOfRangeException("fieldName", fieldName,
						"Table field not found.");
				return field;
			}
		}

		/// <summary>
		/// Gets the table field at the specified index location.
		/// </summary>
		public DexTableField this[int index]
		{
			get {return EnumeratedFields[index];}
		}

		/// <summary>
		/// Gets the number of table fields.
		/// </summary>
		public int Count
		{
			get {return EnumeratedFields.Length;}
		}

		internal DexTableField[] EnumeratedFields
		{
			get
			{
				if (_enumeratedFields == null)
				{
					DexProduct product = _table.Product;
					DexApplication application = product.Application;

					string[] fieldNames;
					StringArrayDataHandler dataHandler = new StringArrayDataHandler();
					using (DexScript script = application.CreateScript(dataHandler))
					{
						script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
						script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
						script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
						script.Append("lBoolResult = Table_GetFieldList(");
						script.Append(product.IdString);
						script.Append(", ");
						script.Append(DexApplication.EscapeString(_table.Name));
						script.Append(", '(L) lstData' of window ");
						script.Append("'D2N_DexToNET' of form 'D2N_DexToNET');\r\n");
						script.Append("lCount = countitems('(L) lstData' of window " +
							"'D2N_DexToNET' of form 'D2N_DexToNET');\r\n");
						script.AddIntegerReturnStatement("lCount");
						script.Append("for lIndex = 1 to lCount do\r\n");
						script.AddStringReturnStatement("itemname('(L) lstData' of window " +
							"'D2N_DexToNET' of form 'D2N_DexToNET', lIndex)");
						script.Append("end for;\r\n");
						using (application.Lock())
							script.Execute(application.DexToNETProductId);
					}
					fieldNames = dataHandler.Array;

					// A duplicate name from the host makes Add throw partway through the loop. The
					// array is kept only once it is full, so the next read builds it again.
					DexTableField[] fields = new DexTableField[fieldNames.Length];
					_fieldsByName.Clear();
					for (int i = 0; i < fieldNames.Length; i++)
					{
						DexTableField field = new DexTableField(_table, fieldNames[i]);
						_fieldsByName.Add(field.Name, field);
						fields[i] = field;
					}
					_enumeratedFields = fields;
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
	/// Provides access to a field of a single <see cref="IDexTable"/>.
	/// </summary>
	public sealed class DexTableField : DexFieldReference
	{
		private IDexTable _table;

		/// <summary>
		/// The field definition is resolved through the product's global field list by name, so an
		/// unknown name fails while the table collection is being built.
		/// </summary>
		internal DexTableField(IDexTable table, string fieldName) : base(table.Product,
			table.Product.Fields[fieldName])
		{
			_table = table;
		}

		/// <summary>
		/// The <see cref="IDexTable"/> that the field belongs to.
		/// </summary>
		public IDexTable Table
		{
			get {return _table;}
		}

		/// <summary>
		/// The qualifer for the table field.
		/// </summary>
		public override string Qualifier
		{
			get {return " of table " + _table.QualifiedName;}
		}

		/// <summary>
		/// Gets the <see cref="DexChildField"/> at the specified index.
		/// </summary>
		public DexChildField this[int childIndex]
		{
			get {return (DexChildField)((IDexField)this)[childIndex];}
		}

		/// <summary>
		/// Gets the <see cref="DexChildField"/> with the specified component name.
		/// </summary>
		public DexChildField this[string componentName]
		{
			get {return (DexChildField)((IDexField)this)[componentName];}
		}

		/// <summary>
		/// Creates an instance of a child field.
		/// </summary>
		protected override IDexField CreateChildField(IDexField parentField, int childIndex)
		{
			return new DexChildField(parentField, childIndex);
		}
	}

	/// <summary>
	/// Provides access to <see cref="DexWindowField"/>s of a <see cref="DexWindowBase"/>.
	/// </summary>
	public sealed class DexWindowFieldCollection : IEnumerable
	{
		private DexWindowBase _window;
		private DexWindowField[] _enumeratedFields;
		private Hashtable _fieldsByName = new Hashtable();

		internal DexWindowFieldCollection(DexWindowBase window)
		{
			_window = window;
		}

		/// <summary>
		/// The <see cref="DexWindowBase"/> that the window fields belong to.
		/// </summary>
		public DexWindowBase Window
		{
			get {return _window;}
		}

		/// <summary>
		/// Gets the <see cref="DexWindowField"/> with the specified name.
		/// </summary>
		/// <param name="fieldName">
		/// The name of the window field.
		/// </param>
		public DexWindowField this[string fieldName]
		{
			get
			{
				// We're just ensuring that the EnumeratedFields variable gets set
				if (Count == 0)
				{}
				DexWindowField field = (DexWindowField)_fieldsByName[fieldName];
				if (field == null)
					throw new ArgumentOutOfRangeException("fieldName", fieldName,
						"Window field not found.");
				return field;
			}
		}

		/// <summary>
		/// Gets the window field at the specified index location.
		/// </summary>
		public DexWindowField this[int index]
		{
			get {return EnumeratedFields[index];}
		}

		/// <summary>
		/// Gets the number of window fields.
		/// </summary>
		public int Count
		{
			get {return EnumeratedFields.Length;}
		}

		internal DexWindowField[] EnumeratedFields
		{
			get
			{
				if (_enumeratedFields == null)
				{
					DexProduct product = _window.Form.Product;
					DexApplication application = product.Application;

					ResourceArrayDataHandler dataHandler =
						new ResourceArrayDataHandler(DexResourceType.Field);
					using (DexScript script = application.CreateScript(dataHandler))
					{
						script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
						script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
						// The script drives the host's Script Explorer form, selecting all series,
						// then the form, then the window, so that '(L) FieldNames' lists this
						// window's fields. Each selection's change script has to run before the
						// next one.
						script.Append("system 5737, " + product.IdString + ";\r\n");
						// The form is closed before it is opened so that the selections start from
						// a freshly opened form.
						script.Append("close form 'Script Explorer';\r\n");
						script.Append("open form 'Script Explorer';\r\n");
						script.Append("'Form Series DDL' of window 'Script Explorer' of " +
							"form 'Script Explorer' = finditem('Form Series DDL' of window " +
							"'Script Explorer' of form 'Script Explorer', \"All\");\r\n");
						script.Append("run script 'Form Series DDL' of window " +
							"'Script Explorer' of form 'Script Explorer';\r\n");
						script.Append("'(L) FormNames' of window 'Script Explorer' of form " +
							"'Script Explorer' = finditem('(L) FormNames' of window " +
							"'Script Explorer' of form 'Script Explorer', " +
							DexApplication.EscapeString(_window.Form.Name) + ");\r\n");
						script.Append("run script '(L) FormNames' of window 'Script Explorer' " +
							"of form 'Script Explorer';\r\n");
						script.Append("'(L) WindowNames' of window 'Script Explorer' of form " +
							"'Script Explorer' = finditem('(L) WindowNames' of window " +
							"'Script Explorer' of form 'Script Explorer', " +
							DexApplication.EscapeString(_window.Name) + ");\r\n");
						script.Append("run script '(L) WindowNames' of window 'Script " +
							"Explorer' of form 'Script Explorer';\r\n");
						script.Append("lCount = countitems('(L) FieldNames' of window " +
							"'Script Explorer' of form 'Script Explorer');\r\n");
						script.AddIntegerReturnStatement("lCount");
						script.Append("for lIndex = 1 to lCount do\r\n");
						// Each item returns its resource id together with its name. An id above
						// zero is a global field, and zero or below is taken as a local field of
						// the form.
						script.AddIntegerAndStringReturnStatement("integer(itemdata('(L) " +
							"FieldNames' of window 'Script Explorer' of form " +
							"'Script Explorer', lIndex))", "itemname('(L) FieldNames' of " +
							"window 'Script Explorer' of form 'Script Explorer', lIndex)");
						script.Append("end for;\r\n");
						using (application.Lock())
							script.Execute(1);
					}
					DexResource[] resources = dataHandler.Array;

					// The array is kept only once it is full, so a failure here leaves it to be built
					// again on the next read.
					DexWindowField[] fields = new DexWindowField[resources.Length];
					_fieldsByName.Clear();
					for (int i = 0; i < resources.Length; i++)
					{
						IDexField field;
						if (resources[i].ResourceId > 0)
							field = product.Fields[resources[i].ResourceId];
						else
							field = _window.Form.LocalFields[_window, resources[i].Name];
						// A listed name longer than the resolved field's name is taken to carry an
						// index suffix. For example "Qty[2]" on field "Qty" gives arrayIndex 2 and
						// a modifiable child field.
						if (resources[i].Name.Length > field.Name.Length)
						{
							int arrayIndex = Int32.Parse(resources[i].Name.Substring(
								field.Name.Length).Trim(new char[]{'[',']'}));
							field = new DexModifiableChildField(field, arrayIndex);
						}
						DexWindowField windowField = new DexWindowField(_window, field);
						fields[i] = windowField;
						_fieldsByName.Add(windowField.Name, windowField);
					}
					_enumeratedFields = fields;
				}
				return _enumeratedFields;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return EnumeratedFields.GetEnumerator();
		}
	}
}
