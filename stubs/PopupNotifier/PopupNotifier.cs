// Stand-in for the Tulpep.NotificationWindow package (a toast window for Windows Forms), which no
// registry here serves. Only the members the tray app (032 syrelia) calls: a borderless topmost
// window at the bottom right of the screen with the image, the title and the text, which closes
// itself after Delay milliseconds.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
    public class PopupNotifier : IDisposable
    {
        private Form m_Window;
        private PictureBox m_Picture;
        private Label m_Title;
        private Label m_Content;
        private readonly Timer m_CloseTimer = new Timer();

        public PopupNotifier()
        {
            m_CloseTimer.Tick += (sender, e) => Hide();
        }

        /// <summary>
        /// How long the window stays up, in milliseconds.
        /// </summary>
        public int Delay { get; set; } = 3000;

        public Image Image { get; set; }

        public string TitleText { get; set; } = "";

        public string ContentText { get; set; } = "";

        /// <summary>
        /// Shows the window with the present image and texts; a window still shown is updated and
        /// its time starts again.
        /// </summary>
        public void Popup()
        {
            if (m_Window == null || m_Window.IsDisposed) CreateWindow();
            m_Picture.Image = Image;
            m_Title.Text = TitleText;
            m_Content.Text = ContentText;
            m_Window.Text = TitleText;
            var area = Screen.PrimaryScreen.WorkingArea;
            m_Window.Location = new Point(area.Right - m_Window.Width - 10, area.Bottom - m_Window.Height - 10);
            m_Window.Show();
            m_CloseTimer.Stop();
            m_CloseTimer.Interval = Math.Max(1, Delay);
            m_CloseTimer.Start();
        }

        public void Hide()
        {
            m_CloseTimer.Stop();
            if (m_Window != null && !m_Window.IsDisposed) m_Window.Hide();
        }

        public void Dispose()
        {
            m_CloseTimer.Dispose();
            m_Window?.Dispose();
        }

        private void CreateWindow()
        {
            m_Window = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = new Size(400, 100),
                BackColor = SystemColors.Window
            };
            m_Picture = new PictureBox { Location = new Point(10, 10), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
            m_Title = new Label { Location = new Point(68, 10), Size = new Size(322, 20), Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
            m_Content = new Label { Location = new Point(68, 34), Size = new Size(322, 56) };
            m_Window.Controls.AddRange(new Control[] { m_Picture, m_Title, m_Content });
            m_Window.Click += (sender, e) => Hide();
        }
    }
}
