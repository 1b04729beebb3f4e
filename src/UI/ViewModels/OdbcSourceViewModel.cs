namespace PriraTor.Connectors.Odbc.UI.ViewModels
{
    /// <summary>
    /// One ODBC data source: its name and its driver.
    /// </summary>
    public class OdbcSourceViewModel
    {
        public string ServerName { get; set; }
        public string DriverName { get; set; }
    }
}
