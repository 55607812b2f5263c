using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace DALNELOR.Tests
{
    /// <summary>A ribbon control as the host hands it to a callback.</summary>
    internal sealed class TestControl : IRibbonControl
    {
        public TestControl(string id) { Id = id; }
        public string Id { get; }
        public object Context => null;
        public string Tag => "";
    }

    internal sealed class TestRibbon : IRibbonUI
    {
        public readonly List<string> Invalidated = new List<string>();
        public void Invalidate() => Invalidated.Add("*");
        public void InvalidateControl(string ControlID) => Invalidated.Add(ControlID);
    }

    internal static class Docs
    {
        /// <summary>A new document holding the given paragraphs in 14 pt Times New Roman.</summary>
        public static Word.Document New(params string[] paragraphs)
        {
            var app = new Word.Application();
            var doc = app.Documents.Add();
            doc.Content.Text = string.Join("\r", paragraphs);
            doc.Content.Font.Name = "Times New Roman";
            doc.Content.Font.Size = 14;
            return doc;
        }
    }

    /// <summary>
    /// Answers the modal windows a call opens (message boxes, pickers, settings), as a user would,
    /// and keeps what they said. Each window gets the answer of the first rule whose type matches.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        private readonly Func<Form, DialogResult> _answer;
        public readonly List<string> Seen = new List<string>();

        public Dialogs(Func<Form, DialogResult> answer = null)
        {
            _answer = answer ?? (f => DialogResult.OK);
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;
                    Seen.Add(text ?? f.GetType().Name);
                    f.DialogResult = _answer(f);
                    f.Close();
                }
            };
            _timer.Start();
        }

        public void Dispose() { _timer.Stop(); _timer.Dispose(); }
    }
}
