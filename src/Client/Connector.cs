/*
 * Connects to ODBC data sources: it declares the connection settings, registers the bulk import
 * action and opens connections for it. OpenConnection expands placeholders in the settings, builds
 * a DSN-based connection string and opens it. On success the caller takes ownership of the open
 * connection. Browsing the DSN setting shows a dialog for picking a configured data source.
 * Heartbeat, Load and Unload do no work and report Return.
 */
using PriraTor.UI.Wpf.Framework;
using PriraTor.Connectors.Odbc.UI.Presenters;
using PriraTor.Connectors.Odbc.UI.Views;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Extensions;
using System;
using System.Data.Odbc;
using PriraTor.Connectors.Odbc.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Odbc.Client
{
    public class Connector : IConnector
    {
        private const string DATA_SOURCE = "DataSourceName";
        private const string USER_ID = "UserId";
        private const string PASSWORD = "Password";
        private const string CONNECTION_SUFFIX = "ConnectionStringSuffix";
        private const string CONNECTION_TIMEOUT = "ConnectionTimeout";

        /// <summary>
        /// nameof yields the plain text "Odbc".
        /// </summary>
        public string Id => nameof(Odbc);
        public string DisplayName => "ODBC";
        public string Description => "Connector for ODBC data sources";
        public string DocumentationPath => null;

        public ActionResult Heartbeat(IContext context)
        {
            return ActionResult.Return;
        }

        public ActionResult Load(IContext context)
        {
            return ActionResult.Return;
        }

        /// <summary>
        /// The same action class is registered under both interfaces, and each factory creates a
        /// new instance bound to this connector, so the job and routing registrations do not share
        /// an instance.
        /// </summary>
        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            actions.RegsiterType<Sdk.Client.Actions.IJobImportDocuments, Actions.BulkImportDocuments>(
                () => new Actions.BulkImportDocuments(this)
            );

            actions.RegsiterType<Sdk.Client.Actions.IRoutingImportDocuments, Actions.BulkImportDocuments>(
                () => new Actions.BulkImportDocuments(this)
            );
        }

        /// <summary>
        /// The DSN is a browse setting so it opens the data source picker. The password uses a
        /// password setting, the suffix is appended verbatim to the connection string, and the
        /// timeout is integer-only with a default of "100".
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            setting_definitions.AddBrowseSetting(
                DATA_SOURCE,
                "DSN",
                "The ODBC data source name."
                );

            setting_definitions.AddTextSetting(
                USER_ID,
                "User",
                "The ODBC username."
                );

            setting_definitions.AddPasswordSetting(
                PASSWORD,
                "Password",
                "The ODBC password."
                );

            setting_definitions.AddTextSetting(
                CONNECTION_SUFFIX,
                "Connection String Suffix",
                "Enter addition ODBC connection string settings (ie \"SUPPRESS_WARNINGS=1;\")"
                );

            setting_definitions.AddTextSetting(
                CONNECTION_TIMEOUT,
                "Connection Timeout",
                "Enter the maximum time in seconds that will be allowed to establish the connection, default is 100, 0 is unlimited.",
                validation: ConnectorTextBoxValidations.IntegerOnly,
                default_value: "100");

            setting_definitions.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // The picker starts with the current DSN value, and e.Context serves as its logger.
            OdbcSourcesPresenter presenter = new OdbcSourcesPresenter(e.Context, e.CurrentSetting.Value);
            presenter.AttachView(new OdbcSourcesView());
            if (presenter.View.ShowDialog() == true)
            {
                // Only an explicit true result stores the picked name; any other result cancels
                // the browse and keeps the old value.
                e.NewValue = presenter.SelectedDataSourceName;
            }
            else
            {
                e.Cancel = true;
            }
        }

        public ActionResult Unload(IContext context)
        {
            return ActionResult.Return;
        }

        /// <summary>
        /// Returns true with an open connection that the caller must dispose, or false with
        /// connection null after logging. Exceptions raised while reading settings, connecting or
        /// opening are caught here rather than passed to the caller.
        /// </summary>
        internal bool OpenConnection(IContext context, ISettings connection_settings, out OdbcConnection connection)
        {
            connection = null;

            bool connected = false;
            try
            {
                // get odbc string settings and expand any placeholders and user/password secure placeholders                
                string data_source = context.ReplacePlaceholders(connection_settings[DATA_SOURCE].Value);
                string user_id = context.ReplacePlaceholders(connection_settings[USER_ID].Value);
                // Only the password lookup also asks for secure placeholders to be expanded.
                string password = context.ReplacePlaceholders(connection_settings[PASSWORD].Value, new ReplacePlaceholderOptions { IncludeSecurePlaceholders = true });
                string connection_suffix = context.ReplacePlaceholders(connection_settings[CONNECTION_SUFFIX].Value);

                // Values are inserted as they are: DSN "Sales", user "app" and password "pw" give
                // "DSN=Sales;UID=app;PWD=pw;". The suffix follows the final semicolon, so it
                // should be further key=value pairs.
                string connection_string =
                    $"DSN={data_source};" +
                    $"UID={user_id};" +
                    $"PWD={password};";

                if (!string.IsNullOrEmpty(connection_suffix))
                {
                    context.LogDebugMessage(LogLevel.Trace, "Adding connection string suffix: " + connection_suffix);
                    connection_string += connection_suffix;
                }

                connection = new OdbcConnection(connection_string);
                // Set before Open so it governs this connect attempt; 0 means waiting without a
                // limit.
                connection.ConnectionTimeout = connection_settings[CONNECTION_TIMEOUT].ValueAsInt32();

                context.LogDebugMessage(LogLevel.Trace, "Opening ODBC connection");
                connection.Open();
                // Set only after Open returns, so the finally disposes any connection that was
                // created but not opened and nulls it for the caller.
                connected = true;
            }
            catch (OdbcException e)
            {
                // Driver errors are logged by message only; the next catch logs any other
                // exception in full.
                context.LogDebugMessage(LogLevel.Error, "Opening ODBC connection failed with - " + e.Message);
                context.LogUserErrorMessage("Opening ODBC connection failed. Error = " + e.Message);
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage("Connect Exception. Error = " + e.Message);
            }
            finally
            {
                // clean up the connection object if not successful
                if (!connected)
                {
                    connection?.Dispose();
                    connection = null;
                }
            }

            return connected;
        }
    }
}
