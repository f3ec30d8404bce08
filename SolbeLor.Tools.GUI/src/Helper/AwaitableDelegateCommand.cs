using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SolbeLor.Tools.GUI.Helper
{
    /// <summary>
    ///     A command that runs an asynchronous action, which callers can also await through <see cref="ExecuteAsync"/>.
    /// </summary>
    public class AwaitableDelegateCommand : ICommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public AwaitableDelegateCommand(Func<Task> execute) : this(execute, null)
        {
        }

        public AwaitableDelegateCommand(Func<Task> execute, Func<bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        ///     Runs the action; the task completes when it has finished.
        /// </summary>
        public Task ExecuteAsync(object parameter)
        {
            return this.execute();
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return (this.canExecute == null || this.canExecute());
        }

        /// <inheritdoc />
        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter).ConfigureAwait(true);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    ///     A command that runs an asynchronous action with a parameter of type <typeparamref name="T"/>.
    /// </summary>
    public class AwaitableDelegateCommand<T> : ICommand
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public AwaitableDelegateCommand(Func<T, Task> execute) : this(execute, null)
        {
        }

        public AwaitableDelegateCommand(Func<T, Task> execute, Func<T, bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        ///     Runs the action; the task completes when it has finished.
        /// </summary>
        public Task ExecuteAsync(T parameter)
        {
            return this.execute(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return (this.canExecute == null || this.canExecute(parameter));
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute(DelegateCommand<T>.Cast(parameter));
        }

        async void ICommand.Execute(object parameter)
        {
            await this.ExecuteAsync(DelegateCommand<T>.Cast(parameter)).ConfigureAwait(true);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
