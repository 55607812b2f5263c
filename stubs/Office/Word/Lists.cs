// Stand-in for Word's object model (Microsoft.Office.Interop.Word): paragraph numbering (list
// format), kept on the paragraph formats of the in-memory document (Model.cs). A numbered paragraph
// holds the list instance it uses (Word's w:num) and its level; the number it shows is counted as
// Word counts it: in story order, per list definition, a level starting again after a higher level
// and where an instance overrides its start.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A list definition (Word's w:abstractNum): nine levels.</summary>
    internal sealed class ListModel
    {
        public readonly ListLevel[] Levels = Enumerable.Range(0, 9).Select(i => new ListLevel()).ToArray();
        public bool MultiLevel;
    }

    /// <summary>One level: number format (OOXML's names), level text ("%1."), start, and the number's font.</summary>
    internal sealed class ListLevel
    {
        public string Format = "decimal";
        public string Text = "";
        public int Start = 1;
        public string Font;
    }

    /// <summary>A use of a list definition; its paragraphs count on, and it may start levels anew.</summary>
    internal sealed class ListInstance
    {
        public ListModel List;
        public readonly Dictionary<int, int> StartAt = new Dictionary<int, int>();
        public int Start(int level) => StartAt.TryGetValue(level, out int s) ? s : List.Levels[level].Start;
    }

    internal sealed partial class Story
    {
        /// <summary>The list string each numbered paragraph shows, by the index of its paragraph mark.</summary>
        public Dictionary<int, string> ListStrings()
        {
            var strings = new Dictionary<int, string>();
            var counts = new Dictionary<ListModel, int?[]>();
            var seen = new HashSet<ListInstance>();
            for (int i = 0; i < Chars.Count; i++)
            {
                Ch ch = Chars[i];
                ListInstance list = ch.C == '\r' && ch.Cell?.IsRowEnd != true ? ch.P?.List : null;
                if (list == null) continue;
                int level = ch.P.ListLevel;
                if (!counts.TryGetValue(list.List, out int?[] n)) counts[list.List] = n = new int?[9];
                if (seen.Add(list)) foreach (int k in list.StartAt.Keys) n[k] = null;
                n[level] = n[level] + 1 ?? list.Start(level);
                for (int k = level + 1; k < 9; k++) n[k] = null;
                strings[i] = Regex.Replace(list.List.Levels[level].Text, "%([1-9])", m =>
                {
                    int k = m.Groups[1].Value[0] - '1';
                    return Number(list.List.Levels[k].Format, n[k] ?? list.Start(k));
                });
            }
            return strings;
        }

        private static string Number(string format, int n)
        {
            switch (format)
            {
                case "bullet":
                case "none": return "";
                case "decimalZero": return n >= 0 && n < 10 ? "0" + n : n.ToString();
                case "upperLetter":
                case "lowerLetter":
                    if (n <= 0) return n.ToString();
                    string letters = new string((char)('A' + (n - 1) % 26), (n - 1) / 26 + 1);
                    return format == "lowerLetter" ? letters.ToLowerInvariant() : letters;
                case "upperRoman":
                case "lowerRoman":
                    if (n <= 0) return n.ToString();
                    int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
                    string[] digits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
                    string roman = "";
                    for (int k = 0; k < values.Length; k++) while (n >= values[k]) { roman += digits[k]; n -= values[k]; }
                    return format == "lowerRoman" ? roman.ToLowerInvariant() : roman;
                default: return n.ToString();
            }
        }

        /// <summary>Writes the list string and a tab at the start of each numbered paragraph of [from, to) and takes its numbering off.</summary>
        public void ConvertNumbersToText(int from, int to)
        {
            var strings = ListStrings();
            foreach (var span in ParagraphSpans(from, Math.Max(to, from + 1)).AsEnumerable().Reverse())
            {
                int mark = Chars[span.Value - 1].C == '\a' ? span.Value - 2 : span.Value - 1;
                if (!strings.TryGetValue(mark, out string text)) continue;
                ParaFormat p = Chars[mark].P;
                var f = Chars[mark].F.Clone();
                f.Name = p.List.List.Levels[p.ListLevel].Font ?? f.Name;
                p.List = null;
                Replace(span.Key, span.Key, text + "\t", f);
            }
        }
    }

    public partial class Range
    {
        public ListFormat ListFormat => new ListFormat(this);
    }

    public partial class Document
    {
        public void ConvertNumbersToText(object NumberType = null) => Main.ConvertNumbersToText(0, Main.Length);
    }

    /// <summary>The numbering of the paragraphs a range touches.</summary>
    public class ListFormat
    {
        private readonly Range _range;
        internal ListFormat(Range range) { _range = range; }

        /// <summary>The first paragraph's: bullet, outline numbering for a multilevel list, else simple numbering.</summary>
        public WdListType ListType
        {
            get
            {
                ParaFormat p = _range.Story.ParagraphFormats(_range.Start, _range.End).First();
                if (p.List == null) return WdListType.wdListNoNumbering;
                if (p.List.List.Levels[p.ListLevel].Format == "bullet") return WdListType.wdListBullet;
                return p.List.List.MultiLevel ? WdListType.wdListOutlineNumbering : WdListType.wdListSimpleNumbering;
            }
        }

        public void RemoveNumbers(object NumberType = null)
        {
            foreach (ParaFormat p in _range.Story.ParagraphFormats(_range.Start, _range.End)) p.List = null;
            _range.Story.Doc?.MarkChanged();
        }

        public void ConvertNumbersToText(object NumberType = null) => _range.Story.ConvertNumbersToText(_range.Start, _range.End);
    }
}
