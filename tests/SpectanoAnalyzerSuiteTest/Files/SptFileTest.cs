/*
 * Round-trips .spt test files through one FileManager: each fact builds a container in memory,
 * fills its settings parts and measurement containers, then saves, closes and reopens it through
 * SaveAndOpenAsync before checking the parts read back. Other facts corrupt a zip entry after
 * saving, or write the demo resources to disk and open them. The version facts build parts in the
 * 1.0 or 2.0 layout, reopen them, run SpectanoSptFileConverter.Convert and check the parts it
 * leaves at version 3.0. Every file goes into a temporary folder that the constructor creates and
 * Dispose deletes, and ReadMeasurements gives the checks a fixed order by Position.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.FileManagement;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Values;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.FileComponents;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;
using Version1 = SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1;
using Version2 = SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2;

namespace SpectanoAnalyzerSuiteTest.Files
{
    /// <summary>
    /// A test is a .spt container (a zip of XML parts) of the parts the program's managers write: general and general
    /// test settings, test cell, sweep and chart settings, air reference settings, and the measurement containers.
    /// Older files are upgraded by SpectanoSptFileConverter when opened. Measurements (their traces carry a WPF colour)
    /// and the converters (they reset the GlobalDataManager's serializers and read air references holding measurements)
    /// need PresentationCore, so those facts run on Windows only.
    /// </summary>
    public class SptFileTest : IDisposable
    {
        /// <summary>
        /// Id of the disk-with-guard cell settings in the 2.0 layout; the Version2 fact writes it
        /// into the test cell, cell and sample thickness settings and expects the converter to
        /// replace it.
        /// </summary>
        private static readonly Guid OldDiskWithGuardSettingsId = new Guid("B20A9631-0BDC-48B8-840D-3354417C66DC");
        /// <summary>
        /// Id the converter writes in place of OldDiskWithGuardSettingsId.
        /// </summary>
        private static readonly Guid DiskWithGuardSettingsId = new Guid("D72A238D-0A40-45C4-9F99-B0BA870D76C6");

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each instance gets its own folder.
        /// xUnit creates a new instance for every fact, so a fact only ever sees its own files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SptFileTest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Files are created, opened and closed through this one manager. SaveAndOpenAsync closes
        /// the original through it before opening the saved copy.
        /// </summary>
        private readonly FileManager manager = new FileManager(null, 0);

        public SptFileTest()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // With recursive set to true the folder goes with every .spt file in it; without that,
            // Directory.Delete throws on a folder that is not empty.
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task SettingsOpenAgainAsSavedInAZipTheDropCheckAccepts()
        {
            var file = manager.CreateFile();
            // The current version is written as text, and the reopened part is expected to read
            // "3.0".
            file.GetOrCreateFile<GeneralSettings>().FileVersion = GeneralSettings.CurrentFileVersion.ToString();
            file.GetOrCreateFile<GeneralTestSettings>().TesterName = "Tester";
            file.GetOrCreateFile<TestCellSettings>().SelectedTestCellSettingsId = CommonDefinitions.OtherTestSettingsId;
            file.GetOrCreateFile<SweepSettings>().TestMode = TestMode.PdcOnly;
            file.GetOrCreateFile<ChartSettings>().DataResultView = ResultView.NyquistComplexC;
            // A second ChartSettings part under an explicit name is kept apart from the default
            // part; both are checked separately below.
            file.GetOrCreateFile<ChartSettings>("ReferenceChartSettings.xml").DataResultView = ResultView.PdcIpol;

            var reopened = await SaveAndOpenAsync(file);

            // DotNetZip's CheckZip confirms that the saved file is a readable zip archive.
            // HasContentChanged being false shows that opening alone does not mark the container
            // as changed.
            Assert.True(Ionic.Zip.ZipFile.CheckZip(reopened.Path));
            Assert.False(reopened.HasContentChanged);
            Assert.Equal("3.0", reopened.GetOrCreateFile<GeneralSettings>().FileVersion);
            Assert.Equal("Tester", reopened.GetOrCreateFile<GeneralTestSettings>().TesterName);
            Assert.Equal(CommonDefinitions.OtherTestSettingsId, reopened.GetOrCreateFile<TestCellSettings>().SelectedTestCellSettingsId);
            Assert.Equal(TestMode.PdcOnly, reopened.GetOrCreateFile<SweepSettings>().TestMode);
            Assert.Equal(ResultView.NyquistComplexC, reopened.GetOrCreateFile<ChartSettings>().DataResultView);
            Assert.Equal(ResultView.PdcIpol, reopened.GetOrCreateFile<ChartSettings>("ReferenceChartSettings.xml").DataResultView);
        }

        [Fact]
        public async Task BrokenPartIsReportedAndNotReadAsContent()
        {
            var file = manager.CreateFile();
            file.GetOrCreateFile<GeneralSettings>().FileVersion = GeneralSettings.CurrentFileVersion.ToString();
            file.GetOrCreateFile<TestCellSettings>().SelectedTestCellSettingsId = CommonDefinitions.OtherTestSettingsId;
            var path = Path.Combine(folder, "Broken.spt");
            // The file is saved first so that the zip holds well-formed parts that can then be
            // replaced.
            await file.SaveChangesAsAsync(path);
            using (var zip = Ionic.Zip.ZipFile.Read(path))
            {
                // UpdateEntry replaces the entry's content with truncated XML, so only the
                // TestCellSettings part is broken.
                zip.UpdateEntry(TestCellSettings.FileName, "<TestCellSettings><SelectedTestCellSettingsId>");
                zip.Save();
            }

            var reopened = await manager.OpenFileAsync(path);
            var reported = new System.Collections.Generic.List<string>();
            // The handler is subscribed before any read, so each failed read of the broken part is
            // recorded.
            reopened.CorruptFileContent.Subscribe(new GlobalEventHandler<string>(this, (s, name) => reported.Add(name)));

            // GetFile throws an IOException on the broken part, and GetOrCreateFile falls back to
            // a default part. Each of the two reads reports the part name once, which gives the
            // two entries checked next.
            Assert.Throws<IOException>(() => reopened.GetFile<TestCellSettings>());
            var settings = reopened.GetOrCreateFile<TestCellSettings>();

            Assert.Equal(new[] { TestCellSettings.FileName, TestCellSettings.FileName }, reported);
            Assert.NotEqual(CommonDefinitions.OtherTestSettingsId, settings.SelectedTestCellSettingsId);
            // The GeneralSettings part in the same zip still reads normally.
            Assert.Equal("3.0", reopened.GetFile<GeneralSettings>().FileVersion);
        }

        [Fact]
        public async Task NewerFileIsLeftAsItIsByTheConverterChain()
        {
            var file = manager.CreateFile();
            // "4.0" is newer than the current version, which is "3.0".
            file.GetOrCreateFile<GeneralSettings>().FileVersion = "4.0";
            file.GetOrCreateFile<SweepSettings>().TestMode = TestMode.FdsOnly;
            var reopened = await SaveAndOpenAsync(file);
            // Part names are taken before converting, so the check after Convert can show that no
            // part was added or removed.
            var parts = reopened.GetFiles().OrderBy(f => f).ToList();

            // Convert returns true and leaves the newer file alone: it records no
            // ConvertedFromFileVersion and keeps the sweep settings.
            Assert.True(SpectanoSptFileConverter.Convert(reopened));

            var settings = reopened.GetFile<GeneralSettings>();
            Assert.Equal("4.0", settings.FileVersion);
            Assert.True(string.IsNullOrEmpty(settings.ConvertedFromFileVersion));
            Assert.Equal(parts, reopened.GetFiles().OrderBy(f => f));
            Assert.Equal(TestMode.FdsOnly, reopened.GetFile<SweepSettings>().TestMode);
        }

        [Fact]
        public async Task DemoFileSetHoldsATestThatOpensAtTheCurrentVersion()
        {
            // DemoFiles.CheckAndSetDemoFiles writes each entry of this set as <key>.spt into the demo folder.
            foreach (DictionaryEntry entry in DemoFileResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
            {
                // Each resource key becomes a file name. The resource value is the zipped file's
                // bytes.
                var path = Path.Combine(folder, entry.Key + ".spt");
                File.WriteAllBytes(path, (byte[])entry.Value);
                var demo = await manager.OpenFileAsync(path);

                // Every demo file must already be at the current version, so no conversion is
                // needed when it is opened.
                Assert.Equal(GeneralSettings.CurrentFileVersion.ToString(), demo.GetFile<GeneralSettings>().FileVersion);
                Assert.NotNull(demo.GetFile<SweepSettings>());
            }

            // Every resource entry wrote one file into a folder that started out empty, so this
            // holds only if the set has exactly one entry.
            Assert.Single(Directory.GetFiles(folder, "*.spt"));
        }

        [WpfFact]
        public async Task TestWithTwoMeasurementsOpensAgainWithItsResultsAndAirReferences()
        {
            // Another fact sets the ObservableDictionary SerializeValue hooks to null, and facts
            // run in no fixed order. Calling InitializeSerializers again makes results serialize
            // in the current layout here.
            GlobalDataManager.InitializeSerializers();
            var file = manager.CreateFile();
            file.GetOrCreateFile<GeneralSettings>().FileVersion = GeneralSettings.CurrentFileVersion.ToString();
            var air = file.GetOrCreateFile<AirReferenceMeasurements>();
            air.ActiveAirReference = true;
            // InitializeMeasurements fills air.Measurements. They only reach the file once they
            // are added to the air reference container on the next lines, and two of them are
            // expected after reopening.
            air.InitializeMeasurements();
            var airContainer = file.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName);
            air.Measurements.ToList().ForEach(airContainer.AddOrUpdate);
            var measurements = file.OpenContainer(MeasurementsManager.MeasurementsContainerName);
            for (var i = 1; i <= 2; i++)
            {
                // Measurement i gets an FDS point at 10·i with real part 1e-9·i and imaginary part
                // -1e-11·i, and a PDC point at time i with current 1e-12·i. For i = 2 that gives
                // the 20.0, 2e-9, -2e-11, 2.0 and 2e-12 checked below.
                var measurement = new Measurement { MeasurementName = "M" + i, Position = i, IsCompleted = true, Trace = new DataTrace() };
                measurement.Trace.RawValues.FdsValues.Add(10.0 * i, new FdsMeasurementResult { Result = new FdsValue(10.0 * i, 1e-9 * i, -1e-11 * i) });
                measurement.Trace.RawValues.PolarizationValues.Add(1.0 * i, new PdcMeasurementResult { Result = new PdcValue { Time = 1.0 * i, Current = 1e-12 * i } });
                measurements.AddOrUpdate(measurement);
            }

            var reopened = await SaveAndOpenAsync(file);

            Assert.True(reopened.GetFile<AirReferenceMeasurements>().ActiveAirReference);
            Assert.Equal(2, ReadMeasurements(reopened, MeasurementsManager.AirReferenceMeasurementsContainerName).Count);
            var read = ReadMeasurements(reopened, MeasurementsManager.MeasurementsContainerName);
            Assert.Equal(new[] { "M1", "M2" }, read.Select(m => m.MeasurementName));
            Assert.All(read, m => Assert.True(m.IsCompleted));
            // A tolerance of 1e-24 is many orders below values near 1e-11, so the values must come
            // back essentially unchanged.
            Assert.Equal(-2e-11, read[1].Trace.RawValues.FdsValues[20.0].Result.Imaginary, 1e-24);
            Assert.Equal(2e-9, read[1].Trace.RawValues.FdsValues[20.0].Result.Real, 1e-24);
            Assert.Equal(2e-12, read[1].Trace.RawValues.PolarizationValues[2.0].Result.Current, 1e-24);
        }

        [WpfFact]
        public async Task Version1FileIsUpgradedWithItsSettingsAndMeasurements()
        {
            // The 1.0 layout holds results as child elements, which the converter reads with the serializer hooks off.
            ObservableDictionary<double, FdsMeasurementResult>.SerializeValue = null;
            ObservableDictionary<double, PdcMeasurementResult>.SerializeValue = null;
            var file = manager.CreateFile();
            // In the 1.0 layout the mode is a MeasurementMode; the converter maps it to the
            // TestMode of the current SweepSettings.
            var sweep = file.GetOrCreateFile<Version1.SweepSettings>();
            sweep.MeasurementMode = MeasurementMode.PdcOnly;
            sweep.PdcModeStartPoint = 0.5;
            file.GetOrCreateFile<Version1.ChartSettings>().DataResultView = ResultView.NyquistComplexC;
            // In 1.0 all measurements sit in one part as a collection. After conversion each one
            // is a part of its own in the measurements container, and the old part is gone.
            var old = file.GetOrCreateFile<Version1.Measurements>();
            for (var i = 1; i <= 2; i++)
            {
                var measurement = new Version1.Measurement("M" + i) { IsCompleted = true, Trace = new DataTrace() };
                measurement.Trace.RawValues.FdsValues.Add(10.0 * i, new FdsMeasurementResult { Result = new FdsValue(10.0 * i, 1e-9 * i, -1e-11 * i) });
                old.MeasurementCollection.Add(measurement);
            }

            // A LineStyle on the air trace needs WPF, which is one reason this fact is a WpfFact.
            var airReference = new Version1.Measurement("Air 1") { Trace = new AirReferenceDataTrace { TraceName = "Air 1", Style = new LineStyle() } };
            var oldAir = file.GetOrCreateFile<Version1.AirReferenceMeasurements>();
            oldAir.ActiveAirReference = true;
            // In 1.0 the air gap is a single number. After conversion AirGapHeight1 is indexed by
            // plugin id, with this value under DiskElectrodesPluginId.
            oldAir.AirGapHeight1 = 0.001;
            oldAir.Measurements.Add(airReference);
            var reopened = await SaveAndOpenAsync(file);

            Assert.True(SpectanoSptFileConverter.Convert(reopened));

            var settings = reopened.GetFile<GeneralSettings>();
            Assert.Equal("3.0", settings.FileVersion);
            // ConvertedFromFileVersion keeps the layout the file was upgraded from.
            Assert.Equal("1.0", settings.ConvertedFromFileVersion);
            var converted = reopened.GetFile<SweepSettings>();
            Assert.Equal(TestMode.PdcOnly, converted.TestMode);
            Assert.Equal(0.5, converted.PdcModeStartPoint);
            Assert.Equal(ResultView.NyquistComplexC, reopened.GetFile<ChartSettings>().DataResultView);
            var measurements = ReadMeasurements(reopened, MeasurementsManager.MeasurementsContainerName);
            Assert.Equal(new[] { "M1", "M2" }, measurements.Select(m => m.MeasurementName));
            Assert.Equal(2e-9, measurements[1].Trace.RawValues.FdsValues[20.0].Result.Real, 1e-24);
            var air = reopened.GetFile<AirReferenceMeasurements>();
            Assert.True(air.ActiveAirReference);
            Assert.Equal(0.001, air.AirGapHeight1[CommonDefinitions.DiskElectrodesPluginId]);
            Assert.Single(ReadMeasurements(reopened, MeasurementsManager.AirReferenceMeasurementsContainerName));
            Assert.DoesNotContain(Version1.Measurements.FileName, reopened.GetFiles());
        }

        [WpfFact]
        public async Task Version2FileIsUpgradedWithItsTestCellAndAirGap()
        {
            var file = manager.CreateFile();
            file.GetOrCreateFile<GeneralSettings>().FileVersion = "2.0";
            var testCell = file.GetOrCreateFile<Version2.TestCellSettings>();
            // Both the selected id and the disk electrodes plugin's entry carry the old id, and
            // the converter is expected to map them to DiskWithGuardSettingsId.
            testCell.SelectedTestCellSettingsId = OldDiskWithGuardSettingsId;
            testCell.SelectedTestCellSettings[CommonDefinitions.DiskElectrodesPluginId] = OldDiskWithGuardSettingsId;
            // The cell settings live in the test cell container that
            // TestCellSettingsBase.OpenContainer returns, not at the top level of the file.
            var cell = TestCellSettingsBase.OpenContainer(file).GetOrCreateFile<Version2.Cells.DiskWithGuardSettings>();
            // The 2.0 ElectrodeDiameter comes back as ElectrodeCoatingDiameter in the current disk
            // electrodes cell settings.
            cell.ElectrodeDiameter = 0.05;
            cell.GuardGap = 0.002;
            file.GetOrCreateFile<Version2.ChartSettings>().DataResultView = ResultView.NyquistComplexC;
            file.GetOrCreateFile<Version2.AirReferenceMeasurements>().AirGapHeight1 = 0.001;
            var measurement = new Measurement { MeasurementName = "M1", Trace = new DataTrace() };
            // The sample thickness also refers to the old cell id. Its conversion is checked on
            // the single measurement read back.
            measurement.Settings.SampleThickness = new DiskSampleThickness { SampleThickness = 0.001, RelatedTestCellSettingsId = OldDiskWithGuardSettingsId };
            file.OpenContainer(MeasurementsManager.MeasurementsContainerName).AddOrUpdate(measurement);
            var reopened = await SaveAndOpenAsync(file);

            Assert.True(SpectanoSptFileConverter.Convert(reopened));

            var settings = reopened.GetFile<GeneralSettings>();
            Assert.Equal("3.0", settings.FileVersion);
            Assert.Equal("2.0", settings.ConvertedFromFileVersion);
            Assert.Equal(DiskWithGuardSettingsId, reopened.GetFile<TestCellSettings>().SelectedTestCellSettingsId);
            var convertedCell = TestCellSettingsBase.OpenContainer(reopened).GetFile<SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells.DiskWithGuardSettings>();
            Assert.Equal(0.05, convertedCell.ElectrodeCoatingDiameter);
            Assert.Equal(0.002, convertedCell.GuardGap);
            Assert.Equal(ResultView.NyquistComplexC, reopened.GetFile<ChartSettings>().DataResultView);
            Assert.Equal(0.001, reopened.GetFile<AirReferenceMeasurements>().AirGapHeight1[CommonDefinitions.DiskElectrodesPluginId]);
            var read = ReadMeasurements(reopened, MeasurementsManager.MeasurementsContainerName).Single();
            Assert.Equal(DiskWithGuardSettingsId, read.Settings.SampleThickness.RelatedTestCellSettingsId);
        }

        [WpfFact]
        public async Task Version2OthersCellAirReferencesBecomeMeasurementsWithTheirC0()
        {
            GlobalDataManager.InitializeSerializers();
            var file = manager.CreateFile();
            file.GetOrCreateFile<GeneralSettings>().FileVersion = "2.0";
            var testCell = file.GetOrCreateFile<Version2.TestCellSettings>();
            testCell.SelectedTestCellSettingsId = CommonDefinitions.OtherTestSettingsId;
            testCell.SelectedTestCellSettings[CommonDefinitions.OthersPluginId] = CommonDefinitions.OtherTestSettingsId;
            var oldAir = file.GetOrCreateFile<Version2.AirReferenceMeasurements>();
            oldAir.ActiveAirReference = true;
            // References 1 and 2 carry their vacuum capacitances as separate fields in 2.0. After
            // conversion each one ends up on its own measurement as an OtherVacuumCapacitance.
            oldAir.C0OtherReference1 = 5e-12;
            oldAir.C0OtherReference2 = 7e-12;
            oldAir.MaterialKinds[CommonDefinitions.OthersPluginId] = "Oil";
            var air = file.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName);
            for (var i = 1; i <= 2; i++)
            {
                // Reference i gets Position i, and M1 also has Position 1. After conversion the
                // references follow M1 at positions 2 and 3, so reading in Position order gives
                // M1, Reference 1, Reference 2.
                var reference = new Measurement { MeasurementName = "Reference " + i, Position = i, Trace = new AirReferenceDataTrace { Style = new LineStyle() } };
                reference.Trace.RawValues.FdsValues.Add(10.0, new FdsMeasurementResult { Result = new FdsValue(10.0, 1e-12 * i, -1e-14) });
                air.AddOrUpdate(reference);
            }

            file.OpenContainer(MeasurementsManager.MeasurementsContainerName)
                .AddOrUpdate(new Measurement { MeasurementName = "M1", Position = 1, Trace = new DataTrace { Style = new LineStyle() } });
            var reopened = await SaveAndOpenAsync(file);

            Assert.True(SpectanoSptFileConverter.Convert(reopened));

            // The converter switches the air reference off and empties its container, because the
            // references now live among the measurements.
            Assert.False(reopened.GetFile<AirReferenceMeasurements>().ActiveAirReference);
            Assert.Empty(reopened.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName).GetFiles());
            var read = ReadMeasurements(reopened, MeasurementsManager.MeasurementsContainerName);
            Assert.Equal(new[] { "M1", "Reference 1", "Reference 2" }, read.Select(m => m.MeasurementName));
            Assert.Equal(2, read[1].Position);
            Assert.Equal("Oil", read[1].Settings.MaterialKind);
            Assert.Equal(5e-12, ((OtherVacuumCapacitance)read[1].Settings.VacuumCapacitance).VacuumCapacity);
            // The FDS point of reference 1 keeps its real part of 1e-12·1.
            Assert.Equal(1e-12, read[1].Trace.RawValues.FdsValues[10.0].Result.Real, 1e-24);
            Assert.Equal(7e-12, ((OtherVacuumCapacitance)read[2].Settings.VacuumCapacitance).VacuumCapacity);
        }

        private async Task<IFileContainer> SaveAndOpenAsync(IFileContainer file)
        {
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".spt");
            // SaveChangesAsAsync reports success as a bool, and the fact fails here if saving did
            // not succeed.
            Assert.True(await file.SaveChangesAsAsync(path));
            await manager.CloseFileAsync(file);
            // The returned container is read back from the saved path, so every check that follows
            // sees what was written to disk.
            return await manager.OpenFileAsync(path);
        }

        private static System.Collections.Generic.List<Measurement> ReadMeasurements(IFileContainer file, string containerName)
        {
            var container = file.OpenContainer(containerName);
            // Only part names containing "Measurement" are read as measurements. Sorting by
            // Position gives the checks a fixed order whatever order the container lists its parts
            // in.
            return container.GetFiles().Where(f => f.Contains(nameof(Measurement)))
                .Select(f => container.GetFile<Measurement>(f)).OrderBy(m => m.Position).ToList();
        }
    }
}
