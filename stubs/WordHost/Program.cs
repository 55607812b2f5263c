// Stand-in for Word's window and host (the start): Word can't be had here, so this program does its part and no
// more. It opens the .docx named on the command line (or a blank document) in the stand-in Application, connects
// the add-in as Word does, turns its ribbon XML into WinForms controls wired to the callbacks by name with
// Office's signatures, and shows the paragraphs with their highlights and the insertion point (a click places it),
// the status bar and the custom task panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using DALNELOR.TheThucVanBan;
using Extensibility;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new HostForm(args.Length > 0 ? args[0] : null));
        }
    }

    /// <summary>The control Office passes to every ribbon callback.</summary>
    internal class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag, object context) { Id = id; Tag = tag; Context = context; }
        public string Id { get; }
        public object Context { get; }
        public string Tag { get; }
    }

    /// <summary>The document's paragraphs, read-only, each run drawn on its highlight colour, wrapped at the width, with
    /// a caret at the insertion point; a click names the paragraph under it (Paragraphs.Count below the last).</summary>
    internal class DocumentView : Panel
    {
        public readonly List<List<Tuple<string, Color>>> Paragraphs = new List<List<Tuple<string, Color>>>();
        public readonly List<int> Starts = new List<int>();
        public int Caret = -1;
        public event Action<int> ParagraphClicked;
        private readonly List<float> _tops = new List<float>();

        public DocumentView()
        {
            Dock = DockStyle.Fill;
            AutoScroll = true;
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var format = new StringFormat(StringFormat.GenericTypographic);
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            float line = Font.GetHeight(e.Graphics) + 4, top = AutoScrollPosition.Y + 6, y = top;
            _tops.Clear();
            for (int i = 0; i < Paragraphs.Count; i++)
            {
                _tops.Add(y - AutoScrollPosition.Y);
                float x = 6;
                int at = 0, caret = i < Starts.Count && (i + 1 == Starts.Count || Starts[i + 1] > Caret) ? Caret - Starts[i] : -1;
                foreach (var run in Paragraphs[i])
                    foreach (string word in Regex.Split(run.Item1, @"(?<=\s)").Where(w => w.Length > 0))
                    {
                        SizeF size = e.Graphics.MeasureString(word, Font, PointF.Empty, format);
                        if (x + size.Width > ClientSize.Width - 6 && x > 6) { x = 6; y += line; }
                        if (!run.Item2.IsEmpty)
                            using (var back = new SolidBrush(run.Item2)) e.Graphics.FillRectangle(back, x, y, size.Width, line);
                        e.Graphics.DrawString(word, Font, Brushes.Black, x, y + 2, format);
                        if (caret >= at && caret < at + word.Length)
                            DrawCaret(e.Graphics, x + e.Graphics.MeasureString(word.Substring(0, caret - at), Font, PointF.Empty, format).Width, y, line);
                        at += word.Length;
                        x += size.Width;
                    }
                if (caret == at) DrawCaret(e.Graphics, x, y, line);
                y += line;
            }
            _tops.Add(y - AutoScrollPosition.Y);
            var min = new Size(0, (int)(y - top) + 12);
            if (AutoScrollMinSize != min) AutoScrollMinSize = min;
        }

        private static void DrawCaret(Graphics g, float x, float y, float line) => g.DrawLine(Pens.Black, x, y + 1, x, y + line - 1);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            float y = e.Y - AutoScrollPosition.Y;
            ParagraphClicked?.Invoke(Math.Max(0, _tops.Count(t => t <= y) - 1));
        }
    }

    internal class HostForm : Form, IRibbonUI
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2009/07/customui";
        // Highlight colours by WdColorIndex (0 = none).
        private static readonly Color[] Highlights = { Color.Empty, Color.Black, Color.Blue, Color.Cyan, Color.Lime, Color.Magenta,
            Color.Red, Color.Yellow, Color.White, Color.Navy, Color.Teal, Color.Green, Color.Purple, Color.DarkRed, Color.Olive,
            Color.Gray, Color.Silver };
        private const int WdUndefined = 9999999;

        private readonly Word.Application _app = new Word.Application();
        private readonly DALNELORAddin _addin = new DALNELORAddin();
        private readonly Dictionary<string, List<Action>> _getters = new Dictionary<string, List<Action>>();
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true };
        private readonly DocumentView _view = new DocumentView();
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Height = 22, BorderStyle = BorderStyle.Fixed3D, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolTip _tips = new ToolTip();
        private bool _reading;

        public HostForm(string path)
        {
            Text = "Word";
            Size = new Size(1280, 860);
            var file = new ToolStripMenuItem("Tệp");
            file.DropDownItems.Add("Mở...", null, (s, e) => OpenOrSave(false));
            file.DropDownItems.Add("Lưu thành...", null, (s, e) => OpenOrSave(true));
            file.DropDownItems.Add("Thoát", null, (s, e) => Close());
            var menu = new MenuStrip();
            menu.Items.Add(file);
            Controls.Add(_view);
            Controls.Add(_status);
            Controls.Add(_ribbon);
            Controls.Add(menu);
            MainMenuStrip = menu;
            _view.ParagraphClicked += PlaceInsertionPoint;

            ShowDocument(path != null ? _app.Documents.Open(Path.GetFullPath(path)) : _app.Documents.Add());
            _app.Visible = true;

            var factory = new CTPFactory();
            factory.PaneCreated += (s, pane) => HostPane(pane);
            Array custom = new object[0];
            _addin.OnConnection(_app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            _addin.CTPFactoryAvailable(factory);
            XElement ui = XDocument.Parse(_addin.GetCustomUI("Microsoft.Word.Document")).Root;
            // Groups from every tab are laid out in one row, with no tabs. getVisible and
            // getEnabled are never called, so every control shows and is enabled. Office honours
            // the tabs and calls both of those getters.
            foreach (XElement group in ui.Descendants(Ns + "group"))
                AddGroup(group);
            Call((string)ui.Attribute("onLoad"), (IRibbonUI)this);
            _addin.OnStartupComplete(ref custom);
            ((IRibbonUI)this).Invalidate();

            var timer = new Timer { Interval = 300 };
            string shown = null;
            // The status bar is polled every 300 ms instead of being shown at once as in Word, so
            // text that is set and then replaced within one interval may never appear.
            timer.Tick += (s, e) => { if (_app.StatusBar != shown) _status.Text = shown = _app.StatusBar; };
            timer.Start();
            FormClosing += (s, e) =>
            {
                timer.Stop();
                Array c = new object[0];
                _addin.OnBeginShutdown(ref c);
                _addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref c);
            };
        }

        // IRibbonUI: the host re-reads the getters, as Office does.
        void IRibbonUI.Invalidate()
        {
            // The getters run at once, for every control. Office only marks the controls as stale
            // and calls their getters again when it next displays them.
            foreach (var list in _getters.Values) list.ForEach(a => a());
        }

        public void InvalidateControl(string ControlID)
        {
            if (_getters.TryGetValue(ControlID, out var list)) list.ForEach(a => a());
        }

        private void ShowDocument(Word.Document doc)
        {
            _app.ActiveWindow.Hwnd = (int)Handle;
            Text = Path.GetFileName(doc.FullName) + " - Word";
            RefreshView();
            ((IRibbonUI)this).Invalidate();
        }

        private void OpenOrSave(bool save)
        {
            using (FileDialog dlg = save ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dlg.Filter = "Word (*.docx)|*.docx";
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                if (save) { _app.ActiveDocument.SaveAs2(dlg.FileName); Text = Path.GetFileName(dlg.FileName) + " - Word"; }
                else ShowDocument(_app.Documents.Open(dlg.FileName));
            }
        }

        // The paragraphs, read-only, with the highlight colours of the document.
        private void RefreshView()
        {
            Word.Document doc = _app.ActiveDocument;
            _view.Paragraphs.Clear();
            _view.Starts.Clear();
            for (int i = 1; i <= doc.Paragraphs.Count; i++)
            {
                Word.Range r = doc.Paragraphs[i].Range;
                string text = new string((r.Text ?? "").TrimEnd('\r').Select(ch => ch < ' ' && ch != '\t' ? ' ' : ch).ToArray());
                var runs = new List<Tuple<string, Color>>();
                CollectHighlights(doc, r.Start, r.End, (s, e, color) =>
                {
                    int a = Math.Min(s - r.Start, text.Length), b = Math.Min(e - r.Start, text.Length);
                    if (b > a) runs.Add(Tuple.Create(text.Substring(a, b - a), color > 0 && color < Highlights.Length ? Highlights[color] : Color.Empty));
                });
                _view.Paragraphs.Add(runs);
                _view.Starts.Add(r.Start);
            }
            _view.Caret = _app.Selection.Start;
            _view.Invalidate();
        }

        // A click collapses the Selection to the start of the clicked paragraph, or below the last one to the end of the
        // text (before the final paragraph mark), as the user places the cursor in Word.
        private void PlaceInsertionPoint(int paragraph)
        {
            Word.Document doc = _app.ActiveDocument;
            int at = paragraph < _view.Starts.Count ? _view.Starts[paragraph] : doc.Content.End - 1;
            // Word places the insertion point at the character that was clicked. Here a click
            // reaches only the start of a paragraph, or the end of the text below the last
            // paragraph.
            doc.Range(at, at).Select();
            _view.Caret = _app.Selection.Start;
            _view.Invalidate();
        }

        // Splits a mixed range in halves until each part has one highlight colour.
        private static void CollectHighlights(Word.Document doc, int start, int end, Action<int, int, int> run)
        {
            if (end <= start) return;
            int color = (int)doc.Range(start, end).HighlightColorIndex;
            if (color == WdUndefined && end - start > 1)
            {
                int mid = (start + end) / 2;
                CollectHighlights(doc, start, mid, run);
                CollectHighlights(doc, mid, end, run);
            }
            else run(start, end, color);
        }

        // A custom task pane: its control in a panel docked at the side, shown while the pane is visible.
        private void HostPane(CustomTaskPane pane)
        {
            var panel = new Panel { Dock = DockStyle.Right, BorderStyle = BorderStyle.FixedSingle };
            var content = (Control)pane.ContentControl;
            if (content is Form f) { f.TopLevel = false; f.FormBorderStyle = FormBorderStyle.None; f.Visible = true; }
            content.Dock = DockStyle.Fill;
            panel.Controls.Add(content);
            panel.Controls.Add(new Label { Text = pane.Title, Dock = DockStyle.Top, Height = 20 });
            Controls.Add(panel);
            Controls.SetChildIndex(panel, 1);
            EventHandler layout = (s, e) =>
            {
                panel.Visible = pane.Visible;
                panel.Width = pane.Width;
                // Word also docks panes at the top or bottom, or lets them float. Here any dock
                // position other than left becomes a right-hand panel.
                panel.Dock = pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? DockStyle.Left : DockStyle.Right;
            };
            pane.Changed += layout;
            layout(null, EventArgs.Empty);
        }

        // A group: its controls in columns of three, as a ribbon group lays them out.
        private void AddGroup(XElement group)
        {
            var box = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, FlowDirection = FlowDirection.TopDown, BorderStyle = BorderStyle.FixedSingle };
            var columns = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            FlowLayoutPanel column = null;
            foreach (XElement e in group.Elements())
            {
                if (column == null || column.Controls.Count == 3)
                    columns.Controls.Add(column = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, FlowDirection = FlowDirection.TopDown });
                column.Controls.Add(MakeControl(e));
            }
            box.Controls.Add(columns);
            box.Controls.Add(new Label { Text = (string)group.Attribute("label"), AutoSize = true, ForeColor = Color.DimGray });
            _ribbon.Controls.Add(box);
        }

        private Control MakeControl(XElement e)
        {
            IRibbonControl ctl = Ctl(e);
            switch (e.Name.LocalName)
            {
                case "button":
                    var button = new Button { AutoSize = true };
                    button.Click += (s, a) => Act((string)e.Attribute("onAction"), ctl);
                    Bind(e, () => { button.Text = Label(e, ctl); _tips.SetToolTip(button, Tip(e, ctl)); });
                    return button;
                case "toggleButton":
                case "checkBox":
                    var check = new CheckBox { AutoSize = true, Appearance = e.Name.LocalName == "checkBox" ? Appearance.Normal : Appearance.Button };
                    check.Click += (s, a) => Act((string)e.Attribute("onAction"), ctl, check.Checked);
                    Bind(e, () => { check.Text = Label(e, ctl); check.Checked = Pressed(e, ctl); _tips.SetToolTip(check, Tip(e, ctl)); });
                    return check;
                case "dropDown":
                    var items = e.Elements(Ns + "item").ToList();
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
                    combo.Items.AddRange(items.Select(i => (object)((string)i.Attribute("label") ?? (string)i.Attribute("id"))).ToArray());
                    combo.SelectedIndexChanged += (s, a) =>
                    {
                        int index = combo.SelectedIndex;
                        if (!_reading && index >= 0)
                            BeginInvoke((Action)(() => Act((string)e.Attribute("onAction"), ctl, (string)items[index].Attribute("id"), index)));
                    };
                    return Labelled(e, ctl, combo, () => combo.SelectedIndex = Convert.ToInt32(Call((string)e.Attribute("getSelectedItemIndex"), ctl) ?? 0));
                case "editBox":
                    var box = new TextBox { Width = 50 };
                    Action commit = () => { if (!_reading && box.Modified) { box.Modified = false; Act((string)e.Attribute("onChange"), ctl, box.Text); } };
                    box.KeyDown += (s, a) => { if (a.KeyCode == Keys.Enter) commit(); };
                    box.Leave += (s, a) => commit();
                    return Labelled(e, ctl, box, () => { box.Text = (string)Call((string)e.Attribute("getText"), ctl) ?? ""; box.Modified = false; });
                case "splitButton":
                case "menu":
                    var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true, Font = Font };
                    XElement head = e.Name.LocalName == "menu" ? e : e.Element(Ns + "button") ?? e.Element(Ns + "toggleButton");
                    ToolStripDropDownItem drop = e.Name.LocalName == "splitButton" ? new ToolStripSplitButton() : (ToolStripDropDownItem)new ToolStripDropDownButton();
                    if (drop is ToolStripSplitButton split) split.ButtonClick += (s, a) => Act((string)head.Attribute("onAction"), Ctl(head));
                    Bind(head, () => { drop.Text = Label(head, Ctl(head)); drop.ToolTipText = Tip(head, Ctl(head)); });
                    AddMenuItems(drop, e.Name.LocalName == "menu" ? e : e.Element(Ns + "menu"));
                    strip.Items.Add(drop);
                    return strip;
                // Ribbon elements without a case above are shown only as their static label, with
                // no callbacks wired. These include comboBox, gallery, dynamicMenu, labelControl
                // and box. Office renders and wires all of them.
                default:
                    return new Label { AutoSize = true, Text = (string)e.Attribute("label") ?? "" };
            }
        }

        private void AddMenuItems(ToolStripDropDownItem parent, XElement menu)
        {
            parent.DropDown.Font = Font;
            foreach (XElement e in menu?.Elements() ?? Enumerable.Empty<XElement>())
            {
                if (e.Name.LocalName == "menuSeparator") { parent.DropDownItems.Add(new ToolStripSeparator()); continue; }
                IRibbonControl ctl = Ctl(e);
                var item = new ToolStripMenuItem();
                if (e.Name.LocalName == "menu") AddMenuItems(item, e);
                else if (e.Name.LocalName == "button") item.Click += (s, a) => Act((string)e.Attribute("onAction"), ctl);
                else item.Click += (s, a) => Act((string)e.Attribute("onAction"), ctl, !item.Checked);
                Bind(e, () =>
                {
                    item.Text = Label(e, ctl);
                    item.ToolTipText = Tip(e, ctl);
                    if (e.Name.LocalName == "toggleButton" || e.Name.LocalName == "checkBox") item.Checked = Pressed(e, ctl);
                });
                parent.DropDownItems.Add(item);
            }
        }

        // A dropDown or editBox: its label beside the control; read fills the control from the getter.
        private Control Labelled(XElement e, IRibbonControl ctl, Control input, Action read)
        {
            var row = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty };
            var label = new Label { AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 0) };
            row.Controls.Add(label);
            row.Controls.Add(input);
            Bind(e, () => { label.Text = Label(e, ctl); _reading = true; try { read(); } finally { _reading = false; } _tips.SetToolTip(input, Tip(e, ctl)); });
            return row;
        }

        private IRibbonControl Ctl(XElement e) => new RibbonControl((string)e.Attribute("id"), (string)e.Attribute("tag"), _app.ActiveWindow);

        private void Bind(XElement e, Action getter)
        {
            string id = (string)e.Attribute("id") ?? "";
            if (!_getters.TryGetValue(id, out var list)) _getters[id] = list = new List<Action>();
            list.Add(getter);
        }

        private string Label(XElement e, IRibbonControl ctl) =>
            (string)Call((string)e.Attribute("getLabel"), ctl) ?? (string)e.Attribute("label") ?? (string)e.Attribute("id");

        private bool Pressed(XElement e, IRibbonControl ctl) => Call((string)e.Attribute("getPressed"), ctl) as bool? ?? false;

        // Supertip and screentip as the tooltip; an image from getImage is shown as its name.
        private string Tip(XElement e, IRibbonControl ctl)
        {
            string tip = (string)Call((string)e.Attribute("getSupertip"), ctl) ?? (string)e.Attribute("supertip")
                ?? (string)Call((string)e.Attribute("getScreentip"), ctl) ?? (string)e.Attribute("screentip") ?? "";
            object image = Call((string)e.Attribute("getImage"), ctl);
            return image is string name ? (tip + "\n[" + name + "]").Trim() : tip;
        }

        // A user action: the callback, then the document view is read again.
        private void Act(string name, params object[] args)
        {
            Call(name, args);
            RefreshView();
        }

        // Calls the add-in's public method of that name and argument count, as Office does through IDispatch.
        private object Call(string name, params object[] args)
        {
            if (string.IsNullOrEmpty(name)) return null;
            MethodInfo method = _addin.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            // A missing callback, or one that throws, is reported in the document's status bar
            // here. Office never writes callback errors to the status bar.
            if (method == null) { _app.StatusBar = "Không có callback " + name; return null; }
            try { return method.Invoke(_addin, args); }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine(name + ": " + ex.InnerException);
                _app.StatusBar = name + ": " + ex.InnerException?.Message;
                return null;
            }
        }
    }
}
