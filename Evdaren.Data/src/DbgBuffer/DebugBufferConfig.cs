/*
 * Holds one debug buffer configuration (an SRAM buffer descriptor with its wrap count, sequences
 * of interface buffer configs and DRAM pointers, and many optional clock, vector and PCIe
 * settings) and gives it value equality. The typed Equals does the comparison. Equals(object) and
 * the == and != operators all reach it, the operators through object.Equals, which settles null
 * and same-reference cases first. GetHashCode mixes only some of the compared properties, so
 * configs that compare equal also hash equal as long as the member types keep that same agreement.
 */
using System;
using Types.Extensions;
using System.Collections.Generic;
using System.Linq;

using Evdaren.Data.Memory.Special;

namespace Evdaren.Data.DbgBuffer
{
    public class DebugBufferConfig : IDebugBufferFwRegionData, IEquatable<DebugBufferConfig>
    {
        public int EventReason { get; }

        public SpecialDeviceMemoryData SpecialDeviceMemoryData { get; set; }

        public DebugBufferAddressAndPtr SramBufferConfig { get; set; }

        public uint SramBufferWrpCnt { get; set; }

        /// <summary>
        /// Compared in order with SequenceEqual, so the same items in a different order make two
        /// configs unequal; it must be non-null on both sides for two distinct instances to compare
        /// equal.
        /// </summary>
        public IEnumerable<DebugBufferAddressAndPtr> DbgcIfBufferCfgs { get; set; }

        /// <summary>
        /// Unlike DbgcIfBufferCfgs, this may be null on both sides and still compare equal; when
        /// both sides have it, it is compared in order, element by element.
        /// </summary>
        public IEnumerable<DebugBufferPtr> DramPtrs { get; set; }

        /// <summary>
        /// This and the nullable properties after it are compared with lifted ==, so two nulls are
        /// equal and a null against any value is not.
        /// </summary>
        public ushort? AuxINcfType { get; set; }

        public ushort? AuxRNcfType { get; set; }

        public uint? WrdmClkMaster { get; set; }

        public uint? WrdmClkSlave { get; set; }

        public uint? WrdmGp2RefClkMaster { get; set; }

        public uint? WrdmGp2RefClkSlave { get; set; }

        public uint? ScuRClk { get; set; }

        public uint? ScuRGp2RefClk { get; set; }

        public uint? ScuRClkSlave { get; set; }

        public uint? ScuRGp2RefClkSlave { get; set; }

        public uint? ScuIClk { get; set; }

        public uint? ScuIGp2RefClk { get; set; }

        public uint? ScuIClkBt { get; set; }

        public uint? ScuIGp2RefClkBt { get; set; }

        public uint? DbgiClk { get; set; }

        public uint? DbgiGp2RefClk { get; set; }

        public ushort? IriILsbVect0 { get; set; }

        public ushort? IriIMsbVect1 { get; set; }

        public ushort? IriRLsbVect0 { get; set; }

        public ushort? IriRMsbVect1 { get; set; }

        public byte? JacketMdrngCfg { get; set; }

        public byte? JacketScuCfg { get; set; }

        public ushort? JacketMfPcieCfgGrp16 { get; set; }

        public ushort? JacketMfPcieCfgGrp17 { get; set; }

        public ushort? JacketMfPcieCfgGrp18 { get; set; }

        public ushort? JacketMfPcieCfgGrp19 { get; set; }

        public ushort? JacketMfPcieCfgGrp20 { get; set; }

        public ushort? JacketMfPcieCfgGrp21 { get; set; }

        public ushort? JacketMfPcieCfgGrp22 { get; set; }

        public uint? DebugBufferSize { get; set; }

        public uint? DbgBuffLocation { get; set; }

        #region Equality Members

        public bool Equals(DebugBufferConfig debugBufferConfig)
        {
            // This == goes through the overloaded operator to object.Equals, which returns true
            // only for a null reference and does not call back into this method, so there is no
            // recursion.
            if (debugBufferConfig == null)
            {
                return false;
            }

            if (ReferenceEquals(this, debugBufferConfig))
            {
                return true;
            }

            // This check comes before the instance call below, which needs a non-null
            // SramBufferConfig on this side; a null on either side makes distinct instances
            // unequal.
            if (SramBufferConfig == null || debugBufferConfig.SramBufferConfig == null)
            {
                return false;
            }

            // The same rule applies to DbgcIfBufferCfgs, which SequenceEqual needs non-null on
            // both sides.
            if (DbgcIfBufferCfgs == null || debugBufferConfig.DbgcIfBufferCfgs == null)
            {
                return false;
            }

            // All the non-sequence members are folded into one result first.
            // SpecialDeviceMemoryData uses static object.Equals, which treats two nulls as equal
            // and otherwise defers to that type's Equals.
            var equalContent = EventReason == debugBufferConfig.EventReason
                               && Equals(SpecialDeviceMemoryData, debugBufferConfig.SpecialDeviceMemoryData)
                               && SramBufferConfig.Equals(debugBufferConfig.SramBufferConfig)
                               && SramBufferWrpCnt == debugBufferConfig.SramBufferWrpCnt
                               && DbgcIfBufferCfgs.SequenceEqual(debugBufferConfig.DbgcIfBufferCfgs)
                               && AuxINcfType == debugBufferConfig.AuxINcfType
                               && AuxRNcfType == debugBufferConfig.AuxRNcfType
                               && WrdmClkMaster == debugBufferConfig.WrdmClkMaster
                               && WrdmClkSlave == debugBufferConfig.WrdmClkSlave
                               && WrdmGp2RefClkMaster == debugBufferConfig.WrdmGp2RefClkMaster
                               && WrdmGp2RefClkSlave == debugBufferConfig.WrdmGp2RefClkSlave
                               && ScuRClk == debugBufferConfig.ScuRClk
                               && ScuRGp2RefClk == debugBufferConfig.ScuRGp2RefClk
                               && ScuRClkSlave == debugBufferConfig.ScuRClkSlave
                               && ScuRGp2RefClkSlave == debugBufferConfig.ScuRGp2RefClkSlave
                               && ScuIClk == debugBufferConfig.ScuIClk
                               && ScuIGp2RefClk == debugBufferConfig.ScuIGp2RefClk
                               && ScuIClkBt == debugBufferConfig.ScuIClkBt
                               && ScuIGp2RefClkBt == debugBufferConfig.ScuIGp2RefClkBt
                               && DbgiClk == debugBufferConfig.DbgiClk
                               && DbgiGp2RefClk == debugBufferConfig.DbgiGp2RefClk
                               && IriILsbVect0 == debugBufferConfig.IriILsbVect0
                               && IriIMsbVect1 == debugBufferConfig.IriIMsbVect1
                               && IriRLsbVect0 == debugBufferConfig.IriRLsbVect0
                               && IriRMsbVect1 == debugBufferConfig.IriRMsbVect1
                               && JacketMdrngCfg == debugBufferConfig.JacketMdrngCfg
                               && JacketScuCfg == debugBufferConfig.JacketScuCfg
                               && JacketMfPcieCfgGrp16 == debugBufferConfig.JacketMfPcieCfgGrp16
                               && JacketMfPcieCfgGrp17 == debugBufferConfig.JacketMfPcieCfgGrp17
                               && JacketMfPcieCfgGrp18 == debugBufferConfig.JacketMfPcieCfgGrp18
                               && JacketMfPcieCfgGrp19 == debugBufferConfig.JacketMfPcieCfgGrp19
                               && JacketMfPcieCfgGrp20 == debugBufferConfig.JacketMfPcieCfgGrp20
                               && JacketMfPcieCfgGrp21 == debugBufferConfig.JacketMfPcieCfgGrp21
                               && JacketMfPcieCfgGrp22 == debugBufferConfig.JacketMfPcieCfgGrp22
                               && DebugBufferSize == debugBufferConfig.DebugBufferSize
                               && DbgBuffLocation == debugBufferConfig.DbgBuffLocation;

            // DramPtrs is settled last: both null gives equalContent, exactly one null gives
            // false, and both present adds an ordered SequenceEqual.
            if (DramPtrs == null && debugBufferConfig.DramPtrs == null)
            {
                return equalContent;
            }

            if (DramPtrs == null && debugBufferConfig.DramPtrs != null)
            {
                return false;
            }

            if (DramPtrs != null && debugBufferConfig.DramPtrs == null)
            {
                return false;
            }

            return equalContent && DramPtrs.SequenceEqual(debugBufferConfig.DramPtrs);
        }

        public override bool Equals(object debugBufferConfig)
        {
            if (debugBufferConfig == null)
            {
                return false;
            }

            if (ReferenceEquals(this, debugBufferConfig))
            {
                return true;
            }

            // Requires an exact type match, so a derived-type instance never equals an instance of
            // this type through this path, and the cast below cannot fail.
            if (debugBufferConfig.GetType() != GetType())
            {
                return false;
            }

            return Equals((DebugBufferConfig)debugBufferConfig);
        }

        /// <summary>
        /// Only EventReason, SpecialDeviceMemoryData, SramBufferConfig, SramBufferWrpCnt and both
        /// sequences are hashed; configs that differ only in the other properties share a hash,
        /// which Equals then separates.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Each later step multiplies the running value by 397 and XORs in the next member,
                // so the order of these lines changes the result.
                var hashCode = EventReason;
                hashCode = (hashCode * 397) ^ (SpecialDeviceMemoryData != null ? SpecialDeviceMemoryData.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SramBufferConfig != null ? SramBufferConfig.GetHashCode() : 0);
                // Inside unchecked, a wrap count above int.MaxValue casts to a negative int
                // instead of throwing, e.g. 4294967295 becomes -1.
                hashCode = (hashCode * 397) ^ (int)SramBufferWrpCnt;
                hashCode = (hashCode * 397) ^ (DbgcIfBufferCfgs != null ? GetSequenceHashCode(DbgcIfBufferCfgs) : 0);
                // A null and an empty DramPtrs both contribute 0 here, though Equals still tells
                // them apart.
                hashCode = (hashCode * 397) ^ (DramPtrs != null ? GetSequenceHashCode(DramPtrs) : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The hash is order-sensitive to match SequenceEqual. Items hashing 1 then 2 give 1 and
        /// then 397^2 = 399, while 2 then 1 give 2 and then 794^1 = 795. Null items count as 0 and
        /// an empty sequence hashes to 0.
        /// </summary>
        private static int GetSequenceHashCode<T>(IEnumerable<T> items)
        {
            unchecked
            {
                var hash = 0;
                foreach (var item in items)
                {
                    hash = (hash * 397) ^ (item != null ? item.GetHashCode() : 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// object.Equals makes two null operands equal and exactly one null operand unequal, and
        /// only otherwise calls the instance Equals(object).
        /// </summary>
        public static bool operator ==(DebugBufferConfig firstDebugBufferConfig, DebugBufferConfig secondDebugBufferConfig)
        {
            return Equals(firstDebugBufferConfig, secondDebugBufferConfig);
        }

        public static bool operator !=(DebugBufferConfig firstDebugBufferConfig, DebugBufferConfig secondDebugBufferConfig)
        {
            // Negates the same object.Equals path as ==, so the two operators always give opposite
            // answers.
            return !Equals(firstDebugBufferConfig, secondDebugBufferConfig);
        }

        #endregion

    }
}
