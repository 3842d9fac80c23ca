using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Forms;
using Jalvanix.DexToNET.Handlers;
using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET {
	/// <summary>
	/// Represents one running Dexterity application instance hosting the DexToNET interface. It is
	/// the root of the object model: products, scripts, triggers, windows and the application lock
	/// are all reached from here. Objects are handed out by <see cref="DexApplicationProvider"/>
	/// only, which builds a new DexApplication on every access, so several objects can wrap the
	/// same host instance; they compare equal by <see cref="InstanceId"/>.
	/// </summary>
	public sealed class DexApplication : IDisposable {
		/// <summary>
		/// The host publishes each instance in the machine's running object table under an item
		/// moniker with this prefix followed by its slot number, 0 to 99.
		/// </summary>
		private const string InstanceItemPrefix = "DexToNET.Instance.";
		/// <summary>
		/// Container windows are the DexToNET dictionary's forms D2N_Windows_001 onwards. Their
		/// numbers come from the instance's named index pool, which every DexApplication object and
		/// every add-in of the instance shares, so two callers never lend the same container.
		/// </summary>
		private const string ContainerIndexName = "D2N_Windows";
		private const short ContainerIndexMinimum = 1;
		private const short ContainerIndexMaximum = 999;

		private IDexToNETInstance _instance;
		private DexToNETLicenseProvider.DexToNETLicense _license;
		private IServiceContainer _serviceContainer;
		/// <summary>
		/// Read once in the constructor. They are hashed into trigger keys, so they must not change
		/// while the object lives.
		/// </summary>
		private Guid _instanceId;
		private short _dexToNETProductId;
		private int _primaryThreadId;
		private DexProductCollection _products;
		private DexTriggerDispatcher _triggerDispatcher;
		/// <summary>
		/// One named mutex per host instance, so the lock excludes every wrapper and process that
		/// talks to the same instance. A mutex is re-entrant on its owning thread.
		/// </summary>
		private Mutex _lockMutex;
		private DexMainWindow _mainWindow;
		private DexMDIClientWindow _mdiClientWindow;
		private IntPtr _mdiClientSearchResult;
		/// <summary>
		/// -1 until first asked, then 0 or 1.
		/// </summary>
		private int _runtimeMode = -1;
		private int _sdiMode = -1;
		/// <summary>
		/// Window handle to WindowHook: one subclasser per native window, carrying the location and
		/// size handler chains.
		/// </summary>
		private Hashtable _windowHooks = new Hashtable();
		/// <summary>
		/// Lent container DexWindow to its boxed short pool number.
		/// </summary>
		private Hashtable _containerIndexesByWindow = new Hashtable();
		private bool _containerIndexCreated;
		private DbStorage _dbStorage;
		private bool _disposed;

		#region Internal Constructors

		internal DexApplication(IDexToNETInstance instance, DexToNETLicenseProvider.DexToNETLicense license) : this(instance, license, null) {
		}

		/// <summary>
		/// A service container marks the object a hosted add-in received from its host, the only
		/// one allowed to embed forms in the host's windows.
		/// </summary>
		internal DexApplication(IDexToNETInstance instance, DexToNETLicenseProvider.DexToNETLicense license, IServiceContainer serviceContainer) {
			// The provider's enumerator can pass null once it has run past the last instance.
			if(instance == null)
				throw new ArgumentNullException("instance");
			_instance = instance;
			_license = license;
			_serviceContainer = serviceContainer;
			_instanceId = instance.GetInstanceId();
			_dexToNETProductId = instance.GetProductId();
			_primaryThreadId = instance.GetPrimaryThreadId();
			_lockMutex = new Mutex(false, "Jalvanix.DexToNET." + _instanceId.ToString("N"));
			_products = new DexProductCollection(this);
			_triggerDispatcher = new DexTriggerDispatcher(this);
		}

		#endregion Internal Constructors

		#region Event Declarations

		/// <summary>
		/// Occurs when the Dexterity application shuts down. The sender is this DexApplication.
		/// </summary>
		public event EventHandler Shutdown {
			add {
				TriggerDispatcher.AddShutdownEventHandler(value);
			}
			remove {
				TriggerDispatcher.RemoveShutdownEventHandler(value);
			}
		}

		/// <summary>
		/// Occurs when the user asks for help on a window. The dispatcher registers with the host
		/// on the first handler and unregisters after the last one.
		/// </summary>
		internal event HelpRequestEventHander HelpRequested {
			add {
				TriggerDispatcher.AddHelpEventHandler(value);
			}
			remove {
				TriggerDispatcher.RemoveHelpEventHandler(value);
			}
		}

		#endregion Event Declarations

		#region Public Instance Properties

		/// <summary>
		/// Gets the identifier of the host instance.
		/// </summary>
		public Guid InstanceId {
			get {
				return _instanceId;
			}
		}

		/// <summary>
		/// Gets the product ID of the DexToNET dictionary, which every data-return call names.
		/// </summary>
		public short DexToNETProductId {
			get {
				return _dexToNETProductId;
			}
		}

		/// <summary>
		/// Gets the DexToNET dictionary's product. The same object is returned each time, so it
		/// can be compared by reference.
		/// </summary>
		public DexProduct DexToNETProduct {
			get {
				return Products[_dexToNETProductId];
			}
		}

		/// <summary>
		/// Gets the main dictionary's product, product 0.
		/// </summary>
		public DexProduct MainProduct {
			get {
				return Products[(short)0];
			}
		}

		/// <summary>
		/// Gets the products of the application.
		/// </summary>
		public DexProductCollection Products {
			get {
				return _products;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the dictionary runs under the runtime engine rather than
		/// in Dexterity test mode. Only the runtime engine has a launch file.
		/// </summary>
		public bool IsRuntimeMode {
			get {
				if(_runtimeMode == -1) {
					BoolArrayDataHandler handler = new BoolArrayDataHandler((short)1);
					using(DexScript script = CreateScript(handler)) {
						script.AddBooleanReturnStatement("Launch_GetFileName() <> \"\"");
						script.Execute((short)0);
					}
					_runtimeMode = handler.Array[0] ? 1 : 0;
				}
				return _runtimeMode == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the host shows its windows without an MDI client area.
		/// Until the main window exists the application counts as MDI, and nothing is cached.
		/// </summary>
		public bool IsSDIMode {
			get {
				if(_sdiMode == -1) {
					DexMainWindow mainWindow = this.MainWindow;
					if(mainWindow == null)
						return false;
					_sdiMode = FindMDIClientHandle(mainWindow.Handle) == IntPtr.Zero ? 1 : 0;
				}
				return _sdiMode == 1;
			}
		}

		/// <summary>
		/// Gets the host's main window, or null while the host process has none.
		/// </summary>
		public DexMainWindow MainWindow {
			get {
				// A destroyed window is dropped so that a new main window is found again.
				if(_mainWindow != null && !Win32API.IsWindow(_mainWindow.Handle)) {
					_mainWindow = null;
					_mdiClientWindow = null;
				}
				if(_mainWindow == null) {
					IntPtr handle;
					using(Process process = Process.GetProcessById(_instance.GetProcessId())) {
						handle = process.MainWindowHandle;
					}
					if(handle != IntPtr.Zero)
						_mainWindow = new DexMainWindow(this, handle);
				}
				return _mainWindow;
			}
		}

		/// <summary>
		/// Gets the MDI client area of the main window, or null in SDI mode.
		/// </summary>
		public DexMDIClientWindow MDIClientWindow {
			get {
				if(_mdiClientWindow != null && !Win32API.IsWindow(_mdiClientWindow.Handle))
					_mdiClientWindow = null;
				if(_mdiClientWindow == null) {
					DexMainWindow mainWindow = this.MainWindow;
					if(mainWindow != null) {
						IntPtr handle = FindMDIClientHandle(mainWindow.Handle);
						if(handle != IntPtr.Zero)
							_mdiClientWindow = new DexMDIClientWindow(this, handle);
					}
				}
				return _mdiClientWindow;
			}
		}

		/// <summary>
		/// Gets the ID of the host's primary thread, the one that owns its windows.
		/// </summary>
		public int PrimaryThreadId {
			get {
				return _primaryThreadId;
			}
		}

		/// <summary>
		/// Gets the database storage of the application.
		/// </summary>
		public DbStorage DbStorage {
			get {
				if(_dbStorage == null)
					_dbStorage = new DbStorage(this);
				return _dbStorage;
			}
		}

		#endregion Public Instance Properties

		#region Internal Instance Properties

		internal bool IsInternalReference {
			get {
				return _serviceContainer != null;
			}
		}

		/// <summary>
		/// A modal loop disables its owner, so a disabled main window means a modal dialog is up.
		/// This is read for every input message of a hosted form, so it runs no script.
		/// </summary>
		internal bool IsModalDialogActive {
			get {
				DexMainWindow mainWindow = this.MainWindow;
				return mainWindow != null && !Win32API.IsWindowEnabled(mainWindow.Handle);
			}
		}

		internal bool IsDisposed {
			get {
				return _disposed;
			}
		}

		internal DexTriggerDispatcher TriggerDispatcher {
			get {
				return _triggerDispatcher;
			}
		}

		/// <summary>
		/// Do-nothing handlers. Their target is this object, so UnMapEvents(application) removes
		/// them again.
		/// </summary>
		internal EventHandler NullEventHandler {
			get {
				return new EventHandler(this.OnNullEvent);
			}
		}

		internal CancelEventHandler NullCancelEventHandler {
			get {
				return new CancelEventHandler(this.OnNullCancelEvent);
			}
		}

		#endregion Internal Instance Properties

		#region Public Instance Methods

		/// <summary>
		/// Creates a script that returns no data.
		/// </summary>
		public DexScript CreateScript() {
			ValidateNotDisposed();
			return new DexScript(this);
		}

		/// <summary>
		/// Creates a script whose return statements hand their values to dataHandler.
		/// </summary>
		public DexScript CreateScript(IDataHandler dataHandler) {
			ValidateNotDisposed();
			return new DexScript(this, dataHandler);
		}

		/// <summary>
		/// Takes the application lock, waiting for it if needed. Release or dispose the returned
		/// object to free it.
		/// </summary>
		public DexApplicationLock Lock() {
			ValidateNotDisposed();
			return new DexApplicationLock(this, _lockMutex);
		}

		/// <summary>
		/// Gets the colour of one of Dexterity's customizable system colour categories. The
		/// categories default to the Windows system colours; the Dexterity-only ones take the
		/// Windows colour they are drawn like.
		/// </summary>
		public Color ColorConstantToValue(DexSystemColors colorConstant) {
			switch(colorConstant) {
				case DexSystemColors.ActiveBorder:			return SystemColors.ActiveBorder;
				case DexSystemColors.ActiveTitleBar:		return SystemColors.ActiveCaption;
				case DexSystemColors.ActiveTitleBarText:	return SystemColors.ActiveCaptionText;
				case DexSystemColors.ApplicationWorkspace:	return SystemColors.AppWorkspace;
				case DexSystemColors.ButtonFace:
				case DexSystemColors.StatusArea:
				case DexSystemColors.ListHeader1:
				case DexSystemColors.ListHeader2:
				case DexSystemColors.Toolbar:				return SystemColors.Control;
				case DexSystemColors.ButtonDarkShadow:
				case DexSystemColors.ButtonBorder:			return SystemColors.ControlDarkDark;
				case DexSystemColors.ButtonLightShadow:		return SystemColors.ControlLight;
				case DexSystemColors.ButtonShadow:
				case DexSystemColors.FieldBorder:			return SystemColors.ControlDark;
				case DexSystemColors.ButtonHighlight:		return SystemColors.ControlLightLight;
				case DexSystemColors.ButtonText:
				case DexSystemColors.ListHeader1Text:
				case DexSystemColors.ListHeader2Text:		return SystemColors.ControlText;
				case DexSystemColors.Desktop:				return SystemColors.Desktop;
				case DexSystemColors.DisabledText:			return SystemColors.GrayText;
				case DexSystemColors.Highlight:				return SystemColors.Highlight;
				case DexSystemColors.HighlightText:			return SystemColors.HighlightText;
				case DexSystemColors.InactiveBorder:		return SystemColors.InactiveBorder;
				case DexSystemColors.InactiveTitleBar:		return SystemColors.InactiveCaption;
				case DexSystemColors.InactiveTitleBarText:	return SystemColors.InactiveCaptionText;
				case DexSystemColors.MenuBar:				return SystemColors.Menu;
				case DexSystemColors.MenuText:				return SystemColors.MenuText;
				case DexSystemColors.Scrollbars:			return SystemColors.ScrollBar;
				case DexSystemColors.Tooltip:				return SystemColors.Info;
				case DexSystemColors.TooltipText:			return SystemColors.InfoText;
				case DexSystemColors.WindowBackground:
				case DexSystemColors.ListLine1:
				case DexSystemColors.ListLine2:				return SystemColors.Window;
				case DexSystemColors.WindowFrame:			return SystemColors.WindowFrame;
				case DexSystemColors.WindowText:
				case DexSystemColors.ListLine1Text:
				case DexSystemColors.ListLine2Text:			return SystemColors.WindowText;
				default:									return Color.Empty;
			}
		}

		/// <summary>
		/// Releases the application's triggers, window hooks and lent container windows.
		/// </summary>
		public void Dispose() {
			if(_disposed)
				return;
			// The dispatcher unregisters its triggers through this object, so it goes first, while
			// scripts can still run.
			_triggerDispatcher.Dispose();
			foreach(WindowHook hook in _windowHooks.Values)
				hook.Subclasser.Dispose();
			_windowHooks.Clear();
			foreach(short index in _containerIndexesByWindow.Values) {
				try {
					_instance.ReleaseIndex(ContainerIndexName, index);
				} catch(COMException) {
				}
			}
			_containerIndexesByWindow.Clear();
			_lockMutex.Close();
			_disposed = true;
		}

		/// <summary>
		/// Two DexApplication objects are equal when they wrap the same host instance.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj is DexApplication)
				return _instanceId.Equals(((DexApplication)obj)._instanceId);
			return false;
		}

		/// <summary>
		/// Gets the hash code of the instance identifier.
		/// </summary>
		public override int GetHashCode() {
			return _instanceId.GetHashCode();
		}

		#endregion Public Instance Methods

		#region Internal Instance Methods

		/// <summary>
		/// Runs script text in a product. The host answers an empty string when the script compiled
		/// and ran, and the error text otherwise.
		/// </summary>
		internal string ExecuteSanscript(short productId, string script) {
			string result;
			try {
				result = _instance.ExecuteSanscript(productId, script);
			} catch(COMException ex) {
				throw new SanscriptException(script, ex.Message, ex);
			}
			return CheckSanscriptResult(script, result);
		}

		/// <summary>
		/// Runs script text whose iScriptObjRef parameter receives data.
		/// </summary>
		internal string ExecuteSanscript(short productId, string script, object data) {
			string result;
			try {
				result = _instance.ExecuteSanscriptEx(productId, script, data);
			} catch(COMException ex) {
				throw new SanscriptException(script, ex.Message, ex);
			}
			return CheckSanscriptResult(script, result);
		}

		internal short AddDataHandler(IDataHandler dataHandler) {
			return _instance.AddDataHandler(dataHandler);
		}

		/// <summary>
		/// Never throws: the script finalizer calls it, and a failure there would end the process.
		/// </summary>
		internal void RemoveDataHandler(short dataHandlerIndex) {
			try {
				_instance.RemoveDataHandler(dataHandlerIndex);
			} catch(Exception) {
			}
		}

		/// <summary>
		/// Queues method to run later on the host's primary thread, when the host is idle.
		/// </summary>
		internal void QueueInvoke(Delegate method, object[] args) {
			_instance.QueueDelegateExecution(new DelegateInvoker(method, args));
		}

		/// <summary>
		/// Window subclassing works only in the window's own thread, which is the host's primary
		/// thread.
		/// </summary>
		internal void ValidateCallerFromPrimaryThread() {
			if(Win32API.GetCurrentThreadId().ToInt32() != _primaryThreadId)
				throw new InvalidOperationException("This operation must be called from the Dexterity application's primary thread.");
		}

		internal void RegisterTriggerHandler(short triggerTag, object triggerHandler) {
			_instance.AddTriggerHandler(triggerTag, triggerHandler);
		}

		internal void RegisterTriggerHandler(DexTrigger trigger) {
			_instance.AddTriggerHandler(trigger.Tag, trigger);
		}

		/// <summary>
		/// Never throws: dispose paths call it for tags the host may already have dropped.
		/// </summary>
		internal void UnregisterTriggerHandler(short triggerTag) {
			try {
				_instance.RemoveTriggerHandler(triggerTag);
			} catch(Exception) {
			}
		}

		internal void UnregisterTriggerHandler(DexTrigger trigger) {
			UnregisterTriggerHandler(trigger.Tag);
		}

		/// <summary>
		/// Removes the runtime's trigger registration, made in the DexToNET product, and then the
		/// handler registered for its tag. A script failure is thrown as SanscriptException after
		/// the handler is removed.
		/// </summary>
		internal void UnRegisterTrigger(short triggerTag) {
			try {
				using(DexScript script = CreateScript()) {
					script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
					script.Append("lBoolResult = Trigger_Unregister(" + triggerTag.ToString() + ");\r\n");
					script.Execute(_dexToNETProductId);
				}
			} finally {
				UnregisterTriggerHandler(triggerTag);
			}
		}

		internal void RegisterShutdownTriggerHandler(IShutdownTriggerHandler handler) {
			_instance.AddShutdownTriggerHandler(handler);
		}

		internal void UnRegisterShutdownTriggerHandler(IShutdownTriggerHandler handler) {
			_instance.RemoveShutdownTriggerHandler(handler);
		}

		internal void RegisterHelpTriggerHandler(IHelpTriggerHandler handler) {
			_instance.AddHelpTriggerHandler(handler);
		}

		internal void UnRegisterHelpTriggerHandler(IHelpTriggerHandler handler) {
			_instance.RemoveHelpTriggerHandler(handler);
		}

		internal void RegisterWindowsHookTriggerHandler(IWindowsHookTriggerHandler handler) {
			_instance.AddWindowsHookTriggerHandler(handler);
		}

		internal void UnRegisterWindowsHookTriggerHandler(IWindowsHookTriggerHandler handler) {
			_instance.RemoveWindowsHookTriggerHandler(handler);
		}

		/// <summary>
		/// Calls handler whenever the native window moves. An equal handler is added only once.
		/// </summary>
		internal void AddWindowLocationHander(IntPtr windowHandle, MessageEventHandler handler) {
			WindowHook hook = GetWindowHook(windowHandle);
			if(!ContainsHandler(hook.LocationHandlers, handler))
				hook.LocationHandlers = (MessageEventHandler)Delegate.Combine(hook.LocationHandlers, handler);
		}

		/// <summary>
		/// Accepts a handle or handler that was never added, and a window already destroyed.
		/// </summary>
		internal void RemoveWindowLocationHander(IntPtr windowHandle, MessageEventHandler handler) {
			WindowHook hook = (WindowHook)_windowHooks[windowHandle];
			if(hook != null) {
				hook.LocationHandlers = (MessageEventHandler)Delegate.Remove(hook.LocationHandlers, handler);
				ReleaseWindowHookIfUnused(windowHandle, hook);
			}
		}

		/// <summary>
		/// Calls handler whenever the native window is resized. An equal handler is added only once.
		/// </summary>
		internal void AddWindowSizeHander(IntPtr windowHandle, MessageEventHandler handler) {
			WindowHook hook = GetWindowHook(windowHandle);
			if(!ContainsHandler(hook.SizeHandlers, handler))
				hook.SizeHandlers = (MessageEventHandler)Delegate.Combine(hook.SizeHandlers, handler);
		}

		internal void RemoveWindowSizeHander(IntPtr windowHandle, MessageEventHandler handler) {
			WindowHook hook = (WindowHook)_windowHooks[windowHandle];
			if(hook != null) {
				hook.SizeHandlers = (MessageEventHandler)Delegate.Remove(hook.SizeHandlers, handler);
				ReleaseWindowHookIfUnused(windowHandle, hook);
			}
		}

		/// <summary>
		/// Lends a closed, unused container window from the DexToNET dictionary's D2N_Windows_nnn
		/// forms. All containers have the same host frame, so the border style the .NET form asked
		/// for does not pick one. Throws InvalidOperationException when none is free.
		/// </summary>
		internal DexWindow AcquireEmptyContainerWindow(FormBorderStyle borderStyle) {
			ValidateNotDisposed();
			if(!_containerIndexCreated) {
				_instance.CreateManagedIndex(ContainerIndexName, ContainerIndexMinimum, ContainerIndexMaximum);
				_containerIndexCreated = true;
			}
			short index = _instance.AcquireIndex(ContainerIndexName);
			if(index < ContainerIndexMinimum)
				throw new InvalidOperationException("No empty container window is available.");
			DexWindow window;
			try {
				DexForm form = DexToNETProduct.Forms["D2N_Windows_" + index.ToString("000")];
				window = form.Windows[0];
				// A container left open by a failed release is closed before it is lent again.
				if(window.IsOpen)
					window.Close();
			} catch(ArgumentOutOfRangeException) {
				_instance.ReleaseIndex(ContainerIndexName, index);
				throw new InvalidOperationException("No empty container window is available.");
			} catch {
				_instance.ReleaseIndex(ContainerIndexName, index);
				throw;
			}
			_containerIndexesByWindow[window] = index;
			return window;
		}

		/// <summary>
		/// Closes a lent container window and returns it to the pool. Windows that were not lent are
		/// ignored.
		/// </summary>
		internal void ReleaseEmptyContainerWindow(DexWindow containerWindow) {
			object index = _containerIndexesByWindow[containerWindow];
			if(index == null)
				return;
			_containerIndexesByWindow.Remove(containerWindow);
			try {
				if(containerWindow.IsOpen)
					containerWindow.Close();
			} finally {
				_instance.ReleaseIndex(ContainerIndexName, (short)index);
			}
		}

		#endregion Internal Instance Methods

		#region Public Static Methods

		/// <summary>
		/// Returns value as a complete Sanscript string literal: in double quotes, with each double
		/// quote inside doubled. Null gives the empty literal.
		/// </summary>
		public static string EscapeString(string value) {
			if(value == null)
				return "\"\"";
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Gets the primitive type a field of the control type holds. It follows the return
		/// statement DexScript writes for the control type, so a value read back has this type.
		/// </summary>
		public static DexPrimitiveDataType DexControlTypeToDexPrimitiveDataType(DexControlType controlType) {
			switch(controlType) {
				case DexControlType.String:
				case DexControlType.ComboBox:
				case DexControlType.Composite:
					return DexPrimitiveDataType.String;
				case DexControlType.Text:
					return DexPrimitiveDataType.Text;
				// None and Integer share the value 0, so one label covers both.
				case DexControlType.Integer:
				case DexControlType.DropDownList:
				case DexControlType.NonNativeListBox:
				case DexControlType.RadioGroup:
				case DexControlType.RadioButton:
				case DexControlType.VisualSwitch:
				case DexControlType.PushButton:
				case DexControlType.HorizontalListBox:
				case DexControlType.ListBox:
				case DexControlType.ProgressIndicator:
				case DexControlType.ButtonDropList:
					return DexPrimitiveDataType.Integer;
				case DexControlType.LongInteger:
				case DexControlType.MultiSelectListBox:
					return DexPrimitiveDataType.Long;
				case DexControlType.CheckBox:
				case DexControlType.Boolean:
					return DexPrimitiveDataType.Boolean;
				case DexControlType.TinyInteger:
					return DexPrimitiveDataType.TinyInteger;
				case DexControlType.Currency:
				case DexControlType.Real:
					return DexPrimitiveDataType.Currency;
				case DexControlType.VCurrency:
					return DexPrimitiveDataType.VCurrency;
				case DexControlType.Date:
					return DexPrimitiveDataType.Date;
				case DexControlType.Time:
					return DexPrimitiveDataType.Time;
				case DexControlType.Reference:
				case DexControlType.Picture:
				case DexControlType.TreeView:
				case DexControlType.ListView:
					return DexPrimitiveDataType.Reference;
				default:
					return DexPrimitiveDataType.None;
			}
		}

		/// <summary>
		/// Gets the .NET type the data handlers receive for a primitive type, or null for None.
		/// </summary>
		public static Type DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType dataType) {
			switch(dataType) {
				case DexPrimitiveDataType.String:
				case DexPrimitiveDataType.Text:
					return typeof(string);
				case DexPrimitiveDataType.Boolean:
					return typeof(bool);
				case DexPrimitiveDataType.TinyInteger:
					return typeof(byte);
				case DexPrimitiveDataType.Integer:
				case DexPrimitiveDataType.ResId:
					return typeof(short);
				case DexPrimitiveDataType.Long:
					return typeof(int);
				case DexPrimitiveDataType.Currency:
				case DexPrimitiveDataType.VCurrency:
					return typeof(decimal);
				case DexPrimitiveDataType.Date:
				case DexPrimitiveDataType.Time:
					return typeof(DateTime);
				case DexPrimitiveDataType.Reference:
					return typeof(object);
				default:
					return null;
			}
		}

		#endregion Public Static Methods

		#region Internal Static Methods

		/// <summary>
		/// Only a strong-named assembly may use the provider, since the licence check trusts the
		/// licence resources of assemblies on the call stack.
		/// </summary>
		internal static void EnsureCallingAssemblyStrongNamed(AssemblyName callingAssemblyName) {
			byte[] publicKeyToken = callingAssemblyName.GetPublicKeyToken();
			if(publicKeyToken == null || publicKeyToken.Length == 0)
				throw new LicenseException(typeof(DexApplicationProvider), null, "The calling assembly " + callingAssemblyName.Name + " must have a strong name.");
		}

		/// <summary>
		/// Looks up the instance the host registered in the running object table for the slot.
		/// Returns null for an empty slot or when the table cannot be reached.
		/// </summary>
		internal static IDexToNETInstance GetDexToNETInstance(int instanceSlot) {
			IRunningObjectTable runningObjectTable = null;
			IMoniker moniker = null;
			object instance;
			try {
				if(GetRunningObjectTable(0, out runningObjectTable) != 0 || runningObjectTable == null)
					return null;
				if(CreateItemMoniker("!", InstanceItemPrefix + instanceSlot.ToString(), out moniker) != 0 || moniker == null)
					return null;
				// GetObject answers MK_E_UNAVAILABLE when nothing is registered under the name.
				if(runningObjectTable.GetObject(moniker, out instance) != 0)
					return null;
				return instance as IDexToNETInstance;
			} catch(COMException) {
				return null;
			} catch(DllNotFoundException) {
				return null;
			} catch(EntryPointNotFoundException) {
				return null;
			} finally {
				if(moniker != null && Marshal.IsComObject(moniker))
					Marshal.ReleaseComObject(moniker);
				if(runningObjectTable != null && Marshal.IsComObject(runningObjectTable))
					Marshal.ReleaseComObject(runningObjectTable);
			}
		}

		/// <summary>
		/// A hosted add-in's provider answers an empty id with its own host's instance.
		/// </summary>
		internal static IDexToNETInstance GetDexToNETInstance(IDexToNETInstanceProvider instanceProvider) {
			return instanceProvider.GetInstance(String.Empty);
		}

		#endregion Internal Static Methods

		#region Private Instance Methods

		private void ValidateNotDisposed() {
			if(_disposed)
				throw new ObjectDisposedException("DexApplication");
		}

		private void OnNullEvent(object sender, EventArgs e) {
		}

		private void OnNullCancelEvent(object sender, CancelEventArgs e) {
		}

		private IntPtr FindMDIClientHandle(IntPtr mainWindowHandle) {
			_mdiClientSearchResult = IntPtr.Zero;
			Win32API.EnumChildWindows(mainWindowHandle, new Win32API.EnumWindowsProc(this.MDIClientWindowEnum), IntPtr.Zero);
			return _mdiClientSearchResult;
		}

		private bool MDIClientWindowEnum(IntPtr hwnd, IntPtr lParam) {
			if(new NativeWindowController(hwnd).ClassName == "MDIClient") {
				_mdiClientSearchResult = hwnd;
				return false;
			}
			return true;
		}

		private WindowHook GetWindowHook(IntPtr windowHandle) {
			WindowHook hook = (WindowHook)_windowHooks[windowHandle];
			if(hook == null) {
				hook = new WindowHook();
				hook.Subclasser = new NativeWindowSubclasser(windowHandle);
				hook.Subclasser.Subclass(new MessageEventHandler(this.OnHookedWindowMessage));
				_windowHooks[windowHandle] = hook;
			}
			return hook;
		}

		private void ReleaseWindowHookIfUnused(IntPtr windowHandle, WindowHook hook) {
			if(hook.LocationHandlers == null && hook.SizeHandlers == null) {
				_windowHooks.Remove(windowHandle);
				hook.Subclasser.Dispose();
			}
		}

		/// <summary>
		/// The one message handler of every subclassed window. The message is left unhandled, so
		/// the host's own window procedure still sees it.
		/// </summary>
		private void OnHookedWindowMessage(NativeWindowSubclasser sender, ref Message message, ref bool messageHandled) {
			WindowHook hook = (WindowHook)_windowHooks[message.HWnd];
			if(hook == null)
				return;
			switch((Win32API.WindowMessage)message.Msg) {
				case Win32API.WindowMessage.MOVE:
					if(hook.LocationHandlers != null)
						hook.LocationHandlers(sender, ref message, ref messageHandled);
					break;
				case Win32API.WindowMessage.SIZE:
					if(hook.SizeHandlers != null)
						hook.SizeHandlers(sender, ref message, ref messageHandled);
					break;
				case Win32API.WindowMessage.NCDESTROY:
					// The window is gone and releases its subclassing itself; its handle may be
					// reused by a new window.
					_windowHooks.Remove(message.HWnd);
					break;
			}
		}

		#endregion Private Instance Methods

		#region Private Static Methods

		private static string CheckSanscriptResult(string script, string result) {
			if(result != null && result.Length > 0)
				throw new SanscriptException(script, result);
			return result;
		}

		private static bool ContainsHandler(Delegate handlers, Delegate handler) {
			if(handlers != null) {
				foreach(Delegate existing in handlers.GetInvocationList()) {
					if(existing.Equals(handler))
						return true;
				}
			}
			return false;
		}

		[DllImport("ole32.dll")]
		private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable runningObjectTable);

		[DllImport("ole32.dll", CharSet = CharSet.Unicode)]
		private static extern int CreateItemMoniker([MarshalAs(UnmanagedType.LPWStr)] string delimiter, [MarshalAs(UnmanagedType.LPWStr)] string item, out IMoniker moniker);

		#endregion Private Static Methods

		#region WindowHook class

		/// <summary>
		/// The subclassing of one native window and its two handler chains.
		/// </summary>
		private sealed class WindowHook {
			internal NativeWindowSubclasser Subclasser;
			internal MessageEventHandler LocationHandlers;
			internal MessageEventHandler SizeHandlers;
		}

		#endregion WindowHook class
	}
}
