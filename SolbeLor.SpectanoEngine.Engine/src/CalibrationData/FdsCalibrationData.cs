/*
 * Keeps FDS calibration as four range blocks, each holding six CalFreqData entries, and passes
 * change notices up through both levels. Every block and entry setter moves the owner's handler
 * from the old child to the new one, so only the child currently stored reports to its owner. A
 * notice from a CalFreqData makes its range raise "CalibrationFrequency", which in turn makes
 * FdsCalibrationData raise "RangeCalibrationBlock"; the original sender and property name are not
 * passed on. Replacing a child through a setter raises no notice by itself. CopyTo fills another
 * FdsCalibrationData with blocks built through FdsRangeCalibrationStruct.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages.New;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// FDS measurement calibration data.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("FDS measurement calibration data.")]
    public class FdsCalibrationData : ICalibrationData, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four range blocks; the code here writes them only through their
        /// properties, which keeps the event subscription in step with the block that is stored.
        /// </summary>
        private FdsRangeCalibrationData rangeCalibrationBlock0_50mA_7mA;
        private FdsRangeCalibrationData rangeCalibrationBlock1_1mA_140uA;
        private FdsRangeCalibrationData rangeCalibrationBlock2_20uA_28uA;
        private FdsRangeCalibrationData rangeCalibrationBlock3_400nA_57nA;

        /// <summary>
        /// Assigns through the properties instead of the fields so each new block is subscribed to
        /// at once; writing the fields directly would leave edits inside a block unreported.
        /// </summary>
        public FdsCalibrationData()
        {
            this.RangeCalibrationBlock0_50mA_7mA = new FdsRangeCalibrationData();
            this.RangeCalibrationBlock1_1mA_140uA = new FdsRangeCalibrationData();
            this.RangeCalibrationBlock2_20uA_28uA = new FdsRangeCalibrationData();
            this.RangeCalibrationBlock3_400nA_57nA = new FdsRangeCalibrationData();
        }

        /// <summary>
        /// Shared handler for all four blocks: any notice from any block becomes a single
        /// "RangeCalibrationBlock" notice from this object, so listeners learn that some block
        /// changed but not which one or what inside it.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("RangeCalibrationBlock");
        }

        public FdsRangeCalibrationData RangeCalibrationBlock0_50mA_7mA
        {
            get
            {
                return this.rangeCalibrationBlock0_50mA_7mA;
            }
            set
            {
                // Detach from the block being replaced first, otherwise the old block keeps a
                // reference to this object and its later edits still raise notices here. Null
                // works both ways: a null old value is skipped and a null new value leaves no
                // subscription.
                if (this.rangeCalibrationBlock0_50mA_7mA != null)
                {
                    this.rangeCalibrationBlock0_50mA_7mA.PropertyChanged -= this.OnPropertyChanged;
                }
                this.rangeCalibrationBlock0_50mA_7mA = value;
                if (this.rangeCalibrationBlock0_50mA_7mA != null)
                {
                    this.rangeCalibrationBlock0_50mA_7mA.PropertyChanged += this.OnPropertyChanged;
                }
            }
        }

        public FdsRangeCalibrationData RangeCalibrationBlock1_1mA_140uA
        {
            get
            {
                return this.rangeCalibrationBlock1_1mA_140uA;
            }
            set
            {
                if (this.rangeCalibrationBlock1_1mA_140uA != null)
                {
                    this.rangeCalibrationBlock1_1mA_140uA.PropertyChanged -= this.OnPropertyChanged;
                }
                this.rangeCalibrationBlock1_1mA_140uA = value;
                if (this.rangeCalibrationBlock1_1mA_140uA != null)
                {
                    this.rangeCalibrationBlock1_1mA_140uA.PropertyChanged += this.OnPropertyChanged;
                }
            }
        }

        public FdsRangeCalibrationData RangeCalibrationBlock2_20uA_28uA
        {
            get
            {
                return this.rangeCalibrationBlock2_20uA_28uA;
            }
            set
            {
                if (this.rangeCalibrationBlock2_20uA_28uA != null)
                {
                    this.rangeCalibrationBlock2_20uA_28uA.PropertyChanged -= this.OnPropertyChanged;
                }
                this.rangeCalibrationBlock2_20uA_28uA = value;
                if (this.rangeCalibrationBlock2_20uA_28uA != null)
                {
                    this.rangeCalibrationBlock2_20uA_28uA.PropertyChanged += this.OnPropertyChanged;
                }
            }
        }

        public FdsRangeCalibrationData RangeCalibrationBlock3_400nA_57nA
        {
            get
            {
                return this.rangeCalibrationBlock3_400nA_57nA;
            }
            set
            {
                if (this.rangeCalibrationBlock3_400nA_57nA != null)
                {
                    this.rangeCalibrationBlock3_400nA_57nA.PropertyChanged -= this.OnPropertyChanged;
                }
                this.rangeCalibrationBlock3_400nA_57nA = value;
                if (this.rangeCalibrationBlock3_400nA_57nA != null)
                {
                    this.rangeCalibrationBlock3_400nA_57nA.PropertyChanged += this.OnPropertyChanged;
                }
            }
        }


        /// <summary>
        /// Returns only the type name, so a property grid using ExpandableObjectConverter shows
        /// "FdsCalibrationData" on the collapsed row instead of the contents.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// Hands over a copy of each block, so an edit to a block through either object does not
        /// show in the other. The target's previous blocks are detached. Returns false and changes
        /// nothing when data is null or another calibration type.
        /// </summary>
        public bool CopyTo(ICalibrationData data)
        {
            FdsCalibrationData targetData = data as FdsCalibrationData;
            if (targetData == null)
                return false;

            // Because each assignment goes through the target's setter, the target starts
            // listening to the new block, but the setter raises nothing, so the target's own
            // listeners get no notice that a copy happened.
            targetData.RangeCalibrationBlock0_50mA_7mA = new FdsRangeCalibrationStruct(this.RangeCalibrationBlock0_50mA_7mA).GetData();
            targetData.RangeCalibrationBlock1_1mA_140uA = new FdsRangeCalibrationStruct(this.RangeCalibrationBlock1_1mA_140uA).GetData();
            targetData.RangeCalibrationBlock2_20uA_28uA = new FdsRangeCalibrationStruct(this.RangeCalibrationBlock2_20uA_28uA).GetData();
            targetData.RangeCalibrationBlock3_400nA_57nA = new FdsRangeCalibrationStruct(this.RangeCalibrationBlock3_400nA_57nA).GetData();

            return true;
        }

        /// <summary>
        /// Raises one event per name, in the order given, and does nothing when there are no
        /// subscribers; in this class it is called from OnPropertyChanged with a single name.
        /// </summary>
        protected virtual void RaisePropertyChanged(params string[] propertyNames)
        {
            if (this.PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// One range's calibration: six CalFreqData entries with the same detach-then-attach setters as
    /// the outer class, so edits to any entry reach this object and are re-raised as
    /// "CalibrationFrequency".
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FdsRangeCalibrationData : INotifyPropertyChanged
    {
        private CalFreqData calibrationFrequency0;
        private CalFreqData calibrationFrequency1;
        private CalFreqData calibrationFrequency2;
        private CalFreqData calibrationFrequency3;
        private CalFreqData calibrationFrequency4;
        private CalFreqData calibrationFrequency5;

        /// <summary>
        /// Goes through the setters so all six fresh entries are subscribed; a range built this way
        /// holds no null entries until a caller assigns null.
        /// </summary>
        public FdsRangeCalibrationData()
        {
            this.CalibrationFrequency0 = new CalFreqData();
            this.CalibrationFrequency1 = new CalFreqData();
            this.CalibrationFrequency2 = new CalFreqData();
            this.CalibrationFrequency3 = new CalFreqData();
            this.CalibrationFrequency4 = new CalFreqData();
            this.CalibrationFrequency5 = new CalFreqData();
        }

        /// <summary>
        /// Collapses a notice from any of the six entries into one "CalibrationFrequency" notice,
        /// which FdsCalibrationData.OnPropertyChanged then collapses again into
        /// "RangeCalibrationBlock".
        /// </summary>
        private void OnCalibrationFrequencyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("CalibrationFrequency");
        }

        public CalFreqData CalibrationFrequency0
        {
            get
            {
                return this.calibrationFrequency0;
            }
            set
            {
                // Unsubscribing from the outgoing entry before storing the new one stops a
                // replaced entry from still triggering this range's notices; the two null checks
                // let the property be cleared or set from null.
                if (this.calibrationFrequency0 != null)
                {
                    this.calibrationFrequency0.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency0 = value;
                if (this.calibrationFrequency0 != null)
                {
                    this.calibrationFrequency0.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        public CalFreqData CalibrationFrequency1
        {
            get
            {
                return this.calibrationFrequency1;
            }
            set
            {
                if (this.calibrationFrequency1 != null)
                {
                    this.calibrationFrequency1.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency1 = value;
                if (this.calibrationFrequency1 != null)
                {
                    this.calibrationFrequency1.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        public CalFreqData CalibrationFrequency2
        {
            get
            {
                return this.calibrationFrequency2;
            }
            set
            {
                if (this.calibrationFrequency2 != null)
                {
                    this.calibrationFrequency2.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency2 = value;
                if (this.calibrationFrequency2 != null)
                {
                    this.calibrationFrequency2.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        public CalFreqData CalibrationFrequency3
        {
            get
            {
                return this.calibrationFrequency3;
            }
            set
            {
                if (this.calibrationFrequency3 != null)
                {
                    this.calibrationFrequency3.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency3 = value;
                if (this.calibrationFrequency3 != null)
                {
                    this.calibrationFrequency3.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        public CalFreqData CalibrationFrequency4
        {
            get
            {
                return this.calibrationFrequency4;
            }
            set
            {
                if (this.calibrationFrequency4 != null)
                {
                    this.calibrationFrequency4.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency4 = value;
                if (this.calibrationFrequency4 != null)
                {
                    this.calibrationFrequency4.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        public CalFreqData CalibrationFrequency5
        {
            get
            {
                return this.calibrationFrequency5;
            }
            set
            {
                if (this.calibrationFrequency5 != null)
                {
                    this.calibrationFrequency5.PropertyChanged -= this.OnCalibrationFrequencyChanged;
                }
                this.calibrationFrequency5 = value;
                if (this.calibrationFrequency5 != null)
                {
                    this.calibrationFrequency5.PropertyChanged += this.OnCalibrationFrequencyChanged;
                }
            }
        }

        /// <summary>
        /// Type name only, used as the collapsed label in a property grid, as in the outer class.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// Same pattern as the outer class: one event per name and nothing without subscribers;
        /// here the caller is OnCalibrationFrequencyChanged.
        /// </summary>
        protected virtual void RaisePropertyChanged(params string[] propertyNames)
        {
            if (this.PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
