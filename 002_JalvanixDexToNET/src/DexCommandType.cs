/*
 * Command type enumeration in which only None, with value zero, is defined.
 */
namespace Jalvanix.DexToNET
{
	public enum DexCommandType : short
	{
		None = 0
	}
}
