// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): one run of a compiled script, and
// the entry point that compiles and runs script text.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// The state of one script run: its locals, the product it runs in, and the helpers that
	/// functions and statements use on their arguments. Partial, so that an area can keep run state
	/// of its own in its own file.
	/// </summary>
	public sealed partial class ScriptRun
	{
		private DexterityHost _host;
		private DicProduct _product;
		private Variable[] _variables;
		private DicProduct _olfdProduct;
		private int _line;

		/// <param name="data">Bound to the first parameter, as ExecuteSanscriptEx passes it.</param>
		public ScriptRun(DexterityHost host, DicProduct product, CompiledScript script, object data)	{
			_host = host;
			_product = product;
			_olfdProduct = product;
			_variables = new Variable[script.Declarations.Count];
			bool bound = false;
			for (int i = 0; i < _variables.Length; i++) {
				Declaration declaration = (Declaration)script.Declarations[i];
				_variables[i] = new Variable(declaration.Type, declaration.ArraySize);
				if (declaration.IsParameter && !bound) {
					_variables[i].Set(0, data);
					bound = true;
				}
			}
		}

		public DexterityHost Host	{
			get { return _host; }
		}

		/// <summary>
		/// The product the script runs in.
		/// </summary>
		public DicProduct Product	{
			get { return _product; }
		}

		public Variable[] Variables	{
			get { return _variables; }
		}

		/// <summary>
		/// The dictionary the SYS_OLFD_* calls read, chosen with SYS_OLFD_SET_DICT; at first the
		/// script's product.
		/// </summary>
		public DicProduct OlfdProduct	{
			get { return _olfdProduct; }
			set { _olfdProduct = value; }
		}

		/// <summary>
		/// The line of the statement running now.
		/// </summary>
		public int Line	{
			get { return _line; }
		}

		public void Execute(Stmt[] block)	{
			foreach (Stmt statement in block) {
				_line = statement.Line;
				statement.Execute(this);
			}
		}

		#region Argument helpers

		public object Eval(Expr expr)	{
			return expr.Evaluate(this);
		}

		public int EvalInt(Expr expr)	{
			return Values.ToInt(expr.Evaluate(this));
		}

		public string EvalString(Expr expr)	{
			return Values.ToStr(expr.Evaluate(this));
		}

		public bool EvalBool(Expr expr)	{
			return Values.ToBool(expr.Evaluate(this));
		}

		/// <summary>
		/// Sets an out-argument.
		/// </summary>
		public void Assign(Expr target, object value)	{
			IAssignable assignable = target as IAssignable;
			if (assignable == null) {
				throw new SanscriptError("A variable or field is expected as an out-argument.");
			}
			assignable.Assign(this, value);
		}

		/// <summary>
		/// The cell of a field argument, for list and field functions.
		/// </summary>
		public FieldCell GetField(Expr expr)	{
			FieldExpr field = expr as FieldExpr;
			if (field == null) {
				throw new SanscriptError("A field is expected as an argument.");
			}
			return field.GetCell(this);
		}

		/// <summary>
		/// The product with the id the argument gives; an error when it is not in the launch set.
		/// </summary>
		public DicProduct GetProduct(Expr expr)	{
			int id = EvalInt(expr);
			DicProduct product = _host.Dictionary.GetProduct(id);
			if (product == null) {
				throw new SanscriptError("Product " + id + " is not in the launch set.");
			}
			return product;
		}

		#endregion
	}

	/// <summary>
	/// Compiles and runs script text.
	/// </summary>
	public sealed class ScriptEngine
	{
		private ScriptEngine()	{
		}

		public static CompiledScript Compile(DexterityHost host, DicProduct product, string text)	{
			return new Compiler(host, product, text).Compile();
		}

		/// <summary>
		/// Runs text in the product and returns "" when it ran (or stopped at abort script), else
		/// the error text. Nothing runs when the text does not compile.
		/// </summary>
		public static string Execute(DexterityHost host, short productId, string text, object data)	{
			DicProduct product = host.Dictionary.GetProduct(productId);
			if (product == null) {
				return "Product " + productId + " is not in the launch set.";
			}
			CompiledScript script;
			try {
				script = Compile(host, product, text);
			}	catch (SanscriptCompileError e) {
				return "Compile error, line " + e.Line + ": " + e.Message;
			}
			ScriptRun run = new ScriptRun(host, product, script, data);
			try {
				run.Execute(script.Body);
			}	catch (AbortScriptSignal) {
			}	catch (Exception e) {
				while (e is System.Reflection.TargetInvocationException && e.InnerException != null) {
					e = e.InnerException;
				}
				return "Run-time error, line " + run.Line + ": " + e.Message;
			}
			return "";
		}
	}
}
