/*
 * Gathers Int32 values from IDataHandler callbacks into an Int32 array. The length comes from the
 * constructor, or from a single Int16 callback while the array is still null. The values
 * themselves must arrive through the long (Int32) callback. Any further Int16 callback, and every
 * other callback, throws NotSupportedException. Reset returns the handler to its starting state.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class Int32ArrayDataHandler: IDataHandler 
    {
        #region	Member Variables
        private Int32[]		_array;
        private Int16		_fixedSize;
        private Int32		_valueIndex;
        #endregion

        #region	Constructors
        public Int32ArrayDataHandler()
        {
            _fixedSize = -1;
            this.Reset();
        }

        public Int32ArrayDataHandler(Int16 arraySize)
        {
            _fixedSize = arraySize;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Returns the handler's own array, which is null until sized. Unfilled slots stay 0.
        /// </summary>
        public Int32[] Array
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
                this._array = new Int32[this._fixedSize];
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

        /// <summary>
        /// The Int16 carries only the count. For example, 2 followed by long values 5 and 8 gives
        /// an array of 5 and 8.
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            if (this._array == null)
            {
                this._array = new Int32[data];
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Pre-increments from -1, so the first value goes to slot 0. More values than slots throws
        /// IndexOutOfRangeException.
        /// </summary>
        void IDataHandler.ReturnLongValue(Int32 data)
        { 
            this._valueIndex++;
            this._array[this._valueIndex] = data;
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
