/*
 * Dual COM callback that takes only a 16-bit trigger tag and returns bool, where Int16 and short
 * are the same type.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("bcdaa2cb-2583-46ab-b5e2-0167b61d7173")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFormMenuTriggerHandler
    {
        [DispId(10)]
        bool OnFormMenuTrigger(Int16 triggerTagId);
    }
}
