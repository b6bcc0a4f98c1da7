/*
 * Builds an xlsx workbook in memory as a zip with one worksheet part per table, plus the
 * content-types list, the package relationships, the workbook and its relationships. The loop
 * numbers sheets from 1 so that each sheetId, relationship id and part name agree. The workbook
 * lists sheets by relationship id, workbook.xml.rels resolves those ids to the worksheet parts,
 * and [Content_Types].xml overrides each part's type. The archive must be disposed before the
 * bytes are read.
 */
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Dorveto.Features.Toolbox.Export;

/// <summary>Writes export tables as an Office Open XML workbook, one sheet per table, cells as inline strings.</summary>
public static class XlsxWriter
{
    public static byte[] Write(IReadOnlyList<ExportTable> tables)
    {
        using var stream = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing it
        // writes the zip's central directory, so ToArray must come after this block.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            var sheets = new StringBuilder();
            var rels = new StringBuilder();
            var types = new StringBuilder();
            // Table 1 becomes sheet1.xml with id rId1. This rId1 sits in the workbook's own
            // relationship file, so it does not clash with rId1 in _rels/.rels.
            for (int i = 1; i <= tables.Count; i++)
            {
                sheets.Append($"<sheet name=\"{X(tables[i - 1].Name)}\" sheetId=\"{i}\" r:id=\"rId{i}\"/>");
                rels.Append($"<Relationship Id=\"rId{i}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet{i}.xml\"/>");
                types.Append($"<Override PartName=\"/xl/worksheets/sheet{i}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                Entry(zip, $"xl/worksheets/sheet{i}.xml", Sheet(tables[i - 1]));
            }
            Entry(zip, "[Content_Types].xml",
                "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                types + "</Types>");
            Entry(zip, "_rels/.rels",
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Entry(zip, "xl/workbook.xml",
                "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                "<sheets>" + sheets + "</sheets></workbook>");
            Entry(zip, "xl/_rels/workbook.xml.rels",
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + rels + "</Relationships>");
        }
        return stream.ToArray();
    }

    private static string Sheet(ExportTable table)
    {
        var sb = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
        // The header row is written first, then the rows in their given order.
        foreach (var row in table.Rows.Prepend(table.Headers))
        {
            sb.Append("<row>");
            // Cells are written as text, so a value such as "=1+1" stays a literal string.
            foreach (string cell in row)
                sb.Append("<c t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(X(cell ?? "")).Append("</t></is></c>");
            sb.Append("</row>");
        }
        return sb.Append("</sheetData></worksheet>").ToString();
    }

    private static string X(string text) => SecurityElement.Escape(
        string.Concat(text.Where(c => c is '\t' or '\n' or '\r' || c >= ' ')));

    private static void Entry(ZipArchive zip, string name, string xml)
    {
        // Writes UTF-8 without a byte-order mark to match the declaration. Disposing the writer
        // closes the entry stream before the next entry is created.
        using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + xml);
    }
}
