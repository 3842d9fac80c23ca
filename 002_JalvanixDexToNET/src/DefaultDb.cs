/*
 * Names the default database choice: none, system or company.
 */
namespace Jalvanix.DexToNET
{
	public enum DefaultDb : int
	{
		None = 0,
		System = 1,
		Company = 2
	}
}
