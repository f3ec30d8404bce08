/*
 * Shows the device status as a coloured dot and a text beside it. Every change of DeviceStatus
 * calls Update through the property callback, and the constructor calls it once for the start
 * value. Update looks up a localized text keyed by the status name, falls back to the enum name,
 * and picks the dot's colour by status.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Ribbon.Controls
{
    /// <summary>
    /// The device status in the status bar: a coloured mark and a short text, following
    /// <see cref="DeviceStatus"/> (bound to the device manager's status).
    /// </summary>
    public class StatusBarDeviceStatus : StackPanel
    {
        public static readonly DependencyProperty DeviceStatusProperty =
            DependencyProperty.Register(nameof(DeviceStatus), typeof(DeviceStatus), typeof(StatusBarDeviceStatus),
                new PropertyMetadata(DeviceStatus.Offline, (d, e) => ((StatusBarDeviceStatus)d).Update()));

        private readonly Ellipse mark = new Ellipse { Width = 10, Height = 10, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public StatusBarDeviceStatus()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(mark);
            Children.Add(text);
            // The change callback does not fire for the default Offline, so without this call the
            // dot would stay unfilled and the text empty until the first change.
            Update();
        }

        public DeviceStatus DeviceStatus
        {
            get { return (DeviceStatus)GetValue(DeviceStatusProperty); }
            set { SetValue(DeviceStatusProperty, value); }
        }

        private void Update()
        {
            // E.g. Error looks up "DeviceStatusError"; when no such string exists GetString
            // returns null and the text reads "Error". A null Culture means the current UI
            // culture.
            text.Text = Properties.Resources.ResourceManager.GetString("DeviceStatus" + DeviceStatus, Properties.Resources.Culture) ?? DeviceStatus.ToString();
            switch (DeviceStatus)
            {
                case DeviceStatus.Offline:
                    mark.Fill = Brushes.Gray;
                    break;
                case DeviceStatus.Error:
                    mark.Fill = Brushes.Red;
                    break;
                case DeviceStatus.Online:
                case DeviceStatus.DataAvailable:
                case DeviceStatus.NewDataAvailable:
                    mark.Fill = Brushes.Green;
                    break;
                // Any status not listed above shows orange.
                default:
                    mark.Fill = Brushes.Orange;
                    break;
            }
        }
    }
}
