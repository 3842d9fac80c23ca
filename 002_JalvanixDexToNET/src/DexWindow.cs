using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using Jalvanix.Windows.Forms;
using Jalvanix.DexToNET.Handlers;
using System.Reflection;
using System.Threading;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Wraps one window of a form in the host application. It caches the native handle once it has
	/// been found, keeps its own delegate lists for Move and Resize, and routes the other events
	/// through the application's trigger dispatcher.
	/// </summary>
	public sealed class DexWindow : DexWindowBase
	{
		private bool _dexEventsMonitored;
		private IntPtr _nativeWindowHandle = IntPtr.Zero;
		private Dictionary<Object, Delegate> _eventHandlersByType;
		private static Hashtable _windowTitlesByHandle;
		private static Form _containedForm;
		private static object WINDOWMOVE = new object();
		private static object WINDOWRESIZE = new object();

		internal DexWindow(DexForm form, object[] windowData)
			: base(form, windowData)
		{
		}

		#region Events
		
		/// <summary>
		/// The Loading event occurs prior to the window opening. If the Cancel property of the DexWindow.Loading event is set to true, the window will not open.
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Loading
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value);
			}
		}

		/// <summary>
		/// The Loaded event occurs immediately after successfully opening the window.
		/// </summary>
		public event System.EventHandler Loaded
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value);
			}
		}

		/// <summary>
		/// The Closing event occurs before triggers fire, but after modifications have been validated.
		/// If the Cancel property of the DexWindow.Closing event is set to true, the window will not close.
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Closing
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value);
			}
		}

		/// <summary>
		/// The Closed event occurs after the window has closed.
		/// </summary>
		public event System.EventHandler Closed
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value);
			}
		}

		/// <summary>
		/// The Activating event occurs when the window receives the focus. If the Cancel property of the DexWindow.Activating event is set to true,
		/// the change of focus will not take place and the DexWindow will not activate.
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Activating
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Activate, TriggerAttachType.Before, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Activate, TriggerAttachType.Before, value);
			}
		}

		/// <summary>
		/// The DexWindow.Activated event occurs after the window receives the focus.
		/// </summary>
		public event System.EventHandler Activated
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Activate, TriggerAttachType.After, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Activate, TriggerAttachType.After, value);
			}
		}

		/// <summary>
		/// Occurs when the window is moved.
		/// </summary>
		public event System.EventHandler Move
		{
			add
			{
				DexApplication application = Form.Product.Application;
				application.ValidateCallerFromPrimaryThread();

				//We don't want to add the handler twice.
				if( AddHandler(DexWindow.WINDOWMOVE, value) )
				{
					// When the window is already open it is hooked right away. The Loaded handler
					// hooks it again each time it reopens.
					IntPtr hwnd = this.WindowHandle;
					if( hwnd != IntPtr.Zero )
						application.AddWindowLocationHander( hwnd, new MessageEventHandler(this.OnWindowLocationChanged) );

					// Removing before adding keeps exactly one subscription even though Move and
					// Resize both run this wiring.
					this.Loaded -= new EventHandler( this.QueueSubclassDexWindow );
					this.Loaded += new EventHandler( this.QueueSubclassDexWindow );

					this.Closed -= new EventHandler(this.UnSubclassDexWindow);
					this.Closed += new EventHandler(this.UnSubclassDexWindow);
				}
			}
			remove
			{
				DexApplication application = Form.Product.Application;
				// The native hook is removed only when the last delegate goes. It uses the cached
				// handle, since looking the handle up again could run the title swap.
				if( RemoveHandler(DexWindow.WINDOWMOVE, value) && _nativeWindowHandle != IntPtr.Zero )
					application.RemoveWindowLocationHander( _nativeWindowHandle, new MessageEventHandler(this.OnWindowLocationChanged) );
			}
		}

		/// <summary>
		/// Occurs when the window is resized.
		/// </summary>
		public event System.EventHandler Resize
		{
			add
			{
				DexApplication application = Form.Product.Application;
				application.ValidateCallerFromPrimaryThread();

				//We don't want to add the handler twice.
				if( AddHandler(DexWindow.WINDOWRESIZE, value) )
				{
					IntPtr hwnd = this.WindowHandle;
					if( hwnd != IntPtr.Zero )
						application.AddWindowSizeHander( hwnd, new MessageEventHandler(this.OnWindowSizeChanged) );

					this.Loaded -= new EventHandler( this.QueueSubclassDexWindow );
					this.Loaded += new EventHandler( this.QueueSubclassDexWindow );

					this.Closed -= new EventHandler(this.UnSubclassDexWindow);
					this.Closed += new EventHandler(this.UnSubclassDexWindow);
				}
			}
			remove
			{
				DexApplication application = Form.Product.Application;
				if( RemoveHandler(DexWindow.WINDOWRESIZE, value) && _nativeWindowHandle != IntPtr.Zero )
					application.RemoveWindowSizeHander( _nativeWindowHandle, new MessageEventHandler(this.OnWindowSizeChanged) );
			}
		}//event Resize

		/// <summary>
		/// The Printing event occurs prior to the Dexterity window printing. If the Cancel property of the
		/// DexWindow.Printing event is set to true, the Dexterity window will not print.
		/// </summary>
		public event System.ComponentModel.CancelEventHandler Printing
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Print, TriggerAttachType.Before, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Print, TriggerAttachType.Before, value);
			}
		}

		/// <summary>
		/// The Printed event occurs after a window has printed.
		/// </summary>
		public event System.EventHandler Printed
		{
			add
			{
				Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(Form.Product, this, TriggerFocusType.Print, TriggerAttachType.After, value);
			}
			remove
			{
				Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(Form.Product, this, TriggerFocusType.Print, TriggerAttachType.After, value);
			}
		}
		#endregion

		public override bool IsScrollingWindow
		{
			get{ return false; }
		}

		/// <summary>
		/// Returns or sets the caption of the Dexterity window.
		/// </summary>
		public string Title		
		{
			get
			{
				IntPtr hwnd = WindowHandle;
				if( hwnd != IntPtr.Zero )
				{
					try
					{
						// Reads the caption straight from the native window when there is one. If
						// that fails, the host script is asked for the title instead.
						return new NativeWindowController(hwnd).Text;
					}
					catch(Exception)
					{
						//Fall through to the dex script...
					}
				}
				using( DexApplicationLock appLock = this.Form.Product.Application.Lock() )
				{
					StringArrayDataHandler dataHandler = new StringArrayDataHandler(1);
					using( DexScript script = this.Form.Product.Application.CreateScript(dataHandler) )
					{
						script.AddStringReturnStatement( "Window_GetTitle(window " + this.QualifiedName + ")" );
						script.Execute( this.Form.Product );
					}
					return dataHandler.Array[0];
				}
			}
			set
			{
				// A null title is sent as an empty string. The value is escaped so quotes inside
				// it cannot break the generated script.
				if( value == null ) value = "";
				using( DexScript script = this.Form.Product.Application.CreateScript() )
				{
					script.Append( "set title of window " + this.QualifiedName + " to " + DexApplication.EscapeString(value) + ";\r\n" );
					script.Execute( this.Form.Product );
				}
			}//set
		}//Title

		/// <summary>
		/// Returns or sets a a value indicating whether a Dexterity window is in the minimized, maximized, or restored state.
		/// </summary>
        /// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false when getting the WindowState.</exception> 
        /// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false when setting the WindowState.</exception> 
		public FormWindowState WindowState
		{
			get
			{
				IntPtr hwnd = WindowHandle;
				if( hwnd != IntPtr.Zero )
				{
					if( Win32API.IsZoomed( hwnd ) )
						return FormWindowState.Maximized;
					else if( Win32API.IsIconic(hwnd) )
						return FormWindowState.Minimized;
					else
						return FormWindowState.Normal;
				}
				throw new InvalidOperationException("WindowState cannot be accessed because window is not open.");
			}
			set
			{
				if( !IsOpen ) throw new InvalidOperationException("WindowState cannot be set because window is not open.");
				using( DexScript script = Form.Product.Application.CreateScript() )
				{
					script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
					script.Append("lResult = Window_SetState(window "+QualifiedName+", ");
					switch(value)
					{
						case FormWindowState.Minimized:
                            // Maps each state to a numeric argument of the host's Window_SetState.
                            // Any value other than Minimized or Maximized is sent as 1.
                            script.Append((Int16)4);
							break;
						case FormWindowState.Maximized:
                            script.Append((Int16)3);
							break;
						default:	//Normal
                            script.Append((Int16)1);
							break;
					}
					script.Append(");");
					script.Execute( Form.Product );
				}
			}
		}//WindowState

		/// <summary>
		/// Sets the base size of the Dexterity window. Base size is based on the average character width and height
		/// fo the system font of the client.
		/// </summary>
        /// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception> 
		public Size BaseSize
		{
			set
			{
				if( IsOpen )
				{
					using( DexScript script = Form.Product.Application.CreateScript() )
					{
						script.Locals.Add("lResult", DexPrimitiveDataType.Boolean);
						script.Append("lResult = Window_SetBaseSize(window "+QualifiedName+", ");
						script.Append(value.Width);
						script.Append(", ");
						script.Append(value.Height);
						script.Append(");");
						script.Execute( Form.Product );
					}
				}
				else
					throw new InvalidOperationException("BaseSize cannot be set because window is not open.");
			}
		}
		
		/// <summary>
		/// Returns or sets the upper-left coordinates of a <see cref="DexWindow"/>.
		/// </summary>
		/// <exception cref="InvalidOperationException"> 
		/// Thrown when the DexWindow <see cref="DexWindow.IsOpen"/> is False.
		/// </exception> 
		public Point Location
		{
			get
			{
                if (IsOpen)
                {
                    // In SDI mode the position comes from the native window bounds. Otherwise it
                    // comes from the host script, which works in its own coordinates.
                    if (Form.Product.Application.IsSDIMode)
                        return new NativeWindowController(WindowHandle).Bounds.Location;
                    else
                        return GetLocation();
                }

				throw new InvalidOperationException("Location cannot be accessed because window is not open.");
			}
			set
			{
                if (IsOpen)
                {
                    if (Form.Product.Application.IsSDIMode)
                    {
                        NativeWindowController nwc = new NativeWindowController(WindowHandle);
                        // Calls SetBounds only when the location really changes, and only sets
                        // Location, so a move does not resize the window.
                        if (nwc.Bounds.Location != value)
                            nwc.SetBounds(value.X, value.Y, 0, 0, BoundsSpecified.Location);
                    }
                    else
                        SetLocation(value);
                }
                else
                    throw new InvalidOperationException("Location cannot be accessed because window is not open.");
			}
		}
		
		/// <summary>
		/// Returns or sets the absolute inside size of the window in pixels.
		/// </summary>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false when getting the size.</exception> 
		public Size Size
		{
			get
			{
				IntPtr hwnd = WindowHandle;
				if( hwnd != IntPtr.Zero )
					return new NativeWindowController(hwnd).Bounds.Size;
				else
					throw new InvalidOperationException("Size cannot be accessed because window is not open.");
			}
			set
			{
				if( WindowHandle != IntPtr.Zero )
				{
					NativeWindowController nwc = new NativeWindowController(WindowHandle);
					// Skips the native call when the outer size is already equal.
					if( nwc.Bounds.Size != value )
						nwc.SetBounds(0, 0, value.Width, value.Height, (value.Width == -1 ? 0 : BoundsSpecified.Width) | (value.Height == -1 ? 0 : BoundsSpecified.Height) );
				}
				else
					throw new InvalidOperationException("Size cannot be accessed because window is not open.");
			}
		}//Size
		
		/// <summary>
		/// Returns or sets the size of the working area of the window in pixels.
		/// </summary>
		public Size ClientSize
		{
			get{ return base.GetSize(); }
			set{ base.SetSize(value); }
		}

		/// <summary>
		/// Gets a value indicating whether a Dexterity window is open.
		/// </summary>
		public override bool IsOpen
		{
			get
			{
                // Trusts a live cached handle and skips running a script. Without a cached handle
                // it falls back to asking the host.
                if (_nativeWindowHandle != System.IntPtr.Zero && Win32API.IsWindow(_nativeWindowHandle))
					return true;			
				return base.IsOpen;
			}
		}

		/// <summary>
		/// Retrieves the underlying native window handle for this Dexterity window.
		/// An IntPtr.Zero value indicates no native window exists for this Dexterity window.
		/// </summary>
		public IntPtr WindowHandle
		{
			get
			{
                // A cached handle is reused only while the OS still reports it as a window. A
                // destroyed one is dropped so the lookup runs again.
                if (_nativeWindowHandle != System.IntPtr.Zero)
                {
                    if (Win32API.IsWindow(_nativeWindowHandle))
                        return _nativeWindowHandle;
                    _nativeWindowHandle = System.IntPtr.Zero;
                }

				using( Form.Product.Application.Lock() )
				{
					// Returns zero without searching when the host says the window is closed, so a
					// closed window never has its title swapped.
					if( !base.IsOpen ) return IntPtr.Zero;						
					_nativeWindowHandle = GetWindowHandle();
					return _nativeWindowHandle;
				}
			}
		}
        
        public bool Visible
        {
            get
            {
                IntPtr hwnd = WindowHandle;
                if( hwnd == IntPtr.Zero ) return false;
                
                return Win32API.IsWindowVisible(hwnd);
            }
            set
            {
                // To hide a window, use the WindowHandle
                // To make it visible, you need to open it.
                IntPtr hwnd = WindowHandle;
                if( value )
                {
                    if( hwnd == IntPtr.Zero )
                        Open();
                    else
                        Win32API.ShowWindow( hwnd, Win32API.ShowWindowCommand.SHOWNOACTIVATE);
                }
                else if( hwnd != IntPtr.Zero )
                    Win32API.ShowWindow( hwnd, Win32API.ShowWindowCommand.HIDE);
            }
        }

		/// <summary>
		/// Indicates whether or not this Dexterity window is contained in a DexToNET Form and is therefore accessible via DotNet.
		/// </summary>
		public bool IsDexToNETContainer
		{
			get{ return Form.IsDexToNETContainer; }
		}
		
		/// <summary>
		/// Retrieves the contained DexToNET Form instance.
		/// </summary>
		/// <value>
		/// Form – A <b>System.Windows.Forms.Form</b> object representing the contained DexToNET Form.
		/// </value>
		/// <remarks>
		/// Null will be returned when <see cref="IsDexToNETContainer"/> is False.
		/// </remarks>
		public Form ContainedDexToNETForm
		{
			get
			{
				if( IsDexToNETContainer )
				{
					// Results pass back from the static callback through a static field, which is
					// cleared before and after so a stale form is never returned. This relies on
					// callers being on one thread.
					_containedForm = null;
                    Win32API.EnumChildWindows(WindowHandle, new Win32API.EnumWindowsProc(DexToNETChildWindowEnum), IntPtr.Zero);
					Form retVal = _containedForm;
					_containedForm = null;
					return retVal;
				}
				else
					return null;
			}			
		}
        
		#region Internal Functions

		internal bool DexEventsMonitored { get { return _dexEventsMonitored; } }

		#endregion

		#region Public Functions
		/// <summary>
		/// Opens a Dexterity window.
		/// </summary>
		public void Open()
		{
			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				// The empty else block swallows script errors, such as the form failing to open,
				// so Open never fails loudly.
				script.Append("try\r\n");
				script.Append("open form "+this.Form.QualifiedName+";\r\n");
				script.Append("open window "+this.QualifiedName+";\r\n");
				script.Append("else\r\n");
				script.Append("end try;\r\n");
				script.Execute( this.Form.Product );
			}
		}//Open

		/// <summary>
		/// Opens a Dexterity window after closing it if it already exists.
		/// </summary>
		public void ReOpen()
		{
			using( DexScript script = Form.Product.Application.CreateScript() )
			{				
                script.Append("try\r\n");
                // Closes the window first if it is open, so its open events fire again. Errors are
                // swallowed in the same way.
                script.Append("if isopen(window "+QualifiedName+") then\r\n");
                script.Append("close window "+QualifiedName+";\r\n");
				script.Append("end if;\r\n");
                script.Append("open form "+Form.QualifiedName+";\r\n");					
                script.Append("open window "+QualifiedName+";\r\n");
				script.Append("else\r\n");
				script.Append("end try;\r\n");
				script.Execute( Form.Product );
			}
		}//ReOpen

		/// <summary>
		/// Closes a Dexterity window.
		/// </summary>
		public void Close()
		{
			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				script.Append("close window "+QualifiedName+";");
				script.Execute( Form.Product );
			}
		}//Close

		/// <summary>
		/// Causes an immediate repaint of all fields in a Dexterity window.
		/// </summary>
		public void Refresh()
		{
			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				script.Locals.Add( "lBoolResult", DexPrimitiveDataType.Boolean );
				script.Append( "lBoolResult = Window_ForceRedraw(window " );
				script.Append( QualifiedName );
				script.Append( ");" );
				script.Execute( Form.Product );
			}
		}//Refresh

		/// <summary>
		/// Prints a Dexterity window.
		/// </summary>
		/// <exception cref="InvalidOperationException">The DexWindow <see cref="DexWindow.IsOpen"/> is false.</exception> 
		public void Print()
		{
			if( !IsOpen ) throw new InvalidOperationException("Print cannot be executed because window is not open.");
			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				script.Locals.Add( "lBool", DexPrimitiveDataType.Boolean );
				script.Append("try\r\n");
				// Opens or brings up the window so that the print menu action applies to it.
				script.Append("open window "+QualifiedName+";\r\n");
				script.Append("lBool = Menu_Invoke(MENU_ACTION_PRINT);\r\n");
				script.Append("else\r\n");
				script.Append("end try;\r\n");
				script.Execute( Form.Product );
			}
		}

		/// <summary>
		/// Aborts the current Closing event.
		/// </summary>
		public void AbortClose()
		{
			using( DexScript script = Form.Product.Application.CreateScript() )
			{
				script.Append( "default form to " + Form.QualifiedName + ";" );
				// Sets the default form and window so that "abort close" targets this window. This
				// only has an effect while its Closing event is running.
				script.Append( "default window to '" + Name + "';\r\n" );
				script.Append( "abort close;\r\n" );
				script.Execute( Form.Product );
			}
		}//AbortClose

		/// <summary>
		/// Unmaps event handlers that are mapped to the given target.
		/// </summary>
		/// <param name="eventTarget">The object that was mapped as an event target.</param>
		public override void UnMapEvents( object eventTarget )
		{
			Form.Product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
            foreach (DexWindowField field in this.Fields)
				field.UnMapEvents(eventTarget);
		}

		/// <summary>
		/// Adds Null event handlers for this window's open related events so these events fire even before creating or opening a window
		/// (most notably the Loading event).
		/// </summary>
		/// <exception cref="InvalidOperationException">Window is already open.</exception>
		public override void MonitorEvents()
		{
			// Calling it a second time does nothing. The window must be closed, because the null
			// handlers exist so that Loading can fire on the next open.
			if( _dexEventsMonitored ) return;
			if( IsOpen ) throw new InvalidOperationException("MonitorEvents can not be executed on an open window.");
			DexApplication app = Form.Product.Application;
			_dexEventsMonitored = true;
			this.Loading += app.NullCancelEventHandler;
			this.Activating += app.NullCancelEventHandler;
			this.Printing += app.NullCancelEventHandler;
			this.Closing += app.NullCancelEventHandler;
			this.Loaded += app.NullEventHandler;
			this.Activated += app.NullEventHandler;
			this.Printed += app.NullEventHandler;
			this.Closed += app.NullEventHandler;
		}

		/// <summary>
		/// Removes Null event handlers for this field's events and all event handlers that have been mapped to this field.
		/// </summary>
		public override void UnMonitorEvents()
		{
			if( !_dexEventsMonitored ) return;
			// The null handlers were mapped with the application as their target, so unmapping
			// that target removes them.
			this.UnMapEvents(Form.Product.Application);
			_dexEventsMonitored = false;
		}
		#endregion

        #region Private Functions
        /// <returns>True if no delegates where already associated with the event type.</returns>
        private bool AddHandler(object eventType, Delegate eventHandler)
        {
            // Both arguments must be non-null, so a null event value thrown through Move or Resize
            // raises ArgumentNullException.
            if (eventType == null) throw new ArgumentNullException("eventType");
            if (eventHandler == null) throw new ArgumentNullException("eventHandler");

            Delegate handlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out handlers))
            {
                handlers = Delegate.Combine(handlers, eventHandler);
                _eventHandlersByType[eventType] = handlers;
                return false;
            }
            if (_eventHandlersByType == null)
                _eventHandlersByType = new Dictionary<object, Delegate>();
            _eventHandlersByType.Add(eventType, eventHandler);
            return true;
        }

        private Delegate GetHandlers(object eventType)
        {
            Delegate handlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out handlers))
                return handlers;
            return null;
        }

        /// <returns>True if there are no handlers remaining for the given event type.</returns>
        private bool RemoveHandler(object eventType, Delegate eventHandler)
        {
            if (eventType == null) throw new ArgumentNullException("eventType");
            if (eventHandler == null) throw new ArgumentNullException("eventHandler");

            Delegate handlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out handlers))
            {
                handlers = Delegate.Remove(handlers, eventHandler);
                if (handlers == null)
                {
                    _eventHandlersByType.Remove(eventType);
                    if (_eventHandlersByType.Count == 0)
                        _eventHandlersByType = null;
                    return true;
                }
                _eventHandlersByType[eventType] = handlers;
                return false;
            }
            return true;
        }

		private IntPtr GetWindowHandle()
		{
			using( Form.Product.Application.Lock() )
			{
				// The title-swap lookup below goes through static state, so two lookups must never
				// overlap. They run under the application lock and always set the table back to
				// null before returning.
				_windowTitlesByHandle = new Hashtable();
				// In MDI mode the windows are children of the MDI client and are not top-level
				// windows of the thread, so they are enumerated on top of the thread's own
				// windows.
				if( !Form.Product.Application.IsSDIMode )
					Win32API.EnumChildWindows( Form.Product.Application.MDIClientWindow.Handle, new Win32API.EnumWindowsProc(MDIChildWindowHandleAndTitleEnum), IntPtr.Zero );
				Win32API.EnumThreadWindows( Form.Product.Application.PrimaryThreadId, new Win32API.EnumWindowsProc(ThreadWindowHandleAndTitleEnum), IntPtr.Zero );
				
				// Gives the window a fresh GUID as its title, then compares it with the live
				// caption of every window found by the enumerations. A window whose caption starts
				// with the GUID is this window. StartsWith allows for text the host may add after
				// the title.
				string guidString = System.Guid.NewGuid().ToString();
				Title = guidString;
				
				NativeWindowController nwc = new NativeWindowController();
				foreach( IntPtr hwnd in _windowTitlesByHandle.Keys )
				{
					nwc.Handle = hwnd;
					if( nwc.Text.StartsWith(guidString) )
					{
						// Restores the title captured before the swap. If no handle matches, the
						// GUID title stays on the window.
						Title = (string)_windowTitlesByHandle[hwnd];
						_windowTitlesByHandle = null;
						return hwnd;
					}
				}
			}
			_windowTitlesByHandle = null;
			return IntPtr.Zero;
		}

        private void QueueSubclassDexWindow(System.Object sender, System.EventArgs args)
        {
            // Subclassing is queued to run after the Loaded trigger returns, on the primary
            // thread, presumably once the native window exists.
            Form.Product.Application.QueueInvoke(new MethodInvoker(this.SubclassDexWindow), null);
        }

        /// <summary>
        /// This is only called on the primary thread.
        /// </summary>
        private void SubclassDexWindow()
        {
            IntPtr hwnd = this.WindowHandle;
            if (hwnd != IntPtr.Zero)
            {
                DexApplication application = Form.Product.Application;
                if (this.GetHandlers(DexWindow.WINDOWMOVE) != null)
                    application.AddWindowLocationHander(hwnd, new MessageEventHandler(this.OnWindowLocationChanged));
                if (this.GetHandlers(DexWindow.WINDOWRESIZE) != null)
                    application.AddWindowSizeHander(hwnd, new MessageEventHandler(this.OnWindowSizeChanged));
            }
        }

        private void UnSubclassDexWindow(System.Object sender, System.EventArgs args)
        {
            // Uses only the cached handle, because after Closed the host window no longer exists.
            if (_nativeWindowHandle != System.IntPtr.Zero)
            {
                DexApplication application = Form.Product.Application;
                application.RemoveWindowLocationHander(_nativeWindowHandle, new MessageEventHandler(this.OnWindowLocationChanged));
                application.RemoveWindowSizeHander(_nativeWindowHandle, new MessageEventHandler(this.OnWindowSizeChanged));
            }
        }

        private void OnWindowLocationChanged(NativeWindowSubclasser subclasser, ref Message message, ref bool messageHandled)
        {
            EventHandler handler = (EventHandler)this.GetHandlers(DexWindow.WINDOWMOVE);
            // Handlers are queued rather than called inside the window procedure, so subscriber
            // code runs outside native message handling.
            if (handler != null)
                this.Form.Product.Application.QueueInvoke(handler, new object[] { this, EventArgs.Empty });
        }

        private void OnWindowSizeChanged(NativeWindowSubclasser subclasser, ref Message message, ref bool messageHandled)
        {
            EventHandler handler = (EventHandler)this.GetHandlers(DexWindow.WINDOWRESIZE);
            if (handler != null)
                this.Form.Product.Application.QueueInvoke(handler, new object[] { this, EventArgs.Empty });
        }

        private static bool MDIChildWindowHandleAndTitleEnum(IntPtr hwnd, IntPtr lParam)
		{
			NativeWindowController nwc = new NativeWindowController(hwnd);
			// Only MDI children with this window class are recorded, which keeps the set of
			// candidates to compare down.
			if( nwc.ClassName.Equals("TNT") )
				_windowTitlesByHandle[hwnd] = nwc.Text;
			return true;
		}

		private static bool ThreadWindowHandleAndTitleEnum(IntPtr hwnd, IntPtr lParam)
		{
			NativeWindowController nwc = new NativeWindowController(hwnd);
			_windowTitlesByHandle[hwnd] = nwc.Text;
			return true;
		}

		private static bool DexToNETChildWindowEnum(IntPtr hwnd, IntPtr lParam)
		{
			Form baseForm = Control.FromHandle( hwnd ) as Form;
			if( baseForm != null )
			{
				Type baseType = baseForm.GetType().BaseType;
				while( baseType != null )
				{
					// Matches by base type name rather than by type, so a form deriving from this
					// name in any namespace or assembly counts. The comparison ignores case
					// through ToUpper.
					if( baseType.FullName.ToUpper().EndsWith(".DEXTONET.FORMS.DEXMDICHILDFORM") )
					{
						_containedForm = baseForm;
						return false; // stop enumerating child windows
					}
					baseType = baseType.BaseType;
				}
			}
			
            // Recurses by hand so the form can be found at any depth. The return value stops the
            // outer enumeration once a match has been stored.
            Win32API.EnumChildWindows(hwnd, new Win32API.EnumWindowsProc(DexToNETChildWindowEnum), IntPtr.Zero);
			return _containedForm == null;
		}
		#endregion
    
	}//DexWindow
}//Namespace Jalvanix.DexToNET
