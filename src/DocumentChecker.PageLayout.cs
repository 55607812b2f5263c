/*
 * Layout helpers and structural checks for a Word document, driven through the Word interop object
 * model. The position helpers find the first and last visible characters of a paragraph and read
 * Word's horizontal and vertical positions for them. The text classifiers decide whether a string
 * is a separator, a heading or a non-content line. The private checks each walk the document and
 * append RecordInfo entries to a shared list supplied by the caller: page size and margins, a
 * trailing blank page, runs of blank paragraphs, and tables wider than their text column. Blank
 * runs go through AddBlankRunIssue, which uses IsNonContentLine to choose the threshold. Each
 * check catches its own exceptions, so an interop failure stops only that check and keeps the
 * records already added.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Measures the span from the first to the last visible character, relative to the text
        /// boundary, and returns true only when the start is above zero and the right edge lies
        /// past it. The page-relative outputs are filled on a best-effort basis and can stay 0 even
        /// when the method returns true.
        /// </summary>
        public static bool TryGetParagraphBounds(Paragraph para, out float startX, out float endX, out float width, out float pageStartX, out float pageEndX)
        {
            startX = endX = width = pageStartX = pageEndX = 0f;
            if (para == null) return false;
            try
            {
                Microsoft.Office.Interop.Word.Characters chs = para.Range.Characters;
                if (chs == null || chs.Count == 0) return false;
                Microsoft.Office.Interop.Word.Range first = null; // 🚀 允许为 null
                // Scans forward for the first character that HasVisibleText accepts, so leading
                // spaces, tabs and paragraph marks are skipped; a character that throws is passed
                // over.
                for (int i = 1; i <= chs.Count; i++)
                {
                    try { string txt = chs[i].Text; if (HasVisibleText(txt)) { first = chs[i]; break; } } catch { }
                }

                if (first == null) return false;

                Microsoft.Office.Interop.Word.Range last = null; // 🚀 允许为 null
                for (int i = chs.Count; i >= 1; i--)
                {
                    try { string txt = chs[i].Text; if (HasVisibleText(txt)) { last = chs[i]; break; } } catch { }
                }

                if (last == null) return false;

                float startXRaw = Convert.ToSingle(first.get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary));
                // The last character is copied and collapsed to its end, so the position read is
                // that character's right edge rather than its left edge.
                Microsoft.Office.Interop.Word.Range dRange = last.Duplicate;
                dRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                float rightX = Convert.ToSingle(dRange.get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary));
                try { pageStartX = Convert.ToSingle(first.get_Information(WdInformation.wdHorizontalPositionRelativeToPage)); pageEndX = Convert.ToSingle(dRange.get_Information(WdInformation.wdHorizontalPositionRelativeToPage)); } catch { }
                if (startXRaw > 0 && rightX > startXRaw) { startX = startXRaw; endX = rightX; width = rightX - startXRaw; return true; }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Measures the last visual line of the paragraph, not the whole paragraph. It anchors on
        /// the last visible character, then picks the first visible character whose vertical
        /// position is within 4 points of it as the line start. For example, with page positions
        /// 100 and 300 it reports a width of 200 and centerX of 200.
        /// </summary>
        public static bool TryGetParagraphLineMetrics(Paragraph para, out float startX, out float endX, out float width, out float pageStartX, out float pageEndX, out float lineBottom, out float centerX)
        {
            startX = endX = width = pageStartX = pageEndX = lineBottom = centerX = 0f;
            if (para == null) return false;
            try
            {
                Microsoft.Office.Interop.Word.Characters chs = para.Range.Characters;
                if (chs == null || chs.Count == 0) return false;
                Microsoft.Office.Interop.Word.Range end = null; // 🚀 允许为 null
                for (int i = chs.Count; i >= 1; i--)
                {
                    try { string txt = chs[i].Text; if (HasVisibleText(txt)) { end = chs[i]; break; } } catch { }
                }

                // 🚀 诊断 3: 纯空白段落处理区
                if (end == null) return false;

                float lineY = Convert.ToSingle(end.get_Information(WdInformation.wdVerticalPositionRelativeToPage));
                // If no character is found on the same line, the line start falls back to the last
                // character itself.
                Microsoft.Office.Interop.Word.Range start = end;
                for (int i = 1; i <= chs.Count; i++)
                {
                    // The 4-point tolerance lets characters with small baseline shifts count as
                    // the same line; a character that throws is skipped.
                    try { string txt = chs[i].Text; if (HasVisibleText(txt)) { float cy = Convert.ToSingle(chs[i].get_Information(WdInformation.wdVerticalPositionRelativeToPage)); if (Math.Abs(cy - lineY) < 4f) { start = chs[i]; break; } } } catch { }
                }
                float startXRaw = Convert.ToSingle(start.get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary));
                Microsoft.Office.Interop.Word.Range dRange = end.Duplicate;
                dRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                float endXRaw = Convert.ToSingle(dRange.get_Information(WdInformation.wdHorizontalPositionRelativeToTextBoundary));
                // lineBottom approximates the line bottom as the vertical position plus the font
                // size of the last character. If any of these reads throws, the remaining values
                // keep 0.
                try { pageStartX = Convert.ToSingle(start.get_Information(WdInformation.wdHorizontalPositionRelativeToPage)); pageEndX = Convert.ToSingle(dRange.get_Information(WdInformation.wdHorizontalPositionRelativeToPage)); lineBottom = lineY + Convert.ToSingle(end.Font.Size); centerX = (pageStartX + pageEndX) / 2f; } catch { }
                if (startXRaw > 0 && endXRaw > startXRaw) { startX = startXRaw; endX = endXRaw; width = endXRaw - startXRaw; return true; }
                // Fallback when the boundary-relative values fail the check: page-relative
                // positions are used for start, end and width.
                if (pageEndX > pageStartX) { width = pageEndX - pageStartX; startX = pageStartX; endX = pageEndX; return true; }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Treats lines, linked OLE objects, and thin auto shapes or freeforms as dividers. An auto
        /// shape qualifies in either orientation when one side is at most 8 points and the other at
        /// least 15. A freeform qualifies only when it is horizontal.
        /// </summary>
        public static bool IsDividerShape(Microsoft.Office.Interop.Word.Shape shape)
        {
            if (shape == null) return false;
            try
            {
                if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoLine) return true;
                if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoLinkedOLEObject) return true;
                if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoAutoShape)
                {
                    if ((shape.Height <= 8f && shape.Width >= 15f) || (shape.Width <= 8f && shape.Height >= 15f)) return true;
                }
                if (shape.Type == Microsoft.Office.Core.MsoShapeType.msoFreeform && shape.Height <= 8f && shape.Width >= 15f) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// True only when every non-whitespace character is one of the listed dash, rule, dot or
        /// bullet characters and there are at least two of them. For example, "- -" counts 2 and
        /// passes, "-" counts 1 and fails, and "--a" fails on the letter.
        /// </summary>
        public static bool IsSeparatorText(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            int dashCount = 0; foreach (char c in s) { if (!char.IsWhiteSpace(c)) { if (c == '—' || c == '–' || c == '-' || c == '_' || c == '=' || c == '*' || c == '\u2015' || c == '─' || c == '‒' || c == '·' || c == '•' || c == '.' || c == '…') dashCount++; else return false; } }
            return dashCount >= 2;
        }

        public static bool IsSeparatorParagraph(Paragraph para)
        {
            if (para == null) return false;
            // The paragraph text is cleaned and trimmed before the separator test; any interop
            // failure yields false.
            try { string txt = CleanText(para.Range.Text).Trim(); return IsSeparatorText(txt); } catch { } return false;
        }

        /// <summary>
        /// A font size above 8 or a skip offset above 20 settles the result at once; both default
        /// to 0 and then have no effect. Otherwise the trimmed text is tested against suffixes and
        /// regex patterns, and the uppercased cleaned text against a prefix list.
        /// </summary>
        public static bool IsHeadingText(string t, float actualFontSize = 0f, float skipX = 0f)
        {
            if (string.IsNullOrWhiteSpace(t)) return false;
            string cleanT = t.Trim(); string upperT = CleanText(cleanT).ToUpper();
            if (actualFontSize > 8f || skipX > 20f) return true;

            if (cleanT.EndsWith(Strings.Ba()) || cleanT.EndsWith(Strings.BB())) return true;
            if (Regex.IsMatch(cleanT, Strings.Bb(), RegexOptions.IgnoreCase) || Regex.IsMatch(cleanT, Strings.BC()) || Regex.IsMatch(cleanT, Strings.Bc()) || Regex.IsMatch(cleanT, Strings.BD())) return true;

            string[] prefixes = new string[] {
                Strings.Bd(), Strings.BE(), Strings.Be(), Strings.BF(), Strings.Bf(), Strings.BG(), Strings.Bg(), Strings.BH(),
                Strings.Bh(), Strings.BI(), Strings.Bi(), Strings.BJ(), Strings.Bj(), Strings.BK(), Strings.Bk(), Strings.BL(),
                Strings.Bl(), Strings.BM(), Strings.Bm(), Strings.BN(), Strings.Bn(), Strings.BO(), Strings.Bo(), Strings.BP(),
                Strings.Bp(), Strings.BQ(), Strings.Bq(), Strings.BR(), Strings.Br(), Strings.BS(), Strings.Bs()
            };
            // Prefix matching is case-insensitive only because upperT has been uppercased, so the
            // prefixes need to be given in upper case to match letters.
            foreach (var p in prefixes) { if (upperT.StartsWith(p)) return true; }
            return false;
        }

        /// <summary>
        /// Estimates the paragraph width in points from character counts, with no layout involved.
        /// The base size comes from GetFontSize with a default of 12 and is reset to 12 when it
        /// falls outside the range above 0 up to 50. For example, "----" at 12 pt gives 4 × 0.45 ×
        /// 12 = 21.6.
        /// </summary>
        public static float EstimateParagraphWidth(Paragraph para)
        {
            if (para == null) return 0f;
            try
            {
                float defaultSize = GetFontSize(para.Range, 12f);
                if (defaultSize <= 0f || defaultSize > 50f) defaultSize = 12f;
                string txt = CleanText(para.Range.Text).Trim();
                float estimatedWidth = 0f;
                foreach (char c in txt)
                {
                    // Wide rule and dot characters count as 0.95 em and the en dash as 0.55.
                    // Hyphen and underscore count as 0.45, whitespace as 0.25, and every other
                    // character as 0.6.
                    if (c == '—' || c == '=' || c == '*' || c == '\u2015' || c == '─' || c == '‒' || c == '·' || c == '•' || c == '.' || c == '…') estimatedWidth += defaultSize * 0.95f;
                    else if (c == '–') estimatedWidth += defaultSize * 0.55f;
                    else if (c == '-' || c == '_') estimatedWidth += defaultSize * 0.45f;
                    else if (char.IsWhiteSpace(c)) estimatedWidth += defaultSize * 0.25f;
                    else estimatedWidth += defaultSize * 0.6f;
                }
                return estimatedWidth;
            }
            catch { return 0f; }
        }

        /// <summary>
        /// Looks for a letter, digit, punctuation or symbol. The scan stops with false at the first
        /// carriage return, line feed, tab or bell character met before such a character, so "\rA"
        /// is false while "A\r" is true.
        /// </summary>
        public static bool HasVisibleText(string txt)
        {
            if (string.IsNullOrEmpty(txt)) return false;
            foreach (char ch in txt) { if (ch == '\r' || ch == '\n' || ch == '\x07' || ch == '\t' || ch == '\a' || ch == '\r') return false; if (char.IsLetterOrDigit(ch) || char.IsPunctuation(ch) || char.IsSymbol(ch)) return true; }
            return false;
        }

        /// <summary>
        /// In compact mode, or when the document has a cover section, the margins are fixed at top
        /// 20, bottom 20, left 30 and right 15 mm with a 1 mm tolerance. Otherwise a margin passes
        /// when it lies in its band or is within 1 of the configured value. Each section is checked
        /// on its own, and every failing item adds one record.
        /// </summary>
        private static void CheckPageMargins(Document doc, List<RecordInfo> structExceptions)
        {
            try
            {
                UserSettings.EnsureLoaded(true);
                bool isSpecialTemplate = UserSettings.IsCompactMode() || HasCoverSection(doc);
                float tM = isSpecialTemplate ? 20f : UserSettings.TopMarginTenths(); float bM = isSpecialTemplate ? 20f : UserSettings.BottomMarginTenths(); float lM = isSpecialTemplate ? 30f : UserSettings.LeftMarginTenths(); float rM = isSpecialTemplate ? 15f : UserSettings.RightMarginTenths();
                int s = 0;
                foreach (Microsoft.Office.Interop.Word.Section sec in doc.Sections)
                {
                    // Orientation counts as landscape when it is set so or when the page is wider
                    // than tall. The sides are then reassigned so that pW is the longer side in
                    // landscape and the shorter side in portrait.
                    s++; var ps = sec.PageSetup; bool isL = ps.Orientation == WdOrientation.wdOrientLandscape || ps.PageWidth > ps.PageHeight;
                    float pW = isL ? Math.Max(ps.PageWidth, ps.PageHeight) : Math.Min(ps.PageWidth, ps.PageHeight);
                    float pH = isL ? Math.Min(ps.PageWidth, ps.PageHeight) : Math.Max(ps.PageWidth, ps.PageHeight);
                    float pW_mm = pW / PointsPerMillimetre; float pH_mm = pH / PointsPerMillimetre;
                    float tM_mm = ps.TopMargin / PointsPerMillimetre; float bM_mm = ps.BottomMargin / PointsPerMillimetre; float lM_mm = ps.LeftMargin / PointsPerMillimetre; float rM_mm = ps.RightMargin / PointsPerMillimetre;
                    // A4 is accepted within 6 mm on each side. For example, a page of 215.9 ×
                    // 279.4 mm is within 6 mm on width but 17.6 mm off on height, so it is
                    // reported.
                    bool isA4P = !isL && Math.Abs(pW_mm - 210f) <= 6f && Math.Abs(pH_mm - 297f) <= 6f; bool isA4L = isL && Math.Abs(pW_mm - 297f) <= 6f && Math.Abs(pH_mm - 210f) <= 6f;
                    // The section label is filled in only when the document has more than one
                    // section.
                    string sN = doc.Sections.Count > 1 ? string.Format(Strings.BT(), s) : Strings.A();
                    string g = isSpecialTemplate ? Strings.BU() : Strings.Bt();

                    if (!(isA4P || isA4L)) structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), Strings.Bu(), Strings.BV() + sN + Strings.Bv() + g + Strings.BW(), Strings.Bw(), string.Format(Strings.BX(), pW_mm, pH_mm), Strings.Bx(), -1, -1));
                    // In normal mode the left margin passes between 29 and 36 mm. The right margin
                    // passes between 14 and 21 mm, and top and bottom between 19 and 26 mm.
                    bool matchL = isSpecialTemplate ? (Math.Abs(lM_mm - 30f) <= 1f) : ((lM_mm >= 29f && lM_mm <= 36f) || Math.Abs(lM_mm - lM) <= 1f);
                    if (!matchL) { string e = isSpecialTemplate ? Strings.By() : string.Format(Strings.BY(), lM / 10f); structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), Strings.BZ(), Strings.Bz() + sN + string.Format(Strings.bA(), g), e, string.Format(Strings.ba(), lM_mm, lM_mm / 10f), Strings.bB(), -1, -1)); }
                    bool matchR = isSpecialTemplate ? (Math.Abs(rM_mm - 15f) <= 1f) : ((rM_mm >= 14f && rM_mm <= 21f) || Math.Abs(rM_mm - rM) <= 1f);
                    if (!matchR) { string e = isSpecialTemplate ? Strings.bD() : string.Format(Strings.bc(), rM / 10f); string rat = isSpecialTemplate ? Strings.bC() : Strings.bb(); structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), rat, Strings.bd() + sN + string.Format(Strings.bA(), g), e, string.Format(Strings.ba(), rM_mm, rM_mm / 10f), Strings.bB(), -1, -1)); }
                    bool matchT = isSpecialTemplate ? (Math.Abs(tM_mm - 20f) <= 1f) : ((tM_mm >= 19f && tM_mm <= 26f) || Math.Abs(tM_mm - tM) <= 1f);
                    if (!matchT) { string e = isSpecialTemplate ? Strings.be() : string.Format(Strings.bE(), tM / 10f); structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), Strings.bF(), Strings.bf() + sN + string.Format(Strings.bA(), g), e, string.Format(Strings.ba(), tM_mm, tM_mm / 10f), Strings.bB(), -1, -1)); }
                    bool matchB = isSpecialTemplate ? (Math.Abs(bM_mm - 20f) <= 1f) : ((bM_mm >= 19f && bM_mm <= 26f) || Math.Abs(bM_mm - bM) <= 1f);
                    if (!matchB) { string e = isSpecialTemplate ? Strings.be() : string.Format(Strings.bE(), bM / 10f); structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), Strings.bG(), Strings.bg() + sN + string.Format(Strings.bA(), g), e, string.Format(Strings.ba(), bM_mm, bM_mm / 10f), Strings.bB(), -1, -1)); }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reports a blank last page only when the document has more than one page and the last
        /// page holds at least one paragraph with no text, table or inline shape. If the page count
        /// cannot be read it stays 0 and the check returns.
        /// </summary>
        private static void CheckTrailingEmptyPage(Document doc, List<RecordInfo> structExceptions)
        {
            try
            {
                if (doc == null || doc.Paragraphs == null || doc.Paragraphs.Count == 0) return;
                int tP = 0; try { tP = doc.ComputeStatistics(WdStatistic.wdStatisticPages); } catch { } if (tP <= 1) return;
                bool foundContent = false; int trailingBlankCount = 0;
                // Walks backward from the last paragraph and stops at the first one whose end lies
                // before the last page.
                for (int i = doc.Paragraphs.Count; i >= 1; i--)
                {
                    Paragraph para = doc.Paragraphs[i]; int pg = 0; try { pg = (int)para.Range.get_Information(WdInformation.wdActiveEndPageNumber); } catch { } if (pg != tP) break;
                    // A table cell or an inline shape counts as content even when the paragraph
                    // has no text.
                    try { if ((bool)para.Range.get_Information(WdInformation.wdWithInTable) || para.Range.Tables.Count > 0 || para.Range.InlineShapes.Count > 0) { foundContent = true; break; } } catch { }
                    string txt = para.Range.Text != null ? para.Range.Text.Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.bH(), Strings.A()).Replace(Strings.bh(), Strings.A()).Replace(Strings.B(), Strings.A()).Replace(Strings.bI(), Strings.A()).Trim() : Strings.A();
                    if (!string.IsNullOrEmpty(txt)) { foundContent = true; break; }
                    trailingBlankCount++;
                }
                // Both conditions are needed, because a last page reached with no blank paragraphs
                // on it leaves trailingBlankCount at 0 and nothing is reported.
                if (!foundContent && trailingBlankCount > 0) structExceptions.Add(new RecordInfo(Strings.U(), Strings.A(), Strings.bi(), Strings.bJ(), Strings.bj(), string.Format(Strings.bK(), tP), Strings.bk(), -1, -1));
            }
            catch { }
        }

        /// <summary>
        /// Collects body paragraphs and counts consecutive blank ones. Each run is passed to
        /// AddBlankRunIssue together with the content paragraph before it and the one after it.
        /// </summary>
        private static void CheckBlankParagraphRuns(Document doc, List<RecordInfo> structExceptions, Func<int, bool> isPageNumberCheck, string issueType)
        {
            try
            {
                int docEnd = GetContentEnd(doc);
                var tempParas = new List<Microsoft.Office.Interop.Word.Paragraph>();
                foreach (Microsoft.Office.Interop.Word.Paragraph p in doc.Paragraphs)
                {
                    // Skips paragraphs that start within 10 characters of GetContentEnd, those the
                    // callback marks as page-number positions, and any paragraph containing a
                    // table.
                    if (p.Range.Start < docEnd - 10 && !isPageNumberCheck(p.Range.Start) && p.Range.Tables.Count == 0) tempParas.Add(p);
                }
                Microsoft.Office.Interop.Word.Paragraph lastContentPara = null; int consecutiveBlank = 0;
                for (int i = 0; i < tempParas.Count; i++)
                {
                    Microsoft.Office.Interop.Word.Paragraph para = tempParas[i];
                    string txt = (para.Range.Text ?? Strings.A()).Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.bH(), Strings.A()).Trim();
                    // Despite its name, hasNonSpace is true when the cleaned text is empty, so a
                    // true value counts the paragraph as blank.
                    bool hasNonSpace = string.IsNullOrEmpty(txt);
                    if (hasNonSpace) { consecutiveBlank++; }
                    else { if (consecutiveBlank > 0) { Microsoft.Office.Interop.Word.Paragraph nextNonBlank = para; AddBlankRunIssue(structExceptions, consecutiveBlank, lastContentPara, nextNonBlank); consecutiveBlank = 0; } lastContentPara = para; }
                }
                // A run that reaches the end is reported with no following paragraph.
                // AddBlankRunIssue therefore sees an empty next text and treats the run as
                // following a page number.
                if (consecutiveBlank > 0) { AddBlankRunIssue(structExceptions, consecutiveBlank, lastContentPara, null); }
            }
            catch { }
        }

        /// <summary>
        /// Picks a threshold from the neighbouring text. Runs after page-number-like text, or with
        /// nothing after them, need more than 2 blanks. Runs next to non-content lines need at
        /// least 2, and so do ordinary runs. A single blank between two non-empty paragraphs gets
        /// its own record.
        /// </summary>
        private static void AddBlankRunIssue(List<RecordInfo> structExceptions, int blankCount, Microsoft.Office.Interop.Word.Paragraph prevPara, Microsoft.Office.Interop.Word.Paragraph nextPara)
        {
            string prevTxt = prevPara != null ? ((prevPara.Range.Text ?? Strings.A()).Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.bH(), Strings.A()).Trim()) : Strings.A();
            string nextTxt = nextPara != null ? ((nextPara.Range.Text ?? Strings.A()).Replace(Strings.a(), Strings.A()).Replace(Strings.b(), Strings.A()).Replace(Strings.bH(), Strings.A()).Trim()) : Strings.A();
            // isPrevPageNum is also true whenever the next text is empty, so trailing runs always
            // take the stricter threshold of more than 2.
            string cleanPrevTxt = CleanText(prevTxt).Trim(); bool isPrevPageNum = cleanPrevTxt == Strings.bL() || cleanPrevTxt == Strings.bl() || cleanPrevTxt.EndsWith(Strings.bL()) || cleanPrevTxt.EndsWith(Strings.bl()) || cleanPrevTxt.Contains(Strings.bL()) || cleanPrevTxt.Contains(Strings.bM()) || string.IsNullOrEmpty(nextTxt);
            bool isPrevHeading = isPrevPageNum || IsNonContentLine(prevTxt, nextTxt);
            // The reference shown in the record is the first 25 characters of the next paragraph,
            // or of the previous one when the next is empty. The category switches when no
            // reference text exists.
            string cleanRef = Strings.A(); if (!string.IsNullOrEmpty(nextTxt)) { string rep = nextTxt.Replace(Strings.bh(), Strings.B()).Trim(); cleanRef = rep.Length > 25 ? rep.Substring(0, 25) : rep; }
            else if (!string.IsNullOrEmpty(prevTxt)) { string rep = prevTxt.Replace(Strings.bh(), Strings.B()).Trim(); cleanRef = rep.Length > 25 ? rep.Substring(0, 25) : rep; }
            string category = string.IsNullOrEmpty(cleanRef) ? Strings.U() : Strings.bN();

            // For example, two blanks after a page-number line add nothing, while three add one
            // record that carries the count 3.
            if (isPrevPageNum) { if (blankCount > 2) structExceptions.Add(new RecordInfo(category, cleanRef, Strings.bn(), Strings.bO(), Strings.bo(), string.Format(Strings.bm(), blankCount), Strings.A(), -1, -1)); }
            else if (isPrevHeading) { if (blankCount >= 2) structExceptions.Add(new RecordInfo(category, cleanRef, Strings.bn(), Strings.bp(), Strings.bQ(), string.Format(Strings.bP(), blankCount), Strings.A(), -1, -1)); }
            else
            {
                if (blankCount >= 2) structExceptions.Add(new RecordInfo(category, cleanRef, Strings.bn(), Strings.bp(), Strings.bq(), string.Format(Strings.bP(), blankCount), Strings.A(), -1, -1));
                else if (blankCount == 1 && !string.IsNullOrEmpty(prevTxt) && !string.IsNullOrEmpty(nextTxt)) { structExceptions.Add(new RecordInfo(category, cleanRef, Strings.bR(), Strings.br(), Strings.bS(), Strings.bs(), Strings.A(), -1, -1)); }
            }
        }

        /// <summary>
        /// Checks both neighbouring texts, cleaned, trimmed and uppercased, against fixed prefixes,
        /// contained strings and keyword lists. A match in either text counts.
        /// </summary>
        public static bool IsNonContentLine(string prevTxt, string nextTxt)
        {
            string norm1 = CleanText(prevTxt).Trim(); string norm2 = CleanText(nextTxt).Trim(); string u1 = norm1.ToUpper(); string u2 = norm2.ToUpper();
            if (u1.StartsWith(Strings.BL()) || u2.StartsWith(Strings.BL()) || u1.StartsWith(Strings.Bl()) || u2.StartsWith(Strings.Bl()) || u1.StartsWith(Strings.bT()) || u2.StartsWith(Strings.bT()) || u1.StartsWith(Strings.BM()) || u2.StartsWith(Strings.BM())) return true;
            string[] prefixes = new string[] {
                Strings.bt(), Strings.bU(), Strings.bu(), Strings.bV(), Strings.bv(), Strings.bW(), Strings.bw(), Strings.bX(),
                Strings.bx(), Strings.bY(), Strings.by(), Strings.bZ(), Strings.bz(), Strings.CA(), Strings.Ca(), Strings.CB(),
                Strings.Cb(), Strings.CC(), Strings.Cc(), Strings.CD(), Strings.Cd(), Strings.CE(), Strings.Ce()
            };
            // These prefixes match only as the whole text or when followed by one of two separator
            // strings, so a longer word that merely begins with a prefix does not match here.
            foreach (var p in prefixes) { if (u1 == p || u1.StartsWith(p + Strings.B()) || u1.StartsWith(p + Strings.Ba()) || u2 == p || u2.StartsWith(p + Strings.B()) || u2.StartsWith(p + Strings.Ba())) return true; }
            if (norm1.StartsWith(Strings.CF()) || norm2.StartsWith(Strings.CF()) || norm1.StartsWith(Strings.Q()) || norm2.StartsWith(Strings.Q()) || u1.Contains(Strings.Cf()) || u2.Contains(Strings.Cf()) || u1.StartsWith(Strings.CG()) || u2.StartsWith(Strings.CG())) return true;
            string[] keywords = new string[] {
                Strings.Bh(), Strings.BI(), Strings.Bi(), Strings.BJ(), Strings.Cg(), Strings.CH(), Strings.Ch(), Strings.CI(),
                Strings.Ci(), Strings.CJ(), Strings.Bk(), Strings.BK(), Strings.Cj(), Strings.CK(), Strings.Ck()
            };
            foreach (var kw in keywords) { if (u1.StartsWith(kw) || u2.StartsWith(kw)) return true; }
            if (u1.StartsWith(Strings.Bd()) || u2.StartsWith(Strings.Bd()) || u1.StartsWith(Strings.BE()) || u2.StartsWith(Strings.BE()) || u1.StartsWith(Strings.CL()) || u2.StartsWith(Strings.CL())) return true;
            if (u1.Contains(Strings.Bm()) || u2.Contains(Strings.Bm()) || u1.StartsWith(Strings.Bf()) || u2.StartsWith(Strings.Bf()) || u1.StartsWith(Strings.Cl()) || u2.StartsWith(Strings.Cl()) || u1.StartsWith(Strings.BG()) || u2.StartsWith(Strings.BG()) || u1.StartsWith(Strings.BH()) || u2.StartsWith(Strings.BH())) return true;
            // An empty next text always makes the line count as non-content.
            if (norm1 == Strings.bL() || norm1 == Strings.bl() || norm1.EndsWith(Strings.bL()) || norm1.EndsWith(Strings.bl()) || norm1.Contains(Strings.CM()) || norm1.Contains(Strings.Cm()) || norm1.Contains(Strings.bL()) || string.IsNullOrEmpty(nextTxt)) return true;
            return false;
        }

        /// <summary>
        /// Compares the summed column widths of each table with the text width of its own section
        /// (page width minus both margins), converting with 28.35 points per cm. For example, with
        /// a 453.5 pt slot and 481.9 pt of columns, the excess is 28.4 pt, about 1.0 cm, and is
        /// reported. Tables accepted by IsTargetTable are skipped.
        /// </summary>
        private static void CheckTableWidths(Document doc, List<RecordInfo> structExceptions)
        {
            try
            {
                if (doc.Tables == null || doc.Tables.Count == 0) return;
                var ps = doc.PageSetup;
                for (int i = 1; i <= doc.Tables.Count; i++)
                {
                    Microsoft.Office.Interop.Word.Table tbl = doc.Tables[i]; if (IsTargetTable(tbl)) continue;
                    // If the table's section cannot be read, the document-level page setup is used
                    // instead.
                    Microsoft.Office.Interop.Word.PageSetup sTps = ps; try { sTps = tbl.Range.Sections[1].PageSetup; } catch { }
                    float localSlot = sTps.PageWidth - sTps.LeftMargin - sTps.RightMargin; bool isL = sTps.Orientation == WdOrientation.wdOrientLandscape || sTps.PageWidth > sTps.PageHeight; float aCm = localSlot / 28.35f; float tW = 0f;
                    // Columns that throw when read are left out of the sum, which can understate
                    // the width of a table with merged cells.
                    for (int c = 1; c <= tbl.Columns.Count; c++) { try { tW += tbl.Columns[c].Width; } catch { } }
                    float eW = tW - localSlot;
                    // An excess of up to 3 points is tolerated. The first table is labelled
                    // differently from the later ones, which carry their index.
                    if (eW > 3f) { float tCm = tW / 28.35f; float eCm = eW / 28.35f; string orng = isL ? Strings.Cn() : Strings.CN(); string tLoc = i == 1 ? Strings.Co() : string.Format(Strings.CO(), i); string scP = i == 1 ? Strings.U() : Strings.CP(); string psD = i == 1 ? Strings.A() : i.ToString(); structExceptions.Add(new RecordInfo(scP, psD, Strings.bb(), string.Format(Strings.Cp(), tLoc, orng), string.Format(Strings.CQ(), aCm, orng), string.Format(Strings.Cq(), tCm, eCm), string.Format(Strings.CO(), i), -1, -1)); }
                }
            }
            catch { }
        }

        /// <summary>
        /// Accepts the range's own size only when it lies strictly between 0 and 100. A range with
        /// mixed sizes reports an out-of-range value in Word, so the method then scans up to 60
        /// characters for the first letter or digit with a valid size.
        /// </summary>
        public static float GetFontSize(Microsoft.Office.Interop.Word.Range range, float defaultFontSize = 14f)
        {
            if (range == null) return defaultFontSize;
            try
            {
                float startSize = range.Font.Size; if (startSize > 0 && startSize < 100) return startSize;
                int checkLimit = 0;
                foreach (Microsoft.Office.Interop.Word.Range c in range.Characters)
                {
                    checkLimit++; if (checkLimit > 60) break; string n = c.Text; if (string.IsNullOrEmpty(n) || !char.IsLetterOrDigit(n[0])) continue;
                    float fs = c.Font.Size; if (fs > 0 && fs < 100) return fs;
                }
            }
            catch { }
            // The default is returned when the range is null, when no valid size is found, or when
            // an interop call throws.
            return defaultFontSize;
        }
    }
}
