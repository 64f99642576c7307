/*
 * Declares the contract for sending commands as GET or POST requests over a given HttpClient and
 * getting back a ResponseModel. It also declares the factory that builds the
 * SystrayApplicationContext from its collaborators: the request handler, the popups, the HTTP
 * client, the window-event handler, and optional hotkey, sensing, power and HID components.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Security.Principal;
using Prinerel.Data.Facade;
using Microsoft;
using syrelia.WinEvents;
using syrelia.AppContext.PRINEREL.SensingHID;

namespace syrelia
{
    public interface IHandleRequest
    {
        string m_uriPrefix { get; }

        /// <summary>
        /// The quiet argument defaults to false when callers omit it.
        /// </summary>
        Task<ResponseModel> GenericPostReq(string command_id, System.Net.Http.HttpContent content, System.Net.Http.HttpClient httpClient, bool quiet = false);
        Task<ResponseModel> GenericGetReq(string command_id, System.Net.Http.HttpClient httpClient, bool quiet = false);
    }

    public interface ISystrayContextFactory
    {
        /// <summary>
        /// The hotkey manager, power state manager and HID manager default to null, and both
        /// sensing flags default to false.
        /// </summary>
        SystrayApplicationContext GetSystrayContext(
            string appName,
            IHandleRequest handleR,
            PopupForm popup,
            syrelia.AppContext.PRINEREL.HIDPopupForm hidPopup,
            System.Net.Http.HttpClient httpClient,
            IWindowsEventsHandler winEventHandler,
            IHotKeysManager hotKeysManager = null,
            bool sensing_enabled = false,
            bool sensing_hid = false,
            PowerStateManager powerStateManager = null,
            SensingHIDManager hidManager = null);
    }
}
