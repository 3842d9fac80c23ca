/*
 * System colour identifiers stored as short values. Named colours run consecutively from
 * ActiveBorder 15297 to ButtonBorder 15333, with None at zero, so each colour's code is 15297 plus
 * its position in the list; for example Desktop, ten places after ActiveBorder, is 15307.
 */
namespace Jalvanix.DexToNET
{
	public enum DexSystemColors : short
	{
		None = 0,
		ActiveBorder = 15297,
		ActiveTitleBar = 15298,
		ActiveTitleBarText = 15299,
		ApplicationWorkspace = 15300,
		ButtonFace = 15301,
		ButtonDarkShadow = 15302,
		ButtonLightShadow = 15303,
		ButtonShadow = 15304,
		ButtonHighlight = 15305,
		ButtonText = 15306,
		Desktop = 15307,
		DisabledText = 15308,
		Highlight = 15309,
		HighlightText = 15310,
		InactiveBorder = 15311,
		InactiveTitleBar = 15312,
		InactiveTitleBarText = 15313,
		MenuBar = 15314,
		MenuText = 15315,
		Scrollbars = 15316,
		Tooltip = 15317,
		TooltipText = 15318,
		WindowBackground = 15319,
		WindowFrame = 15320,
		WindowText = 15321,
		StatusArea = 15322,
		ListHeader1 = 15323,
		ListHeader1Text = 15324,
		ListHeader2 = 15325,
		ListHeader2Text = 15326,
		Toolbar = 15327,
		ListLine1 = 15328,
		ListLine1Text = 15329,
		ListLine2 = 15330,
		ListLine2Text = 15331,
		FieldBorder = 15332,
		ButtonBorder = 15333
	}
}
