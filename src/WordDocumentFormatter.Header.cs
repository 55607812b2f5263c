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
        /// Last step on a formatted header table: the divider lines anchored in its first row are
        /// removed and drawn again, placed as CaptionInserter's title blocks place them. The agency
        /// line (sized from the last agency line, 35 to 80 pt) hangs under the last line of cell
        /// (1,1) and the motto line under the last line of cell (1,2). In compact mode, or with a
        /// cover section, the agency block ends in its own separator line and only the motto line
        /// is drawn.
        /// </summary>
        public static void FinalizeHeaderTable(Document document, Table header)
        {
            if (document == null || header == null || header.Rows.Count < 1 || header.Columns.Count < 2) { return; }
            Cell agency = header.Cell(1, 1);
            Cell motto = header.Cell(1, 2);
            try
            {
                int rowStart = agency.Range.Start;
                int rowEnd = motto.Range.End;
                for (int k = document.Shapes.Count; k >= 1; k--)
                {
                    Shape shape = document.Shapes[k];
                    if (!DocumentChecker.IsDividerShape(shape)) { continue; }
                    int anchor = shape.Anchor.Start;
                    if (anchor >= rowStart && anchor <= rowEnd) { shape.Delete(); }
                }
            }
            catch
            { }
            try { document.Repaginate(); } catch { }

            bool compact = UserSettings.IsCompactMode() || DocumentChecker.HasCoverSection(document);
            if (!compact)
            {
                try
                {
                    int lastIndex;
                    Paragraph last = LastTextParagraph(agency, out lastIndex);
                    if (last != null)
                    {
                        float width = (float)Math.Round(Math.Max(35, Math.Min(80, StripLineBreaks(last.Range.Text).Length * 6.4f * 0.45f)));
                        float left = (agency.Width - agency.LeftPadding - agency.RightPadding - width) / 2f;
                        float top = MeasureCellHeight(header, agency, last, UserSettings.FontSizeHeading2() + 0.5f + 5f, Math.Max(0, lastIndex - 1) * 13.8f);
                        AddHorizontalLine(document, last.Range.Characters[1], width, 0.75f, Math.Max(0f, left), top);
                    }
                }
                catch
                { }
            }
            try
            {
                int lastIndex;
                Paragraph last = LastTextParagraph(motto, out lastIndex);
                if (last != null)
                {
                    // Compact: 205 pt, or the measured width between 150 and 250. Otherwise 158.5
                    // pt, or the measured width between 120 and 200.
                    float width = compact ? 205f : 158.5f;
                    float lineLeft, lineTop, lineWidth;
                    if (DocumentChecker.TryGetParagraphMetrics(last, out lineLeft, out lineTop, out lineWidth) &&
                        (compact ? lineWidth > 150f && lineWidth < 250f : lineWidth > 120f && lineWidth < 200f))
                    {
                        width = lineWidth;
                    }
                    float left = (motto.Width - motto.LeftPadding - motto.RightPadding - width) / 2f;
                    float top = compact
                        ? MeasureCellHeight(header, motto, last, UserSettings.FontSizeTable() + 0.5f + 5f, 0f)
                        : MeasureCellHeight(header, motto, last, UserSettings.FontSizeSubtitle() + 0.5f + 5f, 13.8f);
                    AddHorizontalLine(document, last.Range.Characters[1], width, 1.0f, Math.Max(0f, left), top);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The last paragraph of the cell with text, and its 1-based index among the cell's
        /// paragraphs; null when the cell has none.
        /// </summary>
        private static Paragraph LastTextParagraph(Cell cell, out int index)
        {
            index = 0;
            Paragraph last = null;
            int position = 0;
            foreach (Paragraph paragraph in cell.Range.Paragraphs)
            {
                position++;
                if (!string.IsNullOrEmpty(StripLineBreaks(paragraph.Range.Text)))
                {
                    last = paragraph;
                    index = position;
                }
            }
            return last;
        }

        /// <summary>
        /// True for the number line of a header: it starts with Strings.P() or Strings.p(), or
        /// matches Strings.rK(), as FormatHeaderTable tells it apart.
        /// </summary>
        private static bool IsNumberLine(string text)
        {
            return text.StartsWith(Strings.P(), StringComparison.OrdinalIgnoreCase) ||
                text.StartsWith(Strings.p(), StringComparison.OrdinalIgnoreCase) ||
                Regex.IsMatch(text, Strings.rK(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Styles a one-row header in compact mode, where row one holds everything. Left: agency
        /// lines before the content start plain at FontSizeTableHeader, later ones bold at
        /// FontSizeTableCell and a Strings.dR() line plain at 14 pt; then the number line upright
        /// at FontSizeSidebar and the lines after it italic at FontSizeLabel. Right: date lines
        /// (Strings.Di() and Strings.DJ()) italic at FontSizeLink, other lines bold at
        /// FontSizeTable with 6 pt after. FinalizeHeaderTable then redraws the divider.
        /// </summary>
        private static void FormatCompactHeaderTable(Table header)
        {
            try
            {
                Cell left = header.Cell(1, 1);
                Cell right = header.Cell(1, 2);
                List<Paragraph> lines = new List<Paragraph>();
                foreach (Paragraph paragraph in left.Range.Paragraphs)
                {
                    if (!string.IsNullOrEmpty(StripLineBreaks(paragraph.Range.Text))) { lines.Add(paragraph); }
                }
                int numberIndex = lines.FindIndex(paragraph => IsNumberLine(StripCellBreaks(paragraph.Range.Text)));
                int agencyCount = numberIndex >= 0 ? numberIndex : lines.Count;
                int contentStart = DocumentChecker.FindContentStart(lines.GetRange(0, agencyCount), true);
                for (int i = 0; i < lines.Count; i++)
                {
                    Paragraph paragraph = lines[i];
                    ApplyCenteredLayout(paragraph);
                    paragraph.Range.ParagraphFormat.SpaceAfter = 0f;
                    Font font = paragraph.Range.Font;
                    bool separator = StripLineBreaks(paragraph.Range.Text).Contains(Strings.dR());
                    bool bold = i < agencyCount && i >= contentStart && !separator;
                    font.Bold = bold ? 1 : 0;
                    if (!bold) { CaptionInserter.ResetRangeBold(paragraph.Range); }
                    font.Italic = i > agencyCount ? -1 : 0;
                    font.Size = separator ? 14f
                        : i < agencyCount ? (bold ? UserSettings.FontSizeTableCell() : UserSettings.FontSizeTableHeader())
                        : i == agencyCount ? UserSettings.FontSizeSidebar() : UserSettings.FontSizeLabel();
                }

                foreach (Paragraph paragraph in right.Range.Paragraphs)
                {
                    string text = StripLineBreaks(paragraph.Range.Text);
                    if (string.IsNullOrEmpty(text)) { continue; }
                    ApplyCenteredLayout(paragraph);
                    bool date = text.IndexOf(Strings.Di(), StringComparison.OrdinalIgnoreCase) >= 0 &&
                        text.IndexOf(Strings.DJ(), StringComparison.OrdinalIgnoreCase) >= 0;
                    Font font = paragraph.Range.Font;
                    font.Bold = date ? 0 : 1;
                    font.Italic = date ? -1 : 0;
                    font.Underline = WdUnderline.wdUnderlineNone;
                    font.Size = date ? UserSettings.FontSizeLink() : UserSettings.FontSizeTable();
                    paragraph.Range.ParagraphFormat.SpaceAfter = date ? 0f : 6f;
                }
                FinalizeHeaderTable(header.Range.Document, header);
            }
            catch
            { }
        }
}
}
