/*
 * Turns number-and-name pairs from IDataHandler callbacks into a growing list of DexResource
 * entries, each tagged with the handler's expected resource type. When a name filter is given, the
 * constructor builds a PatternMatch from it. The pair callback then drops every pair whose name
 * does not match, so only matching resources are listed, in arrival order. All other callbacks
 * throw NotSupportedException. Reset empties the list but keeps the filter and the expected type.
 */
using System;
using System.Collections;

using Jalvanix.Text;

namespace Jalvanix.DexToNET.Handlers
{
    public sealed class ResourceListDataHandler : IDataHandler
    {
        #region	Member Variables
        private ArrayList		_arrayList;
        /// <summary>
        /// Null when no filter was given, in which case every pair is kept.
        /// </summary>
        private PatternMatch	_namePattern;
        private DexResourceType	_resourceType;
        #endregion

        #region	Constructors
        public ResourceListDataHandler(DexResourceType expectedResourceType)
        {
            this._arrayList = new ArrayList();
            this._resourceType = expectedResourceType;
            this.Reset();
        }

        /// <summary>
        /// The initial size sets only the list's starting capacity; the list still grows past it.
        /// </summary>
        public ResourceListDataHandler(DexResourceType expectedResourceType, Int32 initialListSize)
        {
            this._arrayList = new ArrayList(initialListSize);
            this._resourceType = expectedResourceType;
            this.Reset();
        }
        /// <summary>
        /// A null filter is rejected instead of being treated as no filter. The constructors
        /// without a filter cover that case.
        /// </summary>
        public ResourceListDataHandler(DexResourceType expectedResourceType, string nameFilter, 
                                        Boolean caseSensitiveFilter)
        {
            if (nameFilter == null)
            {
                throw new ArgumentNullException("nameFilter");
            }
            this._arrayList = new ArrayList();
            this._namePattern = new PatternMatch(nameFilter, caseSensitiveFilter);
            this._resourceType = expectedResourceType;
            this.Reset();
        }

        public ResourceListDataHandler(DexResourceType expectedResourceType, Int32 initialListSize, 
                                        string nameFilter, Boolean caseSensitiveFilter)
        {
            if (nameFilter == null)
            {
                throw new ArgumentNullException("nameFilter");
            }
            this._arrayList = new ArrayList(initialListSize);
            this._namePattern = new PatternMatch(nameFilter, caseSensitiveFilter);
            this._resourceType = expectedResourceType;
            this.Reset();
        }
        #endregion

        #region	Public Properties
        /// <summary>
        /// Copies the list into a new DexResource array on each read.
        /// </summary>
        public DexResource[] Array
        {
            get
            {
                return (DexResource[])this._arrayList.ToArray(typeof(DexResource));
            }
        }

        /// <summary>
        /// This is the live list, so changes made through it alter what the handler holds and what
        /// Array returns next.
        /// </summary>
        public System.Collections.ArrayList ResourceList
        {
            get
            {
                return this._arrayList;
            }
        }

        /// <summary>
        /// A changed type applies only to resources built after the change.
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
            throw new NotSupportedException();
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
            DexResource		resource;

            // A non-matching name returns before any resource is built, so filtered pairs leave
            // nothing in the list.
            if (this._namePattern != null)
            {
                if (this._namePattern.IsMatch(stringValue) == false)
                {
                    return;
                }
            }

            resource = new DexResource();
            resource.ResourceType = this._resourceType;
            resource.ResourceId = shortValue;
            resource.Name = stringValue;
            this._arrayList.Add(resource);
        }
        #endregion

        #endregion	// End IDataHandler Implementation
    }
}
