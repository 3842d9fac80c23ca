// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): splits Sanscript text into tokens.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Dexterity.Sanscript
{
	public enum TokenKind
	{
		/// <summary>A bare word: keyword, local, constant or function name.</summary>
		Identifier,
		/// <summary>A 'quoted' resource name.</summary>
		Name,
		/// <summary>A "string" literal; "" inside stands for one quote.</summary>
		String,
		Number,
		Symbol,
		End
	}

	public sealed class Token
	{
		public TokenKind Kind;
		public string Text;
		public object Value;
		public int Line;

		public Token(TokenKind kind, string text, object value, int line)	{
			Kind = kind;
			Text = text;
			Value = value;
			Line = line;
		}

		/// <summary>
		/// True for the bare word word, in any letter case.
		/// </summary>
		public bool Is(string word)	{
			return Kind == TokenKind.Identifier && string.Compare(Text, word, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public bool IsSymbol(string symbol)	{
			return Kind == TokenKind.Symbol && Text == symbol;
		}
	}

	public sealed class Lexer
	{
		private static readonly string[] _symbols = new string[] { "<>", "<=", ">=", "(", ")", "[", "]", ",", ";", ":", "=", "<", ">", "+", "-", "*", "/" };

		private Lexer()	{
		}

		/// <summary>
		/// Line breaks (CR, LF or both) and tabs are white space; lines count from 1.
		/// </summary>
		public static ArrayList Tokenize(string text)	{
			ArrayList tokens = new ArrayList();
			int line = 1;
			int i = 0;
			while (true) {
				while (i < text.Length && char.IsWhiteSpace(text[i])) {
					if (text[i] == '\n' || (text[i] == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n'))) {
						line++;
					}
					i++;
				}
				if (i >= text.Length) {
					break;
				}
				char c = text[i];
				int start = i;
				if (char.IsLetter(c) || c == '_') {
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) {
						i++;
					}
					tokens.Add(new Token(TokenKind.Identifier, text.Substring(start, i - start), null, line));
				}	else if (char.IsDigit(c)) {
					while (i < text.Length && char.IsDigit(text[i])) {
						i++;
					}
					if (i + 1 < text.Length && text[i] == '.' && char.IsDigit(text[i + 1])) {
						i++;
						while (i < text.Length && char.IsDigit(text[i])) {
							i++;
						}
					}
					string number = text.Substring(start, i - start);
					decimal value = decimal.Parse(number, CultureInfo.InvariantCulture);
					object boxed = value;
					if (number.IndexOf('.') < 0 && value <= int.MaxValue) {
						boxed = (int)value;
					}
					tokens.Add(new Token(TokenKind.Number, number, boxed, line));
				}	else if (c == '\'') {
					int end = text.IndexOf('\'', i + 1);
					if (end < 0) {
						throw new SanscriptCompileError("A quoted name is not closed.", line);
					}
					tokens.Add(new Token(TokenKind.Name, text.Substring(i + 1, end - i - 1), null, line));
					i = end + 1;
				}	else if (c == '"') {
					StringBuilder literal = new StringBuilder();
					int startLine = line;
					i++;
					while (true) {
						if (i >= text.Length) {
							throw new SanscriptCompileError("A string literal is not closed.", startLine);
						}
						if (text[i] == '"') {
							if (i + 1 < text.Length && text[i + 1] == '"') {
								literal.Append('"');
								i += 2;
								continue;
							}
							i++;
							break;
						}
						if (text[i] == '\n') {
							line++;
						}
						literal.Append(text[i]);
						i++;
					}
					tokens.Add(new Token(TokenKind.String, literal.ToString(), literal.ToString(), startLine));
				}	else {
					string symbol = null;
					foreach (string candidate in _symbols) {
						if (string.CompareOrdinal(text, i, candidate, 0, candidate.Length) == 0) {
							symbol = candidate;
							break;
						}
					}
					// A '{' lands here and fails as an unexpected character, since this stub has
					// no comment handling; in Sanscript, text enclosed in braces is a comment.
					if (symbol == null) {
						throw new SanscriptCompileError("Unexpected character '" + c + "'.", line);
					}
					tokens.Add(new Token(TokenKind.Symbol, symbol, null, line));
					i += symbol.Length;
				}
			}
			tokens.Add(new Token(TokenKind.End, "end of script", null, line));
			return tokens;
		}
	}
}
