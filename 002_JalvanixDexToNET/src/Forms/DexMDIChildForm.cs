/*
 * Lets a WinForms form be shown either as an ordinary window or embedded inside a window of a host
 * application represented by DexApplication and DexWindow. Show(DexApplication) or Show(DexWindow)
 * marks the form Embedded and sends visibility through SetVisibleCore, which opens the container
 * and queues InternalSetContainer to run once the container's native window exists.
 * InternalSetContainer then reparents the form (MDI) or places a DexToNETFormHost beside the
 * hidden TNT window (SDI), subclasses the container windows and registers the form with a
 * get-message hook on the current thread. While embedded, size, location, title and window state
 * are redirected to the container, and close requests travel through the container so its Closing
 * event can run the form's Closing handlers. Static tables shared by all instances map form
 * handles to container handles and record which forms the hook serves; the hook is removed when
 * the last registered form's handle is destroyed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Security.Permissions;
using System.Collections;
using System.Reflection;
using Jalvanix.Windows.Forms;
using WindowMessage = Jalvanix.Windows.Forms.Win32API.WindowMessage;
using RECT = Jalvanix.Windows.Forms.Win32API.RECT;
using ResizeEdge = Jalvanix.Windows.Forms.Win32API.ResizeEdge;
using ShowWindowCommand = Jalvanix.Windows.Forms.Win32API.ShowWindowCommand;
using SystemCommand = Jalvanix.Windows.Forms.Win32API.SystemCommand;
using WindowStyles = Jalvanix.Windows.Forms.Win32API.WindowStyles;
using WindowValueOffsets = Jalvanix.Windows.Forms.Win32API.WindowValueOffsets;
using MSG = Jalvanix.Windows.Forms.Win32API.MSG;
using VirtualKeys = Jalvanix.Windows.Forms.Win32API.VirtualKeys;
using Debug = System.Diagnostics.Debug;

namespace Jalvanix.DexToNET.Forms
{
	public class DexMDIChildForm : Form
    {
        /// <summary>
        /// Default until first shown; Embedded once InternalShow accepts a container; Standalone
        /// once SetVisibleCore runs outside Embedded mode, after which the Show overloads taking a
        /// DexApplication or DexWindow throw.
        /// </summary>
        private enum FormDisplayMode { Default, Embedded, Standalone };

        /// <summary>
        /// Keys for the two custom events in the component's Events list; static, so every instance
        /// stores its handlers under the same keys.
        /// </summary>
        private static readonly object _loadingInHostAppEvent = new object();
        private static readonly object _loadedInHostAppEvent = new object();

        /// <summary>
        /// Set of forms served by the get-message hook, keyed and valued by the form itself.
        /// HookDex adds, UnHookDex removes, and IsDexToNETWindow uses it to decide whether a
        /// message's target belongs to an embedded form.
        /// </summary>
        private static Hashtable _dexToNETFormsByForm = new Hashtable();
        /// <summary>
        /// Maps an embedded form's window handle to its container window handle, both boxed IntPtr
        /// values. Filled in InternalSetContainer and cleared in DestroyHandle; WndProc and the
        /// hook use it to redirect close requests from the form to its container.
        /// </summary>
        private static Hashtable _containerWindowHandleByChildHandle = new Hashtable();

        /// <summary>
        /// The one DexApplication whose thread carries the hook; null when no form is registered.
        /// While it is set, HookDex rejects forms belonging to any other application.
        /// </summary>
        private static DexApplication _hookedDexApp;
        /// <summary>
        /// Installed on the thread that first calls HookDex and disposed by UnHookDex when the last
        /// form leaves.
        /// </summary>
        private static NativeWindowsGetMessageHook _dexGetMessageHook;
        /// <summary>
        /// Re-entrancy guard for OnHelpRequested; because it is static, a nested help request from
        /// any instance is dropped while one is being raised.
        /// </summary>
        private static bool _ignoreHelpRequest = false;

        private FormDisplayMode _displayMode;
        /// <summary>
        /// Border style saved just before InternalSetContainer switches the form to
        /// FormBorderStyle.None.
        /// </summary>
        private FormBorderStyle _formBorderStyle;
        /// <summary>
        /// True while the form is shown. In Embedded mode it becomes true only when
        /// InternalSetContainer finishes the first show, and false when SetVisibleCore hides the
        /// container.
        /// </summary>
        private bool _windowVisible;
        /// <summary>
        /// True only for a container acquired through AcquireEmptyContainerWindow in
        /// Show(DexApplication). ReleaseContainerWindow returns such a container to the application
        /// and clears the flag; a caller-supplied container is never released.
        /// </summary>
        private bool _ownsContainerWindow;
        private DexApplication _dexApp;
        private DexWindow _containerWindow;
        private DexToNETFormHost _formHost;
        /// <summary>
        /// Title cached while embedded, because the container's title is blanked on hide and
        /// base.Text is emptied after embedding. SetVisibleCore and InternalSetContainer copy it
        /// back to the container.
        /// </summary>
        private string _windowText = "";
        /// <summary>
        /// Marks that the one-time first-show work in SetVisibleCore has run, so later shows only
        /// unhide the existing container.
        /// </summary>
        private bool _containerWindowInitialized = false;
        /// <summary>
        /// Native handle of the outer container, read from the DexWindow once it is open; zero
        /// before InternalSetContainer and again after UnSubclassDexWindows.
        /// </summary>
        private IntPtr _containerWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Handle of the TNT class window: a descendant found by ChildTNTWindowEnum in SDI mode,
        /// and the container itself in MDI mode.
        /// </summary>
        private IntPtr _containerDexTNTWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Intercept messages sent to the two native windows; both are disposed in
        /// UnSubclassDexWindows.
        /// </summary>
        private NativeWindowSubclasser _containerWindowSubclasser;
        private NativeWindowSubclasser _containerDexTNTWindowSubclasser;
		
		public DexMDIChildForm() 
            : base()
        {
		}

        /// <summary>
        /// Set by the Show and ShowDialog overloads that take a host object; null for a form shown
        /// only through the plain WinForms overloads.
        /// </summary>
        public DexApplication HostApplication
        {
            get { return _dexApp; }
        }

        public DexWindow ContainerWindow
        {
            get { return _containerWindow; }
        }

        /// <summary>
        /// Zero until InternalSetContainer reads it from the open container, and zero again after
        /// disposal.
        /// </summary>
        public IntPtr ContainerWindowHandle
        {
            get { return _containerWindowHandle; }
        }

        /// <summary>
        /// In Embedded mode the caption lives on the container, so the getter returns the cache and
        /// the setter updates it. The new title reaches the container only while the form is
        /// visible; a hidden container receives it when it is next shown. Null is stored as an
        /// empty string, and setting an unchanged value does nothing.
        /// </summary>
        public override string Text
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return _windowText;
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    if (value == null)
                        value = "";

                    if (value == _windowText)
                        return;
                    
                    _windowText = value;

                    if (_windowVisible)
                    {
                        _containerWindow.Title = _windowText;
                    }
                }
                else
                {
                    base.Text = value;
                }
            }
        }

        /// <summary>
        /// In Embedded mode this reads and writes the container's window state. Because `new` hides
        /// Form.WindowState, code holding the form as a plain Form still reaches the base property.
        /// </summary>
        public new FormWindowState WindowState
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return _containerWindow.WindowState;
                }
                else
                {
                    return base.WindowState;
                }
            }
            set
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    _containerWindow.WindowState = value;
                }
                else
                {
                    base.WindowState = value;
                }
            }
        }

        /// <summary>
        /// Getters report the container's outer geometry when embedded. Setters always go through
        /// the base property, whose bounds change ends in SetBoundsCore, and that override moves or
        /// resizes the container instead of the form.
        /// </summary>
        public new Size Size
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Size;
                }
                else
                {
                    return base.Size;
                }
            }
            set
            {
                base.Size = value;
            }
        }

        public new int Width
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Size.Width;
                }
                else
                {
                    return base.Width;
                }
            }
            set
            {
                base.Width = value;
            }
        }

        public new int Height
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Size.Height;
                }
                else
                {
                    return base.Height;
                }
            }
            set
            {
                base.Height = value;
            }
        }

        public new Point Location
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Location;
                }
                else
                {
                    return base.Location;
                }
            }
            set
            {
                base.Location = value;
            }
        }

        public new int Left
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Location.X;
                }
                else
                {
                    return base.Left;
                }
            }
            set
            {
                base.Left = value;
            }
        }

        public new int Top
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Location.Y;
                }
                else
                {
                    return base.Top;
                }
            }
            set
            {
                base.Top = value;
            }
        }

        /// <summary>
        /// Derived from the container's location plus its size; for example, at X 40 with width 300
        /// this returns 340.
        /// </summary>
        public new int Right
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Location.X + this.ContainerWindow.Size.Width;
                }
                else
                {
                    return base.Right;
                }
            }
        }

        public new int Bottom
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return this.ContainerWindow.Location.Y + this.ContainerWindow.Size.Height;
                }
                else
                {
                    return base.Bottom;
                }
            }
        }

        public new Rectangle Bounds
        {
            get
            {
                if (_displayMode == FormDisplayMode.Embedded)
                {
                    return new Rectangle(this.ContainerWindow.Location, this.ContainerWindow.Size);
                }
                else
                {
                    return base.Bounds;
                }
            }
            set
            {
                base.Bounds = value;
            }
        }

        /// <summary>
        /// When embedded, requested bounds are applied to the container window. The form itself is
        /// fitted later by the WM_SIZE handling, which sizes it to the container's client area.
        /// Position and size are handled separately, so a call that specifies only one of them
        /// changes only that part of the container.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (_displayMode == FormDisplayMode.Embedded)
            {
                if ((specified & BoundsSpecified.X) != 0 || (specified & BoundsSpecified.Y) != 0)
                {
                    bool moveWindow = false;
                    // A coordinate that was not specified is taken from the container's current
                    // location, so setting only X keeps the container's Y.
                    if ((specified & BoundsSpecified.X) == 0)
                    {
                        x = this.ContainerWindow.Location.X;
                    }
                    else
                    {
                        moveWindow = true;
                    }
                    if ((specified & BoundsSpecified.Y) == 0)
                    {
                        y = this.ContainerWindow.Location.Y;
                    }
                    else
                    {
                        moveWindow = true;
                    }
                    if (moveWindow)
                    {
                        this.ContainerWindow.Location = new Point(x, y);
                    }
                }
                if ((specified & BoundsSpecified.Width) != 0 || (specified & BoundsSpecified.Height) != 0)
                {
                    if ((specified & BoundsSpecified.Width) == 0)
                    {
                        // A dimension that was not specified is passed to the container as -1; for
                        // example, setting only Width to 500 sends Size(500, -1).
                        width = -1;
                    }
                    if ((specified & BoundsSpecified.Height) == 0)
                    {
                        height = -1;
                    }
                    this.ContainerWindow.Size = new Size(width, height);
                }
            }
            else
            {
                base.SetBoundsCore(x, y, width, height, specified);
            }
        }

        /// <summary>
        /// Bypasses the Embedded redirection in SetBoundsCore so the form's own window can be sized
        /// inside the container. The WM_SIZE handler uses it to fill the container's client area.
        /// </summary>
        internal void SetBoundsInternal(int x, int y, int width, int height)
        {
            base.SetBoundsCore(x, y, width, height, BoundsSpecified.All);
        }
        
        internal static Hashtable ContainerWindowHandleByChildHandle
        {
            get { return _containerWindowHandleByChildHandle; }
        }

        /// <summary>
        /// Raised from SetVisibleCore on the first embedded show, before the container is opened
        /// and before the form is reparented.
        /// </summary>
        public event EventHandler LoadingInHostApplication
        {
            add { this.Events.AddHandler(_loadingInHostAppEvent, value); }
            remove { this.Events.RemoveHandler(_loadingInHostAppEvent, value); }
        }

        /// <summary>
        /// Raised at the end of InternalSetContainer, after the form has been embedded, shown,
        /// activated and refreshed.
        /// </summary>
        public event EventHandler LoadedInHostApplication
        {
            add { this.Events.AddHandler(_loadedInHostAppEvent, value); }
            remove { this.Events.RemoveHandler(_loadedInHostAppEvent, value); }
        }

        /// <summary>
        /// Forwards container activation so Activated handlers on the form run when the host
        /// activates its window.
        /// </summary>
        private void containerWindow_Activated(object sender, EventArgs e)
        {
            this.OnActivated(EventArgs.Empty);
        }

        private void containerWindow_Closing(object sender, CancelEventArgs e)
        {
            // Since we are handling the closing of the container window (MDIChild TNT window) here to prevent
            // it from being closed we have to invoke the Closing event on the hosted form here.

            CancelEventArgs cancelArgs = new CancelEventArgs(false);

            // Closing runs before FormClosing. A cancel from either one stops the close in two
            // ways: e.Cancel is set, and AbortClose is called on the container.
            this.OnClosing(cancelArgs);

            if (cancelArgs.Cancel)
            {
                e.Cancel = true;
                if (_containerWindow != null)
                {
                    _containerWindow.AbortClose();
                }
                return;
            }

            // CloseReason.None is used because the request comes from the host's container rather
            // than from a WinForms close path.
            FormClosingEventArgs closingArgs = new FormClosingEventArgs(CloseReason.None, false);

            this.OnFormClosing(closingArgs);

            // If neither handler cancels, the container is allowed to close. Its destruction later
            // reaches a DESTROY handler, which raises Closed and FormClosed and disposes the form.
            if (closingArgs.Cancel)
            {
                e.Cancel = true;
                if (_containerWindow != null)
                {
                    _containerWindow.AbortClose();
                }
                return;
            }
        }

        /// <summary>
        /// Subclass handler for the container in MDI mode. Messages for any other window return at
        /// once without being marked handled, so they keep their normal processing. Only SIZING,
        /// and a CLOSE or SC_CLOSE whose target has a map entry, are marked handled here.
        /// </summary>
        private unsafe void mdiContainerWindowSubclasser_Message(NativeWindowSubclasser sender, ref Message message, ref bool messageHandled)
        {
            if (message.HWnd != _containerWindowHandle)
            {
                return;
            }

            switch ((WindowMessage) message.Msg)
            {
                // Focus given to the container is passed to the form's active control, or to the
                // form when none is active, so keyboard input reaches the embedded controls.
                case WindowMessage.SETFOCUS:
                    if (this.ActiveControl != null)
                    {
                        this.ActiveControl.Focus();
                    }
                    else
                    {
                        this.Focus();
                    }
                    break;
                case WindowMessage.SIZING:
                    {
                        // LParam points at the drag rectangle the system is about to apply, so
                        // editing it in place changes the size the window ends up with. WParam
                        // says which edge or corner is being dragged.
                        RECT * sizingRect = (RECT*) message.LParam;
                        ResizeEdge wMessageParam = (ResizeEdge) (int) message.WParam;

                        // A width below MinimumSize is pushed back out from the dragged edge so
                        // the opposite edge stays put. With a minimum of 300 and a rectangle from
                        // 100 to 350 (width 250), dragging the left edge gives left = 50, and any
                        // other edge gives right = 400.
                        if ((*sizingRect).right - (*sizingRect).left < this.MinimumSize.Width)
                        {
                            switch ((ResizeEdge) wMessageParam)
                            {
                                case ResizeEdge.Left:
                                case ResizeEdge.BottomLeft:
                                case ResizeEdge.TopLeft:
                                    (*sizingRect).left = (*sizingRect).right - this.MinimumSize.Width;
                                    break;
                                default:
                                    (*sizingRect).right = (*sizingRect).left + this.MinimumSize.Width;
                                    break;
                            }
                            messageHandled = true;
                        }
                        else if (this.MaximumSize.Width > 0 && (*sizingRect).right - (*sizingRect).left > this.MaximumSize.Width)
                        {
                            // A MaximumSize of 0 means no limit, so this clamp applies only for a
                            // positive maximum. A rectangle 900 wide from left 100, with a maximum
                            // of 600 and the right edge dragged, gets right = 700.
                            switch ((ResizeEdge)wMessageParam)
                            {
                                case ResizeEdge.Left:
                                case ResizeEdge.BottomLeft:
                                case ResizeEdge.TopLeft:
                                    (*sizingRect).left = (*sizingRect).right - this.MaximumSize.Width;
                                    break;
                                default:
                                    (*sizingRect).right = (*sizingRect).left + this.MaximumSize.Width;
                                    break;
                            }
                            messageHandled = true;
                        }
                        // Height is clamped the same way: top-edge drags move the top, and all
                        // others move the bottom. Width and height are checked independently, so a
                        // corner drag can be clamped in both directions.
                        if ((*sizingRect).bottom - (*sizingRect).top < this.MinimumSize.Height)
                        {
                            switch ((ResizeEdge) wMessageParam)
                            {
                                case ResizeEdge.Top:
                                case ResizeEdge.TopLeft:
                                case ResizeEdge.TopRight:
                                    (*sizingRect).top = (*sizingRect).bottom - this.MinimumSize.Height;
                                    break;
                                default:
                                    (*sizingRect).bottom = (*sizingRect).top + this.MinimumSize.Height;
                                    break;
                            }
                            messageHandled = true;
                        }
                        else if (this.MaximumSize.Height > 0 && (*sizingRect).bottom - (*sizingRect).top > this.MaximumSize.Height)
                        {
                            switch ((ResizeEdge)wMessageParam)
                            {
                                case ResizeEdge.Top:
                                case ResizeEdge.TopLeft:
                                case ResizeEdge.TopRight:
                                    (*sizingRect).top = (*sizingRect).bottom - this.MaximumSize.Height;
                                    break;
                                default:
                                    (*sizingRect).bottom = (*sizingRect).top + this.MaximumSize.Height;
                                    break;
                            }
                            messageHandled = true;
                        }
                    }
                    break;
                // After every size change the form is placed at 0,0 and sized to the container's
                // client area. SetBoundsInternal is used so the resize is not redirected back to
                // the container.
                case WindowMessage.SIZE:
                    Rectangle clientRect = new NativeWindowController(_containerWindowHandle).ClientRectangle;
                    this.SetBoundsInternal(0, 0, clientRect.Width, clientRect.Height);
                    break;
                // SC_CLOSE is recognised after masking wParam with 0xFFF0, since the system uses
                // the low four bits of a system command. When the target has an entry in the
                // handle map, the message is sent to the mapped window, and that result replaces
                // default processing.
                case WindowMessage.CLOSE:
                case WindowMessage.SYSCOMMAND:
                    if (message.Msg != (int) WindowMessage.SYSCOMMAND
                        || ((int) message.WParam & 0xFFF0) == (int) SystemCommand.CLOSE)
                    {
                        object containerWindow = ContainerWindowHandleByChildHandle[message.HWnd];
                        if (containerWindow != null)
                        {
                            message.Result = Win32API.SendMessage((IntPtr) containerWindow, message.Msg, message.WParam, message.LParam);
                            messageHandled = true;
                        }
                    }
                    break;
                // Destruction of the container ends the embedded form: Closed and FormClosed are
                // raised, and the form is disposed even if a handler throws.
                case WindowMessage.DESTROY:
                    try
                    {
                        this.OnClosed(EventArgs.Empty);
                        this.OnFormClosed(new FormClosedEventArgs(CloseReason.None));
                    }
                    finally
                    {
                        this.Dispose();
                    }
                    break;
            }
        }

        /// <summary>
        /// SDI-mode handler for the outer container. On an activation change it runs the default
        /// processing first, then moves selection, activation, mouse capture and focus to the form,
        /// so input goes to the embedded controls rather than the host window.
        /// </summary>
        private void sdiContainerWindowSubclasser_Message(NativeWindowSubclasser sender, ref Message message, ref bool messageHandled)
        {
            if (message.HWnd != _containerWindowHandle)
            {
                return;
            }

            switch ((WindowMessage) message.Msg)
            {
                case WindowMessage.NCACTIVATE:
                    sender.DefaultMessageProcessing(ref message);
                    messageHandled = true;
                    if (_formHost != null)
                    {
                        _formHost.Select();
                    }
                    Win32API.SetActiveWindow(this.Handle);
                    Win32API.SetCapture(this.Handle);
                    Win32API.SetFocus(this.Handle);
                    break;
            }
        }

        /// <summary>
        /// SDI-mode handler for the hidden TNT window. Focus it receives is diverted to the form
        /// without default processing, NCACTIVATE behaves as on the outer container, and destroying
        /// it closes and disposes the form as in MDI mode.
        /// </summary>
        private void sdiContainerDexTNTWindowSubclasser_Message(NativeWindowSubclasser sender, ref Message message, ref bool messageHandled)
        {
            if (message.HWnd != _containerDexTNTWindowHandle)
            {
                return;
            }

            switch ((WindowMessage) message.Msg)
            {
                case WindowMessage.SETFOCUS:
                    messageHandled = true;
                    if (_formHost != null)
                    {
                        _formHost.Select();
                    }
                    Win32API.SetActiveWindow(this.Handle);
                    Win32API.SetCapture(this.Handle);
                    Win32API.SetFocus(this.Handle);
                    break;
                case WindowMessage.DESTROY:
                    try
                    {
                        this.OnClosed(EventArgs.Empty);
                        this.OnFormClosed(new FormClosedEventArgs(CloseReason.None));
                    }
                    finally
                    {
                        this.Dispose();
                    }
                    break;
                case WindowMessage.NCACTIVATE:
                    sender.DefaultMessageProcessing(ref message);
                    messageHandled = true;
                    if (_formHost != null)
                    {
                        _formHost.Select();
                    }
                    Win32API.SetActiveWindow(this.Handle);
                    Win32API.SetCapture(this.Handle);
                    Win32API.SetFocus(this.Handle);
                    break;
            }
        }

        /// <summary>
        /// Called by the host application for help requests on any of its windows. A request is
        /// raised as the form's HelpRequested only when its form resource id matches the
        /// container's form, or when no container is set. The point is fixed at 0,0 because the
        /// host passes no position.
        /// </summary>
        private void containerWindow_HelpRequested(DexHelpType helpType, short formResourceId, short windowResourceId)
        {
            DexWindow containerWindow = this.ContainerWindow;
            if (containerWindow == null || containerWindow.Form.ResourceId == formResourceId)
            {
                OnHelpRequested(new HelpEventArgs(new Point(0,0)));
            }
        }

        /// <summary>
        /// In SDI mode an NCACTIVATE with wParam 1 is sent to the container, and the SDI subclass
        /// handler turns it into activation and focus of the form. In MDI mode the MDI client is
        /// asked to activate the container as its child.
        /// </summary>
        public void Activate()
        {
            if (_displayMode == FormDisplayMode.Embedded)
            {
                if (_dexApp.IsSDIMode)
                {
                    Win32API.SendMessage(_containerWindowHandle, WindowMessage.NCACTIVATE, (IntPtr) 1, IntPtr.Zero);
                }
                else
                {
                    Win32API.SendMessage(this.HostApplication.MDIClientWindow.Handle, WindowMessage.MDIACTIVATE, _containerWindowHandle, IntPtr.Zero);
                }
            }
            else
            {
                base.Activate();
            }
        }

        /// <summary>
        /// Unregisters the form before its handle goes away: the help subscription, the handle-map
        /// entry keyed by the current Handle, and the hook registration, which removes the hook
        /// after the last form. Any exception is swallowed so base.DestroyHandle always runs.
        /// </summary>
        [UIPermission(SecurityAction.LinkDemand, Window=UIPermissionWindow.AllWindows)]
        protected override void DestroyHandle()
        {
            try
            {
                if (_dexApp != null)
                    _dexApp.HelpRequested -= new HelpRequestEventHander(containerWindow_HelpRequested);

                ContainerWindowHandleByChildHandle.Remove(Handle);

                UnHookDex(this);
            }
            catch (Exception)
            {
            }
            base.DestroyHandle();
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // A call made while a help request is already being raised returns without raising it
            // again. The finally block clears the flag even when a handler throws.
            if (!_ignoreHelpRequest)
            {
                _ignoreHelpRequest = true;
                try
                {
                    base.OnHelpRequested(hevent);
                }
                finally
                {
                    _ignoreHelpRequest = false;
                }
            }
        }

        /// <summary>
        /// Shows the form as an ordinary window. SetVisibleCore then switches it to Standalone for
        /// good, unless the form is already embedded, in which case the container is shown instead.
        /// </summary>
        public new void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Embeds the form in a fresh empty container obtained from the host. All checks run before
        /// any state changes. A container is acquired and put under MonitorEvents only if the form
        /// has none yet, since InternalShow rejects unmonitored containers. If showing fails, an
        /// owned container is handed back before the exception is rethrown.
        /// </summary>
        public void Show(DexApplication dexApp)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.Name);
            }

            // Only a DexApplication flagged IsInternalReference may host forms; Show(DexWindow)
            // applies the same check to the container's application.
            if (!dexApp.IsInternalReference)
            {
                throw new System.InvalidOperationException("Form cannot be displayed within the Dexterity application. Only hosted DexToNET applications can display forms within a Dexterity application and they must use the DexApplication object provided to them.");
            }

            if (_displayMode == FormDisplayMode.Standalone)
            {
                throw new System.InvalidOperationException("Form cannot be displayed within the Dexterity application because it is already open and displayed outside of the Dexterity application.");
            }

            _dexApp = dexApp;

            if (_containerWindow == null)
            {
                // New form that hasn't been displayed yet, use an empty container window.
                _containerWindow = dexApp.AcquireEmptyContainerWindow(this.FormBorderStyle);
                _ownsContainerWindow = true;
                _containerWindow.MonitorEvents();
                // The help subscription is made only for containers acquired here; DestroyHandle
                // removes it.
                dexApp.HelpRequested += new HelpRequestEventHander(containerWindow_HelpRequested);
            }

            try
            {
                this.InternalShow(_containerWindow);
            }
            catch
            {
                this.ReleaseContainerWindow();
                throw;
            }
        }

        /// <summary>
        /// Embeds the form in a caller-supplied container, which must already be under
        /// MonitorEvents. The form does not own this container, so it is not released on dispose,
        /// and no help subscription is made.
        /// </summary>
        public void Show(DexWindow containerWindow)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.Name);
            }

            if (containerWindow == null)
            {
                throw new ArgumentNullException("containerWindow");
            }

            if (!containerWindow.Form.Product.Application.IsInternalReference)
            {
                throw new System.InvalidOperationException("Form cannot be displayed within the Dexterity application. Only hosted DexToNET applications can display forms within a Dexterity application and they must use the DexApplication object provided to them.");
            }

            if (_displayMode == FormDisplayMode.Standalone)
            {
                throw new System.InvalidOperationException("Form cannot be displayed within the Dexterity application because it is already open and displayed outside of the Dexterity application.");
            }

            _dexApp = containerWindow.Form.Product.Application;

            InternalShow(containerWindow);
        }

        public new DialogResult ShowDialog()
        {
            return base.ShowDialog();
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            return base.ShowDialog(owner);
        }

        /// <summary>
        /// Shows the form modally as a normal window owned by the host's main window, after giving
        /// it the host's colours.
        /// </summary>
        public DialogResult ShowDialog(DexApplication dexApp)
        {
            _dexApp = dexApp;
            this.SetFormColors();
            return base.ShowDialog(dexApp.MainWindow);
        }

        internal delegate void ReleaseContainerWindowHandler(DexWindow containerWindow);

        /// <summary>
        /// Releases only an owned container. Event monitoring stops at once, while
        /// ReleaseEmptyContainerWindow is queued through QueueInvoke, so the release runs later
        /// from the host's queue rather than inside this call. Exceptions are swallowed; if one
        /// occurs before the flag is cleared, the form still counts as the owner.
        /// </summary>
        private void ReleaseContainerWindow()
        {
            if (_ownsContainerWindow && _containerWindow != null)
            {
                try
                {
                    _containerWindow.UnMonitorEvents();

                    _containerWindow.Form.Product.Application.QueueInvoke(new ReleaseContainerWindowHandler(_containerWindow.Form.Product.Application.ReleaseEmptyContainerWindow), new object[] { _containerWindow });

                    _ownsContainerWindow = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A form is bound to one container for its lifetime: showing it again in the same visible
        /// container only reopens it, and a different container is rejected. A container that is
        /// not being monitored is also rejected, because the form depends on its Closing and
        /// Activated events. From Show(DexApplication) the field already holds the container just
        /// acquired, so it equals the argument, the form is not yet visible, and execution reaches
        /// the monitoring check.
        /// </summary>
        private void InternalShow(DexWindow containerWindow)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.Name);
            }

            if (containerWindow == null)
            {
                throw new ArgumentNullException("containerWindow");
            }

            if (_containerWindow != null)
            {
                if (_containerWindow.Equals(containerWindow) && _windowVisible)
                {
                    // Window is already visible in the selected Dexterity container window, just activate the window.
                    _containerWindow.Open();
                    return;
                }

                if (!_containerWindow.Equals(containerWindow))
                {
                    // This form instance is already visible in a Dexterity container window. Although it may have been closed
                    // already, we have to account for this possiblity to check whether it is closed or not. Double checking
                    // this isn't really worth the extra overhead.
                    throw new ArgumentException("Form instance cannot be displayed inside a different container window once it has been displayed.", "containerWindow");
                }
            }

            if (!containerWindow.DexEventsMonitored)
            {
                // The container window must be monitored for events like Close, UnMapEvents, etc.
                throw new ArgumentException("Specified Dexterity container window is not currently being monitored. The MonitorEvents method must be called on the Dexterity window before it can be used as a container window.", "containerWindow");
            }

            _displayMode = FormDisplayMode.Embedded;
            _containerWindow = containerWindow;
            this.Visible = true;
        }

        /// <summary>
        /// In Embedded mode visibility is applied to the container rather than the form's own
        /// window. The first show is split in two: this call subscribes to the container, raises
        /// LoadingInHostApplication, opens the container and queues InternalSetContainer, which
        /// finishes embedding later. Later shows restore the title and unhide the container, and
        /// hides blank the title and hide it. Outside Embedded mode the form becomes Standalone and
        /// WinForms handles visibility.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {

            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.Name);
            }

            // A request that matches the current state does nothing, except that showing an
            // already visible embedded form reopens its container.
            if (_windowVisible == value && _displayMode == FormDisplayMode.Embedded)
            {
                if (value)
                {
                    _containerWindow.Open();
                }
                return;
            }

            if (_displayMode == FormDisplayMode.Embedded)
            {
                if (value)
                {
                    if (!_containerWindowInitialized)
                    {
                        _containerWindowInitialized = true;

                        // Any Text set before the first embedded show becomes the cached title.
                        _windowText = base.Text;

                        // Before we show the container window, subscribe to the Closing
                        // event on the container wnd to cancel the close when its closing.
                        // We can't prevent it from being closed in this call, because
                        // the shutdown process (EndWindow, etc) seems to get hosed, because
                        // then the hosted window wont be closed.
                        this._containerWindow.Closing += new System.ComponentModel.CancelEventHandler(containerWindow_Closing);
                        this._containerWindow.Activated += new EventHandler(containerWindow_Activated);

                        EventHandler handler = (EventHandler) Events[_loadingInHostAppEvent];
                        if (handler != null) handler(this, new EventArgs());

                        this.ContainerWindow.Open();

                        // We have to wait until the container window handle is created (because
                        // its being opened in a non-busy way) - so we queue the set container call
                        // to call when the app is idle.
                        this._containerWindow.Form.Product.Application.QueueInvoke(new MethodInvoker(this.InternalSetContainer), null);
                        // Returning here leaves _windowVisible false until InternalSetContainer
                        // runs, so the form counts as hidden in between.
                        return;
                    }
                    else
                    {
                        // Titles are cleared out when the doc is closed (since it implements a hack to keep from closing the app)
                        // so recreate the window title based upon the cached Text.
                        _containerWindow.Title = _windowText;
                        // Show the window which we hid last time.
                        Win32API.ShowWindow(_containerWindowHandle, ShowWindowCommand.SHOW);
                    }
                    _windowVisible = true;

                    this.ContainerWindow.Open();
                }
                else
                {
                    // Hiding hides the native container and blanks its title. The cached
                    // _windowText is kept so the next show can restore it.
                    Win32API.ShowWindow(_containerWindowHandle, ShowWindowCommand.HIDE);
                    _containerWindow.Title = "";
                    _windowVisible = false;
                }
            }
            else
            {
                // Any visibility change outside Embedded mode, including a hide on a form that was
                // never shown, fixes the mode at Standalone.
                _displayMode = FormDisplayMode.Standalone;
                base.SetVisibleCore(value);
                _windowVisible = value;
            }
        }

        /// <summary>
        /// A CLOSE sent to an embedded form is not processed by the form. A close is posted to its
        /// container instead: a plain CLOSE in SDI mode, SC_CLOSE in MDI mode. This way the
        /// container's Closing event and containerWindow_Closing decide the outcome. Posting lets
        /// the current message finish before the close is handled. A form without a map entry, and
        /// every other message, goes to the default WndProc.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int) WindowMessage.CLOSE && _displayMode == FormDisplayMode.Embedded)
            {
                object dexWindow = _containerWindowHandleByChildHandle[Handle];
                if (dexWindow != null)
                {
                    if (_dexApp.IsSDIMode)
                    {
                        Win32API.PostMessage((IntPtr) dexWindow, (int) WindowMessage.CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    else
                    {
                        Win32API.PostMessage((IntPtr) dexWindow, (int)WindowMessage.SYSCOMMAND, (IntPtr) SystemCommand.CLOSE, IntPtr.Zero);
                    }
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
            else
            {
                base.WndProc (ref m);
            }
        }

        /// <summary>
        /// Runs from the host's queue after the first embedded show, when the container's native
        /// window should exist. It finds the native handles and, if either is missing, closes and
        /// disposes the form. Otherwise it turns the form into a borderless child of the container,
        /// copies its size, position and state to the container, wires up subclassing and the hook,
        /// and shows, activates and refreshes it before raising LoadedInHostApplication.
        /// </summary>
        private void InternalSetContainer()
        {
            if (_containerWindow == null)
            {
                throw new System.InvalidOperationException("Dexterity container window is null");
            }

            // If the container is not open, the handle stays zero, and the check below treats that
            // as failure.
            if (_containerWindow.IsOpen)
            {
                _containerWindowHandle = _containerWindow.WindowHandle;
            }

            // In SDI mode the TNT window is a descendant of the container and has to be searched
            // for; in MDI mode the container is the TNT window itself.
            if (_dexApp.IsSDIMode)
            {
                Win32API.EnumWindowsProc childWindow = new Win32API.EnumWindowsProc(ChildTNTWindowEnum);
                Win32API.EnumChildWindows(_containerWindowHandle, childWindow, IntPtr.Zero);
            }
            else
            {
                _containerDexTNTWindowHandle = _containerWindowHandle;
            }

            if (_containerWindowHandle == IntPtr.Zero || _containerDexTNTWindowHandle == IntPtr.Zero)
            {
                this.OnClosed(EventArgs.Empty);
                this.Dispose();
                return;
            }

            // The form's handle must exist before it can be registered in the map, restyled and
            // reparented.
            this.CreateControl();
            _formBorderStyle = this.FormBorderStyle;
            this.FormBorderStyle = FormBorderStyle.None;

            // Registered after CreateControl so Handle is the real window handle; WndProc and the
            // hook use this entry to pass the form's closes to the container.
            ContainerWindowHandleByChildHandle[this.Handle] = _containerWindowHandle;
            // The form's own caption is emptied, and the cached title is shown on the container
            // instead.
            base.Text = "";
            _containerWindow.Title = _windowText;
            // The container's client area takes the form's size, so the form's designed size
            // becomes the visible content area.
            _containerWindow.ClientSize = base.Size;
            // CenterParent centres the container on the primary screen in SDI mode, or in the MDI
            // client in MDI mode. For an 800 by 600 MDI client and a 300 by 200 form the location
            // is (250, 200). A form wider than the area gets left 3, and one taller gets top 0.
            // Start positions other than CenterParent and Manual leave the container where the
            // host placed it.
            if (this.StartPosition == FormStartPosition.CenterParent)
            {
                Size containerSize;
                if (_dexApp.IsSDIMode)
                {
                    containerSize = (System.Windows.Forms.Screen.PrimaryScreen).Bounds.Size;
                }
                else
                {
                    containerSize = ContainerWindow.Form.Product.Application.MDIClientWindow.Size;
                }
                int left;
                if (base.Width > containerSize.Width)
                    left = 3;
                else
                    left = (containerSize.Width - base.Width) / 2;
                int top;
                if (base.Height > containerSize.Height)
                    top = 0;
                else
                    top = (containerSize.Height - base.Height) / 2;
                _containerWindow.Location = new Point(left, top);
            }
            else if (this.StartPosition == FormStartPosition.Manual)
            {
                _containerWindow.Location = base.Location;
            }
            // A minimized or maximized WindowState is carried over to the container; Normal leaves
            // the container's state unchanged.
            if (base.WindowState != System.Windows.Forms.FormWindowState.Normal)
            {
                _containerWindow.WindowState = base.WindowState;
            }

            WindowStyles style = (WindowStyles)Win32API.GetWindowLong(this.Handle, WindowValueOffsets.STYLE);
            // We need to remove the captioning and maximize/minimize button stuff
            style = WindowStyles.CHILD;
            // The form's window style is set to CHILD alone, which removes caption, border and
            // minimize or maximize buttons so only the container's frame shows.
            Win32API.SetWindowLong(this.Handle, WindowValueOffsets.STYLE, (int)style);
            if (_dexApp.IsSDIMode)
            {
                // SDI mode: the TNT window is wrapped by a WinForms control. The parent of that
                // control, and the parent's form, take this form's control-box settings and size
                // limits, so the host's frame follows the form's settings.
                Control dexTNTWindowControl = Control.FromChildHandle(_containerDexTNTWindowHandle);
                Control dexctlsControl = dexTNTWindowControl.Parent;
                Form dexForm = dexctlsControl.FindForm();
                dexForm.MaximizeBox = this.MaximizeBox;
                dexForm.MinimizeBox = this.MinimizeBox;
                dexForm.ControlBox = this.ControlBox;
                dexForm.MinimumSize = this.MinimumSize;
                dexForm.MaximumSize = this.MaximumSize;
                // When the host form has a menu strip, this form's own strip is merged into it and
                // removed from the form, and the host's strip becomes this form's MainMenuStrip.
                // Without a host strip, the form's menu stays in place.
                if (dexForm.MainMenuStrip != null)
                {
                    if (this.MainMenuStrip != null)
                    {
                        ToolStripManager.Merge(MainMenuStrip, dexForm.MainMenuStrip);
                        this.Controls.Remove(MainMenuStrip);
                    }
                    MainMenuStrip = dexForm.MainMenuStrip;
                }
                // The TNT control is hidden, and a DexToNETFormHost wrapping this form takes its
                // place among the parent's controls.
                dexTNTWindowControl.Visible = false;
                _formHost = new DexToNETFormHost(this);
                dexctlsControl.Controls.Add(_formHost);
            }
            else
            {
                // MDI mode: the form becomes a native child of the container's TNT window.
                Win32API.SetParent(this.Handle, _containerDexTNTWindowHandle);
            }

            // Subclassing and hooking come after reparenting and map registration, because their
            // handlers use the handles and map entry set above.
            SubclassDexWindows();
            HookDex(this);
            if (!_dexApp.IsSDIMode)
            {
                // An initial WM_SIZE is passed straight to the MDI handler so the form fills the
                // container's client area at once. Its HWnd passes the handler's guard because, in
                // MDI mode, the TNT handle equals the container handle.
                Message message = Message.Create(_containerDexTNTWindowHandle, (int)WindowMessage.SIZE, IntPtr.Zero, IntPtr.Zero);
                bool messageHandled = false;
                mdiContainerWindowSubclasser_Message(null, ref message, ref messageHandled);
            }
            this.SetFormColors();
            // base.SetVisibleCore shows the form's own window directly; this.SetVisibleCore would
            // take the Embedded path again.
            base.SetVisibleCore(true);
            _windowVisible = true;
            // Activation, focus and selection of the first tab stop give keyboard input to the
            // embedded controls.
            this.Activate();
            this.Focus();
            this.SelectNextControl(this, true, true, true, true);
            if (_dexApp.IsSDIMode)
            {
                new NativeWindowController(_containerWindowHandle).Refresh();
            }
            else
            {
                new NativeWindowController(this.HostApplication.MainWindow.Handle).Refresh();
            }


            EventHandler loadedHandler = (EventHandler)Events[_loadedInHostAppEvent];
            if (loadedHandler != null) loadedHandler(this, new EventArgs());
        }

        /// <summary>
        /// Attaches the mode-specific handlers: SDI subclasses both the outer container and the TNT
        /// window, while MDI subclasses only the container. Nothing is subclassed while the
        /// container handle is zero.
        /// </summary>
        private void SubclassDexWindows()
        {
            if (_containerWindowHandle != IntPtr.Zero)
            {
                _containerWindowSubclasser = new NativeWindowSubclasser(_containerWindowHandle);
                if (_dexApp.IsSDIMode)
                {
                    _containerWindowSubclasser.Subclass(new MessageEventHandler(sdiContainerWindowSubclasser_Message));
                    _containerDexTNTWindowSubclasser = new NativeWindowSubclasser(_containerDexTNTWindowHandle);
                    _containerDexTNTWindowSubclasser.Subclass(new MessageEventHandler(sdiContainerDexTNTWindowSubclasser_Message));
                }
                else
                {
                    _containerWindowSubclasser.Subclass(new MessageEventHandler(mdiContainerWindowSubclasser_Message));
                }
            }
        }

        /// <summary>
        /// Undoes SubclassDexWindows and detaches the container: UnMapEvents is called for this
        /// form, and the container reference and both handles are cleared.
        /// </summary>
        private void UnSubclassDexWindows()
        {
            if (_containerWindowSubclasser != null)
            {
                _containerWindowSubclasser.Dispose();
                _containerWindowSubclasser = null;
            }
            if (_containerDexTNTWindowSubclasser != null)
            {
                _containerDexTNTWindowSubclasser.Dispose();
                _containerDexTNTWindowSubclasser = null;
            }

            if (_containerWindow != null)
            {
                _containerWindow.UnMapEvents(this);
                _containerWindow = null;
            }

            _containerWindowHandle = IntPtr.Zero;
            _containerDexTNTWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Callback for EnumChildWindows that searches depth first for a window whose class name is
        /// TNT. Returning false stops the enumeration once a match is stored. Otherwise it recurses
        /// into the window's children and keeps enumerating while the field is still zero.
        /// </summary>
        private bool ChildTNTWindowEnum(IntPtr hwnd, IntPtr lParam)
        {
            NativeWindowController controller = new NativeWindowController(hwnd);
            if (controller.ClassName == "TNT")
            {
                _containerDexTNTWindowHandle = hwnd;
                return false;
            }
            Win32API.EnumWindowsProc childWindow = new Win32API.EnumWindowsProc(ChildTNTWindowEnum);
            Win32API.EnumChildWindows(hwnd, childWindow, IntPtr.Zero);
            return _containerDexTNTWindowHandle == IntPtr.Zero;
        }

        /// <summary>
        /// Replaces the default WinForms control colour with the host's ButtonFace colour. The
        /// form's background is set outright, and every descendant control is visited breadth first
        /// through the queue. BackColor or ForeColor changes only when it equals
        /// SystemColors.Control, so explicitly chosen colours are kept. 256 is only the queue's
        /// initial capacity, and HostApplication must be set before this runs.
        /// </summary>
        private void SetFormColors()
        {
            Color dexColor = HostApplication.ColorConstantToValue(DexSystemColors.ButtonFace);

            this.BackColor = dexColor;

            Queue queue = new Queue(256);

            foreach (Control control in this.Controls)
            {
                queue.Enqueue(control);
            }

            while (queue.Count > 0)
            {
                Control control = (Control) queue.Dequeue();
                if (control.BackColor == System.Drawing.SystemColors.Control)
                {
                    control.BackColor = dexColor;
                }
                if (control.ForeColor == System.Drawing.SystemColors.Control)
                {
                    control.ForeColor = dexColor;
                }
                foreach (Control child in control.Controls)
                {
                    queue.Enqueue(child);
                }
            }
        }

        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Name = "DexMDIChildForm";
        }

        /// <summary>
        /// In SDI mode, focus arriving at the form also selects its DexToNETFormHost; in MDI mode
        /// _formHost is null and only the base behaviour runs.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (_formHost != null)
            {
                _formHost.Select();
            }
            base.OnGotFocus (e);
        }

        /// <summary>
        /// Each keyboard override from here on gives WinForms' own processing the first chance, and
        /// falls back to the DexToNETFormHost only when that returns false. In MDI mode there is no
        /// form host, so they behave like the base methods.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessKeyPreview(ref Message msg)
        {
            if (base.ProcessKeyPreview(ref msg))
            {
                return true;
            }

            return _formHost != null && _formHost.ProcessKeyPreview(ref msg);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (base.ProcessCmdKey(ref msg, keyData))
            {
                return true;
            }
            
            return _formHost != null && _formHost.ProcessCmdKey(ref msg, keyData);
        }

        [UIPermission(SecurityAction.LinkDemand, Window=UIPermissionWindow.AllWindows)]
        protected override bool ProcessMnemonic(char charCode)
        {
            if (base.ProcessMnemonic(charCode))
            {
                return true;
            }

            return _formHost != null && _formHost.ProcessMnemonic(charCode);
        }

        [UIPermission(SecurityAction.LinkDemand, Window=UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogChar(char charCode)
        {
            if (base.ProcessDialogChar(charCode))
            {
                return true;
            }

            return _formHost != null && _formHost.ProcessDialogChar(charCode);
        }

        [UIPermission(SecurityAction.LinkDemand, Window=UIPermissionWindow.AllWindows)]
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (base.ProcessDialogKey(keyData))
            {
                return true;
            }
            
            return _formHost != null && _formHost.ProcessDialogKey(keyData);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessKeyMessage(ref Message m)
        {
            if (base.ProcessKeyMessage(ref m))
            {
                return true;
            }
            return _formHost != null && _formHost.ProcessKeyMessage(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // ReleaseContainerWindow must run before UnSubclassDexWindows, because the latter
                // sets _containerWindow to null and the release would then skip. Exceptions from
                // either are swallowed so base.Dispose always runs.
                this.ReleaseContainerWindow();
                this.UnSubclassDexWindows();
            }
            catch (Exception)
            {
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// One get-message hook serves all embedded forms. The first registered form installs it on
        /// the current thread and raises the WinForms message loop count by one. Later forms must
        /// come from the same DexApplication, or an exception is thrown. A form without a container
        /// is neither registered nor rejected.
        /// </summary>
        private static void HookDex(DexMDIChildForm form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            if (form.ContainerWindow == null)
            {
                return;
            }

            if (_hookedDexApp == null)
            {
                _hookedDexApp = form.ContainerWindow.Form.Product.Application;
                IntPtr threadId = Win32API.GetCurrentThreadId();
                _dexGetMessageHook = new NativeWindowsGetMessageHook(new GetMessageHookHandler(DexApplication_GetMessage), threadId);
                _dexGetMessageHook.SetHook();
                UpdateInternalMessageLoopCount(1);
            }
            else if (!_hookedDexApp.Equals(form.ContainerWindow.Form.Product.Application)) 
            {
                    throw new Exception("DexMDIChildForm.HookDex has already been called with a different DexApplication object.");
            }

            // Registering a form that is already registered overwrites its entry, so each form
            // counts once.
            _dexToNETFormsByForm[form] = form;
        }

        /// <summary>
        /// Removes the form, and when none remain undoes what HookDex did: it clears the
        /// application, lowers the loop count by one and disposes the hook.
        /// </summary>
        private static void UnHookDex(DexMDIChildForm form)
        {
            if (_dexToNETFormsByForm.ContainsKey(form))
            {
                _dexToNETFormsByForm.Remove(form);
            }
            if (_dexToNETFormsByForm.Count < 1 && _hookedDexApp != null)
            {
                _hookedDexApp = null;
                UpdateInternalMessageLoopCount(-1);
                if (_dexGetMessageHook != null)
                {
                    _dexGetMessageHook.Dispose();
                    _dexGetMessageHook = null;
                }
            }
        }

        /// <summary>
        /// Runs for messages retrieved on the hooked thread before they are dispatched, and can
        /// rewrite the MSG in place. Close requests aimed at a registered form are retargeted to
        /// its container. While the host shows a modal dialog, input messages for registered forms
        /// are blanked. In MDI mode the remaining messages go through WinForms pre-processing, and
        /// handled ones, plus a fixed set of keys dispatched here, are blanked so they are not
        /// dispatched twice. Every path returns zero.
        /// </summary>
        private static IntPtr DexApplication_GetMessage(NativeWindowsGetMessageHook hook, bool mustCallNextHook, bool nativeMessageRemovedFromQueue, ref MSG nativeMessage, ref bool nativeMessageHandled)
        {
            // When the hook only has to pass the call on, nothing is examined.
            if (mustCallNextHook)
            {
                return IntPtr.Zero;
            }
            
            // If we aren't processing a message that was removed from the message queue and returned
            // by the GetMessage/PeekMessage API, then don't do anything.
            if (!nativeMessageRemovedFromQueue)
            {
                return IntPtr.Zero;
            }

            // A close aimed at a form's window, found through the handle map, is retargeted to the
            // container window so the host's own close handling runs; the rest of the message is
            // left as is.
            if (nativeMessage.msg == (int) WindowMessage.CLOSE ||
                (nativeMessage.msg == (int) WindowMessage.SYSCOMMAND &&
                ((int) nativeMessage.wParam & 0xFFF0) == (int) SystemCommand.CLOSE))
            {
                object containerWindow = _containerWindowHandleByChildHandle[nativeMessage.hwnd];
                if (containerWindow != null)
                {
                    nativeMessage.hwnd = (IntPtr) containerWindow;
                    return IntPtr.Zero;
                }
            }

            Control form;
            // Only messages whose target is a registered form, or one of its child controls, go
            // further; all others pass through untouched.
            if (IsDexToNETWindow(nativeMessage.hwnd, out form))
            {
                switch ((WindowMessage) nativeMessage.msg)
                {
                    case WindowMessage.ACTIVATE:
                    case WindowMessage.SETFOCUS:
                    case WindowMessage.SETCURSOR:
                    case WindowMessage.MOUSEACTIVATE:
                    case WindowMessage.NEXTDLGCTL:
                    case WindowMessage.NCACTIVATE:
                    case WindowMessage.NCMOUSEMOVE:
                    case WindowMessage.NCLBUTTONDOWN:
                    case WindowMessage.NCLBUTTONUP:
                    case WindowMessage.NCLBUTTONDBLCLK:
                    case WindowMessage.NCRBUTTONDOWN:
                    case WindowMessage.NCRBUTTONUP:
                    case WindowMessage.NCRBUTTONDBLCLK:
                    case WindowMessage.NCMBUTTONDOWN:
                    case WindowMessage.NCMBUTTONUP:
                    case WindowMessage.NCXBUTTONDOWN:
                    case WindowMessage.NCXBUTTONUP:
                    case WindowMessage.NCXBUTTONDBLCLK:
                    case WindowMessage.KEYFIRST:
                    case WindowMessage.KEYUP:
                    case WindowMessage.SYSKEYDOWN:
                    case WindowMessage.SYSKEYUP:
                    case WindowMessage.UPDATEUISTATE:
                    case WindowMessage.MOUSEFIRST:
                    case WindowMessage.LBUTTONDOWN:
                    case WindowMessage.LBUTTONUP:
                    case WindowMessage.LBUTTONDBLCLK:
                    case WindowMessage.RBUTTONDOWN:
                    case WindowMessage.RBUTTONUP:
                    case WindowMessage.RBUTTONDBLCLK:
                    case WindowMessage.MBUTTONDOWN:
                    case WindowMessage.MBUTTONUP:
                    case WindowMessage.MBUTTONDBLCLK:
                    case WindowMessage.MOUSEWHEEL:
                    case WindowMessage.XBUTTONDOWN:
                    case WindowMessage.XBUTTONUP:
                    case WindowMessage.XBUTTONDBLCLK:
                    case WindowMessage.CAPTURECHANGED:
                    case WindowMessage.NCMOUSEHOVER:
                    case WindowMessage.MOUSEHOVER:
                    case WindowMessage.NCMOUSELEAVE:
                    case WindowMessage.MOUSELEAVE:
                        // While the host application has a modal dialog open, activation, focus,
                        // mouse and keyboard messages for the form become a null message, so the
                        // form cannot be used until the dialog closes.
                        if (_hookedDexApp.IsModalDialogActive)
                        {
                            // Junk the message when modal - do not process it.
                            nativeMessage.hwnd = IntPtr.Zero;
                            nativeMessage.msg = 0;
                            nativeMessage.wParam = IntPtr.Zero;
                            nativeMessage.lParam = IntPtr.Zero;
                            return IntPtr.Zero;
                        }
                        break;
                }

                // In SDI mode these messages are left for normal dispatch without pre-processing
                // here.
                if (_hookedDexApp.IsSDIMode)
                {
                    return IntPtr.Zero;
                }

                bool preTranslatedMessage;

                Message message = Message.Create(nativeMessage.hwnd, nativeMessage.msg, nativeMessage.wParam, nativeMessage.lParam);
                // PreProcessMessage runs WinForms keyboard pre-processing on the target control;
                // true means the message was consumed.
                preTranslatedMessage = form.PreProcessMessage(ref message);
                if (!preTranslatedMessage)
                {
                    //If this message wasn't handled by the Windows.Forms
                    //DefaultWndProc and it is a Ctrl character or a MDICHILD accelerator (like F1) then it should be sent to
                    //the application for processing with TranslateMessage followed by DispatchMessage
                    if (nativeMessage.msg == (int) WindowMessage.KEYFIRST
                        && ((
                            Win32API.GetKeyState((int) VirtualKeys.VK_CONTROL) < 0
                                && (
                                    nativeMessage.wParam == (IntPtr) VirtualKeys.VK_C
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_X
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_V
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_Z
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_A
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_H
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_L
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_P
                                    || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_T
                                    )
                        )
                        ||
                        (
                            nativeMessage.wParam == (IntPtr) VirtualKeys.VK_F1
                            || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_F5
                            || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_F7
                            || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_F8
                            || nativeMessage.wParam == (IntPtr) VirtualKeys.VK_F10
                            ))
                       )
                    {
                        // Translated and dispatched here: key-down messages for C, X, V, Z, A, H,
                        // L, P or T with Ctrl held, and F1, F5, F7, F8 or F10 regardless of
                        // modifiers. For example, Ctrl+C is dispatched now and then blanked below.
                        Win32API.TranslateMessage(ref nativeMessage);
                        Win32API.DispatchMessage(ref nativeMessage);
                    }
                    else
                    {
                        // Any other message that was not pre-processed is left unchanged for the
                        // normal loop to dispatch.
                        return IntPtr.Zero;
                    }
                }

                //This will keep DexApplication.MessageLoop i.e. .Net Application.ThreadContext's
                //GetMessageFilter from being able to filter the native message because the form that gets passed to Application.RunDialog
                //won't be there when Dexterity runs modal
                nativeMessage.hwnd = IntPtr.Zero;
                nativeMessage.msg = 0;
                nativeMessage.wParam = IntPtr.Zero;
                nativeMessage.lParam = IntPtr.Zero;

                return IntPtr.Zero;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Control.FromChildHandle finds the WinForms control for the handle, or for its nearest
        /// ancestor that has one. The message belongs to an embedded form when that control's form
        /// is registered. The out value is the control, not the form, and is null on failure.
        /// </summary>
        private static bool IsDexToNETWindow(IntPtr handle, out Control control)
        {
            control = Control.FromChildHandle(handle);
            if (control != null)
            {
                Form form = control.FindForm();
                if (form != null && _dexToNETFormsByForm.ContainsKey(form))
                    return true;
            }
            control = null;
            return false;
        }

        /// <summary>
        /// Adjusts by reflection the private message loop counter in WinForms' per-thread
        /// ThreadContext for the current thread, so WinForms counts one more running loop while the
        /// hook is installed. Any failure, such as the type or field not being found, is swallowed
        /// and leaves the count unchanged.
        /// </summary>
        private static void UpdateInternalMessageLoopCount(int increment)
        {
            try
            {
                Type threadContextImplType = typeof(System.Windows.Forms.Application).Assembly.GetType("System.Windows.Forms.Application+ThreadContext");
                object threadContext = threadContextImplType.GetMethod("FromCurrent", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                FieldInfo messageLoopCountField = threadContextImplType.GetField("messageLoopCount", BindingFlags.Instance | BindingFlags.NonPublic);
                messageLoopCountField.SetValue(threadContext, (int)messageLoopCountField.GetValue(threadContext) + increment);
            }
            catch (Exception)
            {
            }
        }

    }
}
