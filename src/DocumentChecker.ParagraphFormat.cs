/*
 * Checks the formatting of Word paragraphs and adds each problem found as a RecordInfo to a list
 * the caller owns. CollectFormatIssues walks the paragraphs of a range and gathers a contiguous
 * block until it meets an end marker or a stop condition. It then asks FindContentStart where the
 * header lines end and the content begins, and applies different bold, pattern and font-size rules
 * to each side. FindContentStart scores every split point against header templates from
 * UserSettings, then falls back through simpler heuristics built on IsSectionHeading and
 * IsClosingText. CheckParagraphFormat applies text-pattern, size and style checks to one paragraph
 * on its own. Both collectors swallow exceptions, so a failure ends collection but keeps the
 * records already added.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using System.Drawing;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Returns the index of the first paragraph treated as content; the paragraphs before it
        /// count as header. For a non-empty list the result lies in 0..Count-1, and it is 0 for
        /// null, empty or single-paragraph input. inQuote chooses which pair of UserSettings
        /// templates is used as the leading and trailing text.
        /// </summary>
        public static int FindContentStart(System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph> paragraphs, bool inQuote)
        {
            if (paragraphs == null || paragraphs.Count == 0) return 0;
            if (paragraphs.Count == 1) return 0;

            // The leading template is compared with the text before a split point, and the
            // trailing template mostly with the text from the split point on. A null setting is
            // replaced by LocalizedStrings.A() before splitting.
            string leadingTemplate = inQuote ? UserSettings.PrintHeaderLeft() : UserSettings.HeaderLeft();
            string trailingTemplate = inQuote ? UserSettings.PrintHeaderCenter() : UserSettings.HeaderCenter();

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries gives the same lines for
            // CRLF, CR and LF endings. Lines that become empty after CleanText and Trim are
            // dropped below, so template line counts ignore blank lines.
            string[] leadingLines = (leadingTemplate ?? DocumentStrings.LocalizedStrings.A()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] trailingLines = (trailingTemplate ?? DocumentStrings.LocalizedStrings.A()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            var leadingParts = new System.Collections.Generic.List<string>();
            foreach (var line in leadingLines) {
                string cleaned = CleanText(line).Trim();
                if (cleaned.Length > 0) leadingParts.Add(cleaned);
            }
            var trailingParts = new System.Collections.Generic.List<string>();
            foreach (var line in trailingLines) {
                string cleaned = CleanText(line).Trim();
                if (cleaned.Length > 0) trailingParts.Add(cleaned);
            }

            // Unlike the template lines, paragraph texts are kept even when empty, so indexes into
            // texts stay aligned with the paragraphs list.
            var texts = new System.Collections.Generic.List<string>();
            foreach (System.Object item in paragraphs) {
                Microsoft.Office.Interop.Word.Paragraph paragraph = (Microsoft.Office.Interop.Word.Paragraph)item;
                string text = CleanText(paragraph.Range.Text).Trim();
                texts.Add(text);
            }
            int count = texts.Count;

            // The joined forms drop line boundaries, replace B() with A() and upper-case the text,
            // so whole-block comparisons ignore line splits and case. The line-by-line checks
            // further down keep line boundaries.
            string leadingJoined = string.Concat(leadingParts).Replace(DocumentStrings.LocalizedStrings.B(), DocumentStrings.LocalizedStrings.A()).ToUpperInvariant();
            string trailingJoined = string.Concat(trailingParts).Replace(DocumentStrings.LocalizedStrings.B(), DocumentStrings.LocalizedStrings.A()).ToUpperInvariant();

            int bestIndex = -1;
            int bestScore = -1;
            // Each index is a candidate split: before holds texts[0..index) and after holds
            // texts[index..count). Example: four paragraphs and a two-line trailing template equal
            // to the last two texts. At index 2 the after block equals the joined template (+5000)
            // and matches line by line (+10000), so index 2 scores at least 15000.
            for (int index = 0; index < count; index++)
            {
                System.Collections.Generic.List<string> before = new System.Collections.Generic.List<string>();
                for (int i = 0; i < index; i++) before.Add(texts[i]);
                System.Collections.Generic.List<string> after = new System.Collections.Generic.List<string>();
                for (int i = index; i < count; i++) after.Add(texts[i]);

                string beforeJoined = string.Concat(before).Replace(DocumentStrings.LocalizedStrings.B(), DocumentStrings.LocalizedStrings.A()).ToUpperInvariant();
                string afterJoined = string.Concat(after).Replace(DocumentStrings.LocalizedStrings.B(), DocumentStrings.LocalizedStrings.A()).ToUpperInvariant();

                // Score candidate at index
                int score = 0;
                // A partial trailing match counts only when after has exactly as many paragraphs
                // as the template has lines and either joined string contains the other.
                if (!string.IsNullOrEmpty(trailingJoined))
                {
                    if (afterJoined == trailingJoined) score += 5000;
                    else if (after.Count == trailingParts.Count)
                    {
                        if (afterJoined.Contains(trailingJoined) || trailingJoined.Contains(afterJoined)) score += 1000;
                    }
                }

                // A before block equal to the trailing template scores 5500, which is more than
                // the 5000 for an exact trailing match after the split. Index 0 is excluded
                // because its before block is empty.
                if (index > 0 && !string.IsNullOrEmpty(trailingJoined) && beforeJoined == trailingJoined) score += 5500;

                string beforeText = beforeJoined;
                if (!string.IsNullOrEmpty(leadingJoined))
                {
                    // At index 0 beforeText is empty, and every string contains the empty string.
                    // So whenever the leading template is not empty, index 0 always gains 800
                    // here.
                    if (beforeText == leadingJoined) score += 4000;
                    else if (beforeText.Contains(leadingJoined) || leadingJoined.Contains(beforeText)) score += 800;
                }
                else
                {
                    // With no leading template, only index 0 is adjusted: a section heading in any
                    // later paragraph lowers its score by 5000, otherwise it gains 500.
                    if (index == 0)
                    {
                        bool hasHeadingLater = false;
                        for (int i = 1; i < count; i++)
                        {
                            if (IsSectionHeading(texts[i].ToUpperInvariant()))
                            {
                                hasHeadingLater = true;
                                break;
                            }
                        }
                        if (hasHeadingLater) score -= 5000;
                        else score += 500;
                    }
                }

                // Exact paragraph-by-paragraph comparisons (high-priority)
                if (trailingParts.Count > 0 && after.Count == trailingParts.Count)
                {
                    // Compares cleaned paragraph texts with the template lines case-insensitively,
                    // but without the B()-to-A() replacement used for the joined forms. Every line
                    // must match to add 10000.
                    bool allMatch = true;
                    for (int i = 0; i < after.Count; i++)
                    {
                        if (!string.Equals(after[i], trailingParts[i], StringComparison.OrdinalIgnoreCase)) { allMatch = false; break; }
                    }
                    if (allMatch) score += 10000;
                }
                // The same line-by-line test on the before block adds 5000. It needs the before
                // block to have exactly as many paragraphs as the leading template has lines.
                if (leadingParts.Count > 0 && before.Count == leadingParts.Count)
                {
                    bool allMatch = true;
                    for (int i = 0; i < before.Count; i++)
                    {
                        if (!string.Equals(before[i], leadingParts[i], StringComparison.OrdinalIgnoreCase)) { allMatch = false; break; }
                    }
                    if (allMatch) score += 5000;
                }

                // The strict greater-than keeps the earliest index when scores tie.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestIndex = index;
                }
            }

            // Scores below 4000 are too weak to decide. The fallbacks below then run in order, and
            // the first one that applies gives the result.
            if (bestScore >= 4000 && bestIndex >= 0) return bestIndex;

            if (trailingParts.Count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    // NameMatcher holds the candidate text so that its Matches method can be
                    // passed as a Predicate to List.Exists over the leading lines.
                    NameMatcher matcher = new NameMatcher();
                    matcher.Target = texts[index];
                    if (string.IsNullOrEmpty(matcher.Target)) continue;
                    bool matchesTrailing = string.Equals(trailingParts[0], matcher.Target, StringComparison.OrdinalIgnoreCase);
                    bool matchesLeading = leadingParts.Exists(new Predicate<string>(matcher.Matches));

                    // A paragraph is taken as the start when it equals the first trailing line
                    // (ignoring case), matches no leading line and has no section heading after
                    // it. Otherwise the scan moves to the next paragraph.
                    if (matchesTrailing && !matchesLeading)
                    {
                        bool hasHeadingLater = false;
                        for (int i = index + 1; i < count; i++)
                        {
                            if (IsSectionHeading(texts[i].ToUpperInvariant()))
                            {
                                hasHeadingLater = true;
                                break;
                            }
                        }
                        if (!hasHeadingLater) return index;
                    }
                }
            }

            // Outside quote mode, index 0 is chosen when the first paragraph starts with one of
            // four markers and either equals that marker or is followed by a paragraph beginning
            // with one of the listed prefixes. IsClosingText tests for the same four markers.
            if (!inQuote && count >= 2)
            {
                string first = texts[0].ToUpperInvariant();
                string second = texts[1].ToUpperInvariant();

                bool startsAtTop = (
                    (first.StartsWith(DocumentStrings.LocalizedStrings.CH()) || first.StartsWith(DocumentStrings.LocalizedStrings.Dw()) || first.StartsWith(DocumentStrings.LocalizedStrings.Ch()) || first.StartsWith(DocumentStrings.LocalizedStrings.DX())) &&
                    (first == DocumentStrings.LocalizedStrings.CH() || first == DocumentStrings.LocalizedStrings.Dw() || first == DocumentStrings.LocalizedStrings.Ch() || first == DocumentStrings.LocalizedStrings.DX() || second.StartsWith(DocumentStrings.LocalizedStrings.Dx()) || second.StartsWith(DocumentStrings.LocalizedStrings.DY()) || second.StartsWith(DocumentStrings.LocalizedStrings.Dy()) || second.StartsWith(DocumentStrings.LocalizedStrings.DZ()) || second.StartsWith(DocumentStrings.LocalizedStrings.Dz()) || second.StartsWith(DocumentStrings.LocalizedStrings.dA()) || second.StartsWith(DocumentStrings.LocalizedStrings.da()) || second.StartsWith(DocumentStrings.LocalizedStrings.dB()) || second.StartsWith(DocumentStrings.LocalizedStrings.db()) || second.StartsWith(DocumentStrings.LocalizedStrings.dC()) || second.StartsWith(DocumentStrings.LocalizedStrings.dc()) || second.StartsWith(DocumentStrings.LocalizedStrings.dD()))
                );
                if (startsAtTop) return 0;
            }

            // Scans backwards and stops at the last section heading in the list. Index 0 is left
            // out here and handled separately below.
            for (int index = count - 1; index >= 1; index--)
            {
                string text = texts[index].ToUpperInvariant();
                if (IsSectionHeading(text)) return index;
            }

            // Reached only when no paragraph after the first is a heading. If the first paragraph
            // is a heading and not closing text, the whole list counts as content.
            string firstText = texts[0].ToUpperInvariant();
            bool firstIsHeading = IsSectionHeading(firstText);
            bool firstIsClosing = IsClosingText(firstText);
            if (firstIsHeading && !firstIsClosing)
            {
                return 0;
            }

            // Otherwise only the last paragraph counts as content.
            return count - 1;
        }
        /// <summary>
        /// Null or empty gives false. Otherwise the trimmed text is tested with StartsWith, which
        /// is culture-sensitive without a comparison argument, and with Equals, which is ordinal.
        /// Neither ignores case, so callers upper-case the text first.
        /// </summary>
        public static bool IsSectionHeading(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            text = text.Trim();
            return text.StartsWith(DocumentStrings.LocalizedStrings.t()) || text.StartsWith(DocumentStrings.LocalizedStrings.dd()) || text.Equals(DocumentStrings.LocalizedStrings.dE()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.de()) || text.StartsWith(DocumentStrings.LocalizedStrings.dF()) || text.Equals(DocumentStrings.LocalizedStrings.df()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.dG()) || text.StartsWith(DocumentStrings.LocalizedStrings.S()) || text.StartsWith(DocumentStrings.LocalizedStrings.dg()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.dH()) || text.StartsWith(DocumentStrings.LocalizedStrings.dh()) || text.StartsWith(DocumentStrings.LocalizedStrings.dI()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.di()) || text.StartsWith(DocumentStrings.LocalizedStrings.dJ()) || text.StartsWith(DocumentStrings.LocalizedStrings.dj()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.dK()) || text.StartsWith(DocumentStrings.LocalizedStrings.dk()) || text.StartsWith(DocumentStrings.LocalizedStrings.dL()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.dl()) || text.StartsWith(DocumentStrings.LocalizedStrings.dM()) || text.StartsWith(DocumentStrings.LocalizedStrings.dm()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.dN()) || text.StartsWith(DocumentStrings.LocalizedStrings.dn()) || text.StartsWith(DocumentStrings.LocalizedStrings.dO()) ||
                   text.StartsWith(DocumentStrings.LocalizedStrings.@do());
        }
        /// <summary>
        /// Null or empty gives false. Otherwise it is true when the trimmed text starts with dP()
        /// or contains any of the other strings anywhere, not only at the start.
        /// </summary>
        public static bool IsClosingText(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            text = text.Trim();
            return text.Contains(DocumentStrings.LocalizedStrings.T()) || text.StartsWith(DocumentStrings.LocalizedStrings.dP()) || text.Contains(DocumentStrings.LocalizedStrings.CH()) || text.Contains(DocumentStrings.LocalizedStrings.Dw()) || text.Contains(DocumentStrings.LocalizedStrings.Ch()) || text.Contains(DocumentStrings.LocalizedStrings.DX()) || text.Contains(DocumentStrings.LocalizedStrings.s()) ||
                   text.Contains(DocumentStrings.LocalizedStrings.dp()) || text.Contains(DocumentStrings.LocalizedStrings.dQ()) || text.Contains(DocumentStrings.LocalizedStrings.dq());
        }
        /// <summary>
        /// Builds the leading block of the range, reports a missing end marker, and checks header
        /// and content paragraphs under separate rules. An exception ends the work silently and
        /// keeps the records already added.
        /// </summary>
        private static void CollectFormatIssues(Microsoft.Office.Interop.Word.Range range, System.Collections.Generic.List<RecordInfo> issues)
        {
            try
            {
                var blockParagraphs = new System.Collections.Generic.List<Microsoft.Office.Interop.Word.Paragraph>();
                bool endMarkerFound = false;
                // Empty paragraphs are skipped rather than ending the block, so block indexes need
                // not match paragraph positions in the range.
                foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in range.Paragraphs)
                {
                    string text = CleanText(paragraph.Range.Text).Trim();
                    if (string.IsNullOrEmpty(text)) continue;

                    // The end marker closes the block and is not part of it. The equality test is
                    // already covered by Contains.
                    if (text == DocumentStrings.LocalizedStrings.dR() || text.Contains(DocumentStrings.LocalizedStrings.dR()))
                    {
                        endMarkerFound = true;
                        break;
                    }

                    // Any of these conditions, including text that fails the dU() pattern, ends
                    // the block without the end marker, which leads to the missing-marker record
                    // below.
                    if (text.StartsWith(DocumentStrings.LocalizedStrings.Dc(), StringComparison.OrdinalIgnoreCase) ||
                        text.StartsWith(DocumentStrings.LocalizedStrings.DD(), StringComparison.OrdinalIgnoreCase) ||
                        text.ToLower().StartsWith(DocumentStrings.LocalizedStrings.dr()) ||
                        text.ToLower().StartsWith(DocumentStrings.LocalizedStrings.Q()) ||
                        text.Contains(DocumentStrings.LocalizedStrings.dS()) ||
                        text.Contains(DocumentStrings.LocalizedStrings.ds()) ||
                        text.Contains(DocumentStrings.LocalizedStrings.dT()) ||
                        text.Contains(DocumentStrings.LocalizedStrings.dt()) ||
                        !System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dU()))
                    {
                        break;
                    }
                    blockParagraphs.Add(paragraph);
                }

                // One record covering the whole range is added when the loop ran out or stopped
                // before the end marker. It quotes the last block paragraph, or du() when the
                // block is empty.
                if (!endMarkerFound)
                {
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), blockParagraphs.Count > 0 ? CleanText(blockParagraphs[blockParagraphs.Count - 1].Range.Text).Trim() : DocumentStrings.LocalizedStrings.du(), DocumentStrings.LocalizedStrings.dV(), DocumentStrings.LocalizedStrings.dv(), DocumentStrings.LocalizedStrings.dR(), DocumentStrings.LocalizedStrings.dW(), DocumentStrings.LocalizedStrings.CX(), range.Start, range.End));
                }

                // Passing true selects the print templates. With an empty block, FindContentStart
                // returns 0 and the loop below does nothing.
                int contentStart = FindContentStart(blockParagraphs, true);

                for (int index = 0; index < blockParagraphs.Count; index++)
                {
                    Microsoft.Office.Interop.Word.Paragraph paragraph = blockParagraphs[index];
                    string text = CleanText(paragraph.Range.Text).Trim();
                    if (string.IsNullOrEmpty(text)) continue;

                    CollectTermIssues(text, paragraph, issues);

                    // Paragraphs from contentStart on are checked as content and those before it
                    // as header, with opposite bold rules and different message and category
                    // strings (CX versus EC).
                    bool isContent = index >= contentStart;
                    if (isContent)
                    {
                        // Word's Font.Bold is 0 for no bold, -1 for all bold and wdUndefined for
                        // mixed. This test flags only content with no bold at all, while the
                        // header test (!= 0) flags both fully and partly bold text.
                        if (paragraph.Range.Font.Bold == 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dw(), DocumentStrings.LocalizedStrings.dX(), DocumentStrings.LocalizedStrings.dx(), text, DocumentStrings.LocalizedStrings.CX(), paragraph.Range.Start, paragraph.Range.End));
                        }
                        if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dy(), string.Format(DocumentStrings.LocalizedStrings.dZ(), text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.CX(), paragraph.Range.Start, paragraph.Range.End));
                        }

                        // The expected size is passed to GetFontSize as its fallback argument.
                        float actualSize = GetFontSize(paragraph.Range, UserSettings.FontSizeTableCell());
                        float expectedSize = UserSettings.FontSizeTableCell();
                        // A size is flagged only when it is outside 13.5–14.5 and also differs
                        // from the expected size by more than 0.4. Example with an expected size
                        // of 12: 12 passes, 11 is flagged, and 14 passes because it lies inside
                        // the band.
                        if ((actualSize < 13.5f || actualSize > 14.5f) && Math.Abs(actualSize - expectedSize) > 0.4f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dz(), string.Format(DocumentStrings.LocalizedStrings.EA(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Ea(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Cr(), actualSize), DocumentStrings.LocalizedStrings.CX(), paragraph.Range.Start, paragraph.Range.End));
                        }
                    }
                    else
                    {
                        // Header paragraphs must not be bold; their records use the EC() category
                        // instead of CX().
                        if (paragraph.Range.Font.Bold != 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dz(), DocumentStrings.LocalizedStrings.EB(), DocumentStrings.LocalizedStrings.Eb(), text, DocumentStrings.LocalizedStrings.EC(), paragraph.Range.Start, paragraph.Range.End));
                        }
                        if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dy(), string.Format(DocumentStrings.LocalizedStrings.Ec(), text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.EC(), paragraph.Range.Start, paragraph.Range.End));
                        }

                        // Header paragraphs use the same two-part size test against the header
                        // size setting.
                        float expectedSize = UserSettings.FontSizeTableHeader();
                        float actualSize = GetFontSize(paragraph.Range, expectedSize);
                        if (actualSize < 13.5f || actualSize > 14.5f)
                        {
                            if (Math.Abs(actualSize - expectedSize) > 0.4f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.dz(), string.Format(DocumentStrings.LocalizedStrings.ED(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Ea(), expectedSize), string.Format(DocumentStrings.LocalizedStrings.Cr(), actualSize), DocumentStrings.LocalizedStrings.EC(), paragraph.Range.Start, paragraph.Range.End));
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Checks one paragraph's text and formatting, whatever its place in a block, and adds
        /// records to issues. An exception ends the checks for that paragraph silently and keeps
        /// earlier records.
        /// </summary>
        private static void CheckParagraphFormat(Microsoft.Office.Interop.Word.Paragraph paragraph, System.Collections.Generic.List<RecordInfo> issues)
        {
            try
            {
                string text = CleanText(paragraph.Range.Text).Trim();

                if (text.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.p(), StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.Ed(), StringComparison.OrdinalIgnoreCase))
                {
                    // The excerpt is cut to the first 20 characters; the full text goes into a
                    // later argument.
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text.Length > 20 ? text.Substring(0, 20) : text, DocumentStrings.LocalizedStrings.Dg(), DocumentStrings.LocalizedStrings.EE(), DocumentStrings.LocalizedStrings.Ee(), text, DocumentStrings.LocalizedStrings.EF(), paragraph.Range.Start, paragraph.Range.End));
                }

                // Groups 1–3 of the Ef() match fill the EG() format to build the suggested
                // replacement. The suggestion also appears in the message between EH() and Dl(). A
                // group the pattern lacks yields an empty Value.
                System.Text.RegularExpressions.Match numberMatch = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.Ef());
                if (numberMatch.Success)
                {
                    string first = numberMatch.Groups[1].Value;
                    string second = numberMatch.Groups[2].Value;
                    string third = numberMatch.Groups[3].Value;
                    string suggestion = string.Format(DocumentStrings.LocalizedStrings.EG(), first, second, third);
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), numberMatch.Value, DocumentStrings.LocalizedStrings.Eg(), string.Concat(DocumentStrings.LocalizedStrings.EH(), suggestion, DocumentStrings.LocalizedStrings.Dl()), suggestion, numberMatch.Value, DocumentStrings.LocalizedStrings.EF(), paragraph.Range.Start, paragraph.Range.End));
                }

                // Only the first case-insensitive match is reported. Its group 1 is appended to
                // Ei() for the message and to EJ() for the suggestion.
                System.Text.RegularExpressions.Match termMatch = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.Eh(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (termMatch.Success)
                {
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), termMatch.Value, DocumentStrings.LocalizedStrings.EI(), (DocumentStrings.LocalizedStrings.Ei() + termMatch.Groups[1].Value) + DocumentStrings.LocalizedStrings.Dl(), DocumentStrings.LocalizedStrings.EJ() + termMatch.Groups[1].Value, termMatch.Value, DocumentStrings.LocalizedStrings.EF(), paragraph.Range.Start, paragraph.Range.End));
                }

                // The fallback of 14 lies inside the accepted band of 13.5 to 14.5. Unlike
                // CollectFormatIssues, there is no second tolerance check against a setting.
                float fontSize = GetFontSize(paragraph.Range, 14f);
                if (fontSize < 13.5f || fontSize > 14.5f)
                {
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.Ej(), DocumentStrings.LocalizedStrings.EK(), DocumentStrings.LocalizedStrings.DU(), string.Format(DocumentStrings.LocalizedStrings.Cr(), fontSize), DocumentStrings.LocalizedStrings.EF(), paragraph.Range.Start, paragraph.Range.End));
                }

                // Any nonzero value, including Word's mixed-formatting value, flags italic or
                // bold.
                if (paragraph.Range.Font.Italic != 0 || paragraph.Range.Font.Bold != 0)
                {
                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.Ej(), DocumentStrings.LocalizedStrings.Ek(), DocumentStrings.LocalizedStrings.EL(), DocumentStrings.LocalizedStrings.El(), DocumentStrings.LocalizedStrings.EF(), paragraph.Range.Start, paragraph.Range.End));
                }
            }
            catch { }
        }
    }
}
