// Stand-in for the .NET Framework's RegAsm.exe (assembly registration tool), which the installer
// runs from RuntimeEnvironment.GetRuntimeDirectory() as
//   RegAsm.exe Jalvanix.DexToNET.Interface.dll /tlb:Jalvanix.DexToNET.Interface.tlb
// It registers the assembly's COM-visible classes in the registry (Mono's emulated one) under
// HKEY_CLASSES_ROOT, the ProgId key and the CLSID key as RegAsm writes them, and with /tlb: writes
// a text listing of the assembly's COM-visible interfaces (GUID and name) in place of a binary type
// library. Exit code 0 on success, 100 on an error, as RegAsm.
namespace RegAsm {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Text;
	using Microsoft.Win32;

	public class Program {
		private static int Main(string[] args) {
			string assemblyPath = null;
			string tlbPath = null;
			foreach (string arg in args) {
				if (arg.ToLower().StartsWith("/tlb:") || arg.ToLower().StartsWith("-tlb:")) {
					tlbPath = arg.Substring(5);
				} else if (arg.StartsWith("/") || arg.StartsWith("-")) {
					return Error("Unknown option " + arg);
				} else {
					assemblyPath = arg;
				}
			}
			if (assemblyPath == null) {
				return Error("No input file has been specified");
			}
			try {
				Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyPath));
				int count = 0;
				foreach (Type type in assembly.GetExportedTypes()) {
					if (type.IsClass && !type.IsAbstract && IsComVisible(type) && type.GetConstructor(Type.EmptyTypes) != null) {
						Register(type);
						count++;
					}
				}
				if (tlbPath != null) {
					WriteTypeLibrary(assembly, tlbPath);
					Console.WriteLine("Assembly exported to '" + Path.GetFullPath(tlbPath) + "'");
				}
				Console.WriteLine("Types registered successfully: " + count);
				return 0;
			} catch (Exception ex) {
				return Error(ex.Message);
			}
		}

		private static int Error(string message) {
			Console.Error.WriteLine("RegAsm : error RA0000 : " + message);
			return 100;
		}

		/// <summary>
		/// A type's own ComVisible attribute wins over its assembly's; without either it is visible.
		/// </summary>
		private static bool IsComVisible(Type type) {
			object[] attributes = type.GetCustomAttributes(typeof(ComVisibleAttribute), false);
			if (attributes.Length == 0) {
				attributes = type.Assembly.GetCustomAttributes(typeof(ComVisibleAttribute), false);
			}
			return attributes.Length == 0 || ((ComVisibleAttribute)attributes[0]).Value;
		}

		/// <summary>
		/// The type's Guid attribute, or else (Mono's Type.GUID being empty then) a name-based GUID
		/// made from an MD5 hash of the type and assembly names, the same on every run.
		/// </summary>
		private static string GuidOf(Type type) {
			Guid guid = type.GUID;
			if (guid == Guid.Empty) {
				byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(type.FullName + ", " + type.Assembly.GetName().Name));
				hash[7] = (byte)((hash[7] & 0x0f) | 0x30);
				hash[8] = (byte)((hash[8] & 0x3f) | 0x80);
				guid = new Guid(hash);
			}
			return guid.ToString("B").ToUpper();
		}

		/// <summary>
		/// HKCR\ProgId names the class and its CLSID; HKCR\CLSID\{clsid} names the class, its ProgId
		/// and the InprocServer32 that loads it from the assembly.
		/// </summary>
		private static void Register(Type type) {
			string clsid = GuidOf(type);
			string progId = Marshal.GenerateProgIdForType(type);
			Assembly assembly = type.Assembly;

			RegistryKey key = Registry.ClassesRoot.CreateSubKey(progId);
			key.SetValue("", type.FullName);
			key.CreateSubKey("CLSID").SetValue("", clsid);
			key.Close();

			key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid);
			key.SetValue("", type.FullName);
			key.CreateSubKey("ProgId").SetValue("", progId);
			RegistryKey server = key.CreateSubKey("InprocServer32");
			server.SetValue("", "mscoree.dll");
			server.SetValue("ThreadingModel", "Both");
			server.SetValue("Class", type.FullName);
			server.SetValue("Assembly", assembly.FullName);
			server.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
			server.Close();
			key.Close();
		}

		private static void WriteTypeLibrary(Assembly assembly, string tlbPath) {
			using (StreamWriter writer = new StreamWriter(tlbPath, false)) {
				writer.WriteLine("library " + assembly.GetName().Name.Replace('.', '_') + " // " + assembly.FullName);
				foreach (Type type in assembly.GetExportedTypes()) {
					if (type.IsInterface && IsComVisible(type)) {
						writer.WriteLine("interface " + GuidOf(type) + " " + type.FullName);
					}
				}
			}
		}
	}
}
