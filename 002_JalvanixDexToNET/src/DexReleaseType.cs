/*
 * Release stages coded 0 to 5, with Unspecified as zero.
 */
namespace Jalvanix.DexToNET
{
	public enum DexReleaseType : int
	{
		Unspecified = 0,
		Alpha = 1,
		Beta = 2,
		Controlled = 3,
		General = 4,
		Maintenance = 5
	}
}
