/*
 * Dual COM callback pair that receives a native window handle on window creation and destruction,
 * at DispIds 10 and 30.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("7b161e86-3121-4afe-9f22-12f5346ad67d")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWindowsHookTriggerHandler
    {
        [DispId(10)] void OnWindowCreateTrigger(IntPtr windowHandle);

        [DispId(30)] void OnWindowDestroyTrigger(IntPtr windowHandle);
    }
}
