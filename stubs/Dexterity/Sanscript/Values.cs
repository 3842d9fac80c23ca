// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the value model of its small
// Sanscript interpreter. Values are plain .NET objects: int for integer, long and tiny integer,
// decimal for currency, string for string and text, bool, DateTime for date and time, any object
// (or null) for reference.
using System;
using System.Collections;
using System.Globalization;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// The storage types of variables and fields.
	/// </summary>
	public enum SType
	{
		Integer,
		Long,
		TinyInteger,
		Currency,
		String,
		Boolean,
		Date,
		Time,
		Reference,
		Composite
	}

	/// <summary>
	/// Conversions, clear/fill values and the type names a declaration may use.
	/// </summary>
	public sealed class Values
	{
		private static readonly Hashtable _typeNames = CreateTypeNames();

		/// <summary>
		/// Storage type by control type number (DicDataType.ControlTypeNames order).
		/// </summary>
		private static readonly SType[] _controlStorage = new SType[] {
			SType.Integer, SType.Long, SType.Currency, SType.Currency, SType.String, SType.String, SType.Integer,
			SType.Long, SType.Integer, SType.Integer, SType.Integer, SType.Integer,
			SType.Boolean, SType.String, SType.Integer, SType.Composite, SType.Integer, SType.Integer,
			SType.Date, SType.Time, SType.Boolean, SType.Integer, SType.Integer, SType.Reference, SType.Reference,
			SType.Integer, SType.Integer, SType.Integer, SType.Currency, SType.TinyInteger, SType.Reference, SType.Reference };

		private Values()	{
		}

		private static Hashtable CreateTypeNames()	{
			Hashtable names = new Hashtable(StringComparer.OrdinalIgnoreCase);
			names["integer"] = SType.Integer;
			names["long"] = SType.Long;
			names["tinyinteger"] = SType.TinyInteger;
			names["currency"] = SType.Currency;
			names["vcurrency"] = SType.Currency;
			names["string"] = SType.String;
			names["text"] = SType.String;
			names["boolean"] = SType.Boolean;
			names["date"] = SType.Date;
			names["time"] = SType.Time;
			names["reference"] = SType.Reference;
			return names;
		}

		/// <summary>
		/// False when the name is not a type a local or parameter can be declared with.
		/// </summary>
		public static bool TryGetType(string name, out SType type)	{
			type = SType.Integer;
			if (!_typeNames.ContainsKey(name)) {
				return false;
			}
			type = (SType)_typeNames[name];
			return true;
		}

		public static SType StorageOf(DicDataType dataType)	{
			return _controlStorage[dataType.ControlType];
		}

		public static object ClearValue(SType type)	{
			switch (type) {
				case SType.Currency:
					return 0m;
				case SType.String:
					return "";
				case SType.Boolean:
					return false;
				case SType.Date:
				case SType.Time:
					return DateTime.MinValue;
				case SType.Reference:
					return null;
				default:
					return 0;
			}
		}

		/// <summary>
		/// The type's maximum value, as fill sets it.
		/// </summary>
		public static object FillValue(SType type, int length)	{
			switch (type) {
				case SType.Integer:
					return (int)short.MaxValue;
				case SType.Long:
					return int.MaxValue;
				case SType.TinyInteger:
					return (int)byte.MaxValue;
				case SType.Currency:
					return 99999999999999.99999m;
				case SType.String:
					return new string((char)255, length > 0 ? length : 255);
				case SType.Boolean:
					return true;
				case SType.Date:
					return new DateTime(9999, 12, 31);
				case SType.Time:
					return DateTime.MinValue.AddHours(23).AddMinutes(59).AddSeconds(59);
				default:
					throw new SanscriptError("Fill is not valid for this type.");
			}
		}

		/// <summary>
		/// Converts a value for storage in a variable or field of the given type.
		/// </summary>
		public static object Coerce(SType type, object value)	{
			switch (type) {
				case SType.Integer:
					return ToRange(value, short.MinValue, short.MaxValue);
				case SType.Long:
					return ToRange(value, int.MinValue, int.MaxValue);
				case SType.TinyInteger:
					return ToRange(value, 0, byte.MaxValue);
				case SType.Currency:
					return ToDecimal(value);
				case SType.String:
					return ToStr(value);
				case SType.Boolean:
					if (!(value is bool)) {
						throw new SanscriptError("A boolean value is expected.");
					}
					return value;
				case SType.Date:
				case SType.Time:
					if (!(value is DateTime)) {
						throw new SanscriptError("A date or time value is expected.");
					}
					return value;
				case SType.Reference:
					return value;
				default:
					throw new SanscriptError("A composite field cannot be assigned as a whole.");
			}
		}

		public static bool IsNumber(object value)	{
			return value is int || value is decimal;
		}

		public static int ToInt(object value)	{
			return (int)ToRange(value, int.MinValue, int.MaxValue);
		}

		private static object ToRange(object value, long min, long max)	{
			long number;
			if (value is int) {
				number = (int)value;
			}	else if (value is decimal) {
				number = (long)decimal.Truncate((decimal)value);
			}	else {
				throw new SanscriptError("A numeric value is expected.");
			}
			if (number < min || number > max) {
				throw new SanscriptError("The value " + number + " is out of range.");
			}
			return (int)number;
		}

		public static decimal ToDecimal(object value)	{
			if (value is int) {
				return (int)value;
			}
			if (value is decimal) {
				return (decimal)value;
			}
			throw new SanscriptError("A numeric value is expected.");
		}

		public static bool ToBool(object value)	{
			if (!(value is bool)) {
				throw new SanscriptError("A boolean value is expected.");
			}
			return (bool)value;
		}

		/// <summary>
		/// The text of a value, as str() gives it.
		/// </summary>
		public static string ToStr(object value)	{
			if (value == null) {
				return "";
			}
			if (value is bool) {
				return (bool)value ? "true" : "false";
			}
			if (value is DateTime) {
				return ((DateTime)value).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
			}
			if (value is decimal) {
				return ((decimal)value).ToString(CultureInfo.InvariantCulture);
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// -1, 0 or 1; numbers compare as numbers, everything else of the same type by its own
		/// order.
		/// </summary>
		public static int Compare(object left, object right)	{
			if (IsNumber(left) && IsNumber(right)) {
				return ToDecimal(left).CompareTo(ToDecimal(right));
			}
			if (left is string && right is string) {
				return string.CompareOrdinal((string)left, (string)right);
			}
			if (left is bool && right is bool) {
				return ((bool)left).CompareTo((bool)right);
			}
			if (left is DateTime && right is DateTime) {
				return ((DateTime)left).CompareTo((DateTime)right);
			}
			if (left == null || right == null) {
				return object.ReferenceEquals(left, right) ? 0 : 1;
			}
			throw new SanscriptError("Values of different types cannot be compared.");
		}
	}

	/// <summary>
	/// A local variable or parameter: a value, or for an array its elements (1-based).
	/// </summary>
	public sealed class Variable
	{
		private SType _type;
		private object _value;
		private object[] _elements;

		public Variable(SType type, int arraySize)	{
			_type = type;
			if (arraySize > 0) {
				_elements = new object[arraySize];
				for (int i = 0; i < arraySize; i++) {
					_elements[i] = Values.ClearValue(type);
				}
			}	else {
				_value = Values.ClearValue(type);
			}
		}

		public SType Type	{
			get { return _type; }
		}

		public bool IsArray	{
			get { return _elements != null; }
		}

		public object Get(int index)	{
			if (_elements == null) {
				return _value;
			}
			return _elements[CheckIndex(index)];
		}

		public void Set(int index, object value)	{
			if (_elements == null) {
				_value = Values.Coerce(_type, value);
			}	else {
				_elements[CheckIndex(index)] = Values.Coerce(_type, value);
			}
		}

		private int CheckIndex(int index)	{
			if (index < 1 || index > _elements.Length) {
				throw new SanscriptError("Array index " + index + " is out of range.");
			}
			return index - 1;
		}
	}

	/// <summary>
	/// One item of a list field: its text and its long item data.
	/// </summary>
	public sealed class ListItem
	{
		public string Text;
		public int Data;

		public ListItem(string text, int data)	{
			Text = text;
			Data = data;
		}
	}

	/// <summary>
	/// A run-time error of a script: it stops the script (or is caught by try … else), and its
	/// message becomes the error text returned to the caller.
	/// </summary>
	public class SanscriptError : Exception
	{
		private int _line;

		public SanscriptError(string message) : base(message)	{
		}

		public SanscriptError(string message, int line) : base(message)	{
			_line = line;
		}

		/// <summary>
		/// The script line, 0 while unknown.
		/// </summary>
		public int Line	{
			get { return _line; }
			set { _line = value; }
		}
	}

	/// <summary>
	/// A compile error: a name that does not resolve or text that does not parse. Reported before
	/// the first statement runs.
	/// </summary>
	public sealed class SanscriptCompileError : SanscriptError
	{
		public SanscriptCompileError(string message, int line) : base(message, line)	{
		}
	}
}
