/*
 * Translates the identifier a device reports into a display name, using a fixed table that the
 * static constructor fills once, before first use. Lookup is exact and case-sensitive. A null or
 * empty id, or one not in the table, gives "Unknown Device".
 */
using System;
using System.Collections.Generic;

namespace Communication.Service
{
    public static class PixelDeviceSpecs
    {
        static PixelDeviceSpecs()
        {
            idNamePairs = new Dictionary<string, string>()
            {
                {"\x00\r", "Pixel Poi (Very First Version)"},
                {"STM32BOOT", "Pixel Poi 2 (Boot mode)"},
                {"STM32FW", "Pixel Poi 2"},
                {"PP2BOOT", "Pixel Poi 2 (Boot mode)"},
                {"E-PIC_FW", "Pixel Poi 3"},
                {"E-PICBOOT", "Pixel Poi 3 (Boot mode)"},
                {"PP2FW", "Pixel Poi 2"},
                {"UDMXBOOT", "uDmx master (Boot mode)"},
                {"UDMXFW", "uDmx master"},
                {"LRBOOT", "Light master (Boot mode)"},
                {"LRFW", "Light master"}
            };
        }
        /// <summary>
        /// For example, PixelDevice's constructor passes an empty id and gets "Unknown Device".
        /// </summary>
        public static string TryGetName(string id)
        {
            if (!string.IsNullOrEmpty(id) && idNamePairs.ContainsKey(id))
            {
                return idNamePairs[id];
            }
            else
            {
                return "Unknown Device";
            }
        }
        private static Dictionary<string, string> idNamePairs;
    }
}
