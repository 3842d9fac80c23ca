/*
 * Wraps an existing native window handle so callers can read and change its text, visibility,
 * bounds and minimized/maximized state, and subscribe to Move and Resize events. Subscribers are
 * kept in a dictionary of combined delegates keyed by two sentinel objects. The first subscriber
 * to an event registers one message callback for the handle with the DexApplication, and removing
 * the last subscriber unregisters it. When a callback fires, the combined handlers for that event
 * are queued through DexApplication.QueueInvoke with this window as sender, not invoked inline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Jalvanix.DexToNET;
using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET 
{
    /// <summary>
    /// Summary description for MainWindow.
    /// </summary>
    public class DexMainWindow : IWin32Window
    {
        /// <summary>
        /// Sentinel keys compared by reference identity, so each event gets its own slot in the
        /// handler dictionary whatever the object's content.
        /// </summary>
        private static object WINDOWMOVE = new object();
        private static object WINDOWRESIZE = new object();

        private DexApplication _dexApp;
        private NativeWindowController _window;
        /// <summary>
        /// Created on the first subscription and set back to null once the last event key is
        /// removed, so GetHandlers and the add/remove helpers all check for null first.
        /// </summary>
        private Dictionary<object, Delegate> _eventHandlersByType;

        internal DexMainWindow(DexApplication dexApp, IntPtr handle)
        {
            _dexApp = dexApp;
            _window = new NativeWindowController(handle);
        }

        public IntPtr Handle
        {
            get { return _window.Handle; }
        }

        public event EventHandler Move   
        {
            add 
            {
                // The thread check runs before any handler state changes, so a rejected call
                // leaves the dictionary untouched.
                _dexApp.ValidateCallerFromPrimaryThread();
                // AddHandler is true only for the first Move subscriber, so the location callback
                // is registered once however many subscribers follow; with a zero handle the
                // subscriber is stored but no callback is registered.
                if (AddHandler(WINDOWMOVE, value))
                {
                    IntPtr windowHandle = _window.Handle;
                    if (windowHandle != IntPtr.Zero)
                    {
                        _dexApp.AddWindowLocationHander(windowHandle, new MessageEventHandler(this.OnWindowLocationChanged));
                    }
                }
            }
            remove
            {
                // RemoveHandler is true once no Move handlers remain (or none were stored), and
                // only then is the location callback unregistered; a new delegate is built for the
                // same method and target as the one added.
                if (RemoveHandler(WINDOWMOVE, value))
                {
                    if (_window.Handle != IntPtr.Zero)
                    {
                        _dexApp.RemoveWindowLocationHander(_window.Handle, new MessageEventHandler(this.OnWindowLocationChanged));
                    }
                }
            }
        }

        public event EventHandler Resize
        {
            add 
            {
                _dexApp.ValidateCallerFromPrimaryThread();
                // Same first-subscriber rule as Move, using the size-change callback and its own
                // sentinel key.
                if (AddHandler(WINDOWRESIZE, value))
                {
                    if (_window.Handle != IntPtr.Zero)
                    {
                        _dexApp.AddWindowSizeHander(_window.Handle, new MessageEventHandler(this.OnWindowSizeChanged));
                    }
                }
            }
            remove
            {
                if (RemoveHandler(WINDOWRESIZE, value))
                {
                    if (_window.Handle != IntPtr.Zero)
                    {
                        _dexApp.RemoveWindowSizeHander(_window.Handle, new MessageEventHandler(this.OnWindowSizeChanged));
                    }
                }
            }
        }

        public string Text
        {
            get { return _window.Text; }
        }
 
        public bool Visible
        {
            get { return _window.Visible; }
            set { _window.Visible = value; }
        }

        public Size Size
        {
            get { return _window.Bounds.Size; }
            // Only the size flag is passed, so the zero coordinates go along with it while the
            // width and height are the values meant to take effect.
            set { _window.SetBounds(0, 0, value.Width, value.Height, BoundsSpecified.Size); }
        }

        public Point Location
        {
            get { return _window.Bounds.Location; }
            set { _window.SetBounds(value.X, value.Y, 0, 0, BoundsSpecified.Location); }
        }

        public FormWindowState WindowState 
        {
            get 
            { 
                // Maximized is tested before Minimized, so if both report true the getter answers
                // Maximized.
                if (_window.Maximized) 
                    return FormWindowState.Maximized; 
                else if (_window.Minimized) 
                    return FormWindowState.Minimized; 
                else 
                    return FormWindowState.Normal; 
            }
            set
            {
                // Any value other than Minimized or Maximized, including Normal, restores the
                // window with SHOWNORMAL.
                switch (value)
                {
                    case FormWindowState.Minimized:
                        Win32API.ShowWindow(_window.Handle, Win32API.ShowWindowCommand.MINIMIZE);
                        break;

                    case FormWindowState.Maximized:
                        Win32API.ShowWindow(_window.Handle, Win32API.ShowWindowCommand.SHOWMAXIMIZED);
                        break;

                    default:
                        Win32API.ShowWindow(_window.Handle, Win32API.ShowWindowCommand.SHOWNORMAL);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the key had no entry before. Example: the first Move subscriber
        /// adds a new entry and returns true; a second is merged with Delegate.Combine and returns
        /// false.
        /// </summary>
        private bool AddHandler(object eventType, Delegate eventHandler)
        {
            if (eventType == null)
            {
                throw new ArgumentNullException("eventType");
            }
            if (eventHandler == null)
            {
                throw new ArgumentNullException("eventHandler");
            }

            Delegate existingHandlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out existingHandlers))
            {
                existingHandlers = Delegate.Combine(existingHandlers, eventHandler);
                _eventHandlersByType[eventType] = existingHandlers;
                return false;
            }

            if (_eventHandlersByType == null)
            {
                _eventHandlersByType = new Dictionary<object, Delegate>();
            }

            _eventHandlersByType.Add(eventType, eventHandler);
            return true;
        }

        private Delegate GetHandlers(object eventType)
        {
            Delegate eventHandlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out eventHandlers))
            {
                return eventHandlers;
            }

            return null;
        }

        /// <summary>
        /// Returns true when the key ends with no handlers. Example: with two subscribers, removing
        /// one stores the shortened delegate and returns false; removing the other leaves null, so
        /// the key is dropped, an empty dictionary is released, and true is returned.
        /// </summary>
        private bool RemoveHandler(object eventType, Delegate eventHandler)
        {
            if (eventType == null)
            {
                throw new ArgumentNullException("eventType");
            }
            if (eventHandler == null)
            {
                throw new ArgumentNullException("eventHandler");
            }

            Delegate existingHandlers;
            if (_eventHandlersByType != null && _eventHandlersByType.TryGetValue(eventType, out existingHandlers))
            {
                existingHandlers = Delegate.Remove(existingHandlers, eventHandler);
                if (existingHandlers == null)
                {
                    _eventHandlersByType.Remove(eventType);
                    if (_eventHandlersByType.Count == 0)
                    {
                        _eventHandlersByType = null;
                    }

                    return true;
                }
                else
                {
                    _eventHandlersByType[eventType] = existingHandlers;
                    return false;
                }
            }

            // An event key that was never stored also reports true, so the caller still runs its
            // unregister step.
            return true;
        }

        /// <summary>
        /// Leaves message and messageHandled unchanged, so the window's own message processing goes
        /// on; the handlers are queued rather than called here.
        /// </summary>
        private void OnWindowLocationChanged(NativeWindowSubclasser subclasser, ref Message message, ref bool messageHandled)
        {
            EventHandler positionChangedHandler = (EventHandler)GetHandlers(WINDOWMOVE);
            if (positionChangedHandler != null)
            {
                _dexApp.QueueInvoke(positionChangedHandler, new object[] { this, EventArgs.Empty });
            }
        }

        private void OnWindowSizeChanged(NativeWindowSubclasser subclasser, ref Message message, ref bool messageHandled)
        {
            EventHandler sizeChangedHandler = (EventHandler)GetHandlers(WINDOWRESIZE);
            if (sizeChangedHandler != null)
            {
                _dexApp.QueueInvoke(sizeChangedHandler, new object[] { this, EventArgs.Empty });
            }
        }
    }
}
