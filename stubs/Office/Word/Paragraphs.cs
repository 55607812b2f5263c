// Stand-in for Word's object model (Microsoft.Office.Interop.Word): paragraphs, read from the
// paragraph marks of the in-memory story.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public class Paragraphs : RangeList<Paragraph>
    {
        private readonly Story _story;
        private readonly int _from, _to;
        internal Paragraphs(Story story, int from, int to) { _story = story; _from = from; _to = to; }

        internal override List<Paragraph> Items() =>
            _story.ParagraphSpans(_from, _to).Select(s => new Paragraph(new Range(_story, s.Key, s.Value))).ToList();
        internal override int ItemCount() => _story.ParagraphSpans(_from, _to).Count;
        internal override Paragraph ItemAt(int index)
        {
            // An index outside 1 to Count throws the list's ArgumentOutOfRangeException here,
            // where Word raises a COM error instead.
            var span = _story.ParagraphSpans(_from, _to)[index - 1];
            return new Paragraph(new Range(_story, span.Key, span.Value));
        }

        public Paragraph Add(object Range = null)
        {
            var at = Range as Range;
            int pos = at != null ? at.Start : _story.Length - 1;
            var r = new Range(_story, pos, pos);
            r.InsertParagraphBefore();
            return new Paragraph(new Range(_story, pos + 1, _story.ParagraphEndMark(pos + 1) + 1));
        }

        public WdParagraphAlignment Alignment { get => Whole.ParagraphFormat.Alignment; set => Whole.ParagraphFormat.Alignment = value; }
        public float SpaceBefore { get => Whole.ParagraphFormat.SpaceBefore; set => Whole.ParagraphFormat.SpaceBefore = value; }
        public float SpaceAfter { get => Whole.ParagraphFormat.SpaceAfter; set => Whole.ParagraphFormat.SpaceAfter = value; }
        public ParagraphFormat Format { get => Whole.ParagraphFormat; set => Whole.ParagraphFormat = value; }
        private Range Whole => new Range(_story, _from, _to);
    }

    public partial class Paragraph
    {
        internal Paragraph(Range range) { Range = range; }

        public Range Range { get; }
        public ParagraphFormat Format { get => Range.ParagraphFormat; set => Range.ParagraphFormat = value; }
        public WdParagraphAlignment Alignment { get => Format.Alignment; set => Format.Alignment = value; }
        public float LeftIndent { get => Format.LeftIndent; set => Format.LeftIndent = value; }
        public float RightIndent { get => Format.RightIndent; set => Format.RightIndent = value; }
        public float FirstLineIndent { get => Format.FirstLineIndent; set => Format.FirstLineIndent = value; }
        public float SpaceBefore { get => Format.SpaceBefore; set => Format.SpaceBefore = value; }
        public float SpaceAfter { get => Format.SpaceAfter; set => Format.SpaceAfter = value; }
        public float LineSpacing { get => Format.LineSpacing; set => Format.LineSpacing = value; }
        public WdLineSpacing LineSpacingRule { get => Format.LineSpacingRule; set => Format.LineSpacingRule = value; }
        public int KeepWithNext { get => Format.KeepWithNext; set => Format.KeepWithNext = value; }
        public int KeepTogether { get => Format.KeepTogether; set => Format.KeepTogether = value; }
        public int PageBreakBefore { get => Format.PageBreakBefore; set => Format.PageBreakBefore = value; }
        public int WidowControl { get => Format.WidowControl; set => Format.WidowControl = value; }

        public Paragraph Next(object Count = null)
        {
            int n = Count == null ? 1 : Convert.ToInt32(Count);
            var spans = Range.Story.ParagraphSpans(Range.Start, Range.Story.Length);
            return n < spans.Count ? new Paragraph(new Range(Range.Story, spans[n].Key, spans[n].Value)) : null;
        }

        public Paragraph Previous(object Count = null)
        {
            int n = Count == null ? 1 : Convert.ToInt32(Count);
            var spans = Range.Story.ParagraphSpans(0, Range.Start + 1);
            int idx = spans.FindIndex(s => s.Key == Range.Start) - n;
            return idx >= 0 ? new Paragraph(new Range(Range.Story, spans[idx].Key, spans[idx].Value)) : null;
        }
    }
}
