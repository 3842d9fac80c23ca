/*
 * Primitive data types numbered implicitly from None 0 through ResId 12.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexPrimitiveDataType : int
	{
		None = 0,
		String,
		Text,
		Boolean,
		TinyInteger,
		Integer,
		Long,
		Currency,
		VCurrency,
		Reference,
		Date,
		Time,
		ResId
	}
}
