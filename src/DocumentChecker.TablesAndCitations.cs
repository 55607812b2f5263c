/*
 * Checks a Word document's formatting and adds RecordInfo entries to a shared issues list through
 * three private static checks. CheckTableHeadings picks the last table with two or more columns
 * whose text holds a known marker. It reads the paragraphs in that table's last column and splits
 * them into title lines and one second line, then checks page breaks, bold, italic, case, font
 * size and the blank-line gap. CheckCitations runs regular expressions over the whole document
 * text: a strict set that returns early, or a looser pattern followed by a PatternScanner pass.
 * CheckFontConsistency reports at most one paragraph before the header table whose font name lacks
 * an expected fragment. The heading and citation checks both use the stricter rules when compact
 * mode is on or HasCoverSection is true, and every check swallows its exceptions, leaving the
 * issues already added in place.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using Word = Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using Texts = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    /// <summary>
    /// Công cụ kiểm tra lỗi thể thức văn bản
    /// </summary>
    public partial class DocumentChecker
    {
        /// <summary>
        /// Kiểm tra các dòng trong bảng Quốc hiệu - tiêu ngữ và dòng phía dưới
        /// </summary>
        /// <param name="document">Tài liệu Word</param>
        /// <param name="issues">Danh sách lỗi</param>
        /// <param name="analysis">Kết quả phân tích</param>
        private static void CheckTableHeadings(Word.Document document, List<RecordInfo> issues, string analysis)
        {
            // The whole check sits in one catch-all, so any COM or interop error ends it silently;
            // issues added before the failure stay in the list.
            try
            {
                // Strict rules change which formatting each title line must have and which font
                // sizes are expected, both in the title loop and for the second line.
                bool strictRules = UserSettings.IsCompactMode() || HasCoverSection(document);
                
                // Tìm bảng Quốc hiệu - tiêu ngữ (2 cột trở lên), duyệt từ bảng cuối cùng
                Word.Table headerTable = null;
                // Walks tables from last to first and stops at the first hit, so when several
                // tables qualify, the one nearest the end of the document is used. Tables accepted
                // by IsTargetTable are skipped.
                for (int index = document.Tables.Count; index >= 1; index--)
                {
                    Word.Table table = document.Tables[index];
                    if (!IsTargetTable(table))
                    {
                        // An exception while reading this table's columns or text is ignored, and
                        // the loop moves on to the next earlier table.
                        try
                        {
                            if (table.Columns.Count >= 2)
                            {
                                // The text is cleaned and uppercased before the ordinal,
                                // case-sensitive Contains tests against thirteen localized marker
                                // strings; matching any one of them is enough.
                                string tableText = CleanText(table.Range.Text).ToUpper();
                                if (tableText.Contains(Texts.BI()) || tableText.Contains(Texts.Cj()) ||
                                    tableText.Contains(Texts.Bh()) || tableText.Contains(Texts.Bj()) ||
                                    tableText.Contains(Texts.fA()) || tableText.Contains(Texts.fa()) ||
                                    tableText.Contains(Texts.cm()) || tableText.Contains(Texts.cL()) ||
                                    tableText.Contains(Texts.cl()) || tableText.Contains(Texts.cM()) ||
                                    tableText.Contains(Texts.fB()) || tableText.Contains(Texts.fb()) ||
                                    tableText.Contains(Texts.fC()))
                                {
                                    headerTable = table;
                                    break;
                                }
                            }
                        }
                        catch { }
                    }
                }
                // Everything below depends on a header table; when none qualifies, the method adds
                // nothing.
                if (headerTable != null)
                {
                    int tableStart = headerTable.Range.Start;
                    // End - 1 points at the last character inside the table rather than the
                    // position after it; Math.Max keeps the value from dropping below Start, e.g.
                    // Start 100 and End 100 give 99, which is raised back to 100.
                    int tableEnd = Math.Max(tableStart, headerTable.Range.End - 1);
                    object startFrom = tableStart;
                    object startTo = tableStart;
                    // Collapsed ranges at the first and last table positions give the pages where
                    // the table begins and ends; if they differ, the table crosses a page break.
                    int startPage = (int)document.Range(ref startFrom, ref startTo).get_Information(Word.WdInformation.wdActiveEndPageNumber);
                    object endFrom = tableEnd;
                    object endTo = tableEnd;
                    int endPage = (int)document.Range(ref endFrom, ref endTo).get_Information(Word.WdInformation.wdActiveEndPageNumber);
                    
                    // Lấy các đoạn văn của cột cuối cùng trong bảng
                    List<Word.Paragraph> cellParagraphs = new List<Word.Paragraph>();
                    // Only the last column of each row is read; for a two-column table that is
                    // column 2 on every row, collected top to bottom in document order.
                    for (int row = 1; row <= headerTable.Rows.Count; row++)
                    {
                        // A row whose Cell lookup throws is skipped, while the rows after it are
                        // still read.
                        try
                        {
                            Word.Cell cell = headerTable.Cell(row, headerTable.Columns.Count);
                            if (cell != null)
                            {
                                foreach (Word.Paragraph cellParagraph in cell.Range.Paragraphs)
                                {
                                    cellParagraphs.Add(cellParagraph);
                                }
                            }
                        }
                        catch { }
                    }
                    
                    // Each title line is stored with its cleaned text at the same index, so
                    // titleParagraphs[i] and titleTexts[i] always describe the same paragraph for
                    // the checks further down.
                    List<Word.Paragraph> titleParagraphs = new List<Word.Paragraph>();
                    List<string> titleTexts = new List<string>();
                    Word.Paragraph firstTitle = null; // Dòng đầu tiên
                    string firstTitleText = Texts.A();
                    int firstTitlePage = 0; // Page của dòng đầu tiên
                    Word.Paragraph secondLine = null; // Dòng thứ hai
                    string secondLineText = Texts.A();
                    int secondLinePage = 0; // Page của dòng thứ hai
                    int blankCount = 0; // Số dòng trống giữa dòng thứ nhất và dòng thứ hai
                    // Set once the first title line is seen; in the forward pass, lines before any
                    // title are never taken as the second line.
                    bool titleFound = false;
                    
                    if (cellParagraphs.Count > 0)
                    {
                        foreach (Word.Paragraph paragraph in cellParagraphs)
                        {
                            // Cleaning, replacing three localized strings with Texts.A() and
                            // trimming gives the text used for every test on this line; the same
                            // normalization is repeated in the fallback search and in the
                            // whole-document scan.
                            string lineText = CleanText(paragraph.Range.Text)
                                .Replace(Texts.a(), Texts.A())
                                .Replace(Texts.b(), Texts.A())
                                .Replace(Texts.bH(), Texts.A())
                                .Trim();
                            
                            // When the table sits on one page, every line shares startPage, which
                            // saves a page lookup per paragraph; otherwise each paragraph's own
                            // end page is queried.
                            int linePage = (startPage == endPage) ? startPage : (int)paragraph.Range.get_Information(Word.WdInformation.wdActiveEndPageNumber);
                            
                            // A title line resets blankCount, so the count only covers blank lines
                            // after the last title line seen. Example: title, 2 blanks, title, 6
                            // blanks, text gives blankCount 6.
                            if (IsEndOfSection(lineText))
                            {
                                titleParagraphs.Add(paragraph);
                                titleTexts.Add(lineText);
                                // Only the first title line feeds firstTitle; later title lines
                                // are still checked in the title loop below.
                                if (firstTitle == null)
                                {
                                    firstTitle = paragraph;
                                    firstTitleText = lineText;
                                    firstTitlePage = linePage;
                                }
                                titleFound = true;
                                blankCount = 0;
                            }
                            else if (titleFound && secondLine == null)
                            {
                                // Blank lines are counted only while no second line has been
                                // chosen; once one is found, later blank lines no longer change
                                // the count.
                                if (string.IsNullOrEmpty(lineText))
                                {
                                    blankCount++;
                                }
                                else if (lineText.Length >= 2 && !IsEndOfSection(lineText))
                                {
                                    // Bỏ qua dòng ngày/tháng
                                    bool isDateLine = lineText.StartsWith(Texts.Gp()) && 
                                        (lineText.Contains(Texts.IC()) || lineText.Contains(Texts.Ic()) || 
                                         lineText.Contains(Texts.ID()) || lineText.Contains(Texts.Id()));
                                    // A line that starts with Texts.Gp() and contains one of four
                                    // further strings is passed over, so the search continues with
                                    // the next line.
                                    if (!isDateLine)
                                    {
                                        // The first qualifying line wins; once secondLine is set
                                        // this branch stops matching, and later lines can only add
                                        // title lines.
                                        secondLine = paragraph;
                                        secondLineText = lineText;
                                        secondLinePage = linePage;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Nếu chưa tìm thấy dòng thứ hai, tìm từ cuối bảng lên
                    if (secondLine == null && cellParagraphs.Count > 0)
                    {
                        // Falls back to the last non-blank, non-date, non-title line of length 2
                        // or more in the last column, searching upward from the bottom. This runs
                        // even when no title was found and can pick a line that comes before the
                        // first title.
                        for (int i = cellParagraphs.Count - 1; i >= 0; i--)
                        {
                            Word.Paragraph candidate = cellParagraphs[i];
                            string candidateText = CleanText(candidate.Range.Text)
                                .Replace(Texts.a(), Texts.A())
                                .Replace(Texts.b(), Texts.A())
                                .Replace(Texts.bH(), Texts.A())
                                .Trim();
                            
                            // The fallback's date test is wider than the forward pass: it also
                            // skips lines that start with Texts.Gp() and end with Texts.BW().
                            bool isDate = (candidateText.StartsWith(Texts.Gp()) && candidateText.EndsWith(Texts.BW())) || 
                                (candidateText.StartsWith(Texts.Gp()) && (candidateText.Contains(Texts.IC()) || candidateText.Contains(Texts.Ic()) || candidateText.Contains(Texts.ID()) || candidateText.Contains(Texts.Id())));
                            
                            if (!string.IsNullOrEmpty(candidateText) && !isDate && !IsEndOfSection(candidateText) && candidateText.Length >= 2)
                            {
                                secondLine = candidate;
                                secondLineText = candidateText;
                                secondLinePage = (startPage == endPage) ? startPage : (int)candidate.Range.get_Information(Word.WdInformation.wdActiveEndPageNumber);
                                break;
                            }
                        }
                    }
                    
                    // Kiểm tra ngắt trang trong bảng hoặc giữa dòng thứ nhất và dòng thứ hai
                    if (startPage != endPage || (firstTitlePage > 0 && secondLinePage > 0 && firstTitlePage != secondLinePage))
                    {
                        string detail = Texts.A();
                        // The message names the title page, the second line (or Texts.Ie() when
                        // its text is empty) and the second line's page when those pages differ;
                        // otherwise it reports the table's first and last pages.
                        if (firstTitlePage > 0 && secondLinePage > 0 && firstTitlePage != secondLinePage)
                        {
                            detail = string.Format(Texts.IE(), firstTitlePage, 
                                (string.IsNullOrEmpty(secondLineText) ? Texts.Ie() : secondLineText), secondLinePage);
                        }
                        else
                        {
                            detail = string.Format(Texts.IF(), startPage, endPage);
                        }
                        
                        // The issue shows the second line's text, else the first title's, else
                        // Texts.BI(), and it carries -1, -1 instead of a document range.
                        string shownText = !string.IsNullOrEmpty(secondLineText) ? secondLineText : 
                                   (!string.IsNullOrEmpty(firstTitleText) ? firstTitleText : Texts.BI());
                        
                        issues.Add(new RecordInfo(Texts.bN(), shownText, Texts.If(),
                            Texts.IG(),
                            Texts.Ig(), detail, Texts.A(), -1, -1));
                    }
                    
                    Word.Paragraph lastMatch = null;
                    // The document-wide search runs only when the analysis string contains
                    // Texts.bl() or Texts.fZ(); otherwise lastMatch stays null and the proximity
                    // check below is skipped.
                    if (!string.IsNullOrEmpty(analysis))
                    {
                        if (analysis.IndexOf(Texts.bl()) >= 0 || analysis.IndexOf(Texts.fZ()) >= 0)
                        {
                            // Every paragraph is visited and a later match overwrites an earlier
                            // one, so lastMatch ends as the last qualifying paragraph in the whole
                            // document, which may lie after the table.
                            foreach (Word.Paragraph docParagraph in document.Paragraphs)
                            {
                                string docText = CleanText(docParagraph.Range.Text)
                                    .Replace(Texts.a(), Texts.A())
                                    .Replace(Texts.b(), Texts.A())
                                    .Replace(Texts.bH(), Texts.A())
                                    .Trim();
                                // A paragraph qualifies if it equals or ends with Texts.bL() or
                                // Texts.bl(), or contains Texts.CM() anywhere.
                                if (docText == Texts.bL() || docText == Texts.bl() || 
                                    docText.EndsWith(Texts.bL()) || docText.EndsWith(Texts.bl()) || 
                                    docText.Contains(Texts.CM()))
                                {
                                    lastMatch = docParagraph;
                                }
                            }
                        }
                    }
                    
                    // Không đánh giá lại nếu kết quả phân tích đã ghi nhận ngắt trang
                    bool hasPageBreakNote = !string.IsNullOrEmpty(analysis) && (
                        analysis.IndexOf(Texts.bt(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        analysis.IndexOf(Texts.fd(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        analysis.IndexOf(Texts.IH(), StringComparison.OrdinalIgnoreCase) >= 0);
                    
                    // The gap is measured in character positions from the end of the match to the
                    // start of the table. A match after the table gives a negative gap and is not
                    // tested.
                    if (lastMatch != null && !hasPageBreakNote && headerTable.Range.Start - lastMatch.Range.End >= 0 && headerTable.Range.Start - lastMatch.Range.End < 300)
                    {
                        // The match's end page is compared with the page where the table begins; a
                        // match on page 1 with a table starting on page 2 produces the issue, and
                        // both numbers go into the message. When the pages match, the else branch
                        // clears LayoutFitted, so later reads of it see false.
                        int matchPage = (int)lastMatch.Range.get_Information(Word.WdInformation.wdActiveEndPageNumber);
                        if (startPage != matchPage)
                        {
                            string pageDetail;
                            // WordDocumentFormatter.LayoutFitted is static state shared with other
                            // code; here it only picks between two message formats that take the
                            // same page arguments.
                            if (WordDocumentFormatter.LayoutFitted)
                            {
                                pageDetail = string.Format(Texts.Ih(), matchPage, startPage);
                            }
                            else
                            {
                                pageDetail = string.Format(Texts.II(), matchPage, startPage);
                            }
                            
                            issues.Add(new RecordInfo(Texts.bN(), 
                                Texts.bL(), 
                                Texts.Ii(),
                                Texts.IJ(), 
                                Texts.Ij(), pageDetail, Texts.A(), -1, -1));
                        }
                        else
                        {
                            // Cùng trang với bảng Quốc hiệu → reset cờ
                            WordDocumentFormatter.LayoutFitted = false;
                        }
                    }
                    
                    // Kiểm tra từng dòng tiêu đề trong bảng
                    for (int i = 0; i < titleParagraphs.Count; i++)
                    {
                        // Each title line is checked on its own, but in strict mode the choice of
                        // rule set depends on all title texts together.
                        Word.Paragraph titleParagraph = titleParagraphs[i];
                        string titleText = titleTexts[i];
                        
                        if (!string.IsNullOrEmpty(titleText))
                        {
                            // Case is tested by comparing the text with its ToUpper form, so lines
                            // with no letters count as upper case.
                            bool isUpper = titleText == titleText.ToUpper();
                            
                            if (strictRules)
                            {
                                // headingMatcher is a field created on first use and reused for
                                // later lines and later calls; it wraps IsCandidate.
                                if (headingMatcher == null)
                                {
                                    headingMatcher = new Predicate<string>(IsCandidate);
                                }
                                // hasCandidate is true when any title line passes IsCandidate, and
                                // its value is the same on every pass of this loop.
                                bool hasCandidate = titleTexts.Exists(headingMatcher);
                                bool isClosing = IsClosingText(titleText);
                                // isSeparator compares case-insensitively, which is why the
                                // separator branch can still report a line whose case differs from
                                // Texts.IK().
                                bool isSeparator = titleText.Trim().Equals(Texts.IK(), StringComparison.OrdinalIgnoreCase);
                                
                                // There are three rule sets. When a candidate is present, closing
                                // lines must be bold, upright and upper case, and other lines must
                                // be not bold, upright and upper case. A separator line must match
                                // exactly and be neither bold nor italic. Any other line must be
                                // bold, upright and upper case.
                                if (hasCandidate)
                                {
                                    if (isClosing)
                                    {
                                        // Word's Font.Bold is 0 only when no character is bold,
                                        // and mixed bold returns a nonzero undefined value. So
                                        // this test fires only for a line with no bold at all,
                                        // while the != 0 tests elsewhere also fire for partly bold
                                        // lines.
                                        if (titleParagraph.Range.Font.Bold == 0)
                                        {
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.IL(), titleText),
                                                Texts.Il(), titleText + Texts.IM(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                        if (titleParagraph.Range.Font.Italic != 0)
                                        {
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.IN(), titleText),
                                                Texts.HH(), titleText + Texts.In(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                        if (!isUpper)
                                        {
                                            // The suggested value is the upper-cased text; the
                                            // title text is passed as the current value together
                                            // with the paragraph's Start and End.
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.IO(), titleText), titleText.ToUpper(),
                                                titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                    }
                                    else
                                    {
                                        // When a candidate line is present, non-closing lines must
                                        // not be bold, the reverse of the rule for closing lines.
                                        if (titleParagraph.Range.Font.Bold != 0)
                                        {
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.Io(), titleText),
                                                Texts.IP(), titleText + Texts.Ip(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                        if (titleParagraph.Range.Font.Italic != 0)
                                        {
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.IQ(), titleText),
                                                Texts.HH(), titleText + Texts.In(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                        if (!isUpper)
                                        {
                                            issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.Iq(), titleText), titleText.ToUpper(),
                                                titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                        }
                                    }
                                }
                                else if (isSeparator)
                                {
                                    // This branch is reached only when the trimmed text equals
                                    // Texts.IK() ignoring case, so this reports a line that
                                    // differs from it in letter case alone.
                                    if (titleText.Trim() != Texts.IK())
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), Texts.IR(),
                                            Texts.IK(), titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                    if (titleParagraph.Range.Font.Bold != 0)
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), Texts.Ir(),
                                            Texts.IS(), titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                    if (titleParagraph.Range.Font.Italic != 0)
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), Texts.Is(),
                                            Texts.IT(), titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                }
                                else
                                {
                                    // This rule set applies when no title line is a candidate and
                                    // this line is not the separator.
                                    if (titleParagraph.Range.Font.Bold == 0)
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.It(), titleText),
                                            Texts.Il(), titleText + Texts.IM(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                    if (titleParagraph.Range.Font.Italic != 0)
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.IQ(), titleText),
                                            Texts.HH(), titleText + Texts.In(), Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                    if (!isUpper)
                                    {
                                        issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Ik(), string.Format(Texts.Iq(), titleText), titleText.ToUpper(),
                                            titleText, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                    }
                                }
                                
                                // Kiểm tra cỡ chữ
                                float expectedSize = strictRules ? UserSettings.FontSizeDialog() : UserSettings.FontSizeQuote();
                                // Strict mode checks title size against FontSizeDialog, the looser
                                // path against FontSizeQuote. AnalyzeFontSize returns a
                                // FormatRule, and an issue is added only when IsStrict is false,
                                // using Label if set and otherwise a formatted message naming the
                                // expected size.
                                FormatRule sizeRule = AnalyzeFontSize(titleParagraph.Range, expectedSize, Texts.IU(), strictRules ? Texts.IV() : Texts.Iu());
                                if (!sizeRule.IsStrict)
                                {
                                    issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Iv(), 
                                        sizeRule.Label ?? string.Format(Texts.IW(), titleText, expectedSize),
                                        sizeRule.Suffix, sizeRule.Prefix, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                }
                                
                                string upperText = titleText.ToUpper();
                                // Non-closing title lines whose upper-case form contains any of
                                // five localized strings get an extra issue with no document
                                // range.
                                if (!isClosing &&
                                    (upperText.Contains(Texts.Iw()) || upperText.Contains(Texts.IX()) || 
                                     upperText.Contains(Texts.Ix()) ||
                                     upperText.Contains(Texts.cf()) || upperText.Contains(Texts.IY())))
                                {
                                    issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Iy(),
                                        Texts.IZ(), Texts.GD(), titleText, Texts.A(), -1, -1));
                                }
                            }
                            else
                            {
                                // The non-strict path merges the case and bold tests into one
                                // issue, so a line that is both lower case and not bold is
                                // reported once.
                                bool isBold = !(titleParagraph.Range.Font.Bold == 0);
                                if (!isUpper || !isBold)
                                {
                                    issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.Iz(),
                                        string.Format(Texts.iA(), titleText), Texts.ia(), titleText, Texts.A(), -1, -1));
                                }
                                // Non-strict size always compares with FontSizeQuote and uses the
                                // Texts.Iu() label, whatever the line.
                                float defaultSize = UserSettings.FontSizeQuote();
                                FormatRule defaultRule = AnalyzeFontSize(titleParagraph.Range, defaultSize, Texts.iB(), Texts.Iu());
                                if (!defaultRule.IsStrict)
                                {
                                    issues.Add(new RecordInfo(Texts.bN(), titleText, Texts.ib(), 
                                        defaultRule.Label ?? string.Format(Texts.iC(), titleText, defaultSize),
                                        defaultRule.Suffix, defaultRule.Prefix, Texts.Im(), titleParagraph.Range.Start, titleParagraph.Range.End));
                                }
                            }
                        }
                    }
                    
                    // Kiểm tra dòng thứ hai
                    if (secondLine != null && !string.IsNullOrEmpty(secondLineText))
                    {
                        // A second line that is entirely upper case and longer than 3 characters
                        // is reported; lines of 3 characters or fewer are never flagged for case.
                        if (secondLineText == secondLineText.ToUpper() && secondLineText.Length > 3)
                        {
                            issues.Add(new RecordInfo(Texts.bN(), secondLineText, Texts.ic(),
                                Texts.iD(),
                                Texts.id(), secondLineText + Texts.iE(), Texts.A(), -1, -1));
                        }
                        
                        // The second line must be bold and not italic; these two issues, like the
                        // case issue, carry -1, -1 rather than the paragraph range.
                        if (secondLine.Range.Font.Bold == 0)
                        {
                            issues.Add(new RecordInfo(Texts.bN(), secondLineText, Texts.ie(),
                                Texts.iF(), Texts.@if(), secondLineText + Texts.IM(), Texts.A(), -1, -1));
                        }
                        if (secondLine.Range.Font.Italic != 0)
                        {
                            issues.Add(new RecordInfo(Texts.bN(), secondLineText, Texts.ie(),
                                Texts.iG(), Texts.@if(), secondLineText + Texts.In(), Texts.A(), -1, -1));
                        }
                        
                        // Strict mode expects FontSizeTooltip, otherwise FontSizeCode; sizeLabel
                        // is passed both to AnalyzeFontSize and into the fallback message.
                        float lineSize = strictRules ? UserSettings.FontSizeTooltip() : UserSettings.FontSizeCode();
                        string sizeLabel = strictRules ? Texts.IV() : Texts.Iu();
                        FormatRule lineRule = AnalyzeFontSize(secondLine.Range, lineSize, Texts.ig(), sizeLabel);
                        if (!lineRule.IsStrict)
                        {
                            // The category differs by mode: Texts.Iv() in strict mode, Texts.iH()
                            // otherwise.
                            issues.Add(new RecordInfo(Texts.bN(), secondLineText, strictRules ? Texts.Iv() : Texts.iH(), 
                                lineRule.Label ?? string.Format(Texts.ih(), secondLineText, sizeLabel, lineSize),
                                lineRule.Suffix, lineRule.Prefix, Texts.Im(), secondLine.Range.Start, secondLine.Range.End));
                        }
                    }
                    
                    // Đếm số dòng trống giữa dòng thứ nhất và dòng thứ hai (chỉ khi cùng trang)
                    if (firstTitle != null && secondLine != null && startPage == endPage)
                    {
                        // Gaps of 6 or 7 blank lines pass. A count of 5 or fewer yields one issue
                        // and 8 or more yields another, e.g. blankCount 3 gives the first and 9
                        // gives the second.
                        if (blankCount < 6)
                        {
                            issues.Add(new RecordInfo(Texts.bN(), firstTitleText, Texts.iI(),
                                Texts.ii(),
                                Texts.iJ(),
                                string.Format(Texts.ij(), blankCount), Texts.A(), -1, -1));
                        }
                        else if (blankCount > 7)
                        {
                            issues.Add(new RecordInfo(Texts.bN(), firstTitleText, Texts.iK(),
                                Texts.ik(),
                                Texts.iJ(),
                                string.Format(Texts.iL(), blankCount), Texts.A(), -1, -1));
                        }
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Quét nội dung văn bản theo các mẫu ký hiệu và ghi nhận lỗi
        /// </summary>
        /// <param name="document">Tài liệu Word</param>
        /// <param name="issues">Danh sách lỗi</param>
        private static void CheckCitations(Word.Document document, List<RecordInfo> issues)
        {
            // The bag holds a reference to issues, the same list that the direct Add calls below
            // write to, and it is handed to the scanner as its Results.
            EntryBag bag = new EntryBag();
            bag.Entries = issues;
            try
            {
                PatternScanner scanner = new PatternScanner();
                scanner.Results = bag;
                
                // Lấy toàn bộ text từ document
                string text = Texts.A();
                // If reading the content throws or returns null, text keeps Texts.A() and the
                // regexes run on that instead.
                try
                {
                    text = document.Content.Text ?? Texts.A();
                }
                catch { }
                
                // Strict mode runs three patterns and returns, so the looser pattern and the
                // PatternScanner pass never run.
                bool strictRules = UserSettings.IsCompactMode() || HasCoverSection(document);
                if (strictRules)
                {
                    // Group 1 holds a code whose first two characters are rejoined with Texts.ef()
                    // to form the suggested spelling, which is followed by Texts.B() and group 2.
                    foreach (Match match in Regex.Matches(text, Texts.il(), RegexOptions.None))
                    {
                        string code = match.Groups[1].Value;
                        string tail = match.Groups[2].Value;
                        string spaced = code[0] + Texts.ef() + code[1];
                        issues.Add(new RecordInfo(Texts.bN(), match.Value, Texts.iM(),
                            Texts.im() + spaced + Texts.iN() + code + Texts.@in(),
                            spaced + Texts.B() + tail, match.Value, Texts.A(), -1, -1));
                    }
                    
                    // This pattern builds the same suggestion shape as the first one but uses a
                    // different message, and a preceding '/' suppresses it.
                    foreach (Match match in Regex.Matches(text, Texts.iO(), RegexOptions.None))
                    {
                        string code = match.Groups[1].Value;
                        string tail = match.Groups[2].Value;
                        int position = match.Index;
                        // Matches directly after a '/' are skipped. position <= 0 short-circuits
                        // before text[position - 1], so a match at index 0 never reads before the
                        // string and is always reported.
                        if (position <= 0 || text[position - 1] != '/')
                        {
                            string spaced = code[0] + Texts.ef() + code[1];
                            issues.Add(new RecordInfo(Texts.bN(), match.Value, Texts.iM(),
                                Texts.io() + spaced + Texts.Dl(),
                                spaced + Texts.B() + tail, match.Value, Texts.A(), -1, -1));
                        }
                    }
                    
                    // The third pattern's suggestion is Texts.ht() followed by group 1; the whole
                    // match is passed as the current value.
                    foreach (Match match in Regex.Matches(text, Texts.iP(), RegexOptions.None))
                    {
                        issues.Add(new RecordInfo(Texts.bN(), match.Value, Texts.iM(), Texts.ip(),
                            Texts.ht() + match.Groups[1].Value, match.Value, Texts.A(), -1, -1));
                    }
                    return;
                }
                
                // In the looser mode, every Texts.ef() is removed from the group 1 text and
                // Texts.gi() is appended to form the suggestion, which is then followed by
                // Texts.B() and group 2.
                foreach (Match match in Regex.Matches(text, Texts.iQ(), RegexOptions.None))
                {
                    string source = match.Groups[1].Value;
                    string tail = match.Groups[2].Value;
                    string joined = source.Replace(Texts.ef(), Texts.A()) + Texts.gi();
                    issues.Add(new RecordInfo(Texts.bN(), match.Value, Texts.ic(),
                        Texts.iq() + joined + Texts.iR() + source + Texts.Dl(),
                        joined + Texts.B() + tail, match.Value, Texts.A(), -1, -1));
                }
                
                // The scanner pass runs only if the text contains at least one of nine localized
                // strings, compared case-insensitively; when none is present, the method ends
                // after the pattern above.
                if (text.IndexOf(Texts.fB(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.fb(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.fC(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.fT(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.hz(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.hr(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.hS(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.hR(), StringComparison.OrdinalIgnoreCase) < 0 &&
                    text.IndexOf(Texts.Ib(), StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return;
                }
                
                // Each scanner pattern is a localized prefix, then namePart or numberPart,
                // Texts.iT(), numberPart and Texts.it(). Backward and Citation start with
                // namePart; the other four start with numberPart.
                string namePart = Texts.ir();
                string numberPart = Texts.iS();
                scanner.ForwardPattern = new Regex(Texts.@is() + numberPart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                scanner.BackwardPattern = new Regex(Texts.iU() + namePart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                scanner.LeadingPattern = new Regex(Texts.iu() + numberPart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                scanner.TrailingPattern = new Regex(Texts.iV() + numberPart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                scanner.ListPattern = new Regex(Texts.iv() + numberPart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                scanner.CitationPattern = new Regex(Texts.iW() + namePart + Texts.iT() + numberPart + Texts.it(), RegexOptions.None);
                // A new SeenValues set on each call means values seen while checking an earlier
                // document do not carry over.
                scanner.SeenValues = new HashSet<string>();
                // Scan receives the full text and Texts.iw() only after all six patterns and
                // SeenValues have been set.
                scanner.Scan(text, Texts.iw());
            }
            catch { }
        }
        
        /// <summary>
        /// Kiểm tra font chữ của các đoạn văn
        /// </summary>
        /// <param name="document">Tài liệu Word</param>
        /// <param name="issues">Danh sách lỗi</param>
        private static void CheckFontConsistency(Word.Document document, List<RecordInfo> issues)
        {
            try
            {
                // If the whole content's font name contains Texts.iX() (ignoring case), no
                // paragraph is checked; an exception here only skips this shortcut.
                try
                {
                    string contentFont = document.Content.Font.Name;
                    if (!string.IsNullOrEmpty(contentFont) && contentFont.IndexOf(Texts.iX(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return;
                    }
                }
                catch
                {
                }
                
                // FindHeaderTableStart gives the position used to stop checking paragraphs near or
                // after the header table; a result of 0 or less disables that limit.
                int tableStart = FindHeaderTableStart(document);
                foreach (Word.Paragraph paragraph in document.Paragraphs)
                {
                    try
                    {
                        // Paragraphs with an empty font name, or one containing Texts.iX(), are
                        // passed over.
                        string fontName = paragraph.Range.Font.Name;
                        if (!string.IsNullOrEmpty(fontName) && fontName.IndexOf(Texts.iX(), StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            Word.Range range = paragraph.Range;
                            
                            // Chỉ xét các đoạn văn nằm trước bảng Quốc hiệu
                            if (tableStart > 0 && range.Start >= tableStart - 10)
                            {
                                // The margin is 10 characters, e.g. tableStart 500 skips every
                                // paragraph starting at 490 or later; continue keeps visiting the
                                // remaining paragraphs, but all of them are skipped too.
                                continue;
                            }
                            
                            string rawText = range.Text;
                            // Paragraphs whose trimmed text is 2 characters or shorter are
                            // ignored, so empty lines and single marks do not trigger the issue.
                            if (!string.IsNullOrEmpty(rawText) && rawText.Trim().Length > 2)
                            {
                                string shownText = CleanText(rawText);
                                // Nếu quá dài, cắt bớt (tối đa 20 ký tự)
                                if (shownText.Length > 20)
                                {
                                    // Example: a 35-character cleaned text is cut to its first 20
                                    // characters for display; the reported current value is the
                                    // font name, not the text.
                                    shownText = shownText.Substring(0, 20);
                                }
                                issues.Add(new RecordInfo(Texts.bN(), shownText, Texts.ix(), 
                                    Texts.iY(), Texts.iy(), fontName, Texts.A(), -1, -1));
                                break; // Chỉ báo 1 lỗi
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
