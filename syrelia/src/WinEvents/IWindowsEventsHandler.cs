/*
 * Declares the window-event handler contract for hotkeys, power-setting notifications and raw
 * message callbacks, along with the hotkey modifier flags.
 */
using System;
using System.Windows.Forms;

namespace syrelia.WinEvents
{
    public interface IWindowsEventsHandler
    {
        int RegisterHotKey(Keys key, KeyModifiers modifiers, int id);
        void UnregisterHotKey(int id);
        void RegisterPowerSettingNotification(Guid powerSettingGuid, int flags);
        void RegisterWinNotifications(Func<Message, bool> func);
    }

    /// <summary>
    /// The values combine with bitwise OR, so Control | Shift is 6. NoRepeat, 0x4000, matches Win32
    /// MOD_NOREPEAT.
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        NoRepeat = 0x4000
    }
}
