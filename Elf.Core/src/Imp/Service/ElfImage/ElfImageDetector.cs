/*
 * Classifies a firmware ELF image by which marker symbols appear among the variable names of its
 * symbol table. GetCurrentImageType checks the markers in a fixed order and returns the first
 * match. For the Lmac, Tcm and Rcm families, a second marker then picks the "2" variant. Matching
 * ignores case, uses the invariant culture and needs the whole name, not a substring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elf.Core.API.ElfImage;
using Elf.Core.API.Sections.SymbolTable;

namespace Elf.Core.Imp.Service.ElfImage
{
    internal class ElfImageDetector
    {
        #region Const Members

        private const string WiFiLmacDetector = "g_theLogErrorTable";
        private const string WiFiUmacDetector = "g_umacErrorInfo";
        private const string WiFiLmac2Detector = "g_physicalLmac2DccmStart";
        private const string WiFiImlDetector = "g_secureMemLoadManager";
        private const string WiFiTcmDetector = "g_tcmLogErrorTable";
        private const string WiFiTcm2Detector = "g_physicalTcm2DccmStart";
        private const string WiFiRcmDetector = "g_rcmLogErrorTable";
        private const string WiFiRcm2Detector = "g_physicalRcm2DccmStart";
        private const string BlueToothOxeDetector = "oxe_empu_offen";
        private const string BlueToothDetector = "tl_TLC_ControlThread";

        #endregion

        /// <summary>
        /// A null table yields NotDefined. Order decides ties: an image holding both the Lmac and
        /// Umac markers is reported as Lmac or Lmac2, because Lmac is tested first. A table with
        /// none of the markers falls through to NotDefined.
        /// </summary>
        internal ElfImageType GetCurrentImageType(ISymbolTableSection symbolTableSection)
        {
            if (symbolTableSection == null)
            {
                return ElfImageType.NotDefined;
            }

            if (ContainsName(symbolTableSection.VariablesNames, WiFiLmacDetector))
            {
                if (ContainsName(symbolTableSection.VariablesNames, WiFiLmac2Detector))
                {
                    return ElfImageType.Lmac2;
                }

                return ElfImageType.Lmac;
            }

            if (ContainsName(symbolTableSection.VariablesNames, WiFiUmacDetector))
            {
                return ElfImageType.Umac;
            }

            if (ContainsName(symbolTableSection.VariablesNames, WiFiImlDetector))
            {
                return ElfImageType.Iml;
            }

            if (ContainsName(symbolTableSection.VariablesNames, WiFiTcmDetector))
            {
                if (ContainsName(symbolTableSection.VariablesNames, WiFiTcm2Detector))
                {
                    return ElfImageType.Tcm2;
                }

                return ElfImageType.Tcm;
            }

            if (ContainsName(symbolTableSection.VariablesNames, WiFiRcmDetector))
            {
                if (ContainsName(symbolTableSection.VariablesNames, WiFiRcm2Detector))
                {
                    return ElfImageType.Rcm2;
                }

                return ElfImageType.Rcm;
            }

            if (ContainsName(symbolTableSection.VariablesNames, BlueToothOxeDetector))
            {
                return ElfImageType.BluetoothOxe;
            }

            if (ContainsName(symbolTableSection.VariablesNames, BlueToothDetector))
            {
                return ElfImageType.Bluetooth;
            }

            return ElfImageType.NotDefined;
        }

        /// <summary>
        /// Walks the sequence afresh on every call and stops at the first whole-name,
        /// case-insensitive match. For example, "G_UMACERRORINFO" matches the Umac marker but
        /// "g_umacErrorInfo2" does not.
        /// </summary>
        private static bool ContainsName(IEnumerable<string> variablesNames, string name)
        {
            return variablesNames.Any(variableName => variableName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
