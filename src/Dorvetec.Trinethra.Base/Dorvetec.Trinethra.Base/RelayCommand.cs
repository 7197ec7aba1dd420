/*
 * Wraps delegates as ICommand so that a view model can bind actions without writing a command
 * class of its own. The plain form ignores the command parameter, while the generic form converts
 * it to T before calling canExecute and execute. A null canExecute means the command can always
 * run. CanExecuteChanged fires only when the owner calls RaiseCanExecuteChanged after the inputs
 * of the condition change.
 */
using System;
using System.Windows.Input;

namespace Dorvetec.Trinethra.Base
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            execute(Cast(parameter));
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null gives default(T), for example 0 for int, and a value that is already a T passes
        /// through unchanged. Anything else goes to Convert.ChangeType, so "3" becomes 3 for int,
        /// and a value that can't be converted throws.
        /// </summary>
        private static T Cast(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            return (T)Convert.ChangeType(parameter, typeof(T));
        }
    }
}
