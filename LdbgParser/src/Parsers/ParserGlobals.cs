using System;
using System.Collections.Generic;
using System.Globalization;

namespace LdbgParser.Parsers {
    /// <summary>
    /// Static state shared by every parser; Init restores the defaults and clears stored enums.
    /// </summary>
    internal class ParserGlobals {
        private static Dictionary<string, string>
            MapGlobalEnums = null; //A map of global enum name to string with all values
        /// <summary>
        /// Example: a word keeps its base PC in bits 0-21 and an 8-bit jump value from bit 22.
        /// </summary>
        public static uint BasePcMsk = 0x003fffff;
        public static int JumpPcPos = 22;
        public static uint JumpPcMsk = 0x00ff;

        private static NumberFormatInfo Nfi =
            (new CultureInfo("en-US", false)).NumberFormat;

        public static void StoreGlobalEnum(string name, string body) {
            if (MapGlobalEnums == null) {
                MapGlobalEnums = new Dictionary<string, string>();
            }

            try {
                // A repeated enum name keeps the first body.
                MapGlobalEnums.Add(name, body);
            }
            catch (Exception) {
            }
        }

        public static bool GetGlobalEnum(string name, out string body) {
            // Returns false if nothing has been stored since start or since Init, because the map is
            // still null.
            if (MapGlobalEnums == null) {
                body = null;
                return false;
            }
            return MapGlobalEnums.TryGetValue(name, out body);
        }

        public static void Init() {
            MapGlobalEnums = null;
            BasePcMsk = 0x003fffff;
            JumpPcPos = 22;
            JumpPcMsk = 0x00ff;
            Nfi = (new CultureInfo("en-US", false)).NumberFormat;
        }
    }
}
