namespace PriraTor.Connectors.Odbc.Client.Actions
{
    /// <summary>
    /// Whether one record's file was imported and the record updated.
    /// </summary>
    internal class ImportRecordResult
    {
        public bool Success { get; set; }
    }
}
