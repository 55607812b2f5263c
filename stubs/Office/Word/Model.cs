// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the in-memory document that the
// stand-in classes read and change. Word itself can't be had here. A story is a list of characters,
// each with its own character format; a paragraph mark ('\r') carries its paragraph's format. A
// table cell ends with "\r\a", and so does a table row (its end-of-row mark); every character of a
// cell points at its cell. A section break is '\f' carrying the section that it ends; a page break
// is a plain '\f'. Layout is not computed: page numbers come from these explicit breaks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A character's format; its bag holds the character shading.</summary>
    internal sealed class CharFormat : PropertyBag
    {
        public string Name = "Times New Roman";
        public float Size = 12f;
        public int Bold, Italic, Hidden, AllCaps, SmallCaps, Superscript, Subscript, StrikeThrough;
        public WdUnderline Underline = WdUnderline.wdUnderlineNone;
        public WdColor Color = WdColor.wdColorAutomatic;
        public WdColorIndex Highlight = WdColorIndex.wdNoHighlight;
        public float Spacing, Position;
        public int Scaling = 100;
        public CharFormat Clone() { var c = (CharFormat)MemberwiseClone(); c.Props = new Dictionary<string, object>(Props); return c; }
    }

    /// <summary>A paragraph's format; its bag holds the paragraph shading and borders.</summary>
    internal sealed class ParaFormat : PropertyBag
    {
        public WdParagraphAlignment Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
        public float LeftIndent, RightIndent, FirstLineIndent, SpaceBefore, SpaceAfter;
        public float LineSpacing = 12f;
        public WdLineSpacing LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
        public int KeepWithNext, KeepTogether, PageBreakBefore, WidowControl = -1;
        public string Style = "Normal";
        public int OutlineLevel = 10;
        /// <summary>The paragraph's numbering (Lists.cs) and its level, 0 to 8; none when List is null.</summary>
        public ListInstance List;
        public int ListLevel;
        public ParaFormat Clone() { var c = (ParaFormat)MemberwiseClone(); c.Props = new Dictionary<string, object>(Props); return c; }
    }

    /// <summary>Properties of a table, row, cell, section or shape, by name; cloned with a plain copy.</summary>
    internal class PropertyBag
    {
        public Dictionary<string, object> Props = new Dictionary<string, object>();
        public T Get<T>(string key, T fallback) => Props.TryGetValue(key, out object v) && v is T t ? t : fallback;
        public void Set(string key, object value) => Props[key] = value;
    }

    internal sealed class TableModel : PropertyBag { }
    internal sealed class RowModel : PropertyBag { public TableModel Table; }
    internal sealed class CellModel : PropertyBag
    {
        public RowModel Row;
        /// <summary>The end-of-row mark's pseudo cell: not one of the row's cells.</summary>
        public bool IsRowEnd;
    }
    internal sealed class SectionModel : PropertyBag
    {
        public readonly Dictionary<string, Story> HeaderFooters = new Dictionary<string, Story>();
    }
    internal sealed class ShapeModel : PropertyBag { public bool Inline; }

    internal sealed class Ch
    {
        public char C;
        public CharFormat F;
        public ParaFormat P;
        public CellModel Cell;
        /// <summary>A section break's section, an inline shape's model, or the field whose result the character is.</summary>
        public object Tag;
        public Ch Clone() => new Ch { C = C, F = F.Clone(), P = P?.Clone(), Cell = Cell, Tag = Tag };
    }

    /// <summary>One text flow: the main text, or a header or footer.</summary>
    internal sealed partial class Story
    {
        public readonly Document Doc;
        public readonly List<Ch> Chars = new List<Ch>();
        public readonly List<ShapeModel> Shapes = new List<ShapeModel>();
        public readonly bool IsMain;
        private readonly List<WeakReference<Range>> _ranges = new List<WeakReference<Range>>();

        public Story(Document doc, bool isMain)
        {
            Doc = doc;
            IsMain = isMain;
            Chars.Add(new Ch { C = '\r', F = new CharFormat(), P = new ParaFormat() });
        }

        public int Length => Chars.Count;

        public string Text(int start, int end)
        {
            var sb = new StringBuilder(Math.Max(0, end - start));
            for (int i = Math.Max(0, start); i < end && i < Chars.Count; i++) sb.Append(Chars[i].C);
            return sb.ToString();
        }

        private int _purgeAt = 4096;

        public void Track(Range r)
        {
            if (_ranges.Count > _purgeAt)
            {
                _ranges.RemoveAll(w => !w.TryGetTarget(out _));
                _purgeAt = Math.Max(4096, _ranges.Count * 2);
            }
            _ranges.Add(new WeakReference<Range>(r));
        }

        /// <summary>The paragraph mark ending the paragraph that holds position pos.</summary>
        public int ParagraphEndMark(int pos)
        {
            for (int i = Math.Max(0, pos); i < Chars.Count; i++) if (Chars[i].C == '\r' || Chars[i].Tag is SectionModel) return i;
            return Chars.Count - 1;
        }

        public int ParagraphStart(int pos)
        {
            for (int i = Math.Min(pos, Chars.Count) - 1; i >= 0; i--)
            {
                if (Chars[i].C == '\r' || Chars[i].C == '\a' || Chars[i].Tag is SectionModel) return i + 1;
            }
            return 0;
        }

        /// <summary>Paragraph spans [start, end): each ends after its mark (and a following cell mark).</summary>
        public List<KeyValuePair<int, int>> ParagraphSpans(int from, int to)
        {
            var spans = new List<KeyValuePair<int, int>>();
            int start = ParagraphStart(from);
            for (int i = start; i < Chars.Count; i++)
            {
                if (Chars[i].C != '\r' && !(Chars[i].Tag is SectionModel)) continue;
                int end = i + 1;
                if (end < Chars.Count && Chars[end].C == '\a') end++;
                if (start < to || spans.Count == 0) spans.Add(new KeyValuePair<int, int>(start, end));
                start = end;
                if (start >= to) break;
            }
            return spans;
        }

        public IEnumerable<ParaFormat> ParagraphFormats(int from, int to)
        {
            foreach (var span in ParagraphSpans(from, Math.Max(from + 1, to)))
            {
                int mark = span.Value - 1;
                if (Chars[mark].C == '\a') mark--;
                yield return Chars[mark].P ?? (Chars[mark].P = new ParaFormat());
            }
        }

        private CharFormat TemplateAt(int pos)
        {
            if (pos > 0 && pos - 1 < Chars.Count && Chars[pos - 1].C != '\r' && Chars[pos - 1].C != '\a') return Chars[pos - 1].F;
            if (pos < Chars.Count) return Chars[pos].F;
            return Chars.Count > 0 ? Chars[Chars.Count - 1].F : new CharFormat();
        }

        private bool IsProtectedMark(int i, int start, int end)
        {
            Ch ch = Chars[i];
            if (ch.Cell == null) return false;
            bool mark = ch.C == '\a' || (ch.C == '\r' && i + 1 < Chars.Count && Chars[i + 1].C == '\a');
            if (!mark) return false;
            TableModel t = ch.Cell.Row.Table;
            int first = Chars.FindIndex(c => c.Cell != null && c.Cell.Row.Table == t);
            int last = Chars.FindLastIndex(c => c.Cell != null && c.Cell.Row.Table == t);
            return first < start || last >= end;
        }

        /// <summary>
        /// Replaces [start, end) with text, as Word does: new text takes the format of the text
        /// before it, cell marks of a table that is not wholly replaced stay, the final paragraph
        /// mark stays, and every live range shifts.
        /// </summary>
        public int Replace(int start, int end, string text, CharFormat format = null)
        {
            start = Math.Max(0, Math.Min(start, Chars.Count));
            end = Math.Max(start, Math.Min(end, Chars.Count));
            if (end == Chars.Count && end > start) end--; // the final mark
            if (end < start) end = start;
            text = text ?? "";
            CharFormat template = (format ?? TemplateAt(start)).Clone();
            CellModel cell = start < Chars.Count ? Chars[start].Cell : null;
            if (cell != null && cell.IsRowEnd) cell = null;
            ParaFormat para = Chars[ParagraphEndMark(start)].P ?? new ParaFormat();

            var kept = new List<Ch>();
            int removed = 0;
            for (int i = start; i < end; i++)
            {
                if (IsProtectedMark(i, start, end)) kept.Add(Chars[i]);
                else removed++;
            }
            Chars.RemoveRange(start, end - start);
            var added = new List<Ch>();
            foreach (char c in text)
            {
                char cc = c == '\n' ? '\r' : c;
                added.Add(new Ch { C = cc, F = template.Clone(), P = cc == '\r' ? para.Clone() : null, Cell = cell });
            }
            Chars.InsertRange(start, added);
            Chars.InsertRange(start + added.Count, kept);
            Shift(start, start + removed + kept.Count, added.Count + kept.Count);
            Doc?.MarkChanged();
            return added.Count;
        }

        /// <summary>Inserts ready-made characters (a table, a break) at pos.</summary>
        public void InsertChars(int pos, List<Ch> chars)
        {
            Chars.InsertRange(pos, chars);
            Shift(pos, pos, chars.Count);
            Doc?.MarkChanged();
        }

        public void RemoveChars(int start, int end)
        {
            Chars.RemoveRange(start, end - start);
            Shift(start, end, 0);
            Doc?.MarkChanged();
        }

        private void Shift(int s, int e, int newLength)
        {
            int delta = newLength - (e - s);
            _ranges.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in _ranges)
            {
                if (!w.TryGetTarget(out Range r)) continue;
                int rs = r.RawStart, re = r.RawEnd;
                int ns = rs >= e ? rs + delta : (rs > s ? s : rs);
                int ne = re > e || (re == e && e > s) ? re + delta : (re > s ? s + newLength : re);
                if (ne < ns) ne = ns;
                r.SetRaw(ns, Math.Min(ne, Chars.Count));
            }
            foreach (var shape in Shapes)
            {
                int a = shape.Get("AnchorPos", 0);
                if (a >= e && a > s) shape.Set("AnchorPos", a + delta);
                else if (a > s) shape.Set("AnchorPos", s);
            }
        }

        public IEnumerable<TableModel> Tables(int from, int to)
        {
            var found = new List<TableModel>();
            int i = 0;
            while (i < Chars.Count)
            {
                CellModel c = Chars[i].Cell;
                if (c == null) { i++; continue; }
                TableModel t = c.Row.Table;
                int s = i;
                while (i < Chars.Count && Chars[i].Cell != null && Chars[i].Cell.Row.Table == t) i++;
                if (i > from && s < Math.Max(to, from + 1) && !found.Contains(t)) found.Add(t);
            }
            return found;
        }

        /// <summary>End of the word at pos, as Word splits words: a run of letters or digits, or one other character, with its trailing spaces.</summary>
        public int WordEnd(int pos, int limit)
        {
            if (pos < limit && char.IsLetterOrDigit(Chars[pos].C)) { while (pos < limit && char.IsLetterOrDigit(Chars[pos].C)) pos++; }
            else if (pos < limit) pos++;
            while (pos < limit && Chars[pos].C == ' ') pos++;
            return pos;
        }

        public int TableStart(TableModel t) => Chars.FindIndex(c => c.Cell != null && c.Cell.Row.Table == t);
        public int TableEnd(TableModel t) => Chars.FindLastIndex(c => c.Cell != null && c.Cell.Row.Table == t) + 1;

        public List<RowModel> Rows(TableModel t)
        {
            var rows = new List<RowModel>();
            foreach (var c in Chars) if (c.Cell != null && c.Cell.Row.Table == t && !rows.Contains(c.Cell.Row)) rows.Add(c.Cell.Row);
            return rows;
        }

        public List<CellModel> Cells(RowModel row)
        {
            var cells = new List<CellModel>();
            foreach (var c in Chars) if (c.Cell != null && c.Cell.Row == row && !c.Cell.IsRowEnd && !cells.Contains(c.Cell)) cells.Add(c.Cell);
            return cells;
        }

        /// <summary>[start, end) of a cell, its "\r\a" included.</summary>
        public KeyValuePair<int, int> CellSpan(CellModel cell)
        {
            int s = Chars.FindIndex(c => c.Cell == cell);
            int e = Chars.FindLastIndex(c => c.Cell == cell) + 1;
            return new KeyValuePair<int, int>(s, e);
        }

        /// <summary>Builds the characters of a rows x cols table; every cell is one empty paragraph.</summary>
        public static List<Ch> NewTable(TableModel table, int rows, int cols, CharFormat f, ParaFormat p)
        {
            var list = new List<Ch>();
            for (int r = 0; r < rows; r++)
            {
                var row = new RowModel { Table = table };
                for (int c = 0; c <= cols; c++)
                {
                    var cell = new CellModel { Row = row, IsRowEnd = c == cols };
                    list.Add(new Ch { C = '\r', F = f.Clone(), P = p.Clone(), Cell = cell });
                    list.Add(new Ch { C = '\a', F = f.Clone(), Cell = cell });
                }
            }
            return list;
        }

        public Story Clone(Document doc, Dictionary<object, object> map)
        {
            var s = new Story(doc, IsMain);
            s.Chars.Clear();
            foreach (var ch in Chars)
            {
                var n = ch.Clone();
                n.Cell = (CellModel)CloneModel(ch.Cell, map);
                n.Tag = CloneModel(ch.Tag, map);
                s.Chars.Add(n);
            }
            foreach (var sh in Shapes) s.Shapes.Add((ShapeModel)CloneModel(sh, map));
            return s;
        }

        public static object CloneModel(object model, Dictionary<object, object> map)
        {
            if (model == null) return null;
            if (map.TryGetValue(model, out object done)) return done;
            object copy;
            switch (model)
            {
                case TableModel t: copy = new TableModel(); break;
                case RowModel r: copy = new RowModel { Table = (TableModel)CloneModel(r.Table, map) }; break;
                case CellModel c: copy = new CellModel { Row = (RowModel)CloneModel(c.Row, map), IsRowEnd = c.IsRowEnd }; break;
                case SectionModel sec:
                    var ns = new SectionModel();
                    map[model] = ns;
                    foreach (var kv in sec.HeaderFooters) ns.HeaderFooters[kv.Key] = kv.Value.Clone(kv.Value.Doc, map);
                    copy = ns;
                    break;
                case ShapeModel sh: copy = new ShapeModel { Inline = sh.Inline }; break;
                default: return model;
            }
            ((PropertyBag)copy).Props = new Dictionary<string, object>(((PropertyBag)model).Props);
            map[model] = copy;
            return copy;
        }
    }
}
