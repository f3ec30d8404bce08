/*
 * Converts a measurement's time-domain PDC curve (PolData) into frequency-domain FDS values
 * (CurveData) and runs each conversion on a BackgroundWorker. The constructor picks the target
 * frequencies. StartTransformation checks the inputs, derives I0 and starts DoCalculation.
 * DoCalculation fits a sum of exponentials with non-negative coefficients to the shifted currents
 * for one or more time-constant sets, keeps the set with the smallest model error, and
 * InsertResults writes complex capacitance values per frequency. OnCalculationFinished then blocks
 * restarts for a while, optionally adds a model curve and raises events. Static lists of active
 * conversions, blocked measurements and stability data are shared by all converters, and settings
 * come from Settings.Default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Data.Properties;
using DoubleList = SolbeLor.SpectanoEngine.Common.Data.OneBasedList<double>;
using ObjectCloner = SolbeLor.SpectanoEngine.Common.Data.ObjectCloner;
using Timer = System.Windows.Forms.Timer;

namespace SolbeLor.SpectanoEngine.Data
{
    public class LeibfriedConverter
    {
        /// <summary>
        /// Auto is resolved in GetEffectiveAlgorithm: Hammon when the PDC curve ends before 500 s,
        /// otherwise Leibfried.
        /// </summary>
        public enum CalculationAlgorithm
        {
            Auto,
            Hammon,
            Leibfried
        }

        /// <summary>
        /// Used only when the measurement already has curve data. Full keeps every requested
        /// frequency, None keeps those at or above 0.9/EndTime, and OneDecade lowers that bound
        /// tenfold.
        /// </summary>
        public enum LookAhead
        {
            None,
            OneDecade,
            Full
        }

        /// <summary>
        /// None fits only the first time-constant set and Always tries every set.
        /// ForShortMeasurements falls into the default branch of StartTransformation, which tries
        /// every set only when PolData ends at or before 1000 s.
        /// </summary>
        public enum TimeConstantsOptimization
        {
            None,
            Always,
            ForShortMeasurements
        }

        /// <summary>
        /// Handlers of MissingValuesRequested may overwrite C50 and U0. AllInputValuesAvailable
        /// reads them back after the event and rejects NaN or non-positive values.
        /// </summary>
        public class MissingValuesRequestedEventArgs : EventArgs
        {
            public double C50;

            public double U0;

            public MissingValuesRequestedEventArgs(double c50, double u0)
            {
                C50 = c50;
                U0 = u0;
            }
        }

        public class PdcToFdsConversionProgressEventArgs : EventArgs
        {
            public readonly int Completed;

            public readonly LeibfriedConverter Converter;

            public readonly double Error;

            public readonly bool Improvement;

            public readonly int Total;

            public readonly string id;

            internal PdcToFdsConversionProgressEventArgs(LeibfriedConverter converter, string id, int done, int total, double error, bool improvement)
            {
                this.id = id;
                Converter = converter;
                Completed = done;
                Total = total;
                Improvement = improvement;
                Error = error;
            }

            /// <summary>
            /// Rounds to a whole percent, e.g. 1 of 3 gives 33.33, reported as 33.
            /// </summary>
            public int CompletedPercent => (int)Math.Round(Completed * 100.0 / Total);
        }

        public class TransformationStatusEventArgs : EventArgs
        {
            public readonly bool ConversionFailed;

            public readonly bool ConversionIsStable;

            /// <summary>
            /// The initializer is always replaced by the constructor argument.
            /// </summary>
            public readonly bool ConversionRunning = true;

            public readonly Measurement Measurement;

            public TransformationStatusEventArgs(Measurement measurement, bool conversionRunning, bool conversionIsStable, bool conversionFailed)
            {
                Measurement = measurement;
                ConversionRunning = conversionRunning;
                ConversionIsStable = conversionIsStable;
                ConversionFailed = conversionFailed;
            }
        }

        public delegate void MissingValuesRequestedHandler(object sender, MissingValuesRequestedEventArgs e);

        public delegate void OptimizedTransformProgressHandler(PdcToFdsConversionProgressEventArgs e);

        public delegate void TransformationStatusHandler(object sender, TransformationStatusEventArgs e);

        /// <summary>
        /// Holds every converter from StartTransformation until OnCalculationFinished.
        /// IsConversionForMeasurementActive uses it to refuse a second start for the same
        /// measurement, and AbortAll uses it to cancel all of them.
        /// </summary>
        private static readonly List<LeibfriedConverter> activeConversions;

        /// <summary>
        /// One record per measurement, created on demand by GetLastStablePoint. Access is locked
        /// because GetLastStablePoint is reached from the worker thread through InsertResults.
        /// </summary>
        private static readonly Dictionary<Measurement, StabilityInformation> stabilityInformation;

        /// <summary>
        /// Maps a measurement to the time before which a non-forced start is refused.
        /// OnCalculationFinished adds the entries and CleanUpBlockedMeasurementsList drops the
        /// expired ones.
        /// </summary>
        private static readonly Dictionary<Measurement, DateTime> restartBlocked;

        /// <summary>
        /// A Windows Forms timer, so its Tick handler runs through the message loop of the thread
        /// that created it.
        /// </summary>
        private static Timer timer;

        private Measurement measurement;

        /// <summary>
        /// One-based set of time constants. CalculateCoefficients drops constants whose
        /// coefficients come out negative, so after a fit the set lines up entry by entry with ak.
        /// </summary>
        private DoubleList tau;

        private readonly Vector frequencies;

        private PdcCurve pdcData;

        private string actionDescription;

        private int secondsToIgnore;

        private CalculationAlgorithm calculationAlgorithm;

        /// <summary>
        /// Final current level. It is subtracted from the measured currents before fitting and
        /// added back when model currents are computed.
        /// </summary>
        private double I0;

        private double U0;

        private double C50;

        private readonly bool raiseEvents;

        private readonly bool reportProgress;

        private bool findBestTimeConstants;

        private bool addModelCurve;

        /// <summary>
        /// Both flags are set by the worker and read in OnCalculationFinished to choose the failure
        /// path.
        /// </summary>
        private bool calculationCancelled;

        private bool calculationError;

        private DateTime conversionStartTime;

        /// <summary>
        /// Lowest frequency that GetLastStablePoint reports as stable, checked by
        /// ConversionIsStable.
        /// </summary>
        private double lastStablePoint;

        [NonSerialized]
        private BackgroundWorker bgWorker;

        /// <summary>
        /// Fitted coefficients, one per entry of tau. GetModelCurve returns null while this is
        /// empty.
        /// </summary>
        private Vector ak;

        public static event TransformationStatusHandler TransformationStarted;
        public static event TransformationStatusHandler TransformationCompleted;
        public static event TransformationStatusHandler TransformationIsStable;
        public static event MissingValuesRequestedHandler MissingValuesRequested;
        public static event OptimizedTransformProgressHandler OptimizedTransformProgress;

        private double samplingRate = 1.0;

        private TimeSpan conversionTimespan = TimeSpan.Zero;

        /// <summary>
        /// Runs once and sets up the shared collections, then starts the 60-second pruning timer
        /// for restart blocks.
        /// </summary>
        static LeibfriedConverter()
        {
            activeConversions = new List<LeibfriedConverter>();
            stabilityInformation = new Dictionary<Measurement, StabilityInformation>();
            restartBlocked = new Dictionary<Measurement, DateTime>();
            timer = new Timer();
            timer.Interval = 60000;
            timer.Tick += CleanUpBlockedMeasurementsList;
            timer.Start();
        }

        /// <summary>
        /// Collects the expired keys first and removes them afterwards, because a Dictionary cannot
        /// be changed while its keys are being enumerated. It is called by the timer and directly,
        /// with null arguments, by StartTransformation.
        /// </summary>
        private static void CleanUpBlockedMeasurementsList(object sender, EventArgs e)
        {
            if (restartBlocked.Count != 0)
            {
                List<Measurement> measurementsForRemoval = new List<Measurement>();
                DateTime now = DateTime.Now;
                foreach (Measurement currentMeasurement in restartBlocked.Keys)
                {
                    if (now >= restartBlocked[currentMeasurement])
                    {
                        measurementsForRemoval.Add(currentMeasurement);
                    }
                }
                foreach (Measurement currentMeasurementToRemove in measurementsForRemoval)
                {
                    restartBlocked.Remove(currentMeasurementToRemove);
                }
            }
        }

        /// <summary>
        /// Multiplies the duration of a finished conversion to get the restart block. A value of
        /// zero or less disables blocking. The setter saves settings at once.
        /// </summary>
        public static int RestartDelayFactor
        {
            get
            {
                return Settings.Default.ConverterRestartDelayFactor;
            }
            set
            {
                Settings.Default.ConverterRestartDelayFactor = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Upper limit in seconds for the restart block computed in OnCalculationFinished.
        /// </summary>
        public static int MaximumRestartDelayInSeconds
        {
            get
            {
                return Settings.Default.ConverterRestartDelayMaximumInSeconds;
            }
            set
            {
                Settings.Default.ConverterRestartDelayMaximumInSeconds = value;
                Settings.Default.Save();
            }
        }

        public Measurement Measurement => measurement;

        /// <summary>
        /// Returns a new array on each call.
        /// </summary>
        public double[] Frequencies => frequencies.ToArray();

        public string ActionDescription
        {
            get
            {
                return actionDescription;
            }
            set
            {
                actionDescription = value;
            }
        }

        public bool CreateModelCurve
        {
            get
            {
                return addModelCurve;
            }
            set
            {
                addModelCurve = value;
            }
        }

        public bool ReportProgress => reportProgress;

        /// <summary>
        /// Throws when there is no measurement or its PolData is missing or empty. U0 and C50 may
        /// be invalid here; they are checked and filled in only when a transformation starts.
        /// </summary>
        public LeibfriedConverter(Measurement measurement, double u0, double c50, double[] frequencies, bool raiseEvents, bool reportProgress)
        {
            if (measurement == null || measurement.PolData == null || measurement.PolData.Count == 0)
            {
                throw new DiranaCalculationErrorException();
            }
            this.measurement = measurement;
            U0 = u0;
            C50 = c50;
            // The default comes from the stored setting and can be changed per instance through
            // CreateModelCurve.
            addModelCurve = CreateAndAddModelCurve;
            this.raiseEvents = raiseEvents;
            this.reportProgress = reportProgress;
            // With no existing curve data every requested frequency is kept and an empty FdsCurve
            // is attached for InsertResults to fill.
            if (this.measurement.CurveData == null)
            {
                this.frequencies = new Vector(frequencies);
                this.measurement.CurveData = new FdsCurve();
            }
            else if (ConversionLookAhead == LookAhead.Full)
            {
                this.frequencies = new Vector(frequencies);
            }
            else
            {
                // Example: EndTime 9000 s gives a bound of 1e-4 Hz, or 1e-5 Hz with OneDecade.
                // Lower requested frequencies are dropped.
                double minFrequency = 0.9 / measurement.PolData.EndTime;
                if (ConversionLookAhead == LookAhead.OneDecade)
                {
                    minFrequency /= 10.0;
                }
                List<double> suitableFrequencies = new List<double>();
                for (int i = 0; i < frequencies.Length; i++)
                {
                    if (frequencies[i] >= minFrequency)
                    {
                        suitableFrequencies.Add(frequencies[i]);
                    }
                }
                this.frequencies = new Vector(suitableFrequencies.ToArray());
            }
            if (this.frequencies.Dimension > 0)
            {
                // Vector is indexed from 1, so [1] is the first entry and [Dimension] the last.
                EngineLogging.WriteInformation("Frequencies range from " + this.frequencies[1] + " to " + this.frequencies[this.frequencies.Dimension]);
            }
            else
            {
                EngineLogging.WriteInformation("There are no frequencies for which a value could be calculated.");
            }
        }

        /// <summary>
        /// The Transform overloads block until the worker has finished. The defaults are the
        /// ignore-seconds setting, sampling rate 1.0 and the configured algorithm.
        /// </summary>
        public bool Transform()
        {
            return Transform(Settings.Default.ConverterIgnoreSeconds, 1.0, UsedCalculationAlgorithm);
        }

        public bool Transform(int ignoreFirstSeconds, double samplingRate)
        {
            return Transform(ignoreFirstSeconds, samplingRate, UsedCalculationAlgorithm);
        }

        public bool Transform(int ignoreFirstSeconds, double samplingRate, CalculationAlgorithm calculationAlgorithm)
        {
            return StartTransformation(ignoreFirstSeconds, samplingRate, calculationAlgorithm, waitUntilFinished: true, forceStart: false);
        }

        /// <summary>
        /// The async overloads return at once, and the outcome is reported through
        /// TransformationCompleted.
        /// </summary>
        public void StartTransformationAsync()
        {
            StartTransformationAsync(Settings.Default.ConverterIgnoreSeconds, 1.0, UsedCalculationAlgorithm);
        }

        public void StartTransformationAsync(int ignoreFirstSeconds, double samplingRate)
        {
            StartTransformationAsync(ignoreFirstSeconds, samplingRate, UsedCalculationAlgorithm);
        }

        public void StartTransformationAsync(int ignoreFirstSeconds, double samplingRate, CalculationAlgorithm calculationAlgorithm)
        {
            StartTransformation(ignoreFirstSeconds, samplingRate, calculationAlgorithm, waitUntilFinished: false, forceStart: false);
        }

        /// <summary>
        /// Without forceStart it returns false and starts nothing when the measurement already has
        /// an active conversion, U0/C50 cannot be obtained, the curve ends at or before the seconds
        /// to ignore, or the measurement is still blocked after pruning. A return of true means the
        /// conversion was started, not that it succeeded.
        /// </summary>
        private bool StartTransformation(int ignoreFirstSeconds, double samplingRate, CalculationAlgorithm calculationAlgorithm, bool waitUntilFinished, bool forceStart)
        {
            if (!forceStart)
            {
                // Short-circuit order matters, because AllInputValuesAvailable may raise
                // MissingValuesRequested and change U0/C50. It runs only when no conversion for
                // this measurement is active.
                if (IsConversionForMeasurementActive(measurement) || !AllInputValuesAvailable() || measurement.PolData.EndTime <= ignoreFirstSeconds)
                {
                    return false;
                }
                if (restartBlocked.Count > 0)
                {
                    CleanUpBlockedMeasurementsList(null, null);
                    if (restartBlocked.ContainsKey(measurement))
                    {
                        return false;
                    }
                }
            }
            // Registered before the worker starts so that another start attempt sees it
            // immediately.
            activeConversions.Add(this);
            double i0Factor = 1.0;
            // When the existing curve has an in-range value at 1 Hz, the last measured current is
            // scaled by a factor from its tangent delta (see CalculateFactorForI0). Otherwise I0
            // is the last measured current itself.
            if (measurement.CurveData != null && measurement.CurveData.Count > 0 && measurement.CurveData.GetValueAtFrequency(1.0, returnNullOutsideValidRange: true) != null)
            {
                i0Factor = CalculateFactorForI0(measurement.PolData.EndTime, measurement.CurveData.GetValueAtFrequency(1.0).TangentDelta);
            }
            I0 = i0Factor * measurement.PolData[measurement.PolData.EndTime];
            this.calculationAlgorithm = calculationAlgorithm;
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.DoWork += DoCalculation;
            bgWorker.RunWorkerCompleted += OnCalculationFinished;
            this.samplingRate = samplingRate;
            secondsToIgnore = ignoreFirstSeconds;
            // The default branch covers ForShortMeasurements.
            switch (TimeConstantsOptimizationMode)
            {
                case TimeConstantsOptimization.None:
                    findBestTimeConstants = false;
                    break;
                default:
                    findBestTimeConstants = measurement.PolData.EndTime <= 1000.0;
                    break;
                case TimeConstantsOptimization.Always:
                    findBestTimeConstants = true;
                    break;
            }
            // Set before TransformationStarted is raised, so handlers see the measurement as busy.
            measurement.IsConversionInProgress = true;
            RaiseTransformationStarted(this);
            // Lets the UI process the start event before the worker takes CPU time.
            System.Windows.Forms.Application.DoEvents();
            EngineLogging.WriteInformation("Starting background thread for conversion.");
            bgWorker.RunWorkerAsync();
            if (waitUntilFinished)
            {
                // Polls every 150 ms and pumps messages, so the UI keeps running and the worker's
                // completion callback can be delivered.
                while (bgWorker.IsBusy)
                {
                    System.Threading.Thread.Sleep(150);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return true;
        }

        public PdcCurve GeneratePdcCurve(ModelCurveParameters parameters, int startTime, int length)
        {
            // Passes zero for U0 and C50 of the generated curve.
            return GeneratePdcCurve(parameters, startTime, length, 0.0, 0.0);
        }

        /// <summary>
        /// Runs on the worker thread at lowest priority and works on pdcData, which is obtained
        /// from ObjectCloner.Clone of PolData, rather than on PolData directly.
        /// </summary>
        private void DoCalculation(object sender, DoWorkEventArgs e)
        {
            conversionStartTime = DateTime.Now;
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
            pdcData = ObjectCloner.Clone<PdcCurve>(measurement.PolData);
            // A negative value selects a default. Leibfried uses 8 s for device firmware below 32
            // and 12 s otherwise, and Hammon uses 6 s. pdcData has not been shifted yet, so Auto
            // is judged on the unshifted end time here.
            if (secondsToIgnore < 0)
            {
                if (GetEffectiveAlgorithm() == CalculationAlgorithm.Leibfried)
                {
                    secondsToIgnore = ((measurement.MeasurementDeviceFWVersion < 32) ? 8 : 12);
                }
                else
                {
                    secondsToIgnore = 6;
                }
            }
            pdcData.ChangeTimes(samplingRate, secondsToIgnore);
            double minimumError = double.MaxValue;
            DoubleList tauBest = null;
            Vector akBest = new Vector(new double[0]);
            // Set 0 is always fitted, and further sets only when findBestTimeConstants is true.
            // Each fit is scored by the error between its model curve and pdcData, and the lowest
            // error wins.
            for (int setIndex = 0; setIndex < TimeConstants.NumberOfSets && (setIndex == 0 || findBestTimeConstants); setIndex++)
            {
                tau = TimeConstants.TimeContantSet(setIndex);
                Vector akTemp = CalculateCoefficients();
                // On cancellation it returns without inserting results. OnCalculationFinished sees
                // the flag and reports the failure.
                if (calculationCancelled)
                {
                    return;
                }
                // ak is assigned before scoring because GetModelCurve reads ak and tau from the
                // fields.
                ak = new Vector(akTemp);
                // An empty tau means every coefficient came out negative and was removed.
                if (tau.Count == 0)
                {
                    calculationError = true;
                    return;
                }
                PdcCurve modelCurveNow = new PdcCurve(GetModelCurve((int)pdcData.EndTime), 0);
                double error = PdcCurve.CalculateError(modelCurveNow, pdcData);
                if (error < minimumError)
                {
                    minimumError = error;
                    tauBest = new DoubleList(tau);
                    akBest = new Vector(akTemp);
                }
            }
            tau = tauBest;
            ak = new Vector(akBest);
            InsertResults();
        }

        /// <summary>
        /// Runs when the worker ends, whether it succeeded, was cancelled or threw. Example: a 20 s
        /// conversion with factor 3 blocks restarts for 60 s from the end time, unless the maximum
        /// is smaller.
        /// </summary>
        private void OnCalculationFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            DateTime conversionEndTime = DateTime.Now;
            conversionTimespan = conversionEndTime - conversionStartTime;
            if (RestartDelayFactor > 0)
            {
                int delaySeconds = Math.Min((int)(conversionTimespan.TotalSeconds * (double)RestartDelayFactor), MaximumRestartDelayInSeconds);
                restartBlocked.Add(measurement, conversionEndTime + new TimeSpan(0, 0, delaySeconds));
            }
            // An exception thrown in DoCalculation arrives here as e.Error.
            if (e.Error != null)
            {
                calculationError = true;
            }
            if (calculationCancelled || calculationError)
            {
                EngineLogging.WriteInformation("PDC to FDS conversion finished with an error or was interrupted.");
                measurement.IsConversionInProgress = false;
                activeConversions.Remove(this);
                RaiseTransformationCompleted(this, calculationError);
                return;
            }
            // A model curve is added only on success.
            if (addModelCurve)
            {
                AddModelCurve();
            }
            measurement.IsConversionInProgress = false;
            activeConversions.Remove(this);
            RaiseTransformationCompleted(this, conversionError: false);
            EngineLogging.WriteInformation("PDC to FDS conversion finished successfully.");
            System.GC.Collect();
        }

        /// <summary>
        /// Each fitted term a·exp(−t/τ) is turned into E = U0/a and t = τ/E, so E·t equals τ. At
        /// angular frequency ω this adds a Debye-shaped term: real part τ·a/(U0·(1+(ωτ)²)) and loss
        /// part (a/U0)·ωτ²/(1+(ωτ)²). The real capacitance is C50 plus the sum of the real terms,
        /// and the loss adds I0/(U0·ω). At ω = 1/τ the real term is half of τ·a/U0.
        /// </summary>
        private void InsertResults()
        {
            EngineLogging.WriteInformation("Inserting converted FDS data into measurement. (" + UsedCalculationAlgorithm.ToString() + ")");
            // With no frequencies nothing is written, but the caller still reports success.
            if (frequencies == null || frequencies.Dimension == 0)
            {
                return;
            }
            DoubleList E = new DoubleList();
            DoubleList t = new DoubleList();
            for (int j = 1; j <= ak.Dimension; j++)
            {
                E.Add(U0 / ak[j]);
                t.Add(tau[j] / E[j]);
            }
            double Copt = U0 / I0;
            Vector Realpart = new Vector(frequencies.Dimension);
            Vector Imaginarypart = new Vector(frequencies.Dimension);
            Vector omega = 2.0 * Math.PI * frequencies;
            for (int i = 1; i <= E.Count; i++)
            {
                Vector upperpart = Vector.MultiplyEntries(E[i] * t[i] * omega, E[i] * t[i] * omega);
                Vector basicpart = 1.0 + upperpart;
                Vector R = Vector.DivideEntries(upperpart, E[i] * basicpart);
                Vector X = Vector.DivideEntries(omega * t[i], basicpart);
                Realpart += R;
                Imaginarypart += X;
            }
            Vector E1 = Vector.DivideEntries(omega * C50 + Imaginarypart, omega);
            Vector D = Vector.DivideEntries(1.0 / Copt + Realpart, omega);
            // Existing points from 0 Hz up to the largest new frequency are removed, so points
            // above it are kept.
            measurement.CurveData.RemoveFrequencyRange(0.0, frequencies.ToArray().Max());
            double timeFramePointLowerBorder = 0.9 / measurement.PolData.EndTime;
            for (int i2 = 1; i2 <= frequencies.Dimension; i2++)
            {
                FdsCurveValue value = new FdsCurveValue();
                value.Frequency = frequencies[i2];
                // The Hammon value is used only when that algorithm is in effect and the value is
                // not NaN. Otherwise the fitted loss D is used. The imaginary part is stored
                // negated.
                double C2FromHammon = HammonApproximation.GetC2(value.Frequency, 0.0, U0, pdcData);
                if (GetEffectiveAlgorithm() == CalculationAlgorithm.Hammon && !double.IsNaN(C2FromHammon))
                {
                    value.ComplexC = new Complex(E1[i2], 0.0 - C2FromHammon);
                }
                else
                {
                    value.ComplexC = new Complex(E1[i2], 0.0 - D[i2]);
                }
                // Frequencies below 0.9/EndTime, reached only through look-ahead, are marked as
                // short-time conversions.
                value.ValueSource = ((!(value.Frequency < timeFramePointLowerBorder)) ? CurvePointSource.PdcConversion : CurvePointSource.ShortTimeConversion);
                measurement.CurveData.Add(value);
            }
            measurement.CurveData.SortByFrequency();
            measurement.PolData.C50 = C50;
            measurement.PolData.U0 = U0;
            if (GetEffectiveAlgorithm() == CalculationAlgorithm.Hammon)
            {
                measurement.CurveData.ConversionAlgorithmIndex = 5;
            }
            else
            {
                measurement.CurveData.ConversionAlgorithmIndex = 4;
            }
            // Uses 2% deviation, but the StabilityInformation record keeps the deviation from the
            // first call made for this measurement.
            lastStablePoint = GetLastStablePoint(measurement, 0.02);
            EngineLogging.WriteInformation("Inserted converted FDS data into measurement. The curve contains " + measurement.CurveData.Count + " values now");
            EngineLogging.WriteInformation("Lowest frequency with stable values: " + lastStablePoint);
            // Raised from the worker thread, so handlers do not run on the UI thread.
            if (ConversionIsStable())
            {
                RaiseTransformationIsStable(this);
            }
        }

        /// <summary>
        /// Example with Auto: a curve ending at 300 s gives Hammon, and one ending at 500 s gives
        /// Leibfried.
        /// </summary>
        private CalculationAlgorithm GetEffectiveAlgorithm()
        {
            if (calculationAlgorithm == CalculationAlgorithm.Hammon || (calculationAlgorithm == CalculationAlgorithm.Auto && pdcData.EndTime < 500.0))
            {
                return CalculationAlgorithm.Hammon;
            }
            return CalculationAlgorithm.Leibfried;
        }

        /// <summary>
        /// If either value is NaN or not positive, both are taken from PolData when PolData has
        /// positive U0 and C50. Otherwise MissingValuesRequested is raised with the defaults from
        /// settings, and with no handler those defaults are used if they are valid.
        /// </summary>
        private bool AllInputValuesAvailable()
        {
            if (double.IsNaN(U0) || U0 <= 0.0 || double.IsNaN(C50) || C50 <= 0.0)
            {
                if (measurement.PolData != null && measurement.PolData.C50 > 0.0 && measurement.PolData.U0 > 0.0)
                {
                    U0 = measurement.PolData.U0;
                    C50 = measurement.PolData.C50;
                    return true;
                }
                MissingValuesRequestedEventArgs e = new MissingValuesRequestedEventArgs(Settings.Default.DefaultC50, Settings.Default.DefaultU0);
                if (MissingValuesRequested != null)
                {
                    MissingValuesRequested(this, e);
                }
                if (double.IsNaN(e.U0) || e.U0 <= 0.0 || double.IsNaN(e.C50) || e.C50 <= 0.0)
                {
                    return false;
                }
                U0 = e.U0;
                C50 = e.C50;
            }
            return true;
        }

        /// <summary>
        /// Replaces the first existing result whose "Model for" attribute equals the measurement
        /// name and keeps its Displayed state. The new item gets the FDS curve through
        /// ObjectCloner.Clone and a PDC curve generated from the fit. It returns false when there
        /// is no result list or no frequency.
        /// </summary>
        public bool AddModelCurve()
        {
            if (measurement.MeasurementResultList == null || frequencies.Dimension == 0)
            {
                return false;
            }
            MeasurementCollection resultList = measurement.MeasurementResultList;
            bool isVisible = true;
            for (int i = 0; i < resultList.Count; i++)
            {
                if (resultList[i].Attributes["Model for"] as string == measurement.Name)
                {
                    isVisible = resultList[i].Displayed;
                    resultList.RemoveAt(i);
                    break;
                }
            }
            Measurement item = resultList.Add("Model Curve " + measurement.Name);
            item.Attributes["Origin"] = measurement.Attributes["Origin"];
            item.Attributes["Model for"] = measurement.Name;
            item.CurveData = ObjectCloner.Clone<FdsCurve>(measurement.CurveData);
            item.Displayed = isVisible;
            // The length in seconds is the reciprocal of the last frequency, e.g. 0.001 Hz gives
            // 1000 s.
            int modelCurveLength = (int)(1.0 / frequencies[frequencies.Dimension]);
            item.PolData = new PdcCurve(GetModelCurve(modelCurveLength), secondsToIgnore);
            return true;
        }

        /// <summary>
        /// Least-squares fit of (current − I0) to Σ a_j·exp(−t/τ_j) through the normal equations
        /// M[j,i] = Σ_w exp(−t_w/τ_j)·exp(−t_w/τ_i) and b[j] = Σ_w exp(−t_w/τ_j)·(I_w − I0). After
        /// each solve, constants with negative coefficients are removed and the rest refitted.
        /// Example: 5 constants with 2 negative are refitted with 3. This repeats until none is
        /// negative or none is left.
        /// </summary>
        private Vector CalculateCoefficients()
        {
            Vector currents = new Vector(pdcData.GetCurrents());
            Vector times = new Vector(pdcData.Times);
            int numPoints = pdcData.Count;
            bool negativCoefficiantDetected;
            Vector result;
            do
            {
                int dimension = tau.Count;
                QuadMatrix matrix = new QuadMatrix(dimension);
                Vector b = new Vector(dimension);
                double entry = 0.0;
                negativCoefficiantDetected = false;
                for (int j = 1; j <= dimension; j++)
                {
                    for (int i = 1; i <= dimension; i++)
                    {
                        matrix[j, i] = 0.0;
                        for (int w2 = 1; w2 <= numPoints; w2++)
                        {
                            entry = Math.Exp((0.0 - times[w2]) / tau[j]) * Math.Exp((0.0 - times[w2]) / tau[i]);
                            matrix[j, i] += entry;
                        }
                    }
                    b[j] = 0.0;
                    for (int i2 = 1; i2 <= currents.Dimension; i2++)
                    {
                        entry = Math.Exp((0.0 - times[i2]) / tau[j]) * (currents[i2] - I0);
                        b[j] += entry;
                    }
                    // Cancellation is checked once per matrix row, and an empty vector is returned
                    // with calculationCancelled set.
                    if (bgWorker.CancellationPending)
                    {
                        calculationCancelled = true;
                        return new Vector(new double[0]);
                    }
                }
                QuadMatrix.SolveLinearEquation(matrix, b, out result);
                DoubleList remainingAttributes = new DoubleList();
                DoubleList remainingAk = new DoubleList();
                for (int i3 = 1; i3 <= tau.Count; i3++)
                {
                    if (result[i3] >= 0.0)
                    {
                        remainingAttributes.Add(tau[i3]);
                        remainingAk.Add(result[i3]);
                    }
                    else
                    {
                        negativCoefficiantDetected = true;
                    }
                }
                result = new Vector(remainingAk.ToArray());
                tau = remainingAttributes;
            }
            while (negativCoefficiantDetected && tau.Count > 0);
            return result;
        }

        private double CalculateCurrent(Vector ak, double t, double i0)
        {
            return CalculateCurrent(ak, new Vector(tau), t, i0);
        }

        /// <summary>
        /// Computes i0 + Σ c_i·exp(−t/τ_i). At t = 0 this equals i0 plus the sum of the
        /// coefficients.
        /// </summary>
        private static double CalculateCurrent(Vector coefficients, Vector taus, double t, double i0)
        {
            double value = 0.0;
            for (int i = 1; i <= taus.Dimension; i++)
            {
                value += coefficients[i] * Math.Exp((0.0 - t) / taus[i]);
            }
            return i0 + value;
        }

        /// <summary>
        /// Only requests cancellation. The worker stops at its next check in CalculateCoefficients.
        /// </summary>
        public void AbortCalculation()
        {
            if (bgWorker != null && bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
        }

        /// <summary>
        /// One value per second for t = 0 to numberOfSeconds−1, on the time axis of the shifted
        /// pdcData.
        /// </summary>
        public double[] GetModelCurve(int numberOfSeconds)
        {
            if (ak.Dimension == 0)
            {
                return null;
            }
            double[] modelCurve = new double[numberOfSeconds];
            for (int t = 0; t < numberOfSeconds; t++)
            {
                modelCurve[t] = CalculateCurrent(ak, t, I0);
            }
            return modelCurve;
        }

        public ModelCurveParameters GetModelCurveParameters()
        {
            return new ModelCurveParameters(ak, tau, I0);
        }

        /// <summary>
        /// Enumerates the shared list while requesting cancellation, and the converters remove
        /// themselves later in OnCalculationFinished.
        /// </summary>
        public static void AbortAll()
        {
            foreach (LeibfriedConverter converter in activeConversions)
            {
                converter.AbortCalculation();
            }
        }

        /// <summary>
        /// Uses 5% deviation when no record exists yet for the measurement.
        /// </summary>
        public static double GetLastStablePoint(Measurement measurement)
        {
            return GetLastStablePoint(measurement, 0.05);
        }

        /// <summary>
        /// Each call feeds the current CurveData into the record before asking for the lowest
        /// stable frequency.
        /// </summary>
        public static double GetLastStablePoint(Measurement measurement, double allowedDeviation)
        {
            lock (stabilityInformation)
            {
                if (!stabilityInformation.ContainsKey(measurement))
                {
                    // Records stay until DisposeStabilityInformation is called for the measurement.
                    stabilityInformation.Add(measurement, new StabilityInformation(allowedDeviation, measurement.SwitchFrequency));
                }
                StabilityInformation info = stabilityInformation[measurement];
                info.AddNewValues(measurement.CurveData);
                return info.GetMinStableFrequency();
            }
        }

        public static void DisposeStabilityInformation(Measurement measurement)
        {
            lock (stabilityInformation)
            {
                if (stabilityInformation.ContainsKey(measurement))
                {
                    stabilityInformation.Remove(measurement);
                }
            }
        }

        /// <summary>
        /// Matches with == against the measurement of each registered converter.
        /// </summary>
        public static bool IsConversionForMeasurementActive(Measurement measurement)
        {
            foreach (LeibfriedConverter converter in activeConversions)
            {
                if (converter.measurement == measurement)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Points are placed at startTime to startTime+length−1, while the current is evaluated
        /// from t = 0, so the model time is measured from startTime.
        /// </summary>
        public static PdcCurve GeneratePdcCurve(ModelCurveParameters parameters, int startTime, int length, double u0, double c50)
        {
            PdcCurve result = new PdcCurve();
            result.C50 = c50;
            result.U0 = u0;
            for (int t = 0; t < length; t++)
            {
                result.AddPoint(t + startTime, CalculateCurrent(parameters.Coefficients, parameters.Taus, t, parameters.I0));
            }
            return result;
        }

        /// <summary>
        /// Returns 0.9·(1 − exp(−tanδ·t/3)), or 1.0 when either input is NaN. Example: tanδ 0.001
        /// and t 300 s give exp(−0.1) ≈ 0.905 and a factor of about 0.086.
        /// </summary>
        public static double CalculateFactorForI0(double t, double tanDelta1Hz)
        {
            if (double.IsNaN(tanDelta1Hz) || double.IsNaN(t))
            {
                return 1.0;
            }
            return 0.9 * (1.0 - Math.Exp((0.0 - tanDelta1Hz) / 3.0 * t));
        }

        /// <summary>
        /// The setters of the algorithm, ignore-seconds, model-curve and optimization settings do
        /// not save, so this call persists them.
        /// </summary>
        public static void SaveSettings()
        {
            Settings.Default.Save();
        }

        public static int ActiveConvertersCount => activeConversions.Count;

        public static CalculationAlgorithm UsedCalculationAlgorithm
        {
            get
            {
                // Enum.Parse throws if the stored text is not a member name, and this property has
                // no fallback.
                return (CalculationAlgorithm)Enum.Parse(typeof(CalculationAlgorithm), Settings.Default.ConverterAlgorithm);
            }
            set
            {
                Settings.Default.ConverterAlgorithm = value.ToString();
            }
        }

        public static int SecondsToIgnoreInConversion
        {
            get
            {
                return Settings.Default.ConverterIgnoreSeconds;
            }
            set
            {
                Settings.Default.ConverterIgnoreSeconds = value;
            }
        }

        public static bool CreateAndAddModelCurve
        {
            get
            {
                return Settings.Default.ConverterCreateModelCurve;
            }
            set
            {
                Settings.Default.ConverterCreateModelCurve = value;
            }
        }

        public static TimeConstantsOptimization TimeConstantsOptimizationMode
        {
            get
            {
                return (TimeConstantsOptimization)Enum.Parse(typeof(TimeConstantsOptimization), Settings.Default.ConverterTimeConstantsOptimization);
            }
            set
            {
                Settings.Default.ConverterTimeConstantsOptimization = value.ToString();
            }
        }

        public static LookAhead ConversionLookAhead
        {
            get
            {
                try
                {
                    // Any parse failure yields LookAhead.None.
                    return (LookAhead)Enum.Parse(typeof(LookAhead), Settings.Default.ConverterLookAhead);
                }
                catch
                {
                    return LookAhead.None;
                }
            }
        }

        /// <summary>
        /// True only when the lowest stable frequency is positive and exactly equals the lowest
        /// converted frequency.
        /// </summary>
        internal bool ConversionIsStable()
        {
            if (lastStablePoint > 0.0 && lastStablePoint == frequencies.ToArray().Min())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Events are raised only for converters built with raiseEvents. The running flag in the
        /// arguments is the worker's IsBusy at the moment of raising.
        /// </summary>
        private static void RaiseTransformationStarted(LeibfriedConverter converter)
        {
            if (converter.raiseEvents)
            {
                TransformationStarted?.Invoke(converter, new TransformationStatusEventArgs(converter.measurement, converter.bgWorker.IsBusy, converter.ConversionIsStable(), conversionFailed: false));
            }
        }

        private static void RaiseTransformationCompleted(LeibfriedConverter converter, bool conversionError)
        {
            if (converter.raiseEvents)
            {
                TransformationCompleted?.Invoke(converter, new TransformationStatusEventArgs(converter.measurement, converter.bgWorker.IsBusy, converter.ConversionIsStable(), conversionError));
            }
        }

        private static void RaiseTransformationIsStable(LeibfriedConverter converter)
        {
            if (converter.raiseEvents)
            {
                TransformationIsStable?.Invoke(converter, new TransformationStatusEventArgs(converter.measurement, converter.bgWorker.IsBusy, converter.ConversionIsStable(), conversionFailed: false));
            }
        }

        /// <summary>
        /// Requires both raiseEvents and reportProgress.
        /// </summary>
        private static void RaiseOptimizedTransformProgress(LeibfriedConverter converter, string id, int done, int total, double error, bool improvement)
        {
            if (converter.raiseEvents && converter.reportProgress)
            {
                OptimizedTransformProgress?.Invoke(new PdcToFdsConversionProgressEventArgs(converter, id, done, total, error, improvement));
            }
        }
    }
}
