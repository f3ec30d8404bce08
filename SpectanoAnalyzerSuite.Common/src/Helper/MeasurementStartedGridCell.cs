/*
 * A grid cell that shows when a measurement started. It mirrors MeasurementStarted into Content at
 * construction and again whenever the measurement reports that property changed. Dispose detaches
 * the handler, drops the measurement and clears the priority subscribers, so the cell must be
 * disposed to stop tracking a longer-lived measurement.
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
    public class MeasurementStartedGridCell : IDataGridCell, IGlobalNotifyPropertyChanged
    {
        private bool disposedValue;
        private object content;
        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }
        public event PropertyChangedEventHandler PropertyChanged;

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

        public MeasurementStartedGridCell(MeasurementInformationGridRow row, Measurement measurement)
        {
            // The priority event is created first because the Measurement and Content setters
            // raise notifications through it.
            PropertyChangedWithPriority =
                new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority));

            Measurement = measurement;
            // A null measurement would fail here. The subscription stays active until Dispose
            // removes it.
            Measurement.PropertyChanged += Measurement_PropertyChanged;
            Content = Measurement.MeasurementStarted;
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
            if (!disposedValue)
            {
                disposedValue = true;

                if (disposing)
                {
                    // When the measurement is already null, the early return skips clearing the
                    // priority subscribers, while the disposed flag stays set.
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
            // Only changes to the start time update the cell; every other property change is
            // ignored.
            if (e.PropertyName != nameof(Measurement.MeasurementStarted))
            {
                return;
            }

            Content = Measurement.MeasurementStarted;
            // The Content setter notifies only when the value differs, while this call notifies
            // every time. A changed start time therefore raises Content twice.
            OnPropertyChanged(nameof(Content));
        }
    }
}
