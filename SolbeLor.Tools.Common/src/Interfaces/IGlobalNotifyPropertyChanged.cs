using System.ComponentModel;
using SolbeLor.Tools.Common.EventManagement;

namespace SolbeLor.Tools.Common.Interfaces
{
    /// <summary>
    /// Notifies property changes twice: in order of priority through
    /// <see cref="PropertyChangedWithPriority"/>, then through PropertyChanged.
    /// </summary>
    public interface IGlobalNotifyPropertyChanged : INotifyPropertyChanged
    {
        GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }
    }
}
