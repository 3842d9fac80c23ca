/*
 * Looks up the Dex datatypes of one product by resource id or by name and lists all of them,
 * keeping two caches that hold the same DexDataType objects. The id indexer builds a datatype here
 * when the id is 22000 or above or the product Id is below 2. Any other id goes to the main
 * product. The name indexer asks the main product first when the product Id is above 1. The full
 * list is built once by a script over a range of ids, reusing cached entries by id.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a collection of Dex datatypes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed class DexDataTypeCollection : IEnumerable
    {
        private DexProduct _product;
        private DexDataType[] _enumeratedDatatypes;
        /// <summary>
        /// Keys are boxed Int16 values; an Int32 with the same value would not match, so each
        /// lookup casts to Int16.
        /// </summary>
        private Hashtable _datatypesById = new Hashtable();
        /// <summary>
        /// Name lookups here ignore case, using ordinal comparison.
        /// </summary>
        private Hashtable _datatypesByName = new Hashtable(StringComparer.OrdinalIgnoreCase);
        internal DexDataTypeCollection(DexProduct product)
        {
            _product = product;
        }
        public DexProduct Product
        {
            get
            {
                return _product;
            }
        }
        public DexDataType this[Int16 datatypeId]
        {
            get
            {
                DexDataType datatype = (DexDataType)  _datatypesById[datatypeId];
                if (datatype == null)
                {
                    // Example: in a product with Id 3, id 22010 is built and cached here, while id
                    // 150 comes from the main product and is not cached here.
                    if (datatypeId >= 22000 || _product.Id < 2)
                    {
                        datatype = new DexDataType(_product, datatypeId);
                        _datatypesById.Add(datatypeId, datatype);
                        // Both caches are filled together; Hashtable.Add throws ArgumentException
                        // if either key is already present.
                        _datatypesByName.Add(datatype.Name, datatype);
                        return datatype;
                    }
                    return _product.Application.MainProduct.DataTypes[datatypeId];
                }
                return datatype;
            }
        }
        public DexDataType this[String datatypeName]
        {
            get
            {
                DexDataType datatype = (DexDataType)  _datatypesByName[datatypeName];
                if (datatype == null)
                {
                    if (_product.Id > 1)
                    {
                        try
                        {
                            // A hit is returned uncached; an ArgumentOutOfRangeException from it
                            // is swallowed, and this product is searched.
                            return _product.Application.MainProduct.DataTypes[datatypeName];
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                    }
                    datatype = new DexDataType(_product, datatypeName);
                    // Cached under the caller's spelling of the name, which may differ in case
                    // from datatype.Name.
                    _datatypesByName.Add(datatypeName, datatype);
                    _datatypesById.Add(datatype.ResourceId, datatype);
                }
                return datatype;
            }
        }
        public int Count
        {
            get
            {
                return EnumeratedDatatypes.Length;
            }
        }
        internal DexDataType[] EnumeratedDatatypes
        {
            get
            {
                if (_enumeratedDatatypes == null)
                {
                    DexApplication application = _product.Application;
                    MultiDimensionalArrayDataHandler datatypesInfo =
                        new MultiDimensionalArrayDataHandler(6);
                    using (DexScript script = application.CreateScript(datatypesInfo))
                    {
                        if (_product.Id > 1)
                        {
                            // Products with Id above 1 scan from 22000 to MAXINT - 1; the main
                            // product scans from 0, to 21999 in runtime mode, otherwise to MAXINT
                            // - 1.
                            script.AddIntegerReturnStatement("512");
                            script.Append("for lResourceID = 22000 to (MAXINT - 1) do\r\n");
                        }
                        else
                        {
                            if (application.IsRuntimeMode)
                            {
                                script.AddIntegerReturnStatement("3000");
                                script.Append("for lResourceID = 0 to 21999 do\r\n");
                            }
                            else
                            {
                                script.AddIntegerReturnStatement("3000");
                                script.Append("for lResourceID = 0 to (MAXINT - 1) do\r\n");
                            }
                        }
                        script.Append("lDatatypeName = Resource_GetResourceName(" + _product.IdString +
                            ", " + ((Int16) DexResourceType.DataType).ToString() + ", lResourceID);\r\n");
                        script.Append("if lDatatypeName <> \"[Not Found]\" then\r\n");
                        script.Append("if length(lDatatypeName) > 0 then\r\n");
                        // Each row gets six columns matching the handler: id, name, control type
                        // minus 1, storage size, keyable length and decimal places.
                        DexDataType.AppendCommonDataReturnLogic(_product, script);
                        script.Append("end if;\r\n");
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        script.Execute(_product);
                    }
                    Object[][] datatypesData = datatypesInfo.DataRows;
                    _enumeratedDatatypes = new DexDataType[datatypesData.Length];
                    for (Int32 i = 0; i < datatypesData.Length; i++)
                    {
                        DexDataType datatype;
                        // An entry already cached by id is reused; otherwise the row builds a new
                        // datatype, which goes into both caches.
                        if (_datatypesById.ContainsKey((Int16)datatypesData[i][0]))
                        {
                            datatype = (DexDataType)  _datatypesById[(Int16)datatypesData[i][0]];
                        }
                        else
                        {
                            datatype = new DexDataType(_product, datatypesData[i]);
                            _datatypesById.Add(datatype.ResourceId, datatype);
                            _datatypesByName.Add(datatype.Name, datatype);
                        }
                        _enumeratedDatatypes[i] = datatype;
                    }
                }

                return _enumeratedDatatypes;
            }
        }
        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator() 
        {
            return EnumeratedDatatypes.GetEnumerator();
        }
        #endregion
    }
}
