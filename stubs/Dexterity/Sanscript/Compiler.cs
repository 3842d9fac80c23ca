// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): compiles Sanscript text into
// statement and expression nodes, resolving every name (locals, constants, functions, fields,
// forms, windows, procedures) as it goes, so that a script naming something unknown fails before
// its first statement runs.
using System;
using System.Collections;
using System.Globalization;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// A compiled script: its locals and parameters, and its statements.
	/// </summary>
	public sealed class CompiledScript
	{
		public Stmt[] Body;
		/// <summary>One Declaration per local or parameter, in slot order.</summary>
		public ArrayList Declarations = new ArrayList();
	}

	public sealed class Declaration
	{
		public string Name;
		public SType Type;
		public int ArraySize;
		public bool IsParameter;
	}

	/// <summary>
	/// A recursive-descent compiler over the token list. Its token and parse helpers are public for
	/// the statement parsers that areas register.
	/// </summary>
	public sealed class Compiler
	{
		private static readonly string[] _comparisons = new string[] { "=", "<>", "<", ">", "<=", ">=" };

		private ArrayList _tokens;
		private int _position;
		private DexterityHost _host;
		private DicProduct _product;
		private CompiledScript _script = new CompiledScript();
		private Hashtable _scope = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private int _whileDepth;

		public Compiler(DexterityHost host, DicProduct product, string text)	{
			_host = host;
			_product = product;
			_tokens = Lexer.Tokenize(text);
		}

		public DexterityHost Host	{
			get { return _host; }
		}

		/// <summary>
		/// The product the script compiles in; unqualified names resolve here, then in the main
		/// product.
		/// </summary>
		public DicProduct Product	{
			get { return _product; }
		}

		public CompiledScript Compile()	{
			ParseDeclarations();
			_script.Body = ParseStatements();
			if (Peek().Kind != TokenKind.End) {
				throw Error("Unexpected '" + Peek().Text + "'.");
			}
			return _script;
		}

		#region Tokens

		public Token Peek()	{
			return PeekAt(0);
		}

		public Token PeekAt(int offset)	{
			int index = Math.Min(_position + offset, _tokens.Count - 1);
			return (Token)_tokens[index];
		}

		public Token Next()	{
			Token token = Peek();
			if (token.Kind != TokenKind.End) {
				_position++;
			}
			return token;
		}

		public bool AcceptWord(string word)	{
			if (Peek().Is(word)) {
				_position++;
				return true;
			}
			return false;
		}

		public void ExpectWord(string word)	{
			if (!AcceptWord(word)) {
				throw Error("'" + word + "' expected, found '" + Peek().Text + "'.");
			}
		}

		public bool AcceptSymbol(string symbol)	{
			if (Peek().IsSymbol(symbol)) {
				_position++;
				return true;
			}
			return false;
		}

		public void ExpectSymbol(string symbol)	{
			if (!AcceptSymbol(symbol)) {
				throw Error("'" + symbol + "' expected, found '" + Peek().Text + "'.");
			}
		}

		/// <summary>
		/// A compile error at the current token.
		/// </summary>
		public SanscriptCompileError Error(string message)	{
			return new SanscriptCompileError(message, Peek().Line);
		}

		#endregion

		#region Declarations

		private void ParseDeclarations()	{
			while (Peek().Is("local") || Peek().Is("in") || Peek().Is("out") || Peek().Is("inout")) {
				bool isParameter = !Next().Is("local");
				Token typeToken = Next();
				SType type;
				if (typeToken.Kind != TokenKind.Identifier || !Values.TryGetType(typeToken.Text, out type)) {
					throw new SanscriptCompileError("Unknown type '" + typeToken.Text + "'.", typeToken.Line);
				}
				Token nameToken = Next();
				if (nameToken.Kind != TokenKind.Identifier) {
					throw new SanscriptCompileError("A name is expected after '" + typeToken.Text + "'.", nameToken.Line);
				}
				if (_scope.ContainsKey(nameToken.Text)) {
					throw new SanscriptCompileError("'" + nameToken.Text + "' is declared twice.", nameToken.Line);
				}
				int arraySize = 0;
				if (AcceptSymbol("[")) {
					arraySize = ConstantInt(ParseExpression());
					ExpectSymbol("]");
				}
				ExpectSymbol(";");
				Declaration declaration = new Declaration();
				declaration.Name = nameToken.Text;
				declaration.Type = type;
				declaration.ArraySize = arraySize;
				declaration.IsParameter = isParameter;
				_scope[declaration.Name] = _script.Declarations.Count;
				_script.Declarations.Add(declaration);
			}
		}

		#endregion

		#region Statements

		/// <summary>
		/// Statements up to the end of the script or to one of the terminator words, which is
		/// left unread.
		/// </summary>
		public Stmt[] ParseStatements(params string[] terminators)	{
			ArrayList statements = new ArrayList();
			while (Peek().Kind != TokenKind.End) {
				bool stop = false;
				foreach (string terminator in terminators) {
					stop = stop || Peek().Is(terminator);
				}
				if (stop) {
					break;
				}
				statements.Add(ParseStatement());
			}
			return (Stmt[])statements.ToArray(typeof(Stmt));
		}

		public Stmt ParseStatement()	{
			Token first = Peek();
			Stmt statement = null;
			if (first.Kind == TokenKind.Identifier && !_scope.ContainsKey(first.Text)) {
				StatementParser parser = null;
				if (PeekAt(1).Kind == TokenKind.Identifier) {
					parser = SanscriptLibrary.GetStatement(first.Text + " " + PeekAt(1).Text);
				}
				if (parser == null) {
					parser = SanscriptLibrary.GetStatement(first.Text);
				}
				if (parser != null) {
					Next();
					statement = parser(this, first);
				}	else if (first.Is("end") || first.Is("else")) {
					throw Error("Unexpected '" + first.Text + "'.");
				}
			}
			if (statement == null) {
				Expr target = ParsePrimary();
				if (AcceptSymbol("=")) {
					statement = new AssignStmt(ToAssignable(target, first), ParseExpression());
				}	else if (target is CallExpr) {
					statement = new CallStmt(target);
				}	else {
					throw new SanscriptCompileError("A statement is expected at '" + first.Text + "'.", first.Line);
				}
				ExpectSymbol(";");
			}
			statement.Line = first.Line;
			return statement;
		}

		/// <summary>
		/// Counts while loops, so that exit while outside one fails to compile.
		/// </summary>
		public int WhileDepth	{
			get { return _whileDepth; }
			set { _whileDepth = value; }
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Unlike Sanscript, which has the and, or and not operators, this stub's expressions stop
		/// at one comparison over + - * /. An assignment such as x = a &gt; 1 and b &gt; 2;
		/// therefore fails to compile: the and is left unread, and ExpectSymbol(";") throws.
		/// </summary>
		public Expr ParseExpression()	{
			Expr left = ParseAdditive();
			Token op = Peek();
			if (op.Kind == TokenKind.Symbol && Array.IndexOf(_comparisons, op.Text) >= 0) {
				Next();
				left = Located(new BinaryExpr(op.Text, left, ParseAdditive()), op);
			}
			return left;
		}

		private Expr ParseAdditive()	{
			Expr left = ParseMultiplicative();
			while (Peek().IsSymbol("+") || Peek().IsSymbol("-")) {
				Token op = Next();
				left = Located(new BinaryExpr(op.Text, left, ParseMultiplicative()), op);
			}
			return left;
		}

		private Expr ParseMultiplicative()	{
			Expr left = ParseUnary();
			while (Peek().IsSymbol("*") || Peek().IsSymbol("/")) {
				Token op = Next();
				left = Located(new BinaryExpr(op.Text, left, ParseUnary()), op);
			}
			return left;
		}

		private Expr ParseUnary()	{
			if (Peek().IsSymbol("-")) {
				Token op = Next();
				Expr operand = ParseUnary();
				object value = operand.ConstantValue;
				if (value is int) {
					return Located(new LiteralExpr(-(int)value), op);
				}
				return Located(new UnaryMinusExpr(operand), op);
			}
			return ParsePrimary();
		}

		public Expr ParsePrimary()	{
			Token token = Next();
			switch (token.Kind) {
				case TokenKind.Number:
				case TokenKind.String:
					return Located(new LiteralExpr(token.Value), token);
				case TokenKind.Name:
					return ParseQuotedName(token);
				case TokenKind.Symbol:
					if (token.Text == "(") {
						Expr inner = ParseExpression();
						ExpectSymbol(")");
						return inner;
					}
					throw new SanscriptCompileError("Unexpected '" + token.Text + "'.", token.Line);
				case TokenKind.Identifier:
					return ParseIdentifier(token);
				default:
					throw new SanscriptCompileError("Unexpected end of script.", token.Line);
			}
		}

		private Expr ParseIdentifier(Token token)	{
			if (_scope.ContainsKey(token.Text)) {
				int slot = (int)_scope[token.Text];
				Declaration declaration = (Declaration)_script.Declarations[slot];
				Expr index = null;
				if (AcceptSymbol("[")) {
					index = ParseExpression();
					ExpectSymbol("]");
				}	else if (declaration.ArraySize > 0) {
					throw new SanscriptCompileError("'" + token.Text + "' is an array; an index is expected.", token.Line);
				}
				if (index != null && declaration.ArraySize == 0) {
					throw new SanscriptCompileError("'" + token.Text + "' is not an array.", token.Line);
				}
				return Located(new LocalExpr(slot, index, declaration.Type), token);
			}
			if (token.Is("true") || token.Is("false")) {
				return Located(new LiteralExpr(token.Is("true")), token);
			}
			if (token.Is("null")) {
				return Located(new LiteralExpr(null), token);
			}
			if (token.Is("anonymous") && Peek().IsSymbol("(")) {
				Next();
				Expr inner = ParseExpression();
				ExpectSymbol(")");
				return inner;
			}
			if (IsNameToken(Peek())) {
				if (token.Is("form")) {
					return Located(new FormExpr(ResolveForm(Next())), token);
				}
				if (token.Is("window")) {
					return Located(new WindowExpr(ParseWindowName()), token);
				}
				if (token.Is("script")) {
					Token name = Next();
					DicResource procedure = DicLinks.Resource(_product, DicDictionary.Procedure, name.Text);
					if (procedure == null) {
						throw new SanscriptCompileError("Unknown procedure '" + name.Text + "'.", name.Line);
					}
					return Located(new ScriptExpr(procedure), token);
				}
			}
			if (Peek().IsSymbol("(")) {
				FunctionDef function = SanscriptLibrary.GetFunction(token.Text);
				if (function == null) {
					throw new SanscriptCompileError("Unknown function '" + token.Text + "'.", token.Line);
				}
				Next();
				ArrayList args = new ArrayList();
				if (!AcceptSymbol(")")) {
					do {
						args.Add(ParseExpression());
					} while (AcceptSymbol(","));
					ExpectSymbol(")");
				}
				function.CheckArguments(args.Count, token.Line);
				return Located(new CallExpr(function, (Expr[])args.ToArray(typeof(Expr))), token);
			}
			object value;
			if (SanscriptLibrary.TryGetConstant(token.Text, out value) || TryDictionaryConstant(token.Text, out value)) {
				return Located(new LiteralExpr(value), token);
			}
			throw new SanscriptCompileError("Unknown identifier '" + token.Text + "'.", token.Line);
		}

		/// <summary>
		/// 'Name' with array indexes and composite components, then "of globals" or "of window W
		/// of form F"; without a qualifier, a dictionary constant.
		/// </summary>
		private Expr ParseQuotedName(Token token)	{
			ArrayList steps = new ArrayList();
			while (true) {
				if (AcceptSymbol("[")) {
					steps.Add(ParseExpression());
					ExpectSymbol("]");
				}	else if (Peek().IsSymbol(":") && PeekAt(1).Kind == TokenKind.Name) {
					Next();
					steps.Add(Next().Text);
				}	else {
					break;
				}
			}
			if (!Peek().Is("of")) {
				object value;
				if (steps.Count == 0 && TryDictionaryConstant(token.Text, out value)) {
					return Located(new LiteralExpr(value), token);
				}
				throw new SanscriptCompileError("Unknown name '" + token.Text + "'.", token.Line);
			}
			Next();
			DicField global = null;
			DicWindowField windowField = null;
			string qualifier;
			if (AcceptWord("globals")) {
				global = ResolveGlobal(token.Text);
				if (global == null) {
					throw new SanscriptCompileError("Unknown global field '" + token.Text + "'.", token.Line);
				}
				qualifier = " of globals";
			}	else if (AcceptWord("window")) {
				DicWindow window = ParseWindowName();
				windowField = window.GetField(token.Text);
				if (windowField == null) {
					throw new SanscriptCompileError("Unknown field '" + token.Text + "' of window '" + window.Name + "'.", token.Line);
				}
				qualifier = " of window '" + window.Name + "' of form '" + window.Form.Name + "'";
			}	else {
				throw Error("'globals' or 'window' expected after 'of'.");
			}
			DicDataType dataType = global != null ? global.DataType : windowField.DataType;
			int arraySize = global != null ? global.ArraySize : windowField.ArraySize;
			DicProduct product = global != null ? global.Product : windowField.Window.Form.Product;
			foreach (object step in steps) {
				if (step is Expr) {
					if (arraySize == 0) {
						throw new SanscriptCompileError("'" + token.Text + "' is not an array.", token.Line);
					}
					arraySize = 0;
				}	else {
					DicField component = null;
					if (dataType.IsComposite && IndexOfIgnoreCase(dataType.StaticValues, (string)step) >= 0) {
						component = DicLinks.Field(product, (string)step);
					}
					if (component == null) {
						throw new SanscriptCompileError("'" + token.Text + "' has no component '" + step + "'.", token.Line);
					}
					dataType = component.DataType;
					arraySize = component.ArraySize;
					product = component.Product;
				}
			}
			return Located(new FieldExpr(global, windowField, steps, dataType, "'" + token.Text + "'" + qualifier), token);
		}

		/// <summary>
		/// Reads "'W' of form 'F'" (quoted or bare names) and returns the window.
		/// </summary>
		public DicWindow ParseWindowName()	{
			Token windowName = Next();
			if (!IsNameToken(windowName)) {
				throw new SanscriptCompileError("A window name is expected.", windowName.Line);
			}
			ExpectWord("of");
			ExpectWord("form");
			DicForm form = ResolveForm(Next());
			DicWindow window = form.GetWindow(windowName.Text);
			if (window == null) {
				throw new SanscriptCompileError("Unknown window '" + windowName.Text + "' of form '" + form.Name + "'.", windowName.Line);
			}
			return window;
		}

		public DicForm ResolveForm(Token name)	{
			DicForm form = null;
			if (IsNameToken(name)) {
				form = (DicForm)DicLinks.Resource(_product, DicDictionary.Form, name.Text);
			}
			if (form == null) {
				throw new SanscriptCompileError("Unknown form '" + name.Text + "'.", name.Line);
			}
			return form;
		}

		/// <summary>
		/// A global field of the product, or else of the main product.
		/// </summary>
		public DicField ResolveGlobal(string name)	{
			DicField field = _product.GetField(name);
			if ((field == null || !field.IsGlobal) && _product.Dictionary.MainProduct != null) {
				field = _product.Dictionary.MainProduct.GetField(name);
			}
			return field != null && field.IsGlobal ? field : null;
		}

		/// <summary>
		/// A constant of the dictionary: its value as an integer, a decimal or else text.
		/// </summary>
		private bool TryDictionaryConstant(string name, out object value)	{
			value = null;
			DicResource constant = DicLinks.Resource(_product, DicDictionary.Constant, name);
			if (constant == null) {
				return false;
			}
			string text = constant.GetAttribute("value");
			int number;
			decimal fraction;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)) {
				value = number;
			}	else if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out fraction)) {
				value = fraction;
			}	else {
				value = text;
			}
			return true;
		}

		#endregion

		#region Helpers for statement parsers

		/// <summary>
		/// The comma-separated expressions up to the closing ';', which is read.
		/// </summary>
		public Expr[] ParseArgumentsToEnd()	{
			ArrayList args = new ArrayList();
			if (!Peek().IsSymbol(";")) {
				do {
					args.Add(ParseExpression());
				} while (AcceptSymbol(","));
			}
			ExpectSymbol(";");
			return (Expr[])args.ToArray(typeof(Expr));
		}

		public IAssignable ParseAssignable()	{
			Token first = Peek();
			return ToAssignable(ParsePrimary(), first);
		}

		/// <summary>
		/// The value of a literal or constant expression, as an integer.
		/// </summary>
		public int ConstantInt(Expr expr)	{
			if (!Values.IsNumber(expr.ConstantValue)) {
				throw new SanscriptCompileError("A constant number is expected.", expr.Line);
			}
			return Values.ToInt(expr.ConstantValue);
		}

		public static bool IsNameToken(Token token)	{
			return token.Kind == TokenKind.Name || token.Kind == TokenKind.Identifier;
		}

		private static IAssignable ToAssignable(Expr target, Token first)	{
			IAssignable assignable = target as IAssignable;
			if (assignable == null) {
				throw new SanscriptCompileError("'" + first.Text + "' cannot be assigned.", first.Line);
			}
			return assignable;
		}

		private static int IndexOfIgnoreCase(IList names, string name)	{
			for (int i = 0; i < names.Count; i++) {
				if (string.Compare((string)names[i], name, StringComparison.OrdinalIgnoreCase) == 0) {
					return i;
				}
			}
			return -1;
		}

		private static Expr Located(Expr expr, Token token)	{
			expr.Line = token.Line;
			return expr;
		}

		#endregion
	}
}
