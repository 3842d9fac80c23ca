using System;

namespace Jalvanix.Windows.Forms
{
    /// <summary>
    /// Hooks a CBTProc callback (WH_CBT) to Windows and hands each notification to a CBTHookHandler.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix" )]
    internal class NativeWindowsCBTHook : IDisposable
    {
        #region private fields
        /// <summary>
        /// Zero means "not hooked". SetHook and UnHook both rely on this.
        /// </summary>
        private nint _hookHandle = 0;
        private nint _threadId;
        /// <summary>
        /// Keeps the delegate alive while native code calls through it.
        /// </summary>
        private Delegate _hookProc;
        private CBTHookHandler _hookHandler;
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// The system calls the hook before activating, creating, destroying, minimizing,
        /// maximizing, moving, sizing or focusing a window, and before completing a system command.
        /// </summary>
        /// <param name="hookHandler">A delegate to be called for a Win32API WH_CBT hook notification.</param>
        /// <param name="threadId">The identifier of the thread with which the hook procedure is to be associated.</param>
        public NativeWindowsCBTHook( CBTHookHandler hookHandler , nint threadId )
        {
            if( hookHandler == null )
                throw new ArgumentNullException( "hookHandler" );
            _hookHandler = hookHandler;
            _threadId = threadId;
            _hookProc = ( Win32API.CBTProc ) CBTProc;
        }

        ~NativeWindowsCBTHook()
        {
            Dispose( false );
        }
        #endregion

        #region public methods
        /// <summary>
        /// Set a Windows Win32API WH_CBT hook. A failed SetWindowsHookEx leaves the hook unset.
        /// </summary>
        public void SetHook()
        {
            if( _hookHandle == 0 )
                _hookHandle = Win32API.SetWindowsHookEx( Win32API.WindowHookType.CBT , _hookProc , IntPtr.Zero , _threadId );
            else
                throw new InvalidOperationException( "Hook already set." );
        }

        /// <summary>
        /// Remove the Windows Win32API WH_CBT hook.
        /// </summary>
        public void UnHook()
        {
            if( _hookHandle != 0 )
            {
                Win32API.UnhookWindowsHookEx( _hookHandle );
                _hookHandle = 0;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// For CREATEWND and DESTROYWND wParam is the window handle. A non-zero result prevents
        /// the operation, for the operations that can be prevented.
        /// </summary>
        private nint CBTProc( int code , nint wParam , nint lParam )
        {
            if( code < 0 )
                return Win32API.CallNextHookEx( _hookHandle , code , wParam , lParam );

            nint result = 0;
            CBTHookHandler handler = _hookHandler;

            try
            {
                if( handler != null )
                    result = handler( this , ( Win32API.CBTHookOperation ) code , wParam , lParam );
            }
            catch( Exception )
            {
                // Exceptions must not escape the hook procedure.
            }

            Win32API.CallNextHookEx( _hookHandle , code , wParam , lParam );
            return result;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing )
        {
            this.UnHook();
        }
        #endregion
    }
}
