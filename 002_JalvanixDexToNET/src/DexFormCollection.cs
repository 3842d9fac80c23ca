using System;
using System.Collections;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a collection of DexForms.
	/// </summary>
	public sealed class DexFormCollection : IEnumerable
	{
		/// <summary>
		/// Forms are cached by name and by resource ID, and both caches hold the same instances.
		/// _enumeratedForms is filled once, on first use of Count, the int indexer or enumeration,
		/// and is never refreshed.
		/// </summary>
		private DexProduct _product;
		private Hashtable _formsByName = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private Hashtable _formsById = new Hashtable();
		private DexForm[] _enumeratedForms;

		internal DexFormCollection(DexProduct product)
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
		/// Gets the DexForm object with the specified name.
		/// </summary>
		/// <param name="formName">The name of the form to return.</param>
		/// <returns>The DexForm with the specified name.</returns>
		public DexForm this[string formName]
		{
			get
			{
				// Hashtable returns null for a missing key, so a cache miss falls through instead
				// of throwing.
				DexForm value = (DexForm)_formsByName[formName];

				if (value != null)
				{
					return value;
				}
				
				// A product other than the main one may use forms of the main product, so those
				// are tried first. ArgumentOutOfRangeException means the main product has no such
				// form, and the lookup continues in this product. A form found in the main product
				// is not cached here.
				if (_product.Id > 1)
				{
					try
					{
						return _product.Application.MainProduct.Forms[formName];
					}
					catch (ArgumentOutOfRangeException)
					{
						// Continue
					}
				}

				// The DexForm constructor throws ArgumentOutOfRangeException for an unknown form,
				// so nothing is cached for a bad name. The entry is keyed by the name as passed, and
				// names compare ignoring case, as the runtime compares them.
				value = new DexForm(_product, formName);
				_formsByName.Add(formName, value);
				_formsById.Add(value.ResourceId, value);
				return value;
			}
		}

		/// <summary>
		/// Gets the DexForm object with the specified resource ID.
		/// </summary>
		/// <param name="resourceId">The resource ID of the form to return.</param>
		/// <returns>The DexForm object for the specified resource ID.</returns>
		public DexForm this[short resourceId]
		{
			get
			{
				// Keys in _formsById are boxed shorts, so only a short argument matches them. This
				// is also why this overload, and not the int one, takes short.
				DexForm value = (DexForm)_formsById[resourceId];

				if (value != null)
				{
					return value;
				}

				// Only IDs below 22000 are tried in the main product. IDs from 22000 up are
				// searched only in the product itself, the same split the enumeration script uses.
				if (resourceId < 22000 && _product.Id > 1)
				{
					try
					{
						return _product.Application.MainProduct.Forms[resourceId];
					}
					catch (ArgumentOutOfRangeException)
					{
						// Continue
					}
				}

				value = new DexForm(_product, resourceId);
				_formsByName.Add(value.Name, value);
				_formsById.Add(value.ResourceId, value);
				return value;
			}
		}

		/// <summary>
		/// Gets the form at the specified index.
		/// </summary>
		public DexForm this[int index]
		{
			get
			{
				return this.EnumeratedForms[index];
			}
		}

		/// <summary>
		/// Gets the number of forms in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.EnumeratedForms.Length;
			}
		}

		private DexForm[] EnumeratedForms
		{
			get
			{
				if (_enumeratedForms == null)
				{
					DexApplication dexApp = _product.Application;
					MultiDimensionalArrayDataHandler handler =
						new MultiDimensionalArrayDataHandler(2);

					using (DexScript script = dexApp.CreateScript(handler))
					{
						// Resource ID ranges scanned: 22000 to MAXINT - 1 for products other than
						// the main one, 0 to 21999 for the main product in runtime mode, and
						// otherwise 0 to MAXINT - 1.
						if (_product.Id > 1)
						{
							script.AddIntegerReturnStatement("512");
							script.Append("for lResourceId = 22000 to (MAXINT - 1) do\r\n");
						}
						else if (dexApp.IsRuntimeMode)
						{
							script.AddIntegerReturnStatement("2000");
							script.Append("for lResourceId = 0 to 21999 do\r\n");
						}
						else
						{
							script.AddIntegerReturnStatement("2000");
							script.Append("for lResourceId = 0 to (MAXINT - 1) do\r\n");
						}

						script.Append("lFormName = ");
						script.Append("Resource_GetResourceName(");
						script.Append(_product.IdString);
						script.Append(", ");
						script.Append(2); // Form Type
						script.Append(", lResourceId);\r\n");
						// IDs with no form return "[Not Found]" or an empty name, and no row is
						// returned for them.
						script.Append("if lFormName <> \"[Not Found]\" then\r\n");
						script.Append("if length(lFormName) > 0 then\r\n");
						DexForm.AppendCommonDataReturnLogic(script);
						script.Append("end if;\r\n");
						script.Append("end if;\r\n");
						script.Append("end for;\r\n");
						script.Execute(_product);
					}

					object[][] dexFormData = handler.DataRows;
					_enumeratedForms = new DexForm[dexFormData.Length];

					DexForm dexForm;
					for (int i = 0; i < dexFormData.Length; i++)
					{
						// Each row is [resourceId, name]. Forms already created by an indexer are
						// reused, so a given name always maps to one instance.
						if (_formsByName.ContainsKey((string)dexFormData[i][1]))
						{
							dexForm = (DexForm)_formsByName[(string)dexFormData[i][1]];
						}
						else
						{
							dexForm = new DexForm(_product, dexFormData[i]);
							_formsByName.Add(dexForm.Name, dexForm);
							_formsById.Add(dexForm.ResourceId, dexForm);
						}

						_enumeratedForms[i] = dexForm;
					}
				}

				return _enumeratedForms;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.EnumeratedForms.GetEnumerator();
		}
	}
}
