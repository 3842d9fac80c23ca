/*
 * Tests drive the DexToNET wrappers for forms, windows, scrolling windows, fields, tables, methods
 * and form menu items against the DexterityHost that RuntimeFixture supplies. Each test subscribes
 * handlers that append a name to one shared list, then drives the host directly (ScrollLine,
 * EnterValue, TableOperation, CallMethod, ClickFormMenu, ActivateWindow) or calls the wrapper.
 * AssertRaised then checks the exact order in which handlers ran. The host's Triggers collection
 * is read to see how many triggers a set of subscriptions registered and that unsubscribing
 * removes them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dexterity;
using Jalvanix.DexToNET;
using Xunit;

namespace DexToNET.Tests {
	/// <summary>
	/// The library's form, window, field and trigger jobs through the Dexterity runtime stand-in.
	/// Each test has its own DexApplication on the fixture's instance (disposing it unregisters the
	/// test's triggers) and leaves Customer Maintenance closed.
	/// </summary>
	public class FormTests : IClassFixture<RuntimeFixture>, IDisposable {
		readonly DexterityHost _host;
		readonly DexApplication _app;
		readonly DexProduct _main;
		readonly DexForm _form;
		/// <summary>
		/// Names of the handlers that ran, in order; AssertRaised clears it, so each check covers
		/// only what happened since the previous check.
		/// </summary>
		readonly ArrayList _raised = new ArrayList();

		public FormTests(RuntimeFixture runtime) {
			_host = runtime.Host;
			// Built fresh per test from the fixture's host, so the test's subscriptions become
			// triggers on that shared host and are undone when Dispose disposes this application.
			_app = new DexApplication(_host.Manager.GetInstanceProvider().GetInstance(""), null);
			_main = _app.MainProduct;
			_form = _main.Forms["Customer Maintenance"];
		}

		/// <summary>
		/// The application is disposed before the form is closed, so Closing handlers a test left
		/// attached (such as the cancelling one in Cancel_StopsTheLaterHandlers) no longer run and
		/// cannot keep the form open for the next test.
		/// </summary>
		public void Dispose() {
			_app.Dispose();
			Assert.Equal("", _host.ExecuteSanscript(0, "close form 'Customer Maintenance';"));
		}

		DexWindow Main {
			get { return _form.Windows["Customer Maintenance"]; }
		}

		/// <summary>
		/// The returned handler records the name and then sets Cancel to the given flag; true
		/// stands for a subscriber that refuses the operation.
		/// </summary>
		CancelEventHandler Cancelling(string name, bool cancel) {
			return delegate(object sender, CancelEventArgs e) { _raised.Add(name); e.Cancel = cancel; };
		}

		EventHandler Raising(string name) {
			return delegate(object sender, EventArgs e) { _raised.Add(name); };
		}

		/// <summary>
		/// Compares both order and count, so a handler that ran twice or not at all fails the
		/// check; called with no names, it asserts that nothing ran.
		/// </summary>
		void AssertRaised(params string[] names) {
			Assert.Equal(names, _raised.ToArray(typeof(string)));
			_raised.Clear();
		}

		/// <summary>
		/// Window fields give their Name; any other item is named by ToString.
		/// </summary>
		static string[] Names(IEnumerable items) {
			ArrayList names = new ArrayList();
			foreach(object item in items)
				names.Add(item is DexWindowField ? ((DexWindowField)item).Name : item.ToString());
			return (string[])names.ToArray(typeof(string));
		}

		[Fact]
		public void Form_OpensReopensClosesAndKeepsItsChangedFlag() {
			_form.Open();
			Assert.True(_form.IsOpen);
			Assert.False(_form.HasChanges);
			_form.HasChanges = true;
			Assert.True(_form.HasChanges);
			// ReOpen leaves the form open but resets HasChanges to false.
			_form.ReOpen();
			Assert.True(_form.IsOpen);
			Assert.False(_form.HasChanges);
			_form.Close();
			Assert.False(_form.IsOpen);
			Assert.False(_form.IsDexToNETContainer);
			Assert.True(_app.DexToNETProduct.Forms["D2N_Windows_001"].IsDexToNETContainer);
		}

		[Fact]
		public void Form_ListsItsWindowsScrollingWindowsAndTables() {
			Assert.Equal(new string[] { "Customer Maintenance", "Customer Options" }, Names(_form.Windows));
			Assert.Equal(new string[] { "Customer Lines" }, Names(_form.ScrollingWindows));
			Assert.Equal(new string[] { "Customer" }, Names(_form.Tables));
			Assert.Equal(new string[] { "Project Entry", "Project Billing" }, Names(_app.Products[(short)3000].Forms["Project Entry"].Windows));
			// The lookup ignores case and returns the same wrapper instance, not a new one.
			Assert.Same(_form, _main.Forms["customer maintenance"]);
			Assert.Equal(1, _main.Forms.Count);
		}

		[Fact]
		public void Form_RaisesItsOpenAndCloseEventsAndStaysOpenWhenClosingIsCancelled() {
			bool cancel = true;
			_form.Loading += Cancelling("Loading", false);
			_form.Loaded += Raising("Loaded");
			// The closure reads cancel on each call, so the first Close is refused and the second
			// goes through; that gives two Closing entries but only one Closed.
			_form.Closing += delegate(object sender, CancelEventArgs e) { _raised.Add("Closing"); e.Cancel = cancel; };
			_form.Closed += Raising("Closed");
			_form.Open();
			_form.Close();
			Assert.True(_form.IsOpen);
			cancel = false;
			_form.Close();
			Assert.False(_form.IsOpen);
			AssertRaised("Loading", "Loaded", "Closing", "Closing", "Closed");
		}

		[Fact]
		public void Window_OpensClosesTakesItsTitleStateSizeChangesAndFocusAndAbortsItsClose() {
			DexWindow options = _form.Windows["Customer Options"];
			// Opening a window also opens its form.
			options.Open();
			Assert.True(_form.IsOpen && options.IsOpen);
			options.Title = "Options";
			options.WindowState = FormWindowState.Maximized;
			options.ClientSize = new Size(300, 200);
			Assert.Equal(new Size(300, 200), options.ClientSize);
			options.BaseSize = new Size(8, 16);
			options.Refresh();
			options.HasChanges = true;
			// Setting HasChanges on the window also sets it on its form.
			Assert.True(options.HasChanges && _form.HasChanges);
			Main.Fields["Customer Name"].Focus();
			Assert.Equal("Customer Name", Main.ActiveField.Name);
			// PullFocus leaves the window with no active field, so ActiveField is null.
			Main.PullFocus();
			Assert.Null(Main.ActiveField);
			Assert.Null(_app.Products[(short)3000].Forms["Project Entry"].Windows["Project Billing"].ActiveField);
			// AbortClose called from a Closing handler keeps the window open, just as setting
			// Cancel would.
			CancelEventHandler abort = delegate(object sender, CancelEventArgs e) { options.AbortClose(); };
			options.Closing += abort;
			options.Close();
			Assert.True(options.IsOpen);
			options.Closing -= abort;
			options.ReOpen();
			Assert.True(options.IsOpen);
			options.Close();
			Assert.False(options.IsOpen);
			Assert.True(_form.IsOpen);
			Assert.Equal("Options", options.Title);
			Assert.Equal(3, _host.GetWindowStatus(_host.Dictionary.MainProduct.GetForm("Customer Maintenance").GetWindow("Customer Options")).State);
		}

		[Fact]
		public void Window_RaisesItsEventsAndTheBeforeOnesCancel() {
			DexWindow options = _form.Windows["Customer Options"];
			Main.MonitorEvents();
			// MonitorEvents registers 8 host triggers for the main window; UnMonitorEvents removes
			// all of them.
			Assert.Equal(8, _host.Triggers.Count);
			Main.UnMonitorEvents();
			Assert.Empty(_host.Triggers);
			options.Loading += Cancelling("Loading", false);
			options.Loaded += Raising("Loaded");
			options.Activating += Cancelling("Activating", false);
			options.Activated += Raising("Activated");
			options.Printing += Cancelling("Printing", false);
			options.Printed += Raising("Printed");
			options.Closing += Cancelling("Closing", false);
			options.Closed += Raising("Closed");
			options.Open();
			options.Print();
			options.Close();
			AssertRaised("Loading", "Loaded", "Activating", "Activated", "Printing", "Printed", "Closing", "Closed");
			// This handler is added after the first Activating handler, so it runs second and
			// cancels activation.
			options.Activating += Cancelling("Refused", true);
			// Open still leaves the window open although activation was refused. Loading and
			// Loaded run once, while Activating and Refused run twice: once for Open and once for
			// the ActivateWindow call.
			options.Open();
			Assert.True(options.IsOpen);
			Assert.False(_host.ActivateWindow(0, "window " + options.QualifiedName));
			AssertRaised("Loading", "Loaded", "Activating", "Refused", "Activating", "Refused");
		}

		[Fact]
		public void ScrollingWindow_RaisesLineEventsAndFillsItsLines() {
			DexScrollingWindow lines = _form.ScrollingWindows["Customer Lines"];
			string window = "window " + lines.QualifiedName;
			lines.LineInserting += Cancelling("LineInserting", false);
			lines.LineInserted += Raising("LineInserted");
			lines.LineFilled += Raising("LineFilled");
			lines.LineDeleting += Cancelling("LineDeleting", true);
			lines.LineDeleted += Raising("LineDeleted");
			_form.Open();
			// Each insert raises LineInserting then LineInserted; Fill then raises LineFilled once
			// for each of the two lines.
			Assert.True(_host.ScrollLine(0, window, DexterityHost.FocusInsert));
			Assert.True(_host.ScrollLine(0, window, DexterityHost.FocusInsert));
			lines.Fill();
			// The LineDeleting handler cancels, so ScrollLine returns false and LineDeleted never
			// runs.
			Assert.False(_host.ScrollLine(0, window, DexterityHost.FocusDelete));
			AssertRaised("LineInserting", "LineInserted", "LineInserting", "LineInserted", "LineFilled", "LineFilled", "LineDeleting");
			lines.Location = new Point(5, 6);
			Assert.Equal(new Point(5, 6), lines.Location);
		}

		[Fact]
		public void WindowFields_AreListedWrittenReadClearedFilledFocusedAndRestarted() {
			// The array field Phone appears once per element with its index in brackets; the local
			// field keeps its "(L)" prefix.
			Assert.Equal(new string[] { "Customer Number", "Customer Name", "Phone[1]", "Phone[2]", "Phone[3]", "Account Number", "(L) Note" }, Names(Main.Fields));
			_form.Open();
			DexWindowField name = Main.Fields["Customer Name"];
			name.Value = "Aaron Fitz";
			Assert.Equal("Aaron Fitz", name.Value);
			name.Focus();
			Assert.True(name.Focused);
			name.Value = "Typo";
			// Restart puts back "Aaron Fitz", the value set before the field took focus, and drops
			// "Typo".
			name.Restart();
			Assert.Equal("Aaron Fitz", name.Value);
			name.Clear();
			Assert.Equal("", name.Value);
			Main.Fields["Phone[2]"].Value = "555-0101";
			Assert.Equal("555-0101", Main.Fields["Phone[2]"].Value);
			DexWindowField account = Main.Fields["Account Number"];
			// Segments of the composite field can be found by name or by 1-based index. The whole
			// value joins them: "000" and "1200" give "0001200".
			account["Account Segment 1"].Value = "000";
			account[2].Value = "1200";
			Assert.Equal("0001200", account.Value);
			account.Fill();
			Assert.Equal("\u00ff\u00ff\u00ff\u00ff", account[2].Value);
			DexWindowField note = Main.Fields["(L) Note"];
			Assert.True(note.IsLocal);
			note.Value = "Call back";
			Assert.Equal("Call back", note.Value);
		}

		[Fact]
		public void WindowFields_TakeTheirProperties() {
			_form.Open();
			DexWindowField name = Main.Fields["Customer Name"];
			Assert.Equal("Customer Name", name.Caption);
			name.Caption = "Name:";
			name.ToolTip = "The customer's name";
			name.Visible = false;
			name.Enabled = false;
			name.Locked = true;
			name.Required = true;
			name.Location = new Point(10, 20);
			name.Size = new Size(120, 18);
			// Editable stays true even with Enabled false and Locked true.
			Assert.Equal(new object[] { "Name:", "The customer's name", false, false, true, true, true, new Point(10, 20), new Size(120, 18) },
				new object[] { name.Caption, name.ToolTip, name.Visible, name.Enabled, name.Locked, name.Required, name.Editable, name.Location, name.Size });
			// Hiding Customer Name leaves the other fields visible.
			Assert.True(Main.Fields["Customer Number"].Visible);
		}

		[Fact]
		public void WindowFields_RaiseEnterChangeAndExitAndACancelledChangeRestartsTheField() {
			DexWindowField name = Main.Fields["Customer Name"];
			name.Entering += Cancelling("Entering", false);
			name.Entered += Raising("Entered");
			name.ValueChanging += delegate(object sender, CancelEventArgs e) { _raised.Add("ValueChanging"); e.Cancel = "Bad".Equals(name.Value); };
			name.ValueChanged += Raising("ValueChanged");
			name.Exiting += Cancelling("Exiting", false);
			name.Exited += Raising("Exited");
			_form.Open();
			// Entering and Entered run only on this first entry. The "Bad" entry is cancelled by
			// ValueChanging, so EnterValue returns false and the field goes back to "Good".
			Assert.True(_host.EnterValue(0, name.QualifiedName, "Good"));
			Assert.False(_host.EnterValue(0, name.QualifiedName, "Bad"));
			Assert.Equal("Good", name.Value);
			// OnChange raises ValueChanging and ValueChanged again. Moving focus to Customer
			// Number then raises Exiting and Exited.
			name.OnChange();
			Main.Fields["Customer Number"].Focus();
			AssertRaised("Entering", "Entered", "ValueChanging", "ValueChanged", "ValueChanging", "ValueChanging", "ValueChanged", "Exiting", "Exited");
		}

		[Fact]
		public void Tables_RaiseTheirTriggersProductWideAndPerFormAndCancel() {
			DatabaseEventArgs args = null;
			// A handler on the product's table runs for operations with or without a form name. A
			// handler on the form's table runs only when that form is named, and its cancel makes
			// TableOperation return false.
			_main.Tables["Customer"].Add += delegate(object sender, DatabaseEventArgs e) { _raised.Add("Add"); args = e; };
			_form.Tables["Customer"].Update += delegate(object sender, DatabaseEventArgs e) { _raised.Add("Form Update"); e.Cancel = true; };
			_form.Open();
			Assert.True(_host.TableOperation(0, "Customer", "", 4));
			Assert.True(_host.TableOperation(0, "Customer", "Customer Maintenance", 4));
			Assert.True(_host.TableOperation(0, "Customer", "", 8));
			Assert.False(_host.TableOperation(0, "Customer", "Customer Maintenance", 8));
			AssertRaised("Add", "Add", "Form Update");
			Assert.Equal(DexTableOperations.Add, args.TableOperation);
			// For the product-wide handler, the trigger cause is the product itself.
			Assert.Equal(_main, args.TriggerCause);
		}

		[Fact]
		public void Methods_RaiseInvokingAndInvoked() {
			DexMethod startup = _main.Procedures["Startup"];
			startup.Invoking += Raising("Invoking");
			startup.Invoked += Raising("Invoked");
			_main.Functions["Customer_GetBalance"].Invoked += Raising("Function Invoked");
			// "Post Batch" has no handlers, so the third call adds nothing to the list.
			_host.CallMethod(0, 21, "Startup");
			_host.CallMethod(0, 62, "Customer_GetBalance");
			_host.CallMethod(0, 21, "Post Batch");
			AssertRaised("Invoking", "Invoked", "Function Invoked");
		}

		[Fact]
		public void FormMenuItems_AreAddedClickedAndRemoved() {
			_form.Open();
			DexFormMenuItem item = _form.MenuItems.Add("Credit Check", "K");
			item.Click += delegate(object sender, EventArgs e) { Assert.Same(item, sender); _raised.Add("Click"); };
			// Click runs with the item as sender even though ClickFormMenu returns false here.
			Assert.False(_host.ClickFormMenu(0, "Customer Maintenance", "Credit Check"));
			AssertRaised("Click");
			_form.MenuItems.Remove("Credit Check");
			// Once the item is removed, the host rejects a click on it with ArgumentException.
			Assert.Throws<ArgumentException>(() => _host.ClickFormMenu(0, "Customer Maintenance", "Credit Check"));
		}

		[Fact]
		public void UnMapEvents_RemovesEveryHandlerOfOneSubscriber() {
			Counter mine = new Counter(), other = new Counter();
			DexWindowField name = Main.Fields["Customer Name"];
			_form.Loaded += mine.Handle;
			_form.Loaded += other.Handle;
			name.ValueChanging += mine.HandleCancel;
			name.ValueChanged += mine.Handle;
			name.ValueChanging += Counter.HandleStatic;
			_form.ScrollingWindows["Customer Lines"].LineFilled += mine.Handle;
			_main.Tables["Customer"].Add += mine.HandleTable;
			// UnMapEvents on the form removes mine's handlers from the form, its fields and its
			// scrolling windows. The table handler needs the table's own UnMapEvents.
			_form.UnMapEvents(mine);
			name.ValueChanging -= Counter.HandleStatic;
			_main.Tables["Customer"].UnMapEvents(mine);
			_form.Open();
			name.OnChange();
			_host.TableOperation(0, "Customer", "", 4);
			// Only other's Loaded handler is left, so it counts 1 and mine counts 0. The single
			// remaining trigger is the form's Loaded.
			Assert.Equal(new int[] { 0, 1 }, new int[] { mine.Count, other.Count });
			Assert.Single(_host.Triggers);
		}

		[Fact]
		public void SameTriggerParameters_AreRegisteredOnceAndTheLastHandlerRemovedUnregisters() {
			EventHandler one = Raising("one"), two = Raising("two");
			CancelEventHandler changing = Cancelling("changing", false), alsoChanging = Cancelling("also changing", false);
			DexWindowField name = Main.Fields["Customer Name"];
			_form.Loaded += one;
			_form.Loaded += two;
			name.ValueChanging += changing;
			name.ValueChanging += alsoChanging;
			// Handlers with the same trigger parameters share one host trigger: two on Loaded and
			// two on ValueChanging make 2 triggers, not 4.
			Assert.Equal(2, _host.Triggers.Count);
			_form.Open();
			name.OnChange();
			AssertRaised("one", "two", "changing", "also changing");
			_form.Loaded -= one;
			name.ValueChanging -= changing;
			// A trigger stays registered until its last handler is removed.
			Assert.Equal(2, _host.Triggers.Count);
			_form.Loaded -= two;
			name.ValueChanging -= alsoChanging;
			Assert.Empty(_host.Triggers);
			_form.ReOpen();
			name.OnChange();
			AssertRaised();
		}

		[Fact]
		public void Cancel_StopsTheLaterHandlers() {
			// A handler that cancels stops the handlers added after it. The same holds for the
			// table's Delete handlers, operation 16 here, which is why only two names are raised.
			_form.Closing += Cancelling("first", true);
			_form.Closing += Cancelling("second", false);
			_main.Tables["Customer"].Delete += delegate(object sender, DatabaseEventArgs e) { _raised.Add("first delete"); e.Cancel = true; };
			_main.Tables["Customer"].Delete += delegate(object sender, DatabaseEventArgs e) { _raised.Add("second delete"); };
			_form.Open();
			_form.Close();
			Assert.True(_form.IsOpen);
			Assert.False(_host.TableOperation(0, "Customer", "", 16));
			AssertRaised("first", "first delete");
		}

		[Fact]
		public void UnknownNames_Fail() {
			// An unknown field name throws ArgumentOutOfRangeException. Subscribing to an unknown
			// procedure throws ArgumentException and registers no trigger.
			Assert.Throws<ArgumentOutOfRangeException>(() => Main.Fields["No Such Field"]);
			Assert.Throws<ArgumentException>(() => _main.Procedures["No Such Procedure"].Invoking += Raising("never"));
			Assert.Empty(_host.Triggers);
		}

		/// <summary>
		/// Instance handlers let UnMapEvents match them by their Counter target. HandleStatic has
		/// no target, so it is removed by hand.
		/// </summary>
		sealed class Counter {
			public int Count;
			public void Handle(object sender, EventArgs e) { Count++; }
			public void HandleCancel(object sender, CancelEventArgs e) { Count++; }
			public void HandleTable(object sender, DatabaseEventArgs e) { Count++; }
			public static void HandleStatic(object sender, CancelEventArgs e) { }
		}
	}
}
