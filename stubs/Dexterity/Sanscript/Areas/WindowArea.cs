// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the window statements (open,
// close, fill, move, resize, set title) and the function library's Window_* and Menu_Invoke calls.
// The state lives in DexterityHost.Forms.cs.
using System;

namespace Dexterity.Sanscript
{
	public sealed class WindowArea : ISanscriptArea
	{
		public const int MenuActionPrint = 1;

		public void Register()	{
			SanscriptLibrary.RegisterStatement("open window", new StatementParser(ParseWindowStatement));
			SanscriptLibrary.RegisterStatement("close window", new StatementParser(ParseWindowStatement));
			SanscriptLibrary.RegisterStatement("fill window", new StatementParser(ParseWindowStatement));
			SanscriptLibrary.RegisterStatement("move window", new StatementParser(ParseMoveOrResize));
			SanscriptLibrary.RegisterStatement("resize window", new StatementParser(ParseMoveOrResize));
			SanscriptLibrary.RegisterStatement("set title", new StatementParser(ParseSetTitle));

			SanscriptLibrary.RegisterConstant("MENU_ACTION_PRINT", MenuActionPrint);

			SanscriptLibrary.RegisterFunction("Window_GetTitle", 1, 1, new SanscriptFunction(GetTitle));
			SanscriptLibrary.RegisterFunction("Window_GetPosition", 3, 3, new SanscriptFunction(GetPosition));
			SanscriptLibrary.RegisterFunction("Window_GetSize", 3, 3, new SanscriptFunction(GetSize));
			SanscriptLibrary.RegisterFunction("Window_SetState", 2, 2, new SanscriptFunction(SetState));
			SanscriptLibrary.RegisterFunction("Window_SetBaseSize", 3, 3, new SanscriptFunction(SetBaseSize));
			SanscriptLibrary.RegisterFunction("Window_ForceRedraw", 1, 1, new SanscriptFunction(ForceRedraw));
			SanscriptLibrary.RegisterFunction("Window_PullFocus", 1, 1, new SanscriptFunction(PullFocus));
			SanscriptLibrary.RegisterFunction("Menu_Invoke", 1, 1, new SanscriptFunction(MenuInvoke));
		}

		/// <summary>
		/// The window a function argument evaluates to.
		/// </summary>
		private static DicWindow GetWindow(ScriptRun run, Expr arg)	{
			DicWindow window = run.Eval(arg) as DicWindow;
			if (window == null) {
				throw new SanscriptError("A window is expected.");
			}
			return window;
		}

		#region Statements

		/// <summary>
		/// open window W; close window W; fill window W;
		/// </summary>
		private static Stmt ParseWindowStatement(Compiler compiler, Token first)	{
			Expr window = FormArea.ParseReference(compiler, typeof(WindowExpr));
			compiler.ExpectSymbol(";");
			if (first.Is("open")) {
				return new ActionStmt(new SanscriptProcedure(OpenWindow), window);
			}
			return new ActionStmt(first.Is("close") ? new SanscriptProcedure(CloseWindow) : new SanscriptProcedure(FillWindow), window);
		}

		private static void OpenWindow(ScriptRun run, Expr[] operands)	{
			run.Host.OpenWindow(run, ((WindowExpr)operands[0]).Window);
		}

		private static void CloseWindow(ScriptRun run, Expr[] operands)	{
			run.Host.CloseWindow(run, ((WindowExpr)operands[0]).Window);
		}

		private static void FillWindow(ScriptRun run, Expr[] operands)	{
			run.Host.FillWindow(run, ((WindowExpr)operands[0]).Window);
		}

		/// <summary>
		/// move window W to x, y; resize window W to width, height;
		/// </summary>
		private static Stmt ParseMoveOrResize(Compiler compiler, Token first)	{
			Expr window = FormArea.ParseReference(compiler, typeof(WindowExpr));
			compiler.ExpectWord("to");
			Expr x = compiler.ParseExpression();
			compiler.ExpectSymbol(",");
			Expr y = compiler.ParseExpression();
			compiler.ExpectSymbol(";");
			return new ActionStmt(first.Is("move") ? new SanscriptProcedure(Move) : new SanscriptProcedure(Resize), window, x, y);
		}

		private static void Move(ScriptRun run, Expr[] operands)	{
			WindowStatus status = run.Host.GetWindowStatus(GetWindow(run, operands[0]));
			status.X = run.EvalInt(operands[1]);
			status.Y = run.EvalInt(operands[2]);
		}

		private static void Resize(ScriptRun run, Expr[] operands)	{
			WindowStatus status = run.Host.GetWindowStatus(GetWindow(run, operands[0]));
			status.Width = run.EvalInt(operands[1]);
			status.Height = run.EvalInt(operands[2]);
		}

		/// <summary>
		/// set title of window W to text;
		/// </summary>
		private static Stmt ParseSetTitle(Compiler compiler, Token first)	{
			compiler.ExpectWord("title");
			compiler.ExpectWord("of");
			Expr window = FormArea.ParseReference(compiler, typeof(WindowExpr));
			compiler.ExpectWord("to");
			Expr title = compiler.ParseExpression();
			compiler.ExpectSymbol(";");
			return new ActionStmt(new SanscriptProcedure(SetTitle), window, title);
		}

		private static void SetTitle(ScriptRun run, Expr[] operands)	{
			run.Host.GetWindowStatus(GetWindow(run, operands[0])).Title = run.EvalString(operands[1]);
		}

		#endregion

		#region Functions

		private static object GetTitle(ScriptRun run, Expr[] args)	{
			return run.Host.GetWindowStatus(GetWindow(run, args[0])).Title;
		}

		/// <summary>
		/// Window_GetPosition(window, out x, out y): false for a window that is not open.
		/// </summary>
		private static object GetPosition(ScriptRun run, Expr[] args)	{
			DicWindow window = GetWindow(run, args[0]);
			WindowStatus status = run.Host.GetWindowStatus(window);
			run.Assign(args[1], status.X);
			run.Assign(args[2], status.Y);
			return run.Host.IsOpen(window);
		}

		private static object GetSize(ScriptRun run, Expr[] args)	{
			DicWindow window = GetWindow(run, args[0]);
			WindowStatus status = run.Host.GetWindowStatus(window);
			run.Assign(args[1], status.Width);
			run.Assign(args[2], status.Height);
			return run.Host.IsOpen(window);
		}

		/// <summary>
		/// Window_SetState(window, state): 1 normal, 3 maximized, 4 minimized; false for another
		/// state or a window that is not open.
		/// </summary>
		private static object SetState(ScriptRun run, Expr[] args)	{
			DicWindow window = GetWindow(run, args[0]);
			int state = run.EvalInt(args[1]);
			if (!run.Host.IsOpen(window) || (state != 1 && state != 3 && state != 4)) {
				return false;
			}
			run.Host.GetWindowStatus(window).State = state;
			return true;
		}

		/// <summary>
		/// The stand-in lays out no fields, so only whether the window is open matters.
		/// </summary>
		private static object SetBaseSize(ScriptRun run, Expr[] args)	{
			return run.Host.IsOpen(GetWindow(run, args[0]));
		}

		private static object ForceRedraw(ScriptRun run, Expr[] args)	{
			return run.Host.IsOpen(GetWindow(run, args[0]));
		}

		/// <summary>
		/// Focus leaves the window's focused field; false when an exit trigger keeps it there.
		/// </summary>
		private static object PullFocus(ScriptRun run, Expr[] args)	{
			DicWindow window = GetWindow(run, args[0]);
			return run.Host.FocusedWindow != window || run.Host.LeaveField(run);
		}

		/// <summary>
		/// Menu_Invoke(MENU_ACTION_PRINT) prints the active window.
		/// </summary>
		private static object MenuInvoke(ScriptRun run, Expr[] args)	{
			if (run.EvalInt(args[0]) != MenuActionPrint) {
				throw new SanscriptError("The stand-in invokes only MENU_ACTION_PRINT.");
			}
			return run.Host.PrintWindow(run);
		}

		#endregion
	}
}
