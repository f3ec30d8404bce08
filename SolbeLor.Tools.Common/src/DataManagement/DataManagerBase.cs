using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolbeLor.Tools.Common.DataManagement
{
    /// <summary>
    /// Base of the data managers a <typeparamref name="TGlobalDataManager"/> holds. A manager
    /// reaches the others through <see cref="GlobalDataManager"/>; it calls
    /// <see cref="EndInitialization"/> once its <see cref="Initialize"/> has attached everything.
    /// </summary>
    public abstract class DataManagerBase<TGlobalDataManager> : IDataManager, INotifyPropertyChanged
        where TGlobalDataManager : GlobalDataManagerBase
    {
        private bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by <see cref="EndInitialization"/>.
        /// </summary>
        public event EventHandler Initialized;

        public TGlobalDataManager GlobalDataManager { get; private set; }

        /// <summary>
        /// Whether the manager has finished its initialisation.
        /// </summary>
        public bool IsInitialized { get; private set; }

        bool IDataManager.IsInitializeCalled => GlobalDataManager != null;

        public virtual void Initialize(GlobalDataManagerBase globalDataManager)
        {
            GlobalDataManager = (TGlobalDataManager)globalDataManager;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Marks the initialisation as finished and raises <see cref="Initialized"/>.
        /// </summary>
        protected void EndInitialization()
        {
            IsInitialized = true;
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
