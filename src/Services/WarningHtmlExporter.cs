/*
 * Renders warning snapshots into one HTML page with inline CSS and writes it to disk. Warnings are
 * grouped by exact description text, largest group first, each as a table of severity, element
 * summary and element ids. Every inserted value goes through Escape, and interpolated numbers use
 * the invariant culture via Inv.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ModelInspector.Model;

namespace ModelInspector.Services
{
    /// <summary>Writes a self-contained HTML report grouped by warning type.</summary>
    internal static class WarningHtmlExporter
    {
        public static void Write(string filePath, string documentTitle, IReadOnlyList<WarningSnapshot> warnings)
        {
            // Ordinal grouping keeps descriptions differing only in case apart; OrderByDescending
            // is stable, so equal-sized groups keep the order their description first appeared.
            List<IGrouping<string, WarningSnapshot>> groups = warnings
                .GroupBy(w => w.Description, StringComparer.Ordinal)
                .OrderByDescending(g => g.Count())
                .ToList();

            var sb = new StringBuilder(64 * 1024);
            sb.AppendLine("<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\">");
            sb.AppendLine("<title>Model Inspector - Warning report</title><style>");
            sb.AppendLine("body{font-family:Segoe UI,Arial,sans-serif;margin:24px;color:#1f2328}");
            sb.AppendLine("h1{font-size:20px;margin:0 0 4px}h2{font-size:15px;margin:24px 0 6px}");
            sb.AppendLine(".meta{color:#57606a;font-size:13px;margin-bottom:20px}");
            sb.AppendLine("table{border-collapse:collapse;width:100%;font-size:13px}");
            sb.AppendLine("th,td{border:1px solid #d0d7de;padding:6px 8px;text-align:left;vertical-align:top}");
            sb.AppendLine("th{background:#f6f8fa;font-weight:600}");
            sb.AppendLine(".count{display:inline-block;background:#cf222e;color:#fff;border-radius:10px;padding:1px 8px;font-size:12px;margin-left:8px}");
            sb.AppendLine("</style></head><body>");
            sb.AppendLine(Inv($"<h1>Warning report - {Escape(documentTitle)}</h1>"));
            // Local time, formatted with an invariant-culture pattern so month names are English.
            sb.Append(Inv($"<div class=\"meta\">Generated on {DateTime.Now.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture)} "));
            sb.AppendLine(Inv($"&middot; {warnings.Count} warnings in {groups.Count} groups</div>"));

            foreach (IGrouping<string, WarningSnapshot> group in groups)
            {
                sb.AppendLine(Inv($"<h2>{Escape(group.Key)}<span class=\"count\">{group.Count()}</span></h2>"));
                sb.AppendLine("<table><tr><th style=\"width:110px\">Severity</th><th>Elements involved</th><th style=\"width:220px\">Element ids</th></tr>");
                foreach (WarningSnapshot w in group)
                {
                    // Failing ids come first, then additional ones, capped at ten: with 7 failing
                    // and 5 additional, the cell shows all 7 and the first 3 additional.
                    string ids = string.Join(", ", w.FailingElementIds.Concat(w.AdditionalElementIds).Take(10));
                    sb.Append(Inv($"<tr><td>{Escape(w.Severity)}</td>"));
                    sb.Append(Inv($"<td>{Escape(w.ElementsSummary)}</td>"));
                    sb.AppendLine(Inv($"<td><code>{Escape(ids)}</code></td></tr>"));
                }
                sb.AppendLine("</table>");
            }
            sb.AppendLine("</body></html>");

            // Creates missing folders; WriteAllText then overwrites any existing file, and
            // Encoding.UTF8 writes a byte order mark.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Null values become empty text instead of throwing.
        /// </summary>
        private static string Escape(string value) => WebUtility.HtmlEncode(value ?? string.Empty);

        private static string Inv(FormattableString text) => FormattableString.Invariant(text);
    }
}
