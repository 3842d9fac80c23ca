/*
 * Dual COM interface whose members each accept one value of a fixed type, ranging from object to
 * string, plus one call that takes a short and string pair. Late-bound callers reach members by
 * these DispIds, so renumbering one breaks those callers.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("f65c447c-2650-487f-9f74-e0c408d5c75f")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDataHandler
    {
        [DispId(10)] bool Return();

        [DispId(20)] void ReturnObjectValue(object data);

        [DispId(30)] void ReturnBooleanValue(bool data);

        [DispId(40)] void ReturnTinyIntegerValue(byte data);

        /// <summary>
        /// Integer here takes a 16-bit short and Long takes a 32-bit int, so choose the method by
        /// value width.
        /// </summary>
        [DispId(50)] void ReturnIntegerValue(short data);

        [DispId(60)] void ReturnLongValue(int data);

        [DispId(70)] void ReturnCurrencyValue(decimal data);

        [DispId(80)] void ReturnDateTimeValue(DateTime data);

        [DispId(90)] void ReturnStringValue(string data);

        [DispId(100)] void ReturnIntegerAndStringValue(short shortValue, string stringValue);
    }
}
