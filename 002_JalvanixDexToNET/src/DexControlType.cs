/*
 * Control types as integer codes from 0 to 31. None and Integer share the value 0, so a zero value
 * cannot tell None from Integer, and a comparison against None also matches Integer.
 */
using System;

namespace Jalvanix.DexToNET
{
	public enum DexControlType : int
	{
		None = 0,
		Integer = 0,
		LongInteger = 1,
		Currency = 2,
		Real = 3,
		String = 4,
		Text = 5,
		DropDownList = 6,
		MultiSelectListBox = 7,
		NonNativeListBox = 8,
		RadioGroup = 9,
		ScrollingWindow = 10,
		RadioButton = 11,
		CheckBox = 12,
		ComboBox = 13,
		VisualSwitch = 14,
		Composite = 15,
		PushButton = 16,
		HorizontalListBox = 17,
		Date = 18,
		Time = 19,
		Boolean = 20,
		ListBox = 21,
		ProgressIndicator = 22,
		Picture = 23,
		TreeView = 24,
		ButtonDropList = 25,
		Unknown = 26,
		Invalid = 27,
		VCurrency = 28,
		TinyInteger = 29,
		Reference = 30,
		ListView = 31
	}
}
