using System;
using System.Collections.Generic;
using DocumentFormatting;
using Xunit;
using Xunit.Abstractions;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    public class Explore
    {
        private readonly ITestOutputHelper _out;
        public Explore(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Header()
        {
            var doc = Docs.New("Nội dung văn bản.");
            using (var d = new Dialogs())
            {
                var ok = CaptionInserter.InsertTitleBlock(doc.Application, 2, null);
                _out.WriteLine("ok " + ok + " dialogs: " + string.Join(" / ", d.Seen));
            }
            foreach (Word.Table t in doc.Tables) { _out.WriteLine("table rows " + t.Rows.Count + " cols " + t.Columns.Count); for (int c = 1; c <= t.Columns.Count; c++) _out.WriteLine(" col " + t.Columns[c].Width); }
            foreach (Word.Paragraph p in doc.Paragraphs) _out.WriteLine($"[{p.Range.Text.Replace("\r","\\r").Replace("\a","\\a")}] b={p.Range.Font.Bold} sz={p.Range.Font.Size} al={p.Alignment}");
            using (var d = new Dialogs())
            {
                var ok = CaptionInserter.InsertNoticeBlock(doc.Application, null);
                _out.WriteLine("notice ok " + ok + " dialogs: " + string.Join(" / ", d.Seen));
            }
            foreach (Word.Paragraph p in doc.Paragraphs) _out.WriteLine($"[{p.Range.Text.Replace("\r","\\r").Replace("\a","\\a")}] b={p.Range.Font.Bold} sz={p.Range.Font.Size} al={p.Alignment}");
            Assert.True(false);
        }

        [Fact]
        public void Run()
        {
            var app = new Word.Application();
            var doc = app.Documents.Open("/tmp/sample/vb.docx");
            var issues = DocumentChecker.CollectItems(doc, false, 5, null);
            foreach (var i in issues) _out.WriteLine($"{i.Name()} | {i.Code()} | {i.Label()} | {i.Category()} | {i.Description()} | {i.Comment()} | {i.Note()} | {i.Priority()} | {i.Limit()}");
            _out.WriteLine("highlighted " + DocumentChecker.HighlightMatches(doc, issues));
            try { var l = new List<RecordInfo>(); ComponentManager.CheckDocument(doc, l); _out.WriteLine("terms " + l.Count); }
            catch (Exception e) { _out.WriteLine("CM: " + e.GetType().Name + " " + e.InnerException?.Message); }
            foreach (Word.Paragraph p in doc.Paragraphs) _out.WriteLine($"[{p.Range.Text.Replace("\r","\\r").Replace("\a","\\a")}] hl={p.Range.HighlightColorIndex} sz={p.Range.Font.Size} al={p.Alignment} fi={p.FirstLineIndent}");
            var ps = doc.Sections[1].PageSetup;
            Console.Error.WriteLine("x"); _out.WriteLine($"margins {ps.TopMargin} {ps.BottomMargin} {ps.LeftMargin} {ps.RightMargin} {ps.PageWidth}x{ps.PageHeight}");
            Assert.True(false);
        }
    }
}
