/*
 * Caches the formats of one Dexterity product by name. Looking up a name builds a DexFormat from a
 * script query the first time, and reuses the cached object after that. The first Count, index or
 * enumeration call runs one script over a range of resource IDs and builds an array from the
 * results. That array reuses any instance already cached under the same name.
 */
using System;
using System.Collections;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a collection of DexFormats.
	/// </summary>
	public sealed class DexFormatCollection : IEnumerable
	{
		private DexProduct _product;
		/// <summary>
		/// Uses the default Hashtable comparer, so name keys compare case-sensitively.
		/// </summary>
		private Hashtable _formatsByName = new Hashtable();
		/// <summary>
		/// Stays null until the first Count, index or enumeration call, then is built once and
		/// never refreshed.
		/// </summary>
		private DexFormat[] _enumeratedFormats;

		internal DexFormatCollection(DexProduct product)
		{
			_product = product;
		}

		/// <summary>
		/// Gets the Dexterity product containing this collection.
		/// </summary>
		public DexProduct Product
		{
			get
			{
				return _product;
			}
		}

		/// <summary>
		/// Gets the DexFormat object with the specified name.
		/// </summary>
		/// <param name="formatName">The name of the format to return.</param>
		/// <returns>The DexFormat with the specified name.</returns>
		public DexFormat this[string formatName]
		{
			get
			{
				DexFormat value = (DexFormat)_formatsByName[formatName];
				if (value != null)
					return value;
				
				// A product with Id above 1 checks the main product first, and an
				// ArgumentOutOfRangeException from there falls through to this product. A form
				// found in the main product is returned without being cached here.
				if (_product.Id > 1)
				{
					try
					{
						return _product.Application.MainProduct.Formats[formatName];
					}
					catch (ArgumentOutOfRangeException)
					{
						// Continue
					}
				}

				// The DexFormat constructor throws ArgumentOutOfRangeException for an unknown
				// name, so only found formats reach the cache.
				value = new DexFormat(_product, formatName);
				_formatsByName.Add(formatName, value);
				return value;
			}
		}

		/// <summary>
		/// Gets the format at the specified index.
		/// </summary>
		public DexFormat this[int index]
		{
			get
			{
				// The first call runs the enumeration script, and an out-of-range index throws
				// from the array access.
				return this.EnumeratedFormats[index];
			}
		}

		/// <summary>
		/// Gets the number of Dexterity formats in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.EnumeratedFormats.Length;
			}
		}

		private DexFormat[] EnumeratedFormats
		{
			get
			{
				if (_enumeratedFormats == null)
				{
					DexApplication dexApp = _product.Application;
					MultiDimensionalArrayDataHandler handler = new MultiDimensionalArrayDataHandler(2);

					using (DexScript script = dexApp.CreateScript(handler))
					{
						// Products with Id above 1 scan from ID 22000 upward, and runtime mode
						// stops the main product at 21999.
						if (_product.Id > 1)
						{
							script.AddIntegerReturnStatement("128");
							script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
						}
						else if (dexApp.IsRuntimeMode)
						{
							script.AddIntegerReturnStatement("256");
							script.Append("for lResourceId = 0 to 21999 do\r\n");
						}
						else
						{
							script.AddIntegerReturnStatement("384");
							script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
						}

						script.Append("lFormatName = ");
						script.Append("Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						script.Append(8); // Format Type
						script.Append(", lResourceId);\r\n");
						// Rows are returned only for names that are non-empty and not "[Not
						// Found]", so each row holds an ID and a name the DexFormat constructor
						// accepts.
						script.Append("if lFormatName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lFormatName) > 0 then\r\n");
						DexFormat.AppendCommonDataReturnLogic(script);
						script.Append("end if;\r\n");
						script.Append("end if;\r\n");
						script.Append("end for;\r\n");
						script.Execute(_product);
					}

					object[][] dexFormatData = handler.DataRows;
					_enumeratedFormats = new DexFormat[dexFormatData.Length];

					DexFormat dexFormat;
					for (int i = 0; i < dexFormatData.Length; i++)
					{
						// Reusing the cached object lets the name indexer and the enumeration
						// return the same instance.
						if (_formatsByName.ContainsKey((string)dexFormatData[i][1]))
						{
							dexFormat = (DexFormat)_formatsByName[(string)dexFormatData[i][1]];
						}
						else
						{
							dexFormat = new DexFormat(_product, dexFormatData[i]);
							_formatsByName.Add(dexFormat.Name, dexFormat);
						}

						_enumeratedFormats[i] = dexFormat;
					}
				}

				return _enumeratedFormats;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.EnumeratedFormats.GetEnumerator();
		}
	}
}
