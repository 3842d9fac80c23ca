/*
 * Intercepts messages sent to an existing native window and offers each one to a caller-supplied
 * MessageEventHandler before default processing. Subclass attaches a private NativeWindow-derived
 * helper to the handle, and UnSubclass detaches it. The helper's WndProc asks the owner's
 * ProcessMessage whether the handler marked the message processed, and forwards it to
 * NativeWindow's default handling only when it did not. A handler that takes a message can still
 * run the original processing through DefaultMessageProcessing. Both Dispose and the finalizer end
 * in UnSubclass.
 */
using System;
using System.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
    #region SubclassedNativeWindow
    /// <summary>
    /// A NativeWindowSubclasser providing message overriding/intercepting mechanism.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix" )]
    internal class NativeWindowSubclasser : IDisposable , IWin32Window
    {
        #region Private fields
        private NativeWindowSubclasserHelper _helper;
        private IntPtr _windowHandle = IntPtr.Zero;
        /// <summary>
        /// Records whether the helper currently holds the handle, so ReleaseHandle is called only
        /// once per AssignHandle.
        /// </summary>
        private bool _subclassed = false;
        private MessageEventHandler _messageEventHandler ;
        #endregion

        #region Constructor & destructor
        public NativeWindowSubclasser( IntPtr windowHandle )
        {
            // Only a zero handle is rejected here. Whether the window exists is not checked until
            // the handle is assigned.
            if( windowHandle == IntPtr.Zero )
                throw new ArgumentNullException( "windowHandle" );

            _windowHandle = windowHandle;

            _helper = new NativeWindowSubclasserHelper( this );
        }

        ~NativeWindowSubclasser()
        {
            dispose( false );
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The handle to the native window being subclassed.
        /// </summary>
        public IntPtr  Handle
        {
            // Comes from the helper, so it is zero until Subclass assigns the handle and zero
            // again after UnSubclass, while _windowHandle keeps the target throughout.
            get { return _helper.Handle ; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Assign handle to Win32API system and start subclassing with provided
        /// messge handler.
        /// </summary>
        /// <param name="messageHandler">
        /// A MessageEventHandler to process OnMessage.
        /// </param>
        public void Subclass( MessageEventHandler messageHandler )
        {
            // Running UnSubclass first lets Subclass be called again with a new handler without
            // assigning the handle twice. Because it runs before the null check, a null handler
            // also ends any existing subclassing before the exception is thrown.
            UnSubclass();

            if( messageHandler == null )
                throw new ArgumentNullException( "messageHandler" );

            _messageEventHandler = messageHandler;

            _helper.AssignHandle( _windowHandle );

            _subclassed = true;
        }

        /// <summary>
        /// Stop subclassing and release handle.
        /// </summary>
        public void UnSubclass()
        {
            // The handler is cleared before the handle is released, so a message arriving in
            // between goes straight to default processing.
            _messageEventHandler = null;
            if( _subclassed )
            {
                _helper.ReleaseHandle();
                _subclassed = false;
            }
        }

        /// <summary>
        /// Pass message as if subclassing did not take place.
        /// </summary>
        /// <param name="m"></param>
        public void DefaultMessageProcessing( ref Message m )
        {
            _helper.DefaultMessageProcessing( ref m );
        }

        private bool ProcessMessage( ref Message msg )
        {
            if( _messageEventHandler != null )
            {
                // Starts as false, so a handler that does not set the flag lets the message reach
                // default processing.
                bool messageProcessed = false;

                _messageEventHandler( this , ref msg , ref messageProcessed );

                return messageProcessed ;
            }
            return false ;
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Release resources.
        /// </summary>
        public void Dispose()
        {
            dispose( true );
            GC.SuppressFinalize( this );
        }

        private void dispose( bool disposing )
        {
            // Explicit disposal and finalization follow the same path and only end subclassing.
            UnSubclass();
        }
        #endregion

        #region Private class NativeWindowSubclasserHelper
        /// <summary>
        /// Inherit NativeWindow for handling native window messages.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Usage" , "CA1813:AvoidUnsealedAttributes" )]
        private class NativeWindowSubclasserHelper : NativeWindow
        {
            #region Private fields
            private NativeWindowSubclasser _owner;
            #endregion

            #region Constructor and destructor

            internal NativeWindowSubclasserHelper( NativeWindowSubclasser owner )
            {
                if( owner == null )
                    throw new ArgumentNullException( "owner" );

                _owner = owner;
            }

            #endregion

            internal void DefaultMessageProcessing( ref Message m )
            {
                // Calling base.WndProc bypasses the overridden WndProc, so the owner's handler is
                // not entered again for the same message.
                base.WndProc( ref m );
            }

            protected override void WndProc( ref Message m )
            {
                // A true result from ProcessMessage consumes the message, and the window's own
                // procedure never sees it.
                if( _owner.ProcessMessage( ref m ) == false )
                    base.WndProc( ref m ) ;
            }
        }
        #endregion
    }
    #endregion
}
