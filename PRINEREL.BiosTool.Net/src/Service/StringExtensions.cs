 namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Used to center the labels and values.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Left padding takes the smaller half of the free space: "AB" in width 7 gets 2 spaces
        /// left and 3 right. Strings longer than totalLength are returned unchanged.
        /// </summary>
        public static string Center(this string stringToCenter, int totalLength)
        {
            return stringToCenter.PadLeft(((totalLength - stringToCenter.Length) / 2) + stringToCenter.Length)
                                 .PadRight(totalLength);
        }

    }
}
