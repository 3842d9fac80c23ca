using System.Collections;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// The open forms as (productId, formId) pairs, each pair once; ItemProductId and ItemFormId
    /// take an index from 1 to Count.
    /// </summary>
    [Guid("cb612f26-0230-4f80-a092-4bc77aba2596")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class OpenDexFormCollection : IOpenDexFormCollection
    {
        /// <summary>
        /// Each pair is kept as one int: the product id in the high word, the form id in the low word.
        /// </summary>
        private ArrayList _forms = new ArrayList();

        internal OpenDexFormCollection()
        {
        }

        public void Add(short productId, short formId)
        {
            if (!_forms.Contains(Key(productId, formId)))
                _forms.Add(Key(productId, formId));
        }

        public void Remove(short productId, short formId)
        {
            _forms.Remove(Key(productId, formId));
        }

        public int Count
        {
            get { return _forms.Count; }
        }

        public short ItemProductId(int index)
        {
            return (short)((int)_forms[index - 1] >> 16);
        }

        public short ItemFormId(int index)
        {
            return (short)(int)_forms[index - 1];
        }

        private static int Key(short productId, short formId)
        {
            return (productId << 16) | (ushort)formId;
        }
    }
}
