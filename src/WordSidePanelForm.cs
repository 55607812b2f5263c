/*
 * Shows SampleViewerControl in a borderless-taskbar tool window tied to a Word application. A 250
 * ms timer keeps the window aligned to the right side of Word's active window. ToggleSidePanel
 * keeps at most one instance in a static field, creating, showing or closing it. Closing the form
 * stops the timer and clears that field, so the next toggle builds a fresh panel.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DALNELOR.TheThucVanBan;

namespace DocumentFormatting
{
    public class WordSidePanelForm : Form
    {
        private static WordSidePanelForm _instance;
        private Microsoft.Office.Interop.Word.Application _wordApp;
        private SampleViewerControl _viewer;
        private Timer _positionTimer;

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out WindowRect rect);

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        public WordSidePanelForm(Microsoft.Office.Interop.Word.Application wordApp)
        {
            _wordApp = wordApp;
            BuildLayout();
            // Snaps once before the timer starts so the panel opens in place rather than waiting
            // for the first tick.
            SnapToWordWindow();
            _positionTimer = new Timer();
            _positionTimer.Interval = 250; // POLL MỖI 250ms
            _positionTimer.Tick += OnTimerTick;
            _positionTimer.Start();
        }

        private void BuildLayout()
        {
            this.Text = DocumentStrings.LocalizedStrings.atm();
            Size = new Size(650, 780);
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            BackColor = Color.White;

            _viewer = new SampleViewerControl();
            _viewer.SetWordApp(_wordApp);
            _viewer.Dock = DockStyle.Fill;
            Controls.Add(_viewer);
            FormClosing += HandleFormClosing;
        }

        /// <summary>
        /// With Word at Left=0, Top=0, Right=1920, Bottom=1040 and a 650 px panel, the panel height
        /// is 980 and it sits at x=1260, y=40. Height never drops below 400. If the panel would
        /// start less than 200 px from Word's left edge, it is set flush with Word's right edge.
        /// The panel only moves when it is more than 8 px off in position or 15 px off in height,
        /// which avoids jitter on every tick. Exceptions from Word's COM objects, for example while
        /// Word is closing, are ignored.
        /// </summary>
        private void SnapToWordWindow()
        {
            try
            {
                if (_wordApp == null || _wordApp.ActiveWindow == null) return;
                IntPtr handle = (IntPtr)_wordApp.ActiveWindow.Hwnd;
                if (!IsWindow(handle)) return;

                if (GetWindowRect(handle, out WindowRect rect))
                {
                    int wordHeight = rect.Bottom - rect.Top;
                    int panelWidth = Width;

                    int panelHeight = wordHeight - 60;
                    if (panelHeight < 400) panelHeight = 400;

                    int x = rect.Right - panelWidth - 10;
                    int y = rect.Top + 40;

                    if (x < rect.Left + 200) x = rect.Right - panelWidth;

                    if (Math.Abs(Location.X - x) > 8 || Math.Abs(Location.Y - y) > 8 || Math.Abs(Height - panelHeight) > 15)
                    {
                        Location = new Point(x, y);
                        Height = panelHeight;
                    }
                }
            }
            catch { }
        }

        public static void ToggleSidePanel(Microsoft.Office.Interop.Word.Application wordApp)
        {
            // A live, visible instance is closed. A live but hidden one is shown again instead of
            // being recreated.
            if (_instance != null && !_instance.IsDisposed)
            {
                if (_instance.Visible)
                {
                    _instance.Close();
                    _instance = null;
                    return;
                }
                _instance.Visible = true;
                _instance.BringToFront();
                return;
            }

            _instance = new WordSidePanelForm(wordApp);
            try
            {
                if (wordApp != null && wordApp.ActiveWindow != null)
                {
                    // Passing Word's window as owner keeps the panel above Word. If that fails,
                    // the panel is shown without an owner.
                    _instance.Show(new WindowHandleWrapper((IntPtr)wordApp.ActiveWindow.Hwnd));
                }
                else
                {
                    _instance.Show();
                }
            }
            catch
            {
                _instance.Show();
            }
            _instance.BringToFront();
        }

        private void OnTimerTick(object sender, EventArgs e) => SnapToWordWindow();

        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping the timer here keeps ticks from touching a closed form. Clearing _instance
            // lets the next toggle create a new panel.
            if (_positionTimer != null)
            {
                _positionTimer.Stop();
                _positionTimer.Dispose();
                _positionTimer = null;
            }
            _instance = null;
        }

        /// <summary>
        /// Four ints in Left, Top, Right, Bottom order, matching the layout GetWindowRect writes.
        /// </summary>
        private struct WindowRect
        {
            public int Left, Top, Right, Bottom;
        }
    }
}
