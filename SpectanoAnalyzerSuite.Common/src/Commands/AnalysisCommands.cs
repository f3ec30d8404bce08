/*
 * Exposes four static commands for analysis actions, all created once by the static constructor;
 * because the setters are private, only that constructor assigns them.
 */
using SolbeLor.Tools.GUI.Helper;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    public static class AnalysisCommands
    {
        #region Properties

            public static DelegateCommand Save { get; private set; }
            public static DelegateCommand AddDelta { get; private set; }
            public static DelegateCommand Corrections { get; private set; }
            public static DelegateCommand Export { get; private set; }
        #endregion

        #region Constructors

            /// <summary>
            /// Runs once before the class is first used, so Save, AddDelta, Corrections and Export
            /// are never null when read.
            /// </summary>
            static AnalysisCommands()
            {
                Save = new DelegateCommand(() =>
                { });
                AddDelta = new DelegateCommand(() =>
                { });
                Corrections = new DelegateCommand(() =>
                { });
                Export = new DelegateCommand(() =>
                { });
            }
        #endregion
    }
}
