/*
 * A grid cell that shows a measurement's name. The constructor subscribes to the measurement's
 * PropertyChanged and copies MeasurementName into Content. The handler repeats that copy and
 * notifies whenever the name changes. Dispose detaches the handler, drops the measurement and
 * clears the priority subscribers, so the cell must be disposed to stop receiving updates from the
 * measurement.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class MeasurementNameGridCell : IDataGridCell, IGlobalNotifyPropertyChanged
    {
        private bool disposed;
        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }
        public event PropertyChangedEventHandler PropertyChanged;
        public MeasurementInformationGridRow Row { get; }

        private Measurement measurement;

        public Measurement Measurement
        {
            get => measurement;
            private set
            {
                if (Equals(measurement, value))
                {
                    return;
                }

                measurement = value;
                OnPropertyChanged();
            }
        }

        private object content;

        public object Content
        {
            get => content;
            set
            {
                if (Equals(content, value))
                {
                    return;
                }

                content = value;
                OnPropertyChanged();
            }
        }


        public MeasurementNameGridCell(MeasurementInformationGridRow row, Measurement measurement)
        {
            // The priority event has to exist before the Measurement and Content setters run,
            // because their notifications raise it.
            PropertyChangedWithPriority =
                new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority));

            Measurement = measurement;
            // The measurement must not be null because it is dereferenced right away. This
            // subscription keeps the cell reachable from the measurement until Dispose.
            Measurement.PropertyChanged += Measurement_PropertyChanged;
            Content = Measurement.MeasurementName;
            Row = row;
        }


        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    // Without a measurement, the early return also skips clearing the priority
                    // subscribers, and the disposed flag is already set.
                    if (Measurement == null)
                    {
                        return;
                    }

                    Measurement.PropertyChanged -= Measurement_PropertyChanged;
                    Measurement = null;
                    PropertyChangedWithPriority.ClearSubscribers();
                }
            }
        }

        private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties are ignored. When the name differs, the Content setter
            // already notifies and the explicit call notifies again. When it is equal, only the
            // explicit call fires.
            if (e.PropertyName == nameof(Measurement.MeasurementName))
            {
                Content = Measurement.MeasurementName;
                OnPropertyChanged(nameof(Content));
            }
        }
    }
}
