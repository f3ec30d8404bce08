using System;
using System.Windows.Input;

namespace SolbeLor.Tools.GUI.Helper
{
    /// <summary>
    ///     A command that runs an action; it can run when no check is given or the check allows it.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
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

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute();
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            this.execute();
        }

        /// <summary>
        ///     Makes the bound controls ask <see cref="CanExecute"/> again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    ///     A command that runs an action with a parameter of type <typeparamref name="T"/>.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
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

        public bool CanExecute(T parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            this.execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute(Cast(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            this.Execute(Cast(parameter));
        }

        /// <summary>
        ///     Makes the bound controls ask <see cref="CanExecute"/> again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        ///     A parameter of another type (or none) is passed on as the default value of <typeparamref name="T"/>.
        /// </summary>
        internal static T Cast(object parameter)
        {
            return parameter is T value ? value : default(T);
        }
    }
}
