/*
 * Integration tests that drive the ODBC connector through the host classes against the test data
 * source named by DSN. Each test instance gets a fresh temporary folder holding its own database
 * file and a target folder. The constructor defines the connection settings, points the connection
 * string suffix at that database through a {Database} placeholder, registers the actions and
 * creates the docs table; Dispose then deletes the whole folder. Helpers add rows and files, build
 * import settings and run a job import, so each test only states its records, statements and
 * expectations.
 */
using PriraTor.Connectors.Odbc.Client;
using PriraTor.Connectors.Odbc.Client.Actions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Xunit;

namespace PriraTor.Connectors.Odbc.Tests
{
    /// <summary>
    /// Runs the connector as the host does, against the test DSN (tests/OdbcConnectorTest.ini),
    /// each test on its own SQLite database file.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        const string DSN = "OdbcConnectorTest";

        /// <summary>
        /// xUnit creates a new instance for each test, so this random folder keeps every test's
        /// files and database apart.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "odbc-connector-" + Guid.NewGuid().ToString("N"));
        readonly string _target;
        readonly Connector _connector = new Connector();
        readonly HostContext _context = new HostContext();
        readonly HostSettings _connection_settings = new HostSettings();
        readonly HostActions _actions = new HostActions();

        public ConnectorTests()
        {
            _target = Directory.CreateDirectory(Path.Combine(_folder, "target")).FullName;
            // The suffix below refers to this value as {Database}, so every connection the
            // connector opens depends on that placeholder being replaced.
            _context.Placeholders["Database"] = Path.Combine(_folder, "test.db");
            _connector.SettingDefinitions(_context, _connection_settings);
            _connection_settings["DataSourceName"].Value = DSN;
            _connection_settings["ConnectionStringSuffix"].Value = "Database={Database};";
            _connector.RegisterActions(_context, _actions);
            // The done column defaults to 0, so each new row counts as not yet imported.
            Execute("CREATE TABLE docs (id INTEGER, path TEXT, done INTEGER DEFAULT 0)");
        }

        /// <summary>
        /// This deletes recursively, removing the database, the source files and the target folder
        /// together.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Opens its own short-lived connection to the same database, outside the connector. It
        /// returns the first column of the first row, or null when the result has no rows.
        /// </summary>
        object Execute(string sql)
        {
            using (var connection = new OdbcConnection("DSN=" + DSN + ";Database=" + _context.Placeholders["Database"] + ";"))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Passing create_file false leaves the row pointing at a path with no file behind it,
        /// which is used for the failing-record case.
        /// </summary>
        string AddRecord(int id, string name, bool create_file = true)
        {
            string path = Path.Combine(_folder, name);
            if (create_file)
            {
                File.WriteAllText(path, "document " + id);
            }
            // Quotes are doubled to keep the SQL literal valid; for example, o'second.txt is
            // written as o''second.txt.
            Execute(string.Format("INSERT INTO docs (id, path) VALUES ({0}, '{1}')", id, path.Replace("'", "''")));
            return path;
        }

        /// <summary>
        /// The define argument is the resolved action's SettingDefinitions, which has to run before
        /// the values are set because HostSettings holds only defined ids.
        /// </summary>
        HostSettings ImportSettings(Func<IContext, ISettings, bool> define, string search_query, string file_path, string update)
        {
            var settings = new HostSettings();
            define(_context, settings);
            settings["SearchQuery"].Value = search_query;
            settings["RecordFilePath"].Value = file_path;
            settings["RecordUpdateStatement"].Value = update;
            return settings;
        }

        /// <summary>
        /// The file path defaults to "{path}", the record's path column, and update defaults to
        /// null, meaning no update statement is given.
        /// </summary>
        ActionResult ImportJob(string search_query, string file_path = "{path}", string update = null)
        {
            var action = _actions.Resolve<IJobImportDocuments>();
            var settings = ImportSettings(action.SettingDefinitions, search_query, file_path, update);
            // No files are passed to import or delete, and there are no document references. The
            // returned path is discarded.
            return action.ImportDocuments(_context, _connection_settings, settings, new string[0], new string[0], _target, out _, null);
        }

        [Fact]
        public void HostLoadsConnector()
        {
            Assert.Equal("Odbc", _connector.Id);
            // Each lifecycle call is expected to return Return, in the host's order of load,
            // heartbeat and unload.
            Assert.Equal(ActionResult.Return, _connector.Load(_context));
            Assert.Equal(ActionResult.Return, _connector.Heartbeat(_context));
            Assert.Equal(ActionResult.Return, _connector.Unload(_context));
        }

        [Fact]
        public void ConnectionSettingsAreDefined()
        {
            Assert.Equal(SettingKind.Browse, _connection_settings["DataSourceName"].Kind);
            Assert.Equal(SettingKind.Text, _connection_settings["UserId"].Kind);
            Assert.Equal(SettingKind.Password, _connection_settings["Password"].Kind);
            Assert.Equal(SettingKind.Text, _connection_settings["ConnectionStringSuffix"].Kind);
            Assert.Equal(ConnectorTextBoxValidations.IntegerOnly, _connection_settings["ConnectionTimeout"].Validation);
            // ConnectionTimeout must carry "100" as its default, which HostSettings stores as the
            // first value.
            Assert.Equal("100", _connection_settings["ConnectionTimeout"].Value);
        }

        [Fact]
        public void DataSourcesListTheTestDsn()
        {
            // This passes only when the test DSN is registered as a system data source, since
            // GetOdbcSources lists no others. Single also fails if the DSN is listed twice.
            var source = SqlDataSources.GetOdbcSources().Single(s => s.ServerName == DSN);
            Assert.Equal("SQLite3", source.DriverName);
        }

        [Fact]
        public void ActionsResolveToNewBulkImports()
        {
            var job = _actions.Resolve<IJobImportDocuments>();
            Assert.IsType<BulkImportDocuments>(job);
            // Every Resolve calls the factory again, so two resolutions must give two distinct
            // objects.
            Assert.NotSame(job, _actions.Resolve<IJobImportDocuments>());
            // The same class serves the routing interface as well as the job interface.
            Assert.IsType<BulkImportDocuments>(_actions.Resolve<IRoutingImportDocuments>());

            // Null values are acceptable here because only the definitions' kinds and defaults are
            // checked.
            var settings = ImportSettings(job.SettingDefinitions, null, null, null);
            Assert.Equal(SettingKind.Browse, settings["SearchQuery"].Kind);
            Assert.Equal(SettingKind.Browse, settings["RecordFilePath"].Kind);
            Assert.Equal(SettingKind.Browse, settings["RecordUpdateStatement"].Kind);
            Assert.Equal(ConnectorTextBoxValidations.IntegerOnly, settings["CommandTimeout"].Validation);
            Assert.Equal("100", settings["CommandTimeout"].Value);
        }

        [Fact]
        public void JobImportCopiesFilesAndMarksRecords()
        {
            AddRecord(1, "first.txt");
            // The quote shows that the update passes the record's value as a parameter.
            AddRecord(2, "o'second.txt");
            // The search query below names the table only through {Table}, so it runs only if the
            // placeholder is replaced first.
            _context.Placeholders["Table"] = "docs";

            // In the file path, {path} becomes the record's path. In the update, BulkImporter's
            // FillFields turns it into "?" with the path bound as a parameter, giving UPDATE docs
            // SET done = 1 WHERE path = ?.
            var result = ImportJob("SELECT id, path FROM {Table} WHERE done = 0", "{path}", "UPDATE docs SET done = 1 WHERE path = {path}");

            Assert.Equal(ActionResult.Return, result);
            Assert.Equal("document 1", File.ReadAllText(Path.Combine(_target, "first.txt")));
            Assert.Equal("document 2", File.ReadAllText(Path.Combine(_target, "o'second.txt")));
            // Both rows end with done = 1, so the sum is 2. Convert.ToInt64 accepts whichever
            // numeric type the driver returns.
            Assert.Equal(2L, Convert.ToInt64(Execute("SELECT SUM(done) FROM docs")));
            Assert.Empty(_context.UserErrors);
        }

        [Fact]
        public void RoutingImportGoesOnPastAFailedRecord()
        {
            // Row 1 has no file, so copying it fails, and ORDER BY id makes it the first record
            // processed.
            AddRecord(1, "missing.txt", create_file: false);
            AddRecord(2, "present.txt");
            var action = _actions.Resolve<IRoutingImportDocuments>();
            var settings = ImportSettings(action.SettingDefinitions, "SELECT id, path FROM docs ORDER BY id", "{path}", "UPDATE docs SET done = 1 WHERE id = {id}");

            var result = action.ImportDocuments(_context, _connection_settings, settings, new string[0], new string[0], _target, out _, null);

            Assert.Equal(ActionResult.Return, result);
            Assert.Equal(new[] { "present.txt" }, Directory.GetFiles(_target).Select(Path.GetFileName));
            // Only row 2 is marked, because ImportRecord copies the file before running the
            // update. The failed copy therefore skips row 1's update.
            Assert.Equal(2L, Convert.ToInt64(Execute("SELECT id FROM docs WHERE done = 1")));
            // Exactly one user error is recorded, from the missing file, yet the action as a whole
            // still returns Return.
            Assert.StartsWith("Importing record failed.", Assert.Single(_context.UserErrors));
        }

        [Fact]
        public void MissingSettingsFailBeforeConnecting()
        {
            // A connection would fail too, so a single user error shows none was tried.
            _connection_settings["DataSourceName"].Value = "NoSuchDsn";

            // An empty search query is expected to be refused with a user error that mentions the
            // search query.
            Assert.Equal(ActionResult.Exception, ImportJob(""));
            // With a search query present but an empty file path, the error is expected to mention
            // file paths instead.
            Assert.Equal(ActionResult.Exception, ImportJob("SELECT path FROM docs", file_path: ""));

            Assert.Equal(2, _context.UserErrors.Count);
            // The errors appear in call order, so index 0 belongs to the empty search query.
            Assert.Contains("search query", _context.UserErrors[0]);
            Assert.Contains("file paths", _context.UserErrors[1]);
        }

        [Fact]
        public void ConnectionAndQueryFailuresAreLoggedForTheUser()
        {
            // A secure placeholder is expanded only in the password, so this DSN stays "{Dsn}".
            _context.SecurePlaceholders["Dsn"] = DSN;
            _connection_settings["DataSourceName"].Value = "{Dsn}";
            Assert.Equal(ActionResult.Exception, ImportJob("SELECT path FROM docs"));
            // Opening the connection fails, and that is expected to be the only user error.
            Assert.StartsWith("Opening ODBC connection failed.", Assert.Single(_context.UserErrors));

            _connection_settings["DataSourceName"].Value = DSN;
            // With a valid DSN the connection opens and the query fails instead, which gives a
            // different message.
            Assert.Equal(ActionResult.Exception, ImportJob("SELECT path FROM no_such_table"));
            // The earlier connection error is still in the list, so the newest entry is the one
            // checked.
            Assert.StartsWith("Bulk import failed.", _context.UserErrors.Last());
        }
    }
}
