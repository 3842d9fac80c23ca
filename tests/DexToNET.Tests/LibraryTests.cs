using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;
using Xunit;

namespace DexToNET.Tests {
	/// <summary>
	/// The library's rules that need no runtime: quoting, type mappings, script text and the data
	/// handlers. Where a script needs an application, it is built behind the licence with the
	/// internal constructor over a host that only records what it is sent.
	/// </summary>
	public class LibraryTests {
		const short DexToNETProductId = 3333;

		[Fact]
		public void EscapeString_QuotesTheTextAndDoublesInnerQuotes() {
			Assert.Equal("\"Say \"\"hi\"\" now\"", DexApplication.EscapeString("Say \"hi\" now"));
			Assert.Equal("\"\"", DexApplication.EscapeString(""));
			Assert.Equal("\"\"", DexApplication.EscapeString(null));
		}

		[Fact]
		public void ControlTypes_MapToThePrimitiveTypeTheirReturnStatementDelivers() {
			DexApplication app = NewApplication(new RecordingHost());
			foreach(DexControlType controlType in Enum.GetValues(typeof(DexControlType))) {
				using(DexScript script = app.CreateScript(new ArrayDataHandler())) {
					script.AddReturnStatement(controlType, "x");
					string text = script.ToString();
					string procedure = text.Substring(text.IndexOf("\"DH_") + 1);
					procedure = procedure.Substring(0, procedure.IndexOf('"'));
					Assert.True(ReturnProcedureFor(DexApplication.DexControlTypeToDexPrimitiveDataType(controlType)) == procedure, controlType + " returns through " + procedure);
				}
			}
			Assert.Equal(DexPrimitiveDataType.None, DexApplication.DexControlTypeToDexPrimitiveDataType(DexControlType.ScrollingWindow));
			Assert.Equal(DexPrimitiveDataType.Long, DexApplication.DexControlTypeToDexPrimitiveDataType(DexControlType.MultiSelectListBox));
		}

		[Fact]
		public void PrimitiveTypes_MapToTheTypeTheDataHandlerCallbackCarries() {
			Assert.Equal(typeof(string), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.String));
			Assert.Equal(typeof(string), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Text));
			Assert.Equal(typeof(bool), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Boolean));
			Assert.Equal(typeof(byte), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.TinyInteger));
			Assert.Equal(typeof(short), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Integer));
			Assert.Equal(typeof(short), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.ResId));
			Assert.Equal(typeof(int), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Long));
			Assert.Equal(typeof(decimal), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.VCurrency));
			Assert.Equal(typeof(DateTime), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Time));
			Assert.Equal(typeof(object), DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.Reference));
			Assert.Null(DexApplication.DexPrimitiveDataTypeToSystemType(DexPrimitiveDataType.None));
		}

		[Fact]
		public void Script_DeclaresLocalsOnceBeforeTheBody() {
			DexScript script = new DexScript(null);
			script.Append("lCount = 1;\r\n");
			script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
			script.Locals.Add("lNames", DexPrimitiveDataType.String, 3);
			script.Locals.Add("lCount", DexPrimitiveDataType.Integer);
			Assert.Equal("local integer lCount;\r\nlocal string lNames[3];\r\nlCount = 1;\r\n", script.ToString());
			Assert.Throws<ArgumentException>(() => script.Locals.Add("lCount", DexPrimitiveDataType.Long));
		}

		[Fact]
		public void ReturnStatements_CallTheDexToNETDictionaryWithTheHandlerIndex() {
			RecordingHost host = new RecordingHost();
			DexApplication app = NewApplication(host);
			DexScript script = app.CreateScript(new ArrayDataHandler());
			script.AddReturnStatement();
			script.AddTextReturnStatement(null);
			script.AddIntegerAndStringReturnStatement("lResourceId", "lFormName");
			Assert.Equal("local boolean lVoidBoolResult;\r\nlocal text lTextReturn;\r\n"
				+ "call with name \"DH_Return\" in dictionary 3333, 7, lVoidBoolResult;\r\n"
				+ "clear lTextReturn;\r\nlTextReturn = lTextReturn + \"\";\r\n"
				+ "call with name \"DH_ReturnText\" in dictionary 3333, 7, lTextReturn;\r\n"
				+ "call with name \"DH_ReturnIntegerAndString\" in dictionary 3333, 7, lResourceId, lFormName;\r\n", script.ToString());
			script.Dispose();
			Assert.Equal(new short[] { 7 }, host.RemovedDataHandlers.ToArray(typeof(short)));
			Assert.Throws<InvalidOperationException>(() => script.AddIntegerReturnStatement("1"));
			Assert.Throws<InvalidOperationException>(() => app.CreateScript().AddStringReturnStatement("x"));
		}

		[Fact]
		public void ToEmbeddableScriptString_QuotesEachLineAndJoinsThemWithTheTerminator() {
			DexScript script = new DexScript(null);
			script.Append("a\r\nb \"x\"");
			Assert.Equal("clear v;\r\nv = v\r\n\t+ \"a\" + T\r\n\t+ \"b \"\"x\"\"\";\r\n", script.ToEmbeddableScriptString("v", "T"));
		}

		[Fact]
		public void Execute_ThrowsTheHostsErrorTextAsSanscriptException() {
			RecordingHost host = new RecordingHost();
			DexApplication app = NewApplication(host);
			using(DexScript script = app.CreateScript()) {
				script.Append("lX = 1;");
				script.Execute((short)5);
				Assert.Equal("5:lX = 1;", host.Scripts[0]);
				host.Answer = "Unknown identifier lX.";
				SanscriptException error = Assert.Throws<SanscriptException>(() => script.Execute((short)5));
				Assert.Equal("Unknown identifier lX.", error.Message);
				Assert.Equal("lX = 1;", error.Sanscript);
			}
		}

		[Fact]
		public void UnRegisterTrigger_UnregistersInTheDexToNETProductAndAlwaysDropsTheHandler() {
			RecordingHost host = new RecordingHost();
			DexApplication app = NewApplication(host);
			app.UnRegisterTrigger(12);
			Assert.Equal("3333:local boolean lBoolResult;\r\nlBoolResult = Trigger_Unregister(12);\r\n", host.Scripts[0]);
			host.Answer = "Invalid tag.";
			Assert.Throws<SanscriptException>(() => app.UnRegisterTrigger(13));
			Assert.Equal(new short[] { 12, 13 }, host.RemovedTriggerHandlers.ToArray(typeof(short)));
		}

		[Fact]
		public void Cleanup_SwallowsHostFailures() {
			RecordingHost host = new RecordingHost();
			DexApplication app = NewApplication(host);
			host.Fail = true;
			app.RemoveDataHandler(7);
			app.UnregisterTriggerHandler(12);
		}

		[Fact]
		public void Applications_WrappingTheSameInstanceAreEqual() {
			RecordingHost host = new RecordingHost();
			DexApplication first = NewApplication(host), second = NewApplication(host);
			Assert.Equal(first, second);
			Assert.Equal(first.GetHashCode(), second.GetHashCode());
			Assert.NotEqual(first, NewApplication(new RecordingHost()));
		}

		[Fact]
		public void EnsureCallingAssemblyStrongNamed_RejectsAnAssemblyWithoutPublicKey() {
			DexApplication.EnsureCallingAssemblyStrongNamed(typeof(DexApplication).Assembly.GetName());
			Assert.Throws<LicenseException>(() => DexApplication.EnsureCallingAssemblyStrongNamed(new AssemblyName("AddIn")));
		}

		[Fact]
		public void MethodData_DeclaresTheLocalsTheMethodCollectionAssigns() {
			DexApplication app = NewApplication(new RecordingHost());
			DexScript script = app.CreateScript(new MultiDimensionalArrayDataHandler(2));
			script.Append("lMethodName = Resource_GetResourceName(3, 21, lResourceId);\r\n");
			DexMethod.AppendCommonDataReturnLogic(script);
			Assert.StartsWith("local integer lResourceId;\r\nlocal string lMethodName;\r\nlMethodName", script.ToString());
			Assert.EndsWith(", 7, lResourceId, lMethodName;\r\n", script.ToString());
		}

		[Fact]
		public void RowHandler_BuildsRowsFromTheHeaderAndPairsInReturnOrder() {
			IDataHandler fixedColumns = new MultiDimensionalArrayDataHandler(2);
			fixedColumns.ReturnIntegerValue(-1);
			fixedColumns.ReturnIntegerAndStringValue(2, "Customer Maintenance");
			fixedColumns.ReturnIntegerAndStringValue(5, "Vendor Maintenance");
			object[][] rows = ((MultiDimensionalArrayDataHandler)fixedColumns).DataRows;
			Assert.Equal(2, rows.Length);
			Assert.Equal(new object[] { (short)5, "Vendor Maintenance" }, rows[1]);

			IDataHandler counted = new MultiDimensionalArrayDataHandler();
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
			values.ReturnIntegerValue(3);
			values.ReturnStringValue("");
			values.ReturnTinyIntegerValue(1);
			values.ReturnIntegerValue(9);
			ArrayDataHandler array = (ArrayDataHandler)values;
			Assert.Equal(0, array.GetInt16(0));
			Assert.True(array.GetBoolean(1));
			Assert.Equal(9, array.GetInt32(2));
			Assert.Throws<IndexOutOfRangeException>(() => values.ReturnStringValue("extra"));

			IDataHandler names = new StringArrayDataHandler();
			names.ReturnIntegerValue(1);
			names.ReturnStringValue("Main");
			Assert.Equal(new string[] { "Main" }, ((StringArrayDataHandler)names).Array);
			Assert.Throws<NotSupportedException>(() => names.ReturnIntegerValue(1));

			IDataHandler tags = new Int16ArrayDataHandler(2);
			tags.ReturnIntegerValue(1);
			tags.ReturnIntegerValue(40);
			Assert.Equal(new short[] { 1, 40 }, ((Int16ArrayDataHandler)tags).Array);
		}

		[Fact]
		public void ResourceListHandler_KeepsOnlyNamesMatchingThePattern() {
			ResourceListDataHandler handler = new ResourceListDataHandler(DexResourceType.Form, "Cust*", false);
			((IDataHandler)handler).ReturnIntegerAndStringValue(2, "Customer Maintenance");
			((IDataHandler)handler).ReturnIntegerAndStringValue(5, "Vendor Maintenance");
			((IDataHandler)handler).ReturnIntegerAndStringValue(8, "customer Inquiry");
			DexResource[] resources = handler.Array;
			Assert.Equal(2, resources.Length);
			Assert.Equal(DexResourceType.Form, resources[1].ResourceType);
			Assert.Equal((short)8, resources[1].ResourceId);
		}

		static DexApplication NewApplication(RecordingHost host) {
			return new DexApplication(host, null);
		}

		/// <summary>
		/// The data-return procedure the runtime calls for a value of the primitive type. Values
		/// without a primitive type come back as str() text.
		/// </summary>
		static string ReturnProcedureFor(DexPrimitiveDataType dataType) {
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

		/// <summary>
		/// A host that records the scripts, handler removals and trigger removals it is sent, and
		/// answers every script with Answer.
		/// </summary>
		class RecordingHost : IDexToNETInstance {
			internal Guid Id = Guid.NewGuid();
			internal string Answer = "";
			internal bool Fail;
			internal ArrayList Scripts = new ArrayList();
			internal ArrayList RemovedDataHandlers = new ArrayList();
			internal ArrayList RemovedTriggerHandlers = new ArrayList();

			public Guid GetInstanceId() { return Id; }
			public string GetInstanceName() { return "Test"; }
			public short GetProductId() { return DexToNETProductId; }
			public string GetRuntimePath() { return ""; }
			public string GetProductName(short productId) { return ""; }
			public int GetProcessId() { return 0; }
			public int GetPrimaryThreadId() { return 0; }
			public string ExecuteSanscript(short productId, string script) { Scripts.Add(productId + ":" + script); return Answer; }
			public string ExecuteSanscriptEx(short productId, string script, object data) { return ExecuteSanscript(productId, script); }
			public void QueueDelegateExecution(IDelegateInvoker delegateInvoker) { }
			public void AddTriggerHandler(short triggerTagId, object triggerHandler) { }
			public void RemoveTriggerHandler(short triggerTagId) { CheckFail(); RemovedTriggerHandlers.Add(triggerTagId); }
			public void AddCommandTriggerHandler(short commandTagId, object triggerHandler) { }
			public void RemoveCommandTriggerHandler(short commandTagId) { }
			public void AddShutdownTriggerHandler(object triggerHandler) { }
			public void RemoveShutdownTriggerHandler(object triggerHandler) { }
			public void AddWindowsHookTriggerHandler(object triggerHandler) { }
			public void RemoveWindowsHookTriggerHandler(object triggerHandler) { }
			public void AddHelpTriggerHandler(object triggerHandler) { }
			public void RemoveHelpTriggerHandler(object triggerHandler) { }
			public short AddDataHandler(IDataHandler dataHandler) { return 7; }
			public void RemoveDataHandler(short dataHandlerIndex) { CheckFail(); RemovedDataHandlers.Add(dataHandlerIndex); }
			public void CreateManagedIndex(string indexName, short minimumIndex, short maximumIndex) { }
			public short AcquireIndex(string indexName) { return 0; }
			public void ReleaseIndex(string indexName, short index) { }
			public IOpenDexFormCollection GetOpenDexFormCollection() { return null; }

			void CheckFail() {
				if(Fail)
					throw new COMException("Host gone.");
			}
		}
	}
}
