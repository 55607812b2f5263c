/*
 * A Word dialog that turns a typed number into words through DocumentFormatter, shows the words,
 * and can insert them at the Word selection or copy them. Each edit of the input box and each
 * change of the integer/decimal choice reruns UpdateResult. UpdateResult rewrites the result box
 * and sets resultIsValid, which InsertResult checks before writing to the document. The
 * constructor must build the controls before it selects the mode or fills the input, because both
 * of those raise events that read the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using DocumentStrings;
using Word = Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public class NumberToWordsDialog : Form
    {
        // Biến thành phần
        private TextBox inputTextBox;
        private TextBox resultTextBox;
        private RadioButton integerRadio;
        private RadioButton decimalRadio;
        private Button insertButton;
        private Button copyButton;
        private Button closeButton;
        /// <summary>
        /// Can be null; InsertResult then skips the Word calls and only closes the dialog.
        /// </summary>
        private Word.Application wordApp;
        /// <summary>
        /// True only while the result box holds words from a successful conversion. Error text
        /// shown in the same box leaves it false, so error text is never inserted into the
        /// document.
        /// </summary>
        private bool resultIsValid;

        /// <summary>
        /// The isDecimal argument picks the starting mode, and initialText is trimmed into the
        /// input box before the first conversion.
        /// </summary>
        public NumberToWordsDialog(Word.Application application, string initialText = "", bool isDecimal = false)
        {
            wordApp = application;
            InitializeLayout();

            // Selecting the decimal radio unchecks the integer radio. Both raise CheckedChanged,
            // so UpdateResult already runs here with whatever input is present.
            if (isDecimal)
            {
                decimalRadio.Checked = true;
            }
            else
            {
                integerRadio.Checked = true;
            }

            // Filling the input box raises TextChanged, but nothing fires when there is no initial
            // text and the integer mode stays selected. The explicit UpdateResult call after this
            // block makes the result box reflect the start state either way.
            if (!string.IsNullOrEmpty(initialText))
            {
                inputTextBox.Text = initialText.Trim();
            }

            // Tự động tính toán nếu có sẵn text
            UpdateResult();
        }

        /// <summary>
        /// Creates every control and wires the handlers. Controls are added in order, with the
        /// docked header first, and the positions are fixed for the 580 by 400 client area.
        /// </summary>
        private void InitializeLayout()
        {
            // Cấu hình Form cửa sổ
            Text = LocalizedStrings.Bai();
            ClientSize = new Size(580, 400);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Regular);
            BackColor = Color.White;

            // Header band (banner)
            var headerPanel = new Panel { Dock = DockStyle.Top, Height = 62, BackColor = Color.FromArgb(24, 76, 120), Padding = new Padding(15, 8, 15, 8) };
            var titleLbl = new Label { Text = LocalizedStrings.BaJ(), ForeColor = Color.White, Font = new Font(LocalizedStrings.SF(), 11.5f, FontStyle.Bold), AutoSize = true, Location = new Point(15, 8) };
            var subTitleLbl = new Label { Text = LocalizedStrings.Baj(), ForeColor = Color.FromArgb(200, 225, 245), Font = new Font(LocalizedStrings.SF(), 8.5f), AutoSize = true, Location = new Point(15, 34) };
            headerPanel.Controls.Add(titleLbl);
            headerPanel.Controls.Add(subTitleLbl);
            Controls.Add(headerPanel);

            // Lời nhắc nhập số
            var promptLbl = new Label { Text = LocalizedStrings.BaK(), Location = new Point(25, 75), AutoSize = true, Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Bold) };
            Controls.Add(promptLbl);

            // Ô nhập số thô
            inputTextBox = new TextBox { Location = new Point(25, 100), Size = new Size(530, 28), Font = new Font(LocalizedStrings.SF(), 11f, FontStyle.Bold), ForeColor = Color.FromArgb(16, 80, 160) };
            // Fires on every keystroke, so conversion is live and has no separate convert button.
            inputTextBox.TextChanged += OnInputTextChanged;
            Controls.Add(inputTextBox);

            // Panel loại số
            var typePanel = new Panel { Location = new Point(25, 138), Size = new Size(530, 32) };
            
            // Checked is set here, before the handler is attached on the later line. UpdateResult
            // therefore does not run while resultTextBox is still unassigned.
            integerRadio = new RadioButton 
            { 
                Text = LocalizedStrings.Bak(), 
                Location = new Point(5, 4), 
                AutoSize = true, 
                Checked = true,
                Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(20, 110, 40)
            };
            integerRadio.CheckedChanged += OnIntegerCheckedChanged;
            
            decimalRadio = new RadioButton 
            { 
                Text = LocalizedStrings.BaL(), 
                Location = new Point(285, 4), 
                AutoSize = true,
                Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(180, 70, 20)
            };
            decimalRadio.CheckedChanged += OnDecimalCheckedChanged;
            
            // Sharing one panel makes the two radios a mutually exclusive group.
            typePanel.Controls.Add(integerRadio);
            typePanel.Controls.Add(decimalRadio);
            Controls.Add(typePanel);

            // Tiêu đề kết quả
            var resultLbl = new Label { Text = LocalizedStrings.Bal(), Location = new Point(25, 180), AutoSize = true, Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Bold) };
            Controls.Add(resultLbl);

            // Ô hiển thị kết quả
            resultTextBox = new TextBox
            {
                Location = new Point(25, 205),
                Size = new Size(530, 105),
                Multiline = true,
                ReadOnly = true,
                BackColor = Color.FromArgb(245, 248, 252),
                ForeColor = Color.FromArgb(30, 30, 30),
                Font = new Font(LocalizedStrings.SF(), 10.5f, FontStyle.Regular),
                ScrollBars = ScrollBars.Vertical
            };
            Controls.Add(resultTextBox);

            // Bộ nút lệnh dưới đáy
            insertButton = new Button 
            { 
                Text = LocalizedStrings.BaM(), 
                Location = new Point(175, 335), 
                Size = new Size(175, 40),
                BackColor = Color.FromArgb(24, 76, 120),
                ForeColor = Color.White,
                Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            insertButton.Click += OnInsertClick;
            Controls.Add(insertButton);

            copyButton = new Button 
            { 
                Text = LocalizedStrings.Bam(), 
                Location = new Point(360, 335), 
                Size = new Size(110, 40),
                BackColor = Color.FromArgb(240, 245, 250),
                Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Regular),
                Cursor = Cursors.Hand
            };
            copyButton.Click += OnCopyClick;
            Controls.Add(copyButton);

            // Its Cancel DialogResult closes the form when clicked. Being the CancelButton, it
            // also closes the form on Esc.
            closeButton = new Button 
            { 
                Text = LocalizedStrings.Sk(), 
                Location = new Point(480, 335), 
                Size = new Size(75, 40),
                Font = new Font(LocalizedStrings.SF(), 9.5f, FontStyle.Regular),
                DialogResult = DialogResult.Cancel,
                Cursor = Cursors.Hand
            };
            Controls.Add(closeButton);
            CancelButton = closeButton;
        }

        /// <summary>
        /// Reads the trimmed input, converts it according to the selected mode, and writes the
        /// words or an error text into the result box.
        /// </summary>
        private void UpdateResult()
        {
            // Cleared first, so every early return and every failure path leaves insertion
            // blocked.
            resultIsValid = false;
            string text = inputTextBox.Text != null ? inputTextBox.Text.Trim() : LocalizedStrings.A();
            if (string.IsNullOrEmpty(text))
            {
                resultTextBox.Text = LocalizedStrings.A();
                return;
            }

            try
            {
                // The same removal is applied to the input before either parser sees it.
                string rawText = text.Replace(LocalizedStrings.B(), LocalizedStrings.A());

                if (integerRadio.Checked)
                {
                    // Chuyển đổi chuỗi số nguyên
                    string cleaned = rawText.Replace(LocalizedStrings.gi(), LocalizedStrings.A()).Replace(LocalizedStrings.eO(), LocalizedStrings.A());
                    // Any value outside the range of long makes TryParse fail; for example,
                    // 9223372036854775808 shows the BaN message instead of words.
                    if (long.TryParse(cleaned, out long l_val))
                    {
                        resultTextBox.Text = DocumentFormatter.ConvertIntegerToWords(l_val);
                        resultIsValid = true;
                    }
                    else
                    {
                        resultTextBox.Text = LocalizedStrings.BaN();
                    }
                }
                else
                {
                    // Chuyển đổi chuỗi số thực
                    string cleaned = rawText.Replace(LocalizedStrings.eO(), LocalizedStrings.gi());
                    // InvariantCulture treats '.' as the decimal point and ',' as a group
                    // separator. NumberStyles.Any also accepts signs, exponents, currency symbols
                    // and parentheses.
                    if (double.TryParse(cleaned, NumberStyles.Any, CultureInfo.InvariantCulture, out double d_val))
                    {
                        resultTextBox.Text = DocumentFormatter.ConvertDecimalToWords(d_val);
                        resultIsValid = true;
                    }
                    else
                    {
                        resultTextBox.Text = LocalizedStrings.Ban();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by the DocumentFormatter conversions. resultIsValid
                // stays false, and the exception message is shown after the BaO prefix.
                resultTextBox.Text = LocalizedStrings.BaO() + ex.Message;
            }
        }

        /// <summary>
        /// Wraps the current result in the BaP format string and puts it after the Word selection.
        /// On success the dialog closes; on an exception it stays open and shows the error.
        /// </summary>
        private void InsertResult()
        {
            string result = resultTextBox.Text;
            // Error or prompt text is never inserted, because resultIsValid is false whenever the
            // box does not hold a converted number.
            if (string.IsNullOrEmpty(result) || !resultIsValid)
            {
                MessageBox.Show(LocalizedStrings.Bao(), LocalizedStrings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            try
            {
                if (wordApp != null && ((Word._Application)wordApp).ActiveDocument != null)
                {
                    var selection = ((Word._Application)wordApp).Selection;
                    if (selection != null)
                    {
                        // The result fills the {0} slot of the BaP template.
                        string insertText = string.Format(LocalizedStrings.BaP(), result);
                        // InsertAfter extends the selection to cover the new text. The collapse
                        // that follows moves the cursor to just after it, so the next typing does
                        // not overwrite it.
                        selection.InsertAfter(insertText);
                        
                        // Thu vùng chọn về cuối đoạn vừa chèn
                        object collapseEnd = Word.WdCollapseDirection.wdCollapseEnd;
                        selection.Collapse(ref collapseEnd);
                    }
                }
                // Also runs when there is no Word application or active document, closing the
                // dialog without inserting anything.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(LocalizedStrings.Bap() + ex.Message, LocalizedStrings.tk(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnInputTextChanged(object sender, EventArgs e) => UpdateResult();
        private void OnIntegerCheckedChanged(object sender, EventArgs e) => UpdateResult();
        private void OnDecimalCheckedChanged(object sender, EventArgs e) => UpdateResult();
        private void OnInsertClick(object sender, EventArgs e) => InsertResult();
        /// <summary>
        /// Copies whatever the result box shows and then confirms with a message box.
        /// </summary>
        private void OnCopyClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(resultTextBox.Text))
            {
                Clipboard.SetText(resultTextBox.Text);
                MessageBox.Show(LocalizedStrings.BaQ(), LocalizedStrings.mu(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
