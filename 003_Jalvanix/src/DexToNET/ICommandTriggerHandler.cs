/*
 * Dual COM callback interface that receives a 16-bit command tag id and returns a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("63950fc7-ffb5-4b7f-a3fd-6e555763013a")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICommandTriggerHandler
    {
        [DispId(10)] bool OnCommandTrigger(Int16 commandTagId);
    }
}
