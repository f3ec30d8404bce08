namespace SolbeLor.Tools.Common.Logging
{
    /// <summary>
    /// Severity of a log entry, from the most detailed to the most severe. The values match the
    /// automation interface's own LogLevel, so one converts into the other by value.
    /// </summary>
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,
    }
}
