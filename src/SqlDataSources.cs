/*
 * Lists the system data sources known to the ODBC driver manager by calling odbc32.dll directly.
 * It allocates an environment handle, sets the ODBC 3 version on it, and calls SQLDataSources with
 * the fetch-first-system direction. It then calls again with fetch-next until the manager reports
 * no more data. Each name and description pair becomes an OdbcSourceViewModel, and the description
 * is stored as DriverName. Once allocation has succeeded, a finally block frees the environment
 * handle, and any ending code other than no-data raises an exception.
 */
using PriraTor.Connectors.Odbc.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace PriraTor.Connectors.Odbc
{
    /// <summary>
    /// Lists the system ODBC data sources through the driver manager's SQLDataSources.
    /// </summary>
    internal static class SqlDataSources
    {
        /// <summary>
        /// These values come from the ODBC headers and must match the driver manager's definitions.
        /// </summary>
        const short SQL_HANDLE_ENV = 1;
        const int SQL_ATTR_ODBC_VERSION = 200;
        const int SQL_OV_ODBC3 = 3;
        const ushort SQL_FETCH_NEXT = 1;
        /// <summary>
        /// This direction restricts the listing to system data sources, so user data sources are
        /// not returned.
        /// </summary>
        const ushort SQL_FETCH_FIRST_SYSTEM = 32;
        const short SQL_SUCCESS = 0;
        const short SQL_SUCCESS_WITH_INFO = 1;
        const short SQL_NO_DATA = 100;
        /// <summary>
        /// This is used both as the capacity of each StringBuilder and as the buffer length passed
        /// to the call. A longer name is truncated with SQL_SUCCESS_WITH_INFO and is still kept.
        /// </summary>
        const short BUFFER_LENGTH = 1024;

        [DllImport("odbc32.dll")]
        static extern short SQLAllocHandle(short handle_type, IntPtr input_handle, out IntPtr output_handle);

        [DllImport("odbc32.dll")]
        static extern short SQLSetEnvAttr(IntPtr environment_handle, int attribute, IntPtr value, int string_length);

        [DllImport("odbc32.dll")]
        static extern short SQLFreeHandle(short handle_type, IntPtr handle);

        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        static extern short SQLDataSources(IntPtr environment_handle, ushort direction,
            StringBuilder server_name, short server_name_length, out short server_name_length_out,
            StringBuilder description, short description_length, out short description_length_out);

        public static List<OdbcSourceViewModel> GetOdbcSources()
        {
            // If allocation fails there is no handle to free, so this throws before entering the
            // try.
            if (!Succeeded(SQLAllocHandle(SQL_HANDLE_ENV, IntPtr.Zero, out var environment)))
            {
                throw new InvalidOperationException("Could not allocate an ODBC environment handle.");
            }

            try
            {
                // The driver manager needs the version attribute on a new environment before other
                // calls use it. For this integer attribute the value is passed as the pointer
                // itself, hence new IntPtr and a length of 0.
                SQLSetEnvAttr(environment, SQL_ATTR_ODBC_VERSION, new IntPtr(SQL_OV_ODBC3), 0);

                var sources = new List<OdbcSourceViewModel>();
                var server_name = new StringBuilder(BUFFER_LENGTH);
                var description = new StringBuilder(BUFFER_LENGTH);
                // The first call has to use a fetch-first direction, and every later call switches
                // to fetch-next so the manager advances.
                ushort direction = SQL_FETCH_FIRST_SYSTEM;
                short result;
                while (Succeeded(result = SQLDataSources(environment, direction, server_name, BUFFER_LENGTH, out _, description, BUFFER_LENGTH, out _)))
                {
                    // Each call overwrites both builders, so their text is copied into the view
                    // model before the next call.
                    sources.Add(new OdbcSourceViewModel { ServerName = server_name.ToString(), DriverName = description.ToString() });
                    direction = SQL_FETCH_NEXT;
                }

                // SQL_NO_DATA is the normal end, including when no system data source exists,
                // which gives an empty list. Any other ending code, such as an error, throws.
                if (result != SQL_NO_DATA)
                {
                    throw new InvalidOperationException("Listing the ODBC data sources failed with return code " + result + ".");
                }
                return sources;
            }
            finally
            {
                SQLFreeHandle(SQL_HANDLE_ENV, environment);
            }
        }

        /// <summary>
        /// SQL_SUCCESS_WITH_INFO also counts as success; for example, it is returned when a name
        /// was truncated to fit the buffer.
        /// </summary>
        static bool Succeeded(short result) => result == SQL_SUCCESS || result == SQL_SUCCESS_WITH_INFO;
    }
}
