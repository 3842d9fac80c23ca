// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the form statements (open form,
// close form, force/clear changes, default form/window, abort close), isopen() and changed(), and
// system 5124 (the tables attached to a form). The state lives in DexterityHost.Forms.cs.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// A statement of the form, window and field areas: its handler and compiled operands.
	/// </summary>
	public sealed class ActionStmt : Stmt
	{
		private SanscriptProcedure _action;
		private Expr[] _operands;

		public ActionStmt(SanscriptProcedure action, params Expr[] operands)	{
			_action = action;
			_operands = operands;
		}

		public override void Execute(ScriptRun run)	{
			_action(run, _operands);
		}
	}

	public sealed class FormArea : ISanscriptArea
	{
		public const int FormTables = 5124;

		public void Register()	{
			SanscriptLibrary.RegisterStatement("open form", new StatementParser(ParseFormStatement));
			SanscriptLibrary.RegisterStatement("close form", new StatementParser(ParseFormStatement));
			SanscriptLibrary.RegisterStatement("force changes", new StatementParser(ParseChanges));
			SanscriptLibrary.RegisterStatement("clear changes", new StatementParser(ParseChanges));
			SanscriptLibrary.RegisterStatement("default form", new StatementParser(ParseDefault));
			SanscriptLibrary.RegisterStatement("default window", new StatementParser(ParseDefault));
			SanscriptLibrary.RegisterStatement("abort close", new StatementParser(ParseAbortClose));

			SanscriptLibrary.RegisterFunction("isopen", 1, 1, new SanscriptFunction(IsOpen));
			SanscriptLibrary.RegisterFunction("changed", 1, 1, new SanscriptFunction(Changed));

			SanscriptLibrary.RegisterSystemCall(FormTables, 4, 4, new SanscriptProcedure(ListFormTables));
		}

		#region Parse helpers

		/// <summary>
		/// A reference of the given kind (FormExpr, WindowExpr or FieldExpr; a field must be a
		/// window field) at the compiler's position.
		/// </summary>
		public static Expr ParseReference(Compiler compiler, Type kind)	{
			Token first = compiler.Peek();
			Expr reference = compiler.ParsePrimary();
			if (!kind.IsInstanceOfType(reference) || (reference is FieldExpr && ((FieldExpr)reference).WindowField == null)) {
				throw new SanscriptCompileError("'" + first.Text + "' is not a " + kind.Name.Replace("Expr", "").ToLower() + " reference.", first.Line);
			}
			return reference;
		}

		/// <summary>
		/// The form or window a function argument evaluates to.
		/// </summary>
		public static object FormOrWindow(ScriptRun run, Expr arg)	{
			object target = run.Eval(arg);
			if (!(target is DicForm) && !(target is DicWindow)) {
				throw new SanscriptError("A form or window is expected.");
			}
			return target;
		}

		#endregion

		#region Statements

		/// <summary>
		/// open form F; close form F;
		/// </summary>
		private static Stmt ParseFormStatement(Compiler compiler, Token first)	{
			Expr form = ParseReference(compiler, typeof(FormExpr));
			compiler.ExpectSymbol(";");
			return new ActionStmt(first.Is("open") ? new SanscriptProcedure(OpenForm) : new SanscriptProcedure(CloseForm), form);
		}

		private static void OpenForm(ScriptRun run, Expr[] operands)	{
			run.Host.OpenForm(run, ((FormExpr)operands[0]).Form);
		}

		private static void CloseForm(ScriptRun run, Expr[] operands)	{
			run.Host.CloseForm(run, ((FormExpr)operands[0]).Form);
		}

		/// <summary>
		/// force changes form F; clear changes window W of form F;
		/// </summary>
		private static Stmt ParseChanges(Compiler compiler, Token first)	{
			compiler.ExpectWord("changes");
			Token target = compiler.Peek();
			Expr reference = target.Is("form") ? ParseReference(compiler, typeof(FormExpr)) : ParseReference(compiler, typeof(WindowExpr));
			compiler.ExpectSymbol(";");
			return new ActionStmt(new SanscriptProcedure(SetChanges), reference, new LiteralExpr(first.Is("force")));
		}

		private static void SetChanges(ScriptRun run, Expr[] operands)	{
			run.Host.SetChanges(run.Eval(operands[0]), (bool)operands[1].ConstantValue);
		}

		/// <summary>
		/// default form to 'F'; default window to 'W'; — the window is looked up in the default form
		/// when a statement uses it.
		/// </summary>
		private static Stmt ParseDefault(Compiler compiler, Token first)	{
			bool isForm = compiler.AcceptWord("form");
			if (!isForm) {
				compiler.ExpectWord("window");
			}
			compiler.ExpectWord("to");
			Token name = compiler.Next();
			Expr target = isForm ? (Expr)new FormExpr(compiler.ResolveForm(name)) : new LiteralExpr(name.Text);
			if (!Compiler.IsNameToken(name)) {
				throw new SanscriptCompileError("A window name is expected.", name.Line);
			}
			compiler.ExpectSymbol(";");
			return new ActionStmt(new SanscriptProcedure(SetDefault), target);
		}

		private static void SetDefault(ScriptRun run, Expr[] operands)	{
			if (operands[0] is FormExpr) {
				run.DefaultForm = ((FormExpr)operands[0]).Form;
			}	else {
				run.DefaultWindowName = (string)operands[0].ConstantValue;
			}
		}

		/// <summary>
		/// abort close; — stops the close in progress of the default window or form.
		/// </summary>
		private static Stmt ParseAbortClose(Compiler compiler, Token first)	{
			compiler.ExpectWord("close");
			compiler.ExpectSymbol(";");
			return new ActionStmt(new SanscriptProcedure(AbortClose));
		}

		private static void AbortClose(ScriptRun run, Expr[] operands)	{
			run.Host.AbortClose(run.DefaultForm, run.DefaultWindow);
		}

		#endregion

		#region Functions

		private static object IsOpen(ScriptRun run, Expr[] args)	{
			object target = FormOrWindow(run, args[0]);
			return target is DicForm ? run.Host.IsOpen((DicForm)target) : run.Host.IsOpen((DicWindow)target);
		}

		/// <summary>
		/// changed(form F) is true when the form or one of its windows has changes.
		/// </summary>
		private static object Changed(ScriptRun run, Expr[] args)	{
			object target = FormOrWindow(run, args[0]);
			return target is DicForm ? run.Host.IsChanged((DicForm)target) : run.Host.IsOpen((DicWindow)target) && run.Host.GetWindowStatus((DicWindow)target).Changed;
		}

		#endregion

		/// <summary>
		/// system 5124, form id, 0, list, list: the second list gets the names of the tables
		/// attached to the form of that id in the SYS_OLFD_SET_DICT dictionary.
		/// </summary>
		private static void ListFormTables(ScriptRun run, Expr[] args)	{
			DicForm form = (DicForm)run.OlfdProduct.GetResource(DicDictionary.Form, run.EvalInt(args[0]));
			ResourceArea.FillList(run.GetField(args[3]), form == null ? new ArrayList() : form.TableNames, false);
		}
	}
}
