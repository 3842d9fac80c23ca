/*
 * Dual COM interface that accepts an IDexterityInstance through SetInstance. It hands out the
 * provider, loader, trigger executor, data returner, index manager and open-form collection
 * interfaces. DisplayException receives a .NET Exception across COM, and Dispose sits at DispId
 * 1000.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("c4e46259-f06d-4167-a41a-20c9cabf3fe0")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETManager
    {
        [DispId(10)] void SetInstance(IDexterityInstance instance);

        [DispId(20)] void DisplayException(Exception err);

        [DispId(50)] IDexToNETInstanceProvider GetInstanceProvider();

        [DispId(100)] IDexToNETLoader GetApplicationLoader();

        [DispId(200)] IDexToNETTriggerExecutor GetTriggerExecutor();

        [DispId(300)] IDexToNETDataReturner GetDataReturner();
        
        [DispId(400)] IDexToNETIndexManager GetIndexManager();

        [DispId(500)] IOpenDexFormCollection GetOpenDexFormCollection();

        [DispId(1000)] void Dispose();
    }
}
