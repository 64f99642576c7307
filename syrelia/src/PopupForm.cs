using System.Windows.Forms;
using Tulpep.NotificationWindow;

namespace syrelia
{
    /// <summary>
    /// Hidden form that owns the tray app's toast. ShowPopup shows the title, the success or failure
    /// image and the text, on the thread that owns the form.
    /// </summary>
    public class PopupForm : Form
    {
        private readonly PopupNotifier popup = new PopupNotifier();

        public PopupForm()
        {
            popup.Image = Properties.Resources.success_icon;
            // Create the handle on the constructing (UI) thread so InvokeRequired can marshal later calls.
            CreateHandle();
        }

        public void ShowPopup(string notifyIconText, bool status, string message = "")
        {
            popup.TitleText = notifyIconText + " notification";

            // An empty message falls back to the stock wording of the status.
            if (status)
            {
                popup.Image = Properties.Resources.success_icon;
                popup.ContentText = message == "" ? "Request sent." : message;
            }
            else
            {
                popup.Image = Properties.Resources.failed_icon;
                popup.ContentText = message == "" ? "Request failed" : message;
            }

            if (!IsHandleCreated)
                CreateHandle();

            if (InvokeRequired)
                Invoke(new MethodInvoker(popup.Popup));
            else
                popup.Popup();
        }
    }
}
