/*
 * Dual COM interface with one execute method per trigger kind, whose parameters mirror the
 * matching handler callback. For example, the database trigger takes tag, initiating product,
 * buffer index and operation, just like IDatabaseTriggerHandler. Shutdown and help return nothing,
 * like their handlers, and all the others return bool.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("e0ebe1ee-ce62-4098-93e4-e2781b555735")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETTriggerExecutor
    {
        [DispId(10)] bool ExecuteFocusTrigger(short triggerTagId, short initiatingProductId);

        [DispId(20)] bool ExecuteMethodTrigger(short triggerTagId, short initiatingProductId);

        [DispId(30)] bool ExecuteDatabaseTrigger(short triggerTagId, short initiatingProductId, short tableBufferIndex, short tableOperation);

        [DispId(40)] bool ExecuteFormMenuTrigger(short triggerTagId);

        [DispId(45)] bool ExecuteCommandTrigger(short commandTagId);

        [DispId(50)] void ExecuteShutdownTrigger();

        [DispId(60)] void ExecuteHelpTrigger(short helpType, short formResourceId, short windowResourceId);
    }
}
