using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace SolbeLor.Tools.Common.DataManagement
{
    /// <summary>
    /// Keeps validation errors per property (<see cref="INotifyDataErrorInfo"/>) and whether the
    /// content has changed since it was loaded or saved.
    /// </summary>
    public class NotifyDataErrorInfoBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
        private bool hasContentChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Whether the content changed since it was loaded or saved; not part of the saved content.
        /// </summary>
        [XmlIgnore]
        public bool HasContentChanged
        {
            get => hasContentChanged;
            set
            {
                if (hasContentChanged == value)
                    return;

                hasContentChanged = value;
                OnPropertyChanged(this, nameof(HasContentChanged));
            }
        }

        public bool HasErrors
        {
            get
            {
                lock (errors)
                    return errors.Count > 0;
            }
        }

        /// <summary>
        /// The errors of <paramref name="propertyName"/>; of every property for a null or empty name.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            lock (errors)
            {
                if (string.IsNullOrEmpty(propertyName))
                    return errors.Values.SelectMany(e => e).ToList();

                return errors.TryGetValue(propertyName, out var propertyErrors) ? propertyErrors.ToList() : new List<string>();
            }
        }

        /// <summary>
        /// Adds an error to the property. With <paramref name="replaceErrors"/> the error replaces
        /// those the property had; without, it joins them (once).
        /// </summary>
        public void AddError(string propertyName, string errorMessage, bool replaceErrors = true)
        {
            lock (errors)
            {
                if (!errors.TryGetValue(propertyName, out var propertyErrors))
                    errors[propertyName] = propertyErrors = new List<string>();
                else if (replaceErrors)
                    propertyErrors.Clear();

                if (!propertyErrors.Contains(errorMessage))
                    propertyErrors.Add(errorMessage);
            }

            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Removes <paramref name="errorMessage"/> from the property's errors, or all its errors when
        /// no message is given.
        /// </summary>
        public void RemoveError(string propertyName, string errorMessage = null)
        {
            lock (errors)
            {
                if (!errors.TryGetValue(propertyName, out var propertyErrors))
                    return;

                if (errorMessage == null)
                    propertyErrors.Clear();
                else if (!propertyErrors.Remove(errorMessage))
                    return;

                if (propertyErrors.Count == 0)
                    errors.Remove(propertyName);
            }

            OnErrorsChanged(propertyName);
        }

        /// <summary>
        /// Raises PropertyChanged for <paramref name="propertyName"/> with <paramref name="sender"/>
        /// as sender.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, string propertyName)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(this, nameof(HasErrors));
        }
    }
}
