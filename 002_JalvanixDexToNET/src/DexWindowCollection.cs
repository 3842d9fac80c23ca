/*
 * Holds a form's ordinary DexWindow objects, filled on first use. Count, both indexers and
 * enumeration call the form's EnumerateWindows when nothing has been stored yet, and that call
 * supplies the array through Fill, which accepts it only once.
 */
using System;
using System.Collections;

#pragma warning disable 1591

namespace Jalvanix.DexToNET
{
	public sealed class DexWindowCollection : IEnumerable
	{
		private DexForm _form;
		private DexWindow[] _enumeratedWindows;
		private Hashtable _windowsByName = new Hashtable();
		internal DexWindowCollection(DexForm form)
		{
			_form = form;
		}	
		public DexForm Form
		{
			get { return _form; }
		}
		public DexWindow this[string windowName]
		{
			get {
				int windowCount = Count; // makes sure enumerations are already performed
				DexWindow resultWindow;
				resultWindow = (DexWindow) _windowsByName[windowName];
				if (resultWindow == null) {
					throw new ArgumentOutOfRangeException("windowName", windowName, "Window \"" + windowName + "\" not found in form \"" + _form.Name + "\".");
				}
				return resultWindow;
			}
		}

		/// <summary>
		/// An index out of range throws IndexOutOfRangeException from the underlying array.
		/// </summary>
		public DexWindow this[int index]	{
			get { return EnumeratedWindows[index]; }
		}

		public int Count	{
			get { return EnumeratedWindows.Length; }
		}

		private DexWindow[] EnumeratedWindows	{
			get {
				if (_enumeratedWindows == null) {
					_form.EnumerateWindows();
				}
				return _enumeratedWindows;
			}
		}

		/// <summary>
		/// A second fill throws. A duplicate name makes Hashtable.Add throw after the array has
		/// already been stored.
		/// </summary>
		internal void Fill(DexWindow[] windows)
		{
			if (_enumeratedWindows != null) {
				throw new InvalidOperationException("DexWindowCollection has already been filled.");
			}
			_enumeratedWindows = windows;
			foreach (DexWindow window in windows) {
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
