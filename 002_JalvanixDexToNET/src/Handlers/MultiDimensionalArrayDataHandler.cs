/*
 * Builds a table of rows from a flat stream of IDataHandler callbacks. Each value goes into the
 * next cell, and a new row of object cells starts whenever the current one is full. Before any
 * values, Int16 callbacks act as a header. Without a fixed column count, the first one sets the
 * column count and the next one the initial row capacity; with a fixed count, the first one is the
 * capacity. DataRows copies the rows out as a jagged array.
 */
using System;
using System.Collections;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class MultiDimensionalArrayDataHandler: IDataHandler
    {
        #region	Member Variables
        private ArrayList	_dataRows;
        private Int32		_fixedColumnCount;
        private Int32		_columnCount;
        private Int32		_columnIndex;
        /// <summary>
        /// Starts at -1 so the first new row becomes row 0.
        /// </summary>
        private Int32		_rowIndex;
        #endregion

        #region	Constructors
        public MultiDimensionalArrayDataHandler()
        {
            this._fixedColumnCount = -1;
            this.Reset();
        }

        public MultiDimensionalArrayDataHandler(Int32 columnCount)
        {
            _fixedColumnCount = columnCount;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        public Object[][] DataRows
        {
            get
            {
                return (object[][])this._dataRows.ToArray(typeof(object[]));
            }
        }
        #endregion

        #region	IDataHandler Implementation
        public void Reset()
        {
            this._dataRows = null;
            this._rowIndex = -1;

            if (this._fixedColumnCount == -1)
            {
                this._columnCount = -1;
                this._columnIndex = -1;
            }
            else
            {
                this._columnCount = this._fixedColumnCount;
                // Starting the column index at the column count makes the first IncrementIndexes
                // roll over and open row 0.
                this._columnIndex = this._fixedColumnCount;
            }
        }

        /// <summary>
        /// Moves to the next cell; past the last column it wraps to column 0 and appends a fresh
        /// row. For example, with 2 columns, values a, b, c give rows [a, b] and [c, null].
        /// </summary>
        private void IncrementIndexes()
        {
            this._columnIndex++;

            if (this._columnIndex >= this._columnCount)
            {
                this._columnIndex = 0;
                this._rowIndex++;
                this._dataRows.Add(new Object[this._columnCount]);
            }
        }

        #region	Unsupported Members
        Boolean IDataHandler.Return()
        { 
            throw new NotSupportedException();
        }
        #endregion

        #region	Members Supported as Values
        /// <summary>
        /// Value callbacks add to the row list, so the header numbers that create it must arrive
        /// first.
        /// </summary>
        void IDataHandler.ReturnObjectValue(object data)
        {
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        void IDataHandler.ReturnBooleanValue(Boolean data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        void IDataHandler.ReturnTinyIntegerValue(byte data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        /// <summary>
        /// Once the row list exists, an Int16 is stored as an ordinary value. Before that, it is
        /// consumed as a header number.
        /// </summary>
        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            if (this._dataRows != null)
            {
                this.IncrementIndexes();
                ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
            }
            else
            {
                if (this._columnCount == -1)
                {
                    this._columnCount = data;
                    this._columnIndex = this._columnCount;
                }
                else
                {
                    // -1 requests no particular capacity, so 256 is used. Any other negative
                    // number makes ArrayList throw ArgumentOutOfRangeException.
                    if (data != -1)
						this._dataRows = new ArrayList(data);
                    else
                        this._dataRows = new ArrayList(256);
                }
            }
        }

        void IDataHandler.ReturnLongValue(Int32 data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        void IDataHandler.ReturnCurrencyValue(decimal data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        void IDataHandler.ReturnDateTimeValue(DateTime data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        void IDataHandler.ReturnStringValue(string data)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = data;
        }

        /// <summary>
        /// The pair fills two consecutive cells. These fall in two different rows when the number
        /// lands in the last column.
        /// </summary>
        void IDataHandler.ReturnIntegerAndStringValue(Int16 shortValue, string stringValue)
        { 
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = shortValue;
            this.IncrementIndexes();
            ((Object[])this._dataRows[this._rowIndex])[this._columnIndex] = stringValue;
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
