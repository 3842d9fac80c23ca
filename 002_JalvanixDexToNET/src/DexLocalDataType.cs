using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents the data type of a Dexterity local variable.
	/// </summary>
	public sealed class DexLocalDataType : IDexDataType
	{
		/// <summary>
		/// Describes a local's type only through its control type. Name, StorageSize,
		/// KeyableLength, DecimalPlaces and StaticValues always throw NotSupportedException, so
		/// callers must not read them through IDexDataType.
		/// </summary>
		private IDexField _field;
		private DexControlType _controlType;

		internal DexLocalDataType(IDexField field, DexControlType controlType)
		{
			_field = field;
			_controlType = controlType;
		}
		
		/// <summary>
		/// Gets the type name of the local. This property is not supported.
		/// </summary>
		public string Name
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the type of field associated with the local (e.g., window field, local variable).
		/// </summary>
		public DexControlType ControlType
		{
			get
			{
				return _controlType;
			}
		}

		/// <summary>
		/// Gets the general Dexterity data type of the local variable.
		/// </summary>
		public DexPrimitiveDataType PrimitiveDataType
		{
			get
			{
				return DexApplication.DexControlTypeToDexPrimitiveDataType(_controlType);
			}
		}

		/// <summary>
		/// Gets the corresponding .NET Framework data type of the local variable.
		/// </summary>
		public Type SystemDataType
		{
			get
			{
				// A multi-select list box always reports UInt32, whatever its primitive type maps
				// to.
				if (this.ControlType == DexControlType.MultiSelectListBox)
				{
					return typeof(UInt32);
				}

				return DexApplication.DexPrimitiveDataTypeToSystemType(this.PrimitiveDataType);
			}
		}

		/// <summary>
		/// Gets the number of bytes required to store a value of this type. This property is not supported.
		/// </summary>
		public int StorageSize
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the maximum length of a key that may be formed based on the local variable value.
		/// This property is not supported.
		/// </summary>
		public int KeyableLength
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the number of decimal places in the value of the local variable.
		/// This property is not supported.
		/// </summary>
		public int DecimalPlaces
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the array of possible static text values that can be loaded into this
		/// local variable. This property is not supported.
		/// </summary>
		public string[] StaticValues
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Gets the name of the Dexterity local variable.
		/// </summary>
		public override string ToString()
		{
			return _field.Name;
		}

		/// <summary>
		/// Gets the unique hash code, qualified name.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash comes from the field's qualified name, while equality is delegated to the
			// field's Equals. Both follow from the wrapped field, not from the control type.
			return _field.QualifiedName.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified object is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare with this instance.</param>
		/// <returns>true if the parameter is a DexLocalDataType object and it represents the same resource, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is DexLocalDataType)
			{
				DexLocalDataType dexDataType = (DexLocalDataType)obj;
				return _field.Equals(dexDataType._field);
			}

			return false;
		}
	}
}
