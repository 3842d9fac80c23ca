// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): data types, fields, tables and
// forms of the Dex.dic dictionary.
using System;
using System.Collections;
using System.Xml;

namespace Dexterity
{
	/// <summary>
	/// &lt;datatype id name control size keyable decimals&gt; with &lt;value&gt; children: the items of a
	/// list type, or the component field names of a composite.
	/// </summary>
	public sealed class DicDataType : DicResource
	{
		/// <summary>
		/// The runtime's control type numbering; SYS_OLFD_CONTROL_TYPE reports the index plus one.
		/// </summary>
		public static readonly string[] ControlTypeNames = new string[] {
			"Integer", "LongInteger", "Currency", "Real", "String", "Text", "DropDownList",
			"MultiSelectListBox", "NonNativeListBox", "RadioGroup", "ScrollingWindow", "RadioButton",
			"CheckBox", "ComboBox", "VisualSwitch", "Composite", "PushButton", "HorizontalListBox",
			"Date", "Time", "Boolean", "ListBox", "ProgressIndicator", "Picture", "TreeView",
			"ButtonDropList", "Unknown", "Invalid", "VCurrency", "TinyInteger", "Reference", "ListView" };

		public const int CompositeControl = 15;

		private int _controlType;
		private int _storageSize;
		private int _keyableLength;
		private int _decimalPlaces;
		private ArrayList _staticValues;

		internal DicDataType(DicProduct product, XmlElement element) : base(product, DicDictionary.DataType, element)	{
			string control = DicDictionary.Attr(element, "control", "Integer");
			_controlType = Array.IndexOf(ControlTypeNames, control);
			if (_controlType < 0) {
				throw new FormatException("Dex.dic: data type '" + Name + "' has an unknown control type '" + control + "'.");
			}
			_storageSize = DicDictionary.ShortAttr(element, "size", 0);
			_keyableLength = DicDictionary.ShortAttr(element, "keyable", 0);
			_decimalPlaces = DicDictionary.ShortAttr(element, "decimals", 0);
			_staticValues = DicDictionary.Children(element, "value");
		}

		public int ControlType	{
			get { return _controlType; }
		}

		public string ControlTypeName	{
			get { return ControlTypeNames[_controlType]; }
		}

		public int StorageSize	{
			get { return _storageSize; }
		}

		public int KeyableLength	{
			get { return _keyableLength; }
		}

		public int DecimalPlaces	{
			get { return _decimalPlaces; }
		}

		public bool IsComposite	{
			get { return _controlType == CompositeControl; }
		}

		/// <summary>
		/// List items, or for a composite the names of its component fields.
		/// </summary>
		public IList StaticValues	{
			get { return _staticValues; }
		}
	}

	/// <summary>
	/// &lt;field id name datatype array physical global&gt;. A global field is a system variable that
	/// scripts reach as 'name' of globals.
	/// </summary>
	public sealed class DicField : DicResource
	{
		private DicDataType _dataType;
		private int _arraySize;
		private bool _isGlobal;

		internal DicField(DicProduct product, XmlElement element) : base(product, DicDictionary.Field, element)	{
			_arraySize = DicDictionary.ShortAttr(element, "array", 0);
			_isGlobal = DicDictionary.BoolAttr(element, "global");
		}

		public DicDataType DataType	{
			get { return _dataType; }
		}

		/// <summary>
		/// 0 when the field is not an array.
		/// </summary>
		public int ArraySize	{
			get { return _arraySize; }
		}

		public bool IsGlobal	{
			get { return _isGlobal; }
		}

		public string PhysicalName	{
			get { return DicDictionary.Attr(Element, "physical", Name); }
		}

		internal override void Link()	{
			_dataType = DicLinks.DataType(Product, GetAttribute("datatype"), "field '" + Name + "'");
		}
	}

	/// <summary>
	/// &lt;table id name display physical series temp dbtype&gt; with &lt;field&gt; names in table order
	/// and &lt;key name&gt; elements holding &lt;segment&gt; names in key order.
	/// </summary>
	public sealed class DicTable : DicResource
	{
		private ArrayList _fieldNames;
		private ArrayList _keyNames = new ArrayList();
		private ArrayList _keySegments = new ArrayList();

		internal DicTable(DicProduct product, XmlElement element) : base(product, DicDictionary.Table, element)	{
			_fieldNames = DicDictionary.Children(element, "field");
			foreach (XmlNode node in element.ChildNodes) {
				if (node is XmlElement && node.Name == "key") {
					_keyNames.Add(DicDictionary.Attr((XmlElement)node, "name", ""));
					_keySegments.Add(DicDictionary.Children((XmlElement)node, "segment"));
				}
			}
		}

		public string DisplayName	{
			get { return DicDictionary.Attr(Element, "display", Name); }
		}

		public string PhysicalName	{
			get { return DicDictionary.Attr(Element, "physical", Name); }
		}

		public int Series	{
			get { return DicDictionary.ShortAttr(Element, "series", 0); }
		}

		public bool IsTemp	{
			get { return DicDictionary.BoolAttr(Element, "temp"); }
		}

		public int DbType	{
			get { return DicDictionary.ShortAttr(Element, "dbtype", 0); }
		}

		public IList FieldNames	{
			get { return _fieldNames; }
		}

		public IList KeyNames	{
			get { return _keyNames; }
		}

		/// <summary>
		/// The segment names of key number keyNumber (1-based); null for no such key.
		/// </summary>
		public IList GetKeySegments(int keyNumber)	{
			if (keyNumber < 1 || keyNumber > _keySegments.Count) {
				return null;
			}
			return (IList)_keySegments[keyNumber - 1];
		}

		/// <summary>
		/// The summed storage size of the table's fields.
		/// </summary>
		public int RecordSize	{
			get {
				int size = 0;
				foreach (string fieldName in _fieldNames) {
					DicField field = DicLinks.Field(Product, fieldName);
					if (field != null) {
						size += field.DataType.StorageSize * Math.Max(1, field.ArraySize);
					}
				}
				return size;
			}
		}
	}

	/// <summary>
	/// &lt;form id name&gt; with &lt;table&gt; names (the tables attached to the form) and &lt;window name
	/// scrolling&gt; elements in definition order.
	/// </summary>
	public sealed class DicForm : DicResource
	{
		private ArrayList _tableNames;
		private ArrayList _windows = new ArrayList();
		private Hashtable _windowsByName = new Hashtable(StringComparer.OrdinalIgnoreCase);

		internal DicForm(DicProduct product, XmlElement element) : base(product, DicDictionary.Form, element)	{
			_tableNames = DicDictionary.Children(element, "table");
			foreach (XmlNode node in element.ChildNodes) {
				if (node is XmlElement && node.Name == "window") {
					DicWindow window = new DicWindow(this, (XmlElement)node);
					_windows.Add(window);
					_windowsByName[window.Name] = window;
				}
			}
		}

		public IList TableNames	{
			get { return _tableNames; }
		}

		public IList Windows	{
			get { return _windows; }
		}

		public DicWindow GetWindow(string name)	{
			return (DicWindow)_windowsByName[name];
		}

		internal override void Link()	{
			foreach (DicWindow window in _windows) {
				window.Link();
			}
		}
	}

	/// <summary>
	/// &lt;window name scrolling&gt; with &lt;field&gt; instances in tab order.
	/// </summary>
	public sealed class DicWindow
	{
		private DicForm _form;
		private XmlElement _element;
		private ArrayList _fields = new ArrayList();
		private Hashtable _fieldsByName = new Hashtable(StringComparer.OrdinalIgnoreCase);

		internal DicWindow(DicForm form, XmlElement element)	{
			_form = form;
			_element = element;
			foreach (XmlNode node in element.ChildNodes) {
				if (node is XmlElement && node.Name == "field") {
					DicWindowField field = new DicWindowField(this, (XmlElement)node);
					_fields.Add(field);
					_fieldsByName[field.Name] = field;
				}
			}
		}

		public DicForm Form	{
			get { return _form; }
		}

		public string Name	{
			get { return DicDictionary.Attr(_element, "name", ""); }
		}

		public bool IsScrolling	{
			get { return DicDictionary.BoolAttr(_element, "scrolling"); }
		}

		public XmlElement Element	{
			get { return _element; }
		}

		public IList Fields	{
			get { return _fields; }
		}

		public DicWindowField GetField(string name)	{
			return (DicWindowField)_fieldsByName[name];
		}

		internal void Link()	{
			foreach (DicWindowField field in _fields) {
				field.Link();
			}
		}
	}

	/// <summary>
	/// A field on a window: &lt;field name/&gt; is an instance of the dictionary field of that name;
	/// &lt;field name datatype array/&gt; is a window-local field with its own data type.
	/// </summary>
	public sealed class DicWindowField
	{
		private DicWindow _window;
		private XmlElement _element;
		private DicField _field;
		private DicDataType _dataType;

		internal DicWindowField(DicWindow window, XmlElement element)	{
			_window = window;
			_element = element;
		}

		public DicWindow Window	{
			get { return _window; }
		}

		public string Name	{
			get { return DicDictionary.Attr(_element, "name", ""); }
		}

		public XmlElement Element	{
			get { return _element; }
		}

		/// <summary>
		/// The dictionary field, or null for a window-local field.
		/// </summary>
		public DicField Field	{
			get { return _field; }
		}

		public DicDataType DataType	{
			get { return _field != null ? _field.DataType : _dataType; }
		}

		public int ArraySize	{
			get { return _field != null ? _field.ArraySize : DicDictionary.ShortAttr(_element, "array", 0); }
		}

		internal void Link()	{
			DicProduct product = _window.Form.Product;
			if (_element.HasAttribute("datatype")) {
				_dataType = DicLinks.DataType(product, _element.GetAttribute("datatype"), "local field '" + Name + "'");
			}	else {
				_field = DicLinks.Field(product, Name);
				if (_field == null) {
					throw new FormatException("Dex.dic: window '" + _window.Name + "' names an unknown field '" + Name + "'.");
				}
			}
		}
	}

	/// <summary>
	/// Name lookups between resources: the product's own first, then the main product's, as a
	/// third-party dictionary sees the main dictionary's resources.
	/// </summary>
	public sealed class DicLinks
	{
		private DicLinks()	{
		}

		public static DicResource Resource(DicProduct product, int type, string name)	{
			DicResource resource = product.GetResource(type, name);
			if (resource == null && product.Id != 0 && product.Dictionary != null && product.Dictionary.MainProduct != null) {
				resource = product.Dictionary.MainProduct.GetResource(type, name);
			}
			return resource;
		}

		public static DicField Field(DicProduct product, string name)	{
			return (DicField)Resource(product, DicDictionary.Field, name);
		}

		internal static DicDataType DataType(DicProduct product, string name, string user)	{
			DicDataType dataType = (DicDataType)Resource(product, DicDictionary.DataType, name);
			if (dataType == null) {
				throw new FormatException("Dex.dic: " + user + " names an unknown data type '" + name + "'.");
			}
			return dataType;
		}
	}
}
