namespace PriraTor.Connectors.Odbc.Client.Actions
{
    /// <summary>
    /// The bulk import statements and command timeout, as the editor reads and writes them.
    /// </summary>
    internal class BulkImportSettings
    {
        public string SearchQuery { get; set; }
        public int CommandTimeout { get; set; }
        public string RecordFilePath { get; set; }
        public string RecordUpdateStatement { get; set; }
    }
}
