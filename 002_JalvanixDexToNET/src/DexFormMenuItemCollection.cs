using System;
using System.Collections;
using Jalvanix.DexToNET.Handlers;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents a collection of DexFormMenuItems.
	/// </summary>
	public sealed class DexFormMenuItemCollection : IEnumerable
	{
		private DexForm _form;
		/// <summary>
		/// Items are keyed by menu text, compared case-sensitively. Adding text that is already
		/// present makes Hashtable.Add throw ArgumentException.
		/// </summary>
		private Hashtable _extrasMenusByText = new Hashtable();

		internal DexFormMenuItemCollection(DexForm form)
		{
			_form = form;
		}

		/// <summary>
		/// Gets the form containing this DexFormMenuItem.
		/// </summary>
		public DexForm Form
		{
			get
			{
				return _form;
			}
		}

		/// <summary>
		/// Gets the DexFormMenuItem object with the specified Windows Forms menu text.
		/// </summary>
		/// <param name="menuText">The Windows Forms menu text of the DexFormMenuItem to return.</param>
		/// <returns>The DexFormMenuItem with the specified menu text.</returns>
		public DexFormMenuItem this[string menuText]
		{
			get
			{
				DexFormMenuItem value = (DexFormMenuItem)_extrasMenusByText[menuText];

				if (value != null)
				{
					return value;
				}

				// Unlike form lookup, an unknown text is never created on demand, and the indexer
				// throws instead.
				throw new ArgumentOutOfRangeException("menuText");
			}
		}

		/// <summary>
		/// Gets the number of DexFormMenuItems in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return _extrasMenusByText.Values.Count;
			}
		}

		/// <summary>
		/// Creates a menu item in the form's Extras menu.
		/// </summary>
		/// <param name="menuText">The Windows Forms menu text.</param>
		/// <param name="acceleratorKey">The optional accelerator key (a single character).</param>
		/// <returns>A DexFormMenuItem object representing the added menu item.</returns>
		public DexFormMenuItem Add(string menuText, string acceleratorKey)
		{
			// Null and empty accelerator keys are accepted, and only strings longer than one
			// character are rejected.
			if (acceleratorKey != null && acceleratorKey.Length > 1)
			{
				throw new ArgumentException(
					"Accelerator key string must be a single character.",
					"acceleratorKey");
			}

			// Checked before the item, and its trigger, is made.
			if (_extrasMenusByText.ContainsKey(menuText))
			{
				throw new ArgumentException("A menu item with the specified text already exists.", "menuText");
			}
			DexFormMenuItem menu = new DexFormMenuItem(_form, menuText, acceleratorKey);
			_extrasMenusByText.Add(menuText, menu);
			return menu;
		}

		/// <summary>
		/// Creates a menu item in the form's Extras menu.
		/// </summary>
		/// <param name="menuText">The Windows Forms menu text.</param>
		/// <returns>A DexFormMenuItem object representing the added menu item.</returns>
		public DexFormMenuItem Add(string menuText)
		{
			return this.Add(menuText, null);
		}

		/// <summary>
		/// Removes a menu item from the form's Extras menu.
		/// </summary>
		/// <param name="menuText">The Windows Forms menu text.</param>
		public void Remove(string menuText)
		{
			DexFormMenuItem menu = (DexFormMenuItem)_extrasMenusByText[menuText];

			if (menu != null)
			{
				// The item is disposed before it leaves the table, so its menu trigger is
				// released.
				menu.Dispose();
				_extrasMenusByText.Remove(menuText);
			}
		}

		/// <summary>
		/// Removes all menu items from the form's Extras menu.
		/// </summary>
		public void Clear()
		{
			// The loop only disposes items and does not change the table, so enumerating Values
			// stays valid until Clear runs.
			foreach (DexFormMenuItem menu in _extrasMenusByText.Values)
			{
				menu.Dispose();
			}

			_extrasMenusByText.Clear();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumeration follows Hashtable order, which is not the order items were added.
			return _extrasMenusByText.Values.GetEnumerator();
		}
	}
}
