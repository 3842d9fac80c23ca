using System;
using System.Windows.Forms;
using Jalvanix.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
	/// <summary>
	/// Hooks a GetMessageProc callback to Windows.
	/// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix" )]
    internal class NativeWindowsGetMessageHook : IDisposable
    {
        #region private fields
        /// <summary>
        /// Zero means "not hooked". SetHook and UnHook both rely on this.
        /// </summary>
        private IntPtr _hookHandle = IntPtr.Zero;
        private IntPtr _hModuleInstance;
        private IntPtr _threadId;
        /// <summary>
        /// Holding the delegate in a field keeps it from being collected while native code still
        /// calls through it. Losing it would crash the callback.
        /// </summary>
        private Delegate _hookProc;
        private GetMessageHookHandler _hookHandler;
        #endregion
        #region Constructors and Destructor

        /// <summary>
        /// Initilize the class on Win32API WH_GETMESSAGE.
        /// Creates an input-event message filter procedure that a WH_GETMESSAGE hook applies.
        /// The system calls this function whenever an application calls the GetMessage or PeekMessage
        /// function and there is a message waiting  in the message queue that matches the specified filter criteria.The
        /// message is retrieved by the call to GetMessage or PeekMessage.
        /// </summary>
        /// <param name="hookHandler">A delegate to be called for a Win32API WH_GETMESSAGE hook notification.</param>
        /// <param name="hModuleInstance">Handle to the DLL containing the hook procedure.</param>
        /// <param name="threadId">The identifier of the thread with which the hook procedure is to be associated.</param>
        public NativeWindowsGetMessageHook(GetMessageHookHandler hookHandler , IntPtr hModuleInstance , IntPtr threadId )
        {
            if( hookHandler == null )
                throw new ArgumentNullException( "hookHandler" );
            _hookHandler = hookHandler;
            _hModuleInstance = hModuleInstance;
            _threadId = threadId;
            // Created once, so SetHook always registers the same delegate instance that this field
            // keeps alive.
            _hookProc = ( Win32API.GetMsgProc ) GetMessageProc ;
        }

        /// <summary>
        /// Initilize the class on Win32API WH_GETMESSAGE.
        /// Creates an input-event message filter procedure that a WH_GETMESSAGE hook applies.
        /// The system calls this function whenever an application calls the GetMessage or PeekMessage
        /// function and there is a message waiting  in the message queue that matches the specified filter criteria.The
        /// message is retrieved by the call to GetMessage or PeekMessage.
        /// </summary>
        /// <param name="hookHandler">A delegate to be called for a Win32API WH_GETMESSAGE hook notification.</param>
        /// <param name="threadID">The identifier of the thread with which the hook procedure is to be associated.</param>
        public NativeWindowsGetMessageHook(GetMessageHookHandler hookHandler , IntPtr threadID )
            : this( hookHandler , IntPtr.Zero , threadID )
        {
        }

        /// <summary>
        /// Initilize the class on Win32API WH_GETMESSAGE.
        /// Creates an input-event message filter procedure that a WH_GETMESSAGE hook applies.
        /// The system calls this function whenever an application calls the GetMessage or PeekMessage
        /// function and there is a message waiting  in the message queue that matches the specified filter criteria.The
        /// message is retrieved by the call to GetMessage or PeekMessage.
        /// </summary>
        /// <param name="hookHandler">A delegate to be called for a Win32API WH_GETMESSAGE hook notification.</param>
        public NativeWindowsGetMessageHook( GetMessageHookHandler hookHandler )
            : this( hookHandler , IntPtr.Zero , IntPtr.Zero )
        {
        }

        /// <summary>
        /// Removes the hook if Dispose was never called.
        /// </summary>
        ~NativeWindowsGetMessageHook()
        {
            Dispose( false );
        }
        #endregion

        #region public methods
        /// <summary>
        /// Set a Windows Win32API WH_GETMESSAGE hook.
        /// </summary>
        public void SetHook()
        {
            // SetWindowsHookEx returns Zero on failure. No exception is raised then, and SetHook
            // may be tried again.
            if ( _hookHandle == IntPtr.Zero )
                _hookHandle = Win32API.SetWindowsHookEx( Win32API.WindowHookType.GETMESSAGE , _hookProc , _hModuleInstance , _threadId );
            else
                throw new InvalidOperationException( "Hook already set." );
        }

        /// <summary>
        ///  Remove the Windows Win32API WH_GETMESSAGE hook.
        /// </summary>
        public void UnHook()
        {
            if( _hookHandle != IntPtr.Zero )
            {
                // Resetting to Zero makes UnHook repeatable and allows SetHook again.
                Win32API.UnhookWindowsHookEx( _hookHandle );
                _hookHandle = IntPtr.Zero;
            }
        }
        #endregion

        #region protected methods
        private IntPtr GetMessageProc( int code , Win32API.GetMsgProcRemoveOption removeOption , ref Win32API.MSG m)
        {
            bool isHookMessage = false;
            IntPtr result = IntPtr.Zero;
            // A negative code is still shown to the handler, through isHookMessage, but such a
            // message is always passed on below.
            isHookMessage = code < 0 ;
            // true when the message is being removed from the queue, not merely peeked.
            bool remove = ( removeOption & Win32API.GetMsgProcRemoveOption.REMOVE ) == Win32API.GetMsgProcRemoveOption.REMOVE ;
            bool doNotPassWin32APIMessageToNextHook = false;

            GetMessageHookHandler handler = _hookHandler;

            try
            {
                if( handler != null )
                    result = handler( this , isHookMessage , remove , ref m, ref doNotPassWin32APIMessageToNextHook);
            }
            catch( Exception )
            {
                // Exceptions must not escape the hook procedure.
            }

            // The handler's flag is honored only for non-negative codes.
            if( isHookMessage || (doNotPassWin32APIMessageToNextHook==false) )
                return Win32API.CallNextHookEx(_hookHandle, code, removeOption, ref m);
            // This is not a documented behaviour of an intercepted hook

            return result;
        }
		#endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Both the Dispose and finalizer paths only unhook.
        /// </summary>
        private void Dispose( bool disposing )
        {
            this.UnHook();
        }

		#endregion

	}
}
