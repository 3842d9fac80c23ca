/*
 * Resource kinds for enumeration, coded 40, 43, 44 and 45.
 */
namespace Jalvanix.DexToNET
{
	internal enum ResourceEnumResourceType : int
	{
		Forms = 40,
		Tables = 43,
		TableGroups = 44,
		Reports = 45
	}
}
