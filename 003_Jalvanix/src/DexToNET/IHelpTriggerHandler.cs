/*
 * Dual COM callback with no result that receives a help type plus form and window resource ids,
 * all 16-bit.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("b8dc53fc-07e8-4612-86a7-3504a1c4b83e")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IHelpTriggerHandler
    {
        [DispId(10)] void OnHelpTrigger(Int16 helpType, Int16 formResourceId, Int16 windowResourceId);
    }
}
