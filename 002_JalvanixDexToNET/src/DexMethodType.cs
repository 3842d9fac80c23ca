/*
 * Method kinds whose codes equal DexResourceType Procedure (21) and Function (62).
 */
namespace Jalvanix.DexToNET
{
	public enum DexMethodType : int
	{
		None = 0,
		Procedure = 21,
		Function = 62
	}
}
