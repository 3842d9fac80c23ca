/*
 * Dual COM collection of product and form id pairs. Add and Remove take a pair, Count gives the
 * size, and ItemProductId and ItemFormId read the two halves of the entry at an int index.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    [Guid("a01b71ee-dd5a-465c-a803-11f87430330a")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IOpenDexFormCollection
    {
        [DispId(10)] void Add(short productId, short formId);

        [DispId(20)] void Remove(short productId, short formId);

        [DispId(30)] int Count { get; }

        [DispId(40)] short ItemProductId(int index);

        [DispId(50)] short ItemFormId(int index);
    }
}
