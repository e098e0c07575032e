using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace PathUrlSharePoint_Launcher
{
    /// <summary>
    /// Joins a window to the clipboard viewer chain and raises DrawClipboard whenever the clipboard
    /// changes. Each viewer passes the messages on to the next one, so the chain can repeat a
    /// notification.
    /// </summary>
    public class ClipboardWatcher : IDisposable
    {
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;

        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);
        [DllImport("user32.dll")]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        public event EventHandler DrawClipboard;

        private IntPtr handle;
        private IntPtr nextViewer;
        private HwndSource source;

        public ClipboardWatcher(IntPtr handle)
        {
            this.handle = handle;
            source = HwndSource.FromHwnd(handle);
            source.AddHook(WndProc);
            nextViewer = SetClipboardViewer(handle);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DRAWCLIPBOARD:
                    DrawClipboard?.Invoke(this, EventArgs.Empty);
                    App.SendMessage(nextViewer, msg, wParam, lParam);
                    break;
                case WM_CHANGECBCHAIN:
                    // The viewer after this one leaves: link to the one after it.
                    if (wParam == nextViewer)
                    {
                        nextViewer = lParam;
                    }
                    else
                    {
                        App.SendMessage(nextViewer, msg, wParam, lParam);
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            ChangeClipboardChain(handle, nextViewer);
            source.RemoveHook(WndProc);
        }
    }
}
