/*
 * Resource enumeration modes, numbered implicitly: All 0, BySeries 1, ByName 2.
 */
namespace Jalvanix.DexToNET
{
	internal enum ResourceEnumMode : int
	{
		All,
		BySeries,
		ByName
	}
}
