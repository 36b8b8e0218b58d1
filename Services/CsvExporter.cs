/*
 * Turns check result rows into a semicolon-separated text file with one header line and one line
 * per row. Export builds the whole text in memory, passes every field through Escape, and writes
 * it once as UTF-8 with a byte order mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BimModelChecker.Models;

namespace BimModelChecker.Services
{
    public class CsvExporter
    {
        public void Export(string path, IEnumerable<CheckResultRow> rows)
        {
            var sb = new StringBuilder();
            // The header order must match the values array below column for column, or data shifts
            // under the wrong headings.
            sb.AppendLine("GroupId;CheckId;CheckName;Severity;Status;Automation;Category;ElementId;UniqueId;FamilyName;TypeName;Level;ParameterName;CurrentValue;ExpectedValue;Message;DocumentTitle;CheckedAt;CheckIssueCount");
            foreach (var r in rows)
            {
                // Null ElementId or IssueCount become empty fields through Escape, and CheckedAt
                // uses the sortable yyyy-MM-ddTHH:mm:ss pattern.
                var values = new[]
                {
                    r.GroupId, r.CheckId, r.CheckName, r.Severity, r.Status, r.Automation, r.Category,
                    r.ElementId?.ToString(), r.UniqueId, r.FamilyName, r.TypeName, r.Level,
                    r.ParameterName, r.CurrentValue, r.ExpectedValue, r.Message, r.DocumentTitle,
                    r.CheckedAt.ToString("s"),
                    r.IssueCount?.ToString(CultureInfo.InvariantCulture)
                };
                sb.AppendLine(string.Join(";", values.Select(Escape)));
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        private static string Escape(string value)
        {
            value = value ?? string.Empty;
            // For example, a message a;"b" is written as "a;""b""", with the quotes doubled and
            // the whole field wrapped.
            if (value.Contains(";") || value.Contains("\"") || value.Contains("\r") || value.Contains("\n"))
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }
    }
}
