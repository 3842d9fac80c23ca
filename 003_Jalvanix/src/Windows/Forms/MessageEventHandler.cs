/*
 * Serializable delegate for subclassed window messages. Message and handled flag are passed by
 * ref, so handlers can alter them.
 */
using System;
using System.Windows.Forms;

namespace Jalvanix.Windows.Forms
{
    [Serializable]
    internal delegate void MessageEventHandler(
        NativeWindowSubclasser sender,
        ref System.Windows.Forms.Message message,
        ref bool messageHandled
        );
}
