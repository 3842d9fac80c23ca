/*
 * Dual COM interface whose Load takes an instance provider and an application path, alongside two
 * parameterless calls, NotifyStartupComplete and Unload.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("bc23424d-0443-40d5-83db-b644f7a09be0")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETLoader
    {
        [DispId(10)] void Load(IDexToNETInstanceProvider instanceProvider, string appPath);

        [DispId(20)] void NotifyStartupComplete();

        [DispId(30)] void Unload();
    }
}
