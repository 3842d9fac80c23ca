/*
 * Whether a trigger attaches before (1) or after (2) its target.
 */
namespace Jalvanix.DexToNET
{
	internal enum TriggerAttachType : short
	{
		Before = 1,
		After = 2
	}
}
