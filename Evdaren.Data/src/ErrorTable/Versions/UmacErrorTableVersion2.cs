namespace Evdaren.Data.ErrorTable.Versions
{
    public class UmacErrorTableVersion2 : ErrorTableBase
    {
        /// <summary>
        /// This layout has twelve words, 48 bytes. UmacMajor and UmacMinor take words 9 and 10,
        /// which moves LastCommand to word 11 instead of the LMAC layout's word 9.
        /// </summary>
        internal UmacErrorTableVersion2(byte[] table)
        {
            Valid = Word(table, 0);
            ErrorId = Word(table, 1);
            BLink1 = Word(table, 2);
            BLink2 = Word(table, 3);
            ILink1 = Word(table, 4);
            ILink2 = Word(table, 5);
            Data1 = Word(table, 6);
            Data2 = Word(table, 7);
            Data3 = Word(table, 8);
            UmacMajor = Word(table, 9);
            UmacMinor = Word(table, 10);
            LastCommand = Word(table, 11);
        }

        public uint Valid { get; }
        public uint ErrorId { get; }
        public uint BLink1 { get; }
        public uint BLink2 { get; }
        public uint ILink1 { get; }
        public uint ILink2 { get; }
        public uint Data1 { get; }
        public uint Data2 { get; }
        public uint Data3 { get; }
        public uint UmacMajor { get; }
        public uint UmacMinor { get; }
        public uint LastCommand { get; }
    }
}
