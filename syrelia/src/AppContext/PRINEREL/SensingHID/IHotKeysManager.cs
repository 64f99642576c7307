/*
 * Defines the contract for registering a set of hotkeys with a window-event handler, routing
 * presses to a delegate, and unregistering them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using syrelia.WinEvents;

namespace syrelia.AppContext.PRINEREL.SensingHID
{
    public interface IHotKeysManager
    {
        void RegisterHotKeys(Dictionary<Keys, KeyModifiers> hotKeysList, IWindowsEventsHandler winEventsHandler, EventHandler<HotKeyEventArgs> keyPressDelegate);
        void UnregisterHotKey(IWindowsEventsHandler winEventsHandler, int id);
    }
}
