/*
 * Holds one trace's measurement results: polarization and depolarization PDC results and FDS
 * results, each in an observable dictionary keyed by a double, plus an optional polarization
 * index. Each dictionary setter passes the new collection through UpdateProperty with
 * Property_PropertyChanged, which raises the nested change again under its own name, and also
 * announces HasResults. ClearResults empties everything in place. Clone builds an independent copy
 * with each result cloned.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.Helper;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces {
    public class TraceValues : INotifyPropertyChanged, ICloneable {
        private ObservableDictionary<double, PdcMeasurementResult> _polarizationValues;
        private ObservableDictionary<double, PdcMeasurementResult> _depolarizationValues;
        private ObservableDictionary<double, FdsMeasurementResult> _fdsValues;
        private double? _polarizationIndex;

        public ObservableDictionary<double, PdcMeasurementResult> PolarizationValues
        {
            get => _polarizationValues;
            set
            {
                // The Equals check keeps reassigning the same dictionary from raising HasResults
                // and the property name again.
                if (Equals(_polarizationValues, value))
                {
                    return;
                }
                this.UpdateProperty(value, ref _polarizationValues, Property_PropertyChanged);
                OnPropertyChanged(nameof(HasResults));
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<double, PdcMeasurementResult> DepolarizationValues
        {
            get => _depolarizationValues;
            set
            {
                if (Equals(_depolarizationValues, value))
                {
                    return;
                }
                this.UpdateProperty(value, ref _depolarizationValues, Property_PropertyChanged);
                OnPropertyChanged(nameof(HasResults));
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<double, FdsMeasurementResult> FdsValues
        {
            get => _fdsValues;
            set
            {
                if (Equals(_fdsValues, value))
                {
                    return;
                }
                this.UpdateProperty(value, ref _fdsValues, Property_PropertyChanged);
                OnPropertyChanged(nameof(HasResults));
                OnPropertyChanged();
            }
        }

        [UsedImplicitly]
        public bool HasResults => PolarizationValues.Any() || DepolarizationValues.Any() || FdsValues.Any();

        /// <summary>
        ///     Gets or sets the polarization index. IEC slope 9 min - 60 min
        /// </summary>
        /// <value>The polarization index.</value>
        public double? PolarizationIndex
        {
            get => _polarizationIndex;
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null on an empty index
                // raises nothing.
                if (Nullable.Equals(_polarizationIndex, value))
                    return;
                _polarizationIndex = value;
                OnPropertyChanged();
            }
        }

        public TraceValues()
        {
            // Assigned through the setters, so each dictionary goes through UpdateProperty with
            // the forwarding handler from the start.
            PolarizationValues = new ObservableDictionary<double, PdcMeasurementResult>();
            DepolarizationValues = new ObservableDictionary<double, PdcMeasurementResult>();
            FdsValues = new ObservableDictionary<double, FdsMeasurementResult>();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, propertyName);
        }

        #endregion INotifyPropertyChanged

        /// <summary>
        ///     Clears the results.
        /// </summary>
        public void ClearResults()
        {
            // Read before clearing, because HasResults is false afterwards. An instance with only
            // a polarization index set still yields true here.
            var raiseCollectionChanged = HasResults || PolarizationIndex != null;

            PolarizationValues?.Clear();
            PolarizationIndex = null;

            DepolarizationValues?.Clear();

            FdsValues?.Clear();

            if (raiseCollectionChanged)
            {
                // Raised only when there was something to clear, so clearing an empty instance
                // raises neither name.
                OnPropertyChanged("item[]");
                OnPropertyChanged("Count");
            }
        }

        #region ICloneable

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            var trValues = new TraceValues();
            // Each entry is copied under the same key with its result cloned, so edits to the
            // copy's results leave this instance untouched.
            PolarizationValues.ToList().ForEach(p => trValues.PolarizationValues.Add(p.Key, (PdcMeasurementResult) p.Value.Clone()));
            DepolarizationValues.ToList().ForEach(p => trValues.DepolarizationValues.Add(p.Key, (PdcMeasurementResult) p.Value.Clone()));
            FdsValues.ToList().ForEach(fds => trValues.FdsValues.Add(fds.Key, fds.Value.Clone() as FdsMeasurementResult));
            // A nullable double, so plain assignment copies the value.
            trValues.PolarizationIndex = PolarizationIndex;
            return trValues;
        }

        #endregion ICloneable

        #region event responses

        private void Property_PropertyChanged(object sender, PropertyChangedEventArgs e)
        { OnPropertyChanged(e.PropertyName); }

        #endregion event responses
    }
}
