/*
 * Translates the numeric error-correction code read from WMI into a text label.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Memory
{
    internal static class MemoryUtil
    {
        private static Dictionary<uint, string> MemoryErrorCorrection = new Dictionary<uint, string>()
        {
            {0, "Reserved" },
            {1, "Other" },
            {2, "Unknown" },
            {3, "None" },
            {4, "Parity" },
            {5, "Single-bit ECC" },
            {6, "Multi-bit ECC" },
            {7, "CRC" },
        };

        /// <summary>
        /// A code outside 0 through 7 returns text naming the value instead of throwing, e.g. 9
        /// gives "No matching key found for: 9".
        /// </summary>
        internal static string GetMemoryErrorCorrectionMessage(uint input)
        {
            try
            {
                return MemoryErrorCorrection[input];
            }
            catch (KeyNotFoundException)
            {
                return "No matching key found for: " + input;
            }
        }
    }
}
