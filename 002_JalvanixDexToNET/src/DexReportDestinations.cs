/*
 * Report destination flags; AskUser is zero, so Screen | Printer gives 6.
 */
using System;

namespace Jalvanix.DexToNET
{
	[Flags]
	public enum DexReportDestinations : int
	{
		AskUser = 0,
		Screen = 2,
		Printer = 4,
		Export = 8
	}
}
