using SolbeLor.SpectanoEngine.Engine.Messages;
using System;

namespace SolbeLor.MaterialAnalyzer.DeviceMonitor
{
    /// <summary>
    /// Provides the status value of the Monitoring.
    /// </summary>
    public class MonitorStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public MonitorStatus MonitorStatus { get; } 

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorStatusEventArgs"/> class.
        /// </summary>
        /// <param name="monitorStatus">If the monitoring is started or stopped.</param>
        public MonitorStatusEventArgs(MonitorStatus monitorStatus)
        {
            this.MonitorStatus = monitorStatus;
        }
    }
}
