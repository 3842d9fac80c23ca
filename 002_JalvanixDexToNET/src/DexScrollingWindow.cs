/*
 * Exposes a scrolling window's line-level events along with fill, location and size operations.
 * Each event accessor forwards the subscription to the application's TriggerDispatcher, keyed by
 * the product, this window, a focus type and whether the handler runs before or after. Before
 * variants take a CancelEventHandler and After variants a plain EventHandler. MonitorEvents
 * attaches the application's no-op handlers to all twelve events, and UnMonitorEvents removes
 * every handler targeting the application, including those on the window's fields.
 */
using System;

using System.ComponentModel;
using System.Drawing;

#pragma warning disable 1591

namespace Jalvanix.DexToNET
{
	public sealed class DexScrollingWindow : DexWindowBase
	{
		/// <summary>
		/// True between MonitorEvents and UnMonitorEvents; it turns repeated calls to either method
		/// into no-ops.
		/// </summary>
		private bool _eventsMonitored;

		internal DexScrollingWindow(DexForm form, object[] windowData) : base (form, windowData)	{
		}

		/// <summary>
		/// Nothing is stored on this object; add and remove both go to the dispatcher with the same
		/// keys. LineEntering and LineEntered use the Pre focus type, LineExiting and LineExited
		/// use Post, and the Change, Fill, Insert and Delete pairs follow the same Before and After
		/// split.
		/// </summary>
		public event CancelEventHandler LineEntering	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.Before, value); }
		}

		public event EventHandler LineEntered	{
			add { Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value); }
			remove { Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Pre, TriggerAttachType.After, value); }
		}

		public event CancelEventHandler LineExiting	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.Before, value); }
		}

		public event EventHandler LineExited	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Post, TriggerAttachType.After, value); }
		}

		public event CancelEventHandler LineChanging	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.Before , value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.Before , value); }
		}

		public event EventHandler LineChanged	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.After, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Change, TriggerAttachType.After, value); }
		}

		public event CancelEventHandler LineFilling	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Fill, TriggerAttachType.Before, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Fill, TriggerAttachType.Before, value); }
		}

		public event EventHandler LineFilled	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Fill, TriggerAttachType.After, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Fill, TriggerAttachType.After, value); }
		}

		public event CancelEventHandler LineInserting	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Insert, TriggerAttachType.Before, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Insert, TriggerAttachType.Before, value); }
		}

		public event EventHandler LineInserted	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Insert, TriggerAttachType.After, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Insert, TriggerAttachType.After, value); }
		}

		public event CancelEventHandler LineDeleting	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Delete, TriggerAttachType.Before, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Delete, TriggerAttachType.Before, value); }
		}

		public event EventHandler LineDeleted	{
			add	{ Form.Product.Application.TriggerDispatcher.AddFocusEventHandler(this.Form.Product, this, TriggerFocusType.Delete, TriggerAttachType.After, value); }
			remove	{ Form.Product.Application.TriggerDispatcher.RemoveFocusEventHandler(this.Form.Product, this, TriggerFocusType.Delete, TriggerAttachType.After, value); }
		}

		/// <summary>
		/// Always true for this class, so code holding a DexWindowBase can tell a scrolling window
		/// apart.
		/// </summary>
		public override bool IsScrollingWindow	{
			get { return true; }
		}

		public Point Location	{
			get { return GetLocation(); }
			set { SetLocation(value); }
		}

		public Size Size	{
			get { return GetSize(); }
		}

		internal bool EventsMonitored	{
			get { return _eventsMonitored; }
		}

		/// <summary>
		/// Runs a one-statement fill window script, built from QualifiedName, against this window's
		/// product. The using block disposes the script afterwards.
		/// </summary>
		public void Fill()	{
			using (DexScript script = Form.Product.Application.CreateScript()) {
				script.Append("fill window " + QualifiedName + ";");
				script.Execute(Form.Product);
			}
		}

		/// <summary>
		/// Removes handlers whose target is eventTarget, first from this window and then from each
		/// of its fields.
		/// </summary>
		public override void UnMapEvents(object eventTarget)
		{
			Form.Product.Application.TriggerDispatcher.RemoveAllEventHandlers(this, eventTarget);
			foreach (DexWindowField field in Fields) {
				field.UnMapEvents(eventTarget);
			}
		}

		/// <summary>
		/// Skipped if the window is already monitored, and refused on an open window. Subscribes
		/// NullCancelEventHandler to the six Before events and NullEventHandler to the six After
		/// events.
		/// </summary>
		public override void MonitorEvents()
		{
			if (_eventsMonitored) {
				return;
			}
			if (IsOpen) {
				throw new InvalidOperationException("MonitorEvents can not be executed on an open window.");
			}
			DexApplication app;
			app = Form.Product.Application;
			_eventsMonitored = true;
			LineEntering += app.NullCancelEventHandler;	
			LineExiting += app.NullCancelEventHandler;	
			LineChanging += app.NullCancelEventHandler;	
			LineFilling += app.NullCancelEventHandler;	
			LineInserting += app.NullCancelEventHandler;	
			LineDeleting += app.NullCancelEventHandler;	
			LineEntered += app.NullEventHandler;	
			LineExited += app.NullEventHandler;	
			LineChanged += app.NullEventHandler;	
			LineFilled += app.NullEventHandler;	
			LineInserted += app.NullEventHandler;	
			LineDeleted += app.NullEventHandler;	
		}

		public override void UnMonitorEvents()
		{
			if (!_eventsMonitored) {
				return;
			}
			// Passes the application as the target, so only handlers belonging to the application
			// are removed, including any on the fields; handlers from other targets stay attached.
			this.UnMapEvents(Form.Product.Application);
			_eventsMonitored = false;
		}
	}
}
#pragma warning restore 1591
