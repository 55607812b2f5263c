/*
 * Implements a COM-registered Word add-in that Word connects through IDTExtensibility2, supplies
 * ribbon XML and its callbacks, and hands a custom task pane factory to. Ribbon clicks are routed
 * to static helpers: UserSettings holds the persisted standard mode and ruler settings,
 * DocumentChecker scans and highlights, PickerForm lets the user pick issues,
 * WordDocumentFormatter applies them, and CaptionInserter inserts title and closing blocks. The
 * scan handlers share one sequence: turn off screen updating, collect issues, highlight them, show
 * the picker owned by Word's active window, apply the chosen items inside one custom undo record,
 * then rescan and re-highlight. The Word application, ribbon, factory and task pane references are
 * set by host callbacks and held in fields. ReleaseAllComObjects releases and nulls them on
 * disconnection or shutdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using DALNELOR.TheThucVanBan;
using DocumentFormatting;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace DALNELOR.TheThucVanBan
{
    /// <summary>
    /// ComVisible, Guid and ProgId are what make this class creatable through COM registration, so
    /// changing the Guid or ProgId means the registered entry no longer points at this class.
    /// </summary>
    [ComVisible(true)]
    [Guid("B5E7C812-3D4F-4E89-9A1D-6C2E4F8B7A10")]
    [ProgId("DALNELOR.TheThucVanBan.WordAddin.Offline")]
    public class DALNELORAddin : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        // 1. Metadata / Constants
        public const string VERSION = "6.0.2 Offline";
        /// <summary>
        /// Shown only in the about dialog built by OnThongTinClicked.
        /// </summary>
        public const string AUTHOR = "Thông Tin đại diện: Nguyễn Văn An.";
        public const string CONTACT = "Liên hệ: lienhe@vanban-tools.example | Website: https://vanban-tools.example";

        // 2. Fields & Properties
        private Microsoft.Office.Interop.Word.Application _wordApp;
        /// <summary>
        /// Null until OnRibbonLoad runs and again after ReleaseAllComObjects, so every Invalidate
        /// or InvalidateControl call below checks it first.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Received in CTPFactoryAvailable and used only by OnXemMauND30Clicked to create the
        /// sample pane once.
        /// </summary>
        private ICTPFactory _ctpFactory;
        /// <summary>
        /// Created on the first successful click of OnXemMauND30Clicked and then kept, so later
        /// clicks only toggle its visibility instead of creating another pane.
        /// </summary>
        private Microsoft.Office.Core.CustomTaskPane _sampleTaskPane;

        // State cache
        private bool _checkRuler;
        /// <summary>
        /// Cached copies of UserSettings.ShowRuler and ZoomPercent, refreshed in OnConnection and
        /// after the settings dialog returns OK; the scan handlers pass UserSettings values
        /// straight to CollectItems.
        /// </summary>
        private int _rulerTolerancePct;
        /// <summary>
        /// Set only in OnConnection when the command line matches an embedding marker; once true,
        /// the settings reads there are skipped.
        /// </summary>
        private bool _isEmbedding = false;
        
        // Releases the COM references held by the add-in
        private void ReleaseAllComObjects(bool isShuttingDown)
        {
            // Only a host shutdown triggers ComponentManager.KillProcesses; its exceptions are
            // swallowed so the COM releases below still run.
            try
            {
                if (isShuttingDown)
                {
                    ComponentManager.KillProcesses();
                }
            }
            catch { }

            // Nil out CTP control and factory
            try
            {
                // Each reference is released in its own try block so a failure on one does not
                // leave the later ones held, and the field is nulled in both paths so no later
                // call reuses a released wrapper.
                if (_sampleTaskPane != null && Marshal.IsComObject(_sampleTaskPane))
                {
                    Marshal.ReleaseComObject(_sampleTaskPane);
                }
                _sampleTaskPane = null;
            }
            catch { _sampleTaskPane = null; }

            try
            {
                // The factory is released after the pane it created; from here on
                // OnXemMauND30Clicked finds it null and goes straight to the standalone side
                // panel.
                if (_ctpFactory != null && Marshal.IsComObject(_ctpFactory))
                {
                    Marshal.ReleaseComObject(_ctpFactory);
                }
                _ctpFactory = null;
            }
            catch { _ctpFactory = null; }

            try
            {
                // After this the ribbon reference is gone, so settings changes made later can no
                // longer refresh ribbon controls.
                if (_ribbon != null && Marshal.IsComObject(_ribbon))
                {
                    Marshal.ReleaseComObject(_ribbon);
                }
                _ribbon = null;
            }
            catch { _ribbon = null; }

            try
            {
                // The Word application reference is released last; once it is null, every handler
                // that checks _wordApp takes its guard path.
                if (_wordApp != null && Marshal.IsComObject(_wordApp))
                {
                    Marshal.ReleaseComObject(_wordApp);
                }
                _wordApp = null;
            }
            catch { _wordApp = null; }
        }

        // 3. IDTExtensibility2 Methods
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            // The 'as' cast leaves _wordApp null if the host object is not a Word Application,
            // which the handlers then treat like having no open document.
            _wordApp = Application as Microsoft.Office.Interop.Word.Application;

            // Detect when Word runs as an embedded OLE server
            string commandLine = "";
            // Reading the command line is wrapped so a failure leaves an empty string and the
            // IndexOf tests below still run.
            try { commandLine = Environment.CommandLine ?? ""; } catch { }
            // The tests are ordinal and case-insensitive and any one match is enough; for example
            // a command line ending in "/embedding" matches both the first and third tests.
            if (commandLine.IndexOf("/Embedding", StringComparison.OrdinalIgnoreCase) >= 0 ||
                commandLine.IndexOf("-Embedding", StringComparison.OrdinalIgnoreCase) >= 0 ||
                commandLine.IndexOf("Embedding", StringComparison.OrdinalIgnoreCase) >= 0 ||
                commandLine.IndexOf("HQ_Word", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _isEmbedding = true;
                // The early return keeps _wordApp assigned but leaves _checkRuler false,
                // _rulerTolerancePct zero and EnsureLoaded uncalled for this session.
                return; // Skip loading settings inside OLE containers
            }

            // Load cached config
            _checkRuler = UserSettings.ShowRuler();
            // These two cached reads happen before EnsureLoaded is called on the next line.
            _rulerTolerancePct = UserSettings.ZoomPercent();

            UserSettings.EnsureLoaded(false);
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            // Passes true only for ext_dm_HostShutdown, so unloading the add-in while Word stays
            // open releases the references without calling KillProcesses.
            ReleaseAllComObjects(RemoveMode == ext_DisconnectMode.ext_dm_HostShutdown);
        }

        /// <summary>
        /// OnAddInsUpdate and OnStartupComplete are required by IDTExtensibility2 and do nothing
        /// here.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom) { }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            // OnDisconnection can still run after this; by then every field is null, so its
            // releases do nothing, though a host-shutdown disconnection calls KillProcesses again.
            ReleaseAllComObjects(true);
        }

        // 3b. ICustomTaskPaneConsumer Methods
        public void CTPFactoryAvailable(Microsoft.Office.Core.ICTPFactory CTPFactoryInst)
        {
            // Stored without being used here; the pane is built lazily when the sample viewer
            // button is first clicked.
            _ctpFactory = CTPFactoryInst;
        }

        // 4. IRibbonExtensibility Methods
        // Returns the custom Ribbon XML.
        public string GetCustomUI(string RibbonID)
        {
            // RibbonID is ignored, so every ribbon Word asks for gets the same XML; the callback
            // names in that XML must match the public methods of this class.
            return VBA_RibbonCallback.RIBBON_XML;
        }

        // Called when Ribbon is loaded. We save _ribbon interface.
        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            // Kept so that mode and setting changes can force Word to re-query labels, images and
            // control states.
            _ribbon = ribbonUI;
        }

        // ==============================================================================
        // CUSTOM STANDARD DROPDOWN CALLBACKS
        // ==============================================================================
        public int GetSelectedStandardIndex(IRibbonControl control)
        {
            // Index 1 corresponds to CheckMode.NĐ30 in OnStandardIndexChanged, so the dropdown
            // item order and this mapping must stay in step.
            if (UserSettings.IsCompactMode())
            {
                return 1; // NĐ30 (Index 1)
            }
            return 0; // NĐ13 (Index 0)
        }

        public void OnStandardIndexChanged(IRibbonControl control, string selectedId, int selectedIndex)
        {
            // Only index 1 selects NĐ30; index 0, or any other index, selects NĐ13.
            UserSettings.CurrentMode(selectedIndex == 1 ? CheckMode.NĐ30 : CheckMode.NĐ13);
            
            // The mode is persisted before the ribbon is invalidated, so the getters that rerun,
            // such as the label and image callbacks below, read the new mode.
            UserSettings.SaveCurrentMode();
            if (_ribbon != null) _ribbon.Invalidate();

            // Read after the mode change, so the status bar and message name the newly selected
            // standard.
            string stdName = UserSettings.GetDefaultText();
            if (_wordApp != null) _wordApp.StatusBar = "✅ Đã chuyển sang tuân thủ Nghị định: " + stdName + " | © Công cụ Thể thức Văn bản";
            MessageBox.Show("THỐNG NHẤT MỘT LUỒNG NGit.\nĐã chuyển đổi thành công sang tuân thủ thể thức Nghị định: " + stdName, "Thể thức chuẩn đã được thay đổi", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Reruns on every ribbon invalidation, so after a mode switch the main button shows the
        /// other standard's label.
        /// </summary>
        public string GetStandardMainLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
            {
                return "🏦 NĐ 30/2020/NĐ-CP";
            }
            return "🏦 NĐ 13/2023/NĐ-CP";
        }

        /// <summary>
        /// Returns an image identifier per mode; the ribbon loads the image that the name refers
        /// to.
        /// </summary>
        public string GetStandardMainImage(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
            {
                return "Logo_64x64_11";
            }
            return "Logo_64x64_8"; // Blue logo for NĐ13
        }

        /// <summary>
        /// Flips between the two modes: compact mode switches to NĐ13, anything else to NĐ30. It
        /// then follows the same persist, invalidate and notify steps as the dropdown handler.
        /// </summary>
        public void OnToggleStandardClicked(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
            {
                UserSettings.CurrentMode(CheckMode.NĐ13);
            }
            else
            {
                UserSettings.CurrentMode(CheckMode.NĐ30);
            }
            
            UserSettings.SaveCurrentMode();
            if (_ribbon != null) _ribbon.Invalidate();

            string stdName = UserSettings.GetDefaultText();
            if (_wordApp != null) _wordApp.StatusBar = "✅ Đã chuyển sang tuân thủ Nghị định: " + stdName + " | © Công cụ Thể thức Văn bản";
            MessageBox.Show("THỐNG NHẤT MỘT LUỒNG NGit.\nĐã chuyển đổi thành công sang tuân thủ thể thức Nghị định: " + stdName, "Thể thức chuẩn đã được thay đổi", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void OnXemBangHD05Clicked(IRibbonControl control)
        {
            // The PDF is looked for beside the add-in assembly, then one folder up; for an
            // assembly in folder A\B it tries A\B\bang_vietnam first and A\bang_vietnam second.
            try
            {
                // Construct absolute path to Bảng xuống dòng (County-Level).pdf inside the plugin's bang_vietnam folder
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                string localFile = Path.Combine(pluginDir, "bang_vietnam", "Bảng xuống dòng (County-Level).pdf");
                if (!File.Exists(localFile))
                {
                    // Check parent folder level in fallback
                    string parentDir = Path.GetDirectoryName(pluginDir);
                    // GetDirectoryName yields null for a root folder, in which case localFile
                    // keeps the first candidate and the existence test below fails.
                    if (!string.IsNullOrEmpty(parentDir))
                    {
                        localFile = Path.Combine(parentDir, "bang_vietnam", "Bảng xuống dòng (County-Level).pdf");
                    }
                }

                if (File.Exists(localFile))
                {
                    // Process.Start with a file path opens it through the file's associated
                    // application; the online page is used only when neither candidate exists.
                    System.Diagnostics.Process.Start(localFile);
                }
                else
                {
                    // Fall back to the online page
                    System.Diagnostics.Process.Start("https://vanban-docs.example/#content");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as no application registered for PDF files, ends here with the
                // exception message shown.
                MessageBox.Show("Lỗi mở tài liệu hướng dẫn: " + ex.Message, "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // 5. Ribbon Callbacks

        public void OnSoatLoiClicked(IRibbonControl control)
        {
            // Without Word or an active document there is nothing to scan, so the handler stops
            // before touching the document.
            if (_wordApp == null || _wordApp.ActiveDocument == null)
            {
                MessageBox.Show("Vui lòng mở hoặc tạo tài liệu Word trước khi soát lỗi!", "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var doc = _wordApp.ActiveDocument;
            // Captured once so the status bar and the final message name the same standard even if
            // settings change meanwhile.
            string currentStdName = UserSettings.GetDefaultText();
            _wordApp.StatusBar = $"🔄 Đang quét lỗi thể thức {currentStdName}...";

            // Clear previous highlights
            DocumentChecker.ClearHighlight(doc);

            // Disable screen updating to improve speed
            bool oldScreenUpdating = true;
            // The previous value is saved and restored in the finally below; it defaults to true,
            // so if reading it fails screen updating is switched back on afterwards.
            try { oldScreenUpdating = _wordApp.ScreenUpdating; _wordApp.ScreenUpdating = false; } catch { }

            List<RecordInfo> issues = null;
            try
            {
                // The ruler flag and tolerance are read from UserSettings at call time, so changes
                // made from the ribbon apply to the next scan without reconnecting.
                issues = DocumentChecker.CollectItems(doc, UserSettings.ShowRuler(), UserSettings.ZoomPercent(), null);
                // DoEvents pumps pending window messages between the long COM steps so Word's
                // window keeps repainting and responding while screen updating is off.
                System.Windows.Forms.Application.DoEvents();

                // HighlightMatches runs before PrepareDocument, and both run only when the list is
                // non-empty.
                if (issues != null && issues.Count > 0)
                {
                    DocumentChecker.HighlightMatches(doc, issues);
                    System.Windows.Forms.Application.DoEvents();
                    DocumentChecker.PrepareDocument(doc, issues);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            finally
            {
                // Restored even when the scan throws; the status bar is cleared on the same path.
                try { _wordApp.ScreenUpdating = oldScreenUpdating; } catch { }
                _wordApp.StatusBar = "";
            }

            // A null result and an empty list are both reported as a document with no issues.
            if (issues == null || issues.Count == 0)
            {
                MessageBox.Show(
                    $"🎊 TỔNG KẾT\n" +
                    $"Tài liệu hoàn toàn đáp ứng thể thức {currentStdName}, không có lỗi nào cần xử lý.",
                    "Công cụ Thể thức Văn bản",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
                return;
            }

            // The using block disposes the picker after the dialog closes, including after the
            // corrections run.
            using (var formLoi = new PickerForm(issues, doc, 0))
            {
                IntPtr hWnd = IntPtr.Zero;
                // The owner handle comes from Word's active window; if that throws or there is no
                // window, it stays zero and the dialog is shown without an owner.
                try { if (_wordApp != null && _wordApp.ActiveWindow != null) hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd); } catch { }
                formLoi.TopMost = true;
                formLoi.StartPosition = FormStartPosition.CenterScreen;
                // WindowHandleWrapper wraps the raw handle so it can be passed as the dialog
                // owner, keeping the picker tied to Word's window.
                DialogResult result = (hWnd != IntPtr.Zero) ? formLoi.ShowDialog(new WindowHandleWrapper(hWnd)) : formLoi.ShowDialog();
                // Cancel, or an OK with nothing selected, leaves the document untouched and no
                // undo record is opened.
                if (result == DialogResult.OK && formLoi.SelectedItems() != null && formLoi.SelectedItems().Count > 0)
                {
                    // EXECUTION UNDO RECORD COMBINED
                    UndoRecord rec = null;
                    // StartCustomRecord groups the following edits into one undo entry; if it
                    // throws, the corrections still run and are recorded as separate undo steps.
                    try
                    {
                        rec = _wordApp.UndoRecord;
                        rec.StartCustomRecord("Công cụ Thể thức Văn bản - SoatLoi & UnderlineFix");
                    }
                    catch { }

                    _wordApp.StatusBar = "⏳ Đang thực thi sửa lỗi...";
                    int fixedCount = 0;
                    bool oldScreenUpdatingFix = true;
                    try { oldScreenUpdatingFix = _wordApp.ScreenUpdating; _wordApp.ScreenUpdating = false; } catch { }

                    try
                    {
                        // ApplyFixes receives the selected items and the kinds combined by the
                        // picker, and its return value is the count shown in the summary.
                        fixedCount = WordDocumentFormatter.ApplyFixes(doc, formLoi.SelectedItems(), formLoi.CombinedKinds());
                        System.Windows.Forms.Application.DoEvents();
                        // Highlights are cleared before the rescan so only issues that remain
                        // after the corrections are marked again.
                        DocumentChecker.ClearHighlight(doc);
                        System.Windows.Forms.Application.DoEvents();

                        // The rescan runs before the undo record is ended, so its highlighting is
                        // part of the same undo entry as the corrections.
                        var freshIssues = DocumentChecker.CollectItems(doc, UserSettings.ShowRuler(), UserSettings.ZoomPercent(), null);
                        System.Windows.Forms.Application.DoEvents();
                        if (freshIssues != null && freshIssues.Count > 0)
                        {
                            DocumentChecker.HighlightMatches(doc, freshIssues);
                            DocumentChecker.PrepareDocument(doc, freshIssues);
                        }
                    }
                    finally
                    {
                        // Screen updating is restored before the undo record is closed, and each
                        // step is wrapped so one failure does not skip the others.
                        try { _wordApp.ScreenUpdating = oldScreenUpdatingFix; } catch { }
                        try { if (rec != null) rec.EndCustomRecord(); } catch { }
                        _wordApp.StatusBar = "";
                    }

                    MessageBox.Show(
                        $"✅ ĐÃ SỬA LỖI & GHI NHẬN LỊCH SỬ UNDO\n" +
                        $"Tổng số lỗi đã sửa chữa chính xác: {fixedCount}",
                        "Công cụ Thể thức Văn bản",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                }
            }
        }

        /// <summary>
        /// Follows the same pick-and-correct path as OnSoatLoiClicked, but does not clear or
        /// highlight before showing the picker, and the picker is shown without TopMost or
        /// centring.
        /// </summary>
        public void OnTuDongSuaClicked(IRibbonControl control)
        {
            if (_wordApp == null || _wordApp.ActiveDocument == null)
            {
                MessageBox.Show("Vui lòng mở hoặc tạo tài liệu Word trước khi sửa lỗi!", "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var doc = _wordApp.ActiveDocument;
            string currentStdName = UserSettings.GetDefaultText();
            _wordApp.StatusBar = $"🔄 Đang quét lỗi thể thức {currentStdName} để tự động sửa...";

            bool oldScreenUpdating = true;
            // As in the first handler, the saved value defaults to true and is restored in the
            // finally block below.
            try { oldScreenUpdating = _wordApp.ScreenUpdating; _wordApp.ScreenUpdating = false; } catch { }

            // issues is assigned only inside the try; if CollectItems throws, the finally restores
            // screen updating and the exception leaves the handler.
            List<RecordInfo> issues;
            try
            {
                // SoatLoi readonly pass
                issues = DocumentChecker.CollectItems(doc, UserSettings.ShowRuler(), UserSettings.ZoomPercent(), null);
                System.Windows.Forms.Application.DoEvents();
            }
            finally
            {
                try { _wordApp.ScreenUpdating = oldScreenUpdating; } catch { }
            }

            if (issues == null || issues.Count == 0)
            {
                _wordApp.StatusBar = "";
                MessageBox.Show($"Không phát hiện bất kỳ lỗi định dạng nào cần sửa theo thể thức {currentStdName}.", "Kết quả quét tự động", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The status text is cleared before the modal picker opens so it does not linger while
            // the user chooses.
            _wordApp.StatusBar = "";

            using (var formLoi = new PickerForm(issues, doc, 0))
            {
                IntPtr hWnd = IntPtr.Zero;
                try { if (_wordApp != null && _wordApp.ActiveWindow != null) hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd); } catch { }
                DialogResult result = (hWnd != IntPtr.Zero) ? formLoi.ShowDialog(new WindowHandleWrapper(hWnd)) : formLoi.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var selectedIssues = formLoi.SelectedItems();
                    // An empty selection returns before any undo record is opened, so nothing is
                    // written to the undo list.
                    if (selectedIssues == null || selectedIssues.Count == 0)
                    {
                        return;
                    }

                    // EXECUTION OF FIX UNDER UNDO RECORD
                    UndoRecord rec = null;
                    try
                    {
                        // Same grouping as the first handler: every edit up to EndCustomRecord in
                        // the finally becomes one undo entry.
                        rec = _wordApp.UndoRecord;
                        rec.StartCustomRecord("Công cụ Thể thức Văn bản - SoatLoi & UnderlineFix");
                    }
                    catch { }

                    _wordApp.StatusBar = "⏳ Đang thực thi sửa lỗi...";
                    int fixedCount = 0;
                    bool oldScreenUpdatingFix = true;
                    try { oldScreenUpdatingFix = _wordApp.ScreenUpdating; _wordApp.ScreenUpdating = false; } catch { }

                    try
                    {
                        // SelectedItems is queried again here and for the summary, so the picker
                        // must return the same selection on each call after it closes.
                        fixedCount = WordDocumentFormatter.ApplyFixes(doc, formLoi.SelectedItems(), formLoi.CombinedKinds());
                        System.Windows.Forms.Application.DoEvents();
                        DocumentChecker.ClearHighlight(doc);
                        System.Windows.Forms.Application.DoEvents();

                        // The rescan inside the record re-marks whatever the applied corrections
                        // did not resolve.
                        var freshIssues = DocumentChecker.CollectItems(doc, UserSettings.ShowRuler(), UserSettings.ZoomPercent(), null);
                        System.Windows.Forms.Application.DoEvents();
                        if (freshIssues != null && freshIssues.Count > 0)
                        {
                            DocumentChecker.HighlightMatches(doc, freshIssues);
                            System.Windows.Forms.Application.DoEvents();
                            DocumentChecker.PrepareDocument(doc, freshIssues);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                    finally
                    {
                        try { _wordApp.ScreenUpdating = oldScreenUpdatingFix; } catch { }
                        _wordApp.StatusBar = "";
                        try { if (rec != null) rec.EndCustomRecord(); } catch { }
                    }

                    // Placeholder {0} receives fixedCount and {1} the number of selected items;
                    // for example 7 applied out of 9 selected shows 7 and 9.
                    MessageBox.Show(
                        string.Format(
                            "✅ HOÀN TẤT SỬA LỖI THÀNH CÔNG & ĐÃ TỰ ĐỘNG DẬP THUỚ\n" +
                            "Hệ thống đã sửa chữa thành công {0} lỗi validated/selected / Tổng: {1} map.",
                            fixedCount, formLoi.SelectedItems().Count, currentStdName),
                        "Công cụ Thể thức Văn bản - Hoàn thành",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                }
            }
        }

        /// <summary>
        /// Reverts one undo step on the active document and clears highlights; it does not track
        /// which step came from this add-in.
        /// </summary>
        public void OnHoanTacSuaClicked(IRibbonControl control)
        {
            if (_wordApp == null || _wordApp.ActiveDocument == null)
            {
                MessageBox.Show("Vui lòng mở tài liệu trước.", "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var doc = _wordApp.ActiveDocument;
            try
            {
                // Call Word's native Undo
                object times = 1;
                // Undo takes the count by reference as an object; with 1 it reverts the most
                // recent undo entry, which is the custom record only if the user has made no edit
                // since.
                doc.Undo(ref times);

                // Reset Highlight
                DocumentChecker.ClearHighlight(doc);
                // Highlights are cleared after the undo, so marks left from before the undone step
                // are removed as well.
                _wordApp.StatusBar = "↶ Đã hoàn tất lịch sử Undo sửa lỗi gần nhất.";
                
                MessageBox.Show(
                    "↶ ĐÃ HOÀN TÁC ĐỊNH DẠNG (UNDO)\n" +
                    "Hệ thống đã trả tài liệu về thể thức trước khi tiến hành quét và sửa lỗi.",
                    "Hoàn tác thành công",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            catch (Exception ex)
            {
                // Any COM error from Undo or ClearHighlight is shown to the user rather than
                // propagated to Word.
                MessageBox.Show("Không thể Undo thao tác này (Có thể bạn đã thực hiện thao tác khác báất sau đó):\n" + ex.Message, "Undo Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        public void OnCauHinhClicked(IRibbonControl control)
        {
            try
            {
                // The settings form is disposed by the using block whether it closes with OK or
                // Cancel.
                using (var formCauHinh = new SettingsForm())
                {
                    IntPtr parentHandle = IntPtr.Zero;
                    try
                    {
                        if (_wordApp != null && _wordApp.ActiveWindow != null)
                        {
                            parentHandle = new IntPtr(_wordApp.ActiveWindow.Hwnd);
                        }
                    }
                    catch
                    {
                        // Only if reading the active window throws does it fall back to the Word
                        // process's main window handle; a zero handle shows the dialog unowned.
                        try { parentHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle; } catch { }
                    }

                    DialogResult result;
                    if (parentHandle != IntPtr.Zero)
                    {
                        result = formCauHinh.ShowDialog(new WindowHandleWrapper(parentHandle));
                    }
                    else
                    {
                        result = formCauHinh.ShowDialog();
                    }

                    // On OK the cached fields are refreshed and the whole ribbon is invalidated,
                    // so toggles, text boxes and mode-dependent labels re-read UserSettings.
                    if (result == DialogResult.OK)
                    {
                        _checkRuler = UserSettings.ShowRuler();
                        _rulerTolerancePct = UserSettings.ZoomPercent();

                        if (_ribbon != null) _ribbon.Invalidate();
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is included in the message along with the exception text.
                MessageBox.Show("Lỗi khởi tạo cửa sổ cấu hình:\n" + ex.Message + "\n\n" + ex.StackTrace, "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ------------------------------------------------------------------
        // Ribbon callbacks for the ruler check settings
        // ------------------------------------------------------------------

        public bool GetKiemTraDuongKe(IRibbonControl control)
        {
            // The toggle's pressed state is read from UserSettings each time Word asks, rather
            // than from the _checkRuler cache.
            return UserSettings.ShowRuler();
        }

        public void OnToggleKiemTraDuongKe(IRibbonControl control, bool pressed)
        {
            // The new value is stored and persisted through SaveCurrentMode; only the tolerance
            // control btn_DuongKeSaiSo is invalidated so its text is re-queried.
            UserSettings.ShowRuler(pressed);
            UserSettings.SaveCurrentMode();
            if (_ribbon != null) _ribbon.InvalidateControl("btn_DuongKeSaiSo");

            if (_wordApp != null)
            {
                // The status message only reports the new state; the next scan picks it up through
                // UserSettings.ShowRuler.
                _wordApp.StatusBar = pressed
                    ? "ℹ️ Đã BẬT kiểm tra lệch thước kẻ (Chỉ số Conversion skew)."
                    : "ℹ️ Đã TẮT kiểm tra lệch thước kẻ.";
            }
        }

        public string GetDuongKeSaiSo(IRibbonControl control)
        {
            // Formats the stored tolerance with int.ToString; this is what the edit control shows
            // after each invalidation.
            return UserSettings.ZoomPercent().ToString();
        }

        public void OnDuongKeSaiSoChanged(IRibbonControl control, string text)
        {
            // Only whole numbers from 0 to 100 inclusive are stored: "35" saves 35, while "abc",
            // "-5" or "150" leave the setting unchanged.
            if (int.TryParse(text, out int val))
            {
                if (val >= 0 && val <= 100)
                {
                    UserSettings.ZoomPercent(val);
                    UserSettings.SaveCurrentMode();
                }
            }
            // Ensure combobox edits stay restored if invalid
            if (_ribbon != null) _ribbon.InvalidateControl("btn_DuongKeSaiSo");
        }

        // ------------------------------------------------------------------
        // Title Formatting Label Callbacks (standard aware)
        // ------------------------------------------------------------------

        public string GetChenBangDauLabel(IRibbonControl control)
        {
            // Every label and supertip getter in this group branches on IsCompactMode in the same
            // way and is re-queried whenever the ribbon is invalidated after a mode change.
            if (UserSettings.IsCompactMode())
                return "V. NĐ 30/2020 BẢNG ĐẦU TAI VĂN BẢN (Template)";
            return "V. NĐ 13/2023 BẢNG ĐẦU TAI VĂN BẢN (Template)";
        }

        public string GetChenBangDauSupertip(IRibbonControl control)
        {
            // The measurements inside these texts are display text only; nothing in this class
            // reads them.
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề căn xuống dòng mặc định theo Nghị định 30/2020/NĐ-CP chuẩn (835.0 pt Thước, 89.0/261.0 pt Hai cột đều trọng lượng).";
            return "Chèn bảng tiêu đề căn xuống dòng mặc định theo Nghị định 13/2023/NĐ-CP chuẩn (845.0 pt Thước, 84.0/236.8 pt Hai cột đều trọng lượng).";
        }

        public string GetCapTCTLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "V. 🏦 CẤP TỔ CHỨC (NĐ 30)";
            return "V. 🏦 CẤP TỔ CHỨC (NĐ 13)";
        }

        public string GetCapTCTSupertip(IRibbonControl control)
        {
            // These tooltips describe what CaptionInserter inserts; the inserter decides the
            // actual layout, so the text must be kept in step with it by hand.
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề 2 cột đều trọng lượng 50/50 (295/279 pt) theo Nghị định 30/2020/NĐ-CP cho cấp Tổ chức.";
            return "Chèn bảng tiêu đề 2 cột đều trọng lượng 50/50 (285/281 pt) theo Nghị định 13/2023/NĐ-CP cho cấp Tổ chức.";
        }

        public string GetCapCTLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "V. 📂 CẤP CÔNG TY (NĐ 30)";
            return "V. 📂 CẤP CÔNG TY (NĐ 13)";
        }

        public string GetCapCTSupertip(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề 2 cột thu hẹp 61/39 (408/261 pt) theo Nghị định 30/2020/NĐ-CP cho cấp Công ty.";
            return "Chèn bảng tiêu đề 2 cột thu hẹp 61/39 (403/237 pt) theo Nghị định 13/2023/NĐ-CP cho cấp Công ty.";
        }

        public string GetCapDLLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "V. 🏢 CẤP ĐƠN VỊ (NĐ 30)";
            return "V. 🏢 CẤP ĐƠN VỊ (NĐ 13)";
        }

        public string GetCapDLSupertip(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề 2 cột siêu hẹp 67/33 (448/221 pt) theo Nghị định 30/2020/NĐ-CP cho cấp Đơn vị trực thuộc.";
            return "Chèn bảng tiêu đề 2 cột siêu hẹp 67/33 (441/199 pt) theo Nghị định 13/2023/NĐ-CP cho cấp Đơn vị trực thuộc.";
        }

        public string GetCapEVNLabel(IRibbonControl control)
        {
            // The label switches only the standard named in brackets; the rest of the text is the
            // same in both modes.
            if (UserSettings.IsCompactMode())
                return "V. 🏦 EVN & ĐƠN VỊ NGANG (NĐ 30)";
            return "V. 🏦 EVN & ĐƠN VỊ NGANG (NĐ 13)";
        }

        public string GetCapEVNSupertip(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề 3 cột ngang (EVN 49/11/39 | Đơn vị ngang 50/50) căn giữa hoặc lề trái/phải theo Nghị định 30/2020/NĐ-CP.";
            return "Chèn bảng tiêu đề 3 cột ngang (EVN 49/11/39 | Đơn vị ngang 50/50) căn giữa hoặc lề trái/phải theo Nghị định 13/2023/NĐ-CP.";
        }

        public string GetCapCustomLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "V. ⚙️ CẤU HÌNH TÙY CHỈNH (NĐ 30)";
            return "V. ⚙️ CẤU HÌNH TÙY CHỈNH (NĐ 13)";
        }

        public string GetCapCustomSupertip(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Chèn bảng tiêu đề có điều chỉnh được ngọài diên và khổ giấy theo Nghị định 30/2020/NĐ-CP.";
            return "Chèn bảng tiêu đề có điều chỉnh được ngọài diên và khổ giấy theo Nghị định 13/2023/NĐ-CP.";
        }

        public string GetChenBangCuoiLabel(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "V. NĐ 30/2020 THỂ THỨC VĂN BẢN (Template)";
            return "V. NĐ 13/2023 THỂ THỨC VĂN BẢN (Template)";
        }

        public string GetChenBangCuoiSupertip(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Chèn bảng thể thức kết thúc siêu đề căn xuống dòng theo Nghị định 30/2020/NĐ-CP chuẩn (835.0 pt Thước, 147.3 pt Chuẩn).";
            return "Chèn bảng thể thức kết thúc siêu đề căn xuống dòng theo Nghị định 13/2023/NĐ-CP chuẩn (845.0 pt Thước, 155.1 pt Chuẩn).";
        }

        public string GetChenBangCuoi1Label(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Cuối ✔・Cấp 1/2 (NĐ 30)";
            return "Cuối ✔・Cấp 1/2 (NĐ 13)";
        }

        public string GetChenBangCuoi1Supertip(IRibbonControl control)
        {
            // The supertip changes only the standard number between the two modes.
            if (UserSettings.IsCompactMode())
                return "Chèn ngay khung kết thúc SHX của Nghị định 30 tự động hóa mịn căn từ Level 1 trở lên (Đơn vị: điểm pt).";
            return "Chèn ngay khung kết thúc SHX của Nghị định 13 tự động hóa mịn căn từ Level 1 trở lên (Đơn vị: điểm pt).";
        }

        public string GetChenBangCuoi2Label(IRibbonControl control)
        {
            if (UserSettings.IsCompactMode())
                return "Cuối 🛠・Cấp 3/4 (NĐ 30)";
            return "Cuối 🛠・Cấp 3/4 (NĐ 13)";
        }

        public string GetChenBangCuoi2Supertip(IRibbonControl control)
        {
            // Both branches return the same text, so this tooltip reads the same in either mode.
            if (UserSettings.IsCompactMode())
                return "Chèn khung kết thúc chuẩn SHX cho các Level 3/4/5... hỗ trợ đệm tùy chỉnh (Đơn vị: điểm pt).";
            return "Chèn khung kết thúc chuẩn SHX cho các Level 3/4/5... hỗ trợ đệm tùy chỉnh (Đơn vị: điểm pt).";
        }

        // ==========================
        // INSERTION RIBBON CALLBACKS
        // ==========================

        public void OnChenBangDauClicked(IRibbonControl control)
        {
            // The second argument picks the title block variant and the third is a nullable bool;
            // OnChenBangDauClicked, OnChenCapCTClicked and OnChenBangDauAutoClicked all pass 2 and
            // null, so they insert the same block.
            CaptionInserter.InsertTitleBlock(_wordApp, 2, null);
        }

        public void OnChenCapTCTClicked(IRibbonControl control)
        {
            // The five Cap buttons pass the variant numbers 1 to 5 with null, one variant per
            // button.
            CaptionInserter.InsertTitleBlock(_wordApp, 1, null);
        }

        public void OnChenCapCTClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 2, null);
        }

        public void OnChenCapDLClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 3, null);
        }

        public void OnChenCapEVNClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 4, null);
        }

        public void OnChenCapCustomClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 5, null);
        }

        // Callbacks for Dropdown Buttons in Banner Group
        public void OnChenBangDauAutoClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 2, null);
        }

        public void OnChenBangDauDocClicked(IRibbonControl control)
        {
            // The Doc and Ngang buttons differ from the Auto one only in passing false or true
            // instead of null as the third argument.
            CaptionInserter.InsertTitleBlock(_wordApp, 2, false);
        }

        public void OnChenBangDauNgangClicked(IRibbonControl control)
        {
            CaptionInserter.InsertTitleBlock(_wordApp, 2, true);
        }

        public void OnChenBangCuoiClicked(IRibbonControl control)
        {
            // OnChenBangCuoiClicked and OnChenCuoiAutoClicked both pass null and so behave the
            // same.
            CaptionInserter.InsertNoticeBlock(_wordApp, null);
        }

        public void OnChenBangCuoiCustomClicked(IRibbonControl control)
        {
            // The only button that calls InsertSummaryBlock instead of InsertNoticeBlock.
            CaptionInserter.InsertSummaryBlock(_wordApp, null);
        }

        public void OnChenCuoiAutoClicked(IRibbonControl control)
        {
            CaptionInserter.InsertNoticeBlock(_wordApp, null);
        }

        public void OnChenCuoiDocClicked(IRibbonControl control)
        {
            // Like the title block buttons, false and true replace null to select the Doc or Ngang
            // form.
            CaptionInserter.InsertNoticeBlock(_wordApp, false);
        }

        public void OnChenCuoiNgangClicked(IRibbonControl control)
        {
            CaptionInserter.InsertNoticeBlock(_wordApp, true);
        }

        // ==========================
        // MẪU VĂN BẢN DÂN SỰ DIRECTLY RIBBON CALLBACK
        // ==========================

        public void OnXemMauND30Clicked(IRibbonControl control)
        {
            try
            {
                // A pane is created only once and only when Word has supplied a factory; the
                // ProgID passed to CreateCTP names the control that Word hosts inside the pane.
                if (_sampleTaskPane == null && _ctpFactory != null)
                {
                    try
                    {
                        // CreateCTP registers the task pane under this add-in
                        _sampleTaskPane = _ctpFactory.CreateCTP("DALNELOR.TheThucVanBan.Offline.SampleViewerControl", "Mẫu văn bản dân sự", Type.Missing);
                        _sampleTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                        _sampleTaskPane.Visible = true;

                        // Setting the width can throw in some dock states, so it is attempted
                        // separately and failure keeps the default width.
                        try { _sampleTaskPane.Width = 650; } catch { }

                        // The cast succeeds only when the hosted control is a SampleViewerControl;
                        // it then receives the Word application reference it needs.
                        var ctrl = _sampleTaskPane.ContentControl as SampleViewerControl;
                        if (ctrl != null)
                        {
                            ctrl.SetWordApp(_wordApp);
                        }
                        // Returning here makes the first click show the new pane instead of
                        // immediately toggling it hidden.
                        return;
                    }
                    catch
                    {
                        // On failure the field is nulled, so the next click tries creation again,
                        // while this click goes on to the standalone panel.
                        _sampleTaskPane = null;
                    }
                }

                if (_sampleTaskPane != null)
                {
                    // Later clicks flip visibility, reapplying the width whenever the pane becomes
                    // visible.
                    _sampleTaskPane.Visible = !_sampleTaskPane.Visible;

                    // Ensure size is applied when toggling back visible
                    if (_sampleTaskPane.Visible)
                    {
                        try { _sampleTaskPane.Width = 650; } catch { }
                    }
                    return;
                }
            }
            catch { }

            // Fall back to a standalone window when no task pane is available
            WordSidePanelForm.ToggleSidePanel(_wordApp);
        }

        // ------------------------------------------------------------------
        // Term check ribbon callbacks
        // ------------------------------------------------------------------

        public void OnSoatChinhTaClicked(IRibbonControl control)
        {
            // Scans with ComponentManager instead of DocumentChecker, does not clear existing
            // highlights first, and does not call PrepareDocument.
            if (_wordApp == null || _wordApp.ActiveDocument == null)
            {
                MessageBox.Show("Vui lòng mở hoặc tạo tài liệu Word trước khi sửa lỗi!", "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var doc = _wordApp.ActiveDocument;
            _wordApp.StatusBar = "🔄 Đang quét \"ta\" (tổ chức / công ty / đơn vị)...";

            bool oldScreenUpdating = true;
            // Only the current value is read here; screen updating is switched off inside the try
            // so the finally always restores this saved value.
            try { oldScreenUpdating = _wordApp.ScreenUpdating; } catch { }

            var issues = new List<RecordInfo>();
            try
            {
                try { _wordApp.ScreenUpdating = false; } catch { }

                // The callback writes each progress message to the status bar and pumps messages,
                // so Word repaints during the scan; its own errors are swallowed so the scan
                // continues.
                ComponentManager.CheckDocumentWithProgress(doc, issues, (msg) => {
                    try {
                        _wordApp.StatusBar = msg;
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch { }
                });
                System.Windows.Forms.Application.DoEvents();

                // Called even when no issues were found; the empty check comes after screen
                // updating is restored.
                DocumentChecker.HighlightMatches(doc, issues);
                System.Windows.Forms.Application.DoEvents();
            }
            finally
            {
                try { _wordApp.ScreenUpdating = oldScreenUpdating; } catch { }
                _wordApp.StatusBar = "";
            }

            // The list is created locally, so it is never null here and only the count is tested.
            if (issues.Count == 0)
            {
                MessageBox.Show("Không phát hiện bất kỳ lỗi dùng sai \"ta\", \"tổ chức\" hay \"đơn vị\" nào.", "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var formLoi = new PickerForm(issues, doc, 0))
            {
                IntPtr hWnd = IntPtr.Zero;
                try { if (_wordApp != null && _wordApp.ActiveWindow != null) hWnd = new IntPtr(_wordApp.ActiveWindow.Hwnd); } catch { }
                formLoi.TopMost = true;
                formLoi.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = (hWnd != IntPtr.Zero) ? formLoi.ShowDialog(new WindowHandleWrapper(hWnd)) : formLoi.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var selectedIssues = formLoi.SelectedItems();
                    if (selectedIssues == null || selectedIssues.Count == 0)
                    {
                        return;
                    }

                    _wordApp.StatusBar = "⏳ Đang thực thi sửa lỗi...";
                    int fixedCount = 0;

                    // As in the format-fix handlers, the fixes and the rescan fall inside one
                    // custom undo record, so one Undo reverts them together.
                    UndoRecord rec = null;
                    try
                    {
                        rec = _wordApp.UndoRecord;
                        rec.StartCustomRecord("Công cụ Thể thức Văn bản - SoatLoi & UnderlineFix");
                    }
                    catch { }

                    // The ScreenUpdating switch sits inside the try, so the finally restores the
                    // value saved before the first scan.
                    try
                    {
                        try { _wordApp.ScreenUpdating = false; } catch { }

                        fixedCount = WordDocumentFormatter.ApplyFixes(doc, formLoi.SelectedItems(), formLoi.CombinedKinds());
                        System.Windows.Forms.Application.DoEvents();
                        DocumentChecker.ClearHighlight(doc);

                        var freshIssues = new List<RecordInfo>();
                        // The rescan uses CheckDocument without progress reporting and fills a
                        // fresh list, so only remaining issues are highlighted again.
                        ComponentManager.CheckDocument(doc, freshIssues);
                        if (freshIssues.Count > 0)
                        {
                            DocumentChecker.HighlightMatches(doc, freshIssues);
                        }
                    }
                    finally
                    {
                        // The status text is cleared before the undo record is closed, in the same
                        // order as OnTuDongSuaClicked.
                        try { _wordApp.ScreenUpdating = oldScreenUpdating; } catch { }
                        _wordApp.StatusBar = "";
                        try { if (rec != null) rec.EndCustomRecord(); } catch { }
                    }

                    MessageBox.Show(
                        $"✅ ĐÃ SỬA CHỮA THÀNH CÔNG & BỔ SUNG LỖI \"TA / ĐƠN VỊ / TỔ CHỨC\"\n" +
                        $"Tổng số lỗi đã sửa chữa chính xác: {fixedCount}",
                        "Công cụ Thể thức Văn bản",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );
                }
            }
        }

        public void OnXoaDanhDauClicked(IRibbonControl control)
        {
            // With no document this returns silently, unlike the scan handlers, which show a
            // warning.
            if (_wordApp == null || _wordApp.ActiveDocument == null)
            {
                return;
            }

            var doc = _wordApp.ActiveDocument;
            
            // Clears all marks from the document, including ones left by either scan handler, and
            // shows a confirmation afterwards.
            DocumentChecker.ClearHighlight(doc);

            MessageBox.Show(
                "🧼 Đã xóa toàn bộ đánh dấu màu lỗi trong tài liệu theo chuẩn AutoCorrect Exceptions!",
                "Công cụ Thể thức Văn bản",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );
        }

        // ------------------------------------------------------------------
        // Ẩn Ghi Chú Khi In Ribbon Callbacks
        // ------------------------------------------------------------------

        public bool GetAnGhiChuKhiInPressed(IRibbonControl control)
        {
            try
            {
                // Checking Documents.Count first avoids reading ActiveDocument when nothing is
                // open; any COM error is also reported as not pressed.
                if (_wordApp == null || _wordApp.Documents.Count == 0)
                {
                    return false;
                }
                // The pressed state reflects the active document, so it can differ as the user
                // switches between documents.
                return DocumentFormatter.IsDocumentTracked(_wordApp.ActiveDocument);
            }
            catch
            {
                return false;
            }
        }

        public void OnAnGhiChuKhiInToggled(IRibbonControl control, bool isPressed)
        {
            try
            {
                // ToggleFormattingBackup receives the application rather than a document, and the
                // pressed value decides which way it switches.
                DocumentFormatter.ToggleFormattingBackup(_wordApp, isPressed);
                
                // Refresh toggle state indicator dynamically
                if (_ribbon != null)
                {
                    // Invalidating the toggle makes Word call GetAnGhiChuKhiInPressed again, so
                    // the button shows the document's actual state after the change.
                    _ribbon.InvalidateControl("tglAnGhiChuKhiIn");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi chuyển định dạng tàng hình hidden text:\n" + ex.Message,
                    "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ------------------------------------------------------------------
        // Border View Toggles Callbacks (Show / Hide Outlines & Margins)
        // ------------------------------------------------------------------

        public bool GetShowBoundaries(IRibbonControl control)
        {
            try
            {
                // Each view getter in this group returns false on any error, such as having no
                // active window, rather than failing the ribbon query.
                return _wordApp.ActiveWindow.View.ShowTextBoundaries;
            }
            catch
            {
                return false;
            }
        }

        public void OnToggleBoundaries(IRibbonControl control, bool isPressed)
        {
            try
            {
                // Applies only to the active window's view; each setter swallows errors, so a
                // press with no window does nothing.
                _wordApp.ActiveWindow.View.ShowTextBoundaries = isPressed;
            }
            catch { }
        }

        public bool GetShowCropMarks(IRibbonControl control)
        {
            try
            {
                // Read from the active window each time Word asks, so the state follows whichever
                // window is active.
                return _wordApp.ActiveWindow.View.ShowCropMarks;
            }
            catch
            {
                return false;
            }
        }

        public void OnToggleCropMarks(IRibbonControl control, bool isPressed)
        {
            try
            {
                _wordApp.ActiveWindow.View.ShowCropMarks = isPressed;
            }
            catch { }
        }

        public bool GetShowAllMarks(IRibbonControl control)
        {
            try
            {
                // ShowAll controls the display of formatting marks in the active window's view.
                return _wordApp.ActiveWindow.View.ShowAll;
            }
            catch
            {
                return false;
            }
        }

        public void OnToggleAllMarks(IRibbonControl control, bool isPressed)
        {
            try
            {
                _wordApp.ActiveWindow.View.ShowAll = isPressed;
            }
            catch { }
        }

        public void OnThongTinClicked(IRibbonControl control)
        {
            // The dialog text joins the version, author and contact constants with a prompt; only
            // a Yes answer opens the site.
            string msg =
                $"📋 CÔNG CỤ MẪU CHÍNH THỨC {VERSION}\n\n" +
                $"{AUTHOR}\n\n" +
                $"{CONTACT}\n\n" +
                "Mở trang web chính thức vanban-tools.example để truy cập hồ sơ, mẫu biểu mới nhất và cập nhật phiên bản?";

            DialogResult result = MessageBox.Show(
                msg,
                "Thông tin tác giả & Công cụ Mẫu Chính thức",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Information
            );

            if (result == DialogResult.Yes)
            {
                try
                {
                    // Opening the site through the shell is tried only after Yes, and a failure is
                    // ignored without any message.
                    Process.Start("https://vanban-tools.example");
                }
                catch { }
            }
        }

        public void OnOpenDriveUpdateClicked(IRibbonControl control)
        {
            try
            {
                // The same site as the about dialog, but here a failure to open it is reported to
                // the user.
                Process.Start("https://vanban-tools.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi mở trang web:\n" + ex.Message, "Công cụ Thể thức Văn bản", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void OnGoCaiDatClicked(IRibbonControl control)
        {
            try
            {
                // A relative command path; the script runs it from the temp folder set as the
                // working directory below.
                string dddgPath = @"ATVPKGR\evnaddin_win.exe";
                // MessageBoxDefaultButton.Button2 makes No the default answer, so pressing Enter
                // cancels.
                DialogResult confirm = MessageBox.Show(
                    "⚠️ CẢNH BÁO BẢO MẬT & SAO LƯU TỰ ĐỘNG\n\n" +
                    "Lệnh gỡ bỏ mã TRIBIH OpenXML Hoang Lan và KTH.LAM SHX bảo vệ " +
                    "sẽ xóa toàn bộ thư mục username DefaultTemplates / ambisoft / DDT.\n\n" +
                    "Hệ thống sẽ TỰ ĐỘNG sao lưu 5 file Template an toàn trước khi gỡ cài đặt.\n" +
                    "Bạn có chắc chắn muốn tiến hành gỡ cài đặt " + dddgPath + "?",
                    "Xác nhận gỡ cài đặt an toàn",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2
                );

                if (confirm != DialogResult.Yes)
                    return;

                // Generate CMD batch file to execute in pure command prompt visibility
                string cmdFile = Path.Combine(Path.GetTempPath(), "EVN_Hybrid_Uninstall_v387331.cmd");
                // The script switches the console to code page 65001 (UTF-8) and creates a backup
                // folder on the desktop. It copies each of five template files only if it exists,
                // runs the command in dddgPath, then deletes two folders and one file under the
                // user profile.
                string batContent = "@echo off\r\n" +
                    "title EVN SPC - Gỡ cài đặt an toàn thể thức Formatting Engine v3.87.3.31\r\n" +
                    "color 0E\r\n" +
                    "chcp 65001 >nul\r\n" +
                    "cls\r\n" +
                    "echo =======================================================================\r\n" +
                    "echo    TIEN TRINH GO CAI DAT, SAO LUU DU PHONG & DAT LAI MO PHONG\r\n" +
                    "echo                " + dddgPath + " ^| Cong cu The thuc Van ban\r\n" +
                    "echo =======================================================================\r\n" +
                    "echo.\r\n" +
                    "echo [1/4] Dang khoi tao thu muc sao luu tuyet doi an toan tren o C:\\...\r\n" +
                    "set \"DESKTOP_BACKUP=%USERPROFILE%\\Desktop\\EVN_Staging_Backup_Templates\"\r\n" +
                    "if not exist \"%DESKTOP_BACKUP%\" mkdir \"%DESKTOP_BACKUP%\"\r\n" +
                    "echo.\r\n" +
                    "echo [2/4] Dang tu dong sao luu cac file TEM-T, TST, dd chinh thu tho\r\n" +
                    "echo       vao thu muc an toan %DESKTOP_BACKUP% (KHONG XOA Setup.exe)...\r\n" +
                    "set \"USER_TEMPLATES_DIR=%USERPROFILE%\\DefaultTemplates\"\r\n" +
                    "if exist \"%USER_TEMPLATES_DIR%\\EVN Mau Van Ban.dotml\" (\r\n" +
                    "    copy /Y \"%USER_TEMPLATES_DIR%\\EVN Mau Van Ban.dotml\" \"%DESKTOP_BACKUP%\\EVN Mau Van Ban.dotml\"\r\n" +
                    "    echo     - Da sao luu: EVN Mau Van Ban.dotml\r\n" +
                    ") else (\r\n" +
                    "    echo     - Canh bao: Khong tim thay file EVN Mau Van Ban.dotml\r\n" +
                    ")\r\n" +
                    "if exist \"%USER_TEMPLATES_DIR%\\EVN Thieu ky luat ngan gon.dotml\" (\r\n" +
                    "    copy /Y \"%USER_TEMPLATES_DIR%\\EVN Thieu ky luat ngan gon.dotml\" \"%DESKTOP_BACKUP%\\EVN Thieu ky luat ngan gon.dotml\"\r\n" +
                    "    echo     - Da sao luu: EVN Thieu ky luat ngan gon.dotml\r\n" +
                    ")\r\n" +
                    "if exist \"%USER_TEMPLATES_DIR%\\EVN Thong bao ket luan.dotml\" (\r\n" +
                    "    copy /Y \"%USER_TEMPLATES_DIR%\\EVN Thong bao ket luan.dotml\" \"%DESKTOP_BACKUP%\\EVN Thong bao ket luan.dotml\"\r\n" +
                    "    echo     - Da sao luu: EVN Thong bao ket luan.dotml\r\n" +
                    ")\r\n" +
                    "if exist \"%USER_TEMPLATES_DIR%\\EVN_SPC_Doc_TongKet.md\" (\r\n" +
                    "    copy /Y \"%USER_TEMPLATES_DIR%\\EVN_SPC_Doc_TongKet.md\" \"%DESKTOP_BACKUP%\\EVN_SPC_Doc_TongKet.md\"\r\n" +
                    "    echo     - Da sao luu: EVN_SPC_Doc_TongKet.md\r\n" +
                    ")\r\n" +
                    "if exist \"%USER_TEMPLATES_DIR%\\EVN_SPC_Hieu_Chinh_Dau_Goc.md\" (\r\n" +
                    "    copy /Y \"%USER_TEMPLATES_DIR%\\EVN_SPC_Hieu_Chinh_Dau_Goc.md\" \"%DESKTOP_BACKUP%\\EVN_SPC_Hieu_Chinh_Dau_Goc.md\"\r\n" +
                    "    echo     - Da sao luu: EVN_SPC_Hieu_Chinh_Dau_Goc.md\r\n" +
                    ")\r\n" +
                    "echo.\r\n" +
                    "echo [3/4] Dang thuc thi go bo Formatting Engine (KTH.LAM SHX & OpenXML Hoang Lan)...\r\n" +
                    dddgPath.ToUpper() + "\r\n" +
                    "echo.\r\n" +
                    "echo [4/3] Dat lai mo phong Word: Xoa sach DefaultTemplates, ambisoft, LastKnownData.xml...\r\n" +
                    "rd /S /Q \"%USERPROFILE%\\DefaultTemplates\" 2>nul\r\n" +
                    "rd /S /Q \"%USERPROFILE%\\ambisoft\" 2>nul\r\n" +
                    "del /F /Q \"%USERPROFILE%\\LastKnownData.xml\" 2>nul\r\n" +
                    "echo.\r\n" +
                    "echo =======================================================================\r\n" +
                    "echo     TIEN TRINH GO BO HOAN TAT THANH CONG AN TOAN SANG MO PHONG WORD!\r\n" +
                    "echo     Duong dan chua bien bao luu tru an toan C:\\ :\r\n" +
                    "echo     %DESKTOP_BACKUP%\r\n" +
                    "echo =======================================================================\r\n" +
                    "echo.\r\n" +
                    "pause\r\n";

                // UTF8Encoding(false) writes no byte order mark; a mark would sit before "@echo
                // off" and cmd would not read that first command correctly.
                File.WriteAllText(cmdFile, batContent, new System.Text.UTF8Encoding(false));

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = cmdFile;
                // Shell execution lets the .cmd file open in its own console window; Process.Start
                // returns at once, so the handler does not wait for the script.
                psi.UseShellExecute = true;
                psi.WorkingDirectory = Path.GetTempPath();
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Any failure writing the script or starting it is reported here; the script's own
                // outcome is shown only in its console window.
                MessageBox.Show("Lỗi mở cửa sổ dddgPath:\n" + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
