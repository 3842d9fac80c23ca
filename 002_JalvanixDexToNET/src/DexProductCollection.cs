/*
 * Lists the products known to the application by running a script that counts them, walks them by
 * index and returns a row for each id except DexToNET's own. Results are cached in an array on
 * first use, and a Hashtable keyed by product id is shared with the id indexer so each id maps to
 * one DexProduct. The id indexer creates products on demand without running the script.
 */
using System;
using System.Collections;

using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// A collection of DexProducts.
	/// </summary>
	public sealed class DexProductCollection : IEnumerable
	{
        private DexApplication _dexApp;
        private DexProduct[] _enumeratedProducts;
        /// <summary>
        /// Keys are boxed short ids, so lookups must also use short keys; a boxed int with the same
        /// number does not match.
        /// </summary>
        private Hashtable _productsById = new Hashtable();

        internal DexProductCollection(DexApplication dexApp)
        {
            _dexApp = dexApp;
        }

        /// <summary>
        /// Gets the DexProduct with the specified resource id.
        /// </summary>
        public DexProduct this[short productId]
        {
            get 
            {
                // A missing id gives null from the Hashtable, so a new DexProduct is created and
                // cached without checking that the product exists.
                DexProduct product = (DexProduct)_productsById[productId];
                if (product == null)
                {
                    product = new DexProduct(_dexApp, productId);
                    _productsById.Add(productId, product);
                }
                return product;
            }
        }

        /// <summary>
        /// The number of products in the collection.
        /// </summary>
        public int Count
        {
            get { return this.EnumeratedProducts.Length; }
        }

        /// <summary>
        /// Gets the DexApplication from which this collection was obtained.
        /// </summary>
        public DexApplication Application
        {
            get { return _dexApp; }
        }

        internal DexProduct[] EnumeratedProducts
        {
            get
            {
                // The script runs once; products added to the application later are not picked up
                // by this collection.
                if (_enumeratedProducts == null)
                {
                    object[][] dataRows;
                    MultiDimensionalArrayDataHandler dataHandler = new MultiDimensionalArrayDataHandler(2);
                    using (DexScript script = _dexApp.CreateScript(dataHandler))
                    {
                        script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
                        script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
                        script.Append("lCount = Launch_CountProds();\r\n");
                        // The return statement is emitted before the loop, ahead of the
                        // per-product rows.
                        script.AddIntegerReturnStatement("lCount - 1");
                        script.Append("for lIndex = 1 to lCount do\r\n");
                        script.Append("lProductId = Launch_GetProdID(lIndex);\r\n");
                        // The product whose id equals DexToNETProductId is skipped, so it never
                        // appears in the list or in Count.
                        script.Append("if lProductId <> " + Convert.ToString(_dexApp.DexToNETProductId) + " then\r\n");
                        DexProduct.AppendCommonDataReturnLogic(script);
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        // The script is executed against product id 0 rather than a product
                        // object.
                        script.Execute((short)0);
                    }
                    dataRows = dataHandler.DataRows;

                    // Column 0 of each row holds the product id; an id already cached reuses that
                    // DexProduct instead of creating a duplicate.
                    _enumeratedProducts = new DexProduct[dataRows.Length];
                    for (int i = 0; i < dataRows.Length; i++)
                    {
                        DexProduct product;
                        if (_productsById.ContainsKey((short)dataRows[i][0]))
                        {
                            product = (DexProduct)_productsById[(short)dataRows[i][0]];
                        }
                        else
                        {
                            product = new DexProduct(_dexApp, dataRows[i]);
                            _productsById.Add(product.Id, product);
                        }
                        _enumeratedProducts[i] = product;
                    }
                }
                return _enumeratedProducts;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.EnumeratedProducts.GetEnumerator();
        }
    }
}
