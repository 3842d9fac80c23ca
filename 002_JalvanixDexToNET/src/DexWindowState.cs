/*
 * Window states as short codes, with no member holding the value 2.
 */
namespace Jalvanix.DexToNET
{
	internal enum DexWindowState : short
	{
		Unknown = 0,
		Normal = 1,
		Maximized = 3,
		Minimized = 4
	}
}
