/*
 * Refreshes the desktop icon view. It finds the desktop list view through the window class chain
 * Progman → SHELLDLL_DefView → SysListView32 and posts an F5 key-down and key-up to it.
 */
using System;
using System.Runtime.InteropServices;

namespace VALMEVIO
{
    /// <summary>
    /// Win32 API(user32)を使う操作
    /// </summary>
    public static class class_Standard_Win32API
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        /// <summary>
        /// These are the standard Win32 message ids for key down and key up and the virtual-key
        /// code for F5.
        /// </summary>
        private const int VK_F5 = 0x74;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// デスクトップのアイコン一覧(Progman → SHELLDLL_DefView → SysListView32)へ F5 を送り、表示を更新させます。
        /// </summary>
        public static void fn_Desktop_PressKey_F5()
        {
            try
            {
                IntPtr hWnd = FindWindow("Progman", null);
                // Each lookup searches under the handle found just before it. The return values
                // are not checked before the next step.
                hWnd = FindWindowEx(hWnd, IntPtr.Zero, "SHELLDLL_DefView", null);
                hWnd = FindWindowEx(hWnd, IntPtr.Zero, "SysListView32", null);
                // PostMessage queues the message and returns without waiting. Its bool result is
                // ignored.
                PostMessage(hWnd, WM_KEYDOWN, (IntPtr)VK_F5, IntPtr.Zero);
                PostMessage(hWnd, WM_KEYUP, (IntPtr)VK_F5, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                // Only managed exceptions reach this catch, such as a failure to load user32.
                // Win32 calls that fail return values instead of throwing.
                class_Developer_LorviDor.Console_Write("fn_Desktop_PressKey_F5", ex);
            }
        }
    }
}
