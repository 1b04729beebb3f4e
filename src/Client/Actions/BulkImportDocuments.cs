/*
 * Imports documents in bulk from the rows an SQL query returns, as one action class that serves
 * both the job and the routing import interfaces. Browsing the query, file path or update
 * statement setting opens one editor dialog over a live connection, which edits all three values
 * at once. At run time ImportDocuments opens a connection through the Connector and finds records
 * with BulkImporter.FindRecords. It then passes each record in turn to BulkImporter.ImportRecord
 * and logs how many succeeded and failed. Each method that opens a connection owns it and disposes
 * it in a finally block.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Odbc.UI.Presenters;
using PriraTor.Connectors.Odbc.UI.Views;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.Odbc.Client.Actions
{
    /// <summary>
    /// The descriptor supplies the action id "BulkImportDocuments", a display name and a
    /// description; the single ImportDocuments method satisfies both implemented interfaces.
    /// </summary>
    [ActionDescriptor("BulkImportDocuments", "Bulk Import Documents", Description = "Bulk import files from a table.")]
    class BulkImportDocuments : IJobImportDocuments, IRoutingImportDocuments
    {
        /// <summary>
        /// Each key is used both to declare a setting and to index the settings collections later,
        /// so declaration and every lookup stay matched through these constants.
        /// </summary>
        private const string SEARCH_QUERY = "SearchQuery";
        private const string COMMAND_TIMEOUT = "CommandTimeout";
        private const string RECORD_FILE_PATH = "RecordFilePath";
        private const string RECORD_UPDATE_STATEMENT = "RecordUpdateStatement";

        /// <summary>
        /// Supplies OpenConnection for both browsing and importing; the constructor rejects null
        /// with ArgumentNullException.
        /// </summary>
        readonly Connector _connector;

        public BulkImportDocuments(Connector connector)
        {
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        /// <summary>
        /// The three SQL and path settings are browse settings so that browsing any of them raises
        /// SettingBrowsing and opens the shared editor. The timeout is an integer-only text setting
        /// defaulting to "100".
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            setting_definitions.AddBrowseSetting(
                SEARCH_QUERY,
                "Search Query",
                "The SQL select statement to find records"
                );

            setting_definitions.AddBrowseSetting(
                RECORD_FILE_PATH,
                "Record File Path",
                "The file path of the record to be imported. Supports record field value placeholders (i.e. {FilePath})."
                );

            setting_definitions.AddBrowseSetting(
                RECORD_UPDATE_STATEMENT,
                "Record Update Statement",
                "The SQL update statement to run after a record file is successfully imported. Use this to flag records as completed so they are not imported on next pass. Supports record field value placeholders (i.e. {FilePath})"
                );

            setting_definitions.AddTextSetting(
                COMMAND_TIMEOUT,
                "Command Timeout",
                "Enter the maximum time in seconds that will be allowed to complete each SQL statmenet, default is 100, 0 is unlimited.",
                validation: ConnectorTextBoxValidations.IntegerOnly,
                default_value: "100");

            // The handler receives browses for every setting on this definitions object and tells
            // them apart by setting id.
            setting_definitions.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        /// <summary>
        /// A connection is opened from the connection settings currently entered; if that fails,
        /// OpenConnection has already logged the error and the browse ends without setting NewValue
        /// or Cancel.
        /// </summary>
        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // Open connection and pass to presenter.
            if (!_connector.OpenConnection(e.Context, e.ConnectionSettings, out var connection))
            {
                return;
            }

            try
            {
                // All four current values go into one settings object handed to the presenter, and
                // the edited values are read back from that same object after the dialog closes.
                var settings = new BulkImportSettings();
                settings.SearchQuery = e.ActionSettings[SEARCH_QUERY].Value;
                settings.CommandTimeout = e.ActionSettings[COMMAND_TIMEOUT].ValueAsInt32();
                settings.RecordFilePath = e.ActionSettings[RECORD_FILE_PATH].Value;
                settings.RecordUpdateStatement = e.ActionSettings[RECORD_UPDATE_STATEMENT].Value;

                var presenter = new BulkImportEditorPresenter(e.Context, connection, settings);
                var view = new BulkImportEditorView();
                presenter.AttachView(view);

                e.Context.LogDebugMessage(LogLevel.Trace, "Showing BulkImportEditor window");
                // ShowDialog returns a nullable bool, so only an explicit true counts as accepted;
                // false or null sets Cancel and leaves every setting unchanged.
                if (view.ShowDialog() == true)
                {
                    // The browsed setting receives its value through NewValue, and the other two
                    // are written straight into ActionSettings. The command timeout is passed to
                    // the editor but not copied back, and an id outside these three cases updates
                    // nothing.
                    switch (e.CurrentSetting.Id)
                    {
                        // the browsed setting gets the new value, the other settings are updated directly
                        case SEARCH_QUERY:
                            e.NewValue = settings.SearchQuery;
                            e.ActionSettings[RECORD_FILE_PATH].Value = settings.RecordFilePath;
                            e.ActionSettings[RECORD_UPDATE_STATEMENT].Value = settings.RecordUpdateStatement;
                            break;

                        case RECORD_FILE_PATH:
                            e.ActionSettings[SEARCH_QUERY].Value = settings.SearchQuery;
                            e.NewValue = settings.RecordFilePath;
                            e.ActionSettings[RECORD_UPDATE_STATEMENT].Value = settings.RecordUpdateStatement;
                            break;

                        case RECORD_UPDATE_STATEMENT:
                            e.ActionSettings[SEARCH_QUERY].Value = settings.SearchQuery;
                            e.ActionSettings[RECORD_FILE_PATH].Value = settings.RecordFilePath;
                            e.NewValue = settings.RecordUpdateStatement;
                            break;
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                // Errors from building or showing the editor are logged and shown to the user;
                // Cancel is not set on this path.
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage(ex.Message);
            }
            finally
            {
                // The connection is non-null here because OpenConnection returned true, and it is
                // disposed whether the dialog was accepted, cancelled or threw.
                connection.Dispose();
            }
        }

        public ActionResult ImportDocuments(
            IContext context,
            ISettings connection_settings,
            ISettings import_documents_settings,
            IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete,
            string target_folder,
            out string returned_document_path,
            IDocumentReferenceCollection document_references)
        {
            // Assigned first so the out parameter is set on every return path, including the
            // catch; it stays null.
            returned_document_path = null;
            try
            {
                // Only the search query has context placeholders expanded here; the file path and
                // update statement are passed unexpanded to ImportRecord along with each record.
                string search_query = context.ReplacePlaceholders(import_documents_settings[SEARCH_QUERY].Value);
                int command_timeout = import_documents_settings[COMMAND_TIMEOUT].ValueAsInt32();
                string record_file_path = import_documents_settings[RECORD_FILE_PATH].Value;
                string record_update_statement = import_documents_settings[RECORD_UPDATE_STATEMENT].Value;

                // Both checks return before any connection is opened; an empty update statement is
                // not checked and is passed on as is.
                if (string.IsNullOrEmpty(search_query))
                {
                    context.LogDebugMessage(LogLevel.Warning, "A valid SQL search query is required to find files for import.");
                    context.LogUserErrorMessage("A valid SQL search query is required to find files for import.");
                    return ActionResult.Exception;
                }

                if (string.IsNullOrEmpty(record_file_path))
                {
                    context.LogDebugMessage(LogLevel.Warning, "A valid column name is required to obtain file paths from search results.");
                    context.LogUserErrorMessage("A valid column name is required to obtain file paths from search results.");
                    return ActionResult.Exception;
                }

                // On failure OpenConnection has already logged the error and disposed its
                // connection, so there is nothing to clean up here.
                if (!_connector.OpenConnection(context, connection_settings, out var connection))
                {
                    return ActionResult.Exception;
                }

                try
                {
                    // Records are then imported one at a time over this same connection, with the
                    // same command timeout for every statement.
                    var records = BulkImporter.FindRecords(context, connection, search_query, command_timeout);
                    context.LogDebugMessage(LogLevel.Trace, string.Format("{0} search result(s) were found", records.Count));

                    var results = new List<ImportRecordResult>();
                    foreach (var record in records)
                    {
                        var result = BulkImporter.ImportRecord(context, connection, record, target_folder, record_file_path, record_update_statement, command_timeout);
                        results.Add(result);
                    }

                    // For example, 10 records with 7 successful results log "7 were imported
                    // successfully, 3 failed". The action still returns Return even if every
                    // record failed.
                    int success = results.Count(result => result.Success);
                    int failed = results.Count - success;

                    context.LogDebugMessage(LogLevel.Trace, string.Format("{0} were imported successfully, {1} failed", success, failed));

                    return ActionResult.Return;
                }
                finally
                {
                    // This inner finally disposes the connection before the outer catch handles
                    // any exception from searching or importing.
                    connection.Dispose();
                }
            }
            catch (Exception e)
            {
                // Because this catch wraps the whole loop, an exception thrown while importing one
                // record stops the remaining records and the action returns Exception.
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage("Bulk import failed. Error = " + e.Message);
                return ActionResult.Exception;
            }
        }
    }
}
