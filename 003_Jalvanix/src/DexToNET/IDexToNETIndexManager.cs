/*
 * Dual COM interface that creates a named range from a minimum and maximum short, returns a short
 * for a name and takes a name and short back. IDexToNETInstance declares the same three
 * signatures.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("e88528e9-2d85-43cd-a63c-2057d3e0cf4c")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDexToNETIndexManager
    {
        [DispId(10)]
        void CreateManagedIndex(string indexName, short minimumIndex, short maximumIndex);

        [DispId(20)]
        short AcquireIndex(string indexName);

        [DispId(30)]
        void ReleaseIndex(string indexName, short index);
    }
}
