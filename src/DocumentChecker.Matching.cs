/*
 * Helpers for a document checker built on Word's interop object model. PatternScanner splits text
 * into lines and skips lines that start with or contain certain localized markers. It runs six
 * regexes over each remaining line, in a fixed order, through a per-line MatchApplier. Each
 * trimmed match value not seen before becomes a RecordInfo in a shared EntryBag. IsItalicParagraph
 * judges a paragraph in three steps: the whole range's italic state, then a short probe after any
 * leading dashes, then a count of italic words that are not keywords. ClearHighlight removes
 * highlighting, and the small nested classes hold rule settings, half-open position intervals and
 * a name comparison.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Ten strings read once, when the type is first used, from the localized string table. The
        /// first six of them are also added to the keyword set in IsItalicParagraph.
        /// </summary>
        private static readonly string[] IgnoredWords = new string[] { DocumentStrings.LocalizedStrings.nO(), DocumentStrings.LocalizedStrings.no(), DocumentStrings.LocalizedStrings.nP(), DocumentStrings.LocalizedStrings.np(), DocumentStrings.LocalizedStrings.nQ(), DocumentStrings.LocalizedStrings.nq(), DocumentStrings.LocalizedStrings.nR(), DocumentStrings.LocalizedStrings.nr(), DocumentStrings.LocalizedStrings.nS(), DocumentStrings.LocalizedStrings.ns() };

        /// <summary>
        /// A plain settings holder: each property reads and writes its backing field directly, with
        /// no checks, so Weights and the strings may be null.
        /// </summary>
        public class FormatRule
        {
            private float ratio;
            private bool isEnabled;
            private bool isStrict;
            private List<float> weights;
            private string prefix;
            private string suffix;
            private string label;

            public float Ratio
            {
                get { return ratio; }
                set { ratio = value; }
            }

            public bool IsEnabled
            {
                get { return isEnabled; }
                set { isEnabled = value; }
            }

            public bool IsStrict
            {
                get { return isStrict; }
                set { isStrict = value; }
            }

            public List<float> Weights
            {
                get { return weights; }
                set { weights = value; }
            }

            public string Prefix
            {
                get { return prefix; }
                set { prefix = value; }
            }

            public string Suffix
            {
                get { return suffix; }
                set { suffix = value; }
            }

            public string Label
            {
                get { return label; }
                set { label = value; }
            }
        }

        /// <summary>
        /// Tests a position against half-open intervals [Item1, Item2), scanning them in order and
        /// stopping at the first hit. With Ranges [(10,20)], 10 is inside and 20 is not; Ranges
        /// must be set before InRange is called.
        /// </summary>
        private sealed class RangeFilter
        {
            public List<Tuple<int, int>> Ranges;

            public bool InRange(int position)
            {
                for (int i = 0; i < Ranges.Count; i++)
                {
                    if (position >= Ranges[i].Item1 && position < Ranges[i].Item2) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares ordinally and ignores case, so "abc" matches a Target of "ABC", and a null name
        /// matches a null Target.
        /// </summary>
        private sealed class NameMatcher
        {
            public string Target;

            public bool Matches(string name)
            {
                return string.Equals(name, Target, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Works like RangeFilter: half-open intervals, so a position equal to Item2 is not
        /// excluded, and Exclusions must be non-null.
        /// </summary>
        private sealed class ExclusionFilter
        {
            public List<Tuple<int, int>> Exclusions;

            public bool IsExcluded(int position)
            {
                for (int i = 0; i < Exclusions.Count; i++)
                {
                    if (position >= Exclusions[i].Item1 && position < Exclusions[i].Item2) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Wraps the result list so that the scanner and every MatchApplier add to the same list.
        /// </summary>
        private sealed class EntryBag
        {
            public List<RecordInfo> Entries;
        }

        /// <summary>
        /// Before Scan runs, all six patterns, Results.Entries and SeenValues must be set.
        /// SeenValues is never cleared here, so a value recorded in one Scan call is skipped in
        /// later calls that share the set.
        /// </summary>
        private sealed class PatternScanner
        {
            public EntryBag Results;
            public Regex ForwardPattern;
            public Regex BackwardPattern;
            public Regex LeadingPattern;
            public Regex TrailingPattern;
            public Regex ListPattern;
            public Regex CitationPattern;
            public HashSet<string> SeenValues;

            public void Scan(string text, string caption)
            {
                // The context is built before the empty check and carries only the caption, which
                // is copied into every record this call produces.
                ScanContext context = new ScanContext();
                context.Caption = caption;
                if (string.IsNullOrEmpty(text)) return;

                // Splitting on '\a' as well as CR and LF also breaks text at Word's end-of-cell
                // marker, so each table cell is scanned as its own line; empty pieces are dropped.
                string[] lines = text.Split(new char[] { '\r', '\n', '\a' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    MatchApplier applier = new MatchApplier();
                    applier.Context = context;
                    applier.Owner = this;
                    applier.Sink = Results;
                    applier.Text = line.Trim();

                    // A line is skipped if it is blank after trimming, starts with either of two
                    // markers, or contains any of four others. No pattern runs on skipped lines.
                    if (string.IsNullOrEmpty(applier.Text) ||
                        applier.Text.StartsWith(DocumentStrings.LocalizedStrings.fD()) ||
                        applier.Text.StartsWith(DocumentStrings.LocalizedStrings.gT()) ||
                        applier.Text.Contains(DocumentStrings.LocalizedStrings.hJ()) ||
                        applier.Text.Contains(DocumentStrings.LocalizedStrings.Bby()) ||
                        applier.Text.Contains(DocumentStrings.LocalizedStrings.hj()) ||
                        applier.Text.Contains(DocumentStrings.LocalizedStrings.af()))
                        continue;

                    // Order matters because of deduplication: if two patterns match the same
                    // trimmed text, only the earlier one records it. Forward and backward matches
                    // share the same kind string and differ only in how the head of the detail is
                    // built.
                    applier.Apply(ForwardPattern, DocumentStrings.LocalizedStrings.fV(), false);
                    applier.Apply(BackwardPattern, DocumentStrings.LocalizedStrings.fV(), true);
                    applier.Apply(LeadingPattern, DocumentStrings.LocalizedStrings.BbZ(), false);
                    applier.Apply(TrailingPattern, DocumentStrings.LocalizedStrings.Bbz(), false);
                    applier.Apply(ListPattern, DocumentStrings.LocalizedStrings.BCA(), false);
                    applier.Apply(CitationPattern, DocumentStrings.LocalizedStrings.BCa(), false);
                }
            }

            private sealed class ScanContext
            {
                public string Caption;
            }

            private sealed class MatchApplier
            {
                public ScanContext Context;
                public PatternScanner Owner;
                public EntryBag Sink;
                public string Text;

                /// <summary>
                /// Each match is trimmed and checked against the shared SeenValues set before
                /// anything is added, so a repeated value, even from another line or pattern, adds
                /// no second record.
                /// </summary>
                public void Apply(Regex pattern, string kind, bool reversed)
                {
                    foreach (Match match in pattern.Matches(Text))
                    {
                        string value = match.Value.Trim();
                        if (Owner.SeenValues.Contains(value)) continue;
                        Owner.SeenValues.Add(value);

                        // In reversed mode a fixed localized string replaces group 1. Otherwise
                        // group 1 is upper-cased with the current culture, and group 2 is trimmed
                        // as the tail, so detail is head, separator, tail.
                        string head = reversed ? DocumentStrings.LocalizedStrings.BCb() : match.Groups[1].Value.ToUpper();
                        string tail = match.Groups[2].Value.Trim();
                        string detail = head + DocumentStrings.LocalizedStrings.fU() + tail;
                        Sink.Entries.Add(new RecordInfo(DocumentStrings.LocalizedStrings.bN(), value, DocumentStrings.LocalizedStrings.fu(), kind, detail, value, Context.Caption, -1, -1));
                    }
                }
            }
        }

        /// <summary>
        /// Any exception in the checks ends the method with false, so failures in the Word object
        /// model count as not italic.
        /// </summary>
        public static bool IsItalicParagraph(Paragraph paragraph)
        {
            if (paragraph == null) return false;
            
            try
            {
                // For a range with mixed formatting, Word reports a value that is neither 0 nor
                // -1, which is the case the rest of the method handles.
                int italic = paragraph.Range.Font.Italic;
                if (italic == 0) return false; // Tắt hẳn -> Không nghiêng
                if (italic == -1) return true; // Bật hẳn -> Nghiêng
                
                // Mixed Italic -> Check first word
                string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                if (string.IsNullOrEmpty(text)) return false;
                
                // Bypass starting dash (e.g. - Ở Lào)
                int skip = 0;
                while (skip < text.Length && (char.IsWhiteSpace(text[skip]) || text[skip] == '-' || text[skip] == '–' || text[skip] == '—')) skip++;
                // Looks at no more than 8 characters after the leading dashes. For example, "- Ở
                // Lào" skips 2, leaving 5 characters, so probeLength = 5. If only dashes remain, probeLength is 0 and
                // this check is skipped.
                int probeLength = Math.Min(8, text.Length - skip);
                // The probe returns true only when the whole probe span is italic. A partly italic
                // span falls through to the word count.
                if (probeLength > 0) // Chỉ kiểm tra phần tiếp theo nếu còn chữ (không tính dấu gạch ngang)
                {
                    int probeStart = paragraph.Range.Start + skip;
                    Range probe = paragraph.Range.Document.Range(probeStart, Math.Min(probeStart + probeLength, paragraph.Range.End));
                    if (probe.Font.Italic == -1) return true; // Vế đầu bật Nghiêng
                }

                // The set from user settings gets seventeen fixed localized strings added to it.
                // Tokens found in it are not counted.
                HashSet<string> keywords = UserSettings.GetHeaderKeywords();
                keywords.Add(DocumentStrings.LocalizedStrings.ni());
                keywords.Add(DocumentStrings.LocalizedStrings.nJ());
                keywords.Add(DocumentStrings.LocalizedStrings.nj());
                keywords.Add(DocumentStrings.LocalizedStrings.nK());
                keywords.Add(DocumentStrings.LocalizedStrings.nk());
                keywords.Add(DocumentStrings.LocalizedStrings.nL());
                keywords.Add(DocumentStrings.LocalizedStrings.nl());
                keywords.Add(DocumentStrings.LocalizedStrings.nM());
                keywords.Add(DocumentStrings.LocalizedStrings.nm());
                keywords.Add(DocumentStrings.LocalizedStrings.nN());
                keywords.Add(DocumentStrings.LocalizedStrings.nn());
                keywords.Add(DocumentStrings.LocalizedStrings.nO());
                keywords.Add(DocumentStrings.LocalizedStrings.no());
                keywords.Add(DocumentStrings.LocalizedStrings.nP());
                keywords.Add(DocumentStrings.LocalizedStrings.np());
                keywords.Add(DocumentStrings.LocalizedStrings.nQ());
                keywords.Add(DocumentStrings.LocalizedStrings.nq());

                int italicWords = 0;
                
                // Each word is checked on its own, and a failure on one word is caught and only
                // leaves that word uncounted.
                foreach (Range word in paragraph.Range.Words)
                {
                    try
                    {
                        if (word.Font.Italic != 0) // Bật hẳn hoặc Mixed cũng tính là có dính Italic
                        {
                            string wordText = word.Text != null ? word.Text.Trim() : DocumentStrings.LocalizedStrings.A();
                            if (string.IsNullOrEmpty(wordText)) continue;
                            // Tách riêng các dấu câu dính liền trong token (như "Sơn:")
                            string token = wordText.Trim(new char[] { ' ', '\t', '\r', '\n', '\a', ',', ';', '.', ':', '(', ')', '"', '\'', '-', '/', '\\', '–', '—' });
                            if (string.IsNullOrEmpty(token)) continue;

                            // Tokens starting with this prefix, compared ignoring case, are
                            // skipped. Seven fixed strings are then skipped on an exact match
                            // ignoring case, and any token containing a further string is skipped
                            // too.
                            if (token.StartsWith(DocumentStrings.LocalizedStrings.fs(), StringComparison.OrdinalIgnoreCase)) continue;

                            if (string.Equals(token, DocumentStrings.LocalizedStrings.ni(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nJ(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nj(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nK(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nk(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nL(), StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(token, DocumentStrings.LocalizedStrings.nn(), StringComparison.OrdinalIgnoreCase) ||
                                token.IndexOf(DocumentStrings.LocalizedStrings.nl(), StringComparison.OrdinalIgnoreCase) >= 0)
                                continue;

                            if (keywords.Contains(token)) continue;

                            italicWords++;
                        }
                    }
                    catch { }
                }

                // For example, three italic words where one is a keyword leave italicWords at 2,
                // so the paragraph counts as italic.
                return italicWords >= 2; // Phạt Italic Mixed nếu có 2 chữ trở lên dính Italic
            }
            catch { return false; }
        }

        /// <summary>
        /// Delegates entirely to IsClosingText, so both give the same answer for any text.
        /// </summary>
        private static bool IsCandidate(string text)
        {
            return IsClosingText(text);
        }

        /// <summary>
        /// A null document returns at once. The main text highlight is cleared first and the
        /// document is then passed to ClearStoryHighlights. Because one catch covers both steps, a
        /// failure in the first skips the second, and no error reaches the caller.
        /// </summary>
        public static void ClearHighlight(Document document)
        {
            if (document == null) return;
            try
            {
                document.Content.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                ClearStoryHighlights(document);
            }
            catch { }
        }
    }
}
