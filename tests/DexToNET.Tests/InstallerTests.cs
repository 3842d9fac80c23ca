namespace DexToNET.Tests {
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.IO;
	using System.Reflection;
	using System.Reflection.Emit;
	using System.Windows.Forms;
	using System.Xml;
	using Microsoft.Win32;
	using DexToNETRuntimeInstaller;
	using Xunit;

	/// <summary>
	/// Runtime folders made for the installer tests: a valid one (Dex.exe of file version 10.0 and
	/// Dex.set), one without Dex.set and one whose Dex.exe is 9.0. The valid one is registered under
	/// the value that the config copy names as RuntimePathRegistryKey0.
	/// </summary>
	public class InstallerFixture : IDisposable {
		public const string RegistryKey = @"SOFTWARE\DexToNET.Tests";
		// Made in the current directory, so that a relative path can name it on the command line
		// (an absolute Unix path begins with '/' and is taken for a switch).
		public readonly string Root = Path.GetFullPath("installer-tests-" + Guid.NewGuid().ToString("N"));
		public readonly string Valid, NoSet, OldVersion, ConfigFile;

		public InstallerFixture() {
			Valid = MakeRuntime(Root, "valid", "10.0.1.2", true);
			NoSet = MakeRuntime(Root, "noset", "10.0.1.2", false);
			OldVersion = MakeRuntime(Root, "old", "9.0.0.0", true);
			// The installer's own config, plus the registry value to read for /a.
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dextonetfx.exe.config"));
			XmlElement add = config.CreateElement("add");
			add.SetAttribute("key", "RuntimePathRegistryKey0");
			add.SetAttribute("value", RegistryKey + @"\RuntimePath");
			config.SelectSingleNode("/configuration/appSettings").AppendChild(add);
			ConfigFile = Path.Combine(Root, "dextonetfx.exe.config");
			config.Save(ConfigFile);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKey)) {
				key.SetValue("RuntimePath", Valid);
			}
		}

		/// <summary>
		/// A runtime folder under root with a Dex.exe of the given file version and, if asked, Dex.set.
		/// </summary>
		internal static string MakeRuntime(string root, string name, string fileVersion, bool withSet) {
			string folder = Path.Combine(root, name);
			Directory.CreateDirectory(folder);
			AssemblyBuilder exe = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Dex"), AssemblyBuilderAccess.Save, folder);
			exe.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { fileVersion }));
			exe.DefineVersionInfoResource();
			exe.DefineDynamicModule("Dex.exe", "Dex.exe");
			exe.Save("Dex.exe");
			if (withSet) {
				File.WriteAllText(Path.Combine(folder, "Dex.set"), "");
			}
			return folder;
		}

		public void Dispose() {
			Registry.LocalMachine.DeleteSubKeyTree(RegistryKey, false);
			Directory.Delete(Root, true);
		}
	}

	/// <summary>
	/// Runs the installer's Main in an application domain of its own, as a new process would: the
	/// static state is fresh and the configuration is the given file. Every form Main opens is
	/// closed from Application.Idle and logged; on a PathSelectionForm the given folders are first
	/// added through the form, and OK is clicked when asked.
	/// </summary>
	public class InstallerRun : MarshalByRefObject {
		private List<string> log = new List<string>();
		private List<Form> seen = new List<Form>();
		private string[] addPaths;
		private bool accept;

		public static string Run(string configFile, string[] addPaths, bool accept, params string[] args) {
			AppDomain domain = CreateDomain(configFile);
			try {
				return Create(domain).Main(addPaths, accept, args);
			} finally {
				AppDomain.Unload(domain);
			}
		}

		public static AppDomain CreateDomain(string configFile) {
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = configFile;
			return AppDomain.CreateDomain("dextonetfx", null, setup);
		}

		public static InstallerRun Create(AppDomain domain) {
			return (InstallerRun)domain.CreateInstanceAndUnwrap(typeof(InstallerRun).Assembly.FullName, typeof(InstallerRun).FullName);
		}

		public string Main(string[] addPaths, bool accept, string[] args) {
			this.addPaths = addPaths;
			this.accept = accept;
			EventHandler onIdle = new EventHandler(Application_Idle);
			Application.Idle += onIdle;
			try {
				log.Add("exit " + typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
			} catch (TargetInvocationException e) {
				log.Add(e.InnerException.GetType().Name);
			} finally {
				Application.Idle -= onIdle;
			}
			string[] selected = new string[Program.SelectedRuntimePaths.Count];
			Program.SelectedRuntimePaths.CopyTo(selected, 0);
			log.Add("selected [" + String.Join(";", selected) + "]" + (Program.SilentMode ? " silent" : ""));
			return String.Join(", ", log.ToArray());
		}

		public bool IsValidRuntimePath(string path) {
			return Program.IsValidRuntimePath(path);
		}

		private void Application_Idle(object sender, EventArgs e) {
			if (Application.OpenForms.Count == 0) {
				return;
			}
			Form form = Application.OpenForms[Application.OpenForms.Count - 1];
			if (seen.Contains(form) || !form.Visible) {
				return;
			}
			seen.Add(form);
			log.Add(form.GetType().Name);
			PathSelectionForm selection = form as PathSelectionForm;
			if (selection != null) {
				LogPathSelection(selection);
				foreach (string path in addPaths) {
					log.Add("add " + selection.AddPath(path));
				}
				if (addPaths.Length > 0) {
					LogPathSelection(selection);
				}
				if (accept) {
					selection.AcceptButton.PerformClick();
					return;
				}
			}
			form.Close();
		}

		/// <summary>
		/// Logs what the user sees: each listed path, + when checked, and whether OK is enabled.
		/// </summary>
		private void LogPathSelection(PathSelectionForm selection) {
			foreach (Control control in selection.Controls) {
				CheckedListBox list = control as CheckedListBox;
				if (list != null) {
					for (int i = 0; i < list.Items.Count; i++) {
						log.Add((list.GetItemChecked(i) ? "+" : "-") + list.Items[i]);
					}
				}
			}
			log.Add("ok " + ((Button)selection.AcceptButton).Enabled);
		}
	}

	public class InstallerTests : IClassFixture<InstallerFixture> {
		private InstallerFixture fixture;

		public InstallerTests(InstallerFixture fixture) {
			this.fixture = fixture;
		}

		private string Run(params string[] args) {
			return InstallerRun.Run(fixture.ConfigFile, new string[0], false, args);
		}

		[Fact]
		public void UsageHelpReturnsCanceled() {
			Assert.Equal("UsageHelpForm, exit -1, selected [] silent", Run("/s", "/?", "/x"));
		}

		[Fact]
		public void UnknownSwitchReturnsError() {
			Assert.Equal("MessageBoxForm, exit -2, selected []", Run("/x", "/?"));
		}

		/// <summary>
		/// No dialog opens. What the install step then does is another job. (Mono's MONO_IOMAP
		/// finds a relative path with a backslash in it only when it begins with ./ or ../)
		/// </summary>
		[Fact]
		public void RuntimePathArgumentIsSelectedSilently() {
			string path = "./" + Path.GetFileName(fixture.Root) + "/valid";
			string log = Run(path);
			Assert.DoesNotContain("Form", log);
			Assert.EndsWith(", selected [" + path + @"\] silent", log);
		}

		/// <summary>
		/// The registered path, read without a trailing backslash, is listed once and checked;
		/// Cancel then leaves nothing to install.
		/// </summary>
		[Fact]
		public void AutoSelectCollectsRegisteredPaths() {
			Assert.Equal("PathSelectionForm, +" + fixture.Valid + @"\, ok True, exit -1, selected []", Run("/a"));
		}

		/// <summary>
		/// A folder that is no runtime is refused with a message; adding a listed folder checks it,
		/// and OK selects the checked paths.
		/// </summary>
		[Fact]
		public void PathSelectionFormAddsRuntimeFolders() {
			string log = InstallerRun.Run(fixture.ConfigFile, new string[] { fixture.NoSet, fixture.Valid }, true);
			Assert.StartsWith("PathSelectionForm, -" + fixture.Valid + @"\, ok False, MessageBoxForm, add False, add True, +" + fixture.Valid + @"\, ok True, ", log);
			Assert.EndsWith(", selected [" + fixture.Valid + @"\]", log);
		}

		[Fact]
		public void IsValidRuntimePathNeedsBothFilesAndAConfiguredVersion() {
			AppDomain domain = InstallerRun.CreateDomain(fixture.ConfigFile);
			try {
				InstallerRun run = InstallerRun.Create(domain);
				run.Main(new string[0], false, new string[] { "/?" });
				Assert.True(run.IsValidRuntimePath(fixture.Valid + @"\"));
				Assert.False(run.IsValidRuntimePath(fixture.NoSet));
				Assert.False(run.IsValidRuntimePath(fixture.OldVersion));
				Assert.False(run.IsValidRuntimePath(null));
			} finally {
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void CaseSensitiveAddSkipsDuplicatesIgnoringCase() {
			StringCollection paths = new StringCollection();
			Program.CaseSensitiveAdd(paths, @"C:\GP\");
			Program.CaseSensitiveAdd(paths, @"c:\gp\");
			Program.CaseSensitiveAdd(paths, null);
			Program.CaseSensitiveAdd(paths, @"C:\GP");
			string[] added = new string[paths.Count];
			paths.CopyTo(added, 0);
			Assert.Equal(new string[] { @"C:\GP\", @"C:\GP" }, added);
		}

		[Fact]
		public void EnsureTrailingBackslashAddsOneOnlyWhenMissing() {
			Assert.Equal(@"C:\GP\", Program.EnsureTrailingBackslash(@"C:\GP"));
			Assert.Equal(@"C:\GP\", Program.EnsureTrailingBackslash(@"C:\GP\"));
			Assert.Null(Program.EnsureTrailingBackslash(null));
		}
	}
}
