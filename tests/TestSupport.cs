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
    /// Answers the modal windows a call opens (message boxes, the picker, settings) as a user
    /// would, and keeps what they said: a message box's text, or another window's type name.
    /// The answer acts on the window (sets DialogResult, clicks a button); a window it leaves
    /// open without a result is cancelled, so no modal window outlives the call.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 50 };
        public readonly List<string> Seen = new List<string>();

        public Dialogs(Action<Form> answer = null)
        {
            answer = answer ?? (f => f.DialogResult = DialogResult.OK);
            var answered = new HashSet<Form>();
            _timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && answered.Add(f)).ToList())
                {
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;
                    Seen.Add(text ?? f.GetType().Name);
                    // Answered from the message loop, not from the tick, so a window that the
                    // answer opens in turn is answered too.
                    f.BeginInvoke(new Action(() =>
                    {
                        answer(f);
                        if (f.Visible && f.DialogResult == DialogResult.None) f.DialogResult = DialogResult.Cancel;
                    }));
                }
            };
            _timer.Start();
        }

        /// <summary>Clicks the button of a window whose text is the given label.</summary>
        public static void Click(Control root, string label)
        {
            foreach (Control c in root.Controls)
            {
                if (c is Button b && b.Text == label) { b.PerformClick(); return; }
                Click(c, label);
            }
        }

        public void Dispose() { _timer.Stop(); _timer.Dispose(); }
    }
}
