using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.Tools.Common.DataManagement
{
    /// <summary>
    /// Holds one data manager of each type for a document. Managers are created by
    /// <see cref="GetOrCreate{T}"/> and initialised by <see cref="InitializeManagers"/> in the order
    /// they were created; a manager created afterwards is initialised at once.
    /// </summary>
    public abstract class GlobalDataManagerBase : IDisposable
    {
        private readonly List<IDataManager> managers = new List<IDataManager>();
        private bool managersInitialized;
        private bool disposed;

        /// <summary>
        /// The manager of type <typeparamref name="T"/>; null when there is none, unless
        /// <paramref name="throwIfMissing"/> is set.
        /// </summary>
        public T Get<T>(bool throwIfMissing = false) where T : class
        {
            T manager;
            lock (managers)
                manager = managers.OfType<T>().FirstOrDefault();

            if (manager == null && throwIfMissing)
                throw new InvalidOperationException($"No data manager of type {typeof(T).Name} has been created.");
            return manager;
        }

        /// <summary>
        /// The manager of type <typeparamref name="T"/>, created when there is none yet.
        /// </summary>
        protected T GetOrCreate<T>() where T : class, new()
        {
            var existing = Get<T>();
            if (existing != null)
                return existing;

            var created = new T();
            if (!(created is IDataManager manager))
                throw new InvalidOperationException($"{typeof(T).Name} is no data manager.");

            lock (managers)
                managers.Add(manager);

            if (managersInitialized)
                manager.Initialize(this);
            return created;
        }

        /// <summary>
        /// Initialises the created managers in the order of their creation.
        /// </summary>
        public virtual void InitializeManagers()
        {
            IDataManager[] created;
            lock (managers)
                created = managers.ToArray();

            managersInitialized = true;
            foreach (var manager in created.Where(m => !m.IsInitializeCalled))
                manager.Initialize(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the managers, the last created first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;

            if (!disposing)
                return;

            IDataManager[] created;
            lock (managers)
            {
                created = managers.ToArray();
                managers.Clear();
            }

            foreach (var manager in created.Reverse())
                manager.Dispose();
        }
    }

    /// <summary>
    /// What <see cref="GlobalDataManagerBase"/> needs of its managers.
    /// </summary>
    internal interface IDataManager : IDisposable
    {
        bool IsInitializeCalled { get; }

        void Initialize(GlobalDataManagerBase globalDataManager);
    }
}
