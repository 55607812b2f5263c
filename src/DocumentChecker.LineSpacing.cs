using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using LocalizedStrings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// End of the main text story. The checks leave out whatever starts within 10 characters
        /// of it (the closing paragraph mark). A null document gives 0.
        /// </summary>
        public static int GetContentEnd(Document document)
        {
            if (document == null) return 0;
            return document.Content.End;
        }

        /// <summary>
        /// Clears the highlight in every story except the main text (headers, footers, notes, text
        /// boxes), following NextStoryRange through the linked ranges of each story type.
        /// </summary>
        public static void ClearStoryHighlights(Document document)
        {
            if (document == null) return;
            try
            {
                foreach (Range story in document.StoryRanges)
                {
                    if (story.StoryType == WdStoryType.wdMainTextStory) continue;
                    Range current = story;
                    while (current != null)
                    {
                        try { current.HighlightColorIndex = WdColorIndex.wdNoHighlight; } catch { }
                        current = current.NextStoryRange;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Start of the header table (the one holding the national title), found as
        /// WordDocumentFormatter.FormatHeaderTable finds it: the first table of two or more columns
        /// holding one of its four markers, else a first table of two or more columns starting in
        /// the first 500 characters. -1 when there is none.
        /// </summary>
        private static int FindHeaderTableStart(Document document)
        {
            try
            {
                foreach (Table table in document.Tables)
                {
                    if (table.Columns.Count < 2) continue;
                    string text = table.Range.Text ?? LocalizedStrings.A();
                    if (text.IndexOf(LocalizedStrings.cz(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(LocalizedStrings.DA(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(LocalizedStrings.Da(), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        text.IndexOf(LocalizedStrings.OZ(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return table.Range.Start;
                    }
                }
                if (document.Tables.Count >= 1 && document.Tables[1].Columns.Count >= 2 && document.Tables[1].Range.Start < 500)
                {
                    return document.Tables[1].Range.Start;
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// The body should keep one line spacing. Body paragraphs (outside tables, more than 45
        /// characters, not near the end) are grouped by rule and value; the first paragraph whose
        /// spacing differs from the most common one is reported, once per document.
        /// </summary>
        private static void CheckLineSpacing(Document document, List<RecordInfo> items)
        {
            try
            {
                int contentEnd = GetContentEnd(document);
                List<Paragraph> body = new List<Paragraph>();
                Dictionary<string, int> counts = new Dictionary<string, int>();
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    if (paragraph.Range.Start >= contentEnd - 10) break;
                    if (paragraph.Range.Tables.Count > 0 || IsExcludedRange(paragraph.Range, contentEnd)) continue;
                    if (CleanText(paragraph.Range.Text).Trim().Length <= 45) continue;
                    body.Add(paragraph);
                    string key = DescribeLineSpacing(paragraph);
                    counts[key] = counts.TryGetValue(key, out int count) ? count + 1 : 1;
                }
                if (counts.Count < 2) return;

                string common = null;
                foreach (var pair in counts)
                {
                    if (common == null || pair.Value > counts[common]) common = pair.Key;
                }
                foreach (Paragraph paragraph in body)
                {
                    string actual = DescribeLineSpacing(paragraph);
                    if (actual == common) continue;
                    string text = CleanText(paragraph.Range.Text).Trim();
                    items.Add(new RecordInfo(LocalizedStrings.U(), text.Length > 25 ? text.Substring(0, 25) : text, LocalizedStrings.LineSpacingLabel(), LocalizedStrings.LineSpacingMixed(), common, actual, LocalizedStrings.A(), paragraph.Range.Start, paragraph.Range.End));
                    break;
                }
            }
            catch { }
        }

        /// <summary>
        /// The line spacing of a paragraph as the report shows it: exactly n pt, single, or n lines.
        /// </summary>
        private static string DescribeLineSpacing(Paragraph paragraph)
        {
            switch (paragraph.LineSpacingRule)
            {
                case WdLineSpacing.wdLineSpaceExactly: return string.Format(LocalizedStrings.GW(), paragraph.LineSpacing);
                case WdLineSpacing.wdLineSpaceSingle: return LocalizedStrings.Gv();
                case WdLineSpacing.wdLineSpaceMultiple: return string.Format(LocalizedStrings.GV(), paragraph.LineSpacing / 12f);
                default: return paragraph.LineSpacingRule.ToString();
            }
        }

        /// <summary>
        /// The body of a form, from the paragraph after its title (titleIndex in topParagraphs) to
        /// the end of topParagraphs, is written at 13 to 14 pt. The first non-blank body paragraph
        /// outside tables whose size falls outside 12.5 to 14.5 pt is reported, once per form.
        /// </summary>
        private static void CheckTemplateBody(Document document, List<RecordInfo> issues, string text, List<Paragraph> topParagraphs, int titleIndex, string formType)
        {
            try
            {
                for (int i = titleIndex + 1; i < topParagraphs.Count; i++)
                {
                    Paragraph paragraph = topParagraphs[i];
                    string paragraphText = CleanText(paragraph.Range.Text).Trim();
                    if (string.IsNullOrEmpty(paragraphText) || paragraph.Range.Tables.Count > 0) continue;
                    float fontSize = GetFontSize(paragraph.Range, 14);
                    if (fontSize >= 12.5f && fontSize <= 14.5f) continue;
                    string excerpt = paragraphText.Length > 25 ? paragraphText.Substring(0, 25) : paragraphText;
                    issues.Add(new RecordInfo(LocalizedStrings.bN(), excerpt, LocalizedStrings.TemplateBodyLabel(), string.Format(LocalizedStrings.TemplateBodyFontSize(), formType), LocalizedStrings.kB(), string.Format(LocalizedStrings.Cr(), fontSize), LocalizedStrings.A(), paragraph.Range.Start, paragraph.Range.End));
                    break;
                }
            }
            catch { }
        }
    }
}
