// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Find and Replace on the text of
// the in-memory story, and Range.Information. Word's special codes ^p ^t ^l ^m ^^ are understood;
// wildcard patterns are searched as plain text. Layout is not computed: page numbers come from the
// explicit breaks, and a position on the page from the margins, the indents, the line spacing and
// an average character width of half the font size (a space a quarter), lines wrapping at the
// text width.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public partial class Range
    {
        private Find _find;
        public Find Find => _find ?? (_find = new Find(this));

        public InformationAccessor Information => new InformationAccessor(this);
        public object get_Information(WdInformation Type) => Information[Type];
    }

    public class Replacement
    {
        public string Text { get; set; } = "";
        public int Highlight { get; set; } = Range.Undefined;
        public void ClearFormatting() { Highlight = Range.Undefined; }
    }

    public class Find
    {
        private readonly Range _range;
        private int _scopeStart = -1, _scopeEnd = -1, _lastStart = -1, _lastEnd = -1;
        internal Find(Range range) { _range = range; }

        public string Text { get; set; } = "";
        public Replacement Replacement { get; } = new Replacement();
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchAllWordForms { get; set; }
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; } = WdFindWrap.wdFindStop;
        public bool Format { get; set; }
        /// <summary>1 finds highlighted text only, 0 text without highlight, Undefined either.</summary>
        public int Highlight { get; set; } = Range.Undefined;
        public bool Found { get; private set; }

        public void ClearFormatting() { Highlight = Range.Undefined; }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
            => Execute(FindText, MatchCase, MatchWholeWord, MatchWildcards, MatchSoundsLike, MatchAllWordForms, Forward, Wrap, Format, ReplaceWith, Replace);

        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            // The MatchSoundsLike, MatchAllWordForms, MatchKashida, MatchDiacritics,
            // MatchAlefHamza and MatchControl arguments are ignored in this stub, while Word
            // applies them to the search.
            if (Given(FindText)) Text = Convert.ToString(FindText);
            if (Given(MatchCase)) this.MatchCase = Convert.ToBoolean(MatchCase);
            if (Given(MatchWholeWord)) this.MatchWholeWord = Convert.ToBoolean(MatchWholeWord);
            if (Given(MatchWildcards)) this.MatchWildcards = Convert.ToBoolean(MatchWildcards);
            if (Given(Forward)) this.Forward = Convert.ToBoolean(Forward);
            if (Given(Wrap)) this.Wrap = (WdFindWrap)Convert.ToInt32(Wrap);
            if (Given(Format)) this.Format = Convert.ToBoolean(Format);
            if (Given(ReplaceWith)) Replacement.Text = Convert.ToString(ReplaceWith);
            var mode = Given(Replace) ? (WdReplace)Convert.ToInt32(Replace) : WdReplace.wdReplaceNone;

            Story story = _range.Story;
            // The search covers the range; a collapsed range searches on to the end (or back to the
            // start) of the story. A range still on the last match goes on after it.
            bool again = _range.Start == _lastStart && _range.End == _lastEnd && _scopeStart >= 0;
            if (!again)
            {
                _scopeStart = _range.Start == _range.End && !this.Forward ? 0 : _range.Start;
                _scopeEnd = _range.Start == _range.End && this.Forward ? story.Length : _range.End;
            }
            int from = again ? (this.Forward ? _range.End : _scopeStart) : _scopeStart;
            int to = again ? (this.Forward ? _scopeEnd : _range.Start) : _scopeEnd;

            string pattern = Special(Text);
            string replacement = Special(Replacement.Text);
            Found = false;
            int count = 0;
            while (true)
            {
                var m = Match(story, pattern, from, Math.Min(to, story.Length));
                // Only wdFindContinue wraps the search. wdFindAsk acts as wdFindStop in this stub,
                // while Word asks the user whether to go on.
                if (m == null && this.Wrap == WdFindWrap.wdFindContinue && count == 0 && !again)
                    m = this.Forward ? Match(story, pattern, 0, from) : Match(story, pattern, to, story.Length);
                if (m == null) break;
                Found = true;
                count++;
                int s = m.Value.Key, e = m.Value.Value;
                if (mode != WdReplace.wdReplaceNone)
                {
                    if (pattern.Length > 0 || replacement.Length > 0)
                    {
                        var f = story.Chars[Math.Min(s, story.Length - 1)].F;
                        int n = story.Replace(s, e, replacement, f);
                        to += n - (e - s);
                        e = s + n;
                    }
                    if (Replacement.Highlight != Range.Undefined)
                    {
                        // Any nonzero Replacement.Highlight gives yellow in this stub, while Word
                        // applies its current default highlight colour.
                        var hl = Replacement.Highlight == 0 ? WdColorIndex.wdNoHighlight : WdColorIndex.wdYellow;
                        for (int i = s; i < e; i++) story.Chars[i].F.Highlight = hl;
                        story.Doc?.MarkChanged();
                    }
                }
                _range.SetRange(s, e);
                if (mode != WdReplace.wdReplaceAll) break;
                from = Math.Max(e, s + 1);
                if (from >= to) break;
            }
            _lastStart = Found ? _range.Start : -1;
            _lastEnd = Found ? _range.End : -1;
            return Found;
        }

        private static bool Given(object o) => o != null && o != Type.Missing && !(o is System.Reflection.Missing);

        private static string Special(string s) =>
            (s ?? "").Replace("^^", "\u0001").Replace("^p", "\r").Replace("^t", "\t").Replace("^l", "\v").Replace("^m", "\f").Replace("\u0001", "^");

        private KeyValuePair<int, int>? Match(Story story, string pattern, int from, int to)
        {
            if (pattern.Length == 0)
            {
                if (Highlight == Range.Undefined) return null;
                // Formatting only: the first run of characters with (or without) highlight.
                bool want = Highlight != 0;
                int i = from;
                while (i < to && (story.Chars[i].F.Highlight != WdColorIndex.wdNoHighlight) != want) i++;
                if (i >= to) return null;
                int e = i;
                while (e < to && (story.Chars[e].F.Highlight != WdColorIndex.wdNoHighlight) == want) e++;
                return new KeyValuePair<int, int>(i, e);
            }
            string text = story.Text(0, story.Length);
            var cmp = MatchCase ? StringComparison.Ordinal : StringComparison.CurrentCultureIgnoreCase;
            int pos = Forward ? from : to - pattern.Length;
            while (Forward ? pos <= to - pattern.Length : pos >= from)
            {
                int at = Forward ? text.IndexOf(pattern, pos, Math.Max(0, to - pos), cmp)
                                 : text.LastIndexOf(pattern, Math.Min(text.Length - 1, pos + pattern.Length - 1), Math.Max(0, pos + pattern.Length - from), cmp);
                if (at < 0 || at + pattern.Length > to || at < from) return null;
                bool ok = !MatchWholeWord || ((at == 0 || !char.IsLetterOrDigit(text[at - 1])) &&
                                              (at + pattern.Length >= text.Length || !char.IsLetterOrDigit(text[at + pattern.Length])));
                if (ok && Highlight != Range.Undefined)
                    ok = story.Chars.Skip(at).Take(pattern.Length).All(c => (c.F.Highlight != WdColorIndex.wdNoHighlight) == (Highlight != 0));
                if (ok) return new KeyValuePair<int, int>(at, at + pattern.Length);
                pos = Forward ? at + 1 : at - 1;
            }
            return null;
        }
    }

    /// <summary>Range.Information[...]: what Word would tell of the range's place.</summary>
    public class InformationAccessor
    {
        private readonly Range _r;
        internal InformationAccessor(Range r) { _r = r; }

        public object this[WdInformation type]
        {
            get
            {
                Story st = _r.Story;
                Document doc = st.Doc;
                int pos = Math.Min(_r.Start, st.Length - 1);
                Ch at = st.Chars[pos];
                switch (type)
                {
                    case WdInformation.wdWithInTable: return at.Cell != null;
                    case WdInformation.wdActiveEndPageNumber:
                    // The adjusted page number is the same as the physical one in this stub, while
                    // Word's adjusted number follows any restart of page numbering.
                    case WdInformation.wdActiveEndAdjustedPageNumber: return doc.PageOf(st, _r.End > _r.Start ? _r.End - 1 : _r.End);
                    case WdInformation.wdNumberOfPagesInDocument: return doc.PageOf(doc.Main, doc.Main.Length);
                    case WdInformation.wdActiveEndSectionNumber:
                        return st.IsMain ? 1 + st.Chars.Take(_r.End).Count(c => c.Tag is SectionModel) : 1;
                    case WdInformation.wdStartOfRangeRowNumber:
                    // Both row numbers come from the cell at the range start, so
                    // wdEndOfRangeRowNumber gives the start row in this stub, while Word reports
                    // the row at the range end.
                    case WdInformation.wdEndOfRangeRowNumber:
                        return at.Cell == null ? -1 : st.Rows(at.Cell.Row.Table).IndexOf(at.Cell.Row) + 1;
                    case WdInformation.wdStartOfRangeColumnNumber:
                    // The end column is taken from the cell at the range start as well, while Word
                    // reports the column at the range end.
                    case WdInformation.wdEndOfRangeColumnNumber:
                        return at.Cell == null ? -1 : st.Cells(at.Cell.Row).IndexOf(at.Cell) + 1;
                    case WdInformation.wdMaximumNumberOfRows:
                        return at.Cell == null ? -1 : st.Rows(at.Cell.Row.Table).Count;
                    case WdInformation.wdMaximumNumberOfColumns:
                        return at.Cell == null ? -1 : st.Rows(at.Cell.Row.Table).Max(r => st.Cells(r).Count);
                    case WdInformation.wdHorizontalPositionRelativeToTextBoundary: return (float)Layout(out _, out _);
                    case WdInformation.wdHorizontalPositionRelativeToPage:
                        return (float)(Layout(out _, out _) + Section().Get("LeftMargin", 72f));
                    case WdInformation.wdVerticalPositionRelativeToTextBoundary: Layout(out float y, out _); return y;
                    case WdInformation.wdVerticalPositionRelativeToPage: Layout(out float y2, out _); return y2 + Section().Get("TopMargin", 72f);
                    case WdInformation.wdFirstCharacterLineNumber: Layout(out _, out int line); return line;
                    case WdInformation.wdFirstCharacterColumnNumber:
                        return pos - st.ParagraphStart(pos) + 1;
                    default: return -1;
                }
            }
        }

        private SectionModel Section() => _r.Story.IsMain ? _r.Story.Doc.SectionAt(_r.Start) : _r.Story.Doc.LastSection;

        /// <summary>
        /// A tab always advances 36 points in this stub, while Word moves to the next tab stop.
        /// </summary>
        internal static float CharWidth(Ch c) => c.C == ' ' ? c.F.Size * 0.25f : c.C == '\t' ? 36f : char.IsControl(c.C) ? 0f : c.F.Size * 0.5f;

        /// <summary>x from the text boundary of the range start, y from the top of its page's text, and its line on the page.</summary>
        private float Layout(out float y, out int lineOnPage)
        {
            Story st = _r.Story;
            SectionModel sec = Section();
            float width = sec.Get("PageWidth", 595.3f) - sec.Get("LeftMargin", 72f) - sec.Get("RightMargin", 72f);
            int pos = Math.Min(_r.Start, st.Length);
            int page = st.Doc.PageOf(st, pos);
            y = 0f;
            lineOnPage = 1;
            float x = 0f;
            foreach (var span in st.ParagraphSpans(0, Math.Max(1, pos + 1)))
            {
                if (st.Doc.PageOf(st, span.Key) != page && span.Value <= pos) continue;
                int mark = span.Value - 1;
                if (st.Chars[mark].C == '\a') mark--;
                ParaFormat p = st.Chars[mark].P ?? new ParaFormat();
                float lineHeight = p.LineSpacingRule == WdLineSpacing.wdLineSpaceMultiple ? p.LineSpacing / 12f * 14f
                    : p.LineSpacingRule == WdLineSpacing.wdLineSpaceExactly ? p.LineSpacing
                    : Math.Max(p.LineSpacing, 12f) / 12f * 14f;
                float avail = Math.Max(20f, width - p.LeftIndent - p.RightIndent);
                y += p.SpaceBefore;
                x = p.LeftIndent + p.FirstLineIndent;
                int lines = 1;
                for (int i = span.Key; i < span.Value && i < st.Length; i++)
                {
                    if (i == pos) { lineOnPage += lines - 1; return x; }
                    float w = CharWidth(st.Chars[i]);
                    if (st.Chars[i].C == '\v' || x + w > p.LeftIndent + avail) { lines++; y += lineHeight; x = p.LeftIndent; }
                    x += w;
                }
                lineOnPage += lines;
                y += lineHeight + p.SpaceAfter;
            }
            return x;
        }
    }
}
