// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the triggers registered through
// the function library (Trigger_Register*ByName) and the DexToNET dictionary
// (D2N_RegisterFormMenuTrigger), and how they fire: the runtime runs the procedure the trigger
// names (the DexToNET chunk's Trigger_Focus, Trigger_Method or Trigger_Database), which hands the
// tag to the manager's trigger executor. What only a person does at the runtime (a table
// operation from its own windows, a procedure its own scripts call, a form-menu click) is a public
// method here that fires the same way.
using System;
using System.Collections;
using Dexterity.Sanscript;

namespace Dexterity
{
	public enum TriggerKind
	{
		Focus,
		Method,
		Database,
		FormMenu
	}

	/// <summary>
	/// One registered trigger and what it watches.
	/// </summary>
	public sealed class TriggerRegistration
	{
		public short Tag;
		public TriggerKind Kind;
		/// <summary>The product the trigger was registered for, passed on as the initiating product.</summary>
		public short ProductId;
		/// <summary>Focus: the form, window or window field (FormExpr, WindowExpr or FieldExpr).</summary>
		public Expr Target;
		public int FocusType;
		public int Attach;
		/// <summary>Method: the procedure or function.</summary>
		public DicResource Method;
		/// <summary>Database: the table.</summary>
		public DicTable Table;
		/// <summary>Database: the form, or null for every form; form menu: the form.</summary>
		public DicForm Form;
		/// <summary>Database: the table operations (1, 2, 4, 8, 16 and their sums).</summary>
		public int Operation;
		public string MenuText;
	}

	public sealed partial class DexterityHost
	{
		public const int AttachBefore = 1;
		public const int AttachAfter = 2;

		/// <summary>
		/// In registration order.
		/// </summary>
		private ArrayList _triggers = new ArrayList();
		private short _lastTag;

		#region Registration

		/// <summary>
		/// The registered triggers, in registration order.
		/// </summary>
		public IList Triggers	{
			get { return ArrayList.ReadOnly(_triggers); }
		}

		/// <summary>
		/// A new registration with a tag unique across every kind.
		/// </summary>
		public TriggerRegistration AddTrigger(TriggerKind kind, short productId)	{
			TriggerRegistration trigger = new TriggerRegistration();
			trigger.Tag = ++_lastTag;
			trigger.Kind = kind;
			trigger.ProductId = productId;
			_triggers.Add(trigger);
			return trigger;
		}

		/// <summary>
		/// Null for a tag that is not registered.
		/// </summary>
		public TriggerRegistration GetTrigger(int tag)	{
			foreach (TriggerRegistration trigger in _triggers) {
				if (trigger.Tag == tag) {
					return trigger;
				}
			}
			return null;
		}

		/// <summary>
		/// False when nothing is registered under the tag.
		/// </summary>
		public bool RemoveTrigger(int tag)	{
			TriggerRegistration trigger = GetTrigger(tag);
			_triggers.Remove(trigger);
			return trigger != null;
		}

		#endregion

		#region Firing

		/// <summary>
		/// Runs Trigger_Focus for each focus trigger of focusType and attach on target (a DicForm, a
		/// DicWindow, or a DicWindowField with the cell of the element or part the event happens to).
		/// True when a before trigger cancels; the ones after it are not run.
		/// </summary>
		public bool FireFocus(ScriptRun run, object target, FieldCell cell, int focusType, int attach)	{
			foreach (TriggerRegistration trigger in _triggers.ToArray()) {
				if (trigger.Kind == TriggerKind.Focus && trigger.FocusType == focusType && trigger.Attach == attach && _triggers.Contains(trigger) && Watches(run, trigger.Target, target, cell)) {
					if (_manager.GetTriggerExecutor().ExecuteFocusTrigger(trigger.Tag, trigger.ProductId) && attach == AttachBefore) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A trigger on a whole array or composite field watches each of its elements and parts.
		/// </summary>
		private static bool Watches(ScriptRun run, Expr watched, object target, FieldCell cell)	{
			if (watched is FormExpr) {
				return ((FormExpr)watched).Form == target;
			}
			if (watched is WindowExpr) {
				return ((WindowExpr)watched).Window == target;
			}
			FieldExpr field = (FieldExpr)watched;
			if (field.WindowField != target) {
				return false;
			}
			FieldCell watchedCell = field.GetCell(run);
			return watchedCell == cell || watchedCell.IsArray || watchedCell.IsComposite;
		}

		/// <summary>
		/// The runtime's own scripts call a procedure (resourceType 21) or function (62) of a
		/// product: Trigger_Method runs for its before triggers, then for its after triggers.
		/// </summary>
		public void CallMethod(short productId, int resourceType, string name)	{
			lock (_scriptLock) {
				DicResource method = null;
				if (resourceType == DicDictionary.Procedure || resourceType == DicDictionary.Function) {
					method = DicLinks.Resource(RequireProduct(productId), resourceType, name);
				}
				if (method == null) {
					throw new ArgumentException("No procedure or function '" + name + "' of that type.", "name");
				}
				FireMethod(method, AttachBefore);
				FireMethod(method, AttachAfter);
			}
		}

		private void FireMethod(DicResource method, int attach)	{
			foreach (TriggerRegistration trigger in _triggers.ToArray()) {
				if (trigger.Kind == TriggerKind.Method && trigger.Method == method && trigger.Attach == attach && _triggers.Contains(trigger)) {
					_manager.GetTriggerExecutor().ExecuteMethodTrigger(trigger.Tag, trigger.ProductId);
				}
			}
		}

		/// <summary>
		/// A table operation (1 read, 2 read with lock, 4 add, 8 update, 16 delete) from one of the
		/// runtime's windows, on an open form or (formName null or "") from none: Trigger_Database
		/// runs for the table's product-wide triggers and those of that form. False when one
		/// cancels the operation.
		/// </summary>
		public bool TableOperation(short productId, string tableName, string formName, int operation)	{
			lock (_scriptLock) {
				DicProduct product = RequireProduct(productId);
				DicTable table = (DicTable)DicLinks.Resource(product, DicDictionary.Table, tableName);
				if (table == null) {
					throw new ArgumentException("Unknown table '" + tableName + "'.", "tableName");
				}
				DicForm form = null;
				if (formName != null && formName.Length > 0) {
					form = RequireOpenForm(product, formName);
				}
				foreach (TriggerRegistration trigger in _triggers.ToArray()) {
					if (trigger.Kind == TriggerKind.Database && trigger.Table == table && (trigger.Form == null || trigger.Form == form) && (trigger.Operation & operation) != 0 && _triggers.Contains(trigger)) {
						if (_manager.GetTriggerExecutor().ExecuteDatabaseTrigger(trigger.Tag, trigger.ProductId, 0, (short)operation)) {
							return false;
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// A person chooses an item added to the Extras menu of an open form; the runtime raises its
		/// form menu trigger and returns the answer.
		/// </summary>
		public bool ClickFormMenu(short productId, string formName, string menuText)	{
			lock (_scriptLock) {
				DicForm form = RequireOpenForm(RequireProduct(productId), formName);
				foreach (TriggerRegistration trigger in _triggers.ToArray()) {
					if (trigger.Kind == TriggerKind.FormMenu && trigger.Form == form && trigger.MenuText == menuText) {
						return _manager.GetTriggerExecutor().ExecuteFormMenuTrigger(trigger.Tag);
					}
				}
				throw new ArgumentException("Form '" + formName + "' has no menu item '" + menuText + "'.", "menuText");
			}
		}

		#endregion

		private DicProduct RequireProduct(short productId)	{
			DicProduct product = _dictionary.GetProduct(productId);
			if (product == null) {
				throw new ArgumentException("Product " + productId + " is not in the launch set.", "productId");
			}
			return product;
		}

		private DicForm RequireOpenForm(DicProduct product, string formName)	{
			DicForm form = (DicForm)DicLinks.Resource(product, DicDictionary.Form, formName);
			if (form == null) {
				throw new ArgumentException("Unknown form '" + formName + "'.", "formName");
			}
			if (!IsOpen(form)) {
				throw new InvalidOperationException("Form '" + formName + "' is not open.");
			}
			return form;
		}
	}
}
