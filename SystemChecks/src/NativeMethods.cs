/*
 * Brings a given window to the foreground through user32 calls. If the current foreground window
 * belongs to a different thread, the two threads' input is attached around SetForegroundWindow and
 * detached again right after. Afterwards the window is restored if it is minimized, or shown
 * otherwise.
 */
using System;
using System.Runtime.InteropServices;

namespace Garranix.Tools
{
    public static class WindowsHelper
    {
        /// <summary>
        /// Show commands for ShowWindow: 5 shows the window at its current size and position, and 9
        /// restores a minimized window.
        /// </summary>
        public const int SwShow = 5;
        public const int SwRestore = 9;


        public static bool ForceForegroundWindow(IntPtr hWnd)
        {
            var foreground = NativeMethods.GetForegroundWindow();
            // The target already has the foreground, so nothing is changed and the window is not
            // re-shown.
            if (hWnd == foreground)
            {
                return true;
            }

            int retVal;
            var fThreadId = NativeMethods.GetWindowThreadProcessId(foreground, 0);
            var thisThreadId = NativeMethods.GetWindowThreadProcessId(hWnd, 0);

            // Input is attached only when the threads differ and is detached as soon as the call
            // returns, so the two threads do not stay linked.
            if (fThreadId != thisThreadId)
            {
                NativeMethods.AttachThreadInput(fThreadId, thisThreadId, 1);
                retVal = NativeMethods.SetForegroundWindow(hWnd);
                NativeMethods.AttachThreadInput(fThreadId, thisThreadId, 0);
            }
            else
            {
                retVal = NativeMethods.SetForegroundWindow(hWnd);
            }

            if (NativeMethods.IsIconic(hWnd) != 0)
            {
                NativeMethods.ShowWindow(hWnd, SwRestore);
            }
            else
            {
                NativeMethods.ShowWindow(hWnd, SwShow);
            }
            // The result reflects only SetForegroundWindow; ShowWindow's result is ignored.
            return retVal != 0;
        }
    }

    public class NativeMethods
    {
        [DllImport("User32.dll")]
        internal static extern int IsIconic(IntPtr hWnd);

        [DllImport("User32.dll")]
        internal static extern int SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr window, uint processId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        internal static extern int AttachThreadInput(uint idAttach, uint idAttachTo,
           int fAttach);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

    }
}
