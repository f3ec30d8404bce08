namespace SpectanoAnalyzerSuite.Common.DataManagement.Helper
{
    /// <summary>
    /// Defines event priorities for Local- and GlobalEvents.
    /// </summary>
    public static class EventPriorities
    {
        /// <summary>
        /// The default
        /// </summary>
        public static readonly int Default = 100;
        /// <summary>
        /// The test cells manager initialize
        /// </summary>
        public static readonly int TestCellsManagerInitialize = 10;
        /// <summary>
        /// The test cells manager initialized
        /// </summary>
        public static readonly int TestCellsManagerInitialized = TestCellsManagerInitialize * 10;
        /// <summary>
        /// The test cells initialize
        /// </summary>
        public static readonly int TestCellsInitialize = TestCellsManagerInitialized * 10;
        /// <summary>
        /// The test cells initialized
        /// </summary>
        public static readonly int TestCellsInitialized = TestCellsInitialize * 10;
        /// <summary>
        /// The measurements manager initialize
        /// </summary>
        public static readonly int MeasurementsManagerInitialize = TestCellsInitialized * 10;
        /// <summary>
        /// The measurements manager initialized
        /// </summary>
        public static readonly int MeasurementsManagerInitialized = MeasurementsManagerInitialize * 10;
        /// <summary>
        /// The traces manager initialize
        /// </summary>
        public static readonly int TracesManagerInitialize = MeasurementsManagerInitialized * 10;
        /// <summary>
        /// The traces manager initialized
        /// </summary>
        public static readonly int TracesManagerInitialized = TracesManagerInitialize * 10;
        /// <summary>
        /// The managers initialized
        /// </summary>
        public static readonly int ManagersInitialized = TracesManagerInitialized * 10;
    }
}
