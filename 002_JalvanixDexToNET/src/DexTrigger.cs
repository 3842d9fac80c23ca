/*
 * Base for triggers registered in the DICT runtime, holding the application, trigger type, tag and
 * combined handlers that subclasses fill in. Disposal or finalization runs D2N_UnregisterTrigger
 * with the type and tag, removes the application's handler registration, and sets the tag to 0 so
 * that a later disposal does nothing.
 */
using System;

namespace Jalvanix.DexToNET {
    internal abstract class DexTrigger : IDisposable {
        protected DexApplication _dexApp;
        protected DexTriggerType _triggerType;
        protected short _triggerTag;
        protected Delegate _eventHandlers;

        protected DexTrigger(DexApplication dexApp) {
            if (dexApp == null) {
                throw new ArgumentNullException("dexApp");
            }
            _dexApp = dexApp;
        }

        ~DexTrigger() {
            Dispose(false);
        }

        internal short Tag {
            get {
                return _triggerTag;
            }
        }

        public void Dispose() {
            // bypass finalization, since we are cleaning up.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Failures in either unregister step are swallowed, so the other step still runs and the
        /// tag is still reset.
        /// </summary>
        private void Dispose(bool disposing) {
            _eventHandlers = null;
            // ignore 'Dispose()' if trigger has already been unregistered, otherwise unregister it.
            if (_triggerTag != 0) {
                try {
                    using (DexScript script = _dexApp.CreateScript()) {
                        script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
                        script.Append("lResult = D2N_UnregisterTrigger(" + Convert.ToString((short)_triggerType) + ", " + Convert.ToString(_triggerTag) + ");\r\n");
                        script.Execute(_dexApp.DexToNETProductId);
                    }
                } catch {
                }
                try {
                    _dexApp.UnregisterTriggerHandler(this);
                } catch {
                }
                _triggerTag = 0;
            }
        }

        /// <summary>
        /// Identity rests on the application, the type and the tag, so two instances for the same
        /// registered trigger compare equal. After disposal the tag is 0.
        /// </summary>
        public override int GetHashCode() {
            return _dexApp.GetHashCode() ^ (short)_triggerType ^ _triggerTag;
        }

        public override bool Equals(object objectRef) {
            if (objectRef is DexTrigger) {
                DexTrigger rTrigger;
                rTrigger = (DexTrigger)objectRef;
                return this._dexApp.Equals(rTrigger._dexApp) && this._triggerType == rTrigger._triggerType && this._triggerTag == rTrigger._triggerTag;
            } else
                return false;
        }
    }
}
