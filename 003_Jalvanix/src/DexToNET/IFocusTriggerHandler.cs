/*
 * Dual COM callback that takes a focus trigger tag and initiating product id, both short, and
 * returns bool.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("a8688af2-e568-4d7d-9fd0-99f8d46535b5")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFocusTriggerHandler
    {
        [DispId(10)] bool OnFocusTrigger(short triggerTagId, short initiatingProductId);
    }
}
