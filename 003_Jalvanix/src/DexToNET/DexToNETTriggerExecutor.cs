/*
 * Runs add-in trigger handlers for the DexToNETInstance given at construction. Each tagged Execute
 * method looks up the handler for a tag, casts it with "as" to its trigger kind's interface, and
 * calls it only when the cast succeeds. A missing handler or one of another kind answers false
 * without any call. Command triggers use GetCommandTriggerHandler instead of GetTriggerHandler.
 * Shutdown and help triggers take no tag: each handler the instance returns is called in turn, and
 * nothing is returned.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Calls the handler registered for a tag and returns its answer; a tag without a handler of
    /// the matching kind answers false.
    /// </summary>
    [Guid("412b269c-9635-4a11-aa20-3ffcb40fcc55")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETTriggerExecutor : IDexToNETTriggerExecutor
    {
        /// <summary>
        /// Set only by the constructor; every lookup reads it.
        /// </summary>
        private DexToNETInstance _instance;

        internal DexToNETTriggerExecutor(DexToNETInstance instance)
        {
            _instance = instance;
        }

        public bool ExecuteFocusTrigger(short triggerTagId, short initiatingProductId)
        {
            IFocusTriggerHandler handler = _instance.GetTriggerHandler(triggerTagId) as IFocusTriggerHandler;
            // The && stops a null handler from being called and passes its answer through
            // unchanged.
            return handler != null && handler.OnFocusTrigger(triggerTagId, initiatingProductId);
        }

        public bool ExecuteMethodTrigger(short triggerTagId, short initiatingProductId)
        {
            IMethodTriggerHandler handler = _instance.GetTriggerHandler(triggerTagId) as IMethodTriggerHandler;
            return handler != null && handler.OnMethodTrigger(triggerTagId, initiatingProductId);
        }

        public bool ExecuteDatabaseTrigger(short triggerTagId, short initiatingProductId, short tableBufferIndex, short tableOperation)
        {
            IDatabaseTriggerHandler handler = _instance.GetTriggerHandler(triggerTagId) as IDatabaseTriggerHandler;
            return handler != null && handler.OnDatabaseTrigger(triggerTagId, initiatingProductId, tableBufferIndex, tableOperation);
        }

        public bool ExecuteFormMenuTrigger(short triggerTagId)
        {
            IFormMenuTriggerHandler handler = _instance.GetTriggerHandler(triggerTagId) as IFormMenuTriggerHandler;
            return handler != null && handler.OnFormMenuTrigger(triggerTagId);
        }

        public bool ExecuteCommandTrigger(short commandTagId)
        {
            // Command tags go through their own lookup method, not GetTriggerHandler.
            ICommandTriggerHandler handler = _instance.GetCommandTriggerHandler(commandTagId) as ICommandTriggerHandler;
            return handler != null && handler.OnCommandTrigger(commandTagId);
        }

        public void ExecuteShutdownTrigger()
        {
            // foreach casts each returned item to IShutdownTriggerHandler, and the handlers'
            // results are not collected.
            foreach (IShutdownTriggerHandler handler in _instance.GetShutdownTriggerHandlers())
                handler.OnShutdownTrigger();
        }

        public void ExecuteHelpTrigger(short helpType, short formResourceId, short windowResourceId)
        {
            foreach (IHelpTriggerHandler handler in _instance.GetHelpTriggerHandlers())
                handler.OnHelpTrigger(helpType, formResourceId, windowResourceId);
        }
    }
}
