/*
 * Holds the editable settings for the generic test cell, stored under a fixed XML file name that
 * also serves as its Name. Both text properties raise change notifications only when the new value
 * differs by ordinal comparison. Their attributes receive the names of ControlLabels entries
 * rather than display text.
 */
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;
using System;
using static SpectanoAnalyzerSuite.TestCells.Common.TestCellSettingTextualParameterAttribute;

namespace SpectanoAnalyzerSuite.TestCells.Others.Cells
{
    public class OtherTestCellSettings : TestCellSettingsBase
    {
        public static string FileName { get; } = "OtherTestCellSettings.xml";

        override public Guid Id { get; } = CommonDefinitions.OtherTestSettingsId;
        override public string Name => FileName;

        override public SampleThicknessType SampleThicknessType { get; } = SampleThicknessType.Others;

        [TestCellSettingTextualParameterAttribute(nameof(ControlLabels.ElectrodeMaterial), nameof(ControlLabels.ElectrodeMaterialShort), 100)]
        public string ElectrodeMaterial
        {
            get => electrodeMaterial;
            set
            {
                // Ordinal comparison means a case-only change, such as "Cu" to "cu", still raises
                // the notification, while assigning the same value again raises nothing.
                if (string.Equals(electrodeMaterial, value, StringComparison.Ordinal))
                {
                    return;
                }

                electrodeMaterial = value;
                OnPropertyChanged(nameof(ElectrodeMaterial));
            }
        }
        private string electrodeMaterial;

        /// <summary>
        /// Starts with the localized information text, so a new settings object shows that note
        /// until it is replaced.
        /// </summary>
        string note = ControlLabels.TestCellTypeOthersInformation;

        [TestCellSettingBottomInformationAttribute(nameof(ControlLabels.Note), nameof(ControlLabels.NoteShort), 200, "c0", null, null, null)]
        public string Note
        {
            get => note;
            set
            {
                if (string.Equals(note, value, StringComparison.Ordinal))
                {
                    return;
                }

                note = value;
                OnPropertyChanged(nameof(Note));
            }
        }
    }
}
