using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// The configuration of a measurement: the frequency sweep, the two input channels, the
    /// device's FDS filter settings, the output voltages and the checks before the start. The
    /// task handler copies it into the device's IOConfiguration and MeasurementSettings; tests
    /// and measurements keep a copy of the setup they were (or will be) measured with.
    /// Cloned with BinaryFormatter (ObjectCloner), so every field is serializable.
    /// </summary>
    [Serializable]
    public class MeasurementSetup
    {
        #region Defaults

        /// <summary>FDS stopband of the standard noise suppression (25 mHz), in Hz.</summary>
        public static readonly float DefaultStopbandFrequency = 0.025f;

        /// <summary>FDS integration time of the standard noise suppression, in s.</summary>
        public static readonly float DefaultIntegrationTime = 1.0f;

        /// <summary>FDS stopband of the improved noise suppression (1 mHz), in Hz.</summary>
        public static readonly float NoisyEnvironmentStopbandFrequency = 0.001f;

        /// <summary>FDS integration time of the improved noise suppression, in s.</summary>
        public static readonly float NoisyEnvironmentIntegrationTime = 5.0f;

        /// <summary>Output voltage (V peak) for FDS and PDC unless set otherwise.</summary>
        public static readonly double DefaultOutputVoltage = 200.0;

        #endregion

        #region Fields

        private string name;
        private SweepSettings sweepSettings;
        private ChannelSetting channel1;
        private ChannelSetting channel2;
        private float integrationTime = DefaultIntegrationTime;
        private float stopbandFrequency = DefaultStopbandFrequency;
        private double outputVoltageFds = DefaultOutputVoltage;
        private double outputVoltagePdc = DefaultOutputVoltage;
        private bool outputHighVoltage;
        private bool outputSourceImpedance;
        private bool recordDepolarizationData = true;
        private bool detectPossibleEndOfMeasurement;
        private MeasurementSpecimen measurementObjectType = MeasurementSpecimen.Unknown;
        private bool preMeasurementSignalQualityCheck;
        private double preMeasurementDelayTime;
        private double preMeasurementCurrentCheckLimit;

        #endregion

        #region Constructors

        /// <summary>
        /// A setup with the default sweep, no active channel and the standard noise suppression.
        /// </summary>
        public MeasurementSetup()
        {
            sweepSettings = new SweepSettings(true);
            channel1 = ChannelSetting.Empty;
            channel2 = ChannelSetting.Empty;
        }

        /// <summary>
        /// The setup the device holds: its inputs, FDS points, end frequency, filter, voltages and
        /// PDC times. The device knows no insulation, so an active input gets Unknown channel
        /// settings.
        /// </summary>
        public MeasurementSetup(IOConfiguration ioConfiguration, MeasurementSettings measurementSettings)
            : this()
        {
            if (ioConfiguration != null)
            {
                channel1 = FromInput(ioConfiguration.Input1);
                channel2 = FromInput(ioConfiguration.Input2);
                outputHighVoltage = ioConfiguration.OutputHighVoltage;
                outputSourceImpedance = ioConfiguration.OutputSourceImpedance;
            }

            if (measurementSettings != null)
            {
                if (measurementSettings.MeasurementPoints.Count > 0)
                    sweepSettings = new SweepSettings(measurementSettings.MeasurementPoints, measurementSettings.FDS_EndFrequency);
                // Rounded like the points (7 decimals), so that a point at the end frequency stays
                // an FDS point although the device holds both as float.
                sweepSettings.FDSEndFrequency = new ValueWithUnit(Math.Round(measurementSettings.FDS_EndFrequency, 7), "Hz");
                // The PDC part reaches down to the frequency whose period is the polarization time.
                if (measurementSettings.PolarizationTime > 0)
                    sweepSettings.StopFrequencyValue = 1.0 / measurementSettings.PolarizationTime;
                sweepSettings.DepolarizationTime = measurementSettings.DepolarizationTime;
                recordDepolarizationData = measurementSettings.DepolarizationTime > 0;
                integrationTime = measurementSettings.FDS_IntegrationTime;
                stopbandFrequency = measurementSettings.FDS_StopbandFrequency;
                outputVoltageFds = measurementSettings.FDS_Amplitude;
                outputVoltagePdc = measurementSettings.PDC_Amplitude;
            }
        }

        private static ChannelSetting FromInput(IOConfiguration.InputConfiguration input)
        {
            if (input == null || !input.Activate)
                return ChannelSetting.Empty;
            return new ChannelSetting(MeasurementMode.Unknown, MeasurementCapacitance.Unknown);
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SweepSettings SweepSettings
        {
            get { return sweepSettings; }
            set { sweepSettings = value; }
        }

        public ChannelSetting Channel1
        {
            get { return channel1; }
            set { channel1 = value ?? ChannelSetting.Empty; }
        }

        public ChannelSetting Channel2
        {
            get { return channel2; }
            set { channel2 = value ?? ChannelSetting.Empty; }
        }

        /// <summary>
        /// Number of channels that measure an insulation (0..2).
        /// </summary>
        public int ActiveChannels
        {
            get { return (channel1.IsActive ? 1 : 0) + (channel2.IsActive ? 1 : 0); }
        }

        /// <summary>
        /// The device I/O configuration for this setup (a new object on each call).
        /// </summary>
        public IOConfiguration DeviceIOConfiguration
        {
            get
            {
                return new IOConfiguration
                {
                    OutputHighVoltage = outputHighVoltage,
                    OutputSourceImpedance = outputSourceImpedance,
                    Input1 = channel1.InputConfiguration,
                    Input2 = channel2.InputConfiguration
                };
            }
        }

        /// <summary>FDS integration time in s.</summary>
        public float IntegrationTime
        {
            get { return integrationTime; }
            set { integrationTime = value; }
        }

        /// <summary>FDS filter stopband frequency in Hz.</summary>
        public float StopbandFrequency
        {
            get { return stopbandFrequency; }
            set { stopbandFrequency = value; }
        }

        /// <summary>FDS output voltage in V.</summary>
        public double OutputVoltageFds
        {
            get { return outputVoltageFds; }
            set { outputVoltageFds = value; }
        }

        /// <summary>PDC (polarization) output voltage in V.</summary>
        public double OutputVoltagePdc
        {
            get { return outputVoltagePdc; }
            set { outputVoltagePdc = value; }
        }

        public bool RecordDepolarizationData
        {
            get { return recordDepolarizationData; }
            set { recordDepolarizationData = value; }
        }

        /// <summary>
        /// True if the run may be stopped once the results no longer change.
        /// </summary>
        public bool DetectPossibleEndOfMeasurement
        {
            get { return detectPossibleEndOfMeasurement; }
            set { detectPossibleEndOfMeasurement = value; }
        }

        public MeasurementSpecimen MeasurementObjectType
        {
            get { return measurementObjectType; }
            set { measurementObjectType = value; }
        }

        /// <summary>Check noise and connection before the start.</summary>
        public bool PreMeasurementSignalQualityCheck
        {
            get { return preMeasurementSignalQualityCheck; }
            set { preMeasurementSignalQualityCheck = value; }
        }

        /// <summary>Time in s to wait before the start; 0 means no delay.</summary>
        public double PreMeasurementDelayTime
        {
            get { return preMeasurementDelayTime; }
            set { preMeasurementDelayTime = value; }
        }

        /// <summary>Current (A) the depolarization current must fall below before the start; 0 means no check.</summary>
        public double PreMeasurementCurrentCheckLimit
        {
            get { return preMeasurementCurrentCheckLimit; }
            set { preMeasurementCurrentCheckLimit = value; }
        }

        public bool PreMeasurementDelay
        {
            get { return preMeasurementDelayTime > 0; }
        }

        public bool PreMeasurementCurrentCheck
        {
            get { return preMeasurementCurrentCheckLimit > 0; }
        }

        public bool PreMeasurementChecksConfigured
        {
            get { return PreMeasurementDelay || PreMeasurementCurrentCheck || PreMeasurementSignalQualityCheck; }
        }

        #endregion

        #region Templates

        /// <summary>
        /// One template measurement (channel settings, no data) per active channel, each with its
        /// own copy of this setup, named after the channel's insulation.
        /// </summary>
        public IEnumerable<Measurement> CreateTemplates()
        {
            var templates = new List<Measurement>();
            AddTemplate(templates, channel1, 1);
            AddTemplate(templates, channel2, 2);
            return templates;
        }

        private void AddTemplate(List<Measurement> templates, ChannelSetting channel, int channelIndex)
        {
            if (!channel.IsActive)
                return;
            var template = new Measurement(EnumDescription.Get(channel.Capacitance))
            {
                MeasurementSetup = ObjectCloner.Clone(this),
                MeasurementChannelIndex = channelIndex
            };
            templates.Add(template);
        }

        /// <summary>
        /// Puts the templates of the setup at the top of the test's results and tags them with the
        /// sequence id the device runs the setup under.
        /// </summary>
        public static IEnumerable<Measurement> AddTemplates(TestBase test, MeasurementSetup setup, int sequenceId)
        {
            var templates = test.AddTemplates(setup, true).ToList();
            foreach (var template in templates)
                template.MeasurementSequenceId = sequenceId;
            return templates;
        }

        /// <summary>
        /// Drops the test's templates of the sequence id given and adds those of the setup under
        /// the new sequence id.
        /// </summary>
        public static IEnumerable<Measurement> ReplaceTemplates(TestBase test, MeasurementSetup setup, int existingSequenceId, int newSequenceId)
        {
            test.MeasurementResults.RemoveAll(m => m.IsTemplate && m.MeasurementSequenceId == existingSequenceId);
            return AddTemplates(test, setup, newSequenceId);
        }

        #endregion

        #region Default setup

        public static MeasurementSetup CreateDefaultSetup()
        {
            return new MeasurementSetup();
        }

        /// <summary>
        /// True if the setup holds nothing but the defaults (name and object type aside).
        /// </summary>
        public static bool IsDefaultSetup(MeasurementSetup setup)
        {
            if (setup == null)
                return false;
            var defaults = CreateDefaultSetup();
            return setup.sweepSettings == defaults.sweepSettings
                && setup.channel1 == defaults.channel1
                && setup.channel2 == defaults.channel2
                && setup.integrationTime == defaults.integrationTime
                && setup.stopbandFrequency == defaults.stopbandFrequency
                && setup.outputVoltageFds == defaults.outputVoltageFds
                && setup.outputVoltagePdc == defaults.outputVoltagePdc
                && setup.recordDepolarizationData == defaults.recordDepolarizationData
                && !setup.PreMeasurementChecksConfigured;
        }

        #endregion
    }
}
