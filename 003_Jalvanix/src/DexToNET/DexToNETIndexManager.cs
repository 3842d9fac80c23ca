using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Named pools of numbers; AcquireIndex hands out the lowest free number of a pool and
    /// ReleaseIndex takes it back.
    /// </summary>
    [Guid("c6ff64af-261a-4398-8230-b265af4d117d")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DexToNETIndexManager : IDexToNETIndexManager
    {
        /// <summary>
        /// Pool name to the pool's minimum index (short) and its in-use flags (BitArray).
        /// </summary>
        private Hashtable _minimums = new Hashtable();
        private Hashtable _inUse = new Hashtable();

        internal DexToNETIndexManager()
        {
        }

        /// <summary>
        /// A pool that already exists keeps its range and the numbers taken from it.
        /// </summary>
        public void CreateManagedIndex(string indexName, short minimumIndex, short maximumIndex)
        {
            lock (_inUse)
            {
                if (!_inUse.ContainsKey(indexName))
                {
                    _minimums[indexName] = minimumIndex;
                    _inUse[indexName] = new BitArray(maximumIndex - minimumIndex + 1);
                }
            }
        }

        public short AcquireIndex(string indexName)
        {
            lock (_inUse)
            {
                BitArray inUse = GetPool(indexName);
                for (int i = 0; i < inUse.Count; i++)
                {
                    if (!inUse[i])
                    {
                        inUse[i] = true;
                        return (short)((short)_minimums[indexName] + i);
                    }
                }
            }
            throw new InvalidOperationException("No free index is left in the managed index '" + indexName + "'.");
        }

        public void ReleaseIndex(string indexName, short index)
        {
            lock (_inUse)
            {
                BitArray inUse = GetPool(indexName);
                int offset = index - (short)_minimums[indexName];
                if (offset >= 0 && offset < inUse.Count)
                    inUse[offset] = false;
            }
        }

        private BitArray GetPool(string indexName)
        {
            BitArray inUse = (BitArray)_inUse[indexName];
            if (inUse == null)
                throw new ArgumentException("There is no managed index named '" + indexName + "'.", "indexName");
            return inUse;
        }
    }
}
