using System;
using System.IO;
using Evdaren.Data.Defs;

namespace Evdaren.Data.ImageParser.YoyoImageDetector
{
    public interface IYoyoDumpImageDetector
    {
        bool IsYoyoDumpImage(string dumpFilePath);

        bool IsWifiYoyoDumpImage(string dumpFilePath);

        bool IsBtYoyoDumpImage(string dumpFilePath);

        bool IsMfuartYoyoDumpImage(string dumpFilePath);
    }

    /// <summary>
    /// Tells the kind of a dump file by the magic number it starts with.
    /// </summary>
    public class YoyoDumpImageDetector : IYoyoDumpImageDetector
    {
        public static IYoyoDumpImageDetector CreateNew() => new YoyoDumpImageDetector();

        internal YoyoDumpImageDetector()
        {
        }

        /// <summary>
        /// Each check opens the file again, so this can read the first four bytes up to three
        /// times.
        /// </summary>
        public bool IsYoyoDumpImage(string dumpFilePath) =>
            IsWifiYoyoDumpImage(dumpFilePath) || IsBtYoyoDumpImage(dumpFilePath) || IsMfuartYoyoDumpImage(dumpFilePath);

        public bool IsWifiYoyoDumpImage(string dumpFilePath) => ReadMagicNumber(dumpFilePath) == YoyoDefs.WifiYoyoMagicNumber;

        public bool IsBtYoyoDumpImage(string dumpFilePath) => ReadMagicNumber(dumpFilePath) == YoyoDefs.BtYoyoMagicNumber;

        public bool IsMfuartYoyoDumpImage(string dumpFilePath) => ReadMagicNumber(dumpFilePath) == YoyoDefs.MfuartYoyoMagicNumber;

        /// <summary>
        /// The first four bytes, or null when the file is missing or shorter.
        /// </summary>
        private static int? ReadMagicNumber(string dumpFilePath)
        {
            // A null or empty path, or a missing file, counts as no dump instead of throwing.
            if (string.IsNullOrEmpty(dumpFilePath) || !System.IO.File.Exists(dumpFilePath))
            {
                return null;
            }

            using (var stream = System.IO.File.OpenRead(dumpFilePath))
            {
                var magic = new byte[sizeof(int)];
                // BitConverter reads in machine byte order, so the magic constants must be held in
                // that order. A file shorter than four bytes gives null, which matches no magic
                // number.
                return stream.Read(magic, 0, magic.Length) == magic.Length ? BitConverter.ToInt32(magic, 0) : (int?)null;
            }
        }
    }
}
