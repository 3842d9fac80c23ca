/*
 * Entry point the runtime creates by ProgId: it builds the instance and the services that share
 * it, publishes the instance, and tears everything down in Dispose. SetInstance must be called
 * before any Get method. Until then the service getters return null, and GetIndexManager and
 * GetOpenDexFormCollection throw NullReferenceException.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// The object the runtime creates; SetInstance, called on the runtime's primary thread, makes
    /// the runtime's instance and publishes it, and the Get methods hand out its services.
    /// </summary>
    [Guid("f23e6781-525f-43aa-82f0-9cb9f038dbfa")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Jalvanix.DexToNET.DexToNETManager")]
    public sealed class DexToNETManager : IDexToNETManager
    {
        private DexToNETInstance _instance;
        private DexToNETInstanceProvider _instanceProvider;
        private DexToNETLoader _loader;
        private DexToNETTriggerExecutor _triggerExecutor;
        private DexToNETDataReturner _dataReturner;

        public DexToNETManager()
        {
        }

        public void SetInstance(IDexterityInstance instance)
        {
            // The instance is built first because the provider, trigger executor and data returner
            // all take it; Register runs last, so the instance is published only once every
            // service exists.
            _instance = new DexToNETInstance(instance);
            _instanceProvider = new DexToNETInstanceProvider(_instance);
            _loader = new DexToNETLoader(this);
            _triggerExecutor = new DexToNETTriggerExecutor(_instance);
            _dataReturner = new DexToNETDataReturner(_instance);
            _instance.Register();
        }

        public void DisplayException(Exception err)
        {
            // Shows the full ToString, stack trace included, in a modal box, so the calling loop
            // waits until the user closes it.
            MessageBox.Show(err.ToString(), "DexToNET", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public IDexToNETInstanceProvider GetInstanceProvider()
        {
            return _instanceProvider;
        }

        public IDexToNETLoader GetApplicationLoader()
        {
            return _loader;
        }

        public IDexToNETTriggerExecutor GetTriggerExecutor()
        {
            return _triggerExecutor;
        }

        public IDexToNETDataReturner GetDataReturner()
        {
            return _dataReturner;
        }

        public IDexToNETIndexManager GetIndexManager()
        {
            return _instance.IndexManager;
        }

        public IOpenDexFormCollection GetOpenDexFormCollection()
        {
            return _instance.GetOpenDexFormCollection();
        }

        /// <summary>
        /// Shuts down add-ins still loaded, revokes the instance's registration and drops every
        /// handler.
        /// </summary>
        public void Dispose()
        {
            // The null check makes a second Dispose, or one before SetInstance, do nothing.
            if (_instance == null)
                return;
            // Add-ins shut down first, while the instance is still registered and its handlers are
            // still present.
            _loader.Unload();
            _instance.Dispose();
            _instance = null;
            _instanceProvider = null;
            _loader = null;
            _triggerExecutor = null;
            _dataReturner = null;
        }
    }
}
