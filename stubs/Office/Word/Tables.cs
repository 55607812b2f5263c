// Stand-in for Word's object model (Microsoft.Office.Interop.Word): tables, rows, columns, cells,
// borders and shading, read from the cell marks of the in-memory story (Model.cs); their properties
// live in the property bags of the table, row and cell models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public partial class Range
    {
        /// <summary>
        /// DefaultTableBehavior is never read here, while Word uses it to choose the new table's
        /// style and autofit setting. Every new table gets single 0.5 pt borders on all six table
        /// border types.
        /// </summary>
        public Tables Tables => new Tables(Story, _start, _end);
        public Cells Cells => new Cells(Story, () => Story.CellsIn(_start, _end));

        /// <summary>A range holding whole cells gives their shading and borders; else the characters' shading, the paragraphs' borders.</summary>
        public Shading Shading => new Shading(Story, () => WholeCells() ?? Chars().Select(c => (PropertyBag)c.F).ToList());
        public Borders Borders => new Borders(Story, () => WholeCells() ?? Story.ParagraphFormats(_start, _end).Cast<PropertyBag>().ToList(), Borders.BoxTypes);

        private List<PropertyBag> WholeCells()
        {
            var cells = Story.CellsIn(_start, _end).Where(c => { var s = Story.CellSpan(c); return s.Key >= _start && s.Value <= _end; }).ToList<PropertyBag>();
            return cells.Count > 0 ? cells : null;
        }
    }

    public partial class ParagraphFormat
    {
        public Shading Shading => new Shading(_range.Story, () => Formats.Cast<PropertyBag>().ToList());
    }

    internal partial class Story
    {
        public List<CellModel> CellsIn(int from, int to)
        {
            var list = new List<CellModel>();
            for (int i = from; i < Math.Max(to, from + 1) && i < Chars.Count; i++)
            {
                var c = Chars[i].Cell;
                if (c != null && !c.IsRowEnd && !list.Contains(c)) list.Add(c);
            }
            return list;
        }

        public KeyValuePair<int, int> RowSpan(RowModel row) =>
            new KeyValuePair<int, int>(Chars.FindIndex(c => c.Cell?.Row == row), Chars.FindLastIndex(c => c.Cell?.Row == row) + 1);

        /// <summary>Page width less the side margins of the section holding pos (or holding this header/footer).</summary>
        public float TextWidth(int pos)
        {
            SectionModel s = Doc == null ? new SectionModel() : IsMain ? Doc.SectionAt(pos)
                : Doc.Main.Chars.Select(c => c.Tag).OfType<SectionModel>().FirstOrDefault(x => x.HeaderFooters.ContainsValue(this)) ?? Doc.LastSection;
            return s.Get("PageWidth", 595.3f) - s.Get("LeftMargin", 72f) - s.Get("RightMargin", 72f);
        }
    }

    /// <summary>A property-bag value that reads as wdUndefined where the items differ.</summary>
    internal static class Bag
    {
        public static T Uniform<T>(IEnumerable<PropertyBag> bags, string key, T fallback, T mixed) => Range.Uniform(bags.Select(b => b.Get(key, fallback)), mixed);
        public static void SetAll(Story story, IEnumerable<PropertyBag> bags, string key, object value)
        {
            foreach (var b in bags) b.Set(key, value);
            story.Doc?.MarkChanged();
        }
    }

    public class Tables : RangeList<Table>
    {
        private readonly Story _story;
        private readonly int _from, _to;
        internal Tables(Story story, int from, int to) { _story = story; _from = from; _to = to; }
        internal override List<Table> Items() => _story.Tables(_from, _to).Select(t => new Table(_story, t)).ToList();

        /// <summary>Replaces the range with a new table; in mid-paragraph the paragraph is split first.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            Story story = Range.Story;
            int s = Range.Start;
            if (Range.End > s) story.Replace(s, Range.End, "");
            if (story.ParagraphStart(s) != s) { story.Replace(s, s, "\r"); s++; }
            var model = new TableModel();
            foreach (int type in Borders.TableTypes) { model.Set("Border." + type + ".LineStyle", (int)WdLineStyle.wdLineStyleSingle); model.Set("Border." + type + ".LineWidth", (int)WdLineWidth.wdLineWidth050pt); }
            var chars = Story.NewTable(model, NumRows, NumColumns, story.Chars[s].F, story.Chars[story.ParagraphEndMark(s)].P ?? new ParaFormat());
            float width = story.TextWidth(s) / NumColumns;
            foreach (var ch in chars) if (!ch.Cell.IsRowEnd) ch.Cell.Set("Width", width);
            story.InsertChars(s, chars);
            var table = new Table(story, model);
            if (AutoFitBehavior is IConvertible) table.AutoFitBehavior((WdAutoFitBehavior)Convert.ToInt32(AutoFitBehavior));
            return table;
        }
    }

    public class Table
    {
        internal readonly Story Story;
        internal readonly TableModel Model;
        internal Table(Story story, TableModel model) { Story = story; Model = model; }

        public Range Range => new Range(Story, Story.TableStart(Model), Story.TableEnd(Model));
        public Rows Rows => new Rows(Story, Model, () => Story.Rows(Model));
        public Columns Columns => new Columns(Story, Model);
        public Borders Borders => new Borders(Story, Model, Borders.TableTypes);
        public Shading Shading => new Shading(Story, Model);

        public Cell Cell(int Row, int Column)
        {
            var rows = Story.Rows(Model);
            var cells = Row >= 1 && Row <= rows.Count ? Story.Cells(rows[Row - 1]) : new List<CellModel>();
            if (Column < 1 || Column > cells.Count) throw new COMException("The requested member of the collection does not exist.");
            return new Cell(Story, cells[Column - 1]);
        }

        private float Get(string key, float fallback) => Model.Get(key, fallback);
        private void Set(string key, object value) { Model.Set(key, value); Story.Doc?.MarkChanged(); }

        public float PreferredWidth { get => Get("PreferredWidth", 0f); set => Set("PreferredWidth", value); }
        public WdPreferredWidthType PreferredWidthType { get => (WdPreferredWidthType)Model.Get("PreferredWidthType", 1); set => Set("PreferredWidthType", (int)value); }
        public bool AllowAutoFit { get => Model.Get("AllowAutoFit", -1) != 0; set => Set("AllowAutoFit", value ? -1 : 0); }
        public float TopPadding { get => Get("TopPadding", 0f); set => Set("TopPadding", value); }
        public float BottomPadding { get => Get("BottomPadding", 0f); set => Set("BottomPadding", value); }
        public float LeftPadding { get => Get("LeftPadding", 5.4f); set => Set("LeftPadding", value); }
        public float RightPadding { get => Get("RightPadding", 5.4f); set => Set("RightPadding", value); }

        /// <summary>Fixed stops autofit; window fits the table to the text width; content lets it size to its text.</summary>
        public void AutoFitBehavior(WdAutoFitBehavior Behavior)
        {
            Set("AllowAutoFit", Behavior == WdAutoFitBehavior.wdAutoFitFixed ? 0 : -1);
            if (Behavior == WdAutoFitBehavior.wdAutoFitFixed) return;
            Set("PreferredWidthType", (int)(Behavior == WdAutoFitBehavior.wdAutoFitWindow ? WdPreferredWidthType.wdPreferredWidthPercent : WdPreferredWidthType.wdPreferredWidthAuto));
            // With wdAutoFitContent, Word resizes the columns to fit their contents. This stub
            // only sets AllowAutoFit and an auto preferred-width type, and it leaves every cell
            // width as it was.
            if (Behavior == WdAutoFitBehavior.wdAutoFitContent) return;
            Set("PreferredWidth", 100f);
            float text = Story.TextWidth(Story.TableStart(Model));
            foreach (var row in Story.Rows(Model))
            {
                var cells = Story.Cells(row).Select(c => new Cell(Story, c)).ToList();
                float sum = cells.Sum(c => c.Width);
                foreach (var c in cells) c.Width = sum > 0 ? c.Width * text / sum : text / cells.Count;
            }
        }

        public void Select() => Range.Select();
    }

    public class Rows : RangeList<Row>
    {
        private readonly Story _story;
        private readonly TableModel _table;
        private readonly Func<List<RowModel>> _rows;
        internal Rows(Story story, TableModel table, Func<List<RowModel>> rows) { _story = story; _table = table; _rows = rows; }
        internal override List<Row> Items() => _rows().Select(r => new Row(_story, r)).ToList();

        private IEnumerable<PropertyBag> Bags => _rows();
        public WdRowAlignment Alignment { get => (WdRowAlignment)_table.Get("Alignment", 0); set => Bag.SetAll(_story, new[] { _table }, "Alignment", (int)value); }
        public float LeftIndent
        {
            get => Bag.Uniform(Bags, "LeftIndent", _table.Get("LeftIndent", 0f), Range.Undefined);
            set { _table.Set("LeftIndent", value); Bag.SetAll(_story, Bags, "LeftIndent", value); }
        }
        public WdRowHeightRule HeightRule { get => (WdRowHeightRule)Bag.Uniform(Bags, "HeightRule", 0, Range.Undefined); set => Bag.SetAll(_story, Bags, "HeightRule", (int)value); }

        /// <summary>Adds a row shaped like the one before it (or like BeforeRow), before BeforeRow or at the end.</summary>
        public Row Add(object BeforeRow = null)
        {
            var before = BeforeRow as Row;
            var src = before?.Model ?? _rows().Last();
            var row = new RowModel { Table = _table, Props = new Dictionary<string, object>(src.Props) };
            var span = _story.RowSpan(src);
            var chars = new List<Ch>();
            var map = new Dictionary<CellModel, CellModel>();
            for (int i = span.Key; i < span.Value; i++)
            {
                Ch ch = _story.Chars[i];
                if (ch.C != '\a' && !(ch.C == '\r' && _story.Chars[i + 1].C == '\a')) continue;
                if (!map.TryGetValue(ch.Cell, out CellModel cell))
                    map[ch.Cell] = cell = new CellModel { Row = row, IsRowEnd = ch.Cell.IsRowEnd, Props = new Dictionary<string, object>(ch.Cell.Props) };
                chars.Add(new Ch { C = ch.C, F = ch.F.Clone(), P = ch.P?.Clone(), Cell = cell });
            }
            _story.InsertChars(before != null ? span.Key : span.Value, chars);
            return new Row(_story, row);
        }
    }

    public class Row
    {
        internal readonly Story Story;
        internal readonly RowModel Model;
        internal Row(Story story, RowModel model) { Story = story; Model = model; }

        public Range Range { get { var s = Story.RowSpan(Model); return new Range(Story, s.Key, s.Value); } }
        public Cells Cells => new Cells(Story, () => Story.Cells(Model));

        private void Set(string key, object value) { Model.Set(key, value); Story.Doc?.MarkChanged(); }
        public float Height { get => Model.Get("Height", 0f); set => Set("Height", value); }
        public WdRowHeightRule HeightRule { get => (WdRowHeightRule)Model.Get("HeightRule", 0); set => Set("HeightRule", (int)value); }
        public int AllowBreakAcrossPages { get => Model.Get("AllowBreakAcrossPages", -1); set => Set("AllowBreakAcrossPages", value != 0 ? -1 : 0); }
        public int HeadingFormat { get => Model.Get("HeadingFormat", 0); set => Set("HeadingFormat", value != 0 ? -1 : 0); }
        public float LeftIndent { get => Model.Get("LeftIndent", Model.Table.Get("LeftIndent", 0f)); set => Set("LeftIndent", value); }
    }

    public class Columns : RangeList<Column>
    {
        private readonly Story _story;
        private readonly TableModel _table;
        internal Columns(Story story, TableModel table) { _story = story; _table = table; }
        internal override List<Column> Items()
        {
            int n = _story.Rows(_table).Select(r => _story.Cells(r).Count).DefaultIfEmpty(0).Max();
            return Enumerable.Range(1, n).Select(i => new Column(_story, _table, i)).ToList();
        }
    }

    /// <summary>A column: the cells at its index in every row that has one.</summary>
    public class Column
    {
        private readonly Story _story;
        private readonly TableModel _table;
        private readonly int _index;
        internal Column(Story story, TableModel table, int index) { _story = story; _table = table; _index = index; }

        /// <summary>
        /// Rows shorter than the column index are skipped here, so a column exists whenever any row
        /// reaches it. Word instead raises an error when individual columns are accessed in a table
        /// whose rows have mixed cell widths.
        /// </summary>
        private List<CellModel> Models => _story.Rows(_table).Select(r => _story.Cells(r)).Where(c => c.Count >= _index).Select(c => c[_index - 1]).ToList();
        private List<Cell> Cells => Models.Select(c => new Cell(_story, c)).ToList();

        public float Width { get => Range.Uniform(Cells.Select(c => c.Width), Range.Undefined); set { foreach (var c in Cells) c.Width = value; } }
        public float PreferredWidth { get => Bag.Uniform(Models, "PreferredWidth", 0f, Range.Undefined); set => Bag.SetAll(_story, Models, "PreferredWidth", value); }
        public WdPreferredWidthType PreferredWidthType { get => (WdPreferredWidthType)Bag.Uniform(Models, "PreferredWidthType", 1, Range.Undefined); set => Bag.SetAll(_story, Models, "PreferredWidthType", (int)value); }
    }

    public class Cells : RangeList<Cell>
    {
        private readonly Story _story;
        private readonly Func<List<CellModel>> _cells;
        internal Cells(Story story, Func<List<CellModel>> cells) { _story = story; _cells = cells; }
        internal override List<Cell> Items() => _cells().Select(c => new Cell(_story, c)).ToList();
    }

    public class Cell
    {
        internal readonly Story Story;
        internal readonly CellModel Model;
        internal Cell(Story story, CellModel model) { Story = story; Model = model; }

        /// <summary>The cell's text with its "\r\a" end.</summary>
        public Range Range { get { var s = Story.CellSpan(Model); return new Range(Story, s.Key, s.Value); } }
        public int RowIndex => Story.Rows(Model.Row.Table).IndexOf(Model.Row) + 1;
        public int ColumnIndex => Story.Cells(Model.Row).IndexOf(Model) + 1;
        public Shading Shading => new Shading(Story, Model);

        private void Set(string key, object value) { Model.Set(key, value); Story.Doc?.MarkChanged(); }
        /// <summary>A width never set is the row's share of the text width.</summary>
        public float Width
        {
            get => Model.Get("Width", Story.TextWidth(Story.CellSpan(Model).Key) / Math.Max(1, Story.Cells(Model.Row).Count));
            set => Set("Width", value);
        }
        public float PreferredWidth { get => Model.Get("PreferredWidth", 0f); set => Set("PreferredWidth", value); }
        public WdPreferredWidthType PreferredWidthType { get => (WdPreferredWidthType)Model.Get("PreferredWidthType", 1); set => Set("PreferredWidthType", (int)value); }
        public WdCellVerticalAlignment VerticalAlignment { get => (WdCellVerticalAlignment)Model.Get("VerticalAlignment", 0); set => Set("VerticalAlignment", (int)value); }
        private Table Table => new Table(Story, Model.Row.Table);
        public float TopPadding { get => Model.Get("TopPadding", Table.TopPadding); set => Set("TopPadding", value); }
        public float BottomPadding { get => Model.Get("BottomPadding", Table.BottomPadding); set => Set("BottomPadding", value); }
        public float LeftPadding { get => Model.Get("LeftPadding", Table.LeftPadding); set => Set("LeftPadding", value); }
        public float RightPadding { get => Model.Get("RightPadding", Table.RightPadding); set => Set("RightPadding", value); }
        public void Select() => Range.Select();
    }

    public class Borders
    {
        internal static readonly int[] TableTypes = { -1, -2, -3, -4, -5, -6 }, BoxTypes = { -1, -2, -3, -4 };
        private readonly Story _story;
        private readonly Func<List<PropertyBag>> _bags;
        private readonly int[] _types;
        internal Borders(Story story, Func<List<PropertyBag>> bags, int[] types) { _story = story; _bags = bags; _types = types; }
        internal Borders(Story story, PropertyBag bag, int[] types) : this(story, () => new List<PropertyBag> { bag }, types) { }

        public Border this[WdBorderType Index] => new Border(_story, _bags, (int)Index);

        /// <summary>-1 when every border shows, 0 when none does; setting it gives all a single line or none.</summary>
        public int Enable
        {
            get => Range.Uniform(_types.Select(t => this[(WdBorderType)t].LineStyle).Select(l => l == WdLineStyle.wdLineStyleNone ? 0 : (int)l == Range.Undefined ? Range.Undefined : -1), Range.Undefined);
            set
            {
                foreach (int t in _types)
                    this[(WdBorderType)t].LineStyle = value == 0 ? WdLineStyle.wdLineStyleNone : value > 1 ? (WdLineStyle)value : WdLineStyle.wdLineStyleSingle;
            }
        }
    }

    /// <summary>One border of a table, of cells or of paragraphs.</summary>
    public class Border
    {
        private readonly Story _story;
        private readonly Func<List<PropertyBag>> _bags;
        private readonly string _key;
        internal Border(Story story, Func<List<PropertyBag>> bags, int type) { _story = story; _bags = bags; _key = "Border." + type + "."; }

        private int Get(string key, int fallback) => Bag.Uniform(_bags(), _key + key, fallback, Range.Undefined);
        private void Set(string key, int value) => Bag.SetAll(_story, _bags(), _key + key, value);
        /// <summary>
        /// LineStyle is the only border property exposed here. Word's Border also has LineWidth,
        /// Color and Visible, and the LineWidth values that Tables.Add writes into the bag cannot
        /// be read back through this class.
        /// </summary>
        public WdLineStyle LineStyle { get => (WdLineStyle)Get("LineStyle", 0); set => Set("LineStyle", (int)value); }
    }

    /// <summary>The shading of a table, of cells, of paragraphs or of characters.</summary>
    public class Shading
    {
        private readonly Story _story;
        private readonly Func<List<PropertyBag>> _bags;
        internal Shading(Story story, Func<List<PropertyBag>> bags) { _story = story; _bags = bags; }
        internal Shading(Story story, PropertyBag bag) : this(story, () => new List<PropertyBag> { bag }) { }

        private int Get(string key, int fallback) => Bag.Uniform(_bags(), "Shading." + key, fallback, Range.Undefined);
        private void Set(string key, int value) => Bag.SetAll(_story, _bags(), "Shading." + key, value);
        /// <summary>
        /// BackgroundPatternColor and Texture are the only shading properties here. Word's Shading
        /// also has ForegroundPatternColor and the corresponding colour-index properties.
        /// </summary>
        public WdColor BackgroundPatternColor { get => (WdColor)Get("BackgroundPatternColor", (int)WdColor.wdColorAutomatic); set => Set("BackgroundPatternColor", (int)value); }
        public WdTextureIndex Texture { get => (WdTextureIndex)Get("Texture", 0); set => Set("Texture", (int)value); }
    }
}
