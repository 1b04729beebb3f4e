// Stand-in for the host's WPF presenter framework: a presenter owns a view model and a window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace PriraTor.UI.Wpf.Framework
{
    public abstract class PresenterWindowBase<TViewModel> where TViewModel : INotifyPropertyChanged
    {
        readonly List<KeyValuePair<Action, string[]>> _commands = new List<KeyValuePair<Action, string[]>>();

        public TViewModel ViewModel { get; protected set; }

        public Window View { get; private set; }

        public void AttachView(Window view)
        {
            View = view;
            View.DataContext = ViewModel;
        }

        /// <summary>
        /// Hands the command back; its CanExecute is re-evaluated when one of the named view-model
        /// properties changes.
        /// </summary>
        protected DelegateCommand<T> Register<T>(DelegateCommand<T> command, params string[] property_names)
        {
            _commands.Add(new KeyValuePair<Action, string[]>(command.RaiseCanExecuteChanged, property_names));
            return command;
        }

        protected void AttachViewModelEvents()
        {
            ViewModel.PropertyChanged += (sender, e) =>
            {
                foreach (var command in _commands.Where(c => c.Value.Contains(e.PropertyName)))
                {
                    command.Key();
                }
            };
        }
    }
}
