/*
 * Checks a Word document's appendix block and in-paragraph marker runs for formatting rules and
 * appends a RecordInfo to the caller's violations list for each breach. CheckAppendix first looks
 * for the appendix keyword in non-target tables and checks the first matching table's width,
 * indents, heading and content lines. If no such table exists, it walks the body paragraphs from
 * the appendix heading until IsEndOfSection reports a closing line. Content lines collected by
 * either path go through shared bracket and closing-mark checks. CheckParagraph separately
 * searches one paragraph for each entry of IgnoredWords and checks the italics of the match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using LocalizedStrings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Adds at most one record per IgnoredWords entry found in the paragraph, for the first
        /// match whose italics fail. Any COM or string error is swallowed, so the caller may lose
        /// records for this paragraph but never gets an exception.
        /// </summary>
        private static void CheckParagraph(Paragraph para, List<RecordInfo> violations)
        {
            try
            {
                // A null Range.Text is replaced with DefaultText so the IndexOf calls below always
                // run on a string.
                string paraText = para.Range.Text ?? LocalizedStrings.DefaultText();
                // This quick ordinal test skips the Find work for paragraphs that lack the shared
                // marker prefix. It assumes every IgnoredWords entry contains that prefix.
                if (paraText.IndexOf(LocalizedStrings.MarkerPrefix(), StringComparison.Ordinal) < 0) return;

                // The plain-text IndexOf check on each entry avoids setting up a Word Find for
                // markers that cannot occur in this paragraph.
                foreach (string marker in IgnoredWords)
                {
                    if (paraText.IndexOf(marker, StringComparison.Ordinal) < 0) continue;

                    // Find.Execute moves the range it runs on to each hit, so searching a
                    // duplicate leaves the paragraph's own range unchanged.
                    Range search = para.Range.Duplicate;
                    search.Find.ClearFormatting();
                    search.Find.Text        = marker;
                    search.Find.MatchCase   = true;
                    search.Find.Forward     = true;
                    // wdFindStop keeps Find from wrapping to the document start, so the loop ends
                    // when no further hit exists after the current position.
                    search.Find.Wrap        = WdFindWrap.wdFindStop;

                    // Each successful Execute moves search onto the matched text. Collapsing at
                    // the loop end makes the next Execute look beyond this hit.
                    while (search.Find.Execute())
                    {
                        // Once collapsed, the search range is no longer limited to the paragraph,
                        // so hits at or past the paragraph end belong to later text and stop the
                        // loop.
                        if (search.Start >= para.Range.End) break;

                        // Check italic on the marker character and the digit right after it
                        Range markerChar = para.Range.Document.Range(search.Start, search.Start + 3);
                        // The split at offset 3 mirrors marker.Substring(3) below: the first three
                        // characters form one range and the rest of the match forms the other.
                        Range digitChar  = para.Range.Document.Range(search.Start + 3, search.End);

                        // markerItalic is true when the first three characters report Italic equal
                        // to 0.
                        bool markerItalic = markerChar.Font.Italic == 0;
                        int  digitIt      = digitChar.Font.Italic;
                        // The digit part passes only when Italic is nonzero and not 9999999.
                        bool digitItalic  = digitIt != 0 && digitIt != 9999999;

                        // A failure on either part produces a record. The status column below
                        // depends only on the digit part, so a match whose digits pass still gets
                        // a record with StatusOk when the first part fails.
                        if (!markerItalic || !digitItalic)
                        {
                            // The context window reaches four characters on each side of the
                            // match, clamped to the paragraph. For a match at 120–124 in a
                            // paragraph spanning 100–200, the window is 116–128.
                            int ctxStart = Math.Max(para.Range.Start, search.Start - 4);
                            // Using End - 1 leaves out the paragraph mark at the end of the range.
                            int ctxEnd   = Math.Min(para.Range.End - 1, search.End + 4);
                            string ctx = para.Range.Document.Range(ctxStart, ctxEnd).Text ?? marker;
                            // Break characters are replaced and the text trimmed so the context
                            // prints on one line in the report.
                            ctx = ctx.Replace(LocalizedStrings.ContextBreak(), LocalizedStrings.DefaultText()).Replace(LocalizedStrings.ContextLineBreak(), LocalizedStrings.DefaultText()).Trim();
                            // If cleaning leaves nothing, the marker itself is used so the
                            // location column is never empty.
                            if (string.IsNullOrEmpty(ctx)) ctx = marker;

                            // numDigit is everything after the first three characters of the
                            // marker. It feeds the check, desired and error texts.
                            string numDigit = marker.Substring(3);
                            violations.Add(new RecordInfo(
                                LocalizedStrings.SheetHinhThuc(),
                                ctx,
                                LocalizedStrings.RuleSoThuTu(),
                                string.Format(LocalizedStrings.CheckSoThuTu(), marker, numDigit),
                                string.Format(LocalizedStrings.DesiredSoThuTu(), numDigit),
                                !digitItalic
                                    ? string.Format(LocalizedStrings.ErrorSoThuTu(), numDigit)
                                    : LocalizedStrings.StatusOk(),
                                LocalizedStrings.DefaultText(),
                                -1, -1));
                            // Only the first failing match of a marker is reported per paragraph,
                            // and the search then moves on to the next IgnoredWords entry.
                            break;
                        }

                        // Collapsing to the end of the hit makes the next Execute start after it,
                        // so the loop moves forward and does not find the same text again.
                        search.Collapse(WdCollapseDirection.wdCollapseEnd);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// This is a thin entry point that forwards straight to CheckParagraph, so both names give
        /// the same results.
        /// </summary>
        private static void ScanParagraph(Paragraph para, List<RecordInfo> violations)
        {
            CheckParagraph(para, violations);
        }

        /// <summary>
        /// docText lets a caller pass text it has already read. When it is null the text is read
        /// from doc.Content once here. The whole method sits in one try, so any unexpected failure
        /// stops further checks but keeps the records already added.
        /// </summary>
        private static void CheckAppendix(Document doc, List<RecordInfo> violations, string docText = null)
        {
            try
            {
                if (docText == null)
                {
                    // If reading the content throws, docText stays null. The IndexOf below then
                    // throws into the outer catch and the method adds nothing.
                    try { docText = doc.Content.Text ?? LocalizedStrings.DefaultText(); } catch { }
                }

                // Documents whose text never contains the appendix keyword, in any case, are left
                // without appendix records.
                if (docText.IndexOf(LocalizedStrings.KeywordPhuluc(), StringComparison.OrdinalIgnoreCase) < 0) return;

                // hasCreds becomes true once a table with an appendix cell is found. It decides
                // whether the body-paragraph scan below runs at all.
                bool hasCreds = false;
                // This list collects the non-empty content lines after the appendix heading, from
                // the table or from the body. It feeds the bracket and closing-mark checks after
                // both scans.
                List<string> mainContentTexts = new List<string>();

                // Word collections are 1-based, so tIdx runs from 1 to Count. The same tIdx is
                // shown in the report to identify the table.
                if (doc.Tables != null && doc.Tables.Count > 0)
                {
                    for (int tIdx = 1; tIdx <= doc.Tables.Count; tIdx++)
                    {
                        Microsoft.Office.Interop.Word.Table tbl = doc.Tables[tIdx];
                        // Tables that IsTargetTable accepts are left to other checks and never
                        // treated as the appendix table.
                        if (IsTargetTable(tbl)) continue;

                        try
                        {
                            // A table whose text lacks the keyword is skipped. If reading its text
                            // throws, the catch lets the table go on to the cell search instead.
                            if (tbl.Range.Text.IndexOf(LocalizedStrings.KeywordPhuluc(), StringComparison.OrdinalIgnoreCase) < 0) continue;
                        }
                        catch {}

                        Microsoft.Office.Interop.Word.Cell phulucCell = null;
                        
                        try
                        {
                            // The top-left cell is tried first because it is the cheapest lookup.
                            // Cell(1, 1) can throw on some merged layouts, which the catch
                            // absorbs.
                            Microsoft.Office.Interop.Word.Cell topLeft = tbl.Cell(1, 1);
                            if (topLeft.Range.Text != null && topLeft.Range.Text.IndexOf(LocalizedStrings.KeywordPhuluc(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                phulucCell = topLeft;
                            }
                        }
                        catch {}

                        if (phulucCell == null)
                        {
                            try
                            {
                                // This fallback scans row by row, left to right, and keeps the
                                // first cell whose text contains the keyword. The inner try lets a
                                // missing cell in a merged row be skipped without ending the scan.
                                for (int r = 1; r <= tbl.Rows.Count; r++)
                                {
                                    for (int c = 1; c <= tbl.Columns.Count; c++)
                                    {
                                        try
                                        {
                                            Microsoft.Office.Interop.Word.Cell currentCell = tbl.Cell(r, c);
                                            if (currentCell.Range.Text != null && currentCell.Range.Text.IndexOf(LocalizedStrings.KeywordPhuluc(), StringComparison.OrdinalIgnoreCase) >= 0)
                                            {
                                                phulucCell = currentCell;
                                                break;
                                            }
                                        }
                                        catch {}
                                    }
                                    // Leaves the outer row loop as soon as the inner loop has
                                    // found a cell.
                                    if (phulucCell != null) break;
                                }
                            }
                            catch {}
                        }

                        if (phulucCell != null)
                        {
                            // Set before the width and style checks, so a table with a keyword
                            // cell blocks the body-paragraph scan even if a later step throws.
                            hasCreds = true;

                            // The width rule needs two cells in the first row. Single-column
                            // tables skip straight to the indent checks.
                            if (tbl.Columns.Count >= 2)
                            {
                                try
                                {
                                    // Page settings come from the first section the table touches.
                                    Microsoft.Office.Interop.Word.Section sec = tbl.Range.Sections[1];
                                    // A page counts as landscape if Word says so or if its width
                                    // exceeds its height, which covers setups where only the
                                    // dimensions were swapped.
                                    bool isLandscape = sec.PageSetup.Orientation == WdOrientation.wdOrientLandscape || sec.PageSetup.PageWidth > sec.PageSetup.PageHeight;
                                    // The usable width is the page width minus both margins, in
                                    // points.
                                    float pageWidth = sec.PageSetup.PageWidth - sec.PageSetup.LeftMargin - sec.PageSetup.RightMargin;
                                    // Below 300 pt the computed width is treated as unreliable and
                                    // replaced with a fixed width chosen by orientation. This
                                    // value is used only in the report text.
                                    if (pageWidth < 300f) pageWidth = isLandscape ? 700.16f : 453.54f;

                                    // Only the first row's first two cells are measured, and their
                                    // sum stands for the table width.
                                    float col1Width = tbl.Cell(1, 1).Width;
                                    float col2Width = tbl.Cell(1, 2).Width;
                                    float tableWidth = col1Width + col2Width;

                                    // Landscape tables must be at least 550 pt wide. For example,
                                    // 250 + 280 = 530 pt is flagged and reported as about 18.7
                                    // after dividing by 28.35 to get centimetres.
                                    if (isLandscape)
                                    {
                                        if (tableWidth < 550f)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetBang(),
                                                tIdx.ToString(),
                                                LocalizedStrings.RuleBangPhuluc(),
                                                LocalizedStrings.RuleBangPhulucTrai(),
                                                string.Format(LocalizedStrings.LabelKhoPhuLuc(), (float)pageWidth / 28.35f),
                                                string.Format(LocalizedStrings.LabelRongBang(), (float)tableWidth / 28.35f),
                                                string.Format(LocalizedStrings.LabelPhuLuc(), tIdx),
                                                -1, -1));
                                        }
                                    }
                                    else
                                    {
                                        // Portrait tables must not exceed 550 pt. For example, 300
                                        // + 260 = 560 pt is flagged.
                                        if (tableWidth > 550f)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetBang(),
                                                tIdx.ToString(),
                                                LocalizedStrings.RuleBangPhuluc(),
                                                LocalizedStrings.RuleBangPhulucPhai(),
                                                string.Format(LocalizedStrings.LabelKhoPhuLucDoc(), (float)pageWidth / 28.35f),
                                                string.Format(LocalizedStrings.LabelRongBang(), (float)tableWidth / 28.35f),
                                                string.Format(LocalizedStrings.LabelPhuLuc(), tIdx),
                                                -1, -1));
                                        }
                                    }
                                }
                                catch {}
                            }

                            // The left offset of the appendix text is the sum of three separate
                            // sources: the cell padding, the table's row indent and the first
                            // paragraph's left indent.
                            float cellPad = phulucCell.LeftPadding;
                            float tableIndent = 0f;
                            // Rows.LeftIndent can throw when rows have different indents, so it
                            // falls back to 0.
                            try { tableIndent = tbl.Rows.LeftIndent; } catch { }
                            // With no paragraphs in the cell, the paragraph indent counts as 0.
                            Paragraph firstPara = phulucCell.Range.Paragraphs.Count > 0 ? phulucCell.Range.Paragraphs[1] : null;
                            float paraIndent = firstPara != null ? firstPara.LeftIndent : 0f;
                            // For example, 2 + 0 + 3 = 5 pt in total is reported after dividing by
                            // PointsPerMillimetre.
                            float totalLeftCred = cellPad + tableIndent + paraIndent;

                            // Each part is tested on its own against 1 pt, so a small padding plus
                            // a small indent, each at or under 1 pt, passes even if the sum
                            // exceeds 1 pt.
                            if (cellPad > 1f || tableIndent > 1f || paraIndent > 1f)
                            {
                                violations.Add(new RecordInfo(
                                    LocalizedStrings.SheetHinhThuc(),
                                    LocalizedStrings.PhulucHeading(),
                                    LocalizedStrings.RuleLeIn(),
                                    LocalizedStrings.RuleLeInRight(),
                                    LocalizedStrings.RuleLeThuop(),
                                    string.Format(LocalizedStrings.LabelTotalLe(), totalLeftCred / PointsPerMillimetre),
                                    string.Format(LocalizedStrings.LabelPhuLuc(), tIdx),
                                    -1, -1));
                            }

                            // Compact mode or a cover section selects the first rule set. It
                            // requires a non-italic, 14 pt, underlined heading and 12 pt content,
                            // and reports indents and bullet markers. The other set requires an
                            // italic, bold heading and 11 pt plain content.
                            bool isSpecificRule = UserSettings.IsCompactMode() || HasCoverSection(doc);
                            // Paragraphs before the first heading line are ignored. Every
                            // non-empty paragraph after it, including later paragraphs in the same
                            // cell, is treated as content.
                            bool foundPhulucMarker = false;
                            // Only paragraphs inside the cell that holds the keyword are examined,
                            // not the rest of the table.
                            foreach (Paragraph para in phulucCell.Range.Paragraphs)
                            {
                                // CleanText and Trim are applied before the prefix tests so
                                // leading whitespace or control marks do not hide the heading.
                                string paraText = CleanText(para.Range.Text).Trim();

                                // A paragraph that starts with the heading text counts as the
                                // heading every time it appears and is never added to the content
                                // list.
                                if (paraText.StartsWith(LocalizedStrings.PhulucHeading(), StringComparison.OrdinalIgnoreCase))
                                {
                                    foundPhulucMarker = true;
                                    if (isSpecificRule)
                                    {
                                        // Any nonzero Italic value counts as italic here and fails
                                        // this rule set.
                                        if (para.Range.Font.Italic != 0)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                LocalizedStrings.PhulucHeading(),
                                                LocalizedStrings.RuleInNghieng(),
                                                LocalizedStrings.RuleTuoBang(),
                                                LocalizedStrings.RuleLeTrong(),
                                                LocalizedStrings.LabelDungIn(),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // The size must fall within 13.5–14.5 pt. GetFontSize
                                        // receives 14 as its second argument.
                                        float fontSize = GetFontSize(para.Range, 14f);
                                        if (fontSize < 13.5f || fontSize > 14.5f)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                LocalizedStrings.PhulucHeading(),
                                                LocalizedStrings.RuleInNghieng(),
                                                LocalizedStrings.Rule14pt(),
                                                LocalizedStrings.DesiredSize14pt(),
                                                string.Format(LocalizedStrings.LabelLe(), fontSize),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // Only the exact value wdUnderlineNone fails, so any
                                        // underline style passes.
                                        if (para.Range.Font.Underline == WdUnderline.wdUnderlineNone)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                LocalizedStrings.PhulucHeading(),
                                                LocalizedStrings.RuleGachChan(),
                                                LocalizedStrings.RuleGachChanTuoBang(),
                                                LocalizedStrings.RuleGachChanGach(),
                                                LocalizedStrings.DesiredUnderline(),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }
                                    }
                                    else
                                    {
                                        // In this rule set the heading must be both italic and
                                        // bold. A zero value for either one produces a single
                                        // record.
                                        if (para.Range.Font.Italic == 0 || para.Range.Font.Bold == 0)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                LocalizedStrings.PhulucHeading(),
                                                LocalizedStrings.RuleNghDam(),
                                                LocalizedStrings.RuleDungTai(),
                                                LocalizedStrings.RuleKhongPhuluc(),
                                                LocalizedStrings.LabelIn(),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }
                                    }
                                }
                                else if (foundPhulucMarker && !string.IsNullOrEmpty(paraText))
                                {
                                    // The text is recorded before the style checks so the bracket
                                    // checks below see every content line, whatever its
                                    // formatting.
                                    mainContentTexts.Add(paraText);

                                    // Content size is read with 12 as the second argument of
                                    // GetFontSize.
                                    float fSize = GetFontSize(para.Range, 12f);
                                    float pLeftIndent = para.LeftIndent;
                                    float pFirstLineIndent = para.FirstLineIndent;
                                    // The raw, uncleaned text is used for the prefix tests below,
                                    // because CleanText and Trim could remove a leading bullet or
                                    // spacing.
                                    string pRaw = para.Range.Text ?? LocalizedStrings.DefaultText();

                                    if (isSpecificRule)
                                    {
                                        // Content must fall within 11.5–12.5 pt. For example, 11
                                        // pt is reported and 12.4 pt passes.
                                        if (fSize < 11.5f || fSize > 12.5f)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                LocalizedStrings.RuleNoiDungNg(),
                                                LocalizedStrings.RuleND12pt(),
                                                LocalizedStrings.RuleCoChu(),
                                                string.Format(LocalizedStrings.LabelLe(), fSize),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // A paragraph counts as indented if either indent is more
                                        // than 0.5 pt, if the left indent is a hanging value below
                                        // -0.5 pt, or if the raw text starts with one of three
                                        // leader prefixes. The prefix test catches text indented
                                        // by typed characters rather than by settings.
                                        bool hasIndent = pLeftIndent > 0.5f || pFirstLineIndent > 0.5f ||
                                                         pLeftIndent < -0.5f || pRaw.StartsWith(LocalizedStrings.dot8()) ||
                                                         pRaw.StartsWith(LocalizedStrings.DashBullet()) ||
                                                         pRaw.StartsWith(LocalizedStrings.NumberBullet());

                                        if (hasIndent)
                                        {
                                            float actualIndent = Math.Max(pLeftIndent, pFirstLineIndent);
                                            // For example, a first-line indent of 28.35 pt is
                                            // converted by dividing by PointsPerMillimetre for the
                                            // report.
                                            float standardCM = actualIndent > 0.5f ? actualIndent / PointsPerMillimetre : 0.5f;
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                LocalizedStrings.RuleND_GachDong(),
                                                LocalizedStrings.RuleND_GachDong_Check(),
                                                LocalizedStrings.RuleLeThuop(),
                                                string.Format(LocalizedStrings.LabelTotalLe(), standardCM),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // Lines that start with either bullet string, or that
                                        // match the bullet pattern, are reported. The expected
                                        // column shows the line with the pattern's matches
                                        // replaced by BulletReplacement.
                                        if (paraText.StartsWith(LocalizedStrings.bullet1(), StringComparison.OrdinalIgnoreCase) || 
                                            paraText.StartsWith(LocalizedStrings.BulletIcon(), StringComparison.OrdinalIgnoreCase) ||
                                            System.Text.RegularExpressions.Regex.IsMatch(paraText, LocalizedStrings.RegexBulletMatch(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                LocalizedStrings.RuleND_GachDongIcon(),
                                                LocalizedStrings.RuleND_GachDongIcon_Check(),
                                                System.Text.RegularExpressions.Regex.Replace(paraText, LocalizedStrings.RegexBulletReplace(), LocalizedStrings.BulletReplacement()),
                                                paraText,
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }
                                    }
                                    else
                                    {
                                        // The indent test is the same as in the first rule set,
                                        // but it is reported under the RuleThuop entries.
                                        bool hasIndent = pLeftIndent > 0.5f || pFirstLineIndent > 0.5f ||
                                                         pLeftIndent < -0.5f || pRaw.StartsWith(LocalizedStrings.dot8()) ||
                                                         pRaw.StartsWith(LocalizedStrings.DashBullet()) ||
                                                         pRaw.StartsWith(LocalizedStrings.NumberBullet());

                                        if (hasIndent)
                                        {
                                            float actualIndent = Math.Max(pLeftIndent, pFirstLineIndent);
                                            float standardCM = actualIndent > 0.5f ? actualIndent / PointsPerMillimetre : 0.5f;
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                LocalizedStrings.RuleThuop(),
                                                LocalizedStrings.RuleThuop_Do(),
                                                LocalizedStrings.RuleLeThuop(),
                                                string.Format(LocalizedStrings.LabelTotalLe(), standardCM),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // This rule set requires 10.5–11.5 pt. For example, 12 pt
                                        // content is reported here even though it would pass the
                                        // first rule set.
                                        if (fSize < 10.5f || fSize > 11.5f)
                                        {
                                            violations.Add(new RecordInfo(
                                                LocalizedStrings.SheetHinhThuc(),
                                                paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                LocalizedStrings.Rule10Point(),
                                                LocalizedStrings.Check10Point(),
                                                LocalizedStrings.Wrong10Point(),
                                                string.Format(LocalizedStrings.LabelLeNho(), fSize),
                                                LocalizedStrings.DefaultText(),
                                                -1, -1));
                                        }

                                        // Italic or bold content is reported unless the line
                                        // starts with TablePrefix, which lets table captions keep
                                        // their emphasis.
                                        if (para.Range.Font.Italic != 0 || para.Range.Font.Bold != 0)
                                        {
                                            if (!paraText.StartsWith(LocalizedStrings.TablePrefix(), StringComparison.OrdinalIgnoreCase))
                                            {
                                                violations.Add(new RecordInfo(
                                                    LocalizedStrings.SheetHinhThuc(),
                                                    paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                                    LocalizedStrings.RuleNoiDungThuong(),
                                                    LocalizedStrings.CheckND(),
                                                    LocalizedStrings.ErrorND(),
                                                    LocalizedStrings.DesiredND(),
                                                    LocalizedStrings.DefaultText(),
                                                    -1, -1));
                                            }
                                        }
                                    }
                                }
                            }
                            // Only the first table with an appendix cell is checked. Later tables
                            // with the keyword are not examined.
                            break;
                        }
                    }
                }

                // The body scan runs only when no table supplied an appendix cell, so the two
                // sources never both feed mainContentTexts.
                if (!hasCreds)
                {
                    // The rule set is chosen the same way as in the table branch.
                    bool isSpecific = UserSettings.IsCompactMode() || HasCoverSection(doc);
                    bool foundPhulucMarker = false;
                    // doc.Paragraphs covers the whole document, so a heading-like line inside any
                    // table also sets foundPhulucMarker here.
                    foreach (Paragraph para in doc.Paragraphs)
                    {
                        string paraText = CleanText(para.Range.Text).Trim();

                        if (paraText.StartsWith(LocalizedStrings.PhulucHeading(), StringComparison.OrdinalIgnoreCase))
                        {
                            foundPhulucMarker = true;
                            // In the body, the heading may not be indented by more than 1 pt on
                            // either its left or first-line indent. The report shows the sum of
                            // both, divided by PointsPerMillimetre.
                            if (para.LeftIndent > 1f || para.FirstLineIndent > 1f)
                            {
                                violations.Add(new RecordInfo(
                                    LocalizedStrings.SheetHinhThuc(),
                                    LocalizedStrings.PhulucHeading(),
                                    LocalizedStrings.RuleLeIn(),
                                    LocalizedStrings.RuleLeThuopphu(),
                                    LocalizedStrings.RuleLeThuop(),
                                    string.Format(LocalizedStrings.LabelTotalLe(), (para.LeftIndent + para.FirstLineIndent) / PointsPerMillimetre),
                                    LocalizedStrings.DefaultText(),
                                    -1, -1));
                            }

                            // The heading style rules from here to the else branch match the table
                            // branch exactly.
                            if (isSpecific)
                            {
                                if (para.Range.Font.Italic != 0)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        LocalizedStrings.PhulucHeading(),
                                        LocalizedStrings.RuleInNghieng(),
                                        LocalizedStrings.RuleTuoBang(),
                                        LocalizedStrings.RuleLeTrong(),
                                        LocalizedStrings.LabelDungIn(),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                float fontSize = GetFontSize(para.Range, 14f);
                                if (fontSize < 13.5f || fontSize > 14.5f)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        LocalizedStrings.PhulucHeading(),
                                        LocalizedStrings.RuleInNghieng(),
                                        LocalizedStrings.Rule14pt(),
                                        LocalizedStrings.DesiredSize14pt(),
                                        string.Format(LocalizedStrings.LabelLe(), fontSize),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                if (para.Range.Font.Underline == WdUnderline.wdUnderlineNone)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        LocalizedStrings.PhulucHeading(),
                                        LocalizedStrings.RuleGachChan(),
                                        LocalizedStrings.RuleGachChanTuoBang(),
                                        LocalizedStrings.RuleGachChanGach(),
                                        LocalizedStrings.DesiredUnderline(),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }
                            }
                            else
                            {
                                if (para.Range.Font.Italic == 0 || para.Range.Font.Bold == 0)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        LocalizedStrings.PhulucHeading(),
                                        LocalizedStrings.RuleNghDam(),
                                        LocalizedStrings.RuleDungTai(),
                                        LocalizedStrings.RuleKhongPhuluc(),
                                        LocalizedStrings.LabelIn(),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }
                            }
                        }
                        else if (foundPhulucMarker && !string.IsNullOrEmpty(paraText))
                        {
                            // The first content line that IsEndOfSection recognises ends the scan.
                            // That line is neither checked nor collected.
                            if (IsEndOfSection(paraText))
                            {
                                break;
                            }

                            // Lines after the heading are collected until an end line is found,
                            // which keeps signature and footer text out of the bracket checks.
                            mainContentTexts.Add(paraText);

                            // The content checks below repeat the table branch for the chosen rule
                            // set.
                            float fSize = GetFontSize(para.Range, 12f);
                            float pLeftIndent = para.LeftIndent;
                            float pFirstLineIndent = para.FirstLineIndent;
                            string pRaw = para.Range.Text ?? LocalizedStrings.DefaultText();

                            if (isSpecific)
                            {
                                if (fSize < 11.5f || fSize > 12.5f)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                        LocalizedStrings.RuleNoiDungNg(),
                                        LocalizedStrings.RuleND12pt(),
                                        LocalizedStrings.RuleCoChu(),
                                        string.Format(LocalizedStrings.LabelLe(), fSize),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                // Same indent test as the table branch: a positive indent over 0.5
                                // pt, a left indent below -0.5 pt, or a leading leader prefix.
                                bool hasIndent = pLeftIndent > 0.5f || pFirstLineIndent > 0.5f ||
                                                 pLeftIndent < -0.5f || pRaw.StartsWith(LocalizedStrings.dot8()) ||
                                                 pRaw.StartsWith(LocalizedStrings.DashBullet()) ||
                                                 pRaw.StartsWith(LocalizedStrings.NumberBullet());

                                if (hasIndent)
                                {
                                    float actualIndent = Math.Max(pLeftIndent, pFirstLineIndent);
                                    float standardCM = actualIndent > 0.5f ? actualIndent / PointsPerMillimetre : 0.5f;
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                        LocalizedStrings.RuleND_GachDong(),
                                        LocalizedStrings.RuleND_GachDong_Check(),
                                        LocalizedStrings.RuleLeThuop(),
                                        string.Format(LocalizedStrings.LabelTotalLe(), standardCM),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                if (paraText.StartsWith(LocalizedStrings.bullet1(), StringComparison.OrdinalIgnoreCase) || 
                                    paraText.StartsWith(LocalizedStrings.BulletIcon(), StringComparison.OrdinalIgnoreCase) ||
                                    System.Text.RegularExpressions.Regex.IsMatch(paraText, LocalizedStrings.RegexBulletMatch(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                        LocalizedStrings.RuleND_GachDongIcon(),
                                        LocalizedStrings.RuleND_GachDongIcon_Check(),
                                        System.Text.RegularExpressions.Regex.Replace(paraText, LocalizedStrings.RegexBulletReplace(), LocalizedStrings.BulletReplacement()),
                                        paraText,
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }
                            }
                            else
                            {
                                // The second rule set's indent check matches the table branch and
                                // uses RuleThuop.
                                bool hasIndent = pLeftIndent > 0.5f || pFirstLineIndent > 0.5f ||
                                                 pLeftIndent < -0.5f || pRaw.StartsWith(LocalizedStrings.dot8()) ||
                                                 pRaw.StartsWith(LocalizedStrings.DashBullet()) ||
                                                 pRaw.StartsWith(LocalizedStrings.NumberBullet());

                                if (hasIndent)
                                {
                                    float actualIndent = Math.Max(pLeftIndent, pFirstLineIndent);
                                    float standardCM = actualIndent > 0.5f ? actualIndent / PointsPerMillimetre : 0.5f;
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                        LocalizedStrings.RuleThuop(),
                                        LocalizedStrings.RuleThuop_Do(),
                                        LocalizedStrings.RuleLeThuop(),
                                        string.Format(LocalizedStrings.LabelTotalLe(), standardCM),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                // Same 10.5–11.5 pt range as the table branch under the second
                                // rule set.
                                if (fSize < 10.5f || fSize > 11.5f)
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                        LocalizedStrings.Rule10Point(),
                                        LocalizedStrings.Check10Point(),
                                        LocalizedStrings.Wrong10Point(),
                                        string.Format(LocalizedStrings.LabelLeNho(), fSize),
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }

                                // Same emphasis rule as the table branch: TablePrefix lines may be
                                // italic or bold.
                                if (para.Range.Font.Italic != 0 || para.Range.Font.Bold != 0)
                                {
                                    if (!paraText.StartsWith(LocalizedStrings.TablePrefix(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        violations.Add(new RecordInfo(
                                            LocalizedStrings.SheetHinhThuc(),
                                            paraText.Length > 25 ? paraText.Substring(0, 25) : paraText,
                                            LocalizedStrings.RuleNoiDungThuong(),
                                            LocalizedStrings.CheckND(),
                                            LocalizedStrings.ErrorND(),
                                            LocalizedStrings.DesiredND(),
                                            LocalizedStrings.DefaultText(),
                                            -1, -1));
                                    }
                                }
                            }
                        }
                    }
                }

                    // This runs after both scans on whichever source filled the list. With no
                    // content lines, no bracket or name check is made.
                    if (mainContentTexts.Count > 0)
                    {
                        // hasNSD becomes true if any content line contains either marker string.
                        // It is tested only after the loop.
                        bool hasNSD = false;
                        for (int j = 0; j < mainContentTexts.Count; j++)
                        {
                            string mText = mainContentTexts[j];
                            bool isLast = (j == mainContentTexts.Count - 1);

                            // Both substrings are matched without regard to case.
                            if (mText.IndexOf(LocalizedStrings.HuyenMarker(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                                mText.IndexOf(LocalizedStrings.NSD_double_spaces(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                hasNSD = true;
                            }

                            // Every content line, the last one included, must start with one of
                            // the two opening strings. The test is culture-sensitive because no
                            // comparison type is given.
                            if (!mText.StartsWith(LocalizedStrings.BracketOpen()) && !mText.StartsWith(LocalizedStrings.BracketOpenAlt()))
                            {
                                violations.Add(new RecordInfo(
                                    LocalizedStrings.SheetHinhThuc(),
                                    mText.Length > 25 ? mText.Substring(0, 25) : mText,
                                    LocalizedStrings.Rule_Ngoac_Dau(),
                                    LocalizedStrings.Check_Ngoac_No(),
                                    LocalizedStrings.Error_Ngoac_Dau(),
                                    mText,
                                    LocalizedStrings.DefaultText(),
                                    -1, -1));
                            }

                            if (!isLast)
                            {
                                // Each line except the last must end with BracketClose.
                                if (!mText.EndsWith(LocalizedStrings.BracketClose()))
                                {
                                    // The location column shows the last 25 characters, since the
                                    // error concerns the end of the line.
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        mText.Length > 25 ? mText.Substring(mText.Length - 25) : mText,
                                        LocalizedStrings.Rule_Ngoac_Cuoi(),
                                        LocalizedStrings.Check_Ngoac_Cuoi(),
                                        LocalizedStrings.Error_Ngoac_Cuoi(),
                                        mText,
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }
                            }
                            else
                            {
                                // Only the last collected line is held to EndMarkLast. With a
                                // single content line, that line is the last one.
                                if (!mText.EndsWith(LocalizedStrings.EndMarkLast()))
                                {
                                    violations.Add(new RecordInfo(
                                        LocalizedStrings.SheetHinhThuc(),
                                        mText.Length > 25 ? mText.Substring(mText.Length - 25) : mText,
                                        LocalizedStrings.Rule_Ngoac_Cuoi_Hai(),
                                        LocalizedStrings.Check_Ngoac_Hai(),
                                        LocalizedStrings.Error_Ngoac_Cuoi_Hai(),
                                        mText,
                                        LocalizedStrings.DefaultText(),
                                        -1, -1));
                                }
                            }
                        }

                        // The document text is uppercased so it can be matched against the
                        // HOP_DONG and QA_HOP_DONG strings.
                        string allDocText = (docText ?? LocalizedStrings.DefaultText()).ToUpper();
                        // The name-marker rule applies only when the document text contains one of
                        // these strings. One record is added if no content line had a marker.
                        if (allDocText.Contains(LocalizedStrings.HOP_DONG()) || allDocText.Contains(LocalizedStrings.QA_HOP_DONG()))
                        {
                            if (!hasNSD)
                            {
                                violations.Add(new RecordInfo(
                                    LocalizedStrings.SheetHinhThuc(),
                                    LocalizedStrings.PhulucHeading(),
                                    LocalizedStrings.Rule_NSD_Name(),
                                    LocalizedStrings.Check_NSD_Name(),
                                    LocalizedStrings.Error_NSD_Name(),
                                    LocalizedStrings.Desired_NSD_Name(),
                                    LocalizedStrings.DefaultText(),
                                    -1, -1));
                            }
                        }
                    }
            }
            catch
            {
                // silently continue on error
            }
        }

        /// <summary>
        /// Returns true when the uppercased, trimmed text starts with one of nine heading prefixes
        /// or contains one of three fragments. Null or empty text returns false.
        /// </summary>
        public static bool IsSkippableHeading(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // The text is uppercased before the match, so the SkipHeading strings are compared
            // against uppercase text.
            string cleanText = text.ToUpper().Trim();

            return cleanText.StartsWith(LocalizedStrings.SkipHeading1()) || cleanText.StartsWith(LocalizedStrings.SkipHeading2()) ||
                   cleanText.StartsWith(LocalizedStrings.SkipHeading3()) || cleanText.StartsWith(LocalizedStrings.SkipHeading4()) ||
                   cleanText.StartsWith(LocalizedStrings.SkipHeading5()) || cleanText.StartsWith(LocalizedStrings.SkipHeading6()) ||
                   cleanText.StartsWith(LocalizedStrings.SkipHeading7()) || cleanText.StartsWith(LocalizedStrings.SkipHeading8()) ||
                   cleanText.StartsWith(LocalizedStrings.SkipHeading9()) || cleanText.Contains(LocalizedStrings.SkipHeadingPart1()) ||
                   cleanText.Contains(LocalizedStrings.SkipHeadingPart2()) || cleanText.Contains(LocalizedStrings.SkipHeadingPart3());
        }

        /// <summary>
        /// Decides whether a body line ends the appendix content. Lines from the user's footer
        /// settings are checked first, then a fixed list of titles and prefixes.
        /// </summary>
        private static bool IsEndOfSection(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            // The text is uppercased with the current culture and trimmed, so matching ignores
            // case and surrounding spaces.
            string cleanText = text.ToUpper().Trim();

            string[] parsed;
            string marker;

            // The footer setting may hold several lines. Each non-empty trimmed line is a separate
            // marker.
            if (!string.IsNullOrEmpty(UserSettings.FooterRight()))
            {
                // Splitting on CR and LF separately, with empty entries removed, handles CRLF,
                // CR-only and LF-only settings alike.
                parsed = UserSettings.FooterRight().Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string t in parsed)
                {
                    marker = t.Trim().ToUpper();
                    if (!string.IsNullOrEmpty(marker))
                    {
                        // Matching works in both directions. A paragraph "DEF" ends the section
                        // when the footer line is "ABC DEF", and so does "ABC DEF GHI". cleanText
                        // is non-empty here, so an empty paragraph cannot match every marker.
                        if (cleanText.Contains(marker) || marker.Contains(cleanText))
                        {
                            return true;
                        }
                    }
                }
            }

            // The print footer setting is checked in the same way as the footer setting above.
            if (!string.IsNullOrEmpty(UserSettings.PrintFooterRight()))
            {
                parsed = UserSettings.PrintFooterRight().Split(new string[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string t in parsed)
                {
                    marker = t.Trim().ToUpper();
                    if (!string.IsNullOrEmpty(marker))
                    {
                        if (cleanText.Contains(marker) || marker.Contains(cleanText))
                        {
                            return true;
                        }
                    }
                }
            }

            // The fixed list mixes three kinds of test: substring matches anywhere, prefix
            // matches, and one exact match with EndTitleExact. Some SkipHeading values also appear
            // here, so headings that IsSkippableHeading accepts also end the appendix.
            if (cleanText.Contains(LocalizedStrings.HOP_DONG()) || cleanText.Contains(LocalizedStrings.EndTitle1()) ||
                cleanText.Contains(LocalizedStrings.EndTitle2()) || cleanText.Contains(LocalizedStrings.EndTitle3()) ||
                cleanText.Contains(LocalizedStrings.EndTitle4()) || cleanText.Contains(LocalizedStrings.EndTitle5()) ||
                cleanText.Contains(LocalizedStrings.EndTitle6()) || cleanText.Contains(LocalizedStrings.EndTitle7()) ||
                cleanText.Contains(LocalizedStrings.EndTitle8()) || cleanText.Contains(LocalizedStrings.EndTitle9()) ||
                cleanText.Contains(LocalizedStrings.EndTitle10()) || cleanText.Contains(LocalizedStrings.EndTitle11()) ||
                cleanText.Contains(LocalizedStrings.EndTitle12()) || cleanText.Contains(LocalizedStrings.EndTitle13()) ||
                cleanText.Contains(LocalizedStrings.EndTitle14()) || cleanText.Contains(LocalizedStrings.SkipHeading1()) ||
                cleanText.Contains(LocalizedStrings.SkipHeading2()) || cleanText.Contains(LocalizedStrings.SkipHeading3()) ||
                cleanText.Contains(LocalizedStrings.EndTitle15()) || cleanText.Contains(LocalizedStrings.EndTitle16()) ||
                cleanText.Contains(LocalizedStrings.EndTitle17()) || cleanText.Contains(LocalizedStrings.EndTitle18()) ||
                cleanText.Contains(LocalizedStrings.EndTitle19()) || cleanText.Contains(LocalizedStrings.EndTitle20()) ||
                cleanText.StartsWith(LocalizedStrings.EndPrefix1()) || cleanText.StartsWith(LocalizedStrings.EndPrefix2()) ||
                cleanText.StartsWith(LocalizedStrings.EndPrefix3()) || cleanText.StartsWith(LocalizedStrings.EndPrefix4()) ||
                cleanText.StartsWith(LocalizedStrings.EndPrefix5()) || cleanText.StartsWith(LocalizedStrings.EndPrefix6()) ||
                cleanText.StartsWith(LocalizedStrings.EndPrefix7()) || cleanText.StartsWith(LocalizedStrings.EndPrefix8()) ||
                cleanText == LocalizedStrings.EndTitleExact() || cleanText.StartsWith(LocalizedStrings.EndPrefix9()) ||
                cleanText.StartsWith(LocalizedStrings.SkipHeading5()) || cleanText.StartsWith(LocalizedStrings.SkipHeading6()) ||
                cleanText.StartsWith(LocalizedStrings.SkipHeading4()) || cleanText.StartsWith(LocalizedStrings.EndPrefix10()) ||
                cleanText.StartsWith(LocalizedStrings.SkipHeading8()) || cleanText.StartsWith(LocalizedStrings.SkipHeading9()) ||
                cleanText.StartsWith(LocalizedStrings.SkipHeading7()) || cleanText.StartsWith(LocalizedStrings.EndPrefix11()))
            {
                return true;
            }

            return false;
        }
    }
}
