/*
 * Puts assemblies into and takes them out of the .NET global assembly cache through the fusion
 * IAssemblyCache COM interface obtained from CreateAssemblyCache. It also reads an assembly's full
 * display name by loading the file inside a temporary AppDomain, so that the load does not stay in
 * the calling domain.
 */
namespace FusionUtils {
    using System;
    using System.Security;
    using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Runtime.InteropServices;
	using System.Reflection;
	using System.IO;

    //	GACHelper
    //	This class is an instance of MarshalbyRefObject so that it can be created in a separate AppDomain.
    internal class GACHelper : MarshalByRefObject {
        /// <summary>
        /// Runs inside the helper domain, so the assembly is loaded there and not in the caller's
        /// domain. It is public, as a call through the cross-domain proxy reaches public methods
        /// only.
        /// </summary>
        public string GetFullAssemblyName(string assemblyfilename) {
            Assembly asm = Assembly.LoadFrom(assemblyfilename);
            return asm.FullName;
        }
    }

    public class GACInstall {
        #region Externals
        [DllImport("fusion.dll", CharSet=CharSet.Auto)]
        private static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, uint dwReserved);
        #endregion

        /// <summary>
        /// Creates a new domain with a unique name for each call, builds a GACHelper inside it
        /// through a proxy, and asks it for the name. The finally block unloads the domain even
        /// when the load throws, and the assembly loaded there goes with it.
        /// </summary>
        public static string GetFullAssemblyName(string assemblyfilename) {
            string result;
            AppDomain helperdomain = 
                AppDomain.CreateDomain("GACInstall: " + System.Guid.NewGuid().ToString());
            if (helperdomain == null)
                throw new ApplicationException("Unable to create AppDomain for GAC install.");
            try {
                // The path is made absolute in the caller's domain, so the helper does not resolve
                // it against a different base directory.
                string fullname = Path.GetFullPath(assemblyfilename);
                string asmname = Assembly.GetAssembly(typeof(GACHelper)).FullName;
                string helpername = typeof(GACHelper).FullName;
                GACHelper helper = (GACHelper)helperdomain.CreateInstanceAndUnwrap(asmname, helpername);
                result = helper.GetFullAssemblyName(fullname);
            } 
            finally {
                AppDomain.Unload(helperdomain);
            }
            return result;
        }
        
        /// <summary>
        /// Despite the parameter name, the value is passed as the manifest file path, so callers
        /// give a path to the DLL file. Both a failure to get the cache and the install result are
        /// returned as HRESULTs, where 0 means success, and no exception is thrown.
        /// </summary>
        internal static int AddAssemblyToCache(string fullAssemblyName) {
            IAssemblyCache assemblyCache = null;
            int hr = CreateAssemblyCache(out assemblyCache, 0);
            if (hr != 0) {    
                return hr;
            }
            return assemblyCache.InstallAssembly(0, fullAssemblyName, IntPtr.Zero);
        }

        internal static int RemoveAssemblyFromCache(string fullAssemblyName) {
            IAssemblyCache assemblyCache = null;
            int hr = CreateAssemblyCache(out assemblyCache, 0);
            if (hr != 0) {    
                return hr;
            }
            // The uninstall disposition is received but not returned, so callers see only the
            // HRESULT.
            uint disposition = 0;
            return assemblyCache.UninstallAssembly(0, fullAssemblyName, IntPtr.Zero, out disposition);
        }
    }

    #region FusionCOM
    /// <summary>
    /// The methods are declared in the order of the native interface's vtable, which a ComImport
    /// interface needs for its calls to reach the right slot. PreserveSig hands back each HRESULT
    /// instead of turning a failure into an exception.
    /// </summary>
    [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
    [SuppressUnmanagedCodeSecurity]
    internal interface IAssemblyCache {
		[PreserveSig]
		int UninstallAssembly(uint dwFlags,
							[MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
							IntPtr pvReserved,
							out uint pulDisposition);
		
		[PreserveSig]
		int QueryAssemblyInfo(uint dwFlags,
							[MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
							IntPtr pAsmInfo);
		
		[PreserveSig]
		int CreateAssemblyCacheItem(uint dwFlags,
									IntPtr pvReserved,
									out IntPtr ppAsmItem,
									[MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);
		
		[PreserveSig]
		int CreateAssemblyScavenger(out Object ppAsmScavenger);
		
		[PreserveSig]
		int InstallAssembly(uint dwFlags,
							[MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath,
							IntPtr pvReserved);
    }
    #endregion
}
