/*
 * Gathers string values from IDataHandler callbacks into a string array. The length comes from the
 * constructor, or from a single Int16 callback while the array is null. Strings then fill the
 * array from slot 0 in call order. Any further Int16, and every other callback, throws
 * NotSupportedException. Reset returns the handler to its starting state.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class StringArrayDataHandler: IDataHandler 
    {
        #region	Member Variables
        private string[]		_array;
        private Int16			_fixedSize;
        private Int32			_valueIndex;
        #endregion

        #region	Constructors
        public StringArrayDataHandler()
        {
            _fixedSize = -1;
            this.Reset();
        }

        public StringArrayDataHandler(Int16 arraySize)
        {
            _fixedSize = arraySize;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Returns the handler's own array, which is null until sized. Unfilled slots stay null.
        /// </summary>
        public string[] Array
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
                this._array = new string[this._fixedSize];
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
        /// The Int16 gives only the count. For example, 2 followed by strings "a" and "b" gives an
        /// array of "a" and "b".
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            if (this._array == null)
            {
                this._array = new string[data];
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

        /// <summary>
        /// Pre-increments from -1, so the first string goes to slot 0. A string past the last slot
        /// throws IndexOutOfRangeException.
        /// </summary>
        void IDataHandler.ReturnStringValue(string data)
        { 
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        { 
            throw new NotSupportedException();
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
