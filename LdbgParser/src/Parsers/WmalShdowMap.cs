/*
 * Translates a fixed set of shadow register names into DSP output register names, returning null
 * for anything else.
 */
using System;

namespace LdbgParser.Parsers
{
    class WmalShdowMap
    {
        /// <summary>
        /// Names without the shadow prefix are rejected before any exact comparison. Each
        /// comparison is an exact match, so the order of the checks does not change the result.
        /// </summary>
        public static string GetDspRegName(string wmalShadowRegName)
        {
            if (!wmalShadowRegName.StartsWith("WMAL_MIB_SHADOW_"))
                return null;

            // Most entries drop the prefix and append _OUT, e.g. WMAL_MIB_SHADOW_OFDM_RX_ANT
            // becomes OFDM_RX_ANT_OUT.
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_ANT"))
                return "OFDM_RX_ANT_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_AGC_STATUS"))
                return "OFDM_AGC_STATUS_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_FINA_ENERGY_INBAND"))
                return "OFDM_FINA_ENERGY_INBAND_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_FINA_ENERGY"))
                return "OFDM_FINA_ENERGY_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_FINA_RSSI_AB"))
                return "OFDM_FINA_RSSI_AB_OUT";
            // Here and for vector 3 the underscore before the digit is dropped in the output name.
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_0"))
                return "OFDM_RX_VECTOR0_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_3"))
                return "OFDM_RX_VECTOR3_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_SCRAMBLER_SEED"))
                return "OFDM_SCRAMBLER_SEED_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_SIGA0"))
                return "OFDM_RX_VECTOR_SIGA0_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_SIGA1"))
                return "OFDM_RX_VECTOR_SIGA1_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_SIGA2"))
                return "OFDM_RX_VECTOR_SIGA2_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_RX_VECTOR_SIGB"))
                return "OFDM_RX_VECTOR_SIGB_OUT";
            // These HE entries lack OFDM in the input, yet their outputs start with OFDM_.
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_RX_VECTOR_HE_SIGA1"))
                return "OFDM_RX_VECTOR_HE_SIGA1_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_RX_VECTOR_HE_SIGA2"))
                return "OFDM_RX_VECTOR_HE_SIGA2_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_RX_VECTOR_HE_SIGB"))
                return "OFDM_RX_VECTOR_HE_SIGB_OUT";
            // The PINA_FINA part is replaced by OFDM_LTF in these two outputs.
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_PINA_FINA_ENERGY_INBAND_AB"))
                return "OFDM_LTF_ENERGY_INBAND_AB_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_PINA_FINA_ENERGY_PRIM20_AB"))
                return "OFDM_LTF_ENERGY_PRIM20_AB_OUT";
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_BFE_MEM_FILL_BYTE_CNT"))
                return "OFDM_BFE_MEM_FILL_BYTE_CNT_OUT";
            // DROP in the input becomes DIFF in the output.
            if (wmalShadowRegName.Equals("WMAL_MIB_SHADOW_OFDM_ENERGY_DROP"))
                return "OFDM_ENERGY_DIFF_OUT";

            // A name with the prefix but not listed above also gives null.
            return null;
        }
    }
}
