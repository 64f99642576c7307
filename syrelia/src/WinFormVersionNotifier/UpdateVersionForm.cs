using System;
using System.Drawing;
using System.Windows.Forms;
using VersionChecker;

namespace WinFormVersionNotifier
{
    /// <summary>
    /// Tells that a newer version of the tool is out: the newest version and the folder it is in are
    /// read with VersionChecker. The Close button raises OnWindowClosed with the state of "Do not show
    /// again"; whoever handles it closes the form.
    /// </summary>
    public class UpdateVersionForm : Form
    {
        private readonly CheckBox m_DoNotShowAgain;

        public event EventHandler<bool> OnWindowClosed;

        public UpdateVersionForm(ToolInfo toolInfo)
        {
            var checker = new VersionCheckerService();
            var message = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(376, 60),
                Text = $"A new version of {toolInfo.ToolName} is available: {checker.GetLatestVersion(toolInfo.ToolName)} " +
                       $"(this is {toolInfo.LatestVersion}).\nYou find it in {checker.PathConfigFileDictionary["LatestVersionPath"]}."
            };
            m_DoNotShowAgain = new CheckBox { Location = new Point(12, 80), Size = new Size(200, 24), Text = "Do not show again" };
            var closeButton = new Button { Location = new Point(300, 78), Size = new Size(88, 28), Text = "Close" };
            closeButton.Click += (sender, e) => OnWindowClosed?.Invoke(this, m_DoNotShowAgain.Checked);

            Text = toolInfo.ToolName + " update";
            ClientSize = new Size(400, 116);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            Controls.AddRange(new Control[] { message, m_DoNotShowAgain, closeButton });
        }
    }
}
