/*
 * Two nested relays adapt progress reports to caller callbacks: StatusRelay passes on only the
 * message, and ProgressRelay turns download progress events into an overall percentage plus
 * formatted text.
 */
using System;
using System.Net;

namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        private sealed class StatusRelay
        {
            public Action<string> Callback;
            public void Forward(int percent, string message)
            {
                // The percent argument is dropped, and nothing happens while Callback is unset.
                if (this.Callback != null)
                {
                    this.Callback(message);
                }
            }
        }
        private sealed class ProgressRelay
        {
            public Action<int, string> ProgressCallback;
            public void OnProgressChanged(object sender, DownloadProgressChangedEventArgs e)
            {
                try
                {
                    // Maps download progress into 10–20, truncating: 57% gives 10 + 5 = 15.
                    int overall = 10 + (int)(e.ProgressPercentage * 0.1);
                    // Byte counts are divided by 1048576 to report megabytes.
                    string text = string.Format(DocumentStrings.LocalizedStrings.BCB(), e.ProgressPercentage, e.BytesReceived / 1048576.0, e.TotalBytesToReceive / 1048576.0);
                    // Any exception here, including an unset ProgressCallback, is swallowed below.
                    this.ProgressCallback(overall, text);
                }
                catch
                {
                }
            }
        }
    }
}
