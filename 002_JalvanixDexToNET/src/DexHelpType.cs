/*
 * Help request kinds as short codes, with no member for values 4 to 6.
 */
namespace Jalvanix.DexToNET
{
	internal enum DexHelpType : short
	{
		HelpKey = 1,
		WhatsThisField = 2,
		DialogHelp = 3,
		WhatsThisWindow = 7,
		WhatsThisMode = 8,
		Search = 9,
		Contents = 10
	}
}
