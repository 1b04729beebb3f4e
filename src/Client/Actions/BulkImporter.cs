using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Text.RegularExpressions;

namespace PriraTor.Connectors.Odbc.Client.Actions
{
    /// <summary>
    /// Finds the records to import and imports each one's file.
    /// </summary>
    internal static class BulkImporter
    {
        static readonly Regex FIELD_PLACEHOLDER = new Regex(@"\{(\w+)\}");

        /// <summary>
        /// Runs the search query and returns each record's field values by column name.
        /// </summary>
        public static List<Dictionary<string, object>> FindRecords(IContext context, OdbcConnection connection, string search_query, int command_timeout)
        {
            context.LogDebugMessage(LogLevel.Trace, "Running search query: " + search_query);

            var records = new List<Dictionary<string, object>>();
            using (var command = new OdbcCommand(search_query, connection) { CommandTimeout = command_timeout })
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var record = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        record[reader.GetName(i)] = reader.GetValue(i);
                    }
                    records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// Copies the record's file into the target folder, then runs the update statement with
        /// each {Field} passed as a parameter. A failure is logged and gives Success false.
        /// </summary>
        public static ImportRecordResult ImportRecord(IContext context, OdbcConnection connection, Dictionary<string, object> record, string target_folder, string record_file_path, string record_update_statement, int command_timeout)
        {
            try
            {
                string file_path = FillFields(record_file_path, record, (field, value) => Convert.ToString(value));

                context.LogDebugMessage(LogLevel.Trace, "Importing " + file_path);
                File.Copy(file_path, Path.Combine(target_folder, Path.GetFileName(file_path)));

                if (!string.IsNullOrEmpty(record_update_statement))
                {
                    using (var command = new OdbcCommand { Connection = connection, CommandTimeout = command_timeout })
                    {
                        command.CommandText = FillFields(record_update_statement, record, (field, value) =>
                        {
                            command.Parameters.AddWithValue(field, value);
                            return "?";
                        });
                        command.ExecuteNonQuery();
                    }
                }

                return new ImportRecordResult { Success = true };
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage("Importing record failed. Error = " + e.Message);
                return new ImportRecordResult { Success = false };
            }
        }

        /// <summary>
        /// Replaces each {Field} that names one of the record's fields, in order; others stay as written.
        /// </summary>
        static string FillFields(string text, Dictionary<string, object> record, Func<string, object, string> fill)
        {
            return FIELD_PLACEHOLDER.Replace(text, match =>
                record.TryGetValue(match.Groups[1].Value, out var value) ? fill(match.Groups[1].Value, value) : match.Value);
        }
    }
}
