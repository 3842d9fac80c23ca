using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
    /// <summary>
    /// Represents an individual product/component within a Dex application
    /// </summary>
    public sealed class DexProduct
    {
        #region Private Variables
        private readonly DexApplication _dexApp;
        private readonly short _productId;
        private readonly string _productIdString;
        private string _productName;
        private DexDataTypeCollection _datatypes;
        private DexFieldCollection _fields;
        private DexCompositeCollection _composites;
        private DexFormatCollection _formats;
        private DexConstantCollection _constants;
        private DexGlobalFieldCollection _globals;
        private DexMessageCollection _messages;
        private DexFormCollection _forms;
        private DexTableCollection _tables;
        private DexReportCollection _reports;
        private DexMethodCollection _procedures;
        private DexMethodCollection _functions;
        #endregion


        #region Internal Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DexProduct"/> class.
        /// </summary>
        /// <param name="dexApp">The <see cref="DexApplication"/> that will be the owner of this instance.</param>
        /// <param name="productId">The product.</param>
        internal DexProduct(DexApplication dexApp, short productId) : this(dexApp, GetDexProductData(dexApp, productId))
        {
        }
        
        /// <summary>
        /// productData must be an (id, name) row. A null or empty name means the id was not found,
        /// and an exception is thrown before any child collection is created.
        /// </summary>
        internal DexProduct(DexApplication dexApp, object[] productData)
        {
            _dexApp = dexApp;
            _productId = (short)productData[0];
            _productIdString = _productId.ToString();
            _productName = (string)productData[1];
            if (_productName == null || _productName.Length == 0) {
                throw new ArgumentException("Invalid product id.", "productData");
            }

            // The child collections are only created here. They take this product as their owner
            // and load their contents on their own schedule.
            _datatypes = new DexDataTypeCollection(this);
            _fields = new DexFieldCollection(this);
            _composites = new DexCompositeCollection(this);
            _formats = new DexFormatCollection(this);
            _constants = new DexConstantCollection(this);
            _globals = new DexGlobalFieldCollection(this);
            _messages = new DexMessageCollection(this);
            _forms = new DexFormCollection(this);
            _tables = new DexTableCollection(this);
            _reports = new DexReportCollection(this);
            _procedures = new DexMethodCollection(this, DexMethodType.Procedure);
            _functions = new DexMethodCollection(this, DexMethodType.Function);
        }
        #endregion


        #region Public Properties

        /// <summary>
        /// Gets the Index.
        /// </summary>
        public short Id
        {
            get { return _productId; }
        }

        /// <summary>
        /// Gets the product id as a string.
        /// </summary>
        public string IdString
        {
            get { return _productIdString; }
        }

        /// <summary>
        /// Gets the Name of the product.
        /// </summary>
        public string Name
        {
            get { return _productName; }
        }

        /// <summary>
        /// Gets the <see cref="DexApplication"/> that is the owner of this instance.
        /// </summary>
        public DexApplication Application
        {
            get { return _dexApp; }
        }


        #region Collections

        /// <summary>
        /// Gets the <see cref="DexDataType"/> child items.
        /// </summary>
        public DexDataTypeCollection DataTypes
        {
            get { return _datatypes; }
        }

        /// <summary>
        /// Gets the <see cref="DexField"/> child items.
        /// </summary>
        public DexFieldCollection Fields
        {
            get { return _fields; }
        }

        /// <summary>
        /// Gets the <see cref="DexComposite"/> child items.
        /// </summary>
        public DexCompositeCollection Composites
        {
            get { return _composites; }
        }

        /// <summary>
        /// Gets the <see cref="DexFormat"/> child items.
        /// </summary>
        public DexFormatCollection Formats
        {
            get { return _formats; }
        }

        /// <summary>
        /// Gets the <see cref="DexConstant"/> child items.
        /// </summary>
        public DexConstantCollection Constants
        {
            get { return _constants; }
        }

        /// <summary>
        /// Gets the <see cref="DexGlobalField"/> child items.
        /// </summary>
        public DexGlobalFieldCollection Globals
        {
            get { return _globals; }
        }

        /// <summary>
        /// Gets the <see cref="DexMessage"/> child items.
        /// </summary>
        public DexMessageCollection Messages
        {
            get { return _messages; }
        }

        /// <summary>
        /// Gets the <see cref="DexForm"/> child items.
        /// </summary>
        public DexFormCollection Forms
        {
            get { return _forms; }
        }

        /// <summary>
        /// Gets the <see cref="DexTable"/> child items.
        /// </summary>
        public DexTableCollection Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// Gets the <see cref="DexReport"/> child items.
        /// </summary>
        public DexReportCollection Reports
        {
            get { return _reports; }
        }

        /// <summary>
        /// Gets the child <see cref="DexMethod"/> procedures.
        /// </summary>
        public DexMethodCollection Procedures
        {
            get { return _procedures; }
        }

        /// <summary>
        /// Gets the child <see cref="DexMethod"/> functions.
        /// </summary>
        public DexMethodCollection Functions
        {
            get { return _functions; }
        }
        #endregion

        #endregion


        #region Public Methods

        /// <summary>
        /// Gets all resources within the product.
        /// </summary>
        /// <param name="resType">The resource type to search for.</param>
        /// <param name="series">An optional table series to search for.</param>
        /// <param name="namePattern">A pattern to match resource names against.</param>
        /// <param name="caseSensitive">Determines whether <paramref name="namePattern"/> takes into account case in its matching.</param>
        /// <returns>A <see cref="DexResource"/> array containing the matched resources in the product.</returns>
        public DexResource[] GetResources(DexResourceSearchType resType, int series, string namePattern, bool caseSensitive)
        {
            Handlers.ResourceListDataHandler rh;
            if (namePattern == null) {
                // 1024 is passed as a size hint to the handler. A null pattern selects the
                // constructor without name matching, so every found resource is returned.
                rh = new Handlers.ResourceListDataHandler((DexResourceType)resType, 1024);
            } else {
                rh = new Handlers.ResourceListDataHandler((DexResourceType)resType, 1024, namePattern, caseSensitive);
            }

            using (DexScript script = _dexApp.CreateScript(rh)) {
                script.Locals.Add("lMaxInt", DexPrimitiveDataType.Integer);
                script.Locals.Add("lResId", DexPrimitiveDataType.Integer);
                script.Locals.Add("lResName", DexPrimitiveDataType.String);

                script.Append("fill lMaxInt;\r\n");
                // Products other than 1 scan ids from 22000 up to lMaxInt - 1. Product 1 in
                // runtime mode scans only 0 to 21999. Otherwise product 1 scans the full range 0
                // to lMaxInt - 1. These bounds must stay the same as the ones in
                // DexReportCollection.EnumeratedReports, or the two listings will disagree.
                if (_productId > 1) {
                    script.Append("for lResId = 22000 to (lMaxInt - 1) do\r\n");
                } else if (_dexApp.IsRuntimeMode) {
                    script.Append("for lResId = 0 to 21999 do\r\n");
                } else {
                    script.Append("for lResId = 0 to (lMaxInt - 1) do\r\n");
                }
                script.Append("lResName = Resource_GetResourceName(");
                script.Append(this.IdString);
                script.Append(", ");
                script.Append((int)resType);
                script.Append(", lResId);\r\n");
                // Resource_GetResourceName returns the literal "[Not Found]" for an id with no
                // resource, and it can also return an empty string. Both are skipped, so only real
                // names reach the handler.
                script.Append("if lResName <> \"[Not Found]\" then\r\n");
                script.Append("if length(lResName) > 0 then\r\n");

                // The series filter applies only to table searches with a positive series. A
                // series of 0 or below turns the filter off. The extra "if" opened here is closed
                // by the matching check further down, so the two conditions must stay identical.
                if (resType == DexResourceSearchType.Table && series > 0) {
                    script.Locals.Add("lSeries", DexPrimitiveDataType.Integer);
                    script.Append("lSeries = Table_GetSeries(");
                    script.Append(_productIdString);
                    script.Append(", lResName);\r\n");
                    script.Append("if lSeries = ");
                    script.Append(series);
                    script.Append(" then\r\n");
                }

                // For message searches the returned name is the message text from getmsg, not the
                // resource name.
                if (resType == DexResourceSearchType.Message) {
                    script.AddIntegerAndStringReturnStatement("lResId", "getmsg(lResId)");
                } else {
                    script.AddIntegerAndStringReturnStatement("lResId", "lResName");
                }

                // This closes the series "if" opened above. It must come before the two "end if"
                // lines that close the name checks.
                if (resType == DexResourceSearchType.Table && series > 0) {
                    script.Append("end if;\r\n");
                }

                script.Append("end if;\r\n");
                script.Append("end if;\r\n");
                script.Append("end for;\r\n");
                // The script runs in the context of this product. Results arrive through rh, which
                // is read only after the script has been disposed.
                script.Execute(this);
            }
            return rh.Array;
        }
        
        /// <summary>
        /// Gets all resources within the product.
        /// </summary>
        /// <param name="resType">The resource type to search for.</param>
        /// <param name="namePattern">A pattern to match resource names against.</param>
        /// <param name="caseSensitive">Determines whether <paramref name="namePattern"/> takes into account case in its matching.</param>
        /// <returns>A <see cref="DexResource"/> array containing the matched resources in the product.</returns>
        public DexResource[] GetResources(DexResourceSearchType resType, string namePattern, bool caseSensitive)
        {
            return this.GetResources(resType, 0, namePattern, caseSensitive);
        }

        /// <summary>
        /// Gets all resources within the product.
        /// </summary>
        /// <param name="resType">The resource type to search for.</param>
        /// <param name="series">An optional table series to search for.</param>
        /// <returns>A <see cref="DexResource"/> array containing the matched resources in the product.</returns>
        public DexResource[] GetResources(DexResourceSearchType resType, int series)
        {
            return this.GetResources(resType, series, null, false);
        }

        /// <summary>
        /// Gets all resources within the product.
        /// </summary>
        /// <param name="resType">The resource type to search for.</param>
        /// <returns>A <see cref="DexResource"/> array containing the matched resources in the product.</returns>
        public DexResource[] GetResources(DexResourceSearchType resType)
        {
            return this.GetResources(resType, 0, null, false);
        }


        /// <summary>
        /// Returns the Product as a string in the format of "ProductId - ProductName"
        /// </summary>
        public override string ToString()
        {
            // The id is zero-padded to five characters. For example, id 258 with name "Sales"
            // gives "00258 - Sales".
            return this.IdString.PadLeft(5, '0') + " - " + this.Name;
        }

        /// <summary>
        /// Gets a hash code for this instance that identifies it uniquely among all DexProducts.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses only the id, while Equals also compares the owning application. Equal
            // products therefore always hash alike, and products with the same id in different
            // applications merely share a bucket.
            return _productIdString.GetHashCode();
        }

        /// <summary>
        ///  Returns a boolean value indicating if the instance equals another instance. Equals is true when all property values are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DexProduct) {
                DexProduct dexProd = (DexProduct)obj;
                return (_productId == dexProd._productId && _dexApp.Equals(dexProd._dexApp));
            }
            return false;
        }
        #endregion

        #region Internal Methods
        internal short GetResourceId(DexResourceType resourceType, string resourceName)
        {
            // The handler expects exactly one returned value, which is the resolved id.
            Handlers.ArrayDataHandler rh = new Handlers.ArrayDataHandler((short)1);
            using (DexScript script = _dexApp.CreateScript(rh)) {
                script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
                script.Append("lResourceId = Resource_GetID(");
                script.Append(this.IdString);
                script.Append(", ");
                script.Append((int)resourceType);
                script.Append(", ");
                // The name is passed through EscapeString so that quotes in it cannot end the
                // script string literal early.
                script.Append(DexApplication.EscapeString(resourceName));
                script.Append(");\r\n");
                script.AddIntegerReturnStatement("lResourceId");
                script.Execute(this);
            }
            // An id below 1 means the name did not resolve to a resource, so an exception is
            // thrown instead of returning it.
            short resId = rh.GetInt16(0);
            if (resId < 1) {
                throw new ArgumentException("Invalid resource name.", "resourceName");
            }
            return resId;
        }
        #endregion

        #region Private/Static Methods
        /// <summary>
        /// This runs a script that returns one row of (product id, product name) for the given id.
        /// The constructor rejects an empty name as an unknown product.
        /// </summary>
        private static object[] GetDexProductData(DexApplication dexApp, short productId)
        {
            MultiDimensionalArrayDataHandler adh = new MultiDimensionalArrayDataHandler(2);
            using (DexScript script = dexApp.CreateScript(adh)) {
                // The returned "1" appears to announce the number of rows that follow, mirroring
                // the 256, 1536 and 1792 values used for report listing.
                script.AddIntegerReturnStatement("1");
                script.Append("lProductId = " + Convert.ToString(productId) + ";\r\n");
                DexProduct.AppendCommonDataReturnLogic(script);
                // This runs under product 0 because the DexProduct does not exist yet.
                script.Execute((short)0);
            }
            return (object[])adh.DataRows[0];
        }

        /// <summary>
        /// This is shared so that every caller declares lProductId and returns the (id, name) pair
        /// in the same layout, which the DexProduct constructor reads as productData[0] and
        /// productData[1].
        /// </summary>
        internal static void AppendCommonDataReturnLogic(DexScript script)
        {
            script.Locals.Add("lProductId", DexPrimitiveDataType.Integer);
            script.AddIntegerAndStringReturnStatement("lProductId", "Launch_GetProdName(lProductId)");
        }
        #endregion
    }
    
    /// <summary>
    /// A collection of <see cref="DexReport"/> objects.
    /// </summary>
    public sealed class DexReportCollection : IEnumerable
    {
        private DexProduct _product;
        private DexReport[] _enumeratedReports;
        private Hashtable _reportsByName = new Hashtable();
        
        internal DexReportCollection(DexProduct product)
        {
            _product = product;
        }

        /// <summary>
        /// Gets the owning product.
        /// </summary>
        public DexProduct Product
        {
            get { return _product; }
        }

        /// <summary>
        /// Looks up an individual <see cref="DexReport"/> by name.
        /// </summary>
        public DexReport this[string reportName]
        {
            // The lookup checks the cache first. For products other than 1 it then tries the main
            // product. If both fail, it resolves the name in this product, and a name that does
            // not exist makes DexReport throw ArgumentOutOfRangeException without caching
            // anything.
            get {
                DexReport report = (DexReport)this._reportsByName[reportName];
                if (report != null) {
                    return report;
                }
                if (this.Product.Id > 1) {
                    try {
                        // The main product's indexer throws ArgumentOutOfRangeException when the
                        // report is not found there, and that exception is caught below.
                        return (this.Product.Application.MainProduct.Reports[reportName]);
                    }
                    catch (ArgumentOutOfRangeException) {
                        // Can't find it in MainApp either.  Continue to validate it in current product.
                    }
                }
                report = new DexReport(_product, reportName);
                // The report is cached only after it has been built successfully.
                this._reportsByName.Add(reportName, report);
                return report;
            }
        }

        /// <summary>
        /// Gets a report at a given index in a collection.
        /// </summary>
        public DexReport this[int index]
        {
            get { return this.EnumeratedReports[index]; }
        }

        /// <summary>
        /// Gets the number of <see cref="DexReport"/> items in the collection.
        /// </summary>
        public int Count
        {
            get { return this.EnumeratedReports.Length; }
        }
        
        private DexReport[] EnumeratedReports
        {
            get
            {
                // The full list is built once, on first use, and then reused. Reports added to the
                // product later are not seen by it.
                if (_enumeratedReports == null) {
                    DexApplication dexApp = _product.Application;
                    object[][] objDataRows;
                    MultiDimensionalArrayDataHandler adh = new MultiDimensionalArrayDataHandler(2);
                    DexReport dexRep;
                    using (DexScript script = dexApp.CreateScript(adh)) {
                        if (_product.Id > 1) {
                            // Each branch returns a different leading integer before the rows: 256
                            // for products other than 1, 1536 for product 1 in runtime mode, and
                            // 1792 otherwise. The id ranges follow the same split used in
                            // GetResources.
                            script.AddIntegerReturnStatement("256");
                            script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
                        } else if (dexApp.IsRuntimeMode) {
                            script.AddIntegerReturnStatement("1536");
                            script.Append("for lResourceId = 0 to 21999 do\r\n");
                        } else {
                            script.AddIntegerReturnStatement("1792");
                            script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
                        }
                        script.Append("lReportName = Resource_GetResourceName(");
                        script.Append(_product.IdString);
                        script.Append(", ");
                        // 23 is the resource type number passed for reports. The same number is
                        // used in GetDexReportData.
                        script.Append(23);
                        script.Append(", lResourceId);\r\n");
                        script.Append("if lReportName <> \"[Not Found]\" then\r\n");
                        script.Append("if length(lReportName) > 0 then\r\n");
                        DexReport.AppendCommonDataReturnLogic(script);
                        script.Append("end if;\r\n");
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        script.Execute(_product);
                    }
                    objDataRows = (object[][])adh.DataRows;
                    _enumeratedReports = new DexReport[objDataRows.Length];
                    for (int i = 0; i < objDataRows.Length; i++) {
                        // A report already created by name lookup is reused, so the two indexers
                        // return the same instance for the same report.
                        if (_reportsByName.ContainsKey((string)objDataRows[i][1])) {
                            dexRep = (DexReport)_reportsByName[(string)objDataRows[i][1]];
                        } else {
                            dexRep = new DexReport(_product, objDataRows[i]);
                            _reportsByName.Add(dexRep.Name, dexRep);
                        }
                        _enumeratedReports[i] = dexRep;
                    }
                }
                return _enumeratedReports;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.EnumeratedReports.GetEnumerator();
        }
    }

    /// <summary>
    /// Represents a report within a product.
    /// </summary>
    public sealed class DexReport : IDexResource
    {
        private DexProduct _product;
        private short _resourceId;
        private string _name;

        /// <summary>
        /// reportData must be an (id, name) row. An id below 1, an empty name, or a "[not found]"
        /// name in any letter case means the report does not exist.
        /// </summary>
        internal DexReport(DexProduct product, object[] reportData)
        {
            _product = product;
            _resourceId = (short)reportData[0];
            _name = (string)reportData[1];
            if (_resourceId < 1 || _name == null || _name.Length == 0 || _name.ToLower().Equals("[not found]")) {
                throw new ArgumentOutOfRangeException("reportData", "Report not found.");
            }
        }

        internal DexReport(DexProduct product, string name) : this(product, GetDexReportData(product, name))
        {
        }

        /// <summary>
        /// Gets the report name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the quoted report name.
        /// </summary>
        public string QualifiedName
        {
            // This wraps the name in single quotes for use as a script identifier. The name itself
            // is not escaped.
            get { return "'" + _name + "'"; }
        }

        /// <summary>
        /// Gets the resource Id.
        /// </summary>
        public short ResourceId
        {
            get { return _resourceId; }
        }

        /// <summary>
        /// Gets an internal identifier of the object.
        /// </summary>
        public DexResourceType ResourceType
        {
            get { return DexResourceType.Report; }
        }

        /// <summary>
        /// Gets the Dex product that contains this report.
        /// </summary>
        public DexProduct Product
        {
            get { return _product; }
        }

        /// <summary>
        /// Runs the report.
        /// </summary>
        public void Run()
        {
            this.Run(null, null, null, null, DexReportDestinations.AskUser, DexReportExportType.None, null, null);
        }

        /// <summary>
        /// Runs the report.
        /// </summary>
        public void Run(DexReportDestinations destination, DexReportExportType exportType, string exportFilename)
        {
            this.Run(null, null, null, null, destination, exportType, exportFilename, null);
        }

        /// <summary>
        /// Runs the report.
        /// </summary>
        public void Run(string restrictions, string sortBy, string key, string[] legends, DexReportDestinations destination, DexReportExportType exportType, string exportFilename, string printerSettings)
        {
            using (DexScript script = _product.Application.CreateScript()) {
                script.Append("run report ");
                script.Append(this.QualifiedName);
                // restrictions, sortBy, key and printerSettings are appended to the script as they
                // are. Null or empty values leave their clause out.
                if (restrictions != null && restrictions.Length > 0) {
                    script.Append(" with restriction ");
                    script.Append(restrictions);
                }
                if (sortBy != null && sortBy.Length > 0) {
                    script.Append(" sort by ");
                    script.Append(sortBy);
                }
                if (key != null && key.Length > 0) {
                    // A key that parses as an int produces "by number <key>". Any other key
                    // produces "by <key>".
                    try {
                        int.Parse(key);
                        script.Append(" by number ");
                    } catch (FormatException) {
                        script.Append(" by ");
                    }
                    script.Append(key);
                }
                // Legends are written as a comma-separated list of quoted strings. For example,
                // {"A","B"} becomes legends "A", "B". A quote inside a legend is doubled.
                if (legends != null && legends.Length > 0) {
                    script.Append(" legends ");
                    for (int i = 0; i < legends.Length; i++) {
                        if (i != 0) {
                            script.Append(", ");
                        }
                        script.AppendEscapedString(legends[i]);
                    }
                }
                // AskUser leaves out the destination clause entirely. Any other value writes the
                // screen and printer flags, then the export pair when the Export flag is set.
                if (destination != DexReportDestinations.AskUser) {
                    script.Append(" destination ");
                    if ((destination & DexReportDestinations.Screen) == DexReportDestinations.Screen) {
                        script.Append(true);
                    } else {
                        script.Append(false);
                    }
                    script.Append(", ");
                    if ((destination & DexReportDestinations.Printer) == DexReportDestinations.Printer) {
                        script.Append(true);
                    } else {
                        script.Append(false);
                    }
                    // The Export flag requires both a type other than None and a non-empty
                    // filename, or an exception is thrown.
                    if ((destination & DexReportDestinations.Export) == DexReportDestinations.Export) {
                        if (exportType == DexReportExportType.None) {
                            throw new ArgumentException("A valid export type must be specified because an export destination has be specified.", "exportType");
                        }
                        if (exportFilename == null || exportFilename.Length < 1) {
                            throw new ArgumentException("A valid export filename must be specified because an export destination has be specified.", "exportFilename");
                        }

                        script.Append(", ");
                        script.Append((int)exportType);
                        script.Append(", Path_MakeGeneric(");
                        script.Append(DexApplication.EscapeString(exportFilename));
                        script.Append(")");
                    }
                }
                if (printerSettings != null && printerSettings.Length > 0) {
                    script.Append(" printer ");
                    script.Append(printerSettings);
                }
                script.Append(";");
                script.Execute(_product);
            }
        }


        /// <summary>
        /// Returns the Report as a string in the format of "Name"
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Gets a hash code for this instance that identifies it uniquely among all DexReports.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is the resource id alone, while Equals compares the product and the quoted
            // name.
            return _resourceId;
        }
        /// <summary>
        ///  Returns a boolean value indicating if the instance equals another instance. Equals is true when all property values are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DexReport) {
                DexReport dexForm = (DexReport)obj;
                return (_product.Equals(dexForm._product) && (this.QualifiedName.Equals(dexForm.QualifiedName)));
            }
            return false;
        }

        /// <summary>
        /// This returns one (id, name) row. An unknown name gives an id below 1, which the
        /// constructor rejects.
        /// </summary>
        private static object[] GetDexReportData(DexProduct product, string reportName)
        {
            MultiDimensionalArrayDataHandler adh = new MultiDimensionalArrayDataHandler(2);
            using (DexScript script = product.Application.CreateScript(adh)) {
                script.AddIntegerReturnStatement("1");
                script.Append("lReportName = ");
                script.Append(DexApplication.EscapeString(reportName));
                script.Append(";\r\n");
				script.Append("lResourceId = Resource_GetID(");
                script.Append(product.IdString);
                script.Append(", ");
				script.Append(23);
                script.Append(", lReportName);\r\n");
                DexReport.AppendCommonDataReturnLogic(script);
                script.Execute(product);
            }
            return (object[])adh.DataRows[0];
        }

        /// <summary>
        /// This declares the two locals and returns them as an integer and string pair. The shared
        /// layout is read by the constructor as reportData[0] and reportData[1].
        /// </summary>
        internal static void AppendCommonDataReturnLogic(DexScript script)
        {
            script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
            script.Locals.Add("lReportName", DexPrimitiveDataType.String);
            script.AddIntegerAndStringReturnStatement("lResourceId", "lReportName");
        }
    }

    /// <summary>
    /// Methods, Tables and Forms within Dex all share the same ResourceList.Contains logic.
    /// This structure encapsulates that commonality and adds methods for working with 
    /// resources in general.
    /// </summary>
    public struct DexResource
    {
        private DexResourceType _resourceType;
        private short _resourceId;
        private string _name;
        
        /// <summary>
        /// Gets or Sets the resource type.
        /// </summary>
        public DexResourceType ResourceType
        {
            get { return _resourceType; }
            set { _resourceType = value; }
        }

        /// <summary>
        /// Gets or Sets the resource id.
        /// </summary>
        public short ResourceId
        {
            get { return _resourceId; }
            set { _resourceId = value; }
        }

        /// <summary>
        /// Gets or Sets the resource name.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        ///  Returns a boolean value indicating if the instance equals another instance. Equals is true when all property values are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality compares the type and id only; the name is ignored. The == and != operators
            // follow the same rule.
            if (obj is DexResource) {
                DexResource dexRes = (DexResource)obj;
                return (dexRes._resourceType == this._resourceType && dexRes._resourceId == this._resourceId);
            }
            return false;
        }

        /// <summary>
        /// Gets a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is the type XOR the id. For example, type 23 with id 5 gives 18.
            return ((int)_resourceType ^ _resourceId);
        }

        /// <summary>
        /// Returns the DexResource as a string.  Ex., Method: CreateRecord
        /// </summary>
        public override string ToString()
        {
            return _resourceType.ToString() + ": " + _name;
        }


        /// <summary>
        /// The equality operator.
        /// </summary>
        public static bool operator == (DexResource res1, DexResource res2)
        {
            return (res1._resourceType == res2._resourceType && res1._resourceId == res2._resourceId);
        }

        /// <summary>
        /// The inequality operator.
        /// </summary>
        public static bool operator != (DexResource res1, DexResource res2)
        {
            return (res1._resourceType != res2._resourceType || (!(res1._resourceId == res2._resourceId)));
        }
    }


    /// <summary>
    /// A collection of <see cref="DexScriptLocal"/> objects.
    /// </summary>
    public sealed class DexScriptLocalCollection : IEnumerable
    {
        private ArrayList _localsArray;
        private Hashtable _localsHash;
        private int _renderedLength;

        internal DexScriptLocalCollection()
        {
            this.Clear();
        }

        /// <summary>
        /// Gets a <see cref="DexScriptLocal"/> object by name.
        /// </summary>
        public DexScriptLocal this[string localName]
        {
            get { return (DexScriptLocal)_localsHash[localName]; }
        }

        /// <summary>
        /// Gets a <see cref="DexScriptLocal"/> object by index.
        /// </summary>
        public DexScriptLocal this[int index]
        {
            get { return (DexScriptLocal)_localsArray[index]; }
        }

        /// <summary>
        /// Gets the number of <see cref="DexScriptLocal"/> items in the list.
        /// </summary>
        public int Count
        {
            get { return _localsArray.Count; }
        }

        internal int RenderedLength
        {
            get { return _renderedLength; }
        }

        /// <summary>
        /// Determines whether a local already exists.
        /// </summary>
        public bool Exists(string localName)
        {
            return (_localsHash[localName] != null);
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptLocal"/> object.
        /// </summary>
        public DexScriptLocal Add(string localName, string dataTypeName, int arraySize)
        {
            // Adding an existing name is allowed only if its definition is identical. In that case
            // the existing local is returned.
            DexScriptLocal dexLocal = (DexScriptLocal)_localsHash[localName];
            if (dexLocal == null) {
                dexLocal = new DexScriptLocal(localName, dataTypeName, arraySize);
                _localsArray.Add(dexLocal);
                _localsHash.Add(dexLocal.Name, dexLocal);
            } else if (!dexLocal.Equals(new DexScriptLocal(localName, dataTypeName, arraySize))) {
                throw new ArgumentException("A local with the specified name already exists but the data type does not match.");
            }
            // The rendered length is increased even when an existing local is returned, so adding
            // the same name twice counts its length twice.
            _renderedLength += dexLocal.RenderedLength;
            return dexLocal;
        }
        
        /// <summary>
        /// Adds a new <see cref="DexScriptLocal"/> object.
        /// </summary>
        public DexScriptLocal Add(string localName, string dataTypeName)
        {
            return this.Add(localName, dataTypeName, -1);
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptLocal"/> object.
        /// </summary>
        public DexScriptLocal Add(string localName, DexPrimitiveDataType dataType, int arraySize)
        {
            // The enum name is lower-cased to form the script type name. For example, Integer
            // becomes "integer".
            return this.Add(localName, dataType.ToString().ToLower(), arraySize);
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptLocal"/> object.
        /// </summary>
        public DexScriptLocal Add(string localName, DexPrimitiveDataType dataType)
        {
            return this.Add(localName, dataType.ToString().ToLower(), -1);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _localsArray.GetEnumerator();
        }

        /// <summary>
        /// Removes all <see cref="DexScriptLocal"/> items in the list.
        /// </summary>
        public void Clear()
        {
            _localsArray = new ArrayList();
            _localsHash = new Hashtable();
            _renderedLength = 0;
        }
    }
    
    /// <summary>
    /// Represents a DexScript Local in a DexScript.
    /// </summary>
    public sealed class DexScriptLocal
    {
        private string _localName;
        private string _dataTypeName;
        private int _arraySize;
        private string _renderedValue;

        internal DexScriptLocal(string localName, string dataTypeName, int arraySize)
        {
            _localName = localName;
            // A type name containing a space is wrapped in single quotes, unless it is already
            // quoted or is the keyword "anonymous field".
            if (dataTypeName.IndexOf(" ") >= 0 && !dataTypeName.StartsWith("'") && !dataTypeName.Equals("anonymous field")) {
                _dataTypeName = '\'' + dataTypeName + '\'';
            } else {
                _dataTypeName = dataTypeName;
            }
            _arraySize = arraySize;
            // The declaration is rendered once here. For example, ("x", "integer", 3) becomes
            // "local integer x[3];" followed by CRLF. A size of 0 or below means the local is not
            // an array.
            _renderedValue = "local " + _dataTypeName + " " + _localName;
            if (_arraySize > 0) {
                _renderedValue += "[" + Convert.ToString(_arraySize) + "]";
            }
            _renderedValue += ";\r\n";
        }

        /// <summary>
        /// Gets the local name.
        /// </summary>
        public string Name
        {
            get { return _localName; }
        }

        /// <summary>
        /// Gets the data type name.
        /// </summary>
        public string DataTypeName
        {
            get { return _dataTypeName; }
        }

        /// <summary>
        /// Gets the array size or -1 if the local is not an array.
        /// </summary>
        public int ArraySize
        {
            get { return _arraySize; }
        }
        
        internal int RenderedLength
        {
            get
            {
                return _renderedValue.Length;
            }
        }

        internal void RenderToScript(System.Text.StringBuilder buffer)
        {
            buffer.Append(_renderedValue);
        }

        /// <summary>
        /// Returns the local name as a string.
        /// </summary>
        public override string ToString()
        {
            return _localName;
        }
        /// <summary>
        /// Gets a hash code for this instance that identifies it uniquely among all DexScriptLocals.
        /// </summary>
        public override int GetHashCode()
        {
            return _localName.GetHashCode();
        }
        /// <summary>
        /// Determines whether the specified object is a DexScriptLocal object that refers to the same local.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DexScriptLocal) {
                DexScriptLocal dexLocal = (DexScriptLocal)obj;
                return _localName.Equals(dexLocal._localName) && 
                    _dataTypeName.Equals(dexLocal._dataTypeName) && 
                    _arraySize == dexLocal._arraySize;
            }
            return false;
        }
    }
    
    /// <summary>
    /// A collection of <see cref="DexScriptParameter"/> objects.
    /// </summary>
    public sealed class DexScriptParameterCollection : IEnumerable
    {
        private ArrayList _paramsArray;
        private Hashtable _paramsHash;
        private int _renderedLength;

        internal DexScriptParameterCollection()
        {
            this.Clear();
        }

        /// <summary>
        /// Gets a <see cref="DexScriptParameter"/> object by name.
        /// </summary>
        public DexScriptParameter this[string paramName]
        {
            get { return (DexScriptParameter)_paramsHash[paramName]; }
        }

        /// <summary>
        /// Gets a <see cref="DexScriptParameter"/> object by index.
        /// </summary>
        public DexScriptParameter this[int index]
        {
            get { return (DexScriptParameter)_paramsArray[index]; }
        }

        /// <summary>
        /// Gets the number of <see cref="DexScriptParameter"/> items in the list.
        /// </summary>
        public int Count
        {
            get { return _paramsArray.Count; }
        }

        internal int RenderedLength
        {
            get { return _renderedLength; }
        }

        /// <summary>
        /// Determines whether a param already exists.
        /// </summary>
        public bool Exists(string paramName)
        {
            return (_paramsHash.ContainsKey(paramName));
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptParameter"/> object.
        /// </summary>
        public DexScriptParameter Add(string paramName, string dataTypeName, int arraySize, DexParameterDirection paramDirection)
        {
            // Adding an existing name is allowed only if the type, direction and size all match.
            // In that case the existing parameter is returned.
            DexScriptParameter dexParam = (DexScriptParameter)_paramsHash[paramName];
            if (dexParam == null) {
                dexParam = new DexScriptParameter(paramName, dataTypeName, arraySize, paramDirection);
                _paramsArray.Add(dexParam);
                _paramsHash.Add(dexParam.Name, dexParam);
            } else if (!dexParam.Equals(new DexScriptParameter(paramName, dataTypeName, arraySize, paramDirection)) || 
                dexParam.Direction != paramDirection) {
                throw new ArgumentException("A parameter with the specified name already exists but its definition does not match.");
            }
            // As with locals, the length is increased even when an existing parameter is returned.
            _renderedLength += dexParam.RenderedLength;
            return dexParam;
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptParameter"/> object.
        /// </summary>
        public DexScriptParameter Add(string paramName, string dataTypeName, DexParameterDirection paramDirection)
        {
            return this.Add(paramName, dataTypeName, -1, paramDirection);
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptParameter"/> object.
        /// </summary>
        public DexScriptParameter Add(string paramName, DexPrimitiveDataType dataType, int arraySize, DexParameterDirection paramDirection)
        {
            return this.Add(paramName, dataType.ToString().ToLower(), arraySize, paramDirection);
        }

        /// <summary>
        /// Adds a new <see cref="DexScriptParameter"/> object.
        /// </summary>
        public DexScriptParameter Add(string paramName, DexPrimitiveDataType dataType, DexParameterDirection paramDirection)
        {
            return this.Add(paramName, dataType.ToString().ToLower(), -1, paramDirection);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _paramsArray.GetEnumerator();
        }

        /// <summary>
        /// Removes all <see cref="DexScriptParameter"/> items in the list.
        /// </summary>
        public void Clear()
        {
            _paramsArray = new ArrayList();
            _paramsHash = new Hashtable();
            _renderedLength = 0;
        }
    }
    
    /// <summary>
    /// Represents a DexScript Parameter in a DexMethod.
    /// </summary>
    public sealed class DexScriptParameter
    {
        private string _paramName;
        private DexParameterDirection _direction;
        private string _dataTypeName;
        private int _arraySize;
        private string _renderedValue;

        internal DexScriptParameter(string paramName, string dataTypeName, int arraySize, DexParameterDirection paramDirection)
        {
            _paramName = paramName;
            if (dataTypeName.IndexOf(" ") >= 0 && !dataTypeName.StartsWith("'") && !dataTypeName.Equals("anonymous field")) {
                _dataTypeName = '\'' + dataTypeName + '\'';
            } else {
                _dataTypeName = dataTypeName;
            }
            _arraySize = arraySize;
            _direction = paramDirection;
            // A ReturnValue parameter renders as "function returns". Any other direction renders
            // as its lower-cased enum name.
            if (_direction != DexParameterDirection.ReturnValue) {
                _renderedValue = _direction.ToString().ToLower();
            } else {
                _renderedValue = "function returns";
            }
            _renderedValue += ' ' + _dataTypeName + ' ' + _paramName;
            if (_arraySize > 0) {
                _renderedValue += "[" + Convert.ToString(_arraySize) + "]";
            }
            _renderedValue += ";\r\n";
        }

        /// <summary>
        /// Gets the parameter name.
        /// </summary>
        public string Name
        {
            get { return _paramName; }
        }

        /// <summary>
        /// Gets the data type name.
        /// </summary>
        public string DataTypeName
        {
            get { return _dataTypeName; }
        }

        /// <summary>
        /// Gets the array size or -1 if the param is not an array.
        /// </summary>
        public int ArraySize
        {
            get { return _arraySize; }
        }

        /// <summary>
        /// Gets the paramater transfer direction.
        /// </summary>
        public DexParameterDirection Direction
        {
            get { return _direction; }
        }
        
        internal int RenderedLength
        {
            get
            {
                return _renderedValue.Length;
            }
        }

        internal void RenderToScript(System.Text.StringBuilder buffer)
        {
            buffer.Append(_renderedValue);
        }

        /// <summary>
        /// Returns the parameter name as a string.
        /// </summary>
        public override string ToString()
        {
            return _paramName;
        }
        /// <summary>
        /// Gets a hash code for this instance that identifies it uniquely among all DexScriptParameters.
        /// </summary>
        public override int GetHashCode()
        {
            return _paramName.GetHashCode();
        }
        /// <summary>
        /// Determines whether the specified object is a DexScriptParameter object that refers to the same parameter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DexScriptParameter) {
                DexScriptParameter dexParam = (DexScriptParameter)obj;
                // Direction is not compared in Equals.
                return _paramName.Equals(dexParam._paramName) && 
                    _dataTypeName.Equals(dexParam._dataTypeName) && 
                    _arraySize == dexParam._arraySize;
            }
            return false;
        }
    }
}
