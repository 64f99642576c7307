/*
 * Turns the numeric fields of a BuildMetadata into hardware, step, RF and build-type names using
 * one shared NicsDatabase, and composes them into full build names. The static constructor builds
 * the single instance, so the database is read once and every caller shares it. Single lookups
 * return an empty string for unknown ids, while FindFullBuild(BuildMetadata) throws when the
 * composed name is not a listed build.
 */
namespace NicIdentification.Imp
{
    using System;
    using System.Collections.Generic;
    using NicIdentification.Api;
    using NicIdentification.Api.Data;
    using NicIdentification.Imp.Data;

    public class NicIdentifier : INicIdentifier
    {
        private const int ZStepNumber = 255;
        private static readonly INicIdentifier NicIdentifierInstance;
        private readonly NicsDatabase m_NicsDatabase;
        private static readonly string FindBuildNameErrorMsgFormat;

        /// <summary>
        /// A failure while loading the database here surfaces as TypeInitializationException on
        /// first use of the class.
        /// </summary>
        static NicIdentifier()
        {
            FindBuildNameErrorMsgFormat = "*** {0} *** note that NIC type is illegal due to wrong meta data.";
            NicIdentifierInstance = new NicIdentifier();
        }

        private NicIdentifier()
        {
            this.m_NicsDatabase = new NicsDatabase();
        }

        /// <summary>
        /// Despite its name, this returns the one instance built by the static constructor.
        /// </summary>
        public static INicIdentifier CreateNewNicIdentifier()
        {
            return NicIdentifierInstance;
        }

        public string FindHwName(int hwType)
        {
            return !this.m_NicsDatabase.HwTypeToHwName.ContainsKey(hwType) ? string.Empty : this.m_NicsDatabase.HwTypeToHwName[hwType];
        }

        public string FindHwName(int hwType, bool isJacket)
        {
            if (!isJacket)
            {
                return this.FindHwName(hwType);
            }

            return !this.m_NicsDatabase.HwTypeToJacketHwName.ContainsKey(hwType) ? string.Empty : this.m_NicsDatabase.HwTypeToJacketHwName[hwType];
        }

        /// <summary>
        /// Steps 0 to 3 map to letters counted from 'A'. For example, 2 gives 65 + 2 = 67, which is
        /// 'C', so "C0". Any other value above 3 falls back to "A0".
        /// </summary>
        public string FindStep(int step)
        {
            if (step == ZStepNumber)
            {
                return "Z0";
            }

            if (step > 3)
            {
                step = 0;
            }

            int firstStepCharCode = 65; // 'A' is the 0th step
            return string.Format("{0}0", Convert.ToChar(firstStepCharCode + step));
        }

        public string FindStep(BuildMetadata metadata)
        {
            return this.FindStepMac(metadata);
        }

        /// <summary>
        /// Adjusts the step for specific hardware types before formatting. HwType 0x20 with HwStep
        /// 3 becomes 2, giving "C0". HwType 0x31 always gives "B0". HwType 0x35 lowers a positive
        /// step by one.
        /// </summary>
        public string FindStepMac(BuildMetadata metadata)
        {
            int stepToFind = metadata.HwStep;

            // need to decrease step by one
            if (metadata.HwType == 0x20 && metadata.HwStep == 3)
            {
                --stepToFind;
            }
            else if (metadata.HwType == 0x31)
            {
                stepToFind = 1;
            }
            else if (metadata.HwType == 0x35 && stepToFind > 0)
            {
                --stepToFind;
            }

            return this.FindStep(stepToFind);
        }

        /// <summary>
        /// The checks run in order and later ones override earlier ones. With HwType 0x35, RfId
        /// 0x111 and RfStep 0, the step becomes 1 and then 0, giving "A0". The last check reads the
        /// raw RfStep, not the adjusted value.
        /// </summary>
        public string FindStepPhy(BuildMetadata metadata)
        {
            int stepToFind = metadata.RfStep;

            // ***EXCEPTIONS***
            if (metadata.HwType == 0x35 && stepToFind == 0)
            {
                ++stepToFind;
            }

            if (metadata.RfId == 0x111)
            {
                if (stepToFind == 1 || stepToFind == 2)
                {
                    stepToFind = 0;
                }
            }

            if (metadata.HwType == 0x37 && metadata.RfId == 0x10C)
            {
                stepToFind = 1;
            }

            if (metadata.RfId == 0x113 && metadata.RfStep == 14)
            {
                stepToFind = 0;
            }

            return this.FindStep(stepToFind);
        }

        public string FindRfName(int rfId)
        {
            return !this.m_NicsDatabase.RfIdToRfName.ContainsKey(rfId) ? string.Empty : this.m_NicsDatabase.RfIdToRfName[rfId];
        }

        public string FindRfName(int rfId, bool isCdb)
        {
            if (!isCdb)
            {
                return this.FindRfName(rfId);
            }

            return !this.m_NicsDatabase.CdbRfIdToRfName.ContainsKey(rfId) ? string.Empty : this.m_NicsDatabase.CdbRfIdToRfName[rfId];
        }

        public string FindBuildType(int buildType)
        {
            return !this.m_NicsDatabase.BuildTypeIdToName.ContainsKey(buildType) ? string.Empty : this.m_NicsDatabase.BuildTypeIdToName[buildType];
        }

        public string FindFullBuild(BuildMetadata metadata)
        {
            // With no RF part, the build name already ends in a dot and no hyphen is added. For
            // hardware name H, step B0 and type T this gives "H.B0.T"; with an RF part R at step
            // A0 it gives "H.B0.R.A0-T".
            var delimiter = string.IsNullOrEmpty(this.GetRfTypeAndStep(metadata)) ? string.Empty : "-";
            string build = this.FindBuildName(metadata) + delimiter + this.FindBuildType(metadata.BuildType);

            // Unknown ids give empty parts and thus a name not in the list, which throws
            // InvalidDataException with the composed name.
            return this.m_NicsDatabase.BuildNames.Contains(build) ? build : this.ReturnOrThrowError(true, build);
        }

        public string FindBuildName(BuildMetadata metadata)
        {
            string rfTypeAndStep = this.GetRfTypeAndStep(metadata);

            return this.FindHwName(metadata.HwType, metadata.IsJacket) + "." + this.FindStepMac(metadata) + "." + rfTypeAndStep;
        }

        public string FindFullBuild(string productNumber)
        {
            // An unknown product number returns an empty string, while a null one makes the
            // dictionary throw ArgumentNullException.
            return this.m_NicsDatabase.ProductNumberInInfToBuildName.ContainsKey(productNumber)
                ? this.m_NicsDatabase.ProductNumberInInfToBuildName[productNumber]
                : string.Empty;
        }

        public IEnumerable<string> GetAllBuilds()
        {
            // Returns the database's own list, not a copy.
            return this.m_NicsDatabase.BuildNames;
        }

        private string GetRfTypeAndStep(BuildMetadata metadata)
        {
            // The RF name, using the CDB variant when IsPhyCdb is set, is joined to the PHY step
            // by a dot.
            return this.m_NicsDatabase.NoRfSearchNeeded.ContainsKey(metadata.HwType)
                ? string.Empty
                : this.FindRfName(metadata.RfId, metadata.IsPhyCdb) + "." + this.FindStepPhy(metadata);
        }

        private string ReturnOrThrowError(bool throwError, string data)
        {
            // The message is built before the check, so it is also the return value when
            // throwError is false.
            string errMsg = string.Format(FindBuildNameErrorMsgFormat, data);
            if (throwError)
            {
                throw new System.IO.InvalidDataException(errMsg);
            }

            return errMsg;
        }
    }
}
