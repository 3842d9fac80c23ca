using System.Runtime.InteropServices;
using System;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents a composite in the Dex environment.
    /// </summary>
    [ComVisible(true)]
    public sealed class DexComposite : IDexResource
    {
        /// <summary>
        /// The product in which this composite resides.
        /// </summary>
        private DexProduct _product;

        /// <summary>
        /// The database id of this composite.
        /// </summary>
        private short _resourceId;

        /// <summary>
        /// This composite's name.
        /// </summary>
        private string _name;

        /// <summary>
        /// Constructs a new DexComposite instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="compositeData">
        /// An array of objects containing composite data as obtained from the Dex runtime.
        /// </param>
        internal DexComposite(DexProduct product, Object[] compositeData)
        {
            // Element 0 must be an Int16 id and element 1 a String name. Any other type makes the
            // cast throw InvalidCastException.
            _product = product;
            _resourceId = (Int16)compositeData[0];
            _name = (String)compositeData[1];
            // The runtime reports a missing resource as an id below 1, an empty name, or "[Not
            // Found]" in any letter case. Callers catch the ArgumentOutOfRangeException as "not
            // found".
            if (_resourceId < 1 || _name == null || _name.Length == 0 ||
                _name.ToLower().Equals("[not found]"))
            {
                throw new ArgumentOutOfRangeException("compositeData",
                    "Composite not found.");
            }
        }
        /// <summary>
        /// Constructs a new DexComposite instance with the supplied PDK data.
        /// </summary>
        /// <param name="product">
        /// A product in the Dex environment.
        /// </param>
        /// <param name="name">
        /// This composite's name.
        /// </param>
        internal DexComposite(DexProduct product, String name) :
            this(product, GetDexCompositeData(product, name))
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
                // The name in single quotes, as used for resource references in scripts. Equality
                // compares this form.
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
                return DexResourceType.Composite;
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

        #region Object overrides

        /// <summary>
        /// Gets the name of this composite.
        /// </summary>
        /// <returns>
        /// The name of this composite.
        /// </returns>
        public override String ToString() 
        {
            return _name;
        }

        /// <summary>
        /// Generates a hash code from this composite's database id.
        /// </summary>
        /// <returns>
        /// A hash code appropriate for use with collections.
        /// </returns>
        public override int GetHashCode() 
        {
            // The hash uses the id while Equals uses product and name. This stays consistent only
            // while one name maps to one id within a product.
            return _resourceId;
        }
        /// <summary>
        /// Determines if this composite is equivalent to the provided object.
        /// </summary>
        /// <param name="obj">
        /// The object to test for equivalence with this composite.
        /// </param>
        /// <returns>
        /// True if the supplied object is also a DexComposite object instance
        /// that has the same product and name as this instance, otherwise false.
        /// </returns>
        public override bool Equals(object obj) 
        {
            if (obj is DexComposite)
            {
                DexComposite composite = (DexComposite) obj;
                return _product.Equals(composite._product) &&
                    QualifiedName.Equals(composite.QualifiedName);
            }
            return false;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Gets an array of Dex composite resource data for the supplied composite name.
        /// </summary>
        /// <param name="compositeName">
        /// The name of the composite for which to retrieve resource data.
        /// </param>
        /// <returns>
        /// An object array containing the data of the specified composite.
        /// </returns>
        private static Object[] GetDexCompositeData(DexProduct product, String compositeName)
        {
            // Two columns per row: the Int16 id, then the name.
            MultiDimensionalArrayDataHandler datatypeData =
                new MultiDimensionalArrayDataHandler(2);
            using (DexScript script = product.Application.CreateScript(datatypeData))
            {
                // This return statement is emitted first and is presumably read by the handler as
                // a row count. Here it declares one row.
                script.AddIntegerReturnStatement("1");
                // The name is escaped before it is embedded in the script literal.
                script.Append("lCompositeName = " + DexApplication.EscapeString(compositeName) + ";\r\n");
                script.Append("lResourceId = Resource_GetID(" + product.IdString + ", " +
                    ((Int16)DexResourceType.Composite).ToString() + ", lCompositeName);\r\n");
                AppendCommonDataReturnLogic(script);
                script.Execute(product);
            }
            // Only the first row is used. A missing composite comes back with an id below 1 and is
            // rejected by the constructor.
            return datatypeData.DataRows[0];
        }
        /// <summary>
        /// Declares lResourceId and lCompositeName and returns them as one row. Both the single
        /// lookup and the enumeration loop share this, so their row layouts always match.
        /// </summary>
        internal static void AppendCommonDataReturnLogic(DexScript script)
        {
            script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
            script.Locals.Add("lCompositeName", DexPrimitiveDataType.String);
            script.AddIntegerAndStringReturnStatement("lResourceId", "lCompositeName");
        }

        #endregion
    }
}
