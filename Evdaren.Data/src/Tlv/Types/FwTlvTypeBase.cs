/*
 * Root of all TLV payload types: the numeric TLV type and the struct name are looked up from
 * attributes on the runtime subclass each time the properties are read, so a subclass only
 * declares attributes. A missing attribute yields 0 or "UnKnown".
 */
using System.Reflection;
using Evdaren.Data.Tlv.Attributes;

namespace Evdaren.Data.Tlv.Types
{
    public abstract class FwTlvTypeBase : IFwTlvTypeStruct
    {
        public string StructType => GetStructType();
        public uint TlvType => GetTlvType();

        private uint GetTlvType()
        {
            var translationAttribute = (FwTlvTypeAttribute)GetType().GetCustomAttribute(typeof(FwTlvTypeAttribute));
            return translationAttribute != null ? (uint)translationAttribute.TlvType : 0U;
        }

        protected virtual string GetStructType()
        {
            var fwTlvStructAttribute = (FwTlvStructTypeAttribute)GetType().GetCustomAttribute(typeof(FwTlvStructTypeAttribute));
            return GetStructType(fwTlvStructAttribute);
        }

        /// <summary>
        /// Also called by the debug subclass with the attribute it picked by version.
        /// </summary>
        protected string GetStructType(FwTlvStructTypeAttribute fwTlvStructTypeAttribute)
        {
            return fwTlvStructTypeAttribute != null ? fwTlvStructTypeAttribute.TlvStructType : "UnKnown";
        }
    }
}
