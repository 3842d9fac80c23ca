using Jalvanix.DexToNET.Handlers;
using System.Runtime.InteropServices;
using System;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a datatype in the Dex environment.
    /// </summary>
    [ComVisible(true)]
    public sealed class DexDataType : IDexDataType, IDexResource
    {
        /// <summary>
        /// The product in which this datatype resides.
        /// </summary>
        private DexProduct _product;
        /// <summary>
        /// This datatype's name.
        /// </summary>
        private String _name;
        /// <summary>
        /// The database id of this datatype.
        /// </summary>
        private Int16 _resourceId;
        /// <summary>
        /// The control type of this datatype.
        /// </summary>
        private DexControlType _controlType;
        /// <summary>
        /// This datatype's database size.
        /// </summary>
        private Int32 _storageSize;
        /// <summary>
        /// The portion of this datatype that is keyable.
        /// </summary>
        private Int32 _keyableLength;
        /// <summary>
        /// The number of decimal places for numeric datatypes.
        /// </summary>
        private Int32 _decimalPlaces;
        /// <summary>
        /// The value choices for enumerated datatypes.
        /// </summary>
        private String[] _staticValues;

        /// <summary>
        /// Constructs a new DexDatatype instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="datatypeData">
        /// An array of objects containing datatype data as obtained from the Dex runtime.
        /// </param>
        internal DexDataType(DexProduct product, Object[] datatypeData)
        {
            _product = product;
            _resourceId = (Int16)datatypeData[0];
            _name = (String)datatypeData[1];
            if (_resourceId < 1 || _name == null || _name.Length == 0 ||
                _name.ToLower().Equals("[not found]"))
            {
                throw new ArgumentOutOfRangeException("datatypeData",
                    "Datatype not found.");
            }
            // Columns 2 to 5 are returned as Int16: control type, storage size, keyable length and
            // decimal places. The last three are widened to Int32.
            _controlType = (DexControlType)(Int16)datatypeData[2];
            _storageSize = (Int16)datatypeData[3];
            _keyableLength = (Int16)datatypeData[4];
            _decimalPlaces = (Int16)datatypeData[5];
        }
        /// <summary>
        /// Constructs a new DexDatatype instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="datatypeId">
        /// This datatype's database id.
        /// </param>
        internal DexDataType(DexProduct product, Int16 datatypeId) :
            this(product, GetDexDataTypeData(product, datatypeId))
        { }
        /// <summary>
        /// Constructs a new DexDatatype instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="name">
        /// This datatype's name.
        /// </param>
        internal DexDataType(DexProduct product, String name) :
            this(product, GetDexDataTypeData(product, name))
        { }

        #region IDexResource Members

        public String Name
        {
            get
            {
                return _name;
            }
        }
        public String QualifiedName
        {
            get
            {
                return "'" + _name + "'";
            }
        }
        public Int16 ResourceId
        {
            get
            {
                return _resourceId;
            }
        }
        public DexResourceType ResourceType
        {
            get
            {
                return DexResourceType.DataType;
            }
        }
        public DexProduct Product
        {
            get
            {
                return _product;
            }
        }

        #endregion

        #region IDexDataType Members

        public DexControlType ControlType
        {
            get
            {
                return _controlType;
            }
        }
        public DexPrimitiveDataType PrimitiveDataType
        {
            get
            {
                return DexApplication.DexControlTypeToDexPrimitiveDataType(_controlType);
            }
        }
        public Type SystemDataType
        {
            get 
            {
                return DexApplication.DexPrimitiveDataTypeToSystemType(PrimitiveDataType);
            }
        }
        public Int32 StorageSize
        {
            get
            {
                return _storageSize;
            }
        }
        public Int32 KeyableLength
        {
            get
            {
                return _keyableLength;
            }
        }
        public Int32 DecimalPlaces
        {
            get
            {
                return _decimalPlaces;
            }
        }
        /// <summary>
        /// Static values are fetched lazily on first access and then cached.
        /// </summary>
        public String[] StaticValues
        {
            get
            {
                if (_staticValues == null)
                {
                    CacheStaticValueInfo();
                }
                return _staticValues;
            }
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Loads the datatype's static item list into a list control on a form of the DexToNET
        /// product, then reads back each item name. The application lock is held while the script
        /// runs, because it fills the shared control.
        /// </summary>
        private void CacheStaticValueInfo()
        {
            DexApplication application = _product.Application;
            StringArrayDataHandler values =
                new StringArrayDataHandler();
            using (DexScript script = application.CreateScript(values))
            {
                script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
                script.Locals.Add("lControlType", DexPrimitiveDataType.Integer);
                script.Locals.Add("lValueCount", DexPrimitiveDataType.Integer);
                script.Append("system SYS_OLFD_SET_DICT, " + _product.IdString + ";\r\n");
                script.Append("system SYS_OLFD_CONTROL_TYPE, ");
                script.Append(_resourceId);
                script.Append(", lControlType, ");
                script.Append("'(L) lstData' of window D2N_DexToNET ");
                script.Append("of form D2N_DexToNET;\r\n");
                script.Append("lValueCount = countitems(");
                script.Append("'(L) lstData' of window D2N_DexToNET ");
                script.Append("of form D2N_DexToNET);\r\n");
                // The item count is returned before the items themselves, presumably to size the
                // handler's array.
                script.AddIntegerReturnStatement("lValueCount");
                script.Append("for lIndex = 1 to lValueCount do\r\n");
                script.AddStringReturnStatement("itemname('(L) lstData' " +
                    "of window D2N_DexToNET of form D2N_DexToNET, lIndex)");
                script.Append("end for;\r\n");
                using (application.Lock())
                {
                    script.Execute(application.DexToNETProduct);
                }
            }
            _staticValues = values.Array;
            // A text like "1 - Open" becomes "Open": the part after the first dash, with leading
            // spaces trimmed. Items with no dash are left as they are.
            for (Int32 i = 0; i < _staticValues.Length; i++)
            {
                Int32 pivot = _staticValues[i].IndexOf("-");
                if (pivot > -1)
                {
                    _staticValues[i] = 
                        _staticValues[i].Substring(pivot + 1).
                            TrimStart(new Char[]{' '});
                }
            }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Gets the name of this datatype.
        /// </summary>
        /// <returns>
        /// The name of this datatype.
        /// </returns>
        public override String ToString() 
        {
            return _name;
        }

        /// <summary>
        /// Generates a hash code from this datatype's database id.
        /// </summary>
        /// <returns>
        /// A hash code appropriate for use with collections.
        /// </returns>
        public override int GetHashCode() 
        {
            return _resourceId;
        }

        /// <summary>
        /// Determines if this datatype is equivalent to the provided object.
        /// </summary>
        /// <param name="obj">
        /// The object to test for equivalence with this datatype.
        /// </param>
        /// <returns>
        /// True if the supplied object is also a DexDataType object instance
        /// that has the same product and name as this instance, otherwise false.
        /// </returns>
        public override bool Equals(object obj) 
        {
            if (obj is DexDataType)
            {
                DexDataType datatype = (DexDataType) obj;
                return _product.Equals(datatype._product)
                    && QualifiedName.Equals(datatype.QualifiedName);
            }
            return false;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Gets an array of Dex datatype resource data for the supplied datatype id.
        /// </summary>
        /// <param name="datatypeId">
        /// The id of the datatype for which to retrieve resource data.
        /// </param>
        /// <returns>
        /// An object array containing the data of the specified datatype.
        /// </returns>
        private static Object[] GetDexDataTypeData(DexProduct product, Int16 datatypeId)
        {
            // Looks up a datatype by id, with six columns per row. An unknown id yields a name the
            // constructor rejects.
            DexApplication application = product.Application;
            MultiDimensionalArrayDataHandler datatypeData =
                new MultiDimensionalArrayDataHandler(6);
            using (DexScript script = application.CreateScript(datatypeData))
            {
                script.AddIntegerReturnStatement("1");
                script.Append("lResourceID = " + System.Convert.ToString(datatypeId) + ";\r\n");
                script.Append("lDatatypeName = Resource_GetResourceName(" + product.IdString +
                    ", " + System.Convert.ToString((Int16)DexResourceType.DataType) +
                    ", lResourceID);\r\n");
                AppendCommonDataReturnLogic(product, script);
                script.Execute(product);
            }
            return datatypeData.DataRows[0];
        }
        /// <summary>
        /// Gets an array of Dex datatype resource data for the supplied datatype name.
        /// </summary>
        /// <param name="datatypeName">
        /// The name of the datatype for which to retrieve resource data.
        /// </param>
        /// <returns>
        /// An object array containing the data of the specified datatype.
        /// </returns>
        private static Object[] GetDexDataTypeData(DexProduct product, String datatypeName)
        {
            DexApplication application = product.Application;
            MultiDimensionalArrayDataHandler datatypeData =
                new MultiDimensionalArrayDataHandler(6);
            using (DexScript script = application.CreateScript(datatypeData))
            {
                script.AddIntegerReturnStatement("1");
                script.Append("lDatatypeName = " + DexApplication.EscapeString(datatypeName) + ";\r\n");
                script.Append("lResourceID = Resource_GetID(" + product.IdString + ", " +
                    System.Convert.ToString((Int16)DexResourceType.DataType) + ", lDatatypeName);\r\n");
                AppendCommonDataReturnLogic(product, script);
                script.Execute(product);
            }
            return datatypeData.DataRows[0];
        }
        /// <summary>
        /// Emits one six-column row: id, name, control type minus 1, storage size, keyable length
        /// and decimal places. The enumeration loop uses the same layout.
        /// </summary>
        internal static void AppendCommonDataReturnLogic(DexProduct _product, DexScript script)
        {
            script.Locals.Add("lResourceID", DexPrimitiveDataType.Integer);
            script.Locals.Add("lDatatypeName", DexPrimitiveDataType.String);
            script.Locals.Add("lControlType", DexPrimitiveDataType.Integer);
            script.Locals.Add("lBogusList", DexPrimitiveDataType.Integer);
            script.Locals.Add("lCtrlTypeName", DexPrimitiveDataType.String);
            script.Locals.Add("lStorageSize", DexPrimitiveDataType.Integer);
            script.Locals.Add("lKeyableLength", DexPrimitiveDataType.Integer);
            script.Locals.Add("lDecimalPlaces", DexPrimitiveDataType.Integer);
            script.AddIntegerAndStringReturnStatement("lResourceID", "lDatatypeName");
            script.Append("system SYS_OLFD_SET_DICT, " + _product.IdString + ";\r\n");
            script.Append("system SYS_OLFD_CONTROL_TYPE, lResourceID, lControlType, lBogusList;\r\n");
            // The runtime's control type value is shifted down by 1 before it is returned, and the
            // case below tests that same shifted value.
            script.AddIntegerReturnStatement("lControlType - 1");
            // Control types 11 and 25 get a fixed storage size of 2. Types 16, 30 and 31 get a
            // size of 0. All other types query the storage info from the runtime.
            script.Append(
                "case (lControlType - 1)\r\n" +
                "  in [11, 25]\r\n" +
                "    lCtrlTypeName = \"\";\r\n" +
                "    lStorageSize = 2;\r\n" +
                "    lKeyableLength = 0;\r\n" +
                "    lDecimalPlaces = 0;\r\n" +
                "  in [16, 30, 31]\r\n" +
                "    lCtrlTypeName = \"\";\r\n" +
                "    lStorageSize = 0;\r\n" +
                "    lKeyableLength = 0;\r\n" +
                "    lDecimalPlaces = 0;\r\n" +
                "else\r\n" +
                "  system SYS_OLFD_FIELD_STORAGE_INFO, lResourceID, lCtrlTypeName, lStorageSize, lKeyableLength, lDecimalPlaces;\r\n" +
                "end case;\r\n");
            script.AddIntegerReturnStatement("lStorageSize");
            script.AddIntegerReturnStatement("lKeyableLength");
            script.AddIntegerReturnStatement("lDecimalPlaces");
        }
        #endregion
    }
}
