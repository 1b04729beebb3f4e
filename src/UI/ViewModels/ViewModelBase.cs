/*
 * Base for the view models. SetProperty stores a value and raises PropertyChanged with the calling
 * property's name, which CallerMemberName supplies.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PriraTor.Connectors.Odbc.UI.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged when a property takes a new value.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string property_name = null)
        {
            // The comparison uses the type's default equality, so assigning an equal string again
            // raises nothing.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
            }
        }
    }
}
