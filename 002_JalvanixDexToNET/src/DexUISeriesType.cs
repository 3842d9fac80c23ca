/*
 * UI series codes 0 to 15; from 11 upward they differ from the DexDataSeriesType numbering.
 */
namespace Jalvanix.DexToNET
{
	public enum DexUISeriesType : int
	{
		None = 0,
		Financial = 1,
		Sales = 2,
		Purchasing = 3,
		Inventory = 4,
		Payroll = 5,
		Project = 6,
		System = 7,
		Company = 8,
		OnlineDocumentation = 9,
		ThirdParty = 10,
		MacroSystem = 11,
		Palette = 12,
		Dexterity = 13,
		DexteritySystem = 14,
		ReportWriter = 15
	}
}
