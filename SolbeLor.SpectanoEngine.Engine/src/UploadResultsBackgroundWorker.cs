using System.Threading.Tasks;
using SolbeLor.SpectanoEngine.Common;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Uploads the results the device flagged and reports them with the device's ResultsLoaded
    /// event; complete when every block was read.
    /// </summary>
    internal sealed class UploadResultsBackgroundWorker : BackgroundWorkerBase
    {
        private bool complete;

        public UploadResultsBackgroundWorker(DiranaDevice device)
        {
            Device = device;
        }

        protected override void DoWork()
        {
            complete = Device.LoadMeasurementResults();
        }

        protected override void WorkCompleted(Task task)
        {
            if (task.IsFaulted)
            {
                EngineLogging.WriteException(task.Exception, "Upload of the measurement results failed.", this);
                complete = false;
            }
            if (!CancellationToken.IsCancellationRequested)
            {
                Device.OnResultsLoaded(complete);
            }
        }
    }
}
