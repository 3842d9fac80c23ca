using System;
using System.Drawing;
using System.Windows.Forms;
using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Exposes the underlying Win32 window controlling Dexterity's MDI client area
	/// so that a windowing library exposing IWin32Window (e.g., Windows Forms) may host
	/// children within it. Use DexApplication.MainWindow.ClientWindow to return this object.
	/// </summary>
	public class DexMDIClientWindow : IWin32Window
	{
		private DexApplication _dexApp;
		private NativeWindowController _window;

		internal DexMDIClientWindow(DexApplication dexApp, IntPtr handle)
		{
			_dexApp = dexApp;
			// Wraps an existing MDI client handle and does not create a window.
			_window = new NativeWindowController(handle);
		}

		/// <summary>
		/// Gets the handle to the client window (IWin32Window)
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return _window.Handle;
			}
		}

		/// <summary>
		/// Gets the client window size.
		/// </summary>
		public Size Size
		{
			get
			{
				// Read on every call, so the size follows any resizing of the client area.
				return _window.ClientRectangle.Size;
			}
		}
	}
}
