/*
 * Platform invoke declarations for user32 and PowrProf functions used to lock the workstation,
 * post window messages and suspend the machine. HWND_BROADCAST, handle 0xffff, addresses all
 * top-level windows when posted to. The two PostMessage overloads differ only in their parameter
 * and return types.
 */
using System;
using System.Runtime.InteropServices;

namespace DrateLor.Technical_Services
{
    internal class NativeMethods
    {
        public static IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        [DllImport("user32", EntryPoint = "LockWorkStation")]
        internal static extern void LockWorkStation();

        [DllImport("User32.dll")]
        internal static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

        [DllImport("User32.dll")]
        internal static extern int PostMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

        /// <summary>
        /// Returns false when the suspend request fails.
        /// </summary>
        [DllImport("PowrProf.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        internal static extern bool SetSuspendState(
            bool hiberate,
            bool forceCritical,
            bool disableWakeEvent);

        [DllImport("User32.dll")]
        public static extern int RegisterWindowMessage(string lpString);

        [DllImport("User32.dll")]
        public static extern IntPtr PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

    }
}
