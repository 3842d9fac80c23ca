/*
 * Searchable resource types, a subset of DexResourceType using the same numeric codes, so values
 * cast across unchanged.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexResourceSearchType : int
	{
		None = 0,
		Table = 1,
		Form = 2,
		TableKey = 5,
		DataType = 6,
		Composite = 7,
		Format = 8,
		String = 9,
		GenericPicture = 15,
		Field = 18,
		Procedure = 21,
		Report = 23,
		Metafile = 28,
		MacPicture = 29,
		Message = 30,
		TableGroup = 42,
		Constant = 48,
		Function = 62
	}
}
