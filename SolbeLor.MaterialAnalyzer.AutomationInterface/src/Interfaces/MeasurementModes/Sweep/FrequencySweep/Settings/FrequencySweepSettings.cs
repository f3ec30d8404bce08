/*
 * Dual COM factory for six sweep layouts: PDC only, FDS only and combined, each defined either by
 * start, stop and points per decade or by a custom frequency array. Every call returns a settings
 * view specific to the layout it chose.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    [Guid("457AF78C-B376-4319-BC5C-AE83D49C22E4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface FrequencySweepSettings
    {
        [DispId(1)]
        PdcFrequencySweepSettings ConfigurePdcFrequencyRange(double startFrequency, double stopFrequency, int pointsPerDecade);

        [DispId(2)]
        FdsFrequencySweepSettings ConfigureFdsFrequencyRange(double startFrequency, double stopFrequency,
            int pointsPerDecade);

        [DispId(3)]
        CombinedFrequencySweepSettings ConfigureCombinedFrequencyRange(double startFrequency,
            double stopFrequency, double pdcSwitchFrequency, int pdcPointsPerDecade, int fdsPointsPerDecade);

        /// <summary>
        /// DispId 5 is declared before 4. Late-bound clients bind by DispId, while early-bound
        /// clients of a dual interface depend on declaration order, so neither may be rearranged.
        /// </summary>
        [DispId(5)]
        CustomPdcFrequencySweepSettings ConfigureCustomPdcFrequencyRange(double[] customizedFrequencies);

        [DispId(4)]
        CustomFdsFrequencySweepSettings ConfigureCustomFdsFrequencyRange(double[] customizedFrequencies);

        [DispId(6)]
        CustomCombinedFrequencySweepSettings ConfigureCustomCombinedFrequencyRange(double[] customizedFrequencies,
            double pdcSwitchFrequency);
    }
}
