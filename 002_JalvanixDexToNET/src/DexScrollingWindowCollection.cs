/*
 * A read-only collection of a form's scrolling windows, filled on first use and reachable by
 * position or by name. The first read of Count, either indexer or the enumerator calls the form's
 * EnumerateWindows. That call is expected to hand the array back through Fill, which accepts it
 * only once.
 */
using System;
using System.Collections;

#pragma warning disable 1591

namespace Jalvanix.DexToNET
{
	public sealed class DexScrollingWindowCollection : IEnumerable
	{
		private DexForm _form;
		private DexScrollingWindow[] _enumeratedWindows;
		private Hashtable _windowsByName = new Hashtable();
		internal DexScrollingWindowCollection(DexForm form)
		{
			_form = form;
		}
		public DexForm Form
		{
			get { return _form; }
		}
		public DexScrollingWindow this[string windowName]
		{
			get {
				int windowCount = Count; // makes sure enumerations are already performed
				DexScrollingWindow resultWindow;
				resultWindow = (DexScrollingWindow) _windowsByName[windowName];
				// Hashtable yields null for a missing key, which becomes an
				// ArgumentOutOfRangeException naming the form.
				if (resultWindow == null) {
					throw new ArgumentOutOfRangeException("windowName", windowName, "Window \"" + windowName + "\" not found in form \"" + _form.Name + "\".");
				}
				return resultWindow;
			}
		}
		
		public DexScrollingWindow this[int index]	{
			get { return EnumeratedWindows[index]; }
		}

		public int Count	{
			get { return EnumeratedWindows.Length; }
		}

		private DexScrollingWindow[] EnumeratedWindows	{
			get {
				if (_enumeratedWindows == null) {
					_form.EnumerateWindows();
				}
				return _enumeratedWindows;
			}
		}

		/// <summary>
		/// Throws if the collection is already filled. Names go into a Hashtable, whose Add throws
		/// on a duplicate window name.
		/// </summary>
		internal void Fill(DexScrollingWindow[] windows)
		{
			if (_enumeratedWindows != null) {
				throw new InvalidOperationException("DexScrollingWindowCollection has already been filled.");
			}
			_enumeratedWindows = windows;
			foreach (DexScrollingWindow window in windows) {
				_windowsByName.Add(window.Name, window);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return EnumeratedWindows.GetEnumerator();
		}	
	}
}
#pragma warning restore 1591
