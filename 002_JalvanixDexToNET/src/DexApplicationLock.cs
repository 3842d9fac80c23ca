/*
 * Acquires a mutex on construction and holds it until Release or IDisposable.Dispose, which
 * release it once and suppress finalization; the wrapped DexApplication stays reachable through
 * Application.
 */
using System;
using System.Threading;

namespace Jalvanix.DexToNET {
	public sealed class DexApplicationLock : IDisposable {
		DexApplication _dexApp;
		Mutex _mutex;
		
		internal DexApplicationLock(DexApplication dexApp, Mutex mutex) {
			_dexApp = dexApp;
			_mutex = mutex;
			// WaitOne has no timeout, so the constructor blocks the calling thread until the mutex
			// is free.
			_mutex.WaitOne();
		}
		
		~DexApplicationLock() {
			Dispose(false);
		}
		
		public DexApplication Application {
			get {
				return _dexApp;
			}
		}
		
		public void Release() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		void IDisposable.Dispose() {
			Release();
		}
		
		private void Dispose(bool disposing) {
			// Only the thread that acquired the mutex may release it, so the finalizer leaves it.
			if(disposing && _mutex != null) {
				_mutex.ReleaseMutex();
				// Clearing the field makes any later Release a no-op instead of a second
				// ReleaseMutex.
				_mutex = null;
			}
		}
		
		public override string ToString() {
			return "Lock-" + _dexApp.InstanceId;
		}

	}
}
