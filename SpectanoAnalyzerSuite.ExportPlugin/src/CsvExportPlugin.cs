/*
 * Exports measurement results to a CSV file. ExportFileAsync takes every measurement in the
 * MeasurementsManager and names the file after the open file, while ExportMeasurementAsync takes a
 * single measurement. Both go through ExportAsync, which asks for a target path with a save dialog
 * and then runs Export on a worker thread. Export takes the corrected values of each measurement
 * when it has any and the raw ones otherwise. It writes an FDS block, then a PDC block, in UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.PluginManagement.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using Settings = SpectanoAnalyzerSuite.Common.Properties.Settings;

namespace SpectanoAnalyzerSuite.ExportPlugin
{
    /// <summary>
    /// Exports the results of a test, or of one measurement, to a CSV file. Fields and decimals are
    /// separated as the options window sets them (<see cref="Settings.FieldSeparator"/>,
    /// <see cref="Settings.DecimalSeparator"/>).
    /// </summary>
    [ExportPlugin]
    public class CsvExportPlugin : IExportPlugin
    {
        public Guid Id { get; } = new Guid("5B0C7E1A-3D2F-4E8B-9A61-2C4F7D9E0B13");
        public string Author => "SPECTANO Analyzer Suite";
        public string AuthorEmail => string.Empty;
        public string AuthorUrl => string.Empty;
        public string Name => "CSV export";
        public string Description => "Writes the results of the material measurements to a CSV file.";
        public string IconKey => string.Empty;
        public List<Guid> DependingOnPlugins { get; } = new List<Guid>();

        public ISpectanoApp SpectanoApp { get; private set; }

        /// <summary>
        /// AskFileName later reads the stored app to get the owner window of the save dialog.
        /// </summary>
        public Task<bool> InitializeAsync(ISpectanoApp app)
        {
            SpectanoApp = app;
            return Task.FromResult(true);
        }

        /// <summary>
        /// There is nothing to install, update or remove, so each step simply reports success.
        /// </summary>
        public Task<bool> InstallAsync() => Task.FromResult(true);

        public Task<bool> UpdateAsync(PluginVersion baseVersion) => Task.FromResult(true);

        public Task<bool> UninstallAsync() => Task.FromResult(true);

        public Task<bool> ExportFileAsync(GlobalDataManager globalDataManager)
        {
            var measurements = globalDataManager.Get<MeasurementsManager>(true).Measurements.MeasurementCollection.ToList();
            var path = globalDataManager.File?.Path;
            // An unsaved file has no path and gets the generic label; a path ending in Trafo1.dat
            // proposes Trafo1.
            var name = string.IsNullOrEmpty(path) ? ControlLabels.UnsavedFileName : Path.GetFileNameWithoutExtension(path);
            return ExportAsync(name, measurements);
        }

        public Task<bool> ExportMeasurementAsync(GlobalDataManager globalDataManager, Measurement measurement)
        {
            return ExportAsync(measurement.MeasurementName, new List<Measurement> { measurement });
        }

        /// <summary>
        /// Writes the results of the measurements to <paramref name="fileName"/>: the FDS results
        /// (one row per frequency) and then the PDC currents (one row per time), each block with its
        /// header and only when a measurement holds such results. Corrected results are written
        /// where there are any, else the raw ones.
        /// </summary>
        public void Export(string fileName, IEnumerable<Measurement> measurements)
        {
            var field = Settings.Default.FieldSeparator.ToCharacterString();
            // The invariant NumberFormat is read-only, so the clone is needed before the decimal
            // separator can be set.
            var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            format.NumberDecimalSeparator = Settings.Default.DecimalSeparator.ToCharacterString();
            // The round-trip format keeps every digit of the double; with a comma as decimal
            // separator, 0.5 is written as 0,5.
            string Number(double value) => value.ToString("R", format);

            var results = measurements.Select(m => new { m.MeasurementName, Values = ResultsOf(m) }).ToList();
            var lines = new List<string>();

            // Measurements keep their given order, and within each one the rows are sorted by
            // frequency. A row holds the name, the frequency, C', C'' and tan delta.
            var fds = results.SelectMany(r => r.Values.FdsValues.Select(v => v.Value.Result).OrderBy(v => v.Frequency)
                .Select(v => new[] { r.MeasurementName, Number(v.Frequency), Number(v.Real), Number(v.Imaginary),
                    Number(v.TangentDelta) })).ToList();
            // The header is written only when at least one measurement has FDS values, so a file
            // without them starts directly with the PDC block.
            if (fds.Any())
            {
                lines.Add(string.Join(field, "Measurement", "Frequency [Hz]", "C' [F]", "C'' [F]", "tan delta"));
                lines.AddRange(fds.Select(f => string.Join(field, f)));
            }

            // For each measurement, all polarisation rows come first sorted by time, then the
            // depolarisation rows sorted by time. The second column tells the two kinds apart.
            var pdc = results.SelectMany(r =>
                r.Values.PolarizationValues.Select(v => v.Value.Result).OrderBy(v => v.Time).Select(v => new[] { r.MeasurementName, "Polarization", Number(v.Time), Number(v.Current) })
                    .Concat(r.Values.DepolarizationValues.Select(v => v.Value.Result).OrderBy(v => v.Time).Select(v => new[] { r.MeasurementName, "Depolarization", Number(v.Time), Number(v.Current) })))
                .ToList();
            if (pdc.Any())
            {
                // The blank separating line is added only when an FDS block came before, so a
                // PDC-only file does not start empty.
                if (lines.Any())
                {
                    lines.Add(string.Empty);
                }

                lines.Add(string.Join(field, "Measurement", "Current", "Time [s]", "I [A]"));
                lines.AddRange(pdc.Select(p => string.Join(field, p)));
            }

            // The file is overwritten if it exists. When no measurement holds results, it is still
            // created, with no rows.
            File.WriteAllLines(fileName, lines, Encoding.UTF8);
        }

        /// <summary>
        /// A measurement without a trace yields an empty TraceValues, so it adds no rows instead of
        /// failing.
        /// </summary>
        private static TraceValues ResultsOf(Measurement measurement)
        {
            var corrected = measurement.Trace?.CorrectedValues;
            if (corrected != null && corrected.HasResults)
            {
                return corrected;
            }

            return measurement.Trace?.RawValues ?? new TraceValues();
        }

        private async Task<bool> ExportAsync(string defaultName, List<Measurement> measurements)
        {
            var fileName = AskFileName(defaultName);
            // A cancelled dialog ends the export without writing anything.
            if (fileName == null)
            {
                return false;
            }

            try
            {
                // Resuming on the calling context means the exception reaches the catch on the UI
                // thread, where the message dialog is shown.
                await Task.Run(() => Export(fileName, measurements)).ConfigureAwait(true);
                return true;
            }
            catch (Exception exp) when (exp is IOException || exp is UnauthorizedAccessException)
            {
                Log.Write(() => exp.ToString(), level: LogLevel.Warning, sender: this, exception: exp);
                MessageDialog.Show(exp.Message, ControlLabels.Export, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        private string AskFileName(string defaultName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "CSV (*.csv)|*.csv",
                DefaultExt = ".csv",
                FileName = defaultName
            };

            // ShowDialog returns a nullable bool, and only true means the user chose a file.
            return dialog.ShowDialog(SpectanoApp?.MainWindowManager?.MainWindow) == true ? dialog.FileName : null;
        }
    }
}
