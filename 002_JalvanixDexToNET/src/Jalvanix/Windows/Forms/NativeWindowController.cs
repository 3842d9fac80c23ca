/*
 * Wraps one native window handle and exposes the window's state and operations as .NET properties
 * and methods. Each of these forwards to a Win32API call on the stored handle, and nothing is
 * cached, so every read reflects the window's current state. Instances come from the handle-taking
 * constructor, which validates the handle through the Handle setter, or from ForegroundWindow,
 * ActiveWindow and ForegroundChild, which return null when the system reports no window. The
 * parameterless constructor leaves the handle zero, and members called on such an instance pass
 * zero to Win32API. Equality and hashing use the handle alone, and implementing IWin32Window lets
 * an instance be passed where Windows Forms expects an owner window.
 */
using System;
using System.Windows.Forms;
using Jalvanix.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
    /// <summary>
    /// Controller class used to get more than a handle.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix" )]
    internal class NativeWindowController : IWin32Window
    {
        #region private fields
        /// <summary>
        /// Holds the wrapped window handle. It is zero only after the parameterless constructor,
        /// because the Handle setter rejects anything Win32API.IsWindow refuses.
        /// </summary>
        private IntPtr _handle;
        #endregion

        #region Constructor
        public NativeWindowController()
        {
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// Assigns through the Handle property rather than the field, so a zero or stale handle
        /// raises an ArgumentException here instead of being stored.
        /// </summary>
        public NativeWindowController( IntPtr windowHandle )
        {
            this.Handle = windowHandle;
        }
        #endregion

        #region public properties
        public static NativeWindowController ForegroundWindow
        {
            get
            {
                IntPtr hWnd = Win32API.GetForegroundWindow();
                // A zero handle means there is no foreground window. Null is returned because
                // constructing an instance would throw in the Handle setter.
                if ( hWnd != IntPtr.Zero )
                    return new NativeWindowController( hWnd );

                return null;
            }
        }

        public static NativeWindowController ActiveWindow
        {
            get
            {
                IntPtr hWnd = Win32API.GetActiveWindow();

                // Follows the same zero-to-null rule as ForegroundWindow, here for the active
                // window of the calling thread.
                if( hWnd != IntPtr.Zero )
                    return new NativeWindowController( hWnd );

                return null;
            }
        }

        public static bool IsWindow( IntPtr windowHandle )
        {
            return Win32API.IsWindow( windowHandle );
        }


        
        /// <summary>
        /// Handle.
        /// </summary>
        /// <value>Window handle.</value>
        public IntPtr Handle
        {
            get { return _handle; }
            set
            {
                // Validity is checked only at assignment time. The window can be destroyed later,
                // and the other members keep using the stored value.
                if( Win32API.IsWindow( value ) == false )
                    throw new ArgumentException( "Invalid window handle." );

                _handle = value;
            }
        }

        public IntPtr ParentHandle
        {
            get{ return Win32API.GetParent( _handle ); }
            set{ Win32API.SetParent( _handle , value ); }
        }

        public string Text
        {
            get
            {
                // The capacity is the text length plus 2, which leaves room for the terminating
                // null. For a title "Untitled" of length 8, the capacity is 10 and GetWindowText
                // may copy up to 9 characters plus the terminator.
                System.Text.StringBuilder sb = new System.Text.StringBuilder( Win32API.GetWindowTextLength( _handle ) + 2 );
                Win32API.GetWindowText( _handle , sb , sb.Capacity );
                return sb.ToString();
            }

            set{ Win32API.SetWindowText( _handle , value ); }
        }

        public Control Control
        {
            // Control.FromChildHandle finds the Windows Forms Control that owns this handle, or
            // the nearest Control among its parents. It returns null for a window with no Control
            // in this process.
            get{ return Control.FromChildHandle( _handle ); }
        }

        public string ClassName
        {
            get
            {
                // Uses a fixed 256-character buffer, and GetClassName copies at most that many
                // characters including the terminator.
                System.Text.StringBuilder sb = new System.Text.StringBuilder( 256 );
                Win32API.GetClassName( _handle , sb , sb.Capacity );
                return sb.ToString();
            }
        }

        /// <summary>
        /// A rectangle that represents the bounds of this window (coordinates are relative to the screen).
        /// </summary>
        /// <returns>A rectangle that represents the bounds of this window.</returns>

        public System.Drawing.Rectangle Bounds
        {
            get
            {
                Win32API.RECT rc;
                Win32API.GetWindowRect( _handle , out rc );
                // RECT holds edges, while Rectangle takes an origin and a size. For example, left
                // 100, top 50, right 400, bottom 250 becomes Rectangle(100, 50, 300, 200).
                return new System.Drawing.Rectangle( rc.left , rc.top , rc.right - rc.left , rc.bottom - rc.top );
            }
        }

        /// <summary>
        /// Return the rectangle that encloses the windows client area - i.e. the non-client areas of the window
        /// (such as the border and any window caption) are exluded from the rectangle.
        /// </summary>
        /// <returns>A rectangle that represents the windows client rectangle.</returns>
        /// 
        public System.Drawing.Rectangle ClientRectangle
        {
            get
            {
                Win32API.RECT rc;
                Win32API.GetClientRect( _handle , out rc );
                // GetClientRect reports client coordinates, so left and top are zero and the
                // result carries only the client size, for example (0, 0, 640, 480).
                return new System.Drawing.Rectangle( rc.left , rc.top , rc.right - rc.left , rc.bottom - rc.top );
            }
        }

        public bool Visible
        {
            get{ return Win32API.IsWindowVisible( _handle ); }
            set
            {
                Win32API.ShowWindow( _handle , value ? Win32API.ShowWindowCommand.SHOW : Win32API.ShowWindowCommand.HIDE );
            }
        }

        public bool Enabled
        {
            get { return Win32API.IsWindowEnabled( _handle ); }
            set { Win32API.EnableWindow( _handle , value ); }
        }

        public bool Minimized
        {
            get { return Win32API.IsIconic( _handle ); }
            set{
                // Returns early when the window is already in the requested state, so ShowWindow
                // is not called needlessly. Clearing the state uses SHOWNORMAL, which restores the
                // normal size and position, so a window minimized from a maximized state comes
                // back at normal size.
                if( value == this.Minimized )
                    return;

                if (value)
                    Win32API.ShowWindow(_handle, Win32API.ShowWindowCommand.MINIMIZE);
                else
                    Win32API.ShowWindow(_handle, Win32API.ShowWindowCommand.SHOWNORMAL);
            }
        }

        public bool Maximized
        {
            get { return Win32API.IsZoomed( _handle ); }
            set
            {
                // Un-maximizing also uses SHOWNORMAL, so a maximized window returns to its normal
                // size and position.
                if( value == this.Maximized )
                    return;

                if (value)
                    Win32API.ShowWindow(_handle, Win32API.ShowWindowCommand.SHOWMAXIMIZED);
                else
                    Win32API.ShowWindow(_handle, Win32API.ShowWindowCommand.SHOWNORMAL);

            }
        }

        public NativeWindowController ForegroundChild
        {
            get
            {
                // GetTopWindow returns the child at the top of this window's Z order, and returns
                // zero when there are no children, which maps to null.
                IntPtr hWnd = Win32API.GetTopWindow( _handle );
                if( hWnd != IntPtr.Zero )
                    return new NativeWindowController( hWnd );

                return null;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Activates this window.
        /// </summary>
        public void Active()
        {
            Win32API.SetActiveWindow( _handle );
        }

        public void BringToFront()
        {
            // Because of NoSize and NoMove, the zero position and size arguments are ignored and
            // only the Z order changes.
            Win32API.SetWindowPos(
                _handle, 
                Win32API.ZorderPlacement.Top,
                0 ,
                0 ,
                0 ,
                0 ,
                Win32API.SetWindowPosFlags.NoSize|Win32API.SetWindowPosFlags.NoMove );
        }

        public void SendToBack()
        {
            Win32API.SetWindowPos(
                _handle, 
                Win32API.ZorderPlacement.Bottom ,
                0 ,
                0 ,
                0 ,
                0 ,
                Win32API.SetWindowPosFlags.NoSize|Win32API.SetWindowPosFlags.NoMove 
              );
        }

        /// <summary>
        /// Applies only the parts of the bounds named by boundsSpecified. A coordinate or dimension
        /// given alone is paired with the current value read from the window rectangle. For
        /// example, with the window at (100, 50), passing x = 10 with BoundsSpecified.X keeps top
        /// 50 and moves the window to (10, 50). The NoZOrder and NoActivate flags mean the Top
        /// placement passed to SetWindowPos has no effect.
        /// </summary>
        public void SetBounds( int x ,
                               int y , 
                               int width , 
                               int height , 
                               BoundsSpecified boundsSpecified 
                             )
        {
            // Returns early because passing None would otherwise end in a SetWindowPos call that
            // changes nothing.
            if( boundsSpecified == BoundsSpecified.None )
                return; // no need to go further

            Win32API.SetWindowPosFlags flags = Win32API.SetWindowPosFlags.NoZOrder;
            // RECT.Empty marks the rectangle as not yet fetched, so the size branch can reuse a
            // rectangle already read by the location branch.
            Win32API.RECT windowRectangle = Win32API.RECT.Empty;
            flags |= Win32API.SetWindowPosFlags.NoActivate;
            int newX = x;
            int newY = y;
            int newWidth = width;
            int newHeight = height;

            // When both X and Y are given, this block is skipped and x and y are used unchanged.
            if( ( boundsSpecified & BoundsSpecified.Location ) != BoundsSpecified.Location )
            {
                if( ( ( boundsSpecified & BoundsSpecified.X ) != BoundsSpecified.X ) && ( ( boundsSpecified & BoundsSpecified.Y ) != BoundsSpecified.Y ) )
                {
                    flags |= Win32API.SetWindowPosFlags.NoMove;
                }
                else if( ( boundsSpecified & BoundsSpecified.X ) == BoundsSpecified.X )
                {
                    if( windowRectangle == Win32API.RECT.Empty )
                    {
                        Win32API.GetWindowRect( _handle , out windowRectangle );
                    }
                    // Only X is given, so the current top edge is kept as the new Y.
                    newY = windowRectangle.top;
                }
                else if( ( boundsSpecified & BoundsSpecified.Y ) == BoundsSpecified.Y )
                {
                    if( windowRectangle == Win32API.RECT.Empty )
                    {
                        Win32API.GetWindowRect( _handle , out windowRectangle );
                    }
                    // Only Y is given, so the current left edge is kept as the new X.
                    newX = windowRectangle.left;
                }
            }

            if( ( boundsSpecified & BoundsSpecified.Size ) != BoundsSpecified.Size )
            {
                if( ( ( boundsSpecified & BoundsSpecified.Width ) != BoundsSpecified.Width ) && ( ( boundsSpecified & BoundsSpecified.Height ) != BoundsSpecified.Height ) )
                {
                    flags |= Win32API.SetWindowPosFlags.NoSize;
                }
                else if( ( boundsSpecified & BoundsSpecified.Width ) == BoundsSpecified.Width )
                {
                    if( windowRectangle == Win32API.RECT.Empty )
                    {
                        Win32API.GetWindowRect( _handle , out windowRectangle );
                    }
                    // Only Width is given, so the current height (bottom minus top) is kept.
                    newHeight = windowRectangle.bottom - windowRectangle.top;
                }
                else if( ( boundsSpecified & BoundsSpecified.Height ) == BoundsSpecified.Height )
                {
                    if( windowRectangle == Win32API.RECT.Empty )
                    {
                        Win32API.GetWindowRect( _handle , out windowRectangle );
                    }
                    // Only Height is given, so the current width (right minus left) is kept.
                    newWidth = windowRectangle.right - windowRectangle.left;
                }
            }

            Win32API.SetWindowPos(
                _handle ,
                Win32API.ZorderPlacement.Top ,
                newX ,
                newY ,
                newWidth ,
                newHeight ,
                flags );

        }

        public System.Drawing.Point  ScreenToClient( System.Drawing.Point screenPoint )
        {
            System.Drawing.Point pt = screenPoint ;
            // ScreenToClient converts the point in place through the ref parameter, which here is
            // the local copy that is then returned.
            Win32API.ScreenToClient( _handle , ref pt );
            return pt;
        }

        public bool MoveWindow( int x, int y, int width, int height , bool repaint )
        {
            return Win32API.MoveWindow( _handle , x , y , width , height , repaint );
        }

        public void Show( Win32API.ShowWindowCommand command )
        {
            Win32API.ShowWindow(_handle, command );
        }

        public void Show( )
        {
            Win32API.ShowWindow(_handle, Win32API.ShowWindowCommand.SHOW );
        }

        public void Hide()
        {
            Win32API.ShowWindow( _handle , Win32API.ShowWindowCommand.HIDE );
        }


        public bool SetForeground( )
        {
            return Win32API.SetForegroundWindow( _handle );
        }

        // Close window by sending a WM_CLOSE message
        public void Close()
        {
            // SendMessage waits until the window procedure has handled WM_CLOSE. The window may
            // still decline to close.
            Win32API.SendMessage( _handle , (int)Win32API.WindowMessages.WM_CLOSE, IntPtr.Zero , IntPtr.Zero );
        }

        /// <summary>
        /// Refreshes the client area of the window. The client area is
        /// updated by sending a WM_PAINT message if the update region is not empty.
        /// </summary>
        public void Refresh()
        {
            // A null rectangle invalidates the whole client area, and true erases the background.
            // Repainting happens on the next WM_PAINT rather than during this call.
            Win32API.InvalidateRect( _handle , IntPtr.Zero , true );
        }

        #endregion

        public override bool Equals( object obj )
        {
            if( ! ( obj is NativeWindowController ) )
                return false;
            // Two instances are equal exactly when they wrap the same handle, whatever properties
            // were read from them.
            return ( IntPtr )( ( NativeWindowController )obj )._handle == this._handle;
        }

        public override int GetHashCode()
        {
            // The hash is derived from the handle value, matching the handle-only Equals.
            return ( ( IntPtr )this._handle ).ToInt32();
        }

        public override string  ToString()
        {
            // Reads the window text live, so each call makes the same two Win32API calls as the
            // Text getter.
            return this.Text;
        }
    }
}
