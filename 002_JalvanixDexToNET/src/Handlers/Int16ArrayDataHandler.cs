/*
 * Gathers Int16 values from IDataHandler callbacks into an Int16 array. Without a fixed size, the
 * first Int16 callback sets the array length and each later one is stored from slot 0 onward. With
 * a fixed size, every Int16 is stored. Other callbacks throw NotSupportedException, and Reset
 * returns the handler to its starting state.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class Int16ArrayDataHandler: IDataHandler 
    {
        #region	Member Variables
        private Int16[]			_array;
        /// <summary>
        /// -1 means the first Int16 callback fixes the length instead of being stored.
        /// </summary>
        private Int16			_fixedSize;
        private Int32			_valueIndex;
        #endregion

        #region	Constructors
        public Int16ArrayDataHandler()
        {
            _fixedSize = -1;
            this.Reset();
        }

        public Int16ArrayDataHandler(Int16 arraySize)
        {
            _fixedSize = arraySize;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Returns the handler's own array, which stays null until it has been sized.
        /// </summary>
        public Int16[] Array
        {
            get
            {
                return _array;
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
                this._array = new Int16[this._fixedSize];
            }

            // -1 is one before the first slot, since each store pre-increments the index.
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

        /// <summary>
        /// With no fixed size, calls of 3, 10, 20 and 30 produce an array of 10, 20 and 30. A
        /// further value after that throws IndexOutOfRangeException.
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            if (this._array == null)
            {
                this._array = new Int16[data];
            }
            else
            {
                this._valueIndex++;
                this._array[this._valueIndex] = data;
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

        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        { 
            throw new NotSupportedException();
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
