/*
 * Dual COM callback that takes a method trigger tag and initiating product id, both short, and
 * returns bool.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("612f5d79-c688-4ac4-b947-1bb40bf75475")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMethodTriggerHandler
    {
        [DispId(10)] bool OnMethodTrigger(short triggerTagId, short initiatingProductId);
    }
}
