// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): expression nodes of the compiled
// script. Every name in them was resolved when the script compiled.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public abstract class Expr
	{
		public int Line;

		public abstract object Evaluate(ScriptRun run);

		/// <summary>
		/// The value when it is known at compile time (literals and constants), else null.
		/// </summary>
		public virtual object ConstantValue	{
			get { return null; }
		}
	}

	/// <summary>
	/// Something a script can assign, clear and fill: a local (or element) or a field.
	/// </summary>
	public interface IAssignable
	{
		void Assign(ScriptRun run, object value);

		void Clear(ScriptRun run);

		void Fill(ScriptRun run);
	}

	/// <summary>
	/// A literal or a constant.
	/// </summary>
	public sealed class LiteralExpr : Expr
	{
		private object _value;

		public LiteralExpr(object value)	{
			_value = value;
		}

		public override object Evaluate(ScriptRun run)	{
			return _value;
		}

		public override object ConstantValue	{
			get { return _value; }
		}
	}

	/// <summary>
	/// A local or parameter, or one element of a local array.
	/// </summary>
	public sealed class LocalExpr : Expr, IAssignable
	{
		private int _slot;
		private Expr _index;
		private SType _type;

		public LocalExpr(int slot, Expr index, SType type)	{
			_slot = slot;
			_index = index;
			_type = type;
		}

		public SType Type	{
			get { return _type; }
		}

		public override object Evaluate(ScriptRun run)	{
			return run.Variables[_slot].Get(Index(run));
		}

		public void Assign(ScriptRun run, object value)	{
			run.Variables[_slot].Set(Index(run), value);
		}

		public void Clear(ScriptRun run)	{
			run.Variables[_slot].Set(Index(run), Values.ClearValue(_type));
		}

		public void Fill(ScriptRun run)	{
			run.Variables[_slot].Set(Index(run), Values.FillValue(_type, 0));
		}

		private int Index(ScriptRun run)	{
			return _index == null ? 0 : Values.ToInt(_index.Evaluate(run));
		}
	}

	/// <summary>
	/// A field: 'name' of globals or 'name' of window W of form F, with array indexes [i] and
	/// composite components :'part' in between.
	/// </summary>
	public sealed class FieldExpr : Expr, IAssignable
	{
		private DicField _global;
		private DicWindowField _windowField;
		private ArrayList _steps;
		private DicDataType _dataType;
		private string _text;

		/// <param name="steps">Expr for an array index, string for a component name.</param>
		public FieldExpr(DicField global, DicWindowField windowField, ArrayList steps, DicDataType dataType, string text)	{
			_global = global;
			_windowField = windowField;
			_steps = steps;
			_dataType = dataType;
			_text = text;
		}

		/// <summary>
		/// The global field, or null for a window field.
		/// </summary>
		public DicField Global	{
			get { return _global; }
		}

		/// <summary>
		/// The window field, or null for a global.
		/// </summary>
		public DicWindowField WindowField	{
			get { return _windowField; }
		}

		/// <summary>
		/// The data type of what the reference names (an element or component where it names one).
		/// </summary>
		public DicDataType DataType	{
			get { return _dataType; }
		}

		/// <summary>
		/// The reference as written, for messages.
		/// </summary>
		public string Text	{
			get { return _text; }
		}

		public FieldCell GetCell(ScriptRun run)	{
			FieldCell cell = _global != null ? run.Host.Fields.GetGlobal(_global) : run.Host.Fields.GetWindowField(_windowField);
			foreach (object step in _steps) {
				if (step is Expr) {
					cell = cell.Element(Values.ToInt(((Expr)step).Evaluate(run)));
				}	else {
					cell = cell.Component((string)step);
				}
			}
			return cell;
		}

		public override object Evaluate(ScriptRun run)	{
			return GetCell(run).Value;
		}

		public void Assign(ScriptRun run, object value)	{
			GetCell(run).Value = value;
		}

		public void Clear(ScriptRun run)	{
			GetCell(run).Clear();
		}

		public void Fill(ScriptRun run)	{
			GetCell(run).Fill();
		}
	}

	/// <summary>
	/// form 'F': evaluates to the DicForm.
	/// </summary>
	public sealed class FormExpr : Expr
	{
		private DicForm _form;

		public FormExpr(DicForm form)	{
			_form = form;
		}

		public DicForm Form	{
			get { return _form; }
		}

		public override object Evaluate(ScriptRun run)	{
			return _form;
		}
	}

	/// <summary>
	/// window 'W' of form 'F': evaluates to the DicWindow.
	/// </summary>
	public sealed class WindowExpr : Expr
	{
		private DicWindow _window;

		public WindowExpr(DicWindow window)	{
			_window = window;
		}

		public DicWindow Window	{
			get { return _window; }
		}

		public override object Evaluate(ScriptRun run)	{
			return _window;
		}
	}

	/// <summary>
	/// script Name: a procedure of the dictionary; evaluates to its DicResource.
	/// </summary>
	public sealed class ScriptExpr : Expr
	{
		private DicResource _procedure;

		public ScriptExpr(DicResource procedure)	{
			_procedure = procedure;
		}

		public DicResource Procedure	{
			get { return _procedure; }
		}

		public override object Evaluate(ScriptRun run)	{
			return _procedure;
		}
	}

	/// <summary>
	/// A call of a built-in or function-library function.
	/// </summary>
	public sealed class CallExpr : Expr
	{
		private FunctionDef _function;
		private Expr[] _args;

		public CallExpr(FunctionDef function, Expr[] args)	{
			_function = function;
			_args = args;
		}

		public override object Evaluate(ScriptRun run)	{
			return _function.Handler(run, _args);
		}
	}

	public sealed class UnaryMinusExpr : Expr
	{
		private Expr _operand;

		public UnaryMinusExpr(Expr operand)	{
			_operand = operand;
		}

		public override object Evaluate(ScriptRun run)	{
			object value = _operand.Evaluate(run);
			if (value is int) {
				return -(int)value;
			}
			return -Values.ToDecimal(value);
		}
	}

	/// <summary>
	/// + - * / and the comparisons. + on strings concatenates.
	/// </summary>
	public sealed class BinaryExpr : Expr
	{
		private string _op;
		private Expr _left;
		private Expr _right;

		public BinaryExpr(string op, Expr left, Expr right)	{
			_op = op;
			_left = left;
			_right = right;
		}

		public override object Evaluate(ScriptRun run)	{
			object left = _left.Evaluate(run);
			object right = _right.Evaluate(run);
			switch (_op) {
				case "=":
					return Values.Compare(left, right) == 0;
				case "<>":
					return Values.Compare(left, right) != 0;
				case "<":
					return Values.Compare(left, right) < 0;
				case ">":
					return Values.Compare(left, right) > 0;
				case "<=":
					return Values.Compare(left, right) <= 0;
				case ">=":
					return Values.Compare(left, right) >= 0;
			}
			if (_op == "+" && left is string && right is string) {
				return (string)left + (string)right;
			}
			if (left is int && right is int) {
				long a = (int)left;
				long b = (int)right;
				switch (_op) {
					case "+":
						return Narrow(a + b);
					case "-":
						return Narrow(a - b);
					case "*":
						return Narrow(a * b);
					default:
						if (b == 0) {
							throw new SanscriptError("Division by zero.");
						}
						return Narrow(a / b);
				}
			}
			decimal x = Values.ToDecimal(left);
			decimal y = Values.ToDecimal(right);
			switch (_op) {
				case "+":
					return x + y;
				case "-":
					return x - y;
				case "*":
					return x * y;
				default:
					if (y == 0) {
						throw new SanscriptError("Division by zero.");
					}
					return x / y;
			}
		}

		private static object Narrow(long value)	{
			if (value < int.MinValue || value > int.MaxValue) {
				throw new SanscriptError("Integer overflow.");
			}
			return (int)value;
		}
	}
}
