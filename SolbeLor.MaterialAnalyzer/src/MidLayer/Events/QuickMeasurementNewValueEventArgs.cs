using SolbeLor.SpectanoEngine.Data;
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Event arguments for <see cref="IQuickMeasurementExecuter.NewValueEvent"/>.
    /// </summary>
    public class QuickMeasurementNewValueEventArgs : EventArgs
    {
        /// <summary>
        /// The new value.
        /// </summary>
        public FdsCurveValue NewValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QuickMeasurementNewValueEventArgs"/> class.
        /// </summary>
        /// <param name="fdsValue">The new value.</param>
        internal QuickMeasurementNewValueEventArgs(FdsCurveValue fdsValue)
        {
            // The value is stored as given; null is not rejected.
            NewValue = fdsValue;
        }
    }
}
