/*
 * Gathers Boolean values from IDataHandler callbacks into a growing list, so no count has to
 * arrive first. Every callback other than the Boolean one throws NotSupportedException. Reset
 * empties the list so the handler can be reused.
 */
using System;
using System.Collections;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class BoolListDataHandler : IDataHandler
    {
        #region	Member Variables
        private ArrayList	_arrayList;
        #endregion

        #region	Constructors
        public BoolListDataHandler()
        {
            this._arrayList = new ArrayList();
            // The list was just created, so this Reset leaves it empty as it already was.
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Copies the list into a new bool array on each read. Changes made to that array do not
        /// reach the list.
        /// </summary>
        public bool[] Array
        {
            get
            {
                return (bool[])this._arrayList.ToArray(typeof(bool));
            }
        }

        /// <summary>
        /// Unlike Array, this is the live list itself. Whatever a caller adds or removes here
        /// changes what the handler holds.
        /// </summary>
        public System.Collections.ArrayList List
        {
            get
            {
                return this._arrayList;
            }
        }
        #endregion

        #region	IDataHandler Implementation
        public void Reset()
        {
            this._arrayList.Clear();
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
            // Each value is boxed and appended in call order.
            this._arrayList.Add(data);
        }

        void IDataHandler.ReturnTinyIntegerValue(byte data)
        { 
            throw new NotSupportedException();
        }

        void IDataHandler.ReturnIntegerValue(Int16 data)
        { 
            throw new NotSupportedException();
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
