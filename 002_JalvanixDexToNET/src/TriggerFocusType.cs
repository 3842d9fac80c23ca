/*
 * Focus trigger events as short codes, from Pre 0 through Dialog 8.
 */
namespace Jalvanix.DexToNET
{
	internal enum TriggerFocusType : short
	{
		Pre = 0,
		Change = 1,
		Post = 2,
		Print = 3,
		Activate = 4,
		Fill = 5,
		Insert = 6,
		Delete = 7,
		Dialog = 8
	}
}
