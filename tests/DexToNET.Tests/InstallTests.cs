namespace DexToNET.Tests {
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Reflection.Emit;
	using System.Xml;
	using Xunit;

	/// <summary>
	/// The install step as dextonetfx.exe runs it: a copy of the built exe, its config and the
	/// stand-in libraries in a folder of the test's own, beside a Data folder laid out from the
	/// built Data folder, run by Mono with the registry (MONO_REGISTRY_PATH) and the GAC root
	/// (FUSION_GAC_ROOT) in that folder too. The working directory is that folder, which is where
	/// the interface assembly goes (CommonProgramFiles is empty under Mono). RegAsm.exe is the
	/// stand-in the setup step puts in Mono's runtime directory.
	/// </summary>
	public class InstallTests : IDisposable {
		private readonly string root = Path.Combine(Path.GetTempPath(), "install-tests-" + Guid.NewGuid().ToString("N"));
		private readonly string app, data;

		public InstallTests() {
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			app = Path.Combine(root, "app");
			data = Path.Combine(app, "Data");
			Directory.CreateDirectory(data);
			foreach (string file in Directory.GetFiles(bin, "lib*.so")) {
				File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
			}
			File.Copy(Path.Combine(bin, "dextonetfx.exe"), Path.Combine(app, "dextonetfx.exe"));
			foreach (string file in Directory.GetFiles(Path.Combine(bin, "Data"))) {
				File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
			}
		}

		public void Dispose() {
			Directory.Delete(root, true);
		}

		/// <summary>
		/// A runtime folder under the test's folder with Dex.exe of the given file version and
		/// Dex.set. Returns its path as the command line takes it: rooted with a backslash, as a
		/// path beginning with '/' is taken for a switch.
		/// </summary>
		private string Runtime(string name, string fileVersion) {
			return InstallerFixture.MakeRuntime(root, name, fileVersion, true).Replace('/', '\\');
		}

		private void Chunk(string folder, string text) {
			Directory.CreateDirectory(Path.Combine(data, folder));
			File.WriteAllText(Path.Combine(data, folder + "/5964DNET.cnk"), text);
		}

		private string Installed(string runtime) {
			return File.ReadAllText(runtime.Replace('\\', '/') + "/5964DNET.cnk");
		}

		/// <summary>
		/// The values of an HKLM key in the registry folder (Mono keeps them in values.xml).
		/// </summary>
		private string Registry(string key) {
			return File.ReadAllText(Path.Combine(root, "registry/LocalMachine/" + key.ToLower() + "/values.xml"));
		}

		/// <summary>
		/// Writes the built config beside the copy of the exe, with the given DexToNETVersion and
		/// the test's runtime settings, and returns its path.
		/// </summary>
		private string Configure(string version) {
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dextonetfx.exe.config"));
			Set(config, "DexToNETVersion", version);
			Set(config, "RuntimeTag", "Dex");
			Set(config, "RuntimeEXEName", "Dex.exe");
			Set(config, "RuntimeSETName", "Dex.set");
			Set(config, "RuntimeVersions", "10.0, 11.0, 20.0");
			Set(config, "RuntimePathRegistryKey0", @"SOFTWARE\DexToNET.Tests\RuntimePath");
			config.Save(Path.Combine(app, "dextonetfx.exe.config"));
			return Path.Combine(app, "dextonetfx.exe.config");
		}

		/// <summary>
		/// Runs the copy of the installer with that config and returns its exit code.
		/// </summary>
		private int Install(string version, string args) {
			Configure(version);
			// Mono splits the arguments as a shell does, so the backslashes are doubled.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "dextonetfx.exe") + "\" " + args.Replace(@"\", @"\\"));
			start.UseShellExecute = false;
			start.WorkingDirectory = root;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
			start.EnvironmentVariables["FUSION_GAC_ROOT"] = Path.Combine(root, "gac");
			using (Process process = Process.Start(start)) {
				if (!process.WaitForExit(60000)) {
					process.Kill();
					throw new TimeoutException("dextonetfx.exe " + args);
				}
				return (sbyte)process.ExitCode;
			}
		}

		private static void Set(XmlDocument config, string key, string value) {
			XmlElement add = (XmlElement)config.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
			if (add == null) {
				add = config.CreateElement("add");
				add.SetAttribute("key", key);
				config.SelectSingleNode("/configuration/appSettings").AppendChild(add);
			}
			add.SetAttribute("value", value);
		}

		/// <summary>
		/// A ;-separated argument with a rooted and a relative path: both assemblies go into the
		/// GAC, the interface one registered with its type library written, and each runtime gets
		/// the chunk, its registry record and the DexToNET folder, the old .dic removed.
		/// </summary>
		[Fact]
		public void SilentInstallOfPathArguments() {
			Chunk("Dex1000Chunk", "10.0 chunk");
			string first = Runtime("first", "10.0.1.2");
			Runtime("second", "10.0.0.0");
			File.WriteAllText(Path.Combine(root, "first/5964DNET.dic"), "old");

			Assert.Equal(0, Install("02.01.035", "/s " + first + ";./second"));
			Assert.True(Directory.Exists(Path.Combine(root, "gac/mono/gac/Jalvanix.DexToNET.Interface")));
			Assert.True(Directory.Exists(Path.Combine(root, "gac/mono/gac/Jalvanix.DexToNET")));
			Assert.True(File.Exists(Path.Combine(root, "Jalvanix/Jalvanix.DexToNET.Interface.tlb")));
			Assert.Contains(">02.01.035<", Registry(@"SOFTWARE\Jalvanix Inc.\DexToNET\Interface"));
			Assert.True(File.Exists(Path.Combine(root, "registry/ClassesRoot/jalvanix.dextonet.dextonetmanager/clsid/values.xml")));
			foreach (string runtime in new string[] { first, root + "/second" }) {
				Assert.Equal("10.0 chunk", Installed(runtime));
				Assert.True(Directory.Exists(runtime.Replace('\\', '/') + "/DexToNET"));
			}
			Assert.False(File.Exists(Path.Combine(root, "first/5964DNET.dic")));
			string chunks = Registry(@"SOFTWARE\Jalvanix Inc.\DexToNET\Chunk");
			Assert.Contains("name=\"" + first + "\"", chunks);
			Assert.Contains("name=\"./second\"", chunks);
		}

		/// <summary>
		/// /a takes the path the config's registry value names and the paths installed before.
		/// </summary>
		[Fact]
		public void AutoSelectInstallsRegisteredAndExistingPaths() {
			Chunk("Dex10Chunk", "chunk");
			string installed = Runtime("installed", "10.0.0.0");
			string registered = Runtime("registered", "11.0.0.0");
			Assert.Equal(0, Install("02.01.035", "/s " + installed));
			File.Delete(Path.Combine(root, "installed/5964DNET.cnk"));
			Directory.CreateDirectory(Path.Combine(root, "registry/LocalMachine/software/dextonet.tests"));
			File.WriteAllText(Path.Combine(root, "registry/LocalMachine/software/dextonet.tests/values.xml"),
				"<values><value name=\"RuntimePath\" type=\"string\">" + registered + "</value></values>");

			Assert.Equal(0, Install("02.01.035", "/s /a"));
			Assert.Equal("chunk", Installed(installed));
			Assert.Equal("chunk", Installed(registered));
		}

		/// <summary>
		/// A silent run shows no warning for a UNC path. Run in this process so that a warning
		/// would be seen and closed; Data is then missing, so the install fails.
		/// </summary>
		[Fact]
		public void NetworkPathIsNotWarnedWhenSilent() {
			string unc = "\\" + Runtime("runtime", "10.0.0.0");
			string log = InstallerRun.Run(Configure("02.01.035"), new string[0], false, "/s", unc + ";" + unc + "\\");
			Assert.StartsWith("exit -2, ", log);
		}

		/// <summary>
		/// A step that throws (here: no chunk in Data for the runtime) ends the run with Error.
		/// </summary>
		[Fact]
		public void FailingStepGivesError() {
			Assert.Equal(-2, Install("02.01.035", "/s " + Runtime("runtime", "10.0.0.0")));
		}

		/// <summary>
		/// The runtime's major and minor version first, then the major version and up to five below
		/// it, then the tag alone.
		/// </summary>
		[Fact]
		public void ChunkIsPickedByRuntimeVersion() {
			Chunk("Dex1000Chunk", "10.0");
			Chunk("Dex10Chunk", "10");
			Chunk("DexChunk", "any");
			string ten = Runtime("ten", "10.0.0.0");
			string eleven = Runtime("eleven", "11.0.0.0");
			string twenty = Runtime("twenty", "20.0.0.0");

			Assert.Equal(0, Install("02.01.035", "/s " + ten + ";" + eleven + ";" + twenty));
			Assert.Equal("10.0", Installed(ten));
			Assert.Equal("10", Installed(eleven));
			Assert.Equal("any", Installed(twenty));
		}

		/// <summary>
		/// An installed chunk recorded with a newer DexToNETVersion stays; an equal or older record
		/// is replaced.
		/// </summary>
		[Fact]
		public void OlderVersionLeavesNewerChunk() {
			Chunk("Dex1000Chunk", "first");
			string runtime = Runtime("runtime", "10.0.0.0");
			Assert.Equal(0, Install("02.01.035", "/s " + runtime));
			Chunk("Dex1000Chunk", "second");

			Assert.Equal(0, Install("02.01.034", "/s " + runtime));
			Assert.Equal("first", Installed(runtime));
			Assert.Equal(0, Install("02.01.035", "/s " + runtime));
			Assert.Equal("second", Installed(runtime));
		}
	}
}
