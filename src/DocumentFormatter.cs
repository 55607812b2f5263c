/*
 * Word add-in commands that act on the active document or the selection through Office interop:
 * page margins, section breaks and page-number headers, table layout, paragraph numbering by
 * color, compound-word splitting, numbers spelled as words, case and diacritic changes, and a
 * reversible removal of colors and revision marks. Most public commands check their arguments,
 * make their edits, then report through the status bar and a message box, turning exceptions into
 * an error box. Color-based numbering relies on GetParagraphColor, GetSelectionColor,
 * ClearParagraphColor and ColorState. After each label insert or delete, ApplyParagraphNumbering
 * calls ShiftTrackedRanges so positions stored in the static Backups map stay aligned.
 * RestoreDocumentFormatting only has work to do after BackupDocumentFormatting has stored a backup
 * under the document's key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    /// <summary>
    /// Every member is static, so the dictionary cache and the backups map are shared by all
    /// documents open in the process.
    /// </summary>
    public static class DocumentFormatter
    {
        /// <summary>
        /// Points in one millimetre (72 / 25.4). PageSetup margins are set in points, so a value of
        /// 20 becomes 20 × 2.83465 ≈ 56.69 points.
        /// </summary>
        public const float PointsPerMillimeter = 2.83465f;

        /// <summary>
        /// Words for the digits 0 to 9, indexed by digit value. ConvertDecimalToWords indexes it
        /// with ch - '0', and ConvertTriplet indexes it with the hundreds, tens or units of a group
        /// of at most three digits, so every index falls in 0..9.
        /// </summary>
        private static readonly string[] DigitWords = new string[]
        {
            Strings.Digit0(), Strings.Digit1(), Strings.Digit2(), Strings.Digit3(), Strings.Digit4(),
            Strings.Digit5(), Strings.Digit6(), Strings.Digit7(), Strings.Digit8(), Strings.Digit9()
        };
        /// <summary>
        /// Lazy cache filled by LoadDictionary. It stays null until a dictionary file has been
        /// read, so a failed search is repeated on the next call instead of being remembered.
        /// </summary>
        private static HashSet<string> compoundWords = null;
        /// <summary>
        /// Formatting backups keyed by GetDocumentKey. An entry means that document's colors are
        /// currently removed. ToggleBackupState checks for an entry to choose between backup and
        /// restore. Entries exist only in memory for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, FormatBackup> Backups = new Dictionary<string, FormatBackup>();

        /// <summary>
        /// Sets A4 paper and four margins on every section, then applies the table defaults.
        /// Compact mode ignores the stored settings and uses 20, 20, 30 and 15 for top, bottom,
        /// left and right before scaling, so the left margin becomes 30 × 2.83465 ≈ 85.04 points.
        /// </summary>
        public static void ApplyPageMargins(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            // A missing document is reported to the user with a warning instead of failing.
            if (doc == null) { MessageBox.Show(Strings.NoDocumentOpen(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            try
            {
                // Settings are loaded before IsCompactMode and the margin getters are read, so the
                // values below come from the stored configuration.
                UserSettings.EnsureLoaded(true);

                bool compact = UserSettings.IsCompactMode();
                float top = (compact ? 20f : UserSettings.TopMarginTenths()) * PointsPerMillimeter;
                float bottom = (compact ? 20f : UserSettings.BottomMarginTenths()) * PointsPerMillimeter;
                float left = (compact ? 30f : UserSettings.LeftMarginTenths()) * PointsPerMillimeter;
                float right = (compact ? 15f : UserSettings.RightMarginTenths()) * PointsPerMillimeter;

                // Each section has its own PageSetup, so a document with several sections needs
                // every one set, not only the first.
                foreach (Microsoft.Office.Interop.Word.Section section in doc.Sections)
                {
                    Microsoft.Office.Interop.Word.PageSetup ps = section.PageSetup;
                    ps.PaperSize = Microsoft.Office.Interop.Word.WdPaperSize.wdPaperA4;
                    ps.TopMargin = top;
                    ps.BottomMargin = bottom;
                    ps.LeftMargin = left;
                    ps.RightMargin = right;
                }

                // Runs only after the margin loop finishes without throwing. If any section
                // rejects a value, the exception skips both this call and the confirmation.
                ApplyDocumentDefaults(doc);
                // The message names the stored margin settings, or shows a fixed label in compact
                // mode, where those settings were not used.
                string name = !compact
                    ? string.Format(Strings.MarginsFormat(), UserSettings.TopMargin(), UserSettings.BottomMargin(), UserSettings.LeftMargin(), UserSettings.RightMargin())
                    : Strings.AutoMarginsLabel();
                string msg = Strings.MarginsAppliedPrefix() + name + Strings.MarginsAppliedSuffix();
                // app may be null here. The status bar is then skipped, but the message box still
                // appears.
                if (app != null) app.StatusBar = msg;
                MessageBox.Show(msg, Strings.MarginsTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.MarginsError() + ex.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Delegates entirely to WordDocumentFormatter.FormatTables. ApplyPageMargins calls it once
        /// all section margins are set.
        /// </summary>
        public static void ApplyDocumentDefaults(Microsoft.Office.Interop.Word.Document doc)
        {
            WordDocumentFormatter.FormatTables(doc);
        }

        /// <summary>
        /// Performs the same single delegation as ApplyDocumentDefaults, under a second public
        /// name.
        /// </summary>
        public static void RunDocumentDefaults(Microsoft.Office.Interop.Word.Document doc)
        {
            WordDocumentFormatter.FormatTables(doc);
        }

        /// <summary>
        /// Works in two passes. The first puts every paragraph that begins with either appendix
        /// heading at the start of its own next-page section. The second walks all sections to set
        /// up headers and page numbering. The second pass depends on the first: a section counts as
        /// an appendix section only when it is not the first section and its text contains a
        /// heading.
        /// </summary>
        public static void FormatSectionsAndHeaders(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                // Errors in the break pass are swallowed, so the header pass below still runs on
                // whatever sections exist.
                try
                {
                    // Count is read again on each iteration because inserting a break changes the
                    // paragraph collection. If a heading is reached again after its break, the
                    // section-start test below skips it.
                    for (int k = 1; k <= doc.Paragraphs.Count; k++)
                    {
                        Microsoft.Office.Interop.Word.Paragraph para = doc.Paragraphs[k];
                        // The text is trimmed so that leading blanks do not stop the prefix match,
                        // and the match ignores case.
                        string pText = para.Range.Text != null ? para.Range.Text.Trim() : Strings.Empty();

                        if (pText.StartsWith(Strings.AppendixHeading(), StringComparison.OrdinalIgnoreCase) || pText.StartsWith(Strings.AppendixHeadingAlt(), StringComparison.OrdinalIgnoreCase))
                        {
                            // A heading that already opens its section is left alone, so running
                            // the command twice does not stack extra breaks.
                            if (para.Range.Sections.Count > 0 && para.Range.Start != para.Range.Sections[1].Range.Start)
                            {
                                // A heading at document position 0 has no preceding character to
                                // inspect.
                                if (para.Range.Start > 0)
                                {
                                    // Looks at the one character before the heading and deletes it
                                    // when it equals the page-break marker, so the heading is not
                                    // preceded by both a page break and a next-page section break.
                                    Microsoft.Office.Interop.Word.Range markerCheck = doc.Range(para.Range.Start - 1, para.Range.Start);
                                    if (markerCheck.Text == Strings.PageBreakMarker() || markerCheck.Text == Strings.PageBreakMarker()) markerCheck.Delete();
                                }
                                // The break goes into a collapsed range at the heading's start,
                                // which makes the heading the first paragraph of the new section.
                                object brk = WdBreakType.wdSectionBreakNextPage;
                                Microsoft.Office.Interop.Word.Range brkR = doc.Range(para.Range.Start, para.Range.Start);
                                brkR.InsertBreak(ref brk);
                            }
                        }
                    }
                }
                catch { }

                // Counts sections after the first whose text contains either heading anywhere. The
                // count only chooses the wording of the final message.
                int appendixHeaderSectionsCount = 0;
                for (int i = 1; i <= doc.Sections.Count; i++)
                {
                    Microsoft.Office.Interop.Word.Section section = doc.Sections[i];
                    bool sectionContainsAppendixHeader = false;

                    // The first section is never treated as an appendix section, even when it
                    // contains a heading. It gets its own numbering restart further down.
                    if (i > 1)
                    {
                        try
                        {
                            string sectionText = section.Range.Text ?? Strings.Empty();
                            if (sectionText.IndexOf(Strings.AppendixHeading(), StringComparison.OrdinalIgnoreCase) >= 0 || sectionText.IndexOf(Strings.AppendixHeadingAlt(), StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                sectionContainsAppendixHeader = true;
                                appendixHeaderSectionsCount++;
                            }
                        }
                        catch { }
                    }

                    // -1 is the Word object model's value for true. Every section gets a separate
                    // first-page header, which is emptied further down, so first pages carry no
                    // page number.
                    section.PageSetup.DifferentFirstPageHeaderFooter = -1;

                    if (sectionContainsAppendixHeader)
                    {
                        // Unlinking the primary and first-page headers and footers from the
                        // previous section lets this section's numbering restart independently.
                        // Each call has its own try, so one failure does not skip the others.
                        try { section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].LinkToPrevious = false; } catch { }
                        try { section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].LinkToPrevious = false; } catch { }
                        try { section.Footers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].LinkToPrevious = false; } catch { }
                        try { section.Footers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].LinkToPrevious = false; } catch { }
                        try {
                            // Numbering restarts at 1 for each appendix section. Sections that are
                            // neither the first nor an appendix keep continuing the previous
                            // numbering.
                            Microsoft.Office.Interop.Word.PageNumbers pn = section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers;
                            pn.RestartNumberingAtSection = true;
                            pn.StartingNumber = 1;
                        }
                        catch { }
                    }
                    else if (i == 1)
                    {
                        try {
                            // The first section is explicitly set to start its numbering at 1.
                            Microsoft.Office.Interop.Word.PageNumbers pn = section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers;
                            pn.RestartNumberingAtSection = true;
                            pn.StartingNumber = 1;
                        } catch { }
                    }

                    try {
                        // A primary footer that contains any field is cleared entirely, text
                        // included. A footer without fields is kept.
                        Microsoft.Office.Interop.Word.HeaderFooter footer = section.Footers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                        if (footer != null && footer.Range != null && footer.Range.Fields.Count > 0) footer.Range.Delete();
                    } catch { }

                    try {
                        // Blanking the first-page header, together with the different-first-page
                        // setting above, leaves the first page of each section without a number.
                        Microsoft.Office.Interop.Word.HeaderFooter firstHeader = section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage];
                        if (firstHeader != null && firstHeader.Range != null)
                            firstHeader.Range.Text = Strings.Empty();
                    } catch { }

                    // The primary header is rebuilt from scratch. Its text is replaced by a single
                    // PAGE field, then every header paragraph is centered, given the header font
                    // and size, and stripped of bold, italic, indents, spacing and tab stops.
                    Microsoft.Office.Interop.Word.HeaderFooter header = section.Headers[Microsoft.Office.Interop.Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                    if (header != null && header.Range != null)
                    {
                        Microsoft.Office.Interop.Word.Range hr = header.Range;
                        hr.Text = Strings.Empty();
                        object fldType = WdFieldType.wdFieldPage;
                        // The field is added over the range that was just emptied, so the header
                        // holds only the page number.
                        hr.Fields.Add(hr, ref fldType, Type.Missing, false);
                        try
                        {
                            foreach (Microsoft.Office.Interop.Word.Paragraph ph in header.Range.Paragraphs)
                            {
                                ph.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                                ph.Range.Font.Name = Strings.HeaderFontName();
                                // The size comes from UserSettings.FontScale, so header numbers
                                // follow the user's size setting.
                                ph.Range.Font.Size = UserSettings.FontScale();
                                ph.Range.Font.Bold = 0;
                                ph.Range.Font.Italic = 0;
                                ph.LeftIndent = 0f;
                                ph.RightIndent = 0f;
                                ph.FirstLineIndent = 0f;
                                ph.SpaceBefore = 0f;
                                ph.SpaceAfter = 0f;
                                try { ph.TabStops.ClearAll(); } catch { }
                            }
                            header.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                        }
                        catch { }
                    }
                }

                // The message reports how many appendix sections restarted their numbering, or
                // gives a plain confirmation when none did.
                string msg = appendixHeaderSectionsCount > 0
                    ? string.Format(Strings.PageNumbersRestarted(), appendixHeaderSectionsCount)
                    : Strings.PageNumbersAdded();
                if (app != null) app.StatusBar = msg;
                MessageBox.Show(msg, Strings.PageNumbersTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.PageNumbersError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes empty paragraphs from the end of the document, working backwards until it meets
        /// one with content. At most 35 are removed per run. At least one paragraph always remains,
        /// because the loop requires Count &gt; 1.
        /// </summary>
        public static void RemoveTrailingEmptyParagraphs(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                int deletedCount = 0;
                const int MAX_DELETE = 35;

                while (doc.Paragraphs.Count > 1 && deletedCount < MAX_DELETE)
                {
                    Microsoft.Office.Interop.Word.Paragraph lastPara = doc.Paragraphs[doc.Paragraphs.Count];
                    // Paragraph marks, cell marks and page-break markers are removed before
                    // trimming, so a paragraph holding only those counts as empty and is deleted
                    // as well.
                    string pText = lastPara.Range.Text != null ? lastPara.Range.Text.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Replace(Strings.PageBreakMarker(), Strings.Empty()).Trim() : Strings.Empty();

                    // The first paragraph with real text ends the scan. Empty paragraphs earlier
                    // in the document are kept.
                    if (!string.IsNullOrEmpty(pText)) break;

                    try
                    {
                        // A failed delete ends the loop. Without that break, the same last
                        // paragraph would be retried until the cap of 35 is reached.
                        lastPara.Range.Delete();
                        deletedCount++;
                    }
                    catch { break; }
                }

                // The count shown is the number of paragraphs actually deleted, which may be 0.
                string msg = string.Format(Strings.EmptyParagraphsRemoved(), deletedCount);
                if (app != null) app.StatusBar = msg;
                MessageBox.Show(msg, Strings.EmptyParagraphsTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.EmptyParagraphsError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns on keep-with-next (-1 meaning true) for every paragraph the selection touches.
        /// Both app and doc must be present. When the selection has no paragraphs, nothing changes
        /// and no message appears.
        /// </summary>
        public static void EnableKeepWithNext(Microsoft.Office.Interop.Word.Application app, Microsoft.Office.Interop.Word.Document doc)
        {
            if (doc == null || app == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                if (sel != null && sel.Paragraphs.Count > 0)
                {
                    foreach (Microsoft.Office.Interop.Word.Paragraph p in sel.Paragraphs)
                    {
                        p.Format.KeepWithNext = -1;
                    }
                    app.StatusBar = Strings.KeepWithNextStatus();
                    MessageBox.Show(Strings.KeepWithNextDone(), Strings.KeepWithNextTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Changes the selection's character spacing by step points, or sets it back to 0 when
        /// reset is true. The status bar shows the value read back after the change: spacing 0.5
        /// with step 0.5 shows 1. A negative step narrows the spacing.
        /// </summary>
        public static void AdjustCharacterSpacing(Microsoft.Office.Interop.Word.Application app, float step, bool reset)
        {
            if (app == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                if (sel == null) return;

                if (reset)
                {
                    sel.Font.Spacing = 0f;
                    app.StatusBar = Strings.SpacingReset();
                }
                else
                {
                    sel.Font.Spacing += step;
                    app.StatusBar = string.Format(Strings.SpacingCurrent(), sel.Font.Spacing);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.SpacingError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Formats the tables the selection touches. A table containing a catalog or check marker
        /// goes to CaptionInserter with its section's orientation, and the method returns. Other
        /// tables get centered rows, a repeating bold header row, a centered first column, and left
        /// or right alignment for each remaining column.
        /// </summary>
        public static void FormatTables(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null || app == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                // When the selection touches no table, nothing is formatted and the user is asked
                // to select one.
                if (sel == null || sel.Tables.Count == 0)
                {
                    MessageBox.Show(Strings.NoTableSelected(), Strings.TableFormatTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                int formattedCount = 0;
                foreach (Microsoft.Office.Interop.Word.Table tbl in sel.Tables)
                {
                    string tText = (tbl.Range != null) ? (tbl.Range.Text ?? Strings.Empty()) : Strings.Empty();
                    // The marker tests use Contains on the whole table text, so a marker in any
                    // cell chooses the special layout.
                    if (tText.Contains(Strings.CatalogTableMarker()) || tText.Contains(Strings.CatalogTableMarker2()) || tText.Contains(Strings.CatalogTableMarker3()))
                    {
                        try
                        {
                            Microsoft.Office.Interop.Word.Section sec = tbl.Range.Sections[1];
                            // The section counts as landscape when its orientation says so or when
                            // the page is wider than it is tall.
                            bool catalogLandscape = sec.PageSetup.Orientation == Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape
                                || sec.PageSetup.PageWidth > sec.PageSetup.PageHeight;
                            CaptionInserter.FormatTwoColumnTable(tbl, catalogLandscape);
                            MessageBox.Show(Strings.CatalogTableFormatted(), Strings.TableFormatTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch { }
                        // return exits the whole method. Tables after this one in the selection
                        // are not processed, and no count message is shown. Errors from the
                        // special formatter are swallowed before returning.
                        return;
                    }
                    if (tText.Contains(Strings.CheckTableMarker()) || tText.Contains(Strings.CheckTableMarker2()) || tText.Contains(Strings.CheckTableMarker3()) || tText.Contains(Strings.CheckTableMarker4()))
                    {
                        try
                        {
                            Microsoft.Office.Interop.Word.Section sec = tbl.Range.Sections[1];
                            bool chkLand = sec.PageSetup.Orientation == Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape
                                || sec.PageSetup.PageWidth > sec.PageSetup.PageHeight;
                            CaptionInserter.FormatSplitColumnTable(tbl, chkLand);
                            MessageBox.Show(Strings.CheckTableFormatted(), Strings.TableFormatTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch { }
                        return;
                    }

                    // The table is counted before it is formatted, so a table whose later steps
                    // fail still counts toward the message.
                    formattedCount++;

                    // Each row property is set in its own try, so one rejected setting does not
                    // stop the others.
                    try { tbl.Rows.LeftIndent = 0f; } catch { }
                    try { tbl.Rows.Alignment = Microsoft.Office.Interop.Word.WdRowAlignment.wdAlignRowCenter; } catch { }
                    try { tbl.Rows.HeightRule = Microsoft.Office.Interop.Word.WdRowHeightRule.wdRowHeightAuto; } catch { }

                    int cols = tbl.Columns.Count;
                    int rows = tbl.Rows.Count;

                    // Row 1 is treated as the header: centered, bold, repeated at the top of each
                    // page, and not allowed to split across a page break.
                    if (rows >= 1)
                    {
                        try
                        {
                            tbl.Rows[1].Range.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter;
                            tbl.Rows[1].Range.Font.Bold = 1;
                            tbl.Rows[1].HeadingFormat = -1;
                            tbl.Rows[1].AllowBreakAcrossPages = 0;
                        }
                        catch { }
                    }

                    for (int col = 1; col <= cols; col++)
                    {
                        // Body cells in column 1 are centered. Rows start at 2 so the header row
                        // keeps the formatting set above.
                        if (col == 1)
                        {
                            for (int r = 2; r <= rows; r++)
                            {
                                try { tbl.Cell(r, col).Range.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter; } catch { }
                            }
                        }
                        else
                        {
                            // eQty counts numeric-looking cells and mQty counts non-empty cells in
                            // this column. Both counts cover body rows only.
                            int eQty = 0, mQty = 0;
                            for (int r = 2; r <= rows; r++)
                            {
                                try
                                {
                                    string cText = tbl.Cell(r, col).Range.Text;
                                    if (cText != null)
                                    {
                                        // Cell and paragraph marks are removed first, so an empty
                                        // cell yields an empty string and is not counted.
                                        cText = cText.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Trim();
                                        if (!string.IsNullOrEmpty(cText))
                                        {
                                            mQty++;
                                            // Group marks, decimal marks, the extra mark and word
                                            // separators are removed before the numeric pattern is
                                            // tested, so formatted amounts still count as numbers.
                                            string cleanC = cText.Replace(Strings.NumberGroupMark(), Strings.Empty()).Replace(Strings.NumberDecimalMark(), Strings.Empty()).Replace(Strings.NumberExtraMark(), Strings.Empty()).Replace(Strings.WordSeparator(), Strings.Empty());
                                            if (System.Text.RegularExpressions.Regex.IsMatch(cleanC, Strings.NumericPattern()))
                                            {
                                                eQty++;
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }

                            // A column counts as numeric when at least 60% of its non-empty body
                            // cells look numeric. With 5 non-empty cells, 3 numeric gives 0.6 and
                            // right alignment, while 2 gives 0.4 and left. A column with no
                            // non-empty cells is left-aligned.
                            bool isQtyCol = (mQty > 0 && ((double)eQty / (double)mQty) >= 0.6);
                            Microsoft.Office.Interop.Word.WdParagraphAlignment alignVal = isQtyCol ? Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphRight : Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphLeft;

                            for (int r = 2; r <= rows; r++)
                            {
                                try { tbl.Cell(r, col).Range.ParagraphFormat.Alignment = alignVal; } catch { }
                            }
                        }
                    }
                }

                // The count message covers ordinary tables only. A special table has already shown
                // its own message and returned.
                if (formattedCount > 0)
                {
                    string msg = string.Format(Strings.TablesFormatted(), formattedCount);
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.TableFormatTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.TableFormatError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Marks row 1 of every table in the document as a repeating heading row that may not split
        /// across pages. The count includes only tables where both settings succeeded.
        /// </summary>
        public static void MarkTableHeadingRows(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                if (doc.Tables.Count == 0)
                {
                    MessageBox.Show(Strings.NoTablesInDocument(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                int count = 0;
                foreach (Microsoft.Office.Interop.Word.Table tbl in doc.Tables)
                {
                    if (tbl.Rows.Count >= 1)
                    {
                        try
                        {
                            tbl.Rows[1].HeadingFormat = -1;
                            tbl.Rows[1].AllowBreakAcrossPages = 0;
                            count++;
                        }
                        catch { }
                    }
                }
                string msg = string.Format(Strings.HeadingRowsMarked(), count);
                if (app != null) app.StatusBar = msg;
                MessageBox.Show(msg, Strings.HeadingRowsTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.HeadingRowsError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes a running number into column 1 of every row after the header, replacing that
        /// cell's text. It uses the first table the selection touches, or else the document's first
        /// table. A 5-row table gets 1 to 4 in rows 2 to 5. A row whose cell access fails is
        /// skipped without using up a number.
        /// </summary>
        public static void NumberTableRows(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null || app == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                Microsoft.Office.Interop.Word.Table tbl = null;
                if (sel != null && sel.Tables.Count > 0) tbl = sel.Tables[1];
                else if (doc.Tables.Count > 0) tbl = doc.Tables[1];

                if (tbl == null)
                {
                    MessageBox.Show(Strings.NoTableFound(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                int counter = 1;
                for (int i = 2; i <= tbl.Rows.Count; i++)
                {
                    try
                    {
                        Microsoft.Office.Interop.Word.Cell c = tbl.Cell(i, 1);
                        c.Range.Text = counter.ToString();
                        c.Range.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter;
                        counter++;
                    }
                    catch { }
                }
                // counter starts at 1 and goes up after each success, so counter - 1 is the number
                // of rows written.
                app.StatusBar = string.Format(Strings.RowsNumberedStatus(), counter - 1);
                MessageBox.Show(string.Format(Strings.RowsNumberedMessage(), counter - 1), Strings.RowsNumberedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.RowsNumberedError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets cell padding on every table to 2 points top and bottom and 4 points left and right.
        /// Any cell whose text contains the cell-text marker is then rewritten, with
        /// CellTextPattern matches replaced by paragraph marks. count includes every table reached,
        /// even when its cell pass failed.
        /// </summary>
        public static void SetTablePadding(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                int count = 0;
                foreach (Microsoft.Office.Interop.Word.Table tbl in doc.Tables)
                {
                    count++;
                    tbl.TopPadding = 2f;
                    tbl.BottomPadding = 2f;
                    tbl.LeftPadding = 4f;
                    tbl.RightPadding = 4f;
                    try
                    {
                        foreach (Microsoft.Office.Interop.Word.Cell cell in tbl.Range.Cells)
                        {
                            try
                            {
                                string cText = cell.Range.Text;
                                if (cText != null && cText.Contains(Strings.CellTextMarker()))
                                {
                                    // Only cells containing the marker are rewritten. All other
                                    // cells keep their content untouched.
                                    cell.Range.Text = Regex.Replace(cText, Strings.CellTextPattern(), Strings.ParagraphMark());
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
                MessageBox.Show(string.Format(Strings.PaddingApplied(), count), Strings.PaddingTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applies the document-wide table formatting first, then reports how many tables the
        /// document contains.
        /// </summary>
        public static void CountTables(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                WordDocumentFormatter.FormatTables(doc);
                int countTables = doc.Tables.Count;
                MessageBox.Show(string.Format(Strings.TablesCounted(), countTables), Strings.TablesCountedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Centers the paragraph that holds each inline shape. Floating shapes are not in
        /// InlineShapes and are not touched. The count is the number of shapes processed before any
        /// failure.
        /// </summary>
        public static void CenterInlineShapes(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                int count = 0;
                foreach (Microsoft.Office.Interop.Word.InlineShape shape in doc.InlineShapes)
                {
                    shape.Range.ParagraphFormat.Alignment = Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter;
                    count++;
                }
                MessageBox.Show(string.Format(Strings.ShapesCentered(), count), Strings.ShapesCenteredTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Finds the single color that marks a paragraph. It checks, in order: paragraph shading,
        /// then the first cell's shading when the paragraph is in a table, then the paragraph's
        /// leading characters, then a fallback scan by word. The first hit is returned, with only
        /// one of highlight, shading or font color stored. Automatic, white and black shading, and
        /// automatic or black font color, do not count as color. Any exception returns what has
        /// been found so far.
        /// </summary>
        public static ColorState GetParagraphColor(Microsoft.Office.Interop.Word.Paragraph p, Microsoft.Office.Interop.Word.Document doc)
        {
            ColorState r = new ColorState();
            // A new ColorState means no color, so null arguments read as uncolored.
            if (p == null || doc == null) return r;
            try
            {
                WdColor pshd = p.Format.Shading.BackgroundPatternColor;
                if (pshd != WdColor.wdColorAutomatic && pshd != WdColor.wdColorWhite && pshd != WdColor.wdColorBlack)
                {
                    r.HasColor = true; r.ShadingColor = pshd; return r;
                }

                try
                {
                    // Inside a table, a shaded first cell counts as the paragraph's color when the
                    // paragraph itself has no shading.
                    if (p.Range.Tables.Count > 0 && p.Range.Cells.Count > 0)
                    {
                        WdColor cellShd = p.Range.Cells[1].Shading.BackgroundPatternColor;
                        if (cellShd != WdColor.wdColorAutomatic && cellShd != WdColor.wdColorWhite && cellShd != WdColor.wdColorBlack)
                        {
                            r.HasColor = true; r.ShadingColor = cellShd; return r;
                        }
                    }
                }
                catch { }

                // The range-level values are read once. hPh, fPh and bPh record whether the range
                // reports any highlight, font color or character shading, so an uncolored
                // paragraph returns before the word and character scans.
                WdColorIndex phl = p.Range.HighlightColorIndex;
                WdColor pfg = p.Range.Font.Color;
                WdColor pbg = p.Range.Shading.BackgroundPatternColor;
                bool hPh = phl != WdColorIndex.wdNoHighlight;
                bool fPh = pfg != WdColor.wdColorAutomatic && pfg != WdColor.wdColorBlack;
                bool bPh = pbg != WdColor.wdColorAutomatic && pbg != WdColor.wdColorWhite && pbg != WdColor.wdColorBlack;
                if (!hPh && !fPh && !bPh) return r;

                // The signature is read from the first characters after any leading blanks.
                int pStart = p.Range.Start, pEnd = p.Range.End;
                // Offsets into pText are added to the range start, so the number of leading
                // spaces, tabs and no-break spaces becomes a document position.
                string pText = p.Range.Text ?? Strings.Empty();
                int off0 = 0;
                while (off0 < pText.Length && (pText[off0] == ' ' || pText[off0] == '\t' || pText[off0] == '\u00a0')) off0++;
                int cStart = pStart + off0;
                // The slice covers up to 30 characters, ending one short of the paragraph end so
                // the paragraph mark is excluded, with a minimum length of 1. For example, start
                // 100, end 121 and two leading spaces give cStart 102 and cLen min(30, max(1, 121
                // - 1 - 102)) = 18.
                int cLen = Math.Min(30, Math.Max(1, pEnd - 1 - cStart));
                if (cLen > 0 && cStart + cLen <= pEnd)
                {
                    Microsoft.Office.Interop.Word.Range leading = doc.Range(cStart, cStart + cLen);
                    WdColorIndex lHi = leading.HighlightColorIndex;
                    // When the slice has highlight, a single value other than 9999999 is returned
                    // directly. For 9999999, the slice's characters are scanned and the first
                    // highlighted one wins.
                    if (lHi != WdColorIndex.wdNoHighlight)
                    {
                        r.HasColor = true;
                        if ((int)lHi != 9999999) { r.HighlightColor = lHi; return r; }
                        foreach (Microsoft.Office.Interop.Word.Range c in leading.Characters)
                        {
                            if (c.HighlightColorIndex != WdColorIndex.wdNoHighlight) { r.HighlightColor = c.HighlightColorIndex; return r; }
                        }
                    }
                    // Shading and then font color of the slice are tried next, with the same
                    // 9999999 test. For these two, a 9999999 value sets HasColor but stores no
                    // color, and that skips the fallback block below.
                    WdColor lShd = leading.Shading.BackgroundPatternColor;
                    if (lShd != WdColor.wdColorAutomatic && lShd != WdColor.wdColorWhite && lShd != WdColor.wdColorBlack)
                    {
                        r.HasColor = true;
                        if ((int)lShd != 9999999) { r.ShadingColor = lShd; return r; }
                    }
                    WdColor lFg = leading.Font.Color;
                    if (lFg != WdColor.wdColorAutomatic && lFg != WdColor.wdColorBlack)
                    {
                        r.HasColor = true;
                        if ((int)lFg != 9999999) { r.FontColor = lFg; return r; }
                    }
                }

                // Fallback when the leading slice showed nothing. The range flags decide which
                // kind to look for: highlight first, then shading, then font color. The range
                // value is used when it is a single value. Otherwise the first word carrying that
                // kind is used, or that word's first character when the word itself reports
                // 9999999.
                if (!r.HasColor)
                {
                    if (hPh)
                    {
                        if ((int)phl != 9999999) { r.HasColor = true; r.HighlightColor = phl; return r; }
                        foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                        {
                            if (w.HighlightColorIndex != WdColorIndex.wdNoHighlight)
                            {
                                r.HasColor = true;
                                r.HighlightColor = ((int)w.HighlightColorIndex != 9999999 ? w.HighlightColorIndex : w.Characters[1].HighlightColorIndex);
                                return r;
                            }
                        }
                    }
                    else if (bPh)
                    {
                        if ((int)pbg != 9999999) { r.HasColor = true; r.ShadingColor = pbg; return r; }
                        foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                        {
                            WdColor ws = w.Shading.BackgroundPatternColor;
                            if (ws != WdColor.wdColorAutomatic && ws != WdColor.wdColorWhite && ws != WdColor.wdColorBlack)
                            {
                                r.HasColor = true;
                                r.ShadingColor = ((int)ws != 9999999 ? ws : w.Characters[1].Shading.BackgroundPatternColor);
                                return r;
                            }
                        }
                    }
                    else if (fPh)
                    {
                        if ((int)pfg != 9999999) { r.HasColor = true; r.FontColor = pfg; return r; }
                        foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                        {
                            WdColor wf = w.Font.Color;
                            if (wf != WdColor.wdColorAutomatic && wf != WdColor.wdColorBlack)
                            {
                                r.HasColor = true;
                                r.FontColor = ((int)wf != 9999999 ? wf : w.Characters[1].Font.Color);
                                return r;
                            }
                        }
                    }
                }
            }
            catch { }
            return r;
        }

        /// <summary>
        /// Runs the full GetParagraphColor search and keeps only the HasColor flag.
        /// </summary>
        public static bool HasParagraphColor(Microsoft.Office.Interop.Word.Paragraph p, Microsoft.Office.Interop.Word.Document doc)
        {
            return GetParagraphColor(p, doc).HasColor;
        }

        /// <summary>
        /// Chooses the color that numbering should follow. It tries the selection's first
        /// paragraph, then the highlight, shading or font color of the first selected character,
        /// then the first entry in paras. ApplyParagraphNumbering adds only colored entries to
        /// paras, so that caller always receives a colored target.
        /// </summary>
        public static ColorState GetSelectionColor(Microsoft.Office.Interop.Word.Selection sel, List<ParagraphColorEntry> paras, Microsoft.Office.Interop.Word.Document doc)
        {
            ColorState r = new ColorState();
            if (sel != null && sel.Paragraphs.Count > 0)
            {
                r = GetParagraphColor(sel.Paragraphs[1], doc);
                if (r.HasColor) return r;

                try
                {
                    if (sel.Range != null && sel.Range.Characters.Count > 0)
                    {
                        Microsoft.Office.Interop.Word.Range first = sel.Range.Characters[1];
                        if (first.HighlightColorIndex != WdColorIndex.wdNoHighlight)
                        {
                            r.HasColor = true; r.HighlightColor = first.HighlightColorIndex; return r;
                        }
                        WdColor fshd = first.Shading.BackgroundPatternColor;
                        if (fshd != WdColor.wdColorAutomatic && fshd != WdColor.wdColorWhite && fshd != WdColor.wdColorBlack)
                        {
                            r.HasColor = true; r.ShadingColor = fshd; return r;
                        }
                        WdColor ffg = first.Font.Color;
                        // Font color is also rejected when it is 9999999, a check the highlight
                        // and shading tests above do not make.
                        if (ffg != WdColor.wdColorAutomatic && ffg != WdColor.wdColorBlack && (int)ffg != 9999999)
                        {
                            r.HasColor = true; r.FontColor = ffg; return r;
                        }
                    }
                }
                catch { }
            }
            if (paras != null && paras.Count > 0) return paras[0].ParagraphColor;
            return r;
        }

        /// <summary>
        /// Removes the colors recorded in st from one paragraph. Highlight and font color are
        /// cleared only where they equal the stored value. Paragraph and cell shading are cleared
        /// more broadly, and the method ends by clearing any paragraph shading that is not
        /// automatic or white. It does nothing when st has no color.
        /// </summary>
        public static void ClearParagraphColor(Microsoft.Office.Interop.Word.Paragraph p, ColorState st, Microsoft.Office.Interop.Word.Document doc)
        {
            if (p == null || st == null || !st.HasColor) return;
            try
            {
                Microsoft.Office.Interop.Word.WdColorIndex hl = st.HighlightColor;
                WdColor sd = st.ShadingColor;
                WdColor fg = st.FontColor;

                // Highlight: strip it only where the stored color is present.
                if (hl != WdColorIndex.wdNoHighlight)
                {
                    bool anyOther = false;
                    try
                    {
                        // anyOther becomes true when the paragraph also carries a different
                        // highlight, either as its single range value or, when the range reports
                        // 9999999, in some word.
                        WdColorIndex phl0 = p.Range.HighlightColorIndex;
                        if (phl0 != WdColorIndex.wdNoHighlight && (int)phl0 != 9999999 && phl0 != hl)
                            anyOther = true;
                        else if ((int)phl0 == 9999999)
                        {
                            foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                            {
                                WdColorIndex wHl = w.HighlightColorIndex;
                                if (wHl != WdColorIndex.wdNoHighlight && (int)wHl != 9999999 && wHl != hl) { anyOther = true; break; }
                            }
                        }
                    }
                    catch { }

                    if (!anyOther)
                    {
                        try
                        {
                            // With no other highlight present, one find-and-replace over the
                            // paragraph removes every highlight. If that throws, the whole range's
                            // highlight is set to none instead.
                            Microsoft.Office.Interop.Word.Find fh = p.Range.Find;
                            fh.ClearFormatting();
                            fh.Replacement.ClearFormatting();
                            fh.Highlight = 1;
                            fh.Replacement.Highlight = 0;
                            fh.Execute(Replace: WdReplace.wdReplaceAll);
                        }
                        catch { p.Range.HighlightColorIndex = WdColorIndex.wdNoHighlight; }
                    }
                    else
                    {
                        // Otherwise words are handled one at a time. A word with the stored
                        // highlight is cleared, a word reporting 9999999 is cleared character by
                        // character, and words with another highlight keep it.
                        foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                        {
                            try
                            {
                                WdColorIndex wHl = w.HighlightColorIndex;
                                if (wHl == hl)
                                {
                                    w.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                                }
                                else if ((int)wHl == 9999999)
                                {
                                    foreach (Microsoft.Office.Interop.Word.Range ch in w.Characters)
                                    {
                                        if (ch.HighlightColorIndex == hl)
                                            ch.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }

                if (sd != WdColor.wdColorAutomatic && sd != WdColor.wdColorWhite && sd != WdColor.wdColorBlack)
                {
                    try
                    {
                        // Paragraph shading is cleared when it equals the stored color, and also
                        // whenever it is anything other than automatic or white, black included.
                        if (p.Format.Shading.BackgroundPatternColor == sd
                            || (p.Format.Shading.BackgroundPatternColor != WdColor.wdColorAutomatic
                                && p.Format.Shading.BackgroundPatternColor != WdColor.wdColorWhite))
                        {
                            p.Format.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                            p.Format.Shading.Texture = WdTextureIndex.wdTextureNone;
                        }
                    }
                    catch { }
                    try
                    {
                        if (p.Range.Tables.Count > 0 && p.Range.Cells.Count > 0)
                        {
                            Microsoft.Office.Interop.Word.Cell cl = p.Range.Cells[1];
                            // In a table, the first cell's shading is cleared on the same broad
                            // terms.
                            if (cl.Shading.BackgroundPatternColor == sd
                                || (sd != WdColor.wdColorAutomatic
                                    && cl.Shading.BackgroundPatternColor != WdColor.wdColorAutomatic
                                    && cl.Shading.BackgroundPatternColor != WdColor.wdColorWhite))
                            {
                                cl.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                                cl.Shading.Texture = WdTextureIndex.wdTextureNone;
                            }
                        }
                    }
                    catch { }
                    try
                    {
                        // Character shading follows the highlight scheme: the whole range when it
                        // matches exactly, otherwise matching words, and the characters of any
                        // word reporting 9999999.
                        WdColor pData = p.Range.Shading.BackgroundPatternColor;
                        if (pData == sd)
                        {
                            p.Range.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                            p.Range.Shading.Texture = WdTextureIndex.wdTextureNone;
                        }
                        else
                        {
                            foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                            {
                                try
                                {
                                    WdColor wd = w.Shading.BackgroundPatternColor;
                                    if (wd == sd)
                                    {
                                        w.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                                        w.Shading.Texture = WdTextureIndex.wdTextureNone;
                                    }
                                    else if ((int)wd == 9999999)
                                    {
                                        foreach (Microsoft.Office.Interop.Word.Range ch in w.Characters)
                                        {
                                            if (ch.Shading.BackgroundPatternColor == sd)
                                            {
                                                ch.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                                                ch.Shading.Texture = WdTextureIndex.wdTextureNone;
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }

                // Font color is reset to automatic where it equals the stored color, descending
                // from range to words to characters in the same way.
                if (fg != WdColor.wdColorAutomatic && fg != WdColor.wdColorBlack && (int)fg != 9999999)
                {
                    try
                    {
                        WdColor pf = p.Range.Font.Color;
                        if (pf == fg) p.Range.Font.Color = WdColor.wdColorAutomatic;
                        else
                        {
                            foreach (Microsoft.Office.Interop.Word.Range w in p.Range.Words)
                            {
                                try
                                {
                                    WdColor wf = w.Font.Color;
                                    if (wf == fg) w.Font.Color = WdColor.wdColorAutomatic;
                                    else if ((int)wf == 9999999)
                                    {
                                        foreach (Microsoft.Office.Interop.Word.Range ch in w.Characters)
                                        {
                                            if (ch.Font.Color == fg) ch.Font.Color = WdColor.wdColorAutomatic;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }

                // This last step runs even when st recorded no shading, so any colored paragraph
                // passed in loses non-automatic, non-white paragraph shading.
                try
                {
                    if (p.Format.Shading.BackgroundPatternColor != WdColor.wdColorAutomatic && p.Format.Shading.BackgroundPatternColor != WdColor.wdColorWhite)
                    {
                        p.Format.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                        p.Format.Shading.Texture = WdTextureIndex.wdTextureNone;
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Inserts typed number labels at the start of paragraphs, in one of two modes. If any
        /// paragraph in scope has color, only paragraphs matching the selection's color are
        /// numbered, and their color is removed. Otherwise every non-empty paragraph is numbered,
        /// or only the already numbered ones when some have numbers and some do not. Screen
        /// updating is turned off during the edits and restored to its earlier value on every exit
        /// path.
        /// </summary>
        public static void ApplyParagraphNumbering(Microsoft.Office.Interop.Word.Application app, Microsoft.Office.Interop.Word.Document doc, string style)
        {
            if (app == null || doc == null) return;
            bool screenUpdating = true;
            // The current value is captured first, so the finally block can restore it even when
            // reading the selection fails.
            try { screenUpdating = app.ScreenUpdating; } catch { }
            try
            {
                try
                {
                    Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                    if (sel == null) return;
                    app.ScreenUpdating = false;

                    List<Microsoft.Office.Interop.Word.Paragraph> paragraphs = new List<Microsoft.Office.Interop.Word.Paragraph>();
                    List<ParagraphColorEntry> colored = new List<ParagraphColorEntry>();
                    // A caret or a selection within one paragraph widens the scope to the whole
                    // document.
                    Microsoft.Office.Interop.Word.Paragraphs source = sel.Paragraphs.Count > 1 ? sel.Paragraphs : doc.Paragraphs;
                    // Colors are computed once per paragraph here, before any edit, and stored in
                    // colored. Later label inserts do not recompute them.
                    foreach (Microsoft.Office.Interop.Word.Paragraph para in source)
                    {
                        paragraphs.Add(para);
                        ColorState color = GetParagraphColor(para, doc);
                        if (color.HasColor)
                        {
                            ParagraphColorEntry entry = new ParagraphColorEntry();
                            entry.Paragraph = para;
                            entry.ParagraphColor = color;
                            colored.Add(entry);
                        }
                    }

                    if (colored.Count > 0)
                    {
                        // The target color comes from the selection. When the selection is
                        // uncolored, GetSelectionColor falls back to the first colored paragraph.
                        ColorState target = GetSelectionColor(sel, colored, doc);
                        int number = 1;
                        int numbered = 0;
                        foreach (ParagraphColorEntry entry in colored)
                        {
                            Microsoft.Office.Interop.Word.Paragraph para = entry.Paragraph;
                            ColorState color = entry.ParagraphColor;
                            try
                            {
                                // A paragraph is skipped without using up a number when its color
                                // does not match, or when it is empty after paragraph and cell
                                // marks are removed.
                                if (!color.HasColor || !color.Matches(target)) continue;
                                string trimmed = para.Range.Text != null ? para.Range.Text.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Trim() : Strings.Empty();
                                if (string.IsNullOrEmpty(trimmed)) continue;

                                // Paragraph layout is recorded before list numbering is removed
                                // and written back after the label is inserted, because removing
                                // numbers and inserting text can change indents and spacing.
                                float leftIndent = para.Format.LeftIndent;
                                float rightIndent = para.Format.RightIndent;
                                float firstLineIndent = para.Format.FirstLineIndent;
                                float spaceBefore = para.Format.SpaceBefore;
                                float spaceAfter = para.Format.SpaceAfter;
                                float lineSpacing = para.Format.LineSpacing;
                                WdLineSpacing lineSpacingRule = para.Format.LineSpacingRule;
                                WdParagraphAlignment alignment = para.Format.Alignment;
                                try
                                {
                                    // Automatic list numbering is removed so the typed label does
                                    // not sit next to a generated number.
                                    if (para.Range.ListFormat != null && para.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                                        para.Range.ListFormat.RemoveNumbers(WdNumberType.wdNumberParagraph);
                                }
                                catch { }

                                string text = para.Range.Text ?? Strings.Empty();
                                string lead = Strings.Empty();
                                // lead is the text LeadingPattern matches at the start, and the
                                // label goes right after it at Range.Start + lead length. Any
                                // number that ExistingNumberPattern finds in the remaining text is
                                // deleted at that spot first.
                                Match leadMatch = Regex.Match(text, Strings.LeadingPattern());
                                if (leadMatch.Success) lead = leadMatch.Value;
                                int leadLength = lead.Length;
                                int insertAt = para.Range.Start + leadLength;
                                string rest = text.Length > leadLength ? text.Substring(leadLength) : Strings.Empty();
                                Match existing = Regex.Match(rest, Strings.ExistingNumberPattern());
                                if (existing.Success && existing.Length > 0)
                                {
                                    try
                                    {
                                        // The old number is deleted before the new one is
                                        // inserted, so both occupy the same position.
                                        // ShiftTrackedRanges runs after each change so stored
                                        // backup positions move with the text.
                                        doc.Range(insertAt, insertAt + existing.Length).Delete();
                                        ShiftTrackedRanges(doc, insertAt, -existing.Length);
                                    }
                                    catch { }
                                }
                                // Color is cleared before the label exists. The label range is
                                // then reset to no highlight, automatic shading and automatic font
                                // color, so it does not carry the paragraph's formatting.
                                ClearParagraphColor(para, color, doc);
                                string label = FormatNumberLabel(number, style);
                                // InsertBefore on a collapsed range at insertAt places the label
                                // exactly there. label.Length is then the shift applied to later
                                // positions.
                                doc.Range(insertAt, insertAt).InsertBefore(label);
                                ShiftTrackedRanges(doc, insertAt, label.Length);
                                try
                                {
                                    Microsoft.Office.Interop.Word.Range labelRange = doc.Range(insertAt, insertAt + label.Length);
                                    labelRange.HighlightColorIndex = WdColorIndex.wdNoHighlight;
                                    labelRange.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                                    labelRange.Font.Color = WdColor.wdColorAutomatic;
                                }
                                catch { }
                                try
                                {
                                    // Saved values are written back only within ±9e+06. Spacing
                                    // before and after must also be non-negative, and line spacing
                                    // positive. Values outside these ranges are skipped, not
                                    // assigned.
                                    if (firstLineIndent < 9e+06f && firstLineIndent > -9e+06f) para.Format.FirstLineIndent = firstLineIndent;
                                    if (leftIndent < 9e+06f && leftIndent > -9e+06f) para.Format.LeftIndent = leftIndent;
                                    if (rightIndent < 9e+06f && rightIndent > -9e+06f) para.Format.RightIndent = rightIndent;
                                    if (spaceBefore < 9e+06f && spaceBefore >= 0f) para.Format.SpaceBefore = spaceBefore;
                                    if (spaceAfter < 9e+06f && spaceAfter >= 0f) para.Format.SpaceAfter = spaceAfter;
                                    if (lineSpacing < 9e+06f && lineSpacing > 0f)
                                    {
                                        para.Format.LineSpacing = lineSpacing;
                                        para.Format.LineSpacingRule = lineSpacingRule;
                                    }
                                    para.Format.Alignment = alignment;
                                }
                                catch { }
                                // number advances only after a label has been placed, so labels
                                // stay 1, 2, 3 across skipped paragraphs.
                                number++;
                                numbered++;
                            }
                            catch { }
                        }
                        // Color mode ends here. The plain mode below runs only when no paragraph
                        // in scope had color.
                        app.ScreenUpdating = screenUpdating;
                        string colorMsg = string.Format(Strings.ColorNumberingDone(), numbered);
                        app.StatusBar = colorMsg;
                        MessageBox.Show(colorMsg, Strings.NumberingTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    if (paragraphs.Count == 0)
                    {
                        MessageBox.Show(Strings.NoParagraphs(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // First pass of the plain mode: counts non-empty paragraphs, and how many of
                    // them already start with a number after their lead text.
                    int withNumber = 0;
                    int nonEmpty = 0;
                    // Built once because the pattern is applied to every paragraph in both passes.
                    Regex numberRegex = new Regex(Strings.ExistingNumberPattern(), RegexOptions.Compiled);
                    foreach (Microsoft.Office.Interop.Word.Paragraph para in paragraphs)
                    {
                        try
                        {
                            string trimmed = para.Range.Text != null ? para.Range.Text.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Trim() : Strings.Empty();
                            if (string.IsNullOrEmpty(trimmed)) continue;
                            nonEmpty++;
                            string text = para.Range.Text ?? Strings.Empty();
                            string lead = Strings.Empty();
                            Match leadMatch = Regex.Match(text, Strings.LeadingPattern());
                            if (leadMatch.Success) lead = leadMatch.Value;
                            int leadLength = lead.Length;
                            string rest = text.Length > leadLength ? text.Substring(leadLength) : Strings.Empty();
                            Match existing = numberRegex.Match(rest);
                            if (existing.Success && existing.Length > 0) withNumber++;
                        }
                        catch { }
                    }

                    // onlyNumbered restricts renumbering to paragraphs that already have a number,
                    // when at least two do and some do not. With 10 non-empty paragraphs, 4
                    // numbered means those 4 are renumbered 1 to 4. If all 10 are numbered, or
                    // only 1 is, every paragraph is numbered.
                    bool onlyNumbered = withNumber >= 2 && withNumber < nonEmpty;
                    int next = 1;
                    int count = 0;
                    int markersRemoved = 0;
                    foreach (Microsoft.Office.Interop.Word.Paragraph para in paragraphs)
                    {
                        try
                        {
                            string trimmed = para.Range.Text != null ? para.Range.Text.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Trim() : Strings.Empty();
                            if (string.IsNullOrEmpty(trimmed)) continue;
                            // A paragraph containing a skip marker has the marker removed, gets no
                            // label and uses no number. The test comes before the onlyNumbered
                            // check, so markers are removed in both cases.
                            if (trimmed.Contains(Strings.NumberingSkipMarker()) || trimmed.Contains(Strings.NumberingSkipMarkerAlt()))
                            {
                                try
                                {
                                    string cleaned = para.Range.Text.Replace(Strings.NumberingSkipMarker(), Strings.Empty()).Replace(Strings.NumberingSkipMarkerAlt(), Strings.Empty());
                                    para.Range.Text = cleaned;
                                }
                                catch { }
                                markersRemoved++;
                                continue;
                            }

                            string text = para.Range.Text ?? Strings.Empty();
                            string lead = Strings.Empty();
                            Match leadMatch = Regex.Match(text, Strings.LeadingPattern());
                            if (leadMatch.Success) lead = leadMatch.Value;
                            int leadLength = lead.Length;
                            string rest = text.Length > leadLength ? text.Substring(leadLength) : Strings.Empty();
                            Match existing = numberRegex.Match(rest);
                            if (onlyNumbered && (!existing.Success || existing.Length == 0)) continue;

                            float leftIndent = para.Format.LeftIndent;
                            float rightIndent = para.Format.RightIndent;
                            float firstLineIndent = para.Format.FirstLineIndent;
                            float spaceBefore = para.Format.SpaceBefore;
                            float spaceAfter = para.Format.SpaceAfter;
                            float lineSpacing = para.Format.LineSpacing;
                            WdLineSpacing lineSpacingRule = para.Format.LineSpacingRule;
                            WdParagraphAlignment alignment = para.Format.Alignment;
                            try
                            {
                                if (para.Range.ListFormat != null && para.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                                    para.Range.ListFormat.RemoveNumbers(WdNumberType.wdNumberParagraph);
                            }
                            catch { }

                            int insertAt = para.Range.Start + leadLength;
                            if (existing.Success && existing.Length > 0)
                            {
                                try
                                {
                                    doc.Range(insertAt, insertAt + existing.Length).Delete();
                                    ShiftTrackedRanges(doc, insertAt, -existing.Length);
                                }
                                catch { }
                            }
                            string label = FormatNumberLabel(next, style);
                            doc.Range(insertAt, insertAt).InsertBefore(label);
                            ShiftTrackedRanges(doc, insertAt, label.Length);
                            try
                            {
                                if (firstLineIndent < 9e+06f && firstLineIndent > -9e+06f) para.Format.FirstLineIndent = firstLineIndent;
                                if (leftIndent < 9e+06f && leftIndent > -9e+06f) para.Format.LeftIndent = leftIndent;
                                if (rightIndent < 9e+06f && rightIndent > -9e+06f) para.Format.RightIndent = rightIndent;
                                if (spaceBefore < 9e+06f && spaceBefore >= 0f) para.Format.SpaceBefore = spaceBefore;
                                if (spaceAfter < 9e+06f && spaceAfter >= 0f) para.Format.SpaceAfter = spaceAfter;
                                if (lineSpacing < 9e+06f && lineSpacing > 0f)
                                {
                                    para.Format.LineSpacing = lineSpacing;
                                    para.Format.LineSpacingRule = lineSpacingRule;
                                }
                                para.Format.Alignment = alignment;
                            }
                            catch { }
                            next++;
                            count++;
                        }
                        catch { }
                    }
                    // Restored here before the message is shown. The finally block then writes the
                    // same value again.
                    app.ScreenUpdating = screenUpdating;
                    string msg = string.Format(Strings.NumberingDone(), count);
                    // The skipped count is added only in mixed mode, as nonEmpty - withNumber:
                    // with 10 and 4, the suffix reports 6.
                    if (onlyNumbered && nonEmpty - withNumber > 0)
                        msg += string.Format(Strings.NumberingSkippedSuffix(), nonEmpty - withNumber);
                    if (markersRemoved > 0)
                        msg += string.Format(Strings.NumberingMarkersRemovedSuffix(), markersRemoved);
                    app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.NumberingResultTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    try { app.ScreenUpdating = screenUpdating; } catch { }
                    MessageBox.Show(Strings.NumberingError() + ex.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                try { app.ScreenUpdating = screenUpdating; } catch { }
            }
        }

        /// <summary>
        /// Builds one label from number and style: decimal, letter or Roman digits, followed by one
        /// of two suffixes. A null or unrecognised style gives decimal with the first suffix.
        /// </summary>
        private static string FormatNumberLabel(int number, string style)
        {
            if (style != null)
            {
                if (style == Strings.DecimalStyle()) return number.ToString() + Strings.LabelSuffix();
                if (style == Strings.DecimalStyleAlt()) return number.ToString() + Strings.LabelSuffixAlt();
                if (style == Strings.LetterStyle()) return ToLetters(number) + Strings.LabelSuffix();
                if (style == Strings.LetterStyleAlt()) return ToLetters(number) + Strings.LabelSuffixAlt();
                if (style == Strings.RomanStyle()) return ToRoman(number) + Strings.LabelSuffix();
                if (style == Strings.RomanStyleAlt()) return ToRoman(number) + Strings.LabelSuffixAlt();
            }
            return number.ToString() + Strings.LabelSuffix();
        }

        /// <summary>
        /// Converts to lowercase bijective base 26, where a is 1 and z is 26. Subtracting one
        /// before each digit makes 27 become aa rather than ba. Trace for 28: 27 % 26 = 1 gives b
        /// and 27 / 26 = 1, then 0 % 26 gives a, so the result is ab. Zero or a negative number
        /// skips the loop and returns result unchanged from its initial value.
        /// </summary>
        private static string ToLetters(int number)
        {
            string result = Strings.Empty();
            for (; number > 0; number /= 26)
            {
                number--;
                result = ((char)(97 + number % 26)).ToString() + result;
            }
            return result;
        }

        /// <summary>
        /// Greedy recursion: each call takes the largest value from 1000 down to 1 that fits, emits
        /// its symbol string and recurses on the remainder. The subtractive values 900, 400, 90,
        /// 40, 9 and 4 are separate steps. 1994 takes 1000, 900, 90 and 4 in turn. Inputs below 1
        /// give an empty string, and each further thousand adds one more RomanM.
        /// </summary>
        private static string ToRoman(int number)
        {
            if (number < 1) return string.Empty;
            if (number >= 1000) return Strings.RomanM() + ToRoman(number - 1000);
            if (number >= 900) return Strings.RomanCM() + ToRoman(number - 900);
            if (number >= 500) return Strings.RomanD() + ToRoman(number - 500);
            if (number >= 400) return Strings.RomanCD() + ToRoman(number - 400);
            if (number >= 100) return Strings.RomanC() + ToRoman(number - 100);
            if (number >= 90) return Strings.RomanXC() + ToRoman(number - 90);
            if (number >= 50) return Strings.RomanL() + ToRoman(number - 50);
            if (number >= 40) return Strings.RomanXL() + ToRoman(number - 40);
            if (number >= 10) return Strings.RomanX() + ToRoman(number - 10);
            if (number >= 9) return Strings.RomanIX() + ToRoman(number - 9);
            if (number >= 5) return Strings.RomanV() + ToRoman(number - 5);
            if (number >= 4) return Strings.RomanIV() + ToRoman(number - 4);
            return Strings.RomanI() + ToRoman(number - 1);
        }

        /// <summary>
        /// Removes typed number labels from the selected paragraphs, or from the caret's paragraph
        /// when nothing wider is selected. It also removes automatic list numbering and then
        /// restores each paragraph's indents, spacing and alignment. Empty paragraphs are skipped.
        /// </summary>
        public static void ResetSelectionParagraphs(Microsoft.Office.Interop.Word.Application app, Microsoft.Office.Interop.Word.Document doc)
        {
            if (app == null || doc == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                if (sel == null) return;
                // multi requires a real selection of more than one character. A caret or a
                // one-character selection acts on a single paragraph.
                bool multi = sel.Type != WdSelectionType.wdSelectionIP && sel.Range != null && sel.Range.Characters.Count > 1;
                List<Microsoft.Office.Interop.Word.Paragraph> paragraphs = new List<Microsoft.Office.Interop.Word.Paragraph>();
                if (multi)
                {
                    foreach (Microsoft.Office.Interop.Word.Paragraph para in sel.Paragraphs) paragraphs.Add(para);
                }
                else if (sel.Paragraphs.Count > 0)
                {
                    paragraphs.Add(sel.Paragraphs[1]);
                }

                app.ScreenUpdating = false;
                int removed = 0;
                foreach (Microsoft.Office.Interop.Word.Paragraph para in paragraphs)
                {
                    try
                    {
                        string trimmed = para.Range.Text != null ? para.Range.Text.Replace(Strings.ParagraphMark(), Strings.Empty()).Replace(Strings.CellMark(), Strings.Empty()).Trim() : Strings.Empty();
                        if (string.IsNullOrEmpty(trimmed)) continue;

                        float leftIndent = para.Format.LeftIndent;
                        float rightIndent = para.Format.RightIndent;
                        float firstLineIndent = para.Format.FirstLineIndent;
                        float spaceBefore = para.Format.SpaceBefore;
                        float spaceAfter = para.Format.SpaceAfter;
                        float lineSpacing = para.Format.LineSpacing;
                        WdLineSpacing lineSpacingRule = para.Format.LineSpacingRule;
                        WdParagraphAlignment alignment = para.Format.Alignment;
                        try
                        {
                            if (para.Range.ListFormat != null && para.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                                para.Range.ListFormat.RemoveNumbers(WdNumberType.wdNumberParagraph);
                        }
                        catch { }

                        string text = para.Range.Text ?? Strings.Empty();
                        string lead = Strings.Empty();
                        Match leadMatch = Regex.Match(text, Strings.LeadingPattern());
                        if (leadMatch.Success) lead = leadMatch.Value;
                        int leadLength = lead.Length;
                        // The label is located the same way ApplyParagraphNumbering places it:
                        // directly after the LeadingPattern text, matched by
                        // ExistingNumberPattern.
                        int numberStart = para.Range.Start + leadLength;
                        string rest = text.Length > leadLength ? text.Substring(leadLength) : Strings.Empty();
                        Match existing = Regex.Match(rest, Strings.ExistingNumberPattern());
                        if (existing.Success && existing.Length > 0)
                        {
                            try
                            {
                                doc.Range(numberStart, numberStart + existing.Length).Delete();
                                removed++;
                            }
                            catch { }
                        }
                        try
                        {
                            if (firstLineIndent < 9e+06f && firstLineIndent > -9e+06f) para.Format.FirstLineIndent = firstLineIndent;
                            if (leftIndent < 9e+06f && leftIndent > -9e+06f) para.Format.LeftIndent = leftIndent;
                            if (rightIndent < 9e+06f && rightIndent > -9e+06f) para.Format.RightIndent = rightIndent;
                            if (spaceBefore < 9e+06f && spaceBefore >= 0f) para.Format.SpaceBefore = spaceBefore;
                            if (spaceAfter < 9e+06f && spaceAfter >= 0f) para.Format.SpaceAfter = spaceAfter;
                            if (lineSpacing < 9e+06f && lineSpacing > 0f)
                            {
                                para.Format.LineSpacing = lineSpacing;
                                para.Format.LineSpacingRule = lineSpacingRule;
                            }
                            para.Format.Alignment = alignment;
                        }
                        catch { }
                    }
                    catch { }
                }
                // Screen updating is turned back on unconditionally here, as it is in the error
                // path.
                app.ScreenUpdating = true;
                string msg = multi ? Strings.NumbersRemovedSelection() : Strings.NumbersRemovedParagraph();
                app.StatusBar = msg;
                MessageBox.Show(msg, Strings.NumbersRemovedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                if (app != null) app.ScreenUpdating = true;
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Turns automatic list numbers into plain text, for the selection when it is more than one
        /// character and not a caret, otherwise for the whole document. If converting the selection
        /// range in one call throws, each selected paragraph is converted separately and failures
        /// are ignored.
        /// </summary>
        public static void ConvertListNumbersToText(Microsoft.Office.Interop.Word.Application app, Microsoft.Office.Interop.Word.Document doc)
        {
            if (doc == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app != null ? app.Selection : null;
                bool multi = sel != null && sel.Type != WdSelectionType.wdSelectionIP && sel.Range != null && sel.Range.Characters.Count > 1;
                if (multi)
                {
                    try
                    {
                        sel.Range.ListFormat.ConvertNumbersToText();
                    }
                    catch
                    {
                        foreach (Microsoft.Office.Interop.Word.Paragraph para in sel.Paragraphs)
                        {
                            try { para.Range.ListFormat.ConvertNumbersToText(); } catch { }
                        }
                    }
                    string msg = Strings.ListConvertedSelection();
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.ListConvertedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    doc.ConvertNumbersToText();
                    string msg = Strings.ListConvertedDocument();
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.ListConvertedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.ListConvertError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs BoldMatchingParagraphs with the default heading keyword.
        /// </summary>
        public static void BoldHeadingParagraphs(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app, bool keywordOnly)
        {
            BoldMatchingParagraphs(doc, app, Strings.DefaultHeadingKeyword(), keywordOnly);
        }

        /// <summary>
        /// Bolds paragraphs whose text matches the heading pattern built around keyword, either the
        /// whole paragraph or only the matched length. A blank keyword falls back to the default.
        /// The keyword is regex-escaped, so characters such as '.' or '(' match literally.
        /// </summary>
        public static void BoldMatchingParagraphs(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app, string keyword, bool keywordOnly)
        {
            if (doc == null) return;
            if (string.IsNullOrWhiteSpace(keyword)) keyword = Strings.DefaultHeadingKeyword();
            keyword = keyword.Trim();
            try
            {
                int count = 0;
                string escaped = Regex.Escape(keyword);
                Regex pattern = new Regex(string.Format(Strings.HeadingPatternFormat(), escaped), RegexOptions.IgnoreCase);
                Microsoft.Office.Interop.Word.Paragraphs paragraphs = doc.Paragraphs;
                Microsoft.Office.Interop.Word.Selection sel = app != null ? app.Selection : null;
                bool inSelection = false;
                // The selection narrows the scope only when it covers more than 15 characters and
                // spans more than one paragraph. Otherwise the whole document is scanned.
                if (sel != null && sel.Range != null && sel.Range.End > sel.Range.Start + 15 && sel.Paragraphs.Count > 1)
                {
                    paragraphs = sel.Paragraphs;
                    inSelection = true;
                }

                foreach (Microsoft.Office.Interop.Word.Paragraph para in paragraphs)
                {
                    string text = para.Range.Text;
                    if (string.IsNullOrEmpty(text)) continue;
                    Match match = pattern.Match(text);
                    if (!match.Success) continue;
                    count++;
                    if (keywordOnly)
                    {
                        try
                        {
                            // Works on a duplicate so the paragraph range itself stays intact. It
                            // bolds match.Length characters counted from the paragraph start, not
                            // from match.Index.
                            Microsoft.Office.Interop.Word.Range part = para.Range.Duplicate;
                            part.End = part.Start + match.Length;
                            part.Font.Bold = 1;
                        }
                        catch { }
                        continue;
                    }
                    try { para.Range.Font.Bold = 1; } catch { }
                }

                // count is the number of matching paragraphs, including any where bolding failed.
                // The message names the keyword, the mode and the scope.
                string modeText = keywordOnly ? string.Format(Strings.BoldKeywordOnly(), keyword) : string.Format(Strings.BoldWholeParagraph(), keyword);
                string scopeText = inSelection ? Strings.ScopeSelection() : Strings.ScopeDocument();
                string msg;
                if (count > 0)
                {
                    msg = string.Format(Strings.BoldResultFormat(), count, keyword, modeText, scopeText);
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.BoldTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    msg = string.Format(Strings.BoldNoMatchFormat(), keyword, scopeText);
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.BoldTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.BoldError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the number-to-words dialog modally, filled with the trimmed selection text. A mode
        /// equal to DialogModeKey opens it in its alternate mode. The using block disposes the
        /// dialog once it closes.
        /// </summary>
        public static void ShowSearchDialog(Microsoft.Office.Interop.Word.Application app, Microsoft.Office.Interop.Word.Document doc, string mode)
        {
            if (app == null) return;
            try
            {
                string text = Strings.Empty();
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                if (sel != null && sel.Text != null) text = sel.Text.Trim();
                bool alternateMode = mode == Strings.DialogModeKey();
                using (NumberToWordsDialog dialog = new NumberToWordsDialog(app, text, alternateMode))
                {
                    dialog.ShowDialog();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.DialogError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Spells a whole amount as words followed by the currency suffix. Zero has its own fixed
        /// wording, and a negative value becomes the negative prefix plus the words for its
        /// absolute value.
        /// </summary>
        public static string ConvertIntegerToWords(long value)
        {
            if (value == 0L) return Strings.ZeroAmountWords();
            if (value < 0L) return Strings.NegativePrefix() + ConvertIntegerToWords(-value);
            return ConvertNumberToWords(value) + Strings.CurrencySuffix();
        }

        /// <summary>
        /// Spells the integer part with ConvertNumberToWords. When the fractional part exceeds
        /// 1e-06, each digit after the point in the DecimalFormat text is read as its own digit
        /// word. If that text is '12.05', the result is the words for 12, the decimal-point word,
        /// the words for 0 and 5, then the suffix. Fractions of 1e-06 or less are dropped.
        /// </summary>
        public static string ConvertDecimalToWords(double value)
        {
            if (value == 0d) return Strings.ZeroDecimalWords();
            if (value < 0d) return Strings.NegativePrefix() + ConvertDecimalToWords(-value);
            long whole = (long)Math.Floor(value);
            double fraction = value - whole;
            string words = ConvertNumberToWords(whole);
            if (fraction > 1e-06)
            {
                // The invariant culture guarantees '.' as the separator IndexOf looks for,
                // whatever the user's locale.
                string formatted = value.ToString(Strings.DecimalFormat(), CultureInfo.InvariantCulture);
                int dot = formatted.IndexOf('.');
                if (dot >= 0)
                {
                    List<string> digits = new List<string>();
                    foreach (char ch in formatted.Substring(dot + 1))
                    {
                        // Only digit characters are read. ch - '0' maps '0'..'9' to indexes 0..9
                        // of DigitWords.
                        if (char.IsDigit(ch)) digits.Add(DigitWords[ch - '0']);
                    }
                    return words + Strings.DecimalPointWord() + string.Join(Strings.WordSeparator(), digits) + Strings.DecimalSuffix();
                }
            }
            return words + Strings.DecimalSuffix();
        }

        /// <summary>
        /// Splits the decimal digits into groups of three from the right, then spells the groups
        /// from highest to lowest with their scale words, skipping groups equal to zero. For 1005
        /// the groups are [5, 1]. Group 1 is spelled without a hundreds part, plus the thousand
        /// word. Group 5 is spelled in full form because it is not the top group. The first letter
        /// of the result is capitalised.
        /// </summary>
        private static string ConvertNumberToWords(long value)
        {
            if (value == 0L) return Strings.ZeroWord();
            string digits = value.ToString();
            List<int> groups = new List<int>();
            while (digits.Length > 0)
            {
                int size = Math.Min(3, digits.Length);
                groups.Add(int.Parse(digits.Substring(digits.Length - size, size)));
                digits = digits.Substring(0, digits.Length - size);
            }
            // scales[i] is the word for group i. The lowest group has no scale word, and groups
            // beyond the six listed get none either.
            string[] scales = new string[]
            {
                Strings.Empty(), Strings.ThousandWord(), Strings.MillionWord(), Strings.BillionWord(), Strings.ThousandBillionWord(), Strings.MillionBillionWord()
            };
            List<string> parts = new List<string>();
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                int group = groups[i];
                if (group > 0)
                {
                    // full forces the hundreds word, and the zero-tens word before a bare unit,
                    // for every group below the top one, so an inner group such as 005 is spelled
                    // with all its places.
                    bool full = i < groups.Count - 1;
                    string part = ConvertTriplet(group, full);
                    if (i < scales.Length && !string.IsNullOrEmpty(scales[i])) part = part + Strings.WordSeparator() + scales[i];
                    parts.Add(part);
                }
            }
            string result = string.Join(Strings.WordSeparator(), parts).Trim();
            if (result.Length > 0) result = char.ToUpper(result[0]) + result.Substring(1);
            return result;
        }

        /// <summary>
        /// Spells a number from 0 to 999. The hundreds word appears when there are hundreds or full
        /// is set. Tens above 1 add the tens word, with special unit forms for 1, 4 and 5. A tens
        /// digit of 1 uses the ten word, with a special form for 5. With no tens but hundreds or
        /// full, the zero-tens word comes before a nonzero unit. For 215, the parts are the
        /// hundreds word for 2, the ten word and the five-after-tens form.
        /// </summary>
        private static string ConvertTriplet(int number, bool full)
        {
            int hundreds = number / 100;
            int tens = number % 100 / 10;
            int units = number % 10;
            List<string> parts = new List<string>();
            if (hundreds > 0 || full) parts.Add(DigitWords[hundreds] + Strings.HundredWord());
            if (tens > 1)
            {
                parts.Add(DigitWords[tens] + Strings.TensWord());
                if (units == 1) parts.Add(Strings.OneAfterTens());
                else if (units == 4) parts.Add(Strings.FourAfterTens());
                else if (units == 5) parts.Add(Strings.FiveAfterTens());
                else if (units > 0) parts.Add(DigitWords[units]);
            }
            else if (tens == 1)
            {
                parts.Add(Strings.TenWord());
                if (units == 5) parts.Add(Strings.FiveAfterTens());
                else if (units > 0) parts.Add(DigitWords[units]);
            }
            else if (hundreds > 0 || full)
            {
                if (units > 0) parts.Add(Strings.ZeroTensWord() + DigitWords[units]);
            }
            else if (units > 0)
            {
                parts.Add(DigitWords[units]);
            }
            return string.Join(Strings.WordSeparator(), parts);
        }

        /// <summary>
        /// Splits run-together words into dictionary pieces with SplitWord. It works on the
        /// selection when that has more than 5 characters, otherwise on the whole document. Each
        /// distinct word is worked out once, then replaced throughout the target with a whole-word,
        /// case-insensitive replace-all. The reported count is the number of distinct words
        /// replaced, not the number of occurrences.
        /// </summary>
        public static void SplitCompoundWords(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                HashSet<string> dictionary = LoadDictionary();
                // A missing file and an empty file both end here with the same notice.
                if (dictionary == null || dictionary.Count == 0)
                {
                    MessageBox.Show(Strings.DictionaryMissing(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                Microsoft.Office.Interop.Word.Range target = app.Selection != null && app.Selection.Range.Characters.Count > 5 ? app.Selection.Range : doc.Content;
                int replaced = 0;
                string text = target.Text;
                Regex wordRegex = new Regex(Strings.WordPattern());
                // Matches come from a snapshot of the text, so the replacements made below do not
                // change which words were collected.
                MatchCollection matches = wordRegex.Matches(text);
                Dictionary<string, string> replacements = new Dictionary<string, string>();
                foreach (Match match in matches)
                {
                    string word = match.Value;
                    if (replacements.ContainsKey(word)) continue;
                    string split = SplitWord(word, dictionary);
                    if (split != null && split != word) replacements[word] = split;
                }
                if (replacements.Count > 0)
                {
                    foreach (KeyValuePair<string, string> pair in replacements)
                    {
                        Microsoft.Office.Interop.Word.Find find = target.Find;
                        find.ClearFormatting();
                        find.Replacement.ClearFormatting();
                        find.Text = pair.Key;
                        find.Replacement.Text = pair.Value;
                        find.MatchWholeWord = true;
                        find.MatchCase = false;
                        find.Execute(Replace: WdReplace.wdReplaceAll);
                        replaced++;
                    }
                }
                string msg = string.Format(Strings.WordsSplit(), replaced);
                if (app != null) app.StatusBar = msg;
                MessageBox.Show(msg, Strings.SplitTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.SplitError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Finds and reads the word list once, caching it in compoundWords. The base folder comes
        /// from the assembly Location, else its CodeBase, else the app domain's base directory.
        /// Candidate files are tried in a fixed order: beside the assembly and in its data and
        /// add-in subfolders, under the roaming AppData folder, then three fixed paths. The first
        /// file that exists is used. Lines are trimmed, lowercased and stored in a case-insensitive
        /// set. Null is returned, and not cached, when no file exists or reading fails.
        /// </summary>
        private static HashSet<string> LoadDictionary()
        {
            if (compoundWords != null) return compoundWords;
            try
            {
                string folder = Strings.Empty();
                try
                {
                    string location = Assembly.GetExecutingAssembly().Location;
                    if (!string.IsNullOrEmpty(location)) folder = Path.GetDirectoryName(location);
                }
                catch { }
                if (string.IsNullOrEmpty(folder))
                {
                    try
                    {
                        string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                        // CodeBase is a file URI, so it is converted to a local path before its
                        // directory is taken.
                        if (!string.IsNullOrEmpty(codeBase)) folder = Path.GetDirectoryName(new Uri(codeBase).LocalPath);
                    }
                    catch { }
                }
                if (string.IsNullOrEmpty(folder))
                {
                    try { folder = AppDomain.CurrentDomain.BaseDirectory; } catch { }
                }

                List<string> candidates = new List<string>();
                if (!string.IsNullOrEmpty(folder))
                {
                    candidates.Add(Path.Combine(folder, Strings.DictionaryFileName()));
                    candidates.Add(Path.Combine(folder, Strings.DataFolderName(), Strings.DictionaryFileName()));
                    candidates.Add(Path.Combine(folder, Strings.AddinFolderName(), Strings.DataFolderName(), Strings.DictionaryFileName()));
                    candidates.Add(Path.Combine(folder, Strings.AddinFolderName(), Strings.DictionaryFileName()));
                }
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                candidates.Add(Path.Combine(appData, Strings.AppDataDictionaryPath()));
                candidates.Add(Path.Combine(appData, Strings.AppDataDictionaryPathAlt()));
                candidates.Add(Strings.DictionaryFallbackPath1());
                candidates.Add(Strings.DictionaryFallbackPath2());
                candidates.Add(Strings.DictionaryFallbackPath3());

                foreach (string path in candidates)
                {
                    if (File.Exists(path))
                    {
                        compoundWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                line = line.Trim();
                                if (!string.IsNullOrEmpty(line)) compoundWords.Add(line.ToLower());
                            }
                        }
                        return compoundWords;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns word split into dictionary pieces joined by the word separator, or null when it
        /// cannot be split into at least two pieces. Lookups use the lowercase copy, but the pieces
        /// are cut from the original word, so its casing is kept.
        /// </summary>
        private static string SplitWord(string word, HashSet<string> dictionary)
        {
            string lower = word.ToLower();
            int length = lower.Length;
            Dictionary<int, List<string>> memo = new Dictionary<int, List<string>>();
            List<string> parts = SplitFrom(0, word, lower, length, dictionary, memo);
            if (parts != null && parts.Count > 1) return string.Join(Strings.WordSeparator(), parts.ToArray());
            return null;
        }

        /// <summary>
        /// Depth-first search memoised by start index. From start, it tries pieces of at most 8
        /// characters, longest first, and returns the first piece whose remainder also splits. With
        /// {sun, flower}, 'sunflower' tries 'sunflowe' down to 'sun', then from index 3 finds
        /// 'flower', reaches the end and returns [sun, flower]. Reaching the end returns an empty
        /// list. Null means no split from this position and is memoised as well, so each position
        /// is solved once.
        /// </summary>
        private static List<string> SplitFrom(int start, string word, string lower, int length, HashSet<string> dictionary, Dictionary<int, List<string>> memo)
        {
            if (start == length) return new List<string>();
            if (memo.ContainsKey(start)) return memo[start];
            // Pieces longer than 8 characters are never tried, so dictionary entries longer than
            // that cannot be used as pieces.
            int limit = Math.Min(start + 8, length);
            for (int end = limit; end > start; end--)
            {
                string piece = lower.Substring(start, end - start);
                if (dictionary.Contains(piece))
                {
                    List<string> rest = SplitFrom(end, word, lower, length, dictionary, memo);
                    if (rest != null)
                    {
                        List<string> result = new List<string>();
                        result.Add(word.Substring(start, end - start));
                        result.AddRange(rest);
                        memo[start] = result;
                        return result;
                    }
                }
            }
            memo[start] = null;
            return null;
        }

        /// <summary>
        /// Applies upper, lower, title-word or sentence case to the selection according to mode. An
        /// unknown or null mode changes nothing, but still sets the status message.
        /// </summary>
        public static void ChangeTextCase(Microsoft.Office.Interop.Word.Application app, string mode)
        {
            if (app == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                if (sel == null || string.IsNullOrEmpty(sel.Text))
                {
                    MessageBox.Show(Strings.NoTextSelected(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (mode != null)
                {
                    if (mode == Strings.CaseUpper()) sel.Range.Case = WdCharacterCase.wdUpperCase;
                    else if (mode == Strings.CaseLower()) sel.Range.Case = WdCharacterCase.wdLowerCase;
                    else if (mode == Strings.CaseTitle()) sel.Range.Case = WdCharacterCase.wdTitleWord;
                    else if (mode == Strings.CaseSentence()) sel.Range.Case = WdCharacterCase.wdTitleSentence;
                }
                app.StatusBar = Strings.CaseChanged();
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.CaseError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rewrites numbers matched by NumberSpacingPattern through JoinDecimalMatch, in the
        /// selection when it has more than 5 characters, otherwise in the whole document. The
        /// string is transformed first only to see whether anything would change; the real edits
        /// are made in the document.
        /// </summary>
        public static void NormalizeSpacing(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                Microsoft.Office.Interop.Word.Range target = app.Selection != null && app.Selection.Range.Characters.Count > 5 ? app.Selection.Range : doc.Content;
                string text = target.Text;
                if (string.IsNullOrEmpty(text)) return;
                string result = Regex.Replace(text, Strings.NumberSpacingPattern(), JoinDecimalMatch);
                if (result != text)
                {
                    MatchCollection matches = Regex.Matches(text, Strings.NumberSpacingPattern());
                    // Matches are applied from last to first, so an edit that changes length does
                    // not move the offsets of matches still waiting.
                    for (int i = matches.Count - 1; i >= 0; i--)
                    {
                        Match match = matches[i];
                        Microsoft.Office.Interop.Word.Range part = doc.Range(target.Start + match.Index, target.Start + match.Index + match.Length);
                        // A match is replaced only when the document range at its computed offset
                        // holds exactly the matched text, so a position that does not line up with
                        // the string offset is left alone.
                        if (part.Text == match.Value) part.Text = JoinDecimalMatch(match);
                    }
                    MessageBox.Show(Strings.SpacingNormalized(), Strings.SpacingTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(Strings.SpacingUnchanged(), Strings.SpacingTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.GeneralError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Suggests a file name built from the document text and opens a Save As dialog. Number,
        /// date and subject are extracted from the content with regexes, each falling back to a
        /// default when its pattern finds nothing. The date falls back to today in DateFormat. The
        /// document is saved only when the user confirms.
        /// </summary>
        public static void SaveDocumentWithGeneratedName(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app)
        {
            if (doc == null) return;
            try
            {
                string content = doc.Content.Text ?? Strings.Empty();
                string documentNumber = Strings.DefaultDocumentNumber();
                Match numberMatch = Regex.Match(content, Strings.DocumentNumberPattern());
                if (numberMatch.Success)
                    documentNumber = numberMatch.Groups[1].Value.Replace(Strings.FileNameInvalidChar(), Strings.FileNameReplacement()).Replace(Strings.FileNameStripChar(), Strings.Empty());

                string date = DateTime.Now.ToString(Strings.DateFormat());
                Match dateMatch = Regex.Match(content, Strings.DatePattern());
                if (dateMatch.Success)
                {
                    // Day and month are padded to two digits, so 5 and 3 from the text become 05
                    // and 03. The year is used as found.
                    string day = dateMatch.Groups[1].Value.PadLeft(2, '0');
                    string month = dateMatch.Groups[2].Value.PadLeft(2, '0');
                    string year = dateMatch.Groups[3].Value;
                    date = string.Format(Strings.DateFileFormat(), year, month, day);
                }

                string subject = Strings.DefaultSubject();
                Match subjectMatch = Regex.Match(content, Strings.SubjectPattern());
                if (subjectMatch.Success)
                {
                    subject = subjectMatch.Groups[1].Value.Trim();
                    // Characters matched by InvalidFileNamePattern are replaced, and the subject
                    // is cut to 50 characters.
                    subject = Regex.Replace(subject, Strings.InvalidFileNamePattern(), Strings.FileNameSpacer());
                    if (subject.Length > 50) subject = subject.Substring(0, 50);
                }

                string fileName = string.Format(Strings.FileNameFormat(), documentNumber, date, subject);
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = Strings.SaveFilter();
                    dialog.FileName = fileName;
                    dialog.Title = Strings.SaveTitle();
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        doc.SaveAs2(dialog.FileName);
                        MessageBox.Show(Strings.SavedPrefix() + Path.GetFileName(dialog.FileName), Strings.SavedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.SaveError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sets the view flag of the active window that option names. Unknown options and any error
        /// are ignored without a message.
        /// </summary>
        public static void SetViewOption(Microsoft.Office.Interop.Word.Application app, string option, bool value)
        {
            if (app == null || app.ActiveWindow == null) return;
            try
            {
                Microsoft.Office.Interop.Word.View view = app.ActiveWindow.View;
                if (option != null)
                {
                    if (option == Strings.ViewTextBoundaries()) view.ShowTextBoundaries = value;
                    else if (option == Strings.ViewCropMarks()) view.ShowCropMarks = value;
                    else if (option == Strings.ViewShowAll()) view.ShowAll = value;
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens the help address through the shell. If the first start throws, an identical second
        /// attempt follows, and only a failure of that attempt is shown to the user.
        /// </summary>
        public static void OpenHelpPage()
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = Strings.HelpAddress();
                info.UseShellExecute = true;
                Process.Start(info);
            }
            catch
            {
                try
                {
                    ProcessStartInfo retry = new ProcessStartInfo();
                    retry.FileName = Strings.HelpAddress();
                    retry.UseShellExecute = true;
                    Process.Start(retry);
                }
                catch (Exception e)
                {
                    MessageBox.Show(Strings.HelpError() + e.Message, Strings.HelpTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Maps mode to a set of FixOptions flags and a label, then passes the flags to
        /// WordDocumentFormatter. Two of the modes combine two flags each. An unknown or null mode
        /// leaves the flags at None, so nothing runs and no message appears.
        /// </summary>
        public static void ApplyRevisionOptions(Microsoft.Office.Interop.Word.Document doc, Microsoft.Office.Interop.Word.Application app, string mode)
        {
            if (doc == null)
            {
                MessageBox.Show(Strings.NoDocumentForFix(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                FixOptions options = FixOptions.None;
                string label = Strings.Empty();
                if (mode != null)
                {
                    if (mode == Strings.FixModeTitleBlock()) { options = FixOptions.TitleBlock; label = Strings.FixLabelTitleBlock(); }
                    else if (mode == Strings.FixModeHeaderTable()) { options = FixOptions.HeaderTable; label = Strings.FixLabelHeaderTable(); }
                    else if (mode == Strings.FixModeTables()) { options = FixOptions.Tables; label = Strings.FixLabelTables(); }
                    else if (mode == Strings.FixModeIntro()) { options = FixOptions.IntroParagraphs; label = Strings.FixLabelIntro(); }
                    else if (mode == Strings.FixModeTermsAndSignature()) { options = FixOptions.ItalicTerms | FixOptions.SignatureFit; label = Strings.FixLabelTermsAndSignature(); }
                    else if (mode == Strings.FixModeCleanup()) { options = FixOptions.EmptyParagraphs | FixOptions.KeepFormatting; label = Strings.FixLabelCleanup(); }
                }
                if (options != 0)
                {
                    WordDocumentFormatter.ApplyFixes(doc, options);
                    string msg = string.Format(Strings.FixDone(), label);
                    if (app != null) app.StatusBar = msg;
                    MessageBox.Show(msg, Strings.FixTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.FixError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Looks for fileName in the data and template folders beside the assembly, then in the
        /// data folder one level up. The first match is opened as a new document based on that
        /// file. A missing file is reported rather than thrown.
        /// </summary>
        public static void OpenTemplateDocument(Microsoft.Office.Interop.Word.Application app, string fileName)
        {
            if (app == null) return;
            try
            {
                string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string[] folders = new string[]
                {
                    Path.Combine(folder, Strings.DataFolderName()),
                    Path.Combine(folder, Strings.TemplateFolderName()),
                    Path.Combine(Path.GetDirectoryName(folder) ?? Strings.Empty(), Strings.DataFolderName())
                };
                string found = null;
                foreach (string candidateFolder in folders)
                {
                    string candidate = Path.Combine(candidateFolder, fileName);
                    if (File.Exists(candidate))
                    {
                        found = candidate;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(found))
                {
                    app.Documents.Add(found);
                    app.StatusBar = Strings.TemplateOpened() + fileName;
                }
                else
                {
                    MessageBox.Show(Strings.TemplateMissingPrefix() + fileName + Strings.TemplateMissingSuffix(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.TemplateError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Keeps CharacterBackup positions in step with text edits made after a backup, so
        /// RestoreDocumentFormatting can rely on them when a stored Range is unusable. Items
        /// starting at or after position move by delta. Items that start before it and end after it
        /// change only their end. With items [10, 20) and [30, 40) and 3 characters inserted at 15,
        /// the first becomes [10, 23) and the second [33, 43). Paragraph and cell shading records
        /// are not shifted.
        /// </summary>
        public static void ShiftTrackedRanges(Microsoft.Office.Interop.Word.Document doc, int position, int delta)
        {
            if (doc == null || delta == 0) return;
            try
            {
                string key = GetDocumentKey(doc);
                if (Backups.ContainsKey(key))
                {
                    FormatBackup backup = Backups[key];
                    if (backup != null && backup.CharacterBackups != null)
                    {
                        foreach (FormatBackup.CharacterBackup item in backup.CharacterBackups)
                        {
                            if (item.Start >= position)
                            {
                                item.Start = item.Start + delta;
                                item.End = item.End + delta;
                            }
                            else if (item.End > position)
                            {
                                item.End = item.End + delta;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Identifies a document by a GUID held in a document variable, creating and storing one on
        /// first use. Even a lookup such as IsDocumentTracked therefore adds the variable to a
        /// document that has none. If variables cannot be read or written, it uses the full name,
        /// then the name, then the object's hash code.
        /// </summary>
        private static string GetDocumentKey(Microsoft.Office.Interop.Word.Document doc)
        {
            if (doc == null) return Strings.Empty();
            string key;
            try
            {
                foreach (Microsoft.Office.Interop.Word.Variable variable in doc.Variables)
                {
                    if (variable.Name == Strings.DocumentKeyVariable()) return variable.Value;
                }
                string id = Guid.NewGuid().ToString(Strings.GuidFormat());
                doc.Variables.Add(Strings.DocumentKeyVariable(), id);
                key = id;
            }
            catch
            {
                try { return doc.FullName; } catch { }
                try { return doc.Name; } catch { }
                key = doc.GetHashCode().ToString();
            }
            return key;
        }

        /// <summary>
        /// True while a backup is held for the document, meaning its colors have been removed and
        /// not yet restored.
        /// </summary>
        public static bool IsDocumentTracked(Microsoft.Office.Interop.Word.Document doc)
        {
            if (doc == null) return false;
            string key = GetDocumentKey(doc);
            return Backups.ContainsKey(key);
        }

        /// <summary>
        /// Records, then removes, all visible color in the active document: paragraph shading,
        /// character font color, highlight and shading, and table cell shading. It also saves the
        /// print and display settings for revisions and comments and switches them off. Progress
        /// runs from 5 to 10 for setup, 10 to 75 over paragraphs and 75 to 95 over tables. The
        /// backup is stored under the document key afterwards, replacing any earlier one.
        /// </summary>
        public static void BackupDocumentFormatting(Microsoft.Office.Interop.Word.Application app)
        {
            if (app == null || app.Documents.Count == 0) return;
            Microsoft.Office.Interop.Word.Document doc = app.ActiveDocument;
            string key = GetDocumentKey(doc);
            ProgressDialog progress = new ProgressDialog();
            progress.UpdateStatus(Strings.BackupDialogTitle(), Strings.BackupDialogHeading(), Strings.BackupDialogDetail());
            progress.SetCancelButtonVisible(false);
            progress.Show();
            progress.SetProgress(5, Strings.BackupStarting());
            // DoEvents lets the progress dialog repaint while the Word work continues on this
            // thread.
            System.Windows.Forms.Application.DoEvents();

            FormatBackup backup = new FormatBackup();
            // Each setting is saved before it is switched off below, in its own try so one
            // unavailable property does not stop the others.
            try { backup.PrintRevisions = doc.PrintRevisions; } catch { }
            try { backup.PrintComments = app.Options.PrintComments; } catch { }
            try { backup.ShowRevisions = doc.ShowRevisions; } catch { }
            try
            {
                if (app.ActiveWindow != null && app.ActiveWindow.View != null)
                {
                    backup.ShowComments = app.ActiveWindow.View.ShowComments;
                    backup.ShowRevisionsAndComments = app.ActiveWindow.View.ShowRevisionsAndComments;
                }
            }
            catch { }
            try { doc.PrintRevisions = false; } catch { }
            try { app.Options.PrintComments = false; } catch { }
            try { doc.ShowRevisions = false; } catch { }
            try
            {
                if (app.ActiveWindow != null && app.ActiveWindow.View != null)
                {
                    app.ActiveWindow.View.ShowComments = false;
                    app.ActiveWindow.View.ShowRevisionsAndComments = false;
                }
            }
            catch { }

            // Screen updating is turned off for the scan and set to true in the finally block,
            // whatever its earlier value was.
            app.ScreenUpdating = false;
            try
            {
                try
                {
                    progress.SetProgress(10, Strings.BackupScanning());
                    System.Windows.Forms.Application.DoEvents();
                    int total = 0;
                    try { total = doc.Paragraphs.Count; } catch { }
                    int index = 0;
                    foreach (Microsoft.Office.Interop.Word.Paragraph para in doc.Paragraphs)
                    {
                        index++;
                        // Progress is refreshed every 15 paragraphs and on the last one. Paragraph
                        // 30 of 60 gives 10 + 0.5 × 65 = 42 percent.
                        if (total > 0 && (index % 15 == 0 || index == total))
                        {
                            int percent = 10 + (int)((double)index / (double)total * 65d);
                            progress.SetProgress(percent, string.Format(Strings.BackupParagraphProgress(), index, total));
                            System.Windows.Forms.Application.DoEvents();
                        }
                        try
                        {
                            // Paragraph shading other than automatic and white is saved with a
                            // duplicated range, its 1-based index and its positions, then cleared.
                            WdColor shading = para.Format.Shading.BackgroundPatternColor;
                            if (shading != WdColor.wdColorAutomatic && shading != WdColor.wdColorWhite)
                            {
                                Microsoft.Office.Interop.Word.Range paraRange = para.Range;
                                FormatBackup.ShadingBackup item = new FormatBackup.ShadingBackup();
                                item.Range = paraRange.Duplicate;
                                item.ParagraphIndex = index;
                                item.Start = paraRange.Start;
                                item.End = paraRange.End;
                                item.Shading = shading;
                                backup.ShadingBackups.Add(item);
                                para.Format.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                            }
                        }
                        catch { }
                        try
                        {
                            Microsoft.Office.Interop.Word.Range range = para.Range;
                            // Colors are compared as raw ints. When none of the three reads
                            // 9999999, the paragraph is handled in one step. Font values -16777216
                            // and 0, and shading values -16777216 and 16777215, count as no color.
                            int font = (int)range.Font.Color;
                            WdColorIndex highlight = range.HighlightColorIndex;
                            int shade = (int)range.Shading.BackgroundPatternColor;
                            if (font != 9999999 && (int)highlight != 9999999 && shade != 9999999)
                            {
                                bool hasFont = font != -16777216 && font != 0;
                                bool hasHighlight = highlight != WdColorIndex.wdNoHighlight;
                                bool hasShade = shade != -16777216 && shade != 16777215;
                                if (hasFont || hasHighlight || hasShade)
                                    BackupAndClearColors(backup, range, font, highlight, shade, hasFont, hasHighlight, hasShade);
                            }
                            else
                            {
                                // If any value reads 9999999, the paragraph is scanned by word,
                                // and a word with a 9999999 value is scanned by character. At
                                // character level, 9999999 is treated as no color.
                                foreach (Microsoft.Office.Interop.Word.Range word in range.Words)
                                {
                                    int wordFont = (int)word.Font.Color;
                                    WdColorIndex wordHighlight = word.HighlightColorIndex;
                                    int wordShade = (int)word.Shading.BackgroundPatternColor;
                                    if (wordFont != 9999999 && (int)wordHighlight != 9999999 && wordShade != 9999999)
                                    {
                                        bool hasFont = wordFont != -16777216 && wordFont != 0;
                                        bool hasHighlight = wordHighlight != WdColorIndex.wdNoHighlight;
                                        bool hasShade = wordShade != -16777216 && wordShade != 16777215;
                                        if (hasFont || hasHighlight || hasShade)
                                            BackupAndClearColors(backup, word, wordFont, wordHighlight, wordShade, hasFont, hasHighlight, hasShade);
                                    }
                                    else
                                    {
                                        foreach (Microsoft.Office.Interop.Word.Range ch in word.Characters)
                                        {
                                            int chFont = (int)ch.Font.Color;
                                            WdColorIndex chHighlight = ch.HighlightColorIndex;
                                            int chShade = (int)ch.Shading.BackgroundPatternColor;
                                            bool hasFont = chFont != -16777216 && chFont != 0 && chFont != 9999999;
                                            bool hasHighlight = chHighlight != WdColorIndex.wdNoHighlight && (int)chHighlight != 9999999;
                                            bool hasShade = chShade != -16777216 && chShade != 16777215 && chShade != 9999999;
                                            if (hasFont || hasHighlight || hasShade)
                                                BackupAndClearColors(backup, ch, chFont, chHighlight, chShade, hasFont, hasHighlight, hasShade);
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    int tableCount = 0;
                    try { tableCount = doc.Tables.Count; } catch { }
                    int tableIndex = 1;
                    foreach (Microsoft.Office.Interop.Word.Table table in doc.Tables)
                    {
                        if (tableCount > 0)
                        {
                            // Tables fill 75 to 95 percent: table 2 of 4 gives 75 + 0.5 × 20 = 85.
                            int percent = 75 + (int)((double)tableIndex / (double)tableCount * 20d);
                            progress.SetProgress(percent, string.Format(Strings.BackupTableProgress(), tableIndex, tableCount));
                            System.Windows.Forms.Application.DoEvents();
                        }
                        try
                        {
                            int rowCount = table.Rows.Count;
                            // Cells are taken row by row, so rows with different cell counts are
                            // each walked completely.
                            for (int row = 1; row <= rowCount; row++)
                            {
                                Microsoft.Office.Interop.Word.Row tableRow = table.Rows[row];
                                int cellCount = tableRow.Cells.Count;
                                for (int col = 1; col <= cellCount; col++)
                                {
                                    Microsoft.Office.Interop.Word.Cell cell = tableRow.Cells[col];
                                    WdColor cellShading = cell.Shading.BackgroundPatternColor;
                                    if (cellShading != WdColor.wdColorAutomatic && cellShading != WdColor.wdColorWhite)
                                    {
                                        FormatBackup.CellShadingBackup item = new FormatBackup.CellShadingBackup();
                                        item.Range = cell.Range.Duplicate;
                                        item.TableIndex = tableIndex;
                                        item.Row = row;
                                        item.Column = col;
                                        item.StartPosition = cell.Range.Start;
                                        item.EndPosition = cell.Range.End;
                                        item.Shading = cellShading;
                                        backup.CellShadingBackups.Add(item);
                                        cell.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
                                    }
                                }
                            }
                        }
                        catch { }
                        tableIndex++;
                    }
                    progress.SetProgress(100, Strings.BackupFinishing());
                    System.Windows.Forms.Application.DoEvents();
                }
                catch { }
            }
            finally
            {
                if (progress != null && !progress.IsDisposed)
                {
                    progress.Close();
                    progress.Dispose();
                }
                app.ScreenUpdating = true;
            }
            // Stored after the finally block, even when the scan stopped early on an error, so
            // whatever was already cleared can still be restored.
            Backups[key] = backup;
            MessageBox.Show(Strings.BackupDone(), Strings.BackupTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            try { app.StatusBar = Strings.BackupStatus(); } catch { }
        }

        /// <summary>
        /// Saves all three colors of range with a duplicated Range and its start and end, then
        /// clears only the kinds that are flagged. Restore skips the same no-color values, so kinds
        /// that were not cleared are not written back.
        /// </summary>
        private static void BackupAndClearColors(FormatBackup backup, Microsoft.Office.Interop.Word.Range range, int fontColor, WdColorIndex highlight, int shading, bool clearFont, bool clearHighlight, bool clearShading)
        {
            FormatBackup.CharacterBackup item = new FormatBackup.CharacterBackup();
            item.Range = range.Duplicate;
            item.Start = range.Start;
            item.End = range.End;
            item.FontColor = fontColor;
            item.HighlightIndex = highlight;
            item.ShadingColor = (WdColor)shading;
            backup.CharacterBackups.Add(item);
            if (clearFont) range.Font.Color = WdColor.wdColorAutomatic;
            if (clearHighlight) range.HighlightColorIndex = WdColorIndex.wdNoHighlight;
            if (clearShading) range.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
        }

        /// <summary>
        /// Reapplies a stored backup to the active document, then discards it. Character colors are
        /// restored first, then paragraph shading, then cell shading, then the print and display
        /// settings. Each record uses its duplicated Range when present, otherwise its stored
        /// positions, and for shading finally the paragraph index or the table, row and column.
        /// Without a backup, the revision and comment settings are simply switched on.
        /// </summary>
        public static void RestoreDocumentFormatting(Microsoft.Office.Interop.Word.Application app)
        {
            if (app == null || app.Documents.Count == 0) return;
            Microsoft.Office.Interop.Word.Document doc = app.ActiveDocument;
            string key = GetDocumentKey(doc);
            if (!Backups.ContainsKey(key))
            {
                try { doc.PrintRevisions = true; } catch { }
                try { app.Options.PrintComments = true; } catch { }
                try { doc.ShowRevisions = true; } catch { }
                try
                {
                    if (app.ActiveWindow != null && app.ActiveWindow.View != null)
                    {
                        app.ActiveWindow.View.ShowComments = true;
                        app.ActiveWindow.View.ShowRevisionsAndComments = true;
                    }
                }
                catch { }
                MessageBox.Show(Strings.NothingToRestore(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            FormatBackup backup = Backups[key];
            ProgressDialog progress = new ProgressDialog();
            progress.UpdateStatus(Strings.RestoreDialogTitle(), Strings.RestoreDialogHeading(), Strings.RestoreDialogDetail());
            progress.SetCancelButtonVisible(false);
            progress.Show();
            progress.SetProgress(5, Strings.RestoreStarting());
            System.Windows.Forms.Application.DoEvents();
            app.ScreenUpdating = false;
            try
            {
                try
                {
                    int total = backup.CharacterBackups.Count;
                    int index = 0;
                    foreach (FormatBackup.CharacterBackup item in backup.CharacterBackups)
                    {
                        index++;
                        try
                        {
                            Microsoft.Office.Interop.Word.Range range = null;
                            try { if (item.Range != null) range = item.Range; } catch { }
                            // Positions are the fallback. ShiftTrackedRanges keeps them current
                            // across numbering edits.
                            if (range == null) range = doc.Range(item.Start, item.End);
                            // Only real colors are reapplied. The no-color and 9999999 values
                            // recorded for kinds that were never cleared are skipped.
                            if (item.FontColor != -16777216 && item.FontColor != 0 && item.FontColor != 9999999)
                                range.Font.Color = (WdColor)item.FontColor;
                            if (item.HighlightIndex != WdColorIndex.wdNoHighlight && (int)item.HighlightIndex != 9999999)
                                range.HighlightColorIndex = item.HighlightIndex;
                            if ((int)item.ShadingColor != -16777216 && (int)item.ShadingColor != 16777215 && (int)item.ShadingColor != 9999999)
                                range.Shading.BackgroundPatternColor = item.ShadingColor;
                        }
                        catch { }
                        // Progress updates every 20 records and at the end, covering 5 to 70
                        // percent.
                        if (total > 0 && (index % 20 == 0 || index == total))
                        {
                            int percent = 5 + (int)((double)index / (double)total * 65d);
                            progress.SetProgress(percent, string.Format(Strings.RestoreProgress(), index, total));
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }

                    progress.SetProgress(75, Strings.RestoreParagraphShading());
                    System.Windows.Forms.Application.DoEvents();
                    foreach (FormatBackup.ShadingBackup item in backup.ShadingBackups)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Word.Range range = null;
                            try { if (item.Range != null) range = item.Range; } catch { }
                            // The position fallback requires Start > 0, so a paragraph saved at
                            // the very start of the document falls through to the index fallback.
                            if (range != null)
                                range.Paragraphs.Format.Shading.BackgroundPatternColor = item.Shading;
                            else if (item.Start > 0 && item.End > item.Start)
                                doc.Range(item.Start, item.End).Paragraphs.Format.Shading.BackgroundPatternColor = item.Shading;
                            else if (item.ParagraphIndex <= doc.Paragraphs.Count)
                                doc.Paragraphs[item.ParagraphIndex].Format.Shading.BackgroundPatternColor = item.Shading;
                        }
                        catch { }
                    }

                    progress.SetProgress(85, Strings.RestoreCellShading());
                    System.Windows.Forms.Application.DoEvents();
                    foreach (FormatBackup.CellShadingBackup item in backup.CellShadingBackups)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Word.Range range = null;
                            try { if (item.Range != null) range = item.Range; } catch { }
                            if (range != null)
                                range.Shading.BackgroundPatternColor = item.Shading;
                            else if (item.StartPosition > 0 && item.EndPosition > item.StartPosition)
                                doc.Range(item.StartPosition, item.EndPosition).Shading.BackgroundPatternColor = item.Shading;
                            else if (item.TableIndex <= doc.Tables.Count)
                                doc.Tables[item.TableIndex].Cell(item.Row, item.Column).Shading.BackgroundPatternColor = item.Shading;
                        }
                        catch { }
                    }

                    progress.SetProgress(95, Strings.RestoreViewOptions());
                    System.Windows.Forms.Application.DoEvents();
                    try { doc.PrintRevisions = backup.PrintRevisions; } catch { }
                    try { app.Options.PrintComments = backup.PrintComments; } catch { }
                    try { doc.ShowRevisions = backup.ShowRevisions; } catch { }
                    try
                    {
                        if (app.ActiveWindow != null && app.ActiveWindow.View != null)
                        {
                            app.ActiveWindow.View.ShowComments = backup.ShowComments;
                            app.ActiveWindow.View.ShowRevisionsAndComments = backup.ShowRevisionsAndComments;
                        }
                    }
                    catch { }
                    progress.SetProgress(100, Strings.RestoreFinishing());
                    System.Windows.Forms.Application.DoEvents();
                }
                catch { }
            }
            finally
            {
                if (progress != null && !progress.IsDisposed)
                {
                    progress.Close();
                    progress.Dispose();
                }
                app.ScreenUpdating = true;
            }
            // Removing the entry marks the document untracked, so the next toggle takes a new
            // backup.
            Backups.Remove(key);
            MessageBox.Show(Strings.RestoreDone(), Strings.RestoreTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            try { app.StatusBar = Strings.RestoreStatus(); } catch { }
        }

        /// <summary>
        /// true takes a backup of the active document's formatting; false restores it.
        /// </summary>
        public static void ToggleFormattingBackup(Microsoft.Office.Interop.Word.Application app, bool backup)
        {
            if (backup)
            {
                BackupDocumentFormatting(app);
                return;
            }
            RestoreDocumentFormatting(app);
        }

        /// <summary>
        /// Switches between removing and restoring colors in the active document, depending on
        /// whether a backup is currently held for it.
        /// </summary>
        public static void ToggleBackupState(Microsoft.Office.Interop.Word.Application app)
        {
            if (app == null || app.Documents.Count == 0)
            {
                MessageBox.Show(Strings.NoDocumentForBackup(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            bool tracked = IsDocumentTracked(app.ActiveDocument);
            ToggleFormattingBackup(app, !tracked);
        }

        /// <summary>
        /// Strips accents by decomposing to FormD, dropping non-spacing marks and recomposing to
        /// FormC, so 'é' becomes 'e' plus a combining accent and comes back as 'e'. The stroke
        /// letters đ and Đ have no decomposition, so they are mapped to d and D by hand.
        /// </summary>
        public static string RemoveDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            string decomposed = text.Normalize(NormalizationForm.FormD);
            StringBuilder builder = new StringBuilder();
            foreach (char ch in decomposed)
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (category != UnicodeCategory.NonSpacingMark) builder.Append(ch);
            }
            string result = builder.ToString().Normalize(NormalizationForm.FormC);
            result = result.Replace('đ', 'd').Replace('Đ', 'D').Replace('đ', 'd').Replace('Đ', 'D');
            return result;
        }

        /// <summary>
        /// With a non-empty selection, its text is replaced by the unaccented text in one
        /// assignment. Otherwise, after a yes/no prompt, each distinct text element of the document
        /// that RemoveDiacritics changes is replaced everywhere with a case-sensitive, non-wildcard
        /// replace-all.
        /// </summary>
        public static void RemoveDiacriticsFromSelection(Microsoft.Office.Interop.Word.Application app)
        {
            if (app == null || app.Documents.Count == 0)
            {
                MessageBox.Show(Strings.NoDocumentForDiacritics(), Strings.NoticeTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                Microsoft.Office.Interop.Word.Selection sel = app.Selection;
                bool hasSelection = sel != null && sel.Range != null && sel.Range.Start != sel.Range.End;
                if (hasSelection)
                {
                    string text = sel.Text;
                    string plain = RemoveDiacritics(text);
                    sel.Text = plain;
                    app.StatusBar = Strings.DiacriticsRemovedSelectionStatus();
                    MessageBox.Show(Strings.DiacriticsRemovedSelection(), Strings.DiacriticsTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    DialogResult answer = MessageBox.Show(Strings.DiacriticsConfirmDocument(), Strings.DiacriticsConfirmTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.Yes)
                    {
                        Microsoft.Office.Interop.Word.Document doc = app.ActiveDocument;
                        string text = doc.Content.Text;
                        HashSet<string> changed = new HashSet<string>();
                        // Text elements are whole grapheme clusters, so a base letter and its
                        // combining marks are collected and replaced together.
                        TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(text ?? string.Empty);
                        while (elements.MoveNext())
                        {
                            string element = elements.GetTextElement();
                            if (RemoveDiacritics(element) != element) changed.Add(element);
                        }
                        foreach (string element in changed)
                        {
                            Microsoft.Office.Interop.Word.Find find = doc.Content.Find;
                            find.ClearFormatting();
                            find.Replacement.ClearFormatting();
                            find.Text = element;
                            find.Replacement.Text = RemoveDiacritics(element);
                            find.MatchCase = true;
                            find.MatchWholeWord = false;
                            find.MatchWildcards = false;
                            find.Execute(Replace: WdReplace.wdReplaceAll);
                        }
                        app.StatusBar = Strings.DiacriticsRemovedDocumentStatus();
                        MessageBox.Show(Strings.DiacriticsRemovedDocument(), Strings.DiacriticsTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Strings.DiacriticsError() + e.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Rebuilds a NumberSpacingPattern match: decimal marks inside group 1 become group marks,
        /// followed by one decimal mark and group 2. It serves both as the Regex.Replace evaluator
        /// and for the document edits, so the test and the edits produce the same text.
        /// </summary>
        private static string JoinDecimalMatch(Match match)
        {
            string whole = match.Groups[1].Value.Replace(Strings.NumberDecimalMark(), Strings.NumberGroupMark());
            return whole + Strings.NumberDecimalMark() + match.Groups[2].Value;
        }

        /// <summary>
        /// The single marking color of a paragraph. GetParagraphColor and GetSelectionColor fill at
        /// most one of the three color fields; the others keep their no-color defaults.
        /// </summary>
        public class ColorState
        {
            public bool HasColor;
            public WdColorIndex HighlightColor;
            public WdColor ShadingColor;
            public WdColor FontColor;

            public ColorState()
            {
                HasColor = false;
                HighlightColor = WdColorIndex.wdNoHighlight;
                ShadingColor = WdColor.wdColorAutomatic;
                FontColor = WdColor.wdColorAutomatic;
            }

            /// <summary>
            /// Two states match only when both have color. Highlight decides when both carry one,
            /// otherwise shading when both carry a real shading, otherwise font color, which must
            /// be real and equal on both sides. A highlighted state built by GetParagraphColor
            /// keeps default shading and font, so it matches only another highlighted state.
            /// </summary>
            public bool Matches(ColorState other)
            {
                if (other == null) return false;
                if (!HasColor || !other.HasColor) return false;
                // Highlight decides when both sides carry one; otherwise shading, then font color.
                if (HighlightColor != WdColorIndex.wdNoHighlight && other.HighlightColor != WdColorIndex.wdNoHighlight)
                {
                    return HighlightColor == other.HighlightColor;
                }
                if (ShadingColor != WdColor.wdColorAutomatic && ShadingColor != WdColor.wdColorWhite && ShadingColor != WdColor.wdColorBlack
                    && other.ShadingColor != WdColor.wdColorAutomatic && other.ShadingColor != WdColor.wdColorWhite && other.ShadingColor != WdColor.wdColorBlack)
                {
                    return ShadingColor == other.ShadingColor;
                }
                return FontColor != WdColor.wdColorAutomatic && FontColor != WdColor.wdColorBlack && (int)FontColor != 9999999
                    && other.FontColor != WdColor.wdColorAutomatic && other.FontColor != WdColor.wdColorBlack && (int)other.FontColor != 9999999
                    && FontColor == other.FontColor;
            }
        }

        /// <summary>
        /// Pairs a paragraph with the color computed for it before any edits, so numbering compares
        /// against the original color.
        /// </summary>
        public class ParagraphColorEntry
        {
            public Microsoft.Office.Interop.Word.Paragraph Paragraph;
            public ColorState ParagraphColor;
        }

        private class ParagraphSnapshot
        {
            public Microsoft.Office.Interop.Word.Paragraph SavedParagraph;
            public float SavedLeftIndent;
            public float SavedRightIndent;
            public float SavedFirstLineIndent;
            public float SavedSpaceBefore;
            public float SavedSpaceAfter;
            public float SavedLineSpacing;
            public WdLineSpacing SavedLineSpacingRule;
            public WdParagraphAlignment SavedAlignment;
            public string SavedText;
            public float SavedWidth;
            public int SavedStartIndex;
            public int SavedEndIndex;
            public bool SavedFlag;
        }

        /// <summary>
        /// Everything BackupDocumentFormatting removed from one document: five print and display
        /// flags and three lists of color records. Each record keeps a duplicated Range plus
        /// positional data for use when that Range cannot be used.
        /// </summary>
        public class FormatBackup
        {
            public bool PrintRevisions { get; set; }
            public bool PrintComments { get; set; }
            public bool ShowRevisions { get; set; }
            public bool ShowComments { get; set; }
            public bool ShowRevisionsAndComments { get; set; }

            public List<CharacterBackup> CharacterBackups = new List<CharacterBackup>();
            public List<ShadingBackup> ShadingBackups = new List<ShadingBackup>();
            public List<CellShadingBackup> CellShadingBackups = new List<CellShadingBackup>();

            /// <summary>
            /// FontColor is the raw int read from Word. Start and End are the values
            /// ShiftTrackedRanges adjusts.
            /// </summary>
            public class CharacterBackup
            {
                public Microsoft.Office.Interop.Word.Range Range { get; set; }
                public int Start { get; set; }
                public int End { get; set; }
                public int FontColor { get; set; }
                public WdColorIndex HighlightIndex { get; set; }
                public WdColor ShadingColor { get; set; }
            }

            /// <summary>
            /// ParagraphIndex is 1-based, counted in document order at the time of the backup.
            /// </summary>
            public class ShadingBackup
            {
                public Microsoft.Office.Interop.Word.Range Range { get; set; }
                public int ParagraphIndex { get; set; }
                public int Start { get; set; }
                public int End { get; set; }
                public WdColor Shading { get; set; }
            }

            /// <summary>
            /// TableIndex is 1-based in doc.Tables order. Row and Column are positions within each
            /// row's own cell list.
            /// </summary>
            public class CellShadingBackup
            {
                public Microsoft.Office.Interop.Word.Range Range { get; set; }
                public int TableIndex { get; set; }
                public int Row { get; set; }
                public int Column { get; set; }
                public int StartPosition { get; set; }
                public int EndPosition { get; set; }
                public WdColor Shading { get; set; }
            }
        }
    }
}
