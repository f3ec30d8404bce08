using SolbeLor.Tools.FileManagement;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Row stage
    /// </summary>
    internal enum RowState
    {
        /// <summary>
        /// The added
        /// </summary>
        Added,
        /// <summary>
        /// The removed
        /// </summary>
        Removed,
        /// <summary>
        /// The changed
        /// </summary>
        Changed
    }
}
