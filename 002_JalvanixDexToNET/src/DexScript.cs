/*
 * Accumulates script source for a DexApplication and runs it against a product. Callers append
 * body text, field assignments and return statements. Parameters and locals are collected
 * separately, and ToString renders their declarations ahead of the body no matter when they were
 * added. A script built with an IDataHandler registers it with the application and keeps the index
 * returned, which every return statement writes into its call so values can be passed back;
 * Dispose gives that index back. At most one object value travels with an execution, set by a
 * reference field assignment.
 */
using System;
using System.IO;
using System.Text;

#pragma warning disable 1591

namespace Jalvanix.DexToNET
{
	public sealed class DexScript : IDisposable
	{
		private DexApplication _dexApp;
		/// <summary>
		/// Object handed to ExecuteSanscript together with the script text. Only a Reference field
		/// assignment sets it, and the body reads it through the iScriptObjRef parameter. ClearBody
		/// and Dispose reset it to null.
		/// </summary>
		private object _referenceObject;
		private StringBuilder _scriptBody;
		/// <summary>
		/// Index returned by AddDataHandler, or -1 when the script has no handler. Every
		/// return-statement builder checks it through ValidateDataHandler, and Dispose puts it back
		/// to -1 after removing the handler.
		/// </summary>
		private short _dataHandlerIndex = -1;
		private DexScriptParameterCollection _parameters = new DexScriptParameterCollection();
		private DexScriptLocalCollection _locals = new DexScriptLocalCollection();

		internal DexScript(DexApplication dexApp)	{
			_dexApp = dexApp;
			_scriptBody = new StringBuilder(1024);
		}

		/// <summary>
		/// Chains to the other constructor first so the body buffer exists, then registers the
		/// handler and keeps the index the application returns.
		/// </summary>
		internal DexScript(DexApplication dexApp, IDataHandler dataHandler) : this(dexApp)	{
			_dataHandlerIndex = dexApp.AddDataHandler(dataHandler);
		}

		/// <summary>
		/// Runs the same cleanup as Dispose, so a script that was never disposed still removes its
		/// handler from the application when collected.
		/// </summary>
		~DexScript()	{
			Dispose(false);
		}

		public DexApplication Application	{
			get { return _dexApp; }
		}

		public DexScriptLocalCollection Locals	{
			get { return _locals; }
		}

		private DexScriptParameterCollection Parameters	{
			get { return _parameters; }
		}

		internal short DataHandlerIndex	{
			get { return _dataHandlerIndex; }
		}

		/// <summary>
		/// Sum of the rendered parameter and local declaration lengths plus the body length;
		/// ToString uses it as the initial capacity of its builder.
		/// </summary>
		public int Length	{
			get { return _parameters.RenderedLength + _locals.RenderedLength + _scriptBody.Length; }
		}

		public void Append(string value)	{
			_scriptBody.Append(value);
		}

		public void Append(object value)	{
			_scriptBody.Append(value);
		}

		public void Append(char[] value)	{
			_scriptBody.Append(value);
		}

		[CLSCompliant(false)]
		public void Append(ulong value)	{
			_scriptBody.Append(value);
		}

		[CLSCompliant(false)]
		public void Append(uint value)	{
			_scriptBody.Append(value);
		}

		[CLSCompliant(false)]
		public void Append(ushort value)	{
			_scriptBody.Append(value);
		}

		public void Append(double value)	{
			_scriptBody.Append(value);
		}

		public void Append(float value)	{
			_scriptBody.Append(value);
		}

		public void Append(long value)	{
			_scriptBody.Append(value);
		}

		public void Append(int value)	{
			_scriptBody.Append(value);
		}

		public void Append(short value)	{
			_scriptBody.Append(value);
		}

		public void Append(char value)	{
			_scriptBody.Append(value);
		}

		public void Append(byte value)	{
			_scriptBody.Append(value);
		}

		[CLSCompliant(false)]
		public void Append(sbyte value)	{
			_scriptBody.Append(value);
		}

		/// <summary>
		/// Written out by hand because StringBuilder.Append(bool) produces True or False, while the
		/// generated statements use lower-case true and false.
		/// </summary>
		public void Append(bool value)	{
			_scriptBody.Append(value ? "true" : "false");
		}

		/// <summary>
		/// Month, day and year are written in that order, so DateTime.MinValue gives mkdate(1, 1,
		/// 1).
		/// </summary>
		public void AppendDate(DateTime value)	{
			Append("mkdate(");
			Append(value.Month);
			Append(", ");
			Append(value.Day);
			Append(", ");
			Append(value.Year);
			Append(")");
		}

		/// <summary>
		/// Hour, minute and second are written in that order, and fractions of a second are
		/// dropped; DateTime.MinValue gives mktime(0, 0, 0).
		/// </summary>
		public void AppendTime(DateTime value)	{
			Append("mktime(");
			Append(value.Hour);
			Append(", ");
			Append(value.Minute);
			Append(", ");
			Append(value.Second);
			Append(")");
		}

		public void AppendEscapedString(string value)	{
			Append(DexApplication.EscapeString(value));
		}

		public void Append(char value, int repeatCount)	{
			_scriptBody.Append(value, repeatCount);
		}

		/// <summary>
		/// Appends one statement chosen by the field's control type. Null, DBNull and the empty
		/// string become a clear field statement whatever the type. Date, Time, CheckBox and
		/// Boolean fields cast the value directly, so a value of another CLR type throws
		/// InvalidCastException before anything is appended.
		/// </summary>
		public void AppendFieldAssignment(IDexField field, object fieldValue)
		{
			if (fieldValue == null || fieldValue == DBNull.Value || (fieldValue is string && ((string) fieldValue).Length == 0)) {
				Append("clear field " + field.QualifiedName + ";\r\n");
				return;
			}
			switch (field.DataType.ControlType) {
				case DexControlType.String:
				case DexControlType.ComboBox:
					Append(field.QualifiedName + " = " + DexApplication.EscapeString(fieldValue.ToString()) + ";\r\n");
					break;
				case DexControlType.Text:
					// Text fields are cleared and then concatenated onto themselves, unlike String
					// fields, which are assigned the escaped value directly.
					Append("clear field " + field.QualifiedName + ";\r\n" + field.QualifiedName + " = " + field.QualifiedName + " + " + DexApplication.EscapeString(fieldValue.ToString()) + ";\r\n");
					break;
				case DexControlType.CheckBox:
				case DexControlType.Boolean:
					Append(field.QualifiedName + " = " + ((bool) fieldValue ? "true" : "false") + ";\r\n");
					break;
				case DexControlType.Date: {
					DateTime dateValue = (DateTime) fieldValue;
					Append(field.QualifiedName + " = mkdate(" + dateValue.Month.ToString() + ", " + dateValue.Day.ToString() + ", " + dateValue.Year.ToString() + ");\r\n");
					break;
				}
				case DexControlType.Time: {
					DateTime timeValue = (DateTime) fieldValue;
					Append(field.QualifiedName + " = mktime(" + timeValue.Hour.ToString() + ", " + timeValue.Minute.ToString() + ", " + timeValue.Second.ToString() + ");\r\n");
					break;
				}
				// An object cannot be written into the text. It is kept for Execute, and the body
				// refers to it through an In parameter named iScriptObjRef. A second reference
				// assignment throws because there is only one slot for the object.
				case DexControlType.Reference:
					if (_referenceObject != null) {
						throw new InvalidOperationException("Only one object/reference  field assignment statement can exist in a DexScript object at a time.");
					}
					_referenceObject = fieldValue;
					Parameters.Add("iScriptObjRef", DexPrimitiveDataType.Reference, DexParameterDirection.In);
					Append(field.QualifiedName + " = iScriptObjRef;\r\n");
					break;
				case DexControlType.Picture:
				case DexControlType.TreeView:
				case DexControlType.ListView:
					throw new InvalidOperationException("Assignments not supported for listview, treeview, and picture fields.");
				default:
					// The value's text goes in unquoted, so an int 42 on a field named f gives f =
					// 42;.
					Append(field.QualifiedName + " = " + Convert.ToString(fieldValue) + ";\r\n");
					break;
			}
		}

		/// <summary>
		/// Throws ArgumentException unless the product belongs to this same application instance.
		/// The overload that also passes the object is used only after a Reference assignment has
		/// stored one.
		/// </summary>
		public void Execute(DexProduct product)
		{
			if (_dexApp != product.Application) {
				throw new ArgumentException("Script cannot be executed against a Product belonging to a different DexApplication instance.", "product");
			}
			if (_referenceObject == null) {
				_dexApp.ExecuteSanscript(product.Id, ToString());
			}	else {
				_dexApp.ExecuteSanscript(product.Id, ToString(), _referenceObject);
			}
		}

		/// <summary>
		/// Takes a raw product id and skips the application check made by the public overload.
		/// </summary>
		internal void Execute(short productID)
		{
			if (_referenceObject == null) {
				_dexApp.ExecuteSanscript(productID, ToString());
			}	else {
				_dexApp.ExecuteSanscript(productID, ToString(), _referenceObject);
			}
		}

		/// <summary>
		/// Empties the body and drops the reference object. Parameters and locals that were already
		/// declared stay, and ToString still renders them.
		/// </summary>
		public void ClearBody()	{
			_scriptBody.Length = 0;
			_referenceObject = null;
		}

		/// <summary>
		/// Declares the boolean local lVoidBoolResult and passes it in place of a value from the
		/// caller. For example, with a product id of 5 and handler index 0 the emitted line is:
		/// call with name "DH_Return" in dictionary 5, 0, lVoidBoolResult;
		/// </summary>
		public void AddReturnStatement()
		{
			ValidateDataHandler();
			Locals.Add("lVoidBoolResult", DexPrimitiveDataType.Boolean);
			Append("call with name \"DH_Return\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", lVoidBoolResult;\r\n");
		}

		/// <summary>
		/// The variable name is written as given. Unlike the typed builders, this method
		/// substitutes no default for a null or empty name.
		/// </summary>
		public void AddReturnStatement(string sanScriptReturnVariableName)
		{
			ValidateDataHandler();
			Append("call with name \"DH_Return\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", " + sanScriptReturnVariableName + ";\r\n");
		}

		public void AddReturnStatement(string paramValue, bool returnLongText)
		{
			if (returnLongText) {
				AddTextReturnStatement(paramValue);
			}	else {
				AddStringReturnStatement(paramValue);
			}
		}

		public void AddReturnStatement(IDexField field)	{
			AddReturnStatement(field.DataType.ControlType, field.QualifiedName);
		}

		/// <summary>
		/// Maps a primitive data type to the matching typed return call. String and any type not
		/// listed fall back to the string form.
		/// </summary>
		public void AddReturnStatement(DexPrimitiveDataType dataType, string paramValue)
		{
			switch (dataType) {
				case DexPrimitiveDataType.Integer:
					AddIntegerReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Long:
					AddLongReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Boolean:
					AddBooleanReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.TinyInteger:
					AddTinyIntegerReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Currency:
				case DexPrimitiveDataType.VCurrency:
					AddCurrencyReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Date:
					AddDateReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Time:
					AddTimeReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Reference:
					AddObjectReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.Text:
					AddTextReturnStatement(paramValue);
					break;
				case DexPrimitiveDataType.String:
				default:
					AddStringReturnStatement(paramValue);
					break;
			}
		}

		/// <summary>
		/// Maps a field's control type to a typed return. List, radio and button controls return
		/// integers. A multi-select list box is wrapped in long(), and composite and unlisted types
		/// are wrapped in str(). Picture, tree view and list view fields return a null reference.
		/// </summary>
		public void AddReturnStatement(DexControlType controlType, string paramValue)
		{
			switch (controlType) {
				case DexControlType.String:
				case DexControlType.ComboBox:
					AddStringReturnStatement(paramValue);
					break;
				case DexControlType.Text:
					AddTextReturnStatement(paramValue);
					break;
				case DexControlType.None:
				case DexControlType.DropDownList:
				case DexControlType.NonNativeListBox:
				case DexControlType.RadioGroup:
				case DexControlType.RadioButton:
				case DexControlType.VisualSwitch:
				case DexControlType.PushButton:
				case DexControlType.HorizontalListBox:
				case DexControlType.ListBox:
				case DexControlType.ProgressIndicator:
				case DexControlType.ButtonDropList:
					AddIntegerReturnStatement(paramValue);
					break;
				case DexControlType.LongInteger:
					AddLongReturnStatement(paramValue);
					break;
				case DexControlType.MultiSelectListBox:
					AddLongReturnStatement("long(" + paramValue + ")");
					break;
				case DexControlType.CheckBox:
				case DexControlType.Boolean:
					AddBooleanReturnStatement(paramValue);
					break;
				case DexControlType.TinyInteger:
					AddTinyIntegerReturnStatement(paramValue);
					break;
				case DexControlType.Currency:
				case DexControlType.Real:
				case DexControlType.VCurrency:
					AddCurrencyReturnStatement(paramValue);
					break;
				case DexControlType.Date:
					AddDateReturnStatement(paramValue);
					break;
				case DexControlType.Time:
					AddTimeReturnStatement(paramValue);
					break;
				case DexControlType.Composite:
					AddStringReturnStatement("str(" + paramValue + ")");
					break;
				case DexControlType.Reference:
					AddObjectReturnStatement(paramValue);
					break;
				case DexControlType.Picture:
				case DexControlType.TreeView:
				case DexControlType.ListView:
					AddObjectReturnStatement("null");
					break;
				default:
					AddStringReturnStatement("str(" + paramValue + ")");
					break;
			}
		}

		/// <summary>
		/// Each typed builder below first requires a handler, then substitutes a literal for a null
		/// or empty argument. Here that literal is null; the others use an empty string literal, 0
		/// or false.
		/// </summary>
		public void AddObjectReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "null";
			}
			Append("call with name \"DH_ReturnReference\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		public void AddStringReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "\"\"";
			}
			Append("call with name \"DH_ReturnString\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		/// <summary>
		/// Routes the value through the text local lTextReturn, which is cleared and then
		/// concatenated with the value before that local is passed to DH_ReturnText.
		/// </summary>
		public void AddTextReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "\"\"";
			}
			_locals.Add("lTextReturn", DexPrimitiveDataType.Text);
			Append("clear lTextReturn;\r\nlTextReturn = lTextReturn + ");
			Append(paramValue);
			Append(";\r\n");
			Append("call with name \"DH_ReturnText\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", lTextReturn;\r\n");
		}

		public void AddTinyIntegerReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "0";
			}
			Append("call with name \"DH_ReturnTinyInteger\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		public void AddIntegerReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "0";
			}
			Append("call with name \"DH_ReturnInteger\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		public void AddLongReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "0";
			}
			Append("call with name \"DH_ReturnLong\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		public void AddBooleanReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "false";
			}
			Append("call with name \"DH_ReturnBoolean\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		public void AddCurrencyReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			if (paramValue == null || paramValue.Length < 1) {
				paramValue = "0";
			}
			Append("call with name \"DH_ReturnCurrency\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(paramValue);
			Append(";\r\n");
		}

		/// <summary>
		/// An empty argument becomes mkdate(1, 1, 1) through AppendDate. It is appended after the
		/// handler index so that it lands in the value position.
		/// </summary>
		public void AddDateReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			Append("call with name \"DH_ReturnDate\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			if (paramValue == null || paramValue.Length < 1) {
				AppendDate(DateTime.MinValue);
			}	else {
				Append(paramValue);
			}
			Append(";\r\n");
		}

		public void AddTimeReturnStatement(string paramValue)
		{
			ValidateDataHandler();
			Append("call with name \"DH_ReturnTime\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			if (paramValue == null || paramValue.Length < 1) {
				AppendTime(DateTime.MinValue);
			}	else {
				Append(paramValue);
			}
			Append(";\r\n");
		}

		/// <summary>
		/// Passes two values in one call, each with its own default: 0 for the integer and an empty
		/// string literal for the string.
		/// </summary>
		public void AddIntegerAndStringReturnStatement(string shortValue, string stringValue)
		{
			ValidateDataHandler();
			if (shortValue == null || shortValue.Length < 1) {
				shortValue = "0";
			}
			if (stringValue == null || stringValue.Length < 1) {
				stringValue = "\"\"";
			}
			Append("call with name \"DH_ReturnIntegerAndString\" in dictionary ");
			Append(_dexApp.DexToNETProductId);
			Append(", ");
			Append(_dataHandlerIndex);
			Append(", ");
			Append(shortValue);
			Append(", ");
			Append(stringValue);
			Append(";\r\n");
		}

		/// <summary>
		/// Turns the whole rendered script into statements that rebuild it inside another script's
		/// variable. Each line becomes a quoted literal with its double quotes doubled, and
		/// consecutive lines are joined with lineTerminator. For the lines a = "x"; and b = 1; with
		/// variable v and terminator T, the output is clear v; then v = v, then + "a = ""x"";" + T,
		/// then + "b = 1";. An empty script yields v = v followed by a lone semicolon.
		/// </summary>
		public string ToEmbeddableScriptString(string sanScriptVar, string lineTerminator)
		{
			StringBuilder result = new StringBuilder(32767);
			result.Append("clear " + sanScriptVar + ";\r\n");
			result.Append(sanScriptVar + " = " + sanScriptVar + "\r\n");
			// ReadLine strips line endings, so the original line breaks survive only as
			// lineTerminator.
			using (StringReader reader = new StringReader(ToString())) {
				bool firstLine = true;
				string line;
				while ((line = reader.ReadLine()) != null) {
					if (!firstLine) {
						result.Append(" + " + lineTerminator + "\r\n");
					}
					firstLine = false;
					result.Append("\t+ \"");
					foreach (char ch in line) {
						if (ch == '"') {
							result.Append("\"\"");
						}	else {
							result.Append(ch);
						}
					}
					result.Append("\"");
				}
			}
			result.Append(";\r\n");
			return result.ToString();
		}

		/// <summary>
		/// Renders every parameter declaration, then every local, then the body, so declarations
		/// always precede the statements however late they were added.
		/// </summary>
		public override string ToString()
		{
			StringBuilder script = new StringBuilder(Length);
			for (int i = 0; i < _parameters.Count; i++) {
				_parameters[i].RenderToScript(script);
			}
			for (int i = 0; i < _locals.Count; i++) {
				_locals[i].RenderToScript(script);
			}
			script.Append(_scriptBody);
			return script.ToString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Resetting the index to -1 means a repeated call does not remove the handler a second
		/// time.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_dataHandlerIndex != -1) {
				_dexApp.RemoveDataHandler(_dataHandlerIndex);
				_dataHandlerIndex = -1;
			}
			_referenceObject = null;
		}

		/// <summary>
		/// Every DH_ call builder calls this before appending anything. The
		/// InvalidOperationException it throws therefore leaves the body unchanged.
		/// </summary>
		private void ValidateDataHandler()
		{
			if (_dataHandlerIndex == -1) {
				throw new InvalidOperationException("There is no IDataHandler object associated with this script object so data cannot be returned.");
			}
		}
	}
}
#pragma warning restore 1591
