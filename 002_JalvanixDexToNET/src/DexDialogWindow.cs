/*
 * Declares a callback that receives a native window handle as an IntPtr.
 */
using System;

using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET
{
    internal delegate void NativeWindowEventHander( IntPtr windowHandle );
}
