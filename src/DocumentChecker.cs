/*
 * Scans an open Word document for formatting problems and gathers them as RecordInfo items.
 * CollectItems is the entry point: it hands the list to FillItems, which reads the document text
 * once, builds a filter of table spans to skip, loads user settings and then runs the checks in a
 * fixed order while reporting progress. IsTargetTable and IsExcludedRange decide which tables and
 * ranges count as the recognised five-column table or otherwise fall outside the checks. Every
 * interop call is wrapped so that a Word error ends a step quietly instead of aborting the scan.
 */
using System;

namespace DocumentFormatting
{
    public partial class DocumentChecker
    {
        /// <summary>
        /// 72 points per inch divided by 25.4 mm per inch; for example, a 20 mm margin is about
        /// 56.7 points.
        /// </summary>
        public const float PointsPerMillimetre = 2.83465f;

        public static string CleanText(string text)
        {
            // Null or empty input returns A() rather than null, so callers can chain string calls
            // on the result.
            if (string.IsNullOrEmpty(text)) return DocumentStrings.LocalizedStrings.A();

            // Both a() and b() are replaced with B() before trimming, so the trim also removes any
            // B() left at either end.
            return text.Replace(DocumentStrings.LocalizedStrings.a(), DocumentStrings.LocalizedStrings.B()).Replace(DocumentStrings.LocalizedStrings.b(), DocumentStrings.LocalizedStrings.B()).Trim();
        }

        /// <summary>
        /// Matches only a table with exactly five columns whose first header cell contains C() and
        /// whose second contains c() or D().
        /// </summary>
        public static bool IsTargetTable(Microsoft.Office.Interop.Word.Table table)
        {
            if (table == null) return false;
            // Any exception from Word, such as a cell that cannot be reached in a merged layout,
            // falls through to false.
            try
            {
                if (table.Columns.Count == 5)
                {
                    var firstCell = table.Cell(1, 1).Range.Text;
                    var secondCell = table.Cell(1, 2).Range.Text;
                    if (firstCell != null && secondCell != null)
                    {
                        if (firstCell.Contains(DocumentStrings.LocalizedStrings.C()))
                        {
                            if (secondCell.Contains(DocumentStrings.LocalizedStrings.c()) || secondCell.Contains(DocumentStrings.LocalizedStrings.D()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A negative endPosition means "not given", and the content end is then looked up from the
        /// range's own document.
        /// </summary>
        public static bool IsExcludedRange(Microsoft.Office.Interop.Word.Range range, int endPosition = -1)
        {
            if (range == null) return false;
            try
            {
                if (endPosition < 0)
                    endPosition = GetContentEnd(range.Document);
                // Ranges that start within 10 characters of the end are excluded; with an end of
                // 500, a range starting at 490 returns true.
                if (range.Start >= endPosition - 10)
                    return true;
                var text = range.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    if (text.Contains(DocumentStrings.LocalizedStrings.E()) || text.StartsWith(DocumentStrings.LocalizedStrings.e()) || text.StartsWith(DocumentStrings.LocalizedStrings.F()))
                    {
                        return true;
                    }
                }
                // For a range inside a table, Tables[1] is the first table holding it, and the
                // range is excluded when that table matches IsTargetTable.
                if ((bool)range.get_Information(Microsoft.Office.Interop.Word.WdInformation.wdWithInTable))
                {
                    var table = range.Tables[1];
                    if (IsTargetTable(table))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// A null document yields an empty list instead of an exception; maxFigures is only used
        /// when fullCheck is true.
        /// </summary>
        public static System.Collections.Generic.List<RecordInfo> CollectItems(Microsoft.Office.Interop.Word.Document document, bool fullCheck = false, int maxFigures = 5, System.Action<int, string> progress = null)
        {
            var items = new System.Collections.Generic.List<RecordInfo>();
            if (document == null) return items;
            FillItems(document, items, fullCheck, maxFigures, progress);
            return items;
        }
        private static System.Predicate<string> headingMatcher;
        private static void FillItems(Microsoft.Office.Interop.Word.Document document, System.Collections.Generic.List<RecordInfo> items, bool fullCheck, int maxFigures = 5, System.Action<int, string> progress = null)
        {
            var documentText = DocumentStrings.LocalizedStrings.A();
            // The document text is read once here and passed to several checks, so they all work
            // from the same snapshot.
            try { documentText = document.Content.Text ?? DocumentStrings.LocalizedStrings.A(); } catch { }

            var rangeFilter = new RangeFilter();
            rangeFilter.Ranges = new System.Collections.Generic.List<System.Tuple<int, int>>();
            // The start and end of every table that is not the recognised table are recorded; if
            // Word fails partway through, the spans gathered so far are kept.
            try
            {
                for (int i = 1; i <= document.Tables.Count; i++)
                {
                    var table = document.Tables[i];
                    if (!IsTargetTable(table)) rangeFilter.Ranges.Add(System.Tuple.Create(table.Range.Start, table.Range.End));
                }
            }
            catch { }
            // The blank-paragraph and formatting checks receive this predicate so they can skip
            // positions inside those table spans.
            var skipCheck = new System.Func<int, bool>(rangeFilter.InRange);

            // Settings are loaded before any check runs so that the checks can rely on them.
            UserSettings.EnsureLoaded(true);

            if (progress != null) progress(5, DocumentStrings.LocalizedStrings.f());
            CheckPageMargins(document, items);
            CheckTrailingEmptyPage(document, items);

            CheckBlankParagraphRuns(document, items, skipCheck, documentText);
            if (progress != null) progress(15, DocumentStrings.LocalizedStrings.G());
            CheckTableWidths(document, items);

            CheckRangeFormatting(document, items, fullCheck);
            if (progress != null) progress(30, DocumentStrings.LocalizedStrings.g());
            CollectNumberedIssues(document, items, documentText);
            CollectBlockIssues(document, items, documentText);
            if (progress != null) progress(45, DocumentStrings.LocalizedStrings.H());
            CollectFormattingIssues(document, items, skipCheck, documentText);
            if (progress != null) progress(60, DocumentStrings.LocalizedStrings.h());
            CheckAppendix(document, items, documentText);
            CheckTableHeadings(document, items, documentText);
            CheckCitations(document, items);
            if (progress != null) progress(75, DocumentStrings.LocalizedStrings.I());
            CheckLineSpacing(document, items);
            ScanDocument(document, items, documentText);
            if (progress != null) progress(85, DocumentStrings.LocalizedStrings.i());
            CheckFormTypeRules(document, items, documentText);
            if (progress != null) progress(90, DocumentStrings.LocalizedStrings.J());
            CheckFontConsistency(document, items);

            // The figure-layout check runs only on a full check; progress stops at 98 either way.
            if (fullCheck)
            {
                if (progress != null) progress(95, DocumentStrings.LocalizedStrings.j());
                ValidateFigureLayout(document, items, maxFigures);
            }
            if (progress != null) progress(98, DocumentStrings.LocalizedStrings.K());
        }
    }
}
