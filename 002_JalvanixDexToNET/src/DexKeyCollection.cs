using System;
using Jalvanix.DexToNET.Handlers;
using System.Collections;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// Enumerates all objects contained within a <see cref="DexTable"/> object.
    /// </summary>
    public sealed class DexKeyCollection : IEnumerable {
        private DexTable _table;
        /// <summary>
        /// Null until first use, then filled once and never refreshed.
        /// </summary>
        private DexKey[] enumeratedKeys;
        private Hashtable keysByName = new Hashtable();

        internal DexKeyCollection(DexTable table) {
            _table = table;
        }

        /// <summary>
        /// Gets the table this collection is associated with.
        /// </summary>
        public DexTable Table {
            get {
                return _table;
            }
        }

        /// <summary>
        /// Provides the ability to reference a key associted with the table based on the key name.
        /// </summary>
        public DexKey this[string keyName] {
            get {
                // make suer collection is populated
                #pragma warning disable 168
                DexKey[] throwAway = EnumeratedKeys;
                // The read of EnumeratedKeys just above fills this lookup. A missing name becomes
                // ArgumentOutOfRangeException.
                DexKey resultKey = (DexKey)keysByName[keyName];
                if (resultKey == null) {
                    throw new ArgumentOutOfRangeException("keyName", keyName, "Table key not found.");
                }
                return resultKey;
            }
        }

        /// <summary>
        /// Provides the ability to reference a key associated with the table based on the key number.
        /// </summary>
        public DexKey this[short keyNumber] {
            get {
                // Key numbers are 1-based: key 1 is index 0. Number 0 or less throws
                // IndexOutOfRangeException.
                return EnumeratedKeys[keyNumber - 1];
            }
        }

        /// <summary>
        /// Gets the number of keys associated with the table.
        /// </summary>
        public int Count {
            get {
                return this.EnumeratedKeys.Length;
            }
        }

        internal DexKey[] EnumeratedKeys {
            get {
                if (enumeratedKeys == null) {
                    // Design Center: OLFD_set_dict <productid>
                    // DICT: system SYS_OLFD_SET_DICT, <productid>
                    // Design Center: OLFD_read_filedef <resourceid>
                    // DICT: system SYS_OLFD_READ_FILEDEF, <resourceid>, lCount, lRecordSize, '(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET'
                    // Design Center: OLFD_release_file
                    // DICT: system SYS_OLFD_RELEASE_FILE
                    // DICT:	extract all key names from '(L) lstData' starting at 1
                    DexApplication dexApp;
                    DexProduct dexProduct = _table.Product;
                        dexApp = dexProduct.Application;
                    #pragma warning disable 168
                    StringArrayDataHandler strDatHnd;
                    DexKey key;


                    strDatHnd = new StringArrayDataHandler();
                    using (DexScript script = dexApp.CreateScript(strDatHnd)) {
                        script.Locals.Add("lBoolResult", DexPrimitiveDataType.Boolean);
                        script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
                        script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
                        script.Locals.Add("lRecordSize", DexPrimitiveDataType.Integer);
                        script.Append("system SYS_OLFD_SET_DICT, ");
                        script.Append(dexProduct.IdString);
                        script.Append(";\r\n");
                        script.Append("system SYS_OLFD_READ_FILEDEF, ");
                        script.Append(_table.ResourceId);
                        // The file definition is released right after the read, because the key
                        // names are already in the list.
                        script.Append(", lCount, lRecordSize, '(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET';\r\nsystem SYS_OLFD_RELEASE_FILE;\r\n");
                        script.Append("lCount = countitems('(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET');\r\n");
                        script.AddIntegerReturnStatement("lCount");
                        script.Append("for lIndex = 1 to lCount do\r\n");
                        script.AddStringReturnStatement("itemname('(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET', lIndex)");
                        script.Append("end for;\r\n");
                        // The script writes the shared list on the library's own form, so the lock
                        // keeps other enumerations out until the names are read back.
                        using (dexApp.Lock()) {
                            script.Execute(dexApp.DexToNETProductId);
                        }
                    }

                    // process results
                    string[] results = strDatHnd.Array;
                    enumeratedKeys = new DexKey[results.Length];
                    for (int i = 0; i < results.Length; i++) {
                        // Numbers follow list position, so the third name becomes key 3, which
                        // matches the number indexer.
                        key = new DexKey(_table, results[i], (short)(i + 1));
                        // A duplicate key name makes Hashtable.Add throw ArgumentException.
                        keysByName.Add(key.Name, key);
                        enumeratedKeys[i] = key;
                    }
                }
                return enumeratedKeys;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return EnumeratedKeys.GetEnumerator();
        }
    }
}
