using System.Drawing;
using System.IO;

namespace syrelia.Properties
{
    /// <summary>
    /// The program's images, embedded from Resources/ as plain placeholders: the tray icon and the
    /// success and failure images of the toasts. Each read gives a new object.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Icon1 => new Icon(Open("Icon1.ico"));

        internal static Bitmap success_icon => new Bitmap(Open("success_icon.png"));

        internal static Bitmap failed_icon => new Bitmap(Open("failed_icon.png"));

        private static Stream Open(string name) =>
            typeof(Resources).Assembly.GetManifestResourceStream("syrelia.Resources." + name);
    }
}
