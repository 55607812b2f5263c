/*
 * Tests the public commands of DocumentFormatter against Word documents built with Docs.New. Each
 * test sets up paragraphs, tables, selections or colours, runs one or more commands, and then
 * checks the document's text and formatting together with the messages the command showed. Run
 * opens a Dialogs scope around a command so that its message boxes are answered and their texts
 * are captured. AddTable appends a table after a new paragraph at the end of the document. Text
 * and FindAll read paragraph text and walk a form's controls. Expected message texts come from
 * LocalizedStrings through the alias S.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormatting;
using Xunit;
using S = DocumentStrings.LocalizedStrings;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>DocumentFormatter's public commands, called as a caller of the library calls them.</summary>
    public class DocumentFormatterTests
    {
        /// <summary>Runs a command, answering its message boxes with OK, and gives what they said.</summary>
        private static string[] Run(Action command, Action<Form> answer = null)
        {
            // The Dialogs scope must be open before the command starts, so that boxes shown while
            // it runs are intercepted. A given answer callback decides how each form is closed.
            using (var d = new Dialogs(answer))
            {
                command();
                // Seen is read inside the using block, before the Dialogs object is disposed.
                return d.Seen.ToArray();
            }
        }

        private static Word.Table AddTable(Word.Document doc, params string[][] rows)
        {
            // This is the collapsed range just before the final paragraph mark. Inserting a
            // paragraph there puts the table in a new paragraph instead of on the document's last
            // text line.
            var end = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
            end.InsertParagraphBefore();
            // The range is computed again because Content.End moved after the insert. Table size
            // comes from the row count and from the length of rows[0], so at least one row is
            // needed and no row may be longer than the first.
            var table = doc.Tables.Add(doc.Range(doc.Content.End - 1, doc.Content.End - 1), rows.Length, rows[0].Length);
            // Word's Cell indexes start at 1, hence r + 1 and c + 1.
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) table.Cell(r + 1, c + 1).Range.Text = rows[r][c];
            return table;
        }

        /// <summary>
        /// Strips the paragraph mark and the end-of-cell mark, so assertions compare only visible
        /// text.
        /// </summary>
        private static string Text(Word.Paragraph p) => p.Range.Text.TrimEnd('\r', '\a');

        /// <summary>
        /// Depth-first walk over every descendant control, each yielded before its children. The
        /// root itself is not included.
        /// </summary>
        private static IEnumerable<Control> FindAll(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(FindAll(c)));

        [Fact]
        public void DefaultsFitWideTablesAndEverySectionGetsACentredPageNumberRestartingAtItsAppendix()
        {
            // The second paragraph starts with the appendix heading, so FormatSectionsAndHeaders
            // has exactly one appendix to split the document at.
            var doc = Docs.New("Nội dung văn bản", S.AppendixHeading() + " I", "Danh mục");
            var table = AddTable(doc, new[] { "a", "b" });
            // Two 400-point cells make the row far wider than the text area, so
            // ApplyDocumentDefaults has to shrink them.
            foreach (Word.Cell cell in table.Rows[1].Cells) cell.Width = 400f;
            DocumentFormatter.ApplyDocumentDefaults(doc);
            var page = doc.Sections[1].PageSetup;
            // The two columns together must equal the text width minus one point, to two decimal
            // places. For example, a page width of 595 with margins of 85 and 57 would give 595 −
            // 85 − 57 − 1 = 452.
            Assert.Equal(page.PageWidth - page.LeftMargin - page.RightMargin - 1f, table.Columns[1].Width + table.Columns[2].Width, 2);
            Assert.Equal(Word.WdRowAlignment.wdAlignRowCenter, table.Rows.Alignment);

            // A first-page header and a PAGE field in the primary footer are planted so the test
            // can show that the command clears existing header and footer content.
            doc.Sections[1].Headers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.Text = "Trang đầu";
            var footer = doc.Sections[1].Footers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
            footer.Range.Fields.Add(footer.Range, Word.WdFieldType.wdFieldPage);
            // The only message expected is the notice that page numbering was restarted.
            Assert.Equal(new[] { S.PageNumbersRestarted() }, Run(() => DocumentFormatter.FormatSectionsAndHeaders(doc, doc.Application)));
            // The footer's page field has been removed; after the command, numbering lives only in
            // the header.
            Assert.Equal(0, footer.Range.Fields.Count);
            // A section break now stands before the appendix, whose numbering starts again at 1.
            Assert.Equal(2, doc.Sections.Count);
            // Section 2 begins with the appendix heading text, which shows the break falls
            // directly before that paragraph.
            Assert.StartsWith(S.AppendixHeading(), doc.Sections[2].Range.Text);
            foreach (Word.Section section in doc.Sections)
            {
                // Word reports true as -1. Every section keeps a distinct first page, and that
                // page's header holds nothing but its paragraph mark.
                Assert.Equal(-1, section.PageSetup.DifferentFirstPageHeaderFooter);
                Assert.Equal("\r", section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage].Range.Text);
                var header = section.Headers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                // The primary header shows the field result "1" in each section, because the
                // appendix restarts its count.
                Assert.Equal("1\r", header.Range.Text);
                Assert.Equal(1, header.Range.Fields.Count);
                Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, header.Range.ParagraphFormat.Alignment);
                // The header's font size follows UserSettings.FontScale.
                Assert.Equal(UserSettings.FontScale(), header.Range.Font.Size);
            }
        }

        [Fact]
        public void TrailingEmptyParagraphsAreRemovedAndTheOthersKept()
        {
            // Paragraphs 4 to 6 are empty or contain only a space, and together form the trailing
            // run. The empty second paragraph lies between text paragraphs and must survive.
            var doc = Docs.New("Một", "", "Hai", "", " ", "");
            Assert.Equal(new[] { S.EmptyParagraphsRemoved() }, Run(() => DocumentFormatter.RemoveTrailingEmptyParagraphs(doc, doc.Application)));
            Assert.Equal("Một\r\rHai\r", doc.Content.Text);
            // Even when every paragraph is empty, one paragraph mark stays, because Word always
            // keeps the final one.
            doc = Docs.New("", "");
            Run(() => DocumentFormatter.RemoveTrailingEmptyParagraphs(doc, doc.Application));
            Assert.Equal("\r", doc.Content.Text);
        }

        [Fact]
        public void KeepWithNextIsSetOnTheSelectedParagraphsOnly()
        {
            var doc = Docs.New("Tiêu đề", "Dòng đầu", "Nội dung");
            // The selection runs from inside paragraph 1 to three characters into paragraph 2. It
            // touches paragraphs 1 and 2 but not paragraph 3.
            doc.Range(2, doc.Paragraphs[2].Range.Start + 3).Select();
            Assert.Equal(new[] { S.KeepWithNextDone() }, Run(() => DocumentFormatter.EnableKeepWithNext(doc.Application, doc)));
            // Only the touched paragraphs get KeepWithNext, which Word reports as -1.
            Assert.Equal(new[] { -1, -1, 0 }, doc.Paragraphs.Cast<Word.Paragraph>().Select(p => p.KeepWithNext));
        }

        [Fact]
        public void CharacterSpacingStepsAddUpOnTheSelectionAndResetPutsItBack()
        {
            var doc = Docs.New("Tên cơ quan ban hành");
            var app = doc.Application;
            doc.Range(0, 3).Select();
            // Each step adds to the current spacing: 0.5 + 0.5 − 0.25 = 0.75 points on the
            // selected characters.
            DocumentFormatter.AdjustCharacterSpacing(app, 0.5f, false);
            DocumentFormatter.AdjustCharacterSpacing(app, 0.5f, false);
            DocumentFormatter.AdjustCharacterSpacing(app, -0.25f, false);
            Assert.Equal(0.75f, doc.Range(0, 3).Font.Spacing);
            // Text outside the selection keeps zero spacing.
            Assert.Equal(0f, doc.Range(3, 10).Font.Spacing);
            // With reset set to true, spacing is zero across the whole document afterwards. The
            // result is reported on the status bar, not in a message box.
            DocumentFormatter.AdjustCharacterSpacing(app, 0f, true);
            Assert.Equal(0f, doc.Content.Font.Spacing);
            Assert.Equal(S.SpacingReset(), app.StatusBar);
        }

        [Fact]
        public void TablesGetTheirHeadingRowsRowNumbersAndPadding()
        {
            var doc = Docs.New("Bảng kê");
            var app = doc.Application;
            // The first table's first column is headed STT and has empty cells below the heading.
            // The second table has ordinary contents.
            var first = AddTable(doc, new[] { "STT", "Tên", "Số lượng" }, new[] { "", "Bút", "12" }, new[] { "", "Vở", "1.500" });
            var second = AddTable(doc, new[] { "Mục", "Ghi chú" }, new[] { "x", "a" }, new[] { "y", "b" });
            // The cursor sits in the first table. After FormatTables, only that table's first row
            // is a heading row; the second table's first row is not.
            first.Cell(2, 2).Range.Select();
            Assert.Equal(new[] { S.TablesFormatted() }, Run(() => DocumentFormatter.FormatTables(doc, app)));
            Assert.Equal(-1, first.Rows[1].HeadingFormat);
            // The heading row may not break across pages, and its text is bold and centred.
            Assert.Equal(0, first.Rows[1].AllowBreakAcrossPages);
            Assert.Equal(-1, first.Rows[1].Range.Font.Bold);
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, first.Rows[1].Range.ParagraphFormat.Alignment);
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, first.Cell(3, 1).Range.ParagraphFormat.Alignment);
            Assert.Equal(Word.WdRowAlignment.wdAlignRowCenter, first.Rows.Alignment);
            Assert.Equal(0, second.Rows[1].HeadingFormat);

            // MarkTableHeadingRows then marks the second table's first row as a heading row and
            // leaves its second row unchanged.
            Assert.Equal(new[] { S.HeadingRowsMarked() }, Run(() => DocumentFormatter.MarkTableHeadingRows(doc, app)));
            Assert.Equal(new[] { -1, 0 }, new[] { second.Rows[1].HeadingFormat, second.Rows[2].HeadingFormat });

            // With the cursor now in the second table, numbering replaces x and y in its first
            // column with 1 and 2 and keeps the heading cell "Mục".
            second.Cell(3, 2).Range.Select();
            Assert.Equal(new[] { S.RowsNumberedMessage() }, Run(() => DocumentFormatter.NumberTableRows(doc, app)));
            Assert.Equal(new[] { "Mục", "1", "2" }, Enumerable.Range(1, 3).Select(r => second.Cell(r, 1).Range.Text.TrimEnd('\r', '\a')));
            Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, second.Cell(3, 1).Range.ParagraphFormat.Alignment);

            // Padding is applied to both tables: 2 points at the top and bottom, 4 at the left and
            // right.
            Assert.Equal(new[] { S.PaddingApplied() }, Run(() => DocumentFormatter.SetTablePadding(doc, app)));
            foreach (var table in new[] { first, second })
                Assert.Equal(new[] { 2f, 2f, 4f, 4f }, new[] { table.TopPadding, table.BottomPadding, table.LeftPadding, table.RightPadding });

            // Only CountTables' message is checked here.
            Assert.Equal(new[] { S.TablesCounted() }, Run(() => DocumentFormatter.CountTables(doc, app)));
        }

        [Fact]
        public void NumberingFollowsTheSelectedParagraphsColourAndClearsItsMark()
        {
            var doc = Docs.New("Mục một", "Ghi chú đỏ", "Mục hai", "Đoạn thường");
            var app = doc.Application;
            // MoveEnd(-1) leaves each paragraph mark unhighlighted. Paragraphs 1 and 3 must still
            // be detected as coloured.
            foreach (int i in new[] { 1, 3 }) { var r = doc.Paragraphs[i].Range; r.MoveEnd(Word.WdUnits.wdCharacter, -1); r.HighlightColorIndex = Word.WdColorIndex.wdYellow; }
            doc.Paragraphs[2].Range.Font.Color = Word.WdColor.wdColorRed;
            // GetParagraphColor returns both HighlightColor and FontColor. Paragraph 1 reports its
            // highlight and paragraph 2 its red font.
            var yellow = DocumentFormatter.GetParagraphColor(doc.Paragraphs[1], doc);
            Assert.Equal(Word.WdColorIndex.wdYellow, yellow.HighlightColor);
            Assert.Equal(Word.WdColor.wdColorRed, DocumentFormatter.GetParagraphColor(doc.Paragraphs[2], doc).FontColor);
            // A red font counts as a colour mark, just as a highlight does. Only the plain fourth
            // paragraph has neither.
            Assert.Equal(new[] { true, true, true, false }, doc.Paragraphs.Cast<Word.Paragraph>().Select(p => DocumentFormatter.HasParagraphColor(p, doc)));

            // With a null style, numbering follows the colour of the paragraph at the selection,
            // which is yellow here. Yellow paragraphs 1 and 3 are numbered 1 and 2, and red
            // paragraph 2 is skipped.
            Assert.Equal(new[] { S.ColorNumberingDone() }, Run(() => DocumentFormatter.ApplyParagraphNumbering(app, doc, null)));
            Assert.Equal(new[] { "1" + S.LabelSuffix() + "Mục một", "Ghi chú đỏ", "2" + S.LabelSuffix() + "Mục hai", "Đoạn thường" }, doc.Paragraphs.Cast<Word.Paragraph>().Select(Text));
            // After numbering, highlighting is gone from the whole content and ScreenUpdating is
            // true again.
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, doc.Content.HighlightColorIndex);
            Assert.True(app.ScreenUpdating);

            // ClearParagraphColor is given the colour that GetParagraphColor read, here the red
            // font, and removes it.
            DocumentFormatter.ClearParagraphColor(doc.Paragraphs[2], DocumentFormatter.GetParagraphColor(doc.Paragraphs[2], doc), doc);
            Assert.False(DocumentFormatter.HasParagraphColor(doc.Paragraphs[2], doc));

            // With no colour mark every non-empty paragraph is numbered, here in letters.
            doc = Docs.New("Căn cứ", "", "Xét đề nghị");
            // With LetterStyle, the empty paragraph gets no label and uses up no letter, so the
            // third paragraph becomes b.
            Assert.Equal(new[] { S.NumberingDone() }, Run(() => DocumentFormatter.ApplyParagraphNumbering(doc.Application, doc, S.LetterStyle())));
            Assert.Equal(new[] { "a" + S.LabelSuffix() + "Căn cứ", "", "b" + S.LabelSuffix() + "Xét đề nghị" }, doc.Paragraphs.Cast<Word.Paragraph>().Select(Text));
        }

        [Fact]
        public void HeadingsMatchingThePatternAreBoldedWholeOrAtTheirMatch()
        {
            // The heading pattern is a key of the hidden table (without the keyword's slot): a
            // paragraph holding that key matches.
            string heading = S.HeadingPatternFormat();
            // Paragraphs 1 and 3 contain the heading key followed by other text; paragraph 2 does
            // not.
            var doc = Docs.New(heading + " Quy định chung", "Nội dung", heading + " Điều khoản thi hành");
            var app = doc.Application;
            // With true as the last argument, only the matched key is bold and the rest of each
            // paragraph stays plain, as the five ranges checked below show.
            Assert.Equal(new[] { S.BoldResultFormat() }, Run(() => DocumentFormatter.BoldHeadingParagraphs(doc, app, true)));
            int first = doc.Paragraphs[1].Range.End, third = doc.Paragraphs[3].Range.Start;
            Assert.Equal(new[] { -1, 0, 0, -1, 0 }, new[] { doc.Range(0, heading.Length), doc.Range(heading.Length, first), doc.Paragraphs[2].Range,
                doc.Range(third, third + heading.Length), doc.Range(third + heading.Length, doc.Content.End) }.Select(r => r.Font.Bold));
            // With false, each matching paragraph is bolded whole. Paragraphs 1 and 3 come out
            // fully bold and paragraph 2 stays plain.
            Assert.Equal(new[] { S.BoldResultFormat() }, Run(() => DocumentFormatter.BoldMatchingParagraphs(doc, app, "Điều", false)));
            Assert.Equal(new[] { -1, 0, -1 }, doc.Paragraphs.Cast<Word.Paragraph>().Select(p => p.Range.Font.Bold));
        }

        [Fact]
        public void CompoundWordsRunOnlyWithTheWordListBesideTheAddIn()
        {
            // The word list is looked for next to the library's assembly, under the name given by
            // DictionaryFileName.
            string list = Path.Combine(Path.GetDirectoryName(typeof(DocumentFormatter).Assembly.Location), S.DictionaryFileName());
            // Deleting the file first guarantees that the missing-list case is what runs.
            File.Delete(list);
            var doc = Docs.New("Vănbản hànhchính");
            Assert.Equal(new[] { S.DictionaryMissing() }, Run(() => DocumentFormatter.SplitCompoundWords(doc, doc.Application)));
            // Found where the code looks, the list lets the command run; the words themselves are
            // found by a pattern of the hidden table.
            try
            {
                // The finally block deletes the list again, so no other test finds it.
                File.WriteAllLines(list, new[] { "văn", "bản", "hành", "chính" });
                Assert.Equal(new[] { S.WordsSplit() }, Run(() => DocumentFormatter.SplitCompoundWords(doc, doc.Application)));
            }
            finally { File.Delete(list); }
        }

        [Fact]
        public void TextCaseAndDiacriticsChangeTheSelectionOrTheConfirmedDocument()
        {
            var doc = Docs.New("hà nội mùa thu", "Đường Láng");
            var app = doc.Application;
            // Selects the 14 characters of the first paragraph without its paragraph mark.
            doc.Range(0, 14).Select();
            DocumentFormatter.ChangeTextCase(app, S.CaseUpper());
            Assert.Equal("HÀ NỘI MÙA THU", Text(doc.Paragraphs[1]));
            // Title case starts from the upper-cased text and lowers every letter but the first of
            // each word.
            DocumentFormatter.ChangeTextCase(app, S.CaseTitle());
            Assert.Equal("Hà Nội Mùa Thu", Text(doc.Paragraphs[1]));
            Assert.Equal(S.CaseChanged(), app.StatusBar);

            // Đ becomes D and the tone marks are dropped.
            Assert.Equal("Duong Lang", DocumentFormatter.RemoveDiacritics("Đường Láng"));
            // The selection still covers paragraph 1, so only that paragraph changes.
            Assert.Equal(new[] { S.DiacriticsRemovedSelection() }, Run(() => DocumentFormatter.RemoveDiacriticsFromSelection(app)));
            Assert.Equal("Ha Noi Mua Thu\rĐường Láng\r", doc.Content.Text);
            // An empty selection makes the command ask whether to process the whole document.
            // Answering No leaves the document as it was.
            doc.Range(0, 0).Select();
            Run(() => DocumentFormatter.RemoveDiacriticsFromSelection(app), f => { f.DialogResult = DialogResult.No; f.Close(); });
            Assert.Equal("Ha Noi Mua Thu\rĐường Láng\r", doc.Content.Text);
            AddTable(doc, new[] { "Ngày", "Tháng" });
            // Answering Yes processes the whole document, including table cells.
            Run(() => DocumentFormatter.RemoveDiacriticsFromSelection(app), f => { f.DialogResult = DialogResult.Yes; f.Close(); });
            Assert.Equal("Ha Noi Mua Thu", Text(doc.Paragraphs[1]));
            Assert.Equal("Duong Lang", Text(doc.Paragraphs[2]));
            Assert.Equal("Ngay", doc.Tables[1].Cell(1, 1).Range.Text.TrimEnd('\r', '\a'));
        }

        [Fact]
        public void NormalizeSpacingRewritesOnlyItsPatternAndKeepsTheTables()
        {
            var doc = Docs.New("Tổng 1.234,5 đồng");
            // A number already in the expected form does not match the pattern, so the text is
            // unchanged and the message says so.
            Assert.Equal(new[] { S.SpacingUnchanged() }, Run(() => DocumentFormatter.NormalizeSpacing(doc, doc.Application)));
            Assert.Equal("Tổng 1.234,5 đồng\r", doc.Content.Text);

            // The hidden pattern matches its own key, which has no groups.
            doc = Docs.New("Tổng " + S.NumberSpacingPattern() + " đồng");
            // The table's "Ngày" cell must come out untouched after the rewrite.
            AddTable(doc, new[] { "Số", "Ngày" });
            Assert.Equal(new[] { S.SpacingNormalized() }, Run(() => DocumentFormatter.NormalizeSpacing(doc, doc.Application)));
            Assert.Equal("Tổng " + S.NumberDecimalMark() + " đồng", Text(doc.Paragraphs[1]));
            Assert.Equal("Ngày", doc.Tables[1].Cell(1, 2).Range.Text.TrimEnd('\r', '\a'));
        }

        [Fact]
        public void SavingUnderAGeneratedNameSuggestsItAndSavesWhereTheUserChose()
        {
            var doc = Docs.New("Số: 12/QĐ-UBND", "Ngày 5 tháng 3 năm 2024", "V/v kế hoạch năm");
            // A unique temporary path keeps repeated or parallel runs from colliding.
            string path = Path.Combine(Path.GetTempPath(), "formatter-save-" + Guid.NewGuid().ToString("N") + ".docx");
            string suggested = null;
            // The callback sees every form. The save dialog is recognised by a combo box whose
            // text equals FileNameFormat; any other form is closed with OK.
            var seen = Run(() => DocumentFormatter.SaveDocumentWithGeneratedName(doc, doc.Application), f =>
            {
                var name = FindAll(f).OfType<ComboBox>().FirstOrDefault(c => c.Text == S.FileNameFormat());
                if (name == null) { f.DialogResult = DialogResult.OK; return; }
                suggested = name.Text;
                // Entering the full path and pressing Save plays the part of the user's choice.
                name.Text = path;
                FindAll(f).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            try
            {
                Assert.Equal(S.FileNameFormat(), suggested);
                // Mono's save dialog, then the message naming the saved file.
                Assert.Equal(new[] { "DialogForm", S.SavedPrefix() + Path.GetFileName(path) }, seen);
                // The document is now stored at the chosen path, and reopening it in a new
                // application shows the same text.
                Assert.Equal(path, doc.FullName);
                Assert.Equal(doc.Content.Text, new Word.Application().Documents.Open(path).Content.Text);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void ViewOptionsAndRevisionModesApplyWhatTheyName()
        {
            var doc = Docs.New("Nội dung thứ nhất.", "", "Nội dung thứ hai.", "Đoạn cuối của văn bản này.");
            var app = doc.Application;
            var view = app.ActiveWindow.View;
            // Each known option name sets its view flag, while an unknown name such as "other"
            // changes nothing.
            DocumentFormatter.SetViewOption(app, S.ViewTextBoundaries(), true);
            DocumentFormatter.SetViewOption(app, S.ViewCropMarks(), false);
            DocumentFormatter.SetViewOption(app, S.ViewShowAll(), true);
            DocumentFormatter.SetViewOption(app, "other", false);
            Assert.Equal(new[] { true, false, true }, new[] { view.ShowTextBoundaries, view.ShowCropMarks, view.ShowAll });

            // An unknown mode shows no message and leaves all four paragraphs in place.
            Assert.Empty(Run(() => DocumentFormatter.ApplyRevisionOptions(doc, app, "other")));
            Assert.Equal(4, doc.Paragraphs.Count);
            // Cleanup removes the empty second paragraph, leaving three paragraphs.
            Assert.Equal(new[] { S.FixDone() }, Run(() => DocumentFormatter.ApplyRevisionOptions(doc, app, S.FixModeCleanup())));
            Assert.Equal(3, doc.Paragraphs.Count);
            // A null document produces a message instead of an exception.
            Assert.Equal(new[] { S.NoDocumentForFix() }, Run(() => DocumentFormatter.ApplyRevisionOptions(null, app, S.FixModeCleanup())));
        }
    }
}
