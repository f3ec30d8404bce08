using System;

namespace SpectanoAnalyzerSuite.Common.Interfaces
{
    /// <summary>
    /// Defines the content that can go in <see cref="IDataGridCell" />
    /// </summary>
    public interface IDataGridCell : IDisposable
    {
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        object Content { get; set; }
    }
}
