/*
 * Turns number-and-name pairs from IDataHandler callbacks into a DexResource array, tagging each
 * entry with the handler's expected resource type. The array length comes from the constructor, or
 * from a single Int16 callback while the array is null. The pairs then fill the array from slot 0
 * in call order. All other callbacks, and any further Int16, throw NotSupportedException, and
 * Reset returns to the starting state.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class ResourceArrayDataHandler : IDataHandler
    {
        #region	Member Variables
        private DexResource[]		_array;
        private Int16				_fixedSize;
        private Int32				_valueIndex;
        private DexResourceType		_resourceType;
        #endregion

        #region	Constructors
        public ResourceArrayDataHandler(DexResourceType expectedResourceType)
        {
            this._fixedSize = -1;
            this._resourceType = expectedResourceType;
            this.Reset();
        }

        public ResourceArrayDataHandler(DexResourceType expectedResourceType, Int16 arraySize)
        {
            this._fixedSize = arraySize;
            this._resourceType = expectedResourceType;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Returns the handler's own array, which is null until sized. Slots not yet filled stay
        /// null.
        /// </summary>
        public DexResource[] Array
        {
            get
            {
                return this._array;
            }
        }

        /// <summary>
        /// The setter affects only entries built after the change; entries already in the array
        /// keep their type.
        /// </summary>
        public DexResourceType ExpectedResourceType
        {
            get
            {
                return this._resourceType;
            }
            set
            {
                this._resourceType = value;
            }
        }
        #endregion

        #region	IDataHandler Implementation
        public void Reset()
        {
            if (this._fixedSize == -1)
            {
                this._array = null;
            }
            else
            {
                this._array = new DexResource[this._fixedSize];
            }
            this._valueIndex = -1;
        }

        #region	Unsupported Members
        Boolean IDataHandler.Return()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region	Members Supported as Values
        void IDataHandler.ReturnObjectValue(object data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnBooleanValue(Boolean data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnTinyIntegerValue(byte data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnIntegerValue(Int16 data)
        {
            if (this._array == null)
            {
                this._array = new DexResource[data];
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        void IDataHandler.ReturnLongValue(Int32 data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnCurrencyValue(decimal data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnDateTimeValue(DateTime data)
        {
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnStringValue(string data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each pair creates a new DexResource with the number as its id and the string as its
        /// name. For example, (12, "Orders") gives a resource of the expected type, id 12, named
        /// Orders. More pairs than slots throws IndexOutOfRangeException.
        /// </summary>
        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        {
            this._valueIndex++;

            this._array[this._valueIndex] = new DexResource();
            this._array[this._valueIndex].ResourceType = this._resourceType;
            this._array[this._valueIndex].ResourceId = shortValue;
            this._array[this._valueIndex].Name = stringValue;
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
