/*
 * Applies layout corrections to a Word document through Interop, as static passes that read text
 * from Range objects and then edit characters or formatting in place. The intro block, italic and
 * bold terms, table widths, the header table, blank lines and the signature block each have their
 * own pass. The header pass also runs from table formatting when a header table's total width
 * disagrees with the page orientation, and it then styles row one and row two in turn. Nearly
 * every Interop call sits in an empty catch, so a failing step is skipped and the pass carries on
 * with the rest. Page-sensitive work repaginates before it reads page numbers, and
 * FitSignatureOnPage leaves its outcome in the shared static LayoutFitted; compact mode or a cover
 * section switches the header and intro styling between two sets of sizes and emphasis.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
public partial class WordDocumentFormatter
{
        /// <summary>
        /// Points in one centimetre: 72 points per inch divided by 2.54 centimetres per inch.
        /// Multiplying a length in centimetres by it gives the points that Word layout properties
        /// expect; for example, 2 cm gives about 56.69 points.
        /// </summary>
        public const float PointsPerCentimetre = 28.3465f;

        /// <summary>
        /// Shared static outcome of FitSignatureOnPage. Every return that finds the closing
        /// paragraph and the signature table on one page sets it to false, and it becomes true only
        /// after every line-spacing attempt has failed. Early returns (no table, no closing line,
        /// no body text, an exception) leave its previous value in place.
        /// </summary>
        public static bool LayoutFitted = false;
        /// <summary>
        /// Terms that ItalicizeStoryTerms and ItalicizeParagraphTerms search for with a
        /// case-sensitive Find. Each hit keeps its first three characters upright and has the rest
        /// made italic.
        /// </summary>
        private static readonly string[] PrefixedTerms = new string[]
        {
            Strings.nO(),
            Strings.no(),
            Strings.nP(),
            Strings.np(),
            Strings.nQ(),
            Strings.nq(),
            Strings.nR(),
            Strings.nr(),
            Strings.nS(),
            Strings.ns()
        };

        /// <summary>
        /// Shorthand that passes FixOptions.DefaultOptions to ApplyFixes, which in turn forwards
        /// with a null record list; the count comes back unchanged.
        /// </summary>
        public static int ApplyDefaultFixes(Document document) { return ApplyFixes(document, FixOptions.DefaultOptions); }

        public static int ApplyFixes(Document document, FixOptions kinds)
        {
            // Casting null to List<RecordInfo> picks the overload whose second parameter has that
            // type; a bare null would be ambiguous if another overload took a different reference
            // type in that position.
            return ApplyFixes(document, (List<RecordInfo>)null, kinds);
        }

        /// <summary>
        /// Finds the paragraph that opens the intro block and formats it together with the short
        /// paragraphs listed under it. Returns true once any character or format has actually
        /// changed. When picked is null every correction runs; otherwise checks names the checks to run, and
        /// the KeepFormatting flag in kinds turns them all on. Any exception ends the pass, and the
        /// changes already made are still reported through the return value.
        /// </summary>
        public static bool FixIntroParagraphs(Document document, HashSet<string> checks, List<RecordInfo> picked, FixOptions kinds)
        {
            if (document == null) { return false; }
            bool changed = false;
            try
            {
                // Only the first 50 paragraphs outside tables are kept, so the intro block has to
                // appear in that stretch. A paragraph whose table check throws is kept as if it
                // had no table.
                List<Paragraph> paragraphs = new List<Paragraph>();
                int count = 0;
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    try
                    {
                        if (paragraph.Range.Tables.Count > 0) { continue; }
                    }
                    catch
                    { }
                    paragraphs.Add(paragraph);
                    count++;
                    if (count >= 50) { break; }
                }

                // basisIndex indexes the filtered list paragraphs, not document.Paragraphs. The item scan
                // below therefore walks the same filtered list and never sees table paragraphs in
                // between.
                Paragraph basis = null;
                int basisIndex = -1;
                bool longPrefix = false;
                // The first paragraph matching either group of prefixes or exact texts becomes the
                // basis. The group that matched sets longPrefix, which later picks the insertion
                // offset for a missing separator. The first group is tested first, so a paragraph
                // matching both counts as the short form.
                for (int i = 0; i < paragraphs.Count; i++)
                {
                    Paragraph candidate = paragraphs[i];
                    string text = DocumentChecker.CleanText(candidate.Range.Text).Trim();
                    if (text.StartsWith(Strings.hG(), StringComparison.OrdinalIgnoreCase) ||
                        text.StartsWith(Strings.ja(), StringComparison.OrdinalIgnoreCase) ||
                        text.Equals(Strings.FV(), StringComparison.OrdinalIgnoreCase) ||
                        text.StartsWith(Strings.jB(), StringComparison.OrdinalIgnoreCase))
                    {
                        basis = candidate;
                        basisIndex = i;
                        longPrefix = false;
                        break;
                    }
                    if (text.StartsWith(Strings.jb(), StringComparison.OrdinalIgnoreCase) ||
                        text.StartsWith(Strings.jC(), StringComparison.OrdinalIgnoreCase) ||
                        text.Equals(Strings.Fv(), StringComparison.OrdinalIgnoreCase) ||
                        text.StartsWith(Strings.jc(), StringComparison.OrdinalIgnoreCase))
                    {
                        basis = candidate;
                        basisIndex = i;
                        longPrefix = true;
                        break;
                    }
                }
                // Without a recognised opening paragraph nothing is edited and false comes back.
                if (basis == null) { return false; }

                string basisText = DocumentChecker.CleanText(basis.Range.Text).Trim();
                // separatorIndex is -1 when the basis text lacks the Strings.Ba() text. It is
                // measured on the cleaned and trimmed text, not on the raw range text.
                int separatorIndex = basisText.IndexOf(Strings.Ba());
                bool keepFormatting = (kinds & FixOptions.KeepFormatting) != 0;

                // && binds tighter than ||, so this reads picked == null || (checks != null && (...)). With
                // no record list the step always runs; with one, it runs only when checks is non-null
                // and either names the check or KeepFormatting is set. Every flag below has the
                // same shape.
                bool fixSeparator = picked == null || checks != null && (checks.Contains(Strings.jD()) || keepFormatting);
                if (fixSeparator && separatorIndex < 0)
                {
                    // The prefix is searched in the raw range text because the offset is added to
                    // basis.Range.Start. The trimmed text would shift positions whenever the
                    // paragraph starts with spaces.
                    string raw = basis.Range.Text ?? Strings.A();
                    int prefixIndex = raw.IndexOf(Strings.jE(), StringComparison.OrdinalIgnoreCase);
                    if (prefixIndex >= 0)
                    {
                        // The insertion point is a fixed 10 or 8 characters past the start of
                        // Strings.jE(), chosen by longPrefix. Example: prefixIndex 2 in a
                        // paragraph starting at 400 gives position 412 for the long form and 410
                        // otherwise.
                        int offset = longPrefix ? prefixIndex + 10 : prefixIndex + 8;
                        int position = basis.Range.Start + offset;
                        // Assigning text to a collapsed range inserts without replacing anything.
                        // basisText and separatorIndex are then recomputed so the inline-text
                        // check below sees the new separator. If Strings.jE() is absent nothing is
                        // inserted and separatorIndex stays -1.
                        document.Range(position, position).Text = Strings.Ba();
                        changed = true;
                        basisText = DocumentChecker.CleanText(basis.Range.Text).Trim();
                        separatorIndex = basisText.IndexOf(Strings.Ba());
                    }
                }

                // Runs when any one of five named checks is enabled, with the same precedence as
                // fixSeparator.
                bool fixPrefixStyle = picked == null || checks != null && (checks.Contains(Strings.jj()) || checks.Contains(Strings.jl()) ||
                    checks.Contains(Strings.jh()) || checks.Contains(Strings.jG()) || checks.Contains(Strings.je()) || keepFormatting);
                if (fixPrefixStyle)
                {
                    string raw = basis.Range.Text ?? Strings.A();
                    int prefixIndex = raw.IndexOf(Strings.jE(), StringComparison.OrdinalIgnoreCase);
                    if (prefixIndex >= 0)
                    {
                        // The colon must come after the start of Strings.jE(). prefixRange spans
                        // from that start through the colon inclusive, because prefixEnd adds one.
                        // Example: prefix at 0 and colon at 9 in a paragraph starting at 400 give
                        // the range 400 to 410.
                        int colon = raw.IndexOf(':', prefixIndex);
                        if (colon > prefixIndex)
                        {
                            int prefixStart = basis.Range.Start + prefixIndex;
                            int prefixEnd = basis.Range.Start + colon + 1;
                            Range prefixRange = document.Range(prefixStart, prefixEnd);
                            // In compact mode or with a cover section the label becomes italic;
                            // otherwise it loses both bold and italic. Word reports a range with
                            // mixed italics as a nonzero value. A partly italic label is therefore
                            // left as it is in the compact branch but cleared in the other branch.
                            if (UserSettings.IsCompactMode() || DocumentChecker.HasCoverSection(document))
                            {
                                if (prefixRange.Font.Italic == 0)
                                {
                                    prefixRange.Font.Italic = 1;
                                    changed = true;
                                }
                            }
                            else
                            {
                                if (prefixRange.Font.Bold != 0)
                                {
                                    prefixRange.Font.Bold = 0;
                                    changed = true;
                                }
                                if (prefixRange.Font.Italic != 0)
                                {
                                    prefixRange.Font.Italic = 0;
                                    changed = true;
                                }
                            }
                            // Text after the colon is made upright. The range stops at
                            // basis.Range.End - 1 so the paragraph mark keeps its formatting, and
                            // the step is skipped when the colon is the last visible character.
                            if (raw.Length > colon + 1)
                            {
                                int restStart = prefixEnd;
                                int restEnd = basis.Range.End - 1;
                                if (restEnd > restStart)
                                {
                                    Range rest = document.Range(restStart, restEnd);
                                    if (rest.Font.Italic != 0)
                                    {
                                        rest.Font.Italic = 0;
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // inlineText holds what follows the separator on the basis line itself. It stays
                // Strings.A() when there is no separator or when the separator is the last
                // character.
                string inlineText = Strings.A();
                if (separatorIndex >= 0 && separatorIndex < basisText.Length - 1)
                {
                    inlineText = basisText.Substring(separatorIndex + 1).Trim();
                }

                // Collects up to 15 following paragraphs from the filtered list as intro items,
                // ignoring blank ones.
                List<Paragraph> items = new List<Paragraph>();
                for (int i = basisIndex + 1; i <= Math.Min(basisIndex + 15, paragraphs.Count - 1); i++)
                {
                    Paragraph item = paragraphs[i];
                    string text = DocumentChecker.CleanText(item.Range.Text).Trim();
                    if (string.IsNullOrEmpty(text)) { continue; }
                    string lower = text.ToLower();
                    // The scan stops at a paragraph whose lowercased text contains any of four
                    // marker texts. It also stops at a paragraph longer than 80 characters unless
                    // that paragraph starts with Strings.fD() or Strings.gT(). The stopping
                    // paragraph is not an item.
                    if (lower.Contains(Strings.jq()) || lower.Contains(Strings.Gh()) || lower.Contains(Strings.jR()) || lower.Contains(Strings.bL()) ||
                        text.Length > 80 && !text.StartsWith(Strings.fD()) && !text.StartsWith(Strings.gT()))
                    {
                        break;
                    }
                    items.Add(item);
                    // An item ending with Strings.gi() is included and closes the list.
                    if (text.EndsWith(Strings.gi())) { break; }
                }

                bool fixPunctuation = picked == null || checks != null && (checks.Contains(Strings.jP()) || keepFormatting);
                bool fixAlignment = picked == null || checks != null && (checks.Contains(Strings.jn()) || checks.Contains(Strings.rg()) || checks.Contains(Strings.jt()) || keepFormatting);

                // If the basis line carries more than three characters after its separator, the
                // intro is treated as a single line. Only the basis is centred and has its
                // trailing period checked; the items gathered above are not touched.
                if (!string.IsNullOrEmpty(inlineText) && inlineText.Length > 3)
                {
                    if (fixAlignment)
                    {
                        CenterWithoutIndents(basis, ref changed);
                    }
                    if (fixPunctuation && EndsWithRemovablePeriod(inlineText))
                    {
                        RemoveTrailingPeriod(document, basis, ref changed);
                    }
                    return changed;
                }

                // With exactly one item, the basis and the item are both centred without indents.
                // Only the item can lose its trailing period.
                if (items.Count == 1)
                {
                    Paragraph item = items[0];
                    string itemText = DocumentChecker.CleanText(item.Range.Text).Trim();
                    if (fixAlignment)
                    {
                        CenterWithoutIndents(basis, ref changed);
                        CenterWithoutIndents(item, ref changed);
                    }
                    if (fixPunctuation && EndsWithRemovablePeriod(itemText))
                    {
                        RemoveTrailingPeriod(document, item, ref changed);
                    }
                    return changed;
                }

                // Two or more items get a hanging layout. The basis keeps a left indent, and each
                // item is indented past the basis label, justified, given a list marker and ended
                // with ';' or, for the last item, '.'. Each sub-step has its own catch, so a
                // failure in one item or step does not stop the others.
                if (items.Count >= 2)
                {
                    try
                    {
                        string raw = basis.Range.Text ?? Strings.A();
                        // Leading spaces and tabs are removed one character at a time. The range
                        // is reread after each delete because the paragraph text shifts left.
                        while (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t'))
                        {
                            document.Range(basis.Range.Start, basis.Range.Start + 1).Delete();
                            raw = basis.Range.Text ?? Strings.A();
                            changed = true;
                        }
                    }
                    catch
                    { }

                    // An existing left indent above 10 points is kept. Anything smaller is
                    // replaced by 56.7 points with no first-line indent, and the value chosen also
                    // seeds the item indent below.
                    float leftIndent = basis.Format.LeftIndent > 10f ? basis.Format.LeftIndent : 56.7f;
                    if (basis.Format.LeftIndent <= 10f)
                    {
                        try
                        {
                            basis.Format.LeftIndent = leftIndent;
                            basis.Format.FirstLineIndent = 0f;
                            changed = true;
                        }
                        catch
                        { }
                    }

                    // labelWidth estimates how far the basis label reaches: 53.3 points by
                    // default, or font size times 3.82 for sizes between 8 and 30. For example, 14
                    // pt gives 53.48. A mixed font size reports a value outside that range and
                    // keeps the default.
                    float labelWidth = 53.3f;
                    try
                    {
                        float fontSize = basis.Range.Font.Size;
                        if (fontSize > 8f && fontSize < 30f) { labelWidth = fontSize * 3.82f; }
                        string raw = basis.Range.Text ?? Strings.A();
                        int colon = raw.IndexOf(':');
                        if (colon > 0)
                        {
                            int start = basis.Range.Start;
                            // When Word can report horizontal positions, the distance from the
                            // paragraph start to just after the first colon replaces the estimate.
                            // It is used only if plausible: start from 0 up to 5000, end further
                            // right, and less than 150 points apart. Example: positions 56.7 and
                            // 110.2 give 53.5.
                            float startX = (float)document.Range(start, start).get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary);
                            int afterColon = start + colon + 1;
                            float afterX = (float)document.Range(afterColon, afterColon).get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary);
                            if (startX >= 0f && startX < 5000f && afterX > startX && afterX - startX < 150f)
                            {
                                labelWidth = afterX - startX;
                            }
                        }
                    }
                    catch
                    { }

                    // Items are indented so they line up after the label; for example, 56.7 +
                    // 53.48 gives 110.18 points.
                    float itemIndent = leftIndent + labelWidth;
                    for (int i = 0; i < items.Count; i++)
                    {
                        Paragraph item = items[i];
                        // isLast selects '.' rather than ';' as the closing mark for this item.
                        bool isLast = i == items.Count - 1;
                        try
                        {
                            Range range = item.Range;
                            string text = range.Text ?? Strings.A();
                            // Same one-character-at-a-time removal of leading tabs and spaces as
                            // for the basis, rereading the item range after each delete.
                            while (text.Length > 0 && (text[0] == '\t' || text[0] == ' '))
                            {
                                document.Range(range.Start, range.Start + 1).Delete();
                                changed = true;
                                range = item.Range;
                                text = range.Text ?? Strings.A();
                            }
                        }
                        catch
                        { }

                        try
                        {
                            string raw = item.Range.Text ?? Strings.A();
                            string clean = DocumentChecker.CleanText(raw).Trim();
                            // An item not starting with Strings.fD(), Strings.gT() or Strings.fc()
                            // gets Strings.Bq() inserted in front. Otherwise, when the raw text
                            // starts with Strings.gT() or Strings.fc(), the one-character range at
                            // the item start is replaced by Strings.fD().
                            if (!clean.StartsWith(Strings.fD()) && !clean.StartsWith(Strings.gT()) && !clean.StartsWith(Strings.fc()))
                            {
                                item.Range.InsertBefore(Strings.Bq());
                                changed = true;
                            }
                            else
                            {
                                if (raw.StartsWith(Strings.gT()) || raw.StartsWith(Strings.fc()))
                                {
                                    document.Range(item.Range.Start, item.Range.Start + 1).Text = Strings.fD();
                                    changed = true;
                                }
                                raw = item.Range.Text ?? Strings.A();
                                // raw is reread after the possible replacement. A '-' at the start
                                // followed by anything other than a space gets Strings.B()
                                // inserted directly after it.
                                if (raw.Length > 1 && raw[0] == '-' && raw[1] != ' ')
                                {
                                    int afterDash = item.Range.Start + 1;
                                    document.Range(afterDash, afterDash).Text = Strings.B();
                                    changed = true;
                                }
                            }
                        }
                        catch
                        { }

                        try
                        {
                            // Each property is written only when it differs, so changed reflects
                            // real edits. The targets are: left indent itemIndent, no first-line
                            // or right indent, and justified alignment.
                            if (item.Format.LeftIndent != itemIndent)
                            {
                                item.Format.LeftIndent = itemIndent;
                                changed = true;
                            }
                            if (item.Format.FirstLineIndent != 0f)
                            {
                                item.Format.FirstLineIndent = 0f;
                                changed = true;
                            }
                            if (item.Format.RightIndent != 0f)
                            {
                                item.Format.RightIndent = 0f;
                                changed = true;
                            }
                            if (item.Alignment != WdParagraphAlignment.wdAlignParagraphJustify)
                            {
                                item.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
                                changed = true;
                            }
                        }
                        catch
                        { }

                        try
                        {
                            // Finds the last character that is not a paragraph mark, line feed,
                            // cell mark, space or tab. An item made only of those characters is
                            // left alone.
                            string raw = item.Range.Text ?? Strings.A();
                            int lastIndex = -1;
                            for (int j = raw.Length - 1; j >= 0; j--)
                            {
                                char c = raw[j];
                                if (c != '\r' && c != '\n' && c != '\a' && c != ' ' && c != '\t')
                                {
                                    lastIndex = j;
                                    break;
                                }
                            }
                            if (lastIndex >= 0)
                            {
                                // If that character is not the expected mark, a '.', ';' or ',' is
                                // overwritten in place and anything else gets the mark appended
                                // after it. Example: a middle item ending in ',' becomes ';', and
                                // a last item ending in a letter gets '.' added.
                                char current = raw[lastIndex];
                                char expected = isLast ? '.' : ';';
                                if (current != expected)
                                {
                                    if (current == '.' || current == ';' || current == ',')
                                    {
                                        int position = item.Range.Start + lastIndex;
                                        document.Range(position, position + 1).Text = expected.ToString();
                                    }
                                    else
                                    {
                                        int position = item.Range.Start + lastIndex + 1;
                                        document.Range(position, position).Text = expected.ToString();
                                    }
                                    changed = true;
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
            }
            catch
            { }
            return changed;
        }

        /// <summary>
        /// True when text ends with Strings.gi() but not with Strings.gP() or Strings.gp(). Text
        /// ending in either of those two is therefore never passed on to RemoveTrailingPeriod.
        /// </summary>
        private static bool EndsWithRemovablePeriod(string text)
        {
            return text.EndsWith(Strings.gi()) && !text.EndsWith(Strings.gP()) && !text.EndsWith(Strings.gp());
        }

        /// <summary>
        /// Centres a paragraph and zeroes its left, right and first-line indents. Each property is
        /// written only when it differs, so changed is set only on a real edit; exceptions pass to
        /// the caller's catch.
        /// </summary>
        private static void CenterWithoutIndents(Paragraph paragraph, ref bool changed)
        {
            if (paragraph.Alignment != WdParagraphAlignment.wdAlignParagraphCenter)
            {
                paragraph.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                changed = true;
            }
            if (paragraph.Format.LeftIndent != 0f)
            {
                paragraph.Format.LeftIndent = 0f;
                changed = true;
            }
            if (paragraph.Format.RightIndent != 0f)
            {
                paragraph.Format.RightIndent = 0f;
                changed = true;
            }
            if (paragraph.Format.FirstLineIndent != 0f)
            {
                paragraph.Format.FirstLineIndent = 0f;
                changed = true;
            }
        }

        /// <summary>
        /// Deletes the final '.' of a paragraph, looking back past paragraph, line and cell marks
        /// and trailing whitespace. If the last visible character is anything else, nothing
        /// happens. The one-character range is reread and deleted only when its text equals
        /// Strings.gi().
        /// </summary>
        private static void RemoveTrailingPeriod(Document document, Paragraph paragraph, ref bool changed)
        {
            string raw = paragraph.Range.Text ?? Strings.A();
            int periodIndex = -1;
            for (int i = raw.Length - 1; i >= 0; i--)
            {
                char c = raw[i];
                if (c == '\r' || c == '\n' || c == '\a' || c == ' ' || c == '\t') { continue; }
                if (c == '.') { periodIndex = i; }
                break;
            }
            if (periodIndex >= 0)
            {
                int position = paragraph.Range.Start + periodIndex;
                Range period = document.Range(position, position + 1);
                if (period.Text == Strings.gi())
                {
                    period.Delete();
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Forwards to ItalicizeStoryTerms without adding anything.
        /// </summary>
        public static void ItalicizeAllStories(Document document)
        {
            ItalicizeStoryTerms(document);
        }

        /// <summary>
        /// Italicises PrefixedTerms in every story of the document, not only the main text. For
        /// each story type it follows NextStoryRange through the linked ranges of that type, such
        /// as the headers of later sections. The null check at the top returns before any story is
        /// read.
        /// </summary>
        public static void ItalicizeStoryTerms(Document document)
        {
            if (document == null) { return; }
            try
            {
                foreach (Range story in document.StoryRanges)
                {
                    Range current = story;
                    while (current != null)
                    {
                        try
                        {
                            string text = current.Text;
                            // A quick ordinal Strings.fs() check on the story text decides whether
                            // Find runs at all; current still advances to the next linked range.
                            if (string.IsNullOrEmpty(text) || text.IndexOf(Strings.fs(), StringComparison.Ordinal) < 0)
                            {
                                current = current.NextStoryRange;
                                continue;
                            }
                            foreach (string term in PrefixedTerms)
                            {
                                if (text.IndexOf(term, StringComparison.Ordinal) < 0) { continue; }
                                // Find runs on a Duplicate so the story range itself is not moved.
                                // Each successful Execute redefines found to the hit.
                                Range found = current.Duplicate;
                                found.Find.ClearFormatting();
                                found.Find.Text = term;
                                found.Find.MatchCase = true;
                                found.Find.Forward = true;
                                found.Find.Wrap = WdFindWrap.wdFindStop;
                                // Loops until Execute reports no further match; wdFindStop keeps
                                // the search from wrapping back to the start of the range.
                                while (found.Find.Execute())
                                {
                                    ItalicizeAfterPrefix(found);
                                }
                            }
                        }
                        catch
                        { }
                        // Advancing here, after the catch, means an exception in one linked range
                        // cannot stall the loop on that same range.
                        current = current.NextStoryRange;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Splits a found term at its third character: the first three characters lose italics and
        /// the remainder gains it (-1 is the COM true value). Example: a hit spanning 100 to 108
        /// gives an upright 100 to 103 and an italic 103 to 108. Collapsing found to its end makes
        /// the next Execute continue after this hit instead of finding it again.
        /// </summary>
        private static void ItalicizeAfterPrefix(Range found)
        {
            Range head = found.Duplicate;
            head.End = found.Start + 3;
            Range tail = found.Duplicate;
            tail.Start = found.Start + 3;
            if (head.Font.Italic != 0) { head.Font.Italic = 0; }
            if (tail.Font.Italic == 0) { tail.Font.Italic = -1; }
            found.Collapse(WdCollapseDirection.wdCollapseEnd);
        }

        /// <summary>
        /// Per-paragraph form of the term italics. PrefixedTerms get the three-character split,
        /// then each header keyword from UserSettings is italicised in full wherever it occurs in
        /// the paragraph, ignoring case.
        /// </summary>
        public static void ItalicizeParagraphTerms(Paragraph paragraph)
        {
            if (paragraph == null) { return; }
            try
            {
                string text = paragraph.Range.Text;
                if (string.IsNullOrEmpty(text)) { return; }

                // The prefix step runs only when the paragraph contains Strings.fs() in any case.
                // Each term is searched only if the paragraph text contains it ignoring case,
                // while the Find itself matches case.
                if (text.IndexOf(Strings.fs(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foreach (string term in PrefixedTerms)
                    {
                        if (text.IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0) { continue; }
                        Range found = paragraph.Range.Duplicate;
                        found.Find.ClearFormatting();
                        found.Find.Text = term;
                        found.Find.MatchCase = true;
                        found.Find.Forward = true;
                        found.Find.Wrap = WdFindWrap.wdFindStop;
                        while (found.Find.Execute() && found.End <= paragraph.Range.End)
                        {
                            ItalicizeAfterPrefix(found);
                        }
                    }
                }

                HashSet<string> keywords = UserSettings.GetHeaderKeywords();
                foreach (string keyword in keywords)
                {
                    // Keywords shorter than two characters are skipped. So are those starting with
                    // Strings.fs(), the same text that gates the prefix step.
                    if (string.IsNullOrEmpty(keyword) || keyword.Length < 2) { continue; }
                    if (keyword.StartsWith(Strings.fs(), StringComparison.OrdinalIgnoreCase)) { continue; }
                    if (text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) < 0) { continue; }
                    Range found = paragraph.Range.Duplicate;
                    found.Find.ClearFormatting();
                    found.Find.Text = keyword;
                    found.Find.MatchCase = false;
                    found.Find.Forward = true;
                    found.Find.Wrap = WdFindWrap.wdFindStop;
                    // Each case-insensitive match is made wholly italic, and collapsing past it
                    // moves the search on; a hit past the paragraph end stops the loop.
                    while (found.Find.Execute() && found.End <= paragraph.Range.End)
                    {
                        found.Font.Italic = -1;
                        found.Collapse(WdCollapseDirection.wdCollapseEnd);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Makes header keywords italic and footer keywords bold across the main text story
        /// (document.Content). Each term is searched case-insensitively in its own catch, so one failing
        /// term does not stop the rest.
        /// </summary>
        public static void BoldAndItalicizeTerms(Document document)
        {
            if (document == null) { return; }
            try
            {
                HashSet<string> italicTerms = UserSettings.GetHeaderKeywords();
                foreach (string term in italicTerms)
                {
                    if (string.IsNullOrEmpty(term) || term.Length < 2) { continue; }
                    // Keywords equal to any of seven listed texts, containing Strings.nl(), or
                    // starting with Strings.fs() are not italicised here.
                    if (string.Equals(term, Strings.ni(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nJ(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nj(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nK(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nk(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nL(), StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(term, Strings.nn(), StringComparison.OrdinalIgnoreCase) ||
                        term.IndexOf(Strings.nl(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        term.StartsWith(Strings.fs(), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    try
                    {
                        Range found = document.Content.Duplicate;
                        found.Find.ClearFormatting();
                        found.Find.Text = term;
                        found.Find.MatchCase = false;
                        found.Find.Forward = true;
                        found.Find.Wrap = WdFindWrap.wdFindStop;
                        while (found.Find.Execute())
                        {
                            found.Font.Italic = -1;
                            found.Collapse(WdCollapseDirection.wdCollapseEnd);
                        }
                    }
                    catch
                    { }
                }

                // Footer keywords have no exclusion list: every keyword of two or more characters
                // is made bold wherever it occurs.
                HashSet<string> boldTerms = UserSettings.GetFooterKeywords();
                foreach (string term in boldTerms)
                {
                    if (string.IsNullOrEmpty(term) || term.Length < 2) { continue; }
                    try
                    {
                        Range found = document.Content.Duplicate;
                        found.Find.ClearFormatting();
                        found.Find.Text = term;
                        found.Find.MatchCase = false;
                        found.Find.Forward = true;
                        found.Find.Wrap = WdFindWrap.wdFindStop;
                        while (found.Find.Execute())
                        {
                            found.Font.Bold = -1;
                            found.Collapse(WdCollapseDirection.wdCollapseEnd);
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Upper-cases and trims the text, then reports whether it contains one of the listed
        /// markers, starts with one of the listed prefixes, or equals Strings.Ia() exactly. Null or
        /// empty text gives false. Contains compares ordinally, while StartsWith without a
        /// comparison argument uses the current culture.
        /// </summary>
        private static bool IsHeaderText(string text)
        {
            if (string.IsNullOrEmpty(text)) { return false; }
            string p = text.ToUpper().Trim();
            return p.Contains(Strings.BI()) || p.Contains(Strings.Cj()) || p.Contains(Strings.Bh()) || p.Contains(Strings.Bj()) ||
                p.Contains(Strings.fA()) || p.Contains(Strings.cm()) || p.Contains(Strings.GD()) || p.Contains(Strings.hU()) ||
                p.Contains(Strings.hu()) || p.Contains(Strings.hV()) || p.Contains(Strings.hv()) || p.Contains(Strings.CK()) ||
                p.Contains(Strings.Bk()) || p.Contains(Strings.hW()) || p.Contains(Strings.hw()) || p.Contains(Strings.cL()) ||
                p.Contains(Strings.cl()) || p.Contains(Strings.cM()) || p.Contains(Strings.hX()) || p.Contains(Strings.hx()) ||
                p.Contains(Strings.hY()) || p.Contains(Strings.hy()) || p.Contains(Strings.Ci()) || p.Contains(Strings.CI()) ||
                p.StartsWith(Strings.aY()) || p.StartsWith(Strings.dI()) || p.StartsWith(Strings.dH()) || p.StartsWith(Strings.dK()) ||
                p.StartsWith(Strings.dj()) || p.StartsWith(Strings.hZ()) || p.StartsWith(Strings.hz()) || p.StartsWith(Strings.IA()) ||
                p == Strings.Ia() || p.StartsWith(Strings.IB()) || p.StartsWith(Strings.fB()) || p.StartsWith(Strings.fb()) ||
                p.StartsWith(Strings.fC()) || p.StartsWith(Strings.fT()) || p.StartsWith(Strings.hr()) || p.StartsWith(Strings.hS()) ||
                p.StartsWith(Strings.hR()) || p.StartsWith(Strings.Ib());
        }

        /// <summary>
        /// Replaces every occurrence of find with replacement in the main text story and returns 1 if Find
        /// reported a hit, otherwise 0; it is not a count of replacements. caseSensitive sets case matching. A
        /// null document, empty find, find equal to replacement, or any exception gives 0 without touching the
        /// document.
        /// </summary>
        public static int TryReplaceText(Document document, string find, string replacement, bool caseSensitive = false)
        {
            if (document == null || string.IsNullOrEmpty(find) || find == replacement) { return 0; }
            try
            {
                Range content = document.Content;
                content.Find.ClearFormatting();
                content.Find.Replacement.ClearFormatting();
                object findText = find;
                object replaceWith = replacement;
                object matchCase = caseSensitive;
                object matchWholeWord = false;
                object matchWildcards = false;
                object matchSoundsLike = false;
                object matchAllWordForms = false;
                object forward = true;
                object wrap = WdFindWrap.wdFindStop;
                object format = false;
                object replace = WdReplace.wdReplaceAll;
                object missing = Type.Missing;
                // The fifteen-argument Find.Execute takes everything by ref as object. Wildcards,
                // whole-word, sounds-like and word-form matching are off, formatting is ignored,
                // and Type.Missing fills the trailing optional arguments. wdReplaceAll with
                // wdFindStop covers the content once without prompting.
                bool found = content.Find.Execute(ref findText, ref matchCase, ref matchWholeWord, ref matchWildcards,
                    ref matchSoundsLike, ref matchAllWordForms, ref forward, ref wrap, ref format, ref replaceWith,
                    ref replace, ref missing, ref missing, ref missing, ref missing);
                return found ? 1 : 0;
            }
            catch
            { }
            return 0;
        }

        /// <summary>
        /// For each of seven texts, replaces that text placed directly before term with term alone,
        /// case-insensitively, so the preceding text is removed. The passes run in the listed
        /// order, each as a full replace-all over the main story.
        /// </summary>
        public static void ReplaceWithPrefixes(Document document, string term)
        {
            if (document == null || string.IsNullOrEmpty(term)) { return; }
            try
            {
                TryReplaceText(document, Strings.B() + term, term, false);
                TryReplaceText(document, Strings.nZ() + term, term, false);
                TryReplaceText(document, Strings.fW() + term, term, false);
                TryReplaceText(document, Strings.rh() + term, term, false);
                TryReplaceText(document, Strings.Hy() + term, term, false);
                TryReplaceText(document, Strings.nz() + term, term, false);
                TryReplaceText(document, Strings.bh() + term, term, false);
            }
            catch
            { }
        }

        private static void ReplaceIfPresent(Document document, string find, string replacement, string content = null)
        {
            if (string.IsNullOrEmpty(find) || find == replacement) { return; }
            if (content != null && content.IndexOf(find, StringComparison.Ordinal) < 0 &&
                content.Replace('\u00A0', ' ').IndexOf(find, StringComparison.Ordinal) < 0)
            {
                return;
            }
            TryReplaceText(document, find, replacement, true);
        }

        /// <summary>
        /// Same guard using an ordinal ignore-case comparison, followed by a case-insensitive
        /// replace.
        /// </summary>
        private static void ReplaceIfPresentIgnoreCase(Document document, string find, string replacement, string content = null)
        {
            if (string.IsNullOrEmpty(find) || find == replacement) { return; }
            if (content != null && content.IndexOf(find, StringComparison.OrdinalIgnoreCase) < 0 &&
                content.Replace('\u00A0', ' ').IndexOf(find, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }
            TryReplaceText(document, find, replacement, false);
        }

        /// <summary>
        /// Normalises table layout one table at a time, each in its own catch. Header tables can be
        /// handed to FormatHeaderTable. Signature tables are split into two halves of the usable
        /// width. Every other table is centred and shrunk proportionally when it is wider than the
        /// text area.
        /// </summary>
        public static void FormatTables(Document document)
        {
            if (document == null || document.Tables.Count == 0) { return; }
            try
            {
                foreach (Table table in document.Tables)
                {
                    try
                    {
                        // Tables that DocumentChecker.IsTargetTable accepts are left unchanged by
                        // this pass.
                        if (DocumentChecker.IsTargetTable(table)) { continue; }
                        // Width limits come from the section holding the table. A page wider than
                        // it is tall counts as landscape even if Orientation says otherwise.
                        Section section = table.Range.Sections[1];
                        bool landscape = section.PageSetup.Orientation == WdOrientation.wdOrientLandscape ||
                            section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                        float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                        // A usable width below 300 points is replaced by 700.16 for landscape or
                        // 453.54 otherwise; FormatHeaderTable uses the same fallback.
                        if (usableWidth < 300f) { usableWidth = landscape ? 700.16f : 453.54f; }

                        string text = table.Range.Text ?? Strings.A();
                        // A table containing any header marker takes the header branch even if it
                        // also holds a signature marker, because that branch runs first and ends
                        // with continue.
                        bool isHeader = text.Contains(Strings.Ep()) || text.Contains(Strings.cc()) || text.Contains(Strings.af());
                        bool isSignature = text.Contains(Strings.HP()) || text.Contains(Strings.rI());

                        if (isHeader)
                        {
                            try
                            {
                                float totalWidth = 0f;
                                for (int c = 1; c <= table.Columns.Count; c++)
                                {
                                    totalWidth += table.Columns[c].Width;
                                }
                                // The header is rebuilt only when its total width disagrees with
                                // the orientation: under 550 points in landscape, or over 550 in
                                // portrait. For example, 480 in portrait is left alone. The &&
                                // parts bind before the ||.
                                if (landscape && totalWidth < 550f || !landscape && totalWidth > 550f)
                                {
                                    // FormatHeaderTable picks the header table from the whole
                                    // document by its own rules, so this table only triggers the
                                    // call.
                                    FormatHeaderTable(document);
                                }
                            }
                            catch
                            { }
                            continue;
                        }

                        if (isSignature)
                        {
                            if (table.Columns.Count >= 2)
                            {
                                // The usable width is split with the left half rounded down, so
                                // the two columns always add up to the full width. Example: 453.54
                                // gives 226 and 227.54.
                                float firstWidth = (float)Math.Floor(usableWidth / 2f);
                                float secondWidth = usableWidth - firstWidth;
                                table.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                                table.Rows.LeftIndent = 0f;
                                // Autofit is switched off so the widths set next are not
                                // recomputed from content. Cell widths are set row by row, each
                                // row in its own catch, before the column-level widths.
                                table.AllowAutoFit = false;
                                for (int row = 1; row <= table.Rows.Count; row++)
                                {
                                    try
                                    {
                                        table.Cell(row, 1).Width = firstWidth;
                                        table.Cell(row, 2).Width = secondWidth;
                                    }
                                    catch
                                    { }
                                }
                                try
                                {
                                    ApplyColumnWidths(table, firstWidth, secondWidth);
                                }
                                catch
                                { }
                                try
                                {
                                    // The split table is then passed to
                                    // CaptionInserter.FormatSplitColumnTable together with the
                                    // orientation.
                                    CaptionInserter.FormatSplitColumnTable(table, landscape);
                                }
                                catch
                                { }
                            }
                            continue;
                        }

                        // Every remaining table is centred with no left indent and automatic row
                        // heights.
                        table.Rows.LeftIndent = 0f;
                        table.Rows.Alignment = WdRowAlignment.wdAlignRowCenter;
                        try
                        {
                            table.Rows.HeightRule = WdRowHeightRule.wdRowHeightAuto;
                        }
                        catch
                        { }
                        int columnCount = table.Columns.Count;
                        if (columnCount > 0)
                        {
                            float totalWidth = 0f;
                            // widths is indexed from 1 to match Interop's 1-based Columns. A
                            // column whose width cannot be read stays 0 and adds nothing to the
                            // total.
                            float[] widths = new float[columnCount + 1];
                            for (int c = 1; c <= columnCount; c++)
                            {
                                try
                                {
                                    widths[c] = table.Columns[c].Width;
                                    totalWidth += widths[c];
                                }
                                catch
                                { }
                            }
                            // A table more than one point wider than the usable width is scaled to
                            // end one point short of it. Example: usable 453.54 and total 600 give
                            // a scale of 452.54 / 600 = 0.754, so a 200-point column becomes about
                            // 150.8. Each column gets both a preferred width in points and an
                            // actual width.
                            if (totalWidth > usableWidth + 1f)
                            {
                                float scale = (usableWidth - 1f) / totalWidth;
                                for (int c = 1; c <= columnCount; c++)
                                {
                                    try
                                    {
                                        float width = widths[c] * scale;
                                        table.Columns[c].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                                        table.Columns[c].PreferredWidth = width;
                                        table.Columns[c].Width = width;
                                    }
                                    catch
                                    { }
                                }
                                // The table's own preferred width is then pinned to the usable
                                // width in points.
                                table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                                table.PreferredWidth = usableWidth;
                            }
                            else if (table.PreferredWidthType == WdPreferredWidthType.wdPreferredWidthPercent && table.PreferredWidth > 100f)
                            {
                                table.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                                table.PreferredWidth = usableWidth;
                            }
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sets columns 1 and 2 to fixed point widths, writing both the preferred width and the
        /// actual width. A table with fewer than two columns throws here, and every caller catches
        /// it.
        /// </summary>
        private static void ApplyColumnWidths(Table table, float firstWidth, float secondWidth)
        {
            table.Columns[1].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
            table.Columns[1].PreferredWidth = firstWidth;
            table.Columns[1].Width = firstWidth;
            table.Columns[2].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
            table.Columns[2].PreferredWidth = secondWidth;
            table.Columns[2].Width = secondWidth;
        }

        /// <summary>
        /// Removes every occurrence of the Strings.a(), Strings.b() and Strings.bH() texts, then
        /// trims; null becomes Strings.A() first. RemoveEmptyParagraphs, FitSignatureOnPage and
        /// MeasureCellHeight use the result to decide whether a paragraph is blank.
        /// </summary>
        private static string StripBreaks(string text)
        {
            return (text ?? Strings.A()).Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.bH(), Strings.A()).Trim();
        }

        /// <summary>
        /// Like StripBreaks but leaves Strings.bH() in place.
        /// </summary>
        private static string StripLineBreaks(string text)
        {
            return (text ?? Strings.A()).Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Trim();
        }

        /// <summary>
        /// Removes the same two texts as StripLineBreaks, in the opposite order; it is used when
        /// reading the lines of the one-row header cells.
        /// </summary>
        private static string StripCellBreaks(string text)
        {
            return (text ?? Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.a(), Strings.A()).Trim();
        }

        /// <summary>
        /// Deletes blank paragraphs outside tables whose start lies below limit - 10, with limit
        /// taken from DocumentChecker.GetContentEnd, and returns how many deletions succeeded. How
        /// many blanks in a row survive depends on the non-blank paragraphs around them.
        /// </summary>
        public static int RemoveEmptyParagraphs(Document document)
        {
            if (document == null) { return 0; }
            int removed = 0;
            try
            {
                int limit = DocumentChecker.GetContentEnd(document);
                List<Paragraph> candidates = new List<Paragraph>();
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    if (paragraph.Range.Start < limit - 10 && paragraph.Range.Tables.Count == 0)
                    {
                        candidates.Add(paragraph);
                    }
                }

                // blankRun counts consecutive blanks and resets at each non-blank paragraph.
                // previous is the last non-blank paragraph seen, and next is the first non-blank
                // one after the current blank.
                List<Paragraph> toDelete = new List<Paragraph>();
                int blankRun = 0;
                Paragraph previous = null;
                for (int i = 0; i < candidates.Count; i++)
                {
                    Paragraph paragraph = candidates[i];
                    string text = StripBreaks(paragraph.Range.Text);
                    if (!string.IsNullOrEmpty(text))
                    {
                        blankRun = 0;
                        previous = paragraph;
                        continue;
                    }

                    // next is searched only among the candidates, so a paragraph beyond the limit
                    // or inside a table never counts as the following line.
                    blankRun++;
                    Paragraph next = null;
                    for (int j = i + 1; j < candidates.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(StripBreaks(candidates[j].Range.Text)))
                        {
                            next = candidates[j];
                            break;
                        }
                    }
                    string previousText = previous != null ? StripBreaks(previous.Range.Text) : Strings.A();
                    string nextText = next != null ? StripBreaks(next.Range.Text) : Strings.A();
                    string cleanedPrevious = DocumentChecker.CleanText(previousText).Trim();
                    // afterClosing holds when the previous text equals, ends with or contains
                    // Strings.bL(); equals or ends with Strings.bl(); contains Strings.bM(); or
                    // when no non-blank candidate follows.
                    bool afterClosing = cleanedPrevious == Strings.bL() || cleanedPrevious == Strings.bl() ||
                        cleanedPrevious.EndsWith(Strings.bL()) || cleanedPrevious.EndsWith(Strings.bl()) ||
                        cleanedPrevious.Contains(Strings.bL()) || cleanedPrevious.Contains(Strings.bM()) ||
                        string.IsNullOrEmpty(nextText);
                    // After a closing line up to two blanks stay; in a run of four, the third and
                    // fourth are deleted. Where DocumentChecker.IsNonContentLine accepts the
                    // neighbours, one blank stays. Everywhere else every blank is deleted.
                    if (afterClosing)
                    {
                        if (blankRun > 2) { toDelete.Add(paragraph); }
                    }
                    else if (DocumentChecker.IsNonContentLine(previousText, nextText))
                    {
                        if (blankRun > 1) { toDelete.Add(paragraph); }
                    }
                    else
                    {
                        toDelete.Add(paragraph);
                    }
                }

                // Deletion runs from the last collected paragraph back to the first, and only
                // deletions that succeed are counted.
                for (int i = toDelete.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        toDelete[i].Range.Delete();
                        removed++;
                    }
                    catch
                    { }
                }
            }
            catch
            { }
            return removed;
        }

        /// <summary>
        /// Tries to keep the closing paragraph on the same page as the signature table that follows
        /// it, in three escalating steps. First it stops table rows from splitting, then it deletes
        /// blank paragraphs between the two, then it tries line spacings for all body paragraphs
        /// above the table. It returns true as soon as a page check passes. If every spacing fails,
        /// the body is left at 13.8 points, LayoutFitted becomes true and false is returned.
        /// </summary>
        public static bool FitSignatureOnPage(Document document, Application app = null)
        {
            if (document == null) { return false; }
            try
            {
                Table signatureTable = null;
                // Tables are scanned from the last one backwards, so the lowest qualifying table
                // wins. It needs two or more columns and upper-cased text containing one of nine
                // markers; target tables are skipped.
                for (int i = document.Tables.Count; i >= 1; i--)
                {
                    Table table = document.Tables[i];
                    if (DocumentChecker.IsTargetTable(table)) { continue; }
                    try
                    {
                        if (table.Columns.Count >= 2)
                        {
                            string text = table.Range.Text.ToUpper();
                            if (text.Contains(Strings.BI()) || text.Contains(Strings.Cj()) || text.Contains(Strings.Bh()) ||
                                text.Contains(Strings.Bj()) || text.Contains(Strings.fA()) || text.Contains(Strings.fa()) ||
                                text.Contains(Strings.fB()) || text.Contains(Strings.fb()) || text.Contains(Strings.fC()))
                            {
                                signatureTable = table;
                                break;
                            }
                        }
                    }
                    catch
                    { }
                }
                // Without a signature table, or (below) without a closing paragraph above it,
                // false is returned and nothing is edited.
                if (signatureTable == null) { return false; }

                // The paragraph list is captured once, and the same Paragraph objects are reused
                // in every later step, including after deletions.
                List<Paragraph> paragraphs = new List<Paragraph>();
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    paragraphs.Add(paragraph);
                }

                // The closing paragraph is the last paragraph starting before the table whose text
                // equals or ends with Strings.bL() or Strings.bl(), or contains Strings.CM().
                Paragraph closing = null;
                for (int i = paragraphs.Count - 1; i >= 0; i--)
                {
                    Paragraph paragraph = paragraphs[i];
                    try
                    {
                        if (paragraph.Range.Start >= signatureTable.Range.Start) { continue; }
                        string text = StripBreaks(paragraph.Range.Text);
                        if (text == Strings.bL() || text == Strings.bl() || text.EndsWith(Strings.bL()) ||
                            text.EndsWith(Strings.bl()) || text.Contains(Strings.CM()))
                        {
                            closing = paragraph;
                            break;
                        }
                    }
                    catch
                    { }
                }
                if (closing == null) { return false; }

                // Rows that may not break across pages keep the signature table from being split
                // between two pages.
                foreach (Row row in signatureTable.Rows)
                {
                    try
                    {
                        row.AllowBreakAcrossPages = 0;
                    }
                    catch
                    { }
                }
                // Repaginate runs before each page comparison so the page numbers reflect the
                // edits just made.
                try { document.Repaginate(); } catch { }
                if (IsOnSamePage(document, closing, signatureTable))
                {
                    LayoutFitted = false;
                    return true;
                }

                try
                {
                    List<Paragraph> blanks = new List<Paragraph>();
                    foreach (Paragraph paragraph in paragraphs)
                    {
                        // Blank paragraphs lying strictly between the end of the closing paragraph
                        // and the table start are collected and deleted, last one first.
                        if (paragraph.Range.Start > closing.Range.End && paragraph.Range.End <= signatureTable.Range.Start &&
                            string.IsNullOrEmpty(StripBreaks(paragraph.Range.Text)))
                        {
                            blanks.Add(paragraph);
                        }
                    }
                    for (int i = blanks.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            blanks[i].Range.Delete();
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
                try { document.Repaginate(); } catch { }
                if (IsOnSamePage(document, closing, signatureTable))
                {
                    LayoutFitted = false;
                    return true;
                }

                // Body paragraphs are the non-blank, non-table paragraphs ending at or before the
                // table start. Their line spacing is the only thing left to change.
                List<Paragraph> bodyParagraphs = new List<Paragraph>();
                foreach (Paragraph paragraph in paragraphs)
                {
                    try
                    {
                        if (paragraph.Range.End <= signatureTable.Range.Start && paragraph.Range.Tables.Count == 0 &&
                            !string.IsNullOrEmpty(StripBreaks(paragraph.Range.Text)))
                        {
                            bodyParagraphs.Add(paragraph);
                        }
                    }
                    catch
                    { }
                }
                // With no body text above the table there is nothing to respace, so false is
                // returned and LayoutFitted keeps its value.
                if (bodyParagraphs.Count == 0) { return false; }

                // Factors are tried in this order: 1.15 down to 1.0 first, then 1.2 up to 1.5. The
                // first factor that puts both on one page is kept.
                float[] factors = new float[] { 1.15f, 1.12f, 1.1f, 1.08f, 1.05f, 1.02f, 1f, 1.2f, 1.25f, 1.3f, 1.35f, 1.4f, 1.45f, 1.5f };
                foreach (float factor in factors)
                {
                    // Under the multiple rule Word counts 12 points as one line, so factor times
                    // 12 gives the spacing value: 1.15 gives 13.8, and 1.5 gives 18.
                    SetMultipleLineSpacing(bodyParagraphs, factor * 12f);
                    try { document.Repaginate(); } catch { }
                    if (IsOnSamePage(document, closing, signatureTable))
                    {
                        LayoutFitted = false;
                        return true;
                    }
                }

                // When no factor worked, body spacing is set to 13.8, the same as the first
                // factor, before LayoutFitted is set.
                SetMultipleLineSpacing(bodyParagraphs, 13.8f);
                try { document.Repaginate(); } catch { }
                LayoutFitted = true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Applies multiple line spacing, given in points, to each paragraph, each in its own
        /// catch.
        /// </summary>
        private static void SetMultipleLineSpacing(List<Paragraph> paragraphs, float spacing)
        {
            foreach (Paragraph paragraph in paragraphs)
            {
                try
                {
                    paragraph.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceMultiple;
                    paragraph.Range.ParagraphFormat.LineSpacing = spacing;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Compares the page of the paragraph's end with the page of a collapsed range at the table
        /// start; callers repaginate first. A closing paragraph that itself crosses a page break is
        /// judged by its last page.
        /// </summary>
        private static bool IsOnSamePage(Document document, Paragraph paragraph, Table table)
        {
            int paragraphPage = (int)paragraph.Range.get_Information(WdInformation.wdActiveEndPageNumber);
            int tableStart = table.Range.Start;
            int tablePage = (int)document.Range(tableStart, tableStart).get_Information(WdInformation.wdActiveEndPageNumber);
            return paragraphPage == tablePage;
        }

        /// <summary>
        /// Estimates the vertical offset of paragraph target inside cell, then prefers a value
        /// measured by Word when it is plausible, and returns that height plus extra. fallback is the height
        /// used when neither the estimate nor the measurement applies.
        /// </summary>
        public static float MeasureCellHeight(Table table, Cell cell, Paragraph target, float extra, float fallback)
        {
            float height = fallback;
            try
            {
                if (cell != null && target != null)
                {
                    float total = 0f;
                    float cellWidth = cell.Width;
                    // A non-positive cell width falls back to 200 points for the line-count
                    // estimate.
                    if (cellWidth <= 0f) { cellWidth = 200f; }
                    int targetStart = target.Range.Start;
                    bool found = false;
                    foreach (Paragraph paragraph in cell.Range.Paragraphs)
                    {
                        string text = StripBreaks(paragraph.Range.Text);
                        // Blank paragraphs, paragraphs equal to Strings.dR(), and separator texts
                        // take no space in the estimate.
                        if (string.IsNullOrEmpty(text) || text == Strings.dR() || DocumentChecker.IsSeparatorText(text)) { continue; }

                        // Font sizes outside 6 to 40 points fall back to 12. This includes the
                        // large value Word reports for mixed sizes.
                        float fontSize = 12f;
                        try
                        {
                            if (paragraph.Range.Font.Size > 6f && paragraph.Range.Font.Size < 40f)
                            {
                                fontSize = paragraph.Range.Font.Size;
                            }
                        }
                        catch
                        { }
                        // Line height starts at 1.15 times the font size. It is raised to a
                        // multiple-rule LineSpacing between 10 and 25 points when that is larger.
                        // For example, 12 pt text gives 13.8.
                        float lineHeight = fontSize * 1.15f;
                        try
                        {
                            ParagraphFormat format = paragraph.Range.ParagraphFormat;
                            if (format.LineSpacingRule == WdLineSpacing.wdLineSpaceMultiple && format.LineSpacing > 10f && format.LineSpacing < 25f)
                            {
                                lineHeight = Math.Max(lineHeight, format.LineSpacing);
                            }
                        }
                        catch
                        { }
                        float spaceBefore = 0f;
                        float spaceAfter = 0f;
                        try { spaceBefore = Math.Max(0f, paragraph.Range.ParagraphFormat.SpaceBefore); } catch { }
                        try { spaceAfter = Math.Max(0f, paragraph.Range.ParagraphFormat.SpaceAfter); } catch { }

                        int lines = 1;
                        // Line count is capped at 2, with text width guessed as half the font size
                        // per character. Example: 40 characters at 12 pt give 240 points, which
                        // exceeds a 200-point cell plus 8, so the paragraph counts as two lines.
                        float estimatedWidth = text.Length * fontSize * 0.5f;
                        if (estimatedWidth > cellWidth + 8f) { lines = 2; }

                        // On reaching target, only its space before and any lines above its last line
                        // are added, so the total is the offset of target's last line from the cell
                        // top. Earlier paragraphs add their full height plus space before and
                        // after.
                        if (paragraph.Range.Start == targetStart)
                        {
                            total += spaceBefore + (lines - 1) * lineHeight;
                            found = true;
                            break;
                        }
                        total += spaceBefore + lines * lineHeight + spaceAfter;
                    }
                    // If target is not among the cell's paragraphs, the estimate is dropped and fallback is
                    // kept.
                    if (found) { height = total; }
                }
            }
            catch
            { }

            float result = height;
            try
            {
                // The measurement uses the vertical page position of the cell's first character
                // and of target's last character before its paragraph mark. Math.Max keeps the index at
                // 1 for a one-character paragraph.
                if (cell != null && target != null && cell.Range.Characters.Count > 0 && target.Range.Characters.Count > 0)
                {
                    float top = Convert.ToSingle(cell.Range.Characters[1].get_Information(WdInformation.wdVerticalPositionRelativeToPage));
                    int charCount = target.Range.Characters.Count;
                    Range lastChar = target.Range.Characters[Math.Max(1, charCount - 1)];
                    float bottom = Convert.ToSingle(lastChar.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
                    if (top > 0f && bottom >= top)
                    {
                        float measured = bottom - top;
                        // Only a distance from 0 to 95 points replaces the estimate; any larger
                        // distance keeps it.
                        if (measured >= 0f && measured <= 95f) { result = measured; }
                    }
                }
            }
            catch
            { }
            // extra is added in every case, including when both steps failed.
            return result + extra;
        }

        /// <summary>
        /// Adds a black horizontal line shape of the given length and weight, anchored at anchor. It is placed
        /// left points from the column's left edge and top points from the top margin. Returns null for
        /// a null document or when creation or positioning throws.
        /// </summary>
        public static Shape AddHorizontalLine(Document document, object anchor, float length, float weight, float left, float top)
        {
            if (document == null) { return null; }
            try
            {
                // The line runs from (0, 0) to (length, 0), so it is horizontal with the given length before it
                // is moved.
                Shape line = document.Shapes.AddLine(0f, 0f, length, 0f, ref anchor);
                // Each appearance property is set in its own catch, so a property Word rejects is
                // skipped. The result is a flat, opaque black line with no shadow, reflection,
                // glow, soft edge or 3-D, laid out in its table cell with a locked anchor.
                try { line.WrapFormat.Type = WdWrapType.wdWrapNone; } catch { }
                try { line.LayoutInCell = -1; } catch { }
                try { line.LockAnchor = -1; } catch { }
                try { line.Line.Weight = weight; } catch { }
                try { line.Line.ForeColor.RGB = 0; } catch { }
                try { line.Line.Transparency = 0f; } catch { }
                try { line.Shadow.Visible = Microsoft.Office.Core.MsoTriState.msoFalse; } catch { }
                try { line.Shadow.Blur = 0f; } catch { }
                try { line.Shadow.OffsetX = 0f; } catch { }
                try { line.Shadow.OffsetY = 0f; } catch { }
                try { line.Shadow.Transparency = 1f; } catch { }
                try { line.Reflection.Type = Microsoft.Office.Core.MsoReflectionType.msoReflectionTypeNone; } catch { }
                try { line.Glow.Radius = 0f; } catch { }
                try { line.SoftEdge.Type = Microsoft.Office.Core.MsoSoftEdgeType.msoSoftEdgeTypeNone; } catch { }
                try { line.ThreeD.Visible = Microsoft.Office.Core.MsoTriState.msoFalse; } catch { }
                // The position references are set before Left and Top, so the two offsets are
                // measured from the column and from the margin.
                line.RelativeHorizontalPosition = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn;
                line.RelativeVerticalPosition = WdRelativeVerticalPosition.wdRelativeVerticalPositionMargin;
                line.Left = left;
                line.Top = top;
                return line;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// True when text starts with Strings.Q() or Strings.dr(), ignoring case. This marks the
        /// secondary line that the header code places under the number in row two.
        /// </summary>
        private static bool StartsWithSecondaryMarker(string text)
        {
            return text.StartsWith(Strings.Q(), StringComparison.OrdinalIgnoreCase) ||
                text.StartsWith(Strings.dr(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finds the document's header table and rebuilds it with two fixed-width columns and,
        /// outside compact mode, two rows. Row one keeps the remaining cell lines; row two holds
        /// the number line, with an optional secondary line, on the left and the date line on the
        /// right. Returns true when a header table was found and handled, and false otherwise or on
        /// an exception.
        /// </summary>
        public static bool FormatHeaderTable(Document document)
        {
            if (document == null || document.Tables.Count == 0) { return false; }
            try
            {
                Table header = null;
                // The first table of at least two columns whose text contains one of four markers,
                // ignoring case, becomes the header.
                foreach (Table table in document.Tables)
                {
                    if (table.Columns.Count < 2) { continue; }
                    string text = table.Range.Text ?? Strings.A();
                    if (text.IndexOf(Strings.cz(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(Strings.DA(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(Strings.Da(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(Strings.OZ(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        header = table;
                        break;
                    }
                }
                // Without a marker match, the first table counts as the header if it has two or
                // more columns and starts within the first 500 characters.
                if (header == null && document.Tables.Count >= 1 && document.Tables[1].Columns.Count >= 2 && document.Tables[1].Range.Start < 500)
                {
                    header = document.Tables[1];
                }
                if (header == null) { return false; }

                Section section = header.Range.Sections[1];
                bool landscape = section.PageSetup.Orientation == WdOrientation.wdOrientLandscape ||
                    section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                float usableWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                if (usableWidth < 300f) { usableWidth = landscape ? 700.16f : 453.54f; }

                float leftWidth;
                float rightWidth;
                // Landscape fixes the right column at 388.35 points and gives the left the rest,
                // at least 200. Portrait fixes the left at 198.2 and gives the right the rest, at
                // least 255.15. Example: a portrait usable width of 453.54 gives 198.2 and 255.34.
                // The minimums can push the total past the usable width.
                if (landscape)
                {
                    rightWidth = 388.34705f;
                    leftWidth = usableWidth - rightWidth;
                    if (leftWidth < 200f) { leftWidth = 200f; }
                }
                else
                {
                    leftWidth = 198.2f;
                    rightWidth = usableWidth - leftWidth;
                    if (rightWidth < 255.15f) { rightWidth = 255.15f; }
                }

                try
                {
                    float currentLeft = header.Cell(1, 1).Width;
                    float currentRight = header.Cell(1, 2).Width;
                    float currentTotal = currentLeft + currentRight;
                    bool wide = currentTotal > 550f;
                    // Existing widths are kept when they already fit these rules: left at least
                    // 120, right at least 350 in landscape or 252 in portrait, total within 15
                    // points of the usable width, and a total above 550 exactly when landscape.
                    // Example: 200 plus 255 on a 453.54 portrait width keeps them.
                    if (currentLeft >= 120f && currentRight >= (landscape ? 350f : 252f) &&
                        Math.Abs(currentTotal - usableWidth) <= 15f && wide == landscape)
                    {
                        leftWidth = currentLeft;
                        rightWidth = currentRight;
                    }
                }
                catch
                { }

                // Borders, row indent, table and cell padding and all paragraph indents are
                // cleared. Autofit is turned off so the widths set below stay as set.
                header.Borders.Enable = 0;
                header.Rows.Alignment = WdRowAlignment.wdAlignRowLeft;
                header.Rows.LeftIndent = 0f;
                header.LeftPadding = 0f;
                header.RightPadding = 0f;
                header.TopPadding = 0f;
                header.BottomPadding = 0f;
                header.AllowAutoFit = false;
                foreach (Row row in header.Rows)
                {
                    try { row.LeftIndent = 0f; } catch { }
                    foreach (Cell cell in row.Cells)
                    {
                        try
                        {
                            ClearCellPadding(cell);
                        }
                        catch
                        { }
                    }
                }
                foreach (Paragraph paragraph in header.Range.Paragraphs)
                {
                    try
                    {
                        paragraph.Range.ParagraphFormat.LeftIndent = 0f;
                        paragraph.Range.ParagraphFormat.RightIndent = 0f;
                        paragraph.Range.ParagraphFormat.FirstLineIndent = 0f;
                    }
                    catch
                    { }
                }
                try
                {
                    // Widths are set on every row's cells and then on the columns. The whole step
                    // shares one catch, so the first row that throws ends it.
                    for (int row = 1; row <= header.Rows.Count; row++)
                    {
                        header.Cell(row, 1).Width = leftWidth;
                        header.Cell(row, 2).Width = rightWidth;
                    }
                    ApplyColumnWidths(header, leftWidth, rightWidth);
                }
                catch
                { }

                // In compact mode a one-row header is handed to FormatCompactHeaderTable and is
                // not split into two rows.
                bool compact = UserSettings.IsCompactMode() || DocumentChecker.HasCoverSection(document);
                if (compact && header.Rows.Count == 1)
                {
                    FormatCompactHeaderTable(header);
                    return true;
                }

                string content = document.Content.Text ?? Strings.A();
                // hasClause, from DocumentChecker.IsClauseHeading on the full document text,
                // decides whether a secondary line is collected and kept.
                bool hasClause = DocumentChecker.IsClauseHeading(document, content);

                if (header.Rows.Count == 1)
                {
                    Cell leftCell = header.Cell(1, 1);
                    Cell rightCell = header.Cell(1, 2);
                    List<string> leftLines = new List<string>();
                    string numberLine = Strings.A();
                    string secondaryLine = Strings.A();
                    // Left-cell lines are sorted. A line starting with Strings.P() or Strings.p(),
                    // or matching the Strings.rK() pattern, becomes numberLine; with hasClause, a
                    // secondary-marker line becomes secondaryLine. Other lines are kept only while
                    // neither has been seen, so with lines X, number, Y only X stays in row one
                    // and Y is dropped. A later number or secondary line replaces an earlier one.
                    foreach (Paragraph paragraph in leftCell.Range.Paragraphs)
                    {
                        string text = StripCellBreaks(paragraph.Range.Text);
                        if (string.IsNullOrEmpty(text) || DocumentChecker.IsSeparatorText(text)) { continue; }
                        if (text.StartsWith(Strings.P(), StringComparison.OrdinalIgnoreCase) ||
                            text.StartsWith(Strings.p(), StringComparison.OrdinalIgnoreCase) ||
                            Regex.IsMatch(text, Strings.rK(), RegexOptions.IgnoreCase))
                        {
                            numberLine = text;
                            continue;
                        }
                        if (hasClause && StartsWithSecondaryMarker(text))
                        {
                            secondaryLine = text;
                            continue;
                        }
                        if (string.IsNullOrEmpty(numberLine) && string.IsNullOrEmpty(secondaryLine))
                        {
                            leftLines.Add(text);
                        }
                    }

                    List<string> rightLines = new List<string>();
                    string dateLine = Strings.A();
                    // Right-cell lines containing both Strings.Di() and Strings.DJ() become
                    // dateLine, with the last such line winning; every other line stays in row
                    // one.
                    foreach (Paragraph paragraph in rightCell.Range.Paragraphs)
                    {
                        string text = StripCellBreaks(paragraph.Range.Text);
                        if (string.IsNullOrEmpty(text) || DocumentChecker.IsSeparatorText(text)) { continue; }
                        if (text.IndexOf(Strings.Di(), StringComparison.OrdinalIgnoreCase) >= 0 &&
                            text.IndexOf(Strings.DJ(), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            dateLine = text;
                        }
                        else
                        {
                            rightLines.Add(text);
                        }
                    }

                    // If the cell held no secondary line, the first five paragraphs after the
                    // table are searched for one. A match is taken and its paragraph deleted; a
                    // paragraph starting with Strings.FV() ends the search.
                    if (hasClause && string.IsNullOrEmpty(secondaryLine))
                    {
                        int tableEnd = header.Range.End;
                        int seen = 0;
                        foreach (Paragraph paragraph in document.Paragraphs)
                        {
                            if (paragraph.Range.Start < tableEnd) { continue; }
                            seen++;
                            if (seen > 5) { break; }
                            string text = StripLineBreaks(paragraph.Range.Text);
                            if (StartsWithSecondaryMarker(text))
                            {
                                secondaryLine = text;
                                try
                                {
                                    paragraph.Range.Delete();
                                }
                                catch
                                { }
                                break;
                            }
                            if (text.Length > 0 && text.StartsWith(Strings.FV(), StringComparison.OrdinalIgnoreCase)) { break; }
                        }
                    }

                    // Missing pieces get fallback texts: Strings.rk() for the number and
                    // Strings.rL() for the date. The secondary text is produced only when
                    // hasClause is set.
                    string numberText = !string.IsNullOrEmpty(numberLine) ? NormalizeLeftCellLine(numberLine) : Strings.rk();
                    string secondaryText = hasClause && !string.IsNullOrEmpty(secondaryLine) ? NormalizeSecondaryLine(secondaryLine) : Strings.A();
                    string dateText = !string.IsNullOrEmpty(dateLine) ? NormalizeRightCellLine(dateLine) : Strings.rL();

                    // Rows.Add appends the second row. Widths are then set on all four cells and
                    // on the columns.
                    header.Rows.Add();
                    try
                    {
                        header.Cell(1, 1).Width = leftWidth;
                        header.Cell(1, 2).Width = rightWidth;
                        header.Cell(2, 1).Width = leftWidth;
                        header.Cell(2, 2).Width = rightWidth;
                        ApplyColumnWidths(header, leftWidth, rightWidth);
                    }
                    catch
                    { }

                    // Row-one cells are rewritten, joined with Strings.a(), when lines remain.
                    // Otherwise a cell whose number or date line has moved to row two is emptied,
                    // and any other cell keeps its original text.
                    if (leftLines.Count > 0) { leftCell.Range.Text = string.Join(Strings.a(), leftLines); }
                    else if (!string.IsNullOrEmpty(numberLine)) { leftCell.Range.Text = Strings.A(); }
                    if (rightLines.Count > 0) { rightCell.Range.Text = string.Join(Strings.a(), rightLines); }
                    else if (!string.IsNullOrEmpty(dateLine)) { rightCell.Range.Text = Strings.A(); }

                    Cell secondLeft = header.Cell(2, 1);
                    Cell secondRight = header.Cell(2, 2);
                    // Row two left gets the number, followed by the secondary text joined with
                    // Strings.a() when there is one; row two right gets the date.
                    if (hasClause && !string.IsNullOrEmpty(secondaryText))
                    {
                        secondLeft.Range.Text = numberText + Strings.a() + secondaryText;
                    }
                    else
                    {
                        secondLeft.Range.Text = numberText;
                    }
                    secondRight.Range.Text = dateText;

                    // Both rows are then styled. Borders are disabled again after styling, and
                    // FinalizeHeaderTable runs last in its own catch.
                    FormatHeaderRow(header);
                    FormatBodyRow(header);
                    try { header.Borders.Enable = 0; } catch { }
                    try { FinalizeHeaderTable(document, header); } catch { }
                    return true;
                }

                // A header that already has two rows keeps its structure. Number and date lines
                // still in row one are moved down, separator paragraphs are removed, and the
                // secondary line is pulled into or removed from row two.
                if (header.Rows.Count >= 2)
                {
                    try
                    {
                        header.Cell(1, 1).Width = leftWidth;
                        header.Cell(1, 2).Width = rightWidth;
                        header.Cell(2, 1).Width = leftWidth;
                        header.Cell(2, 2).Width = rightWidth;
                        ApplyColumnWidths(header, leftWidth, rightWidth);
                    }
                    catch
                    { }

                    try
                    {
                        // Paragraphs are walked from last to first, so deleting one does not shift
                        // the indexes still to be visited.
                        for (int i = header.Cell(1, 1).Range.Paragraphs.Count; i >= 1; i--)
                        {
                            Paragraph paragraph = header.Cell(1, 1).Range.Paragraphs[i];
                            string text = (paragraph.Range.Text ?? Strings.A()).Trim();
                            if (DocumentChecker.IsSeparatorText(text))
                            {
                                try { paragraph.Range.Delete(); } catch { }
                                continue;
                            }
                            if (text.StartsWith(Strings.P(), StringComparison.OrdinalIgnoreCase) ||
                                text.StartsWith(Strings.p(), StringComparison.OrdinalIgnoreCase))
                            {
                                // A number line is written into row two left, ahead of that cell's
                                // existing text, only if the cell lacks Strings.P(). The row-one
                                // paragraph is deleted either way.
                                string existing = (header.Cell(2, 1).Range.Text ?? Strings.A()).Trim();
                                if (existing.IndexOf(Strings.P(), StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    header.Cell(2, 1).Range.Text = text + (string.IsNullOrEmpty(existing) ? Strings.A() : Strings.a() + existing);
                                }
                                try { paragraph.Range.Delete(); } catch { }
                            }
                        }

                        for (int i = header.Cell(1, 2).Range.Paragraphs.Count; i >= 1; i--)
                        {
                            Paragraph paragraph = header.Cell(1, 2).Range.Paragraphs[i];
                            string text = (paragraph.Range.Text ?? Strings.A()).Trim();
                            if (DocumentChecker.IsSeparatorText(text))
                            {
                                try { paragraph.Range.Delete(); } catch { }
                                continue;
                            }
                            // A date line replaces the text of row two right only if that cell
                            // lacks Strings.Di(). The row-one paragraph is deleted either way.
                            if (text.IndexOf(Strings.Di(), StringComparison.OrdinalIgnoreCase) >= 0 &&
                                text.IndexOf(Strings.DJ(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                string existing = (header.Cell(2, 2).Range.Text ?? Strings.A()).Trim();
                                if (existing.IndexOf(Strings.Di(), StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    header.Cell(2, 2).Range.Text = text;
                                }
                                try { paragraph.Range.Delete(); } catch { }
                            }
                        }
                    }
                    catch
                    { }

                    // With hasClause, a secondary line below the table is moved into row two.
                    // Without it, any secondary lines already in row two left are removed.
                    if (hasClause)
                    {
                        MoveSecondaryLineIntoTable(document, header);
                    }
                    else
                    {
                        RemoveSecondaryLines(header.Cell(2, 1));
                    }

                    FormatHeaderRow(header);
                    FormatBodyRow(header);
                    try { header.Borders.Enable = 0; } catch { }
                    try { FinalizeHeaderTable(document, header); } catch { }
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes, from the last paragraph up, every paragraph in the cell that starts with a
        /// secondary marker. It stops once the cell is down to one paragraph, so that last
        /// paragraph is never removed.
        /// </summary>
        private static void RemoveSecondaryLines(Cell cell)
        {
            try
            {
                for (int i = cell.Range.Paragraphs.Count; i >= 1; i--)
                {
                    if (cell.Range.Paragraphs.Count <= 1) { break; }
                    Paragraph paragraph = cell.Range.Paragraphs[i];
                    string text = (paragraph.Range.Text ?? Strings.A()).Trim();
                    if (StartsWithSecondaryMarker(text))
                    {
                        try { paragraph.Range.Delete(); } catch { }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Moves the first secondary-marker paragraph found among the five paragraphs after table header
        /// into row two left, in normalised form, unless that cell already has one. The clause
        /// check and at least two rows are required, and a paragraph starting with Strings.FV()
        /// stops the search.
        /// </summary>
        private static void MoveSecondaryLineIntoTable(Document document, Table header)
        {
            try
            {
                string content = document.Content.Text ?? Strings.A();
                if (!DocumentChecker.IsClauseHeading(document, content)) { return; }
                if (header.Rows.Count < 2) { return; }
                Cell target = header.Cell(2, 1);
                bool present = false;
                foreach (Paragraph paragraph in target.Range.Paragraphs)
                {
                    string text = (paragraph.Range.Text ?? Strings.A()).Trim();
                    if (StartsWithSecondaryMarker(text))
                    {
                        present = true;
                        break;
                    }
                }
                if (present) { return; }

                int tableEnd = header.Range.End;
                int seen = 0;
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    if (paragraph.Range.Start < tableEnd) { continue; }
                    seen++;
                    if (seen > 5) { break; }
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (StartsWithSecondaryMarker(text))
                    {
                        string normalized = NormalizeSecondaryLine(text);
                        try { paragraph.Range.Delete(); } catch { }
                        // Strings.b() is removed from the cell text and trailing marks and spaces
                        // are trimmed. The secondary text is then appended with Strings.a(), and
                        // the whole cell text is replaced as one block.
                        string cellText = (target.Range.Text ?? Strings.A()).Replace(Strings.b(), Strings.A()).TrimEnd('\r', ' ', '\n');
                        target.Range.Text = cellText + Strings.a() + normalized;
                        break;
                    }
                    if (text.Length > 0 && text.StartsWith(Strings.FV(), StringComparison.OrdinalIgnoreCase)) { break; }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Normalises the number line. When the text matches Strings.rl(), Strings.Ox() is replaced
        /// by Strings.RB(); otherwise, on a Strings.ed() match, the leading group is swapped for
        /// Strings.RB(). Strings.eF() is then replaced by Strings.ef() on every line. Null or empty
        /// input gives Strings.rk().
        /// </summary>
        private static string NormalizeLeftCellLine(string line)
        {
            if (string.IsNullOrEmpty(line)) { return Strings.rk(); }
            string text = line.Trim().TrimEnd('\r', '\u0007');
            if (Regex.IsMatch(text, Strings.rl(), RegexOptions.IgnoreCase))
            {
                text = Regex.Replace(text, Strings.Ox(), Strings.RB());
            }
            else if (Regex.IsMatch(text, Strings.ed(), RegexOptions.IgnoreCase))
            {
                Match match = Regex.Match(text, Strings.Ra(), RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // Substring drops as many leading characters as group 1 holds, then the rest
                    // is trimmed and prefixed with Strings.RB().
                    text = Strings.RB() + text.Substring(match.Groups[1].Length).Trim();
                }
            }
            text = Regex.Replace(text, Strings.eF(), Strings.ef());
            return text;
        }

        /// <summary>
        /// Rewrites up to two parts of the date line. The first match of Strings.rM() becomes
        /// Strings.DM() + its group 1 + Strings.qY(); then the first match of Strings.Dm() in the
        /// result becomes Strings.DO() + group 1 + Strings.qy(). string.Replace changes every copy
        /// of the matched text, not only the matched position.
        /// </summary>
        private static string NormalizeRightCellLine(string line)
        {
            if (string.IsNullOrEmpty(line)) { return Strings.rL(); }
            string text = line.Trim().TrimEnd('\r', '\u0007');
            Match first = Regex.Match(text, Strings.rM(), RegexOptions.IgnoreCase);
            if (first.Success)
            {
                text = text.Replace(first.Value, Strings.DM() + first.Groups[1].Value + Strings.qY());
            }
            Match second = Regex.Match(text, Strings.Dm(), RegexOptions.IgnoreCase);
            if (second.Success)
            {
                text = text.Replace(second.Value, Strings.DO() + second.Groups[1].Value + Strings.qy());
            }
            return text;
        }

        /// <summary>
        /// Gives the secondary line the Strings.Rh() lead. A line starting with Strings.Q() or
        /// Strings.CG() loses 3 characters, and one starting with Strings.dr() or Strings.FW()
        /// loses 7, with following colons and spaces trimmed. A line already starting with
        /// Strings.Rh() keeps it, and any other line gets it prepended.
        /// </summary>
        private static string NormalizeSecondaryLine(string line)
        {
            if (string.IsNullOrEmpty(line)) { return Strings.A(); }
            string text = line.Trim();
            if (text.StartsWith(Strings.Q(), StringComparison.OrdinalIgnoreCase) ||
                text.StartsWith(Strings.CG(), StringComparison.OrdinalIgnoreCase))
            {
                text = Strings.Rh() + text.Substring(3).TrimStart(':', ' ');
            }
            else if (text.StartsWith(Strings.dr(), StringComparison.OrdinalIgnoreCase) ||
                text.StartsWith(Strings.FW(), StringComparison.OrdinalIgnoreCase))
            {
                text = Strings.Rh() + text.Substring(7).TrimStart(':', ' ');
            }
            else if (!text.StartsWith(Strings.Rh(), StringComparison.OrdinalIgnoreCase))
            {
                text = Strings.Rh() + text;
            }

            // If the Strings.RI() pattern matches, the first letter of its group 1 word is
            // lowercased. The word is left as is if it is all capitals with more than one letter,
            // or equals one of the listed exceptions ignoring case. Example: 'Abc' becomes 'abc',
            // while 'ABC' stays.
            Match match = Regex.Match(text, Strings.RI(), RegexOptions.IgnoreCase);
            if (match.Success)
            {
                string word = match.Groups[1].Value;
                bool keepCase = word.Length > 1 && word.ToUpper() == word;
                string[] exceptions = new string[]
                {
                    Strings.Ri(), Strings.RJ(), Strings.Rj(), Strings.RK(),
                    Strings.Dw(), Strings.DX(), Strings.JK(), Strings.Ji(),
                    Strings.Jj(), Strings.Rk(), Strings.fs(), Strings.Jn(),
                    Strings.RL(), Strings.Rl(), Strings.RM(), Strings.Rm()
                };
                if (!keepCase)
                {
                    foreach (string exception in exceptions)
                    {
                        if (word.Equals(exception, StringComparison.OrdinalIgnoreCase))
                        {
                            keepCase = true;
                            break;
                        }
                    }
                }
                if (!keepCase && char.IsUpper(word[0]))
                {
                    string lowered = char.ToLower(word[0]).ToString() + (word.Length > 1 ? word.Substring(1) : Strings.A());
                    // The new text is Strings.Rh(), the lowered word, then everything after the
                    // first match.Length characters.
                    text = Strings.Rh() + lowered + text.Substring(match.Length);
                }
            }
            // Trailing spaces, periods, line breaks and cell marks are removed from the result.
            return text.TrimEnd(' ', '.', '\r', '\n', '\u0007');
        }

        /// <summary>
        /// Zeroes all four cell paddings; exceptions pass to the caller.
        /// </summary>
        private static void ClearCellPadding(Cell cell)
        {
            cell.LeftPadding = 0f;
            cell.RightPadding = 0f;
            cell.TopPadding = 0f;
            cell.BottomPadding = 0f;
        }

        /// <summary>
        /// Zeroes the left, right and first-line indents of every paragraph in the cell, with one
        /// catch per paragraph.
        /// </summary>
        private static void ResetParagraphIndents(Cell cell)
        {
            foreach (Paragraph paragraph in cell.Range.Paragraphs)
            {
                try
                {
                    paragraph.Range.ParagraphFormat.LeftIndent = 0f;
                    paragraph.Range.ParagraphFormat.RightIndent = 0f;
                    paragraph.Range.ParagraphFormat.FirstLineIndent = 0f;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Clears paragraphs that DocumentChecker.IsSeparatorParagraph accepts, walking backwards.
        /// A paragraph ending before the cell's end mark is deleted. The cell's last paragraph has
        /// its text set instead, since its mark closes the cell.
        /// </summary>
        private static void RemoveSeparatorParagraphs(Cell cell)
        {
            for (int i = cell.Range.Paragraphs.Count; i >= 1; i--)
            {
                try
                {
                    Paragraph paragraph = cell.Range.Paragraphs[i];
                    if (DocumentChecker.IsSeparatorParagraph(paragraph))
                    {
                        if (paragraph.Range.End < cell.Range.End - 1)
                        {
                            paragraph.Range.Delete();
                        }
                        else
                        {
                            paragraph.Range.Text = Strings.A();
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Changes the paragraph's characters to upper case, excluding the paragraph mark; Math.Max
        /// keeps the range from ending before it starts. Callers clear AllCaps afterwards, so the
        /// capitals come from the text itself.
        /// </summary>
        private static void ConvertToUpperCase(Document document, Paragraph paragraph)
        {
            try
            {
                int start = paragraph.Range.Start;
                Range range = document.Range(start, Math.Max(start, paragraph.Range.End - 1));
                range.Case = WdCharacterCase.wdUpperCase;
            }
            catch
            { }
        }

        /// <summary>
        /// Shared centred layout for header cell lines: font Strings.iy(), centred, no indents, no
        /// space before and single spacing. Space after is left to the caller.
        /// </summary>
        private static void ApplyCenteredLayout(Paragraph paragraph)
        {
            paragraph.Range.Font.Name = Strings.iy();
            ParagraphFormat format = paragraph.Range.ParagraphFormat;
            format.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            format.LeftIndent = 0f;
            format.RightIndent = 0f;
            format.FirstLineIndent = 0f;
            format.SpaceBefore = 0f;
            format.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
        }

        /// <summary>
        /// Styles row one of the header. It clears padding, aligns both cells to the top, and
        /// clears indents and separator paragraphs. It then sets each left-cell line in capitals,
        /// with a size that depends on whether the line comes before the content start. In the
        /// right cell it keeps a single title-marker line before sizing the lines.
        /// </summary>
        public static void FormatHeaderRow(Table table)
        {
            try
            {
                if (table == null || table.Rows.Count < 1) { return; }
                Cell left = table.Cell(1, 1);
                Cell right = table.Cell(1, 2);
                table.Rows.LeftIndent = 0f;
                table.LeftPadding = 0f;
                table.RightPadding = 0f;
                table.TopPadding = 0f;
                table.BottomPadding = 0f;
                try { ClearCellPadding(left); } catch { }
                try { ClearCellPadding(right); } catch { }
                left.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                right.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                ResetParagraphIndents(left);
                ResetParagraphIndents(right);
                RemoveSeparatorParagraphs(left);
                RemoveSeparatorParagraphs(right);

                Document document = table.Range.Document;
                bool compact = UserSettings.IsCompactMode() || DocumentChecker.HasCoverSection(document);
                // Compact mode with a single row is styled entirely by FormatCompactHeaderTable,
                // after the padding, alignment and separator clean-up above.
                if (compact && table.Rows.Count == 1)
                {
                    FormatCompactHeaderTable(table);
                    return;
                }

                // Only non-blank left-cell paragraphs are collected, so FindContentStart and the
                // style loop see the same list.
                List<Paragraph> lines = new List<Paragraph>();
                foreach (Paragraph paragraph in left.Range.Paragraphs)
                {
                    if (!string.IsNullOrEmpty(StripLineBreaks(paragraph.Range.Text)))
                    {
                        lines.Add(paragraph);
                    }
                }
                // DocumentChecker.FindContentStart returns an index into lines. Lines before it
                // get the plainer unbolded style, and lines from it onward get the bold one.
                int contentStart = DocumentChecker.FindContentStart(lines, compact);
                for (int i = 0; i < lines.Count; i++)
                {
                    Paragraph paragraph = lines[i];
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (string.IsNullOrEmpty(text)) { continue; }
                    ApplyCenteredLayout(paragraph);
                    // Lines other than Strings.dR() are upper-cased in the text itself, and
                    // AllCaps is then cleared.
                    if (text != Strings.dR())
                    {
                        if (text != text.ToUpper())
                        {
                            ConvertToUpperCase(document, paragraph);
                        }
                        try { paragraph.Range.Font.AllCaps = 0; } catch { }
                    }

                    bool beforeContent = i < contentStart;
                    Font font = paragraph.Range.Font;
                    ParagraphFormat format = paragraph.Range.ParagraphFormat;
                    // Compact sizes: a line with Strings.dR() gets 14, lines before the content
                    // start get FontSizeTableHeader, and the rest are bold at FontSizeTableCell.
                    // Non-compact: lines before the start get FontSizeHeading1, later lines are
                    // bold at FontSizeHeading2, and only the last line gets 6 points after.
                    if (compact)
                    {
                        if (text == Strings.dR() || text.Contains(Strings.dR()))
                        {
                            font.Bold = 0;
                            CaptionInserter.ResetRangeBold(paragraph.Range);
                            font.Size = 14f;
                            font.Italic = 0;
                            format.SpaceAfter = 0f;
                        }
                        else if (beforeContent)
                        {
                            font.Bold = 0;
                            CaptionInserter.ResetRangeBold(paragraph.Range);
                            font.Size = UserSettings.FontSizeTableHeader();
                            font.Italic = 0;
                            format.SpaceAfter = 0f;
                        }
                        else
                        {
                            font.Bold = 1;
                            font.Size = UserSettings.FontSizeTableCell();
                            font.Italic = 0;
                            format.SpaceAfter = 0f;
                        }
                    }
                    else if (beforeContent)
                    {
                        font.Bold = 0;
                        CaptionInserter.ResetRangeBold(paragraph.Range);
                        font.Size = UserSettings.FontSizeHeading1();
                        font.Italic = 0;
                        format.SpaceAfter = 0f;
                    }
                    else
                    {
                        font.Bold = 1;
                        font.Size = UserSettings.FontSizeHeading2();
                        font.Italic = 0;
                        format.SpaceAfter = i == lines.Count - 1 ? 6f : 0f;
                    }
                }

                // In the right cell only the first paragraph containing Strings.cz(), Strings.DA()
                // or Strings.rm() is kept; outside compact mode its text, minus the paragraph
                // mark, becomes Strings.Ep(). Later matches are deleted, and i steps back after a
                // delete so the paragraph that moved into that index is checked too. The cell's
                // last paragraph is emptied instead of deleted.
                try
                {
                    bool seenTitle = false;
                    for (int i = 1; i <= right.Range.Paragraphs.Count; i++)
                    {
                        Paragraph paragraph = right.Range.Paragraphs[i];
                        string text = StripLineBreaks(DocumentChecker.CleanText(paragraph.Range.Text ?? Strings.A()));
                        if (text.IndexOf(Strings.cz(), StringComparison.OrdinalIgnoreCase) < 0 &&
                            text.IndexOf(Strings.DA(), StringComparison.OrdinalIgnoreCase) < 0 &&
                            text.IndexOf(Strings.rm(), StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                        if (!seenTitle)
                        {
                            seenTitle = true;
                            if (!compact && text != Strings.Ep())
                            {
                                try
                                {
                                    int start = paragraph.Range.Start;
                                    Range range = document.Range(start, Math.Max(start, paragraph.Range.End - 1));
                                    range.Text = Strings.Ep();
                                }
                                catch
                                { }
                            }
                        }
                        else
                        {
                            Paragraph duplicate = right.Range.Paragraphs[i];
                            if (duplicate.Range.End < right.Range.End - 1)
                            {
                                duplicate.Range.Delete();
                                i--;
                            }
                            else
                            {
                                duplicate.Range.Text = Strings.A();
                            }
                        }
                    }
                }
                catch
                { }

                // index counts only non-blank paragraphs, so the first visible line is index 1
                // even when blanks come before it.
                int index = 0;
                foreach (Paragraph paragraph in right.Range.Paragraphs)
                {
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (string.IsNullOrEmpty(text)) { continue; }
                    index++;
                    ApplyCenteredLayout(paragraph);
                    Font font = paragraph.Range.Font;
                    ParagraphFormat format = paragraph.Range.ParagraphFormat;
                    // Compact: lines containing Strings.cc(), and the first line, become bold 15
                    // pt with 6 points after. Lines containing both Strings.Di() and Strings.DJ()
                    // become italic 14 pt, and other lines keep only the centred layout.
                    // Non-compact: the first line is upper-cased bold 12 pt, and the rest are bold
                    // 13 pt with 6 points after.
                    if (compact)
                    {
                        if (text.IndexOf(Strings.cc(), StringComparison.OrdinalIgnoreCase) >= 0 || index == 1)
                        {
                            font.Bold = 1;
                            font.Size = 15f;
                            font.Italic = 0;
                            font.Underline = WdUnderline.wdUnderlineNone;
                            format.SpaceAfter = 6f;
                        }
                        else if (text.IndexOf(Strings.Di(), StringComparison.OrdinalIgnoreCase) >= 0 &&
                            text.IndexOf(Strings.DJ(), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            font.Bold = 0;
                            font.Size = 14f;
                            font.Italic = -1;
                            font.Underline = WdUnderline.wdUnderlineNone;
                            format.SpaceAfter = 0f;
                        }
                    }
                    else if (index == 1)
                    {
                        if (text != text.ToUpper())
                        {
                            ConvertToUpperCase(document, paragraph);
                        }
                        try { paragraph.Range.Font.AllCaps = 0; } catch { }
                        font.Bold = 1;
                        font.Size = 12f;
                        font.Italic = 0;
                        format.SpaceAfter = 0f;
                    }
                    else
                    {
                        font.Bold = 1;
                        font.Size = 13f;
                        font.Italic = 0;
                        format.SpaceAfter = 6f;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Styles row two of the header and needs at least two rows. Left-cell lines are centred in
        /// font Strings.iy(): the first at a heading size, the rest smaller, and italic only in
        /// compact mode. Right-cell lines are all italic, centred and not bold.
        /// </summary>
        public static void FormatBodyRow(Table table)
        {
            try
            {
                if (table == null || table.Rows.Count < 2) { return; }
                Cell left = table.Cell(2, 1);
                Cell right = table.Cell(2, 2);
                left.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                right.VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalTop;
                try { ClearCellPadding(left); } catch { }
                try { ClearCellPadding(right); } catch { }
                RemoveSeparatorParagraphs(left);
                RemoveSeparatorParagraphs(right);

                Document document = table.Range.Document;
                bool compact = UserSettings.IsCompactMode() || DocumentChecker.HasCoverSection(document);
                // When DocumentChecker.ValidateDocument rejects the document, secondary lines are
                // removed from row two left before styling.
                bool valid = DocumentChecker.ValidateDocument(document);
                if (!valid)
                {
                    RemoveSecondaryLines(left);
                }

                // index numbers the non-blank left lines. The first gets FontSizeSidebar or
                // FontSizeHeading3 with 3 points before; later ones get FontSizeLabel or
                // FontSizeHeading5 with 2 points before.
                int index = 0;
                foreach (Paragraph paragraph in left.Range.Paragraphs)
                {
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (string.IsNullOrEmpty(text)) { continue; }
                    index++;
                    paragraph.Range.Font.Name = Strings.iy();
                    ParagraphFormat format = paragraph.Range.ParagraphFormat;
                    format.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    format.LeftIndent = 0f;
                    format.RightIndent = 0f;
                    format.FirstLineIndent = 0f;
                    format.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    format.SpaceAfter = 0f;
                    Font font = paragraph.Range.Font;
                    if (index == 1)
                    {
                        font.Size = compact ? UserSettings.FontSizeSidebar() : UserSettings.FontSizeHeading3();
                        font.Bold = 0;
                        font.Italic = 0;
                        format.SpaceBefore = 3f;
                    }
                    else
                    {
                        font.Size = compact ? UserSettings.FontSizeLabel() : UserSettings.FontSizeHeading5();
                        font.Bold = 0;
                        font.Italic = compact ? -1 : 0;
                        format.SpaceBefore = 2f;
                    }
                }

                // Every non-blank right-cell line gets the same italic style, sized FontSizeLink
                // in compact mode and FontSizeHeading4 otherwise.
                foreach (Paragraph paragraph in right.Range.Paragraphs)
                {
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (string.IsNullOrEmpty(text)) { continue; }
                    Font font = paragraph.Range.Font;
                    font.Name = Strings.iy();
                    font.Size = compact ? UserSettings.FontSizeLink() : UserSettings.FontSizeHeading4();
                    font.Bold = 0;
                    font.Italic = -1;
                    font.Underline = WdUnderline.wdUnderlineNone;
                    ParagraphFormat format = paragraph.Range.ParagraphFormat;
                    format.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    format.LeftIndent = 0f;
                    format.RightIndent = 0f;
                    format.FirstLineIndent = 0f;
                    format.SpaceBefore = 3f;
                    format.SpaceAfter = 0f;
                    format.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Finds the title paragraph and the first body paragraph above the signature area, and
        /// leaves exactly one styled blank paragraph between them. Returns the number of paragraphs
        /// inserted or deleted. The title becomes centred, bold and sized by FontSizeFootnote, and
        /// the body loses its space before.
        /// </summary>
        public static int FormatTitleBlock(Document document)
        {
            if (document == null) { return 0; }
            int count = 0;
            try
            {
                int limit = document.Content.End;
                foreach (Table table in document.Tables)
                {
                    // The limit is the start of the first table beginning after character 250
                    // whose text contains one of six markers; without one, the search covers the
                    // whole document. Tables starting at or before 250 never set the limit.
                    if (table.Range.Start <= 250) { continue; }
                    string tableText = table.Range.Text;
                    if (tableText.IndexOf(Strings.GM(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tableText.IndexOf(Strings.BI(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tableText.IndexOf(Strings.Bh(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tableText.IndexOf(Strings.fC(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tableText.IndexOf(Strings.fB(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        tableText.IndexOf(Strings.fb(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        limit = table.Range.Start;
                        break;
                    }
                }

                Paragraph title = null;
                Paragraph body = null;
                bool reachedBody = false;

                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    // Paragraphs at or past the limit end the scan; paragraphs inside tables and
                    // blank ones are skipped.
                    if (paragraph.Range.Start >= limit) { break; }
                    if (paragraph.Range.Tables.Count > 0) { continue; }

                    string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : Strings.A();
                    if (string.IsNullOrEmpty(text)) { continue; }

                    string upperText = DocumentChecker.CleanText(text).ToUpper();

                    // The first paragraph whose upper-cased text starts with one of ten prefixes
                    // becomes the title; only the first such paragraph is taken.
                    if (!reachedBody && title == null)
                    {
                        if (upperText.StartsWith(Strings.CI()) ||
                            upperText.StartsWith(Strings.Cg()) ||
                            upperText.StartsWith(Strings.cm()) ||
                            upperText.StartsWith(Strings.BI()) ||
                            upperText.StartsWith(Strings.BK()) ||
                            upperText.StartsWith(Strings.Bh()) ||
                            upperText.StartsWith(Strings.BJ()) ||
                            upperText.StartsWith(Strings.r()) ||
                            upperText.StartsWith(Strings.NP()) ||
                            upperText.StartsWith(Strings.Np()))
                        {
                            title = paragraph;
                            continue;
                        }
                    }

                    // Body detection ignores leading hyphens, en and em dashes, spaces and tabs.
                    // The first paragraph starting with Strings.Fw(), Strings.HC() or Strings.Hc()
                    // ends the scan, so the title is found only if it comes before the body.
                    string trimmed = text.TrimStart('-', '–', '—', ' ', '\t');
                    if (trimmed.StartsWith(Strings.Fw(), StringComparison.OrdinalIgnoreCase) ||
                        trimmed.StartsWith(Strings.HC(), StringComparison.OrdinalIgnoreCase) ||
                        trimmed.StartsWith(Strings.Hc(), StringComparison.OrdinalIgnoreCase))
                    {
                        reachedBody = true;
                        if (body == null)
                        {
                            body = paragraph;
                            break;
                        }
                    }
                }

                // Both title and body are needed; otherwise nothing is changed and 0 is returned.
                if (title != null && body != null)
                {
                    title.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    title.Range.Font.Bold = 1;
                    title.Range.Font.Size = UserSettings.FontSizeFootnote();
                    title.Format.SpaceBefore = 6;
                    title.Format.SpaceAfter = 0;

                    // Blank paragraphs lying strictly between title and body are collected.
                    List<Paragraph> blanks = new List<Paragraph>();
                    foreach (Paragraph paragraph in document.Paragraphs)
                    {
                        if (paragraph.Range.Start <= title.Range.Start) { continue; }
                        if (paragraph.Range.Start >= body.Range.Start) { break; }

                        string text = paragraph.Range.Text != null ? paragraph.Range.Text.Trim() : Strings.A();
                        if (string.IsNullOrEmpty(text)) { blanks.Add(paragraph); }
                    }

                    if (blanks.Count == 0)
                    {
                        // With no blank line between them, one is inserted by InsertBefore at a
                        // collapsed range at the body start. The range expands over the inserted
                        // text, so Paragraphs[1] is the new blank paragraph. That paragraph gets
                        // font Strings.iy() at 13 points, single spacing and no space around it.
                        Range insertion = document.Range(body.Range.Start, body.Range.Start);
                        insertion.InsertBefore(Strings.a());
                        Paragraph spacer = insertion.Paragraphs[1];
                        spacer.Format.SpaceBefore = 0;
                        spacer.Format.SpaceAfter = 0;
                        spacer.Format.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                        spacer.Range.Font.Name = Strings.iy();
                        spacer.Range.Font.NameAscii = Strings.iy();
                        spacer.Range.Font.NameBi = Strings.iy();
                        spacer.Range.Font.NameOther = Strings.iy();
                        spacer.Range.Font.Size = 13;
                        spacer.Range.Font.Bold = 0;
                        spacer.Range.Font.Italic = 0;
                        count++;
                    }
                    else
                    {
                        // Otherwise the first blank gets the same styling and every further blank
                        // is deleted. Each deletion adds to the count, and the restyle does not.
                        try
                        {
                            blanks[0].Format.SpaceBefore = 0;
                            blanks[0].Format.SpaceAfter = 0;
                            blanks[0].Format.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                            blanks[0].Range.Font.Name = Strings.iy();
                            blanks[0].Range.Font.NameAscii = Strings.iy();
                            blanks[0].Range.Font.NameBi = Strings.iy();
                            blanks[0].Range.Font.NameOther = Strings.iy();
                            blanks[0].Range.Font.Size = 13;
                            blanks[0].Range.Font.Bold = 0;
                            blanks[0].Range.Font.Italic = 0;
                        }
                        catch { }

                        for (int j = 1; j < blanks.Count; j++)
                        {
                            try
                            {
                                blanks[j].Range.Delete();
                                count++;
                            }
                            catch { }
                        }
                    }

                    // body.Format.SpaceBefore is cleared so only the blank line separates it from
                    // the title.
                    body.Format.SpaceBefore = 0;
                }
            }
            catch
            { }
            return count;
        }

        /// <summary>
        /// Comparison for sorting records by Start in descending order: second is compared with
        /// first, so the later start comes first.
        /// </summary>
        private static int CompareByStartDescending(RecordInfo first, RecordInfo second)
        {
            return second.Start().CompareTo(first.Start());
        }

        /// <summary>
        /// True when the upper-cased label starts with neither Strings.NW() nor Strings.nC() and is
        /// not exactly Strings.fw(). A null label counts as Strings.A().
        /// </summary>
        private static bool IsRegularLabel(RecordInfo record)
        {
            string label = (record.Label() ?? Strings.A()).ToUpper();
            return !label.StartsWith(Strings.NW()) && !label.StartsWith(Strings.nC()) && label != Strings.fw();
        }

        /// <summary>
        /// Null-tolerant check that Category contains Strings.rn().
        /// </summary>
        private static bool HasMarkedCategory(RecordInfo record)
        {
            return record.Category() != null && record.Category().Contains(Strings.rn());
        }

        /// <summary>
        /// The label checks here are ordinal and case-sensitive: prefix Strings.Nw(), Strings.fw()
        /// or Strings.NY(), or exactly Strings.nU() or Strings.OB().
        /// </summary>
        private static bool MatchesHeadingLabel(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.Nw()) || label.StartsWith(Strings.fw()) || label.StartsWith(Strings.NY()) ||
                label == Strings.nU() || label == Strings.OB();
        }

        /// <summary>
        /// Case-insensitive test of whether the label starts with Strings.fH().
        /// </summary>
        private static bool StartsWithKnownPrefix(RecordInfo record)
        {
            return (record.Label() ?? Strings.A()).StartsWith(Strings.fH(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for a label equal to Strings.Hk() or a category containing Strings.nO().
        /// </summary>
        private static bool MatchesFirstTerm(RecordInfo record)
        {
            return (record.Label() ?? Strings.A()) == Strings.Hk() || (record.Category() != null && record.Category().Contains(Strings.nO()));
        }

        /// <summary>
        /// Upper-cases the label, then tests seven prefixes with culture-sensitive StartsWith.
        /// </summary>
        private static bool MatchesSectionPrefix(RecordInfo record)
        {
            string label = (record.Label() ?? Strings.A()).ToUpper();
            return label.StartsWith(Strings.Ov()) || label.StartsWith(Strings.Ou()) || label.StartsWith(Strings.Fj()) ||
                label.StartsWith(Strings.ex()) || label.StartsWith(Strings.rO()) || label.StartsWith(Strings.ro()) ||
                label.StartsWith(Strings.rP());
        }

        /// <summary>
        /// Label prefix Strings.z(), or a category containing both Strings.rp() and Strings.oa().
        /// </summary>
        private static bool MatchesGroupOne(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.z()) || (record.Category() != null && record.Category().Contains(Strings.rp()) && record.Category().Contains(Strings.oa())); }

        private static bool MatchesGroupOneAlt(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.z()) || (record.Category() != null && record.Category().Contains(Strings.rp()) && record.Category().Contains(Strings.oa())); }

        /// <summary>
        /// Label prefix Strings.rQ(), or a category containing both Strings.rq() and Strings.oa().
        /// </summary>
        private static bool MatchesGroupTwo(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.rQ()) || (record.Category() != null && record.Category().Contains(Strings.rq()) && record.Category().Contains(Strings.oa())); }

        private static bool MatchesGroupTwoAlt(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.rQ()) || (record.Category() != null && record.Category().Contains(Strings.rq()) && record.Category().Contains(Strings.oa())); }

        /// <summary>
        /// Label prefix Strings.Oz(), or a category containing both Strings.oA() and Strings.oa().
        /// </summary>
        private static bool MatchesGroupThree(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.Oz()) || (record.Category() != null && record.Category().Contains(Strings.oA()) && record.Category().Contains(Strings.oa())); }

        private static bool MatchesGroupThreeAlt(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.Oz()) || (record.Category() != null && record.Category().Contains(Strings.oA()) && record.Category().Contains(Strings.oa())); }

        private static bool MatchesGroupThreeCopy(RecordInfo record) { return (record.Label() ?? Strings.A()).StartsWith(Strings.Oz()) || (record.Category() != null && record.Category().Contains(Strings.oA()) && record.Category().Contains(Strings.oa())); }

        /// <summary>
        /// Two stages. First the record needs label Strings.bb(), name Strings.CP(), or a label
        /// ending in Strings.rR(); then its category must contain one of five texts. A null
        /// category, or a record failing the first stage, gives false.
        /// </summary>
        private static bool MatchesSignatureBlock(RecordInfo record)
        {
            if (record.Label() == Strings.bb() || record.Name() == Strings.CP() || (record.Label() ?? Strings.A()).EndsWith(Strings.rR()))
            {
                if (record.Category() != null)
                {
                    return record.Category().Contains(Strings.rr()) || record.Category().Contains(Strings.rS()) || record.Category().Contains(Strings.rs()) ||
                        record.Category().Contains(Strings.rT()) || record.Category().Contains(Strings.rt());
                }
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive test of whether the label starts with Strings.rU() or Strings.ru().
        /// </summary>
        private static bool MatchesLabelPairOne(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.rU(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.ru(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Five case-insensitive label prefixes, or a category containing Strings.oA() on its own,
        /// with no Strings.oa() required.
        /// </summary>
        private static bool MatchesLabelSetOne(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.rV(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rv(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rW(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rw(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rX(), StringComparison.OrdinalIgnoreCase) ||
                (record.Category() != null && record.Category().Contains(Strings.oA()));
        }

        private static bool MatchesLabelTwo(RecordInfo record)
        {
            return (record.Label() ?? Strings.A()).StartsWith(Strings.rx(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesLabelThree(RecordInfo record)
        {
            return (record.Label() ?? Strings.A()).StartsWith(Strings.rY(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive test of the label against five prefixes; a null label counts as
        /// Strings.A().
        /// </summary>
        private static bool MatchesLabelSetTwo(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.ry(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rZ(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.rz(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.SA(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.Sa(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesLabelSetThree(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.NX(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.SB(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.Nx(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passes the raw range text, paragraph mark included, to DocumentChecker.IsClosingText.
        /// </summary>
        private static bool IsClosingParagraph(Paragraph paragraph)
        {
            return DocumentChecker.IsClosingText(paragraph.Range.Text);
        }

        private static bool MatchesLabelPairTwo(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.Sb()) || label.StartsWith(Strings.SC());
        }

        /// <summary>
        /// Label exactly Strings.bi(), or a category containing Strings.Sc() or Strings.SD().
        /// </summary>
        private static bool MatchesStampCategory(RecordInfo record) { return record.Label() == Strings.bi() || (record.Category() != null && (record.Category().Contains(Strings.Sc()) || record.Category().Contains(Strings.SD()))); }

        private static bool MatchesFirstTermAlt(RecordInfo record)
        {
            return (record.Label() ?? Strings.A()) == Strings.Hk() || (record.Category() != null && record.Category().Contains(Strings.nO()));
        }

        private static bool MatchesLabelPairThree(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.StartsWith(Strings.NY(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.Sa(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Label equal to Strings.Ii() ignoring case, or starting with Strings.NX().
        /// </summary>
        private static bool MatchesLabelPairFour(RecordInfo record)
        {
            string label = record.Label() ?? Strings.A();
            return label.Equals(Strings.Ii(), StringComparison.OrdinalIgnoreCase) ||
                label.StartsWith(Strings.NX(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mutable box around a Document, shared by RangeChecker, DocumentMatcher and
        /// MatchCollector, so one assignment of Document is seen by all three.
        /// </summary>
        private sealed class DocumentHolder
        {
            public Document Document;
        }

        /// <summary>
        /// Position test backed by Word, with excludedRanges as the fallback when the Interop call
        /// throws; sourceName is the guard text passed to ReplaceIfPresent.
        /// </summary>
        private sealed class RangeChecker
        {
            public DocumentHolder holder;
            public string sourceName;
            public List<Tuple<int, int>> excludedRanges;

            /// <summary>
            /// Asks Word whether position is within a table. If that call throws, position counts when
            /// it falls in any half-open range [Item1, Item2) of excludedRanges. Example: with
            /// (100, 200), 100 counts and 200 does not.
            /// </summary>
            public bool IsInTable(int position)
            {
                try
                {
                    return (bool)holder.Document.Range(position, position).get_Information(WdInformation.wdWithInTable);
                }
                catch
                {
                    for (int i = 0; i < excludedRanges.Count; i++)
                    {
                        if (position >= excludedRanges[i].Item1 && position < excludedRanges[i].Item2) { return true; }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds six regexes and a seenMatches set that persists across calls. CollectMatches runs
        /// every regex over one text and rewrites each new match in the document.
        /// </summary>
        private sealed class DocumentMatcher
        {
            public RangeChecker checker;
            public DocumentHolder documentHolder;
            public Regex firstPattern;
            public Regex italicPattern;
            public Regex quotePattern;
            public Regex dashPattern;
            public Regex datePattern;
            public Regex namePattern;
            public HashSet<string> seenMatches;

            /// <summary>
            /// Texts starting with Strings.fD() or Strings.gT(), or containing any of four other
            /// marker texts, are ignored. The regexes run in a fixed order and seenMatches is
            /// shared, so a value found by an earlier regex is never rewritten by a later one.
            /// </summary>
            public void CollectMatches(string text)
            {
                MatchCollector collector = new MatchCollector();
                collector.owner = this;
                collector.rangeChecker = checker;
                collector.documentHolder = documentHolder;
                collector.text = text;
                if (string.IsNullOrEmpty(collector.text)) { return; }
                collector.text = collector.text.Trim();
                if (collector.text.StartsWith(Strings.fD()) || collector.text.StartsWith(Strings.gT()) ||
                    collector.text.Contains(Strings.hJ()) || collector.text.Contains(Strings.Bby()) ||
                    collector.text.Contains(Strings.hj()))
                {
                    return;
                }
                if (collector.text.Contains(Strings.af())) { return; }

                // Only italicPattern is passed true, which replaces the captured prefix with the
                // fixed Strings.BCb().
                Action<Regex, bool> addMatches = collector.AddMatches;
                addMatches(firstPattern, false);
                addMatches(italicPattern, true);
                addMatches(quotePattern, false);
                addMatches(dashPattern, false);
                addMatches(datePattern, false);
                addMatches(namePattern, false);
            }

            /// <summary>
            /// Per-call state for CollectMatches: the trimmed text, plus references to the owner's
            /// set, the shared holder and the checker.
            /// </summary>
            private sealed class MatchCollector
            {
                public DocumentMatcher owner;
                public RangeChecker rangeChecker;
                public DocumentHolder documentHolder;
                public string text;

                /// <summary>
                /// For each match of pattern in text, the trimmed value is recorded in seenMatches before
                /// any replacement. Each value is therefore tried once per DocumentMatcher, even
                /// when the replacement finds nothing. The replacement is the prefix, Strings.fU()
                /// and trimmed group 2; the prefix is Strings.BCb() when fixedPrefix is true and group 1
                /// upper-cased otherwise.
                /// </summary>
                public void AddMatches(Regex pattern, bool fixedPrefix)
                {
                    foreach (Match match in pattern.Matches(text))
                    {
                        string value = match.Value.Trim();
                        if (owner.seenMatches.Contains(value)) { continue; }
                        owner.seenMatches.Add(value);
                        string prefix = fixedPrefix ? Strings.BCb() : match.Groups[1].Value.ToUpper();
                        string rest = match.Groups[2].Value.Trim();
                        string replacement = prefix + Strings.fU() + rest;
                        // ReplaceIfPresent gets rangeChecker.sourceName as its guard text. When
                        // that text is non-null and lacks the value, the document is not searched.
                        // With a null sourceName every value is replaced, case-sensitively, across
                        // the main story.
                        ReplaceIfPresent(documentHolder.Document, value, replacement, rangeChecker.sourceName);
                    }
                }
            }
        }
    }
}
