/*
 * Delegate for a CBT hook callback that receives the hook object, operation and raw wParam and
 * lParam.
 */
namespace Jalvanix.Windows.Forms
{
    internal delegate nint CBTHookHandler(
        NativeWindowsCBTHook hook,
        Win32API.CBTHookOperation operation,
        nint wParam,
        nint lParam
        );
}
