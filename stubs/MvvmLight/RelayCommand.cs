// Stand-in for GalaSoft.MvvmLight.Command.RelayCommand (MvvmLight package, not served here):
// the constructor the installer's view models call and the ICommand members WPF buttons use.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// A command that runs an action when its condition allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }
}
