/*
 * Sets up the picker dialog: a null list becomes empty, each record starts checked unless its
 * category is Optional, and only then are the controls and grid built, since building reads these
 * fields.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace DocumentFormatting
{
    public partial class PickerForm : Form
    {
        public PickerForm(List<RecordInfo> issues = null, Word.Document document = null, int stampId = 0)
        {
            _doc = document;
            _selectedStampId = stampId;
            _issues = issues ?? new List<RecordInfo>();
            _selectedMap = new Dictionary<RecordInfo, bool>();
            foreach (var issue in _issues)
            {
                var category = GetCategory(issue);
                // Optional records start unchecked, so the fix button starts enabled only when
                // some non-Optional record exists.
                _selectedMap[issue] = (category != MatchCategory.Optional);
            }
            InitializeComponent();
        }
    }
}
