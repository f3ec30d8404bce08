/*
 * Holds general test details that are saved to a fixed XML file: the creation date, the tester's
 * name, an optional waiting time between measurements and a free comment. Name always returns the
 * static FileName, so this content cannot be renamed.
 */
using System;
using System.Collections.Generic;
using SolbeLor.Tools.FileManagement.FileContent;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class GeneralTestSettings : FileContentBase
    {
        #region Overrides of FileContentBase

        public override string Name
        {
            get
            {
                return FileName;
            }
        }

        #endregion

        public static string FileName { get; } = "GeneralTestSettings.xml";

        private DateTime _dateCreated;
        public DateTime DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                // Each setter raises a notification only on a real change. DateTime values are
                // compared by value, and Nullable.Equals treats two nulls as equal, so setting
                // null again does nothing.
                if (EqualityComparer<DateTime>.Default.Equals(_dateCreated, value))
                    return;

                _dateCreated = value;
                OnPropertyChanged("DateCreated");
            }
        }

        private string _testerName;
        public string TesterName
        {
            get
            {
                return _testerName;
            }
            set
            {
                // With the ordinal comparison, a change of letter case alone counts as a change
                // and raises the notification.
                if (string.Equals(_testerName, value, StringComparison.Ordinal))
                    return;

                _testerName = value;
                OnPropertyChanged("TesterName");
            }
        }

        private double? _waitingTimeBetweenMeasurements;
        public double? WaitingTimeBetweenMeasurements
        {
            get
            {
                return _waitingTimeBetweenMeasurements;
            }
            set
            {
                if (Nullable.Equals(_waitingTimeBetweenMeasurements, value))
                    return;

                _waitingTimeBetweenMeasurements = value;
                OnPropertyChanged("WaitingTimeBetweenMeasurements");
            }
        }
        private string _comment;
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                if (string.Equals(_comment, value, StringComparison.Ordinal))
                    return;

                _comment = value;
                OnPropertyChanged("Comment");
            }
        }
    }
}
