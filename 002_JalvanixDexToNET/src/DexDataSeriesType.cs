/*
 * Data series codes 0 to 16. From 11 upward they differ from DexUISeriesType, so never cast
 * between the two.
 */
namespace Jalvanix.DexToNET
{
	public enum DexDataSeriesType : int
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
		PayrollTax = 11,
		Pathname = 12,
		DesignDocument = 13,
		Dexterity = 14,
		DexteritySystem = 15,
		ReportWriter = 16
	}
}
