// Stand-in for the Stimulsoft report renderer, which no registry serves: only the members this project calls.
using System.Globalization;
using System.Text;

namespace Stimulsoft.Report.Export;

/// <summary>
/// Empty in this stub and never read by the export below, unlike Stimulsoft's PDF export settings
/// class, which carries options that shape the PDF it writes.
/// </summary>
public class StiPdfExportSettings
{
}

/// <summary>
/// Writes a rendered report as a PDF 1.4 file: A4 landscape pages of text lines in the standard Courier font,
/// with a page number at the foot of each page.
/// </summary>
public class StiPdfExportService
{
    private const float PageWidth = 842f;
    private const float PageHeight = 595f;
    private const float Margin = 36f;
    private const float FontSize = 8f;
    private const float Leading = 10f;

    internal const int CharactersPerLine = (int)((PageWidth - 2 * Margin) / (FontSize * 0.6f));
    private const int LinesPerPage = (int)((PageHeight - 2 * Margin - Leading) / Leading);

    /// <summary>
    /// Takes a title and plain text lines in place of a rendered report, and writes them as fixed
    /// A4 landscape pages of Courier text with a page footer. Stimulsoft's service instead exports
    /// the report's rendered pages with their own layout.
    /// </summary>
    internal void ExportPdf(string title, IReadOnlyList<string> lines, Stream stream)
    {
        var pages = new List<List<string>>();
        foreach (string line in lines.SelectMany(Wrap))
        {
            if (pages.Count == 0 || pages[^1].Count == LinesPerPage)
            {
                pages.Add(new List<string>());
            }
            pages[^1].Add(line);
        }
        if (pages.Count == 0)
        {
            pages.Add(new List<string>());
        }

        // Objects: 1 catalog, 2 page tree, 3 font, 4 info, then a page and its content stream for each page.
        var objects = new List<byte[]>
        {
            Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
            Ascii("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>"),
            Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"),
            Concat(Ascii("<< /Title "), PdfString(title), Ascii(" /Producer "), PdfString("Stimulsoft stand-in"),
                Ascii(" /CreationDate (D:" + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z) >>"))
        };

        for (int i = 0; i < pages.Count; i++)
        {
            byte[] content = PageContent(pages[i], i + 1, pages.Count);
            objects.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Number(PageWidth) + " " + Number(PageHeight) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R >>"));
            objects.Add(Concat(Ascii("<< /Length " + content.Length + " >>\nstream\n"), content, Ascii("\nendstream")));
        }

        using var pdf = new MemoryStream();
        Write(pdf, Ascii("%PDF-1.4\n%\u00E2\u00E3\u00CF\u00D3\n"));
        var offsets = new List<long>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Position);
            Write(pdf, Ascii((i + 1) + " 0 obj\n"));
            Write(pdf, objects[i]);
            Write(pdf, Ascii("\nendobj\n"));
        }

        long xref = pdf.Position;
        var trailer = new StringBuilder();
        trailer.Append("xref\n0 ").Append(objects.Count + 1).Append('\n');
        trailer.Append("0000000000 65535 f \n");
        foreach (long offset in offsets)
        {
            trailer.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        }
        trailer.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info 4 0 R >>\n");
        trailer.Append("startxref\n").Append(xref).Append("\n%%EOF\n");
        Write(pdf, Ascii(trailer.ToString()));

        pdf.Position = 0;
        pdf.CopyTo(stream);
    }

    private static byte[] PageContent(List<string> lines, int pageNumber, int pageCount)
    {
        var content = new List<byte[]>
        {
            Ascii("BT\n/F1 " + Number(FontSize) + " Tf\n" + Number(Leading) + " TL\n" + Number(Margin) + " " + Number(PageHeight - Margin - FontSize) + " Td\n")
        };
        foreach (string line in lines)
        {
            content.Add(PdfString(line));
            content.Add(Ascii(" Tj T*\n"));
        }
        content.Add(Ascii("ET\nBT\n/F1 " + Number(FontSize) + " Tf\n" + Number(Margin) + " " + Number(Margin / 2) + " Td\n"));
        content.Add(PdfString("Page " + pageNumber + " of " + pageCount));
        content.Add(Ascii(" Tj\nET"));
        return Concat(content.ToArray());
    }

    private static IEnumerable<string> Wrap(string line)
    {
        line = (line ?? string.Empty).Replace("\t", "    ");
        if (line.Length <= CharactersPerLine)
        {
            yield return line;
            yield break;
        }
        // Breaks after the last space that fits, or mid-word when a word is longer than half a line.
        int start = 0;
        while (line.Length - start > CharactersPerLine)
        {
            int space = line.LastIndexOf(' ', start + CharactersPerLine - 1, CharactersPerLine);
            int end = space > start + CharactersPerLine / 2 ? space + 1 : start + CharactersPerLine;
            yield return line.Substring(start, end - start).TrimEnd();
            start = end;
        }
        yield return line.Substring(start);
    }

    /// <summary>A literal string in WinAnsi bytes: characters outside Latin-1 become '?', and ( ) \ are escaped.</summary>
    private static byte[] PdfString(string text)
    {
        var bytes = new List<byte> { (byte)'(' };
        foreach (char c in text ?? string.Empty)
        {
            char shown = c < ' ' ? ' ' : (c < 0x7F || (c >= 0xA0 && c <= 0xFF)) ? c : '?';
            if (shown == '(' || shown == ')' || shown == '\\')
            {
                bytes.Add((byte)'\\');
            }
            bytes.Add((byte)shown);
        }
        bytes.Add((byte)')');
        return bytes.ToArray();
    }

    private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    private static byte[] Ascii(string text) => Encoding.Latin1.GetBytes(text);

    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    private static void Write(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);
}
