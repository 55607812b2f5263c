/*
 * Drives the add-in's check, automatic fix, undo and clear-highlight ribbon callbacks against live
 * Word documents, and tests the checker, formatter and picker rules behind them. Most tests first
 * set the global mode through UserSettings.CurrentMode, because the rules read it: the margin test
 * gets different labels under NĐ 13 and NĐ 30 for the same page. Sample builds a document whose
 * only faults sit in paragraph 1, and Connect readies the add-in before any callback runs. A
 * Dialogs scope answers each modal window a callback opens and records it in Seen. Labels and
 * Highlighted read the results back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALNELOR.TheThucVanBan;
using DocumentFormatting;
using Xunit;
using S = DocumentStrings.LocalizedStrings;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>Check the document, fix automatically, undo the fix, clear the highlights, and the rules they rest on.</summary>
    public class CheckAndFixTests
    {
        /// <summary>
        /// Millimetres to points: SetMargins multiplies each side by this, so a 30 mm left margin
        /// is stored as 30 * Mm points.
        /// </summary>
        private const float Mm = UserSettings.PointsPerMillimetre;

        /// <summary>
        /// Runs OnConnection, CTPFactoryAvailable and OnRibbonLoad in the order a host would call
        /// them, so the returned add-in has its application, pane factory and ribbon before a
        /// callback is clicked.
        /// </summary>
        private static DALNELORAddin Connect(Word.Application app)
        {
            var addin = new DALNELORAddin();
            // OnConnection takes its custom array by ref, so an empty array is passed through a
            // local.
            Array custom = new object[0];
            addin.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.CTPFactoryAvailable(new Microsoft.Office.Core.CTPFactory());
            addin.OnRibbonLoad(new TestRibbon());
            return addin;
        }

        /// <summary>Three body paragraphs laid out to the NĐ 30 rules, except the first: 11 pt and no first-line indent.</summary>
        private static Word.Document Sample()
        {
            // The sentences are kept long: the font-size test shows a short 11 pt paragraph is not
            // reported, so a short first paragraph would hide the fault this sample relies on.
            var doc = Docs.New("Nội dung thứ nhất của văn bản này được viết với cỡ chữ nhỏ hơn quy định.",
                "Nội dung thứ hai của văn bản này được trình bày đúng theo thể thức quy định.",
                "Nội dung thứ ba của văn bản này cũng được trình bày đúng theo thể thức chung.");
            // These are the margins the margin test accepts under both modes, so the sample raises
            // no margin labels and every issue comes from paragraph 1.
            SetMargins(doc, 20, 20, 30, 15);
            foreach (Word.Paragraph p in doc.Paragraphs)
            {
                p.Alignment = Word.WdParagraphAlignment.wdAlignParagraphJustify;
                // A first-line indent of 1 cm, in points.
                p.FirstLineIndent = WordDocumentFormatter.PointsPerCentimetre;
                p.LineSpacingRule = Word.WdLineSpacing.wdLineSpaceExactly;
                p.LineSpacing = 18f;
                p.SpaceAfter = 6f;
            }
            // Set after the loop so the loop's indent does not overwrite the fault in paragraph 1.
            doc.Paragraphs[1].Range.Font.Size = 11;
            doc.Paragraphs[1].FirstLineIndent = 0;
            return doc;
        }

        private static void SetMargins(Word.Document doc, float top, float bottom, float left, float right)
        {
            var ps = doc.Sections[1].PageSetup;
            ps.TopMargin = top * Mm; ps.BottomMargin = bottom * Mm; ps.LeftMargin = left * Mm; ps.RightMargin = right * Mm;
        }

        /// <summary>
        /// Tests each one-character range from offset 0 up to Content.End and returns the offsets
        /// that carry any highlight, so an empty list means the main text has none. Header text is
        /// outside this range and is checked separately.
        /// </summary>
        private static List<int> Highlighted(Word.Document doc) =>
            Enumerable.Range(0, doc.Content.End).Where(i => doc.Range(i, i + 1).HighlightColorIndex != Word.WdColorIndex.wdNoHighlight).ToList();

        /// <summary>
        /// Keeps only the wanted labels but in CollectItems' order, so array assertions also fix
        /// the order, e.g. S.GQ() before S.GS().
        /// </summary>
        private static string[] Labels(Word.Document doc, params string[] wanted) =>
            DocumentChecker.CollectItems(doc).Select(i => i.Label()).Where(wanted.Contains).ToArray();

        [Fact]
        public void CheckFindsTheFaultyParagraphAndHighlightsItWithoutChangingIt()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Sample();
            var first = doc.Paragraphs[1].Range;
            string text = doc.Content.Text;
            var issues = DocumentChecker.CollectItems(doc);
            // Single also proves the S.GS() label is reported exactly once; it must span paragraph
            // 1 from start to end.
            var indent = issues.Single(i => i.Label() == S.GS());
            Assert.Equal(new[] { first.Start, first.End }, new[] { indent.Start(), indent.End() });
            // Both issues found in paragraph 1 carry the same code.
            Assert.Equal(indent.Code(), issues.Single(i => i.Label() == S.GQ()).Code());
            Assert.All(issues, i => Assert.True(i.End() <= first.End));

            // Cancelling the picker applies no fix, so the check leaves only highlights behind.
            using (var dialogs = new Dialogs(f => f.DialogResult = System.Windows.Forms.DialogResult.Cancel))
            {
                Connect(doc.Application).OnSoatLoiClicked(new TestControl("btnSoatLoi"));
                Assert.Equal(new[] { "PickerForm" }, dialogs.Seen);
            }
            // The font record marks the first 20 characters of the faulty paragraph.
            Assert.Equal(Enumerable.Range(0, 20), Highlighted(doc));
            Assert.Equal(Word.WdColorIndex.wdYellow, doc.Range(0, 20).HighlightColorIndex);
            // The check must not alter the text, the 11 pt size, the zero indent or the status
            // bar.
            Assert.Equal(text, doc.Content.Text);
            Assert.Equal(11f, first.Font.Size);
            Assert.Equal(0f, doc.Paragraphs[1].FirstLineIndent);
            Assert.Equal("", doc.Application.StatusBar);
        }

        [Fact]
        public void FixAutomaticallyGivesThePickedParagraphTheBodyLayoutAndTheRescanClearsIt()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Sample();
            // Clicking the S.Up() button confirms the picker; the second window seen is the result
            // message.
            using (var dialogs = new Dialogs(f => Dialogs.Click(f, S.Up())))
            {
                Connect(doc.Application).OnTuDongSuaClicked(new TestControl("btnTuDongSua"));
                Assert.Equal("PickerForm", dialogs.Seen[0]);
                Assert.Contains("thành công 1 lỗi", dialogs.Seen[1]);
            }
            var p = doc.Paragraphs[1];
            Assert.Equal(14f, p.Range.Font.Size);
            Assert.Equal(S.iy(), p.Range.Font.Name);
            // Compared to three decimal places, since the indent is a float in points.
            Assert.Equal(WordDocumentFormatter.PointsPerCentimetre, p.FirstLineIndent, 3);
            Assert.Equal(Word.WdLineSpacing.wdLineSpaceExactly, p.LineSpacingRule);
            // Paragraph 2 keeps Times New Roman, so the fix changed only the picked paragraph.
            Assert.Equal("Times New Roman", doc.Paragraphs[2].Range.Font.Name);
            // Rescanning after the fix finds neither label.
            Assert.Empty(Labels(doc, S.GQ(), S.GS()));
            // The fix must close any custom undo record it opened.
            Assert.False(doc.Application.UndoRecord.IsRecordingCustomRecord);
        }

        [Fact]
        public void UndoPutsTheDocumentBackAsItWasBeforeTheFix()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Sample();
            var addin = Connect(doc.Application);
            // Confirming the picker opened by the check also applies the fix, which the 14 pt size
            // proves.
            using (new Dialogs(f => Dialogs.Click(f, S.Up()))) addin.OnSoatLoiClicked(new TestControl("btnSoatLoi"));
            Assert.Equal(14f, doc.Paragraphs[1].Range.Font.Size);

            // The default answer, OK, closes the single message the undo shows.
            using (var dialogs = new Dialogs())
            {
                addin.OnHoanTacSuaClicked(new TestControl("btnHoanTac"));
                Assert.Single(dialogs.Seen);
            }
            Assert.Equal(11f, doc.Paragraphs[1].Range.Font.Size);
            Assert.Equal("Times New Roman", doc.Paragraphs[1].Range.Font.Name);
            Assert.Equal(0f, doc.Paragraphs[1].FirstLineIndent);
            // After undo both labels return, and no highlight remains.
            Assert.Equal(new[] { S.GQ(), S.GS() }, Labels(doc, S.GQ(), S.GS()));
            Assert.Empty(Highlighted(doc));
        }

        [Fact]
        public void ClearingTheHighlightsRemovesThemFromTheTextAndTheHeaders()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Sample();
            var addin = Connect(doc.Application);
            // Cancelling the picker leaves only highlights, which the clear must then remove.
            using (new Dialogs(f => f.DialogResult = System.Windows.Forms.DialogResult.Cancel)) addin.OnSoatLoiClicked(new TestControl("btnSoatLoi"));
            Assert.NotEmpty(Highlighted(doc));
            var header = doc.Sections[1].Headers[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary].Range;
            // The header is highlighted after the check, so the clear must reach the header story
            // too; Highlighted reads only the main text, hence the separate check on the header.
            header.Text = "Trang đầu";
            header.HighlightColorIndex = Word.WdColorIndex.wdYellow;

            using (var dialogs = new Dialogs())
            {
                addin.OnXoaDanhDauClicked(new TestControl("btnXoaDanhDau"));
                Assert.Single(dialogs.Seen);
            }
            Assert.Empty(Highlighted(doc));
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, header.HighlightColorIndex);
            // Clearing removes highlights but keeps the formatting.
            Assert.Equal(11f, doc.Paragraphs[1].Range.Font.Size);
        }

        [Fact]
        public void WithNoDocumentTheCallbacksOnlyTellTheUser()
        {
            // A new Application with no document open.
            var app = new Word.Application();
            var addin = Connect(app);
            var control = new TestControl("btn");
            using (var dialogs = new Dialogs(f => Dialogs.Click(f, S.Up())))
            {
                addin.OnSoatLoiClicked(control);
                addin.OnTuDongSuaClicked(control);
                addin.OnHoanTacSuaClicked(control);
                addin.OnXoaDanhDauClicked(control);
                // Four callbacks but three messages: one of them shows nothing when no document is
                // open.
                Assert.Equal(3, dialogs.Seen.Count);
                Assert.All(dialogs.Seen, s => Assert.StartsWith("Vui lòng mở", s));
            }
            // No callback may create a document to work on.
            Assert.Equal(0, app.Documents.Count);
            Assert.Equal("", app.StatusBar);
        }

        [Fact]
        public void MarginRulesFollowTheStandardAndTheMarginFixMeetsThem()
        {
            string[] margins = { S.BZ(), S.bb(), S.bC(), S.bF(), S.bG() };
            // Each mode gets a new document, so one mode's margins cannot carry into the other's.
            foreach (var mode in new[] { CheckMode.NĐ13, CheckMode.NĐ30 })
            {
                UserSettings.CurrentMode(mode);
                var doc = Docs.New("Nội dung.");
                SetMargins(doc, 20, 20, 30, 15);
                Assert.Empty(Labels(doc, margins));
                // A 20 mm right margin is within NĐ 13's 14–21 mm, but not NĐ 30's 15 ± 1 mm.
                SetMargins(doc, 20, 20, 30, 20);
                Assert.Equal(mode == CheckMode.NĐ30 ? new[] { S.bC() } : new string[0], Labels(doc, margins));
                // Word's default 25.4 mm on every side.
                SetMargins(doc, 25.4f, 25.4f, 25.4f, 25.4f);
                // Labels keep CollectItems' order, so each expected array lists the reported sides
                // in that order.
                var expected = mode == CheckMode.NĐ30 ? new[] { S.BZ(), S.bC(), S.bF(), S.bG() } : new[] { S.BZ(), S.bb() };
                Assert.Equal(expected, Labels(doc, margins));

                // The margin fix counts as one fix however many sides were wrong; the null list
                // means no picked records, only the margin option.
                Assert.Equal(1, WordDocumentFormatter.ApplyFixes(doc, null, FixOptions.PageMargins));
                Assert.Empty(Labels(doc, margins));
            }
        }

        [Fact]
        public void OneRowHeaderMovesItsNumberAndDateLinesToRowTwoWithoutRepeatingThem()
        {
            UserSettings.CurrentMode(CheckMode.NĐ13);
            var doc = Docs.New("Nội dung.");
            // A one-row, two-cell table inserted at the start of the document stands for the
            // header.
            var header = doc.Tables.Add(doc.Range(0, 0), 1, 2);
            header.Cell(1, 1).Range.Text = S.P() + " 12/QĐ";
            header.Cell(1, 2).Range.Text = S.Di() + " 5 " + S.DJ() + " 3";
            Assert.True(WordDocumentFormatter.FormatHeaderTable(doc));
            // Cell text ends with the end-of-cell marks \r and \a, which are trimmed before
            // comparing.
            Func<int, int, string> cell = (r, c) => header.Cell(r, c).Range.Text.TrimEnd('\r', '\a');
            // Row 1 is left empty and row 2 holds the lines, so nothing appears twice.
            Assert.Equal(new[] { "", "" }, new[] { cell(1, 1), cell(1, 2) });
            Assert.Contains("12/QĐ", cell(2, 1));
            Assert.Contains(S.DJ() + " 3", cell(2, 2));
        }

        [Fact]
        public void PlaceAndDateInTheHeaderAreReportedOnlyWhenWrittenWrongly()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            Func<string, string[]> issues = line =>
            {
                var doc = Docs.New("Nội dung.");
                var header = doc.Tables.Add(doc.Range(0, 0), 1, 2);
                header.Cell(1, 1).Range.Text = "TỔNG CÔNG TY TRUYỀN HÌNH CÁP VIỆT NAM";
                header.Cell(1, 2).Range.Text = line;
                // Word uses -1 for true on Font.Italic.
                header.Cell(1, 2).Range.Font.Italic = -1;
                return Labels(doc, "Tiết 3.2.1", "Tiết 3.2.4");
            };
            Assert.Empty(issues("Hà Nội, ngày 05 tháng 3 năm 2024"));
            // Starting the place lowercase and writing a two-digit year raises both labels; the
            // correct line raises neither.
            Assert.Equal(new[] { "Tiết 3.2.1", "Tiết 3.2.4" }, issues("hà nội, ngày 05 tháng 3 năm 24"));
        }

        [Fact]
        public void OnlyAWholeWordDenIsReportedAsDenAndItsFixWritesTheWordAlone()
        {
            // Paragraph 1 holds đến, để and đem, which contain or resemble đen but are not the
            // whole word; paragraph 2 holds đen alone.
            var doc = Docs.New("Gửi đến các đơn vị để xem xét và đem theo hồ sơ", "Gửi đen các đơn vị");
            var found = new List<RecordInfo>();
            // The checker is given the paragraph text without its final paragraph mark.
            DocumentChecker.CollectTermIssues(doc.Paragraphs[1].Range.Text.TrimEnd('\r'), doc.Paragraphs[1], found);
            Assert.Empty(found);
            DocumentChecker.CollectTermIssues(doc.Paragraphs[2].Range.Text.TrimEnd('\r'), doc.Paragraphs[2], found);
            Assert.Equal("đen", found.Single().Code());
            // The fix replaces only the word, leaving the rest of the paragraph and its mark as
            // they were.
            Assert.Equal(1, WordDocumentFormatter.ApplyFixes(doc, found, FixOptions.None));
            Assert.Equal("Gửi đến các đơn vị\r", doc.Paragraphs[2].Range.Text);
        }

        [Fact]
        public void BodyFontSizeIsCheckedOnlyUnderNd30WithinHalfAPointOfTheRange()
        {
            // Only paragraph 1 is resized; "Đoạn kết." follows it at the 14 pt set by Docs.New.
            Func<float, string, string[]> sizeIssues = (size, text) =>
            {
                var doc = Docs.New(text, "Đoạn kết.");
                doc.Paragraphs[1].Range.Font.Size = size;
                return Labels(doc, S.GQ());
            };
            string body = "Nội dung thứ nhất của văn bản này được viết với cỡ chữ khác quy định.";
            UserSettings.CurrentMode(CheckMode.NĐ30);
            // Under NĐ 30 sizes 11 and 16 are reported, 13.5 and 15 are not; under NĐ 13 even 11
            // passes.
            Assert.Equal(new[] { S.GQ() }, sizeIssues(11, body));
            Assert.Equal(new[] { S.GQ() }, sizeIssues(16, body));
            Assert.Empty(sizeIssues(15, body));
            Assert.Empty(sizeIssues(13.5f, body));
            // A short paragraph at 11 pt is not reported.
            Assert.Empty(sizeIssues(11, "Đoạn ngắn cỡ chữ nhỏ hơn."));
            UserSettings.CurrentMode(CheckMode.NĐ13);
            Assert.Empty(sizeIssues(11, body));
        }

        [Fact]
        public void PickerLeavesOptionalIssuesUntickedAndRefusesAnEmptyPick()
        {
            var doc = Docs.New("x");
            var size = new RecordInfo(S.U(), "x", S.GQ(), S.Gq());
            var spacing = new RecordInfo(S.U(), "x", S.Gw(), S.GX());
            var optional = new RecordInfo(S.U(), "x", S.GS(), S.tn());
            // The list order is size, optional, spacing; SelectedItems returns the ticked ones in
            // list order, skipping the optional S.GS() record.
            using (var picker = new PickerForm(new List<RecordInfo> { size, optional, spacing }, doc))
            using (var dialogs = new Dialogs(f => Dialogs.Click(f, S.Up())))
            {
                Assert.Equal(System.Windows.Forms.DialogResult.OK, picker.ShowDialog());
                Assert.Equal(new[] { size, spacing }, picker.SelectedItems());
                Assert.Equal(FixOptions.KeepFormatting, picker.CombinedKinds());
            }
            using (var picker = new PickerForm(new List<RecordInfo> { optional }, doc))
            using (var dialogs = new Dialogs(f => Dialogs.Click(f, S.Up())))
            {
                // Nothing ticked leaves the fix button disabled: the click does nothing.
                Assert.Equal(System.Windows.Forms.DialogResult.Cancel, picker.ShowDialog());
                Assert.Null(picker.SelectedItems());
                Assert.Equal(new[] { "PickerForm" }, dialogs.Seen);
            }
        }

        [Fact]
        public void HighlightMatchesCountsEachMarkedSpanOnce()
        {
            var doc = Docs.New("Nội dung thứ nhất.", "Nội dung thứ hai.", "Nội dung thứ hai.");
            // Record 1 (S.U(), offsets 0–10) is not highlighted; record 2 marks "dung" inside
            // offsets 4–9, i.e. 4 characters at 4; the two equal "thứ hai" records mark one span,
            // at offset 9 of paragraph 2 and not in paragraph 3; the empty text and the S.CP()
            // record mark nothing. That gives the count of 2.
            var errors = new List<RecordInfo>
            {
                new RecordInfo(S.U(), "thứ nhất", S.GS(), S.Gs(), "", "", "", 0, 10),
                new RecordInfo(S.bN(), "dung", S.ix(), S.iY(), "", "", "", 4, 9),
                new RecordInfo(S.bN(), "thứ hai", S.ix(), S.iY()),
                new RecordInfo(S.bN(), "thứ hai", S.ix(), S.iY()),
                new RecordInfo(S.bN(), "", S.ix(), S.iY()),
                new RecordInfo(S.CP(), "1", S.ix(), S.iY()),
            };
            Assert.Equal(2, DocumentChecker.HighlightMatches(doc, errors));
            int second = doc.Paragraphs[2].Range.Start + 9;
            Assert.Equal(Enumerable.Range(4, 4).Concat(Enumerable.Range(second, 7)), Highlighted(doc));
            // An empty list highlights nothing and returns 0.
            Assert.Equal(0, DocumentChecker.HighlightMatches(doc, new List<RecordInfo>()));
        }
    }
}
