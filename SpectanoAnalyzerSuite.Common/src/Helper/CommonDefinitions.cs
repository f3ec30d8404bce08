/*
 * Collects shared constants and read-only defaults for chart axes, cursors, the status bar,
 * temperature limits and plugin identifiers. The const members are copied into each calling
 * assembly when it is compiled, while static readonly members are read at run time. Several
 * readonly fields are built from fields declared above them. Static initializers run in textual
 * order, so moving such a field above its source would leave it at zero.
 */
using System;
using System.Windows;
using Arction.Wpf.Charting;
using SolbeLor.Tools.CommonGUI.Enumerations;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public static class CommonDefinitions
    {
        public const double DefaultTimeBasedTestPoint = 10.0;
        public const int DefaultTestPointFrequencyDisplayResolution = 4;
        public const string VacuumCapacitanceShort = "c0";
        /// <summary>
        /// The round-trip format specifier writes a double so that parsing the text gives back
        /// exactly the same value.
        /// </summary>
        public const string RoundTripFormat = "{0:r}";
        public const string DictionaryKeyName = "key";
        public const int DefaultTestPointTimeDisplayResolution = 2;
        public const int MaximalVisibleGridRowsAtStartup = 5;
        public const double MinimumTemperatureInCelsius = -273.15;

        /// <summary>
        /// Has no initializer, so it holds 0.0; a logarithmic X axis uses XAxisMinimumLog instead,
        /// because zero has no logarithm.
        /// </summary>
        public static readonly double XAxisMinimum;
        public static readonly double DesiredCursorGridRowHeight = 26D;
        public static readonly double MaximumTemperatureInCelsius = 3000;
        public static readonly double TemperatureIncrementInCelsius = 0.1;
        public static readonly double TemperatureIncrementInFahrenheit = 1;
        public static readonly double DefaultCursorStartFrequency = 100; // 100Hz
        public static readonly Byte PdcBlockColorTransparency = 40;
        public static readonly double MaximumPdcAxisTime = 50000;
        public static readonly double MaximumFdsFrequency = 5000;
        public static readonly double OptimizerShrinkHysteresis = 0.05;
        public static readonly int DefaultEventPriority = 100;
        /// <summary>
        /// The PDC, FDS and sweep-unlock delays share the value 300, while the cursor grid uses the
        /// shorter 30 and 10.
        /// </summary>
        public static readonly int PdcUpdateDelayTime = 300;
        public static readonly int FdsUpdateDelayTime = 300;
        public static readonly int SweepSettingsUnlockingDelayTime = 300;
        public static readonly int CursorGridUpdateDelayTime = 30;
        public static readonly int CursorGridUpdateDelayTimeShort = 10;

        /// <summary>
        /// Tiny positive value that serves as the lower bound of both logarithmic axes, so a log
        /// scale never has to reach zero.
        /// </summary>
        public static readonly double LogZeroClamp = 1e-20;
        public static readonly double XAxisMinimumLog = LogZeroClamp;
        
        public static readonly double XAxisMaximum = 100000;
        public static readonly double YAxisMaximum = 1e15;
        /// <summary>
        /// Mirrors YAxisMaximum, so the linear Y range is -1e15 to 1e15; this relies on
        /// YAxisMaximum being initialized on the line above.
        /// </summary>
        public static readonly double YAxisMinimum = -YAxisMaximum;
        public static readonly double YAxisMinimumLog = LogZeroClamp;

        // Default axis titles font and size.
        public static readonly string XAxisTitleFont = "Segoe UI Symbol";
        public static readonly int XAxisTitleFontSize = 20;

        public static readonly string YAxisTitleFont = "Segoe UI Symbol";
        public static readonly int YAxisTitleFontSize = 20;

        public static readonly float ChartCursorWidth    = 4;
        public static readonly LinePattern ChartCursorPattern = unchecked((LinePattern)0xF0F0F0F);

        public static readonly float ChartPointSize = 7.5f;

        // The chart point against resistance should have 10 different styles.
        public static readonly int PointStyleGroupNumber = 10;
        // The chart point against resistance should have 10 different styles.
        public static readonly int MaximumPointStyleGroupNumberRange = CommonDefinitions.PointStyleGroupNumber;

        public static readonly int RecalibrateMeasurementDefaultPriority = 1000;

        public static readonly DateTime CopyRightStartDate = new DateTime(2016, 1, 1);

        public static readonly double DefaultStatusBarTextMaxWidth = 650D;
        public static readonly double DefaultStatusBarDeltaSpaceBetweenControls = 10D;


        /// <summary>
        /// Parsed once during static initialization; a malformed string here would make the first
        /// use of any non-const member throw a TypeInitializationException.
        /// </summary>
        public static readonly Guid OthersPluginId = Guid.Parse("8004A1F7-E153-4357-A071-4B44237762CC");
        public static readonly Guid DiskElectrodesPluginId = Guid.Parse("E74BB06F-167C-4E14-8A8D-9FE051793BFE");
        public static readonly Guid CylindricalElectrodesPluginId = Guid.Parse("B8CCD3FB-F904-44CD-9487-50AAEB83F60B");
        public static readonly Guid Dsh100ElectrodesPluginId = Guid.Parse("624D4147-0F3F-4190-B88D-BCB26C817158");

        public static readonly Guid DiskWithGuardAndCoatingSettingsId = Guid.Parse("4CC461B7-8729-4428-BF3D-C1164A36161E");
        public static readonly Guid Dsh100WithGuardSettingsId = Guid.Parse("E6F62683-64C5-4CCB-9BB5-A0672A0AD25C");
        public static readonly Guid OtherTestSettingsId = Guid.Parse("F243E5FE-C902-4C6E-A335-32C0B7FEBA0B");
    }
}
