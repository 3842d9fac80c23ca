using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Jalvanix.DexToNET")]
[assembly: AssemblyProduct("DexToNET")]
[assembly: AssemblyCompany("Jalvanix Inc.")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: CLSCompliant(true)]
[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("DexToNET.Tests, PublicKey=0024000004800000940000000602000000240000525341310004000001000100879d4f37492fb1669c903e3964b12ed1e4c9c19e77b01f454459bff7bdee9d421f519976a0f52ad5c5e4318d3b19575b868026a02cab3e754073e48348ef89803acf1e4d774514b6354d7117df789532201fe246f5bbea9ff8aecfd6a3b79d47442ddaddc698dd6a14674f7795b1c48feb4bb29a2a606aac3b36c84784815891")]
