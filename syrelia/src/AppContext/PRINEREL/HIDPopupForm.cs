/*
 * Shows a success or failure notification for a request through a single Tulpep PopupNotifier,
 * which the constructor creates and ShowPopup and HidePopup share. The caller's text becomes the
 * title, and the status picks the icon and a default message. The form's window handle is created
 * on the constructing thread. Show and hide calls made from other threads are then marshalled to
 * that thread with Invoke.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Tulpep.NotificationWindow;

namespace syrelia.AppContext.PRINEREL
{
    public partial class HIDPopupForm : PopupForm
    {
        private PopupNotifier popup = null;

        public HIDPopupForm()
        {
            try
            {
                InitializeComponent();
                // Create the handle on the constructing (UI) thread so InvokeRequired can marshal later calls.
                if (!this.IsHandleCreated)
                    this.CreateHandle();
                // Initialize the notification window

                popup = new PopupNotifier();
                // The notifier's Delay is in milliseconds, so each popup stays visible for 20
                // seconds.
                popup.Delay = 20000;
                popup.Image = Properties.Resources.success_icon;
            }
            catch
            {
            }
        }

        public void ShowPopup(string notifyIconText, bool status, string message = "")
        {
            // Set the title and message
            popup.TitleText =  notifyIconText + " notification";

            if (status)
            {
                popup.Image = Properties.Resources.success_icon;
                // Only an empty string selects the default text. Any other message, including
                // null, is assigned as it is.
                popup.ContentText = message == "" ? "Request sent." : message;
            }
            else
            {
                popup.Image = Properties.Resources.failed_icon;
                popup.ContentText = message == "" ? "Request failed" : message;
            }

            // Required when called from non-main threads.
            if (!this.IsHandleCreated)
                this.CreateHandle();

            // InvokeRequired is true when the caller runs on a thread other than the one owning
            // the handle. Invoke then blocks until the popup has been shown on that thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.popup.Popup(); }));
            }
            else
            {
                this.popup.Popup();
            }
        }

        /// <summary>
        /// Uses the same handle and thread check as ShowPopup, so hiding is also safe to request
        /// from a worker thread.
        /// </summary>
        public void HidePopup()
        {
            // Required when called from non-main threads.
            if (!this.IsHandleCreated)
                this.CreateHandle();

            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { this.popup.Hide(); }));
            }
            else
            {
                this.popup.Hide();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
