/*
 * Looks up the Dex composites of one product by name and lists all of them, caching each in a
 * case-sensitive Hashtable. The name indexer and the list both use that cache, so they return the
 * same DexComposite object for a name. For a product whose Id is above 1, a name lookup asks the
 * main product first. A composite is cached here only when the main product lacks it. The full
 * list is built once, on first use of Count, the integer indexer or enumeration, and is not
 * rebuilt.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a collection of dex composites.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed class DexCompositeCollection : IEnumerable
    {
        /// <summary>
        /// The product in which the composites reside.
        /// </summary>
        private DexProduct _product;

        /// <summary>
        /// Caches composites by name as they are accessed.
        /// </summary>
        private Hashtable _compositesByName = new Hashtable();

        /// <summary>
        /// Caches the composites as they are enumerated.
        /// </summary>
        private DexComposite[] _enumeratedComposites;

        /// <summary>
        /// Constructs a DexCompositeCollection instance.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        internal DexCompositeCollection(DexProduct product)
        {
            _product = product;
        }

        #region Properties

        public DexProduct Product
        {
            get
            {
                return _product;
            }
        }

        public DexComposite this[String compositeName]
        {
            get
            {
                // Hashtable yields null for an absent key, so null means this name has not been
                // found here yet.
                DexComposite composite = (DexComposite) _compositesByName[compositeName];
                if (composite == null)
                {
                    if (_product.Id > 1)
                    {
                        try
                        {
                            // A hit is returned without being cached here, so the main product is
                            // asked again on the next lookup of this name. An
                            // ArgumentOutOfRangeException from that lookup is swallowed, and this
                            // product is searched.
                            return _product.Application.MainProduct.Composites[compositeName];
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                    }
                    // If this product has no such composite, the constructor throws
                    // ArgumentOutOfRangeException to the caller and nothing is cached.
                    composite = new DexComposite(_product, compositeName);
                    _compositesByName.Add(compositeName, composite);
                }
                return composite;
            }
        }

        public DexComposite this[Int32 index]
        {
            get
            {
                // Reads the enumerated list, so the first use runs the full scan.
                return EnumeratedComposites[index];
            }
        }

        public int Count
        {
            get
            {
                return EnumeratedComposites.Length;
            }
        }

        private DexComposite[] EnumeratedComposites
        {
            get
            {
                if (_enumeratedComposites == null)
                {
                    DexApplication application = _product.Application;
                    Object[][] compositeData;
                    
                    DexComposite composite;

                    MultiDimensionalArrayDataHandler compositesData =
                        new MultiDimensionalArrayDataHandler(2);
                    using (DexScript script = application.CreateScript(compositesData))
                    {
                        // Products with Id above 1 are scanned from resource id 22000 to MAXINT -
                        // 1. The main product is scanned from 0 to 21999 in runtime mode,
                        // otherwise from 0 to MAXINT - 1. The integer returned first also differs
                        // per case.
                        if (_product.Id > 1)
                        {
                            script.AddIntegerReturnStatement("256");
                            script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
                        }
                        else
                        {
                            if (application.IsRuntimeMode)
                            {
                                script.AddIntegerReturnStatement("1000");
                                script.Append("for lResourceId = 0 to 21999 do\r\n");
                            }
                            else
                            {
                                script.AddIntegerReturnStatement("1250");
                                script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
                            }
                        }
                        // Each id whose name is neither "[Not Found]" nor empty adds one row of id
                        // and name through the shared helper, matching the handler's two columns.
                        script.Append("lCompositeName = Resource_GetResourceName(" + _product.IdString +
                            ", " + ((Int16) DexResourceType.Composite).ToString() + ", lResourceId);\r\n");
                        script.Append("if lCompositeName <> \"[Not Found]\" then\r\n");
                        script.Append("if length(lCompositeName) > 0 then\r\n");
                        DexComposite.AppendCommonDataReturnLogic(script);
                        script.Append("end if;\r\n");
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        script.Execute(_product);
                    }
                    compositeData = compositesData.DataRows;
                    _enumeratedComposites = new DexComposite[compositeData.Length];
                    for (Int32 i = 0; i < compositeData.Length; i++)
                    {
                        // An entry already cached by name is reused so the list and the name
                        // indexer agree; otherwise the row builds a new composite, which is then
                        // cached.
                        if (_compositesByName.ContainsKey((string)compositeData[i][1]))
                        {
                            composite = (DexComposite) _compositesByName[(string)compositeData[i][1]];
                        }
                        else
                        {
                            composite = new DexComposite(_product, compositeData[i]);
                            _compositesByName.Add(composite.Name, composite);
                        }
                        _enumeratedComposites[i] = composite;
                    }
                }
                return _enumeratedComposites;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() 
        {
            return EnumeratedComposites.GetEnumerator();
        }

        #endregion
    }
}
