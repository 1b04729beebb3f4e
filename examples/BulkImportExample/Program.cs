// Does the host's part: loads the connector, fills its settings from the arguments and runs a job import.
using PriraTor.Connectors.Odbc.Client;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using System;

namespace BulkImportExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Any count other than eight prints the usage and exits with code 2 before the
            // connector is loaded. The arguments are positional, in the order the usage line
            // gives.
            if (args.Length != 8)
            {
                Console.Error.WriteLine("usage: BulkImportExample.exe DSN USER PASSWORD SUFFIX SEARCH_QUERY RECORD_FILE_PATH UPDATE_STATEMENT TARGET_FOLDER");
                return 2;
            }

            var context = new HostContext();
            var connector = new Connector();
            connector.Load(context);

            var connection_settings = new HostSettings();
            // This must run before the values are set. HostSettings holds only the ids a
            // definition added, and its indexer reads a dictionary, so an id that was never
            // defined throws.
            connector.SettingDefinitions(context, connection_settings);
            connection_settings["DataSourceName"].Value = args[0];
            connection_settings["UserId"].Value = args[1];
            connection_settings["Password"].Value = args[2];
            connection_settings["ConnectionStringSuffix"].Value = args[3];

            var actions = new HostActions();
            connector.RegisterActions(context, actions);
            // Resolve looks the interface up among the factories that RegisterActions added, so it
            // only works after that call.
            var action = actions.Resolve<IJobImportDocuments>();

            var settings = new HostSettings();
            action.SettingDefinitions(context, settings);
            settings["SearchQuery"].Value = args[4];
            settings["RecordFilePath"].Value = args[5];
            settings["RecordUpdateStatement"].Value = args[6];

            // No files are passed to import or delete, and the document references are null. The
            // returned document path is discarded, and args[7] is the target folder.
            var result = action.ImportDocuments(context, connection_settings, settings, new string[0], new string[0], args[7], out _, null);
            Console.WriteLine("Result: " + result);

            connector.Unload(context);
            // The exit code is 0 only when the action returned ActionResult.Return. Any other
            // result, such as Exception, gives 1.
            return result == ActionResult.Return ? 0 : 1;
        }
    }
}
