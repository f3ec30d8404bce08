using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Values rise with severity from Verbose at 0 to Critical at 5, so comparisons such as level
	/// &gt;= Warning follow severity. The numbers are fixed explicitly because they are exposed
	/// through COM.
	/// </summary>
	[ComVisible(true)]
	[Guid("DE3403C7-3D35-40B1-BFCD-E1DA2F2103E8")]
	public enum LogLevel
	{
		/// <summary>
		/// Logs that contain the most detailed messages.These messages may contain sensitive application data. 
		/// These messages are disabled by default and should never be enabled in a production environment.
		/// </summary>
		Verbose = 0,
		/// <summary>
		/// Logs that are used for interactive investigation during development.These logs should primarily contain 
		/// information useful for debugging and have no long-term value.
		/// </summary>
		Debug = 1,
		/// <summary>
		/// The Information log level is used to track the general flow of the application. These logs should have 
		/// long-term value.
		/// </summary>
		Info = 2,
		/// <summary>
		/// The Warning log level is used for abnormal or unexpected events in the application flow. These may include 
		/// error or other conditions that do not cause the application to stop, but which may need to be investigated.
		/// </summary>
		Warning = 3,
		/// <summary>
		/// The Error log level should be used when the current flow of the application is stopped.
		/// </summary>
		Error = 4,
		/// <summary>
		/// The Critical log level should be used in cases when the application is unstable.
		/// </summary>
		Critical = 5
	}
}
