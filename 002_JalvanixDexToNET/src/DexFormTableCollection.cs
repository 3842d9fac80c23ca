using System;
using Jalvanix.DexToNET.Handlers;
using System.Collections;

namespace Jalvanix.DexToNET {
    /// <summary>
    /// Enumerates all objects contained within a <see cref="DexForm"/> object.
    /// </summary>
    public sealed class DexFormTableCollection : IEnumerable {
        private DexForm _form;
        /// <summary>
        /// Null until first use, then filled once and never refreshed.
        /// </summary>
        private DexFormTable[] _enumeratedTables;
        /// <summary>
        /// Filled alongside the array, so it is empty until EnumeratedTables has run.
        /// </summary>
        private Hashtable _tablesByName = new Hashtable();

        internal DexFormTableCollection(DexForm form) {
            _form = form;
        }

        /// <summary>
        /// Gets the form this collection is associated with.
        /// </summary>
        public DexForm Form {
            get {
                return _form;
            }
        }

        /// <summary>
        /// Provides the ability to reference a table associted with a form based on the table name.
        /// </summary>
        public DexFormTable this[string tableName] {
            get {
                // make suer collection is populated
                #pragma warning disable 168
                DexFormTable[] throwAway = EnumeratedTables;
                // The read of EnumeratedTables just above fills this table. A missing name becomes
                // ArgumentOutOfRangeException, and a null name makes Hashtable throw
                // ArgumentNullException.
                DexFormTable resultTable = (DexFormTable)_tablesByName[tableName];
                if (resultTable == null) {
                    throw new ArgumentOutOfRangeException("tableName", tableName, "Table not found in form.");
                }
                return resultTable;
            }
        }

        /// <summary>
        /// Provides the ability to reference a table associated with a form based on the table index.
        /// </summary>
        public DexFormTable this[int index] {
            get {
                // Zero-based; an out-of-range index throws IndexOutOfRangeException.
                return EnumeratedTables[index];
            }
        }

        /// <summary>
        /// Gets the number of tables associated with a file.
        /// </summary>
        public int Count {
            get {
                return this.EnumeratedTables.Length;
            }
        }

        internal DexFormTable[] EnumeratedTables {
            get {
                if (_enumeratedTables == null) {
                    // DICT: system SYS_OLFD_SET_DICT, <productid>
                    // DICT: system 5124, <form::resource_id>, 0, '(L) lstData2' of window 'D2N_DexToNET' of form 'D2N_DexToNET', '(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET'
                    //   extract all table names from '(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET' starting at 1
                    DexApplication dexApp;
                    DexProduct dexProduct;
                    #pragma warning disable 168
                    StringArrayDataHandler strDatHnd;

                        dexProduct = _form.Product;
                dexApp = dexProduct.Application;
                    strDatHnd = new StringArrayDataHandler();
                    // The script returns the item count, then one name per list item, in list
                    // order.
                    using (DexScript script = dexApp.CreateScript(strDatHnd)) {
                        script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
                        script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
                        script.Append("system SYS_OLFD_SET_DICT, " + dexProduct.IdString + ";\r\n");
                        script.Append("system 5124, ");
                        script.Append(_form.ResourceId);
                        script.Append(", 0, '(L) lstData2' of window 'D2N_DexToNET' of form 'D2N_DexToNET', '(L) lstData' of window 'D2N_DexToNET' of form 'D2N_DexToNET';\r\n");
                        script.Append("lCount = countitems('(L) lstData' of window D2N_DexToNET of form D2N_DexToNET);\r\n");
                        script.AddIntegerReturnStatement("lCount");
                        script.Append("for lIndex = 1 to lCount do\r\n");
                        script.AddStringReturnStatement("itemname('(L) lstData' of window D2N_DexToNET of form D2N_DexToNET, lIndex)");
                        script.Append("end for;\r\n");
                        // The script fills list fields on a shared form, so the lock keeps other
                        // enumerations from overwriting them between the fill and the reads.
                        using (dexApp.Lock()) {
                            script.Execute(dexApp.DexToNETProduct);
                        }
                    }

                    // process results
                    string[] results = strDatHnd.Array;
                    _enumeratedTables = new DexFormTable[results.Length];
                    for (int i = 0; i < results.Length; i++) {
                        // Each name is resolved through the product's table collection.
                        DexFormTable table = new DexFormTable(this._form, dexProduct.Tables[results[i]]);
                        _enumeratedTables[i] = table;
                        // A duplicate table name makes Hashtable.Add throw ArgumentException.
                        _tablesByName.Add(table.Name, table);
                    }
                }
                return _enumeratedTables;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return EnumeratedTables.GetEnumerator();
        }
    }
}
