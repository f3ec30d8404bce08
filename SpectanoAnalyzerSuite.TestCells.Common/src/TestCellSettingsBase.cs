/*
 * Base for test cell settings stored as file content. Construction hooks property changes to
 * per-property validation and validates everything once. IsValidForExecution validates again on
 * every read and reports whether errors remain. OpenContainer reaches a file's "TestCells"
 * sub-container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public abstract class TestCellSettingsBase : FileContentBase, ITestCellSettings
    {
        public abstract Enumerations.SampleThicknessType SampleThicknessType { get; }

        public abstract Guid Id { get; }

        private readonly Lazy<List<PropertyInfo>> properties;

        public static IFileContainer OpenContainer(IFileContainer file)
        {
            return file.OpenContainer("TestCells");
        }

        protected TestCellSettingsBase()
        {
            properties = new Lazy<List<PropertyInfo>>(InitializeProperties);
            // Validate runs here before any derived constructor body, so derived validation must
            // cope with values that body has not yet set.
            PropertyChanged += (s, e) => { Validate(e.PropertyName); };
            Validate();
        }

        protected virtual List<PropertyInfo> InitializeProperties()
        {
            return GetType().GetProperties().ToList();
        }

        /// <summary>
        /// XmlIgnore keeps these reflection-based and computed members out of XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<PropertyInfo> Properties => properties.Value;

        [System.Xml.Serialization.XmlIgnore]
        public virtual bool IsValidForExecution
        {
            get
            {
                Validate();
                return !HasErrors;
            }
        }
    }
}
