/*
 * Checks the opening block of a Word document against layout and typography rules. It adds one
 * RecordInfo per deviation to a list owned by the caller and never throws to it.
 * CheckRangeFormatting drives the work: after its early exits it inspects the first table's column
 * widths, the paragraphs of its top-right cell, the paragraph FindFirstTitleParagraph picks from
 * the right column, the left cell through CheckHeadingBlock and a numbered line in the left
 * column, then hands numberParagraph and dateParagraph to CheckParagraphAlignment. Three flags set
 * during the table pass decide whether a whole-document fallback scan runs and which
 * missing-element records are added at the end. Nearly every Word interop access sits in its own
 * catch-all block, so a failing COM call skips only that step. ValidateDocument is a separate
 * entry point that passes the document's full text to IsClauseHeading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Runs all opening-block checks and adds what it finds to issues. The strict flag is only
        /// forwarded to CheckFirstPageLayout. The outer try ends the pass silently on any uncaught
        /// failure and keeps whatever records were already added.
        /// </summary>
        private static void CheckRangeFormatting(Word.Document document, List<RecordInfo> issues, bool strict)
        {
            // Documents that HasCoverSection accepts go wholly to CheckFirstPageLayout, and none
            // of the table, fallback or missing-element checks below run for them.
            if (HasCoverSection(document)) { CheckFirstPageLayout(document, issues, strict); return; }
            try
            {
                // Looks at no more than the first five paragraphs. Word collections are 1-based,
                // so i runs from 1 to 5, and a document with three paragraphs checks just those
                // three.
                for (int i = 1; i <= Math.Min(document.Paragraphs.Count, 5); i++)
                {
                    string text = CleanText(document.Paragraphs[i].Range.Text).Trim();
                    // A match here ends the method before any record is added. Two markers are
                    // tested as case-insensitive prefixes of the trimmed text, and the other five
                    // as case-sensitive substrings anywhere in it.
                    if (text.StartsWith(DocumentStrings.LocalizedStrings.k(), StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.L(), StringComparison.OrdinalIgnoreCase) || text.Contains(DocumentStrings.LocalizedStrings.l()) || text.Contains(DocumentStrings.LocalizedStrings.M()) || text.Contains(DocumentStrings.LocalizedStrings.m()) || text.Contains(DocumentStrings.LocalizedStrings.N()) || text.Contains(DocumentStrings.LocalizedStrings.n()))
                    {
                        return;
                    }
                }
                // These flags record whether the table pass found each of three elements. They
                // decide both whether the whole-document fallback runs and which of the three
                // final missing-element records are added.
                bool headerFound = false;
                bool mottoFound = false;
                bool numberFound = false;
                // Only the first table in the document is examined. With no tables every flag
                // stays false and the fallback scan below decides them.
                if (document.Tables.Count >= 1)
                {
                    Word.Table table = document.Tables[1];
                    // The width check needs at least two columns. With one column it is skipped,
                    // but the cell-based checks below are still attempted inside their own try
                    // blocks.
                    if (table.Columns.Count >= 2)
                    {
                        try
                        {
                            // The section is taken from the table's own range, so page setup comes
                            // from whichever section holds the first table, not from the
                            // document's first section.
                            Word.Section section = table.Range.Sections[1];
                            // A section counts as landscape either by its orientation setting or
                            // simply by being wider than it is tall.
                            bool isLandscape = section.PageSetup.Orientation == Word.WdOrientation.wdOrientLandscape || section.PageSetup.PageWidth > section.PageSetup.PageHeight;
                            float textWidth = section.PageSetup.PageWidth - section.PageSetup.LeftMargin - section.PageSetup.RightMargin;
                            // A text width under 300 points is replaced with a fixed value for
                            // each orientation. textWidth only feeds the message text, so this
                            // does not change which tables get flagged.
                            if (textWidth < 300f) { textWidth = isLandscape ? 700.16f : 453.54f; }
                            // Widths come from row 1 only; later rows with other widths are not
                            // considered.
                            float leftWidth = table.Cell(1, 1).Width;
                            float rightWidth = table.Cell(1, 2).Width;
                            float totalWidth = leftWidth + rightWidth;
                            if (isLandscape)
                            {
                                // A landscape table is flagged when its two first-row cells add up
                                // to less than 550 points, or when the right cell is more than 30
                                // points away from 388.34705. Example: widths 180 and 400 give a
                                // total of 580 and a right-cell gap of 11.65, so nothing is
                                // recorded. Widths 140 and 400 give a total of 540 and are
                                // flagged.
                                if (totalWidth < 550f || Math.Abs(rightWidth - 388.34705f) > 30f)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CP(), DocumentStrings.LocalizedStrings.cu(), DocumentStrings.LocalizedStrings.EM(), DocumentStrings.LocalizedStrings.Em(), String.Format(DocumentStrings.LocalizedStrings.cW(), textWidth / 28.35f), String.Format(DocumentStrings.LocalizedStrings.cw(), totalWidth / 28.35f, rightWidth / 28.35f), DocumentStrings.LocalizedStrings.cX(), -1, -1));
                                }
                            }
                            else if (totalWidth > 550f)
                            {
                                // Other tables only have an upper bound: a total over 550 points
                                // is flagged, e.g. 250 + 320 = 570. Both width messages divide
                                // their point values by 28.35f before formatting them.
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CP(), DocumentStrings.LocalizedStrings.cu(), DocumentStrings.LocalizedStrings.EM(), DocumentStrings.LocalizedStrings.EN(), String.Format(DocumentStrings.LocalizedStrings.cY(), textWidth / 28.35f), String.Format(DocumentStrings.LocalizedStrings.cy(), totalWidth / 28.35f), DocumentStrings.LocalizedStrings.cX(), -1, -1));
                            }
                        }
                        catch { }
                    }
                    // A failure while reading the top-right cell leaves headerFound and mottoFound
                    // false, so the fallback scan then looks for them across the whole document.
                    try
                    {
                        // Every paragraph of the top-right cell is checked for both element kinds.
                        // One paragraph can count as both, and the loop does not stop at the first
                        // hit, so repeated lines each add their own records.
                        Word.Cell cell = table.Cell(1, 2);
                        foreach (Word.Paragraph para in cell.Range.Paragraphs)
                        {
                            string paraText = CleanText(para.Range.Text);
                            if (!String.IsNullOrEmpty(paraText))
                            {
                                // The marker tests run on an uppercased copy, while the Ep()/EQ()
                                // presence test below runs on paraText as written, so the two
                                // tests treat case differently.
                                string upper = paraText.ToUpper();
                                // Any of three markers makes the paragraph a header line and sets
                                // headerFound. The nested checks run only for such paragraphs.
                                bool isHeader = upper.Contains(DocumentStrings.LocalizedStrings.cZ()) || upper.Contains(DocumentStrings.LocalizedStrings.cz()) || upper.Contains(DocumentStrings.LocalizedStrings.DA());
                                if (isHeader)
                                {
                                    headerFound = true;
                                    if (upper.Contains(DocumentStrings.LocalizedStrings.DA()) || upper.Contains(DocumentStrings.LocalizedStrings.En()))
                                    {
                                        // In the cell scan, this is the only record that carries
                                        // the paragraph's Start and End offsets; the others pass
                                        // -1 for both.
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.DA(), DocumentStrings.LocalizedStrings.EO(), DocumentStrings.LocalizedStrings.Eo(), DocumentStrings.LocalizedStrings.cz(), paraText, DocumentStrings.LocalizedStrings.EP(), para.Range.Start, para.Range.End));
                                    }
                                    // Flags a header paragraph that contains neither Ep() nor
                                    // EQ(), and offers Ep() as the expected text.
                                    if (!paraText.Contains(DocumentStrings.LocalizedStrings.Ep()) && !paraText.Contains(DocumentStrings.LocalizedStrings.EQ()))
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), paraText, DocumentStrings.LocalizedStrings.Eq(), DocumentStrings.LocalizedStrings.ER(), DocumentStrings.LocalizedStrings.Ep(), paraText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                    // The size must fall between 11.5 and 13.5 points inclusive,
                                    // and 13 is passed as GetFontSize's second argument. A size of
                                    // 14 would be recorded; 12 would not.
                                    float headerSize = GetFontSize(para.Range, 13f);
                                    if (headerSize < 11.5f || headerSize > 13.5f)
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Ep(), DocumentStrings.LocalizedStrings.Er(), DocumentStrings.LocalizedStrings.ES(), DocumentStrings.LocalizedStrings.Es(), String.Format(DocumentStrings.LocalizedStrings.Cr(), headerSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                    // Word reports Font.Bold as 0 only when no part of the range
                                    // is bold. True is -1 and mixed formatting is wdUndefined, so
                                    // a partly bold line passes this check.
                                    if (para.Range.Font.Bold == 0)
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.Ep(), DocumentStrings.LocalizedStrings.ET(), DocumentStrings.LocalizedStrings.Et(), DocumentStrings.LocalizedStrings.cs(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                }
                                // A paragraph sets mottoFound only when its uppercased text holds
                                // both Da() and DB(); either one alone is ignored.
                                if (upper.Contains(DocumentStrings.LocalizedStrings.Da()) && upper.Contains(DocumentStrings.LocalizedStrings.DB()))
                                {
                                    mottoFound = true;
                                    // Any of six listed substrings in the paragraph produces a
                                    // record that offers af() as the replacement text.
                                    if (paraText.Contains(DocumentStrings.LocalizedStrings.EU()) || paraText.Contains(DocumentStrings.LocalizedStrings.Eu()) || paraText.Contains(DocumentStrings.LocalizedStrings.EV()) || paraText.Contains(DocumentStrings.LocalizedStrings.Ev()) || paraText.Contains(DocumentStrings.LocalizedStrings.EW()) || paraText.Contains(DocumentStrings.LocalizedStrings.Ew()))
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), paraText, DocumentStrings.LocalizedStrings.EX(), DocumentStrings.LocalizedStrings.Ex(), DocumentStrings.LocalizedStrings.af(), paraText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                    // This runs independently of the previous check, so a
                                    // paragraph lacking af() that also holds one of those
                                    // substrings yields both records.
                                    if (!paraText.Contains(DocumentStrings.LocalizedStrings.af()))
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.af(), DocumentStrings.LocalizedStrings.EY(), DocumentStrings.LocalizedStrings.Ey(), DocumentStrings.LocalizedStrings.af(), paraText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                    // The accepted band here is 12.5 to 14.5 points, one point
                                    // higher than the header band above. A size of 14 passes; 12
                                    // is recorded.
                                    float mottoSize = GetFontSize(para.Range, 13f);
                                    if (mottoSize < 12.5f || mottoSize > 14.5f)
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.af(), DocumentStrings.LocalizedStrings.EZ(), DocumentStrings.LocalizedStrings.Ez(), DocumentStrings.LocalizedStrings.eA(), String.Format(DocumentStrings.LocalizedStrings.Cr(), mottoSize), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                    if (para.Range.Font.Bold == 0)
                                    {
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), DocumentStrings.LocalizedStrings.af(), DocumentStrings.LocalizedStrings.ea(), DocumentStrings.LocalizedStrings.eB(), DocumentStrings.LocalizedStrings.cs(), DocumentStrings.LocalizedStrings.cT(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    // dateParagraph stays null when no cell yields a match or a cell lookup
                    // throws. In that case the table-pass alignment check below is skipped.
                    Word.Paragraph dateParagraph = null;
                    try
                    {
                        // With two or more rows, row 2 of the right column is searched first, and
                        // row 1 only if that finds nothing. A one-row table only has row 1 to
                        // search.
                        if (table.Rows.Count >= 2)
                        {
                            // FindFirstTitleParagraph adds its own records for the paragraph it
                            // returns, so this call both locates and checks that paragraph.
                            dateParagraph = FindFirstTitleParagraph(table.Cell(2, 2).Range, issues);
                            if (dateParagraph == null) dateParagraph = FindFirstTitleParagraph(table.Cell(1, 2).Range, issues);
                        }
                        else
                        {
                            dateParagraph = FindFirstTitleParagraph(table.Cell(1, 2).Range, issues);
                        }
                    }
                    catch { }
                    // The top-left cell is checked as a heading block. A failure there does not
                    // stop the number-line checks that follow.
                    try
                    {
                        Word.Cell leftCell = table.Cell(1, 1);
                        CheckHeadingBlock(leftCell.Range, issues);
                    }
                    catch { }
                    // numberParagraph ends up as the last paragraph in the chosen cell whose
                    // trimmed text starts with Dc() or DD(). It stays null if no paragraph does.
                    Word.Paragraph numberParagraph = null;
                    try
                    {
                        // Only the first two rows of the left column are scanned. The first row
                        // whose text contains P() or p() (case-insensitively) is the only one
                        // processed, because of the break below.
                        for (int row = 1; row <= Math.Min(table.Rows.Count, 2); row++)
                        {
                            string cellText = CleanText(table.Cell(row, 1).Range.Text);
                            if (cellText.IndexOf(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase) >= 0 || cellText.IndexOf(DocumentStrings.LocalizedStrings.p(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                numberFound = true;
                                foreach (Word.Paragraph para in table.Cell(row, 1).Range.Paragraphs)
                                {
                                    string lineText = CleanText(para.Range.Text).Trim();
                                    // Only paragraphs starting with Dc() or DD() are checked.
                                    // Other lines in the matching cell are ignored, even though
                                    // the cell as a whole matched.
                                    if (lineText.StartsWith(DocumentStrings.LocalizedStrings.Dc(), StringComparison.OrdinalIgnoreCase) || lineText.StartsWith(DocumentStrings.LocalizedStrings.DD(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        numberParagraph = para;
                                        // A line that starts with Dc()/DD() but not with P()/p()
                                        // gets at most one prefix record. The Ed()/eb() prefix
                                        // test is tried first, and the ed() pattern only when that
                                        // fails.
                                        if (!lineText.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase) && !lineText.StartsWith(DocumentStrings.LocalizedStrings.p(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (lineText.StartsWith(DocumentStrings.LocalizedStrings.Ed(), StringComparison.OrdinalIgnoreCase) || lineText.StartsWith(DocumentStrings.LocalizedStrings.eb(), StringComparison.OrdinalIgnoreCase))
                                            {
                                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), lineText, DocumentStrings.LocalizedStrings.eC(), DocumentStrings.LocalizedStrings.ec(), DocumentStrings.LocalizedStrings.eD(), lineText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                            }
                                            else if (System.Text.RegularExpressions.Regex.IsMatch(lineText, DocumentStrings.LocalizedStrings.ed(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                            {
                                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), lineText, DocumentStrings.LocalizedStrings.eC(), DocumentStrings.LocalizedStrings.eE(), DocumentStrings.LocalizedStrings.eD(), lineText, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                            }
                                        }

                                        // The first ee() match is recorded together with a
                                        // suggestion built by replacing every eF() match inside it
                                        // with ef().
                                        var mUbr = System.Text.RegularExpressions.Regex.Match(lineText, DocumentStrings.LocalizedStrings.ee());
                                        if (mUbr.Success)
                                        {
                                            string normalized = System.Text.RegularExpressions.Regex.Replace(mUbr.Value, DocumentStrings.LocalizedStrings.eF(), DocumentStrings.LocalizedStrings.ef());
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), mUbr.Value, DocumentStrings.LocalizedStrings.eG(), DocumentStrings.LocalizedStrings.eg(), normalized, mUbr.Value, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }

                                        // When eH() matches, capture group 1 is wrapped between
                                        // eh() and ef() to build the suggested text, which is also
                                        // embedded in the message.
                                        var mSoCvTinh = System.Text.RegularExpressions.Regex.Match(lineText, DocumentStrings.LocalizedStrings.eH(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                        if (mSoCvTinh.Success)
                                        {
                                            string socv = DocumentStrings.LocalizedStrings.eh() + mSoCvTinh.Groups[1].Value + DocumentStrings.LocalizedStrings.ef();
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), mSoCvTinh.Value, DocumentStrings.LocalizedStrings.eI(), DocumentStrings.LocalizedStrings.ei() + socv + DocumentStrings.LocalizedStrings.Dl(), socv, mSoCvTinh.Value, DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }

                                        // The expected size is the user's third heading size when
                                        // it is positive, otherwise 13. With a setting of 14, a
                                        // measured 13.5 is flagged (gap 0.5), but 13.7 is not (gap
                                        // 0.3).
                                        float expectedPt = UserSettings.FontSizeHeading3() > 0 ? UserSettings.FontSizeHeading3() : 13f;
                                        float sizePt = GetFontSize(para.Range, expectedPt);
                                        if (Math.Abs(sizePt - expectedPt) > 0.4f)
                                        {
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), lineText, DocumentStrings.LocalizedStrings.DR(), String.Format(DocumentStrings.LocalizedStrings.eJ(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), sizePt), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }

                                        // Unlike the Bold == 0 tests above, this uses != 0, so
                                        // mixed italic or bold formatting (wdUndefined) is
                                        // recorded as well.
                                        if (para.Range.Font.Italic != 0 || para.Range.Font.Bold != 0)
                                        {
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), lineText, DocumentStrings.LocalizedStrings.ej(), DocumentStrings.LocalizedStrings.Ek(), DocumentStrings.LocalizedStrings.EL(), DocumentStrings.LocalizedStrings.El(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                                        }
                                    }
                                }
                                // Stops after the first left-column row holding the marker, even
                                // if row 2 would also match.
                                break;
                            }
                        }
                    }
                    catch { }
                    // Alignment is compared only when the table pass found both paragraphs.
                    if (numberParagraph != null && dateParagraph != null)
                    {
                        CheckParagraphAlignment(numberParagraph, dateParagraph, issues);
                    }
                }
                // The whole-document scan runs when any of the three elements is still missing,
                // including when there is no table at all. It can set flags to true but never back
                // to false.
                if (!headerFound || !mottoFound || !numberFound)
                {
                    Word.Paragraph numberCandidate = null;
                    Word.Paragraph dateCandidate = null;
                    // Every paragraph in the document is visited. Once a flag is set, later
                    // paragraphs are no longer tested for that element.
                    foreach (Word.Paragraph para in document.Paragraphs)
                    {
                        string upperText = CleanText(para.Range.Text).ToUpper();
                        if (!headerFound)
                        {
                            // The fallback accepts Ep(), EQ() or cZ() in the uppercased text, a
                            // different set of markers from the one the table pass used.
                            if (upperText.Contains(DocumentStrings.LocalizedStrings.Ep()) || upperText.Contains(DocumentStrings.LocalizedStrings.EQ()) || upperText.Contains(DocumentStrings.LocalizedStrings.cZ()))
                            {
                                headerFound = true;
                            }
                        }
                        // The fallback uses the same rule for mottoFound as the table pass: both
                        // Da() and DB() must be present.
                        if (!mottoFound && upperText.Contains(DocumentStrings.LocalizedStrings.Da()) && upperText.Contains(DocumentStrings.LocalizedStrings.DB())) 
                        { 
                            mottoFound = true; 
                        }
                        if (!numberFound)
                        {
                            // numberCandidate is assigned only here and only while numberFound is
                            // false, so it is the first matching paragraph. If the table pass
                            // already found the number line, no candidate is taken.
                            if (upperText.StartsWith(DocumentStrings.LocalizedStrings.p()) || upperText.Contains(DocumentStrings.LocalizedStrings.eb()) || upperText.Contains(DocumentStrings.LocalizedStrings.p()))
                            {
                                numberFound = true; numberCandidate = para;
                            }
                        }
                        // dateCandidate is the first paragraph whose raw, lowercased text contains
                        // all of Di(), DJ() and Dj(). It reads Range.Text directly rather than
                        // through CleanText, and is collected whether or not dateParagraph was
                        // found earlier.
                        if (dateCandidate == null && para.Range.Text.ToLower().Contains(DocumentStrings.LocalizedStrings.Di()) && para.Range.Text.ToLower().Contains(DocumentStrings.LocalizedStrings.DJ()) && para.Range.Text.ToLower().Contains(DocumentStrings.LocalizedStrings.Dj()))
                        {
                            dateCandidate = para;
                        }
                    }
                    // numberCandidate can only be set when the table pass left numberFound false,
                    // so this check and the table-pass alignment check never both run.
                    if (numberCandidate != null && dateCandidate != null) { CheckParagraphAlignment(numberCandidate, dateCandidate, issues); }
                }
                // Each element still missing after both passes adds one record, with U() as the
                // first argument and -1 offsets. All three can be added in the same run.
                if (!headerFound) { issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), DocumentStrings.LocalizedStrings.A(), DocumentStrings.LocalizedStrings.eK(), DocumentStrings.LocalizedStrings.ek(), DocumentStrings.LocalizedStrings.Ep(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1)); }
                if (!mottoFound) { issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), DocumentStrings.LocalizedStrings.A(), DocumentStrings.LocalizedStrings.eL(), DocumentStrings.LocalizedStrings.el(), DocumentStrings.LocalizedStrings.af(), DocumentStrings.LocalizedStrings.DG(), DocumentStrings.LocalizedStrings.A(), -1, -1)); }
                if (!numberFound) { issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.U(), DocumentStrings.LocalizedStrings.A(), DocumentStrings.LocalizedStrings.eM(), DocumentStrings.LocalizedStrings.em(), DocumentStrings.LocalizedStrings.eN(), DocumentStrings.LocalizedStrings.en(), DocumentStrings.LocalizedStrings.A(), -1, -1)); }
            }
            catch { }
        }
        /// <summary>
        /// Returns the first paragraph in range whose cleaned, lowercased text contains all of
        /// Di(), DJ() and Dj(), after adding records for its wording, italics, size and alignment.
        /// Returns null when no paragraph matches or a Word call throws; in the second case,
        /// records already added stay in the list.
        /// </summary>
        private static Word.Paragraph FindFirstTitleParagraph(Word.Range range, List<RecordInfo> issues)
        {
            try
            {
                foreach (Word.Paragraph para in range.Paragraphs)
                {
                    string text = CleanText(para.Range.Text);
                    // The cleaned text must be non-empty. The three markers are matched against a
                    // lowercased copy, while the checks below use the text as cleaned.
                    if (!String.IsNullOrEmpty(text) && text.ToLower().Contains(DocumentStrings.LocalizedStrings.Di()) && text.ToLower().Contains(DocumentStrings.LocalizedStrings.DJ()) && text.ToLower().Contains(DocumentStrings.LocalizedStrings.Dj()))
                    {
                        // Regex.Match finds only the first occurrence, so each pattern below is
                        // reported at most once per paragraph. Group 1 of DK() is spliced into
                        // both the message and the suggested text.
                        var mNgay = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.DK(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (mNgay.Success)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), mNgay.Value, DocumentStrings.LocalizedStrings.Dk(), DocumentStrings.LocalizedStrings.DL() + mNgay.Groups[1].Value + DocumentStrings.LocalizedStrings.Dl(), DocumentStrings.LocalizedStrings.DM() + mNgay.Groups[1].Value, mNgay.Value, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Same shape with Dm(): group 1 is placed between Dn() and Dl() for the
                        // message, and after DO() for the suggestion.
                        var mTinh = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.Dm(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (mTinh.Success)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), mTinh.Value, DocumentStrings.LocalizedStrings.DN(), DocumentStrings.LocalizedStrings.Dn() + mTinh.Groups[1].Value + DocumentStrings.LocalizedStrings.Dl(), DocumentStrings.LocalizedStrings.DO() + mTinh.Groups[1].Value, mTinh.Value, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Italic == 0 means no part of the paragraph is italic. A partly italic
                        // paragraph reports wdUndefined and is not flagged.
                        if (para.Range.Font.Italic == 0)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.Do(), DocumentStrings.LocalizedStrings.DP(), DocumentStrings.LocalizedStrings.Dp(), DocumentStrings.LocalizedStrings.DQ(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Records the paragraph when eO() is absent but the eo() pattern matches,
                        // ignoring case.
                        if (!text.Contains(DocumentStrings.LocalizedStrings.eO()) && System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.eo(), System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.eP(), DocumentStrings.LocalizedStrings.ep(), DocumentStrings.LocalizedStrings.eQ(), text, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // This match is case-sensitive, unlike the two pattern matches before it.
                        var mSoCvTinh = System.Text.RegularExpressions.Regex.Match(text, DocumentStrings.LocalizedStrings.eq());
                        if (mSoCvTinh.Success)
                        {
                            string hasSpaces = mSoCvTinh.Value;
                            // The suggestion is the match lowercased, and the unchanged match is
                            // passed alongside it.
                            string noSpaces = mSoCvTinh.Value.ToLower();
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), mSoCvTinh.Value, DocumentStrings.LocalizedStrings.eR(), DocumentStrings.LocalizedStrings.er() + mSoCvTinh.Value + DocumentStrings.LocalizedStrings.eS(), noSpaces, hasSpaces, DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }

                        // Same 12.5–14.5 point band as the mottoFound line, with 13 passed as
                        // GetFontSize's second argument.
                        float size = GetFontSize(para.Range, 13f);
                        if (size < 12.5f || size > 14.5f)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.es(), DocumentStrings.LocalizedStrings.eT(), DocumentStrings.LocalizedStrings.eA(), String.Format(DocumentStrings.LocalizedStrings.Cr(), size), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Only right or centred alignment is accepted. Left, justified and any
                        // other alignment setting is recorded.
                        if (para.Alignment != Word.WdParagraphAlignment.wdAlignParagraphRight && para.Alignment != Word.WdParagraphAlignment.wdAlignParagraphCenter)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.Du(), DocumentStrings.LocalizedStrings.DV(), DocumentStrings.LocalizedStrings.Dv(), DocumentStrings.LocalizedStrings.DW(), DocumentStrings.LocalizedStrings.A(), -1, -1));
                        }
                        // Returning here ends the scan, so later matching paragraphs in the same
                        // range are neither checked nor returned.
                        return para;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Reports a placement mismatch between two paragraphs. It compares table rows when both
        /// sit in tables, and otherwise the vertical page position of their first characters. The
        /// callers above pass the number paragraph first and the date paragraph second.
        /// </summary>
        private static void CheckParagraphAlignment(Word.Paragraph first, Word.Paragraph second, List<RecordInfo> issues)
        {
            // A null on either side ends the check without a record.
            if (first == null || second == null) return;

            try
            {
                // Cover-section documents skip this check. If HasCoverSection throws, the check
                // carries on.
                if (HasCoverSection(first.Range.Document)) return;
            }
            catch { }

            try
            {
                // Both paragraphs must lie inside a table for the row comparison. Otherwise only
                // the position comparison runs.
                if (first.Range.Tables.Count > 0 && second.Range.Tables.Count > 0)
                {
                    try
                    {
                        Word.Cell firstCell = first.Range.Cells[1];
                        Word.Cell secondCell = second.Range.Cells[1];
                        // Different row indexes produce one record and end the method. Paragraphs
                        // in the same row, or a failed cell lookup, fall through to the position
                        // comparison.
                        if (firstCell.RowIndex != secondCell.RowIndex)
                        {
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), first.Range.Text.Trim(), DocumentStrings.LocalizedStrings.et(), String.Format(DocumentStrings.LocalizedStrings.eU(), firstCell.RowIndex, secondCell.RowIndex), DocumentStrings.LocalizedStrings.eu(), String.Format(DocumentStrings.LocalizedStrings.eV(), firstCell.RowIndex, secondCell.RowIndex), DocumentStrings.LocalizedStrings.A(), -1, -1));
                            return;
                        }
                    }
                    catch { }
                }

                float oLeft = 0f;
                float pLeft = 0f;
                bool hasPositions = false;
                try
                {
                    // The first character is measured rather than the whole paragraph. An empty
                    // Characters collection falls back to the full range.
                    Word.Range firstStart = first.Range.Characters.Count > 0 ? first.Range.Characters[1] : first.Range;
                    Word.Range secondStart = second.Range.Characters.Count > 0 ? second.Range.Characters[1] : second.Range;
                    // Both values are vertical distances from the top of the page, in points, as
                    // reported by Word's Information property.
                    oLeft = (float)firstStart.Information[Word.WdInformation.wdVerticalPositionRelativeToPage];
                    pLeft = (float)secondStart.Information[Word.WdInformation.wdVerticalPositionRelativeToPage];
                    // Positions are used only when both are strictly positive. A zero or negative
                    // reading, or an exception, leaves hasPositions false, so no position record
                    // is produced.
                    hasPositions = oLeft > 0 && pLeft > 0;
                }
                catch { }

                if (hasPositions)
                {
                    float diff = Math.Abs(oLeft - pLeft);
                    float diffCm = diff / 28.35f;
                    // A gap of 4 points or more is recorded. Example: positions 100 and 106 give a
                    // diff of 6 and a diffCm of 6 / 28.35 ≈ 0.21. Positions 100 and 103 give a
                    // diff of 3, and nothing is added.
                    if (diff >= 4f)
                    {
                        // side is eW() when the first paragraph sits higher on the page (smaller
                        // distance from the top), and ev() otherwise.
                        string side = oLeft < pLeft ? DocumentStrings.LocalizedStrings.eW() : DocumentStrings.LocalizedStrings.ev();
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), first.Range.Text.Trim(), DocumentStrings.LocalizedStrings.et(), String.Format(DocumentStrings.LocalizedStrings.ew(), side, diffCm), DocumentStrings.LocalizedStrings.eu(), String.Format(DocumentStrings.LocalizedStrings.eX(), diffCm, diff), DocumentStrings.LocalizedStrings.A(), -1, -1));
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Checks the leading lines of a range as a heading block; above, it is called with the
        /// top-left table cell. It gathers consecutive qualifying paragraphs, then applies bold,
        /// case and size rules chosen by how many lines there are and what they say.
        /// </summary>
        private static void CheckHeadingBlock(Word.Range range, List<RecordInfo> issues)
        {
            if (range == null) return;
            // In cover-section documents the range goes to CollectFormatIssues instead, and
            // nothing else here runs.
            try { if (HasCoverSection(range.Document)) { CollectFormatIssues(range, issues); return; } }
            catch { }

            try
            {
                // headers holds the leading paragraphs, in document order, up to the first stop
                // condition.
                List<Word.Paragraph> headers = new List<Word.Paragraph>();
                foreach (Word.Paragraph para in range.Paragraphs)
                {
                    string text = CleanText(para.Range.Text).Trim();
                    // Blank lines and lines under three characters are skipped with continue
                    // rather than treated as a stop, so they neither end the block nor join it.
                    if (String.IsNullOrEmpty(text) || text.Length < 3) continue;
                    // The block ends at the first line that matches any of these markers or fails
                    // the dU() pattern, and that line and everything after it are left out. If the
                    // first long line stops it, headers is empty and no checks run.
                    if (text.StartsWith(DocumentStrings.LocalizedStrings.P(), StringComparison.OrdinalIgnoreCase) || text.StartsWith(DocumentStrings.LocalizedStrings.p(), StringComparison.OrdinalIgnoreCase) ||
                        text.ToLower().StartsWith(DocumentStrings.LocalizedStrings.Q()) || text.ToUpper().Contains(DocumentStrings.LocalizedStrings.q()) || text.Contains(DocumentStrings.LocalizedStrings.dS()) || text.Contains(DocumentStrings.LocalizedStrings.ds()) || 
                        text.Contains(DocumentStrings.LocalizedStrings.dT()) || text.Contains(DocumentStrings.LocalizedStrings.dt()) || !System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dU()))
                    {
                        break;
                    }
                    headers.Add(para);
                }

                // With exactly one line, the line must be bold, is tested against dY() and is
                // size-checked against the second heading setting.
                if (headers.Count == 1)
                {
                    Word.Paragraph para = headers[0];
                    string text = CleanText(para.Range.Text).Trim();
                    // CollectTermIssues runs on every collected line, in each branch, before the
                    // formatting checks.
                    CollectTermIssues(text, para, issues);
                    if (para.Range.Font.Bold == 0)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.ex(), DocumentStrings.LocalizedStrings.eY(), DocumentStrings.LocalizedStrings.ey(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                    }
                    // A dY() match offers text.ToUpper() as the replacement.
                    if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.eZ(), String.Format(DocumentStrings.LocalizedStrings.ez(), text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                    }

                    float size = GetFontSize(para.Range, UserSettings.FontSizeHeading2());
                    float expectedPt = UserSettings.FontSizeHeading2();
                    // A size is recorded only when it lies outside 11.5–13.5 points and also
                    // differs from the setting by more than 0.4. With a setting of 14, a size of
                    // 14 is outside the band but matches the setting, so it passes. A size of 13
                    // is inside the band and passes. A size of 15 fails both tests and is
                    // recorded.
                    if ((size < 11.5f || size > 13.5f) && Math.Abs(size - expectedPt) > 0.4f)
                    {
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.FA(), String.Format(DocumentStrings.LocalizedStrings.Fa(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Ea(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), size), DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                    }
                }
                else if (headers.Count >= 2)
                {
                    // twoLinedClass needs exactly two lines: the first equal to s() and the second
                    // starting with FB(), both compared after trimming and uppercasing.
                    bool twoLinedClass = (headers.Count == 2 && CleanText(headers[0].Range.Text).Trim().ToUpper() == DocumentStrings.LocalizedStrings.s() && CleanText(headers[1].Range.Text).Trim().ToUpper().StartsWith(DocumentStrings.LocalizedStrings.FB()));
                    string l1 = CleanText(headers[0].Range.Text).Trim().ToUpper();
                    string l2 = headers.Count >= 2 ? CleanText(headers[1].Range.Text).Trim().ToUpper() : DocumentStrings.LocalizedStrings.A();
                    // secondIsContent is true when the second line starts with any of fifteen
                    // prefixes. Its only effect is to rule out the isTwoLinedBelongMonHoc case.
                    bool secondIsContent = (l2.StartsWith(DocumentStrings.LocalizedStrings.dj()) || l2.StartsWith(DocumentStrings.LocalizedStrings.t()) || l2.StartsWith(DocumentStrings.LocalizedStrings.aY()) || l2.StartsWith(DocumentStrings.LocalizedStrings.de() ) || l2.StartsWith(DocumentStrings.LocalizedStrings.Fb()) || l2.StartsWith(DocumentStrings.LocalizedStrings.FC()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Fc()) || l2.StartsWith(DocumentStrings.LocalizedStrings.FD()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Fd()) || l2.StartsWith(DocumentStrings.LocalizedStrings.FE()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Fe()) || l2.StartsWith(DocumentStrings.LocalizedStrings.FF()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Ff() ) || l2.StartsWith(DocumentStrings.LocalizedStrings.FG()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Fg()));
                    // isTwoLinedBelongMonHoc also needs exactly two lines, with the first starting
                    // with CH(), Dw(), Ch() or DX(). It then holds when the first line equals one
                    // of those four exactly, or when the second line starts with one of twelve
                    // further prefixes.
                    bool isTwoLinedBelongMonHoc = (headers.Count == 2 && !secondIsContent && (l1.StartsWith(DocumentStrings.LocalizedStrings.CH()) || l1.StartsWith(DocumentStrings.LocalizedStrings.Dw()) || l1.StartsWith(DocumentStrings.LocalizedStrings.Ch()) || l1.StartsWith(DocumentStrings.LocalizedStrings.DX())) && ((l1 == DocumentStrings.LocalizedStrings.CH()) || (l1 == DocumentStrings.LocalizedStrings.Dw()) || (l1 == DocumentStrings.LocalizedStrings.Ch()) || (l1 == DocumentStrings.LocalizedStrings.DX()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Dx()) || l2.StartsWith(DocumentStrings.LocalizedStrings.DY()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Dy()) || l2.StartsWith(DocumentStrings.LocalizedStrings.DZ()) || l2.StartsWith(DocumentStrings.LocalizedStrings.Dz()) || l2.StartsWith(DocumentStrings.LocalizedStrings.dA()) || l2.StartsWith(DocumentStrings.LocalizedStrings.da()) || l2.StartsWith(DocumentStrings.LocalizedStrings.dB()) || l2.StartsWith(DocumentStrings.LocalizedStrings.db()) || l2.StartsWith(DocumentStrings.LocalizedStrings.dC()) || l2.StartsWith(DocumentStrings.LocalizedStrings.dc()) || l2.StartsWith(DocumentStrings.LocalizedStrings.dD())));

                    // In either two-line case, both lines get the single-line rules (bold, dY()
                    // and second heading size), with tenChucNang inserted into each message.
                    if (twoLinedClass || isTwoLinedBelongMonHoc)
                    {
                        // tenChucNang is Fh() for twoLinedClass and FH() otherwise, so
                        // twoLinedClass wins when both tests pass.
                        string tenChucNang = twoLinedClass ? DocumentStrings.LocalizedStrings.Fh() : DocumentStrings.LocalizedStrings.FH();
                        for (int i = 0; i < headers.Count; i++)
                        {
                            Word.Paragraph para = headers[i];
                            string text = CleanText(para.Range.Text).Trim();
                            CollectTermIssues(text, para, issues);
                            if (para.Range.Font.Bold == 0)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.ex(), String.Format(DocumentStrings.LocalizedStrings.FI(), tenChucNang), DocumentStrings.LocalizedStrings.ey(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                            }
                            if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.eZ(), String.Format(DocumentStrings.LocalizedStrings.Fi(), tenChucNang, text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                            }

                            float expectedPt = UserSettings.FontSizeHeading2();
                            float sizePt = GetFontSize(para.Range, expectedPt);
                            if ((sizePt < 11.5f || sizePt > 13.5f) && Math.Abs(sizePt - expectedPt) > 0.4f)
                            {
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.FA(), String.Format(DocumentStrings.LocalizedStrings.FJ(), tenChucNang, expectedPt), String.Format(DocumentStrings.LocalizedStrings.Ea(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), sizePt), DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                            }
                        }
                    }
                    else
                    {
                        // Otherwise FindContentStart splits the lines. Those at index contentStart
                        // or later follow the single-line rules; those before it must not be bold
                        // and are sized against the first heading setting. A contentStart of 0
                        // applies the single-line rules to every line.
                        int contentStart = FindContentStart(headers, false);
                        for (int i = 0; i < headers.Count; i++)
                        {
                            Word.Paragraph para = headers[i];
                            string text = CleanText(para.Range.Text).Trim();
                            if (String.IsNullOrEmpty(text)) continue;

                            CollectTermIssues(text, para, issues);
                            // The seventh RecordInfo argument differs by side: CX() for lines at
                            // or after contentStart, EC() for earlier lines.
                            bool afterStart = i >= contentStart;
                            if (afterStart)
                            {
                                if (para.Range.Font.Bold == 0)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.ex(), DocumentStrings.LocalizedStrings.eY(), DocumentStrings.LocalizedStrings.ey(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                                }
                                if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.eZ(), String.Format(DocumentStrings.LocalizedStrings.ez(), text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                                }

                                float size = GetFontSize(para.Range, UserSettings.FontSizeHeading2());
                                float expectedPt = UserSettings.FontSizeHeading2();
                                if ((size < 11.5f || size > 13.5f) && Math.Abs(size - expectedPt) > 0.4f)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.FA(), String.Format(DocumentStrings.LocalizedStrings.Fa(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Ea(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), size), DocumentStrings.LocalizedStrings.CX(), para.Range.Start, para.Range.End));
                                }
                            }
                            else
                            {
                                // Earlier lines must not be bold. The != 0 test also catches
                                // partly bold lines, which Word reports as wdUndefined.
                                if (para.Range.Font.Bold != 0)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.Fj(), DocumentStrings.LocalizedStrings.FK(), DocumentStrings.LocalizedStrings.Eb(), text, DocumentStrings.LocalizedStrings.EC(), para.Range.Start, para.Range.End));
                                }
                                if (System.Text.RegularExpressions.Regex.IsMatch(text, DocumentStrings.LocalizedStrings.dY()))
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.eZ(), String.Format(DocumentStrings.LocalizedStrings.Fk(), text), text.ToUpper(), text, DocumentStrings.LocalizedStrings.EC(), para.Range.Start, para.Range.End));
                                }

                                // Earlier lines are size-checked against the first heading
                                // setting, using the same band-and-tolerance rule as the later
                                // lines.
                                float size = GetFontSize(para.Range, UserSettings.FontSizeHeading1());
                                float expectedPt = UserSettings.FontSizeHeading1();
                                if ((size < 11.5f || size > 13.5f) && Math.Abs(size - expectedPt) > 0.4f)
                                {
                                    issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.CW(), text, DocumentStrings.LocalizedStrings.FL(), String.Format(DocumentStrings.LocalizedStrings.Fl(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Ea(), expectedPt), String.Format(DocumentStrings.LocalizedStrings.Cr(), size), DocumentStrings.LocalizedStrings.EC(), para.Range.Start, para.Range.End));
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns IsClauseHeading's answer for the document's whole text, substituting A() when
        /// Content.Text is null. Returns false whenever a Word call or IsClauseHeading throws.
        /// </summary>
        public static bool ValidateDocument(Word.Document document)
        {
            try
            {
                return IsClauseHeading(document, document.Content.Text ?? DocumentStrings.LocalizedStrings.A());
            }
            catch
            {
                return false;
            }
        }
    }
}
