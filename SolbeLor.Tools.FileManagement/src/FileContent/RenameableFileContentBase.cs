using System.ComponentModel;
using System.Xml.Serialization;

namespace SolbeLor.Tools.FileManagement.FileContent
{
    /// <summary>
    /// A part whose name can be set, so that one content class can be stored under several names
    /// (e.g. "ChartSettings.xml" and "ReferenceChartSettings.xml"). The name is written with the part.
    /// </summary>
    public abstract class RenameableFileContentBase : RenameableFileContentCore
    {
        /// <summary>The name of the part in its container.</summary>
        public new abstract string Name { get; set; }

        protected sealed override string CurrentName => Name;
    }

    /// <summary>
    /// Joins the settable <see cref="RenameableFileContentBase.Name"/> to the read-only
    /// <see cref="FileContentBase.Name"/>, which an override can't give a setter.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class RenameableFileContentCore : FileContentBase
    {
        [XmlIgnore]
        public sealed override string Name => CurrentName;

        protected abstract string CurrentName { get; }
    }
}
