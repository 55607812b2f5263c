using System;
using System.Windows.Forms;

namespace DocumentFormatting
{
    /// <summary>
    /// Owner window for a dialog, made from a window handle (Word's window).
    /// </summary>
    public class WindowHandleWrapper : IWin32Window
    {
        private readonly IntPtr _handle;

        public WindowHandleWrapper(IntPtr handle) { _handle = handle; }

        public IntPtr Handle { get { return _handle; } }
    }
}
