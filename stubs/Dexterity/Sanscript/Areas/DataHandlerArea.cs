// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the DH_Return* procedures of the
// DexToNET dictionary. Each hands its value to the manager's data returner at once, in statement
// order; an exception from the handler fails the script.
using System;
using System.Globalization;
using Jalvanix.DexToNET;

namespace Dexterity.Sanscript
{
	public sealed class DataHandlerArea : ISanscriptArea
	{
		public void Register()	{
			SanscriptLibrary.RegisterProcedure("DH_Return", 2, 2, new SanscriptProcedure(Return));
			SanscriptLibrary.RegisterProcedure("DH_ReturnReference", 2, 2, new SanscriptProcedure(ReturnReference));
			SanscriptLibrary.RegisterProcedure("DH_ReturnString", 2, 2, new SanscriptProcedure(ReturnString));
			SanscriptLibrary.RegisterProcedure("DH_ReturnText", 2, 2, new SanscriptProcedure(ReturnString));
			SanscriptLibrary.RegisterProcedure("DH_ReturnTinyInteger", 2, 2, new SanscriptProcedure(ReturnTinyInteger));
			SanscriptLibrary.RegisterProcedure("DH_ReturnInteger", 2, 2, new SanscriptProcedure(ReturnInteger));
			SanscriptLibrary.RegisterProcedure("DH_ReturnLong", 2, 2, new SanscriptProcedure(ReturnLong));
			SanscriptLibrary.RegisterProcedure("DH_ReturnBoolean", 2, 2, new SanscriptProcedure(ReturnBoolean));
			SanscriptLibrary.RegisterProcedure("DH_ReturnCurrency", 2, 2, new SanscriptProcedure(ReturnCurrency));
			SanscriptLibrary.RegisterProcedure("DH_ReturnDate", 2, 2, new SanscriptProcedure(ReturnDate));
			SanscriptLibrary.RegisterProcedure("DH_ReturnTime", 2, 2, new SanscriptProcedure(ReturnTime));
			SanscriptLibrary.RegisterProcedure("DH_ReturnIntegerAndString", 3, 3, new SanscriptProcedure(ReturnIntegerAndString));
		}

		private static IDexToNETDataReturner Returner(ScriptRun run)	{
			return run.Host.Manager.GetDataReturner();
		}

		private static short Index(ScriptRun run, Expr[] args)	{
			return (short)(int)Values.Coerce(SType.Integer, run.Eval(args[0]));
		}

		/// <summary>
		/// An integer value; the library's default for an empty integer argument is the text "0".
		/// </summary>
		private static int Number(ScriptRun run, Expr arg, SType type)	{
			object value = run.Eval(arg);
			if (value is string) {
				value = int.Parse((string)value, CultureInfo.InvariantCulture);
			}
			return (int)Values.Coerce(type, value);
		}

		/// <summary>
		/// DH_Return k, variable: the handler's answer goes into the variable.
		/// </summary>
		private static void Return(ScriptRun run, Expr[] args)	{
			run.Assign(args[1], Returner(run).Return(Index(run, args)));
		}

		private static void ReturnReference(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnObjectValue(Index(run, args), run.Eval(args[1]));
		}

		private static void ReturnString(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnStringValue(Index(run, args), run.EvalString(args[1]));
		}

		private static void ReturnTinyInteger(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnTinyIntegerValue(Index(run, args), (byte)Number(run, args[1], SType.TinyInteger));
		}

		private static void ReturnInteger(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnIntegerValue(Index(run, args), (short)Number(run, args[1], SType.Integer));
		}

		private static void ReturnLong(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnLongValue(Index(run, args), Number(run, args[1], SType.Long));
		}

		private static void ReturnBoolean(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnBooleanValue(Index(run, args), run.EvalBool(args[1]));
		}

		private static void ReturnCurrency(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnCurrencyValue(Index(run, args), Values.ToDecimal(run.Eval(args[1])));
		}

		private static void ReturnDate(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnDateValue(Index(run, args), (DateTime)Values.Coerce(SType.Date, run.Eval(args[1])));
		}

		private static void ReturnTime(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnTimeValue(Index(run, args), (DateTime)Values.Coerce(SType.Time, run.Eval(args[1])));
		}

		private static void ReturnIntegerAndString(ScriptRun run, Expr[] args)	{
			Returner(run).ReturnIntegerAndStringValue(Index(run, args), (short)Number(run, args[1], SType.Integer), run.EvalString(args[2]));
		}
	}
}
