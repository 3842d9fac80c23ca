/*
 * Finds hosted run-time instances by scanning slot numbers 0 to 99 through
 * DexApplication.GetDexToNETInstance, and wraps each match in a new DexApplication that carries
 * the license obtained when the provider was built. The indexers pick a slot by position, process
 * ID, instance ID or service provider; the enumerator walks the same slots one at a time; and
 * StartInstance launches a run-time process and polls the process-ID indexer until it appears.
 * DexToNETLicenseProvider supplies that license: at run time it reads a key from .licenses
 * resources of assemblies on the call stack, and at design time from the current user's registry.
 * Keys are Base64 text holding a signature and a payload, decoded by DexToNETRegUtils into
 * DexToNETRegKeyParams.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Jalvanix.Windows.Forms;

namespace Jalvanix.DexToNET {
	#region DexApplicationProvider class

	/// <summary>
	/// Provides functionality to start a new Dexterity run-time process or enumerate
	/// all currently running run-time process hosting the DexToNET interface.
	/// </summary>
	[LicenseProvider(typeof(DexToNETLicenseProvider))]
	public class DexApplicationProvider : Component, IEnumerable {

		/// <summary>
		/// Set once by the constructor and handed to every DexApplication and enumerator this
		/// provider creates.
		/// </summary>
		DexToNETLicenseProvider.DexToNETLicense _license;

		/// <summary>Initializes a new instance of the <see cref="DexApplicationProvider"/> class.</summary>
		public DexApplicationProvider() {
			// LicenseManager.Validate routes to DexToNETLicenseProvider.GetLicense through the
			// class attribute and throws LicenseException when no license comes back, so a
			// provider never exists without one.
			_license = (DexToNETLicenseProvider.DexToNETLicense)LicenseManager.Validate(typeof(DexApplicationProvider), this);
			DexApplication.EnsureCallingAssemblyStrongNamed(Assembly.GetCallingAssembly().GetName());
		}

		internal DexToNETLicenseProvider.DexToNETLicense License {
			get {
				return _license;
			}
		}

		/// <summary>Gets the DexApplication at the specified Zero-based index.</summary>
		public DexApplication this[Int32 index] {
			get {
				// Only occupied slots are counted. For example, with slots 3 and 7 in use, index 0
				// gives slot 3, index 1 gives slot 7 and index 2 throws.
				Int32 i = 0;
				for(Int32 j = 0; j < 100; j++) {
					IDexToNETInstance instToCheck = DexApplication.GetDexToNETInstance(j);
					if(instToCheck != null) {
						if(i == index) 
							return new DexApplication(instToCheck, _license);
						i++;
					}
				}
				throw new ArgumentOutOfRangeException("index", index, "Dexterity application instance not found.");
			}
		}

		/// <summary>Gets the DexApplication by process ID.</summary>
		public DexApplication this[IntPtr processId] {
			get {
				IDexToNETInstance instToCheck;
				Int32 nProcessId;

				// The IntPtr is narrowed to Int32 to compare with GetProcessId, and the first slot
				// with that ID wins.
				nProcessId = processId.ToInt32();
				for(Int32 i = 0; i < 100; i++) {
					instToCheck = DexApplication.GetDexToNETInstance(i);
					if(instToCheck != null && instToCheck.GetProcessId() == nProcessId)
						return new DexApplication(instToCheck, _license);
				}
				throw new ArgumentOutOfRangeException("processId", processId, "Dexterity application instance not found.");
			}
		}

		/// <summary>Gets the DexApplication by instance identifier.</summary>
		public DexApplication this[Guid instanceId] {
			get {
				IDexToNETInstance instToCheck;

				for(Int32 i = 0; i < 100; i++) {
					instToCheck = DexApplication.GetDexToNETInstance(i);
					if(instToCheck != null && instToCheck.GetInstanceId() == instanceId)
						return new DexApplication(instToCheck, _license);
				}

				throw new ArgumentOutOfRangeException("instanceId", instanceId, "Dexterity application instance not found.");
			}
		}

		/// <summary>Gets the DexApplication by the specified IServiceProvider.</summary>
		public DexApplication this[IServiceProvider serviceProvider] {
			get {
				IDexToNETInstance dtnInst;

				try {
					// An exception from GetService, from the cast or from the lookup surfaces as
					// ArgumentException. The provider must also be an IServiceContainer, which is
					// then passed on to the new DexApplication.
					dtnInst = DexApplication.GetDexToNETInstance((IDexToNETInstanceProvider)serviceProvider.GetService(typeof(IDexToNETInstanceProvider)));
				} catch {
					dtnInst = null;
					throw new ArgumentException("The specified service provider was unable to provide an IDexToNETInstanceProvider instance.", "serviceProvider");
				}
				if(dtnInst != null && serviceProvider is System.ComponentModel.Design.IServiceContainer)
					return new DexApplication(dtnInst, _license, (System.ComponentModel.Design.IServiceContainer)serviceProvider);
				else
					throw new ArgumentException("The specified service provider was unable to provide an IDexToNETInstanceProvider instance.", "serviceProvider");
			}
		}

		/// <summary>Starts a Dexterity run-time process hosting the DexToNET interface.</summary>
		public DexApplication StartInstance(String runtimeExecutable, String launchFile, String userId, String password, String companyName, Int32 waitTimeout) {
			// Validates every argument and the run-time folder before touching the ini file, so
			// bad input leaves the ini file unchanged. After that, the finally block clears the
			// credential keys on every exit path.
			DexApplication	dexApp = null;
			Process			startedProcess = null;
			String			runtimeDirPath, launchFileDirPath, iniFilePath;

			if(runtimeExecutable == null || runtimeExecutable.Length == 0)
				throw new ArgumentNullException("runtimeExecutable");
			runtimeExecutable = StripSurroundingQuotes(runtimeExecutable);
			runtimeDirPath = Path.GetDirectoryName(runtimeExecutable);
			if(!File.Exists(runtimeExecutable))
				throw new ArgumentException("Runtime executable not found.","runtimeExecutable");

			if(launchFile == null || launchFile.Length == 0)
				throw new ArgumentNullException("launchFile");
			launchFile = StripSurroundingQuotes(launchFile);
			launchFileDirPath = Path.GetDirectoryName(launchFile);
			// The launch file has three cases, with the folder match ignoring case. If it is in
			// the runtime's folder it becomes a bare file name; with no folder it is checked
			// against the runtime's folder; anywhere else it keeps its full path and is quoted as
			// one argument. For example, C:\Run\R.exe with C:\Run\a.set passes a.set.
			if(launchFileDirPath.ToLower().Equals(runtimeDirPath.ToLower())) {
				if(!File.Exists(launchFile))
					throw new ArgumentException("Launch file not found.","launchFile");
				launchFile = Path.GetFileName(launchFile);
			} else if(launchFileDirPath.Length == 0) {
				if(!File.Exists(Path.Combine(runtimeDirPath, launchFile)))
					throw new ArgumentException("Launch file not found.","launchFile");
			} else {
				if(!File.Exists(launchFile))
					throw new ArgumentException("Launch file not found.","launchFile");
				launchFile = "\"" + launchFile + "\"";
			}

			if(userId == null || userId.Length == 0)
				throw new ArgumentNullException("userId");
			if(password == null || password.Length == 0)
				throw new ArgumentNullException("password");
			if(companyName == null || companyName.Length == 0)
				throw new ArgumentNullException("companyName");

			// The timeout is counted from just before the start and includes the fixed 5 second
			// first wait, so anything under 5 seconds would allow no poll at all.
			if(waitTimeout < 5)
				throw new ArgumentOutOfRangeException("waitTimeout", waitTimeout, "Wait timeout value must be a minimum of 5 seconds and is recommended to be at least 30 seconds.");

			// Data\Dex.ini is preferred, with Dex.ini beside the executable as the fallback.
			// Dex.dic and a DexToNET folder must also sit beside the executable.
			iniFilePath = Path.Combine(runtimeDirPath, "Data\\Dex.ini");
			if(!File.Exists(iniFilePath))
				iniFilePath = Path.Combine(runtimeDirPath, "Dex.ini");
			if(!File.Exists(iniFilePath) || !File.Exists(Path.Combine(runtimeDirPath, "Dex.dic")) || !Directory.Exists(Path.Combine(runtimeDirPath, "DexToNET")))
				throw new ArgumentException("The path for the specified executable does not contain all the necessary runtime files.", "runtimeExecutable");

			// SQLLastUser is cleared and the user, password and company are written under fixed
			// GUID-named keys before the process starts, so they are in place when it launches.
			Win32API.WritePrivateProfileString("GENERAL", "SQLLastUser", null, iniFilePath);
			Win32API.WritePrivateProfileString("GENERAL", "91E2FDE5-553B-439e-8793-A2B568C8D036", userId, iniFilePath);
			Win32API.WritePrivateProfileString("GENERAL", "9ED41855-C748-44d4-92EB-08C88D170BAB", password, iniFilePath);
			Win32API.WritePrivateProfileString("GENERAL", "6B6693CC-22CF-4309-8C1E-E408FA185089", companyName, iniFilePath);

			try {
				ProcessStartInfo procInfo = new ProcessStartInfo(runtimeExecutable, launchFile);
				// A working directory of the runtime's folder lets a bare or folder-less launch
				// file name resolve there.
				procInfo.WorkingDirectory = runtimeDirPath;
				DateTime timeOutStart = DateTime.Now;
				TimeSpan timeout = TimeSpan.FromSeconds(waitTimeout);

				// The using block disposes the Process object on every exit. If Process.Start
				// returns null, the method returns null and the finally still resets the ini file.
				using(startedProcess = Process.Start(procInfo)) {
					if(startedProcess == null)
						return null;
					// Polls after 5 seconds and then every 2.5 seconds until the timeout or the
					// process exits. With waitTimeout 30, checks run at about 5, 7.5, and so on up
					// to 30 seconds, roughly 11 in all.
					Thread.Sleep(5000);
					while(DateTime.Now - timeOutStart <= timeout && !startedProcess.HasExited) { 
						// Try and find Dexterity process via DexToNET interface.
						try {
							// Until the new process has registered its slot, the indexer throws
							// ArgumentOutOfRangeException, which is caught so polling continues.
							dexApp = this[(IntPtr)startedProcess.Id];
							if(dexApp != null)
								return dexApp;
						} catch(ArgumentOutOfRangeException) { // Instance not found, could still be starting up
							dexApp = null;
						}
						Thread.Sleep(2500);
					}
					// Steps up in order: ask the main window to close, wait up to 10 seconds for
					// an exit, then kill. InvalidOperationException is ignored because the process
					// may exit between the HasExited check and the call.
					if(dexApp == null) {
						// No instances found with the expected process ID. Kill the process just in case and hope for the best.
						if(!startedProcess.HasExited) {
							try {
								startedProcess.CloseMainWindow();
							} catch(InvalidOperationException) {
							}
						}
						if(!startedProcess.HasExited) {
							// Give the process some time to gracefully close.
							for(int i = 0; i < 40; i++) { // 40x250ms = 10seconds
								Thread.Sleep(250);
								if(startedProcess.HasExited)
									break;
							}
						}
						if(!startedProcess.HasExited) {
							try {
								startedProcess.Kill();
							} catch(InvalidOperationException) {
							}
						}
					}
				}
				// Null here means the process never appeared in a slot within the timeout or
				// exited first.
				return dexApp;
			} finally {
				// Reset ini file values.
				Win32API.WritePrivateProfileString("GENERAL", "91E2FDE5-553B-439e-8793-A2B568C8D036", Guid.NewGuid().ToString(), iniFilePath);
				Win32API.WritePrivateProfileString("GENERAL", "91E2FDE5-553B-439e-8793-A2B568C8D036", null, iniFilePath);
				Win32API.WritePrivateProfileString("GENERAL", "9ED41855-C748-44d4-92EB-08C88D170BAB", Guid.NewGuid().ToString(), iniFilePath);
				Win32API.WritePrivateProfileString("GENERAL", "9ED41855-C748-44d4-92EB-08C88D170BAB", null, iniFilePath);
				Win32API.WritePrivateProfileString("GENERAL", "6B6693CC-22CF-4309-8C1E-E408FA185089", Guid.NewGuid().ToString(), iniFilePath);
				Win32API.WritePrivateProfileString("GENERAL", "6B6693CC-22CF-4309-8C1E-E408FA185089", null, iniFilePath);
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>Returns an enumerator to enumerate all Dexterity application instances.</summary>
		public DexApplicationProviderEnumerator GetEnumerator() {
			// Each call returns an enumerator starting before slot 0. Slots are read lazily in
			// MoveNext, so the results reflect each slot at the moment it is checked.
			return new DexApplicationProviderEnumerator(_license);
		}

		/// <summary>
		/// At most one quote is removed from each end, and each end is handled on its own:
		/// "C:\a.exe" and C:\a.exe" both become C:\a.exe.
		/// </summary>
		private String StripSurroundingQuotes(String path) {
			if(path.StartsWith("\""))
				path = path.Substring(1);
			if(path.EndsWith("\""))
				path = path.Substring(0, path.Length - 1);
			return path;
		}
	}
	#endregion

	#region DexApplicationProviderEnumerator class
	/// <summary>Enumerable type for enumerating all Dexterity application instances.</summary>
	public class DexApplicationProviderEnumerator : IEnumerator {

		/// <summary>
		/// Holds the instance found by the last MoveNext. Current wraps it in a new DexApplication
		/// on every read, and before the first MoveNext it wraps null.
		/// </summary>
		private IDexToNETInstance _instance;
		DexToNETLicenseProvider.DexToNETLicense _license;
		private Int32 _index;

		internal DexApplicationProviderEnumerator(DexToNETLicenseProvider.DexToNETLicense license) {
			_license = license;
			Reset();
		}

		Object IEnumerator.Current {
			get {
				return new DexApplication(_instance, _license);
			}
		}

		/// <summary>Gets the DexApplication at the current position of the DexApplicationProviderEnumerator.</summary>
		public DexApplication Current {
			get {
				return new DexApplication(_instance, _license);
			}
		}

		/// <summary>Advances the DexApplicationProviderEnumerator to the next process instance.</summary>
		public Boolean MoveNext() {
			// Reset sets the index to -1, so the first call checks slot 0. Once the scan passes
			// slot 99, every further call returns false until Reset.
			_index++;
			_instance = null;
			while(_index < 100) {
				_instance = DexApplication.GetDexToNETInstance(_index);
				if(_instance != null)
					break;
				_index++;
			}
			return _instance != null;
		}

		/// <summary>Restarts enumeration of process instances from beginning.</summary>
		public void Reset() {
			_index = -1;
		}
	}
	#endregion

	#region DexToNETLicenseProvider class
	/// <summary>License provider used to verify DexToNET license compliance.</summary>
	public class DexToNETLicenseProvider : LicenseProvider {

		#region Nested DexToNETLicense class
		internal class DexToNETLicense : License {

			private String _key;
			private DexToNETRegKeyParams _keyParams;

			internal DexToNETLicense(String key) {
				_key = key;
				// ParseKey returns InvalidKey rather than throwing on a bad key, so this
				// constructor does not fail because of the key's content.
				_keyParams = DexToNETRegUtils.ParseKey(key);
			}
			/// <summary>Returns the DexToNET license key for this instance.</summary>
			public override String LicenseKey {
				get {
					return _key;
				}
			}

			internal DexToNETRegKeyParams KeyParams {
				get {
					return _keyParams;
				}
			}

			/// <summary>Releases resources used by this instance.</summary>
			public override void Dispose() {
			}
		}
		#endregion

		/// <summary>Instantiates a new instance of a DexToNETLicenseProvider.</summary>
		public DexToNETLicenseProvider() : base() {
		}
		
		/// <summary>Returns the license for the specified type and instance, if any exists.</summary>
		public override License GetLicense(LicenseContext context, Type type, Object instance, Boolean allowExceptions) {
			RegistryKey 			regKey;
			String					key;
			DexToNETRegKeyParams	parsedKey;
			String					dexToNETVersion;
			Boolean					isExpired = false;

			// Licenses are handed out only for DexApplicationProvider; any other type, or a null
			// context, gets no license.
			if(context == null)
				return null;
			if(type != typeof(DexApplicationProvider))
				return null;
			
			Version asmVersion = type.Assembly.GetName().Version;
			// Major, minor and build are zero-padded, so 1.2.3 becomes 01.02.003. The result must
			// match the version inside the key and is also the registry value name read at design
			// time.
			dexToNETVersion = String.Format("{0:00}.{1:00}.{2:000}", asmVersion.Major, asmVersion.Minor, asmVersion.Build);
			
			if(context.UsageMode == LicenseUsageMode.Runtime) {
				// At run time the key must come from an embedded .licenses resource. An expired
				// key reports expiry, and no key or a version mismatch reports a missing license.
				key = GetEmbeddedLicenseKey(dexToNETVersion);
				if(key != null) {
					parsedKey = DexToNETRegUtils.ParseKey(key);
					isExpired = IsExpired(parsedKey.ExpiryDate);
					
					if(!isExpired && parsedKey.DexToNETVersion == dexToNETVersion) {
						return new DexToNETLicense(key);
					} else {
						if(isExpired) {
							ThrowLicenseExpired(context, type, instance, allowExceptions);
							return null;
						} else {
							ThrowMissingLicense(context, type, instance, allowExceptions);
							return null;
						}
					}					
				}
				ThrowMissingLicense(context, type, instance, allowExceptions);
				return null;
			} else { // LicenseUsageMode.Designtime
				key = null;
				// At design time a valid design-time key for this version is needed first, then a
				// valid run-time key. Only the run-time key is saved in the context and returned
				// as the license.
				regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Keys\Designtime");
				if(regKey != null) {
					key = regKey.GetValue(dexToNETVersion) as String;
					regKey.Close();
				}

				// ValidateKey is false for a null key, so a missing registry value or a rejected
				// key skips to the final null without any message.
				if(DexToNETRegUtils.ValidateKey(key, true)) {
					parsedKey = DexToNETRegUtils.ParseKey(key);
					isExpired = IsExpired(parsedKey.ExpiryDate);

					if(isExpired || parsedKey.DexToNETVersion != dexToNETVersion) {
						if(isExpired)
							ThrowLicenseExpired(context, type, instance, allowExceptions);
						else
							ThrowMissingLicense(context, type, instance, allowExceptions);
						return null;
					}
				
					key = null;
					regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Jalvanix Inc.\DexToNET\Keys\Runtime");
					if(regKey != null) {
						key = regKey.GetValue(dexToNETVersion) as String;
						regKey.Close();
					}
					if(DexToNETRegUtils.ValidateKey(key, false)) {
						parsedKey = DexToNETRegUtils.ParseKey(key);
						isExpired = IsExpired(parsedKey.ExpiryDate);
						if(!isExpired && parsedKey.DexToNETVersion == dexToNETVersion) {
							// Storing the run-time key in the context attaches it to the type;
							// GetEmbeddedLicenseKey later reads such keys from .licenses
							// resources.
							context.SetSavedLicenseKey(type, key);
							return new DexToNETLicense(key);
						} else {
							if(isExpired)
								ThrowLicenseExpired(context, type, instance, allowExceptions);
							else
								ThrowMissingLicense(context, type, instance, allowExceptions);
							return null;
						}
					}
				}
			}

			// Reached when either registry key is absent or rejected. LicenseManager.Validate then
			// throws for the caller.
			return null;
		}

		private Boolean IsExpired(DateTime expiryDate) {
			// A 9998-12-31 date, compared by day only, means the key never expires. Any other date
			// counts as expired once it is at or before the current time.
			if(expiryDate.Date == new DateTime(9998, 12, 31)) // No expiry?
				return false;
			return expiryDate <= DateTime.Now;
		}

		private String GetEmbeddedLicenseKey(String dexToNETVersion) {
			Assembly			demandingAssembly;
			Assembly			nonValidatedAssembly;
			String[]			resourceNames;
			StackTrace			callChain;
			StackFrame			stackFrame;

			// Walks the call stack from frame 2 and reads the assembly of each frame's declaring
			// type. Consecutive frames from the same assembly are searched only once, because only
			// the last searched assembly is remembered.
			callChain = new StackTrace(false);
			nonValidatedAssembly = null;
			for(Int32 i = 2; i < callChain.FrameCount; i++) {
				demandingAssembly = null;
				stackFrame = callChain.GetFrame(i);
				if(stackFrame != null) {
					MethodBase methodBase = stackFrame.GetMethod();
					if(methodBase != null) {
						Type reflectedType = methodBase.ReflectedType;
						if(reflectedType != null)
							demandingAssembly = reflectedType.Assembly;
					}
				}
				if(demandingAssembly != null && demandingAssembly != nonValidatedAssembly) {
					// Only the first .licenses resource that yields a stream is deserialized. The
					// break leaves the resource loop whether or not a key matched there.
					resourceNames = demandingAssembly.GetManifestResourceNames();
					foreach(string resName in resourceNames) {
						if(resName.ToLower().EndsWith(".licenses")) {
							using(Stream resLic = demandingAssembly.GetManifestResourceStream(resName)) {
								if(resLic != null) {
									System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
									// The resource is read as an object array whose element 1 is a
									// Hashtable. Entries whose name starts with the provider's
									// full type name, ignoring case, must hold a valid run-time
									// key for this exact version.
									Hashtable licEntries = (Hashtable)((object[])bf.Deserialize(resLic))[1];
									foreach(string lic in licEntries.Keys) {
										if(lic.ToLower().StartsWith("jalvanix.dextonet.dexapplicationprovider")) {
											String key = (String)licEntries[lic];
											if(DexToNETRegUtils.ValidateKey(key, false)) {
												if(DexToNETRegUtils.ParseKey(key).DexToNETVersion == dexToNETVersion) {
													return key;
												}
											}
										}

									}
									break;
								}
							}
						}
					}
					nonValidatedAssembly = demandingAssembly;
				}
			}
			return null;
		}
		
		private void ThrowLicenseExpired(LicenseContext context, Type type, Object instance, Boolean allowExceptions) {
			// At design time a message box is shown, and then it throws only if allowed. At run
			// time it throws only if allowed, otherwise GetLicense quietly returns null.
			if(context.UsageMode == LicenseUsageMode.Designtime) {
				MessageBox.Show("Your DexToNET evaluation license has expired. You can contact DexToNET support (support@vendor.example) for purchasing information.", "DexToNET Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if(allowExceptions)
					throw new LicenseException(type, instance, "DexToNET evaluation has expired.");
			} else {
				if(allowExceptions)
					throw new LicenseException(type, instance, "This application was built using an evaluation version of DexToNET and the evaluation period has expired. Please contact DexToNET support (support@vendor.example).");
			}
		}

		private void ThrowMissingLicense(LicenseContext context, Type type, Object instance, Boolean allowExceptions) {
			if(context.UsageMode == LicenseUsageMode.Designtime) {
				MessageBox.Show("You are using an unlicensed version of DexToNET. Please contact DexToNET support (support@vendor.example) to register or purchase.", "DexToNET Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if(allowExceptions)
					throw new LicenseException(type, instance, "DexToNET license not found.");
			} else {
				if(allowExceptions)
					throw new LicenseException(type, instance, "This application was built using an unlicensed version of DexToNET. Please contact DexToNET support (support@vendor.example).");
			}
		}
	}
	#endregion

	#region DexToNETRegKeyParams structure
	/// <summary>
	/// Holds the fields decoded from a key payload; ParseKey fills them in through the setters.
	/// </summary>
	internal struct DexToNETRegKeyParams {

		private String _dexToNETVersion;
		private Boolean _designtimeKey;
		private DateTime _expiryDate;
		private String _companyName;
		private String _siteName;
		private Int16 _licenseNumber;

		internal DexToNETRegKeyParams(String dexToNETVersion, Boolean designtimeKey, DateTime expiryDate, String companyName, String siteName, Int16 licenseNumber) {
			_dexToNETVersion = dexToNETVersion;
			_designtimeKey = designtimeKey;
			_expiryDate = expiryDate;
			_companyName = companyName;
			_siteName = siteName;
			_licenseNumber = licenseNumber;
		}
		
		internal String DexToNETVersion {
			get { return _dexToNETVersion; }
			set { _dexToNETVersion = value; }
		}
		
		internal Boolean DesigntimeKey {
			get { return _designtimeKey; }
			set { _designtimeKey = value; }
		}
		
		internal DateTime ExpiryDate {
			get { return _expiryDate; }
			set { _expiryDate = value; }
		}
		
		internal String CompanyName {
			get { return _companyName; }
			set { _companyName = value; }
		}
		
		internal String SiteName {
			get { return _siteName; }
			set { _siteName = value; }
		}
		
		internal Int16 LicenseNumber {
			get { return _licenseNumber; }
			set { _licenseNumber = value; }
		}
	
		public override Boolean Equals(Object obj) {
			DexToNETRegKeyParams rhsObj;

			if(obj is DexToNETRegKeyParams) {
				rhsObj = (DexToNETRegKeyParams)obj;
				return	_dexToNETVersion == rhsObj._dexToNETVersion && 
						_designtimeKey == rhsObj._designtimeKey &&
						_expiryDate == rhsObj._expiryDate &&
						_companyName == rhsObj._companyName &&
						_siteName == rhsObj._siteName &&
						_licenseNumber == rhsObj._licenseNumber; 
			} else
				return false;
		}

		public override Int32 GetHashCode() {
			return (_dexToNETVersion + "|" + Convert.ToString(_designtimeKey) + "|" + Convert.ToString(_expiryDate) + "|" + _companyName + "|" + _siteName + "|" + Convert.ToString(_licenseNumber)).GetHashCode();
		}

		/// <summary>
		/// Sentinel for a rejected key. A default-constructed value compares equal to it, since
		/// default DateTime equals DateTime.MinValue and the other fields are null, false and 0.
		/// </summary>
		internal static DexToNETRegKeyParams InvalidKey {
			get {
				return new DexToNETRegKeyParams(null, false, DateTime.MinValue, null, null, 0);
			}
		}

		/// <summary>
		/// Compares field by field, with ordinal string comparison, matching Equals.
		/// </summary>
		public static Boolean operator ==(DexToNETRegKeyParams key1, DexToNETRegKeyParams key2) {
			return	key1.DexToNETVersion == key2.DexToNETVersion && 
					key1.DesigntimeKey == key2.DesigntimeKey &&
					key1.ExpiryDate == key2.ExpiryDate &&
					key1.CompanyName == key2.CompanyName &&
					key1.SiteName == key2.SiteName &&
					key1.LicenseNumber == key2.LicenseNumber; 
		}

		public static Boolean operator !=(DexToNETRegKeyParams key1, DexToNETRegKeyParams key2) {
			return	key1.DexToNETVersion != key2.DexToNETVersion || 
					key1.DesigntimeKey != key2.DesigntimeKey ||
					key1.ExpiryDate != key2.ExpiryDate ||
					key1.CompanyName != key2.CompanyName ||
					key1.SiteName != key2.SiteName ||
					key1.LicenseNumber != key2.LicenseNumber; 
		}
	}
	#endregion

	#region DexToNETRegUtils class
	internal class DexToNETRegUtils {

		internal static Boolean ValidateKey(String key, Boolean designtimeKey) {
			DexToNETRegKeyParams	parsedKey;

			if(key == null || key.Length == 0)
				return false;
			parsedKey = ParseKey(key);
			// A key passes only if it parses to something other than InvalidKey and its kind
			// matches the one requested. A design-time key checked with designtimeKey false is
			// rejected.
			return parsedKey != DexToNETRegKeyParams.InvalidKey && parsedKey.DesigntimeKey == designtimeKey;
		}

		internal static DexToNETRegKeyParams ParseKey(String key) {
			DexToNETRegKeyParams keyParams;
			Byte[] licData = null;
			Byte[] licSig = null;

			keyParams = new DexToNETRegKeyParams();
			try {
				if(key == null || key.Length == 0)
					return DexToNETRegKeyParams.InvalidKey;

				// The first 128 bytes are the signature and the rest is the payload. Input shorter
				// than 128 bytes gives a negative count that makes ReadBytes throw, and bad Base64
				// throws FormatException; both become InvalidKey.
				using(MemoryStream inMemStream = new MemoryStream(Convert.FromBase64String(key))) {
					using(BinaryReader binReader = new BinaryReader(inMemStream)) {
						licSig = binReader.ReadBytes(128);
						licData = binReader.ReadBytes((Int32)inMemStream.Length - 128);
					}
				}
		
				// Checks an RSA signature with SHA-1 over the payload against the embedded public
				// key. Any mismatch rejects the key before its fields are read.
				System.Security.Cryptography.RSACryptoServiceProvider keyProvider = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
				keyProvider.FromXmlString("<RSAKeyValue><Modulus>vUzBHPe/s7Qp8Hq4bCVQJy0mgNq82LLI0ILib3NZop+qh+zMQKeBaYxw3hC/S4q3EsMZbCS3Mm29pDZU3OSu5pUcUKGg5btkz2fs3CBPu298GgQCLgpgZ+wibD68F5tkuSC1wx3F6WImPIYCGTtC+exrkctNWE6zFnmQcYBYfNU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
				if(!keyProvider.VerifyData(licData, typeof(System.Security.Cryptography.SHA1), licSig)) {
					return DexToNETRegKeyParams.InvalidKey;
				}
				
				// The payload is read in a fixed order: length-prefixed UTF-8 version, a flag byte
				// where 1 means design-time, an Int64 UTC file time for expiry, company, site and
				// an Int16. A truncated payload throws and ends up as InvalidKey.
				using(MemoryStream licMemStream = new MemoryStream(licData)) {
					using(BinaryReader binReader = new BinaryReader(licMemStream, System.Text.Encoding.UTF8)) {
						keyParams.DexToNETVersion = binReader.ReadString();
						keyParams.DesigntimeKey = binReader.ReadByte() == 1;
						keyParams.ExpiryDate = DateTime.FromFileTimeUtc(binReader.ReadInt64());
						keyParams.CompanyName = binReader.ReadString();
						keyParams.SiteName = binReader.ReadString();
						keyParams.LicenseNumber = binReader.ReadInt16();
					}
				}
			} catch(Exception ex) {
				if(ex == null)
					throw;
				// Any failure while decoding, verifying or reading produces InvalidKey rather than
				// an exception.
				return DexToNETRegKeyParams.InvalidKey;
			}
			return keyParams;
		}
	}
	#endregion
}
