/*
 * Paints reported issues yellow in an open Word document and can append a summary of them at its
 * end. HighlightMatches walks the issue list and, for each entry, paints either its stored
 * character span or text found by searching, with search rules chosen by the entry's type and
 * label. It returns how many ranges it painted and reads the class's IgnoredWords collection in
 * one of its checks. PrepareDocument and AppendSummaryTable both call ClearStoryHighlights first;
 * AppendSummaryTable then adds, after a page break, a title line, an information line, a
 * five-column table with one row per issue and a closing note, and bookmarks the added block. Word
 * failures are caught and swallowed throughout, so each method does what it can and returns
 * normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// Highlight vị trí các lỗi trên văn bản gốc
        /// để người dùng dễ kiểm tra và chỉnh sửa.
        /// </summary>
        /// <param name="doc">Tài liệu Word cần highlight</param>
        /// <param name="errors">Danh sách lỗi cần highlight</param>
        /// <returns>Số vị trí đã được highlight</returns>
        public static int HighlightMatches(global::Microsoft.Office.Interop.Word.Document doc, global::System.Collections.Generic.List<RecordInfo> errors)
        {
            // Null or empty inputs return 0 without touching the document. Otherwise the result
            // counts painted ranges, not errors, so one error can add up to 50 and a skipped error
            // adds nothing.
            if (doc == null || errors == null || errors.Count == 0) 
                return 0;
  
            // The outer catch swallows any Word failure, so processing stops at the failing error
            // and the count reached so far is returned; highlights already applied stay in the
            // document.
            int totalHighlighted = 0;
            try
            {
                // Holds the original text of every error that has entered branch 4 below, compared
                // ordinally and case-sensitively. Only that branch reads or writes it, so other
                // error types never block one another.
                HashSet<string> highlighted = new HashSet<string>();

                foreach (RecordInfo err in errors)
                {
                    // Errors whose type equals U() are skipped before the exact-position check, so
                    // they are never painted; so are errors with null or empty original text.
                    // Every other type, including CP, can still be painted by position.
                    string typ = err.Name();
                    string original = err.Code();
                    if (typ == DocumentStrings.LocalizedStrings.U()) 
                        continue;
                    if (string.IsNullOrEmpty(original)) 
                        continue;

                    // === ƯU TIÊN: dùng vị trí ký tự chính xác nếu có ===
                    if (err.Start() >= 0 && err.End() > err.Start() && err.End() <= (doc.Content.End))
                    {
                        try
                        {
                            // Used only when 0 <= Start < End <= document end. Success skips
                            // every branch below, including the highlighted set, so a later error
                            // with the same text and no position is still searched by text. If
                            // Range throws, the error falls through to text search.
                            int s0 = err.Start();
                            int e0 = err.End();
                            // The end moves back one character unless the span is a single
                            // character. Start 10 and End 15 give 10 to 14; Start 10 and
                            // End 11 stay 10 to 11, so the range never becomes empty.
                            if (e0 > s0 + 1)
                                e0 = e0 - 1;   // loại trừ ký tự cuối
                            var precise = doc.Range(s0, e0);
                            precise.HighlightColorIndex = WdColorIndex.wdYellow;
                            totalHighlighted++;
                            continue;          // đã xử lý xong lỗi này
                        }
                        catch
                        {
                            // Nếu Range lỗi thì rơi vào logic tìm kiếm text bên dưới
                        }
                    }

                    // === 1. Lỗi nguồn chỉ gồm khoảng trắng ===
                    if (typ == DocumentStrings.LocalizedStrings.bN() && original.Trim().Length == 0 && original.Length > 0)
                    {
                        // Reached only for bN errors whose original text is non-empty and all
                        // whitespace, so these never reach branch 4 and never use the highlighted
                        // set. The search text is fW(), not the error's own text, and each such
                        // error repeats the whole search and adds its hits to the count again.
                        Range withinRange = doc.Content;
                        withinRange.Find.ClearFormatting();
                        withinRange.Find.Text = DocumentStrings.LocalizedStrings.fW();
                        withinRange.Find.Forward = true;
                        withinRange.Find.Wrap = WdFindWrap.wdFindStop;
                        int fcount = 0;
                        // Execute runs before the limit test, so the loop stops after 50 paints.
                        // On a hit Word moves withinRange onto the matched text, and the span
                        // below is built from that range.
                        while (withinRange.Find.Execute(Replace: WdReplace.wdReplaceNone) && fcount < 50)
                        {
                            int tbStart = withinRange.Start;
                            int tbEnd = withinRange.End;
                            int paraStart = withinRange.Paragraphs[1].Range.Start;
                            // The paragraph end is pulled back one position so the paragraph mark
                            // is never painted.
                            int paraEnd = withinRange.Paragraphs[1].Range.End - 1;
                            // The match is widened by three characters on each side and clamped to
                            // its paragraph. A match at 100 to 102 in a paragraph spanning 90 to
                            // 150 paints 97 to 105; if the paragraph started at 99, it paints 99
                            // to 105.
                            int spanStart = Math.Max(paraStart, tbStart - 3);
                            int spanEnd = Math.Min(paraEnd, tbEnd + 3);
                            var hl = doc.Range(spanStart, spanEnd);
                            hl.HighlightColorIndex = WdColorIndex.wdYellow;
                            totalHighlighted++;
                            fcount++;
                            // Collapsing to the end of the match makes the next Execute search
                            // from just after it to the document end, so the same spot is not
                            // found twice.
                            withinRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                        }
                    }
                    // === 2. Lỗi trong bảng ===
                    else if (typ == DocumentStrings.LocalizedStrings.CW() && doc.Tables.Count >= 1)
                    {
                        // Only the first table is searched, and only when the document has one.
                        // Labels starting with NV() or Nv() first try an exact paragraph match
                        // inside that table's top-left cell.
                        if (err.Label().StartsWith(DocumentStrings.LocalizedStrings.NV()) || err.Label().StartsWith(DocumentStrings.LocalizedStrings.Nv()))
                        {
                            bool hlDone = false;
                            try
                            {
                                // Cell(1, 1) is the only cell examined, and its paragraphs are
                                // compared in order.
                                var cell = doc.Tables[1].Cell(1, 1);
                                foreach (Paragraph pq in cell.Range.Paragraphs)
                                {
                                    string pt = CleanText(pq.Range.Text).Trim();
                                    // A paragraph matches when its CleanText result, trimmed,
                                    // equals the original text ignoring case. Only the first such
                                    // paragraph is painted.
                                    if (string.Equals(pt, original, StringComparison.OrdinalIgnoreCase))
                                    {
                                        int cs = pq.Range.Start;
                                        // The end drops the paragraph's final mark; Math.Max keeps
                                        // it from falling below the start.
                                        int ce = Math.Max(cs, pq.Range.End - 1);
                                        doc.Range(cs, ce).HighlightColorIndex = WdColorIndex.wdYellow;
                                        totalHighlighted++;
                                        hlDone = true;
                                        break;
                                    }
                                }
                            }
                            catch { }
                            // Exceptions inside the cell search are swallowed. When nothing was
                            // painted, including after an exception, the error falls through to a
                            // case-sensitive search of the whole first table.
                            if (hlDone) continue;
                        }
                        Range trgt = doc.Tables[1].Range;
                        trgt.Find.ClearFormatting();
                        trgt.Find.Text = original;
                        trgt.Find.MatchCase = true;
                        trgt.Find.Forward = true;
                        trgt.Find.Wrap = WdFindWrap.wdFindStop;
                        // Only the first match in the table is painted, because after a successful
                        // Execute trgt covers that match. No match adds nothing.
                        if (trgt.Find.Execute())
                        {
                            trgt.HighlightColorIndex = WdColorIndex.wdYellow;
                            totalHighlighted++;
                        }
                    }
                    // === 3. Lỗi đoạn ===
                    else if (typ == DocumentStrings.LocalizedStrings.CP())
                    {
                        // Không highlight trong tài liệu trả về.
                    }
                    // === 4. Lỗi căn cứ thường hoặc nơi nhận ===
                    else if ((typ == DocumentStrings.LocalizedStrings.bN()) && !highlighted.Contains(original))
                    {
                        // The text is recorded before any filter or search, so a later bN error
                        // with the same text is skipped even when this one is filtered out, finds
                        // nothing or is skipped by the checks further down.
                        highlighted.Add(original);
                        // isNoiNhan is true when the label equals gv() or fw(), or starts with
                        // NW(), Nw(), eM() or Do(); such labels bypass every filter in the
                        // condition below.
                        bool isNoiNhan = err.Label() == DocumentStrings.LocalizedStrings.gv() ||
                                         err.Label().StartsWith(DocumentStrings.LocalizedStrings.NW()) ||
                                         err.Label().StartsWith(DocumentStrings.LocalizedStrings.Nw()) ||
                                         err.Label() == DocumentStrings.LocalizedStrings.fw() ||
                                         err.Label().StartsWith(DocumentStrings.LocalizedStrings.eM()) ||
                                         err.Label().StartsWith(DocumentStrings.LocalizedStrings.Do());
                        // Other labels pass only if they start with none of seven prefixes, differ
                        // from Hp(), and the original is at most 30 characters long and contains
                        // none of five strings. A 31-character original with an ordinary label is
                        // therefore never searched.
                        if (isNoiNhan ||
                           (!err.Label().StartsWith(DocumentStrings.LocalizedStrings.NX()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.Nx()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.NY()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.Ny()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.NZ()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.Nz()) &&
                            !err.Label().StartsWith(DocumentStrings.LocalizedStrings.nA()) &&
                            !(err.Label() == DocumentStrings.LocalizedStrings.Hp()) &&
                            original.Length <= 30 &&
                            !original.Contains(DocumentStrings.LocalizedStrings.na()) &&
                            !original.Contains(DocumentStrings.LocalizedStrings.JJ()) &&
                            !original.Contains(DocumentStrings.LocalizedStrings.BI()) &&
                            !original.Contains(DocumentStrings.LocalizedStrings.nB()) &&
                            !original.Contains(DocumentStrings.LocalizedStrings.nb())))
                        {
                            // Bỏ qua chuỗi gốc đặc biệt
                            if (original != DocumentStrings.LocalizedStrings.bt())
                            {
                                // The search covers the whole document body and is case-sensitive;
                                // what gets painted depends on the label test below.
                                Range docRange = doc.Content;
                                docRange.Find.ClearFormatting();
                                docRange.Find.Text = original;
                                docRange.Find.MatchCase = true;
                                docRange.Find.Forward = true;
                                docRange.Find.Wrap = WdFindWrap.wdFindStop;

                                // These labels paint up to 50 matches. The set equals the
                                // isNoiNhan labels plus those starting with nC(), which get here
                                // only by passing the filter above.
                                if (err.Label().StartsWith(DocumentStrings.LocalizedStrings.NW()) ||
                                    err.Label().StartsWith(DocumentStrings.LocalizedStrings.nC()) ||
                                    err.Label().StartsWith(DocumentStrings.LocalizedStrings.Nw()) ||
                                    err.Label() == DocumentStrings.LocalizedStrings.fw() ||
                                    err.Label() == DocumentStrings.LocalizedStrings.gv() ||
                                    err.Label().StartsWith(DocumentStrings.LocalizedStrings.eM()) ||
                                    err.Label().StartsWith(DocumentStrings.LocalizedStrings.Do()))
                                {
                                    // Whole-word matching is on only when the original contains no
                                    // B() and does not match the nc() pattern; otherwise matches
                                    // inside longer words are painted too.
                                    docRange.Find.MatchWholeWord =
                                        (!original.Contains(DocumentStrings.LocalizedStrings.B()) &&
                                         !Regex.IsMatch(original, DocumentStrings.LocalizedStrings.nc()));
                                    int fcount2 = 0;
                                    // As in the whitespace loop, Execute is checked first, the
                                    // loop ends after 50 paints, and collapsing to the match end
                                    // moves the search past each hit.
                                    while (docRange.Find.Execute(Replace: WdReplace.wdReplaceNone) && fcount2 < 50)
                                    {
                                        docRange.HighlightColorIndex = WdColorIndex.wdYellow;
                                        totalHighlighted++;
                                        fcount2++;
                                        docRange.Collapse(WdCollapseDirection.wdCollapseEnd);
                                    }
                                }
                                else
                                {
                                    // Every other label paints only the first match, and only if
                                    // neither of the two checks below skips it.
                                    if (docRange.Find.Execute(Replace: WdReplace.wdReplaceNone))
                                    {
                                        // Bỏ qua khi phần đầu cụm từ không in nghiêng nhưng phần sau in nghiêng
                                        if (original.Contains(DocumentStrings.LocalizedStrings.fs()))
                                        {
                                            // After a successful Execute docRange is the matched
                                            // text, so para holds the match itself, not its
                                            // paragraph, and pidx is an offset from
                                            // docRange.Start.
                                            string para = docRange.Text ?? DocumentStrings.LocalizedStrings.A();
                                            bool hasMismatch = false;
                                            foreach (string pat in IgnoredWords)
                                            {
                                                // Only the first occurrence of each IgnoredWords
                                                // entry inside the match is checked, using ordinal
                                                // comparison.
                                                int pidx = para.IndexOf(pat, StringComparison.Ordinal);
                                                if (pidx >= 0)
                                                {
                                                    try
                                                    {
                                                        // The entry is split after its third character. For
                                                        // a match starting at 200 and an entry found at
                                                        // offset 5 with length 8, st1 is 200+5 to 208 and
                                                        // st2 is 208 to 213.
                                                        var st1 = doc.Range(docRange.Start + pidx, docRange.Start + pidx + 3);
                                                        var st2 = doc.Range(docRange.Start + pidx + 3, docRange.Start + pidx + pat.Length);
                                                        // A mismatch needs the first part fully non-italic
                                                        // and the rest italic throughout; mixed italics in
                                                        // st2 give Word's undefined value, which does not
                                                        // count. A failing Range call is swallowed and the
                                                        // next entry is tried.
                                                        bool mismatchCheck = st1.Font.Italic == 0 && st2.Font.Italic != 0 && st2.Font.Italic != 9999999 /* wdUndefined */;
                                                        if (mismatchCheck)
                                                        {
                                                            hasMismatch = true;
                                                            break;
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                            // One mismatch skips the error without painting; its
                                            // text is already in the highlighted set, so it is not
                                            // tried again.
                                            if (hasMismatch) continue;
                                        }

                                        // Bỏ qua đoạn kết thúc bằng chuỗi này trong các trường hợp đặc biệt
                                        if (original == DocumentStrings.LocalizedStrings.bL() || original == DocumentStrings.LocalizedStrings.bl())
                                        {
                                            try
                                            {
                                                // Runs only for originals equal to bL() or bl(), and
                                                // not for label Ii(). Any exception here is
                                                // swallowed and the match is painted anyway.
                                                if (err.Label() != DocumentStrings.LocalizedStrings.Ii())
                                                {
                                                    string pTxt = docRange.Paragraphs[1].Range.Text ?? DocumentStrings.LocalizedStrings.A();
                                                    // The check reads the whole paragraph holding the
                                                    // match; a(), b() and bH() are each replaced with
                                                    // A(), and the result is trimmed before the tests.
                                                    string pClean = pTxt.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.A()).Replace(DocumentStrings.LocalizedStrings.bH(), DocumentStrings.LocalizedStrings.A()).Trim();
                                                    // The tail test uses bL() even when the original was
                                                    // bl(). A paragraph ending with it is left unpainted
                                                    // if it contains nD(), nd() or nE(), or consists of
                                                    // bL() alone.
                                                    if (pClean.EndsWith(DocumentStrings.LocalizedStrings.bL()))
                                                    {
                                                        if (pClean.Contains(DocumentStrings.LocalizedStrings.nD()) || pClean.Contains(DocumentStrings.LocalizedStrings.nd()) ||
                                                            pClean.Contains(DocumentStrings.LocalizedStrings.nE()) || pClean == DocumentStrings.LocalizedStrings.bL())
                                                        {
                                                            // Không highlight để tránh nhầm
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }

                                        // Reached when both checks pass or do not apply; the first
                                        // match is painted and counted once.
                                        docRange.HighlightColorIndex = WdColorIndex.wdYellow;
                                        totalHighlighted++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // The number of ranges painted; it can exceed errors.Count when the looping branches
            // paint several matches for one error.
            return totalHighlighted;
        }

        /// <summary>
        /// Xoá highlight trong tài liệu
        /// </summary>
        /// <param name="doc">Tài liệu Word cần xoá highlight</param>
        /// <param name="errors">Danh sách lỗi (không sử dụng trong hàm)</param>
        public static void PrepareDocument(global::Microsoft.Office.Interop.Word.Document doc, global::System.Collections.Generic.List<RecordInfo> errors)
        {
            // errors is not used; this only clears the highlights outside the main text (the
            // issue highlights stay), and any failure is swallowed.
            if (doc == null) return;
            try
            {
                ClearStoryHighlights(doc);
            }
            catch { }
        }

        /// <summary>
        /// Chèn bảng tổng hợp lỗi vào cuối tài liệu Word. Bảng gồm 5 cột.
        /// </summary>
        /// <param name="doc">Tài liệu Word cần chèn phần báo lỗi</param>
        /// <param name="errors">Danh sách lỗi cần báo</param>
        private static void AppendSummaryTable(global::Microsoft.Office.Interop.Word.Document doc, global::System.Collections.Generic.List<RecordInfo> errors)
        {
            // Nothing is added for a null document or an empty list. A Word failure later on is
            // swallowed and leaves whatever was already inserted in place.
            if (doc == null || errors == null || errors.Count == 0) 
                return;
            
            try
            {
                // Xoá highlight cũ trước khi tô (tránh trùng lặp)
                ClearStoryHighlights(doc);

                Range docRange = doc.Content;
                // cursorRange and docRange are the same Range object, so the collapse below moves
                // docRange too, and insertStart records the end of the existing content, where the
                // bookmark later starts.
                Range cursorRange = docRange;
                
                // Di chuyển con trỏ tới cuối tài liệu
                object start = WdCollapseDirection.wdCollapseEnd;
                cursorRange.Collapse(ref start);

                int insertStart = docRange.Start;
                
                object pageBreak = WdBreakType.wdPageBreak;
                // chèn ngắt trang trước khi thêm Header mới
                cursorRange.InsertBreak(ref pageBreak);
                
                // Each block re-fetches doc.Content and collapses it to the end, so every
                // insertion lands after everything added before it. InsertAfter on a collapsed
                // range extends it over the new text, so the font and paragraph settings that
                // follow apply to that text.
                cursorRange = doc.Content;
                object rangeSTart = WdCollapseDirection.wdCollapseEnd;
                cursorRange.Collapse(ref rangeSTart);
                
                // Định dạng dòng tiêu đề: in đậm, căn giữa, cỡ chữ 13
                string lineSao2 = UserSettings.IsCompactMode()
                    ? DocumentStrings.LocalizedStrings.nF()
                    : DocumentStrings.LocalizedStrings.ne();
                // The title text depends on UserSettings.IsCompactMode(): nF() in compact mode,
                // ne() otherwise.
                cursorRange.InsertAfter(lineSao2);
                
                cursorRange.Font.Name = DocumentStrings.LocalizedStrings.iy();
                cursorRange.Font.Size = 13;
                cursorRange.Font.Bold = 1;
                cursorRange.Font.Color = WdColor.wdColorDarkBlue;
                cursorRange.Font.Scaling = 100;
                cursorRange.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                cursorRange.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                cursorRange.ParagraphFormat.SpaceBefore = 12f;
                cursorRange.ParagraphFormat.SpaceAfter = 3f;
                cursorRange.ParagraphFormat.LineUnitBefore = 0;
                cursorRange.ParagraphFormat.LineUnitAfter = 0;
                
                // == THÊM DÒNG THÔNG TIN ==
                cursorRange = doc.Content;
                object rangeSTart2 = WdCollapseDirection.wdCollapseEnd;
                cursorRange.Collapse(ref rangeSTart2);
                
                // nf() is used as a format string with two arguments:
                // UserSettings.GetDefaultText() and the current local time formatted by nG().
                string contentLine = string.Format(DocumentStrings.LocalizedStrings.nf(),
                    UserSettings.GetDefaultText(),
                    DateTime.Now.ToString(DocumentStrings.LocalizedStrings.nG())
                );
                
                cursorRange.InsertAfter(contentLine);
 
                cursorRange.Font.Name = DocumentStrings.LocalizedStrings.iy();
                cursorRange.Font.Size = 10;
                cursorRange.Font.Bold = 0;
                cursorRange.Font.Color = WdColor.wdColorBlack;
                cursorRange.Font.Scaling = 100;
                cursorRange.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                cursorRange.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                cursorRange.ParagraphFormat.SpaceBefore = 0f;
                cursorRange.ParagraphFormat.SpaceAfter = 6f;
                cursorRange.ParagraphFormat.LineUnitBefore = 0;
                cursorRange.ParagraphFormat.LineUnitAfter = 0;
                
                // == THÊM BẢNG LỖI  ==
                cursorRange = doc.Content;
                object rangeSTart3 = WdCollapseDirection.wdCollapseEnd;
                cursorRange.Collapse(ref rangeSTart3);
                
                // One header row plus one row per error, in list order.
                int numOfRows = errors.Count + 1; // +1 for headers
                int numOfCols = 5;
                // The table goes at the collapsed end of the document, after the information line.
                Table tbl = doc.Tables.Add(cursorRange, numOfRows, numOfCols, Type.Missing, Type.Missing);
                
                // Tính toán tổng chiều rộng khả dụng trên trang dựa trên PageSetup của tài liệu
                PageSetup ps = tbl.Range.Sections[1].PageSetup;
                // The usable width is the page width minus both side margins of the table's first
                // section, in points; any result below 350 is replaced by 453.54.
                float pageWidth = ps.PageWidth - ps.LeftMargin - ps.RightMargin;
                if (pageWidth < 350) pageWidth = 453.54f;

                tbl.Rows.Alignment = WdRowAlignment.wdAlignRowCenter;
                tbl.Rows.LeftIndent = 0f;
                // Auto-fit is off and the preferred width is set in points, so Word keeps the
                // computed widths instead of resizing columns to their content.
                tbl.AllowAutoFit = false;
                tbl.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                tbl.PreferredWidth = pageWidth;
                tbl.Rows.HeightRule = WdRowHeightRule.wdRowHeightAuto;
                tbl.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                tbl.Range.Font.Size = 10;
                tbl.Range.Font.Scaling = 100;
                tbl.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                tbl.Range.ParagraphFormat.SpaceBefore = 2f;
                tbl.Range.ParagraphFormat.SpaceAfter = 2f;
                tbl.Range.ParagraphFormat.LineUnitBefore = 0;
                tbl.Range.ParagraphFormat.LineUnitAfter = 0;
                tbl.Range.ParagraphFormat.LeftIndent = 0f;
                tbl.Range.ParagraphFormat.RightIndent = 0f;
                tbl.Range.ParagraphFormat.FirstLineIndent = 0f;
                tbl.Range.ParagraphFormat.CharacterUnitFirstLineIndent = 0;

                // Tính toán độ rộng tương đối cho 5 cột dựa trên % chiều rộng trang thực tế
                float w1 = (float)Math.Round(pageWidth * 0.065f, 1);
                float w2 = (float)Math.Round(pageWidth * 0.115f, 1);
                float w3 = (float)Math.Round(pageWidth * 0.35f, 1);
                float w4 = (float)Math.Round(pageWidth * 0.235f, 1);
                // Columns take 6.5%, 11.5%, 35% and 23.5% of the width, each rounded to one
                // decimal, and the fifth gets the remainder, so the total equals pageWidth. With
                // 453.54 points the widths are 29.5, 52.2, 158.7, 106.6 and 106.54.
                float w5 = pageWidth - (w1 + w2 + w3 + w4);

                float[] colWidths = { w1, w2, w3, w4, w5 };
                // A width failure on one column is swallowed so the others are still set; the
                // header loop below applies the same widths again cell by cell.
                for (int j = 1; j <= 5; j++)
                {
                    try
                    {
                        tbl.Columns[j].PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        tbl.Columns[j].PreferredWidth = colWidths[j - 1];
                        tbl.Columns[j].Width = colWidths[j - 1];
                    }
                    catch { }
                }

                // Điền tiêu đề
                tbl.Cell(1, 1).Range.Text = DocumentStrings.LocalizedStrings.C();
                tbl.Cell(1, 2).Range.Text = DocumentStrings.LocalizedStrings.D();
                tbl.Cell(1, 3).Range.Text = DocumentStrings.LocalizedStrings.ng();
                tbl.Cell(1, 4).Range.Text = DocumentStrings.LocalizedStrings.nH();
                tbl.Cell(1, 5).Range.Text = DocumentStrings.LocalizedStrings.nh();
  
                // -1 is Word's true value; it marks the first row as a heading row, which Word
                // repeats at the top of each page the table runs onto.
                try { tbl.Rows[1].HeadingFormat = -1; } catch { }
                
                try { tbl.Rows[1].HeightRule = WdRowHeightRule.wdRowHeightAuto; } catch { }

                for (int col = 1; col <= 5; col++)
                {
                    // Header cells are bold, centred and shaded, and their widths are reapplied
                    // per cell with failures ignored.
                    Cell headerCell = tbl.Cell(1, col);
                    headerCell.Range.Font.Bold = 1;
                    headerCell.Range.Font.Name = DocumentStrings.LocalizedStrings.iy();
                    headerCell.Range.Font.Size = 10;
                    headerCell.Range.Font.Scaling = 100;
                    headerCell.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                    headerCell.Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    headerCell.Range.Shading.BackgroundPatternColor = (WdColor)16116705; // nền xanh xám nhạt
                    
                    try
                    {
                        headerCell.PreferredWidthType = WdPreferredWidthType.wdPreferredWidthPoints;
                        headerCell.PreferredWidth = colWidths[col - 1];
                        headerCell.Width = colWidths[col - 1];
                    }
                    catch { }
                }

                // Tắt numbering tự động bên trong bảng đề phòng template có list numbering
                try
                {
                    tbl.Range.ListFormat.RemoveNumbers();
                }
                catch { }

                for (int r = 0; r < errors.Count; r++)
                {
                    RecordInfo e = errors[r];
                    // Row 1 holds the headers, so error r is written to row r + 2 and numbered r +
                    // 1 in the first column.
                    int rIdx = r + 2;

                    try
                    {
                        tbl.Rows[rIdx].AllowBreakAcrossPages = 0; // Không cho phép cắt dòng giữa hai trang
                        tbl.Rows[rIdx].HeightRule = WdRowHeightRule.wdRowHeightAuto;
                    }
                    catch { }

                    // Rút gọn nội dung dài
                    string errChunk = TruncateText(e.Category(), 80);
                    // The category is cut to 80 characters and the description and comment to 60;
                    // null or empty values become A().
                    string sugChunk = TruncateText(e.Description(), 60);
                    string suggDetail = TruncateText(e.Comment(), 60);

                    // Numbering is removed again for the number and label cells, with failures
                    // ignored.
                    var stt = tbl.Cell(rIdx, 1);
                    stt.Range.Text = (r + 1).ToString();
                    try { stt.Range.ListFormat.RemoveNumbers(); } catch { }
                    
                    var errTypCell = tbl.Cell(rIdx, 2);
                    errTypCell.Range.Text = e.Label() ?? DocumentStrings.LocalizedStrings.A();
                    try { errTypCell.Range.ListFormat.RemoveNumbers(); } catch { }
                    
                    tbl.Cell(rIdx, 3).Range.Text = errChunk;
                    tbl.Cell(rIdx, 4).Range.Text = sugChunk;
                    tbl.Cell(rIdx, 5).Range.Text = suggDetail;
                    
                    // Căn lề nội dung
                    tbl.Cell(rIdx, 1).Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    tbl.Cell(rIdx, 2).Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                    tbl.Cell(rIdx, 3).Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                    tbl.Cell(rIdx, 4).Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                    tbl.Cell(rIdx, 5).Range.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                    
                    // The label cell is bold; it is red when the error's Name() is bN(), CP() or
                    // CW(), the three types HighlightMatches handles by branch, and a fixed dark
                    // blue otherwise.
                    Range errCellRange = tbl.Cell(rIdx, 2).Range;
                    errCellRange.Font.Bold = 1;
                    // Đỏ cho các loại lỗi chính, xanh dương đậm cho các loại còn lại
                    if (e.Name() == DocumentStrings.LocalizedStrings.bN() || e.Name() == DocumentStrings.LocalizedStrings.CP() || e.Name() == DocumentStrings.LocalizedStrings.CW())
                    {
                        errCellRange.Font.Color = WdColor.wdColorRed;
                    }
                    else
                    {
                        errCellRange.Font.Color = (WdColor)13107200; // Xanh dương đậm
                    }
                }

                // Kẻ viền bảng
                tbl.Borders.Enable = 1;

                // Đặt khoảng đệm (padding) cho các cell
                try
                {
                    // Padding failures are ignored; the borders enabled just before stay on either
                    // way.
                    tbl.TopPadding = 4f;
                    tbl.BottomPadding = 4f;
                    tbl.LeftPadding = 6f;
                    tbl.RightPadding = 6f;
                }
                catch { }
                
                // Dòng ghi chú dưới bảng
                cursorRange = doc.Content;
                object rangeSTart4 = WdCollapseDirection.wdCollapseEnd;
                cursorRange.Collapse(ref rangeSTart4);
                // The closing note goes after the table with its own smaller, left-aligned format.
                cursorRange.InsertAfter(DocumentStrings.LocalizedStrings.nI());
                cursorRange.Font.Name = DocumentStrings.LocalizedStrings.iy();
                cursorRange.Font.Size = 9.5f;
                cursorRange.Font.Bold = 0;
                cursorRange.Font.Scaling = 100;
                cursorRange.Font.Color = WdColor.wdColorBlack;
                cursorRange.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
                cursorRange.ParagraphFormat.SpaceBefore = 4f;
                cursorRange.ParagraphFormat.SpaceAfter = 12f;
                cursorRange.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
                
                // Đánh dấu vùng vừa chèn bằng bookmark
                int insertEnd = (doc.Content.End);
                // The bookmark named d() spans from insertStart to the new document end, covering
                // the page break, title, information line, table and note.
                var insertRange = doc.Range(insertStart, insertEnd);
                doc.Bookmarks.Add(DocumentStrings.LocalizedStrings.d(), insertRange);
                
            }
            catch { }
        }
        /// <summary>
        /// Returns A() for null or empty input and s unchanged when it fits. Longer text keeps its
        /// first max - 3 characters with gP() appended, so with max 80 a 100-character value keeps
        /// 77 characters plus that suffix.
        /// </summary>
        private static string TruncateText(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return DocumentStrings.LocalizedStrings.A();
            if (s.Length <= max) return s;
            return s.Substring(0, max - 3) + DocumentStrings.LocalizedStrings.gP();
        }
    }
}
