/*
 * Identifies one focus-trigger registration by its product, target resource, focus type and attach
 * type. Two instances built from the same values compare equal and share a hash code. The
 * constructor checks the arguments, stores them and computes the hash once from a composed text
 * key. Equals compares the four parts field by field.
 */
#region Usings
using System;
#endregion

namespace Jalvanix.DexToNET
{
    internal sealed class FocusTriggerParameters : TriggerParameters
    {
        #region Private Member Variables

        private DexProduct _product;
        private TriggerFocusType _focusType;
        private TriggerAttachType _attachType;
        private int _hashCode;

        #endregion

        #region Constructors

        internal FocusTriggerParameters(DexProduct product, IDexResource dexResource,
                                        TriggerFocusType focusType, TriggerAttachType attachType): base(dexResource)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            if (dexResource == null)
            {
                throw new ArgumentNullException("dexResource");
            }
            
            // Only forms, windows, window fields and scrolling windows may carry focus triggers.
            // Any other resource kind is rejected as out of range, even when it is non-null.
            if (!(dexResource is DexForm) && !(dexResource is DexWindow) &&
                    !(dexResource is DexWindowField) && !(dexResource is DexScrollingWindow))
            {
                throw new ArgumentOutOfRangeException("dexResource");
            }

            _product = product;
            _focusType = focusType;
            _attachType = attachType;
            // The hash comes from a key such as focus-<instance id>-<product id>-<qualified
            // name>-<focus>-<attach>. Both enums are written as their Int16 numbers, so an attach
            // value of 1 becomes "1". Instances built from the same values therefore get the same
            // hash code.
            _hashCode = String.Concat("focus-", product.Application.InstanceId, "-",
                                            _product.IdString, "-", dexResource.QualifiedName, "-", ((Int16)_focusType).ToString(), "-",
                                            ((Int16)_attachType).ToString()).GetHashCode();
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

        /// <summary>
        /// Returns the resource held in the inherited _dexResource field, which the constructor
        /// passed to the base class.
        /// </summary>
        internal IDexResource DexResource
        {
            get
            {
                return _dexResource;
            }
        }

        internal TriggerFocusType FocusType
        {
            get
            {
                return _focusType;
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
        /// Two instances are equal only when the other object is also a FocusTriggerParameters and
        /// product, resource, focus type and attach type all match. Any other object, including
        /// null, gives false.
        /// </summary>
        public override bool Equals(object objectRef)
        {
            if (objectRef is FocusTriggerParameters)
            {
                FocusTriggerParameters parameters = (FocusTriggerParameters)objectRef;

                return (_product.Equals(parameters._product) && _dexResource.Equals(parameters._dexResource)
                            && _focusType == parameters._focusType && _attachType == parameters._attachType);
            }

            return false;
        }

        #endregion
    }
}
