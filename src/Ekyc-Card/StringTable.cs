using System;
using System.Collections.Generic;
using Ekyc;

namespace App.Crypto
{
    /// <summary>
    /// The library's texts (messages and SQL), looked up by their offset in the string table.
    /// </summary>
    internal static class StringTable
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            { 1, EKYCMSG.MESSAGE1 },
            { 205, EKYCMSG.MESSAGE205 },
            { 1697, EKYCMSG.MESSAGE1697 },
            { 1728, EKYCMSG.MESSAGE1728 },
            { 1775, EKYCMSG.MESSAGE1775 },
            { 1815, EKYCMSG.MESSAGE1815 },
            { 4323, EKYCMSG.MESSAGE4323 },
            { 7509, EKYCMSG.MESSAGE7509 },
            { 7530, EKYCMSG.MESSAGE7530 },
            { 36914, EKYCMSG.MESSAGE36914 },
            { 70552, EKYCMSG.MESSAGE70552 },
            { 105476, EKYCMSG.MESSAGE105476 },
            { 105620, EKYCMSG.MESSAGE105620 },
            { 162327, EKYCMSG.MESSAGE162327 },
            { 162404, EKYCMSG.MESSAGE162404 },
            { 163836, EKYCMSG.MESSAGE163836 },
            { 163927, EKYCMSG.MESSAGE163927 },
            { 164042, EKYCMSG.MESSAGE164042 },
            { 164880, EKYCMSG.MESSAGE164880 },
        };

        public static string Decode(int offset)
        {
            string text;
            if (!Texts.TryGetValue(offset, out text))
                throw new KeyNotFoundException("StringTable has no text at offset " + offset);
            return text;
        }
    }
}
