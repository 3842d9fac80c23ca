/*
 * Identifies which of up to three dialog buttons was chosen, or None.
 */
namespace Jalvanix.DexToNET
{
	public enum AskDialogResult : int
	{
		None = 0,
		Button1 = 1,
		Button2 = 2,
		Button3 = 3
	}
}
