// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the run report statement and
// Path_MakeGeneric. The stand-in prints nothing: it records each run, with its options, as one
// line of Reports.log in the runtime folder.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dexterity.Sanscript
{
	public sealed class ReportArea : ISanscriptArea
	{
		/// <summary>
		/// The file in the runtime folder that gets one line a run.
		/// </summary>
		public const string LogFileName = "Reports.log";

		private static readonly string[] _clauses = new string[] { "with", "sort", "by", "legends", "destination", "printer" };

		public void Register()	{
			SanscriptLibrary.RegisterStatement("run report", new StatementParser(ParseRunReport));
			SanscriptLibrary.RegisterFunction("Path_MakeGeneric", 1, 1, new SanscriptFunction(PathMakeGeneric));
		}

		/// <summary>
		/// run report 'R' [with restriction …] [sort by …] [by number n | by …] [legends "a", …]
		/// [destination screen, printer[, export type, file]] [printer …]; in this order. The
		/// report must exist; restriction, sort, key name and printer settings are kept as written.
		/// </summary>
		private static Stmt ParseRunReport(Compiler compiler, Token first)	{
			compiler.ExpectWord("report");
			Token name = compiler.Next();
			DicResource report = Compiler.IsNameToken(name) ? DicLinks.Resource(compiler.Product, DicDictionary.Report, name.Text) : null;
			if (report == null) {
				throw new SanscriptCompileError("Unknown report '" + name.Text + "'.", name.Line);
			}
			RunReportStmt statement = new RunReportStmt(report);
			if (compiler.AcceptWord("with")) {
				compiler.ExpectWord("restriction");
				statement.Restriction = ReadRaw(compiler);
			}
			if (compiler.AcceptWord("sort")) {
				compiler.ExpectWord("by");
				statement.SortBy = ReadRaw(compiler);
			}
			if (compiler.AcceptWord("by")) {
				if (compiler.AcceptWord("number")) {
					statement.KeyNumber = compiler.ParseExpression();
				}	else {
					statement.Key = ReadRaw(compiler);
				}
			}
			if (compiler.AcceptWord("legends")) {
				statement.Legends = ReadList(compiler);
			}
			if (compiler.AcceptWord("destination")) {
				statement.Destination = ReadList(compiler);
				if (statement.Destination.Length != 2 && statement.Destination.Length != 4) {
					throw new SanscriptCompileError("destination takes screen, printer and optionally export type and file.", first.Line);
				}
			}
			if (compiler.AcceptWord("printer")) {
				statement.Printer = ReadRaw(compiler);
			}
			compiler.ExpectSymbol(";");
			return statement;
		}

		private static Expr[] ReadList(Compiler compiler)	{
			ArrayList items = new ArrayList();
			do {
				items.Add(compiler.ParseExpression());
			} while (compiler.AcceptSymbol(","));
			return (Expr[])items.ToArray(typeof(Expr));
		}

		/// <summary>
		/// The tokens up to the next clause word or the ';', written back as text.
		/// </summary>
		private static string ReadRaw(Compiler compiler)	{
			StringBuilder text = new StringBuilder();
			while (compiler.Peek().Kind != TokenKind.End && !compiler.Peek().IsSymbol(";") && !IsClause(compiler.Peek())) {
				Token token = compiler.Next();
				if (text.Length > 0 && !token.IsSymbol(",") && !token.IsSymbol(")") && text[text.Length - 1] != '(') {
					text.Append(' ');
				}
				if (token.Kind == TokenKind.Name) {
					text.Append("'" + token.Text + "'");
				}	else if (token.Kind == TokenKind.String) {
					text.Append(Quote(token.Text));
				}	else {
					text.Append(token.Text);
				}
			}
			if (text.Length == 0) {
				throw compiler.Error("An expression is expected.");
			}
			return text.ToString();
		}

		private static bool IsClause(Token token)	{
			foreach (string clause in _clauses) {
				if (token.Is(clause)) {
					return true;
				}
			}
			return false;
		}

		public static string Quote(string text)	{
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Path_MakeGeneric(path): the runtime's generic form of a native path, with / between
		/// folders and a drive written :C:.
		/// </summary>
		private static object PathMakeGeneric(ScriptRun run, Expr[] args)	{
			string path = run.EvalString(args[0]);
			if (path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0])) {
				path = ":" + path.Substring(0, 2) + path.Substring(2).TrimStart('\\');
			}
			return path.Replace('\\', '/');
		}
	}

	/// <summary>
	/// One run report statement. Running it appends a line to Reports.log: the time, the product
	/// the script ran in, then the statement with its values worked out.
	/// </summary>
	public sealed class RunReportStmt : Stmt
	{
		private DicResource _report;
		public string Restriction;
		public string SortBy;
		public Expr KeyNumber;
		public string Key;
		public Expr[] Legends;
		public Expr[] Destination;
		public string Printer;

		public RunReportStmt(DicResource report)	{
			_report = report;
		}

		public override void Execute(ScriptRun run)	{
			StringBuilder line = new StringBuilder();
			line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			line.Append("\t" + run.Product.Id + "\trun report '" + _report.Name + "'");
			if (Restriction != null) {
				line.Append(" with restriction " + Restriction);
			}
			if (SortBy != null) {
				line.Append(" sort by " + SortBy);
			}
			if (KeyNumber != null) {
				line.Append(" by number " + run.EvalInt(KeyNumber));
			}	else if (Key != null) {
				line.Append(" by " + Key);
			}
			if (Legends != null) {
				line.Append(" legends ");
				for (int i = 0; i < Legends.Length; i++) {
					line.Append((i > 0 ? ", " : "") + ReportArea.Quote(run.EvalString(Legends[i])));
				}
			}
			if (Destination != null) {
				line.Append(" destination " + Values.ToStr(run.EvalBool(Destination[0])) + ", " + Values.ToStr(run.EvalBool(Destination[1])));
				if (Destination.Length == 4) {
					line.Append(", " + run.EvalInt(Destination[2]) + ", " + ReportArea.Quote(run.EvalString(Destination[3])));
				}
			}
			if (Printer != null) {
				line.Append(" printer " + Printer);
			}
			line.Append(";" + Environment.NewLine);
			File.AppendAllText(Path.Combine(run.Host.GetRuntimePath(), ReportArea.LogFileName), line.ToString());
		}
	}
}
