namespace SolbeLor.Tools.Common.Logging
{
    /// <summary>
    /// Log sources (the logger names) used across the programs.
    /// </summary>
    public static class Categories
    {
        public const string Generic = nameof(Generic);
        public const string GUI = nameof(GUI);
        public const string IPC = nameof(IPC);
        public const string Engine = nameof(Engine);
        public const string Chart = nameof(Chart);
    }
}
