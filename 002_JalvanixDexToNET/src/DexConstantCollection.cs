/*
 * Looks up the Dex constants of one product by name and lists all of them, caching each in a
 * case-sensitive Hashtable that both paths share. For a product whose Id is above 1, a name lookup
 * asks the main product first. Listing takes two script passes: one over a range of resource ids
 * gathers ids and names, then batched scripts read each value with str(). The values are joined to
 * the rows by position when the constants are built.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a collection of dex constants.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed class DexConstantCollection : IEnumerable
    {
        /// <summary>
        /// The product in which the constants reside.
        /// </summary>
        private DexProduct _product;

        /// <summary>
        /// Caches constants by name as they are accessed.
        /// </summary>
        private Hashtable _constantsByName = new Hashtable();

        /// <summary>
        /// Caches the constants as they are enumerated.
        /// </summary>
        private DexConstant[] _enumeratedConstants;

        /// <summary>
        /// Constructs a DexConstantCollection instance.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        internal DexConstantCollection(DexProduct product)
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

        public DexConstant this[String constantName]
        {
            get
            {
                // Null means the name has not been found in this collection yet.
                DexConstant constant = (DexConstant) _constantsByName[constantName];
                if (constant == null)
                {
                    if (_product.Id > 1)
                    {
                        try
                        {
                            // A hit is not cached here. Both a not-found
                            // ArgumentOutOfRangeException and a SanscriptException from this
                            // lookup fall through to this product's own lookup.
                            return _product.Application.MainProduct.Constants[constantName];
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                        catch (SanscriptException)
                        {
                        }
                    }
                    // If this product lacks the constant, the constructor path throws to the
                    // caller and nothing is cached.
                    constant = new DexConstant(_product, constantName);
                    _constantsByName.Add(constantName, constant);
                }
                return constant;
            }
        }

        public DexConstant this[Int32 index]
        {
            get
            {
                return EnumeratedConstants[index];
            }
        }

        public int Count
        {
            get
            {
                return EnumeratedConstants.Length;
            }
        }

        private DexConstant[] EnumeratedConstants
        {
            get
            {
                if (_enumeratedConstants == null)
                {
                    DexApplication application = _product.Application;
                    Object[][] constantData;
                    
                    DexConstant constant;

                    MultiDimensionalArrayDataHandler constantsData =
                        new MultiDimensionalArrayDataHandler(2);
                    using (DexScript script = application.CreateScript(constantsData))
                    {
                        // Same id ranges as the composite scan: from 22000 for products with Id
                        // above 1, otherwise from 0, with an upper bound of 21999 only in runtime
                        // mode.
                        if (_product.Id > 1)
                        {
                            script.AddIntegerReturnStatement("256");
                            script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
                        }
                        else
                        {
                            if (application.IsRuntimeMode)
                            {
                                script.AddIntegerReturnStatement("8000");
                                script.Append("for lResourceId = 0 to 21999 do\r\n");
                            }
                            else
                            {
                                script.AddIntegerReturnStatement("8000");
                                script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
                            }
                        }
                        script.Append("lConstantName = Resource_GetResourceName(" + _product.IdString +
                            ", " + ((Int16) DexResourceType.Constant).ToString() + ", lResourceId);\r\n");
                        script.Append("if lConstantName <> \"[Not Found]\" then\r\n");
                        script.Append("if length(lConstantName) > 0 then\r\n");
                        DexConstant.AppendCommonDataReturnLogic(script);
                        script.Append("end if;\r\n");
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        script.Execute(_product);
                    }
                    // Rows hold only id and name; the second pass below fetches the values.
                    constantData = constantsData.DataRows;
                    StringArrayDataHandler constantValues;
                    Int32 previousIndex, currentIndex;
                    Int16 constantsPerAssignment;
                    currentIndex = 0;
                    // One handler, sized to the row count, gathers the values from every batch;
                    // they are read back by row index.
                    constantValues = new StringArrayDataHandler((Int16) constantData.Length);
                    // Up to 128 str() calls per run; a failed run halves this.
                    constantsPerAssignment = 128;
                    using (DexScript script = application.CreateScript(constantValues))
                    {
                        while (currentIndex < constantData.Length)
                        {
                            // The script object is reused; only its body is cleared before each
                            // batch.
                            script.ClearBody();

                            Int32 integerConstantsInScript = 0;
                            previousIndex = currentIndex;
                            // Names are added until the rows run out, the batch limit is hit, or
                            // the body reaches 15000 characters; length is checked before each
                            // addition, so the last one may pass 15000.
                            for (; currentIndex < constantData.Length && integerConstantsInScript < constantsPerAssignment && script.Length < 15000;
                                currentIndex++, integerConstantsInScript++)
                            {
                                script.AddStringReturnStatement("str('" + (string)constantData[currentIndex][1] + "')");
                            }
                            try
                            {
                                script.Execute(_product);
                            }
                            catch (SanscriptException)
                            {
                                // A failed batch is retried from its first row at half the size. A
                                // successful batch keeps the reduced size. If a single constant
                                // fails, an empty string stands in for its value, currentIndex
                                // stays past it, and the limit returns to 128. Example: bad row 5
                                // fails at 128 through 8; rows 0–3 pass at 4; row 4 passes at 1
                                // after failing at 4 and 2; row 5 gets an empty string.
                                if (constantsPerAssignment > 1)
                                {
                                    constantsPerAssignment /= 2;
                                    currentIndex = previousIndex;
                                }
                                else
                                {
                                    ((IDataHandler)constantValues).ReturnStringValue("");
                                    constantsPerAssignment = 128;
                                }
                            }
                        }
                    }
                    // Value i belongs to row i in the loop below.
                    String[] actualConstantValues = constantValues.Array;
                    constantValues = null;
                    _enumeratedConstants = new DexConstant[constantData.Length];
                    for (Int32 i = 0; i < constantData.Length; i++)
                    {
                        // A cached constant keeps its own value. A new one gets the fetched
                        // string, which the DexConstant constructor turns into an Int32, else a
                        // Decimal, else leaves as text.
                        if (_constantsByName.ContainsKey((string)constantData[i][1]))
                        {
                            constant = (DexConstant) _constantsByName[(string)constantData[i][1]];
                        }
                        else
                        {
                            constant = new DexConstant(_product, new Object[]{
                                constantData[i][0], constantData[i][1], actualConstantValues[i]});
                            _constantsByName.Add(constant.Name, constant);
                        }
                        _enumeratedConstants[i] = constant;
                    }
                }
                return _enumeratedConstants;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() 
        {
            return EnumeratedConstants.GetEnumerator();
        }

        #endregion
    }
}
