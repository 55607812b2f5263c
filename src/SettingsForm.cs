/*
 * Builds and runs a fixed-size settings dialog with six tabs: margins and mode, font sizes, two
 * groups of header and footer text, a glossary editor, and keyword lists. The constructor builds
 * every control first, then LoadSettings copies values from UserSettings and GlossaryStore into
 * them. Edits stay in the controls and in the in-memory entries list until OnSaveClick writes
 * everything back and closes with DialogResult.OK. OnResetClick restores defaults in the controls
 * and saves several groups at once. Five font sizes have a second editor on another tab, and
 * paired ValueChanged handlers keep each pair equal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    /// <summary>
    /// Every control is held in a field so that LoadSettings, OnSaveClick, OnResetClick and the
    /// handlers can reach it later, so all of them depend on BuildLayout having run first.
    /// </summary>
    public class SettingsForm : Form
    {
        // TabControl có nhiều tab cấu hình
        private TabControl tabControl;

        // Tab 1: Lề trang
        private RadioButton standardModeRadio, compactModeRadio;
        /// <summary>
        /// Margin inputs accept 0.0 to 10.0 in steps of 0.1. Assigning a value outside that range
        /// throws, which matters when stored margins are copied in.
        /// </summary>
        private NumericUpDown topMarginInput, bottomMarginInput, leftMarginInput, rightMarginInput;
        /// <summary>
        /// Hint beside the right margin input; OnModeChanged and LoadSettings switch it between
        /// Strings.sP() and Strings.sj() depending on the mode.
        /// </summary>
        private Label rightMarginHintLabel;
        /// <summary>
        /// Kept as a field so the mode handlers can change the group's title.
        /// </summary>
        private GroupBox marginGroup;
        private Button standardMarginsButton, compactMarginsButton;
        private CheckBox showRulerCheck;
        /// <summary>
        /// zoomInput (0 to 100) is enabled only while showRulerCheck is checked; fontScaleInput
        /// takes 8 to 24 in half steps.
        /// </summary>
        private NumericUpDown zoomInput, fontScaleInput;
        /// <summary>
        /// Note under the margins tab. Any margin value change clears it, so it only stays visible
        /// when it is set after the margins.
        /// </summary>
        private Label marginNoteLabel;

        // Tab 2: Cỡ chữ
        private NumericUpDown titleSizeInput, subtitleSizeInput, heading1SizeInput, heading2SizeInput, heading3SizeInput, heading4SizeInput, heading5SizeInput, heading6SizeInput, bodySizeInput, captionSizeInput;
        /// <summary>
        /// All size inputs take 8 to 24 in steps of 0.5 with one decimal place, as AddFontSizeRow
        /// creates them.
        /// </summary>
        private NumericUpDown quoteSizeInput, codeSizeInput, listSizeInput, footnoteSizeInput, tableSizeInput, tableHeaderSizeInput, tableCellSizeInput, sidebarSizeInput, linkSizeInput, labelSizeInput, menuSizeInput;
        private NumericUpDown toolbarSizeInput, statusSizeInput, dialogSizeInput, tooltipSizeInput;

        private TextBox headerLeftBox;
        private TextBox headerCenterBox;
        private TextBox footerCenterBox;
        private TextBox headerRightBox;
        private TextBox footerLeftBox;
        private TextBox footerRightBox;
        private TextBox textFontBox;
        private TextBox titleFontBox;

        /// <summary>
        /// Second editors for quoteSizeInput, codeSizeInput, heading6SizeInput, listSizeInput and
        /// footnoteSizeInput. Paired handlers keep each one equal to its input, and OnSaveClick
        /// reads only the inputs.
        /// </summary>
        private NumericUpDown quoteMirror;
        private NumericUpDown codeMirror;
        private NumericUpDown heading6Mirror;
        private NumericUpDown listMirror;
        private NumericUpDown footnoteMirror;
        /// <summary>
        /// Counterparts of the boxes above, read by OnSaveClick and passed together to
        /// SavePrintHeaderSet.
        /// </summary>
        private TextBox printHeaderLeftBox;
        private TextBox printHeaderCenterBox;
        private TextBox printFooterCenterBox;
        private TextBox printHeaderRightBox;
        private TextBox printFooterLeftBox;
        private TextBox printFooterRightBox;
        private TextBox printTextFontBox;
        private TextBox printReplacePatternBox;

        /// <summary>
        /// Filter bar controls: each change to searchBox or kindFilterCombo rebuilds the grid from
        /// entries.
        /// </summary>
        private TextBox searchBox;
        private ComboBox kindFilterCombo;
        private Label countLabel;
        /// <summary>
        /// Read-only grid. Each row's Tag holds the ConnectionSettings object it shows, and
        /// selection and delete find the entry through that Tag.
        /// </summary>
        private DataGridView entriesGrid;
        /// <summary>
        /// Editor fields for one entry. Saving matches on the typed name, not on the selected row.
        /// </summary>
        private TextBox entryNameBox;
        private ComboBox entryKindCombo;
        private TextBox entryPrefixBox;
        private TextBox entrySuffixBox;
        private Button saveEntryButton, deleteEntryButton, restoreEntriesButton;
        /// <summary>
        /// Working copy of the glossary. Adds, edits, deletes and restores change only this list,
        /// which reaches GlossaryStore through ReplaceAll in OnSaveClick or OnResetClick.
        /// </summary>
        private System.Collections.Generic.List<ConnectionSettings> entries = new System.Collections.Generic.List<ConnectionSettings>();
        /// <summary>
        /// Set when loading the glossary throws. While it is true, OnSaveClick does not call
        /// ReplaceAll, so the stored glossary is left as it was. Restoring or resetting the
        /// defaults clears it.
        /// </summary>
        private bool glossaryLoadFailed;

        /// <summary>
        /// Saved as trimmed text with the checkbox state through SaveKeywords in OnSaveClick.
        /// </summary>
        private TextBox headerKeywordsBox, footerKeywordsBox;
        private CheckBox keywordsEnabledCheck;
        private Button resetHeaderKeywordsButton, clearFooterKeywordsButton;

        /// <summary>
        /// saveButton and closeButton also serve as the form's AcceptButton and CancelButton.
        /// </summary>
        private Button saveButton, resetButton, closeButton;

        /// <summary>
        /// Builds all controls before loading values, because LoadSettings writes straight into
        /// fields that BuildLayout creates.
        /// </summary>
        public SettingsForm()
        {
            try
            {
                BuildLayout();
                LoadSettings();
            }
            catch (Exception ex)
            {
                // A failure while building or loading is shown with its message and stack trace
                // instead of propagating, so the form is still created. Controls set before the
                // failure keep the loaded values; the rest keep their build-time defaults.
                MessageBox.Show(Strings.Sd() + ex.Message + Strings.bH() + ex.StackTrace, Strings.SE(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Lays out a 950 by 660 client area: a 70-pixel header docked at the top, the tab control
        /// placed at y 78 with height 520 (ending at 598), and a 55-pixel footer docked at the
        /// bottom (starting at 605), so none of them overlap.
        /// </summary>
        private void BuildLayout()
        {
            Text = Strings.Se();
            ClientSize = new Size(950, 660);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            // Auto scaling is off, so every hard-coded position and size below is used as exact
            // pixels.
            AutoScaleMode = AutoScaleMode.None;
            Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular);
            BackColor = Color.White;

            // Header thân thiện
            Panel panel2 = new Panel { Dock = DockStyle.Top, Height = 70, BackColor = Color.FromArgb(16, 110, 190) };
            Label label = new Label { Text = Strings.Sf(), UseMnemonic = false, Font = new Font(Strings.SF(), 12f, FontStyle.Bold), ForeColor = Color.White, Location = new Point(18, 12), AutoSize = true };
            Label label2 = new Label { Text = Strings.SG(), UseMnemonic = false, Font = new Font(Strings.SF(), 9.25f, FontStyle.Regular), ForeColor = Color.FromArgb(230, 240, 255), Location = new Point(18, 38), AutoSize = true };
            panel2.Controls.Add(label);
            panel2.Controls.Add(label2);
            Controls.Add(panel2);

            // TabControl trung tâm
            tabControl = new TabControl
            {
                Location = new Point(15, 78),
                Size = new Size(920, 520),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular)
            };

            // Resulting tab indexes: 0 BuildMarginsTab, 1 BuildFontSizesTab, 2 BuildHeaderTab, 3
            // BuildPrintTab, 4 BuildGlossaryTab, 5 BuildKeywordsTab.
            TabPage tabPage = new TabPage(Strings.Sg());
            BuildMarginsTab(tabPage);
            tabControl.TabPages.Add(tabPage);

            // BuildFontSizesTab must run before BuildHeaderTab, which subscribes to ValueChanged
            // on size inputs created here; reversing the two calls would dereference null fields.
            TabPage tabPage2 = new TabPage(Strings.SH());
            BuildFontSizesTab(tabPage2);
            tabControl.TabPages.Add(tabPage2);

            TabPage tabPage3 = new TabPage(Strings.Sh());
            BuildHeaderTab(tabPage3);
            tabControl.TabPages.Add(tabPage3);

            TabPage tabPage4 = new TabPage(Strings.SI());
            BuildPrintTab(tabPage4);
            tabControl.TabPages.Add(tabPage4);

            TabPage tabPage5 = new TabPage(Strings.Si());
            BuildGlossaryTab(tabPage5);
            tabControl.TabPages.Add(tabPage5);

            TabPage tabPage6 = new TabPage(Strings.SJ());
            BuildKeywordsTab(tabPage6);
            tabControl.TabPages.Add(tabPage6);

            Controls.Add(tabControl);

            // Footer
            Panel panel = new Panel { Dock = DockStyle.Bottom, Height = 55, BackColor = Color.FromArgb(245, 247, 250) };
            // Footer buttons sit at x 480, 645 and 820 inside the 950-pixel panel; the last one
            // ends at 930.
            saveButton = new Button
            {
                Text = Strings.Sj(),
                Size = new Size(150, 36),
                Location = new Point(480, 9),
                BackColor = Color.FromArgb(40, 140, 30),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            saveButton.FlatAppearance.BorderSize = 0;
            // Save writes every tab and closes. Reset saves defaults at once and stays open. Close
            // discards unsaved edits.
            saveButton.Click += new EventHandler(OnSaveClick);

            resetButton = new Button
            {
                Text = Strings.SK(),
                Size = new Size(160, 36),
                Location = new Point(645, 9),
                BackColor = Color.FromArgb(240, 242, 245),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            resetButton.FlatAppearance.BorderColor = Color.FromArgb(190, 200, 210);
            resetButton.Click += new EventHandler(OnResetClick);

            closeButton = new Button
            {
                Text = Strings.Sk(),
                Size = new Size(110, 36),
                Location = new Point(820, 9),
                BackColor = Color.FromArgb(225, 230, 235),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            closeButton.FlatAppearance.BorderColor = Color.FromArgb(190, 200, 210);
            closeButton.Click += new EventHandler(OnCloseClick);

            panel.Controls.Add(saveButton);
            panel.Controls.Add(resetButton);
            panel.Controls.Add(closeButton);
            Controls.Add(panel);

            // Enter clicks Save and Esc clicks Close, except inside multiline boxes with
            // AcceptsReturn, which keep Enter for new lines.
            AcceptButton = saveButton;
            CancelButton = closeButton;
        }

        /// <summary>
        /// Builds the glossary tab: a filter bar, the entry grid and an editor group. searchBox
        /// gets its handler before the grid exists; that is harmless because RefreshEntriesGrid
        /// returns early while entriesGrid is null.
        /// </summary>
        private void BuildGlossaryTab(TabPage page)
        {
            page.BackColor = Color.White;

            Panel panel = new Panel { Location = new Point(12, 10), Size = new Size(890, 36), BackColor = Color.FromArgb(240, 245, 255) };
            Label label = new Label
            {
                Text = Strings.SL(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 54, 115),
                Location = new Point(10, 8),
                AutoSize = true
            };
            searchBox = new TextBox { Location = new Point(155, 6), Size = new Size(310, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            searchBox.TextChanged += new EventHandler(OnSearchTextChanged);

            Label label2 = new Label
            {
                Text = Strings.Sl(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 54, 115),
                Location = new Point(480, 8),
                AutoSize = true
            };
            kindFilterCombo = new ComboBox { Location = new Point(540, 6), Size = new Size(165, 24), DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            // Filter index 0 applies no kind filter. Indexes 1, 2 and 3 keep only Keyword, Phrase
            // and Alias entries, as RefreshEntriesGrid tests them.
            kindFilterCombo.Items.AddRange(new object[] { Strings.SM(), Strings.Sm(), Strings.SN(), Strings.Sn() });
            // Set before the handler is attached, so building the tab does not trigger a refresh.
            kindFilterCombo.SelectedIndex = 0;
            kindFilterCombo.SelectedIndexChanged += new EventHandler(OnKindFilterChanged);

            // Placeholder text; RefreshEntriesGrid replaces it with the formatted counts.
            countLabel = new Label
            {
                Text = Strings.SO(),
                Font = new Font(Strings.SF(), 9f, FontStyle.Italic),
                ForeColor = Color.FromArgb(80, 80, 80),
                Location = new Point(715, 9),
                Size = new Size(165, 20),
                TextAlign = ContentAlignment.MiddleRight
            };

            panel.Controls.Add(label);
            panel.Controls.Add(searchBox);
            panel.Controls.Add(label2);
            panel.Controls.Add(kindFilterCombo);
            panel.Controls.Add(countLabel);
            page.Controls.Add(panel);

            // Giao diện bảng sạch sẽ
            entriesGrid = new DataGridView
            {
                Location = new Point(12, 52),
                Size = new Size(890, 255),
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                ReadOnly = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                RowHeadersVisible = false,
                Font = new Font(Strings.SF(), 9f, FontStyle.Regular)
            };
            // Columns, in order: name, kind text, prefix and suffix, matching the argument order
            // of Rows.Add in RefreshEntriesGrid. The first three sort on a header click; sorting
            // moves rows but each row keeps its Tag.
            entriesGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.So(),
                Width = 190,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            entriesGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.SP(),
                Width = 160,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            entriesGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.Sp(),
                Width = 230,
                SortMode = DataGridViewColumnSortMode.Automatic
            });
            entriesGrid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = Strings.SQ(),
                Width = 290,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            // Required for the custom header colours below to apply instead of the system visual
            // style.
            entriesGrid.EnableHeadersVisualStyles = false;
            entriesGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(235, 240, 250);
            entriesGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(16, 54, 115);
            entriesGrid.ColumnHeadersDefaultCellStyle.Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold);
            entriesGrid.ColumnHeadersHeight = 32;
            entriesGrid.RowTemplate.Height = 26;
            entriesGrid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            // Fires on user clicks and also while RefreshEntriesGrid clears and refills the rows.
            entriesGrid.SelectionChanged += new EventHandler(OnEntrySelectionChanged);
            page.Controls.Add(entriesGrid);

            // Cấu hình giao diện điều khiển
            GroupBox group = new GroupBox
            {
                Text = Strings.Sq(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 54, 115),
                Location = new Point(12, 315),
                Size = new Size(890, 162)
            };
            Label label7 = new Label { Text = Strings.SR(), Location = new Point(15, 23), Size = new Size(85, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.Black };
            entryNameBox = new TextBox { Location = new Point(105, 20), Size = new Size(270, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label8 = new Label { Text = Strings.Sr(), Location = new Point(390, 23), Size = new Size(70, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.Black };
            // The editor's kind indexes are 0 Keyword, 1 Phrase and 2 Alias in both
            // OnEntrySelectionChanged and OnSaveEntryClick. This numbering is shifted by one from
            // the filter combo's.
            entryKindCombo = new ComboBox { Location = new Point(465, 20), Size = new Size(410, 24), DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            entryKindCombo.Items.Add(Strings.SS());
            entryKindCombo.Items.Add(Strings.Ss());
            entryKindCombo.Items.Add(Strings.ST());
            // Phrase is preselected before OnEntryKindChanged is attached, so that handler does
            // not run for it. entryPrefixBox keeps its default enabled state until the kind is
            // changed.
            entryKindCombo.SelectedIndex = 1;
            Label label9 = new Label { Text = Strings.St(), Location = new Point(15, 53), Size = new Size(85, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.Black };
            entryPrefixBox = new TextBox { Location = new Point(105, 50), Size = new Size(770, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            entryKindCombo.SelectedIndexChanged += new EventHandler(OnEntryKindChanged);
            Label label10 = new Label { Text = Strings.SU(), Location = new Point(15, 83), Size = new Size(85, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.Black };
            entrySuffixBox = new TextBox { Location = new Point(105, 80), Size = new Size(770, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            saveEntryButton = new Button
            {
                Text = Strings.Su(),
                Location = new Point(105, 115),
                Size = new Size(160, 34),
                BackColor = Color.FromArgb(16, 110, 190),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            saveEntryButton.FlatAppearance.BorderSize = 0;
            // The three entry buttons change only the in-memory entries list. Nothing reaches
            // GlossaryStore until the dialog's Save or Reset.
            saveEntryButton.Click += new EventHandler(OnSaveEntryClick);
            deleteEntryButton = new Button
            {
                Text = Strings.SV(),
                Location = new Point(275, 115),
                Size = new Size(160, 34),
                BackColor = Color.FromArgb(240, 242, 245),
                ForeColor = Color.FromArgb(180, 30, 30),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            deleteEntryButton.FlatAppearance.BorderColor = Color.FromArgb(200, 210, 220);
            deleteEntryButton.Click += new EventHandler(OnDeleteEntryClick);
            restoreEntriesButton = new Button
            {
                Text = Strings.Sv(),
                Location = new Point(445, 115),
                Size = new Size(250, 34),
                BackColor = Color.FromArgb(240, 242, 245),
                ForeColor = Color.FromArgb(30, 80, 160),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            restoreEntriesButton.FlatAppearance.BorderColor = Color.FromArgb(200, 210, 220);
            restoreEntriesButton.Click += new EventHandler(OnRestoreEntriesClick);
            group.Controls.Add(label7);
            group.Controls.Add(entryNameBox);
            group.Controls.Add(label8);
            group.Controls.Add(entryKindCombo);
            group.Controls.Add(label9);
            group.Controls.Add(entryPrefixBox);
            group.Controls.Add(label10);
            group.Controls.Add(entrySuffixBox);
            group.Controls.Add(saveEntryButton);
            group.Controls.Add(deleteEntryButton);
            group.Controls.Add(restoreEntriesButton);
            page.Controls.Add(group);
        }

        /// <summary>
        /// Rebuilds all rows from entries on every call instead of hiding rows. Per-kind counts
        /// come from the full list before any filter, while the first count reflects only the rows
        /// shown. Example: 10 entries (4 Keyword, 5 Phrase, 1 Alias), filter index 2 and an empty
        /// search give 5 rows and count arguments 5, 10, 4, 5, 1.
        /// </summary>
        private void RefreshEntriesGrid()
        {
            // Construction-time events can call this before the grid is created.
            if (entriesGrid == null) return;
            entriesGrid.Rows.Clear();
            // The search text is trimmed and lowercased once with the invariant culture. Each
            // field is lowercased the same way, which makes the match a case-insensitive substring
            // test.
            string text = (searchBox != null ? searchBox.Text : Strings.A()).Trim().ToLowerInvariant();
            int num = (kindFilterCombo != null) ? kindFilterCombo.SelectedIndex : 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;

            foreach (ConnectionSettings doc in entries)
            {
                // An entry whose kind is none of the three is counted nowhere and appears only
                // under filter index 0.
                if (doc.Kind() == SettingKind.Keyword) num2++;
                else if (doc.Kind() == SettingKind.Phrase) num3++;
                else if (doc.Kind() == SettingKind.Alias) num4++;

                if (num == 1 && doc.Kind() != SettingKind.Keyword) continue;
                if (num == 2 && doc.Kind() != SettingKind.Phrase) continue;
                if (num == 3 && doc.Kind() != SettingKind.Alias) continue;

                if (!string.IsNullOrEmpty(text))
                {
                    // An entry passes if its name, prefix, suffix or kind label contains the
                    // search text. Null fields are skipped rather than throwing.
                    bool flag = (doc.Name() != null && doc.Name().ToLowerInvariant().Contains(text)) ||
                                (doc.Prefix() != null && doc.Prefix().ToLowerInvariant().Contains(text)) ||
                                (doc.Suffix() != null && doc.Suffix().ToLowerInvariant().Contains(text)) ||
                                (doc.GetKindLabel() != null && doc.GetKindLabel().ToLowerInvariant().Contains(text));
                    if (!flag) continue;
                }

                string title = Strings.A();
                // Keyword and any other kind share the default label; only Phrase and Alias get
                // labels of their own.
                switch (doc.Kind())
                {
                    case SettingKind.Phrase: title = Strings.Sw(); break;
                    case SettingKind.Alias: title = Strings.SW(); break;
                    default: title = Strings.SX(); break;
                }

                // A null prefix or suffix is shown as Strings.A(), so no cell is given null.
                int idx = entriesGrid.Rows.Add(
                    doc.Name(),
                    title,
                    doc.Prefix() ?? Strings.A(),
                    doc.Suffix() ?? Strings.A()
                );
                // Tag stores the entry object itself; OnEntrySelectionChanged and
                // OnDeleteEntryClick get it back from here.
                entriesGrid.Rows[idx].Tag = doc;
            }

            if (countLabel != null)
            {
                // Format arguments: {0} rows shown, {1} total entries, then the Keyword, Phrase
                // and Alias counts.
                countLabel.Text = string.Format(Strings.Sx(), entriesGrid.Rows.Count, entries.Count, num2, num3, num4);
            }
        }

        /// <summary>
        /// Copies the first selected row's entry into the editor. Nothing is cleared when the
        /// selection becomes empty, so the editor keeps showing the last entry.
        /// </summary>
        private void OnEntrySelectionChanged(object sender, EventArgs e)
        {
            if (entriesGrid != null && entriesGrid.SelectedRows.Count > 0)
            {
                DataGridViewRow dataGridViewRow = entriesGrid.SelectedRows[0];
                ConnectionSettings doc = dataGridViewRow.Tag as ConnectionSettings;
                if (doc != null)
                {
                    entryNameBox.Text = doc.Name() ?? Strings.A();
                    // Setting the combo index fires OnEntryKindChanged, which enables the prefix
                    // box only for Alias. An entry of any other kind leaves the combo at its
                    // previous index.
                    if (doc.Kind() == SettingKind.Keyword) entryKindCombo.SelectedIndex = 0;
                    else if (doc.Kind() == SettingKind.Phrase) entryKindCombo.SelectedIndex = 1;
                    else if (doc.Kind() == SettingKind.Alias) entryKindCombo.SelectedIndex = 2;
                    entryPrefixBox.Text = doc.Prefix() ?? Strings.A();
                    entrySuffixBox.Text = doc.Suffix() ?? Strings.A();
                }
            }
        }

        /// <summary>
        /// Adds or updates one entry by name, with a case-insensitive lookup. Selecting a row and
        /// typing a different name adds a new entry and leaves the old one as it was. Changing only
        /// the letter case updates the existing entry and stores the new casing.
        /// </summary>
        private void OnSaveEntryClick(object sender, EventArgs e)
        {
            string text = (entryNameBox.Text ?? Strings.A()).Trim();
            if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show(Strings.SY(), Strings.Sy(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                entryNameBox.Focus();
                return;
            }
            // Phrase stays the kind if the combo has no selection (index -1).
            SettingKind kind = SettingKind.Phrase;
            if (entryKindCombo.SelectedIndex == 0) kind = SettingKind.Keyword;
            else if (entryKindCombo.SelectedIndex == 1) kind = SettingKind.Phrase;
            else if (entryKindCombo.SelectedIndex == 2) kind = SettingKind.Alias;

            // The prefix is read even while its box is disabled, so entries that are not Alias
            // keep whatever text it holds. Only Alias requires a non-empty prefix.
            string text2 = (entryPrefixBox != null ? entryPrefixBox.Text : Strings.A()).Trim();
            if (kind == SettingKind.Alias && string.IsNullOrEmpty(text2))
            {
                MessageBox.Show(Strings.SZ(), Strings.Sz(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                entryPrefixBox.Focus();
                return;
            }

            string text3 = (entrySuffixBox.Text ?? Strings.A()).Trim();
            // FindIndex returns the first match, or -1, which means a new entry.
            int num = entries.FindIndex(x => string.Equals(x.Name(), text, StringComparison.OrdinalIgnoreCase));
            // An existing entry is changed in place and keeps its position in the list.
            if (num >= 0)
            {
                entries[num].Name(text);
                entries[num].Kind(kind);
                entries[num].Prefix(text2);
                entries[num].Suffix(text3);
            }
            else
            {
                // New entries go to index 0, so they appear as the first row while the grid is
                // unsorted.
                entries.Insert(0, new ConnectionSettings(text, kind, text3, text2));
            }
            RefreshEntriesGrid();
            // num >= 0 picks the update wording (Strings.sB()), otherwise the add wording
            // (Strings.sa()); the name is formatted into the message.
            MessageBox.Show(string.Format(Strings.sA(), num >= 0 ? Strings.sB() : Strings.sa(), text), Strings.sb(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Deletes the selected row's entry after a Yes confirmation. With no row selected it only
        /// shows a message.
        /// </summary>
        private void OnDeleteEntryClick(object sender, EventArgs e)
        {
            if (entriesGrid == null || entriesGrid.SelectedRows.Count == 0)
            {
                MessageBox.Show(Strings.sC(), Strings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            DataGridViewRow dataGridViewRow = entriesGrid.SelectedRows[0];
            ConnectionSettings doc = dataGridViewRow.Tag as ConnectionSettings;
            if (doc != null && MessageBox.Show(string.Format(Strings.sc(), doc.Name()), Strings.sD(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Only the working list changes; the store is written on Save.
                entries.Remove(doc);
                RefreshEntriesGrid();
            }
        }

        /// <summary>
        /// After confirmation, replaces the working list with GlossaryStore.CreateDefaultEntries()
        /// and clears glossaryLoadFailed, so the next Save writes these defaults even if the
        /// initial load failed.
        /// </summary>
        private void OnRestoreEntriesClick(object sender, EventArgs e)
        {
            if (MessageBox.Show(Strings.sd(), Strings.sE(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                entries = GlossaryStore.CreateDefaultEntries();
                glossaryLoadFailed = false;
                RefreshEntriesGrid();
            }
        }

        /// <summary>
        /// Builds the margins tab: the mode radio pair, four margin inputs with two preset buttons,
        /// the ruler and zoom group, the font scale input and a note label. Build-time defaults are
        /// standard mode, margins 2, 2, 3, 2, ruler off, zoom 0 and font scale 13; the form shows
        /// these until LoadSettings overwrites them.
        /// </summary>
        private void BuildMarginsTab(TabPage parent)
        {
            parent.BackColor = Color.White;

            GroupBox group = new GroupBox
            {
                Text = Strings.se(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 10),
                Size = new Size(890, 80),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            standardModeRadio = new RadioButton
            {
                Text = Strings.sF(),
                Location = new Point(20, 22),
                Size = new Size(700, 24),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(30, 30, 30),
                Checked = true
            };
            // Both radios share OnModeChanged, so one switch can run it once per button. The
            // handler looks only at compactModeRadio.Checked, so whichever run comes last leaves
            // the state that matches the checked button.
            standardModeRadio.CheckedChanged += new EventHandler(OnModeChanged);
            compactModeRadio = new RadioButton
            {
                Text = Strings.sf(),
                Location = new Point(20, 48),
                Size = new Size(700, 24),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(30, 30, 30)
            };
            compactModeRadio.CheckedChanged += new EventHandler(OnModeChanged);
            group.Controls.Add(standardModeRadio);
            group.Controls.Add(compactModeRadio);
            parent.Controls.Add(group);

            marginGroup = new GroupBox
            {
                Text = Strings.sG(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 95),
                Size = new Size(890, 180),
                ForeColor = Color.FromArgb(16, 54, 115)
            };

            Label label = new Label { Text = Strings.sg() };
            label.Location = new Point(20, 26);
            label.Size = new Size(130, 22);
            label.Font = new Font(Strings.SF(), 9.5f);
            label.ForeColor = Color.Black;
            // Initial values are top 2.0, bottom 2.0, left 3.0 and right 2.0, the same as the
            // standard preset.
            topMarginInput = CreateMarginInput(2f, 2.5f, 2.0m, new Point(155, 23));

            Label label11 = new Label { Text = Strings.sH(), Location = new Point(265, 26), Size = new Size(470, 22), ForeColor = Color.DimGray };

            Label label2 = new Label { Text = Strings.sh() };
            label2.Location = new Point(20, 56);
            label2.Size = new Size(130, 22);
            label2.Font = new Font(Strings.SF(), 9.5f);
            label2.ForeColor = Color.Black;
            bottomMarginInput = CreateMarginInput(2f, 2.5f, 2.0m, new Point(155, 53));

            Label label12 = new Label { Text = Strings.sH(), Location = new Point(265, 56), Size = new Size(470, 22), ForeColor = Color.DimGray };

            Label label3 = new Label { Text = Strings.sI() };
            label3.Location = new Point(20, 86);
            label3.Size = new Size(130, 22);
            label3.Font = new Font(Strings.SF(), 9.5f);
            label3.ForeColor = Color.Black;
            leftMarginInput = CreateMarginInput(3f, 3.5f, 3.0m, new Point(155, 83));

            Label label13 = new Label { Text = Strings.si(), Location = new Point(265, 86), Size = new Size(470, 22), ForeColor = Color.DimGray };

            Label label4 = new Label { Text = Strings.sJ() };
            label4.Location = new Point(20, 116);
            label4.Size = new Size(130, 22);
            label4.Font = new Font(Strings.SF(), 9.5f);
            label4.ForeColor = Color.Black;
            rightMarginInput = CreateMarginInput(1.5f, 2f, 2.0m, new Point(155, 113));

            // Kept as a field, unlike the other hint labels, because the mode handlers change its
            // text.
            rightMarginHintLabel = new Label { Text = Strings.sj(), Location = new Point(265, 116), Size = new Size(470, 22), ForeColor = Color.DimGray };

            standardMarginsButton = new Button
            {
                Text = Strings.sK(),
                Size = new Size(230, 28),
                Location = new Point(20, 144),
                BackColor = Color.FromArgb(240, 245, 255),
                ForeColor = Color.FromArgb(16, 54, 115),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            standardMarginsButton.FlatAppearance.BorderColor = Color.FromArgb(180, 205, 240);
            standardMarginsButton.Click += new EventHandler(OnStandardMarginsClick);

            compactMarginsButton = new Button
            {
                Text = Strings.sk(),
                Size = new Size(330, 28),
                Location = new Point(265, 144),
                BackColor = Color.FromArgb(255, 245, 245),
                ForeColor = Color.FromArgb(160, 20, 20),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            compactMarginsButton.FlatAppearance.BorderColor = Color.FromArgb(240, 180, 180);
            compactMarginsButton.Click += new EventHandler(OnCompactMarginsClick);

            marginGroup.Controls.Add(label);
            marginGroup.Controls.Add(topMarginInput);
            marginGroup.Controls.Add(label11);
            marginGroup.Controls.Add(label2);
            marginGroup.Controls.Add(bottomMarginInput);
            marginGroup.Controls.Add(label12);
            marginGroup.Controls.Add(label3);
            marginGroup.Controls.Add(leftMarginInput);
            marginGroup.Controls.Add(label13);
            marginGroup.Controls.Add(label4);
            marginGroup.Controls.Add(rightMarginInput);
            marginGroup.Controls.Add(rightMarginHintLabel);
            marginGroup.Controls.Add(standardMarginsButton);
            marginGroup.Controls.Add(compactMarginsButton);
            parent.Controls.Add(marginGroup);

            GroupBox group2 = new GroupBox
            {
                Text = Strings.sL(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 280),
                Size = new Size(890, 75),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            showRulerCheck = new CheckBox
            {
                Text = Strings.sl(),
                Location = new Point(20, 22),
                Size = new Size(700, 24),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular),
                ForeColor = Color.FromArgb(30, 30, 30),
                Checked = false
            };
            showRulerCheck.CheckedChanged += new EventHandler(OnShowRulerChanged);
            Label label5 = new Label { Text = Strings.sM(), Location = new Point(20, 48), Size = new Size(260, 22), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular), ForeColor = Color.FromArgb(60, 60, 60) };
            // Starts disabled to match the unchecked ruler box. OnShowRulerChanged and
            // LoadSettings keep Enabled equal to the ruler setting.
            zoomInput = new NumericUpDown
            {
                Minimum = 0m,
                Maximum = 100m,
                Value = 0m,
                Location = new Point(285, 46),
                Size = new Size(65, 25),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center,
                Enabled = false
            };
            Label label6 = new Label { Text = Strings.sm(), Location = new Point(355, 48), Size = new Size(25, 22), ForeColor = Color.FromArgb(60, 60, 60) };
            group2.Controls.Add(showRulerCheck);
            group2.Controls.Add(label5);
            group2.Controls.Add(zoomInput);
            group2.Controls.Add(label6);
            parent.Controls.Add(group2);

            GroupBox group3 = new GroupBox
            {
                Text = Strings.sN(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 360),
                Size = new Size(740, 52),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            Label label14 = new Label { Text = Strings.sn() };
            label14.Location = new Point(20, 20);
            label14.Size = new Size(130, 22);
            label14.Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular);
            label14.ForeColor = Color.Black;
            // 13.0 is also the fallback LoadSettings uses when the stored scale is not positive,
            // and the value OnResetClick restores and saves.
            fontScaleInput = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 13.0m,
                Location = new Point(155, 18),
                Size = new Size(65, 25),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label15 = new Label { Text = Strings.sO(), Location = new Point(225, 20), Size = new Size(500, 22), ForeColor = Color.DimGray };
            label15.Font = new Font(Strings.SF(), 9f);
            group3.Controls.Add(label14);
            group3.Controls.Add(fontScaleInput);
            group3.Controls.Add(label15);
            parent.Controls.Add(group3);

            // Empty until compact mode is chosen. OnModeChanged fills it only after setting the
            // margins, because OnMarginValueChanged clears it on every margin change.
            marginNoteLabel = new Label
            {
                ForeColor = Color.FromArgb(16, 54, 115),
                Location = new Point(15, 418),
                Size = new Size(730, 25),
                Font = new Font(Strings.SF(), 9f, FontStyle.Italic),
                Text = Strings.A()
            };
            parent.Controls.Add(marginNoteLabel);
        }

        /// <summary>
        /// Creates one margin input with a fixed 0.0 to 10.0 range, one decimal and 0.1 steps. The
        /// initial Value is assigned in the initializer, before OnMarginValueChanged is attached,
        /// so creating the input does not touch marginNoteLabel.
        /// </summary>
        private NumericUpDown CreateMarginInput(float min, float max, decimal value, Point location)
        {
            NumericUpDown numericUpDown = new NumericUpDown
            {
                DecimalPlaces = 1,
                Increment = 0.1m,
                Minimum = 0.0m,
                Maximum = 10.0m,
                Value = value,
                Size = new Size(95, 25),
                Location = location,
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            numericUpDown.ValueChanged += new EventHandler(OnMarginValueChanged);
            return numericUpDown;
        }

        /// <summary>
        /// Each assignment that changes a value raises ValueChanged, which clears marginNoteLabel.
        /// The presets used (1.5, 2 and 3) convert to decimal exactly; a value above 10 would
        /// throw.
        /// </summary>
        private void SetMargins(float top, float bottom, float left, float right)
        {
            topMarginInput.Value = (decimal)top;
            bottomMarginInput.Value = (decimal)bottom;
            leftMarginInput.Value = (decimal)left;
            rightMarginInput.Value = (decimal)right;
        }

        /// <summary>
        /// Applies the chosen mode to the margin group. Compact forces margins 2, 2, 3, 1.5 and
        /// locks the inputs and preset buttons. Standard unlocks them and reloads the stored
        /// margins from UserSettings, so margin edits made before switching to compact and back are
        /// lost.
        /// </summary>
        private void OnModeChanged(object sender, EventArgs e)
        {
            if (compactModeRadio.Checked)
            {
                if (marginGroup != null)
                {
                    marginGroup.Text = Strings.so();
                }
                SetMargins(2f, 2f, 3f, 1.5f);
                SetMarginInputsEnabled(false);
                rightMarginHintLabel.Text = Strings.sP();
                // Set after SetMargins; otherwise the value changes would blank it through
                // OnMarginValueChanged.
                marginNoteLabel.Text = Strings.sp();
                return;
            }
            if (marginGroup != null)
            {
                marginGroup.Text = Strings.sQ();
            }
            SetMarginInputsEnabled(true);
            rightMarginHintLabel.Text = Strings.sj();
            marginNoteLabel.Text = Strings.A();
            // Values come from UserSettings, not from the inputs. A stored margin outside 0.0 to
            // 10.0 throws ArgumentOutOfRangeException here.
            topMarginInput.Value = (decimal)UserSettings.TopMargin();
            bottomMarginInput.Value = (decimal)UserSettings.BottomMargin();
            leftMarginInput.Value = (decimal)UserSettings.LeftMargin();
            rightMarginInput.Value = (decimal)UserSettings.RightMargin();
        }

        /// <summary>
        /// Turns the four margin inputs and both preset buttons on or off together. Compact mode
        /// turns them off, so margins can be edited only in standard mode.
        /// </summary>
        private void SetMarginInputsEnabled(bool enabled)
        {
            topMarginInput.Enabled = enabled;
            bottomMarginInput.Enabled = enabled;
            leftMarginInput.Enabled = enabled;
            rightMarginInput.Enabled = enabled;
            if (standardMarginsButton != null)
            {
                standardMarginsButton.Enabled = enabled;
            }
            if (compactMarginsButton != null)
            {
                compactMarginsButton.Enabled = enabled;
            }
        }

        /// <summary>
        /// Adds a label, an input and a unit label at vertical offset y and returns the input. The
        /// labels sit 2 pixels lower than the input so their text lines up. min and max become the
        /// input's range, and val must lie within it or the assignment throws.
        /// </summary>
        private NumericUpDown AddFontSizeRow(GroupBox group, string label, float min, float max, float val, int y)
        {
            Label label2 = new Label { Text = label, Location = new Point(16, y + 2), Size = new Size(295, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.Black };
            NumericUpDown numericUpDown = new NumericUpDown
            {
                Minimum = (decimal)min,
                Maximum = (decimal)max,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = (decimal)val,
                Location = new Point(315, y),
                Size = new Size(70, 24),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label3 = new Label { Text = Strings.OH(), Location = new Point(390, y + 2), Size = new Size(30, 20), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.DimGray };
            group.Controls.Add(label2);
            group.Controls.Add(numericUpDown);
            group.Controls.Add(label3);
            return numericUpDown;
        }

        /// <summary>
        /// Two columns of size rows. Left group: 14 rows from y 20, 32 pixels apart, the last at 20
        /// + 13 × 32 = 436 in a 480-high group. Right group: 11 rows from y 22, 37 pixels apart,
        /// the last at 22 + 10 × 37 = 392. The initial values match those OnResetClick sets.
        /// </summary>
        private void BuildFontSizesTab(TabPage page)
        {
            page.BackColor = Color.White;
            // Lets the page scroll if the groups do not fit inside the tab.
            page.AutoScroll = true;

            GroupBox group = new GroupBox
            {
                Text = Strings.sq(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 10),
                Size = new Size(440, 480),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            int y = 20;
            int num = 32;
            titleSizeInput = AddFontSizeRow(group, Strings.sR(), 8f, 24f, 12f, y);
            y += num;
            subtitleSizeInput = AddFontSizeRow(group, Strings.sr(), 8f, 24f, 13f, y);
            y += num;
            heading1SizeInput = AddFontSizeRow(group, Strings.sS(), 8f, 24f, 12f, y);
            y += num;
            heading2SizeInput = AddFontSizeRow(group, Strings.ss(), 8f, 24f, 12f, y);
            y += num;
            heading3SizeInput = AddFontSizeRow(group, Strings.sT(), 8f, 24f, 13f, y);
            y += num;
            heading4SizeInput = AddFontSizeRow(group, Strings.st(), 8f, 24f, 13f, y);
            y += num;
            heading5SizeInput = AddFontSizeRow(group, Strings.sU(), 8f, 24f, 12f, y);
            y += num;
            heading6SizeInput = AddFontSizeRow(group, Strings.su(), 8f, 24f, 14f, y);
            y += num;
            bodySizeInput = AddFontSizeRow(group, Strings.sV(), 8f, 24f, 12f, y);
            y += num;
            captionSizeInput = AddFontSizeRow(group, Strings.sv(), 8f, 24f, 11f, y);
            y += num;
            quoteSizeInput = AddFontSizeRow(group, Strings.sW(), 8f, 24f, 14f, y);
            y += num;
            codeSizeInput = AddFontSizeRow(group, Strings.sw(), 8f, 24f, 14f, y);
            y += num;
            listSizeInput = AddFontSizeRow(group, Strings.sX(), 8f, 24f, 14f, y);
            y += num;
            footnoteSizeInput = AddFontSizeRow(group, Strings.sx(), 8f, 24f, 14f, y);
            page.Controls.Add(group);

            GroupBox group2 = new GroupBox
            {
                Text = Strings.sY(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(462, 10),
                Size = new Size(440, 480),
                ForeColor = Color.FromArgb(160, 20, 20)
            };
            int y2 = 22;
            int num2 = 37;
            tableSizeInput = AddFontSizeRow(group2, Strings.sy(), 8f, 24f, 15f, y2);
            y2 += num2;
            tableHeaderSizeInput = AddFontSizeRow(group2, Strings.sZ(), 8f, 24f, 14f, y2);
            y2 += num2;
            tableCellSizeInput = AddFontSizeRow(group2, Strings.sz(), 8f, 24f, 14f, y2);
            y2 += num2;
            sidebarSizeInput = AddFontSizeRow(group2, Strings.TA(), 8f, 24f, 14f, y2);
            y2 += num2;
            linkSizeInput = AddFontSizeRow(group2, Strings.Ta(), 8f, 24f, 14f, y2);
            y2 += num2;
            labelSizeInput = AddFontSizeRow(group2, Strings.TB(), 8f, 24f, 12f, y2);
            y2 += num2;
            menuSizeInput = AddFontSizeRow(group2, Strings.Tb(), 8f, 24f, 14f, y2);
            y2 += num2;
            toolbarSizeInput = AddFontSizeRow(group2, Strings.TC(), 8f, 24f, 14f, y2);
            y2 += num2;
            statusSizeInput = AddFontSizeRow(group2, Strings.Tc(), 8f, 24f, 12f, y2);
            y2 += num2;
            dialogSizeInput = AddFontSizeRow(group2, Strings.TD(), 8f, 24f, 14f, y2);
            y2 += num2;
            tooltipSizeInput = AddFontSizeRow(group2, Strings.Td(), 8f, 24f, 14f, y2);
            page.Controls.Add(group2);
        }

        /// <summary>
        /// Builds the header tab: a left group of header and footer boxes, and a right group with
        /// more text boxes plus second editors for five font sizes. At the end it links each second
        /// editor to its input from BuildFontSizesTab in both directions.
        /// </summary>
        private void BuildHeaderTab(TabPage page)
        {
            page.BackColor = Color.White;

            GroupBox group = new GroupBox
            {
                Text = Strings.TE(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 10),
                Size = new Size(440, 465),
                ForeColor = Color.FromArgb(16, 54, 115)
            };

            Label label = new Label { Text = Strings.Te() };
            label.Location = new Point(15, 22);
            label.AutoSize = true;
            label.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label.ForeColor = Color.Black;
            headerLeftBox = new TextBox { Location = new Point(15, 42), Size = new Size(410, 44), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label2 = new Label { Text = Strings.TF() };
            label2.Location = new Point(15, 88);
            label2.Size = new Size(410, 32);
            label2.ForeColor = Color.DimGray;
            label2.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label3 = new Label { Text = Strings.Tf() };
            label3.Location = new Point(15, 122);
            label3.AutoSize = true;
            label3.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label3.ForeColor = Color.Black;
            headerCenterBox = new TextBox { Location = new Point(15, 142), Size = new Size(410, 44), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label4 = new Label { Text = Strings.TG() };
            label4.Location = new Point(15, 188);
            label4.Size = new Size(410, 20);
            label4.ForeColor = Color.DimGray;
            label4.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label5 = new Label { Text = Strings.Tg() };
            label5.Location = new Point(15, 212);
            label5.AutoSize = true;
            label5.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label5.ForeColor = Color.Black;
            footerCenterBox = new TextBox { Location = new Point(15, 232), Size = new Size(195, 25), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label6 = new Label { Text = Strings.TH() };
            label6.Location = new Point(220, 212);
            label6.AutoSize = true;
            label6.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label6.ForeColor = Color.Black;
            headerRightBox = new TextBox { Location = new Point(220, 232), Size = new Size(205, 25), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label7 = new Label { Text = Strings.Th() };
            label7.Location = new Point(15, 260);
            label7.Size = new Size(410, 18);
            label7.ForeColor = Color.DimGray;
            label7.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label8 = new Label { Text = Strings.TI() };
            label8.Location = new Point(15, 282);
            label8.AutoSize = true;
            label8.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label8.ForeColor = Color.Black;
            footerLeftBox = new TextBox { Location = new Point(15, 302), Size = new Size(410, 64), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label9 = new Label { Text = Strings.Ti() };
            label9.Location = new Point(15, 370);
            label9.Size = new Size(410, 32);
            label9.ForeColor = Color.DimGray;
            label9.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            group.Controls.Add(label);
            group.Controls.Add(headerLeftBox);
            group.Controls.Add(label2);
            group.Controls.Add(label3);
            group.Controls.Add(headerCenterBox);
            group.Controls.Add(label4);
            group.Controls.Add(label5);
            group.Controls.Add(footerCenterBox);
            group.Controls.Add(label6);
            group.Controls.Add(headerRightBox);
            group.Controls.Add(label7);
            group.Controls.Add(label8);
            group.Controls.Add(footerLeftBox);
            group.Controls.Add(label9);
            page.Controls.Add(group);

            GroupBox group2 = new GroupBox
            {
                Text = Strings.TJ(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(462, 10),
                Size = new Size(440, 465),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            Label label10 = new Label { Text = Strings.Tj() };
            label10.Location = new Point(15, 18);
            label10.AutoSize = true;
            label10.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label10.ForeColor = Color.Black;
            Label label11 = new Label { Text = Strings.TK(), Location = new Point(285, 18), AutoSize = true, Font = new Font(Strings.SF(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 54, 115) };
            // The 8 to 24 range matches the linked size input, so copying a value in either
            // direction stays inside the target's range.
            quoteMirror = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 14.0m,
                Location = new Point(340, 15),
                Size = new Size(58, 23),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label12 = new Label { Text = Strings.OH(), Location = new Point(402, 18), AutoSize = true, ForeColor = Color.DimGray };
            footerRightBox = new TextBox { Location = new Point(15, 40), Size = new Size(410, 42), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label13 = new Label { Text = Strings.Tk() };
            label13.Location = new Point(15, 84);
            label13.Size = new Size(410, 18);
            label13.ForeColor = Color.DimGray;
            label13.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label14 = new Label { Text = Strings.TL() };
            label14.Location = new Point(15, 104);
            label14.AutoSize = true;
            label14.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label14.ForeColor = Color.Black;
            Label label15 = new Label { Text = Strings.TK(), Location = new Point(285, 104), AutoSize = true, Font = new Font(Strings.SF(), 9f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 54, 115) };
            codeMirror = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 14.0m,
                Location = new Point(340, 101),
                Size = new Size(58, 23),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label16 = new Label { Text = Strings.OH(), Location = new Point(402, 104), AutoSize = true, ForeColor = Color.DimGray };
            textFontBox = new TextBox { Location = new Point(15, 124), Size = new Size(410, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label17 = new Label { Text = Strings.Tl() };
            label17.Location = new Point(15, 150);
            label17.Size = new Size(410, 18);
            label17.ForeColor = Color.DimGray;
            label17.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label18 = new Label { Text = Strings.TM() };
            label18.Location = new Point(15, 170);
            label18.AutoSize = true;
            label18.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label18.ForeColor = Color.Black;
            // Without AcceptsReturn, pressing Enter in this multiline box clicks the form's
            // AcceptButton (Save) instead of adding a line; Ctrl+Enter adds a line.
            titleFontBox = new TextBox { Location = new Point(15, 188), Size = new Size(410, 78), Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label19 = new Label { Text = Strings.Tm() };
            label19.Location = new Point(15, 268);
            label19.Size = new Size(410, 18);
            label19.ForeColor = Color.DimGray;
            label19.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            // Holds the second editors for heading6SizeInput, footnoteSizeInput and listSizeInput.
            GroupBox group3 = new GroupBox
            {
                Text = Strings.TN(),
                Location = new Point(12, 290),
                Size = new Size(416, 165),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(160, 20, 20)
            };
            Label label20 = new Label { Text = Strings.Tn() };
            label20.Location = new Point(12, 22);
            label20.Size = new Size(245, 20);
            label20.Font = new Font(Strings.SF(), 9f, FontStyle.Regular);
            label20.ForeColor = Color.Black;
            heading6Mirror = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 14.0m,
                Location = new Point(265, 20),
                Size = new Size(60, 23),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label21 = new Label { Text = Strings.TO(), Location = new Point(330, 22), Size = new Size(80, 20), ForeColor = Color.DimGray, Font = new Font(Strings.SF(), 8.5f) };
            Label label22 = new Label { Text = Strings.To() };
            label22.Location = new Point(12, 54);
            label22.Size = new Size(245, 20);
            label22.Font = new Font(Strings.SF(), 9f, FontStyle.Regular);
            label22.ForeColor = Color.Black;
            footnoteMirror = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 14.0m,
                Location = new Point(265, 52),
                Size = new Size(60, 23),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label23 = new Label { Text = Strings.TO(), Location = new Point(330, 54), Size = new Size(80, 20), ForeColor = Color.DimGray, Font = new Font(Strings.SF(), 8.5f) };
            Label label24 = new Label { Text = Strings.TP() };
            label24.Location = new Point(12, 86);
            label24.Size = new Size(245, 20);
            label24.Font = new Font(Strings.SF(), 9f, FontStyle.Regular);
            label24.ForeColor = Color.Black;
            listMirror = new NumericUpDown
            {
                Minimum = 8m,
                Maximum = 24m,
                DecimalPlaces = 1,
                Increment = 0.5m,
                Value = 14.0m,
                Location = new Point(265, 84),
                Size = new Size(60, 23),
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };
            Label label25 = new Label { Text = Strings.TO(), Location = new Point(330, 86), Size = new Size(80, 20), ForeColor = Color.DimGray, Font = new Font(Strings.SF(), 8.5f) };
            Label label26 = new Label { Text = Strings.Tp() };
            label26.Location = new Point(12, 114);
            label26.Size = new Size(395, 45);
            label26.ForeColor = Color.FromArgb(120, 40, 40);
            label26.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);
            group3.Controls.Add(label20);
            group3.Controls.Add(heading6Mirror);
            group3.Controls.Add(label21);
            group3.Controls.Add(label22);
            group3.Controls.Add(footnoteMirror);
            group3.Controls.Add(label23);
            group3.Controls.Add(label24);
            group3.Controls.Add(listMirror);
            group3.Controls.Add(label25);
            group3.Controls.Add(label26);
            // Each pair is subscribed both ways. A copy raises ValueChanged on the target, whose
            // handler then finds the two values equal and stops. Example: setting quoteSizeInput
            // to 16 copies 16 into quoteMirror, and OnQuoteMirrorChanged sees 16 = 16 and does
            // nothing.
            heading6Mirror.ValueChanged += OnHeading6MirrorChanged;
            heading6SizeInput.ValueChanged += OnHeading6SizeChanged;
            quoteMirror.ValueChanged += OnQuoteMirrorChanged;
            quoteSizeInput.ValueChanged += OnQuoteSizeChanged;
            codeMirror.ValueChanged += OnCodeMirrorChanged;
            codeSizeInput.ValueChanged += OnCodeSizeChanged;
            listMirror.ValueChanged += OnListMirrorChanged;
            listSizeInput.ValueChanged += OnListSizeChanged;
            footnoteMirror.ValueChanged += OnFootnoteMirrorChanged;
            footnoteSizeInput.ValueChanged += OnFootnoteSizeChanged;
            group2.Controls.Add(label10);
            group2.Controls.Add(label11);
            group2.Controls.Add(quoteMirror);
            group2.Controls.Add(label12);
            group2.Controls.Add(footerRightBox);
            group2.Controls.Add(label13);
            group2.Controls.Add(label14);
            group2.Controls.Add(label15);
            group2.Controls.Add(codeMirror);
            group2.Controls.Add(label16);
            group2.Controls.Add(textFontBox);
            group2.Controls.Add(label17);
            group2.Controls.Add(label18);
            group2.Controls.Add(titleFontBox);
            group2.Controls.Add(label19);
            group2.Controls.Add(group3);
            page.Controls.Add(group2);
        }

        /// <summary>
        /// Builds the print tab. The left group copies the header tab's layout for the print
        /// fields; the right group has a footer box, a font name box and the multiline replace
        /// pattern box. No handlers are attached; these values are read only by LoadSettings,
        /// OnSaveClick and OnResetClick.
        /// </summary>
        private void BuildPrintTab(TabPage page)
        {
            page.BackColor = Color.White;

            GroupBox group = new GroupBox
            {
                Text = Strings.TQ(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 10),
                Size = new Size(440, 465),
                ForeColor = Color.FromArgb(160, 20, 20)
            };

            Label label = new Label { Text = Strings.Tq() };
            label.Location = new Point(15, 22);
            label.AutoSize = true;
            label.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label.ForeColor = Color.Black;
            printHeaderLeftBox = new TextBox { Location = new Point(15, 42), Size = new Size(410, 44), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label2 = new Label { Text = Strings.TR() };
            label2.Location = new Point(15, 88);
            label2.Size = new Size(410, 30);
            label2.ForeColor = Color.DimGray;
            label2.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label3 = new Label { Text = Strings.Tr() };
            label3.Location = new Point(15, 122);
            label3.AutoSize = true;
            label3.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label3.ForeColor = Color.Black;
            printHeaderCenterBox = new TextBox { Location = new Point(15, 142), Size = new Size(410, 44), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label4 = new Label { Text = Strings.TS() };
            label4.Location = new Point(15, 188);
            label4.Size = new Size(410, 20);
            label4.ForeColor = Color.DimGray;
            label4.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label5 = new Label { Text = Strings.Ts() };
            label5.Location = new Point(15, 212);
            label5.AutoSize = true;
            label5.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label5.ForeColor = Color.Black;
            printFooterCenterBox = new TextBox { Location = new Point(15, 232), Size = new Size(195, 25), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label6 = new Label { Text = Strings.TT() };
            label6.Location = new Point(220, 212);
            label6.AutoSize = true;
            label6.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label6.ForeColor = Color.Black;
            printHeaderRightBox = new TextBox { Location = new Point(220, 232), Size = new Size(205, 25), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };

            Label label7 = new Label { Text = Strings.Tt() };
            label7.Location = new Point(15, 260);
            label7.Size = new Size(410, 18);
            label7.ForeColor = Color.DimGray;
            label7.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label8 = new Label { Text = Strings.TU() };
            label8.Location = new Point(15, 282);
            label8.AutoSize = true;
            label8.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label8.ForeColor = Color.Black;
            printFooterLeftBox = new TextBox { Location = new Point(15, 302), Size = new Size(410, 64), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label9 = new Label { Text = Strings.Tu() };
            label9.Location = new Point(15, 370);
            label9.Size = new Size(410, 32);
            label9.ForeColor = Color.DimGray;
            label9.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            group.Controls.Add(label);
            group.Controls.Add(printHeaderLeftBox);
            group.Controls.Add(label2);
            group.Controls.Add(label3);
            group.Controls.Add(printHeaderCenterBox);
            group.Controls.Add(label4);
            group.Controls.Add(label5);
            group.Controls.Add(printFooterCenterBox);
            group.Controls.Add(label6);
            group.Controls.Add(printHeaderRightBox);
            group.Controls.Add(label7);
            group.Controls.Add(label8);
            group.Controls.Add(printFooterLeftBox);
            group.Controls.Add(label9);
            page.Controls.Add(group);

            GroupBox group2 = new GroupBox
            {
                Text = Strings.TV(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(462, 10),
                Size = new Size(440, 465),
                ForeColor = Color.FromArgb(160, 20, 20)
            };
            Label label10 = new Label { Text = Strings.Tv() };
            label10.Location = new Point(15, 18);
            label10.AutoSize = true;
            label10.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label10.ForeColor = Color.Black;
            printFooterRightBox = new TextBox { Location = new Point(15, 38), Size = new Size(410, 44), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label11 = new Label { Text = Strings.TW() };
            label11.Location = new Point(15, 84);
            label11.Size = new Size(410, 32);
            label11.ForeColor = Color.DimGray;
            label11.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label12 = new Label { Text = Strings.Tw() };
            label12.Location = new Point(15, 120);
            label12.AutoSize = true;
            label12.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label12.ForeColor = Color.Black;
            printTextFontBox = new TextBox { Location = new Point(15, 140), Size = new Size(410, 24), Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label13 = new Label { Text = Strings.TX() };
            label13.Location = new Point(15, 166);
            label13.Size = new Size(410, 18);
            label13.ForeColor = Color.DimGray;
            label13.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            Label label14 = new Label { Text = Strings.Tx() };
            label14.Location = new Point(15, 188);
            label14.AutoSize = true;
            label14.Font = new Font(Strings.SF(), 9f, FontStyle.Bold);
            label14.ForeColor = Color.Black;
            // As with titleFontBox, Enter in this box clicks Save because AcceptsReturn is off.
            printReplacePatternBox = new TextBox { Location = new Point(15, 208), Size = new Size(410, 160), Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular) };
            Label label15 = new Label { Text = Strings.TY() };
            label15.Location = new Point(15, 372);
            label15.Size = new Size(410, 60);
            label15.ForeColor = Color.DimGray;
            label15.Font = new Font(Strings.SF(), 8.25f, FontStyle.Italic);

            group2.Controls.Add(label10);
            group2.Controls.Add(printFooterRightBox);
            group2.Controls.Add(label11);
            group2.Controls.Add(label12);
            group2.Controls.Add(printTextFontBox);
            group2.Controls.Add(label13);
            group2.Controls.Add(label14);
            group2.Controls.Add(printReplacePatternBox);
            group2.Controls.Add(label15);
            page.Controls.Add(group2);
        }

        /// <summary>
        /// The keyword boxes are filled from UserSettings here at build time and filled again in
        /// LoadSettings after EnsureLoaded. The two buttons only change box text, which OnSaveClick
        /// saves.
        /// </summary>
        private void BuildKeywordsTab(TabPage page)
        {
            page.BackColor = Color.White;

            GroupBox group = new GroupBox
            {
                Text = Strings.Ty(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 10),
                Size = new Size(890, 195),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            Label label = new Label { Text = Strings.TZ(), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.FromArgb(60, 60, 60), Location = new Point(15, 24), Size = new Size(860, 36) };
            // Multiline without AcceptsReturn, like footerKeywordsBox below, so Enter in either
            // box clicks Save.
            headerKeywordsBox = new TextBox { Location = new Point(15, 65), Size = new Size(860, 75), Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular), Text = UserSettings.HeaderKeywords() };
            resetHeaderKeywordsButton = new Button
            {
                Text = Strings.Tz(),
                Size = new Size(520, 32),
                Location = new Point(15, 148),
                BackColor = Color.FromArgb(240, 245, 255),
                ForeColor = Color.FromArgb(16, 54, 115),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            resetHeaderKeywordsButton.FlatAppearance.BorderColor = Color.FromArgb(180, 205, 240);
            resetHeaderKeywordsButton.Click += new EventHandler(OnResetHeaderKeywordsClick);

            group.Controls.Add(label);
            group.Controls.Add(headerKeywordsBox);
            group.Controls.Add(resetHeaderKeywordsButton);
            page.Controls.Add(group);

            GroupBox group2 = new GroupBox
            {
                Text = Strings.tA(),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                Location = new Point(12, 215),
                Size = new Size(890, 195),
                ForeColor = Color.FromArgb(16, 54, 115)
            };
            Label label2 = new Label { Text = Strings.ta(), Font = new Font(Strings.SF(), 9f, FontStyle.Regular), ForeColor = Color.FromArgb(60, 60, 60), Location = new Point(15, 24), Size = new Size(860, 20) };
            footerKeywordsBox = new TextBox { Location = new Point(15, 50), Size = new Size(860, 90), Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font(Strings.SF(), 9.5f, FontStyle.Regular), Text = UserSettings.FooterKeywords() };
            clearFooterKeywordsButton = new Button
            {
                Text = Strings.tB(),
                Size = new Size(450, 32),
                Location = new Point(15, 148),
                BackColor = Color.FromArgb(240, 245, 255),
                ForeColor = Color.FromArgb(16, 54, 115),
                FlatStyle = FlatStyle.Flat,
                Font = new Font(Strings.SF(), 9f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            clearFooterKeywordsButton.FlatAppearance.BorderColor = Color.FromArgb(180, 205, 240);
            clearFooterKeywordsButton.Click += new EventHandler(OnClearFooterKeywordsClick);
            group2.Controls.Add(label2);
            group2.Controls.Add(footerKeywordsBox);
            group2.Controls.Add(clearFooterKeywordsButton);
            page.Controls.Add(group2);

            keywordsEnabledCheck = new CheckBox
            {
                Text = Strings.tb(),
                Location = new Point(20, 422),
                Size = new Size(860, 26),
                Font = new Font(Strings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(16, 110, 190),
                Checked = UserSettings.KeywordsEnabled()
            };
            page.Controls.Add(keywordsEnabledCheck);
        }

        /// <summary>
        /// Copies stored settings into every control. Most text boxes fall back to a default string
        /// when the stored value is empty, and several pass through a replacement chain. Margins
        /// and sizes are cast from float to decimal and throw if outside their input's range, and
        /// the constructor's catch reports that.
        /// </summary>
        private void LoadSettings()
        {
            UserSettings.EnsureLoaded(false);
            // Setting the radios can fire OnModeChanged, possibly once per branch. The explicit
            // block below then sets the same state whichever of those runs happened.
            standardModeRadio.Checked = !UserSettings.IsCompactMode();
            compactModeRadio.Checked = UserSettings.IsCompactMode();
            if (UserSettings.IsCompactMode())
            {
                marginGroup.Text = Strings.so();
                SetMargins(2f, 2f, 3f, 1.5f);
                SetMarginInputsEnabled(false);
                rightMarginHintLabel.Text = Strings.sP();
            }
            else
            {
                marginGroup.Text = Strings.sQ();
                SetMarginInputsEnabled(true);
                rightMarginHintLabel.Text = Strings.sj();
                topMarginInput.Value = (decimal)UserSettings.TopMargin();
                bottomMarginInput.Value = (decimal)UserSettings.BottomMargin();
                leftMarginInput.Value = (decimal)UserSettings.LeftMargin();
                rightMarginInput.Value = (decimal)UserSettings.RightMargin();
            }
            showRulerCheck.Checked = UserSettings.ShowRuler();
            zoomInput.Value = (decimal)UserSettings.ZoomPercent();
            zoomInput.Enabled = UserSettings.ShowRuler();
            // A stored scale of 0 or less becomes 13. A positive value outside 8 to 24 still
            // throws when assigned.
            fontScaleInput.Value = (decimal)((UserSettings.FontScale() > 0f) ? UserSettings.FontScale() : 13f);
            // Null falls back to Strings.A(); an empty stored value is kept as it is. The chain
            // turns every Strings.tC() and Strings.a() into Strings.bH(), then every Strings.bH()
            // into Strings.tC(), so all three forms end up as the tC form.
            headerLeftBox.Text = (UserSettings.HeaderLeft() ?? Strings.A()).Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            // A null or empty stored value shows a default string instead. The same pattern
            // repeats for most fields below, with or without the replacement chain.
            headerCenterBox.Text = string.IsNullOrEmpty(UserSettings.HeaderCenter()) ? Strings.fm() : UserSettings.HeaderCenter().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            footerCenterBox.Text = string.IsNullOrEmpty(UserSettings.FooterCenter()) ? Strings.tc() : UserSettings.FooterCenter();
            headerRightBox.Text = string.IsNullOrEmpty(UserSettings.HeaderRight()) ? Strings.tD() : UserSettings.HeaderRight();
            footerLeftBox.Text = string.IsNullOrEmpty(UserSettings.FooterLeft()) ? Strings.td() : UserSettings.FooterLeft();
            footerRightBox.Text = string.IsNullOrEmpty(UserSettings.FooterRight()) ? Strings.BI() : UserSettings.FooterRight().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            // An empty value, or either of the two names from Strings.tE() and Strings.te(), is
            // shown as Strings.tF(), the same name OnResetClick stores.
            string text = UserSettings.TextFont();
            if (string.IsNullOrEmpty(text) || text == Strings.tE() || text == Strings.te()) text = Strings.tF();
            textFontBox.Text = text;
            titleFontBox.Text = string.IsNullOrEmpty(UserSettings.TitleFont()) ? Strings.tf() : UserSettings.TitleFont().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            // Null falls back to Strings.tG(), but an empty stored value stays empty.
            printHeaderLeftBox.Text = (UserSettings.PrintHeaderLeft() ?? Strings.tG()).Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            printHeaderCenterBox.Text = string.IsNullOrEmpty(UserSettings.PrintHeaderCenter()) ? Strings.tg() : UserSettings.PrintHeaderCenter().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            printFooterCenterBox.Text = string.IsNullOrEmpty(UserSettings.PrintFooterCenter()) ? Strings.tc() : UserSettings.PrintFooterCenter();
            // If the text starts with Strings.P() in any letter case, Strings.Dc() replaces its
            // first three characters. Substring(3) therefore relies on P() being three characters
            // long. OnSaveClick applies the same rewrite before storing.
            string printHeaderRight = string.IsNullOrEmpty(UserSettings.PrintHeaderRight()) ? Strings.tH() : UserSettings.PrintHeaderRight();
            if (printHeaderRight.StartsWith(Strings.P(), StringComparison.OrdinalIgnoreCase))
                printHeaderRight = Strings.Dc() + printHeaderRight.Substring(3);
            printHeaderRightBox.Text = printHeaderRight;
            printFooterLeftBox.Text = string.IsNullOrEmpty(UserSettings.PrintFooterLeft()) ? Strings.th() : UserSettings.PrintFooterLeft();
            printFooterRightBox.Text = string.IsNullOrEmpty(UserSettings.PrintFooterRight()) ? Strings.tI() : UserSettings.PrintFooterRight().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            string text2 = UserSettings.PrintTextFont();
            if (string.IsNullOrEmpty(text2) || text2 == Strings.tE() || text2 == Strings.te()) text2 = Strings.tF();
            printTextFontBox.Text = text2;
            string text3 = string.IsNullOrEmpty(UserSettings.PrintReplacePattern()) ? Strings.ti() : UserSettings.PrintReplacePattern().Replace(Strings.tC(), Strings.bH()).Replace(Strings.a(), Strings.bH()).Replace(Strings.bH(), Strings.tC());
            // When the text contains Strings.Rg(), the hc pattern is rewritten to hD. OnSaveClick
            // applies the same regex before saving, so the box shows the text as it would be
            // stored.
            if (text3.Contains(Strings.Rg())) text3 = System.Text.RegularExpressions.Regex.Replace(text3, Strings.hc(), Strings.hD());
            printReplacePatternBox.Text = text3;
            // Assigning heading6SizeInput, quoteSizeInput, codeSizeInput, listSizeInput and
            // footnoteSizeInput already copies each value into its second editor through
            // ValueChanged. The null-checked assignments below set the same values directly.
            titleSizeInput.Value = (decimal)UserSettings.FontSizeTitle();
            subtitleSizeInput.Value = (decimal)UserSettings.FontSizeSubtitle();
            heading1SizeInput.Value = (decimal)UserSettings.FontSizeHeading1();
            heading2SizeInput.Value = (decimal)UserSettings.FontSizeHeading2();
            heading3SizeInput.Value = (decimal)UserSettings.FontSizeHeading3();
            heading4SizeInput.Value = (decimal)UserSettings.FontSizeHeading4();
            heading5SizeInput.Value = (decimal)UserSettings.FontSizeHeading5();
            heading6SizeInput.Value = (decimal)UserSettings.FontSizeHeading6();
            bodySizeInput.Value = (decimal)UserSettings.FontSizeBody();
            captionSizeInput.Value = (decimal)UserSettings.FontSizeCaption();
            quoteSizeInput.Value = (decimal)UserSettings.FontSizeQuote();
            codeSizeInput.Value = (decimal)UserSettings.FontSizeCode();
            listSizeInput.Value = (decimal)UserSettings.FontSizeList();
            footnoteSizeInput.Value = (decimal)UserSettings.FontSizeFootnote();
            if (quoteMirror != null) quoteMirror.Value = (decimal)UserSettings.FontSizeQuote();
            if (codeMirror != null) codeMirror.Value = (decimal)UserSettings.FontSizeCode();
            if (heading6Mirror != null) heading6Mirror.Value = (decimal)UserSettings.FontSizeHeading6();
            if (listMirror != null) listMirror.Value = (decimal)UserSettings.FontSizeList();
            if (footnoteMirror != null) footnoteMirror.Value = (decimal)UserSettings.FontSizeFootnote();
            tableSizeInput.Value = (decimal)UserSettings.FontSizeTable();
            tableHeaderSizeInput.Value = (decimal)UserSettings.FontSizeTableHeader();
            tableCellSizeInput.Value = (decimal)UserSettings.FontSizeTableCell();
            sidebarSizeInput.Value = (decimal)UserSettings.FontSizeSidebar();
            linkSizeInput.Value = (decimal)UserSettings.FontSizeLink();
            labelSizeInput.Value = (decimal)UserSettings.FontSizeLabel();
            menuSizeInput.Value = (decimal)UserSettings.FontSizeMenu();
            toolbarSizeInput.Value = (decimal)UserSettings.FontSizeToolbar();
            statusSizeInput.Value = (decimal)UserSettings.FontSizeStatus();
            dialogSizeInput.Value = (decimal)UserSettings.FontSizeDialog();
            tooltipSizeInput.Value = (decimal)UserSettings.FontSizeTooltip();

            // A glossary failure is kept separate: the rest of the form stays loaded and
            // glossaryLoadFailed blocks the glossary write in OnSaveClick. If GetEntries succeeds
            // and only the refresh throws, entries holds the loaded list but the flag is still
            // set.
            try
            {
                entries = GlossaryStore.GetEntries();
                RefreshEntriesGrid();
            }
            catch { glossaryLoadFailed = true; }

            headerKeywordsBox.Text = UserSettings.HeaderKeywords();
            footerKeywordsBox.Text = UserSettings.FooterKeywords();
            keywordsEnabledCheck.Checked = UserSettings.KeywordsEnabled();

            // Compact mode opens on index 3, the tab built by BuildPrintTab. The count check keeps
            // the index within range.
            if (UserSettings.IsCompactMode() && tabControl.TabPages.Count >= 4)
            {
                tabControl.SelectedIndex = 3;
            }
        }

        /// <summary>
        /// Writes every tab back through UserSettings and GlossaryStore in a fixed order, shows a
        /// summary and closes with DialogResult.OK. An exception in the outer block shows a message
        /// and leaves the form open; calls that finished before it are not undone here.
        /// </summary>
        private void OnSaveClick(object sender, EventArgs e)
        {
            try
            {
                // Mode, margins, ruler and zoom are all set before SaveCurrentMode and
                // ApplyMargins are called.
                UserSettings.CurrentMode(compactModeRadio.Checked ? CheckMode.Compact : CheckMode.Standard);
                UserSettings.TopMargin((float)topMarginInput.Value);
                UserSettings.BottomMargin((float)bottomMarginInput.Value);
                UserSettings.LeftMargin((float)leftMarginInput.Value);
                UserSettings.RightMargin((float)rightMarginInput.Value);
                UserSettings.ShowRuler(showRulerCheck.Checked);
                UserSettings.ZoomPercent((int)zoomInput.Value);
                UserSettings.SaveCurrentMode();
                UserSettings.ApplyMargins();
                UserSettings.SaveFontScale((float)fontScaleInput.Value);
                // Passed as header left, center, right, footer left, center, right, text font,
                // then title font. Every value is trimmed except titleFontBox.Text.
                UserSettings.SaveHeaderSet(headerLeftBox.Text.Trim(), headerCenterBox.Text.Trim(), headerRightBox.Text.Trim(), footerLeftBox.Text.Trim(), footerCenterBox.Text.Trim(), footerRightBox.Text.Trim(), textFontBox.Text.Trim(), titleFontBox.Text);
                // Same Strings.P() prefix rewrite as in LoadSettings, applied to the right print
                // header before it is stored.
                string targetValue = printHeaderRightBox.Text.Trim();
                if (targetValue.StartsWith(Strings.P(), StringComparison.OrdinalIgnoreCase))
                    targetValue = Strings.Dc() + targetValue.Substring(3);

                // The replace pattern is stored after the hc to hD rewrite. The next line puts the
                // same rewritten text back into the box, so the box matches the stored value if a
                // later step throws and the form stays open.
                UserSettings.SavePrintHeaderSet(printHeaderLeftBox.Text.Trim(), printHeaderCenterBox.Text.Trim(), targetValue, printFooterLeftBox.Text.Trim(), printFooterCenterBox.Text.Trim(), printFooterRightBox.Text.Trim(), printTextFontBox.Text.Trim(), System.Text.RegularExpressions.Regex.Replace(printReplacePatternBox.Text, Strings.hc(), Strings.hD()));
                printReplacePatternBox.Text = System.Text.RegularExpressions.Regex.Replace(printReplacePatternBox.Text, Strings.hc(), Strings.hD());
                UserSettings.SaveFontSizes((float)titleSizeInput.Value, (float)subtitleSizeInput.Value, (float)heading1SizeInput.Value, (float)heading2SizeInput.Value, (float)heading3SizeInput.Value, (float)heading4SizeInput.Value, (float)heading5SizeInput.Value, (float)heading6SizeInput.Value, (float)bodySizeInput.Value, (float)captionSizeInput.Value, (float)quoteSizeInput.Value, (float)codeSizeInput.Value, (float)listSizeInput.Value, (float)footnoteSizeInput.Value);
                UserSettings.SaveTableFontSizes((float)tableSizeInput.Value, (float)tableHeaderSizeInput.Value, (float)tableCellSizeInput.Value, (float)sidebarSizeInput.Value, (float)linkSizeInput.Value, (float)labelSizeInput.Value, (float)menuSizeInput.Value, (float)toolbarSizeInput.Value, (float)statusSizeInput.Value, (float)dialogSizeInput.Value, (float)tooltipSizeInput.Value);

                // Glossary write errors are swallowed, so keywords and the rest of the save still
                // complete and the dialog closes. While glossaryLoadFailed is set, the stored
                // glossary is left as it was.
                try
                {
                    if (!glossaryLoadFailed)
                    {
                        GlossaryStore.ReplaceAll(entries);
                        GlossaryStore.SaveNow();
                    }
                }
                catch { }

                UserSettings.SaveKeywords(headerKeywordsBox.Text.Trim(), footerKeywordsBox.Text.Trim(), keywordsEnabledCheck.Checked);
                UserSettings.ResetLoaded();
                // The summary shows the four margins read back from UserSettings after
                // ResetLoaded, plus GetDefaultText().
                string text = string.Format(Strings.tJ(), UserSettings.TopMargin(), UserSettings.BottomMargin(), UserSettings.LeftMargin(), UserSettings.RightMargin(), UserSettings.GetDefaultText());
                MessageBox.Show(text, Strings.tj(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Lets a caller using ShowDialog tell a save apart from a plain close;
                // OnCloseClick does not set DialogResult.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Shows only ex.Message, unlike the constructor's handler, which also shows the
                // stack trace.
                MessageBox.Show(Strings.tK() + ex.Message, Strings.tk(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// After confirmation, restores defaults in every control and keeps the dialog open. It
        /// saves the font scale, both header sets, all font sizes, the glossary and the keywords
        /// immediately. Mode, margins, ruler and zoom change only in the controls and reach
        /// UserSettings only if Save is clicked later.
        /// </summary>
        private void OnResetClick(object sender, EventArgs e)
        {
            if (MessageBox.Show(Strings.tL(), Strings.sE(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // If standard was not already checked, this runs OnModeChanged, which loads the
                // stored margins. SetMargins on the next line must come after it to end at the
                // standard preset 2, 2, 3, 2.
                standardModeRadio.Checked = true;
                SetMargins(2f, 2f, 3f, 2f);
                showRulerCheck.Checked = false;
                zoomInput.Value = 0m;
                fontScaleInput.Value = 13.0m;
                UserSettings.SaveFontScale(13f);
                headerLeftBox.Text = Strings.tl();
                headerCenterBox.Text = Strings.fm();
                footerCenterBox.Text = Strings.tc();
                headerRightBox.Text = Strings.tD();
                footerLeftBox.Text = Strings.td();
                footerRightBox.Text = Strings.BI();
                textFontBox.Text = Strings.tF();
                titleFontBox.Text = Strings.tf();
                // Saved from the default strings directly, in the same argument order as
                // OnSaveClick. The header left default is Strings.tl(), which LoadSettings never
                // substitutes for an empty value.
                UserSettings.SaveHeaderSet(Strings.tl(), Strings.fm(), Strings.tD(), Strings.td(), Strings.tc(), Strings.BI(), Strings.tF(), titleFontBox.Text);
                printHeaderLeftBox.Text = Strings.tG();
                printHeaderCenterBox.Text = Strings.tg();
                printFooterCenterBox.Text = Strings.tc();
                printHeaderRightBox.Text = Strings.tH();
                printFooterLeftBox.Text = Strings.th();
                printFooterRightBox.Text = Strings.tI();
                printTextFontBox.Text = Strings.tF();
                printReplacePatternBox.Text = Strings.ti();
                UserSettings.SavePrintHeaderSet(Strings.tG(), Strings.tg(), Strings.tH(), Strings.th(), Strings.tc(), Strings.tI(), Strings.tF(), printReplacePatternBox.Text);
                UserSettings.ResetFontSizes();
                UserSettings.ResetTableFontSizes();
                // These values match the initial ones from BuildFontSizesTab. Setting the five
                // linked inputs also updates their second editors, so the null-checked lines below
                // assign values already in place.
                titleSizeInput.Value = 12.0m;
                subtitleSizeInput.Value = 13.0m;
                heading1SizeInput.Value = 12.0m;
                heading2SizeInput.Value = 12.0m;
                heading3SizeInput.Value = 13.0m;
                heading4SizeInput.Value = 13.0m;
                heading5SizeInput.Value = 12.0m;
                heading6SizeInput.Value = 14.0m;
                bodySizeInput.Value = 12.0m;
                captionSizeInput.Value = 11.0m;
                quoteSizeInput.Value = 14.0m;
                codeSizeInput.Value = 14.0m;
                listSizeInput.Value = 14.0m;
                footnoteSizeInput.Value = 14.0m;
                if (quoteMirror != null) quoteMirror.Value = 14.0m;
                if (codeMirror != null) codeMirror.Value = 14.0m;
                if (heading6Mirror != null) heading6Mirror.Value = 14.0m;
                if (listMirror != null) listMirror.Value = 14.0m;
                if (footnoteMirror != null) footnoteMirror.Value = 14.0m;
                tableSizeInput.Value = 15.0m;
                tableHeaderSizeInput.Value = 14.0m;
                tableCellSizeInput.Value = 14.0m;
                sidebarSizeInput.Value = 14.0m;
                linkSizeInput.Value = 14.0m;
                labelSizeInput.Value = 12.0m;
                menuSizeInput.Value = 14.0m;
                toolbarSizeInput.Value = 14.0m;
                statusSizeInput.Value = 12.0m;
                dialogSizeInput.Value = 14.0m;
                tooltipSizeInput.Value = 14.0m;

                // CreateDefaultEntries replaces the working list before ReplaceAll. If ReplaceAll
                // or SaveNow throws, the list already holds the defaults but the flag and grid are
                // not updated, and the error is swallowed.
                try
                {
                    entries = GlossaryStore.CreateDefaultEntries();
                    GlossaryStore.ReplaceAll(entries);
                    GlossaryStore.SaveNow();
                    glossaryLoadFailed = false;
                    RefreshEntriesGrid();
                }
                catch { }

                headerKeywordsBox.Text = Strings.tM();
                footerKeywordsBox.Text = Strings.A();
                keywordsEnabledCheck.Checked = true;
                // Saved at once with keywords enabled, matching the checkbox set just above.
                UserSettings.SaveKeywords(headerKeywordsBox.Text, footerKeywordsBox.Text, true);
                MessageBox.Show(Strings.tm(), Strings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Closes without saving, so edits since the last Save or Reset are lost, while anything
        /// OnResetClick already saved stays saved.
        /// </summary>
        private void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every keystroke rebuilds the whole grid from entries.
        /// </summary>
        private void OnSearchTextChanged(object sender, EventArgs e)
        {
            RefreshEntriesGrid();
        }

        private void OnKindFilterChanged(object sender, EventArgs e)
        {
            RefreshEntriesGrid();
        }

        /// <summary>
        /// Enables the prefix box only for Alias (index 2), the one kind OnSaveEntryClick requires
        /// a prefix for, and tints the box while it is empty. The tint is checked only when the
        /// kind changes, not as the user types.
        /// </summary>
        private void OnEntryKindChanged(object sender, EventArgs e)
        {
            bool flag = entryKindCombo.SelectedIndex == 2;
            entryPrefixBox.Enabled = flag;
            if (flag && string.IsNullOrEmpty(entryPrefixBox.Text))
            {
                entryPrefixBox.BackColor = Color.FromArgb(255, 255, 235);
                return;
            }
            entryPrefixBox.BackColor = SystemColors.Window;
        }

        /// <summary>
        /// Standard preset: 2 top, 2 bottom, 3 left, 2 right. Compact differs only in the 1.5
        /// right margin.
        /// </summary>
        private void OnStandardMarginsClick(object sender, EventArgs e)
        {
            SetMargins(2f, 2f, 3f, 2f);
        }

        /// <summary>
        /// Same values that compact mode forces in OnModeChanged and LoadSettings.
        /// </summary>
        private void OnCompactMarginsClick(object sender, EventArgs e)
        {
            SetMargins(2f, 2f, 3f, 1.5f);
        }

        /// <summary>
        /// Keeps zoomInput usable only while the ruler is shown; the stored zoom is saved whether
        /// or not the input is enabled.
        /// </summary>
        private void OnShowRulerChanged(object sender, EventArgs e)
        {
            zoomInput.Enabled = showRulerCheck.Checked;
        }

        /// <summary>
        /// Runs for every margin value change, including those from SetMargins and LoadSettings, so
        /// the note survives only when it is set after the margins.
        /// </summary>
        private void OnMarginValueChanged(object sender, EventArgs e)
        {
            if (marginNoteLabel != null)
            {
                marginNoteLabel.Text = Strings.A();
            }
        }

        /// <summary>
        /// The inequality test stops the copy from bouncing back: after this assignment
        /// OnHeading6SizeChanged sees equal values and returns.
        /// </summary>
        private void OnHeading6MirrorChanged(object sender, EventArgs e)
        {
            if (heading6SizeInput.Value != heading6Mirror.Value)
            {
                heading6SizeInput.Value = heading6Mirror.Value;
            }
        }

        /// <summary>
        /// Reverse direction of the pair; together the two handlers keep both inputs equal
        /// whichever one the user edits.
        /// </summary>
        private void OnHeading6SizeChanged(object sender, EventArgs e)
        {
            if (heading6Mirror.Value != heading6SizeInput.Value)
            {
                heading6Mirror.Value = heading6SizeInput.Value;
            }
        }

        /// <summary>
        /// Same two-way pattern as the heading6 pair, for quoteMirror and quoteSizeInput.
        /// </summary>
        private void OnQuoteMirrorChanged(object sender, EventArgs e)
        {
            if (quoteSizeInput.Value != quoteMirror.Value)
            {
                quoteSizeInput.Value = quoteMirror.Value;
            }
        }

        private void OnQuoteSizeChanged(object sender, EventArgs e)
        {
            if (quoteMirror.Value != quoteSizeInput.Value)
            {
                quoteMirror.Value = quoteSizeInput.Value;
            }
        }

        /// <summary>
        /// Same two-way pattern, for codeMirror and codeSizeInput.
        /// </summary>
        private void OnCodeMirrorChanged(object sender, EventArgs e)
        {
            if (codeSizeInput.Value != codeMirror.Value)
            {
                codeSizeInput.Value = codeMirror.Value;
            }
        }

        private void OnCodeSizeChanged(object sender, EventArgs e)
        {
            if (codeMirror.Value != codeSizeInput.Value)
            {
                codeMirror.Value = codeSizeInput.Value;
            }
        }

        /// <summary>
        /// Same two-way pattern, for listMirror and listSizeInput.
        /// </summary>
        private void OnListMirrorChanged(object sender, EventArgs e)
        {
            if (listSizeInput.Value != listMirror.Value)
            {
                listSizeInput.Value = listMirror.Value;
            }
        }

        private void OnListSizeChanged(object sender, EventArgs e)
        {
            if (listMirror.Value != listSizeInput.Value)
            {
                listMirror.Value = listSizeInput.Value;
            }
        }

        /// <summary>
        /// Same two-way pattern, for footnoteMirror and footnoteSizeInput.
        /// </summary>
        private void OnFootnoteMirrorChanged(object sender, EventArgs e)
        {
            if (footnoteSizeInput.Value != footnoteMirror.Value)
            {
                footnoteSizeInput.Value = footnoteMirror.Value;
            }
        }

        private void OnFootnoteSizeChanged(object sender, EventArgs e)
        {
            if (footnoteMirror.Value != footnoteSizeInput.Value)
            {
                footnoteMirror.Value = footnoteSizeInput.Value;
            }
        }

        /// <summary>
        /// Changes only the box text. It is stored when OnSaveClick calls SaveKeywords, and closing
        /// without saving discards it.
        /// </summary>
        private void OnResetHeaderKeywordsClick(object sender, EventArgs e)
        {
            headerKeywordsBox.Text = Strings.tM();
        }

        /// <summary>
        /// Only clears the box; like the header keywords, it is stored only on Save.
        /// </summary>
        private void OnClearFooterKeywordsClick(object sender, EventArgs e)
        {
            footerKeywordsBox.Text = Strings.A();
        }
    }
}
