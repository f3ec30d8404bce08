// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;

namespace Arction.Wpf.Charting
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public enum MessageSeverity
    {
        Ignorable,
        Critical
    }

    /// <summary>An error or warning the chart reports through ChartMessage.</summary>
    public class ChartMessageInfo
    {
        public LightningChartUltimate Chart { get; set; }

        public MessageType MessageType { get; set; }

        public MessageSeverity MessageSeverity { get; set; }

        public string Description { get; set; } = string.Empty;

        public string Details { get; set; } = string.Empty;

        public object Source { get; set; }

        public Exception InternalError { get; set; }
    }

    /// <summary>The outcome of starting the render engine.</summary>
    public class EngineInitResult
    {
        public Exception[] Exceptions { get; set; } = new Exception[0];
    }
}
