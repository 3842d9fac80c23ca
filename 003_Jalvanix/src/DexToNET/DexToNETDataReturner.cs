/*
 * Routes values the runtime returns for a request to the IDataHandler registered on the shared
 * DexToNETInstance under a short index, with one forwarding method per value type. Each call looks
 * the handler up again through GetDataHandler, so an index that was never added, or was removed,
 * throws ArgumentException before any handler code runs. If a removed index is reused, values sent
 * to it reach the new handler.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Hands each returned value to the data handler registered under the index; dates and times
    /// both go to ReturnDateTimeValue.
    /// </summary>
    [Guid("5a7589fd-104e-45d1-859c-19ff06af2b19")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETDataReturner : IDexToNETDataReturner
    {
        /// <summary>
        /// Shared with the manager's other services; the data handler table lives on the instance,
        /// not here.
        /// </summary>
        private DexToNETInstance _instance;

        internal DexToNETDataReturner(DexToNETInstance instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// The handler's own bool is passed back unchanged; nothing here adds meaning to true or
        /// false.
        /// </summary>
        public bool Return(short dataHandlerIndex)
        {
            return _instance.GetDataHandler(dataHandlerIndex).Return();
        }

        public void ReturnObjectValue(short dataHandlerIndex, object data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnObjectValue(data);
        }

        public void ReturnBooleanValue(short dataHandlerIndex, bool data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnBooleanValue(data);
        }

        /// <summary>
        /// Widths follow the parameter types: TinyInteger takes a byte, Integer a 16-bit short and
        /// Long a 32-bit int.
        /// </summary>
        public void ReturnTinyIntegerValue(short dataHandlerIndex, byte data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnTinyIntegerValue(data);
        }

        public void ReturnIntegerValue(short dataHandlerIndex, short data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnIntegerValue(data);
        }

        public void ReturnLongValue(short dataHandlerIndex, int data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnLongValue(data);
        }

        public void ReturnCurrencyValue(short dataHandlerIndex, decimal data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnCurrencyValue(data);
        }

        public void ReturnDateValue(short dataHandlerIndex, DateTime data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnDateTimeValue(data);
        }

        public void ReturnTimeValue(short dataHandlerIndex, DateTime data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnDateTimeValue(data);
        }

        public void ReturnStringValue(short dataHandlerIndex, string data)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnStringValue(data);
        }

        public void ReturnIntegerAndStringValue(short dataHandlerIndex, short shortValue, string stringValue)
        {
            _instance.GetDataHandler(dataHandlerIndex).ReturnIntegerAndStringValue(shortValue, stringValue);
        }
    }
}
