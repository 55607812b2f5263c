using System;
using System.Net;

namespace DocumentFormatting
{
    public partial class ComponentManager
    {
        private sealed class StatusRelay
        {
            public Action<string> Callback;
            public void Forward(int o, string p)
            {
                // The int argument is ignored; with no callback set, the message is dropped.
                if (this.Callback != null)
                {
                    this.Callback(p);
                }
            }
        }
        private sealed class ProgressRelay
        {
            public Action<int, string> ProgressCallback;
            public void OnProgressChanged(object o, DownloadProgressChangedEventArgs p)
            {
                try
                {
                    // Maps download percent 0–100 onto overall progress 10–20; 50% gives 15.
                    int q = 10 + (int)((double)p.ProgressPercentage * 0.1);
                    // 1048576 bytes per megabyte, so 3145728 bytes shows as 3.
                    string r = string.Format(DocumentStrings.LocalizedStrings.BCB(), (object)p.ProgressPercentage, (object)((double)p.BytesReceived / 1048576.0), (object)((double)p.TotalBytesToReceive / 1048576.0));
                    this.ProgressCallback(q, r);
                }
                catch
                {
                }
            }
        }
    }
}
