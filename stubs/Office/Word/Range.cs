// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Range, its character and
// paragraph formats, and the collections read from a range. Everything is read from and written to
// the in-memory story (Model.cs). A value that differs across the range reads as Word's
// wdUndefined (9999999), or "" for a font name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Range
    {
        internal const int Undefined = 9999999;
        internal readonly Story Story;
        private int _start, _end;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            SetRaw(start, end);
            story.Track(this);
        }

        internal int RawStart => _start;
        internal int RawEnd => _end;
        internal void SetRaw(int start, int end)
        {
            _start = Math.Max(0, Math.Min(start, Story.Length));
            _end = Math.Max(_start, Math.Min(end, Story.Length));
        }

        public int Start { get => _start; set => SetRaw(value, Math.Max(value, _end)); }
        public int End { get => _end; set => SetRaw(Math.Min(_start, value), value); }
        public Document Document => Story.Doc;
        public Application Application => Story.Doc?.Application;
        public int StoryLength => Story.Length;

        public WdStoryType StoryType
        {
            get
            {
                if (Story.IsMain) return WdStoryType.wdMainTextStory;
                var doc = Story.Doc;
                var sections = doc.Main.Chars.Select(c => c.Tag).OfType<SectionModel>().Concat(new[] { doc.LastSection });
                foreach (var kv in sections.SelectMany(s => s.HeaderFooters).Where(kv => kv.Value == Story))
                {
                    bool header = kv.Key.StartsWith("Header");
                    switch (kv.Key.Substring(kv.Key.Length - 1))
                    {
                        case "2": return header ? WdStoryType.wdFirstPageHeaderStory : WdStoryType.wdFirstPageFooterStory;
                        case "3": return header ? WdStoryType.wdEvenPagesHeaderStory : WdStoryType.wdEvenPagesFooterStory;
                        default: return header ? WdStoryType.wdPrimaryHeaderStory : WdStoryType.wdPrimaryFooterStory;
                    }
                }
                return WdStoryType.wdTextFrameStory;
            }
        }

        public string Text
        {
            get => Story.Text(_start, _end);
            set
            {
                int s = _start;
                int n = Story.Replace(_start, _end, value);
                SetRaw(s, s + n);
            }
        }

        internal IEnumerable<Ch> Chars()
        {
            if (_end > _start) { for (int i = _start; i < _end; i++) yield return Story.Chars[i]; }
            else yield return Story.Chars[Math.Min(_start, Story.Length - 1)];
        }

        public Font Font
        {
            get => new Font(this);
            set { if (value != null) Font.CopyFrom(value); }
        }

        public ParagraphFormat ParagraphFormat
        {
            get => new ParagraphFormat(this);
            set { if (value != null) ParagraphFormat.CopyFrom(value); }
        }

        public ParagraphFormat Format { get => ParagraphFormat; set => ParagraphFormat = value; }

        public int Bold { get => Font.Bold; set => Font.Bold = value; }
        public int Italic { get => Font.Italic; set => Font.Italic = value; }
        public WdUnderline Underline { get => Font.Underline; set => Font.Underline = value; }

        public WdColorIndex HighlightColorIndex
        {
            get => Uniform(Chars().Select(c => c.F.Highlight), WdColorIndex.wdUndefined);
            set { foreach (var c in Chars()) c.F.Highlight = value; Story.Doc?.MarkChanged(); }
        }

        internal static T Uniform<T>(IEnumerable<T> values, T mixed)
        {
            bool first = true;
            T v = default(T);
            foreach (var x in values)
            {
                if (first) { v = x; first = false; }
                else if (!EqualityComparer<T>.Default.Equals(v, x)) return mixed;
            }
            return v;
        }

        public WdParagraphAlignment Alignment { get => ParagraphFormat.Alignment; set => ParagraphFormat.Alignment = value; }

        public Paragraphs Paragraphs => new Paragraphs(Story, _start, Math.Max(_end, _start + 1));
        public Characters Characters => new Characters(this);
        public Words Words => new Words(this);
        public Sentences Sentences => new Sentences(this);

        public Range Duplicate => new Range(Story, _start, _end);

        public void SetRange(int Start, int End) => SetRaw(Start, End);

        public void Collapse(object Direction = null)
        {
            bool toEnd = Direction != null && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd;
            if (toEnd) SetRaw(_end, _end); else SetRaw(_start, _start);
        }

        public void Collapse(ref object Direction) => Collapse(Direction);

        public bool InRange(Range range) => range != null && range.Story == Story && _start >= range.Start && _end <= range.End;
        public bool IsEqual(Range range) => range != null && range.Story == Story && _start == range.Start && _end == range.End;

        public void InsertAfter(string Text)
        {
            int s = _start, e = _end;
            int n = Story.Replace(e, e, Text);
            SetRaw(s, e + n);
        }

        public void InsertBefore(string Text)
        {
            int s = _start, e = _end;
            int n = Story.Replace(s, s, Text);
            SetRaw(s, e + n);
        }

        public void InsertParagraphAfter() => InsertAfter("\r");
        public void InsertParagraphBefore() => InsertBefore("\r");
        public void InsertParagraph() => Text = "\r";

        /// <summary>
        /// Unit and Count are ignored: a collapsed range deletes the one character after it, where
        /// Word deletes Count units of the given kind, going backwards for a negative Count.
        /// </summary>
        public object Delete(object Unit = null, object Count = null)
        {
            if (_end == _start)
            {
                if (_start >= Story.Length - 1) return 0;
                SetRaw(_start, _start + 1);
            }
            // The final paragraph mark stays; deleting an empty last paragraph removes the mark
            // before it instead, as Word does.
            int last = Story.Length - 1;
            if (_start == last && _end == Story.Length && last > 0 && Story.Chars[last - 1].C == '\r' && Story.Chars[last - 1].Cell == null)
                SetRaw(last - 1, last);
            int s = _start;
            int before = Story.Length;
            Story.Replace(_start, _end, "");
            SetRaw(s, s);
            return before - Story.Length;
        }

        public void InsertBreak(object Type = null)
        {
            int kind = Type == null ? (int)WdBreakType.wdPageBreak : Convert.ToInt32(Type);
            Story.Doc.InsertBreak(this, (WdBreakType)kind);
        }

        public void InsertBreak(ref object Type) => InsertBreak(Type);

        public void Select()
        {
            var sel = Application?.Selection;
            if (sel != null) sel.Move(this);
        }

        public int MoveEnd(object Unit = null, object Count = null)
        {
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            int target = Step(_end, unit, count);
            int moved = target - _end;
            SetRaw(Math.Min(_start, target), target);
            return moved;
        }

        public int MoveStart(object Unit = null, object Count = null)
        {
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            int target = Step(_start, unit, count);
            int moved = target - _start;
            SetRaw(target, Math.Max(_end, target));
            return moved;
        }

        public int Move(object Unit = null, object Count = null)
        {
            int count = Count == null ? 1 : Convert.ToInt32(Count);
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            int from = count >= 0 ? _end : _start;
            int target = Step(from, unit, count);
            SetRaw(target, target);
            // Returns Count as given even when the move stops at the start or end of the story,
            // where Word returns the number of units actually moved.
            return count;
        }

        public int Expand(object Unit = null)
        {
            int unit = Unit == null ? (int)WdUnits.wdWord : Convert.ToInt32(Unit);
            int before = _end - _start;
            switch ((WdUnits)unit)
            {
                case WdUnits.wdParagraph:
                    var spans = Story.ParagraphSpans(_start, Math.Max(_end, _start + 1));
                    SetRaw(spans[0].Key, spans[spans.Count - 1].Value);
                    break;
                case WdUnits.wdStory: SetRaw(0, Story.Length); break;
                case WdUnits.wdWord:
                    int s = _start, e = Math.Max(_end, _start);
                    while (s > 0 && char.IsLetterOrDigit(Story.Chars[s - 1].C)) s--;
                    while (e < Story.Length && char.IsLetterOrDigit(Story.Chars[e].C)) e++;
                    while (e < Story.Length && Story.Chars[e].C == ' ') e++;
                    SetRaw(s, e);
                    break;
                case WdUnits.wdCell:
                case WdUnits.wdRow:
                case WdUnits.wdTable:
                    var cell = Story.Chars[Math.Min(_start, Story.Length - 1)].Cell;
                    if (cell == null) break;
                    if ((WdUnits)unit == WdUnits.wdCell) { var sp = Story.CellSpan(cell); SetRaw(sp.Key, sp.Value); }
                    else if ((WdUnits)unit == WdUnits.wdTable) SetRaw(Story.TableStart(cell.Row.Table), Story.TableEnd(cell.Row.Table));
                    else
                    {
                        int rs = Story.Chars.FindIndex(c => c.Cell != null && c.Cell.Row == cell.Row);
                        int re = Story.Chars.FindLastIndex(c => c.Cell != null && c.Cell.Row == cell.Row) + 1;
                        SetRaw(rs, re);
                    }
                    break;
                // Any other unit, sentences and lines included, only widens an empty range to one
                // character here, where Word expands the range to the whole unit that holds it.
                default:
                    if (_end == _start) SetRaw(_start, _start + 1);
                    break;
            }
            return (_end - _start) - before;
        }

        private int Step(int pos, int unit, int count)
        {
            int len = Story.Length;
            switch ((WdUnits)unit)
            {
                case WdUnits.wdStory: return count >= 0 ? len : 0;
                case WdUnits.wdParagraph:
                    for (int k = 0; k < Math.Abs(count); k++)
                    {
                        if (count > 0) { int m = Story.ParagraphEndMark(pos); pos = Math.Min(len, m + 1); if (pos < len && Story.Chars[pos].C == '\a') pos++; }
                        else pos = Story.ParagraphStart(pos > 0 ? pos - 1 : 0);
                    }
                    return pos;
                case WdUnits.wdWord:
                    for (int k = 0; k < Math.Abs(count); k++)
                    {
                        if (count > 0) pos = Story.WordEnd(pos, len);
                        else
                        {
                            while (pos > 0 && Story.Chars[pos - 1].C == ' ') pos--;
                            if (pos > 0 && !char.IsLetterOrDigit(Story.Chars[pos - 1].C)) pos--;
                            else { while (pos > 0 && char.IsLetterOrDigit(Story.Chars[pos - 1].C)) pos--; }
                        }
                    }
                    return pos;
                // Every other unit, sentences, cells and lines included, moves by characters here,
                // where Word moves by the unit asked for.
                default: return Math.Max(0, Math.Min(len, pos + count));
            }
        }

        public Range Next(object Unit = null, object Count = null)
        {
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            var r = new Range(Story, _end, _end);
            if (r.Start >= Story.Length) return null;
            // A paragraph unit ignores Count and always gives the paragraph right after the range,
            // where Word gives the paragraph Count paragraphs ahead.
            if ((WdUnits)unit == WdUnits.wdParagraph) { r.Expand(WdUnits.wdParagraph); return r; }
            r.MoveEnd(unit, Count ?? 1);
            return r;
        }

        public Range Previous(object Unit = null, object Count = null)
        {
            int unit = Unit == null ? (int)WdUnits.wdCharacter : Convert.ToInt32(Unit);
            if (_start <= 0) return null;
            var r = new Range(Story, _start, _start);
            if ((WdUnits)unit == WdUnits.wdParagraph) { r.SetRaw(_start - 1, _start - 1); r.Expand(WdUnits.wdParagraph); return r; }
            r.MoveStart(unit, -Convert.ToInt32(Count ?? 1));
            return r;
        }

        public int ComputeStatistics(WdStatistic Statistic)
        {
            string text = Text;
            switch (Statistic)
            {
                case WdStatistic.wdStatisticWords: return text.Split(new[] { ' ', '\r', '\a', '\t', '\f', '\v', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                case WdStatistic.wdStatisticCharacters: return text.Count(c => !char.IsWhiteSpace(c) && c != '\a');
                case WdStatistic.wdStatisticCharactersWithSpaces: return text.Count(c => c != '\r' && c != '\a');
                case WdStatistic.wdStatisticParagraphs: return Paragraphs.Count;
                // Pages are counted from the explicit breaks in the story only, where Word counts
                // the pages of its layout.
                case WdStatistic.wdStatisticPages: return Story.Doc.PageOf(Story, _end) - Story.Doc.PageOf(Story, _start) + 1;
                // Any other statistic, lines included, gives the paragraph count here, where Word
                // computes the statistic asked for.
                default: return Paragraphs.Count;
            }
        }

        public WdCharacterCase Case
        {
            get
            {
                string t = Text;
                if (t == t.ToUpperInvariant()) return WdCharacterCase.wdUpperCase;
                if (t == t.ToLowerInvariant()) return WdCharacterCase.wdLowerCase;
                return WdCharacterCase.wdTitleWord;
            }
            set
            {
                string t = Text;
                string n;
                var ci = System.Globalization.CultureInfo.CurrentCulture;
                switch (value)
                {
                    case WdCharacterCase.wdUpperCase: n = t.ToUpper(ci); break;
                    case WdCharacterCase.wdLowerCase: n = t.ToLower(ci); break;
                    case WdCharacterCase.wdTitleWord: n = ci.TextInfo.ToTitleCase(t.ToLower(ci)); break;
                    case WdCharacterCase.wdTitleSentence:
                        n = t.ToLower(ci);
                        int i = 0;
                        while (i < n.Length && !char.IsLetter(n[i])) i++;
                        if (i < n.Length) n = n.Substring(0, i) + char.ToUpper(n[i], ci) + n.Substring(i + 1);
                        break;
                    default: n = new string(t.Select(c => char.IsUpper(c) ? char.ToLower(c, ci) : char.ToUpper(c, ci)).ToArray()); break;
                }
                for (int k = 0; k < n.Length && _start + k < _end; k++) Story.Chars[_start + k].C = n[k];
                Story.Doc?.MarkChanged();
            }
        }
    }

    /// <summary>The character format of a range: reads the common value, writes every character.</summary>
    public class Font
    {
        private readonly Range _range;
        internal Font(Range range) { _range = range; }

        private T Get<T>(Func<CharFormat, T> read, T mixed) => Range.Uniform(_range.Chars().Select(c => read(c.F)), mixed);
        private void Set(Action<CharFormat> write) { foreach (var c in _range.Chars()) write(c.F); _range.Story.Doc?.MarkChanged(); }

        public string Name { get => Get(f => f.Name, ""); set => Set(f => f.Name = value); }
        /// <summary>
        /// The ASCII, other and complex-script names all read and write the one Name here, where
        /// Word keeps a separate font for each.
        /// </summary>
        public string NameAscii { get => Name; set => Name = value; }
        public string NameOther { get => Name; set => Name = value; }
        public string NameBi { get => Name; set => Name = value; }
        public float Size { get => Get(f => f.Size, Range.Undefined); set => Set(f => f.Size = value); }
        public int Bold { get => Get(f => f.Bold, Range.Undefined); set => Set(f => f.Bold = value != 0 ? -1 : 0); }
        public int Italic { get => Get(f => f.Italic, Range.Undefined); set => Set(f => f.Italic = value != 0 ? -1 : 0); }
        public WdUnderline Underline { get => Get(f => f.Underline, (WdUnderline)Range.Undefined); set => Set(f => f.Underline = value); }
        public WdColor Color { get => Get(f => f.Color, WdColor.wdUndefined); set => Set(f => f.Color = value); }
        public int Hidden { get => Get(f => f.Hidden, Range.Undefined); set => Set(f => f.Hidden = value != 0 ? -1 : 0); }
        public int AllCaps { get => Get(f => f.AllCaps, Range.Undefined); set => Set(f => f.AllCaps = value != 0 ? -1 : 0); }
        public int SmallCaps { get => Get(f => f.SmallCaps, Range.Undefined); set => Set(f => f.SmallCaps = value != 0 ? -1 : 0); }
        public int Superscript { get => Get(f => f.Superscript, Range.Undefined); set => Set(f => f.Superscript = value != 0 ? -1 : 0); }
        public int Subscript { get => Get(f => f.Subscript, Range.Undefined); set => Set(f => f.Subscript = value != 0 ? -1 : 0); }
        public int StrikeThrough { get => Get(f => f.StrikeThrough, Range.Undefined); set => Set(f => f.StrikeThrough = value != 0 ? -1 : 0); }
        public float Spacing { get => Get(f => f.Spacing, Range.Undefined); set => Set(f => f.Spacing = value); }
        public float Position { get => Get(f => f.Position, Range.Undefined); set => Set(f => f.Position = value); }
        public int Scaling { get => Get(f => f.Scaling, Range.Undefined); set => Set(f => f.Scaling = value); }

        internal void CopyFrom(Font other)
        {
            var src = other._range.Chars().First().F;
            Set(f => { var h = f.Highlight; CopyFields(src, f); f.Highlight = h; });
        }

        private static void CopyFields(CharFormat src, CharFormat dst)
        {
            foreach (var field in typeof(CharFormat).GetFields().Where(x => x.DeclaringType == typeof(CharFormat))) field.SetValue(dst, field.GetValue(src));
        }

        /// <summary>
        /// Resets to the fixed CharFormat defaults and keeps only the highlight, where Word falls
        /// back to the font of the paragraph's style.
        /// </summary>
        public void Reset() => Set(f => { var h = f.Highlight; CopyFields(new CharFormat(), f); f.Highlight = h; });
    }

    /// <summary>The paragraph format of the paragraphs a range touches.</summary>
    public partial class ParagraphFormat : _ParagraphFormat
    {
        private readonly Range _range;
        internal ParagraphFormat(Range range) { _range = range; }

        private IEnumerable<ParaFormat> Formats => _range.Story.ParagraphFormats(_range.Start, _range.End);
        private T Get<T>(Func<ParaFormat, T> read, T mixed) => Range.Uniform(Formats.Select(read), mixed);
        private void Set(Action<ParaFormat> write) { foreach (var p in Formats.ToList()) write(p); _range.Story.Doc?.MarkChanged(); }

        public WdParagraphAlignment Alignment { get => Get(p => p.Alignment, (WdParagraphAlignment)Range.Undefined); set => Set(p => p.Alignment = value); }
        public float LeftIndent { get => Get(p => p.LeftIndent, Range.Undefined); set => Set(p => p.LeftIndent = value); }
        public float RightIndent { get => Get(p => p.RightIndent, Range.Undefined); set => Set(p => p.RightIndent = value); }
        public float FirstLineIndent { get => Get(p => p.FirstLineIndent, Range.Undefined); set => Set(p => p.FirstLineIndent = value); }
        public float SpaceBefore { get => Get(p => p.SpaceBefore, Range.Undefined); set => Set(p => p.SpaceBefore = value); }
        public float SpaceAfter { get => Get(p => p.SpaceAfter, Range.Undefined); set => Set(p => p.SpaceAfter = value); }
        public float LineSpacing { get => Get(p => p.LineSpacing, Range.Undefined); set => Set(p => p.LineSpacing = value); }
        public WdLineSpacing LineSpacingRule
        {
            get => Get(p => p.LineSpacingRule, (WdLineSpacing)Range.Undefined);
            set => Set(p =>
            {
                p.LineSpacingRule = value;
                if (value == WdLineSpacing.wdLineSpaceSingle) p.LineSpacing = 12f;
                else if (value == WdLineSpacing.wdLineSpace1pt5) p.LineSpacing = 18f;
                else if (value == WdLineSpacing.wdLineSpaceDouble) p.LineSpacing = 24f;
            });
        }
        public int KeepWithNext { get => Get(p => p.KeepWithNext, Range.Undefined); set => Set(p => p.KeepWithNext = value != 0 ? -1 : 0); }
        public int KeepTogether { get => Get(p => p.KeepTogether, Range.Undefined); set => Set(p => p.KeepTogether = value != 0 ? -1 : 0); }
        public int WidowControl { get => Get(p => p.WidowControl, Range.Undefined); set => Set(p => p.WidowControl = value != 0 ? -1 : 0); }
        public int PageBreakBefore { get => Get(p => p.PageBreakBefore, Range.Undefined); set => Set(p => p.PageBreakBefore = value != 0 ? -1 : 0); }
        /// <summary>Spacing in lines: Word keeps it beside the points; here a line is 12 points.</summary>
        public float LineUnitBefore { get => SpaceBefore / 12f; set => SpaceBefore = value * 12f; }
        public float LineUnitAfter { get => SpaceAfter / 12f; set => SpaceAfter = value * 12f; }
        public float CharacterUnitFirstLineIndent { get => FirstLineIndent / 12f; set => FirstLineIndent = value * 12f; }

        internal void CopyFrom(ParagraphFormat other)
        {
            var src = other.Formats.First();
            Set(p => { foreach (var f in typeof(ParaFormat).GetFields().Where(x => x.DeclaringType == typeof(ParaFormat))) f.SetValue(p, f.GetValue(src)); });
        }

        /// <summary>
        /// Resets every field to ParaFormat's defaults, so Style goes back to "Normal" and the
        /// numbering is dropped, where Word removes only manual formatting and keeps the
        /// paragraph's style.
        /// </summary>
        public void Reset() => Set(p => { foreach (var f in typeof(ParaFormat).GetFields().Where(x => x.DeclaringType == typeof(ParaFormat))) f.SetValue(p, f.GetValue(new ParaFormat())); });
    }

    public interface _ParagraphFormat
    {
        WdParagraphAlignment Alignment { get; set; }
    }

    /// <summary>Base of the 1-based collections of ranges read from a story.</summary>
    public abstract class RangeList<T> : IEnumerable
    {
        internal abstract List<T> Items();
        internal virtual int ItemCount() => Items().Count;
        internal virtual T ItemAt(int index) => Items()[index - 1];
        public int Count => ItemCount();
        public T this[int index] => ItemAt(index);
        public T First => Items().FirstOrDefault();
        public T Last => Items().LastOrDefault();
        public IEnumerator GetEnumerator() => Items().GetEnumerator();
    }

    public class Characters : RangeList<Range>
    {
        private readonly Range _range;
        internal Characters(Range range) { _range = range; }
        internal override List<Range> Items()
        {
            var list = new List<Range>();
            for (int i = _range.Start; i < _range.End; i++) list.Add(new Range(_range.Story, i, i + 1));
            return list;
        }
    }

    /// <summary>Words as Word splits them (Story.WordEnd).</summary>
    public class Words : RangeList<Range>
    {
        private readonly Range _range;
        internal Words(Range range) { _range = range; }
        internal override List<Range> Items()
        {
            var list = new List<Range>();
            int i = _range.Start;
            while (i < _range.End)
            {
                int s = i;
                i = _range.Story.WordEnd(i, _range.End);
                list.Add(new Range(_range.Story, s, i));
            }
            return list;
        }
    }

    public class Sentences : RangeList<Range>
    {
        private readonly Range _range;
        internal Sentences(Range range) { _range = range; }
        internal override List<Range> Items()
        {
            var list = new List<Range>();
            var chars = _range.Story.Chars;
            int s = _range.Start;
            for (int i = _range.Start; i < _range.End; i++)
            {
                char c = chars[i].C;
                bool stop = c == '\r' || c == '\a' || ((c == '.' || c == '?' || c == '!') && (i + 1 >= _range.End || chars[i + 1].C == ' '));
                if (!stop) continue;
                int e = i + 1;
                while (e < _range.End && chars[e].C == ' ') e++;
                list.Add(new Range(_range.Story, s, e));
                s = e;
                i = e - 1;
            }
            if (s < _range.End) list.Add(new Range(_range.Story, s, _range.End));
            return list;
        }
    }
}
