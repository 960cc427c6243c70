// AsposeStandIn, Cells part: stands in for the Aspose.Cells members that src/ calls (Workbook, Worksheet,
// Cells, Cell, Style, comments, merges, sheet copies, formulas), handing the real work on to NPOI 2.7.2.
// Indexes are 0-based; a workbook loads .xls or .xlsx by its content and saves by the file's extension.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.SS.Formula.Eval;
using NAlign = NPOI.SS.UserModel.HorizontalAlignment;
using NVAlign = NPOI.SS.UserModel.VerticalAlignment;

namespace Aspose.Cells
{
    public enum TextAlignmentType { General, Center, Left, Right, Top, Bottom }
    public enum BorderType { TopBorder, BottomBorder, LeftBorder, RightBorder }
    public enum CellBorderType { None, Thin }   // same numbers as NPOI BorderStyle; other NPOI values pass through
    public enum SheetType { Worksheet }
    public enum BackgroundType { None, Solid }

    public class Workbook
    {
        internal IWorkbook wb;
        readonly Dictionary<ISheet, Worksheet> sheets = new Dictionary<ISheet, Worksheet>();

        public Workbook(string path)
        {
            using (var ms = new MemoryStream(File.ReadAllBytes(path)))
                wb = WorkbookFactory.Create(ms);   // OLE2 (.xls) or OOXML (.xlsx), whatever the name says
        }

        public WorksheetCollection Worksheets { get { return new WorksheetCollection(this); } }

        public Style CreateStyle() { return Style.From(Style.Default(wb), wb); }

        internal Worksheet Wrap(ISheet s)
        {
            if (s == null) return null;
            Worksheet w;
            if (!sheets.TryGetValue(s, out w)) sheets[s] = w = new Worksheet(this, s);
            return w;
        }

        internal void Rewrap(Worksheet w, ISheet s) { sheets.Remove(w.sheet); w.sheet = s; sheets[s] = w; }

        public void CalculateFormula() { Calc(wb); }

        static void Calc(IWorkbook b)
        {
            var ev = b.GetCreationHelper().CreateFormulaEvaluator();
            for (int i = 0; i < b.NumberOfSheets; i++)
                foreach (IRow r in b.GetSheetAt(i))
                    foreach (ICell c in r)
                        if (c.CellType == CellType.Formula)
                            try { ev.EvaluateFormulaCell(c); } catch (Exception) { }
        }

        public void Save(string path)
        {
            bool xlsx = !string.Equals(Path.GetExtension(path), ".xls", StringComparison.OrdinalIgnoreCase);
            IWorkbook o = wb;
            if (xlsx != (wb is XSSFWorkbook)) o = Convert(wb, xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook());
            int a = Math.Max(0, Math.Min(o.ActiveSheetIndex, o.NumberOfSheets - 1));
            for (int i = 0; i < o.NumberOfSheets; i++) o.GetSheetAt(i).IsSelected = i == a;
            if (o.NumberOfSheets > 0) { o.SetActiveSheet(a); o.FirstVisibleTab = 0; }
            Calc(o);
            var cw = o is XSSFWorkbook ? ((XSSFWorkbook)o).GetCTWorkbook() : null;
            if (cw != null) (cw.calcPr ?? (cw.calcPr = new NPOI.OpenXmlFormats.Spreadsheet.CT_CalcPr())).fullCalcOnLoad = true;
            using (var ms = new MemoryStream())
            {
                o.Write(ms, true);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        // .xls content saved as .xlsx (or back): copy sheets, cells, styles, merges, sizes and comments.
        static IWorkbook Convert(IWorkbook s, IWorkbook d)
        {
            for (int i = 0; i < s.NumberOfSheets; i++) d.CreateSheet(s.GetSheetName(i));
            for (int i = 0; i < s.NumberOfSheets; i++) CopySheet(s.GetSheetAt(i), d.GetSheetAt(i));
            if (s.NumberOfSheets > 0) d.SetActiveSheet(s.ActiveSheetIndex);
            return d;
        }

        static void CopySheet(ISheet s, ISheet d)
        {
            IWorkbook sw = s.Workbook, dw = d.Workbook;
            var map = new Dictionary<short, ICellStyle>();
            Func<ICellStyle, ICellStyle> st = cs =>
            {
                ICellStyle r;
                if (!map.TryGetValue(cs.Index, out r)) map[cs.Index] = r = Style.From(cs, sw).For(dw);
                return r;
            };
            d.DefaultColumnWidth = s.DefaultColumnWidth;
            d.DefaultRowHeight = s.DefaultRowHeight;
            int maxCol = 0;
            IDrawing dr = null;
            foreach (IRow r in s)
            {
                IRow n = d.CreateRow(r.RowNum);
                if (r.Height != s.DefaultRowHeight) n.Height = r.Height;
                if (r.RowStyle != null) n.RowStyle = st(r.RowStyle);
                maxCol = Math.Max(maxCol, r.LastCellNum);
                foreach (ICell c in r)
                {
                    ICell x = n.CreateCell(c.ColumnIndex);
                    x.CellStyle = st(c.CellStyle);
                    switch (c.CellType)
                    {
                        case CellType.Numeric: x.SetCellValue(c.NumericCellValue); break;
                        case CellType.String: x.SetCellValue(c.StringCellValue); break;
                        case CellType.Boolean: x.SetCellValue(c.BooleanCellValue); break;
                        case CellType.Error: x.SetCellErrorValue(c.ErrorCellValue); break;
                        case CellType.Formula: try { x.SetCellFormula(c.CellFormula); } catch (Exception) { x.SetCellErrorValue(FormulaError.REF.Code); } break;
                    }
                    if (c.CellComment != null)
                    {
                        dr = dr ?? d.CreateDrawingPatriarch();
                        Comment.Make(d, dr, x, c.CellComment.String.String);
                    }
                }
            }
            for (int c = 0; c < Math.Max(maxCol, 32); c++)
            {
                d.SetColumnWidth(c, s.GetColumnWidth(c));
                if (s.IsColumnHidden(c)) d.SetColumnHidden(c, true);
            }
            for (int i = 0; i < s.NumMergedRegions; i++) d.AddMergedRegionUnsafe(s.GetMergedRegion(i));
            d.PrintSetup.Landscape = s.PrintSetup.Landscape;
            d.PrintSetup.PaperSize = s.PrintSetup.PaperSize;
            d.PrintSetup.Scale = s.PrintSetup.Scale;
            d.PrintSetup.FitWidth = s.PrintSetup.FitWidth;
            d.PrintSetup.FitHeight = s.PrintSetup.FitHeight;
            d.FitToPage = s.FitToPage;
            foreach (MarginType m in new[] { MarginType.LeftMargin, MarginType.RightMargin, MarginType.TopMargin, MarginType.BottomMargin })
                d.SetMargin(m, s.GetMargin(m));
        }
    }

    public class WorksheetCollection
    {
        readonly Workbook book;
        internal WorksheetCollection(Workbook b) { book = b; }
        IWorkbook wb { get { return book.wb; } }

        public int Count { get { return wb.NumberOfSheets; } }
        public Worksheet this[int index] { get { return book.Wrap(wb.GetSheetAt(index)); } }
        public Worksheet this[string name] { get { return book.Wrap(wb.GetSheet(name)); } }

        // Appends a full copy of the sheet at the end (NPOI names it "<name> (2)").
        public int AddCopy(int sheetIndex)
        {
            wb.CloneSheet(sheetIndex);
            return wb.NumberOfSheets - 1;
        }

        // Inserts a blank sheet at index; later sheets move right.
        public Worksheet Insert(int index, SheetType type)
        {
            int n = wb.NumberOfSheets + 1;
            while (wb.GetSheet("Sheet" + n) != null) n++;
            ISheet s = wb.CreateSheet("Sheet" + n);
            wb.SetSheetOrder(s.SheetName, index);
            return book.Wrap(s);
        }

        public void RemoveAt(int index) { wb.RemoveSheetAt(index); }
    }

    public class Worksheet
    {
        readonly Workbook book;
        internal ISheet sheet;
        CommentCollection comments;
        readonly Cells cells;
        internal Worksheet(Workbook b, ISheet s) { book = b; sheet = s; cells = new Cells(this); }

        public string Name
        {
            get { return sheet.SheetName; }
            set { sheet.Workbook.SetSheetName(sheet.Workbook.GetSheetIndex(sheet), value); }
        }

        public Cells Cells { get { return cells; } }
        public CommentCollection Comments { get { return comments ?? (comments = new CommentCollection(sheet)); } }

        // Makes this sheet a copy of source (contents, formats, sizes, merges); it keeps its own place and name.
        public void Copy(Worksheet source)
        {
            IWorkbook wb = sheet.Workbook;
            // Only sheets of the same workbook can be copied in this stub, which throws
            // NotSupportedException otherwise; Aspose.Cells' Worksheet.Copy also accepts a source
            // sheet from another workbook.
            if (source.sheet.Workbook != wb) throw new NotSupportedException("Worksheet.Copy: 只支持同一工作簿内复制");
            string name = sheet.SheetName;
            int at = wb.GetSheetIndex(sheet);
            ISheet c = wb.CloneSheet(wb.GetSheetIndex(source.sheet));
            wb.RemoveSheetAt(wb.GetSheetIndex(sheet));
            wb.SetSheetOrder(c.SheetName, at);
            wb.SetSheetName(at, name);
            book.Rewrap(this, c);
            comments = null;
            cells.columns = -1;
        }

        // Row/column fitting estimates text size from character counts (no font measuring on the server).
        internal static double TextWidth(string s, double pts)
        {
            double w = 0;
            foreach (char ch in s) w += ch >= 0x2E80 ? 2.0 : 1.05;
            return w * pts / 11.0;
        }

        internal static string Text(ICell c)
        {
            if (c == null) return "";
            object v = new Cell(c.Sheet, c.RowIndex, c.ColumnIndex).Value;
            return v == null ? "" : v is double ? ((double)v).ToString(c.CellStyle.GetDataFormatString() == "0.00" ? "0.00" : "G", CultureInfo.InvariantCulture) : v.ToString();
        }

        public void AutoFitRow(int rowIndex)
        {
            IRow r = sheet.GetRow(rowIndex);
            if (r == null) return;
            double h = 0;
            foreach (ICell c in r)
            {
                string t = Text(c);
                if (t == "" || InMerge(sheet, c.RowIndex, c.ColumnIndex) != null) continue;
                double pts = c.CellStyle.GetFont(sheet.Workbook).FontHeightInPoints;
                double colW = sheet.GetColumnWidth(c.ColumnIndex) / 256.0;
                int lines = 0;
                foreach (string line in t.Split('\n'))
                    lines += c.CellStyle.WrapText ? Math.Max(1, (int)Math.Ceiling(TextWidth(line, pts) / Math.Max(1, colW - 1))) : 1;
                if (!c.CellStyle.WrapText) lines = 1;
                h = Math.Max(h, lines * pts * 1.3 + 2);
            }
            if (h > 0) r.HeightInPoints = (float)Math.Min(409, h);
        }

        public void AutoFitColumn(int columnIndex)
        {
            double w = 0;
            foreach (IRow r in sheet)
            {
                ICell c = r.GetCell(columnIndex);
                string t = Text(c);
                CellRangeAddress m;
                if (t == "" || ((m = InMerge(sheet, c.RowIndex, columnIndex)) != null && m.FirstColumn != m.LastColumn)) continue;
                double pts = c.CellStyle.GetFont(sheet.Workbook).FontHeightInPoints;
                foreach (string line in t.Split('\n')) w = Math.Max(w, TextWidth(line, pts));
            }
            if (w > 0) sheet.SetColumnWidth(columnIndex, (int)Math.Min(255 * 256, (w + 2) * 256));
        }

        public void AutoFitColumns()
        {
            int n = 0;
            foreach (IRow r in sheet) n = Math.Max(n, r.LastCellNum);
            for (int c = 0; c < n; c++) AutoFitColumn(c);
        }

        internal static CellRangeAddress InMerge(ISheet s, int row, int col)
        {
            for (int i = 0; i < s.NumMergedRegions; i++)
            {
                CellRangeAddress m = s.GetMergedRegion(i);
                if (m.IsInRange(row, col)) return m;
            }
            return null;
        }
    }

    public class Cells
    {
        readonly Worksheet ws;
        internal int columns = -1;   // cached Columns.Count, reset by every write
        internal Cells(Worksheet w) { ws = w; }
        internal ISheet sheet { get { return ws.sheet; } }

        /// <summary>
        /// The indexer returns a view and creates nothing in this stub; a cell is made only when it
        /// is written. Aspose.Cells' indexer instantiates the cell as soon as it is accessed.
        /// </summary>
        public Cell this[int row, int column] { get { return new Cell(sheet, row, column, this); } }
        public RowCollection Rows { get { return new RowCollection(sheet); } }
        public ColumnCollection Columns { get { return new ColumnCollection(this); } }

        // Arguments are the first cell and the size; merges the area overlaps replace are removed first.
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            var a = new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1);
            for (int i = sheet.NumMergedRegions - 1; i >= 0; i--)
                if (sheet.GetMergedRegion(i).Intersects(a)) sheet.RemoveMergedRegion(i);
            if (a.NumberOfCells > 1) sheet.AddMergedRegion(a);
        }

        public void SetRowHeight(int row, double height)
        {
            (sheet.GetRow(row) ?? sheet.CreateRow(row)).HeightInPoints = (float)height;
        }

        public double GetRowHeight(int row)
        {
            IRow r = sheet.GetRow(row);
            return r != null ? r.HeightInPoints : sheet.DefaultRowHeightInPoints;
        }
    }

    // Rows.Count / Columns.Count: bounds for 0-based scans (last used index + 1).
    public class RowCollection
    {
        readonly ISheet sheet;
        internal RowCollection(ISheet s) { sheet = s; }
        /// <summary>
        /// In this stub the count is the last used row index plus one, counting blank rows in
        /// between. In Aspose.Cells, Rows.Count counts only the rows that have been instantiated,
        /// which can be fewer.
        /// </summary>
        public int Count { get { return sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1; } }
    }

    public class ColumnCollection
    {
        readonly Cells cells;
        internal ColumnCollection(Cells c) { cells = c; }
        public int Count
        {
            get
            {
                if (cells.columns >= 0) return cells.columns;
                int n = 0;
                foreach (IRow r in cells.sheet) n = Math.Max(n, (int)r.LastCellNum);
                return cells.columns = n;
            }
        }
    }

    public class Cell
    {
        internal readonly ISheet sheet;
        readonly int row, col;
        readonly Cells owner;
        internal Cell(ISheet s, int r, int c, Cells o = null) { sheet = s; row = r; col = c; owner = o; }

        ICell Get() { IRow r = sheet.GetRow(row); return r == null ? null : r.GetCell(col); }
        ICell Make()
        {
            if (owner != null) owner.columns = -1;
            IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
            return r.GetCell(col) ?? r.CreateCell(col);
        }

        // null for empty cells; numbers as double (DateTime when date-formatted); formulas give their cached result.
        public object Value
        {
            get
            {
                ICell c = Get();
                if (c == null) return null;
                CellType t = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                switch (t)
                {
                    case CellType.Numeric:
                        if (DateUtil.IsCellDateFormatted(c)) return c.DateCellValue;
                        return c.NumericCellValue;
                    case CellType.String: return c.StringCellValue == "" ? null : c.StringCellValue;
                    case CellType.Boolean: return c.BooleanCellValue;
                    case CellType.Error: return ErrorEval.GetText(c.ErrorCellValue);
                    default: return null;
                }
            }
        }

        public void PutValue(string value)
        {
            if (value == null) Make().SetBlank(); else Make().SetCellValue(value);
        }

        // isConverted: a string that reads as a number is stored as a number.
        public void PutValue(string value, bool isConverted)
        {
            double d;
            if (isConverted && value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                Make().SetCellValue(d);
            else PutValue(value);
        }

        public string Formula
        {
            set
            {
                ICell c = Make();
                string f = value.StartsWith("=") ? value.Substring(1) : value;
                try { c.SetCellFormula(f); }
                catch (Exception)
                {
                    // e.g. a reference to a sheet that does not exist: the cell shows #REF!
                    c.SetCellErrorValue(FormulaError.REF.Code);
                }
            }
        }

        public void SetStyle(Style style) { Make().CellStyle = style.For(sheet.Workbook); }

        public Style GetStyle()
        {
            ICell c = Get();
            return Style.From(c != null ? c.CellStyle : Style.Default(sheet.Workbook), sheet.Workbook);
        }

        // The style the cell shows: its own, else its row's, else its column's.
        public Style GetDisplayStyle()
        {
            // In this stub the display style falls back only to the row or column style.
            // Aspose.Cells' GetDisplayStyle also applies effects such as conditional formatting
            // and table styles.
            ICell c = Get();
            IRow r = sheet.GetRow(row);
            ICellStyle s = c != null ? c.CellStyle : r != null && r.RowStyle != null ? r.RowStyle : sheet.GetColumnStyle(col);
            return Style.From(s ?? Style.Default(sheet.Workbook), sheet.Workbook);
        }

        public bool IsMerged { get { return Worksheet.InMerge(sheet, row, col) != null; } }

        public Range GetMergedRange()
        {
            CellRangeAddress m = Worksheet.InMerge(sheet, row, col);
            return m == null ? null : new Range(m);
        }
    }

    public class Range
    {
        readonly CellRangeAddress area;
        internal Range(CellRangeAddress a) { area = a; }
        public int ColumnCount { get { return area.LastColumn - area.FirstColumn + 1; } }
    }

    public class CommentCollection
    {
        readonly ISheet sheet;
        readonly List<Comment> list = new List<Comment>();
        IDrawing drawing;
        internal CommentCollection(ISheet s) { sheet = s; }

        public int Add(int row, int column)
        {
            drawing = drawing ?? sheet.CreateDrawingPatriarch();
            IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
            list.Add(new Comment(Comment.Make(sheet, drawing, r.GetCell(column) ?? r.CreateCell(column), ""), sheet));
            return list.Count - 1;
        }

        /// <summary>
        /// This stub indexes only comments added through Add on this collection instance; comments
        /// already in the loaded file are not listed. Aspose.Cells' Comments collection includes
        /// them.
        /// </summary>
        public Comment this[int index] { get { return list[index]; } }
    }

    public class Comment
    {
        readonly IComment c;
        readonly ISheet sheet;
        internal Comment(IComment x, ISheet s) { c = x; sheet = s; }

        internal static IComment Make(ISheet s, IDrawing d, ICell cell, string text)
        {
            ICreationHelper h = s.Workbook.GetCreationHelper();
            IClientAnchor a = h.CreateClientAnchor();
            a.Col1 = cell.ColumnIndex + 1; a.Col2 = cell.ColumnIndex + 5;
            a.Row1 = cell.RowIndex; a.Row2 = cell.RowIndex + 6;
            IComment m = d.CreateCellComment(a);
            m.String = h.CreateRichTextString(text);
            cell.CellComment = m;
            return m;
        }

        public string Note
        {
            get { return c.String.String; }
            set { c.String = sheet.Workbook.GetCreationHelper().CreateRichTextString(value); }
        }
    }

    // A cell format as a plain value, tied to no workbook: SetStyle turns it into an NPOI cell style of the
    // target workbook (cached per workbook, so equal styles share one NPOI style).
    public class Style
    {
        internal string fontName = "宋体";
        internal double fontSize = 11;
        internal bool bold, italic;
        internal short fontColor = IndexedColors.Automatic.Index;
        internal FontUnderlineType underline;
        internal NAlign hAlign;
        internal NVAlign vAlign = NVAlign.Bottom;
        internal bool wrap;
        internal string format = "General";
        internal FillPattern pattern;
        internal byte[] fill;   // rgb, null = automatic
        internal BorderStyle[] border = new BorderStyle[4];
        internal short[] borderColor = { 64, 64, 64, 64 };
        internal ICellStyle baseStyle;   // the NPOI style it was read from, for settings not modelled here
        internal IWorkbook baseBook;

        static readonly ConditionalWeakTable<IWorkbook, Dictionary<string, ICellStyle>> cache =
            new ConditionalWeakTable<IWorkbook, Dictionary<string, ICellStyle>>();

        public Font Font { get { return new Font(this); } }
        public BorderCollection Borders { get { return new BorderCollection(this); } }

        public TextAlignmentType HorizontalAlignment
        {
            set { hAlign = value == TextAlignmentType.Center ? NAlign.Center : value == TextAlignmentType.Left ? NAlign.Left : value == TextAlignmentType.Right ? NAlign.Right : NAlign.General; }
        }

        public TextAlignmentType VerticalAlignment
        {
            set { vAlign = value == TextAlignmentType.Center ? NVAlign.Center : value == TextAlignmentType.Top ? NVAlign.Top : NVAlign.Bottom; }
        }

        public bool IsTextWrapped { get { return wrap; } set { wrap = value; } }

        // Built-in number format index (2 = "0.00").
        public int Number { set { format = BuiltinFormats.GetBuiltinFormat(value) ?? "General"; } }

        public System.Drawing.Color ForegroundColor { set { fill = new[] { value.R, value.G, value.B }; } }

        public BackgroundType Pattern
        {
            set { pattern = value == BackgroundType.Solid ? FillPattern.SolidForeground : FillPattern.NoFill; }
        }

        public void Copy(Style source)
        {
            fontName = source.fontName; fontSize = source.fontSize; bold = source.bold; italic = source.italic;
            fontColor = source.fontColor; underline = source.underline; hAlign = source.hAlign; vAlign = source.vAlign;
            wrap = source.wrap; format = source.format; pattern = source.pattern; fill = source.fill;
            border = (BorderStyle[])source.border.Clone(); borderColor = (short[])source.borderColor.Clone();
            baseStyle = source.baseStyle; baseBook = source.baseBook;
        }

        // The format of a cell that has none (in .xls the first 15 entries are named styles, 15 is the default).
        internal static ICellStyle Default(IWorkbook wb) { return wb.GetCellStyleAt((short)(wb is HSSFWorkbook && wb.NumCellStyles > 15 ? 15 : 0)); }

        internal static Style From(ICellStyle cs, IWorkbook wb)
        {
            IFont f = cs.GetFont(wb);
            var s = new Style
            {
                fontName = f.FontName, fontSize = f.FontHeightInPoints, bold = f.IsBold, italic = f.IsItalic,
                fontColor = f.Color, underline = f.Underline, hAlign = cs.Alignment, vAlign = cs.VerticalAlignment,
                wrap = cs.WrapText, format = cs.GetDataFormatString() ?? "General", pattern = PatternOf(cs, wb),
                border = new[] { cs.BorderTop, cs.BorderBottom, cs.BorderLeft, cs.BorderRight },
                borderColor = new[] { cs.TopBorderColor, cs.BottomBorderColor, cs.LeftBorderColor, cs.RightBorderColor },
                baseStyle = cs, baseBook = wb
            };
            var xs = cs as XSSFCellStyle;
            if (xs != null && xs.FillForegroundXSSFColor != null) s.fill = xs.FillForegroundXSSFColor.RGB;
            var hw = wb as HSSFWorkbook;
            if (hw != null && cs.FillForegroundColor != IndexedColors.Automatic.Index)
            {
                var c = hw.GetCustomPalette().GetColor(cs.FillForegroundColor);
                if (c != null) s.fill = c.RGB;
            }
            return s;
        }

        // patternType is optional in .xlsx (<patternFill/>, as openpyxl writes the default fill): none is no fill
        static FillPattern PatternOf(ICellStyle cs, IWorkbook wb)
        {
            var xs = cs as XSSFCellStyle;
            if (xs == null) return cs.FillPattern;
            var pf = ((XSSFWorkbook)wb).GetStylesSource().GetFillAt((int)xs.GetCoreXf().fillId).GetCTFill().patternFill;
            return pf != null && pf.IsSetPatternType() ? cs.FillPattern : FillPattern.NoFill;
        }

        internal ICellStyle For(IWorkbook wb)
        {
            bool useBase = baseStyle != null && baseBook == wb;
            string key = string.Join("|", fontName, fontSize, bold, italic, fontColor, underline, hAlign, vAlign, wrap, format, pattern,
                fill == null ? "" : BitConverter.ToString(fill), string.Join(",", border), string.Join(",", borderColor),
                useBase ? baseStyle.Index : -1);
            var d = cache.GetOrCreateValue(wb);
            ICellStyle cs;
            if (d.TryGetValue(key, out cs)) return cs;
            cs = wb.CreateCellStyle();
            if (useBase) cs.CloneStyleFrom(baseStyle);
            short h = (short)Math.Round(fontSize * 20);
            IFont f = wb.FindFont(bold, fontColor, h, fontName, italic, false, FontSuperScript.None, underline);
            if (f == null)
            {
                f = wb.CreateFont();
                f.FontName = fontName; f.FontHeight = h; f.IsBold = bold; f.IsItalic = italic;
                f.Color = fontColor; f.Underline = underline;
            }
            cs.SetFont(f);
            cs.Alignment = hAlign; cs.VerticalAlignment = vAlign; cs.WrapText = wrap;
            cs.DataFormat = wb.CreateDataFormat().GetFormat(format);
            cs.BorderTop = border[0]; cs.BorderBottom = border[1]; cs.BorderLeft = border[2]; cs.BorderRight = border[3];
            cs.TopBorderColor = borderColor[0]; cs.BottomBorderColor = borderColor[1];
            cs.LeftBorderColor = borderColor[2]; cs.RightBorderColor = borderColor[3];
            if (fill != null)
            {
                if (cs is XSSFCellStyle) ((XSSFCellStyle)cs).SetFillForegroundColor(new XSSFColor(fill));
                else cs.FillForegroundColor = ((HSSFWorkbook)wb).GetCustomPalette().FindSimilarColor(fill[0], fill[1], fill[2]).Indexed;
            }
            cs.FillPattern = pattern;
            d[key] = cs;
            return cs;
        }
    }

    public class Font
    {
        readonly Style s;
        internal Font(Style style) { s = style; }
        public string Name { get { return s.fontName; } set { s.fontName = value; } }
        public double Size { get { return s.fontSize; } set { s.fontSize = value; } }
        public bool IsBold { get { return s.bold; } set { s.bold = value; } }
    }

    public class BorderCollection
    {
        readonly Style s;
        internal BorderCollection(Style style) { s = style; }
        public Border this[BorderType type] { get { return new Border(s, (int)type); } }
    }

    public class Border
    {
        readonly Style s;
        readonly int side;   // 0 top, 1 bottom, 2 left, 3 right
        internal Border(Style style, int i) { s = style; side = i; }
        public CellBorderType LineStyle
        {
            get { return (CellBorderType)s.border[side]; }
            set { s.border[side] = (BorderStyle)(int)value; }
        }
    }
}
