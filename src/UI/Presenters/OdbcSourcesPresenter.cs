/*
 * Drives a dialog that lists ODBC data sources and lets the user pick one, refresh the list or
 * launch the ODBC administrator tool. The constructor fills the view model and registers commands,
 * each disabled while IsBusy is set. Choosing a row copies its name to SelectedDataSourceName and
 * closes the dialog with true, while Cancel closes it with false. When the administrator tool
 * exits, the list is reloaded so that changes made in the tool show up.
 */
using PriraTor.UI.Wpf.Framework;
using PriraTor.Connectors.Odbc.UI.ViewModels;
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Odbc.UI.Presenters
{
    internal class OdbcSourcesPresenter : PresenterWindowBase<OdbcSourcesViewModel>
    {
        const string SYSTEM_ROOT_ENV_VARIABLE = "SystemRoot";
        const string ODBC_ADMIN_TOOL_PATH = "odbcad32.exe";
        readonly ILogger _logger;

        public string SelectedDataSourceName { get; private set; }

        /// <summary>
        /// The initial selection is set before the first refresh so that the refresh can carry it
        /// over. The commands are registered only after that.
        /// </summary>
        public OdbcSourcesPresenter(ILogger logger, string current_data_source)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            ViewModel = new OdbcSourcesViewModel();
            ViewModel.SelectedDataSourceName = current_data_source;
            RefreshDataSourceList();

            ViewModel.ShowOdbcAdmin = Register(
                new AsyncDelegateCommand(
                    ShowOdbcAdmin,
                    () => !ViewModel.IsBusy)
            );

            ViewModel.RefreshList = Register(
                new DelegateCommand(
                    RefreshDataSourceList,
                    () => !ViewModel.IsBusy)
            );

            ViewModel.DataGridCellClick = Register(
                new DelegateCommand<MouseEventArgs>(
                    DataGridCellClick,
                    _ => !ViewModel.IsBusy)
            );

            // This command needs a selection as well as an idle state, and its registration is
            // given the SelectedDataSourceName property that its availability depends on.
            ViewModel.SelectCurrentItem = Register(
                new DelegateCommand(
                    SelectCurrentItem,
                    () => !ViewModel.IsBusy && ViewModel.SelectedDataSourceName != null),
                nameof(ViewModel.SelectedDataSourceName)
                );

            ViewModel.Cancel = Register(
                new DelegateCommand(
                    Cancel,
                    () => !ViewModel.IsBusy)
            );

            this.AttachViewModelEvents();

        }

        private void DataGridCellClick(MouseEventArgs e)
        {
            // Only a click made while the left button is pressed selects the row and closes the
            // dialog.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectCurrentItem();
            }

        }

        private void RefreshDataSourceList()
        {
            // IsBusy disables every registered command for the duration of the reload.
            ViewModel.IsBusy = true;
            try
            {
                _logger.LogDebugMessage(LogLevel.Trace, "Getting ODBC system data sources");
                var sources = SqlDataSources.GetOdbcSources();

                // remember the selected item, then clear the view list and reinsert the items
                var selected_item = ViewModel.SelectedDataSourceName;
                ViewModel.DataSources.Clear();
                ViewModel.SelectedDataSourceName = null;

                foreach (var item in sources)
                {
                    // Each entry is built from the driver and server names that SqlDataSources
                    // reports.
                    ViewModel.DataSources.Add(new OdbcSourceViewModel() { DriverName = item.DriverName, ServerName = item.ServerName });
                }

                // after refreshing the list, try to reselect the orignal item, if still in the list,
                // else, nothing will be selected.
                ViewModel.SelectedDataSourceName = selected_item;
            }
            catch (Exception e)
            {
                _logger.LogException(LogLevel.Error, e);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }

        private void SelectCurrentItem()
        {
            // Copies the choice into the property that the Connector reads after ShowDialog
            // returns true; setting DialogResult closes the dialog.
            SelectedDataSourceName = ViewModel.SelectedDataSourceName;
            View.DialogResult = true;
        }

        private void Cancel()
        {
            View.DialogResult = false;
        }

        private async Task ShowOdbcAdmin()
        {
            // Commands stay disabled until the administrator tool has exited, because the await
            // below holds the method open that long.
            ViewModel.IsBusy = true;
            try
            {
                // Completed by the Exited handler, which only fires because EnableRaisingEvents is
                // set; TrySetResult tolerates being called more than once.
                var task = new TaskCompletionSource<object>();
                using (var odbc_process = new Process())
                {
                    odbc_process.EnableRaisingEvents = true;
                    odbc_process.Exited += delegate (object s, EventArgs args) { task.TrySetResult(null); };

                    // use the tool under the system root if it exists there
                    if (File.Exists(Path.Combine(Environment.GetEnvironmentVariable(SYSTEM_ROOT_ENV_VARIABLE), ODBC_ADMIN_TOOL_PATH)))
                    {
                        odbc_process.StartInfo.FileName = Path.Combine(Environment.GetEnvironmentVariable(SYSTEM_ROOT_ENV_VARIABLE), ODBC_ADMIN_TOOL_PATH);
                    }
                    else
                    {
                        // should find it on PATH if it is not under the system root
                        odbc_process.StartInfo.FileName = ODBC_ADMIN_TOOL_PATH;
                    }
                    // Start or a missing tool raises an exception that is logged, after which the
                    // finally clears IsBusy.
                    odbc_process.Start();
                    await task.Task;

                    // after editing the data sources, refresh the list
                    RefreshDataSourceList();
                }
            }
            catch (Exception e)
            {
                _logger.LogException(LogLevel.Error, e);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }
        }
    }
}
