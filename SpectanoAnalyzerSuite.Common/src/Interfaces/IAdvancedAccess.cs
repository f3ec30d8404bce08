namespace SpectanoAnalyzerSuite.Common.Interfaces
{
    /// <summary>
    /// Defines a possible expert settings access control.
    /// </summary>
    public interface IAdvancedAccess
    {
        /// <summary>
        /// Gets or sets a value indicating whether the settings are changeable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is changeable; otherwise, <c>false</c>.
        /// </value>
        bool IsChangeable { get; set; }

        /// <summary>
        /// Applies the access.
        /// </summary>
        /// <param name="isChangeable">if set to <c>true</c> the settings are changeable.</param>
        void ApplyAccess(bool isChangeable);
    }
}
