/*
 * Handler for subclassed window messages; the message and its handled flag pass by reference, so
 * the handler can change both.
 */
using System;
using System.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
	[Serializable]
	internal delegate void MessageEventHandler( NativeWindowSubclasser sender,
		ref Message message, ref bool messageHandled );
}
