/*
 * Trigger kinds as short codes, from FormMenu 1 to FormMenuCommand 6.
 */
namespace Jalvanix.DexToNET
{
	internal enum DexTriggerType : short
	{
		FormMenu = 1,
		Focus = 2,
		Method = 3,
		Database = 4,
		Command = 5,
		FormMenuCommand = 6
	}
}
