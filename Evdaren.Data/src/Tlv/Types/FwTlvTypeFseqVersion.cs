/*
 * Decodes two fixed-width text fields from the payload, a 32-byte version string followed by a
 * 20-byte field exposed as Sha1String, both as UTF-8.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;
using System.Text;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_FSEQ_VERSION_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeFseqVersion)]
    [FwTlvStructType("FW_TLV_FSEQ_VERSION_S")]
    public class FwTlvTypeFseqVersion : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public String VersionString { get; }
        public String Sha1String { get; }
        #endregion

        #region constructors
        internal FwTlvTypeFseqVersion(Byte[] byteArray)
        {
            var index = 0;
            if (byteArray.Length >= index + 32)
            {
                // Replace drops every NUL character, including any in the middle, so a zero-padded
                // field shrinks to its text. With fewer than 32 bytes, VersionString stays null.
                VersionString = Encoding.UTF8.GetString(byteArray, index, 32).Replace("\0", String.Empty);
            }
            index += 32;
            // The second field starts at offset 32, so reading it needs 52 bytes in total;
            // otherwise Sha1String stays null.
            if (byteArray.Length >= index + 20)
            {
                Sha1String = Encoding.UTF8.GetString(byteArray, index, 20).Replace("\0", String.Empty);
            }
        }
        #endregion
    }
}
