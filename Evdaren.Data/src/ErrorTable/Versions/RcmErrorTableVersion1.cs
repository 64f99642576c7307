namespace Evdaren.Data.ErrorTable.Versions
{
    public class RcmErrorTableVersion1 : ErrorTableBase
    {
        /// <summary>
        /// This layout has nine words, 36 bytes. It has no BLink1, so BLink2 is word 2 here, where
        /// it is word 3 in LmacErrorTableVersion4.
        /// </summary>
        internal RcmErrorTableVersion1(byte[] table)
        {
            Valid = Word(table, 0);
            ErrorId = Word(table, 1);
            BLink2 = Word(table, 2);
            ILink1 = Word(table, 3);
            ILink2 = Word(table, 4);
            Data1 = Word(table, 5);
            Data2 = Word(table, 6);
            Data3 = Word(table, 7);
            LastCommand = Word(table, 8);
        }

        public uint Valid { get; }
        public uint ErrorId { get; }
        public uint BLink2 { get; }
        public uint ILink1 { get; }
        public uint ILink2 { get; }
        public uint Data1 { get; }
        public uint Data2 { get; }
        public uint Data3 { get; }
        public uint LastCommand { get; }
    }
}
