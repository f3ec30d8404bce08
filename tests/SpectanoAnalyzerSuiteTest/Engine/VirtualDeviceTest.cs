using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Xml.Linq;
using SolbeLor.SpectanoEngine.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Engine
{
    /// <summary>
    /// The device manager and the engine's simulated device, defined by the sample
    /// VirtualDirana000.ddconf in a folder of the test's own.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class VirtualDeviceTest : IDisposable
    {
        private readonly DiranaDeviceManager manager;

        public VirtualDeviceTest()
        {
            VirtualDeviceCollection.PrepareFolder();
            manager = new DiranaDeviceManager();
            manager.StatusPollingTimer = 100;
            manager.TryReconnectTimer = 100;
        }

        public void Dispose()
        {
            manager.Disconnect(true);
            SpinWait.SpinUntil(() => !manager.ActiveDevice.IsStatusPollingWorkerBusy, 5000);
        }

        [Fact]
        public void ManagerListsTheVirtualDevice()
        {
            var devices = DiranaDeviceManager.EnumerateDevices();

            Assert.Equal(new[] { "VirtualDirana0" }, devices.Select(d => d.SerialNumber));
        }

        [Fact]
        public void SerialNotPresentFailsToConnect()
        {
            Assert.False(manager.ConnectToDevice("VirtualDirana7", false));
            Assert.Equal(new[] { "VirtualDirana0" }, manager.SerialNumbers);
        }

        [Fact]
        public void VirtualCommandConnectsAgainAfterADisconnect()
        {
            var device = new VirtualDiranaDevice(0);
            var command = new VirtualEngineCommand(device);
            Assert.True(command.Connect("VirtualDirana0"));
            Assert.True(command.IsConnected);
            Assert.True(command.Disconnect());
            Assert.False(command.IsConnected);

            Assert.True(command.Connect("VirtualDirana0"));
            // The disconnect powered the device off, as a removal does; powered on, it answers.
            device.IsPoweredOn = true;
            Assert.True(command.IsConnected);
        }

        [Fact]
        public void DeviceFileWithoutStatusAndResultsStillGivesItsVersion()
        {
            var document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualDirana000.ddconf"));
            document.Root.Elements("DeviceStatus").Remove();
            document.Root.Elements("MeasurementResults").Remove();
            var device = new DiranaDevice();
            using (var reader = new System.Xml.XmlTextReader(new StringReader(document.ToString())))
            {
                device.Deserialize(reader);
            }

            Assert.Equal("VD000T", device.VersionInformation.DIRANA.SerialNumberString);
        }

        [Fact]
        public void ConnectsAndTakesTheConfiguration()
        {
            IDiranaDevice device = ConnectAndWaitOnline();
            Assert.True(device.IsVirtualDevice);

            device.MeasurementSettings = Settings(500f, 50f);
            Assert.True(device.DownloadConfiguration());
            manager.Disconnect(true);

            // A second device on the same serial reads what the first one sent.
            var other = new DiranaDevice();
            Assert.True(other.Connect("VirtualDirana0", false));
            Assert.True(other.UploadConfiguration());
            other.Disconnect(true);

            Assert.Equal(new[] { 500f, 50f }, other.MeasurementSettings.MeasurementPoints.Select(p => p.Frequency));
        }

        [Fact]
        public void MeasurementReportsStatusAndEndsWithFdsResultPerFrequency()
        {
            IDiranaDevice device = ConnectAndWaitOnline();
            var running = new List<bool>();
            var ended = new ManualResetEventSlim();
            StatusChanged onStatus = status =>
            {
                lock (running)
                {
                    running.Add(status.Runtime.MeasurementRunning);
                    if (running.Contains(true) && !status.Runtime.MeasurementRunning)
                    {
                        ended.Set();
                    }
                }
            };
            var loaded = new List<bool>();
            ResultsLoaded onResults = (results, complete) => { lock (loaded) loaded.Add(complete); };
            device.StatusChanged += onStatus;
            device.ResultsLoaded += onResults;
            try
            {
                device.IOConfiguration = new IOConfiguration();
                device.IOConfiguration.Input1.Activate = true;
                device.IOConfiguration.Input2.Activate = false;
                device.MeasurementSettings = Settings(1000f, 100f);
                Assert.True(device.DownloadConfiguration());

                Assert.True(device.Start());

                Assert.True(ended.Wait(30000));
            }
            finally
            {
                device.StatusChanged -= onStatus;
                device.ResultsLoaded -= onResults;
            }
            Assert.Contains(true, loaded);
            Assert.Equal(new[] { 1000.0, 100.0 }, device.Results.FDS_Ch1.Select(p => p.Frequency));
            Assert.Empty(device.Results.FDS_Ch2);
        }

        /// <summary>
        /// Connects and waits until the device reported online (it has read its configuration then).
        /// </summary>
        private IDiranaDevice ConnectAndWaitOnline()
        {
            IDiranaDevice device = manager.ActiveDevice;
            var online = new ManualResetEventSlim();
            OnlineStateChanged onOnline = isOnline => { if (isOnline) online.Set(); };
            device.OnlineStateChanged += onOnline;
            try
            {
                Assert.True(manager.ConnectToDevice("VirtualDirana0", false));
                // A device an earlier test left online raises no change.
                Assert.True(SpinWait.SpinUntil(() => online.IsSet || device.IsOnline, 10000));
            }
            finally
            {
                device.OnlineStateChanged -= onOnline;
            }
            return device;
        }

        private static MeasurementSettings Settings(params float[] frequencies)
        {
            var settings = new MeasurementSettings { FDS_EndFrequency = 1f, FDS_Amplitude = 200f };
            foreach (float frequency in frequencies)
            {
                settings.MeasurementPoints.Add(new MeasurementPoint(frequency, 1));
            }
            return settings;
        }
    }

    /// <summary>
    /// Tests that set the simulated device's folder run one after the other.
    /// </summary>
    [CollectionDefinition(Name)]
    public class VirtualDeviceCollection
    {
        public const string Name = "VirtualDevice";

        /// <summary>
        /// Puts a copy of the sample device file into a new folder and points the engine at it.
        /// The folder is not deleted: a device a test left connected writes its state back there
        /// when the next test disconnects it.
        /// </summary>
        public static string PrepareFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SpectanoAnalyzerSuiteTest", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualDirana000.ddconf"),
                Path.Combine(folder, "VirtualDirana000.ddconf"));
            DiranaDeviceManager.VirtualDiranaDevicePath = folder;
            return folder;
        }

        /// <summary>
        /// Writes the sample device into the folder with a PlaybackData block of its own: at each
        /// frequency the FDS point of a lossy capacitor, and a polarisation current over time
        /// (whole seconds), on both inputs; the recorder's data is the shipped sample's.
        /// </summary>
        public static void WriteDevice(string folder, double capacitance, double tanDelta, IEnumerable<double> frequencies, Func<int, double> polarisationCurrent)
        {
            var document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualDirana000.ddconf"));
            document.Root.Elements("PlaybackData").Remove();
            var playback = new XElement(document.Root.Element("MeasurementResults")) { Name = "PlaybackData" };
            foreach (var channel in new[] { "FDS_Ch1", "FDS_Ch2" })
            {
                playback.Element(channel).Add(frequencies.Select(frequency =>
                {
                    // Z = 1 / (jωC(1 - j tan δ))
                    var impedance = Complex.One / (Complex.ImaginaryOne * 2 * Math.PI * frequency * capacitance * new Complex(1, -tanDelta));
                    return new XElement("FDSResultPoint", new XElement("Frequency", Text(frequency)),
                        new XElement("Real", Text(impedance.Real)), new XElement("Imag", Text(impedance.Imaginary)));
                }));
            }
            foreach (var channel in new[] { "PC_Ch1", "PC_Ch2" })
            {
                playback.Element(channel).Add(Enumerable.Range(0, 100).Select(time => new XElement("PDCResultPoint",
                    new XElement("Time", time), new XElement("Current", Text(polarisationCurrent(time))))));
            }
            document.Root.Add(playback);
            document.Save(Path.Combine(folder, "VirtualDirana000.ddconf"));

            string monitorData = Path.Combine(folder, "VirtualDirana000.ddmoni");
            if (!File.Exists(monitorData))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VirtualDirana000.ddmoni"), monitorData);
            }
        }

        private static string Text(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }
}
