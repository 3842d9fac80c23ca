/*
 * Collects the values passed to its IDataHandler callbacks into an object array, in call order,
 * and hands them back by index through typed getters. The array is either allocated at
 * construction with a fixed size, or left null until the first tiny-integer or Int16 callback,
 * whose value becomes the slot count. Every later callback fills the next slot. Reset restores
 * that starting state so one handler can be reused.
 */
using System;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class ArrayDataHandler: IDataHandler
    {
        #region	Member Variables
        /// <summary>
        /// Holds the received values. It stays null until sized when no fixed size was given.
        /// </summary>
        private object[]		_array;
        /// <summary>
        /// -1 means no fixed size, so the first integer callback decides the length.
        /// </summary>
        private Int16			_fixedSize;
        /// <summary>
        /// Index of the last filled slot. It starts at -1 and each store pre-increments it, so the
        /// first value lands in slot 0.
        /// </summary>
        private Int32			_valueIndex;
        #endregion

        #region	Constructors
        public ArrayDataHandler()
        {
            _fixedSize = -1;
            this.Reset();
        }

        public ArrayDataHandler(Int16 arraySize)
        {
            _fixedSize = arraySize;
            this.Reset();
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
                this._array = new Object[this._fixedSize];
            }

            this._valueIndex = -1;
        }

        #region	Convenice Methods
        public object GetObject(int index)
        {
            return this._array[index];
        }

        /// <summary>
        /// Strings come back unchanged; any other value is converted with Convert.ToString.
        /// </summary>
        public string GetString(int index)
        {
            if (this._array[index] is string)
                return (string)this._array[index];
            else
                return Convert.ToString(this._array[index]);
        }

        /// <summary>
        /// A non-Boolean value goes through GetByte. A stored "1" or 1 gives true, and an empty
        /// string gives 0 and therefore false.
        /// </summary>
        public bool GetBoolean(int index)
        {

            if (this._array[index] is Boolean)
                return (Boolean)this._array[index];
            else
                return Convert.ToBoolean(this.GetByte(index));
        }

        /// <summary>
        /// The numeric getters share one pattern: a value already of the target type is unboxed,
        /// and an empty string yields 0. Anything else goes through Convert, which throws for text
        /// that does not parse or for numbers out of range, such as 300 for a byte.
        /// </summary>
        public byte GetByte(int index)
        {
            if (this._array[index] is byte)
                return (byte)this._array[index];
            else if (this._array[index] is string)
            {
                if (((string)this._array[index]).Length == 0)
                    return 0;
                else
                    return Convert.ToByte(this._array[index]);
            }
            else
                return Convert.ToByte(this._array[index]);
        }

        public Int16 GetInt16(int index)
        {
            if (this._array[index] is Int16)
                return (Int16)this._array[index];
            else if (this._array[index] is string)
            {
                if (((string)this._array[index]).Length == 0)
                    return 0;
                else
                    return Convert.ToInt16(this._array[index]);
            }
            else
                return Convert.ToInt16(this._array[index]);
        }

        public Int32 GetInt32(int index)
        {
            if (this._array[index] is Int32)
                return (Int32)this._array[index];
            else if (this._array[index] is string)
            {
                if (((string)this._array[index]).Length == 0)
                    return 0;
                else
                    return Convert.ToInt32(this._array[index]);
            }
            else
                return Convert.ToInt32(this._array[index]);
        }

        public decimal GetDecimal(int index)
        {
            if (this._array[index] is Decimal)
                return (Decimal)this._array[index];
            else if (this._array[index] is string)
            {
                if (((string)this._array[index]).Length == 0)
                    return 0;
                else
                    return Convert.ToDecimal(this._array[index]);
            }
            else
                return Convert.ToDecimal(this._array[index]);
        }

        /// <summary>
        /// An empty string yields DateTime.MinValue instead of throwing.
        /// </summary>
        public DateTime GetDateTime(int index)
        {
            if (this._array[index] is DateTime)
                return (DateTime)this._array[index];
            else if (this._array[index] is string)
            {
                if (((string)this._array[index]).Length == 0)
                    return DateTime.MinValue;
                else
                    return Convert.ToDateTime(this._array[index]);
            }
            else
                return Convert.ToDateTime(this._array[index]);
        }
        #endregion

        #region Unsupported Members
        Boolean IDataHandler.Return()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Members Supported as Values
        /// <summary>
        /// Storing more values than the array has slots throws IndexOutOfRangeException.
        /// </summary>
        void IDataHandler.ReturnObjectValue(object data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnBooleanValue(Boolean data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        /// <summary>
        /// While the array is still null, this byte is taken as the slot count, not as a value. For
        /// example, with no fixed size, calls of 2, then 7, then 9 leave the array holding 7 and 9.
        /// </summary>
        void IDataHandler.ReturnTinyIntegerValue(byte data)
        {
            if (this._array != null)
            {
                this._valueIndex++;
                this._array[this._valueIndex] = data;
            }
            else
            {
                this._array = new Object[data];
            }
        }

        /// <summary>
        /// Follows the same sizing rule as the byte callback, but with an Int16 count.
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        {
            if (this._array != null)
            {
                this._valueIndex++;
                this._array[this._valueIndex] = data;
            }
            else
            {
                this._array = new Object[data];
            }
        }

        void IDataHandler.ReturnLongValue(Int32 data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnCurrencyValue(decimal data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnDateTimeValue(DateTime data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        void IDataHandler.ReturnStringValue(string data)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = data;
        }

        /// <summary>
        /// The pair takes two consecutive slots, the number first and then the string.
        /// </summary>
        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        {
            this._valueIndex++;
            this._array[this._valueIndex] = shortValue;
            this._valueIndex++;
            this._array[this._valueIndex] = stringValue;
        }
        #endregion

        #endregion
    }
}
