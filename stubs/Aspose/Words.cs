// AsposeStandIn, Words part: stands in for the Aspose.Words members that src/ calls (Document, its sections,
// paragraphs and bookmarks, DocumentBuilder writing at bookmarks and building tables), handing the real work
// on to NPOI 2.7.2 (XWPF). Only .docx can be read: an old binary .doc gets a clear NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;
using NParaAlign = NPOI.XWPF.UserModel.ParagraphAlignment;

namespace Aspose.Words.Drawing
{
    // src/ imports this namespace but uses nothing from it.
    internal static class NamespaceMarker { }
}

namespace Aspose.Words.Tables
{
    public enum CellVerticalAlignment { Top, Center, Bottom }
    public enum CellMerge { None }
}

namespace Aspose.Words
{
    using Aspose.Words.Tables;

    public enum Underline { None, Single }
    public enum LineStyle { None, Single }
    public enum ParagraphAlignment { Left, Center, Right }

    public class Document
    {
        internal XWPFDocument doc;
        internal readonly List<CT_Tbl> built = new List<CT_Tbl>();

        public Document(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            // Aspose.Words can load the older binary .doc and RTF through this same constructor,
            // while this stub takes only a zip package.
            if (b.Length < 2 || b[0] != 'P' || b[1] != 'K')
                throw new NotSupportedException("无法读取文件“" + Path.GetFileName(path) + "”：只支持 Word 2007 及以后的 .docx 格式，"
                    + "旧版二进制 .doc 文件请先在 Word 中另存为 .docx 再上传。");
            doc = new XWPFDocument(new MemoryStream(b));
        }

        // Sections end at paragraphs that carry a section break (pPr/sectPr); the rest is the last section.
        public SectionCollection Sections
        {
            get
            {
                var all = new List<List<XWPFParagraph>> { new List<XWPFParagraph>() };
                foreach (XWPFParagraph p in doc.Paragraphs)
                {
                    all[all.Count - 1].Add(p);
                    if (p.GetCTP().pPr != null && p.GetCTP().pPr.sectPr != null) all.Add(new List<XWPFParagraph>());
                }
                if (all.Count > 1 && all[all.Count - 1].Count == 0) all.RemoveAt(all.Count - 1);
                return new SectionCollection(all);
            }
        }

        public Range Range { get { return new Range(this, null); } }

        /// <summary>
        /// This stub always writes .docx bytes, whatever the path's extension, whereas Aspose.Words
        /// chooses the save format from the extension, so ".pdf" would give a PDF there.
        /// </summary>
        public void Save(string path)
        {
            foreach (CT_Tbl t in built) Grid(t);
            using (var ms = new MemoryStream())
            {
                doc.Write(ms);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        // Every paragraph in document order, those in table cells included.
        internal IEnumerable<CT_P> AllParagraphs() { return Paras(doc.Document.body.Items); }

        static IEnumerable<CT_P> Paras(ArrayList items)
        {
            foreach (object o in items)
            {
                if (o is CT_P) yield return (CT_P)o;
                var t = o as CT_Tbl;
                if (t == null) continue;
                foreach (CT_Row r in t.GetTrList())
                    foreach (CT_Tc c in r.GetTcList())
                        foreach (CT_P p in Paras(c.Items)) yield return p;
            }
        }

        // What holds paragraph p (the body or a table cell): its item list, element names, and the names for a table and a paragraph.
        internal Tuple<ArrayList, IList, object, object> Holder(CT_P p)
        {
            CT_Body b = doc.Document.body;
            return Holder(b.Items, b.ItemsElementName, DocumentBodyItemChoiceType.tbl, DocumentBodyItemChoiceType.p, p);
        }

        static Tuple<ArrayList, IList, object, object> Holder(ArrayList items, IList names, object tbl, object par, CT_P p)
        {
            if (items.Contains(p)) return Tuple.Create(items, names, tbl, par);
            foreach (object o in items)
                if (o is CT_Tbl)
                    foreach (CT_Row r in ((CT_Tbl)o).GetTrList())
                        foreach (CT_Tc c in r.GetTcList())
                        {
                            var h = Holder(c.Items, c.ItemsElementName, ItemsChoiceTableCellType.tbl, ItemsChoiceTableCellType.p, p);
                            if (h != null) return h;
                        }
            return null;
        }

        // Table grid from the cell widths of all rows; a cell spanning several grid columns gets gridSpan.
        static void Grid(CT_Tbl t)
        {
            Func<CT_Tc, long> w = c => { long v; return c.tcPr != null && c.tcPr.tcW != null && long.TryParse(c.tcPr.tcW.w, out v) ? v : 1440; };
            var bounds = new SortedSet<long> { 0 };
            foreach (CT_Row r in t.GetTrList())
            {
                long x = 0;
                foreach (CT_Tc c in r.GetTcList()) bounds.Add(x += w(c));
            }
            var b = bounds.ToList();
            t.tblGrid = new CT_TblGrid();
            for (int i = 1; i < b.Count; i++) t.tblGrid.AddNewGridCol().w = (ulong)(b[i] - b[i - 1]);
            foreach (CT_Row r in t.GetTrList())
            {
                long x = 0;
                foreach (CT_Tc c in r.GetTcList())
                {
                    long start = x;
                    x += w(c);
                    int span = b.Count(v => v > start && v <= x);
                    (c.tcPr ?? c.AddNewTcPr()).gridSpan = span > 1 ? new CT_DecimalNumber { val = span.ToString() } : null;
                }
            }
        }
    }

    public class SectionCollection
    {
        readonly List<List<XWPFParagraph>> list;
        internal SectionCollection(List<List<XWPFParagraph>> l) { list = l; }
        public int Count { get { return list.Count; } }
        public Section this[int index] { get { return new Section(list[index]); } }
    }

    public class Section
    {
        readonly List<XWPFParagraph> paras;
        internal Section(List<XWPFParagraph> p) { paras = p; }
        public Body Body { get { return new Body(paras); } }
    }

    public class Body
    {
        readonly List<XWPFParagraph> paras;
        internal Body(List<XWPFParagraph> p) { paras = p; }
        public ParagraphCollection Paragraphs { get { return new ParagraphCollection(paras); } }
    }

    // The paragraphs directly in the body (not those inside tables).
    public class ParagraphCollection
    {
        readonly List<XWPFParagraph> paras;
        internal ParagraphCollection(List<XWPFParagraph> p) { paras = p; }
        public int Count { get { return paras.Count; } }
        public Paragraph this[int index] { get { return new Paragraph(paras[index]); } }
    }

    public class Paragraph
    {
        readonly XWPFParagraph p;
        internal Paragraph(XWPFParagraph x) { p = x; }
        public Range Range { get { return new Range(null, p); } }
    }

    public class Range
    {
        readonly Document doc;
        readonly XWPFParagraph para;
        internal Range(Document d, XWPFParagraph p) { doc = d; para = p; }

        // A paragraph's text ends with the paragraph mark "\r".
        public string Text { get { return para != null ? para.Text + "\r" : doc.doc.Paragraphs.Aggregate("", (s, p) => s + p.Text + "\r"); } }
        /// <summary>
        /// This stub finds bookmarks through the document the range was made with, not within the
        /// range itself, whereas Aspose.Words lists only the bookmarks inside the range.
        /// </summary>
        public BookmarkCollection Bookmarks { get { return new BookmarkCollection(doc); } }
    }

    public class BookmarkCollection
    {
        readonly Document doc;
        internal BookmarkCollection(Document d) { doc = d; }

        public Bookmark this[string name]
        {
            get
            {
                foreach (CT_P p in doc.AllParagraphs())
                    foreach (object o in p.Items)
                        if (o is CT_Bookmark && string.Equals(((CT_Bookmark)o).name, name, StringComparison.OrdinalIgnoreCase))
                            return new Bookmark(doc, (CT_Bookmark)o);
                return null;
            }
        }
    }

    public class Bookmark
    {
        readonly Document doc;
        readonly CT_Bookmark start;
        internal Bookmark(Document d, CT_Bookmark b) { doc = d; start = b; }

        // Replaces the text runs the bookmark encloses, in the paragraphs beside its start (tables stay).
        public string Text
        {
            set
            {
                CT_P first = doc.AllParagraphs().FirstOrDefault(x => x.Items.Contains(start));
                var h = first == null ? null : doc.Holder(first);
                if (h == null) return;
                int at = first.Items.IndexOf(start) + 1;
                for (int k = h.Item1.IndexOf(first); k < h.Item1.Count; k++)
                {
                    var p = h.Item1[k] as CT_P;
                    bool end = p == null && h.Item2[k].ToString() == "bookmarkEnd" && ((CT_MarkupRange)h.Item1[k]).id == start.id;
                    for (int i = p == first ? at : 0; p != null && i < p.Items.Count; i++)
                    {
                        if (p.ItemsElementName[i] == ParagraphItemsChoiceType.bookmarkEnd && ((CT_MarkupRange)p.Items[i]).id == start.id) { end = true; break; }
                        if (p.Items[i] is CT_R) { p.Items.RemoveAt(i); p.ItemsElementName.RemoveAt(i); i--; }
                    }
                    if (end) break;
                }
                if (!string.IsNullOrEmpty(value)) DocumentBuilder.AddRun(doc, first, at, value, new Font());
            }
        }
    }

    public class DocumentBuilder
    {
        readonly Document doc;
        CT_P para;      // the cursor: before para.Items[pos]
        int pos;
        CT_Tbl table;
        CT_Row row;
        readonly Font font = new Font();
        readonly ParagraphFormat paraFormat;
        readonly CellFormat cellFormat = new CellFormat();

        public DocumentBuilder(Document d)
        {
            doc = d;
            para = d.AllParagraphs().FirstOrDefault();
            paraFormat = new ParagraphFormat(this);
        }

        public Font Font { get { return font; } }
        public ParagraphFormat ParagraphFormat { get { return paraFormat; } }
        public CellFormat CellFormat { get { return cellFormat; } }
        internal XWPFParagraph Current { get { return para == null ? null : new XWPFParagraph(para, doc.doc); } }

        // Cursor goes just after the bookmark start (name not case-sensitive); the font becomes that of the text
        // there. A missing bookmark gives false and the cursor stays.
        public bool MoveToBookmark(string bookmarkName)
        {
            foreach (CT_P p in doc.AllParagraphs())
                for (int i = 0; i < p.Items.Count; i++)
                {
                    var b = p.Items[i] as CT_Bookmark;
                    if (b == null || !string.Equals(b.name, bookmarkName, StringComparison.OrdinalIgnoreCase)) continue;
                    para = p; pos = i + 1;
                    table = null; row = null; cellFormat.cell = null;
                    paraFormat.align = null;
                    CT_R near = p.Items.Cast<object>().Skip(pos).OfType<CT_R>().FirstOrDefault()
                        ?? p.Items.Cast<object>().Take(pos).OfType<CT_R>().LastOrDefault();
                    font.From(near == null ? null : new XWPFRun(near, (IRunBody)Current));
                    return true;
                }
            return false;
        }

        public void Write(string text)
        {
            if (para == null) throw new InvalidOperationException("文档中没有可写入的段落");
            AddRun(doc, para, pos++, text, font);
        }

        internal static void AddRun(Document doc, CT_P p, int at, string text, Font f)
        {
            var r = new CT_R();
            p.Items.Insert(at, r);
            p.ItemsElementName.Insert(at, ParagraphItemsChoiceType.r);
            var run = new XWPFRun(r, (IRunBody)new XWPFParagraph(p, doc.doc));
            f.Apply(run);
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AddBreak(BreakType.TEXTWRAPPING);
                if (lines[i] != "") run.AppendText(lines[i]);
            }
        }

        // The first cell starts a table at the cursor (text before the cursor stays above it, the rest below).
        public void InsertCell()
        {
            if (table == null)
            {
                table = new CT_Tbl();
                table.AddNewTblPr().tblW = new CT_TblWidth { w = "0", type = ST_TblWidth.auto, typeSpecified = true };
                var h = doc.Holder(para);
                if (h == null) throw new InvalidOperationException("无法在此位置插入表格");
                int i = h.Item1.IndexOf(para);
                if (para.Items.Cast<object>().Take(pos).OfType<CT_R>().Any())
                {
                    var rest = new CT_P { pPr = para.pPr };
                    while (para.Items.Count > pos)
                    {
                        rest.Items.Add(para.Items[pos]); rest.ItemsElementName.Add(para.ItemsElementName[pos]);
                        para.Items.RemoveAt(pos); para.ItemsElementName.RemoveAt(pos);
                    }
                    h.Item1.Insert(++i, rest); h.Item2.Insert(i, h.Item4);
                }
                h.Item1.Insert(i, table); h.Item2.Insert(i, h.Item3);
                doc.built.Add(table);
            }
            if (row == null) row = table.AddNewTr();
            CT_Tc cell = row.AddNewTc();
            para = cell.AddNewP();
            pos = 0;
            cellFormat.cell = cell;
            cellFormat.ApplyAll();
            paraFormat.Apply();
        }

        public void EndRow() { row = null; }
    }

    public class Font
    {
        string ascii, eastAsia, color;
        double size = -1;
        bool? bold;
        UnderlinePatterns underline = UnderlinePatterns.None;

        public Underline Underline { set { underline = value == Underline.Single ? UnderlinePatterns.Single : UnderlinePatterns.None; } }
        public double Size { get { return size; } set { size = value; } }
        public bool Bold { get { return bold == true; } set { bold = value; } }
        public System.Drawing.Color Color { set { color = string.Format("{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B); } }

        internal void From(XWPFRun r)
        {
            ascii = r == null ? null : r.GetFontFamily(FontCharRange.Ascii);
            eastAsia = r == null ? null : r.GetFontFamily(FontCharRange.EastAsia);
            size = r == null ? -1 : r.FontSize;
            bold = r != null && r.IsBold ? true : (bool?)null;
            color = r == null ? null : r.GetColor();
            underline = r == null ? UnderlinePatterns.None : r.Underline;
        }

        internal void Apply(XWPFRun r)
        {
            if (ascii != null) { r.SetFontFamily(ascii, FontCharRange.Ascii); r.SetFontFamily(ascii, FontCharRange.HAnsi); }
            if (eastAsia != null) r.SetFontFamily(eastAsia, FontCharRange.EastAsia);
            if (size > 0) r.FontSize = size;
            if (bold != null) r.IsBold = bold.Value;
            if (color != null) r.SetColor(color);
            if (underline != UnderlinePatterns.None) r.Underline = underline;
        }
    }

    public class ParagraphFormat
    {
        readonly DocumentBuilder b;
        internal ParagraphAlignment? align;
        internal ParagraphFormat(DocumentBuilder builder) { b = builder; }

        // Applies to the paragraph at the cursor and to the ones the builder makes next.
        public ParagraphAlignment Alignment { set { align = value; Apply(); } }

        internal void Apply()
        {
            XWPFParagraph p = b.Current;
            if (align == null || p == null) return;
            p.Alignment = align == ParagraphAlignment.Center ? NParaAlign.CENTER : align == ParagraphAlignment.Right ? NParaAlign.RIGHT : NParaAlign.LEFT;
        }
    }

    // Format of the current table cell; kept for the cells inserted next.
    public class CellFormat
    {
        internal CT_Tc cell;
        double width;
        CellVerticalAlignment? vAlign;
        bool wrap = true;
        readonly BorderCollection borders;
        internal CellFormat() { borders = new BorderCollection(this); }

        public double Width { get { return width; } set { width = value; ApplyAll(); } }
        public BorderCollection Borders { get { return borders; } }
        public CellVerticalAlignment VerticalAlignment { set { vAlign = value; ApplyAll(); } }
        /// <summary>
        /// This stub ignores the assigned value and always clears vMerge. With the only merge value
        /// it defines, None, that matches Aspose.Words.
        /// </summary>
        public CellMerge VerticalMerge { set { ApplyAll(); } }
        public bool WrapText { get { return wrap; } set { wrap = value; ApplyAll(); } }

        internal void ApplyAll()
        {
            if (cell == null) return;
            CT_TcPr pr = cell.tcPr ?? cell.AddNewTcPr();
            if (width > 0) pr.tcW = new CT_TblWidth { w = ((long)Math.Round(width * 20)).ToString(), type = ST_TblWidth.dxa, typeSpecified = true };
            if (vAlign != null)
                pr.vAlign = new CT_VerticalJc { val = vAlign == CellVerticalAlignment.Center ? ST_VerticalJc.center : vAlign == CellVerticalAlignment.Bottom ? ST_VerticalJc.bottom : ST_VerticalJc.top };
            pr.vMerge = null;
            pr.noWrap = wrap ? null : new CT_OnOff();
            // Only Single writes borders. Setting None leaves any borders already on the cell,
            // whereas Aspose.Words removes the cell's borders for LineStyle.None.
            if (borders.line == LineStyle.Single)
            {
                Func<CT_Border> nb = () => new CT_Border { val = ST_Border.single, sz = 4, color = borders.color ?? "auto" };
                pr.tcBorders = new CT_TcBorders { top = nb(), left = nb(), bottom = nb(), right = nb() };
            }
        }
    }

    public class BorderCollection
    {
        readonly CellFormat f;
        internal LineStyle line;
        internal string color;
        internal BorderCollection(CellFormat cf) { f = cf; }

        // All four sides of the cell.
        public LineStyle LineStyle { set { line = value; f.ApplyAll(); } }
        public System.Drawing.Color Color { set { color = string.Format("{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B); f.ApplyAll(); } }
    }
}
