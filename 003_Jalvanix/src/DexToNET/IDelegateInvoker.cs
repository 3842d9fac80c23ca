/*
 * Dual COM interface with one parameterless Invoke, and IDexToNETInstance.QueueDelegateExecution
 * takes objects of this type.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("fc74d3b6-5e19-43c2-a7ac-e8826ec7e4ea")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDelegateInvoker
    {
        [DispId(10)]
        void Invoke();
    }
}
