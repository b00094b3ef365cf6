using System;
using System.Runtime.InteropServices;

namespace user32
{
    /// <summary>
    /// The user32 calls that Form1 makes to find the tray windows and to close its own window.
    /// </summary>
    class User32_dll
    {
        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
