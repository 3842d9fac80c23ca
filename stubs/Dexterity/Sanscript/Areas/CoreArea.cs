// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the core statements (if, for,
// while, try, case, abort script, call with name, system, clear, fill) and the core built-in
// functions the library's scripts use.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public sealed class CoreArea : ISanscriptArea
	{
		public void Register()	{
			SanscriptLibrary.RegisterStatement("if", new StatementParser(ParseIf));
			SanscriptLibrary.RegisterStatement("for", new StatementParser(ParseFor));
			SanscriptLibrary.RegisterStatement("while", new StatementParser(ParseWhile));
			SanscriptLibrary.RegisterStatement("exit while", new StatementParser(ParseExitWhile));
			SanscriptLibrary.RegisterStatement("try", new StatementParser(ParseTry));
			SanscriptLibrary.RegisterStatement("case", new StatementParser(ParseCase));
			SanscriptLibrary.RegisterStatement("abort script", new StatementParser(ParseAbortScript));
			SanscriptLibrary.RegisterStatement("call", new StatementParser(ParseCallWithName));
			SanscriptLibrary.RegisterStatement("system", new StatementParser(ParseSystem));
			SanscriptLibrary.RegisterStatement("clear", new StatementParser(ParseClear));
			SanscriptLibrary.RegisterStatement("fill", new StatementParser(ParseClear));

			SanscriptLibrary.RegisterConstant("MAXINT", (int)short.MaxValue);
			SanscriptLibrary.RegisterConstant("SY_NOERR", 0);

			SanscriptLibrary.RegisterFunction("length", 1, 1, new SanscriptFunction(Length));
			SanscriptLibrary.RegisterFunction("str", 1, 1, new SanscriptFunction(Str));
			SanscriptLibrary.RegisterFunction("long", 1, 1, new SanscriptFunction(Long));
			SanscriptLibrary.RegisterFunction("integer", 1, 1, new SanscriptFunction(Integer));
			SanscriptLibrary.RegisterFunction("char", 1, 1, new SanscriptFunction(Char));
			SanscriptLibrary.RegisterFunction("mkdate", 3, 3, new SanscriptFunction(MkDate));
			SanscriptLibrary.RegisterFunction("mktime", 3, 3, new SanscriptFunction(MkTime));
			SanscriptLibrary.RegisterFunction("countitems", 1, 1, new SanscriptFunction(CountItems));
			SanscriptLibrary.RegisterFunction("itemname", 2, 2, new SanscriptFunction(ItemName));
			SanscriptLibrary.RegisterFunction("itemdata", 2, 2, new SanscriptFunction(ItemData));
			SanscriptLibrary.RegisterFunction("finditem", 2, 2, new SanscriptFunction(FindItem));
			SanscriptLibrary.RegisterFunction("getmsg", 1, 1, new SanscriptFunction(GetMsg));
			SanscriptLibrary.RegisterFunction("datatype", 1, 1, new SanscriptFunction(DataType));
			SanscriptLibrary.RegisterFunction("execute", 2, 2, new SanscriptFunction(Execute));
		}

		#region Statements

		/// <summary>
		/// This stub's if takes only a then block and one else block, unlike Dexterity's if, which
		/// can also take elseif clauses between them.
		/// </summary>
		private static Stmt ParseIf(Compiler compiler, Token first)	{
			Expr condition = compiler.ParseExpression();
			compiler.ExpectWord("then");
			Stmt[] thenBlock = compiler.ParseStatements("else", "end");
			Stmt[] elseBlock = new Stmt[0];
			if (compiler.AcceptWord("else")) {
				elseBlock = compiler.ParseStatements("end");
			}
			ExpectEnd(compiler, "if");
			return new IfStmt(condition, thenBlock, elseBlock);
		}

		private static Stmt ParseFor(Compiler compiler, Token first)	{
			IAssignable variable = compiler.ParseAssignable();
			compiler.ExpectSymbol("=");
			Expr from = compiler.ParseExpression();
			compiler.ExpectWord("to");
			Expr to = compiler.ParseExpression();
			compiler.ExpectWord("do");
			Stmt[] body = compiler.ParseStatements("end");
			ExpectEnd(compiler, "for");
			return new ForStmt(variable, from, to, body);
		}

		private static Stmt ParseWhile(Compiler compiler, Token first)	{
			Expr condition = compiler.ParseExpression();
			compiler.ExpectWord("do");
			compiler.WhileDepth++;
			Stmt[] body = compiler.ParseStatements("end");
			compiler.WhileDepth--;
			ExpectEnd(compiler, "while");
			return new WhileStmt(condition, body);
		}

		private static Stmt ParseExitWhile(Compiler compiler, Token first)	{
			compiler.ExpectWord("while");
			if (compiler.WhileDepth == 0) {
				throw new SanscriptCompileError("exit while is outside a while loop.", first.Line);
			}
			compiler.ExpectSymbol(";");
			return new ExitWhileStmt();
		}

		/// <summary>
		/// This stub's try takes only a body and an else block, unlike Dexterity's try, which can
		/// also take catch clauses for exception classes and a finally clause.
		/// </summary>
		private static Stmt ParseTry(Compiler compiler, Token first)	{
			Stmt[] body = compiler.ParseStatements("else", "end");
			Stmt[] elseBlock = new Stmt[0];
			if (compiler.AcceptWord("else")) {
				elseBlock = compiler.ParseStatements("end");
			}
			ExpectEnd(compiler, "try");
			return new TryStmt(body, elseBlock);
		}

		private static Stmt ParseCase(Compiler compiler, Token first)	{
			Expr subject = compiler.ParseExpression();
			ArrayList lists = new ArrayList();
			ArrayList blocks = new ArrayList();
			while (compiler.AcceptWord("in")) {
				compiler.ExpectSymbol("[");
				ArrayList values = new ArrayList();
				do {
					values.Add(compiler.ParseExpression());
				} while (compiler.AcceptSymbol(","));
				compiler.ExpectSymbol("]");
				lists.Add(values.ToArray(typeof(Expr)));
				blocks.Add(compiler.ParseStatements("in", "else", "end"));
			}
			Stmt[] elseBlock = new Stmt[0];
			if (compiler.AcceptWord("else")) {
				elseBlock = compiler.ParseStatements("end");
			}
			ExpectEnd(compiler, "case");
			return new CaseStmt(subject, lists, blocks, elseBlock);
		}

		private static Stmt ParseAbortScript(Compiler compiler, Token first)	{
			compiler.ExpectWord("script");
			compiler.ExpectSymbol(";");
			return new AbortScriptStmt();
		}

		/// <summary>
		/// call with name "P" in dictionary D, args; — a procedure named by a literal must exist.
		/// </summary>
		private static Stmt ParseCallWithName(Compiler compiler, Token first)	{
			compiler.ExpectWord("with");
			compiler.ExpectWord("name");
			Expr name = compiler.ParsePrimary();
			compiler.ExpectWord("in");
			compiler.ExpectWord("dictionary");
			Expr dictionary = compiler.ParseExpression();
			Expr[] args = new Expr[0];
			if (compiler.AcceptSymbol(",")) {
				args = compiler.ParseArgumentsToEnd();
			}	else {
				compiler.ExpectSymbol(";");
			}
			if (name.ConstantValue is string && Values.IsNumber(dictionary.ConstantValue)) {
				ProcedureDef procedure = SanscriptLibrary.GetProcedure(compiler.Host, Values.ToInt(dictionary.ConstantValue), (string)name.ConstantValue);
				if (procedure == null) {
					throw new SanscriptCompileError("Unknown procedure " + name.ConstantValue + " in dictionary " + dictionary.ConstantValue + ".", first.Line);
				}
				procedure.CheckArguments(args.Length, first.Line);
			}
			return new CallWithNameStmt(name, dictionary, args);
		}

		/// <summary>
		/// system N, args; — N is a number or constant the stand-in knows.
		/// </summary>
		private static Stmt ParseSystem(Compiler compiler, Token first)	{
			Expr number = compiler.ParseExpression();
			Expr[] args = new Expr[0];
			if (compiler.AcceptSymbol(",")) {
				args = compiler.ParseArgumentsToEnd();
			}	else {
				compiler.ExpectSymbol(";");
			}
			ProcedureDef system = SanscriptLibrary.GetSystemCall(compiler.ConstantInt(number));
			if (system == null) {
				throw new SanscriptCompileError("Unknown system call " + number.ConstantValue + ".", first.Line);
			}
			system.CheckArguments(args.Length, first.Line);
			return new SystemStmt(system, args);
		}

		/// <summary>
		/// clear x; clear field f; fill x; fill f;
		/// </summary>
		private static Stmt ParseClear(Compiler compiler, Token first)	{
			if (compiler.Peek().Is("field") && compiler.PeekAt(1).Kind == TokenKind.Name) {
				compiler.Next();
			}
			IAssignable target = compiler.ParseAssignable();
			compiler.ExpectSymbol(";");
			return new ClearStmt(target, first.Is("fill"));
		}

		private static void ExpectEnd(Compiler compiler, string word)	{
			compiler.ExpectWord("end");
			compiler.ExpectWord(word);
			compiler.ExpectSymbol(";");
		}

		#endregion

		#region Functions

		private static object Length(ScriptRun run, Expr[] args)	{
			return run.EvalString(args[0]).Length;
		}

		private static object Str(ScriptRun run, Expr[] args)	{
			return run.EvalString(args[0]);
		}

		private static object Long(ScriptRun run, Expr[] args)	{
			return Values.Coerce(SType.Long, run.Eval(args[0]));
		}

		private static object Integer(ScriptRun run, Expr[] args)	{
			return Values.Coerce(SType.Integer, run.Eval(args[0]));
		}

		private static object Char(ScriptRun run, Expr[] args)	{
			return ((char)run.EvalInt(args[0])).ToString();
		}

		private static object MkDate(ScriptRun run, Expr[] args)	{
			return new DateTime(run.EvalInt(args[2]), run.EvalInt(args[0]), run.EvalInt(args[1]));
		}

		private static object MkTime(ScriptRun run, Expr[] args)	{
			return DateTime.MinValue.Add(new TimeSpan(run.EvalInt(args[0]), run.EvalInt(args[1]), run.EvalInt(args[2])));
		}

		private static object CountItems(ScriptRun run, Expr[] args)	{
			return run.GetField(args[0]).Items.Count;
		}

		/// <summary>
		/// The text of item i (from 1); "" past the end.
		/// </summary>
		private static object ItemName(ScriptRun run, Expr[] args)	{
			ListItem item = GetItem(run, args);
			return item == null ? "" : item.Text;
		}

		private static object ItemData(ScriptRun run, Expr[] args)	{
			ListItem item = GetItem(run, args);
			return item == null ? 0 : item.Data;
		}

		/// <summary>
		/// The position (from 1) of the item with that text; 0 when there is none.
		/// </summary>
		private static object FindItem(ScriptRun run, Expr[] args)	{
			ArrayList items = run.GetField(args[0]).Items;
			string text = run.EvalString(args[1]);
			for (int i = 0; i < items.Count; i++) {
				if (((ListItem)items[i]).Text == text) {
					return i + 1;
				}
			}
			return 0;
		}

		private static ListItem GetItem(ScriptRun run, Expr[] args)	{
			ArrayList items = run.GetField(args[0]).Items;
			int index = run.EvalInt(args[1]);
			return index < 1 || index > items.Count ? null : (ListItem)items[index - 1];
		}

		/// <summary>
		/// The text of a message of the script's product; "" for no such message.
		/// </summary>
		private static object GetMsg(ScriptRun run, Expr[] args)	{
			DicResource message = run.Product.GetResource(DicDictionary.Message, run.EvalInt(args[0]));
			return message == null ? "" : message.GetAttribute("text");
		}

		/// <summary>
		/// The control type of a field (datatype(anonymous(f)) reads it the same way).
		/// </summary>
		private static object DataType(ScriptRun run, Expr[] args)	{
			FieldExpr field = args[0] as FieldExpr;
			if (field == null) {
				throw new SanscriptError("datatype() needs a field.");
			}
			return field.DataType.ControlType;
		}

		/// <summary>
		/// execute(text, errors): compiles text in the script's product; 0 and runs it when it
		/// compiles, else 1 with the compile error in errors.
		/// </summary>
		private static object Execute(ScriptRun run, Expr[] args)	{
			CompiledScript script;
			try {
				script = ScriptEngine.Compile(run.Host, run.Product, run.EvalString(args[0]));
			}	catch (SanscriptCompileError e) {
				run.Assign(args[1], "Line " + e.Line + ": " + e.Message);
				return 1;
			}
			run.Assign(args[1], "");
			ScriptRun nested = new ScriptRun(run.Host, run.Product, script, null);
			try {
				nested.Execute(script.Body);
			}	catch (AbortScriptSignal) {
			}
			return 0;
		}

		#endregion
	}
}
