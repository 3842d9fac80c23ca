// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the window-field statements
// (focus field, restart field, run script, move field, resize field) and the function library's
// Field_* calls. The state lives in DexterityHost.Forms.cs.
using System;

namespace Dexterity.Sanscript
{
	public sealed class FieldArea : ISanscriptArea
	{
		#region FIELD_PROP_* (index into FieldStatus.Properties)

		public const int PropVisible = 1;
		public const int PropDisabled = 2;
		public const int PropLocked = 3;
		public const int PropEditable = 4;
		public const int PropFocus = 5;
		public const int PropTabStop = 6;
		public const int PropAutoComplete = 7;
		public const int PropDefault = 8;
		public const int PropCancel = 9;
		public const int PropHyperspace = 10;
		public const int PropRequired = 11;

		#endregion

		public void Register()	{
			SanscriptLibrary.RegisterStatement("focus field", new StatementParser(ParseFieldStatement));
			SanscriptLibrary.RegisterStatement("run script", new StatementParser(ParseFieldStatement));
			SanscriptLibrary.RegisterStatement("restart field", new StatementParser(ParseRestart));
			SanscriptLibrary.RegisterStatement("move field", new StatementParser(ParseMoveOrResize));
			SanscriptLibrary.RegisterStatement("resize field", new StatementParser(ParseMoveOrResize));

			string[] properties = new string[] { "VISIBLE", "DISABLED", "LOCKED", "EDITABLE", "FOCUS", "TAB_STOP", "AUTOCOMPLETE", "DEFAULT", "CANCEL", "HYPERSPACE", "REQUIRED" };
			for (int i = 0; i < properties.Length; i++) {
				SanscriptLibrary.RegisterConstant("FIELD_PROP_" + properties[i], PropVisible + i);
			}

			SanscriptLibrary.RegisterFunction("Field_GetBooleanProperty", 2, 2, new SanscriptFunction(GetBooleanProperty));
			SanscriptLibrary.RegisterFunction("Field_SetBooleanProperty", 3, 3, new SanscriptFunction(SetBooleanProperty));
			SanscriptLibrary.RegisterFunction("Field_GetCaption", 1, 1, new SanscriptFunction(GetCaption));
			SanscriptLibrary.RegisterFunction("Field_SetCaption", 2, 2, new SanscriptFunction(SetCaption));
			SanscriptLibrary.RegisterFunction("Field_GetToolTip", 1, 1, new SanscriptFunction(GetToolTip));
			SanscriptLibrary.RegisterFunction("Field_SetToolTip", 2, 2, new SanscriptFunction(SetToolTip));
			SanscriptLibrary.RegisterFunction("Field_GetPosition", 3, 3, new SanscriptFunction(GetPosition));
			SanscriptLibrary.RegisterFunction("Field_GetSize", 3, 3, new SanscriptFunction(GetSize));
		}

		#region Statements

		/// <summary>
		/// focus field F; run script F; — F a window field.
		/// </summary>
		private static Stmt ParseFieldStatement(Compiler compiler, Token first)	{
			compiler.ExpectWord(first.Is("focus") ? "field" : "script");
			Expr field = FormArea.ParseReference(compiler, typeof(FieldExpr));
			compiler.ExpectSymbol(";");
			return new ActionStmt(first.Is("focus") ? new SanscriptProcedure(Focus) : new SanscriptProcedure(RunScript), field);
		}

		private static void Focus(ScriptRun run, Expr[] operands)	{
			FieldExpr field = (FieldExpr)operands[0];
			run.Host.FocusField(run, field.WindowField, field.GetCell(run));
		}

		/// <summary>
		/// Runs the field's change as the runtime does when its value changes.
		/// </summary>
		private static void RunScript(ScriptRun run, Expr[] operands)	{
			FieldExpr field = (FieldExpr)operands[0];
			run.Host.RunChange(run, field.WindowField, field.GetCell(run));
		}

		/// <summary>
		/// restart field; — the current field of the default window.
		/// </summary>
		private static Stmt ParseRestart(Compiler compiler, Token first)	{
			compiler.ExpectWord("field");
			compiler.ExpectSymbol(";");
			return new ActionStmt(new SanscriptProcedure(Restart));
		}

		private static void Restart(ScriptRun run, Expr[] operands)	{
			DicWindow window = run.DefaultWindow;
			if (window == null) {
				throw new SanscriptError("restart field needs a default window.");
			}
			run.Host.RestartField(window);
		}

		/// <summary>
		/// move field F to x, y; resize field F to width, height;
		/// </summary>
		private static Stmt ParseMoveOrResize(Compiler compiler, Token first)	{
			compiler.ExpectWord("field");
			Expr field = FormArea.ParseReference(compiler, typeof(FieldExpr));
			compiler.ExpectWord("to");
			Expr x = compiler.ParseExpression();
			compiler.ExpectSymbol(",");
			Expr y = compiler.ParseExpression();
			compiler.ExpectSymbol(";");
			return new ActionStmt(first.Is("move") ? new SanscriptProcedure(Move) : new SanscriptProcedure(Resize), field, x, y);
		}

		private static void Move(ScriptRun run, Expr[] operands)	{
			FieldStatus status = run.Host.GetFieldStatus(run, operands[0]);
			status.X = run.EvalInt(operands[1]);
			status.Y = run.EvalInt(operands[2]);
		}

		private static void Resize(ScriptRun run, Expr[] operands)	{
			FieldStatus status = run.Host.GetFieldStatus(run, operands[0]);
			status.Width = run.EvalInt(operands[1]);
			status.Height = run.EvalInt(operands[2]);
		}

		#endregion

		#region Functions

		private static int Property(ScriptRun run, Expr arg)	{
			int property = run.EvalInt(arg);
			if (property < PropVisible || property > PropRequired) {
				throw new SanscriptError("Unknown field property " + property + ".");
			}
			return property;
		}

		/// <summary>
		/// Field_GetBooleanProperty(field, FIELD_PROP_*); FIELD_PROP_FOCUS is whether it has focus.
		/// </summary>
		private static object GetBooleanProperty(ScriptRun run, Expr[] args)	{
			FieldStatus status = run.Host.GetFieldStatus(run, args[0]);
			int property = Property(run, args[1]);
			if (property == PropFocus) {
				return run.Host.FocusedCell == ((FieldExpr)args[0]).GetCell(run);
			}
			return status.Properties[property];
		}

		/// <summary>
		/// Setting FIELD_PROP_FOCUS moves focus to the field (true) or out of it (false).
		/// </summary>
		private static object SetBooleanProperty(ScriptRun run, Expr[] args)	{
			FieldStatus status = run.Host.GetFieldStatus(run, args[0]);
			int property = Property(run, args[1]);
			bool value = run.EvalBool(args[2]);
			FieldCell cell = ((FieldExpr)args[0]).GetCell(run);
			if (property != PropFocus) {
				status.Properties[property] = value;
				return true;
			}
			if (value) {
				return run.Host.FocusField(run, status.Field, cell);
			}
			return run.Host.FocusedCell != cell || run.Host.LeaveField(run);
		}

		private static object GetCaption(ScriptRun run, Expr[] args)	{
			return run.Host.GetFieldStatus(run, args[0]).Caption;
		}

		private static object SetCaption(ScriptRun run, Expr[] args)	{
			run.Host.GetFieldStatus(run, args[0]).Caption = run.EvalString(args[1]);
			return true;
		}

		private static object GetToolTip(ScriptRun run, Expr[] args)	{
			return run.Host.GetFieldStatus(run, args[0]).ToolTip;
		}

		private static object SetToolTip(ScriptRun run, Expr[] args)	{
			run.Host.GetFieldStatus(run, args[0]).ToolTip = run.EvalString(args[1]);
			return true;
		}

		/// <summary>
		/// Field_GetPosition(field, out x, out y).
		/// </summary>
		private static object GetPosition(ScriptRun run, Expr[] args)	{
			FieldStatus status = run.Host.GetFieldStatus(run, args[0]);
			run.Assign(args[1], status.X);
			run.Assign(args[2], status.Y);
			return true;
		}

		private static object GetSize(ScriptRun run, Expr[] args)	{
			FieldStatus status = run.Host.GetFieldStatus(run, args[0]);
			run.Assign(args[1], status.Width);
			run.Assign(args[2], status.Height);
			return true;
		}

		#endregion
	}
}
