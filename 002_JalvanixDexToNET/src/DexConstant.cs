using Jalvanix.DexToNET.Handlers;
using System.Runtime.InteropServices;
using System;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a constant in the Dex environment.
    /// </summary>
    [ComVisible(true)]
    public sealed class DexConstant : IDexResource
    {
        /// <summary>
        /// The product in which this constant resides.
        /// </summary>
        private DexProduct _product;

        /// <summary>
        /// The database id of this constant.
        /// </summary>
        private Int16 _resourceId;

        /// <summary>
        /// This constant's name.
        /// </summary>
        private String _name;

        /// <summary>
        /// This constant's value.
        /// </summary>
        private Object _value;

        /// <summary>
        /// Constructs a new DexConstant instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="constantData">
        /// An array of objects containing resource data as obtained from the Dex runtime.
        /// </param>
        internal DexConstant(DexProduct product, Object[] constantData)
        {
            _product = product;
            // Element 0 must be an Int16 id, element 1 the String name, and element 2 the value as
            // a String.
            _resourceId = (Int16)constantData[0];
            _name = (String)constantData[1];
            if (_resourceId < 1 || _name == null || _name.Length == 0 ||
                _name.ToLower().Equals("[not found]"))
            {
                throw new ArgumentOutOfRangeException("constantData",
                    "Constant not found.");
            }
            // The value is parsed as an Int32 first, then as a Decimal. If both fail it is kept as
            // the original string. For example, "12" becomes 12, "1.5" becomes 1.5m, and "ABC"
            // stays "ABC". Parsing uses the current culture.
            _value = (String)constantData[2];
            try
            {
                _value = Int32.Parse((String) _value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                try
                {
                    _value = Decimal.Parse((String) _value);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }
        }
        /// <summary>
        /// Constructs a new DexConstant instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="name">
        /// This constant's name.
        /// </param>
        internal DexConstant(DexProduct product, String name) :
            this(product, GetDexConstantData(product, name))
        { }
        #region IDexResource Members

        public string Name
        {
            get
            {
                return _name;
            }
        }
        public string QualifiedName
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
                return DexResourceType.Constant;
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

        #region Properties

        public Object Value
        {
            get
            {
                return _value;
            }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Gets the name of this constant.
        /// </summary>
        /// <returns>
        /// The name of this constant.
        /// </returns>
        public override String ToString() 
        {
            return _name;
        }

        /// <summary>
        /// Generates a hash code from this constant's database id.
        /// </summary>
        /// <returns>
        /// A hash code appropriate for use with collections.
        /// </returns>
        public override int GetHashCode() 
        {
            return _resourceId;
        }

        /// <summary>
        /// Determines if this constant is equivalent to the provided object.
        /// </summary>
        /// <param name="obj">
        /// The object to test for equivalence with this constant.
        /// </param>
        /// <returns>
        /// True if the supplied object is also a DexConstant object instance
        /// that has the same product and name as this instance, otherwise false.
        /// </returns>
        public override bool Equals(object obj) 
        {
            if (obj is DexConstant)
            {
                DexConstant constant = (DexConstant) obj;
                return _product.Equals(constant._product) &&
                    QualifiedName.Equals(constant.QualifiedName);
            }
            return false;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Gets an array of Dex constant resource data for the supplied constant name.
        /// </summary>
        /// <param name="product">
        /// The product containing the resource.
        /// </param>
        /// <param name="constantName">
        /// The name of the resource to gather from the specified product.
        /// </param>
        /// <returns>
        /// An object array containing the data of the specified resource on the supplied product.
        /// </returns>
        private static Object[] GetDexConstantData(DexProduct product, String constantName)
        {
            // The name is read inside a quoted name below, so one holding a quote names no constant.
            if (constantName.IndexOf('\'') >= 0)
            {
                throw new ArgumentOutOfRangeException("constantName", "Constant not found.");
            }
            MultiDimensionalArrayDataHandler datatypeData =
                new MultiDimensionalArrayDataHandler(3);
            using (DexScript script = product.Application.CreateScript(datatypeData))
            {
                script.AddIntegerReturnStatement("1");
                script.Locals.Add("lValue", DexPrimitiveDataType.String);
                script.Append("lConstantName = " + DexApplication.EscapeString(constantName) + ";\r\n");
                script.Append("lResourceId = Resource_GetID(" + product.IdString + ", " +
                    ((Int16) DexResourceType.Constant).ToString() + ", lConstantName);\r\n");
                AppendCommonDataReturnLogic(script);
                // The constant's value is read by evaluating str() on the constant's name inside
                // the script, as a quoted name.
                script.Append("lValue = str('" + constantName + "');\r\n");
                script.AddStringReturnStatement("lValue");
                script.Execute(product);
            }
            // One row with three columns: id, name and value string.
            return datatypeData.DataRows[0];
        }
        /// <summary>
        /// Declares lResourceId and lConstantName and returns them as the first two columns of each
        /// row.
        /// </summary>
        internal static void AppendCommonDataReturnLogic(DexScript script)
        {
            script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
            script.Locals.Add("lConstantName", DexPrimitiveDataType.String);
            script.AddIntegerAndStringReturnStatement("lResourceId", "lConstantName");
        }
        #endregion
    }
}
