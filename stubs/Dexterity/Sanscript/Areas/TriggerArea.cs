// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): trigger registration through the
// function library (Trigger_RegisterFocusByName, …DatabaseByName, …ProcedureByName,
// …FunctionByName, Trigger_Unregister) and the DexToNET dictionary's D2N_RegisterFormMenuTrigger
// and D2N_UnregisterTrigger. Registrations live in DexterityHost.Triggers.cs, which fires them.
using System;

namespace Dexterity.Sanscript
{
	public sealed class TriggerArea : ISanscriptArea
	{
		/// <summary>
		/// What a registration function returns when the resource does not resolve or the trigger
		/// does not apply to it; 0 (SY_NOERR) is success.
		/// </summary>
		public const int Failed = 1;
		public const int FormMenuType = 1;

		private static readonly int[] _formFocus = new int[] { DexterityHost.FocusPre, DexterityHost.FocusPost };
		private static readonly int[] _windowFocus = new int[] { DexterityHost.FocusPre, DexterityHost.FocusPost, DexterityHost.FocusPrint, DexterityHost.FocusActivate };
		private static readonly int[] _scrollingFocus = new int[] { DexterityHost.FocusPre, DexterityHost.FocusPost, DexterityHost.FocusChange, DexterityHost.FocusFill, DexterityHost.FocusInsert, DexterityHost.FocusDelete };
		private static readonly int[] _fieldFocus = new int[] { DexterityHost.FocusPre, DexterityHost.FocusChange, DexterityHost.FocusPost };

		public void Register()	{
			SanscriptLibrary.RegisterConstant("TRIGGER_FOCUS_FILL", DexterityHost.FocusFill);
			SanscriptLibrary.RegisterConstant("TRIGGER_AFTER_ORIGINAL", DexterityHost.AttachAfter);

			SanscriptLibrary.RegisterFunction("Trigger_RegisterFocusByName", 6, 6, new SanscriptFunction(RegisterFocus));
			SanscriptLibrary.RegisterFunction("Trigger_RegisterDatabaseByName", 6, 6, new SanscriptFunction(RegisterDatabase));
			SanscriptLibrary.RegisterFunction("Trigger_RegisterProcedureByName", 5, 5, new SanscriptFunction(RegisterProcedure));
			SanscriptLibrary.RegisterFunction("Trigger_RegisterFunctionByName", 5, 5, new SanscriptFunction(RegisterFunction));
			SanscriptLibrary.RegisterFunction("Trigger_Unregister", 1, 1, new SanscriptFunction(Unregister));
			SanscriptLibrary.RegisterFunction("D2N_RegisterFormMenuTrigger", 6, 6, new SanscriptFunction(RegisterFormMenu));
			SanscriptLibrary.RegisterFunction("D2N_UnregisterTrigger", 2, 2, new SanscriptFunction(UnregisterFormMenu));
		}

		/// <summary>
		/// True when the argument is script &lt;name&gt;, the procedure the trigger runs.
		/// </summary>
		private static bool Runs(Expr arg, string procedure)	{
			ScriptExpr script = arg as ScriptExpr;
			return script != null && string.Compare(script.Procedure.Name, procedure, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Trigger_RegisterFocusByName(product, "form 'F'" | "window 'W' of form 'F'" | "'Fld' of
		/// window 'W' of form 'F'", focus type, attach, script Trigger_Focus, out tag).
		/// </summary>
		private static object RegisterFocus(ScriptRun run, Expr[] args)	{
			DicProduct product = run.GetProduct(args[0]);
			int focusType = run.EvalInt(args[2]);
			int attach = run.EvalInt(args[3]);
			Expr target;
			try {
				target = run.Host.Reference(product, run.EvalString(args[1]), typeof(Expr));
			}	catch (SanscriptCompileError) {
				return Failed;
			}	catch (ArgumentException) {
				return Failed;
			}
			int[] applies = _fieldFocus;
			if (target is FormExpr) {
				applies = _formFocus;
			}	else if (target is WindowExpr) {
				applies = ((WindowExpr)target).Window.IsScrolling ? _scrollingFocus : _windowFocus;
			}
			if (!(target is FormExpr || target is WindowExpr || target is FieldExpr) || Array.IndexOf(applies, focusType) < 0 || (attach != DexterityHost.AttachBefore && attach != DexterityHost.AttachAfter) || !Runs(args[4], "Trigger_Focus")) {
				return Failed;
			}
			TriggerRegistration trigger = run.Host.AddTrigger(TriggerKind.Focus, product.Id);
			trigger.Target = target;
			trigger.FocusType = focusType;
			trigger.Attach = attach;
			run.Assign(args[5], (int)trigger.Tag);
			return 0;
		}

		/// <summary>
		/// Trigger_RegisterDatabaseByName(product, "table", "form" or "", operations, script
		/// Trigger_Database, out tag).
		/// </summary>
		private static object RegisterDatabase(ScriptRun run, Expr[] args)	{
			DicProduct product = run.GetProduct(args[0]);
			DicTable table = DicLinks.Resource(product, DicDictionary.Table, run.EvalString(args[1])) as DicTable;
			string formName = run.EvalString(args[2]);
			DicForm form = formName.Length == 0 ? null : (DicForm)DicLinks.Resource(product, DicDictionary.Form, formName);
			int operation = run.EvalInt(args[3]);
			if (table == null || (formName.Length > 0 && form == null) || operation < 1 || operation > 31 || !Runs(args[4], "Trigger_Database")) {
				return Failed;
			}
			TriggerRegistration trigger = run.Host.AddTrigger(TriggerKind.Database, product.Id);
			trigger.Table = table;
			trigger.Form = form;
			trigger.Operation = operation;
			run.Assign(args[5], (int)trigger.Tag);
			return 0;
		}

		private static object RegisterProcedure(ScriptRun run, Expr[] args)	{
			return RegisterMethod(run, args, DicDictionary.Procedure);
		}

		private static object RegisterFunction(ScriptRun run, Expr[] args)	{
			return RegisterMethod(run, args, DicDictionary.Function);
		}

		/// <summary>
		/// Trigger_Register…ByName(product, "'Name'", attach, script Trigger_Method, out tag); the
		/// name may come with its quotes.
		/// </summary>
		private static object RegisterMethod(ScriptRun run, Expr[] args, int type)	{
			DicProduct product = run.GetProduct(args[0]);
			DicResource method = DicLinks.Resource(product, type, Unquote(run.EvalString(args[1])));
			int attach = run.EvalInt(args[2]);
			if (method == null || (attach != DexterityHost.AttachBefore && attach != DexterityHost.AttachAfter) || !Runs(args[3], "Trigger_Method")) {
				return Failed;
			}
			TriggerRegistration trigger = run.Host.AddTrigger(TriggerKind.Method, product.Id);
			trigger.Method = method;
			trigger.Attach = attach;
			run.Assign(args[4], (int)trigger.Tag);
			return 0;
		}

		/// <summary>
		/// Trigger_Unregister(tag): false when no focus, method or database trigger has the tag.
		/// </summary>
		private static object Unregister(ScriptRun run, Expr[] args)	{
			TriggerRegistration trigger = run.Host.GetTrigger(run.EvalInt(args[0]));
			return trigger != null && trigger.Kind != TriggerKind.FormMenu && run.Host.RemoveTrigger(trigger.Tag);
		}

		/// <summary>
		/// D2N_RegisterFormMenuTrigger(product, "'Form'", menu text, accelerator, out type, out
		/// tag): adds the item to the form's Extras menu.
		/// </summary>
		private static object RegisterFormMenu(ScriptRun run, Expr[] args)	{
			DicProduct product = run.GetProduct(args[0]);
			DicForm form = (DicForm)DicLinks.Resource(product, DicDictionary.Form, Unquote(run.EvalString(args[1])));
			if (form == null) {
				return Failed;
			}
			TriggerRegistration trigger = run.Host.AddTrigger(TriggerKind.FormMenu, product.Id);
			trigger.Form = form;
			trigger.MenuText = run.EvalString(args[2]);
			run.Assign(args[4], FormMenuType);
			run.Assign(args[5], (int)trigger.Tag);
			return 0;
		}

		/// <summary>
		/// D2N_UnregisterTrigger(type, tag): removes a form menu item; false when there is none.
		/// </summary>
		private static object UnregisterFormMenu(ScriptRun run, Expr[] args)	{
			TriggerRegistration trigger = run.Host.GetTrigger(run.EvalInt(args[1]));
			return trigger != null && trigger.Kind == TriggerKind.FormMenu && run.EvalInt(args[0]) == FormMenuType && run.Host.RemoveTrigger(trigger.Tag);
		}

		private static string Unquote(string name)	{
			return name.Length > 1 && name.StartsWith("'") && name.EndsWith("'") ? name.Substring(1, name.Length - 2) : name;
		}
	}
}
