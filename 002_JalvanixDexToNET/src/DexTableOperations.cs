/*
 * Table operation flags are powers of two combined bitwise; Add | Update is 12.
 */
using System;

namespace Jalvanix.DexToNET
{
	[Flags]
	public enum DexTableOperations : short
	{
		None = 0,
		ReadWithoutLock = 1,
		ReadWithLock = 2,
		Add = 4,
		Update = 8,
		Delete = 16
	}
}
