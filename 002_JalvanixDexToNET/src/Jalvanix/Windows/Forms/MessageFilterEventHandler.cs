using System;
using System.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
	/// <summary>
	/// Represents a method that will handle messages posted to a thread's message queue
	/// by the GetMessage() Windows API function.
	/// </summary>
	///<remarks>
	///<param name="hook">The NativeWindowsGetMessageHook that has been pending before the
	///message being handled is removed from the queue</param>
	///<param name="mustCallNextHook">A value specifying whether the CallNextHookEx() API
	///must be called or skipped</param>
	///<param name="messageRemovedFromQueue">A value specifying whether the message being
	///handled is being removed or left in the queue</param>
	///<param name="message">The message being handled</param>
	///<param name="messageHandled">A value specifying whether the hook has handled
	///the message</param>
	///<returns>The value that must be returned to GetMessage() if the message was
	///handled by the hook</returns>
	///</remarks>
	internal delegate IntPtr GetMessageHookHandler( NativeWindowsGetMessageHook hook,
		bool mustCallNextHook, bool messageRemovedFromQueue, ref Win32API.MSG message,
		ref bool messageHandled );
}
