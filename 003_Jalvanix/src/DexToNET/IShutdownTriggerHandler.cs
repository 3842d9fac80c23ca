/*
 * Dual COM callback interface whose only member takes no arguments and returns nothing.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("bc016b12-78cc-4a38-89ba-f6143fc81696")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IShutdownTriggerHandler
    {
        [DispId(10)] void OnShutdownTrigger();
    }
}
