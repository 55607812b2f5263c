using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace DocumentFormatting
{
    public static partial class CaptionInserter
    {
        /// <summary>
        /// Moves the insertion point to where a new header table may go: a missing range becomes
        /// the start of the document, a selection collapses to its start so Tables.Add replaces no
        /// text, and a point inside a table moves to a new empty paragraph after that table (the
        /// same step the notice block takes). If a step fails, the range is left as it was.
        /// </summary>
        private static void AdjustInsertionRange(Application application, Document document, ref Range range)
        {
            try
            {
                if (range == null) range = (application != null && application.Selection != null) ? application.Selection.Range : document.Range(0, 0);
                if (range.Start != range.End) range.Collapse(WdCollapseDirection.wdCollapseStart);
                object inTable = range.get_Information(WdInformation.wdWithInTable);
                if (inTable != null && (bool)inTable)
                {
                    Range afterTable = range.Tables[1].Range;
                    afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                    afterTable.InsertParagraphAfter();
                    afterTable.Collapse(WdCollapseDirection.wdCollapseEnd);
                    range = afterTable;
                }
            }
            catch { }
        }
    }
}
