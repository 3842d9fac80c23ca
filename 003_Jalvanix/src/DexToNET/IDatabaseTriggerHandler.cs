/*
 * Dual COM callback that takes a trigger tag, initiating product, table buffer index and table
 * operation, all 16-bit, and returns bool.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("a66b5f70-8f25-477b-a510-18ed274f1434")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatabaseTriggerHandler
    {
        [DispId(10)] bool OnDatabaseTrigger(short triggerTagId, short initiatingProductId, short tableBufferIndex, short tableOperation);
    }
}
