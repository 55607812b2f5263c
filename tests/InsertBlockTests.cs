/*
 * Drives the add-in the way the host does. Connect calls OnConnection, hands over a task-pane
 * factory and loads the ribbon, in that order, after which ribbon callbacks are invoked with test
 * controls. The tests cover switching between the two standards, which is kept in UserSettings and
 * shown in ribbon labels and images; inserting header and closing table blocks through the add-in
 * and CaptionInserter; the samples pane; and the term check with its undo.
 * UserSettings.CurrentMode is shared state, so several tests set it before relying on it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DALNELOR.TheThucVanBan;
using DocumentFormatting;
using Microsoft.Office.Core;
using Xunit;
using S = DocumentStrings.LocalizedStrings;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>The standard switch, the header and closing blocks, the samples pane and the term check.</summary>
    public class InsertBlockTests
    {
        private static DALNELORAddin Connect(Word.Application app, TestRibbon ribbon, CTPFactory panes = null)
        {
            var addin = new DALNELORAddin();
            // OnConnection takes its custom array by ref, so an empty array has to be passed
            // through a variable.
            Array custom = new object[0];
            addin.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            // A fresh factory is used unless the test passes one in order to watch panes being
            // created.
            addin.CTPFactoryAvailable(panes ?? new CTPFactory());
            addin.OnRibbonLoad(ribbon);
            return addin;
        }

        [Fact]
        public void ChoosingTheStandardSwitchesTheModeItsLabelsAndIsSaved()
        {
            var doc = Docs.New("x");
            var ribbon = new TestRibbon();
            var addin = Connect(doc.Application, ribbon);
            var control = new TestControl("ddStandard");
            // Starting in NĐ13 makes the switch to index 1 a real change.
            UserSettings.CurrentMode(CheckMode.NĐ13);

            using (var dialogs = new Dialogs())
            {
                // Index 1 selects compact mode, and the change shows exactly one message.
                addin.OnStandardIndexChanged(control, "nd30", 1);
                Assert.Single(dialogs.Seen);
            }
            Assert.True(UserSettings.IsCompactMode());
            Assert.Equal(1, addin.GetSelectedStandardIndex(control));
            Assert.Contains("30/2020", addin.GetStandardMainLabel(control));
            Assert.Equal("Logo_64x64_11", addin.GetStandardMainImage(control));
            // The ribbon is invalidated as a whole ("*") so every label is refreshed.
            Assert.Contains("*", ribbon.Invalidated);
            // ResetLoaded makes the settings load again, which shows the chosen mode was saved.
            UserSettings.ResetLoaded();
            Assert.True(UserSettings.IsCompactMode());

            // Any index but 1 is NĐ 13; the toggle button flips between the two.
            using (new Dialogs()) addin.OnStandardIndexChanged(control, "other", 7);
            Assert.Equal(0, addin.GetSelectedStandardIndex(control));
            using (new Dialogs()) addin.OnToggleStandardClicked(control);
            Assert.True(UserSettings.IsCompactMode());
            using (new Dialogs()) addin.OnToggleStandardClicked(control);
            Assert.Contains("13/2023", addin.GetStandardMainLabel(control));
            Assert.Equal("Logo_64x64_8", addin.GetStandardMainImage(control));
        }

        [Fact]
        public void HeaderBlockIsInsertedAtTheCursorWithItsColumnsAndDivider()
        {
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Docs.New("Nội dung văn bản.");
            var addin = Connect(doc.Application, new TestRibbon());
            using (var dialogs = new Dialogs())
            {
                // In NĐ30 mode the header block is inserted without any message.
                addin.OnChenCapCTClicked(new TestControl("btnCapCT"));
                Assert.Empty(dialogs.Seen);
            }
            // The mode is set back because UserSettings outlives this test.
            UserSettings.CurrentMode(CheckMode.NĐ13);

            Word.Table table = doc.Tables[1];
            // Starting at 0 means the table went in at the cursor, before the existing text.
            Assert.Equal(0, table.Range.Start);
            Assert.Equal(2, table.Rows.Count);
            // The two column widths add up to 453.35 points.
            Assert.Equal(198.2f, table.Cell(1, 1).Width, 2);
            Assert.Equal(255.15f, table.Cell(1, 2).Width, 2);
            // The single shape is the divider that the block adds.
            Assert.Equal(1, doc.Shapes.Count);
            Assert.EndsWith("Nội dung văn bản.\r", doc.Content.Text);
        }

        [Fact]
        public void HeaderColumnsFollowTheOrientationAndNeedADocument()
        {
            UserSettings.CurrentMode(CheckMode.NĐ13);
            var portrait = Docs.New("a");
            var landscape = Docs.New("a");
            using (var dialogs = new Dialogs())
            {
                // The last argument picks the layout: false gives the portrait widths and true the
                // landscape ones.
                Assert.True(CaptionInserter.InsertTitleBlock(portrait.Application, 1, false));
                Assert.True(CaptionInserter.InsertTitleBlock(landscape.Application, 1, true));
                Assert.Empty(dialogs.Seen);
            }
            // The motto cell: its two paragraphs centred, bold, at the title and subtitle sizes.
            var motto = portrait.Tables[1].Cell(1, 2).Range.Paragraphs;
            Assert.Equal(2, motto.Count);
            Assert.Equal(new[] { UserSettings.FontSizeTitle(), UserSettings.FontSizeSubtitle() }, new[] { motto[1].Range.Font.Size, motto[2].Range.Font.Size });
            Assert.All(new[] { motto[1], motto[2] }, p =>
            {
                Assert.Equal(-1, p.Range.Font.Bold);
                Assert.Equal(Word.WdParagraphAlignment.wdAlignParagraphCenter, p.Alignment);
            });
            Assert.Equal(6f, motto[2].SpaceAfter);
            Assert.Equal(198.2f, portrait.Tables[1].Cell(1, 1).Width, 2);
            Assert.Equal(255.15f, portrait.Tables[1].Cell(1, 2).Width, 2);
            // The landscape columns add up to 588.35 points, against 453.35 for portrait.
            Assert.Equal(200f, landscape.Tables[1].Cell(1, 1).Width, 2);
            Assert.Equal(388.35f, landscape.Tables[1].Cell(1, 2).Width, 2);

            var noDocument = new Word.Application();
            using (var dialogs = new Dialogs())
            {
                // An application with no open document makes the call return false and show one
                // message.
                Assert.False(CaptionInserter.InsertTitleBlock(noDocument, 2, null));
                Assert.Equal(new[] { S.apZ() }, dialogs.Seen);
            }
        }

        [Fact]
        public void ClosingBlockGoesAfterTheCursorTableWithSplitColumns()
        {
            UserSettings.CurrentMode(CheckMode.NĐ13);
            var doc = Docs.New("Nội dung văn bản.");
            var addin = Connect(doc.Application, new TestRibbon());
            using (var dialogs = new Dialogs())
            {
                addin.OnChenCuoiDocClicked(new TestControl("btnCuoiDoc"));
                Assert.Empty(dialogs.Seen);
            }
            Word.Table first = doc.Tables[1];
            // A single row with two columns whose widths add up to 453.6 points. The first cell's
            // text is bold.
            Assert.Equal(1, first.Rows.Count);
            Assert.Equal(226.55f, first.Cell(1, 1).Width, 2);
            Assert.Equal(227.05f, first.Cell(1, 2).Width, 2);
            Assert.Equal(-1, first.Cell(1, 1).Range.Font.Bold);

            // With the cursor inside that table, the custom block goes after it, and landscape
            // halves the text width.
            first.Cell(1, 1).Range.Select();
            // Collapse leaves the cursor inside the first cell.
            doc.Application.Selection.Collapse();
            using (new Dialogs()) addin.OnChenBangCuoiCustomClicked(new TestControl("btnBangCuoiCustom"));
            using (new Dialogs()) CaptionInserter.InsertNoticeBlock(doc.Application, true);
            Assert.Equal(3, doc.Tables.Count);
            // The second table lies after the first one.
            Assert.True(doc.Tables[2].Range.Start > first.Range.End);
            // These landscape widths add up to 451.3 points.
            Assert.Equal(225f, doc.Tables[3].Cell(1, 1).Width, 2);
            Assert.Equal(226.3f, doc.Tables[3].Cell(1, 2).Width, 2);
        }

        [Fact]
        public void SamplesPaneIsCreatedOnceThenToggledAndBrowses()
        {
            var doc = Docs.New("x");
            var panes = new CTPFactory();
            CustomTaskPane pane = null;
            // The factory event captures the created pane, so later clicks can be compared against
            // it.
            panes.PaneCreated += (s, p) => pane = p;
            var addin = Connect(doc.Application, new TestRibbon(), panes);
            var control = new TestControl("btnXemMau");

            // The first click creates the pane with a SampleViewerControl, visible, 650 wide and
            // docked on the right.
            addin.OnXemMauND30Clicked(control);
            var viewer = Assert.IsType<SampleViewerControl>(pane.ContentControl);
            Assert.True(pane.Visible);
            Assert.Equal(650, pane.Width);
            Assert.Equal(MsoCTPDockPosition.msoCTPDockPositionRight, pane.DockPosition);

            var samples = Find<ComboBox>(viewer);
            // The viewer opens on sample 4. The button labelled S.aTw moves forward by one and
            // S.aTW moves back by one, so going back twice from 5 gives 3.
            Assert.Equal(4, samples.SelectedIndex);
            Dialogs.Click(viewer, S.aTw());
            Assert.Equal(5, samples.SelectedIndex);
            Dialogs.Click(viewer, S.aTW());
            Dialogs.Click(viewer, S.aTW());
            Assert.Equal(3, samples.SelectedIndex);
            // One page image is shown. S.aTx makes it wider and S.aTY brings it back to the
            // starting width.
            var page = Assert.Single(Pages(viewer));
            int width = page.Width;
            Dialogs.Click(viewer, S.aTx());
            Assert.True(Assert.Single(Pages(viewer)).Width > width);
            Dialogs.Click(viewer, S.aTY());
            Assert.Equal(width, Assert.Single(Pages(viewer)).Width);
            // The last sample shows two pages.
            samples.SelectedIndex = samples.Items.Count - 1;
            Assert.Equal(2, Pages(viewer).Count());

            var created = pane;
            // Later clicks reuse the same pane and toggle its visibility.
            addin.OnXemMauND30Clicked(control);
            Assert.Same(created, pane);
            Assert.False(pane.Visible);
            addin.OnXemMauND30Clicked(control);
            Assert.True(pane.Visible);
        }

        /// <summary>
        /// Collects picture boxes that hold an image without looking inside them; every other
        /// control is searched recursively.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<PictureBox> Pages(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => c is PictureBox p && p.Image != null ? new[] { p } : Pages(c));

        /// <summary>
        /// Prefers a direct child of type T, then searches deeper. Returns null if none is found.
        /// </summary>
        private static T Find<T>(Control root) where T : Control =>
            root.Controls.OfType<T>().FirstOrDefault() ?? root.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);

        [Fact]
        public void TermCheckFindsTheWordTa()
        {
            // adx() is a key of DefaultCorrections whose value is adY().
            var doc = Docs.New("Theo đề nghị, " + S.adx() + " quyết định ban hành.");
            var addin = Connect(doc.Application, new TestRibbon());
            var listed = new System.Collections.Generic.List<RecordInfo>();
            using (var dialogs = new Dialogs(f =>
            {
                // The picker is answered by clicking the button labelled S.Up(), and the records
                // it reports as selected are then kept.
                if (f is PickerForm picker) { Dialogs.Click(f, S.Up()); listed.AddRange(picker.SelectedItems()); }
            }))
            {
                addin.OnSoatChinhTaClicked(new TestControl("btnSoatChinhTa"));
                // The picker is the first form the term check shows.
                Assert.Equal("PickerForm", dialogs.Seen[0]);
            }
            // The listed records include the word's code, and the text now carries the corrected
            // word.
            Assert.Contains(listed, r => r.Code() == S.adx());
            Assert.Equal("Theo đề nghị, " + S.adY() + " quyết định ban hành.\r", doc.Content.Text);

            // The fixes fall in one undo record, so the undo button puts the text back.
            using (new Dialogs()) addin.OnHoanTacSuaClicked(new TestControl("btnHoanTac"));
            Assert.Equal("Theo đề nghị, " + S.adx() + " quyết định ban hành.\r", doc.Content.Text);
        }
    }
}
