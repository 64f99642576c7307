/*
 * A hidden Windows Forms window that receives hot keys and power-setting notifications and passes
 * every message it gets to registered callbacks. Reading Handle in the constructor creates the
 * native window, so later registrations can target it. WndProc calls each callback in registration
 * order, ignores their return values, then does default processing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace syrelia.WinEvents
{
    public class WindowsEventsHandler : Form, IWindowsEventsHandler
    {
        /// <summary>
        /// These are static, so each new instance overwrites the window and handle that every
        /// instance then uses.
        /// </summary>
        protected static volatile WindowsEventsHandler m_wnd;
        protected static volatile IntPtr m_hwnd;
        public WindowsEventsHandler()
        {
            m_wnd = this;
            m_hwnd = Handle;
        }


        #region Key Board Event
        [DllImport("User32", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        #endregion Key Board Event
        private List<Func<Message, bool>> m_handlers = new List<Func<Message, bool>>();

        public int RegisterHotKey(Keys key, KeyModifiers modifiers, int id)
        {
            // Returns the given id plus one. This is the id registered with Windows and the one to
            // pass to UnregisterHotKey.
            var iD = Interlocked.Increment(ref id);
            RegisterHotKey(m_hwnd, iD, (uint)modifiers, (uint)key);
            return iD;
        }

        public void UnregisterHotKey(int id)
        {
            UnregisterHotKey(m_hwnd, id);
        }


        public void RegisterPowerSettingNotification(Guid powerSettingGuid, Int32 flags)
        {
            RegisterPowerSettingNotification(m_hwnd, ref powerSettingGuid,flags);
        }
        public void RegisterWinNotifications(Func<Message, bool> func)
        {
            m_handlers.Add(func);
        }

        protected override void WndProc(ref Message m)
        {
            foreach (var f in m_handlers)
            {
                f(m);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Passing false whatever the requested value keeps the form from ever being shown.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
