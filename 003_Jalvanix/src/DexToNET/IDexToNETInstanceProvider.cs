/*
 * IDispatch-only COM interface, so callers bind late through DispId 100 to get an
 * IDexToNETInstance for a string id.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("739837b2-f998-4576-8447-3941e6612557")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDexToNETInstanceProvider
    {
        [DispId(100)]
        IDexToNETInstance GetInstance(string id);
    }
}
