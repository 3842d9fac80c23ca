// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the warning and error statements
// and the ask() function. Each shows a dialog of the host (DexterityHost.Dialogs.cs) and waits for
// a button.
using System;

namespace Dexterity.Sanscript
{
	public sealed class MessageArea : ISanscriptArea
	{
		public void Register()	{
			SanscriptLibrary.RegisterStatement("warning", new StatementParser(ParseMessage));
			SanscriptLibrary.RegisterStatement("error", new StatementParser(ParseMessage));
			SanscriptLibrary.RegisterFunction("ask", 4, 4, new SanscriptFunction(Ask));
		}

		/// <summary>
		/// warning text; / error text;
		/// </summary>
		private static Stmt ParseMessage(Compiler compiler, Token first)	{
			Expr message = compiler.ParseExpression();
			compiler.ExpectSymbol(";");
			return new MessageStmt(first.Is("error") ? DexterityHost.DialogKind.Error : DexterityHost.DialogKind.Warning, message);
		}

		/// <summary>
		/// ask(prompt, button1, button2, button3): 1, 2 or 3, the button pressed; an empty label
		/// leaves its button out.
		/// </summary>
		private static object Ask(ScriptRun run, Expr[] args)	{
			string[] buttons = new string[] { run.EvalString(args[1]), run.EvalString(args[2]), run.EvalString(args[3]) };
			return run.Host.ShowDialog(DexterityHost.DialogKind.Ask, run.EvalString(args[0]), buttons);
		}
	}

	public sealed class MessageStmt : Stmt
	{
		private DexterityHost.DialogKind _kind;
		private Expr _message;

		public MessageStmt(DexterityHost.DialogKind kind, Expr message)	{
			_kind = kind;
			_message = message;
		}

		public override void Execute(ScriptRun run)	{
			run.Host.ShowDialog(_kind, run.EvalString(_message), new string[] { "OK", "", "" });
		}
	}
}
