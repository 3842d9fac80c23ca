/*
 * Each test runs the library against a temporary runtime folder: the dictionary and settings files
 * are copied there from the test output directory, a DexterityHost is started on it, and a
 * DexApplication is built on the instance its manager gives out. xUnit builds RuntimeTests once
 * per test but passes every one the same fixture, so the host, application and any global values a
 * test writes are shared by all tests in the class. The tests check script return values, the
 * product list, resource searches, dictionary metadata, global reads and writes, and the
 * exceptions for unknown names.
 */
using System;
using System.Collections;
using System.IO;
using Dexterity;
using Jalvanix.DexToNET;
using Jalvanix.DexToNET.Handlers;
using Xunit;

namespace DexToNET.Tests {
	/// <summary>
	/// A runtime folder with the stand-in's sample Dex.dic and no add-ins, its host started as
	/// Dex.exe starts it, and a DexApplication built behind the licence on the instance the host's
	/// manager hands out.
	/// </summary>
	public sealed class RuntimeFixture : IDisposable {
		/// <summary>
		/// The Guid in "N" format adds 32 hex digits, so parallel or left-over runs each get their
		/// own folder, which Dispose removes recursively.
		/// </summary>
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "DexToNET.RuntimeTests." + Guid.NewGuid().ToString("N"));
		public readonly DexterityHost Host;
		public readonly DexApplication App;

		public RuntimeFixture() {
			Directory.CreateDirectory(Path.Combine(Folder, "DexToNET"));
			// Both files must be in the test output directory, because File.Copy throws if a
			// source is missing or the target already exists.
			foreach(string file in new string[] { "Dex.dic", "Dex.set" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Folder, file));
			Host = new DexterityHost(Path.Combine(Folder, "Dex.set"));
			// The host is started before the application is built, because the application takes
			// its instance from the host's manager.
			Host.Start();
			App = new DexApplication(Host.Manager.GetInstanceProvider().GetInstance(""), null);
		}

		public void Dispose() {
			// The host is stopped before its folder is deleted.
			Host.Stop();
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>
	/// The library's script and dictionary jobs through the Dexterity runtime stand-in.
	/// </summary>
	public class RuntimeTests : IClassFixture<RuntimeFixture> {
		readonly RuntimeFixture _runtime;
		readonly DexProduct _main;

		public RuntimeTests(RuntimeFixture runtime) {
			_runtime = runtime;
			// Every test uses this same product object because the fixture is shared.
			_main = runtime.App.MainProduct;
		}

		[Fact]
		public void Script_ReturnsEachDataHandlerKindInStatementOrder() {
			// Assert.Equal compares a plain object by reference, so the last returned value must
			// be this exact instance.
			object reference = new object();
			// The 12 matches the twelve values read back below, one for each value the statements
			// return.
			ArrayDataHandler handler = new ArrayDataHandler((short)12);
			using(DexScript script = _runtime.App.CreateScript(handler)) {
				// The global is set before the return statements so that the last statement can
				// return it.
				script.AppendFieldAssignment(_main.Globals["Current Object"], reference);
				script.Locals.Add("lIndex", DexPrimitiveDataType.Integer);
				// The loop runs three times but returns only when lIndex is 2, which gives one
				// integer: -(2 * 3) + MAXINT - 32767 = -6, the value the expected array holds.
				script.Append("for lIndex = 1 to 3 do\r\nif lIndex = 2 then\r\n");
				script.AddIntegerReturnStatement("-(lIndex * 3) + MAXINT - 32767");
				script.Append("end if;\r\nend for;\r\n");
				// Each Add…ReturnStatement call adds one typed value to the handler, in the order
				// the statements run.
				script.AddLongReturnStatement("70000");
				script.AddTinyIntegerReturnStatement("200");
				script.AddBooleanReturnStatement("\"a\" <> \"b\"");
				script.AddCurrencyReturnStatement("12.5 / 2");
				script.AddDateReturnStatement("mkdate(12, 31, 2023)");
				script.AddTimeReturnStatement("mktime(13, 5, 0)");
				// In the script literal a doubled quote stands for one quote, and char(65) adds
				// "A", giving Say "hi"A.
				script.AddStringReturnStatement("\"Say \"\"hi\"\"\" + char(65)");
				script.AddTextReturnStatement("str(length(\"four\"))");
				// This one statement fills two slots: the short 7 and the product name.
				script.AddIntegerAndStringReturnStatement("7", "Launch_GetProdName(0)");
				script.AddObjectReturnStatement("'Current Object' of globals");
				// The script runs against the main product, and the using block disposes it
				// afterwards.
				script.Execute(_main);
			}
			// The expected types show the mapping: integer to short, long to int, tiny integer to
			// byte, currency to decimal (12.5 / 2 = 6.25), and time to a DateTime on 1 January of
			// year 1.
			Assert.Equal(new object[] { (short)-6, 70000, (byte)200, true, 6.25m, new DateTime(2023, 12, 31), new DateTime(1, 1, 1, 13, 5, 0), "Say \"hi\"A", "4", (short)7, "Sample Main", reference },
				new object[] { handler.GetObject(0), handler.GetObject(1), handler.GetObject(2), handler.GetObject(3), handler.GetObject(4), handler.GetObject(5), handler.GetObject(6), handler.GetObject(7), handler.GetObject(8), handler.GetObject(9), handler.GetObject(10), handler.GetObject(11) });
		}

		[Fact]
		public void Products_ListTheLaunchSetButDexToNET() {
			ArrayList names = new ArrayList();
			foreach(DexProduct product in _runtime.App.Products)
				names.Add(product.ToString());
			// ToString gives the five-digit product id, " - " and the name, and the DexToNET
			// product is left out of Products even though DexToNETProduct still returns it.
			Assert.Equal(new string[] { "00000 - Sample Main", "03000 - Sample Add-on" }, names.ToArray(typeof(string)));
			Assert.Equal("Sample Main", _main.Name);
			Assert.Equal("DexToNET", _runtime.App.DexToNETProduct.Name);
			Assert.True(_runtime.App.IsRuntimeMode);
		}

		[Fact]
		public void GetResources_FiltersByTypeTableSeriesAndNamePattern() {
			Assert.Equal(new string[] { "Customer", "Customer_Temp" }, Names(_main.GetResources(DexResourceSearchType.Table, (int)DexDataSeriesType.Sales)));
			// The trailing * matches any name that starts with "Customer N".
			Assert.Equal(new string[] { "Customer Number", "Customer Name" }, Names(_main.GetResources(DexResourceSearchType.Field, "Customer N*", true)));
			Assert.Equal(new string[] { "Project" }, Names(_runtime.App.Products[(short)3000].GetResources(DexResourceSearchType.Table)));
			Assert.Equal(new string[] { "The record has been saved.", "Delete this record?" }, Names(_main.GetResources(DexResourceSearchType.Message)));
		}

		[Fact]
		public void Metadata_ComesBackAsTheDictionarySays() {
			DexDataType status = _main.DataTypes["DDL_Status"];
			Assert.Equal(DexControlType.DropDownList, status.ControlType);
			Assert.Equal(2, status.StorageSize);
			Assert.Equal(new string[] { "Active", "On Hold", "Inactive - Archived" }, status.StaticValues);
			Assert.Equal(2, _main.DataTypes["DLR17_RBS0_STR$"].DecimalPlaces);
			DexField account = _main.Fields["Account Number"];
			// Lookups ignore case and give back the same object, as Assert.Same checks.
			Assert.Same(account, _main.Fields["account number"]);
			Assert.Same(status, _main.DataTypes["ddl_status"]);
			Assert.Equal("ACTNUMST", account.PhysicalName);
			Assert.Equal(DexFieldValueType.Composite, account.ValueType);
			// Parts are numbered from 1, so [2] gives the second segment.
			Assert.Equal("Account Number:Account Segment 2", ((IDexField)account)[2].Name);
			Assert.Equal(3, _main.Fields["Rate"].ChildCount);
			Assert.Equal("Account Number", _main.Composites["Account Number"].Name);
			Assert.Equal((short)2, _main.Formats["Account Format"].ResourceId);
			Assert.Equal(12.5m, _main.Constants["TAX_RATE"].Value);
			Assert.Equal("Fabrikam", _main.Constants["COMPANY_NAME"].Value);
			Assert.Equal(250, Convert.ToInt32(_runtime.App.Products[(short)3000].Constants["PROJECT_LIMIT"].Value));
			// 5000000000 does not fit in an int, so this constant comes back as a decimal.
			Assert.Equal(5000000000m, _runtime.App.Products[(short)3000].Constants["PROJECT_BUDGET"].Value);
			DexTable customer = _main.Tables["Customer"];
			Assert.Equal(new object[] { DexDataSeriesType.Sales, "Customer Master", "RM00101", false, DexDBType.Sql }, new object[] { customer.Series, customer.DisplayName, customer.PhysicalName, customer.IsTempTable, customer.DefaultDatabaseType });
			Assert.Equal(5, customer.Fields.Count);
			Assert.Equal("Customer_Key2", customer.Keys[(short)2].Name);
			// The fields follow the key's own order, Name before Number.
			Assert.Equal(new string[] { "Customer Name", "Customer Number" }, FieldNames(customer.Keys[(short)2].Fields));
			Assert.Equal(new string[] { "Account Number:Account Segment 1", "Account Number:Account Segment 2" }, FieldNames(_main.Tables["Account"].Keys[(short)1].Fields));
			Assert.Equal("Delete this record?", _main.Messages["MSG_DELETE"].Text);
			Assert.Same(_main.Messages["MSG_DELETE"], _main.Messages["msg_delete"]);
			Assert.Equal(new object[] { "Startup", "Post Batch", "Customer_GetBalance" }, new object[] { _main.Procedures[0].Name, _main.Procedures[1].Name, _main.Functions[0].Name });
		}

		[Fact]
		public void Globals_AreWrittenReadClearedAndFilledWithTheirElementsAndParts() {
			DexGlobalField rate = _main.Globals["Rate"];
			// Elements are numbered from 1, so [2] sets the middle one of three, giving 0, 12.5,
			// 0.
			rate[2].Value = 12.5m;
			Assert.Equal(new object[] { 0m, 12.5m, 0m }, (object[])rate.Value);
			rate.Fill();
			// Fill sets every element to the largest value its type holds.
			Assert.Equal(99999999999999.99999m, rate[3].Value);
			rate.Clear();
			Assert.Equal(0m, rate[2].Value);
			DexGlobalField account = _main.Globals["Default Account"];
			account["Account Segment 1"].Value = "000";
			account[2].Value = "1200";
			// The segments are joined with no separator: "000" + "1200" gives "0001200".
			Assert.Equal("0001200", account.Value);
			_main.Globals["Comment"].Value = "Line \"one\"";
			Assert.Equal("Line \"one\"", _main.Globals["Comment"].Value);
			_runtime.App.Products[(short)3000].Globals["Last Project"].Value = "P-7";
			Assert.Equal("P-7", _runtime.App.Products[(short)3000].Globals["Last Project"].Value);
			ArrayList globals = new ArrayList();
			foreach(DexGlobalField global in _main.Globals)
				globals.Add(global.Name);
			// Globals are listed in the order the dictionary holds them.
			Assert.Equal(new string[] { "User ID", "Rate", "Default Account", "User Date", "Comment", "Current Object" }, globals.ToArray(typeof(string)));
		}

		[Fact]
		public void UnknownResourceNames_AreRejected() {
			Assert.Throws<ArgumentOutOfRangeException>(() => _main.Tables["No Such Table"]);
			Assert.Throws<ArgumentOutOfRangeException>(() => _main.Globals["No Such Global"]);
			Assert.Throws<ArgumentOutOfRangeException>(() => _main.DataTypes["No Such Type"]);
			// A name with an apostrophe that is not a constant is rejected like any other unknown
			// name.
			Assert.Throws<ArgumentOutOfRangeException>(() => _main.Constants["O'BRIEN"]);
			// An unknown product id throws ArgumentException, not the ArgumentOutOfRangeException
			// that the name lookups throw.
			Assert.Throws<ArgumentException>(() => _runtime.App.Products[(short)77]);
		}

		static string[] Names(DexResource[] resources) {
			string[] names = new string[resources.Length];
			for(int i = 0; i < resources.Length; i++)
				names[i] = resources[i].Name;
			return names;
		}

		/// <summary>
		/// This takes IEnumerable so that any collection of fields, such as a key's field list, can
		/// be passed to it.
		/// </summary>
		static string[] FieldNames(IEnumerable fields) {
			ArrayList names = new ArrayList();
			foreach(IDexField field in fields)
				names.Add(field.Name);
			return (string[])names.ToArray(typeof(string));
		}
	}
}
