/*
 * IDispatch-only COM interface for identity, path, product-name and script calls. The script calls
 * share DispIds 100 and 110 with IDexToNETInstance, but the rest differ, for example
 * GetRuntimePath is 30 here and 40 there.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("cc5bdcfa-7b83-4278-83ba-758813e2ac3a")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDexterityInstance
    {
        [DispId(10)] string GetDexToNETInstanceName();

        [DispId(20)] short GetDexToNETProductId();

        [DispId(30)] string GetRuntimePath();

        [DispId(40)] string GetProductName(short productId);

        [DispId(100)] string ExecuteSanscript(short productId, string script);

        [DispId(110)] string ExecuteSanscriptEx(short productId, string script, object data);
    }
}
