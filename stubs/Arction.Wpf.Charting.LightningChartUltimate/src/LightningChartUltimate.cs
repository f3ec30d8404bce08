// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Windows.Controls;
using Arction.Wpf.Charting.Titles;

namespace Arction.Wpf.Charting
{
    /// <summary>Raised when the chart reports an error or a warning.</summary>
    public delegate void ChartMessageEventHandler(ChartMessageInfo info);

    /// <summary>Which view the chart shows.</summary>
    public enum ActiveView
    {
        ViewXY
    }

    /// <summary>The colour theme of the chart.</summary>
    public enum ColorTheme
    {
        Dark,
        LightGray
    }

    /// <summary>
    /// The chart control: holds one XY view with its axes, series, cursors, bands and legend boxes,
    /// and the chart-wide options. BeginUpdate and EndUpdate bracket a batch of changes and may be
    /// nested; with nothing drawn, the end of the outermost bracket has nothing to refresh.
    /// </summary>
    public class LightningChartUltimate : Control, IDisposable
    {
        private int updateLevel;

        public LightningChartUltimate()
        {
            ViewXY = new Views.ViewXY.ViewXY(this);
        }

        /// <summary>Raised when the chart reports an error or a warning; nothing here raises one.</summary>
        public event ChartMessageEventHandler ChartMessage;

        public Views.ViewXY.ViewXY ViewXY { get; private set; }

        public ActiveView ActiveView { get; set; } = ActiveView.ViewXY;

        public ColorTheme ColorTheme { get; set; } = ColorTheme.Dark;

        public Fill ChartBackground { get; } = new Fill();

        public ChartTitle Title { get; } = new ChartTitle();

        public ChartOptions Options { get; } = new ChartOptions();

        public RenderOptionsCommon ChartRenderOptions { get; set; } = new RenderOptionsCommon();

        /// <summary>
        /// Takes the deployment key of the chart library. The stand-in draws nothing, so there is
        /// nothing a key unlocks; the key is neither kept nor checked.
        /// </summary>
        public static void SetDeploymentKey(string key)
        {
        }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (updateLevel > 0)
            {
                updateLevel--;
            }
        }

        /// <summary>Runs an action on the chart's thread.</summary>
        public void Invoke(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>Describes the render device; no device is created here.</summary>
        public RenderDeviceInfo GetRenderDeviceInfo()
        {
            return new RenderDeviceInfo();
        }

        /// <summary>The results of the last render engine start; no engine is started here.</summary>
        public EngineInitResult[] GetLastEngineInitResults()
        {
            return new EngineInitResult[0];
        }

        public void Dispose()
        {
            ViewXY?.Dispose();
        }
    }
}

namespace Arction.Wpf.BindableCharting
{
    /// <summary>The bindable variant of the chart; only its deployment key is set by the code.</summary>
    public static class LightningChartUltimate
    {
        /// <summary>Takes the deployment key; as with the plain chart, the stand-in has nothing a key unlocks.</summary>
        public static void SetDeploymentKey(string key)
        {
        }
    }
}
