/*
 * Gathers Boolean values from IDataHandler callbacks into a bool array, filled from slot 0 in call
 * order. The array is sized either by the constructor or by the first Int16 callback. After that
 * only Boolean callbacks are accepted, and every other callback throws NotSupportedException.
 * Reset returns the handler to its starting state for reuse.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class BoolArrayDataHandler: IDataHandler 
    {
        #region	Member Variables
        private bool[]			_array;
        private Int16			_fixedSize;
        private Int32			_valueIndex;
        #endregion

        #region	Constructors
        public BoolArrayDataHandler()
        {
            _fixedSize = -1;
            this.Reset();
        }

        public BoolArrayDataHandler(Int16 arraySize)
        {
            _fixedSize = arraySize;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Returns the handler's own array, not a copy. A later Reset replaces the field, but a
        /// caller still holding the old array keeps its values.
        /// </summary>
        public bool[] Array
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
                this._array = new bool[this._fixedSize];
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

        /// <summary>
        /// Pre-increments the index from -1, so the first value goes to slot 0. A value past the
        /// last slot throws IndexOutOfRangeException, and unfilled slots stay false.
        /// </summary>
        void IDataHandler.ReturnBooleanValue(Boolean data)
        { 
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnTinyIntegerValue(byte data)
        { 
            throw new NotSupportedException();
        }

        /// <summary>
        /// An Int16 is accepted only as the length of a still-unsized array. Once the array exists,
        /// including when a fixed size was given, an Int16 throws.
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            if (this._array == null)
            {
                this._array = new bool[data];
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

        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        { 
            throw new NotSupportedException();
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
