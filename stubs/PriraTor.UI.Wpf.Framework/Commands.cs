// Stand-in for the host's WPF command classes.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PriraTor.UI.Wpf.Framework
{
    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _can_execute;

        public DelegateCommand(Action<T> execute, Func<T, bool> can_execute)
        {
            _execute = execute;
            _can_execute = can_execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _can_execute((T)parameter);

        public void Execute(object parameter) => _execute((T)parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> can_execute)
            : base(_ => execute(), _ => can_execute())
        {
        }
    }

    public class AsyncDelegateCommand : DelegateCommand<object>
    {
        public AsyncDelegateCommand(Func<Task> execute, Func<bool> can_execute)
            : base(async _ => await execute(), _ => can_execute())
        {
        }
    }
}
