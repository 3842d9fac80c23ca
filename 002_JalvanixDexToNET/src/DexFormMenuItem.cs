using System;

namespace Jalvanix.DexToNET
{
	/// <summary>
	/// Represents an Extras menu item that has been added to a Dexterity form.
	/// </summary>
	public sealed class DexFormMenuItem : IDisposable
	{
		private DexForm _form;
		private string _text;
		private string _acceleratorKey;
		private DexFormMenuTrigger _trigger;
		private EventHandler _eventHandler;

		internal DexFormMenuItem(DexForm form, string menuText, string acceleratorKey)
		{
			_form = form;
			_text = menuText;
			_acceleratorKey = acceleratorKey;
			_trigger = new DexFormMenuTrigger(form.Product, form.QualifiedName,
				menuText, acceleratorKey);
			// Each click on the trigger is raised as Click, with this menu item as the sender.
			_trigger.Triggered += new EventHandler(_trigger_Triggered);
		}

		/// <summary>
		/// Releases the trigger when Dispose was never called.
		/// </summary>
		~DexFormMenuItem()
		{
			this.Dispose(false);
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
		/// Gets the Windows Forms menu text.
		/// </summary>
		public string Text
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// Gets the accelerator key string.
		/// </summary>
		public string AcceleratorKey
		{
			get
			{
				return _acceleratorKey;
			}
		}

		/// <summary>
		/// Occurs when a menu item is clicked.
		/// </summary>
		public event System.EventHandler Click
		{
			add
			{
				_eventHandler += value;
			}
			remove
			{
				_eventHandler -= value;
			}
		}

		private void _trigger_Triggered(object sender, EventArgs e)
		{
			if (_eventHandler != null)
			{
				_eventHandler(this, e);
			}
		}

		/// <summary>
		/// Disposes of any unmanaged resources held by this instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The null check makes repeated Dispose calls harmless, since the trigger is released
			// only once.
			if (_trigger != null)
			{
				_trigger.Dispose();
				_trigger = null;
			}

			// Click subscribers are dropped only on explicit Dispose, not on finalization.
			if (disposing)
			{
				_eventHandler = null;
			}
		}
	}
}
