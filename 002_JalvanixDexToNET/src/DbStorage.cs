using System;

namespace Jalvanix.DexToNET {
	/// <summary>
	/// Stores binary data in the application's database through the DexToNET dictionary. Reached
	/// through <see cref="Jalvanix.DexToNET.DexApplication.DbStorage"/>.
	/// </summary>
	public sealed class DbStorage {
		private DexApplication _dexApp;

		internal DbStorage(DexApplication dexApp) {
			if(dexApp == null)
				throw new ArgumentNullException("dexApp");
			_dexApp = dexApp;
		}

		/// <summary>
		/// Gets the application whose database is written.
		/// </summary>
		public DexApplication DexApplication {
			get {
				return _dexApp;
			}
		}

		/// <summary>
		/// Opens a stream that writes a store, identified by its type and ID, in the given scope.
		/// The data is sent in chunks as the stream fills and when it is closed.
		/// </summary>
		public DbStorageOutputStream OpenWrite(DbStorageScope storageScope, Guid storeType, Guid storeId) {
			return new DbStorageOutputStream(this, storageScope, storeType, storeId);
		}
	}
}
