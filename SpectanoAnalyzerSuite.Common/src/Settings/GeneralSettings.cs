/*
 * Header data for GeneralSettings.xml: creation and save timestamps, file and software version
 * strings, and an unlock flag, each with a setter that notifies only on a real change.
 * ConvertedFromFileVersion is [XmlIgnore], so it lives only in memory and is never written to the
 * file.
 */
using System;

using SolbeLor.Tools.FileManagement.FileContent;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class GeneralSettings : FileContentBase
    {
        public static string FileName { get; } = "GeneralSettings.xml";
        /// <summary>
        /// Static, so XmlSerializer does not write it; the file stores its version as the
        /// FileVersion string instead.
        /// </summary>
        public static readonly Version CurrentFileVersion = new Version(3, 0);

        public override string Name => FileName;

        public DateTime DateCreated
        {
            get => dateCreated;
            set
            {
                // Equals(object, object) compares the two DateTime values, so setting an identical
                // timestamp raises no notification.
                if (Equals(dateCreated, value))
                {
                    return;
                }

                dateCreated = value;
                OnPropertyChanged();
            }
        }

        public DateTime DateSaved
        {
            get => dateSaved;
            set
            {
                if (Equals(dateSaved, value))
                {
                    return;
                }

                dateSaved = value;
                OnPropertyChanged();
            }
        }

        public string FileVersion
        {
            get => fileVersion;
            set
            {
                if (string.Equals(fileVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                fileVersion = value;
                OnPropertyChanged();
            }
        }

        public string SoftwareVersion
        {
            get => softwareVersion;
            set
            {
                if (string.Equals(softwareVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                softwareVersion = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string ConvertedFromFileVersion
        {
            get => convertedFromFileVersion;
            set
            {
                if (string.Equals(convertedFromFileVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                convertedFromFileVersion = value;
                OnPropertyChanged();
            }
        }

        public bool UnlockSettings
        {
            get => unlockSettings;
            set
            {
                if (unlockSettings == value)
                {
                    return;
                }

                unlockSettings = value;
                OnPropertyChanged();
            }
        }

        #region Member-Fields

        /// <summary>
        /// DateCreated defaults to the UTC time at which the object is constructed. When
        /// XmlSerializer loads a file, it runs the constructor first and then overwrites this value
        /// with the stored one if the file contains it. dateSaved starts at DateTime.MinValue.
        /// </summary>
        private DateTime dateCreated = DateTime.UtcNow, dateSaved;
        private string    fileVersion,
                          softwareVersion,
                          convertedFromFileVersion;

        private bool unlockSettings;

        #endregion Member-Fields
    }
}
