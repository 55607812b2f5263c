/*
 * Tests the add-in's settings store and form, the ruler-check toggle and its tolerance, hiding
 * notes for printing, the view toggles, the about and uninstall commands, the ribbon callback
 * signatures, the connection life cycle, the number-to-words dialog and compact-mode page margins.
 * Most tests call Connect to run the add-in's start-up calls, then drive ribbon callbacks
 * directly. They read the results back from the Word view, from UserSettings or from the
 * TestRibbon's list of invalidated controls. Tests that write persisted settings run inside
 * KeepingSettings, and Dialogs answers any modal window a callback opens so the call returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using DALNELOR.TheThucVanBan;
using DocumentFormatting;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Xunit;
using S = DocumentStrings.LocalizedStrings;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>Settings, the ruler check, print-time hiding, view toggles, about/uninstall, life cycle, library calls.</summary>
    public class SettingsAndToggleTests
    {
        /// <summary>
        /// A shared control for callbacks where the test never checks the control's id; the
        /// invalidations asserted later name other ids.
        /// </summary>
        private static readonly TestControl Ctl = new TestControl("ctl");

        /// <summary>
        /// Runs the add-in's start-up calls in this order: connection in start-up mode with an
        /// empty custom array, then the task-pane factory, then the ribbon load. The ribbon load
        /// hands over the TestRibbon, so later invalidations are recorded.
        /// </summary>
        private static DALNELORAddin Connect(Word.Application app, TestRibbon ribbon)
        {
            var addin = new DALNELORAddin(); Array custom = new object[0];
            addin.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addin.CTPFactoryAvailable(new CTPFactory());
            addin.OnRibbonLoad(ribbon);
            return addin;
        }

        /// <summary>
        /// Reads a private instance field by name through reflection. A wrong name makes GetField
        /// return null and the call throw; a wrong T makes the cast throw.
        /// </summary>
        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>Runs the test body and then puts the settings key back as it was (the suite shares it).</summary>
        private static void KeepingSettings(Action body)
        {
            // Snapshots every value under the current-user key named by S.aqh() before the body
            // runs.
            var before = new Dictionary<string, object>();
            // CreateSubKey opens the key or creates it, so the snapshot also works when nothing
            // was saved before.
            using (var key = Registry.CurrentUser.CreateSubKey(S.aqh()))
                foreach (var n in key.GetValueNames()) before[n] = key.GetValue(n);
            try { body(); }
            finally
            {
                using (var key = Registry.CurrentUser.CreateSubKey(S.aqh()))
                {
                    // Values the body added are deleted, and then every original value is written
                    // back. This also undoes values the body changed or deleted.
                    foreach (var n in key.GetValueNames().Where(n => !before.ContainsKey(n))) key.DeleteValue(n);
                    foreach (var kv in before) key.SetValue(kv.Key, kv.Value);
                }
                // Drops the loaded settings so later reads come from the restored registry values
                // and not from what the body left in memory.
                UserSettings.ResetLoaded();
            }
        }

        [Fact]
        public void SettingsFormSaveStoresTheEditedValuesAndCancelKeepsTheOldOnes() => KeepingSettings(() =>
        {
            // Seeds known saved values (ruler on, zoom 10, header "Cũ") for the cancel pass to
            // compare against.
            UserSettings.CurrentMode(CheckMode.NĐ13);
            UserSettings.SaveZoomSettings(true, 10);
            UserSettings.SaveHeaderSet("Cũ", "b", "c", "d", "e", "f", "Times New Roman", "Times New Roman");
            var ribbon = new TestRibbon();
            var addin = Connect(Docs.New("Văn bản").Application, ribbon);
            Action<Form, int, string> edit = (f, zoom, header) =>
            {
                Field<CheckBox>(f, "showRulerCheck").Checked = false;
                Field<NumericUpDown>(f, "zoomInput").Value = zoom;
                Field<TextBox>(f, "headerLeftBox").Text = header;
            };

            // The first pass edits the ruler box, the zoom and the left header, then cancels the
            // form.
            using (new Dialogs(f => { if (f is SettingsForm) { edit(f, 55, "Mới"); f.DialogResult = DialogResult.Cancel; } }))
                addin.OnCauHinhClicked(new TestControl("btnCauHinh"));
            // After Cancel the saved values are unchanged and the ribbon was not invalidated.
            Assert.True(UserSettings.ShowRuler());
            Assert.Equal(10, UserSettings.ZoomPercent());
            Assert.Equal("Cũ", UserSettings.HeaderLeft());
            Assert.Empty(ribbon.Invalidated);

            // Save shows its summary box from inside the click, so a second answerer handles it.
            bool saved = false;
            // The saved flag makes this outer answerer act on the first SettingsForm only.
            // Dialogs.Click presses the button whose text is S.Sj(), and the inner Dialogs answers
            // the summary box with OK.
            using (var d = new Dialogs(f => { if (f is SettingsForm && !saved) { saved = true; edit(f, 42, "Tên cơ quan"); using (new Dialogs()) Dialogs.Click(f, S.Sj()); } }))
            {
                addin.OnCauHinhClicked(new TestControl("btnCauHinh"));
                // The summary box is recorded by the inner Dialogs, so this one first recorded the
                // form's type name.
                Assert.Equal("SettingsForm", d.Seen.First());
            }
            // Reloading from the registry shows that the edited values were persisted and not just
            // held in memory.
            UserSettings.ResetLoaded();
            Assert.False(UserSettings.ShowRuler());
            Assert.Equal(42, UserSettings.ZoomPercent());
            Assert.Equal("Tên cơ quan", UserSettings.HeaderLeft());
            // A successful save invalidates the whole ribbon once, which TestRibbon.Invalidate
            // records as "*".
            Assert.Equal(new[] { "*" }, ribbon.Invalidated);
        });

        [Fact]
        public void MarginsKeepToTheirRangesCompactModeFixesThemAndSettingsComeBackFromTheRegistry() => KeepingSettings(() =>
        {
            UserSettings.CurrentMode(CheckMode.NĐ13);
            // The arguments are top, bottom, left and right. The stored tenths show the unit: 2.5
            // gives 25 tenths, and 25 tenths become 25 times PointsPerMillimetre points, so 2.5 is
            // read as 25 mm.
            Assert.True(UserSettings.TryApplyMargins(2.5f, 2f, 3.5f, 1.5f, false, out string error));
            Assert.Null(error);
            Assert.Equal(25f, UserSettings.TopMarginTenths());
            Assert.Equal(35f, UserSettings.LeftMarginTenths());
            Assert.Equal(25f * UserSettings.PointsPerMillimetre, UserSettings.TopMarginPoints, 3);
            // With the fifth argument true, a top of 2.6 and a right of 1.4 are refused with two
            // different messages. After both refusals the stored top is still 2.5.
            Assert.False(UserSettings.TryApplyMargins(2.6f, 2f, 3f, 2f, true, out error));
            Assert.Equal(S.aRO(), error);
            Assert.False(UserSettings.TryApplyMargins(2f, 2f, 3f, 1.4f, true, out error));
            Assert.Equal(S.aRp(), error);
            Assert.Equal(2.5f, UserSettings.TopMargin());
            Assert.False(UserSettings.PrintBorders);

            // In NĐ30 mode the margins read as 2, 2, 3 and 1.5 whatever was stored. Switching back
            // to NĐ13 gives the stored 2.5 again, so the mode's margins do not overwrite the
            // stored ones.
            UserSettings.CurrentMode(CheckMode.NĐ30);
            Assert.Equal(new[] { 2f, 2f, 3f, 1.5f }, new[] { UserSettings.TopMargin(), UserSettings.BottomMargin(), UserSettings.LeftMargin(), UserSettings.RightMargin() });
            // 1.5 times 10 gives 15 tenths.
            Assert.Equal(15f, UserSettings.RightMarginTenths());
            UserSettings.CurrentMode(CheckMode.NĐ13);
            Assert.Equal(2.5f, UserSettings.TopMargin());

            // After ResetFontSizes the sizes read 12 for title, 11 for caption and 14 for
            // footnote, whatever was set before.
            UserSettings.FontSizeTitle(20f); UserSettings.FontSizeCaption(30f); UserSettings.FontSizeFootnote(8f);
            UserSettings.ResetFontSizes();
            Assert.Equal(new[] { 12f, 11f, 14f }, new[] { UserSettings.FontSizeTitle(), UserSettings.FontSizeCaption(), UserSettings.FontSizeFootnote() });

            UserSettings.SaveHeaderSet("Cơ quan", "Số", "Ngày", "Nơi nhận", "Ký", "Chức vụ", "Times New Roman", "Arial");
            UserSettings.SaveZoomSettings(false, 77);
            // The keyword text is split at ';', ',' and line breaks, and the parts are trimmed.
            // The expected list keeps "Kính gửi" and "Căn cứ" only, so "kính GỬI", which differs
            // only in case, is dropped. The last argument leaves keywords disabled.
            UserSettings.SaveKeywords("Kính gửi;kính GỬI,\r\n Căn cứ", "", false);
            UserSettings.CurrentMode(CheckMode.NĐ30);
            // These setters change only the loaded copy. ResetLoaded discards them, so the saved
            // header, title font, zoom, ruler flag and keyword flag come back.
            UserSettings.HeaderLeft("x"); UserSettings.TitleFont("x"); UserSettings.ZoomPercent(1); UserSettings.ShowRuler(true); UserSettings.KeywordsEnabled(true);
            UserSettings.ResetLoaded();
            Assert.Equal("Cơ quan", UserSettings.HeaderLeft());
            Assert.Equal("Arial", UserSettings.TitleFont());
            Assert.Equal(77, UserSettings.ZoomPercent());
            Assert.False(UserSettings.ShowRuler());
            Assert.False(UserSettings.KeywordsEnabled());
            Assert.Equal(new[] { "Kính gửi", "Căn cứ" }, UserSettings.GetHeaderKeywords());
            // Compact mode still reads as on after the reload.
            Assert.True(UserSettings.IsCompactMode());
        });

        [Fact]
        public void RulerCheckTogglesAndItsToleranceTakesOnly0To100() => KeepingSettings(() =>
        {
            var doc = Docs.New("Văn bản");
            var ribbon = new TestRibbon();
            var addin = Connect(doc.Application, ribbon);
            // The toggle writes through to the stored ruler setting, and the getter reads it back.
            addin.OnToggleKiemTraDuongKe(Ctl, false);
            Assert.False(addin.GetKiemTraDuongKe(Ctl));
            Assert.False(UserSettings.ShowRuler());
            addin.OnToggleKiemTraDuongKe(Ctl, true);
            Assert.True(addin.GetKiemTraDuongKe(Ctl));

            // Only whole numbers from 0 to 100 are taken. Values above 100, negatives,
            // non-numbers, empty text and a decimal each leave 37 in place.
            addin.OnDuongKeSaiSoChanged(Ctl, "37");
            foreach (var refused in new[] { "150", "101", "-5", "abc", "", "3.5" }) addin.OnDuongKeSaiSoChanged(Ctl, refused);
            Assert.Equal("37", addin.GetDuongKeSaiSo(Ctl));
            // The tolerance is stored in the same setting that ZoomPercent reads.
            Assert.Equal(37, UserSettings.ZoomPercent());
            addin.OnDuongKeSaiSoChanged(Ctl, "100");
            Assert.Equal("100", addin.GetDuongKeSaiSo(Ctl));
            addin.OnDuongKeSaiSoChanged(Ctl, "0");
            Assert.Equal("0", addin.GetDuongKeSaiSo(Ctl));
            // Eleven invalidations come from two toggles plus nine tolerance calls (37, six
            // refused values, 100 and 0). Every one of these calls, refused ones included,
            // invalidates the tolerance box.
            Assert.Equal(Enumerable.Repeat("btn_DuongKeSaiSo", 11), ribbon.Invalidated);
        });

        [Fact]
        public void HidingNotesForPrintStripsColoursAndTheSecondToggleRestoresThemWhereTheTextMoved()
        {
            // The first paragraph is made red and the word "vàng" is highlighted yellow, so there
            // is both a font colour and a highlight to strip and restore.
            var doc = Docs.New("Tiêu đề đỏ", "Đoạn có một từ vàng", "Đoạn thường");
            var app = doc.Application;
            doc.Paragraphs[1].Range.Font.Color = Word.WdColor.wdColorRed;
            int at = doc.Content.Text.IndexOf("vàng");
            doc.Range(at, at + 4).HighlightColorIndex = Word.WdColorIndex.wdYellow;
            var ribbon = new TestRibbon();
            var addin = Connect(app, ribbon);
            var toggle = new TestControl("tglAnGhiChuKhiIn");

            // Switching on sets every font colour to automatic and clears all highlighting. It
            // also turns off printing revisions and comments and hides comments in the view.
            using (new Dialogs()) addin.OnAnGhiChuKhiInToggled(toggle, true);
            Assert.Equal(Word.WdColor.wdColorAutomatic, doc.Paragraphs[1].Range.Font.Color);
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, doc.Content.HighlightColorIndex);
            Assert.False(doc.PrintRevisions);
            Assert.False(app.Options.PrintComments);
            Assert.False(app.ActiveWindow.View.ShowComments);
            Assert.True(addin.GetAnGhiChuKhiInPressed(toggle));
            // Only the toggle itself is invalidated.
            Assert.Equal(new[] { "tglAnGhiChuKhiIn" }, ribbon.Invalidated);

            // Inserting "Thêm " shifts the highlighted word by five characters, so the restore has
            // to follow the text and not the offsets recorded earlier.
            doc.Paragraphs[2].Range.InsertBefore("Thêm ");
            using (new Dialogs()) addin.OnAnGhiChuKhiInToggled(toggle, false);
            Assert.Equal(Word.WdColor.wdColorRed, doc.Paragraphs[1].Range.Font.Color);
            at = doc.Content.Text.IndexOf("vàng");
            Assert.Equal(Word.WdColorIndex.wdYellow, doc.Range(at, at + 4).HighlightColorIndex);
            // A word ahead of "vàng" in the shifted text stays unhighlighted, so the highlight was
            // not put back at the old offset.
            Assert.Equal(Word.WdColorIndex.wdNoHighlight, doc.Range(0, at).Words.Cast<Word.Range>().Skip(3).First().HighlightColorIndex);
            Assert.True(doc.PrintRevisions);
            Assert.True(app.Options.PrintComments);
            Assert.True(app.ActiveWindow.View.ShowComments);
            Assert.False(addin.GetAnGhiChuKhiInPressed(toggle));
        }

        [Fact]
        public void ViewTogglesSetTheWindowViewAndTheGettersReadItBack()
        {
            var doc = Docs.New("Văn bản");
            var view = doc.Application.ActiveWindow.View;
            var addin = Connect(doc.Application, new TestRibbon());
            // Each triple gives boundaries, crop marks and all marks. The first pattern sets and
            // the last clears the settings the earlier ones turned on.
            foreach (var s in new[] { new[] { true, false, true }, new[] { false, true, true }, new[] { false, false, false } })
            {
                addin.OnToggleBoundaries(Ctl, s[0]); addin.OnToggleCropMarks(Ctl, s[1]); addin.OnToggleAllMarks(Ctl, s[2]);
                Assert.Equal(s, new[] { view.ShowTextBoundaries, view.ShowCropMarks, view.ShowAll });
                Assert.Equal(s, new[] { addin.GetShowBoundaries(Ctl), addin.GetShowCropMarks(Ctl), addin.GetShowAllMarks(Ctl) });
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndUninstallWritesItsScriptOnlyWhenConfirmed()
        {
            // A fresh Word application is enough here, because neither command reads a document.
            var addin = Connect(new Word.Application(), new TestRibbon());
            // Exactly one window opens, and its message text contains VERSION.
            using (var d = new Dialogs(f => f.DialogResult = DialogResult.No))
            {
                addin.OnThongTinClicked(new TestControl("btnThongTin"));
                Assert.Contains(DALNELORAddin.VERSION, d.Seen.Single());
            }

            // The script is deleted first, so its absence after a No answer shows that declining
            // writes nothing.
            string script = Path.Combine(Path.GetTempPath(), "EVN_Hybrid_Uninstall_v387331.cmd");
            File.Delete(script);
            using (var d = new Dialogs(f => f.DialogResult = DialogResult.No))
            {
                addin.OnGoCaiDatClicked(new TestControl("btnGoCaiDat"));
                // When the user declines, only the confirmation box is shown.
                Assert.Single(d.Seen);
            }
            Assert.False(File.Exists(script));

            // No opener may be found while the script is started, so nothing outlives the test.
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Path.GetTempPath(), "no-opener"));
            // Under Mono a modal window stays visible until its loop ends, so Yes also closes it.
            try { using (new Dialogs(f => { f.DialogResult = DialogResult.Yes; f.Close(); })) addin.OnGoCaiDatClicked(new TestControl("btnGoCaiDat")); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            // The script's first byte is '@'.
            Assert.Equal((byte)'@', File.ReadAllBytes(script)[0]);
            var lines = File.ReadAllLines(script).ToList();
            // The line indexes check the order: the backup folder is made before the first copy,
            // the fifth copy comes before the line that runs the executable, and that line comes
            // before the first removal. The assertion message prints the whole script when the
            // order is wrong.
            int mkdir = lines.FindIndex(l => l.Contains("mkdir \"%DESKTOP_BACKUP%\""));
            var copies = Enumerable.Range(0, lines.Count).Where(i => lines[i].TrimStart().StartsWith("copy /Y")).ToList();
            int run = lines.IndexOf(@"ATVPKGR\EVNADDIN_WIN.EXE");
            var removals = Enumerable.Range(0, lines.Count).Where(i => lines[i].StartsWith("rd /S /Q") || lines[i].StartsWith("del /F /Q")).ToList();
            Assert.Equal(5, copies.Count);
            Assert.Equal(3, removals.Count);
            Assert.True(mkdir >= 0 && mkdir < copies[0] && copies[4] < run && run < removals[0], string.Join("\n", lines));
            // The script ends with "pause".
            Assert.Equal("pause", lines.Last());
            File.Delete(script);
        }

        [Fact]
        public void RibbonXmlNamesEveryCallbackAsAPublicMethodWithOfficesSignature()
        {
            var addin = new DALNELORAddin();
            // Parses the ribbon XML returned for the Word document ribbon id.
            var ui = XDocument.Parse(addin.GetCustomUI("Microsoft.Word.Document"));
            var named = new HashSet<string>();
            foreach (var a in ui.Descendants().Attributes())
            {
                string control = a.Parent.Name.LocalName;
                Type[] args = { typeof(IRibbonControl) };
                Type result = typeof(void);
                // Maps each callback attribute to the parameter types and return type expected for
                // it. By default a callback takes only the control and returns void, which covers
                // onAction on plain buttons. Attributes that are not callbacks, such as ids and
                // labels, are skipped.
                switch (a.Name.LocalName)
                {
                    case "onLoad": args = new[] { typeof(IRibbonUI) }; break;
                    case "onAction":
                        if (control == "checkBox" || control == "toggleButton") args = new[] { typeof(IRibbonControl), typeof(bool) };
                        if (control == "dropDown") args = new[] { typeof(IRibbonControl), typeof(string), typeof(int) };
                        break;
                    case "onChange": args = new[] { typeof(IRibbonControl), typeof(string) }; break;
                    case "getPressed": result = typeof(bool); break;
                    case "getSelectedItemIndex": result = typeof(int); break;
                    case "getLabel": case "getSupertip": case "getImage": case "getText": result = typeof(string); break;
                    default: continue;
                }
                // GetMethod with a type array finds only a public method with exactly these
                // parameter types. A missing name or a different signature gives null, and the
                // assertion names the control and attribute.
                var method = typeof(DALNELORAddin).GetMethod(a.Value, args);
                Assert.True(method != null && method.ReturnType == result, control + " " + a.Name + "=\"" + a.Value + "\"");
                named.Add(a.Value);
            }
            // Checks the reverse direction: any public method whose first parameter is
            // IRibbonControl must be named somewhere in the XML.
            var callbacks = typeof(DALNELORAddin).GetMethods().Where(m => m.GetParameters().FirstOrDefault()?.ParameterType == typeof(IRibbonControl));
            Assert.Empty(callbacks.Select(m => m.Name).Except(named));
        }

        [Fact]
        public void ConnectionCachesTheRulerSettingsAndShutdownReleasesTheHost() => KeepingSettings(() =>
        {
            // Saves ruler on with tolerance 23 before connecting; the private fields show that
            // connection read them into the add-in.
            UserSettings.SaveZoomSettings(true, 23);
            var doc = Docs.New("Văn bản");
            var view = doc.Application.ActiveWindow.View;
            var ribbon = new TestRibbon();
            var addin = Connect(doc.Application, ribbon);
            Assert.True(Field<bool>(addin, "_checkRuler"));
            Assert.Equal(23, Field<int>(addin, "_rulerTolerancePct"));
            addin.OnToggleAllMarks(Ctl, true);
            Assert.True(addin.GetShowAllMarks(Ctl));

            Array custom = new object[0];
            // After OnBeginShutdown the toggle no longer reaches the view: ShowAll stays true
            // while the getter reports false. A tolerance change invalidates nothing.
            addin.OnBeginShutdown(ref custom);
            addin.OnToggleAllMarks(Ctl, false);
            Assert.True(view.ShowAll);
            Assert.False(addin.GetShowAllMarks(Ctl));
            addin.OnDuongKeSaiSoChanged(Ctl, "5");
            Assert.Empty(ribbon.Invalidated);
            // The getter still reports false after disconnection.
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Assert.False(addin.GetShowAllMarks(Ctl));
        });

        [Fact]
        public void NumberToWordsDialogReadsEachGroupOfThreeWithItsScale()
        {
            // Builds the dialog with a null owner and the given input, then reads the result box.
            string Words(string input) { using (var f = new NumberToWordsDialog(null, input)) return Field<TextBox>(f, "resultTextBox").Text; }
            // Keys stand for the words; the units group has no scale word.
            string Sep = S.WordSeparator(), End = S.CurrencySuffix();
            // The groups of "1005" are "1" and "005". The second group is read in full as zero
            // hundred, then the zero-tens word, then five. "15" uses the ten word with the form of
            // five that follows tens, and " 21 " is trimmed and uses the form of one that follows
            // tens.
            Assert.Equal(S.Digit1() + Sep + S.ThousandWord() + Sep + S.Digit0() + S.HundredWord() + Sep + S.ZeroTensWord() + S.Digit5() + End, Words("1005"));
            Assert.Equal(S.TenWord() + Sep + S.FiveAfterTens() + End, Words("15"));
            Assert.Equal(S.Digit2() + S.TensWord() + Sep + S.OneAfterTens() + End, Words(" 21 "));
            Assert.Equal(S.NegativePrefix() + S.Digit7() + End, Words("-7"));
            // Zero gives its own fixed text, without the currency suffix; text that is not a
            // number gives S.BaN().
            Assert.Equal(S.ZeroAmountWords(), Words("0"));
            Assert.Equal(S.BaN(), Words("12x"));
        }

        [Fact]
        public void PageMarginsInCompactModeGiveEverySectionTheDecreeMarginsOnA4() => KeepingSettings(() =>
        {
            // In NĐ30 mode the document gets two sections, and the second one is switched to
            // Letter paper.
            UserSettings.CurrentMode(CheckMode.NĐ30);
            var doc = Docs.New("Trang một", "Trang hai");
            doc.Paragraphs[2].Range.InsertBreak(Word.WdBreakType.wdSectionBreakNextPage);
            doc.Sections[2].PageSetup.PaperSize = Word.WdPaperSize.wdPaperLetter;
            using (new Dialogs()) DocumentFormatter.ApplyPageMargins(doc, doc.Application);
            // The command keeps both sections and gives each one A4 paper with margins of 20, 20,
            // 30 and 15 mm converted to points.
            Assert.Equal(2, doc.Sections.Count);
            foreach (Word.Section section in doc.Sections)
            {
                var ps = section.PageSetup;
                Assert.Equal(Word.WdPaperSize.wdPaperA4, ps.PaperSize);
                Assert.Equal(new[] { 20f, 20f, 30f, 15f }.Select(mm => mm * DocumentFormatter.PointsPerMillimeter), new[] { ps.TopMargin, ps.BottomMargin, ps.LeftMargin, ps.RightMargin });
            }
        });
    }
}
