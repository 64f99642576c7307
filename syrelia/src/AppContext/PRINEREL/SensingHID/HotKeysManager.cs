/*
 * Registers each key and modifier pair from a dictionary through an IWindowsEventsHandler, adds
 * the caller's delegate to a static event and hooks a window-message callback. The callback turns
 * WM_HOTKEY messages into HotKeyEventArgs and raises the event. The event and m_id are static, so
 * every instance shares the same subscribers and id. Every hotkey is registered and unregistered
 * with m_id, which stays 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using syrelia.WinEvents;

namespace syrelia.AppContext.PRINEREL.SensingHID
{
    public class HotKeysManager : IHotKeysManager
    {
        private static readonly int WM_HOTKEY = 0x0312;
        private static int m_id = 0;
        private static event EventHandler<HotKeyEventArgs> HotKeyPressed;

        public void RegisterHotKeys(Dictionary<Keys, KeyModifiers> hotKeysList, IWindowsEventsHandler winEventsHandler, EventHandler<HotKeyEventArgs> keyPressDelegate)
        {
            foreach (var key in hotKeysList)
            {
                winEventsHandler?.RegisterHotKey(key.Key, key.Value, m_id);
            }
            HotKeyPressed += keyPressDelegate;
            winEventsHandler?.RegisterWinNotifications(OnWinEvent);
        }
        private static bool OnWinEvent(Message evt)
        {
            if (evt.Msg == WM_HOTKEY)
                OnHotKeyPressed(new HotKeyEventArgs(evt.LParam));
            // Returns true for every message, whether or not it was a hotkey.
            return true;
        }

        public void UnregisterHotKey(IWindowsEventsHandler winEventsHandler, int id)
        {
            winEventsHandler.UnregisterHotKey(m_id);
        }

        private static void OnHotKeyPressed(HotKeyEventArgs e)
        {
            // The event is static, so it is raised with a null sender.
            HotKeyPressed?.Invoke(null, e);
        }
    }

    public class HotKeyEventArgs : EventArgs
    {
        public readonly Keys Key;
        public readonly KeyModifiers Modifiers;
        public HotKeyEventArgs(Keys key, KeyModifiers modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }
        public HotKeyEventArgs(IntPtr hotKeyParam)
        {
            // In WM_HOTKEY, the high word of lParam holds the virtual key and the low word holds
            // the modifiers. For example, 0x00410002 gives Key 0x41 (Keys.A) and Modifiers 2
            // (Control).
            uint param = (uint)hotKeyParam.ToInt64();
            Key = (Keys)((param & 0xffff0000) >> 16);
            Modifiers = (KeyModifiers)(param & 0x0000ffff);
        }
    }
}
