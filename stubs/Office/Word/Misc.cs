// Stand-in for Word's object model (Microsoft.Office.Interop.Word): fields, document variables,
// bookmarks, the story ranges and tab stops, over the in-memory document (Model.cs). A field is its
// result text, whose characters carry the field's model as their Tag. The model has no tab stops,
// so clearing them changes nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class FieldModel
    {
        public WdFieldType Type;
        public string Code;

        /// <summary>The field names the model computes a result for.</summary>
        private static readonly Dictionary<WdFieldType, string> Names = new Dictionary<WdFieldType, string>
        {
            { WdFieldType.wdFieldPage, "PAGE" }, { WdFieldType.wdFieldNumPages, "NUMPAGES" },
        };

        public static string Name(WdFieldType type) => Names.TryGetValue(type, out string name) ? name : "";

        /// <summary>A field read from its code: its type from the code's first word.</summary>
        public static FieldModel FromCode(string code)
        {
            code = (code ?? "").Trim();
            string name = code.Split(' ')[0].ToUpperInvariant();
            var type = Names.Where(kv => kv.Value == name).Select(kv => kv.Key).DefaultIfEmpty(WdFieldType.wdFieldEmpty).First();
            return new FieldModel { Type = type, Code = code };
        }
    }

    public class Fields : RangeList<Field>
    {
        private readonly Story _story;
        private readonly int _from, _to;
        internal Fields(Story story, int from, int to) { _story = story; _from = from; _to = to; }

        internal override List<Field> Items()
        {
            var list = new List<Field>();
            for (int i = _from; i < _to && i < _story.Length; i++)
                if (_story.Chars[i].Tag is FieldModel m && !list.Any(f => f.Model == m)) list.Add(new Field(m));
            return list;
        }

        /// <summary>Replaces Range with the field's result: the page number for PAGE, the page count for NUMPAGES.</summary>
        public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            var type = Type == null || Type == System.Type.Missing ? WdFieldType.wdFieldEmpty : (WdFieldType)Convert.ToInt32(Type);
            string text = Text == null || Text == System.Type.Missing ? "" : Convert.ToString(Text);
            var m = new FieldModel { Type = type, Code = (FieldModel.Name(type) + " " + text).Trim() };
            Document doc = Range.Story.Doc;
            // The result is written once as plain text, so later edits leave a PAGE or NUMPAGES
            // result unchanged, unlike a Word field that can be updated. Any other field type gets
            // an empty result here, while Word computes one.
            string result = type == WdFieldType.wdFieldPage ? doc.PageNumberAt(Range.Story, Range.Start).ToString()
                : type == WdFieldType.wdFieldNumPages ? doc.PageOf(doc.Main, doc.Main.Length).ToString() : "";
            int s = Range.Start;
            int n = Range.Story.Replace(s, Range.End, result);
            for (int i = s; i < s + n; i++) Range.Story.Chars[i].Tag = m;
            return new Field(m);
        }

        public Field Add(Range Range, ref object Type, object Text = null, object PreserveFormatting = null) => Add(Range, Type, Text, PreserveFormatting);
    }

    public class Field
    {
        internal readonly FieldModel Model;
        internal Field(FieldModel model) { Model = model; }
    }

    public partial class Range
    {
        public Fields Fields => new Fields(Story, _start, _end);

        /// <summary>The same kind of header or footer in the next section that has one; none after the main text.</summary>
        public Range NextStoryRange
        {
            get
            {
                if (Story.IsMain) return null;
                var secs = Story.Doc.SectionEnds().Select(k => k.Key).ToList();
                int i = secs.FindIndex(s => s.HeaderFooters.ContainsValue(Story));
                if (i < 0) return null;
                string key = secs[i].HeaderFooters.First(kv => kv.Value == Story).Key;
                for (int j = i + 1; j < secs.Count; j++)
                    if (secs[j].HeaderFooters.TryGetValue(key, out Story next)) return new Range(next, 0, next.Length);
                return null;
            }
        }
    }

    public partial class Document
    {
        internal readonly List<Variable> _variables = new List<Variable>();
        internal readonly Dictionary<string, Range> _bookmarks = new Dictionary<string, Range>(StringComparer.OrdinalIgnoreCase);

        public Variables Variables => new Variables(this, _variables);
        public Bookmarks Bookmarks => new Bookmarks(this, _bookmarks);
        public StoryRanges StoryRanges => new StoryRanges(this);

        /// <summary>The page number shown at a position (a header or footer: its section's first page), after any restart.</summary>
        internal int PageNumberAt(Story story, int pos)
        {
            int start = 0, offset = 0;
            foreach (var k in SectionEnds())
            {
                if (k.Key.Props.ContainsKey("PageNumberStart")) offset = k.Key.Get("PageNumberStart", 1) - PageOf(Main, start);
                bool holds = story.IsMain ? pos < k.Value || k.Key == LastSection : k.Key.HeaderFooters.ContainsValue(story);
                if (holds) return PageOf(Main, story.IsMain ? pos : start) + offset;
                start = k.Value;
            }
            return 1;
        }
    }

    /// <summary>The main text, then the first header or footer of each kind in Word's story order.</summary>
    public class StoryRanges : RangeList<Range>
    {
        private static readonly string[] Order = { "Header3", "Header1", "Footer3", "Footer1", "Header2", "Footer2" };
        private readonly Document _doc;
        internal StoryRanges(Document doc) { _doc = doc; }

        internal override List<Range> Items()
        {
            var list = new List<Range> { _doc.Content };
            var secs = _doc.SectionEnds().Select(k => k.Key).ToList();
            foreach (string key in Order)
            {
                var sec = secs.FirstOrDefault(s => s.HeaderFooters.ContainsKey(key));
                if (sec != null) list.Add(new Range(sec.HeaderFooters[key], 0, sec.HeaderFooters[key].Length));
            }
            return list;
        }
    }

    public class Variables : IEnumerable
    {
        private readonly Document _doc;
        private readonly List<Variable> _list;
        internal Variables(Document doc, List<Variable> list) { _doc = doc; _list = list; }

        public int Count => _list.Count;
        public IEnumerator GetEnumerator() => _list.ToList().GetEnumerator();

        public Variable this[object Index] => Index is string name
            ? _list.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new System.Runtime.InteropServices.COMException("The variable does not exist.")
            : _list[Convert.ToInt32(Index) - 1];

        public Variable Add(string Name, object Value = null)
        {
            var v = _list.FirstOrDefault(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase));
            if (v == null) _list.Add(v = new Variable(_doc, _list, Name));
            v.Value = Value == null ? "" : Convert.ToString(Value);
            return v;
        }
    }

    public class Variable
    {
        private readonly Document _doc;
        private readonly List<Variable> _list;
        private string _value = "";
        internal Variable(Document doc, List<Variable> list, string name) { _doc = doc; _list = list; Name = name; }

        public string Name { get; }
        public string Value { get => _value; set { _value = value ?? ""; _doc.MarkChanged(); } }
        public void Delete() { _list.Remove(this); _doc.MarkChanged(); }
    }

    /// <summary>Bookmarks: named ranges that follow the text as it changes.</summary>
    public class Bookmarks
    {
        private readonly Document _doc;
        private readonly Dictionary<string, Range> _map;
        internal Bookmarks(Document doc, Dictionary<string, Range> map) { _doc = doc; _map = map; }

        public bool Exists(string Name) => _map.ContainsKey(Name);
        /// <summary>
        /// A name that is not present throws KeyNotFoundException from the dictionary in this stub,
        /// while Word throws a COMException.
        /// </summary>
        public Bookmark this[object Index] => new Bookmark(Convert.ToString(Index), _map[Convert.ToString(Index)]);

        public Bookmark Add(string Name, object Range = null)
        {
            var r = (Range as Range ?? _doc.Range(0, 0)).Duplicate;
            _map[Name] = r;
            return new Bookmark(Name, r);
        }
    }

    public class Bookmark
    {
        private readonly Range _range;
        internal Bookmark(string name, Range range) { Name = name; _range = range; }
        public string Name { get; }
        public Range Range => _range.Duplicate;
    }

    public partial class Paragraph
    {
        public TabStops TabStops => new TabStops();
    }

    public class TabStops
    {
        public void ClearAll() { }
    }
}
