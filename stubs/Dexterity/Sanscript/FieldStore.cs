// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the run-time values of fields
// (globals and window fields), kept for as long as the stand-in runs.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// The value of one field instance. An array holds one cell per element, a composite one cell
	/// per component (a field of its own), anything else one value; list-type fields also hold
	/// their items.
	/// </summary>
	public sealed class FieldCell
	{
		private DicDataType _dataType;
		private SType _type;
		private object _value;
		private FieldCell[] _children;
		private ArrayList _components;
		private ArrayList _items = new ArrayList();

		/// <summary>
		/// Builds the cell of a field of dataType, arraySize elements (0: not an array), whose
		/// composite components are resolved in product.
		/// </summary>
		public FieldCell(DicProduct product, DicDataType dataType, int arraySize)	{
			_dataType = dataType;
			_type = Values.StorageOf(dataType);
			if (arraySize > 0) {
				_children = new FieldCell[arraySize];
				for (int i = 0; i < arraySize; i++) {
					_children[i] = new FieldCell(product, dataType, 0);
				}
				return;
			}
			if (dataType.IsComposite) {
				_components = new ArrayList();
				_children = new FieldCell[dataType.StaticValues.Count];
				for (int i = 0; i < _children.Length; i++) {
					string componentName = (string)dataType.StaticValues[i];
					DicField component = DicLinks.Field(product, componentName);
					if (component == null) {
						throw new SanscriptError("Composite '" + dataType.Name + "' names an unknown component field '" + componentName + "'.");
					}
					_components.Add(componentName);
					_children[i] = new FieldCell(component.Product, component.DataType, component.ArraySize);
				}
				return;
			}
			_value = Values.ClearValue(_type);
			for (int i = 0; i < dataType.StaticValues.Count; i++) {
				_items.Add(new ListItem((string)dataType.StaticValues[i], i + 1));
			}
		}

		public DicDataType DataType	{
			get { return _dataType; }
		}

		public bool IsArray	{
			get { return _children != null && _components == null; }
		}

		public bool IsComposite	{
			get { return _components != null; }
		}

		/// <summary>
		/// The items of a list field, in order; replaced whole by the calls that fill a list.
		/// </summary>
		public ArrayList Items	{
			get { return _items; }
		}

		public FieldCell Element(int index)	{
			if (!IsArray) {
				throw new SanscriptError("The field is not an array.");
			}
			if (index < 1 || index > _children.Length) {
				throw new SanscriptError("Array index " + index + " is out of range.");
			}
			return _children[index - 1];
		}

		/// <summary>
		/// Null when the composite has no component of that name.
		/// </summary>
		public FieldCell Component(string name)	{
			if (_components != null) {
				for (int i = 0; i < _components.Count; i++) {
					if (string.Compare((string)_components[i], name, StringComparison.OrdinalIgnoreCase) == 0) {
						return _children[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A composite reads as the text of its components joined; an array cannot be read whole.
		/// </summary>
		public object Value	{
			get {
				if (IsComposite) {
					string text = "";
					foreach (FieldCell child in _children) {
						text += Values.ToStr(child.Value);
					}
					return text;
				}
				if (IsArray) {
					throw new SanscriptError("An array field cannot be read as a whole.");
				}
				return _value;
			}
			set {
				if (_children != null) {
					throw new SanscriptError("An array or composite field cannot be assigned as a whole.");
				}
				_value = Values.Coerce(_type, value);
			}
		}

		/// <summary>
		/// Clears the value (every element or component of an array or composite).
		/// </summary>
		public void Clear()	{
			if (_children != null) {
				foreach (FieldCell child in _children) {
					child.Clear();
				}
			}	else {
				_value = Values.ClearValue(_type);
			}
		}

		/// <summary>
		/// Sets the value to the type's maximum (every element or component of an array or
		/// composite).
		/// </summary>
		public void Fill()	{
			if (_children != null) {
				foreach (FieldCell child in _children) {
					child.Fill();
				}
			}	else {
				_value = Values.FillValue(_type, _dataType.KeyableLength);
			}
		}
	}

	/// <summary>
	/// The field cells by instance: one per global field of a product, one per field of each
	/// window. Cells are made on first use.
	/// </summary>
	public sealed class FieldStore
	{
		private Hashtable _cells = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public FieldCell GetGlobal(DicField field)	{
			string key = "globals|" + field.Product.Id + "|" + field.Name;
			FieldCell cell = (FieldCell)_cells[key];
			if (cell == null) {
				cell = new FieldCell(field.Product, field.DataType, field.ArraySize);
				_cells[key] = cell;
			}
			return cell;
		}

		public FieldCell GetWindowField(DicWindowField field)	{
			DicWindow window = field.Window;
			string key = WindowKey(window) + field.Name;
			FieldCell cell = (FieldCell)_cells[key];
			if (cell == null) {
				cell = new FieldCell(window.Form.Product, field.DataType, field.ArraySize);
				_cells[key] = cell;
			}
			return cell;
		}

		/// <summary>
		/// Drops the cells of every field of a window, so that they start cleared again.
		/// </summary>
		public void ResetWindow(DicWindow window)	{
			foreach (DicWindowField field in window.Fields) {
				_cells.Remove(WindowKey(window) + field.Name);
			}
		}

		private static string WindowKey(DicWindow window)	{
			return "window|" + window.Form.Product.Id + "|" + window.Form.Name + "|" + window.Name + "|";
		}
	}
}
