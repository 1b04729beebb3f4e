/*
 * Backs the bulk import editor dialog. It copies the three statements from a BulkImportSettings
 * into a new view model, and on request runs the search query on the given connection to list the
 * records it finds. On OK it writes the edited statements back into that same settings object and
 * closes the dialog with true. Cancel closes it with false and leaves the settings unchanged.
 * CommandTimeout is read from the settings but is not edited here.
 */
using PriraTor.UI.Wpf.Framework;
using PriraTor.Connectors.Odbc.Client.Actions;
using PriraTor.Connectors.Odbc.UI.ViewModels;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Data.Odbc;
using System.Linq;

namespace PriraTor.Connectors.Odbc.UI.Presenters
{
    /// <summary>
    /// Dialog that edits the three bulk import statements and can test the search query on a
    /// borrowed connection; OK writes the statements back into the settings.
    /// </summary>
    internal class BulkImportEditorPresenter : PresenterWindowBase<BulkImportEditorViewModel>
    {
        readonly IContext _context;
        readonly OdbcConnection _connection;
        /// <summary>
        /// This is the caller's object, and Ok changes it in place.
        /// </summary>
        readonly BulkImportSettings _settings;

        public BulkImportEditorPresenter(IContext context, OdbcConnection connection, BulkImportSettings settings)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            ViewModel = new BulkImportEditorViewModel
            {
                SearchQuery = settings.SearchQuery,
                RecordFilePath = settings.RecordFilePath,
                RecordUpdateStatement = settings.RecordUpdateStatement
            };

            // Each of the three commands can run only while no test query is in progress.
            ViewModel.TestQuery = Register(new DelegateCommand(TestQuery, () => !ViewModel.IsBusy));
            ViewModel.Ok = Register(new DelegateCommand(Ok, () => !ViewModel.IsBusy));
            ViewModel.Cancel = Register(new DelegateCommand(Cancel, () => !ViewModel.IsBusy));

            this.AttachViewModelEvents();
        }

        private void TestQuery()
        {
            // IsBusy is cleared in finally, so a failing query does not leave the dialog marked
            // busy.
            ViewModel.IsBusy = true;
            try
            {
                // FindRecords returns its list only after the whole query succeeds. A failure
                // therefore leaves this list empty rather than partly filled.
                ViewModel.Records.Clear();
                // Placeholders are replaced as ImportDocuments replaces them.
                string search_query = _context.ReplacePlaceholders(ViewModel.SearchQuery);
                // The query runs synchronously, using the timeout held in the settings.
                foreach (var record in BulkImporter.FindRecords(_context, _connection, search_query, _settings.CommandTimeout))
                {
                    // Each record becomes one line in the dictionary's enumeration order. For
                    // example, id 1 and path a.txt show as "id = 1, path = a.txt".
                    ViewModel.Records.Add(string.Join(", ", record.Select(field => field.Key + " = " + field.Value)));
                }
            }
            catch (Exception e)
            {
                // The error is only logged through the context; no user error message is raised.
                _context.LogException(LogLevel.Error, e);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        private void Ok()
        {
            _settings.SearchQuery = ViewModel.SearchQuery;
            _settings.RecordFilePath = ViewModel.RecordFilePath;
            _settings.RecordUpdateStatement = ViewModel.RecordUpdateStatement;
            // The settings object is already updated when DialogResult closes the window.
            View.DialogResult = true;
        }

        private void Cancel()
        {
            View.DialogResult = false;
        }
    }
}
