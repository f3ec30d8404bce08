using System;
using SolbeLor.Tools.Common.EventManagement;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// Provide a method for checking for negative values.
    /// </summary>
    public interface ICheckForNegativeValues
    {
        /// <summary>
        /// Gets a value indicating whether this instance has negative values.
        /// </summary>
        /// <value><c>true</c> if this instance has negative values; otherwise, <c>false</c>.</value>
        bool HasNegativeValues { get; }

        /// <summary>
        /// Checks for negative values.
        /// </summary>
        void CheckForNegativeValues();

        /// <summary>
        /// Registered negative values check.
        /// </summary>
        GlobalEvent<EventArgs<bool>> NegativeValuesChecked { get; }

    }
}
