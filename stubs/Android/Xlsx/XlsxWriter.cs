// Stands in for the small XLSX library the export uses (one worksheet of typed cells with number
// formats, bold fonts and column widths): it writes a valid Office Open XML workbook, a zip of
// the workbook, sheet, style and relationship parts.
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

namespace MeltaRo
{
    public enum CellType
    {
        Text,
        Number,
        Date,
        Formula,
    }

    public sealed class Font
    {
        public bool Bold { get; set; }
    }

    public sealed class XlsxCellStyle
    {
        public Font Font { get; } = new();
    }

    public sealed class Cell(CellType cellType, object value, string format)
    {
        public CellType CellType { get; } = cellType;
        public object Value { get; } = value;
        public string Format { get; } = format;
        public XlsxCellStyle XlsxCellStyle { get; } = new();
        public int Row { get; set; }
        public int Column { get; set; }
    }

    public sealed class Worksheet(string name)
    {
        public string Name { get; } = name;
        /// <summary>The cells by their A1 reference.</summary>
        public Dictionary<string, Cell> Cells { get; } = new();
        /// <summary>Column widths in characters, by zero-based column.</summary>
        public Dictionary<int, double> ColumnWidths { get; } = new();
    }

    public static class CellAddressHelper
    {
        /// <summary>The A1 reference of a zero-based column and row: (0, 0) is "A1", (27, 4) is "AB5".</summary>
        public static string ColRowToReference(int col, int row)
        {
            var name = "";
            for (col++; col > 0; col = (col - 1) / 26)
                name = (char)('A' + (col - 1) % 26) + name;
            return name + (row + 1).ToString(CultureInfo.InvariantCulture);
        }

        internal static (int Col, int Row) ReferenceToColRow(string reference)
        {
            int col = 0, i = 0;
            for (; char.IsLetter(reference[i]); i++)
                col = col * 26 + char.ToUpperInvariant(reference[i]) - 'A' + 1;
            return (col - 1, int.Parse(reference[i..], CultureInfo.InvariantCulture) - 1);
        }
    }

    public static class XlsxWriter
    {
        static readonly XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main",
            r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships",
            pr = "http://schemas.openxmlformats.org/package/2006/relationships",
            ct = "http://schemas.openxmlformats.org/package/2006/content-types";
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";

        static readonly Dictionary<string, int> builtInFormats = new()
        {
            ["General"] = 0, ["0"] = 1, ["0.00"] = 2, ["#,##0"] = 3, ["#,##0.00"] = 4, ["0%"] = 9, ["0.00%"] = 10,
            ["mm-dd-yy"] = 14, ["d-mmm-yy"] = 15, ["h:mm"] = 20, ["h:mm:ss"] = 21, ["m/d/yy h:mm"] = 22, ["@"] = 49,
        };

        public static void Save(Worksheet sheet, Stream stream)
        {
            var formats = new Dictionary<string, int>();
            var styles = new List<(int NumFmt, bool Bold)> { (0, false) };
            int StyleOf(Cell c)
            {
                var format = string.IsNullOrEmpty(c.Format) ? "General" : c.Format;
                if (!builtInFormats.TryGetValue(format, out int id) && !formats.TryGetValue(format, out id))
                    formats[format] = id = 164 + formats.Count;
                var style = (id, c.XlsxCellStyle.Font.Bold);
                int index = styles.IndexOf(style);
                if (index < 0)
                    styles.Add(style);
                return index < 0 ? styles.Count - 1 : index;
            }

            var rows = sheet.Cells
                .Select(kv => (Pos: CellAddressHelper.ReferenceToColRow(kv.Key), Ref: kv.Key, Cell: kv.Value))
                .GroupBy(c => c.Pos.Row).OrderBy(g => g.Key)
                .Select(g => new XElement(ns + "row", new XAttribute("r", g.Key + 1),
                    g.OrderBy(c => c.Pos.Col).Select(c => CellElement(c.Ref, c.Cell, StyleOf(c.Cell)))));
            var sheetData = new XElement(ns + "sheetData", rows);
            var worksheet = new XElement(ns + "worksheet",
                sheet.ColumnWidths.Count == 0 ? null : new XElement(ns + "cols", sheet.ColumnWidths.OrderBy(w => w.Key).Select(w =>
                    new XElement(ns + "col", new XAttribute("min", w.Key + 1), new XAttribute("max", w.Key + 1),
                        new XAttribute("width", w.Value.ToString(CultureInfo.InvariantCulture)), new XAttribute("customWidth", 1)))),
                sheetData);

            var stylesheet = new XElement(ns + "styleSheet",
                formats.Count == 0 ? null : new XElement(ns + "numFmts", new XAttribute("count", formats.Count),
                    formats.Select(f => new XElement(ns + "numFmt", new XAttribute("numFmtId", f.Value), new XAttribute("formatCode", f.Key)))),
                new XElement(ns + "fonts", new XAttribute("count", 2), Font(false), Font(true)),
                new XElement(ns + "fills", new XAttribute("count", 2), Fill("none"), Fill("gray125")),
                new XElement(ns + "borders", new XAttribute("count", 1), new XElement(ns + "border",
                    new XElement(ns + "left"), new XElement(ns + "right"), new XElement(ns + "top"), new XElement(ns + "bottom"), new XElement(ns + "diagonal"))),
                new XElement(ns + "cellStyleXfs", new XAttribute("count", 1), new XElement(ns + "xf", new XAttribute("numFmtId", 0), new XAttribute("fontId", 0), new XAttribute("fillId", 0), new XAttribute("borderId", 0))),
                new XElement(ns + "cellXfs", new XAttribute("count", styles.Count), styles.Select(s => new XElement(ns + "xf",
                    new XAttribute("numFmtId", s.NumFmt), new XAttribute("fontId", s.Bold ? 1 : 0), new XAttribute("fillId", 0), new XAttribute("borderId", 0),
                    new XAttribute("xfId", 0), s.NumFmt == 0 ? null : new XAttribute("applyNumberFormat", 1), s.Bold ? new XAttribute("applyFont", 1) : null))),
                new XElement(ns + "cellStyles", new XAttribute("count", 1), new XElement(ns + "cellStyle", new XAttribute("name", "Normal"), new XAttribute("xfId", 0), new XAttribute("builtinId", 0))));

            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, true);
            Part(zip, "[Content_Types].xml", new XElement(ct + "Types",
                new XElement(ct + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                new XElement(ct + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
                Override("/xl/workbook.xml", "spreadsheetml.sheet.main"),
                Override("/xl/worksheets/sheet1.xml", "spreadsheetml.worksheet"),
                Override("/xl/styles.xml", "spreadsheetml.styles")));
            Part(zip, "_rels/.rels", Relationships(("rId1", "officeDocument", "xl/workbook.xml")));
            Part(zip, "xl/workbook.xml", new XElement(ns + "workbook", new XAttribute(XNamespace.Xmlns + "r", r),
                new XElement(ns + "sheets", new XElement(ns + "sheet", new XAttribute("name", sheet.Name), new XAttribute("sheetId", 1), new XAttribute(r + "id", "rId1")))));
            Part(zip, "xl/_rels/workbook.xml.rels", Relationships(("rId1", "worksheet", "worksheets/sheet1.xml"), ("rId2", "styles", "styles.xml")));
            Part(zip, "xl/styles.xml", stylesheet);
            Part(zip, "xl/worksheets/sheet1.xml", worksheet);
        }

        static XElement CellElement(string reference, Cell cell, int style)
        {
            var c = new XElement(ns + "c", new XAttribute("r", reference), style == 0 ? null : new XAttribute("s", style));
            switch (cell.CellType)
            {
                case CellType.Text:
                    c.Add(new XAttribute("t", "inlineStr"), new XElement(ns + "is", new XElement(ns + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), cell.Value?.ToString() ?? "")));
                    break;
                case CellType.Formula:
                    c.Add(new XElement(ns + "f", cell.Value?.ToString()?.TrimStart('=')));
                    break;
                default:
                    var number = cell.Value is DateTime d ? d.ToOADate() : Convert.ToDouble(cell.Value, CultureInfo.InvariantCulture);
                    c.Add(new XElement(ns + "v", number.ToString("R", CultureInfo.InvariantCulture)));
                    break;
            }
            return c;
        }

        static XElement Font(bool bold) => new(ns + "font", bold ? new XElement(ns + "b") : null, new XElement(ns + "sz", new XAttribute("val", 11)), new XElement(ns + "name", new XAttribute("val", "Calibri")));

        static XElement Fill(string pattern) => new(ns + "fill", new XElement(ns + "patternFill", new XAttribute("patternType", pattern)));

        static XElement Override(string part, string type) => new(ct + "Override", new XAttribute("PartName", part), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument." + type + "+xml"));

        static XElement Relationships(params (string Id, string Type, string Target)[] rels)
            => new(pr + "Relationships", rels.Select(x => new XElement(pr + "Relationship", new XAttribute("Id", x.Id), new XAttribute("Type", rel + x.Type), new XAttribute("Target", x.Target))));

        static void Part(ZipArchive zip, string name, XElement root)
        {
            using var s = zip.CreateEntry(name).Open();
            new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(s, SaveOptions.DisableFormatting);
        }
    }
}
