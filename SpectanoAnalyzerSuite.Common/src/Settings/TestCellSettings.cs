using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    /// <summary>
    /// This class stores all selected test cell settings.
    /// </summary>
    public class TestCellSettings : FileContentBase
    {
        /// <summary>
        /// The identifier of the selected test cell settings.
        /// </summary>
        private Guid selectedTestCellSettingsId = CommonDefinitions.Dsh100WithGuardSettingsId;

        /// <summary>
        /// The selected test cell settings.
        /// </summary>
        private ObservableDictionary<Guid, Guid> selectedTestCellSettings = new ObservableDictionary<Guid, Guid>
        {
            { CommonDefinitions.Dsh100ElectrodesPluginId, CommonDefinitions.Dsh100WithGuardSettingsId }
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCellSettings" /> class.
        /// </summary>
        public TestCellSettings()
        {
        }

        /// <summary>
        /// Gets the name of the file: &quot;TestCellSettings.xml&quot;.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public static string FileName { get; } = "TestCellSettings.xml";

        /// <summary>
        /// Gets the display category for the test cell setting UI to show the &quot;Vacuum capacitance&quot; field.
        /// </summary>
        /// <value>
        /// The display category &quot;Vacuum capacitance&quot;.
        /// </value>
        [XmlIgnore]
        public static DisplayCategories DisplayCategoryVacuumCapacitance { get; } = DisplayCategories.VacuumCapacitance;

        /// <summary>
        /// Gets the display category for the test cell setting UI to show the &quot;Sample thickness&quot; field.
        /// </summary>
        /// <value>
        /// The display category &quot;Sample thickness&quot;.
        /// </value>
        [XmlIgnore]
        public static DisplayCategories DisplayCategorySampleThickness { get; } = DisplayCategories.SampleThickness;

        /// <summary>
        /// Gets the display category for the test cell setting UI to show the &quot;&lt;Test Cell&gt; Settings&quot; tab.
        /// </summary>
        /// <value>
        /// The display category &quot;&lt;Test Cell&gt; Settings&quot;.
        /// </value>
        [XmlIgnore]
        public static DisplayCategories DisplayCategoryTestCellSettings { get; } = DisplayCategories.TestCellSettings;

        /// <summary>
        /// Gets the display category for the test cell setting UI to show the test cell image.
        /// </summary>
        /// <value>
        /// The display category for the test cell image.
        /// </value>
        [XmlIgnore]
        public static DisplayCategories DisplayCategoryImages { get; } = DisplayCategories.Images;

        /// <summary>
        /// Gets the name of the file: &quot;TestCellSettings.xml&quot;.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public override string Name => FileName;

        /// <summary>
        /// Gets or sets the identifier of the selected test cell settings.
        /// </summary>
        /// <value>
        /// The identifier of the selected test cell settings.
        /// </value>
        public Guid SelectedTestCellSettingsId
        {
            get
            {
                return this.selectedTestCellSettingsId;
            }
            set
            {
                // Assigning the same identifier raises no change notification, so the file is not
                // marked as changed.
                if (EqualityComparer<Guid>.Default.Equals(this.selectedTestCellSettingsId, value))
                {
                    return;
                }
                this.selectedTestCellSettingsId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected test cell settings.
        /// </summary>
        /// <value>
        /// The selected test cell settings.
        /// </value>
        public ObservableDictionary<Guid, Guid> SelectedTestCellSettings
        {
            get
            {
                return this.selectedTestCellSettings;
            }
            set
            {
                // Equals compares references here, so assigning an equal but different dictionary
                // still raises a change.
                if (Equals(this.selectedTestCellSettings, value))
                {
                    return;
                }
                this.selectedTestCellSettings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called when a change in a property of the file is detected. (Implementation of <see cref="FileContentBase.OnPropertyChanged" />)
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
