/*
 * Keeps a map from each trace to its chart information and routes result notifications from the
 * traces manager to the matching point updater. Initialize must run before the other methods: it
 * fetches the traces manager, subscribes one handler for single-trace results and one for
 * multi-trace results, and creates the empty map that AddTrace and RemoveTrace then maintain.
 * Multi-trace results are processed inside one begin/end update on a single chart.
 */
namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolbeLor.Tools.Common.DataManagement;
    using SolbeLor.Tools.Common.EventManagement;
    using Traces;
    using Arction.Wpf.Charting;

    public class ChartManager : DataManagerBase<GlobalDataManager>
    {
        #region Public events

        public GlobalEvent ChartStructureHasChanged { get; }

        #endregion

        #region Private fields

        private GlobalEventHandler<EventArgs<Trace>> traceResultsAvailableHandler;
        private GlobalEventHandler<EventArgs<Tuple<IList<Trace>, bool, bool>>> tracesResultsAvailableHandler;

        private TracesManager tracesManager;
        /// <summary>
        /// Owned map: RemoveTrace disposes an entry's information before dropping it.
        /// </summary>
        private Dictionary<Trace, TraceInformation> traces;

        #endregion

        #region Properties

        public TracesManager TracesManager
        {
            get => this.tracesManager;
            private set
            {
                if (Equals(this.tracesManager, value))
                {
                    return;
                }

                this.tracesManager = value;
                this.OnPropertyChanged(nameof(this.TracesManager));
            }
        }

        public Dictionary<Trace, TraceInformation> Traces
        {
            get => this.traces;
            private set
            {
                if (Equals(this.traces, value))
                {
                    return;
                }

                this.traces = value;
                this.OnPropertyChanged(nameof(this.Traces));
            }
        }

        #endregion

        #region Constructors

        public ChartManager()
        {
            this.ChartStructureHasChanged = new GlobalEvent(this, nameof(this.ChartStructureHasChanged));
        }

        #endregion

        #region Public methods

        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            base.Initialize(globalDataManager);

            this.TracesManager = globalDataManager.Get<TracesManager>(true);

            this.tracesResultsAvailableHandler = new GlobalEventHandler<EventArgs<Tuple<IList<Trace>, bool, bool>>>(
                this, this.HandleMultipleTraces, 100, false);

            this.traceResultsAvailableHandler = new GlobalEventHandler<EventArgs<Trace>>(this,
                (snd, args) =>
                {
                    // For a trace that was never added, TryGetValue leaves traceInformation null,
                    // so the notification is ignored.
                    this.Traces.TryGetValue(args.Value, out var traceInformation);
                    traceInformation?.PointUpdater.PerformBatchProcessing(false, false, false);
                }, 100, false);


            this.TracesManager.TraceResultsAvailable.Subscribe(this.traceResultsAvailableHandler);

            this.TracesManager.TracesResultsAvailable.Subscribe(this.tracesResultsAvailableHandler);

            this.Traces = new Dictionary<Trace, TraceInformation>();

            this.EndInitialization();
        }

        /// <summary>
        /// Dictionary.Add throws an ArgumentException if the trace is already present, so each
        /// trace can be added only once.
        /// </summary>
        public void AddTrace(Trace trace, TraceInformation info)
        {
            this.Traces.Add(trace, info);
        }

        public void RemoveTrace(Settings.Measurement measurement)
        {
            this.RemoveTrace(measurement.Trace);
        }

        /// <summary>
        /// Unknown traces are a no-op, and a null information entry is still removed from the map.
        /// </summary>
        public void RemoveTrace(Trace trace)
        {
            if (!this.Traces.ContainsKey(trace))
            {
                return;
            }

            var traceInformation = this.Traces[trace];
            traceInformation?.Dispose();
            this.Traces.Remove(trace);
        }
        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the single-trace handler is detached here.
                this.TracesManager.TraceResultsAvailable.Remove(this.traceResultsAvailableHandler);
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Item1 holds the traces, and Item2 and Item3 are passed through as the second and third
        /// arguments of PerformBatchProcessing. For example, with traces [A, B] where A was never
        /// added, the first pass leaves chart null, and B's chart then begins the update.
        /// </summary>
        private void HandleMultipleTraces(object sender, EventArgs<Tuple<IList<Trace>, bool, bool>> args)
        {
            LightningChartUltimate chart = null;
            args.Value.Item1.ToList().ForEach(t =>
            {
                this.Traces.TryGetValue(t, out var traceInformation);

                // The chart is taken from the first trace in the list that has one, so a single
                // update wraps every trace on the assumption that they share it.
                if (chart == null)
                {
                    //Make sure begin/end update is used to improve performance
                    chart = traceInformation?.Chart;
                    // Dispatcher.Invoke runs BeginUpdate synchronously on the chart's own thread
                    // before any points are processed.
                    chart?.Dispatcher?.Invoke(() => { chart?.BeginUpdate(); });
                }

                if (traceInformation?.PointUpdater != null)
                {
                    // The flag is set before each call so the updater runs in batch mode.
                    traceInformation.PointUpdater.PrepareForBatchProcessing = true;
                }

                traceInformation?.PointUpdater?.PerformBatchProcessing(true, args.Value.Item2, args.Value.Item3);
            });

            // EndUpdate is called only when BeginUpdate was, since both depend on the same
            // non-null chart.
            chart?.Dispatcher?.Invoke(() => { chart?.EndUpdate(); });
        }

        #endregion
    }
}
