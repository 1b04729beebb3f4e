/*
 * State for the data source picker: the listed sources, the chosen name, a busy flag and five
 * commands. Only IsBusy and SelectedDataSourceName notify. The commands raise no notification, so
 * they must be set before the view binds.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PriraTor.Connectors.Odbc.UI.ViewModels
{
    public class OdbcSourcesViewModel : ViewModelBase
    {
        bool _is_busy;
        string _selected_data_source_name;

        public ObservableCollection<OdbcSourceViewModel> DataSources { get; } = new ObservableCollection<OdbcSourceViewModel>();

        public bool IsBusy { get => _is_busy; set => SetProperty(ref _is_busy, value); }
        public string SelectedDataSourceName { get => _selected_data_source_name; set => SetProperty(ref _selected_data_source_name, value); }
        public ICommand ShowOdbcAdmin { get; set; }
        public ICommand RefreshList { get; set; }
        public ICommand DataGridCellClick { get; set; }
        public ICommand SelectCurrentItem { get; set; }
        public ICommand Cancel { get; set; }
    }
}
