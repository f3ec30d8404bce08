using SolbeLor.Tools.ResourceLibrary;

namespace SolbeLor.Tools.Chart.Helper {
    /// <summary>
    /// Contains helper methods for using the Arction LightningChartUltimate component
    /// </summary>
    public static class ChartHelper {
        #region Static Methods

        /// <summary>
        /// Sets the key from the ProgramData for all Arction Charts
        /// </summary>
        public static void ActivateChart() {
            // Sets the same key on the standard and the bindable chart classes, so either can be
            // used.
            Arction.Wpf.Charting.LightningChartUltimate.SetDeploymentKey(ProgramData.ChartKey);
            Arction.Wpf.BindableCharting.LightningChartUltimate.SetDeploymentKey(ProgramData.ChartKey);
        }

        /// <summary>
        /// Sets the new key from the ProgramData for all Arction Charts
        /// </summary>
        public static void ActivateNewChart() {
            // Same pair of calls, using the newer key.
            Arction.Wpf.Charting.LightningChartUltimate.SetDeploymentKey(ProgramData.ChartKeyNew);
            Arction.Wpf.BindableCharting.LightningChartUltimate.SetDeploymentKey(ProgramData.ChartKeyNew);
        }

        #endregion
    }
}
