using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Knows the traces of the measurements: the measurements shown (<see cref="Measurements"/>),
    /// the one whose trace is being filled by a running job (<see cref="Measurement"/>), and tells
    /// the charts when a trace, or a batch of traces, holds new results.
    /// </summary>
    public class TracesManager : DataManagerBase<GlobalDataManager>
    {
        private GlobalEventHandler globalDataManagerReadyHandler;
        private Measurement measurement;
        private Measurements measurements;

        public TracesManager()
        {
            TraceResultsAvailable = new GlobalEvent<EventArgs<Trace>>(this, nameof(TraceResultsAvailable));
            TracesResultsAvailable = new GlobalEvent<EventArgs<Tuple<IList<Trace>, bool, bool>>>(this, nameof(TracesResultsAvailable));
        }

        /// <summary>
        /// A prepared trace has got its results (see <see cref="PrepareTraceResults"/>).
        /// </summary>
        public GlobalEvent<EventArgs<Trace>> TraceResultsAvailable { get; }

        /// <summary>
        /// Prepared traces have got their results: Item1 the traces, Item2 whether their FDS
        /// values changed, Item3 whether their PDC values changed.
        /// </summary>
        public GlobalEvent<EventArgs<Tuple<IList<Trace>, bool, bool>>> TracesResultsAvailable { get; }

        /// <summary>
        /// The measurement whose trace a running job fills, null while none runs.
        /// </summary>
        public Measurement Measurement
        {
            get => measurement;
            set
            {
                if (ReferenceEquals(measurement, value)) return;
                measurement = value;
                OnPropertyChanged(nameof(Measurement));
            }
        }

        /// <summary>
        /// The material measurements whose traces are shown.
        /// </summary>
        public Measurements Measurements
        {
            get => measurements;
            private set
            {
                if (ReferenceEquals(measurements, value)) return;
                measurements = value;
                OnPropertyChanged(nameof(Measurements));
            }
        }

        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            base.Initialize(globalDataManager);

            // The measurements are loaded by the MeasurementsManager when the data managers are
            // ready; the traces are taken from there right after, before the managers that show
            // them (TracesManagerInitialized) run.
            globalDataManagerReadyHandler = new GlobalEventHandler(this,
                s => Measurements = GlobalDataManager.Get<MeasurementsManager>(true).Measurements,
                EventPriorities.TracesManagerInitialize, true);
            SpectanoApp.Current?.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);

            EndInitialization();
        }

        /// <summary>
        /// Holds the chart updates of the measurements' traces back while many results are written
        /// into them; <see cref="FireTraceResultsAvailable"/> or
        /// <see cref="FireTracesResultsAvailable"/> then draws them at once.
        /// </summary>
        public void PrepareTraceResults(IEnumerable<Measurement> measurementsToPrepare)
        {
            var traces = GlobalDataManager?.Get<ChartManager>()?.Traces;
            if (traces == null) return;

            foreach (var trace in measurementsToPrepare.Where(m => m?.Trace != null).Select(m => m.Trace))
            {
                if (traces.TryGetValue(trace, out var information) && information?.PointUpdater != null)
                {
                    information.PointUpdater.PrepareForBatchProcessing = true;
                }
            }
        }

        public void FireTraceResultsAvailable(Trace trace)
        {
            TraceResultsAvailable.Raise(this, new EventArgs<Trace>(trace));
        }

        public void FireTracesResultsAvailable(IList<Trace> traces, bool fdsValuesChanged, bool pdcValuesChanged)
        {
            TracesResultsAvailable.Raise(this, new EventArgs<Tuple<IList<Trace>, bool, bool>>(
                new Tuple<IList<Trace>, bool, bool>(traces, fdsValuesChanged, pdcValuesChanged)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && globalDataManagerReadyHandler != null)
            {
                SpectanoApp.Current?.GlobalDataManagerReady.Remove(globalDataManagerReadyHandler);
            }

            base.Dispose(disposing);
        }
    }
}
