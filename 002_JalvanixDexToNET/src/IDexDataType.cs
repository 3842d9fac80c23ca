using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Encapsulates the data types defined in a Dexterity System
	/// </summary>
	public interface IDexDataType
	{
		string Name
		{
			get;
		}

		DexControlType ControlType
		{
			get;
		}

		DexPrimitiveDataType PrimitiveDataType
		{
			get;
		}

		/// <summary>
		/// The .NET type that matches this data type, given alongside the Dexterity primitive type.
		/// </summary>
		Type SystemDataType
		{
			get;
		}

		int StorageSize
		{
			get;
		}

		int KeyableLength
		{
			get;
		}

		int DecimalPlaces
		{
			get;
		}

		string[] StaticValues
		{
			get;
		}
	}
}
