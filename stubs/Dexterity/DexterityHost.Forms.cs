// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the run-time state of forms,
// windows and window fields (open, changed, title, position, size, state, scrolling-window lines,
// field properties, focus) and the runtime's own behaviour around them: opening and closing with
// their focus triggers, abort close, field focus, change scripts and restart field. It shows no
// window. What only a person does (moving focus, typing into a field, activating a window, a line
// of a scrolling window) is a public method here that behaves the same way.
using System;
using System.Collections;
using Dexterity.Sanscript;

namespace Dexterity
{
	/// <summary>
	/// A field's change script, as the runtime's own forms (Script Explorer) have them.
	/// </summary>
	public delegate void ChangeScript(ScriptRun run, DicWindowField field);

	/// <summary>
	/// An open form.
	/// </summary>
	public sealed class FormStatus
	{
		public bool Changed;
	}

	/// <summary>
	/// A window of an open form. State is 1 normal, 3 maximized, 4 minimized.
	/// </summary>
	public sealed class WindowStatus
	{
		public bool Open;
		public bool Changed;
		public string Title;
		public int X, Y, Width, Height;
		public int State = 1;
		/// <summary>Scrolling windows: the lines it holds.</summary>
		public int Lines;
	}

	/// <summary>
	/// The properties of a window field (or of one element or part), by FIELD_PROP_* number.
	/// </summary>
	public sealed class FieldStatus
	{
		public DicWindowField Field;
		public string Caption;
		public string ToolTip = "";
		public bool[] Properties;
		public int X, Y, Width, Height;
	}

	public sealed partial class DexterityHost
	{
		#region Focus types (TRIGGER_FOCUS_*)

		public const int FocusPre = 0;
		public const int FocusChange = 1;
		public const int FocusPost = 2;
		public const int FocusPrint = 3;
		public const int FocusActivate = 4;
		public const int FocusFill = 5;
		public const int FocusInsert = 6;
		public const int FocusDelete = 7;

		#endregion

		private static Hashtable _changeScripts = new Hashtable(StringComparer.OrdinalIgnoreCase);

		private Hashtable _openForms = new Hashtable();
		private Hashtable _windows = new Hashtable();
		/// <summary>FieldCell to FieldStatus.</summary>
		private Hashtable _fieldStatus = new Hashtable();
		private DicWindow _activeWindow;
		private DicWindowField _focusedField;
		private FieldCell _focusedCell;
		/// <summary>The focused field's value when focus entered it or its last change ran, for restart field.</summary>
		private object _focusedValue;
		/// <summary>Closes in progress, innermost last: object[] { DicForm or DicWindow, aborted }.</summary>
		private ArrayList _closing = new ArrayList();
		/// <summary>Changes in progress, innermost last: DictionaryEntry(DicWindowField, FieldCell).</summary>
		private ArrayList _changing = new ArrayList();
		private DicProduct _scriptExplorerProduct;

		/// <summary>
		/// Gives a field of one of the runtime's own forms its change script.
		/// </summary>
		public static void RegisterChangeScript(int productId, string formName, string windowName, string fieldName, ChangeScript script)	{
			_changeScripts[productId + "|" + formName + "|" + windowName + "|" + fieldName] = script;
		}

		#region State

		public bool IsOpen(DicForm form)	{
			return _openForms.ContainsKey(form);
		}

		/// <summary>
		/// A scrolling window is open while its form is.
		/// </summary>
		public bool IsOpen(DicWindow window)	{
			return IsOpen(window.Form) && (window.IsScrolling || GetWindowStatus(window).Open);
		}

		public bool IsChanged(DicForm form)	{
			if (!IsOpen(form)) {
				return false;
			}
			bool changed = ((FormStatus)_openForms[form]).Changed;
			foreach (DicWindow window in form.Windows) {
				changed = changed || GetWindowStatus(window).Changed;
			}
			return changed;
		}

		/// <summary>
		/// force changes / clear changes of a form (clearing clears its windows too) or a window.
		/// </summary>
		public void SetChanges(object formOrWindow, bool changed)	{
			DicForm form = formOrWindow as DicForm;
			DicWindow window = formOrWindow as DicWindow;
			if (!IsOpen(form != null ? form : window.Form)) {
				throw new SanscriptError("Form '" + (form != null ? form : window.Form).Name + "' is not open.");
			}
			if (window != null) {
				GetWindowStatus(window).Changed = changed;
				return;
			}
			((FormStatus)_openForms[form]).Changed = changed;
			if (!changed) {
				foreach (DicWindow formWindow in form.Windows) {
					GetWindowStatus(formWindow).Changed = false;
				}
			}
		}

		/// <summary>
		/// The window's state, kept after it closes until its form opens again.
		/// </summary>
		public WindowStatus GetWindowStatus(DicWindow window)	{
			WindowStatus status = (WindowStatus)_windows[window];
			if (status == null) {
				status = new WindowStatus();
				status.Title = window.Name;
				_windows[window] = status;
			}
			return status;
		}

		/// <summary>
		/// The properties of the field a FieldExpr names; an error for a global.
		/// </summary>
		public FieldStatus GetFieldStatus(ScriptRun run, Expr field)	{
			FieldExpr reference = field as FieldExpr;
			if (reference == null || reference.WindowField == null) {
				throw new SanscriptError("A window field is expected.");
			}
			FieldCell cell = reference.GetCell(run);
			FieldStatus status = (FieldStatus)_fieldStatus[cell];
			if (status == null) {
				status = new FieldStatus();
				status.Field = reference.WindowField;
				status.Caption = reference.WindowField.Name;
				// Visible, editable and tab stop at first (FieldArea's FIELD_PROP_* numbers).
				status.Properties = new bool[] { false, true, false, false, true, false, true, false, false, false, false, false };
				_fieldStatus[cell] = status;
			}
			return status;
		}

		public FieldCell FocusedCell	{
			get { return _focusedCell; }
		}

		/// <summary>
		/// The dictionary Script Explorer shows (system 5737); at first the main product.
		/// </summary>
		public DicProduct ScriptExplorerProduct	{
			get { return _scriptExplorerProduct != null ? _scriptExplorerProduct : _dictionary.MainProduct; }
			set { _scriptExplorerProduct = value; }
		}

		public DicWindow FocusedWindow	{
			get { return _focusedField == null ? null : _focusedField.Window; }
		}

		#endregion

		#region Forms and windows

		/// <summary>
		/// Opens a form that is not open: its window fields start cleared, then its main (first)
		/// window opens. Loading (pre, before) can cancel it.
		/// </summary>
		public void OpenForm(ScriptRun run, DicForm form)	{
			if (IsOpen(form) || FireFocus(run, form, null, FocusPre, AttachBefore)) {
				return;
			}
			foreach (DicWindow window in form.Windows) {
				_fields.ResetWindow(window);
				_windows.Remove(window);
			}
			foreach (FieldCell cell in new ArrayList(_fieldStatus.Keys)) {
				if (((FieldStatus)_fieldStatus[cell]).Field.Window.Form == form) {
					_fieldStatus.Remove(cell);
				}
			}
			_openForms[form] = new FormStatus();
			FireFocus(run, form, null, FocusPre, AttachAfter);
			DicWindow main = MainWindow(form);
			if (main != null) {
				OpenWindow(run, main);
			}
		}

		/// <summary>
		/// Closes a form: its post (before) triggers, then each open window last to first, then the
		/// form. False when a trigger cancels or abort close stops it; the form then stays open.
		/// </summary>
		public bool CloseForm(ScriptRun run, DicForm form)	{
			if (!IsOpen(form)) {
				return true;
			}
			object[] closing = new object[] { form, false };
			_closing.Add(closing);
			try {
				if (FireFocus(run, form, null, FocusPost, AttachBefore) || (bool)closing[1]) {
					return false;
				}
				for (int i = form.Windows.Count - 1; i >= 0; i--) {
					if (!CloseWindow(run, (DicWindow)form.Windows[i])) {
						return false;
					}
				}
			}	finally {
				_closing.Remove(closing);
			}
			_openForms.Remove(form);
			FireFocus(run, form, null, FocusPost, AttachAfter);
			return true;
		}

		/// <summary>
		/// Opens a window of an open form, or brings an open one to the front; either way it
		/// activates.
		/// </summary>
		public void OpenWindow(ScriptRun run, DicWindow window)	{
			if (!IsOpen(window.Form)) {
				throw new SanscriptError("Form '" + window.Form.Name + "' is not open.");
			}
			if (window.IsScrolling) {
				throw new SanscriptError("Scrolling window '" + window.Name + "' opens with its form.");
			}
			WindowStatus status = GetWindowStatus(window);
			if (!status.Open) {
				if (FireFocus(run, window, null, FocusPre, AttachBefore)) {
					return;
				}
				status.Open = true;
				FireFocus(run, window, null, FocusPre, AttachAfter);
			}
			ActivateWindow(run, window);
		}

		/// <summary>
		/// False when a trigger cancels the close or abort close stops it. Closing the main window
		/// closes the form.
		/// </summary>
		public bool CloseWindow(ScriptRun run, DicWindow window)	{
			if (window.IsScrolling || !IsOpen(window)) {
				return true;
			}
			object[] closing = new object[] { window, false };
			_closing.Add(closing);
			try {
				if (FireFocus(run, window, null, FocusPost, AttachBefore) || (bool)closing[1]) {
					return false;
				}
			}	finally {
				_closing.Remove(closing);
			}
			if (_focusedField != null && _focusedField.Window == window) {
				_focusedField = null;
				_focusedCell = null;
			}
			if (_activeWindow == window) {
				_activeWindow = null;
			}
			GetWindowStatus(window).Open = false;
			FireFocus(run, window, null, FocusPost, AttachAfter);
			foreach (object[] formClosing in _closing) {
				if (formClosing[0] == window.Form) {
					return true;
				}
			}
			return window != MainWindow(window.Form) || CloseForm(run, window.Form);
		}

		/// <summary>
		/// abort close: stops the innermost close in progress of the window, or else of the form.
		/// </summary>
		public void AbortClose(DicForm form, DicWindow window)	{
			for (int i = _closing.Count - 1; i >= 0; i--) {
				object[] closing = (object[])_closing[i];
				if (closing[0] == window || closing[0] == form) {
					closing[1] = true;
					return;
				}
			}
			throw new SanscriptError("abort close is valid only while the window or form closes.");
		}

		/// <summary>
		/// Makes an open window the active one; false when an activate (before) trigger cancels.
		/// The active window does not activate again.
		/// </summary>
		public bool ActivateWindow(ScriptRun run, DicWindow window)	{
			if (!IsOpen(window)) {
				throw new SanscriptError("Window '" + window.Name + "' is not open.");
			}
			if (window == _activeWindow) {
				return true;
			}
			if (FireFocus(run, window, null, FocusActivate, AttachBefore)) {
				return false;
			}
			_activeWindow = window;
			FireFocus(run, window, null, FocusActivate, AttachAfter);
			return true;
		}

		/// <summary>
		/// Prints the active window (the stand-in has no printer: only its print triggers run).
		/// False when there is none or a trigger cancels.
		/// </summary>
		public bool PrintWindow(ScriptRun run)	{
			DicWindow window = _activeWindow;
			if (window == null || FireFocus(run, window, null, FocusPrint, AttachBefore)) {
				return false;
			}
			FireFocus(run, window, null, FocusPrint, AttachAfter);
			return true;
		}

		/// <summary>
		/// fill window: the fill triggers run once for each line the scrolling window holds.
		/// </summary>
		public void FillWindow(ScriptRun run, DicWindow window)	{
			if (!window.IsScrolling || !IsOpen(window)) {
				throw new SanscriptError("'" + window.Name + "' is not an open scrolling window.");
			}
			for (int line = 0; line < GetWindowStatus(window).Lines; line++) {
				if (!FireFocus(run, window, null, FocusFill, AttachBefore)) {
					FireFocus(run, window, null, FocusFill, AttachAfter);
				}
			}
		}

		private static DicWindow MainWindow(DicForm form)	{
			foreach (DicWindow window in form.Windows) {
				if (!window.IsScrolling) {
					return window;
				}
			}
			return null;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Moves focus to a field of an open window: the focused field's exit (post) triggers, then
		/// the new one's enter (pre) triggers. False when a before trigger cancels; focus then stays
		/// where it was (or, when entering is cancelled, nowhere).
		/// </summary>
		public bool FocusField(ScriptRun run, DicWindowField field, FieldCell cell)	{
			if (!IsOpen(field.Window)) {
				throw new SanscriptError("Window '" + field.Window.Name + "' is not open.");
			}
			if (cell == _focusedCell) {
				return true;
			}
			if (!LeaveField(run) || FireFocus(run, field, cell, FocusPre, AttachBefore)) {
				return false;
			}
			_focusedField = field;
			_focusedCell = cell;
			_focusedValue = cell.IsArray || cell.IsComposite ? null : cell.Value;
			FireFocus(run, field, cell, FocusPre, AttachAfter);
			return true;
		}

		/// <summary>
		/// Focus leaves the focused field; false when an exit (before) trigger keeps it there.
		/// </summary>
		public bool LeaveField(ScriptRun run)	{
			DicWindowField field = _focusedField;
			FieldCell cell = _focusedCell;
			if (cell == null) {
				return true;
			}
			if (FireFocus(run, field, cell, FocusPost, AttachBefore)) {
				return false;
			}
			_focusedField = null;
			_focusedCell = null;
			FireFocus(run, field, cell, FocusPost, AttachAfter);
			return true;
		}

		/// <summary>
		/// The field's change: its change (before) triggers, which can cancel it, its change script
		/// and its change (after) triggers.
		/// </summary>
		public bool RunChange(ScriptRun run, DicWindowField field, FieldCell cell)	{
			_changing.Add(new DictionaryEntry(field, cell));
			try {
				if (FireFocus(run, field, cell, FocusChange, AttachBefore)) {
					return false;
				}
				DicForm form = field.Window.Form;
				ChangeScript script = (ChangeScript)_changeScripts[form.Product.Id + "|" + form.Name + "|" + field.Window.Name + "|" + field.Name];
				if (script != null) {
					script(run, field);
				}
				if (cell == _focusedCell && !cell.IsArray && !cell.IsComposite) {
					_focusedValue = cell.Value;
				}
				FireFocus(run, field, cell, FocusChange, AttachAfter);
				return true;
			}	finally {
				_changing.RemoveAt(_changing.Count - 1);
			}
		}

		/// <summary>
		/// restart field: the window's current field (the one whose change runs, else the focused
		/// one) gets back the value it had when focus entered it or its last change ran, or is
		/// cleared.
		/// </summary>
		public void RestartField(DicWindow window)	{
			FieldCell cell = null;
			for (int i = _changing.Count - 1; i >= 0 && cell == null; i--) {
				DictionaryEntry entry = (DictionaryEntry)_changing[i];
				if (((DicWindowField)entry.Key).Window == window) {
					cell = (FieldCell)entry.Value;
				}
			}
			if (cell == null && _focusedField != null && _focusedField.Window == window) {
				cell = _focusedCell;
			}
			if (cell == null) {
				throw new SanscriptError("Window '" + window.Name + "' has no current field to restart.");
			}
			if (cell == _focusedCell && _focusedValue != null) {
				cell.Value = _focusedValue;
			}	else {
				cell.Clear();
			}
		}

		#endregion

		#region What a person does

		/// <summary>
		/// A person moves focus to a field (a reference such as 'F' of window 'W' of form 'X', with
		/// [i] or :'part' where it names an element or part). False when a trigger keeps it out.
		/// </summary>
		public bool FocusField(short productId, string field)	{
			lock (_scriptLock) {
				ScriptRun run = NewRun(productId);
				FieldExpr reference = (FieldExpr)Reference(run.Product, field, typeof(FieldExpr));
				return FocusField(run, reference.WindowField, reference.GetCell(run));
			}
		}

		/// <summary>
		/// A person types a value into a field: focus moves there, the value changes, the window
		/// is marked changed and the field's change runs. False when a trigger cancels; a cancelled
		/// change is undone by restart field.
		/// </summary>
		public bool EnterValue(short productId, string field, object value)	{
			lock (_scriptLock) {
				ScriptRun run = NewRun(productId);
				FieldExpr reference = (FieldExpr)Reference(run.Product, field, typeof(FieldExpr));
				FieldCell cell = reference.GetCell(run);
				if (!FocusField(run, reference.WindowField, cell)) {
					return false;
				}
				cell.Value = value;
				GetWindowStatus(reference.WindowField.Window).Changed = true;
				return RunChange(run, reference.WindowField, cell);
			}
		}

		/// <summary>
		/// A person clicks an open window (window 'W' of form 'F'). False when a trigger cancels.
		/// </summary>
		public bool ActivateWindow(short productId, string window)	{
			lock (_scriptLock) {
				ScriptRun run = NewRun(productId);
				return ActivateWindow(run, ((WindowExpr)Reference(run.Product, window, typeof(WindowExpr))).Window);
			}
		}

		/// <summary>
		/// A person works a line of an open scrolling window: enters (focus type 0) or leaves (2)
		/// it, changes it (1), inserts (6) or deletes (7) one. False when a before trigger cancels.
		/// </summary>
		public bool ScrollLine(short productId, string window, int focusType)	{
			lock (_scriptLock) {
				ScriptRun run = NewRun(productId);
				DicWindow scrolling = ((WindowExpr)Reference(run.Product, window, typeof(WindowExpr))).Window;
				if (!scrolling.IsScrolling || !IsOpen(scrolling)) {
					throw new InvalidOperationException("'" + scrolling.Name + "' is not an open scrolling window.");
				}
				WindowStatus status = GetWindowStatus(scrolling);
				if (Array.IndexOf(new int[] { FocusPre, FocusChange, FocusPost, FocusInsert, FocusDelete }, focusType) < 0 || (focusType != FocusInsert && status.Lines == 0)) {
					throw new ArgumentOutOfRangeException("focusType", focusType, "No such line action on this window.");
				}
				if (FireFocus(run, scrolling, null, focusType, AttachBefore)) {
					return false;
				}
				status.Lines += focusType == FocusInsert ? 1 : focusType == FocusDelete ? -1 : 0;
				FireFocus(run, scrolling, null, focusType, AttachAfter);
				return true;
			}
		}

		#endregion

		/// <summary>
		/// A run outside any script, for what a person does and for trigger targets.
		/// </summary>
		private ScriptRun NewRun(short productId)	{
			return new ScriptRun(this, RequireProduct(productId), new CompiledScript(), null);
		}

		/// <summary>
		/// Compiles a reference (form 'F', window 'W' of form 'F', or a window field) in a product.
		/// Throws SanscriptCompileError when it does not resolve, ArgumentException when it is not
		/// of the type expected.
		/// </summary>
		public Expr Reference(DicProduct product, string text, Type type)	{
			Compiler compiler = new Compiler(this, product, text);
			Expr reference = compiler.ParsePrimary();
			if (compiler.Peek().Kind != TokenKind.End || !type.IsInstanceOfType(reference) || (reference is FieldExpr && ((FieldExpr)reference).WindowField == null)) {
				throw new ArgumentException("'" + text + "' is not a reference of the kind expected.");
			}
			return reference;
		}
	}
}
