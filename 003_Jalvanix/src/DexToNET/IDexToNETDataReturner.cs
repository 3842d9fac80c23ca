/*
 * Dual COM interface that mirrors IDataHandler, except that every member takes a leading short
 * dataHandlerIndex. That is the same type IDexToNETInstance.AddDataHandler returns and
 * RemoveDataHandler accepts. Date and time values go through two separate DateTime calls instead
 * of one.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("3946e7be-69ae-48b0-93f4-b98de4eebf89")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETDataReturner
    {
        [DispId(10)]
        bool Return(short dataHandlerIndex);

        [DispId(20)]
        void ReturnObjectValue(short dataHandlerIndex, object data);

        [DispId(30)]
        void ReturnBooleanValue(short dataHandlerIndex, bool data);

        [DispId(40)]
        void ReturnTinyIntegerValue(short dataHandlerIndex, byte data);

        [DispId(50)]
        void ReturnIntegerValue(short dataHandlerIndex, short data);

        [DispId(60)]
        void ReturnLongValue(short dataHandlerIndex, int data);

        [DispId(70)]
        void ReturnCurrencyValue(short dataHandlerIndex, decimal data);

        /// <summary>
        /// From here on the DispIds no longer match IDataHandler. Date and time take 80 and 90,
        /// which pushes string to 100 and the short and string pair to 110, where IDataHandler uses
        /// 90 and 100.
        /// </summary>
        [DispId(80)]
        void ReturnDateValue(short dataHandlerIndex, DateTime data);

        [DispId(90)]
        void ReturnTimeValue(short dataHandlerIndex, DateTime data);

        [DispId(100)]
        void ReturnStringValue(short dataHandlerIndex, string data);

        [DispId(110)]
        void ReturnIntegerAndStringValue(short dataHandlerIndex, short shortValue, string stringValue);
    }
}
