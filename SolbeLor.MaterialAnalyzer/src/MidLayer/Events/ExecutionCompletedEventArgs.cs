using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event arguments for <see cref="IFrequencySweepExecuter.ExecutionCompletedEvent"/>.
    /// </summary>
    public class ExecutionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates a cancellation.
        /// </summary>
        public readonly bool IsCanceled;

        /// <summary>
        /// Indicates an error.
        /// </summary>
        public readonly bool HasError;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="isCanceled">if set to <c>true</c> [is canceled].</param>
        /// <param name="hasErrors">if set to <c>true</c> [has errors].</param>
        public ExecutionCompletedEventArgs(bool isCanceled, bool hasErrors)
        {
            // The two flags are independent, so a run can report cancellation and an error at
            // once.
            this.IsCanceled = isCanceled;
            this.HasError = hasErrors;
        }
    }
}
