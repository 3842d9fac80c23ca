/*
 * Resource type codes as integers. Unknown25 and Unknown51 carry their numbers as names; Window 99
 * and Command 100 sit beyond the other codes, which stop at 68.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexResourceType : int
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
		Unknown25 = 25,
		Global = 26,
		Metafile = 28,
		MacPicture = 29,
		Message = 30,
		TableGroup = 42,
		Constant = 48,
		Unknown51 = 51,
		VirtualTable = 58,
		Function = 62,
		SourceObjectList = 68,
		Window = 99,
		Command = 100
	}
}
