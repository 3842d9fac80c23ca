/*
 * Most tests share one RuntimeFixture through the class fixture and act through its App, Host and
 * Folder. The events and queued-invoke tests build their own fixture because they dispose it or
 * pump its messages. Results are read back from what the host records: Reports.log lines, the last
 * dialog text, store files and the order of callbacks. The version test needs no runtime.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Dexterity;
using Jalvanix.DexToNET;
using Xunit;

namespace DexToNET.Tests {
	/// <summary>
	/// Reports, message boxes, database storage and application-wide events through the Dexterity
	/// runtime stand-in, behind the licence; then the application lock, queued invokes and version
	/// numbers.
	/// </summary>
	public class ReportTests : IClassFixture<RuntimeFixture> {
		/// <summary>
		/// Passed to QueueInvoke as a typed delegate taking one string.
		/// </summary>
		delegate void Record(string text);

		readonly RuntimeFixture _runtime;

		public ReportTests(RuntimeFixture runtime) {
			_runtime = runtime;
		}

		[Fact]
		public void Report_EachRunIsRecordedWithItsOptions() {
			DexReport report = _runtime.App.MainProduct.Reports["Customer List"];
			// Runs with every option, with no options except destination, and with none at all.
			report.Run("'Customer Number' of table Customer > \"A\"", "'Customer Name' of table Customer", "2", new string[] { "From A", "To \"Z\"" },
				DexReportDestinations.Screen | DexReportDestinations.Export, DexReportExportType.PDFFileAppend, @"C:\Out\Customers.pdf", null);
			report.Run(DexReportDestinations.Printer, DexReportExportType.None, null);
			report.Run();
			string[] lines = File.ReadAllLines(Path.Combine(_runtime.Folder, "Reports.log"));
			// Restriction, sort, legends and destination are written in the order shown, and
			// quotes inside legends are doubled. Destination flags become true or false for screen
			// and printer. The export type and file follow only when given, the path in the form
			// shown.
			Assert.Equal(new string[] {
				"0\trun report 'Customer List' with restriction 'Customer Number' of table Customer > \"A\" sort by 'Customer Name' of table Customer by number 2 legends \"From A\", \"To \"\"Z\"\"\" destination true, false, 1014, \":C:Out/Customers.pdf\";",
				"0\trun report 'Customer List' destination false, true;",
				"0\trun report 'Customer List';" },
				Array.ConvertAll<string, string>(lines, delegate(string line) { return line.Substring(20); }));
		}

		[Fact]
		public void MessageBox_ShowsWarningErrorOrAskAndMapsTheButtonPressed() {
			DexterityHost host = _runtime.Host;
			// AnswerNextDialog sets which button the next dialog reports as pressed. LastDialog
			// records the kind, the text and the button labels.
			host.AnswerNextDialog(1);
			Assert.Equal(DialogResult.OK, DexMessageBox.Show(_runtime.App, "Saved \"A\"."));
			Assert.Equal("warning: Saved \"A\". [OK]", host.LastDialog);
			host.AnswerNextDialog(1);
			// The Hand icon turns the dialog into an error. A single OK button with no icon gives
			// a warning, and several buttons give an ask dialog.
			Assert.Equal(DialogResult.OK, DexMessageBox.Show(_runtime.App.MainProduct, "Failed.", MessageBoxButtons.OK, MessageBoxIcon.Hand));
			Assert.Equal("error: Failed. [OK]", host.LastDialog);
			host.AnswerNextDialog(2);
			Assert.Equal(DialogResult.No, DexMessageBox.Show(_runtime.App, "Save?", MessageBoxButtons.YesNoCancel));
			Assert.Equal("ask: Save? [Yes, No, Cancel]", host.LastDialog);
			host.AnswerNextDialog(3);
			// A null caption is left out of the labels, yet the third button still reports as
			// Button3.
			Assert.Equal(AskDialogResult.Button3, DexMessageBox.Show(_runtime.App, "Pick one", "First", null, "Third"));
			Assert.Equal("ask: Pick one [First, Third]", host.LastDialog);
		}

		[Fact]
		public void MessageBox_RejectsAnUnsupportedButtonSetBeforeShowingAnything() {
			// The argument check happens before any dialog is shown.
			Assert.Throws<ArgumentException>(delegate() { DexMessageBox.Show(_runtime.App, "Continue?", (MessageBoxButtons)6, MessageBoxIcon.Question); });
		}

		[Fact]
		public void DbStorage_StoresTheBytesWrittenInChunks() {
			byte[] data = new byte[50000];
			// A fixed seed makes the 50000 bytes repeatable. Writing them in two chunks checks
			// that the pieces are joined in order.
			new Random(7).NextBytes(data);
			Guid storeType = Guid.NewGuid();
			Guid storeId = Guid.NewGuid();
			using(Stream stream = _runtime.App.DbStorage.OpenWrite(DbStorageScope.Company | DbStorageScope.User, storeType, storeId)) {
				stream.Write(data, 0, 30000);
				stream.Write(data, 30000, 20000);
			}
			// The store file is keyed by the scope value (5 for Company | User) and by both ids in
			// "N" format.
			Assert.Equal(data, File.ReadAllBytes(_runtime.Host.GetStoreFile(5, storeType.ToString("N"), storeId.ToString("N"))));
		}

		[Fact]
		public void DbStorage_SendsAWriteAfterCloseAsTheNextChunkAndRefusesUserClassWithUser() {
			Guid storeType = Guid.NewGuid(), storeId = Guid.NewGuid();
			Stream stream = _runtime.App.DbStorage.OpenWrite(DbStorageScope.System, storeType, storeId);
			stream.Write(new byte[] { 1, 2 }, 0, 2);
			stream.Close();
			// A write after Close still reaches the store as the next chunk, so the file holds 1,
			// 2, 3.
			stream.Write(new byte[] { 3 }, 0, 1);
			stream.Close();
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(_runtime.Host.GetStoreFile((short)DbStorageScope.System, storeType.ToString("N"), storeId.ToString("N"))));
			// UserClass combined with User is refused at open.
			Assert.Throws<ArgumentException>(delegate() { _runtime.App.DbStorage.OpenWrite(DbStorageScope.UserClass | DbStorageScope.User, Guid.NewGuid(), Guid.NewGuid()); });
		}

		[Fact]
		public void Events_HelpRequestedAndShutdownWhenTheRuntimeCloses() {
			// Builds its own runtime because disposing it ends the runtime and raises Shutdown,
			// which would break the shared fixture.
			RuntimeFixture runtime = new RuntimeFixture();
			ArrayList calls = new ArrayList();
			runtime.App.HelpRequested += delegate(DexHelpType helpType, short formResourceId, short windowResourceId) { calls.Add(helpType + "/" + formResourceId + "/" + windowResourceId); };
			runtime.App.Shutdown += delegate(object sender, EventArgs e) { calls.Add(sender); };
			runtime.Host.RequestHelp(1, 1, 0);
			runtime.Dispose();
			// RequestHelp(1, 1, 0) arrives as HelpKey with form 1 and window 0. Shutdown passes
			// the application itself as sender.
			Assert.Equal(new object[] { "HelpKey/1/0", runtime.App }, calls.ToArray());
		}

		[Fact]
		public void Lock_HoldsOffAnotherThreadUntilReleased() {
			// A second application over the same instance contends for the same lock.
			DexApplication other = new DexApplication(_runtime.Host.Manager.GetInstanceProvider().GetInstance(""), null);
			ArrayList order = new ArrayList();
			DexApplicationLock held = _runtime.App.Lock();
			Thread worker = new Thread(delegate() {
				using(other.Lock())
					order.Add("worker");
			});
			worker.Start();
			// The worker is still blocked 300 ms on, so "released" is logged before it can add
			// "worker".
			Assert.False(worker.Join(300));
			order.Add("released");
			held.Release();
			Assert.True(worker.Join(5000));
			Assert.Equal(new object[] { "released", "worker" }, order.ToArray());
		}

		[Fact]
		public void QueueInvoke_RunsTheDelegateLaterOnThePrimaryThread() {
			// Builds its own runtime so its primary thread is this test thread and can be pumped
			// here.
			RuntimeFixture runtime = new RuntimeFixture();
			try {
				ArrayList calls = new ArrayList();
				Record record = delegate(string text) { calls.Add(text + "@" + Thread.CurrentThread.ManagedThreadId); };
				Thread worker = new Thread(delegate() { runtime.App.QueueInvoke(record, new object[] { "queued" }); });
				worker.Start();
				worker.Join();
				// Queuing from the worker neither runs the delegate on that thread nor runs it at
				// once.
				Assert.Empty(calls);
				// Pumps messages for up to about one second until the queued call runs, then
				// checks that it ran on this thread.
				for(int i = 0; i < 100 && calls.Count == 0; i++) {
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.Equal(new object[] { "queued@" + Thread.CurrentThread.ManagedThreadId }, calls.ToArray());
			} finally {
				runtime.Dispose();
			}
		}

		[Fact]
		public void VersionInfo_FormatsAndComparesReleaseTypeAndVersion() {
			DexVersionInfo general = new DexVersionInfo(DexReleaseType.General, new Version(12, 0, 1));
			// General 12.0.1 prints as 12.00g001, with a two-digit minor, a release letter and a
			// three-digit build. Unspecified uses a dot and the build as given.
			Assert.Equal("12.00g001", general.ToString());
			Assert.Equal("10.00.1234", new DexVersionInfo(DexReleaseType.Unspecified, new Version(10, 0, 1234)).ToString());
			Assert.Equal(general, new DexVersionInfo(DexReleaseType.General, new Version(12, 0, 1)));
			Assert.NotEqual(general, new DexVersionInfo(DexReleaseType.Beta, new Version(12, 0, 1)));
			// Equality covers the release type and every part of the version, revision included.
			Assert.NotEqual(general, new DexVersionInfo(DexReleaseType.General, new Version(12, 0, 1, 5)));
		}
	}
}
