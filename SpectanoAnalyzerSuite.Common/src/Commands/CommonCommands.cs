/*
 * Holds the About and Options commands, which have public setters and stay null until other code
 * assigns them.
 */
using SolbeLor.Tools.GUI.Helper;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    public static class CommonCommands
    {
        #region Properties

            public static DelegateCommand About { get; set; }
            public static DelegateCommand Options { get; set; }
        #endregion
    }
}
