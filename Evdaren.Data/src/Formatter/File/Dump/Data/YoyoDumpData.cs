using Evdaren.Data.Region;

namespace Evdaren.Data.Formatter.File.Dump.Data
{
    /// <summary>
    /// One region of a dump: its header and its data.
    /// </summary>
    public class YoyoDumpData<T>
    {
        public YoyoRegionHeader RegionHeader { get; set; }

        public T Data { get; set; }
    }

    /// <summary>
    /// Data to write as a region of its own: the writer makes the rest of the region header.
    /// </summary>
    public class YoyoDumpDescriptorData<T>
    {
        public YoyoRegionHeaderDescriptor HeaderDescriptor { get; set; }

        public T Data { get; set; }
    }
}
