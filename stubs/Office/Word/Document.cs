// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the application, its documents,
// window, view and selection. Word itself can't be had here; the stand-in host (stubs/WordHost)
// creates the Application and shows its active document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        Document ActiveDocument { get; }
        Selection Selection { get; }
    }

    public interface _Document
    {
        Paragraphs Paragraphs { get; }
        Tables Tables { get; }
        Range Content { get; }
        Shapes Shapes { get; }
        Range Range(object Start = null, object End = null);
    }

    public class Application : _Application
    {
        public Application()
        {
            Documents = new Documents(this);
            ActiveWindow = new Window(this);
            Options = new Options();
            UndoRecord = new UndoRecord(this);
        }

        public Documents Documents { get; }
        public Window ActiveWindow { get; }
        public Options Options { get; }
        public UndoRecord UndoRecord { get; }
        public string StatusBar { get; set; } = "";
        public bool ScreenUpdating { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Name => "Microsoft Word";
        public string Version => "16.0";

        /// <summary>The active document, or null when none is open.</summary>
        public Document ActiveDocument => Documents.Active;

        private Selection _selection;
        public Selection Selection
        {
            get
            {
                var doc = Documents.Active;
                if (doc == null) return null;
                if (_selection == null || _selection.Range.Document != doc) _selection = new Selection(doc.Range(0, 0));
                return _selection;
            }
        }

        /// <summary>
        /// ScreenRefresh and Quit do nothing in this stub, unlike Word, where ScreenRefresh redraws
        /// the screen and Quit closes the application.
        /// </summary>
        public void ScreenRefresh() { }
        public void Quit(object SaveChanges = null) { }
    }

    public class Options
    {
        public bool PrintComments { get; set; } = true;
        public bool PrintHiddenText { get; set; }
    }

    public class Documents : IEnumerable
    {
        private readonly Application _app;
        private readonly List<Document> _docs = new List<Document>();
        /// <summary>New documents are numbered once per process, as in Word's one instance.</summary>
        private static int _created;
        internal Documents(Application app) { _app = app; }
        internal Document Active { get; set; }

        public int Count => _docs.Count;
        public Document this[object index] => index is string name ? _docs.First(d => d.Name == name || d.FullName == name) : _docs[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => _docs.GetEnumerator();

        /// <summary>A new, unsaved document: blank, or holding a copy of the template file's content.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var doc = new Document(_app) { Name = "Document" + ++_created };
            if (Template is string path && path.Length > 0)
            {
                DocxFile.Load(doc, System.IO.Path.GetFullPath(path));
                doc.Saved = true;
            }
            Register(doc);
            return doc;
        }

        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            var doc = new Document(_app);
            DocxFile.Load(doc, path);
            doc.FilePath = path;
            doc.Name = System.IO.Path.GetFileName(path);
            doc.Saved = true;
            Register(doc);
            return doc;
        }

        private void Register(Document doc)
        {
            _docs.Add(doc);
            Active = doc;
        }

        internal void Remove(Document doc)
        {
            _docs.Remove(doc);
            if (Active == doc) Active = _docs.LastOrDefault();
        }
    }

    public partial class Document : _Document
    {
        internal readonly Story Main;
        internal SectionModel LastSection = new SectionModel();
        private readonly List<List<Ch>> _undoChars = new List<List<Ch>>();
        private readonly List<SectionModel> _undoSections = new List<SectionModel>();
        private readonly List<List<ShapeModel>> _undoShapes = new List<List<ShapeModel>>();

        internal Document(Application app)
        {
            Application = app;
            Main = new Story(this, true);
        }

        public Application Application { get; }
        public string Name { get; internal set; } = "Document1";
        /// <summary>The file it was opened from or saved to; "" until then.</summary>
        internal string FilePath = "";
        /// <summary>As in Word, an unsaved document's full name is its name (Document1, Document2…).</summary>
        public string FullName => FilePath.Length > 0 ? FilePath : Name;
        public string Path => FilePath.Length > 0 ? System.IO.Path.GetDirectoryName(FilePath) : "";
        public bool Saved { get; set; } = true;
        public bool ShowRevisions { get; set; } = true;
        public bool PrintRevisions { get; set; } = true;
        public Window ActiveWindow => Application.ActiveWindow;

        /// <summary>Raised after every change, so the host can show the document again.</summary>
        public event EventHandler Changed;
        internal void MarkChanged() { Saved = false; Changed?.Invoke(this, EventArgs.Empty); }

        public Range Content => new Range(Main, 0, Main.Length);
        public Range Range(object Start = null, object End = null)
        {
            int s = Start == null || Start == Type.Missing ? 0 : Convert.ToInt32(Start);
            int e = End == null || End == Type.Missing ? Main.Length : Convert.ToInt32(End);
            return new Range(Main, s, e);
        }
        public Range Range(ref object Start, ref object End) => Range(Start, End);

        public Paragraphs Paragraphs => new Paragraphs(Main, 0, Main.Length);
        public Characters Characters => Content.Characters;
        public Words Words => Content.Words;
        /// <summary>
        /// The footnotes-and-endnotes argument is ignored in this stub, unlike Word, which adds or
        /// leaves out their text as it says.
        /// </summary>
        public int ComputeStatistics(WdStatistic Statistic, object IncludeFootnotesAndEndnotes = null) => Content.ComputeStatistics(Statistic);

        public void Activate() { Application.Documents.Active = this; }
        /// <summary>
        /// Repaginate does nothing in this stub, unlike Word, which recomputes where the pages
        /// break.
        /// </summary>
        public void Repaginate() { }

        public void Save()
        {
            // A document with no file name throws in this stub, unlike Word, which asks for a name
            // with its Save As dialog.
            if (FilePath.Length == 0) throw new System.Runtime.InteropServices.COMException("The document has no file name.");
            DocxFile.Save(this, FilePath);
            Saved = true;
        }

        /// <summary>
        /// FileFormat is ignored in this stub, unlike Word, which writes the file in the format
        /// asked for.
        /// </summary>
        public void SaveAs2(object FileName = null, object FileFormat = null)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName));
            DocxFile.Save(this, path);
            FilePath = path;
            Name = System.IO.Path.GetFileName(path);
            Saved = true;
        }

        public void SaveAs(object FileName = null, object FileFormat = null) => SaveAs2(FileName, FileFormat);

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            // Only a bool true saves in this stub, and only when the document has a file. Word
            // also takes WdSaveOptions values and can prompt the user, including for an unsaved
            // document.
            if (SaveChanges is bool save && save && FilePath.Length > 0) Save();
            Application.Documents.Remove(this);
        }

        /// <summary>Takes a snapshot of the whole document; Undo goes back to the last one.</summary>
        internal void PushUndo()
        {
            var map = new Dictionary<object, object>();
            _undoChars.Add(Main.Clone(this, map).Chars);
            _undoSections.Add((SectionModel)Story.CloneModel(LastSection, map));
            _undoShapes.Add(Main.Shapes.Select(sh => (ShapeModel)Story.CloneModel(sh, map)).ToList());
        }

        public bool Undo(object Times = null)
        {
            // Undo in this stub only restores snapshots that StartCustomRecord took. Word undoes
            // each recorded editing action.
            int times = Times == null ? 1 : Math.Max(1, Convert.ToInt32(Times));
            bool done = false;
            for (int i = 0; i < times && _undoChars.Count > 0; i++)
            {
                int last = _undoChars.Count - 1;
                Main.Chars.Clear();
                Main.Chars.AddRange(_undoChars[last]);
                LastSection = _undoSections[last];
                Main.Shapes.Clear();
                Main.Shapes.AddRange(_undoShapes[last]);
                _undoShapes.RemoveAt(last);
                _undoChars.RemoveAt(last);
                _undoSections.RemoveAt(last);
                done = true;
            }
            if (done) MarkChanged();
            return done;
        }

        public bool Undo(ref object Times) => Undo(Times);

        /// <summary>Page of a position: 1 + the page breaks, new-page section breaks and page-break-before paragraphs before it.</summary>
        internal int PageOf(Story story, int pos)
        {
            if (!story.IsMain) return 1;
            int page = 1;
            for (int i = 0; i < pos && i < story.Length; i++)
            {
                Ch ch = story.Chars[i];
                if (ch.C == '\f' && !(ch.Tag is SectionModel && SectionAt(i + 1).Get("Start", 2) == (int)WdBreakType.wdSectionBreakContinuous)) page++;
                else if (ch.C == '\r' && i + 1 < story.Length && i + 1 <= pos)
                {
                    var next = story.Chars[story.ParagraphEndMark(i + 1)].P;
                    if (next != null && next.PageBreakBefore != 0 && i + 1 < pos) page++;
                }
            }
            return page;
        }

        internal void InsertBreak(Range at, WdBreakType type)
        {
            var f = at.Story.Chars[Math.Min(at.Start, at.Story.Length - 1)].F.Clone();
            var list = new List<Ch>();
            int s = at.Start;
            at.Story.Replace(at.Start, at.End, "");
            if (type == WdBreakType.wdLineBreak) list.Add(new Ch { C = '\v', F = f });
            else if (type == WdBreakType.wdPageBreak) list.Add(new Ch { C = '\f', F = f });
            else
            {
                // A section break ends the section that holds it: the text before it goes to a copy
                // of that section (page setup and headers), and the section after it starts the
                // way the break says.
                var following = SectionAt(s);
                var copy = (SectionModel)Story.CloneModel(following, new Dictionary<object, object>());
                following.Set("Start", (int)type);
                list.Add(new Ch { C = '\f', F = f, Tag = copy });
            }
            at.Story.InsertChars(s, list);
            at.SetRange(s + list.Count, s + list.Count);
        }

        /// <summary>The section model holding a main-story position.</summary>
        internal SectionModel SectionAt(int pos)
        {
            for (int i = Math.Max(0, pos); i < Main.Length; i++)
                if (Main.Chars[i].Tag is SectionModel s) return s;
            return LastSection;
        }
    }

    public class Window
    {
        private readonly Application _app;
        internal Window(Application app) { _app = app; View = new View(); }
        /// <summary>The host sets this to its own window's handle.</summary>
        public int Hwnd { get; set; }
        public View View { get; }
        public Document Document => _app.Documents.Active;
        public Selection Selection => _app.Selection;
        /// <summary>
        /// ScrollIntoView and Activate do nothing in this stub, unlike Word's window, which scrolls
        /// to the range and takes the focus.
        /// </summary>
        public void ScrollIntoView(object obj, object Start = null) { }
        public void Activate() { }
    }

    public class View
    {
        public bool ShowAll { get; set; }
        public bool ShowCropMarks { get; set; } = true;
        public bool ShowTextBoundaries { get; set; }
        public bool ShowComments { get; set; } = true;
        public bool ShowRevisionsAndComments { get; set; } = true;
    }

    /// <summary>The selection: a range of the active document that Range.Select moves.</summary>
    public class Selection
    {
        internal Selection(Range range) { Range = range; }
        public Range Range { get; private set; }
        internal void Move(Range range) { Range = range.Duplicate; }

        public int Start { get => Range.Start; set => Range.Start = value; }
        public int End { get => Range.End; set => Range.End = value; }
        public string Text { get => Range.Text; set => Range.Text = value; }
        public Font Font { get => Range.Font; set => Range.Font = value; }
        public ParagraphFormat ParagraphFormat { get => Range.ParagraphFormat; set => Range.ParagraphFormat = value; }
        public Paragraphs Paragraphs => Range.Paragraphs;
        public Tables Tables => Range.Tables;
        public Document Document => Range.Document;
        /// <summary>
        /// Only insertion point or normal selection in this stub. Word also reports other kinds,
        /// such as column, row or shape selections.
        /// </summary>
        public WdSelectionType Type => Range.Start == Range.End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;
        public PageSetup PageSetup => Range.PageSetup;
        public void InsertAfter(string Text) => Range.InsertAfter(Text);
        public void TypeText(string Text) { Range.Text = Text; Range.Collapse(WdCollapseDirection.wdCollapseEnd); }
        public void Collapse(object Direction = null) => Range.Collapse(Direction);
        public void Collapse(ref object Direction) => Range.Collapse(Direction);
    }

    /// <summary>A custom undo record: its start snapshots the document, so Document.Undo goes back to it.</summary>
    public class UndoRecord
    {
        private readonly Application _app;
        internal UndoRecord(Application app) { _app = app; }
        public bool IsRecordingCustomRecord { get; private set; }
        public string CustomRecordName { get; private set; } = "";

        public void StartCustomRecord(string Name = "")
        {
            if (IsRecordingCustomRecord) return;
            _app.Documents.Active?.PushUndo();
            IsRecordingCustomRecord = true;
            CustomRecordName = Name ?? "";
        }

        public void EndCustomRecord()
        {
            IsRecordingCustomRecord = false;
            CustomRecordName = "";
        }
    }
}
