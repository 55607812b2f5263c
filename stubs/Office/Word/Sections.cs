// Stand-in for Word's object model (Microsoft.Office.Interop.Word): sections, page setup, headers
// and footers, kept on the section models of the in-memory document (Model.cs). A section ends at
// its section break ('\f' tagged with its model); the last one is Document.LastSection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Range
    {
        /// <summary>
        /// The page setup belongs only to the section holding the range's start. In Word, setting a
        /// range's PageSetup applies to every section the range spans.
        /// </summary>
        public PageSetup PageSetup => new PageSetup(Story.Doc, Story.Doc.SectionOf(Story, _start));
        public Sections Sections => new Sections(Story.Doc, Story, _start, _end);
    }

    public partial class Document
    {
        public Sections Sections => new Sections(this, Main, 0, Main.Length);
        /// <summary>
        /// Reads and writes only the first section's settings. In Word, setting the document's
        /// PageSetup applies to every section.
        /// </summary>
        public PageSetup PageSetup => Sections[1].PageSetup;

        /// <summary>The section models in order, with the char spans [start, end) they cover (a break ends its section).</summary>
        internal List<KeyValuePair<SectionModel, int>> SectionEnds()
        {
            var list = new List<KeyValuePair<SectionModel, int>>();
            for (int i = 0; i < Main.Length; i++)
                if (Main.Chars[i].Tag is SectionModel s) list.Add(new KeyValuePair<SectionModel, int>(s, i + 1));
            list.Add(new KeyValuePair<SectionModel, int>(LastSection, Main.Length));
            return list;
        }

        /// <summary>The section of a position: in the main text the one holding it, in a header or footer its owner.</summary>
        internal SectionModel SectionOf(Story story, int pos) =>
            story.IsMain ? SectionAt(pos) : SectionEnds().Select(k => k.Key).FirstOrDefault(s => s.HeaderFooters.ContainsValue(story)) ?? LastSection;
    }

    public class Sections : RangeList<Section>
    {
        private readonly Document _doc;
        private readonly Story _story;
        private readonly int _from, _to;
        internal Sections(Document doc, Story story, int from, int to) { _doc = doc; _story = story; _from = from; _to = to; }

        internal override List<Section> Items()
        {
            if (!_story.IsMain) return new List<Section> { new Section(_doc, _doc.SectionOf(_story, _from)) };
            var list = new List<Section>();
            int start = 0, from = Math.Min(_from, _story.Length - 1);
            foreach (var k in _doc.SectionEnds())
            {
                if (k.Value > from && start < Math.Max(_to, from + 1)) list.Add(new Section(_doc, k.Key));
                start = k.Value;
            }
            return list;
        }
    }

    public class Section
    {
        internal readonly Document Doc;
        internal readonly SectionModel Model;
        internal Section(Document doc, SectionModel model) { Doc = doc; Model = model; }

        public Range Range
        {
            get
            {
                int start = 0;
                foreach (var k in Doc.SectionEnds())
                {
                    if (k.Key == Model) return new Range(Doc.Main, start, k.Value);
                    start = k.Value;
                }
                return null;
            }
        }

        public PageSetup PageSetup => new PageSetup(Doc, Model);
        public HeadersFooters Headers => new HeadersFooters(this, "Header");
        public HeadersFooters Footers => new HeadersFooters(this, "Footer");
    }

    public class PageSetup
    {
        internal readonly Document Doc;
        internal readonly SectionModel Model;
        internal PageSetup(Document doc, SectionModel model) { Doc = doc; Model = model; }

        private float F(string key, float fallback) => Model.Get(key, fallback);
        private void Set(string key, object value) { Model.Set(key, value); Doc?.MarkChanged(); }

        public float TopMargin { get => F("TopMargin", 72f); set => Set("TopMargin", value); }
        public float BottomMargin { get => F("BottomMargin", 72f); set => Set("BottomMargin", value); }
        public float LeftMargin { get => F("LeftMargin", 72f); set => Set("LeftMargin", value); }
        public float RightMargin { get => F("RightMargin", 72f); set => Set("RightMargin", value); }
        public float HeaderDistance { get => F("HeaderDistance", 36f); set => Set("HeaderDistance", value); }
        public float FooterDistance { get => F("FooterDistance", 36f); set => Set("FooterDistance", value); }
        public float PageWidth { get => F("PageWidth", 595.3f); set => Set("PageWidth", value); }
        public float PageHeight { get => F("PageHeight", 841.9f); set => Set("PageHeight", value); }
        public int DifferentFirstPageHeaderFooter { get => Model.Get("DifferentFirstPageHeaderFooter", 0); set => Set("DifferentFirstPageHeaderFooter", value != 0 ? -1 : 0); }

        /// <summary>Turning the page swaps its width and height, as Word does.</summary>
        public WdOrientation Orientation
        {
            get => (WdOrientation)Model.Get("Orientation", 0);
            set
            {
                if (value == Orientation) return;
                float w = PageWidth;
                PageWidth = PageHeight;
                PageHeight = w;
                Set("Orientation", (int)value);
            }
        }

        /// <summary>Read from the page size; setting A4 or Letter sizes the page in its orientation.</summary>
        public WdPaperSize PaperSize
        {
            get
            {
                float s = Math.Min(PageWidth, PageHeight), l = Math.Max(PageWidth, PageHeight);
                if (Math.Abs(s - 595.3f) < 1f && Math.Abs(l - 841.9f) < 1f) return WdPaperSize.wdPaperA4;
                if (Math.Abs(s - 612f) < 1f && Math.Abs(l - 792f) < 1f) return WdPaperSize.wdPaperLetter;
                return WdPaperSize.wdPaperCustom;
            }
            set
            {
                float s = value == WdPaperSize.wdPaperA4 ? 595.3f : value == WdPaperSize.wdPaperLetter ? 612f : 0f;
                float l = value == WdPaperSize.wdPaperA4 ? 841.9f : 792f;
                Set("PaperSize", (int)value);
                // Sizes other than A4 and Letter are only stored and leave the page size as it is,
                // so the getter still reads from the old width and height. Word sizes the page for
                // any standard paper size it is given.
                if (s == 0f) return;
                bool land = Orientation == WdOrientation.wdOrientLandscape;
                PageWidth = land ? l : s;
                PageHeight = land ? s : l;
            }
        }
    }

    public class HeadersFooters
    {
        private readonly Section _section;
        private readonly string _kind;
        internal HeadersFooters(Section section, string kind) { _section = section; _kind = kind; }
        public HeaderFooter this[WdHeaderFooterIndex Index] => new HeaderFooter(_section, _kind + (int)Index);
    }

    /// <summary>A header or footer: its own story, made on first use under the section's HeaderFooters.</summary>
    public class HeaderFooter
    {
        private readonly Section _section;
        private readonly string _key;
        internal HeaderFooter(Section section, string key) { _section = section; _key = key; }

        public Range Range
        {
            get
            {
                var hf = _section.Model.HeaderFooters;
                if (!hf.TryGetValue(_key, out Story story)) hf[_key] = story = new Story(_section.Doc, false);
                return new Range(story, 0, story.Length);
            }
        }

        public bool LinkToPrevious
        {
            // Reads false until set, and setting it only stores the flag. In Word, a header or
            // footer of a later section is linked by default, and linking makes it show the
            // previous section's content.
            get => _section.Model.Get(_key + ".LinkToPrevious", 0) != 0;
            set => _section.Model.Set(_key + ".LinkToPrevious", value ? -1 : 0);
        }

        public PageNumbers PageNumbers => new PageNumbers(_section.Model);
    }

    /// <summary>Page numbering of a section: a start number ("PageNumberStart") means numbering restarts there.</summary>
    public class PageNumbers
    {
        private readonly SectionModel _model;
        internal PageNumbers(SectionModel model) { _model = model; }

        public bool RestartNumberingAtSection
        {
            get => _model.Props.ContainsKey("PageNumberStart");
            set { if (!value) _model.Props.Remove("PageNumberStart"); else if (!RestartNumberingAtSection) _model.Set("PageNumberStart", 1); }
        }

        public int StartingNumber { get => _model.Get("PageNumberStart", 0); set => _model.Set("PageNumberStart", value); }
    }
}
