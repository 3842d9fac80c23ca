// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): statement nodes of the core
// language (assignment, control flow, call with name, system, clear and fill).
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	public abstract class Stmt
	{
		public int Line;

		public abstract void Execute(ScriptRun run);
	}

	/// <summary>
	/// Thrown by exit while; caught by the innermost while.
	/// </summary>
	public sealed class ExitWhileSignal : Exception
	{
	}

	/// <summary>
	/// Thrown by abort script; ends the script without an error.
	/// </summary>
	public sealed class AbortScriptSignal : Exception
	{
	}

	public sealed class AssignStmt : Stmt
	{
		private IAssignable _target;
		private Expr _value;

		public AssignStmt(IAssignable target, Expr value)	{
			_target = target;
			_value = value;
		}

		public override void Execute(ScriptRun run)	{
			_target.Assign(run, _value.Evaluate(run));
		}
	}

	/// <summary>
	/// A function called for its effect; the result is dropped.
	/// </summary>
	public sealed class CallStmt : Stmt
	{
		private Expr _call;

		public CallStmt(Expr call)	{
			_call = call;
		}

		public override void Execute(ScriptRun run)	{
			_call.Evaluate(run);
		}
	}

	/// <summary>
	/// clear &lt;local or field&gt; / clear field &lt;field&gt;.
	/// </summary>
	public sealed class ClearStmt : Stmt
	{
		private IAssignable _target;
		private bool _fill;

		public ClearStmt(IAssignable target, bool fill)	{
			_target = target;
			_fill = fill;
		}

		public override void Execute(ScriptRun run)	{
			if (_fill) {
				_target.Fill(run);
			}	else {
				_target.Clear(run);
			}
		}
	}

	public sealed class IfStmt : Stmt
	{
		private Expr _condition;
		private Stmt[] _then;
		private Stmt[] _else;

		public IfStmt(Expr condition, Stmt[] thenBlock, Stmt[] elseBlock)	{
			_condition = condition;
			_then = thenBlock;
			_else = elseBlock;
		}

		public override void Execute(ScriptRun run)	{
			if (Values.ToBool(_condition.Evaluate(run))) {
				run.Execute(_then);
			}	else {
				run.Execute(_else);
			}
		}
	}

	/// <summary>
	/// for v = a to b do … end for; the bounds are evaluated once.
	/// </summary>
	public sealed class ForStmt : Stmt
	{
		private IAssignable _variable;
		private Expr _from;
		private Expr _to;
		private Stmt[] _body;

		public ForStmt(IAssignable variable, Expr from, Expr to, Stmt[] body)	{
			_variable = variable;
			_from = from;
			_to = to;
			_body = body;
		}

		public override void Execute(ScriptRun run)	{
			int from = Values.ToInt(_from.Evaluate(run));
			int to = Values.ToInt(_to.Evaluate(run));
			for (int i = from; i <= to; i++) {
				_variable.Assign(run, i);
				run.Execute(_body);
			}
		}
	}

	public sealed class WhileStmt : Stmt
	{
		private Expr _condition;
		private Stmt[] _body;

		public WhileStmt(Expr condition, Stmt[] body)	{
			_condition = condition;
			_body = body;
		}

		public override void Execute(ScriptRun run)	{
			try {
				while (Values.ToBool(_condition.Evaluate(run))) {
					run.Execute(_body);
				}
			}	catch (ExitWhileSignal) {
			}
		}
	}

	public sealed class ExitWhileStmt : Stmt
	{
		public override void Execute(ScriptRun run)	{
			throw new ExitWhileSignal();
		}
	}

	public sealed class AbortScriptStmt : Stmt
	{
		public override void Execute(ScriptRun run)	{
			throw new AbortScriptSignal();
		}
	}

	/// <summary>
	/// try … else … end try: a run-time error in the first block runs the second.
	/// </summary>
	public sealed class TryStmt : Stmt
	{
		private Stmt[] _body;
		private Stmt[] _else;

		public TryStmt(Stmt[] body, Stmt[] elseBlock)	{
			_body = body;
			_else = elseBlock;
		}

		public override void Execute(ScriptRun run)	{
			try {
				run.Execute(_body);
			}	catch (SanscriptError) {
				run.Execute(_else);
			}
		}
	}

	/// <summary>
	/// case v in [a, b] … in [c] … else … end case; the first list holding v runs.
	/// </summary>
	public sealed class CaseStmt : Stmt
	{
		private Expr _subject;
		private ArrayList _lists;
		private ArrayList _blocks;
		private Stmt[] _else;

		/// <param name="lists">Expr[] per branch.</param>
		/// <param name="blocks">Stmt[] per branch.</param>
		public CaseStmt(Expr subject, ArrayList lists, ArrayList blocks, Stmt[] elseBlock)	{
			_subject = subject;
			_lists = lists;
			_blocks = blocks;
			_else = elseBlock;
		}

		public override void Execute(ScriptRun run)	{
			object subject = _subject.Evaluate(run);
			for (int i = 0; i < _lists.Count; i++) {
				foreach (Expr candidate in (Expr[])_lists[i]) {
					if (Values.Compare(subject, candidate.Evaluate(run)) == 0) {
						run.Execute((Stmt[])_blocks[i]);
						return;
					}
				}
			}
			run.Execute(_else);
		}
	}

	/// <summary>
	/// call with name "P" in dictionary D, args: a procedure of the DexToNET dictionary.
	/// </summary>
	public sealed class CallWithNameStmt : Stmt
	{
		private Expr _name;
		private Expr _dictionary;
		private Expr[] _args;

		public CallWithNameStmt(Expr name, Expr dictionary, Expr[] args)	{
			_name = name;
			_dictionary = dictionary;
			_args = args;
		}

		public override void Execute(ScriptRun run)	{
			string name = Values.ToStr(_name.Evaluate(run));
			ProcedureDef procedure = SanscriptLibrary.GetProcedure(run.Host, Values.ToInt(_dictionary.Evaluate(run)), name);
			if (procedure == null) {
				throw new SanscriptError("Procedure " + name + " not found.");
			}
			procedure.CheckArguments(_args.Length, Line);
			procedure.Handler(run, _args);
		}
	}

	/// <summary>
	/// system N, args.
	/// </summary>
	public sealed class SystemStmt : Stmt
	{
		private ProcedureDef _system;
		private Expr[] _args;

		public SystemStmt(ProcedureDef system, Expr[] args)	{
			_system = system;
			_args = args;
		}

		public override void Execute(ScriptRun run)	{
			_system.Handler(run, _args);
		}
	}
}
