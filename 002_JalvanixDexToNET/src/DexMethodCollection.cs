/*
 * Lists a product's procedures or functions by running a script that walks a range of resource ids
 * and sends back the name of each resource found. The method type chosen at construction sets
 * which resources are read. A by-name Hashtable is shared by both indexers, so a name always maps
 * to one DexMethod instance. The name indexer creates entries on demand without running any
 * script, while the index indexer, Count and enumeration run the script once and cache the
 * resulting array.
 */
using System.Collections;

using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// A collection of methods.
	/// </summary>
	public sealed class DexMethodCollection : IEnumerable
	{
		private DexProduct _product;
        private DexMethodType _methodType;
        private DexMethod[] _enumeratedMethods;
        /// <summary>
        /// Filled both by name lookups and by enumeration; enumeration reuses entries already here
        /// instead of replacing them.
        /// </summary>
        private Hashtable _methodsByName = new Hashtable();

        internal DexMethodCollection(DexProduct product, DexMethodType methodType)
        {
            _product = product;
            _methodType = methodType;
        }

        /// <summary>
        /// The DexProduct from which the procedures were read from.
        /// </summary>
        public DexProduct Product
        {
            get { return _product; }
        }

        /// <summary>
        /// Gets the DexMethod with the specified name.
        /// </summary>
        public DexMethod this[string methodName]
        {
            get
            {
                // Hashtable yields null for a missing key instead of throwing, so an unknown name
                // creates and caches a new DexMethod without checking that the resource exists.
                DexMethod method = (DexMethod)_methodsByName[methodName];
                if (method == null)
                {
                    method = new DexMethod(_product, _methodType, methodName);
                    _methodsByName.Add(methodName, method);
                }
                return method;
            }
        }

        /// <summary>
        /// Gets the DexMethod at the specified index.
        /// </summary>
        public DexMethod this[int index]
        {
            get { return this.EnumeratedMethods[index]; }
        }

        /// <summary>
        /// The number of methods in the collection.
        /// </summary>
        public int Count
        {
            get { return this.EnumeratedMethods.Length; }
        }

        private DexMethod[] EnumeratedMethods
        {
            get
            {
                // The script runs only on first access; later calls return the cached array, so
                // methods looked up by name afterwards are not added to it.
                if (_enumeratedMethods == null)
                {
                    DexApplication dexApp = _product.Application;

                    object[][] dataRows;
                    MultiDimensionalArrayDataHandler dataHandler = new MultiDimensionalArrayDataHandler(2);
                    using (DexScript script = dexApp.CreateScript(dataHandler))
                    {
                        // Products with an id above 1 scan ids 22000 to MAXINT - 1. Lower ids scan
                        // 0 to 21999 in runtime mode and 0 to MAXINT - 1 otherwise. Each branch
                        // first adds an integer return statement with a fixed value set by the
                        // branch and method type; for a type other than Procedure or Function, no
                        // such statement is added.
                        if (_product.Id > 1)
                        {
                            script.AddIntegerReturnStatement("512");
                            script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
                        }
                        else if (dexApp.IsRuntimeMode)
                        {
                            switch (_methodType)
                            {
                                case (DexMethodType.Procedure):
                                    script.AddIntegerReturnStatement("5000");
                                    break;

                                case (DexMethodType.Function):
                                    script.AddIntegerReturnStatement("1024");
                                    break;
                            }
                            script.Append("for lResourceId = 0 to 21999 do\r\n");
                        }
                        else
                        {
                            switch (_methodType)
                            {
                                case (DexMethodType.Procedure):
                                    script.AddIntegerReturnStatement("5000");
                                    break;

                                case (DexMethodType.Function):
                                    script.AddIntegerReturnStatement("1536");
                                    break;
                            }
                            script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
                        }
                        // Each id is looked up by product id and method type number; ids that give
                        // "[Not Found]" or an empty name emit no row.
                        script.Append("lMethodName = Resource_GetResourceName(");
                        script.Append(_product.IdString);
                        script.Append(", ");
                        script.Append((int)_methodType);
                        script.Append(", lResourceId);\r\n");
                        script.Append("if lMethodName <> \"[Not Found]\" then\r\n");
                        script.Append("if length(lMethodName) > 0 then\r\n");
                        DexMethod.AppendCommonDataReturnLogic(script);
                        script.Append("end if;\r\n");
                        script.Append("end if;\r\n");
                        script.Append("end for;\r\n");
                        script.Execute(_product);
                    }
                    dataRows = dataHandler.DataRows;

                    // Column 1 of each row holds the method name; a name already cached reuses
                    // that object, so a DexMethod fetched earlier by name keeps its identity in
                    // the list.
                    _enumeratedMethods = new DexMethod[dataRows.Length];
                    for (int i = 0; i < dataRows.Length; i++)
                    {
                        DexMethod method;
                        if (_methodsByName.ContainsKey((string)dataRows[i][1]))
                        {
                            method = (DexMethod)_methodsByName[(string)dataRows[i][1]];
                        }
                        else
                        {
                            method = new DexMethod(_product, _methodType, dataRows[i]);
                            _methodsByName.Add(method.Name, method);
                        }
                        _enumeratedMethods[i] = method;
                    }
                }
                return _enumeratedMethods;
            }
        }

        /// <summary>
        /// Enumerates the cached array, so iterating twice does not run the script again.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.EnumeratedMethods.GetEnumerator();
        }
    }
}
