// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the tables the interpreter
// dispatches through. Each area of the runtime (core built-ins, resources, system calls, data
// handlers, and later forms, reports, …) is a class implementing ISanscriptArea in a file of its
// own (Areas/); every such class in this assembly registers its parts once, at first use. An area
// keeps its run-time state in a partial part of DexterityHost (per runtime) or ScriptRun (per
// run); field values live in DexterityHost.Fields.
using System;
using System.Collections;

namespace Dexterity.Sanscript
{
	/// <summary>
	/// A built-in, function-library or dictionary function. The arguments come unevaluated, so a
	/// function can take out-parameters, fields and resources as well as values.
	/// </summary>
	public delegate object SanscriptFunction(ScriptRun run, Expr[] args);

	/// <summary>
	/// A system call or a dictionary procedure (call with name).
	/// </summary>
	public delegate void SanscriptProcedure(ScriptRun run, Expr[] args);

	/// <summary>
	/// Parses a statement whose first word (already read) it was registered for, and returns it
	/// compiled. It reads up to and including the closing ';'.
	/// </summary>
	public delegate Stmt StatementParser(Compiler compiler, Token first);

	/// <summary>
	/// One area of the runtime's script support.
	/// </summary>
	public interface ISanscriptArea
	{
		void Register();
	}

	/// <summary>
	/// A function, procedure or system call: its name and how many arguments it takes.
	/// </summary>
	public abstract class CallableDef
	{
		public string Name;
		public int MinArgs;
		public int MaxArgs;

		public void CheckArguments(int count, int line)	{
			if (count < MinArgs || count > MaxArgs) {
				throw new SanscriptCompileError(Name + " takes " + (MinArgs == MaxArgs ? MinArgs.ToString() : MinArgs + " to " + MaxArgs) + " arguments, not " + count + ".", line);
			}
		}
	}

	public sealed class FunctionDef : CallableDef
	{
		public SanscriptFunction Handler;
	}

	public sealed class ProcedureDef : CallableDef
	{
		public SanscriptProcedure Handler;
	}

	public sealed class SanscriptLibrary
	{
		private static Hashtable _functions = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private static Hashtable _procedures = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private static Hashtable _systemCalls = new Hashtable();
		private static Hashtable _constants = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private static Hashtable _statements = new Hashtable(StringComparer.OrdinalIgnoreCase);

		private SanscriptLibrary()	{
		}

		static SanscriptLibrary()	{
			foreach (Type type in typeof(SanscriptLibrary).Assembly.GetTypes()) {
				if (typeof(ISanscriptArea).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface) {
					((ISanscriptArea)Activator.CreateInstance(type)).Register();
				}
			}
		}

		#region Registration

		public static void RegisterFunction(string name, int minArgs, int maxArgs, SanscriptFunction handler)	{
			FunctionDef function = new FunctionDef();
			function.Name = name;
			function.MinArgs = minArgs;
			function.MaxArgs = maxArgs;
			function.Handler = handler;
			_functions[name] = function;
		}

		/// <summary>
		/// A procedure of the DexToNET dictionary, reached with call with name … in dictionary N.
		/// The dictionary must list it too.
		/// </summary>
		public static void RegisterProcedure(string name, int minArgs, int maxArgs, SanscriptProcedure handler)	{
			_procedures[name] = CreateProcedure(name, minArgs, maxArgs, handler);
		}

		/// <summary>
		/// system number, args. Arguments count after the number.
		/// </summary>
		public static void RegisterSystemCall(int number, int minArgs, int maxArgs, SanscriptProcedure handler)	{
			_systemCalls[number] = CreateProcedure("system " + number, minArgs, maxArgs, handler);
		}

		/// <summary>
		/// A constant of the runtime itself (MAXINT, SY_NOERR, FIELD_PROP_…); dictionary constants
		/// come from Dex.dic.
		/// </summary>
		public static void RegisterConstant(string name, object value)	{
			_constants[name] = value;
		}

		/// <summary>
		/// keywords is the first word of the statement, or its first two words ("open form") when
		/// several statements share the first.
		/// </summary>
		public static void RegisterStatement(string keywords, StatementParser parser)	{
			_statements[keywords] = parser;
		}

		private static ProcedureDef CreateProcedure(string name, int minArgs, int maxArgs, SanscriptProcedure handler)	{
			ProcedureDef procedure = new ProcedureDef();
			procedure.Name = name;
			procedure.MinArgs = minArgs;
			procedure.MaxArgs = maxArgs;
			procedure.Handler = handler;
			return procedure;
		}

		#endregion

		#region Lookup

		public static FunctionDef GetFunction(string name)	{
			return (FunctionDef)_functions[name];
		}

		/// <summary>
		/// Null unless the procedure is one the stand-in runs and the dictionary lists it in that
		/// product.
		/// </summary>
		public static ProcedureDef GetProcedure(DexterityHost host, int dictionaryId, string name)	{
			DicProduct product = host.Dictionary.GetProduct(dictionaryId);
			if (product == null || product.Id != host.GetDexToNETProductId() || product.GetResource(DicDictionary.Procedure, name) == null) {
				return null;
			}
			return (ProcedureDef)_procedures[name];
		}

		public static ProcedureDef GetSystemCall(int number)	{
			return (ProcedureDef)_systemCalls[number];
		}

		public static bool TryGetConstant(string name, out object value)	{
			value = _constants[name];
			return _constants.ContainsKey(name);
		}

		public static StatementParser GetStatement(string keywords)	{
			return (StatementParser)_statements[keywords];
		}

		#endregion
	}
}
