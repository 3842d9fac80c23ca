/*
 * Holds the per-runtime state that add-ins and the runtime share: registries of trigger, command,
 * shutdown, windows-hook and help handlers, numbered data handlers, managed index pools and the
 * open form collection, plus the primary thread's id and a control bound to that thread. Add-ins
 * fill the registries through the IDexToNETInstance methods, and the internal getters expose them
 * to this assembly's other classes, such as the data returner. Register must run after
 * construction so clients can find the object in the running object table. Dispose undoes that
 * registration, unhooks the CBT hook and empties every registry.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// This runtime's one instance, made by DexToNETManager.SetInstance on the runtime's primary
    /// thread; it keeps the handlers the triggers and data returns are routed to, and is published
    /// in the running object table as DexToNET.Instance.&lt;slot&gt;.
    /// </summary>
    [Guid("07b319f3-351d-49bd-8c2c-b4ede32b271d")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETInstance : IDexToNETInstance
    {
        /// <summary>
        /// The slot number is appended to this to form the item name, so with SlotCount at most 100
        /// instances can be published at once, as .0 through .99.
        /// </summary>
        internal const string MonikerPrefix = "DexToNET.Instance.";
        internal const int SlotCount = 100;
        /// <summary>
        /// Passed to IRunningObjectTable.Register so the table holds a strong reference to this
        /// object for as long as the registration lasts.
        /// </summary>
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 1;

        private IDexterityInstance _dexterity;
        /// <summary>
        /// New for each construction, so it identifies this object rather than the product; the
        /// instance provider compares its string form.
        /// </summary>
        private Guid _instanceId = Guid.NewGuid();
        /// <summary>
        /// Captured once in the constructor; the getters return these cached values, and the
        /// primary thread id is also what the CBT hook is given.
        /// </summary>
        private int _processId;
        private int _primaryThreadId;
        /// <summary>
        /// Made on the primary thread, so BeginInvoke on it runs queued invokers there.
        /// </summary>
        private Control _invokeControl;
        private NativeWindowsCBTHook _cbtHook;
        /// <summary>
        /// Cookie returned by the running object table; 0 means not registered, which Dispose
        /// relies on to skip Revoke.
        /// </summary>
        private int _registration;

        /// <summary>
        /// Keyed by boxed short tag ids; every lookup passes a short too, since a boxed int key
        /// would not match a boxed short.
        /// </summary>
        private Hashtable _triggerHandlers = new Hashtable();
        private Hashtable _commandTriggerHandlers = new Hashtable();
        /// <summary>
        /// These lists have no key: AddByIdentity skips an object already present and
        /// RemoveByIdentity removes only that exact object.
        /// </summary>
        private ArrayList _shutdownTriggerHandlers = new ArrayList();
        private ArrayList _windowsHookTriggerHandlers = new ArrayList();
        private ArrayList _helpTriggerHandlers = new ArrayList();
        private Hashtable _dataHandlers = new Hashtable();
        private DexToNETIndexManager _indexManager = new DexToNETIndexManager();
        private OpenDexFormCollection _openForms = new OpenDexFormCollection();

        internal DexToNETInstance(IDexterityInstance dexterity)
        {
            _dexterity = dexterity;
            _processId = Process.GetCurrentProcess().Id;
            _primaryThreadId = Win32API.GetCurrentThreadId().ToInt32();
            _invokeControl = new Control();
            // Reading Handle creates the control's window now, on this (the primary) thread.
            IntPtr handle = _invokeControl.Handle;
        }

        #region IDexToNETInstance
        public Guid GetInstanceId()
        {
            return _instanceId;
        }

        public string GetInstanceName()
        {
            return _dexterity.GetDexToNETInstanceName();
        }

        public short GetProductId()
        {
            return _dexterity.GetDexToNETProductId();
        }

        public string GetRuntimePath()
        {
            return _dexterity.GetRuntimePath();
        }

        public string GetProductName(short productId)
        {
            return _dexterity.GetProductName(productId);
        }

        public int GetProcessId()
        {
            return _processId;
        }

        public int GetPrimaryThreadId()
        {
            return _primaryThreadId;
        }

        public string ExecuteSanscript(short productId, string script)
        {
            return _dexterity.ExecuteSanscript(productId, script);
        }

        public string ExecuteSanscriptEx(short productId, string script, object data)
        {
            return _dexterity.ExecuteSanscriptEx(productId, script, data);
        }

        /// <summary>
        /// BeginInvoke returns at once, and the invoker runs later on the primary thread when its
        /// message loop pumps; an exception from Invoke surfaces there, not to the caller.
        /// </summary>
        public void QueueDelegateExecution(IDelegateInvoker delegateInvoker)
        {
            _invokeControl.BeginInvoke(new MethodInvoker(delegateInvoker.Invoke));
        }

        public void AddTriggerHandler(short triggerTagId, object triggerHandler)
        {
            // Indexer assignment replaces any handler already under this tag, so each tag has at
            // most one handler; removing an absent tag does nothing.
            _triggerHandlers[triggerTagId] = triggerHandler;
        }

        public void RemoveTriggerHandler(short triggerTagId)
        {
            _triggerHandlers.Remove(triggerTagId);
        }

        public void AddCommandTriggerHandler(short commandTagId, object triggerHandler)
        {
            _commandTriggerHandlers[commandTagId] = triggerHandler;
        }

        public void RemoveCommandTriggerHandler(short commandTagId)
        {
            _commandTriggerHandlers.Remove(commandTagId);
        }

        public void AddShutdownTriggerHandler(object triggerHandler)
        {
            AddByIdentity(_shutdownTriggerHandlers, triggerHandler);
        }

        public void RemoveShutdownTriggerHandler(object triggerHandler)
        {
            RemoveByIdentity(_shutdownTriggerHandlers, triggerHandler);
        }

        /// <summary>
        /// The CBT hook on the primary thread is set while at least one handler is registered.
        /// </summary>
        public void AddWindowsHookTriggerHandler(object triggerHandler)
        {
            AddByIdentity(_windowsHookTriggerHandlers, triggerHandler);
            // Checked so later registrations reuse the one hook rather than creating another; the
            // hook is given the primary thread id.
            if (_cbtHook == null)
            {
                _cbtHook = new NativeWindowsCBTHook(new CBTHookHandler(OnCBTHook), new IntPtr(_primaryThreadId));
                _cbtHook.SetHook();
            }
        }

        public void RemoveWindowsHookTriggerHandler(object triggerHandler)
        {
            RemoveByIdentity(_windowsHookTriggerHandlers, triggerHandler);
            // The hook is disposed only once the list is empty; removing one of several handlers
            // leaves it set.
            if (_windowsHookTriggerHandlers.Count == 0 && _cbtHook != null)
            {
                _cbtHook.Dispose();
                _cbtHook = null;
            }
        }

        public void AddHelpTriggerHandler(object triggerHandler)
        {
            AddByIdentity(_helpTriggerHandlers, triggerHandler);
        }

        public void RemoveHelpTriggerHandler(object triggerHandler)
        {
            RemoveByIdentity(_helpTriggerHandlers, triggerHandler);
        }

        /// <summary>
        /// Hands out the lowest free index from 1; a removed handler's index is used again.
        /// </summary>
        public short AddDataHandler(IDataHandler dataHandler)
        {
            // Linear search starting at 1: with handlers at 1, 2 and 4, the loop stops at 3 and
            // returns 3.
            short index = 1;
            while (_dataHandlers.ContainsKey(index))
                index++;
            _dataHandlers[index] = dataHandler;
            return index;
        }

        public void RemoveDataHandler(short dataHandlerIndex)
        {
            _dataHandlers.Remove(dataHandlerIndex);
        }

        public void CreateManagedIndex(string indexName, short minimumIndex, short maximumIndex)
        {
            _indexManager.CreateManagedIndex(indexName, minimumIndex, maximumIndex);
        }

        public short AcquireIndex(string indexName)
        {
            return _indexManager.AcquireIndex(indexName);
        }

        public void ReleaseIndex(string indexName, short index)
        {
            _indexManager.ReleaseIndex(indexName, index);
        }

        public IOpenDexFormCollection GetOpenDexFormCollection()
        {
            return _openForms;
        }
        #endregion

        #region internal
        internal DexToNETIndexManager IndexManager
        {
            get { return _indexManager; }
        }

        /// <summary>
        /// Returns null when no handler is registered under the tag, since the Hashtable indexer
        /// yields null for a missing key; callers must check.
        /// </summary>
        internal object GetTriggerHandler(short triggerTagId)
        {
            return _triggerHandlers[triggerTagId];
        }

        internal object GetCommandTriggerHandler(short commandTagId)
        {
            return _commandTriggerHandlers[commandTagId];
        }

        /// <summary>
        /// Copies, so a handler may remove itself while it is being called.
        /// </summary>
        internal object[] GetShutdownTriggerHandlers()
        {
            return _shutdownTriggerHandlers.ToArray();
        }

        internal object[] GetHelpTriggerHandlers()
        {
            return _helpTriggerHandlers.ToArray();
        }

        /// <summary>
        /// Unlike the trigger getters, a missing index throws instead of returning null, so every
        /// data returner call fails at once on a stale index.
        /// </summary>
        internal IDataHandler GetDataHandler(short dataHandlerIndex)
        {
            IDataHandler dataHandler = (IDataHandler)_dataHandlers[dataHandlerIndex];
            if (dataHandler == null)
                throw new ArgumentException("No data handler is registered under index " + dataHandlerIndex + ".", "dataHandlerIndex");
            return dataHandler;
        }

        /// <summary>
        /// Publishes this instance in the running object table under the first free slot.
        /// </summary>
        internal void Register()
        {
            IRunningObjectTable table = GetRunningObjectTable();
            for (int slot = 0; slot < SlotCount; slot++)
            {
                IMoniker moniker = CreateItemMoniker(MonikerPrefix + slot);
                // IsRunning returns S_OK (0) when something is already registered under the
                // moniker, so a nonzero result marks a free slot: with slots 0 and 1 taken, this
                // registers under DexToNET.Instance.2.
                if (table.IsRunning(moniker) != 0)
                {
                    // The cookie is kept for Revoke in Dispose; a failing Register throws a
                    // COMException instead of returning.
                    _registration = table.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, this, moniker);
                    return;
                }
            }
            throw new InvalidOperationException("All " + SlotCount + " DexToNET instance slots are in use.");
        }

        internal void Dispose()
        {
            // Revoked first, so clients can no longer find this object in the table while it is
            // torn down; zeroing the cookie makes a second Dispose skip it.
            if (_registration != 0)
            {
                GetRunningObjectTable().Revoke(_registration);
                _registration = 0;
            }
            if (_cbtHook != null)
            {
                _cbtHook.Dispose();
                _cbtHook = null;
            }
            _invokeControl.Dispose();
            _triggerHandlers.Clear();
            _commandTriggerHandlers.Clear();
            _shutdownTriggerHandlers.Clear();
            _windowsHookTriggerHandlers.Clear();
            _helpTriggerHandlers.Clear();
            _dataHandlers.Clear();
        }
        #endregion

        #region private
        private nint OnCBTHook(NativeWindowsCBTHook hook, Win32API.CBTHookOperation operation, nint wParam, nint lParam)
        {
            // Only window creation and destruction are forwarded, and for both the hook's wParam
            // is the window handle each handler receives. Iterating a copy lets a handler add or
            // remove windows-hook handlers during the call.
            if (operation == Win32API.CBTHookOperation.CREATEWND || operation == Win32API.CBTHookOperation.DESTROYWND)
            {
                // Objects added through AddWindowsHookTriggerHandler must implement
                // IWindowsHookTriggerHandler; each is cast here, and one that does not throws
                // InvalidCastException inside the hook callback.
                foreach (IWindowsHookTriggerHandler handler in _windowsHookTriggerHandlers.ToArray())
                {
                    if (operation == Win32API.CBTHookOperation.CREATEWND)
                        handler.OnWindowCreateTrigger(wParam);
                    else
                        handler.OnWindowDestroyTrigger(wParam);
                }
            }
            // The same 0 is returned whatever the handlers do; they cannot change the hook's
            // result.
            return 0;
        }

        private static void AddByIdentity(ArrayList handlers, object handler)
        {
            if (IndexOfIdentity(handlers, handler) < 0)
                handlers.Add(handler);
        }

        private static void RemoveByIdentity(ArrayList handlers, object handler)
        {
            int index = IndexOfIdentity(handlers, handler);
            if (index >= 0)
                handlers.RemoveAt(index);
        }

        /// <summary>
        /// ReferenceEquals is used rather than ArrayList.IndexOf, which would call Equals; this is
        /// what makes adding and removing identity-based.
        /// </summary>
        private static int IndexOfIdentity(ArrayList handlers, object handler)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                if (object.ReferenceEquals(handlers[i], handler))
                    return i;
            }
            return -1;
        }

        private static IRunningObjectTable GetRunningObjectTable()
        {
            IRunningObjectTable table;
            // ThrowExceptionForHR turns a failing HRESULT from the native call into an exception,
            // so callers get an exception rather than an unset table.
            Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out table));
            return table;
        }

        private static IMoniker CreateItemMoniker(string item)
        {
            IMoniker moniker;
            // The "!" delimiter and the slot name form the item moniker that Register checks and
            // registers under.
            Marshal.ThrowExceptionForHR(CreateItemMoniker("!", item, out moniker));
            return moniker;
        }

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable table);

        [DllImport("ole32.dll")]
        private static extern int CreateItemMoniker([MarshalAs(UnmanagedType.LPWStr)] string delimiter, [MarshalAs(UnmanagedType.LPWStr)] string item, out IMoniker moniker);
        #endregion
    }
}
