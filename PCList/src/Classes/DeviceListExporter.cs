/*
 * Exports a list of network devices as a CSV file or an Excel workbook, with a header row and then
 * one row per device. CreateColumns builds the ordered column list first. It takes the ten
 * built-in columns whose visibility flag is set, then adds custom property columns that are shown
 * in the list and come from enabled plugins. Each column pairs a header with a function that reads
 * its text from a device, and both writers take that same list. Both writers empty the target
 * stream before writing.
 */
using System.Globalization;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using drarenix.PCList.Plugins;

namespace drarenix.PCList.Classes
{
    public static class DeviceListExporter
    {
        /// <summary>
        /// GetValue may return null; EscapeCsv, BuildRow and BuildColumnWidths each treat null as
        /// empty text.
        /// </summary>
        public sealed record ExportColumn(
            string Header,
            Func<NetworkDevice, string> GetValue);

        public static IReadOnlyList<ExportColumn> CreateColumns(
            IReadOnlyList<bool> visibleColumns)
        {
            var columns = new List<ExportColumn>();

            // The index is a position in visibleColumns, so flag 0 controls Status and flag 9
            // controls Response; a list shorter than ten hides the missing columns instead of
            // throwing.
            AddVisible(columns, visibleColumns, 0, "Status",       d => d.Status.ToString());
            AddVisible(columns, visibleColumns, 1, "Name",         d => d.Name);
            AddVisible(columns, visibleColumns, 2, "IP Address",   d => d.IPAddress);
            AddVisible(columns, visibleColumns, 3, "MAC Address",  d => d.MACAddress);
            AddVisible(columns, visibleColumns, 4, "Manufacturer", d => d.Manufacturer);
            AddVisible(columns, visibleColumns, 5, "Description",  d => d.Description);
            AddVisible(columns, visibleColumns, 6, "Device Type",  d => d.DeviceType.ToString());
            AddVisible(columns, visibleColumns, 7, "Last Seen",    d => FormatDateTime(d.LastSeen));
            AddVisible(columns, visibleColumns, 8, "Open Ports",   d => d.OpenPorts);
            AddVisible(columns, visibleColumns, 9, "Response",     d => FormatResponseTime(d.AverageResponseTimeMs));

            // Custom columns always follow the built-in ones, sorted by SortOrder with ties broken
            // by DisplayName, and each reads its value through the definition's DBID.
            foreach (CustomPropertyDefinition def in CustomPropertyManager.Definitions
                .Where(def => def.ShowInList)
                .Where(def => PluginLoader.IsPluginEnabled(def.PluginId))
                .OrderBy(def => def.SortOrder)
                .ThenBy(def => def.DisplayName))
            {
                // A blank DisplayName such as "  " falls back to the definition's Name for the
                // header.
                columns.Add(new ExportColumn(
                    string.IsNullOrWhiteSpace(def.DisplayName)
                        ? def.Name
                        : def.DisplayName,
                    d => d.GetCustomPropertyValue(def.DBID)));
            }

            return columns;
        }

        public static async Task WriteCsvAsync(
            Stream stream,
            IReadOnlyList<NetworkDevice> devices,
            IReadOnlyList<ExportColumn> columns)
        {
            // Truncating first keeps the tail of a longer earlier export from surviving past the
            // new content.
            stream.SetLength(0);

            // The encoding writes a UTF-8 byte order mark, and leaveOpen false means the stream is
            // closed when the writer is disposed at the end of the method.
            await using var writer = new StreamWriter(stream, new UTF8Encoding(true), leaveOpen: false);

            // The list separator comes from the current culture, so one machine may write commas
            // and another semicolons; EscapeCsv quotes against that same separator.
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            await writer.WriteLineAsync(string.Join(separator,
                columns.Select(c => EscapeCsv(c.Header, separator))));

            foreach (NetworkDevice device in devices)
            {
                await writer.WriteLineAsync(string.Join(separator,
                    columns.Select(c => EscapeCsv(c.GetValue(device), separator))));
            }
        }

        public static Task WriteXlsxAsync(
            Stream stream,
            IReadOnlyList<NetworkDevice> devices,
            IReadOnlyList<ExportColumn> columns)
        {
            stream.SetLength(0);

            // The using declaration disposes the package only after Workbook.Save at the end of
            // the method.
            using var document = SpreadsheetDocument.Create(
                stream,
                SpreadsheetDocumentType.Workbook,
                autoSave: true);

            WorkbookPart workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            SheetData sheetData = new();
            // Passing the width definitions before sheetData puts the cols element ahead of the
            // sheet data, which is the order the spreadsheet schema requires.
            worksheetPart.Worksheet = new Worksheet(
                BuildColumnWidths(devices, columns),
                sheetData);

            Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
            // The sheet is linked to its worksheet part through the relationship id, and SheetId
            // is 1 because the workbook has a single sheet.
            sheets.Append(new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Devices"
            });

            sheetData.Append(BuildRow(columns.Select(c => c.Header)));

            foreach (NetworkDevice device in devices)
            {
                sheetData.Append(BuildRow(columns.Select(c => c.GetValue(device))));
            }

            workbookPart.Workbook.Save();
            // All the work runs synchronously, so the returned task is already complete.
            return Task.CompletedTask;
        }

        private static void AddVisible(
            List<ExportColumn> columns,
            IReadOnlyList<bool> visibleColumns,
            int index,
            string header,
            Func<NetworkDevice, string> getValue)
        {
            if (index >= visibleColumns.Count || !visibleColumns[index])
                return;

            columns.Add(new ExportColumn(header, getValue));
        }

        private static Row BuildRow(IEnumerable<string> values)
        {
            Row row = new();

            foreach (string value in values)
            {
                // Inline strings keep the text inside each cell, so no shared string part is
                // needed, and every value, including dates and times, is stored as text.
                row.Append(new Cell
                {
                    DataType = CellValues.InlineString,
                    InlineString = new InlineString
                    {
                        Text = new Text(value ?? string.Empty)
                    }
                });
            }

            return row;
        }

        private static Columns BuildColumnWidths(
            IReadOnlyList<NetworkDevice> devices,
            IReadOnlyList<ExportColumn> columns)
        {
            Columns result = new();

            for (int i = 0; i < columns.Count; i++)
            {
                int width = Math.Max(
                    columns[i].Header.Length,
                    devices.Select(d => columns[i].GetValue(d)?.Length ?? 0)
                        .DefaultIfEmpty(0)
                        .Max()) + 2;

                result.Append(new Column
                {
                    Min = (uint)(i + 1),
                    Max = (uint)(i + 1),
                    Width = Math.Clamp(width, 10, 60),
                    CustomWidth = true
                });
            }

            return result;
        }

        private static string EscapeCsv(string value, string separator)
        {
            value ??= string.Empty;

            // A value is quoted only if it contains a quote, CR, LF or the separator, and inner
            // quotes are doubled, so say "hi" becomes "say ""hi""".
            return value.Contains('"') || value.Contains('\r') || value.Contains('\n') ||
                value.Contains(separator, StringComparison.Ordinal)
                ? $"\"{value.Replace("\"", "\"\"")}\""
                : value;
        }

        /// <summary>
        /// The fixed year-first pattern keeps the timestamps in chronological order when they are
        /// sorted as text.
        /// </summary>
        private static string FormatDateTime(DateTime value) =>
            value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);

        /// <summary>
        /// F0 rounds to whole milliseconds, so 12.6 becomes "13 ms", and a missing value becomes an
        /// empty cell.
        /// </summary>
        private static string FormatResponseTime(double? milliseconds) =>
            milliseconds.HasValue ? $"{milliseconds.Value:F0} ms" : string.Empty;
    }
}
