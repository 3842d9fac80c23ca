/*
 * Storage scope flags; System is zero, and the other scopes combine by bitwise OR.
 */
using System;

namespace Jalvanix.DexToNET
{
	[Flags]
	public enum DbStorageScope : short
	{
		System = 0,
		Company = 1,
		UserClass = 2,
		User = 4
	}
}
