// Stand-in for the Dexterity runtime (not a rebuilt Dexterity): the database stores that
// D2N_DbStoreWrite writes. The stand-in has no database; a store is the file
// DbStore/<scope>-<store type>-<store id>.store in the runtime folder, holding the chunks' bytes
// in sequence order.
using System;
using System.Collections;
using System.IO;

namespace Dexterity
{
	public sealed partial class DexterityHost
	{
		/// <summary>
		/// DexTableError Missing: a chunk came before the one ahead of it.
		/// </summary>
		private const int StoreChunkMissing = 18;

		/// <summary>
		/// Store file to the sequence number of the chunk it takes next.
		/// </summary>
		private Hashtable _storeSequences = new Hashtable();

		/// <summary>
		/// The file of a store; the store type and id are the 32 hex digits D2N_DbStoreWrite gets.
		/// </summary>
		public string GetStoreFile(int scope, string storeType, string storeId)	{
			return Path.Combine(Path.Combine(_runtimePath, "DbStore"), scope + "-" + storeType + "-" + storeId + ".store");
		}

		/// <summary>
		/// Chunk 0 starts the store anew; every later chunk must follow the one before it. Returns
		/// 0, or the DexTableError code Missing for a chunk out of sequence.
		/// </summary>
		public int WriteStoreChunk(int scope, string storeType, string storeId, int sequence, byte[] chunk)	{
			string file = GetStoreFile(scope, storeType, storeId);
			lock (_storeSequences) {
				if (sequence != 0 && !object.Equals(_storeSequences[file], sequence)) {
					return StoreChunkMissing;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				using (FileStream stream = new FileStream(file, sequence == 0 ? FileMode.Create : FileMode.Append, FileAccess.Write)) {
					stream.Write(chunk, 0, chunk.Length);
				}
				_storeSequences[file] = sequence + 1;
			}
			return 0;
		}
	}
}
