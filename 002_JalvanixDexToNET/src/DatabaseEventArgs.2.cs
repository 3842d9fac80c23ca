/*
 * Declares the handler signature for events that carry DatabaseEventArgs data.
 */
namespace Jalvanix.DexToNET
{
	public delegate void DatabaseEventHandler(object sender, DatabaseEventArgs e);
}
