namespace Evdaren.Data.Map
{
    /// <summary>
    /// One register: its address and value.
    /// </summary>
    public class MapDataEntry
    {
        public uint Address { get; set; }

        public uint Value { get; set; }
    }
}
