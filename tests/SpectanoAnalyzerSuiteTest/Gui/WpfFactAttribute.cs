using System;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Gui
{
    /// <summary>
    /// A fact whose code path loads WPF types (PresentationCore/PresentationFramework). Mono has no WPF, so
    /// there it is reported as skipped; on .NET Framework under Windows it runs.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "needs WPF (PresentationCore), which Mono does not have";
            }
        }
    }
}
