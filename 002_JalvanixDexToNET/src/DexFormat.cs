using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a Dexterity format.
	/// </summary>
	public sealed class DexFormat : IDexResource
	{
		private DexProduct _product;
		private short _resourceId;
		private string _name;

		/// <summary>
		/// formatData[0] must be a boxed short and formatData[1] a string, or the casts throw
		/// InvalidCastException. An ID below 1, an empty name or "[not found]" in any case throws
		/// ArgumentOutOfRangeException. DexFormatCollection depends on that exception type to fall
		/// back to another product.
		/// </summary>
		internal DexFormat(DexProduct product, object[] formatData)
		{
			_product = product;
			_resourceId = (short)formatData[0];
			_name = (string)formatData[1];

			if (_resourceId < 1 || _name == null || _name.Length == 0 ||
				_name.ToLower().Equals("[not found]"))
			{
				throw new ArgumentOutOfRangeException("formatData", "Format not found.");
			}
		}

		internal DexFormat(DexProduct product, string name) :
			this(product, GetDexFormatData(product, name))
		{
		}

		#region Public Instance Properties

		/// <summary>
		/// Gets the name of the Dexterity format.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Gets a Dexterity script fragment that qualifies the format's name.
		/// </summary>
		public string QualifiedName
		{
			get
			{
				// The name goes in single quotes for script text, with no escaping. For example,
				// Currency becomes 'Currency'.
				return "'" + _name + "'";
			}
		}

		/// <summary>
		/// Gets the resource ID of the Dexterity format.
		/// </summary>
		public short ResourceId
		{
			get
			{
				return _resourceId;
			}
		}
		
		/// <summary>
		/// Gets the resource type (Dexterity format).
		/// </summary>
		public DexResourceType ResourceType
		{
			get
			{
				return DexResourceType.Format;
			}
		}

		/// <summary>
		/// Gets the Dexterity product that owns this format.
		/// </summary>
		public DexProduct Product
		{
			get
			{
				return _product;
			}
		}

		#endregion Public Instance Properties

		#region Public Instance Methods

		/// <summary>
		/// Gets the name of the Dexterity format.
		/// </summary>
		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Gets the unique hash code, the resource ID.
		/// </summary>
		public override int GetHashCode()
		{
			// Equal formats share a resource ID, so this agrees with Equals. Formats from
			// different products may share a hash code, and Equals separates them by product and
			// case-sensitive name.
			return _resourceId;
		}

		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare with this instance.</param>
		/// <returns>true if the parameter is a DexFormat object and it represents the same resource, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is DexFormat)
			{
				DexFormat dexFormat = (DexFormat)obj;
				return _product.Equals(dexFormat._product) &&
					this.QualifiedName.Equals(dexFormat.QualifiedName);
			}

			return false;
		}

		#endregion Public Instance Methods

		#region Private Static Methods
		
		/// <summary>
		/// Returns the single row [resourceId, name] for the named format. The constructor's checks
		/// decide whether the format exists.
		/// </summary>
		private static object[] GetDexFormatData(DexProduct product, string formatName)
		{
			Handlers.MultiDimensionalArrayDataHandler handler = new Handlers.MultiDimensionalArrayDataHandler(2);

			using (DexScript script = product.Application.CreateScript(handler))
			{
				script.AddIntegerReturnStatement("1");
				script.Append("lFormatName = ");
				script.Append(DexApplication.EscapeString(formatName));
				script.Append(";\r\n");
				script.Append("lResourceId = Resource_GetID(");
				script.Append(product.IdString);
				script.Append(", ");
				script.Append(8); // Format Type
				script.Append(", lFormatName);\r\n");
				AppendCommonDataReturnLogic(script);
				script.Execute(product);
			}

			return handler.DataRows[0];
		}

		#endregion Private Static Methods

		#region Internal Static Methods

		/// <summary>
		/// Declares lResourceId and lFormatName and returns them as one row, in the order the
		/// constructor reads. Callers must assign exactly these local names.
		/// </summary>
		internal static void AppendCommonDataReturnLogic(DexScript script)
		{
			script.Locals.Add("lResourceId", DexPrimitiveDataType.Integer);
			script.Locals.Add("lFormatName", DexPrimitiveDataType.String);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lFormatName");
		}

		#endregion Internal Static Methods
	}
}
