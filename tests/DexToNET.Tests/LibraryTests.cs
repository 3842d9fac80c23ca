/*
 * Each test gets a fresh manager tied to a RecordingDexterity host, and its applications wrap that
 * manager's default instance. Scripts run through an application land in host.Scripts as
 * "product:text", and host.Answer is handed back as the runtime's reply. The data-handler tests
 * feed values through IDataHandler in the order the runtime returns them, then read the typed
 * results back. Dispose releases the manager, so no instance outlives its test.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;
using Xunit;

namespace DexToNET.Tests {
	/// <summary>
	/// The library's rules that need no runtime: quoting, type mappings, script text and the data
	/// handlers. Where a script needs an application, it is built behind the licence with the
	/// internal constructor over the manager's instance, whose runtime side only records scripts.
	/// </summary>
	public class LibraryTests : IDisposable {
		/// <summary>
		/// Records each script with its product id and replies with Answer. An empty Answer means
		/// success; any other text is read as the runtime's error (see Execute below).
		/// </summary>
		RecordingDexterity host = new RecordingDexterity();
		DexToNETManager manager = new DexToNETManager();

		/// <summary>
		/// SetInstance links the manager to the recording host before any test asks its provider
		/// for an instance.
		/// </summary>
		public LibraryTests() {
			manager.SetInstance(host);
		}

		public void Dispose() {
			manager.Dispose();
		}

		[Fact]
		public void ControlTypes_MapToThePrimitiveTypeTheirReturnStatementDelivers() {
			DexApplication app = NewApplication();
			// Each control type gets its own script with one return statement. The text after the
			// first "DH_ up to the next quote is the procedure called; for example, `call with
			// name "DH_ReturnString" in ...` yields DH_ReturnString.
			foreach(DexControlType controlType in Enum.GetValues(typeof(DexControlType))) {
				using(DexScript script = app.CreateScript(new ArrayDataHandler())) {
					script.AddReturnStatement(controlType, "x");
					string text = script.ToString();
					string procedure = text.Substring(text.IndexOf("\"DH_") + 1);
					procedure = procedure.Substring(0, procedure.IndexOf('"'));
					Assert.True(ReturnProcedureFor(DexApplication.DexControlTypeToDexPrimitiveDataType(controlType)) == procedure, controlType + " returns through " + procedure);
				}
			}
			// ScrollingWindow has no primitive type, so by ReturnProcedureFor it returns through
			// DH_ReturnString. MultiSelectListBox returns a Long.
			Assert.Equal(DexPrimitiveDataType.None, DexApplication.DexControlTypeToDexPrimitiveDataType(DexControlType.ScrollingWindow));
			Assert.Equal(DexPrimitiveDataType.Long, DexApplication.DexControlTypeToDexPrimitiveDataType(DexControlType.MultiSelectListBox));
		}

		[Fact]
		public void Script_DeclaresLocalsOnceBeforeTheBody() {
			// A script with no application only gathers locals and text; it cannot return data or
			// execute.
			DexScript script = new DexScript(null);
			script.Append("lCount = 1;\r\n");
			script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
			script.Locals.Add("lNames", DexPrimitiveDataType.String, 3);
			script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
			script.Locals.Add("lAccount", "Account Number");
			script.Locals.Add("lAccount", "Account Number");
			// Locals are written in the order they were first added, ahead of the body, even
			// though the body was appended first. An array local carries its size in brackets, and
			// a type given by name is single-quoted. Adding the same name again with the same type
			// is ignored.
			Assert.Equal("local integer lCount;\r\nlocal string lNames[3];\r\nlocal 'Account Number' lAccount;\r\nlCount = 1;\r\n", script.ToString());
			// The same name with a different type is refused rather than ignored.
			Assert.Throws<ArgumentException>(() => script.Locals.Add("lCount", DexPrimitiveDataType.Long));
		}

		[Fact]
		public void ReturnStatements_CallTheDexToNETDictionaryWithTheHandlerIndex() {
			DexApplication app = NewApplication();
			DexScript script = app.CreateScript(new ArrayDataHandler());
			script.AddReturnStatement();
			script.AddTextReturnStatement(null);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lFormName");
			// The 5964 comes from the host's GetDexToNETProductId, and the 1 is the index under
			// which CreateScript registered the handler. A text return first clears the text
			// variable and then appends the quoted value, so null appends "".
			Assert.Equal("local boolean lVoidBoolResult;\r\nlocal text lTextReturn;\r\n"
				+ "call with name \"DH_Return\" in dictionary 5964, 1, lVoidBoolResult;\r\n"
				+ "clear lTextReturn;\r\nlTextReturn = lTextReturn + \"\";\r\n"
				+ "call with name \"DH_ReturnText\" in dictionary 5964, 1, lTextReturn;\r\n"
				+ "call with name \"DH_ReturnIntegerAndString\" in dictionary 5964, 1, lResourceId, lFormName;\r\n", script.ToString());
			// Disposing the script removes its handler, so index 1 no longer resolves. A disposed
			// script refuses further return statements, and so does a script created without a
			// data handler.
			script.Dispose();
			Assert.Throws<ArgumentException>(() => manager.GetDataReturner().Return(1));
			Assert.Throws<InvalidOperationException>(() => script.AddIntegerReturnStatement("1"));
			Assert.Throws<InvalidOperationException>(() => app.CreateScript().AddStringReturnStatement("x"));
		}

		[Fact]
		public void ToEmbeddableScriptString_QuotesEachLineAndJoinsThemWithTheTerminator() {
			DexScript script = new DexScript(null);
			script.Append("a\r\nb \"x\"");
			// Each line becomes a quoted string with inner quotes doubled, and the lines are
			// joined with the terminator. "a\r\nb \"x\"" thus gives "a" + T + "b ""x""", assigned
			// to v after clear v.
			Assert.Equal("clear v;\r\nv = v\r\n\t+ \"a\" + T\r\n\t+ \"b \"\"x\"\"\";\r\n", script.ToEmbeddableScriptString("v", "T"));
		}

		[Fact]
		public void Execute_ThrowsTheHostsErrorTextAsSanscriptException() {
			DexApplication app = NewApplication();
			using(DexScript script = app.CreateScript()) {
				script.Append("lX = 1;");
				// The script reaches the host prefixed by the product id passed in, here 5. An
				// empty answer returns normally.
				script.Execute((short)5);
				Assert.Equal("5:lX = 1;", host.Scripts[0]);
				host.Answer = "Unknown identifier lX.";
				// A non-empty answer becomes a SanscriptException whose message is that text and
				// whose Sanscript is the script that failed.
				SanscriptException error = Assert.Throws<SanscriptException>(() => script.Execute((short)5));
				Assert.Equal("Unknown identifier lX.", error.Message);
				Assert.Equal("lX = 1;", error.Sanscript);
			}
		}

		[Fact]
		public void UnRegisterTrigger_UnregistersInTheDexToNETProductAndAlwaysDropsTheHandler() {
			DexApplication app = NewApplication();
			IDexToNETInstance instance = manager.GetInstanceProvider().GetInstance("");
			instance.AddTriggerHandler(12, new FocusHandler());
			instance.AddTriggerHandler(13, new FocusHandler());
			app.UnRegisterTrigger(12);
			// Unregistering runs Trigger_Unregister in the product the host reports, not in the
			// application's own product.
			Assert.Equal("5964:local boolean lBoolResult;\r\nlBoolResult = Trigger_Unregister(12);\r\n", host.Scripts[0]);
			host.Answer = "Invalid tag.";
			// The host's error for tag 13 is thrown, yet both handlers are gone. FocusHandler
			// would answer true, so false means the executor found no handler.
			Assert.Throws<SanscriptException>(() => app.UnRegisterTrigger(13));
			Assert.False(manager.GetTriggerExecutor().ExecuteFocusTrigger(12, 0));
			Assert.False(manager.GetTriggerExecutor().ExecuteFocusTrigger(13, 0));
		}

		[Fact]
		public void Applications_WrappingTheSameInstanceAreEqual() {
			DexApplication first = NewApplication(), second = NewApplication();
			Assert.Equal(first, second);
			Assert.Equal(first.GetHashCode(), second.GetHashCode());
			// A second LibraryTests has its own manager and instance, so its application is not
			// equal to this one.
			using(LibraryTests other = new LibraryTests())
				Assert.NotEqual(first, other.NewApplication());
		}

		[Fact]
		public void Provider_RequiresALicence() {
			// The public constructor checks the licence; the tests bypass it through the internal
			// DexApplication constructor.
			Assert.Throws<LicenseException>(() => new DexApplicationProvider());
		}

		[Fact]
		public void RowHandler_BuildsRowsFromTheHeaderAndPairsInReturnOrder() {
			IDataHandler fixedColumns = new MultiDimensionalArrayDataHandler(2);
			// With two fixed columns, the first integer (-1) is read as the header and adds no
			// cell. Each integer-and-string pair then fills one row of (short, string).
			fixedColumns.ReturnIntegerValue(-1);
			fixedColumns.ReturnIntegerAndStringValue(2, "Customer Maintenance");
			fixedColumns.ReturnIntegerAndStringValue(5, "Vendor Maintenance");
			object[][] rows = ((MultiDimensionalArrayDataHandler)fixedColumns).DataRows;
			Assert.Equal(2, rows.Length);
			Assert.Equal(new object[] { (short)5, "Vendor Maintenance" }, rows[1]);

			IDataHandler counted = new MultiDimensionalArrayDataHandler();
			// Here the first integer sets three columns, and values after the header fill rows
			// three cells at a time in return order. The pair (4, "b") therefore ends row 0 with 4
			// and starts row 1 with "b".
			counted.ReturnIntegerValue(3);
			counted.ReturnIntegerValue(10);
			counted.ReturnStringValue("a");
			counted.ReturnBooleanValue(true);
			counted.ReturnIntegerAndStringValue(4, "b");
			Assert.Equal(new object[] { "a", true, (short)4 }, ((MultiDimensionalArrayDataHandler)counted).DataRows[0]);
			Assert.Equal("b", ((MultiDimensionalArrayDataHandler)counted).DataRows[1][0]);
		}

		[Fact]
		public void ArrayHandlers_TakeTheFirstIntegerAsLengthWhenUnsized() {
			IDataHandler values = new ArrayDataHandler();
			// With no size given, the first integer 3 is taken as the length. The next values fill
			// slots 0 to 2 and are read back through the typed getters; tiny integer 1 reads as
			// true.
			values.ReturnIntegerValue(3);
			values.ReturnStringValue("");
			values.ReturnTinyIntegerValue(1);
			values.ReturnIntegerValue(9);
			ArrayDataHandler array = (ArrayDataHandler)values;
			Assert.Equal(0, array.GetInt16(0));
			Assert.True(array.GetBoolean(1));
			Assert.Equal(9, array.GetInt32(2));
			// A fourth value overruns the three slots.
			Assert.Throws<IndexOutOfRangeException>(() => values.ReturnStringValue("extra"));

			IDataHandler names = new StringArrayDataHandler();
			names.ReturnIntegerValue(1);
			names.ReturnStringValue("Main");
			Assert.Equal(new string[] { "Main" }, ((StringArrayDataHandler)names).Array);
			// Once its one-element length is filled, a further integer is not supported.
			Assert.Throws<NotSupportedException>(() => names.ReturnIntegerValue(1));

			// A sized handler takes every integer, the first included, as an element.
			IDataHandler tags = new Int16ArrayDataHandler(2);
			tags.ReturnIntegerValue(1);
			tags.ReturnIntegerValue(40);
			Assert.Equal(new short[] { 1, 40 }, ((Int16ArrayDataHandler)tags).Array);
		}

		[Fact]
		public void ResourceListHandler_KeepsOnlyNamesMatchingThePattern() {
			// Only names matching "Cust*" are kept, and the match ignores case here, so "customer
			// Inquiry" counts. Each kept resource takes the type given to the constructor and the
			// id from its pair.
			ResourceListDataHandler handler = new ResourceListDataHandler(DexResourceType.Form, "Cust*", false);
			((IDataHandler)handler).ReturnIntegerAndStringValue(2, "Customer Maintenance");
			((IDataHandler)handler).ReturnIntegerAndStringValue(5, "Vendor Maintenance");
			((IDataHandler)handler).ReturnIntegerAndStringValue(8, "customer Inquiry");
			DexResource[] resources = handler.Array;
			Assert.Equal(2, resources.Length);
			Assert.Equal(DexResourceType.Form, resources[1].ResourceType);
			Assert.Equal((short)8, resources[1].ResourceId);
		}

		DexApplication NewApplication() {
			// Wraps the manager's default instance, asked for by the empty name.
			return new DexApplication(manager.GetInstanceProvider().GetInstance(""), null);
		}

		/// <summary>
		/// The data-return procedure the runtime calls for a value of the primitive type. Values
		/// without a primitive type come back as str() text.
		/// </summary>
		static string ReturnProcedureFor(DexPrimitiveDataType dataType) {
			// None and String share DH_ReturnString, and both currency kinds share
			// DH_ReturnCurrency. Any other type appends its enum name, e.g. Integer gives
			// DH_ReturnInteger.
			switch(dataType) {
				case DexPrimitiveDataType.None:
				case DexPrimitiveDataType.String: return "DH_ReturnString";
				case DexPrimitiveDataType.Currency:
				case DexPrimitiveDataType.VCurrency: return "DH_ReturnCurrency";
				case DexPrimitiveDataType.Date: return "DH_ReturnDate";
				case DexPrimitiveDataType.Time: return "DH_ReturnTime";
				default: return "DH_Return" + dataType;
			}
		}
	}
}
