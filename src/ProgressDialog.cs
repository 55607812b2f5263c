/*
 * A fixed progress window, kept on top, that long-running code updates step by step through
 * UpdateStatus, SetProgress and SetCancelButtonVisible. Each update pumps the message queue with
 * Application.DoEvents, so the window repaints and the Cancel button can be clicked during work on
 * the same thread. Cancel does not stop anything by itself: it only sets a flag, which the caller
 * reads through CancelRequested. After CloseDialog disposes the form, the IsDisposed guards turn
 * later updates into no-ops, and UI exceptions inside them are swallowed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DocumentStrings;

namespace DocumentFormatting
{
    public class ProgressDialog : Form
    {
        private ProgressBar progressBar;
        private Label titleLabel, messageLabel, statusLabel, percentLabel, detailLabel;
        private Button cancelButton;
        private Panel headerPanel;

        /// <summary>
        /// Set only by OnCancelClick with true; once set it stays true for the life of the dialog.
        /// </summary>
        private bool cancelRequested;

        public bool CancelRequested() => cancelRequested;

        private void SetCancelRequested(bool value) => cancelRequested = value;

        public ProgressDialog()
        {
            InitializeLayout();
        }

        private void InitializeLayout()
        {
            Text = LocalizedStrings.Baq();
            ClientSize = new Size(660, 255);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // With no control box the window has no title-bar close button. Closing is left to
            // CloseDialog.
            ControlBox = false;
            TopMost = true;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(248, 250, 252);
            Font = new Font(LocalizedStrings.SF(), 9f, FontStyle.Regular);
            AutoScaleMode = AutoScaleMode.Dpi;

            headerPanel = new Panel();
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Height = 72;
            headerPanel.BackColor = Color.FromArgb(241, 245, 249);
            headerPanel.Padding = new Padding(18, 12, 18, 8);

            titleLabel = new Label();
            titleLabel.Text = LocalizedStrings.BaR();
            titleLabel.Font = new Font(LocalizedStrings.SF(), 10.5f, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(15, 23, 42);
            titleLabel.Location = new Point(18, 12);
            titleLabel.Size = new Size(624, 25);
            headerPanel.Controls.Add(titleLabel);

            messageLabel = new Label();
            messageLabel.Text = LocalizedStrings.Bar();
            messageLabel.Font = new Font(LocalizedStrings.SF(), 8.75f, FontStyle.Regular);
            messageLabel.ForeColor = Color.FromArgb(71, 85, 105);
            messageLabel.Location = new Point(18, 40);
            messageLabel.Size = new Size(624, 22);
            headerPanel.Controls.Add(messageLabel);

            Controls.Add(headerPanel);

            statusLabel = new Label();
            statusLabel.Text = LocalizedStrings.BaS();
            statusLabel.Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Regular);
            statusLabel.ForeColor = Color.FromArgb(30, 41, 59);
            statusLabel.Location = new Point(20, 88);
            statusLabel.Size = new Size(530, 24);
            statusLabel.AutoEllipsis = true;
            Controls.Add(statusLabel);

            percentLabel = new Label();
            percentLabel.Text = LocalizedStrings.Bas();
            percentLabel.Font = new Font(LocalizedStrings.SF(), 10.5f, FontStyle.Bold);
            percentLabel.ForeColor = Color.FromArgb(37, 99, 235);
            percentLabel.TextAlign = ContentAlignment.MiddleRight;
            percentLabel.Location = new Point(560, 88);
            percentLabel.Size = new Size(80, 24);
            Controls.Add(percentLabel);

            progressBar = new ProgressBar();
            progressBar.Location = new Point(20, 118);
            progressBar.Size = new Size(620, 26);
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Value = 0;
            progressBar.Style = ProgressBarStyle.Continuous;
            Controls.Add(progressBar);

            detailLabel = new Label();
            detailLabel.Text = LocalizedStrings.BaT();
            detailLabel.Font = new Font(LocalizedStrings.SF(), 8.5f, FontStyle.Italic);
            detailLabel.ForeColor = Color.FromArgb(100, 116, 139);
            detailLabel.Location = new Point(20, 153);
            detailLabel.Size = new Size(620, 22);
            detailLabel.AutoEllipsis = true;
            Controls.Add(detailLabel);

            cancelButton = new Button();
            cancelButton.Text = LocalizedStrings.Bat();
            cancelButton.Size = new Size(100, 32);
            cancelButton.Location = new Point(540, 195);
            cancelButton.BackColor = Color.FromArgb(226, 232, 240);
            cancelButton.ForeColor = Color.FromArgb(51, 65, 85);
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            cancelButton.Cursor = Cursors.Hand;
            cancelButton.Click += OnCancelClick;
            Controls.Add(cancelButton);
        }

        /// <summary>
        /// Only non-empty arguments replace label text, so passing null or empty keeps the current
        /// text. This method cannot blank a label.
        /// </summary>
        public void UpdateStatus(string title, string message = null, string detail = null)
        {
            if (IsDisposed) return;
            try
            {
                if (!string.IsNullOrEmpty(title)) titleLabel.Text = title;
                if (!string.IsNullOrEmpty(message)) messageLabel.Text = message;
                if (!string.IsNullOrEmpty(detail)) detailLabel.Text = detail;

                // Lets the new text paint and queued clicks be handled before control returns to
                // the caller's work loop.
                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// The detail argument goes to statusLabel, not to the detail label that UpdateStatus sets.
        /// </summary>
        public void SetProgress(int percent, string detail)
        {
            if (IsDisposed) return;
            try
            {
                // Clamps to the bar's 0 to 100 range, since setting Value outside Minimum to
                // Maximum throws. For example, 130 becomes 100 and -5 becomes 0, and the label
                // shows the clamped value followed by the sm suffix.
                int pVal = Math.Max(0, Math.Min(100, percent));
                progressBar.Value = pVal;
                percentLabel.Text = pVal + LocalizedStrings.sm();

                if (!string.IsNullOrEmpty(detail))
                    statusLabel.Text = detail;

                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// Lets the caller hide Cancel for steps that cannot be interrupted.
        /// </summary>
        public void SetCancelButtonVisible(bool visible)
        {
            if (IsDisposed) return;
            try
            {
                if (cancelButton != null) cancelButton.Visible = visible;
                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// Hides the window before the base closing logic runs, so it disappears at once.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            try
            {
                Visible = false;
                Hide();
            }
            catch { }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Hides, closes and then disposes the form; after this the update methods return early
        /// because IsDisposed is true.
        /// </summary>
        public void CloseDialog()
        {
            try
            {
                Visible = false;
                Hide();
                Close();
                Dispose();
            }
            catch { }
            // Kept outside the try so pending messages are pumped even when closing or disposing
            // throws.
            Application.DoEvents();
        }

        /// <summary>
        /// Records the request and shows the BaU status text. Disabling the button keeps further
        /// clicks from repeating this while the caller finishes its current step.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            SetCancelRequested(true);
            statusLabel.Text = LocalizedStrings.BaU();
            cancelButton.Enabled = false;
            Application.DoEvents();
        }
    }
}
