/*
 * Delegate for a get-message hook callback. The message and handled flag are passed by ref, so the
 * callback can change both.
 */
namespace Jalvanix.Windows.Forms
{
    internal delegate nint GetMessageHookHandler(
        NativeWindowsGetMessageHook hook,
        bool mustCallNextHook,
        bool messageRemovedFromQueue,
        ref Win32API.MSG message,
        ref bool messageHandled
        );
}
