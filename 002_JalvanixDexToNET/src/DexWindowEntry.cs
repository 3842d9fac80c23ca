/*
 * Declares a help request callback that takes the help kind plus form and window resource IDs.
 */
using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET
{
    internal delegate void HelpRequestEventHander( DexHelpType helpType,
		short formResourceId, short windowResourceId );
}
