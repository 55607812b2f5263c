using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using Strings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    partial class PickerForm
    {
        private Word.Document _doc;
        private DataGridView _dgv;
        private Button _btnSelectAll;
        private Button _btnDeselectAll;
        private Button _btnFixAll;
        private Button _btnCancel;
        private Label _lblSummary;
        private Label _lblWatermark;
        private Label _lblLegend;
        private Button _btnFilterAll;
        private Button _btnFilterPrimary;
        private Button _btnFilterSecondary;
        private Button _btnFilterOptional;
        private List<RecordInfo> _issues;
        private Dictionary<RecordInfo, bool> _selectedMap;
        private MatchFilter _currentFilter;
        private int _selectedStampId;
        private TextBox _txtSelectedInfo;
        private bool _syncingGridChecks;
        private List<RecordInfo> _selectedItems;
        private FixOptions _combinedKinds;

        public List<RecordInfo> SelectedItems() { return _selectedItems; }
        private void SelectedItems(List<RecordInfo> value) { _selectedItems = value; }

        public FixOptions CombinedKinds() { return _combinedKinds; }
        private void CombinedKinds(FixOptions value) { _combinedKinds = value; }

        public static MatchCategory GetCategory(RecordInfo issue)
        {
            if (issue == null)
                return MatchCategory.Primary;

            string label = (issue.Label() ?? Strings.A()).ToUpper().Trim();
            string category = (issue.Category() ?? Strings.A()).ToLower();

            if (label.StartsWith(Strings.nC()) || category.Contains(Strings.tN()) || category.Contains(Strings.tn()))
                return MatchCategory.Optional;
            if (label.StartsWith(Strings.NW()) || category.Contains(Strings.tO()))
                return MatchCategory.Secondary;
            return MatchCategory.Primary;
        }

        public static FixOptions GetKind(RecordInfo issue)
        {
            if (issue == null)
                return FixOptions.None;

            string label = (issue.Label() ?? Strings.A()).ToUpper();
            string category = (issue.Category() ?? Strings.A()).ToLower();

            if (label.StartsWith(Strings.Ny()) || label.StartsWith(Strings.to())
                || category.Contains(Strings.Oi()) || category.Contains(Strings.tP()) || category.Contains(Strings.tp()))
            {
                if (label == Strings.tQ() || label == Strings.bb()
                    || category.Contains(Strings.tq()) || category.Contains(Strings.rr()))
                    return FixOptions.FontSize;
                return FixOptions.Font;
            }

            if (label.StartsWith(Strings.rQ()) || label.StartsWith(Strings.z()) || label.StartsWith(Strings.Oz())
                || category.Contains(Strings.oa()))
                return FixOptions.PageMargins;
            if (label == Strings.bC())
                return FixOptions.Font;
            if (label.StartsWith(Strings.Ou()))
                return FixOptions.Header;
            if (label.StartsWith(Strings.Nv()))
                return FixOptions.DocumentNumber;
            if (label.StartsWith(Strings.OX()) || label == Strings.DT())
                return FixOptions.DateLine;
            if (label.StartsWith(Strings.rv()) || label.StartsWith(Strings.rw()) || label.StartsWith(Strings.rW()))
                return FixOptions.Title;
            if (label.StartsWith(Strings.SC()))
                return FixOptions.KeepFormatting;
            if (label == Strings.gY() || label == Strings.gz() || label == Strings.gX())
                return FixOptions.Alignment;
            if (label == Strings.GQ() || label == Strings.GS() || label == Strings.Gw() || label == Strings.gb())
                return FixOptions.KeepFormatting;
            if (label.StartsWith(Strings.ru()))
                return FixOptions.PageNumbers;
            if (label.StartsWith(Strings.Nx()))
                return FixOptions.Signature;
            if (label == Strings.Kd())
                return FixOptions.Font;

            if (label.StartsWith(Strings.Ov()) || label == Strings.EO()
                || category.Contains(Strings.tR()) || category.Contains(Strings.rq()))
                return FixOptions.Header;
            if (label.StartsWith(Strings.NV())
                || category.Contains(Strings.rp()) || category.Contains(Strings.tr()) || category.Contains(Strings.tS()))
                return FixOptions.DocumentNumber;
            if (label.StartsWith(Strings.OW()) || label.StartsWith(Strings.ts()) || label.StartsWith(Strings.tT())
                || category.Contains(Strings.tt()) || category.Contains(Strings.tU()))
                return FixOptions.DateLine;
            if (label.StartsWith(Strings.rV()) || label.StartsWith(Strings.tu())
                || category.Contains(Strings.oA()))
                return FixOptions.Title;
            if (label.StartsWith(Strings.NZ()) || label == Strings.gR()
                || category.Contains(Strings.jq()))
                return FixOptions.Alignment;
            if (label.StartsWith(Strings.Sb())
                || category.Contains(Strings.qW()) || category.Contains(Strings.tV()))
                return FixOptions.KeepFormatting;
            if (label.StartsWith(Strings.rU())
                || category.Contains(Strings.jR()))
                return FixOptions.PageNumbers;
            if (label.StartsWith(Strings.NX()) || label.StartsWith(Strings.SB()) || label.StartsWith(Strings.tv())
                || category.Contains(Strings.tW()) || category.Contains(Strings.tw())
                || category.Contains(Strings.Os()) || category.Contains(Strings.tX()))
                return FixOptions.Signature;
            if (label.StartsWith(Strings.tx()) || label.StartsWith(Strings.tY())
                || category.Contains(Strings.ty()) || category.Contains(Strings.tZ()))
                return FixOptions.Recipients;

            if (label.StartsWith(Strings.rx()) || label.StartsWith(Strings.rY()) || label.StartsWith(Strings.rX())
                || label.StartsWith(Strings.ry()) || label.StartsWith(Strings.rZ()) || label.StartsWith(Strings.rz())
                || label.StartsWith(Strings.SA()) || label.StartsWith(Strings.Sa())
                || category.Contains(Strings.qM()) || category.Contains(Strings.KN()) || category.Contains(Strings.tz())
                || category.Contains(Strings.UA()) || category.Contains(Strings.Ua()) || category.Contains(Strings.UB())
                || category.Contains(Strings.nD()) || category.Contains(Strings.Ub()))
                return FixOptions.Tables;

            if (label == Strings.nU() || label == Strings.OB() || label.StartsWith(Strings.Nw())
                || label == Strings.fw() || label == Strings.oB() || label.StartsWith(Strings.NY())
                || label.StartsWith(Strings.UC()) || label.Contains(Strings.Uc())
                || category.Contains(Strings.UD()) || category.Contains(Strings.Ob()) || category.Contains(Strings.Ud())
                || category.Contains(Strings.UE()) || category.Contains(Strings.Ue()))
                return FixOptions.Spacing | FixOptions.Indent;

            if (label.StartsWith(Strings.UF()) || label.StartsWith(Strings.Uf()) || label.StartsWith(Strings.UG())
                || category.Contains(Strings.Ug()) || category.Contains(Strings.UH())
                || category.Contains(Strings.Uh()) || category.Contains(Strings.UI()))
                return FixOptions.KeepFormatting;
            if (label.StartsWith(Strings.NW()) || label.StartsWith(Strings.nC())
                || category.Contains(Strings.tO()) || category.Contains(Strings.tN()))
                return FixOptions.Indent;
            if (label.StartsWith(Strings.Ui()) || label == Strings.UJ()
                || category.Contains(Strings.Sc()) || category.Contains(Strings.SD()) || category.Contains(Strings.Uj()))
                return FixOptions.Paragraphs;

            return FixOptions.None;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            try
            {
                TopMost = false;
                Activate();
                BringToFront();
                if (_btnFixAll != null) _btnFixAll.Focus();
            }
            catch
            {
            }
        }

        private void InitializeComponent()
        {
            int totalIssues = _issues.Count;
            if (_selectedStampId > 0)
                Text = string.Format(Strings.UK(), totalIssues);
            else
                Text = string.Format(Strings.Uk(), UserSettings.GetDefaultText());
            ClientSize = new System.Drawing.Size(1120, 650);
            MinimumSize = new System.Drawing.Size(980, 520);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            Font = new System.Drawing.Font(Strings.SF(), 9.0f, System.Drawing.FontStyle.Regular);
            BackColor = System.Drawing.Color.FromArgb(248, 249, 250);
            AutoScaleMode = AutoScaleMode.Dpi;
            var panelTop = new Panel();
            panelTop.Dock = DockStyle.Top;
            panelTop.Height = 60;
            panelTop.BackColor = System.Drawing.Color.FromArgb(248, 249, 250);
            _lblSummary = new Label();
            if (_selectedStampId > 0)
            {
                _lblSummary.Text = string.Format(Strings.UL(), totalIssues, _selectedStampId);
                _lblSummary.ForeColor = System.Drawing.Color.FromArgb(190, 40, 20);
            }
            else
            {
                _lblSummary.Text = string.Format(Strings.Ul(), totalIssues, UserSettings.GetDefaultText().ToUpper());
                _lblSummary.ForeColor = System.Drawing.Color.FromArgb(16, 54, 115);
            }
            _lblSummary.Font = new System.Drawing.Font(Strings.SF(), 11.5f, System.Drawing.FontStyle.Bold);
            _lblSummary.Location = new System.Drawing.Point(18, 10);
            _lblSummary.AutoSize = true;
            _lblWatermark = new Label();
            _lblWatermark.Text = Strings.UM();
            _lblWatermark.Font = new System.Drawing.Font(Strings.SF(), 9.0f, System.Drawing.FontStyle.Regular);
            _lblWatermark.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            _lblWatermark.Location = new System.Drawing.Point(18, 35);
            _lblWatermark.AutoSize = true;
            panelTop.Controls.Add(_lblSummary);
            panelTop.Controls.Add(_lblWatermark);
            var panelFilter = new Panel();
            panelFilter.Dock = DockStyle.Top;
            panelFilter.Height = 48;
            panelFilter.BackColor = System.Drawing.Color.FromArgb(241, 245, 249);
            panelFilter.BorderStyle = BorderStyle.FixedSingle;
            panelFilter.Padding = new Padding(12, 6, 12, 6);
            _btnFilterAll = MakeFilterButton(Strings.Um(), MatchFilter.All, 140);
            _btnFilterPrimary = MakeFilterButton(Strings.UN(), MatchFilter.Primary, 155);
            _btnFilterSecondary = MakeFilterButton(Strings.Un(), MatchFilter.Secondary, 155);
            _btnFilterOptional = MakeFilterButton(Strings.UO(), MatchFilter.Optional, 195);
            int filterX = 16;
            _btnFilterAll.Location = new System.Drawing.Point(filterX, 7); filterX += _btnFilterAll.Width + 8;
            _btnFilterPrimary.Location = new System.Drawing.Point(filterX, 7); filterX += _btnFilterPrimary.Width + 8;
            _btnFilterSecondary.Location = new System.Drawing.Point(filterX, 7); filterX += _btnFilterSecondary.Width + 8;
            _btnFilterOptional.Location = new System.Drawing.Point(filterX, 7); filterX += _btnFilterOptional.Width + 12;
            var lblFilterHint = new Label();
            lblFilterHint.Text = Strings.Uo();
            lblFilterHint.Font = new System.Drawing.Font(Strings.SF(), 8.5f, System.Drawing.FontStyle.Italic);
            lblFilterHint.ForeColor = System.Drawing.Color.FromArgb(148, 163, 184);
            lblFilterHint.AutoSize = true;
            lblFilterHint.Location = new System.Drawing.Point(filterX, 15);
            panelFilter.Controls.Add(_btnFilterAll);
            panelFilter.Controls.Add(_btnFilterPrimary);
            panelFilter.Controls.Add(_btnFilterSecondary);
            panelFilter.Controls.Add(_btnFilterOptional);
            panelFilter.Controls.Add(lblFilterHint);
            var panelBottom = new Panel();
            panelBottom.Dock = DockStyle.Bottom;
            panelBottom.Height = 56;
            panelBottom.BackColor = System.Drawing.Color.FromArgb(248, 249, 250);
            var panelButtons = new Panel();
            panelButtons.Dock = DockStyle.Right;
            panelButtons.Width = 320;
            panelButtons.Height = 56;
            panelButtons.BackColor = System.Drawing.Color.Transparent;
            _btnCancel = new Button();
            _btnCancel.Text = _selectedStampId > 0 ? Strings.Sk() : Strings.UP();
            _btnCancel.Size = new System.Drawing.Size(95, 36);
            _btnCancel.Location = new System.Drawing.Point(205, 10);
            _btnCancel.BackColor = System.Drawing.Color.White;
            _btnCancel.Font = new System.Drawing.Font(Strings.SF(), 9.5f, System.Drawing.FontStyle.Regular);
            _btnCancel.FlatStyle = FlatStyle.System;
            _btnCancel.Click += CancelButton_Click;
            _btnFixAll = new Button();
            _btnFixAll.Text = _selectedStampId > 0 ? Strings.UQ() : Strings.Up();
            _btnFixAll.Size = new System.Drawing.Size(185, 36);
            _btnFixAll.Location = new System.Drawing.Point(10, 10);
            _btnFixAll.BackColor = System.Drawing.Color.FromArgb(13, 110, 253);
            _btnFixAll.ForeColor = System.Drawing.Color.White;
            _btnFixAll.Font = new System.Drawing.Font(Strings.SF(), 10.0f, System.Drawing.FontStyle.Bold);
            _btnFixAll.FlatStyle = FlatStyle.System;
            _btnFixAll.Click += FixAllButton_Click;
            panelButtons.Controls.Add(_btnFixAll);
            panelButtons.Controls.Add(_btnCancel);
            var panelActions = new Panel();
            panelActions.Dock = DockStyle.Fill;
            panelActions.Height = 56;
            panelActions.BackColor = System.Drawing.Color.Transparent;
            _btnSelectAll = new Button();
            _btnSelectAll.Text = Strings.Uq();
            _btnSelectAll.Size = new System.Drawing.Size(175, 34);
            _btnSelectAll.Location = new System.Drawing.Point(18, 11);
            _btnSelectAll.BackColor = System.Drawing.Color.White;
            _btnSelectAll.Font = new System.Drawing.Font(Strings.SF(), 9.0f, System.Drawing.FontStyle.Regular);
            _btnSelectAll.FlatStyle = FlatStyle.System;
            _btnSelectAll.Click += SelectAllButton_Click;
            _btnDeselectAll = new Button();
            _btnDeselectAll.Text = Strings.UR();
            _btnDeselectAll.Size = new System.Drawing.Size(175, 34);
            _btnDeselectAll.Location = new System.Drawing.Point(200, 11);
            _btnDeselectAll.BackColor = System.Drawing.Color.White;
            _btnDeselectAll.Font = new System.Drawing.Font(Strings.SF(), 9.0f, System.Drawing.FontStyle.Regular);
            _btnDeselectAll.FlatStyle = FlatStyle.System;
            _btnDeselectAll.Click += DeselectAllButton_Click;
            _lblLegend = new Label();
            _lblLegend.Location = new System.Drawing.Point(385, 18);
            _lblLegend.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Bold);
            _lblLegend.ForeColor = System.Drawing.Color.FromArgb(22, 101, 52);
            _lblLegend.AutoSize = true;
            panelActions.Controls.Add(_btnSelectAll);
            panelActions.Controls.Add(_btnDeselectAll);
            panelActions.Controls.Add(_lblLegend);
            panelBottom.Controls.Add(panelActions);
            panelBottom.Controls.Add(panelButtons);
            var panelCenter = new Panel();
            panelCenter.Dock = DockStyle.Fill;
            panelCenter.Padding = new Padding(18, 8, 18, 0);
            _dgv = new DataGridView();
            _dgv.Dock = DockStyle.Fill;
            _dgv.AllowUserToAddRows = false;
            _dgv.AllowUserToDeleteRows = false;
            _dgv.AllowUserToResizeRows = false;
            _dgv.RowHeadersVisible = false;
            _dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _dgv.MultiSelect = false;
            _dgv.BackgroundColor = System.Drawing.Color.White;
            _dgv.BorderStyle = BorderStyle.Fixed3D;
            _dgv.EnableHeadersVisualStyles = false;
            _dgv.GridColor = System.Drawing.Color.FromArgb(226, 232, 240);
            _dgv.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(240, 244, 248);
            _dgv.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(16, 54, 115);
            _dgv.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font(Strings.SF(), 9.5f, System.Drawing.FontStyle.Bold);
            _dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dgv.ColumnHeadersHeight = 36;
            _dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            _dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            _dgv.DefaultCellStyle.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Regular);
            _dgv.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb(225, 238, 255);
            _dgv.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            _dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            var colChk = new DataGridViewCheckBoxColumn();
            colChk.Name = Strings.Ur();
            colChk.HeaderText = Strings.US();
            colChk.Width = 55;
            colChk.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dgv.Columns.Add(colChk);
            var colNo = new DataGridViewTextBoxColumn();
            colNo.Name = Strings.Us();
            colNo.HeaderText = Strings.C();
            colNo.Width = 50;
            colNo.ReadOnly = true;
            colNo.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dgv.Columns.Add(colNo);
            var colNum = new DataGridViewTextBoxColumn();
            colNum.Name = Strings.UT();
            colNum.HeaderText = Strings.D();
            colNum.Width = 95;
            colNum.ReadOnly = true;
            colNum.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            colNum.DefaultCellStyle.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Bold);
            _dgv.Columns.Add(colNum);
            var colDesc = new DataGridViewTextBoxColumn();
            colDesc.Name = Strings.Ut();
            colDesc.HeaderText = Strings.UU();
            colDesc.Width = 470;
            colDesc.ReadOnly = true;
            colDesc.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            colDesc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            _dgv.Columns.Add(colDesc);
            var colText = new DataGridViewTextBoxColumn();
            colText.Name = Strings.Uu();
            colText.HeaderText = Strings.UV();
            colText.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colText.MinimumWidth = 260;
            colText.ReadOnly = true;
            colText.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            colText.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            _dgv.Columns.Add(colText);
            _dgv.CurrentCellDirtyStateChanged += Dgv_CurrentCellDirtyStateChanged;
            _dgv.CellValueChanged += Dgv_CellValueChanged;
            _dgv.CellContentClick += Dgv_CellContentClick;
            _dgv.CellClick += Dgv_CellClick;
            _dgv.KeyDown += Dgv_KeyDown;
            var gbSelected = new GroupBox();
            gbSelected.Text = Strings.Uv();
            gbSelected.Dock = DockStyle.Bottom;
            gbSelected.Height = 125;
            gbSelected.Font = new System.Drawing.Font(Strings.SF(), 9.0f, System.Drawing.FontStyle.Bold);
            gbSelected.ForeColor = System.Drawing.Color.FromArgb(16, 54, 115);
            gbSelected.Padding = new Padding(8, 4, 8, 6);
            _txtSelectedInfo = new TextBox();
            _txtSelectedInfo.Dock = DockStyle.Fill;
            _txtSelectedInfo.Multiline = true;
            _txtSelectedInfo.ReadOnly = true;
            _txtSelectedInfo.ScrollBars = ScrollBars.Vertical;
            _txtSelectedInfo.BackColor = System.Drawing.Color.FromArgb(254, 252, 232);
            _txtSelectedInfo.ForeColor = System.Drawing.Color.FromArgb(15, 23, 42);
            _txtSelectedInfo.Font = new System.Drawing.Font(Strings.SF(), 9.5f, System.Drawing.FontStyle.Regular);
            _txtSelectedInfo.Text = Strings.UW();
            gbSelected.Controls.Add(_txtSelectedInfo);
            _dgv.SelectionChanged += Dgv_SelectionChanged;
            panelCenter.Controls.Add(_dgv);
            panelCenter.Controls.Add(gbSelected);
            Controls.Add(panelCenter);
            Controls.Add(panelBottom);
            Controls.Add(panelFilter);
            Controls.Add(panelTop);
            panelCenter.BringToFront();
            AcceptButton = _btnFixAll;
            CancelButton = _btnCancel;
            ApplyFilter(MatchFilter.All);
        }

        private Button MakeFilterButton(string text, MatchFilter filter, int width)
        {
            var button = new Button();
            button.Text = text;
            button.Size = new System.Drawing.Size(width, 32);
            button.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Regular);
            button.BackColor = System.Drawing.Color.White;
            button.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(203, 213, 225);
            button.Cursor = Cursors.Hand;
            button.Tag = filter;
            button.Click += (sender, e) => ApplyFilter(filter);
            return button;
        }

        private void ApplyFilter(MatchFilter filter)
        {
            _currentFilter = filter;
            SetFilterButtonActive(_btnFilterAll, filter == MatchFilter.All);
            SetFilterButtonActive(_btnFilterPrimary, filter == MatchFilter.Primary);
            SetFilterButtonActive(_btnFilterSecondary, filter == MatchFilter.Secondary);
            SetFilterButtonActive(_btnFilterOptional, filter == MatchFilter.Optional);

            if (filter == MatchFilter.Primary)
            {
                _btnSelectAll.Text = Strings.Uw();
                _btnDeselectAll.Text = Strings.UX();
            }
            else if (filter == MatchFilter.Secondary)
            {
                _btnSelectAll.Text = Strings.Ux();
                _btnDeselectAll.Text = Strings.UY();
            }
            else if (filter == MatchFilter.Optional)
            {
                _btnSelectAll.Text = Strings.Uy();
                _btnDeselectAll.Text = Strings.UZ();
            }
            else
            {
                _btnSelectAll.Text = Strings.Uq();
                _btnDeselectAll.Text = Strings.UR();
            }

            RebuildGrid();
            UpdateCheckedCount();
        }

        private void SetFilterButtonActive(Button button, bool active)
        {
            if (button == null) return;
            if (active)
            {
                button.BackColor = System.Drawing.Color.FromArgb(13, 110, 253);
                button.ForeColor = System.Drawing.Color.White;
                button.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Bold);
                button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 110, 253);
            }
            else
            {
                button.BackColor = System.Drawing.Color.White;
                button.ForeColor = System.Drawing.Color.FromArgb(51, 65, 85);
                button.Font = new System.Drawing.Font(Strings.SF(), 9.25f, System.Drawing.FontStyle.Regular);
                button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(203, 213, 225);
            }
        }

        private void RebuildGrid()
        {
            _syncingGridChecks = true;
            try
            {
                _dgv.Rows.Clear();
                int sttIdx = 1;
                for (int i = 0; i < _issues.Count; i++)
                {
                    var issue = _issues[i];
                    var category = GetCategory(issue);
                    if (_currentFilter == MatchFilter.Primary && category != MatchCategory.Primary) continue;
                    if (_currentFilter == MatchFilter.Secondary && category != MatchCategory.Secondary) continue;
                    if (_currentFilter == MatchFilter.Optional && category != MatchCategory.Optional) continue;

                    bool checked_ = _selectedMap.ContainsKey(issue) && _selectedMap[issue];
                    string displayNum = !string.IsNullOrEmpty(issue.Comment())
                        ? issue.Comment()
                        : (!string.IsNullOrEmpty(issue.Note()) ? issue.Note() : Strings.A());
                    int rowIdx = _dgv.Rows.Add(checked_, (sttIdx++).ToString(), issue.Label() ?? Strings.A(), issue.Category() ?? Strings.A(), displayNum);
                    var row = _dgv.Rows[rowIdx];
                    row.Tag = issue;
                    if (category == MatchCategory.Optional)
                    {
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 251, 235); // amber row
                        row.Cells[2].Style.ForeColor = System.Drawing.Color.FromArgb(217, 119, 6);      // amber num
                    }
                    else if (category == MatchCategory.Secondary)
                    {
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 247, 237); // orange row
                        row.Cells[2].Style.ForeColor = System.Drawing.Color.FromArgb(194, 65, 12);      // orange num
                    }
                    else
                    {
                        row.Cells[2].Style.ForeColor = System.Drawing.Color.FromArgb(190, 18, 60);
                    }
                }
            }
            finally
            {
                _syncingGridChecks = false;
            }
        }

        private void SetAllChecks(bool value)
        {
            _syncingGridChecks = true;
            try
            {
                foreach (var issue in _issues)
                {
                    var src = GetCategory(issue);
                    if (_currentFilter == MatchFilter.Primary && src != MatchCategory.Primary) continue;
                    if (_currentFilter == MatchFilter.Secondary && src != MatchCategory.Secondary) continue;
                    if (_currentFilter == MatchFilter.Optional && src != MatchCategory.Optional) continue;
                    _selectedMap[issue] = value;
                }
                foreach (DataGridViewRow row in _dgv.Rows)
                {
                    row.Cells[0].Value = value;
                }
                _dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            finally
            {
                _syncingGridChecks = false;
            }
            UpdateCheckedCount();
        }

        private void UpdateCheckedCount()
        {
            int totalIssues = _issues.Count;
            int checkedTotal = 0;
            int primaryTotal = 0, primaryChecked = 0;
            int secondaryTotal = 0, secondaryChecked = 0;
            int optionalTotal = 0, optionalChecked = 0;
            foreach (var issue in _issues)
            {
                var category = GetCategory(issue);
                bool on = _selectedMap.ContainsKey(issue) && _selectedMap[issue];
                if (on) checkedTotal++;
                if (category == MatchCategory.Primary)
                {
                    primaryTotal++;
                    if (on) primaryChecked++;
                }
                else if (category == MatchCategory.Secondary)
                {
                    secondaryTotal++;
                    if (on) secondaryChecked++;
                }
                else if (category == MatchCategory.Optional)
                {
                    optionalTotal++;
                    if (on) optionalChecked++;
                }
            }

            _btnFilterAll.Text = string.Format(Strings.Uz(), totalIssues);
            _btnFilterPrimary.Text = string.Format(Strings.uA(), primaryTotal);
            _btnFilterSecondary.Text = string.Format(Strings.ua(), secondaryTotal);
            _btnFilterOptional.Text = string.Format(Strings.uB(), optionalTotal);
            _lblLegend.Text = string.Format(Strings.ub(),
                checkedTotal, totalIssues,
                primaryChecked, primaryTotal,
                secondaryChecked, secondaryTotal,
                optionalChecked, optionalTotal);

            if (checkedTotal == 0)
            {
                _lblLegend.ForeColor = System.Drawing.Color.FromArgb(220, 53, 69);
                _btnFixAll.Enabled = false;
            }
            else
            {
                _lblLegend.ForeColor = System.Drawing.Color.FromArgb(22, 101, 52);
                _btnFixAll.Enabled = true;
            }
        }

        private void FixAllButton_Click(object sender, EventArgs e)
        {
            SelectedItems(new List<RecordInfo>());
            FixOptions kinds = FixOptions.None;
            foreach (var issue in _issues)
            {
                if (_selectedMap.ContainsKey(issue) && _selectedMap[issue])
                {
                    SelectedItems().Add(issue);
                    kinds |= GetKind(issue);
                }
            }

            if (SelectedItems().Count == 0)
            {
                MessageBox.Show(Strings.uC(), Strings.mu(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            CombinedKinds(kinds);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void RefreshSelectedIssueInfo(RecordInfo issue)
        {
            if (issue == null) return;
            try
            {
                var category = GetCategory(issue);
                string kindText = category == MatchCategory.Optional ? Strings.ud()
                         : (category == MatchCategory.Secondary ? Strings.uD() : Strings.uc());

                string label = issue.Label() ?? Strings.A();
                string categoryText = issue.Category() ?? Strings.A();
                string description = !string.IsNullOrEmpty(issue.Description()) ? issue.Description() : Strings.uE();
                string displayNum = !string.IsNullOrEmpty(issue.Comment()) ? issue.Comment() : (!string.IsNullOrEmpty(issue.Note()) ? issue.Note() : Strings.ue());
                string note = !string.IsNullOrEmpty(issue.Note()) ? issue.Note() : Strings.uF();

                if (_txtSelectedInfo != null)
                {
                    _txtSelectedInfo.Text = string.Format(Strings.uf(),
                        kindText, label, categoryText, displayNum, description, note);
                }

                FocusAndScrollToIssue(issue);
            }
            catch
            {
            }
        }

        private void FocusAndScrollToIssue(RecordInfo issue)
        {
            if (_doc == null || issue == null) return;

            try
            {
                Word.Range target = null;

                if (issue.Start() >= 0 && issue.End() > issue.Start() && issue.End() <= _doc.Content.End)
                {
                    target = _doc.Range(issue.Start(), issue.End());
                }
                else if (issue.Name() == Strings.CP())
                {
                    if (int.TryParse(issue.Code(), out int index) && index >= 1 && index <= _doc.Tables.Count)
                    {
                        target = _doc.Tables[index].Range;
                    }
                }
                else if (!string.IsNullOrEmpty(issue.Code()) && issue.Name() != Strings.U())
                {
                    Word.Range searchRange = _doc.Content;
                    searchRange.Find.ClearFormatting();
                    searchRange.Find.Text = issue.Code();
                    searchRange.Find.Forward = true;
                    searchRange.Find.Wrap = Word.WdFindWrap.wdFindStop;
                    var fr = searchRange.Find;
                    if (fr.Execute())
                    {
                        target = searchRange;
                    }
                    else if (issue.Code().Contains(Strings.B()))
                    {
                        searchRange = _doc.Content;
                        searchRange.Find.ClearFormatting();
                        searchRange.Find.Text = issue.Code().Replace(Strings.B(), Strings.nZ());
                        searchRange.Find.Forward = true;
                        searchRange.Find.Wrap = Word.WdFindWrap.wdFindStop;
                        fr = searchRange.Find;
                        if (fr.Execute())
                        {
                            target = searchRange;
                        }
                    }
                }

                if (target != null)
                {
                    target.Select();
                    try
                    {
                        if (_doc.ActiveWindow != null)
                            _doc.ActiveWindow.ScrollIntoView(target, true);
                        else if (_doc.Application.ActiveWindow != null)
                            _doc.Application.ActiveWindow.ScrollIntoView(target, true);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void SelectAllButton_Click(object sender, EventArgs e) => SetAllChecks(true);
        private void DeselectAllButton_Click(object sender, EventArgs e) => SetAllChecks(false);

        private void Dgv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (_dgv.IsCurrentCellDirty && _dgv.CurrentCell is DataGridViewCheckBoxCell)
            {
                _dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void Dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_syncingGridChecks) return;
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                var row = _dgv.Rows[e.RowIndex];
                var issue = row.Tag as RecordInfo;
                if (issue != null && row.Cells[0].Value != null)
                {
                    _selectedMap[issue] = Convert.ToBoolean(row.Cells[0].Value);
                }
                UpdateCheckedCount();
            }
        }

        private void Dgv_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                _dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
                var row = _dgv.Rows[e.RowIndex];
                var issue = row.Tag as RecordInfo;
                if (issue != null && row.Cells[0].Value != null)
                {
                    _selectedMap[issue] = Convert.ToBoolean(row.Cells[0].Value);
                }
                UpdateCheckedCount();
            }
        }

        private void Dgv_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                var issue = _dgv.Rows[e.RowIndex].Tag as RecordInfo;
                if (issue != null)
                {
                    RefreshSelectedIssueInfo(issue);
                }
            }
        }

        private void Dgv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && _dgv.CurrentRow != null && _dgv.CurrentRow.Index >= 0)
            {
                var row = _dgv.CurrentRow;
                bool curr = Convert.ToBoolean(row.Cells[0].Value);
                row.Cells[0].Value = !curr;
                _dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);

                var issue = row.Tag as RecordInfo;
                if (issue != null)
                {
                    _selectedMap[issue] = !curr;
                }

                UpdateCheckedCount();
                e.Handled = true;
            }
        }

        private void Dgv_SelectionChanged(object sender, EventArgs e)
        {
            if (_dgv.SelectedRows.Count > 0)
            {
                var issue = _dgv.SelectedRows[0].Tag as RecordInfo;
                if (issue != null)
                {
                    RefreshSelectedIssueInfo(issue);
                }
            }
        }
    }
}
