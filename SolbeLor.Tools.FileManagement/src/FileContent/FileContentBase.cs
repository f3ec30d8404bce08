using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SolbeLor.Tools.FileManagement.FileContent
{
    /// <summary>
    /// A part of a file container, written and read with the XmlSerializer. A property change marks
    /// the part as changed; properties carrying validation attributes are validated into the error
    /// list of <see cref="NotifyDataErrorInfoBase"/>.
    /// </summary>
    public abstract class FileContentBase : NotifyDataErrorInfoBase, IFileContent
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> ValidatedProperties =
            new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Calls <see cref="Initialize"/>; a part read from a file gets its stored values after that.
        /// </summary>
        protected FileContentBase()
        {
            PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority));
            Initialize();
        }

        /// <summary>The name of the part in its container.</summary>
        [XmlIgnore]
        public abstract string Name { get; }

        /// <summary>Raised before PropertyChanged, with its handlers in order of priority.</summary>
        [XmlIgnore]
        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }

        /// <summary>Sets the defaults of a new part; called by the constructor.</summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>Validates every property that carries validation attributes.</summary>
        public virtual void Validate()
        {
            foreach (var propertyName in GetValidatedProperties().Keys)
            {
                Validate(propertyName);
            }
        }

        /// <summary>
        /// Validates one property against its validation attributes; its errors are replaced by
        /// the result. A property without such attributes is left alone.
        /// </summary>
        public virtual void Validate(string propertyName)
        {
            if (propertyName == null || !GetValidatedProperties().TryGetValue(propertyName, out var property))
            {
                return;
            }

            RemoveError(propertyName);
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);
            foreach (var result in results)
            {
                AddError(propertyName, result.ErrorMessage, false);
            }
        }

        /// <summary>
        /// Marks the part as changed and raises the change of <paramref name="propertyName"/>.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName != nameof(HasContentChanged) && propertyName != nameof(HasErrors))
            {
                HasContentChanged = true;
            }

            OnPropertyChanged(this, propertyName);
        }

        /// <summary>
        /// Raises <see cref="PropertyChangedWithPriority"/>, then PropertyChanged, with
        /// <paramref name="sender"/> as sender (e.g. a nested part whose change is passed on).
        /// </summary>
        protected override void OnPropertyChanged(object sender, string propertyName)
        {
            PropertyChangedWithPriority.Raise(sender, propertyName);
            base.OnPropertyChanged(sender, propertyName);
        }

        private Dictionary<string, PropertyInfo> GetValidatedProperties()
        {
            return ValidatedProperties.GetOrAdd(GetType(), type => type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(ValidationAttribute), true))
                .GroupBy(p => p.Name)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => Depth(p.DeclaringType)).Last()));
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }

            return depth;
        }
    }
}
