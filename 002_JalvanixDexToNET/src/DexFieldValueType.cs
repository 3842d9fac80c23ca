/*
 * Describes a field value's shape as single, array or composite, with None at zero.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexFieldValueType : int
	{
		None = 0,
		Single = 1,
		Array = 2,
		Composite = 3
	}
}
