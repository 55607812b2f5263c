/*
 * Checks the two short divider lines in a document's opening header: one under the paragraph the
 * code calls agency, in the left column, and one under the motto paragraph, in the right column.
 * It takes page geometry from the page setup, and column geometry from the first table when that
 * table has two or more columns. It then finds the agency and motto paragraphs and derives
 * expected divider widths from them, measured where possible and estimated from font size and
 * character count otherwise. Each floating divider shape near the top of the document is
 * classified as left or right and checked for row, width and position. Where no shape was found,
 * separator text paragraphs are checked instead, and any divider still missing is reported. Every
 * finding is appended to the caller's issues list as a RecordInfo, and TryGetParagraphMetrics is a
 * thin wrapper over TryGetParagraphBounds that drops the vertical values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Returns nothing and only appends to issues. tolerancePercent widens the width bands (5
        /// means ±5%), and it is also passed into several expected-value messages so the report can
        /// show it. Most Word calls sit in their own empty catch blocks, so a failing read leaves
        /// that value at its default and the check goes on with the next step.
        /// </summary>
        private static void ValidateFigureLayout(Document document, List<RecordInfo> issues, int tolerancePercent = 5)
        {
            // Any failure not caught by an inner block ends the whole check silently. Issues
            // appended before that point stay in the list.
            try
            {
                // The check runs only when this user setting is on; otherwise the method adds
                // nothing.
                if (!UserSettings.ShowRuler())
                    return;

                // relaxedLayout changes several later steps. rightDividerFound starts as true,
                // shapes classified as right dividers are skipped entirely, width-based right
                // classification is turned off, and no missing-divider or text-separator checks
                // run at all.
                bool relaxedLayout = UserSettings.IsCompactMode() || HasCoverSection(document);

                // headerTable is the first table in the document, if there is one. tableStart and
                // tableEnd keep -1 when there is no table or it cannot be read; they are used
                // later to decide whether a shape's anchor lies in the header area.
                Microsoft.Office.Interop.Word.Table headerTable = null;
                int tableStart = -1;
                int tableEnd = -1;
                if (document.Tables.Count >= 1)
                {
                    try
                    {
                        headerTable = ((Microsoft.Office.Interop.Word._Document)document).Tables[1];
                        tableStart = headerTable.Range.Start;
                        tableEnd = headerTable.Range.End;
                    }
                    catch { }
                }

                // Page geometry comes from the section that holds the header table, so a table in
                // a differently set-up first section is measured against its own page. Without a
                // table, the first section of the document is used.
                Microsoft.Office.Interop.Word.PageSetup pageSetup = headerTable != null ? headerTable.Range.Sections[1].PageSetup : document.Sections[1].PageSetup;
                // A page counts as landscape if Word reports landscape orientation or if its width
                // is larger than its height. The second test also covers pages that were sized
                // wide without the orientation flag being set.
                bool isLandscape = (pageSetup.Orientation == Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape) || (pageSetup.PageWidth > pageSetup.PageHeight);
                float leftMargin = pageSetup.LeftMargin;
                float textWidth = pageSetup.PageWidth - leftMargin - pageSetup.RightMargin;
                // A computed text width under 300 points is treated as unusable and replaced by a
                // fixed value for the orientation. For example, a portrait page with width 595 and
                // margins 85 and 57 gives 453, which is kept as computed.
                if (textWidth < 300f) textWidth = isLandscape ? 700.16f : 453.54f;

                // These are first estimates, used when no two-column table can be measured. In
                // landscape the left column is textWidth minus a fixed amount, and the split sits
                // just after it. In portrait the split is placed at 45% of the text width from the
                // left margin, independent of leftColumnWidth; for example, leftMargin 85 and
                // textWidth 453.54 give a split at 85 + 204.09 = 289.09.
                float leftColumnWidth = isLandscape ? textWidth - 388.34705f : 198.43f;
                float columnSplit = leftMargin + (isLandscape ? leftColumnWidth : textWidth * 0.45f);

                // Only the first five paragraphs (fewer if the document is shorter) are examined.
                // A match on any exempt prefix or marker ends the check with no issues. Prefixes
                // are compared ignoring case, while the Contains tests are case-sensitive ordinal
                // matches.
                for (int index = 1; index <= Math.Min(((Microsoft.Office.Interop.Word._Document)document).Paragraphs.Count, 5); index++)
                {
                    string openingText = CleanText(((Microsoft.Office.Interop.Word._Document)document).Paragraphs[index].Range.Text).Trim();
                    if (openingText.StartsWith(DocumentStrings.LocalizedStrings.ExemptPrefix1(), StringComparison.OrdinalIgnoreCase) || openingText.StartsWith(DocumentStrings.LocalizedStrings.ExemptPrefix2(), StringComparison.OrdinalIgnoreCase) ||
                        openingText.Contains(DocumentStrings.LocalizedStrings.ExemptMarker1()) || openingText.Contains(DocumentStrings.LocalizedStrings.ExemptMarker2()) || openingText.Contains(DocumentStrings.LocalizedStrings.ExemptMarker3()) || openingText.Contains(DocumentStrings.LocalizedStrings.ExemptMarker4()) || openingText.Contains(DocumentStrings.LocalizedStrings.ExemptMarker5()))
                    {
                        return;
                    }
                }

                // When the header table has two columns or more, the measured width of column 1
                // replaces both estimates. columnSplit then becomes the left margin plus that
                // width, for both orientations. If the read fails, the estimates from above stay.
                if (headerTable != null && headerTable.Columns.Count >= 2)
                {
                    try
                    {
                        leftColumnWidth = headerTable.Columns[1].Width;
                        columnSplit = leftMargin + leftColumnWidth;
                    }
                    catch { }
                }

                // Converts the percentage into a fraction, for example 5 → 0.05. This fraction is
                // used in every width band below.
                float tolerance = (float)tolerancePercent / 100.0f;

                // Defaults used when no motto paragraph is found: 13 points and no paragraph. The
                // default size feeds the estimated motto width further down.
                float mottoFontSize = 13.0f;
                Microsoft.Office.Interop.Word.Paragraph mottoParagraph = null;

                try
                {
                    // With a two-column table, only the paragraphs of cell (1,2) are searched. The
                    // first paragraph containing either motto marker is used, and the loop stops
                    // there.
                    if (headerTable != null && headerTable.Columns.Count >= 2)
                    {
                        Microsoft.Office.Interop.Word.Cell rightCell = headerTable.Cell(1, 2);
                        foreach (Microsoft.Office.Interop.Word.Paragraph rightParagraph in rightCell.Range.Paragraphs)
                        {
                            string rightText = CleanText(rightParagraph.Range.Text).Trim();
                            if (rightText.Contains(DocumentStrings.LocalizedStrings.MottoMarker1()) || rightText.Contains(DocumentStrings.LocalizedStrings.MottoMarker2()))
                            {
                                // GetFontSize is given 13 as its fallback value, so the default
                                // size survives when the size cannot be read.
                                mottoFontSize = GetFontSize(rightParagraph.Range, 13.0f);
                                mottoParagraph = rightParagraph;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a two-column table (no table, or a single-column one), the first
                        // 25 paragraphs of the document are searched instead, with the same
                        // first-match rule.
                        for (int searchLimit = Math.Min(((Microsoft.Office.Interop.Word._Document)document).Paragraphs.Count, 25), searchIndex = 1; searchIndex <= searchLimit; searchIndex++)
                        {
                            string searchText = CleanText(((Microsoft.Office.Interop.Word._Document)document).Paragraphs[searchIndex].Range.Text).Trim();
                            if (searchText.Contains(DocumentStrings.LocalizedStrings.MottoMarker1()) || searchText.Contains(DocumentStrings.LocalizedStrings.MottoMarker2()))
                            {
                                mottoFontSize = GetFontSize(((Microsoft.Office.Interop.Word._Document)document).Paragraphs[searchIndex].Range, 13.0f);
                                mottoParagraph = ((Microsoft.Office.Interop.Word._Document)document).Paragraphs[searchIndex];
                                break;
                            }
                        }
                    }
                }
                catch { }

                // Defaults for the agency line: 12 points and 27 characters. They only matter when
                // the paragraph's bounds cannot be measured, because then the width is estimated
                // from them.
                float agencyFontSize = 12.0f;
                int agencyLength = 27;
                Microsoft.Office.Interop.Word.Paragraph agencyParagraph = null;
                try
                {
                    if (headerTable != null && headerTable.Columns.Count >= 2)
                    {
                        // The agency search runs only with a two-column table; in every other case
                        // agencyParagraph stays null.
                        Microsoft.Office.Interop.Word.Cell leftCell = headerTable.Cell(1, 1);
                        List<Microsoft.Office.Interop.Word.Paragraph> agencyLines = new List<Microsoft.Office.Interop.Word.Paragraph>();
                        foreach (Microsoft.Office.Interop.Word.Paragraph leftParagraph in leftCell.Range.Paragraphs)
                        {
                            string lineText = CleanText(leftParagraph.Range.Text).Trim();
                            // Lines that are empty, shorter than three characters, or separator
                            // text are skipped and do not end the scan.
                            if (!string.IsNullOrEmpty(lineText) && lineText.Length >= 3 && !IsSeparatorText(lineText))
                            {
                                // The first line that starts with a stop prefix, or contains the
                                // stop marker in upper case, ends the scan. That line is not
                                // collected.
                                if (lineText.StartsWith(DocumentStrings.LocalizedStrings.StopPrefix1(), StringComparison.OrdinalIgnoreCase) || lineText.StartsWith(DocumentStrings.LocalizedStrings.StopPrefix2(), StringComparison.OrdinalIgnoreCase) || lineText.ToLower().StartsWith(DocumentStrings.LocalizedStrings.StopLowerPrefix()) || lineText.ToUpper().Contains(DocumentStrings.LocalizedStrings.StopUpperMarker()))
                                {
                                    break;
                                }
                                agencyLines.Add(leftParagraph);
                            }
                        }
                        if (agencyLines.Count > 0)
                        {
                            // The last line collected before the stop, or before the end of the
                            // cell, becomes the agency paragraph. For example, with three name
                            // lines followed by a stop line, the third name line is used.
                            agencyParagraph = agencyLines[agencyLines.Count - 1];
                            agencyFontSize = GetFontSize(agencyParagraph.Range, 12.0f);
                            // The character count used for estimating excludes the two strip texts
                            // and surrounding whitespace. A result of zero keeps the default of
                            // 27.
                            string agencyText = CleanText(agencyParagraph.Range.Text).Replace(DocumentStrings.LocalizedStrings.StripText1(), DocumentStrings.LocalizedStrings.EmptyText()).Replace(DocumentStrings.LocalizedStrings.StripText2(), DocumentStrings.LocalizedStrings.EmptyText()).Trim();
                            if (agencyText.Length > 0)
                                agencyLength = agencyText.Length;
                        }
                    }
                }
                catch { }

                float agencyLeft = 0f, agencyRight = 0f, agencyWidth = 0f, agencyTop = 0f, agencyBottom = 0f;
                // When the bounds cannot be obtained, hasAgencyBounds is false and agencyTextWidth
                // falls back to an estimate based on the character count.
                bool hasAgencyBounds = TryGetParagraphBounds(agencyParagraph, out agencyLeft, out agencyRight, out agencyWidth, out agencyTop, out agencyBottom);

                // The estimate multiplies the character count by a per-character width picked by
                // font size. For example, 27 characters at 12 points give 27 × 6.4 = 172.8, and at
                // 13 points 27 × 7.0 = 189.
                float agencyTextWidth = hasAgencyBounds ? agencyWidth : ((float)agencyLength * (agencyFontSize >= 12.5f ? 7.0f : 6.4f));

                float mottoLeft = 0f, mottoRight = 0f, mottoWidth = 0f;
                bool hasMottoMetrics = TryGetParagraphMetrics(mottoParagraph, out mottoLeft, out mottoRight, out mottoWidth);

                // A measured motto width is used as it is. Otherwise the width is estimated from
                // the font size.
                float mottoLineWidth = hasMottoMetrics ? mottoWidth : 158.5f;
                if (!hasMottoMetrics)
                {
                    // Sizes within 0.3 points of 14 or 13 map to fixed widths. Any other size is
                    // scaled by a factor and rounded to one decimal; for example, 12 points gives
                    // 12 × 12.192307 = 146.31, which rounds to 146.3. The same factor at 13 points
                    // also gives 158.5, matching the fixed value.
                    if (Math.Abs(mottoFontSize - 14.0f) < 0.3f)
                        mottoLineWidth = 170.5f;
                    else if (Math.Abs(mottoFontSize - 13.0f) < 0.3f)
                        mottoLineWidth = 158.5f;
                    else
                        mottoLineWidth = (float)Math.Round(mottoFontSize * 12.192307f, 1);
                }

                // These flags record whether each divider was seen in any form: inline shape,
                // border, underline, floating shape or separator text. They decide the
                // missing-divider reports at the end.
                bool leftDividerFound = false;
                bool rightDividerFound = relaxedLayout;

                if (headerTable != null && headerTable.Columns.Count >= 2)
                {
                    try
                    {
                        // Any inline shape in cell (1,1) or (1,2) counts as that side's divider,
                        // whatever kind of shape it is. No width or position check is made for
                        // inline shapes.
                        Microsoft.Office.Interop.Word.Cell leftHeaderCell = headerTable.Cell(1, 1);
                        if (leftHeaderCell.Range.InlineShapes.Count > 0)
                            leftDividerFound = true;

                        Microsoft.Office.Interop.Word.Cell rightHeaderCell = headerTable.Cell(1, 2);
                        if (rightHeaderCell.Range.InlineShapes.Count > 0)
                            rightDividerFound = true;

                        if (agencyParagraph != null)
                        {
                            try
                            {
                                // A bottom border or any underline on the agency paragraph also
                                // counts as the left divider. Like the inline shapes, these only
                                // set the flag and are never measured.
                                if (agencyParagraph.Range.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderBottom].LineStyle != Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleNone)
                                    leftDividerFound = true;
                                if (agencyParagraph.Range.Font.Underline != Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineNone)
                                    leftDividerFound = true;
                            }
                            catch { }
                        }
                        if (mottoParagraph != null)
                        {
                            try
                            {
                                // The same border and underline rule applies to the motto
                                // paragraph and the right divider.
                                if (mottoParagraph.Range.Borders[Microsoft.Office.Interop.Word.WdBorderType.wdBorderBottom].LineStyle != Microsoft.Office.Interop.Word.WdLineStyle.wdLineStyleNone)
                                    rightDividerFound = true;
                                if (mottoParagraph.Range.Font.Underline != Microsoft.Office.Interop.Word.WdUnderline.wdUnderlineNone)
                                    rightDividerFound = true;
                            }
                            catch { }
                        }
                    }
                    catch { }
                }

                // Only floating shapes are examined from here on, and only those that
                // IsDividerShape accepts.
                if (((Microsoft.Office.Interop.Word._Document)document).Shapes != null && ((Microsoft.Office.Interop.Word._Document)document).Shapes.Count > 0)
                {
                    foreach (Microsoft.Office.Interop.Word.Shape shape in ((Microsoft.Office.Interop.Word._Document)document).Shapes)
                    {
                        if (IsDividerShape(shape))
                        {
                            // The anchor and the top position are read separately, so a shape
                            // whose anchor cannot be read can still be placed by its top. An
                            // unreadable anchor gives anchorStart -1.
                            Microsoft.Office.Interop.Word.Range anchor = null;
                            try { anchor = shape.Anchor; } catch { }

                            float shapeTop = 0f;
                            try { shapeTop = shape.Top; } catch { }

                            int anchorStart = anchor != null ? anchor.Start : -1;
                            bool inHeader = false;

                            // With a header table, a shape counts as part of the header when its
                            // anchor falls inside or before the table, or, if it has no anchor,
                            // when its top is at most 150 points. For example, a shape anchored at
                            // position 2000 after a table ending at 800 is ignored.
                            if (headerTable != null)
                            {
                                if (anchorStart >= tableStart && anchorStart <= tableEnd)
                                    inHeader = true;
                                else if (anchorStart >= 0 && anchorStart < tableStart)
                                    inHeader = true;
                                else if (anchorStart < 0 && shapeTop <= 150f)
                                    inHeader = true;
                            }
                            else if (anchorStart <= 1500 || shapeTop <= 300f)
                                inHeader = true;

                            if (inHeader)
                            {
                                // anchorCell is the first table cell containing the anchor, if
                                // any. Its column and row indexes drive the classification and the
                                // row checks below.
                                Microsoft.Office.Interop.Word.Cell anchorCell = null;
                                if (anchor != null)
                                {
                                    try
                                    {
                                        if (anchor.Cells.Count > 0)
                                            anchorCell = anchor.Cells[1];
                                    }
                                    catch { }
                                }

                                bool isRightDivider = false;
                                bool isLeftDivider = false;

                                if (headerTable != null && anchor != null)
                                {
                                    try
                                    {
                                        // Anchor position test: a position inside cell (1,1) makes
                                        // the shape the left divider. That range excludes its end,
                                        // while the right-cell test below includes its end. The
                                        // right cell is only tested when the left test did not
                                        // match.
                                        Microsoft.Office.Interop.Word.Cell firstCell = headerTable.Cell(1, 1);
                                        if (anchorStart >= firstCell.Range.Start && anchorStart < firstCell.Range.End)
                                            isLeftDivider = true;
                                    }
                                    catch { }
                                    if (!isLeftDivider && headerTable.Columns.Count >= 2)
                                    {
                                        try
                                        {
                                            Microsoft.Office.Interop.Word.Cell secondCell = headerTable.Cell(1, 2);
                                            if (anchorStart >= secondCell.Range.Start && anchorStart <= secondCell.Range.End)
                                                isRightDivider = true;
                                        }
                                        catch { }
                                    }
                                }

                                // When the anchor lies in a cell, the cell's column index
                                // overrides the range test: column 1 means left, and column 2 or
                                // higher means right.
                                if (anchorCell != null)
                                {
                                    if (anchorCell.ColumnIndex == 1)
                                    {
                                        isLeftDivider = true;
                                        isRightDivider = false;
                                    }
                                    else if (anchorCell.ColumnIndex >= 2)
                                    {
                                        isLeftDivider = false;
                                        isRightDivider = true;
                                    }
                                }

                                // Fall back to the text of the anchoring paragraph
                                if (!isLeftDivider && !isRightDivider && anchor != null)
                                {
                                    // anchorText stays empty if the paragraph text cannot be read.
                                    // An empty text matches neither test below, so classification
                                    // then passes to the geometric test.
                                    string anchorText = DocumentStrings.LocalizedStrings.EmptyText();
                                    try { anchorText = CleanText(anchor.Paragraphs[1].Range.Text).Trim(); } catch { }
                                    // Motto markers (three are checked here) mark a right divider
                                    // only outside relaxed mode. In relaxed mode, text with a
                                    // motto marker falls through to the agency test instead.
                                    // Agency markers 1–5, or either stop prefix, mark a left
                                    // divider.
                                    if (!relaxedLayout && (anchorText.Contains(DocumentStrings.LocalizedStrings.MottoMarker1()) || anchorText.Contains(DocumentStrings.LocalizedStrings.MottoMarker2()) || anchorText.Contains(DocumentStrings.LocalizedStrings.MottoMarker3())))
                                    {
                                        isRightDivider = true;
                                    }
                                    else if (anchorText.Length > 0)
                                    {
                                        if (anchorText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker1()) || anchorText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker2()) || anchorText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker3()) || anchorText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker4()) || anchorText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker5()) || anchorText.Contains(DocumentStrings.LocalizedStrings.StopPrefix1()) || anchorText.Contains(DocumentStrings.LocalizedStrings.StopPrefix2()))
                                            isLeftDivider = true;
                                    }
                                }

                                // Last resort: classify by geometry. A shape at least 105 points
                                // wide is taken as a right divider, except in relaxed mode, where
                                // it stays unclassified and is then ignored.
                                if (!isLeftDivider && !isRightDivider)
                                {
                                    float shapeWidth = 0f;
                                    try { shapeWidth = shape.Width; } catch { }

                                    if (shapeWidth >= 105f)
                                    {
                                        if (!relaxedLayout)
                                            isRightDivider = true;
                                    }
                                    else
                                    {
                                        // Narrower shapes have their left edge converted to a page
                                        // position before comparing with columnSplit. A
                                        // margin-relative position adds the left margin. A
                                        // column-relative position adds the margin, plus
                                        // leftColumnWidth when the anchor is in column 2 or
                                        // higher. Any other reference is used as read.
                                        float shapeLeft = shape.Left;
                                        if (shape.RelativeHorizontalPosition == Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionMargin)
                                        {
                                            shapeLeft = leftMargin + shape.Left;
                                        }
                                        else if (shape.RelativeHorizontalPosition == Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn)
                                        {
                                            if (anchorCell != null && anchorCell.ColumnIndex >= 2)
                                                shapeLeft = leftMargin + leftColumnWidth + shape.Left;
                                            else
                                                shapeLeft = leftMargin + shape.Left;
                                        }
                                        float shapeCenter = shapeLeft + (shapeWidth / 2f);

                                        // For example, a margin-relative shape with Left 40 and
                                        // width 60 and a left margin of 85 has its center at 155.
                                        // That is below a split of 289.09, so it is a left
                                        // divider. A shape 95 points wide stays unclassified
                                        // whatever its position.
                                        if (shapeCenter < columnSplit && shapeWidth <= 90f)
                                            isLeftDivider = true;
                                    }
                                }

                                // In relaxed mode, right-classified shapes are skipped entirely.
                                // Unclassified shapes pass this gate but reach no branch below, so
                                // they produce no issue.
                                if (!relaxedLayout || !isRightDivider)
                                {
                                    if (isLeftDivider)
                                    {
                                        leftDividerFound = true;
                                        // A left divider anchored in row 2 or below of column 1 is
                                        // reported with its row number and no document range (-1,
                                        // -1). continue then skips the width and centering checks
                                        // for that shape.
                                        if (anchorCell != null && anchorCell.ColumnIndex == 1 && anchorCell.RowIndex >= 2)
                                        {
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.LeftDividerRowCode(), DocumentStrings.LocalizedStrings.LeftDividerRowTitle(), DocumentStrings.LocalizedStrings.LeftDividerRowExpected(), string.Format(DocumentStrings.LocalizedStrings.LeftDividerRowActualFormat(), anchorCell.RowIndex), DocumentStrings.LocalizedStrings.EmptyText(), -1, -1));
                                            continue;
                                        }
                                    }
                                    else if (isRightDivider)
                                    {
                                        if (!relaxedLayout)
                                        {
                                            rightDividerFound = true;
                                            // Same row rule for the right divider: anchored in
                                            // column 2 or higher and row 2 or below means it is
                                            // reported and not measured further.
                                            if (anchorCell != null && anchorCell.ColumnIndex >= 2 && anchorCell.RowIndex >= 2)
                                            {
                                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.RightDividerRowCode(), DocumentStrings.LocalizedStrings.RightDividerRowTitle(), DocumentStrings.LocalizedStrings.RightDividerRowExpected(), string.Format(DocumentStrings.LocalizedStrings.RightDividerRowActualFormat(), anchorCell.RowIndex), DocumentStrings.LocalizedStrings.EmptyText(), -1, -1));
                                                continue;
                                            }
                                        }
                                    }

                                    if (isLeftDivider)
                                    {
                                        leftDividerFound = true;
                                        // Width band for a left divider shape: 30%–52% of the
                                        // agency width, with the minimum raised to at least 18 and
                                        // the maximum capped at 85. If that leaves the minimum
                                        // above 85% of the maximum, the minimum drops to 65% of
                                        // it. The tolerance is applied after these clamps. For
                                        // example, 172.8 gives 51.84–85, and with 5% that becomes
                                        // 49.25–89.25. A width of 40 gives 18–20.8, then
                                        // 13.52–20.8, and finally 12.84–21.84.
                                        var minWidth = agencyTextWidth * 0.30f;
                                        var maxWidth = agencyTextWidth * 0.52f;
                                        if (minWidth < 18.0f) minWidth = 18.0f;
                                        if (maxWidth > 85.0f) maxWidth = 85.0f;
                                        if (minWidth > maxWidth * 0.85f) minWidth = maxWidth * 0.65f;

                                        minWidth *= 1.0f - tolerance;
                                        maxWidth *= 1.0f + tolerance;

                                        // The expected text shows 33% and 50% of the agency width.
                                        // These are not the band actually tested above.
                                        string expectedWidth = string.Format(DocumentStrings.LocalizedStrings.LeftDividerWidthExpectedFormat(), agencyTextWidth * 0.33f, agencyTextWidth * 0.50f, tolerancePercent);
                                        string agencyDisplay = agencyParagraph != null ? CleanText(agencyParagraph.Range.Text).Trim() : DocumentStrings.LocalizedStrings.AgencyFallbackText();

                                        // The issue points at the anchor range, else at the agency
                                        // paragraph, else at no range (-1). The same rule applies
                                        // to rangeEnd.
                                        int rangeStart = anchor != null ? anchor.Start : (agencyParagraph != null ? agencyParagraph.Range.Start : -1);
                                        int rangeEnd = anchor != null ? anchor.End : (agencyParagraph != null ? agencyParagraph.Range.End : -1);

                                        // A shape wider than the maximum is labelled too long; any
                                        // other out-of-band shape is labelled too short.
                                        if (shape.Width < minWidth || shape.Width > maxWidth)
                                        {
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), agencyDisplay, DocumentStrings.LocalizedStrings.LeftDividerCode(), DocumentStrings.LocalizedStrings.LeftDividerWidthTitle(), expectedWidth, string.Format(DocumentStrings.LocalizedStrings.LeftDividerWidthActualFormat(), shape.Width, (shape.Width > maxWidth ? DocumentStrings.LocalizedStrings.TooLongText() : DocumentStrings.LocalizedStrings.TooShortText())), DocumentStrings.LocalizedStrings.LeftDividerHint(), rangeStart, rangeEnd));
                                        }

                                        try
                                        {
                                            // The expected center is half the usable cell width:
                                            // the anchor cell's width minus its paddings, or its
                                            // full width if the paddings cannot be read. Without a
                                            // cell, leftColumnWidth is used, and a zero or
                                            // negative width falls back to 184.25.
                                            float cellWidth = leftColumnWidth;
                                            if (anchorCell != null)
                                            {
                                                try { cellWidth = anchorCell.Width - anchorCell.LeftPadding - anchorCell.RightPadding; } catch { cellWidth = anchorCell.Width; }
                                            }
                                            if (cellWidth <= 0f) cellWidth = 184.25f;
                                            float expectedCenter = cellWidth / 2f;

                                            // When the agency paragraph is not centered and its
                                            // bounds are known, the divider should sit under the
                                            // text itself. The expected center becomes the
                                            // paragraph's midpoint, for example left 10 and width
                                            // 150 give 85. This is used only when the width is
                                            // positive and the left edge lies inside the cell
                                            // width.
                                            if (agencyParagraph != null && ((Microsoft.Office.Interop.Word._ParagraphFormat)agencyParagraph.Range.ParagraphFormat).Alignment != Microsoft.Office.Interop.Word.WdParagraphAlignment.wdAlignParagraphCenter)
                                            {
                                                if (hasAgencyBounds)
                                                {
                                                    if (agencyWidth > 0f && agencyLeft < cellWidth)
                                                        expectedCenter = agencyLeft + (agencyWidth / 2f);
                                                }
                                            }

                                            // Because shape.Left may be relative to the page, the
                                            // margin or the cell, the midpoint is compared three
                                            // ways: raw, minus the left margin, and minus the
                                            // cell's page position. The smallest offset is kept,
                                            // so a correct shape passes whichever frame it uses.
                                            float shapeMiddle = shape.Left + (shape.Width / 2f);
                                            float offsetRaw = Math.Abs(shapeMiddle - expectedCenter);
                                            float offsetFromMargin = Math.Abs(shapeMiddle - leftMargin - expectedCenter);

                                            float cellLeft = leftMargin;
                                            try
                                            {
                                                if (anchorCell != null)
                                                {
                                                    // The cell's page position is used only when it is
                                                    // between 0 and 300. Otherwise cellLeft stays at the
                                                    // left margin, and the third comparison then repeats
                                                    // the second.
                                                    float cellPosition = Convert.ToSingle(anchorCell.Range.get_Information(Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToPage));
                                                    if (cellPosition > 0.0f && cellPosition < 300f)
                                                        cellLeft = cellPosition;
                                                }
                                            }
                                            catch { }

                                            float offsetFromCell = Math.Abs(shapeMiddle - cellLeft - expectedCenter);

                                            // Worked example: a shape with Left 130 and width 60
                                            // has its midpoint at 160. With leftMargin 85,
                                            // cellLeft 79.6 and an expected center of 92, the
                                            // offsets are 68, 17 and 11.6. The best offset, 11.6,
                                            // is over 2, so an issue reports an actual center of
                                            // 80.4.
                                            float bestOffset = Math.Min(offsetRaw, Math.Min(offsetFromMargin, offsetFromCell));
                                            float centerTolerance = 2f;

                                            if (bestOffset > centerTolerance)
                                            {
                                                float actualCenter = expectedCenter;
                                                // The reported actual center uses the frame that
                                                // produced the best offset. Exact float equality
                                                // works here because bestOffset is one of the three
                                                // values, returned by Math.Min.
                                                if (bestOffset == offsetRaw) actualCenter = shapeMiddle;
                                                else if (bestOffset == offsetFromMargin) actualCenter = shapeMiddle - leftMargin;
                                                else actualCenter = shapeMiddle - cellLeft;

                                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), agencyDisplay, DocumentStrings.LocalizedStrings.LeftDividerCenterCode(), DocumentStrings.LocalizedStrings.LeftDividerCenterTitle(), string.Format(DocumentStrings.LocalizedStrings.LeftDividerCenterExpectedFormat(), expectedCenter), string.Format(DocumentStrings.LocalizedStrings.LeftDividerCenterActualFormat(), actualCenter, bestOffset), DocumentStrings.LocalizedStrings.LeftDividerHint(), rangeStart, rangeEnd));
                                            }
                                        }
                                        catch { }
                                    }
                                    else if (isRightDivider && !relaxedLayout)
                                    {
                                        rightDividerFound = true;
                                        // Width tolerance for a right divider shape: with a
                                        // measured motto width it is 35% of the percentage band
                                        // but never less than 2.5, and with an estimate it is the
                                        // full band. For example, 158.5 at 5% gives ±2.77
                                        // (155.73–161.27) when measured, and ±7.93 (150.58–166.43)
                                        // when estimated.
                                        var widthTolerance = hasMottoMetrics ? Math.Max(2.5f, mottoLineWidth * tolerance * 0.35f) : mottoLineWidth * tolerance;
                                        var minMottoWidth = mottoLineWidth - widthTolerance;
                                        var maxMottoWidth = mottoLineWidth + widthTolerance;
                                        string expectedText = hasMottoMetrics ? string.Format(DocumentStrings.LocalizedStrings.RightDividerMeasuredExpectedFormat(), mottoLineWidth) : string.Format(DocumentStrings.LocalizedStrings.RightDividerEstimatedExpectedFormat(), mottoFontSize, mottoLineWidth, tolerancePercent);
                                        string mottoDisplay = mottoParagraph != null ? CleanText(mottoParagraph.Range.Text).Trim() : DocumentStrings.LocalizedStrings.MottoFallbackText();

                                        // Same range rule as for the left divider, but falling
                                        // back to the motto paragraph.
                                        int mottoStart = anchor != null ? anchor.Start : (mottoParagraph != null ? mottoParagraph.Range.Start : -1);
                                        int mottoEnd = anchor != null ? anchor.End : (mottoParagraph != null ? mottoParagraph.Range.End : -1);

                                        if (shape.Width < minMottoWidth || shape.Width > maxMottoWidth)
                                        {
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), mottoDisplay, DocumentStrings.LocalizedStrings.RightDividerCode(), DocumentStrings.LocalizedStrings.RightDividerWidthTitle(), expectedText, string.Format(DocumentStrings.LocalizedStrings.RightDividerWidthActualFormat(), shape.Width, (shape.Width > maxMottoWidth ? DocumentStrings.LocalizedStrings.RightTooLongText() : DocumentStrings.LocalizedStrings.RightTooShortText())), DocumentStrings.LocalizedStrings.RightDividerHint(), mottoStart, mottoEnd));
                                        }

                                        try
                                        {
                                            // The expected edges are relative to the right column.
                                            // They come from the measured motto paragraph when
                                            // available; otherwise the anchor cell is searched for
                                            // a motto paragraph.
                                            float expectedLeft = hasMottoMetrics ? mottoLeft : 0f;
                                            float expectedRight = hasMottoMetrics ? mottoRight : 0f;
                                            bool hasExpected = hasMottoMetrics;

                                            if (!hasExpected && anchorCell != null)
                                            {
                                                foreach (Microsoft.Office.Interop.Word.Paragraph cellParagraph in anchorCell.Range.Paragraphs)
                                                {
                                                    string cellText = CleanText(cellParagraph.Range.Text).Trim();
                                                    if (cellText.Contains(DocumentStrings.LocalizedStrings.MottoMarker1()) || cellText.Contains(DocumentStrings.LocalizedStrings.MottoMarker2()))
                                                    {
                                                        try
                                                        {
                                                            float paragraphLeft = 0f, paragraphRight = 0f, paragraphWidth = 0f;
                                                            // Inside the cell, measured metrics of the motto
                                                            // paragraph are tried first. If they are missing,
                                                            // the position of its first character from the text
                                                            // boundary is used, accepted only if it lies between
                                                            // 0 and the cell width, and the right edge is then
                                                            // that position plus the motto width.
                                                            if (TryGetParagraphMetrics(cellParagraph, out paragraphLeft, out paragraphRight, out paragraphWidth))
                                                            {
                                                                expectedLeft = paragraphLeft;
                                                                expectedRight = paragraphRight;
                                                                hasExpected = true;
                                                            }
                                                            else if (cellParagraph.Range.Characters.Count > 0)
                                                            {
                                                                Microsoft.Office.Interop.Word.Range firstCharacter = cellParagraph.Range.Characters[1];
                                                                float characterLeft = Convert.ToSingle(firstCharacter.get_Information(Microsoft.Office.Interop.Word.WdInformation.wdHorizontalPositionRelativeToTextBoundary));
                                                                if (characterLeft > 0f && characterLeft < anchorCell.Width)
                                                                {
                                                                    expectedLeft = characterLeft;
                                                                    expectedRight = expectedLeft + mottoLineWidth;
                                                                    hasExpected = true;
                                                                }
                                                            }
                                                            // The search stops at the first motto paragraph in
                                                            // the cell, whether or not it gave usable edges, and
                                                            // also when reading it throws.
                                                            break;
                                                        }
                                                        catch { break; }
                                                    }
                                                }
                                            }

                                            if (!hasExpected)
                                            {
                                                // If no edges were found, the line is expected to be
                                                // centered within the available width: 255 by
                                                // default, else the anchor cell's inner width, else
                                                // the width of table column 2. For example, 255 and
                                                // 158.5 give expected edges at 48.25 and 206.75.
                                                float availableWidth = 255f;
                                                if (anchorCell != null)
                                                {
                                                    try { availableWidth = anchorCell.Width - anchorCell.LeftPadding - anchorCell.RightPadding; } catch { availableWidth = anchorCell.Width; }
                                                }
                                                else if (headerTable != null && headerTable.Columns.Count >= 2)
                                                {
                                                    try { availableWidth = headerTable.Columns[2].Width; } catch { }
                                                }
                                                expectedLeft = (availableWidth - mottoLineWidth) / 2f;
                                                expectedRight = expectedLeft + mottoLineWidth;
                                            }

                                            float lineLeft = shape.Left;
                                            float lineRight = shape.Left + shape.Width;

                                            try
                                            {
                                                // The shape's edges are converted into the right
                                                // column's frame. A page-relative position subtracts
                                                // the margin and the left column width, for example
                                                // Left 340 with 85 and 198.43 gives 56.57.
                                                if (shape.RelativeHorizontalPosition == Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage)
                                                {
                                                    lineLeft = shape.Left - (leftMargin + leftColumnWidth);
                                                    lineRight = lineLeft + shape.Width;
                                                }
                                                else if (shape.RelativeHorizontalPosition == Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionMargin)
                                                {
                                                    // A margin-relative position subtracts the left
                                                    // column width only when Left is within 5 points of
                                                    // that width or beyond it. Smaller values are taken
                                                    // as already relative to the column.
                                                    if (lineLeft >= leftColumnWidth - 5.0f)
                                                    {
                                                        lineLeft = shape.Left - leftColumnWidth;
                                                        lineRight = lineLeft + shape.Width;
                                                    }
                                                }
                                                else if (lineLeft >= columnSplit && shape.RelativeHorizontalPosition != Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn)
                                                {
                                                    lineLeft -= columnSplit;
                                                    lineRight -= columnSplit;
                                                }
                                                else if (anchorCell != null && anchorCell.ColumnIndex >= 2 && lineLeft >= leftMargin && shape.RelativeHorizontalPosition != Microsoft.Office.Interop.Word.WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn)
                                                {
                                                    lineLeft -= (leftMargin + leftColumnWidth);
                                                    lineRight -= (leftMargin + leftColumnWidth);
                                                }
                                            }
                                            catch { }

                                            // The left edge is always checked. The right edge only
                                            // counts toward the decision when the motto width was
                                            // measured, and the edge tolerance is 2 points with a
                                            // measurement or 4 points with an estimate.
                                            float leftOffset = Math.Abs(lineLeft - expectedLeft);
                                            float rightOffset = Math.Abs(lineRight - expectedRight);
                                            float edgeTolerance = hasMottoMetrics ? 2f : 4f;

                                            if (leftOffset > edgeTolerance || (hasMottoMetrics && rightOffset > edgeTolerance))
                                            {
                                                string detail = DocumentStrings.LocalizedStrings.EmptyText();
                                                // Detail wording: rightOffset is compared even for
                                                // estimated widths, so the both-edges message can
                                                // appear when the issue was triggered by the left
                                                // edge alone.
                                                if (leftOffset > edgeTolerance && rightOffset > edgeTolerance)
                                                    detail = string.Format(DocumentStrings.LocalizedStrings.RightDividerBothEdgesFormat(), leftOffset, rightOffset);
                                                else if (leftOffset > edgeTolerance)
                                                    detail = string.Format(DocumentStrings.LocalizedStrings.RightDividerLeftEdgeFormat(), leftOffset, lineLeft, expectedLeft);
                                                else
                                                    detail = string.Format(DocumentStrings.LocalizedStrings.RightDividerRightEdgeFormat(), rightOffset, lineRight, expectedRight);

                                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), mottoDisplay, DocumentStrings.LocalizedStrings.RightDividerPositionCode(), DocumentStrings.LocalizedStrings.RightDividerPositionTitle(), string.Format(DocumentStrings.LocalizedStrings.RightDividerPositionExpectedFormat(), expectedLeft), detail, DocumentStrings.LocalizedStrings.RightDividerHint(), mottoStart, mottoEnd));
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }

                // The text-separator checks run only outside relaxed mode, and only with a header
                // table of at least two columns or with no table at all. A single-column table
                // gets neither branch, so it gets no missing-divider reports.
                if (!relaxedLayout && headerTable != null && headerTable.Columns.Count >= 2)
                {
                    if (!leftDividerFound)
                    {
                        Microsoft.Office.Interop.Word.Paragraph leftSeparator = null;
                        try
                        {
                            // Only the first separator paragraph in cell (1,1) is considered.
                            foreach (Microsoft.Office.Interop.Word.Paragraph leftCandidate in headerTable.Cell(1, 1).Range.Paragraphs)
                            {
                                if (IsSeparatorParagraph(leftCandidate))
                                {
                                    leftSeparator = leftCandidate;
                                    break;
                                }
                            }
                        }
                        catch { }

                        if (leftSeparator != null)
                        {
                            leftDividerFound = true;
                            string leftSeparatorText = CleanText(leftSeparator.Range.Text).Trim();
                            float leftSeparatorWidth = EstimateParagraphWidth(leftSeparator);
                            // Here the tolerance is applied before the 18 and 85 clamps, so those
                            // limits hold exactly, unlike the shape check where they are widened
                            // afterwards. For example, 172.8 gives 49.25 to 94.35, which is capped
                            // to 85.
                            float leftMinWidth = (agencyTextWidth * 0.30f) * (1.0f - tolerance);
                            float leftMaxWidth = (agencyTextWidth * 0.52f) * (1.0f + tolerance);
                            if (leftMinWidth < 18.0f) leftMinWidth = 18.0f;
                            if (leftMaxWidth > 85.0f) leftMaxWidth = 85.0f;
                            if (leftMinWidth > leftMaxWidth * 0.85f) leftMinWidth = leftMaxWidth * 0.65f;

                            string leftExpected = string.Format(DocumentStrings.LocalizedStrings.LeftTextDividerExpectedFormat(), agencyTextWidth * 0.33f, agencyTextWidth * 0.50f);
                            // A record is added in every case, including a width within the band,
                            // where the ok title and wording are used.
                            if (leftSeparatorWidth > leftMaxWidth)
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), leftSeparatorText, DocumentStrings.LocalizedStrings.LeftDividerCode(), DocumentStrings.LocalizedStrings.LeftTextDividerLongTitle(), leftExpected, string.Format(DocumentStrings.LocalizedStrings.LeftTextDividerLongFormat(), leftSeparatorText, leftSeparatorWidth), DocumentStrings.LocalizedStrings.LeftTextDividerHint(), leftSeparator.Range.Start, leftSeparator.Range.End));
                            else if (leftSeparatorWidth < leftMinWidth)
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), leftSeparatorText, DocumentStrings.LocalizedStrings.LeftDividerCode(), DocumentStrings.LocalizedStrings.LeftTextDividerShortTitle(), leftExpected, string.Format(DocumentStrings.LocalizedStrings.LeftTextDividerShortFormat(), leftSeparatorText, leftSeparatorWidth), DocumentStrings.LocalizedStrings.LeftTextDividerHint(), leftSeparator.Range.Start, leftSeparator.Range.End));
                            else
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), leftSeparatorText, DocumentStrings.LocalizedStrings.LeftDividerCode(), DocumentStrings.LocalizedStrings.LeftTextDividerOkTitle(), leftExpected, string.Format(DocumentStrings.LocalizedStrings.TextDividerOkFormat(), leftSeparatorText), DocumentStrings.LocalizedStrings.LeftTextDividerHint(), leftSeparator.Range.Start, leftSeparator.Range.End));
                        }
                        else
                        {
                            // No divider of any kind on the left: the report points at the agency
                            // paragraph, or at the whole of cell (1,1) if no agency paragraph was
                            // found.
                            Microsoft.Office.Interop.Word.Range leftTarget = agencyParagraph != null ? agencyParagraph.Range : headerTable.Cell(1, 1).Range;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.MissingLeftDividerCode(), DocumentStrings.LocalizedStrings.MissingLeftDividerTitle(), DocumentStrings.LocalizedStrings.MissingLeftDividerExpected(), DocumentStrings.LocalizedStrings.MissingLeftDividerActual(), DocumentStrings.LocalizedStrings.LeftTextDividerHint(), leftTarget.Start, leftTarget.End));
                        }
                    }

                    if (!rightDividerFound)
                    {
                        Microsoft.Office.Interop.Word.Paragraph rightSeparator = null;
                        try
                        {
                            // Only the first separator paragraph in cell (1,2) is considered.
                            foreach (Microsoft.Office.Interop.Word.Paragraph rightCandidate in headerTable.Cell(1, 2).Range.Paragraphs)
                            {
                                if (IsSeparatorParagraph(rightCandidate))
                                {
                                    rightSeparator = rightCandidate;
                                    break;
                                }
                            }
                        }
                        catch { }

                        if (rightSeparator != null)
                        {
                            rightDividerFound = true;
                            string rightSeparatorText = CleanText(rightSeparator.Range.Text).Trim();
                            float rightSeparatorWidth = EstimateParagraphWidth(rightSeparator);
                            // Same formula as the shape tolerance, except that the measured floor
                            // is 3.0 instead of 2.5. For example, 158.5 at 5% measured gives
                            // 155.5–161.5.
                            float rightTolerance = hasMottoMetrics ? Math.Max(3.0f, mottoLineWidth * tolerance * 0.35f) : mottoLineWidth * tolerance;
                            float rightMinWidth = mottoLineWidth - rightTolerance;
                            float rightMaxWidth = mottoLineWidth + rightTolerance;

                            string rightExpected = string.Format(DocumentStrings.LocalizedStrings.RightTextDividerExpectedFormat(), mottoLineWidth);
                            // As on the left, an in-band width still adds an ok record.
                            if (rightSeparatorWidth < rightMinWidth)
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), rightSeparatorText, DocumentStrings.LocalizedStrings.RightDividerCode(), DocumentStrings.LocalizedStrings.RightTextDividerShortTitle(), rightExpected, string.Format(DocumentStrings.LocalizedStrings.RightTextDividerShortFormat(), rightSeparatorText, rightSeparatorWidth, mottoLineWidth), DocumentStrings.LocalizedStrings.RightTextDividerHint(), rightSeparator.Range.Start, rightSeparator.Range.End));
                            else if (rightSeparatorWidth > rightMaxWidth)
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), rightSeparatorText, DocumentStrings.LocalizedStrings.RightDividerCode(), DocumentStrings.LocalizedStrings.RightTextDividerLongTitle(), rightExpected, string.Format(DocumentStrings.LocalizedStrings.RightTextDividerLongFormat(), rightSeparatorText, rightSeparatorWidth, mottoLineWidth), DocumentStrings.LocalizedStrings.RightTextDividerHint(), rightSeparator.Range.Start, rightSeparator.Range.End));
                            else
                                issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), rightSeparatorText, DocumentStrings.LocalizedStrings.RightDividerCode(), DocumentStrings.LocalizedStrings.RightTextDividerOkTitle(), rightExpected, string.Format(DocumentStrings.LocalizedStrings.TextDividerOkFormat(), rightSeparatorText), DocumentStrings.LocalizedStrings.RightTextDividerHint(), rightSeparator.Range.Start, rightSeparator.Range.End));
                        }
                        else
                        {
                            // No divider of any kind on the right: the report points at the motto
                            // paragraph, or at the whole of cell (1,2).
                            Microsoft.Office.Interop.Word.Range rightTarget = mottoParagraph != null ? mottoParagraph.Range : headerTable.Cell(1, 2).Range;
                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.MissingRightDividerCode(), DocumentStrings.LocalizedStrings.MissingRightDividerTitle(), string.Format(DocumentStrings.LocalizedStrings.MissingRightDividerExpectedFormat(), mottoLineWidth), DocumentStrings.LocalizedStrings.MissingRightDividerActual(), DocumentStrings.LocalizedStrings.RightTextDividerHint(), rightTarget.Start, rightTarget.End));
                        }
                    }
                }
                else if (!relaxedLayout && headerTable == null)
                {
                    // Without any table, the first 15 paragraphs are scanned for separators, and
                    // each one is attributed by the text of the paragraph just before it. A
                    // separator in the very first paragraph has no preceding text and is ignored.
                    for (int paragraphLimit = Math.Min(((Microsoft.Office.Interop.Word._Document)document).Paragraphs.Count, 15), paragraphIndex = 1; paragraphIndex <= paragraphLimit; paragraphIndex++)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Word.Paragraph candidate = ((Microsoft.Office.Interop.Word._Document)document).Paragraphs[paragraphIndex];
                            if (IsSeparatorParagraph(candidate))
                            {
                                string candidateText = CleanText(candidate.Range.Text).Trim();
                                float candidateWidth = EstimateParagraphWidth(candidate);
                                string previousText = paragraphIndex > 1 ? CleanText(((Microsoft.Office.Interop.Word._Document)document).Paragraphs[paragraphIndex - 1].Range.Text).Trim() : DocumentStrings.LocalizedStrings.EmptyText();
                                if (previousText.Contains(DocumentStrings.LocalizedStrings.MottoMarker1()) || previousText.Contains(DocumentStrings.LocalizedStrings.MottoMarker2()))
                                {
                                    rightDividerFound = true;
                                    // A separator right after a motto paragraph is checked with
                                    // the same tolerance formula as the table case.
                                    float mottoTolerance = hasMottoMetrics ? Math.Max(3.0f, mottoLineWidth * tolerance * 0.35f) : mottoLineWidth * tolerance;
                                    if (candidateWidth < mottoLineWidth - mottoTolerance || candidateWidth > mottoLineWidth + mottoTolerance)
                                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), candidateText, DocumentStrings.LocalizedStrings.RightDividerCode(), DocumentStrings.LocalizedStrings.RightDividerWidthTitle(), string.Format(DocumentStrings.LocalizedStrings.RightTextDividerExpectedFormat(), mottoLineWidth), string.Format(DocumentStrings.LocalizedStrings.RightTextDividerWidthFormat(), candidateText, candidateWidth, mottoLineWidth), DocumentStrings.LocalizedStrings.RightDividerHint(), candidate.Range.Start, candidate.Range.End));
                                }
                                else if (previousText.Length > 0)
                                {
                                    // Agency markers 1–6 are used here, and the stop prefixes are
                                    // not. The band is 30%–52% of the agency width widened by the
                                    // tolerance, with no 18/85 clamps. Because agencyParagraph is
                                    // always null without a table, agencyTextWidth here is the
                                    // estimate, by default 27 × 6.4 = 172.8, giving 49.25–94.35.
                                    if (previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker1()) || previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker5()) || previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker4()) || previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker2()) || previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker3()) || previousText.Contains(DocumentStrings.LocalizedStrings.AgencyMarker6()))
                                    {
                                        leftDividerFound = true;
                                        float agencyMinWidth = (agencyTextWidth * 0.30f) * (1.0f - tolerance);
                                        float agencyMaxWidth = (agencyTextWidth * 0.52f) * (1.0f + tolerance);
                                        if (candidateWidth > agencyMaxWidth || candidateWidth < agencyMinWidth)
                                            issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), candidateText, DocumentStrings.LocalizedStrings.LeftDividerCode(), DocumentStrings.LocalizedStrings.LeftDividerWidthTitle(), string.Format(DocumentStrings.LocalizedStrings.LeftTextDividerExpectedFormat(), agencyTextWidth * 0.33f, agencyTextWidth * 0.50f), string.Format(DocumentStrings.LocalizedStrings.LeftTextDividerWidthFormat(), candidateText, candidateWidth), DocumentStrings.LocalizedStrings.LeftTextDividerNoTableHint(), candidate.Range.Start, candidate.Range.End));
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    // Without a table, missing-divider reports carry no document range (-1, -1)
                    // and use the no-table wording and hint.
                    if (!leftDividerFound)
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.MissingLeftDividerCode(), DocumentStrings.LocalizedStrings.MissingLeftDividerTitle(), DocumentStrings.LocalizedStrings.MissingLeftDividerExpectedNoTable(), DocumentStrings.LocalizedStrings.MissingLeftDividerActual(), DocumentStrings.LocalizedStrings.NoTableHint(), -1, -1));
                    if (!rightDividerFound)
                        issues.Add(new RecordInfo(DocumentStrings.LocalizedStrings.LayoutCategory(), DocumentStrings.LocalizedStrings.EmptyText(), DocumentStrings.LocalizedStrings.MissingRightDividerCode(), DocumentStrings.LocalizedStrings.MissingRightDividerTitle(), string.Format(DocumentStrings.LocalizedStrings.MissingRightDividerExpectedFormat(), mottoLineWidth), DocumentStrings.LocalizedStrings.MissingRightDividerActual(), DocumentStrings.LocalizedStrings.NoTableHint(), -1, -1));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the horizontal left, right and width that TryGetParagraphBounds yields for the
        /// paragraph, discarding the top and bottom. Its result is whatever that call returns.
        /// </summary>
        public static bool TryGetParagraphMetrics(Paragraph paragraph, out float left, out float right, out float width)
        {
            float extraTop, extraBottom;
            return TryGetParagraphBounds(paragraph, out left, out right, out width, out extraTop, out extraBottom);
        }
    }
}
