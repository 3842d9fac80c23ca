using System;
using System.Collections;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a collection of tables.
	/// </summary>
	public sealed class DexTableCollection : IEnumerable
	{
		/// <summary>
		/// Tables are created lazily and cached by name here, so the name indexer and the
		/// enumeration share one DexTable instance per table name.
		/// </summary>
		private DexProduct _product;
		private DexTable[] _enumeratedTables;
		private Hashtable _tablesByName = new Hashtable();

		internal DexTableCollection(DexProduct product)
		{
			_product = product;
		}

		/// <summary>
		/// Returns the DexProduct this table collection is part of.
		/// </summary>
		public DexProduct Product
		{
			get {return _product;}
		}

		/// <summary>
		/// Returns the DexTable with the specified name.
		/// </summary>
		public DexTable this[string tableName]
		{
			get
			{
				// Check if the requested table has already been instantiated, and return it if so.
				DexTable t = (DexTable)_tablesByName[tableName];
				if (t != null) return t;

				// Special case, if this collection is part of a non-primary product, then lookup the table from the primary product,
				// since only primary product resources are accessible from within secondary products.
				if (_product.Id > 1)
				{
					// An ArgumentOutOfRangeException here means the main product has no such
					// table; it is swallowed so the lookup falls through to this product.
					try {return _product.Application.MainProduct.Tables[tableName];}
					catch (ArgumentOutOfRangeException) {}
				}
				
				// If the requested table hadn't been instantiated yet, do so now.
				// This constructor will throw an exception if the table can not be found.
				t = new DexTable(_product, tableName);
				// Add throws on a duplicate key, but the cache check above keeps this from being
				// reached for a name already stored.
				_tablesByName.Add(tableName, t);
				return t;
			}
		}

		/// <summary>
		/// Returns the DexTable at the specified index.  Throws
		/// IndexOutOfRangeException if the index is invalid.
		/// </summary>
		public DexTable this[int index]
		{
			// Indexing the array throws IndexOutOfRangeException for a negative index or one at or
			// past Count.
			get {return EnumeratedTables[index];}
		}

		/// <summary>
		/// Returns the number of tables in this collection.
		/// </summary>
		public int Count
		{
			// Reading Count runs the full enumeration script the first time it is called.
			get {return EnumeratedTables.Length;}
		}

		/// <summary>
		/// Enumerates all the tables in the product that this collection is part of.
		/// </summary>
		private DexTable[] EnumeratedTables
		{
			get
			{
				// Enumerate tables if they haven't been enumerated already.
				if (_enumeratedTables == null)
				{
					// The enumeration runs once; later calls return the cached array, so tables
					// added after the first call never show up.
					DexApplication dexApp = _product.Application;
					object[][] tableObjects;
					// The data handler expects seven values per row, in the order
					// AppendCommonDataReturnLogic writes them: ID, name, series, display name,
					// physical name, temp flag and DB type.
					Handlers.MultiDimensionalArrayDataHandler dataHandler = new Handlers.MultiDimensionalArrayDataHandler(7);

					using (DexScript script = dexApp.CreateScript(dataHandler))
					{
						script.Locals.Add("lMaxInt", DexPrimitiveDataType.Integer);
						script.Locals.Add("lResourceID", DexPrimitiveDataType.Integer);
						// fill sets lMaxInt to the largest integer value, which gives an open
						// upper bound for the resource ID loop.
						script.Append("fill lMaxInt;\r\n"); // Fill lMaxInt with the maximum integer value.

						// Iterate through all resource IDs in the range of app-generated tables and query for table-specific properties.
						if (_product.Id > 1)
						{
							// This return statement is emitted before the loop, so its value is
							// not one of the per-table rows.
							script.AddIntegerReturnStatement("256");
							// Secondary products only scan resource IDs from 22000 upward, the
							// range for app-generated tables.
							script.Append("for lResourceID = 22000 to (lMaxInt - 1) do\r\n");
						}
						else if (dexApp.IsRuntimeMode) // Tables defined in the .DX file.
						{
							script.AddIntegerReturnStatement("1500");
							script.Append("for lResourceID = 0 to 21999 do\r\n");
						}
						else
						{
							script.AddIntegerReturnStatement("1756");
							script.Append("for lResourceID = 0 to (lMaxInt - 1) do\r\n");
						}

						script.Append("lTableName = Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						// The literal 1 is the resource type argument; GetDexTableData passes the
						// same 1 to Resource_GetID.
						script.Append(1);
						script.Append(", lResourceID);\r\n");

						// Append logic to detect whether or not an actual table exists at the specified resource ID.
						// This is true if the resource name is not "[Not Found]", and the name exists (is not blank).
						script.Append("if lTableName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lTableName) > 0 then\r\n");

						// Append logic that sends common data about the specified table to the data handler.
						DexTable.AppendCommonDataReturnLogic(_product, script);

						// Close off the true logic branch of the IF statement and the FOR loop.
						script.Append("end if;\r\n");
						// Two end ifs close the "[Not Found]" check and the empty-name check
						// opened above.
						script.Append("end if;\r\n");
						script.Append("end for;\r\n");

						script.Execute(_product);
					}

					// Iterate through all the tables in this collection and instantiate a DexTable object for each,
					// passing in the result table information for that particular DexTable object.
					tableObjects = dataHandler.DataRows;
					// The array has one slot per returned row, so an empty result gives Count of 0
					// rather than null.
					_enumeratedTables = new DexTable[tableObjects.Length];

					for (int i = 0; i < tableObjects.Length; i++)
					{
						DexTable t;
						// A table already cached through the name indexer is reused, so the same
						// name always maps to one object.
						if (_tablesByName.ContainsKey((string)tableObjects[i][1]))
						{
							t = (DexTable)_tablesByName[(string)tableObjects[i][1]];
						}
						else
						{
							t = new DexTable(_product, tableObjects[i]);
							// The cache key is t.Name, which holds the same string as
							// tableObjects[i][1].
							_tablesByName.Add(t.Name, t);
						}
						_enumeratedTables[i] = t;
					}
				}
				return _enumeratedTables;
			}
		}

		// Implementation of IEnumerable
		IEnumerator IEnumerable.GetEnumerator() {return EnumeratedTables.GetEnumerator();}
	}
}
