/*
 * Turns a LockActionType into a Windows action. It can lock the workstation, start the screen
 * saver by broadcasting a system command, or suspend the machine to hibernate or sleep. Any other
 * value does nothing.
 */
using System;
using DrateLor.Common;
using DrateLor.Technical_Services;

namespace DrateLor.Domain
{
    class ScreenLockAction : IScreenLockAction
    {
        public void Invoke(LockActionType action)
        {
            switch (action)
            {
                case LockActionType.ScreenLock:
                    LockWorkStation();
                    break;
                case LockActionType.ScreenSaver:
                    TurnOnScreenSaver();
                    break;
                case LockActionType.Hibernate:
                    Hibernate();
                    break;
                case LockActionType.Sleep:
                    Sleep();
                    break;
                default:
                    break;
            }
        }

        private static void LockWorkStation()
        {
            NativeMethods.LockWorkStation();
        }

        /// <summary>
        /// Win32 WM_SYSCOMMAND message and its SC_SCREENSAVE command, sent together to start the
        /// screen saver.
        /// </summary>
        private const UInt32 WmSyscommand = 0x0112;
        private const UInt32 ScScreensave = 0xF140;
        static void TurnOnScreenSaver()
        {
            // PostMessage to the broadcast handle queues the command for all top-level windows and
            // returns without waiting for them to handle it.
            NativeMethods.PostMessage(NativeMethods.HWND_BROADCAST, WmSyscommand, ScScreensave, 0);
        }

        private static void Hibernate()
        {
            // SetSuspendState arguments are hibernate, forceCritical and disableWakeEvent; true in
            // the first position selects hibernation.
            NativeMethods.SetSuspendState(true, true, true);
        }

        private static void Sleep()
        {
            // Same call as Hibernate but with false first, which selects sleep instead.
            NativeMethods.SetSuspendState(false, true, true);
        }

        private enum SpecialHandles
        {
            HwndDesktop = 0,
            HwndBroadcast = 0xffff
        }
    }
}
