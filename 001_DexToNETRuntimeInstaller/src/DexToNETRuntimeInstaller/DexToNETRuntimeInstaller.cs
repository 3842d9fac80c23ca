/*
 * Installs a set of .NET assemblies and a chunk file into one or more runtime folders, driven by
 * the application configuration file and the command line. Main first reads the configuration into
 * static fields, because IsValidRuntimePath and the lazily built path lists depend on
 * RuntimeEXEName, RuntimeSETName and RuntimeVersions. Main then turns switches and paths into
 * SelectedRuntimePaths, may show PathSelectionForm, and calls PerformInstallation. That method
 * copies and registers the interface DLL, adds the main DLL to the global assembly cache, writes a
 * chunk file into each selected folder, and in a 64-bit process hands the same paths to a sibling
 * 32-bit installer. Version strings kept under HKLM stop an older release from overwriting newer
 * files, and the process exit code is one of the InstallResult values.
 */
namespace DexToNETRuntimeInstaller {
    using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Reflection;
	using System.Diagnostics;
	using System.IO;
	using System.Configuration;
	using System.Globalization;
	using System.Resources;
	using System.Text;
    using System.Windows.Forms;
    using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Runtime.InteropServices;

	using Microsoft.Win32;
	using FusionUtils;

    public class Program {
        /// <summary>
        /// Mirrors the Win32 DRIVE_* return values in order, from 0 (unknown) to 6 (RAM disk), so
        /// the P/Invoke result can be compared directly.
        /// </summary>
        internal enum DriveType : uint {
            Unknown,
            NoRootDir,
            Removable,
            Fixed,
            Remote,
            CDRrom,
            RamDisk
        }

        [DllImport("kernel32.dll")]
        internal static extern DriveType GetDriveType(string lpRootPathName);

        /// <summary>
        /// Reports the bitness of the current process, not of the operating system: IntPtr is 4
        /// bytes in a 32-bit process.
        /// </summary>
        internal static bool Is32BitMode() {
            int size = Marshal.SizeOf(typeof(IntPtr));
            return size == 4;
        }

        internal static bool Is64BitMode() {
            int size = Marshal.SizeOf(typeof(IntPtr));
            return size == 8;
        }

        internal static bool SilentMode {
            get {
                return _silentMode;
            }
            set {
                _silentMode = value;
            }
        }
        internal static bool AutoSelectAllMode {
            get {
                return _autoSelectAllMode;
            }
        }
        private static string DexToNETVersion {
            get {
                return _dexToNETVersion;
            }
            set {
                _dexToNETVersion = value;
            }
        }
        /// <summary>
        /// Built once on first access and cached, so it must not be read before Main has loaded the
        /// runtime settings. It reads two registry keys whose value names are folder paths, keeping
        /// only folders that pass IsValidRuntimePath. A path listed under both keys is added twice;
        /// callers that need unique entries go through CaseSensitiveAdd.
        /// </summary>
        internal static StringCollection ExistingDexToNETPaths {
            get {
                if (_existingDexToNETPaths == null) {
                    _existingDexToNETPaths = new StringCollection();
                    RegistryKey dexToNETKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Chunk");
                    if (dexToNETKey != null) {
                        foreach (string path in dexToNETKey.GetValueNames()) {
                            if (IsValidRuntimePath(path)) {
                                _existingDexToNETPaths.Add(path);
                            }
                        }
        
                        dexToNETKey.Close();
                    }
                    dexToNETKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Encore Business Solutions Inc.\DexToNET\v1\Chunk");
                    if (dexToNETKey != null) {
                        foreach (string path in dexToNETKey.GetValueNames()) {
                            if (IsValidRuntimePath(path)) {
                                _existingDexToNETPaths.Add(path);
                            }
                        }
        
                        dexToNETKey.Close();
                    }
                }
                return _existingDexToNETPaths;
            }
        }
        /// <summary>
        /// Reads settings RuntimePathRegistryKey0, RuntimePathRegistryKey1 and so on, up to 99.
        /// AppSettingsReader throws for the first missing setting, and the catch below ends the
        /// scan, so the numbering has to be consecutive from 0. Each setting names a registry key
        /// and value under HKLM, and the string stored there is the candidate runtime folder.
        /// </summary>
        internal static StringCollection RegisteredDexterityPaths {
            get {
                if (_registeredDexterityPaths == null) {
                    _registeredDexterityPaths = new StringCollection();

                    AppSettingsReader configurationAppSettings = new AppSettingsReader();

                    try {
                        for (int i = 0; i < 100; i++) {
			                string keyName = (string)(configurationAppSettings.GetValue("RuntimePathRegistryKey" + Convert.ToString(i), typeof(string)));
			                string value;
			                // Splits at the last backslash: "SOFTWARE\X\InstallDir" opens key
			                // "SOFTWARE\X" and reads value "InstallDir". A setting ending in a
			                // backslash reads the key's default value, named "". A setting with no
			                // backslash makes Substring throw, which also ends the scan.
			                if (!keyName.EndsWith("\\")) {
			                    int index = keyName.LastIndexOf("\\");
 				                value = keyName.Substring(index + 1);
				                keyName = keyName.Substring(0, index);
			                } else {
				                value = "";
			                }
			                RegistryKey pathKey = Registry.LocalMachine.OpenSubKey(keyName);
			                if (pathKey != null) {
			                    // A missing value or a non-string value gives null here, and
			                    // IsValidRuntimePath returns false for null.
			                    string path = pathKey.GetValue(value) as string;
			                    if (IsValidRuntimePath(path)) {
                                    _registeredDexterityPaths.Add(path);
			                    }
                                pathKey.Close();
	                        }
                        }
                    } catch (Exception) {
		                // just ignore exception and return whatever paths we have found
                    }
                }
                return _registeredDexterityPaths;
            }
        }
        internal static StringCollection SelectedRuntimePaths {
            get {
                return _selectedRuntimePaths;
            }
        }
        internal static string RuntimeDescription {
            get {
                return _runtimeDescription;
            }
        }
        internal static string RuntimeEXEName {
            get {
                return _runtimeEXEName;
            }
        }
        internal static string RuntimeSETName {
            get {
                return _runtimeSETName;
            }
        }
        internal static decimal[] RuntimeVersions {
            get {
                return _runtimeVersions;
            }
        }
        internal static string RuntimeTag {
            get {
                return _runtimeTag;
            }
        }
        internal static string DataPath {
            get {
                return _dataPath;
            }
        }
        private static bool _silentMode = false;
        private static bool _autoSelectAllMode = false;
        private static string _dexToNETVersion = null;
        private static string _runtimeDescription;
        private static string _runtimeTag;
        private static string _runtimeEXEName;
        private static string _runtimeSETName;
        private static decimal[] _runtimeVersions;
        private static string _dataPath = null;
        private static StringCollection _registeredDexterityPaths = null;
        private static StringCollection _existingDexToNETPaths = null;
        /// <summary>
        /// Filled from the command line, from the auto-select lists, or by the path selection form.
        /// PerformInstallation and the 32-bit hand-off both read it.
        /// </summary>
        private static StringCollection _selectedRuntimePaths = new StringCollection();
        /// <summary>
        /// Cast to int and used as the process exit code.
        /// </summary>
        private enum InstallResult {
            Success = 0,
            Canceled = -1,
            Error = -2
        };

        [STAThread]
        private static int Main(string[] args) {

            // Configuration is read before any argument is looked at. Every later step depends on
            // these values, and a failure here ends the run with Error.
            Application.EnableVisualStyles();
            Application.DoEvents();
            _dataPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Data");

            try {
                AppSettingsReader configurationAppSettings = new AppSettingsReader();
                _dexToNETVersion = (string)(configurationAppSettings.GetValue("DexToNETVersion", typeof(string)));
                _runtimeDescription = (string)(configurationAppSettings.GetValue("RuntimeDescription", typeof(string)));
                _runtimeTag = (string)(configurationAppSettings.GetValue("RuntimeTag", typeof(string)));
                _runtimeEXEName = (string)(configurationAppSettings.GetValue("RuntimeEXEName", typeof(string)));
                _runtimeSETName = (string)(configurationAppSettings.GetValue("RuntimeSETName", typeof(string)));
                // RuntimeVersions is a comma-separated list, for example "8.0, 9.0". Each entry is
                // parsed with the invariant culture, so "." is always the decimal separator. Any
                // entry that cannot be parsed sends control to the catch below.
                string[] versions = ((string)(configurationAppSettings.GetValue("RuntimeVersions", typeof(string)))).Split(',');
                _runtimeVersions = new decimal[versions.Length];
                for (int i = 0; i < versions.Length; i++) {
                    _runtimeVersions[i] = decimal.Parse(versions[i].Trim(), CultureInfo.InvariantCulture);
                }
            } catch (Exception) {
                // The arguments are not parsed yet, so a silent switch is looked for here.
                if (!SilentMode && Array.FindIndex(args, arg => arg.ToLower() == "-s" || arg.ToLower() == "/s") < 0) {
			        MessageBox.Show("Error reading configuration file. Installation failed.",
			                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
   		        }
                return (int)InstallResult.Error;
            }

            // Arguments are handled left to right. A help switch or an unknown switch returns at
            // once, so any argument after it is ignored.
            foreach (string arg in args) {
                string argUpper = arg.ToLower();
                if (argUpper == "-?" || argUpper == "/?" || argUpper == "-help" || argUpper == "/help") {
                    return ShowUsageHelp();
                } else if (argUpper == "-s" || argUpper == "/s") {
                    SilentMode = true;
                } else if (argUpper == "-a" || argUpper == "/a") {
                    _autoSelectAllMode = true;
                } else if (arg.StartsWith("-") || arg.StartsWith("/")) {
                    // unknown switch
                    return ShowInvalidArguement(arg);
                } else {
					// asume the arguement is a path, could be semicolon separated list, so use foreach anyway
					string[] paths = EnsureTrailingBackslash(RemoveDoubleQuotes(arg)).Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
					foreach (string path in paths) {
						// Naming a valid runtime folder on the command line turns on silent mode
						// by itself, even without /s.
						if (!path.ToLower().Contains("dextonetfx.exe") && IsValidRuntimePath(path)) {
							SilentMode = true;
							SelectedRuntimePaths.Add(path);
						}
					}
                }
            }

            // A bare /s with no usable path and no /a is cleared, so the user still gets the
            // selection form.
            if (SelectedRuntimePaths.Count == 0 && !AutoSelectAllMode) {
                SilentMode = false;
            }

            // With /a, every registered runtime folder and every folder that already has a chunk
            // file is added, skipping entries that differ only in letter case.
            if (AutoSelectAllMode) {
                foreach (string path in RegisteredDexterityPaths) {
					CaseSensitiveAdd(SelectedRuntimePaths, path);
	            }
                foreach (string path in ExistingDexToNETPaths) {
					CaseSensitiveAdd(SelectedRuntimePaths, path);
                }
            }
            
            // The form is shown when not silent, or when silent mode found nothing to install. The
            // count is checked again after the form closes, so whatever SelectedRuntimePaths then
            // holds is installed, and an empty list returns Canceled.
            if (!SilentMode || SelectedRuntimePaths.Count == 0) {
                using (PathSelectionForm form = new PathSelectionForm()) {
                    Application.Run(form);
                }
            }
            if (SelectedRuntimePaths.Count != 0) {
                return (int)PerformInstallation();
            }
            return (int)InstallResult.Canceled;
        }
        
        /// <summary>
        /// Steps run in a fixed order: interface DLL, main DLL, one chunk file per path, then the
        /// 32-bit installer. An exception at any step skips the steps after it and returns Error,
        /// and anything already copied or registered stays in place.
        /// </summary>
        private static InstallResult PerformInstallation() {
            foreach (string path in SelectedRuntimePaths) {
                // UNC paths are tested first. The warning is shown at most once, whatever the
                // number of network paths, and never in silent mode.
                if (!SilentMode && (path.StartsWith(@"\\") || GetDriveType(Path.GetPathRoot(path)) == DriveType.Remote)) {
			        MessageBox.Show("One or more of the selected installation paths appears to be a network path. In order for these DexToNET installations to function properly you must ensure that these network paths are fully trusted by the .NET framework. Use the \"Microsoft .NET Framework Configuration\" tool to confirm your security settings for these locations.",
		        	                Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
	        		break;
                }
            }
        
            try {
                InstallDexToNETInterfaceDLL();
                InstallDexToNETDLL();
				foreach (string path in SelectedRuntimePaths) {
					InstallChunkFile(path);
				}
                if (Is64BitMode()) {
                    // run the 32 bit installer, if present, to do the 32 bit part
                    string ourCmd = Application.ExecutablePath;
                    string ourDir = Path.GetDirectoryName(ourCmd);
                    string ourInstaller32 = Path.Combine(ourDir, Path.GetFileNameWithoutExtension(ourCmd) + "-32Bit" + ".exe");
                    if (File.Exists(ourInstaller32)) {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(@"/s """);
                        foreach (string s in SelectedRuntimePaths) {
                            sb.Append(s);
                            sb.Append(";");
                        }
                        // Removes the final ";". The list is never empty here, because Main calls
                        // this method only when SelectedRuntimePaths has entries. The result looks
                        // like /s "C:\A\;C:\B\", which the child's Main strips of quotes and
                        // splits at the semicolons.
                        sb.Length -= 1;
                        sb.Append(@"""");

                        // The child always runs silent. Its exit code is not read, so only a
                        // failure to start it counts as an error here.
                        Process proc = Process.Start(ourInstaller32, sb.ToString());
                        proc.WaitForExit();
                    }
		        }
                if (!SilentMode) {
			        MessageBox.Show("Installation complete.",
			                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return InstallResult.Success;
            } catch {
                if (!SilentMode) {
			        MessageBox.Show("Installation failed.", 
			                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		        }
                return InstallResult.Error;
            }
        }

        /// <summary>
        /// Skipped only when the file exists and the registry holds a version number above
        /// DexToNETVersion. A missing key or value leads to an update.
        /// </summary>
        private static void InstallDexToNETInterfaceDLL() {
            // The source files are taken from the Data folder next to the executable, set in Main.
            string sourcePath = Path.Combine(Program.DataPath, "Jalvanix.DexToNET.Interface.dll");
            string destPathRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string destPath = Path.Combine(destPathRoot, @"Jalvanix\Jalvanix.DexToNET.Interface.dll");

            RegistryKey interfaceKey;
            bool updateInterfaceDLL;
            if (File.Exists(destPath)) {
                interfaceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Interface");
                if (interfaceKey != null) {
                    string version = interfaceKey.GetValue("") as string;
                    // Version parsing throws on a malformed registry string or on a malformed
                    // DexToNETVersion, and PerformInstallation reports that as a failure. For
                    // example, a stored "1.2.0" against a configured "1.1.5" compares greater than
                    // zero, so the file is left alone.
                    if (version != null && new Version(version).CompareTo(new Version(Program.DexToNETVersion)) > 0) {
						// existing version is newer so don't update interface DLL
						updateInterfaceDLL = false;
					} else {
						updateInterfaceDLL = true;
					}
					interfaceKey.Close();
                } else {
                    updateInterfaceDLL = true;
                }
            } else {
                updateInterfaceDLL = true;
            }

            if (updateInterfaceDLL) {
                if (!Directory.Exists(Path.GetDirectoryName(destPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                }
                File.Copy(sourcePath, destPath, true);
                // RegAsm is taken from the running CLR's directory and started in the destination
                // folder, so the bare DLL name resolves there and the .tlb is written beside the
                // DLL. The wait keeps the GAC and registry steps from running before registration
                // ends.
                Process proc = new Process();
                proc.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "RegAsm.exe");
                proc.StartInfo.Arguments = "Jalvanix.DexToNET.Interface.dll /tlb:Jalvanix.DexToNET.Interface.tlb";
                proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(destPath);
                proc.Start();
                proc.WaitForExit();
                proc.Dispose();
				
                // add interface dll to GAC
                GACInstall.AddAssemblyToCache(destPath);
                
                // add version info to registry
                interfaceKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Interface");
                // The registry version is written only after the copy and the registration, so an
                // exception before this line leaves the old version recorded.
                interfaceKey.SetValue("", Program.DexToNETVersion);
                interfaceKey.Close();
            }
        }

        /// <summary>
        /// Adds the DLL straight from the Data folder to the global assembly cache without copying
        /// it anywhere else.
        /// </summary>
        private static void InstallDexToNETDLL() {
            
                string sourcePath = Path.Combine(Program.DataPath, "Jalvanix.DexToNET.dll");
                
                // add DLL to GAC
                GACInstall.AddAssemblyToCache(sourcePath);
        }

        /// <summary>
        /// Chooses a chunk file that matches the version of the runtime executable in the folder,
        /// copies it there unless a newer one is recorded, and makes sure the folder has a DexToNET
        /// subfolder.
        /// </summary>
        private static void InstallChunkFile(string path) {
            string sourcePath;
            string destPath;

            // determine appropriate source .chunk
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(path, Program.RuntimeEXEName));
            // Builds a four-character version tag. For example, file version 9.0 gives "09" +
            // "00", so the first candidate is RuntimeTag + "0900Chunk\5964DNET.cnk" under Data.
            string majorVersion = Convert.ToString(versionInfo.FileMajorPart).PadLeft(2, '0');
            string minorVersion = Convert.ToString(versionInfo.FileMinorPart).PadRight(2, '0');
            sourcePath = Path.Combine(Program.DataPath, Program.RuntimeTag + majorVersion + minorVersion + @"Chunk\5964DNET.cnk");
            if (!File.Exists(sourcePath)) {
				// try going back a few major version numbers
                for (int i = 0; i <= 5; i++) {
                    majorVersion = Convert.ToString(versionInfo.FileMajorPart - i).PadLeft(2, '0');
                    sourcePath = Path.Combine(Program.DataPath, Program.RuntimeTag + majorVersion + @"Chunk\5964DNET.cnk");
                    if (File.Exists(sourcePath)) {
                        break;
                    }
                }
                if (!File.Exists(sourcePath)) {
					// just use the .chunk support and hope for the best
                    sourcePath = Path.Combine(Program.DataPath, Program.RuntimeTag + @"Chunk\5964DNET.cnk");
                    if (!File.Exists(sourcePath)) {
					    // An empty source makes File.Copy below throw. PerformInstallation then
					    // reports the installation as failed.
					    sourcePath = string.Empty;
                    }
                }
            }

            destPath = Path.Combine(path, "5964DNET.cnk");

			// determine whether we should install the chunk file or not
			bool updateChunkFile;
			// An existing .dic file alone is enough to trigger the version check, even when no
			// .cnk file is present.
			if (File.Exists(destPath) || File.Exists(Path.ChangeExtension(destPath, "dic"))) {
                // compare versions so that older versions do not overwrite newer versions
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Chunk");
                if (key != null) {
                    // The registry value name is the folder without its trailing backslash
                    // ("C:\GP\" becomes "C:\GP"). This same key is what ExistingDexToNETPaths
                    // lists.
                    string version = key.GetValue(path.TrimEnd('\\')) as string;
                    if (version != null && new Version(version).CompareTo(new Version(Program.DexToNETVersion)) > 0) {
						// existing chunk is newer so don't update
						updateChunkFile = false;
					} else {
						updateChunkFile = true;
					}
                    key.Close();
                } else {
                    updateChunkFile = true;
                }
            } else {
				// no existing chunk file, install
				updateChunkFile = true;
			}

            // do update if indicated
            if (updateChunkFile) {
                if (!Directory.Exists(Path.GetDirectoryName(destPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                }
                // Any existing .dic beside the chunk is deleted before the new chunk is copied. If
                // deletion fails, the old .dic is kept and the copy still goes ahead.
                if (File.Exists(Path.ChangeExtension(destPath, "dic"))) {
                    try {
                        File.Delete(Path.ChangeExtension(destPath, "dic"));
                    } catch (Exception) {
					    // ignore exception, we will just have to use the existing older dic
    			    }
                }
                File.Copy(sourcePath, destPath, true);
                
                // add chunk file to registry
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Chunk");
                key.SetValue(path.TrimEnd('\\'), Program.DexToNETVersion);
                key.Close();
            }
            
            // ensure DexToNET sub-directory is present
            if (!Directory.Exists(Path.Combine(path, "DexToNET"))) {
                Directory.CreateDirectory(Path.Combine(path, "DexToNET"));
            }
        }

        /// <summary>
        /// Removes every double quote, not only the outer pair. Null gives an empty string, so
        /// callers get a non-null result.
        /// </summary>
        internal static string RemoveDoubleQuotes(string text) {
            if (text != null) {
                return text.Replace("\"", "");
            } else {
                return "";
            }
        }

        /// <summary>
        /// Null is returned unchanged, and "C:\GP" becomes "C:\GP\".
        /// </summary>
        internal static string EnsureTrailingBackslash(string path) {
            if (path != null && !path.EndsWith("\\")) {
                path = path + "\\";
            }
            return path;
        }

        /// <summary>
        /// A folder qualifies only if both configured runtime files exist and the executable's
        /// major.minor file version is listed in RuntimeVersions. A null or malformed path makes
        /// Path.Combine or File.Exists throw, and the catch turns that into false.
        /// </summary>
        internal static bool IsValidRuntimePath(string path) {
			try {
				// make sure path is a valid Dexterity runtime
				if (File.Exists(Path.Combine(path, Program.RuntimeEXEName))
					&& File.Exists(Path.Combine(path, Program.RuntimeSETName))) {
					FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(path, Program.RuntimeEXEName));
					// The version is compared as a decimal. File version 9.0 gives "9.0", which
					// equals a configured 9 or 9.0, because decimal equality ignores trailing
					// zeros.
					decimal runtimeVersion = decimal.Parse(Convert.ToString(versionInfo.FileMajorPart) + "." + Convert.ToString(versionInfo.FileMinorPart), CultureInfo.InvariantCulture);
					foreach (decimal validVersion in Program.RuntimeVersions) {
						if (runtimeVersion == validVersion) {
							return true;
						}
					}
					return false;
				} else {
					return false;
				}
			} catch {
				return false;
			} finally {
			}
        }
                        	
        /// <summary>
        /// Shown even in silent mode, because this runs while the arguments are still being parsed.
        /// </summary>
        private static int ShowInvalidArguement(string arg) {
	        MessageBox.Show("\"" + arg + "\" is an invalid command line argument. Use the /? switch for usage help.", 
	                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return (int)InstallResult.Error;
        }

        /// <summary>
        /// Leaving help counts as Canceled, so the process exit code is -1.
        /// </summary>
        private static int ShowUsageHelp() {
	        using (UsageHelpForm help = new UsageHelpForm()) {
		        help.ShowDialog();
        	}
	
            return (int)InstallResult.Canceled;
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to these methods are removed from builds where
        /// DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void LogMessage(string message) {
        }
        
        [Conditional("DEBUG")]
        internal static void LogMethodEntry() {
            // Frame 1 is the caller of this method, not this method itself.
            StackFrame callStack = new StackFrame(1, true);
            string methodName = callStack.GetMethod().Name;
        }

        [Conditional("DEBUG")]
        internal static void LogMethodExit() {
            StackFrame callStack = new StackFrame(1, true);
            string methodName = callStack.GetMethod().Name;
        }

		/// <summary>
		/// Adds a value only if no entry already equals it when both are lowercased, so the first
		/// spelling is kept. For example, after "C:\GP\", the value "c:\gp\" is dropped. Null is
		/// never added.
		/// </summary>
		internal static void CaseSensitiveAdd(StringCollection collection, string value) {
			if (value == null) {
				return;
			}
			string lowerValue = value.ToLower();
            foreach (string existing in collection) {
				if (existing.ToLower().Equals(lowerValue)) {
					return;
				}
			}
			collection.Add(value);
		}
    }

	/// <summary>
	/// Fixed dialog that shows the command-line syntax. Its text and title are filled in when the
	/// form loads.
	/// </summary>
	public class UsageHelpForm : System.Windows.Forms.Form {
		
		private TextBox usageTextBox;
		private Button okButton;

		private System.ComponentModel.Container components = null;

		public UsageHelpForm() {
			InitializeComponent();
		}

		/// <summary>
		/// The OK button is both the accept button and the cancel button, so Enter, Esc and
		/// clicking all close the dialog.
		/// </summary>
		private void InitializeComponent() {
			ResourceManager resources = new System.Resources.ResourceManager(typeof(UsageHelpForm));
			this.usageTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// usageTextBox
			// 
			this.usageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.usageTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.usageTextBox.Location = new System.Drawing.Point(6, 6);
			this.usageTextBox.MaxLength = 0;
			this.usageTextBox.Multiline = true;
			this.usageTextBox.Name = "usageTextBox";
			this.usageTextBox.ReadOnly = true;
			this.usageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.usageTextBox.Size = new System.Drawing.Size(423, 246);
			this.usageTextBox.TabIndex = 0;
			this.usageTextBox.Text = "";
			this.usageTextBox.WordWrap = false;
			// 
			// okButton
			// 
			this.okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(180, 259);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// UsageHelpForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(434, 288);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.usageTextBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UsageHelpForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.UsageHelpForm_Load);
			this.ResumeLayout(false);

		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}
		private void UsageHelpForm_Load(object sender, System.EventArgs e) {
			// Uses the product name from the assembly attributes as the title, as the installer's
			// message boxes do.
			this.Text = Application.ProductName;
			usageTextBox.Text =
				"Command Line Syntax:\r\n" +
				"\r\n" +
				"    dextonetfx [InstallPath] [/S] [/A]\r\n" +
				"\r\n" +
				"Optional Arguments:\r\n" +
				"    \r\n" +
				"    [InstallPath]\tPath, surrounded in double quotes, where \r\n" +
				"    \t\tthe runtime dictionary should be installed.\r\n" +
				"\r\n" +
				"    [/S]\t\tSilent mode, displays no UI if possible.\r\n" +
				"\r\n" +
				"    [/A]\t\tInstalls to all known/supported destination paths.\r\n" +
				"\r\n" +
				"Example:\r\n" +
				"\r\n" +
				"    dextonetfx \"c:\\GreatPlains\" /s";
			okButton.Focus();
		}
			
		private void okButton_Click(object sender, System.EventArgs e) {
			this.Close();
		}
	}
}
