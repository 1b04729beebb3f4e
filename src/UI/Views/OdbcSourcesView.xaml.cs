/*
 * Code-behind of the data source picker. It loads its XAML and forwards cell mouse-downs to the
 * view model.
 */
using PriraTor.Connectors.Odbc.UI.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace PriraTor.Connectors.Odbc.UI.Views
{
    public partial class OdbcSourcesView : Window
    {
        public OdbcSourcesView()
        {
            InitializeComponent();
        }

        // Hands the click's mouse event arguments to the view model's DataGridCellClick command.
        private void OnCellMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The DataContext must be an OdbcSourcesViewModel whose DataGridCellClick is set. The
            // click is dropped when CanExecute refuses the event.
            var command = ((OdbcSourcesViewModel)DataContext).DataGridCellClick;
            if (command.CanExecute(e))
            {
                command.Execute(e);
            }
        }
    }
}
