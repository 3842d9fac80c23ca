// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): D2N_DbStoreWrite, the DexToNET
// dictionary's database store. The stand-in has no database: each store is a file under DbStore
// in the runtime folder (DexterityHost.Storage.cs).
using System;

namespace Dexterity.Sanscript
{
	public sealed class StorageArea : ISanscriptArea
	{
		public void Register()	{
			SanscriptLibrary.RegisterFunction("D2N_DbStoreWrite", 5, 5, new SanscriptFunction(DbStoreWrite));
		}

		/// <summary>
		/// D2N_DbStoreWrite(store type, store id, scope, chunk sequence, Base64 text): stores the
		/// decoded chunk; 0, or else a DexTableError code.
		/// </summary>
		private static object DbStoreWrite(ScriptRun run, Expr[] args)	{
			byte[] chunk = Convert.FromBase64String(run.EvalString(args[4]));
			return run.Host.WriteStoreChunk(run.EvalInt(args[2]), run.EvalString(args[0]), run.EvalString(args[1]), run.EvalInt(args[3]), chunk);
		}
	}
}
