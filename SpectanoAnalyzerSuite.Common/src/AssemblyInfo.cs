using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SpectanoAnalyzerSuite.Common")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTrademark("")]

[assembly: AssemblyVersion("1.60.627.0")]
[assembly: InternalsVisibleTo("SpectanoAnalyzerSuiteTest")]
// The program (012) replaces the data manager of the app when a file is opened.
[assembly: InternalsVisibleTo("SpectanoAnalyzerSuite")]
// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
