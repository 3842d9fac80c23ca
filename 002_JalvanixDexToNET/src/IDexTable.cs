using System.ComponentModel;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Encapsulates a table defined in a Dexterity System
	/// </summary>
	public interface IDexTable : IDexResource
	{
		/// <summary>
		/// Uses DexDataSeriesType, whose numbers differ from DexUISeriesType from 11 upward.
		/// </summary>
		DexDataSeriesType Series
		{
			get;
		}

		string DisplayName
		{
			get;
		}

		string PhysicalName
		{
			get;
		}

		DexProduct Product
		{
			get;
		}

		DexDBType DefaultDatabaseType
		{
			get;
		}

		bool IsTempTable
		{
			get;
		}

		DexTableFieldCollection Fields
		{
			get;
		}

		DexKeyCollection Keys
		{
			get;
		}
	}
}
