/*
 * Holds thickness readings taken at positions A to E of a disk sample. From them it derives the
 * average sample thickness, the count of readings, a uniformity percentage for each position, and
 * the status texts a view binds to. PositionA to PositionE read and write slots 0 to 4 of the
 * shared Positions collection, and a changed write raises CollectionChanged. The handler that
 * Initialize attaches to that event runs UpdatePositionsCollection. That method first sets
 * SampleThickness and SampleThicknessCount, then CalculateUniformity and CheckForEmptyField read
 * the new average to fill the uniformity list and the information and warning texts. Initialize
 * must run before any position is read or set, because the position accessors index into the
 * collection it creates.
 */
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using static System.Environment;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Xml.Serialization;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

namespace SpectanoAnalyzerSuite.Common.SampleThickness {
    /// <summary>
    /// Overrides SampleThickness, SampleThicknessCount and Clone from SampleThicknessBase, and both
    /// Initialize overloads.
    /// </summary>
    public class DiskSampleThickness : SampleThicknessBase {
        #region Static Fields

        /// <summary>
        /// Passed as the minimum and maximum arguments of the numerical parameter attributes on
        /// each position and on SampleThickness.
        /// </summary>
        private const double MinimumThickness = 0.000000000000001;
        private const double MaximumThickness = 1000;

        #endregion Static Fields
        #region Fields

        private double? sampleThickness;
        private double? sampleThicknessCount;
        private double? maximumUniformity;
        private DrawingImage toolTipPositions;
        private ObservableCollection<double?> positionValues;
        /// <summary>
        /// Created at declaration so Clone and CalculateUniformity can clear and refill it without
        /// a null check; it holds one entry per position, in the same order.
        /// </summary>
        private ObservableCollection<double?> uniformity = new ObservableCollection<double?>();
        private double? maximalUniformity;
        private string maximalUniformityInformationText;
        private bool hasMaximalUniformityInformationText;
        private string positionsAverageText;
        private bool hasPositionsAverageInformationText;
        private bool hasPositionsAverageWarningText;
        #endregion Fields

        #region Properties

        /// <summary>
        /// This method gets or sets the Position A.
        /// </summary>
        [TestCellSettingNumericalParameter("PositionA", null, MinimumThickness, MaximumThickness, 1, false, "m", DisplayCategories.SampleThickness)]
        [Description("ToolTipPositions")]
        [XmlIgnore()]
        public double? PositionA {
            // Slot 0 of Positions; this throws until Initialize has created the collection.
            get => Positions[0];
            set {
                // An unchanged value returns here, so no CollectionChanged event fires and no
                // recalculation runs.
                if (PositionA == value) return;
                // Replacing an item raises CollectionChanged, which runs UpdatePositionsCollection
                // through the handler attached in Initialize before the notifications below are
                // sent.
                Positions[0] = value;

                // All five position properties share one collection, so every position binding and
                // the collection binding are notified, not only PositionA.
                OnPropertyChanged("Positions");
                OnPropertyChanged("PositionB");
                OnPropertyChanged("PositionC");
                OnPropertyChanged("PositionD");
                OnPropertyChanged("PositionE");
                OnPropertyChanged("PositionA");
            }
        }

        /// <summary>
        /// This method gets or sets the Position B.
        /// </summary>
        [TestCellSettingNumericalParameter("PositionB", null, MinimumThickness, MaximumThickness, 2, false, "m", DisplayCategories.SampleThickness)]
        [Description("ToolTipPositions")]
        [XmlIgnore()]
        public double? PositionB {
            get => Positions[1];
            set {
                if (PositionB == value) return;
                // Same pattern as PositionA, writing slot 1; C, D and E use slots 2, 3 and 4.
                Positions[1] = value;

                OnPropertyChanged("Positions");
                OnPropertyChanged("PositionA");
                OnPropertyChanged("PositionC");
                OnPropertyChanged("PositionD");
                OnPropertyChanged("PositionE");
                OnPropertyChanged("PositionB");
            }
        }

        /// <summary>
        /// This method gets or sets the Position C.
        /// </summary>
        [TestCellSettingNumericalParameter("PositionC", null, MinimumThickness, MaximumThickness, 3, false, "m", DisplayCategories.SampleThickness)]
        [Description("ToolTipPositions")]
        [XmlIgnore()]
        public double? PositionC {
            get => Positions[2];
            set {
                if (PositionC == value) return;
                Positions[2] = value;

                OnPropertyChanged("Positions");
                OnPropertyChanged("PositionA");
                OnPropertyChanged("PositionB");
                OnPropertyChanged("PositionD");
                OnPropertyChanged("PositionE");
                OnPropertyChanged("PositionC");
            }
        }

        /// <summary>
        /// This method gets or sets the Position D.
        /// </summary>
        [TestCellSettingNumericalParameter("PositionD", null, MinimumThickness, MaximumThickness, 4, false, "m", DisplayCategories.SampleThickness)]
        [Description("ToolTipPositions")]
        [XmlIgnore()]
        public double? PositionD {
            get => Positions[3];
            set {
                if (PositionD == value) return;
                Positions[3] = value;

                OnPropertyChanged("Positions");
                OnPropertyChanged("PositionA");
                OnPropertyChanged("PositionB");
                OnPropertyChanged("PositionC");
                OnPropertyChanged("PositionE");
                OnPropertyChanged("PositionD");
            }
        }

        /// <summary>
        /// This method gets or sets the Position E.
        /// </summary>
        [TestCellSettingNumericalParameter("PositionE", null, MinimumThickness, MaximumThickness, 5, false, "m", DisplayCategories.SampleThickness)]
        [Description("ToolTipPositions")]
        [XmlIgnore()]
        public double? PositionE {
            get => Positions[4];
            set {
                if (PositionE == value) return;
                Positions[4] = value;

                OnPropertyChanged("Positions");
                OnPropertyChanged("PositionA");
                OnPropertyChanged("PositionB");
                OnPropertyChanged("PositionC");
                OnPropertyChanged("PositionD");
                OnPropertyChanged("PositionE");
            }
        }

        /// <summary>
        /// This method gets or sets the sample thickness.
        /// </summary>
        [Description("PositionsAverageText", "HasPositionsAverageInformationText", "PositionsAverageText",
            "HasPositionsAverageWarningText")]
        [TestCellSettingNumericalParameter("SampleThickness", "SampleThicknessShort", MinimumThickness, MaximumThickness, 6, true, "m", DisplayCategories.SampleThickness)]
        [XmlIgnore()]
        public override double? SampleThickness {
            // Written by UpdatePositionsCollection as the mean of the positions that hold a value;
            // null when every position is empty.
            get => sampleThickness;
            set {
                if (sampleThickness == value) return;
                sampleThickness = value;

                OnPropertyChanged("SampleThickness");
            }
        }

        /// <summary>
        /// This property gets or sets the sample thickness count.
        /// </summary>
        /// <value>
        /// The sample thickness count.
        /// </value>
        public override double? SampleThicknessCount {
            // Number of positions holding a value, set by UpdatePositionsCollection; readings in
            // A, B and D give 3.
            get => sampleThicknessCount;
            set {
                if (sampleThicknessCount == value) return;
                sampleThicknessCount = value;

                OnPropertyChanged("SampleThicknessCount");
            }
        }

        [XmlIgnore()]
        [Description("MaximalUniformityInformationText", "HasMaximalUniformityInformationText")]
        public double? MaximumUniformity {
            get => maximumUniformity;
            set {
                if (maximumUniformity == value) return;
                maximumUniformity = value;

                OnPropertyChanged("MaximumUniformity");
            }
        }

        [XmlIgnore()]
        public DrawingImage ToolTipPositions {
            get => toolTipPositions;
            protected set {
                if (Equals(toolTipPositions, value)) return;
                toolTipPositions = value;

                OnPropertyChanged("ToolTipPositions");
            }
        }

        /// <summary>
        /// This method gets or sets the Positions.
        /// </summary>
        [CustomValidation(typeof(DiskSampleThickness), "ValidatePositions")]
        public ObservableCollection<double?> Positions {
            // Assigning a new collection notifies every position property, because their getters
            // index into whichever collection is current; the CollectionChanged handler from
            // Initialize stays on the collection it was attached to.
            get => positionValues;
            set {
                if (Equals(positionValues, value)) return;
                positionValues = value;

                OnPropertyChanged("PositionA");
                OnPropertyChanged("PositionB");
                OnPropertyChanged("PositionC");
                OnPropertyChanged("PositionD");
                OnPropertyChanged("PositionE");
                OnPropertyChanged("Positions");
            }
        }

        [XmlIgnore()]
        public ObservableCollection<double?> Uniformity {
            get => uniformity;
            protected set {
                if (Equals(uniformity, value)) return;
                uniformity = value;

                OnPropertyChanged("Uniformity");
            }
        }

        
        /// <summary>
        /// This method gets or sets the maximal uniformity.
        /// </summary>
        [TestCellSettingNumericalParameter("MaximalUniformity", null, 0, 1000, 7, true, "%", DisplayCategories.SampleThickness, "F2", false)]
        [XmlIgnore()]
        [Description("MaximalUniformityInformationText", "HasMaximalUniformityInformationText")]
        public double? MaximalUniformity {
            // Set by CalculateUniformity to whichever of the largest and smallest uniformity
            // entries lies farther from 100; null when no position has a value.
            get => maximalUniformity;
            protected set {
                if (maximalUniformity == value) return;
                maximalUniformity = value;

                OnPropertyChanged("MaximalUniformity");
            }
        }


        [XmlIgnore()]
        public string MaximalUniformityInformationText {
            get => maximalUniformityInformationText;
            protected set {
                if (string.Equals(maximalUniformityInformationText, value)) return;
                maximalUniformityInformationText = value;

                OnPropertyChanged("MaximalUniformityInformationText");
            }
        }


        [XmlIgnore()]
        public bool HasMaximalUniformityInformationText {
            // Set together with MaximalUniformityInformationText in CalculateUniformity: true with
            // a message, false with an empty string.
            get => hasMaximalUniformityInformationText;
            protected set {
                if (hasMaximalUniformityInformationText == value) return;
                hasMaximalUniformityInformationText = value;

                OnPropertyChanged("HasMaximalUniformityInformationText");
            }
        }


        [XmlIgnore()]
        public string PositionsAverageText {
            get => positionsAverageText;
            protected set {
                if (string.Equals(positionsAverageText, value)) return;
                positionsAverageText = value;

                OnPropertyChanged("PositionsAverageText");
            }
        }


        /// <summary>
        /// CheckForEmptyField sets this and HasPositionsAverageWarningText as a pair, so at most
        /// one of them is true after it runs.
        /// </summary>
        [XmlIgnore()]
        public bool HasPositionsAverageInformationText {
            get => hasPositionsAverageInformationText;
            protected set {
                if (hasPositionsAverageInformationText == value) return;
                hasPositionsAverageInformationText = value;

                OnPropertyChanged("HasPositionsAverageInformationText");
            }
        }


        [XmlIgnore()]
        public bool HasPositionsAverageWarningText {
            get => hasPositionsAverageWarningText;
            protected set {
                if (hasPositionsAverageWarningText == value) return;
                hasPositionsAverageWarningText = value;

                OnPropertyChanged("HasPositionsAverageWarningText");
            }
        }


        /// <summary>
        /// Combines two ControlLabels resources into a heading of the form "label (short label):".
        /// </summary>
        [XmlIgnore()]
        public string PositionsHeaderText => $"{ControlLabels.SampleThickness} ({ControlLabels.SampleThicknessShort}):";

        #endregion Properties
        #region Methods



        /// <summary>
        /// This method validates the positions.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="context">The context.</param>
        public static ValidationResult ValidatePositions(ObservableCollection<double?> newValue, ValidationContext context) {
            // Always returns Success; the all-empty case is reported instead through AddError on
            // PositionA, so the message appears on the first position field. Objects of other
            // types pass with no check.
            if (context.ObjectInstance is DiskSampleThickness diskSampleThickness) {
                // A null collection returns without touching errors, so an existing PositionA
                // error stays in place.
                if (diskSampleThickness.Positions == null) return ValidationResult.Success;

                // For a nullable double, Equals(null) is true when the slot has no value, so the
                // error is added only when no reading is entered; a value in any slot removes it.
                if (diskSampleThickness.Positions.ToList().TrueForAll(p => { return p.Equals(null); }))
                    diskSampleThickness.AddError("PositionA", ErrorMessages.FieldIsMandatory, false);
                else
                    diskSampleThickness.RemoveError("PositionA");
            }


            return ValidationResult.Success;
        }

        /// <summary>
        /// This method clones the disk sample thickness.
        /// </summary>
        /// <returns>returns the clone.</returns>
        public override SampleThicknessBase Clone() {
            // Positions are copied one by one through the PositionA to PositionE setters, which
            // index into the clone's Positions collection.
            DiskSampleThickness clone = new DiskSampleThickness {
                SampleThickness = SampleThickness,
                PositionA = PositionA,
                PositionB = PositionB,
                PositionC = PositionC,
                PositionD = PositionD,
                PositionE = PositionE
            };
            // Cleared before copying so the clone ends with exactly this instance's entries,
            // whatever the clone held before.
            clone.Uniformity.Clear();
            Uniformity.ToList().ForEach(u => {
                clone.Uniformity.Add(u);
            
            });
            // Keeps the clone linked to the same settings identifier as the source.
            clone.RelatedTestCellSettingsId = RelatedTestCellSettingsId;
            return clone;
        }

        public override void Initialize(TestCellsManager testCellsManager) {
            base.Initialize(testCellsManager);

            // Each link is null-conditional, so a missing app, window manager or window yields a
            // null image rather than an exception. TryFindResource also returns null for an
            // unknown key, while a resource of another type makes the cast throw.
            ToolTipPositions =
                (DrawingImage)TestCellsManager.GlobalDataManager.SpectanoApp?.MainWindowManager?.MainWindow?
                    .TryFindResource("TestCell.DiskElectrodes.Positions");
        }

        protected override void Initialize() {
            base.Initialize();

            // Five empty slots, one per position A to E; the position accessors rely on exactly
            // this layout.
            Positions = new ObservableCollection<double?> {
                null, 
                null, 
                null, 
                null, 
                null
            };
            // Every change to this collection reruns the whole calculation.
            Positions.CollectionChanged += (s, e) => { UpdatePositionsCollection(); };
            // Runs once with all slots empty so the status texts are set before any input: the
            // average is null, which selects the warning branch of CheckForEmptyField.
            UpdatePositionsCollection();



        }

        private void UpdatePositionsCollection() {
            // Calculate new sample thickness and related count
            SampleThickness = Positions.Average();
            SampleThicknessCount = Positions.Count(p => p.HasValue);

            // Update uniformity
            Type resourceLocation = typeof(ControlLabels);

            CalculateUniformity(resourceLocation);
            CheckForEmptyField(resourceLocation);

        }

        private double? CalculateMaximalUniformity()
        {
            // Max and Min over double? ignore nulls and return null when every entry is null; the
            // comparison below is then false and min, also null, is returned.
            double? max = Uniformity.Max();
            double? min = Uniformity.Min();

            // Picks the extreme farther from 100, preferring max on a tie; with entries 110, 100,
            // 90, 100 both extremes are 10 away, so 110 is returned.
            return (100 - max?.Abs())?.Abs() >=
                   (100 - min?.Abs())?.Abs()
                ? max
                : min;
        }

        private void CalculateUniformity(Type resourceLocation) {
            // Keeps at most five entries by removing from the front, so the five position labels
            // below are enough.
            while (Positions.Count > 5)
                Positions.RemoveAt(0);

            Uniformity.Clear();
            // Each entry is the position as a percentage of the average: 100 / 1.0 * 1.1 = 110. A
            // null position or a null average gives a null entry.
            Positions.ToList().ForEach(p => { Uniformity.Add(100 / SampleThickness * p); });

            // Calculate maximum
            MaximalUniformity = CalculateMaximalUniformity();

            // Distance of the chosen extreme from 100 percentage points; 110 gives 10. With no
            // value it is 0, which selects the else branch.
            double deviation = MaximalUniformity.HasValue
                ? Math.Abs(100 - Math.Abs(MaximalUniformity.Value))
                : 0;

            // A deviation above 1 point produces an information text that lists each position
            // outside that band.
            if (MaximalUniformity.HasValue && deviation > 1) {
                List<string> messages = new List<string> {
                    ResourceHelper.GetResourceLookup(resourceLocation, "UniformityExceedsRangeInformation")
                };
                // Labels are dequeued one per uniformity entry in order, so entry i gets the label
                // of position i; five labels cover the at most five entries left by the trim
                // above.
                Queue<string> positions = new Queue<string>();
                positions.Enqueue(ResourceHelper.GetResourceLookup(resourceLocation, "PositionA"));
                positions.Enqueue(ResourceHelper.GetResourceLookup(resourceLocation, "PositionB"));
                positions.Enqueue(ResourceHelper.GetResourceLookup(resourceLocation, "PositionC"));
                positions.Enqueue(ResourceHelper.GetResourceLookup(resourceLocation, "PositionD"));
                positions.Enqueue(ResourceHelper.GetResourceLookup(resourceLocation, "PositionE"));

                Uniformity.ToList().ForEach(u => {
                    string position = positions.Dequeue();
                    // The ?? applies to the whole subtraction, so a null entry yields 0 and is
                    // skipped; the u != null test below also excludes it.
                    double positionDeviation = Math.Abs(100 - u?.Abs() ?? 0);

                    // With entries 110, 100, null, 90, 100 this adds lines for the B label (110.00
                    // %) and the D label (90.00 %).
                    if (positionDeviation > 1 && u != null) messages.Add($"- {position}: {u.Value:F2} %");
                });
                HasMaximalUniformityInformationText = true;
                // Aggregate without a seed needs a non-empty list, which the header entry
                // provides; lines are joined with Environment.NewLine.
                MaximalUniformityInformationText = messages.Aggregate((c, n) => c + NewLine + n);
            } else
            {
                HasMaximalUniformityInformationText = false;
                MaximalUniformityInformationText = string.Empty;
            }
        }

        private void CheckForEmptyField(Type resourceLocation) {

            // Warning case: no reading entered or no average; the information flag is set to the
            // opposite of the warning flag.
            if (Positions.All(p => p.Equals(null)) || SampleThickness == null) {
                HasPositionsAverageWarningText = true;
                HasPositionsAverageInformationText = !HasPositionsAverageWarningText;
                PositionsAverageText = ResourceHelper.GetResourceLookup(resourceLocation, "PositionsAverageWarning");
            } else if (SampleThickness < 0.0005)
            {
                // Reached only when an average exists and is below 0.0005, in the m unit of the
                // parameters; the information text is shown instead of the warning.
                HasPositionsAverageInformationText = true;
                HasPositionsAverageWarningText = !HasPositionsAverageInformationText;
                PositionsAverageText = ResourceHelper.GetResourceLookup(resourceLocation,
                    "PositionsAverageInformation");
            } else
            {
                // An average of 0.0005 or more turns both flags off and clears the text.
                HasPositionsAverageWarningText = false;
                HasPositionsAverageInformationText = false;
                PositionsAverageText = string.Empty;
            }
        }

        #endregion Methods

    }


}
