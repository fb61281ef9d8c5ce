// Stand-in for the Stimulsoft report renderer, which no registry serves: only the members this project calls.
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Stimulsoft.Report.Components;
using Stimulsoft.Report.Dictionary;
using Stimulsoft.Report.Export;

namespace Stimulsoft.Report;

/// <summary>
/// Load reads an XML layout for the report's name, its components (elements carrying a DataColumn) and the
/// connections it saved (the children of a Databases element). RegData registers tables; Render lays out text
/// lines listing every registered table; SaveDocument writes the rendered document, which in the stand-in is a
/// PDF.
/// </summary>
public class StiReport
{
    private readonly List<StiComponent> _components = new();
    private readonly List<DataTable> _tables = new();
    private List<string>? _renderedLines;
    private string _reportName = "Report";

    public StiDictionary Dictionary { get; } = new();

    public void Load(byte[] layout)
    {
        string text = Encoding.UTF8.GetString(layout ?? Array.Empty<byte>()).TrimStart('\uFEFF');
        XElement root;
        try
        {
            root = XDocument.Parse(text).Root!;
        }
        catch (XmlException ex)
        {
            throw new InvalidDataException("The report layout is not XML: " + ex.Message, ex);
        }

        _reportName = ValueOf(root, "ReportName")
            ?? root.Descendants().Where(e => e.Name.LocalName == "ReportName").Select(e => e.Value.Trim()).FirstOrDefault(v => v.Length > 0)
            ?? ValueOf(root, "Name")
            ?? root.Name.LocalName;

        _components.Clear();
        foreach (XElement element in root.Descendants())
        {
            string? dataColumn = ValueOf(element, "DataColumn");
            if (dataColumn == null)
            {
                continue;
            }
            string name = ValueOf(element, "Name") ?? element.Name.LocalName;
            bool isRichText = element.Name.LocalName.Contains("RichText", StringComparison.OrdinalIgnoreCase)
                || (ValueOf(element, "Type")?.Contains("RichText", StringComparison.OrdinalIgnoreCase) ?? false);
            _components.Add(isRichText ? new StiRichText { Name = name, DataColumn = dataColumn } : new StiComponent { Name = name });
        }

        Dictionary.Databases.Clear();
        foreach (XElement database in root.Descendants().Where(e => e.Name.LocalName == "Databases").SelectMany(e => e.Elements()))
        {
            Dictionary.Databases.Add(ValueOf(database, "Name") ?? ValueOf(database, "Alias") ?? database.Name.LocalName);
        }

        _renderedLines = null;
    }

    public IReadOnlyList<StiComponent> GetComponents()
    {
        return _components.ToList();
    }

    /// <summary>Registers every table of the data set under its name; a table of a name already registered replaces it.</summary>
    public void RegData(DataSet dataSet, bool clearExisting)
    {
        if (clearExisting)
        {
            _tables.Clear();
        }
        foreach (DataTable table in dataSet.Tables)
        {
            _tables.RemoveAll(t => t.TableName == table.TableName);
            _tables.Add(table);
        }
        _renderedLines = null;
    }

    public void Render()
    {
        var lines = new List<string>
        {
            _reportName,
            "Rendered " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                + " by the report renderer's stand-in, which validates no licence key",
            string.Empty
        };

        if (_tables.Count == 0)
        {
            lines.Add("No data was registered for this report.");
        }
        foreach (DataTable table in _tables)
        {
            AddTable(lines, table);
            lines.Add(string.Empty);
        }

        _renderedLines = lines;
    }

    /// <summary>Writes the rendered document (rendering first if needed) as a PDF.</summary>
    public void SaveDocument(Stream stream)
    {
        if (_renderedLines == null)
        {
            Render();
        }
        new StiPdfExportService().ExportPdf(_reportName, _renderedLines!, stream);
    }

    /// <summary>A table that fits the page width is drawn as a grid; a wider one lists each row's non-empty fields.</summary>
    private static void AddTable(List<string> lines, DataTable table)
    {
        string[] columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        string[][] rows = table.Rows.Cast<DataRow>()
            .Where(r => r.RowState != DataRowState.Deleted)
            .Select(r => columns.Select(c => Format(r[c])).ToArray())
            .ToArray();

        lines.Add($"{table.TableName} ({rows.Length} row{(rows.Length == 1 ? "" : "s")}, {columns.Length} column{(columns.Length == 1 ? "" : "s")})");
        if (columns.Length == 0)
        {
            return;
        }

        const int maxCellWidth = 40;
        int[] widths = columns.Select((c, i) => Math.Min(maxCellWidth, Math.Max(c.Length, rows.Select(r => r[i].Length).DefaultIfEmpty(0).Max()))).ToArray();
        if (widths.Sum() + 3 * (columns.Length - 1) <= StiPdfExportService.CharactersPerLine)
        {
            lines.Add(GridLine(columns, widths));
            lines.Add(string.Join("-+-", widths.Select(w => new string('-', w))));
            lines.AddRange(rows.Select(r => GridLine(r, widths)));
            return;
        }

        for (int i = 0; i < rows.Length; i++)
        {
            IEnumerable<string> fields = columns.Select((c, j) => (c, v: rows[i][j])).Where(f => f.v.Length > 0).Select(f => f.c + "=" + f.v);
            lines.Add($"  #{i + 1}: " + string.Join("; ", fields));
        }
    }

    private static string GridLine(string[] cells, int[] widths)
    {
        return string.Join(" | ", cells.Select((cell, i) => (cell.Length > widths[i] ? cell.Substring(0, widths[i] - 1) + "~" : cell).PadRight(widths[i]))).TrimEnd();
    }

    private static string Format(object? value)
    {
        string text = value switch
        {
            null or DBNull => string.Empty,
            DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            byte[] bytes => $"<{bytes.Length} bytes>",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? string.Empty
        };
        return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
    }

    /// <summary>An attribute or child element of that name (case ignored), when it has a non-empty value.</summary>
    private static string? ValueOf(XElement element, string name)
    {
        string? value = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value
            ?? element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value;
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
