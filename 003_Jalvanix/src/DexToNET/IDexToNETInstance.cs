/*
 * Dual COM interface for one hosted instance that covers identity and paths, script execution,
 * trigger handler registration, data handlers, named index ranges and the open-form collection.
 * Handlers for tag-based triggers are registered and removed by a short tag id, so removal needs
 * only that id. Shutdown, window-hook and help handlers carry no key and are removed by passing
 * the handler object itself. Late binding depends on these DispIds, so they must stay stable.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("511ef2f8-95ae-4e02-bfee-7324fc7c6bbd")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETInstance
    {
        [DispId(10)] Guid GetInstanceId();

        [DispId(20)] string GetInstanceName();

        [DispId(30)] short GetProductId();

        [DispId(40)] string GetRuntimePath();

        [DispId(50)] string GetProductName(short productId);

        [DispId(60)] int GetProcessId();

        [DispId(65)] int GetPrimaryThreadId();

        [DispId(100)] string ExecuteSanscript(short productId, string script);

        /// <summary>
        /// This differs from ExecuteSanscript only by an extra object data argument.
        /// </summary>
        [DispId(110)] string ExecuteSanscriptEx(short productId, string script, object data);

        [DispId(200)] void QueueDelegateExecution(IDelegateInvoker delegateInvoker);

        /// <summary>
        /// Trigger handlers are typed as object, so the COM signature does not restrict which
        /// handler interface the argument implements.
        /// </summary>
        [DispId(210)] void AddTriggerHandler(short triggerTagId, object triggerHandler);

        [DispId(220)] void RemoveTriggerHandler(short triggerTagId);

        [DispId(230)] void AddCommandTriggerHandler(short commandTagId, object triggerHandler);

        [DispId(240)] void RemoveCommandTriggerHandler(short commandTagId);

        [DispId(250)] void AddShutdownTriggerHandler(object triggerHandler);

        [DispId(260)] void RemoveShutdownTriggerHandler(object triggerHandler);

        [DispId(265)] void AddWindowsHookTriggerHandler(object triggerHandler);

        [DispId(266)] void RemoveWindowsHookTriggerHandler(object triggerHandler);

        [DispId(267)] void AddHelpTriggerHandler(object triggerHandler);

        [DispId(268)] void RemoveHelpTriggerHandler(object triggerHandler);

        /// <summary>
        /// The returned short is what RemoveDataHandler takes back and what IDexToNETDataReturner
        /// methods receive as dataHandlerIndex.
        /// </summary>
        [DispId(270)] short AddDataHandler(IDataHandler dataHandler);

        [DispId(280)] void RemoveDataHandler(short dataHandlerIndex);
        
        /// <summary>
        /// These have the same signatures as IDexToNETIndexManager but sit under DispIds 290, 300
        /// and 310 instead of 10, 20 and 30, so late binding by id differs between the two
        /// interfaces.
        /// </summary>
        [DispId(290)]
        void CreateManagedIndex(string indexName, short minimumIndex, short maximumIndex);

        [DispId(300)]
        short AcquireIndex(string indexName);

        [DispId(310)]
        void ReleaseIndex(string indexName, short index);

        [DispId(320)] IOpenDexFormCollection GetOpenDexFormCollection();
    }
}
