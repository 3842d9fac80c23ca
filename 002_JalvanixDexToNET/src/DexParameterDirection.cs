/*
 * Parameter directions numbered implicitly: In 0, Out 1, InOut 2, ReturnValue 3.
 */
using System.Runtime.InteropServices;

namespace Jalvanix.DexToNET
{
	public enum DexParameterDirection : int
	{
		In = 0,
		Out,
		InOut,
		ReturnValue
	}
}
