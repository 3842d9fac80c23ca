/*
 * Database manager types as short codes, with Default at zero.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexDBType : short
	{
		Default = 0,
		CTree = 1,
		PSql = 2,
		Sql = 3,
		Memory = 4
	}
}
