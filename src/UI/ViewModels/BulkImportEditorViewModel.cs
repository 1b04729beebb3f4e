/*
 * Holds the editor dialog's state: the three statements, a busy flag, the test query's result
 * lines and the three commands the presenter assigns. Setters go through SetProperty, so bindings
 * hear only of real changes.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PriraTor.Connectors.Odbc.UI.ViewModels
{
    public class BulkImportEditorViewModel : ViewModelBase
    {
        bool _is_busy;
        string _search_query;
        string _record_file_path;
        string _record_update_statement;

        /// <summary>Each record the test query found, as its fields and values.</summary>
        public ObservableCollection<string> Records { get; } = new ObservableCollection<string>();

        public bool IsBusy { get => _is_busy; set => SetProperty(ref _is_busy, value); }
        public string SearchQuery { get => _search_query; set => SetProperty(ref _search_query, value); }
        public string RecordFilePath { get => _record_file_path; set => SetProperty(ref _record_file_path, value); }
        public string RecordUpdateStatement { get => _record_update_statement; set => SetProperty(ref _record_update_statement, value); }
        /// <summary>
        /// These command properties raise no change notification, so they must be assigned before
        /// the view binds to them.
        /// </summary>
        public ICommand TestQuery { get; set; }
        public ICommand Ok { get; set; }
        public ICommand Cancel { get; set; }
    }
}
