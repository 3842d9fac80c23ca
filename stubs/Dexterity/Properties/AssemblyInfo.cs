// Stand-in for the Dexterity runtime (not a rebuilt Dexterity).
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Dexterity runtime stand-in")]
[assembly: AssemblyDescription("A plain host for DexToNET on Linux; not the Dexterity runtime.")]
[assembly: AssemblyProduct("Dexterity runtime stand-in")]
[assembly: AssemblyVersion("10.0.0.0")]
[assembly: AssemblyFileVersion("10.0.0.0")]
[assembly: ComVisible(false)]
