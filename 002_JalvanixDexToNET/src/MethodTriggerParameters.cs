/*
 * Identifies one method-trigger registration by product, method resource and attach type. Two
 * instances built from the same values compare equal and share a hash code. The constructor
 * validates the arguments and computes the hash once from a composed text key. Equals compares the
 * three parts directly.
 */
#region Usings
using System;
#endregion

namespace Jalvanix.DexToNET
{
    internal sealed class MethodTriggerParameters : TriggerParameters
    {
        #region Private Member Variables

        private DexProduct _product;
        private TriggerAttachType _attachType;
        private int _hashCode;

        #endregion

        #region Constructors

        internal MethodTriggerParameters(DexProduct product, IDexResource dexResource, TriggerAttachType attachType): base(dexResource)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            if (dexResource == null)
            {
                throw new ArgumentNullException("dexResource");
            }

            // Only DexMethod resources are accepted; any other kind is rejected as out of range.
            if (!(dexResource is DexMethod))
            {
                throw new ArgumentOutOfRangeException("dexResource");
            }

            _product = product;
            _attachType = attachType;
            // The key reads like method-<instance id>-<product id>-<qualified name>-<attach
            // number>, with the attach type written as its Int16 number. The "method-" prefix
            // keeps it apart from the focus-trigger key built from the same parts.
            _hashCode = String.Concat("method-", product.Application.InstanceId, "-",
                                                _product.IdString, "-", dexResource.QualifiedName, "-", ((Int16)_attachType).ToString()).GetHashCode();
        }

        #endregion

        #region Internal Properties

        internal DexProduct Product
        {
            get
            {
                return _product;
            }
        }

        internal IDexResource DexResource
        {
            get
            {
                return _dexResource;
            }
        }

        internal TriggerAttachType AttachType
        {
            get
            {
                return _attachType;
            }
        }

        #endregion

        #region Overrides
        public override int GetHashCode()
        {
            return _hashCode;
        }

        /// <summary>
        /// The other object must itself be a MethodTriggerParameters. A focus trigger on the same
        /// resource is therefore never equal to this one.
        /// </summary>
        public override bool Equals(object objectRef)
        {
            if (objectRef is MethodTriggerParameters)
            {
                MethodTriggerParameters parameters = (MethodTriggerParameters)objectRef;

                return (_product.Equals(parameters._product) && _dexResource.Equals(parameters._dexResource)
                            && _attachType == parameters._attachType);
            }

            return false;
        }
        #endregion
    }
}
