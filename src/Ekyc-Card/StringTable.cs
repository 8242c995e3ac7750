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

            // shared pieces
            { 1114, "'" },
            { 1704, ":line" },
            { 1715, ":line " },
            { 2207, "'" },
            { 6950, "'" },
            { 11679, "DP" },
            { 12803, "OK" },
            { 27725, "'" },
            { 28823, "CDSL" },
            { 28832, "NSDL" },
            { 29758, "EKYC" },
            { 91950, "dd/MM/yyyy" },

            // getEsignstatus
            { 2697, "SELECT e.formcode, e.documentid, e.esignstatus, e.signeddate" },
            { 2989, " FROM ekycesign e" },
            { 3088, " WHERE nvl(e.esignstatus, 'N') = 'Y'" },
            { 3228, " AND e.documentid IS NOT NULL" },
            { 3372, " AND e.signeddate IS NOT NULL" },
            { 3499, " AND e.formcode = '" },

            // getNomineeproofdet
            { 104644, "Nominee proof details not found" },
            { 150630, "SELECT proofcode, proofname FROM nomineeproof ORDER BY proofcode" },

            // ValidateCdslPin
            { 147135, "CDSL" },
            { 147146, "SELECT c.clientcode, nvl(c.addrcategory, 0) ADDRCATEGORY" },
            { 147324, " FROM cdslclients c" },
            { 147490, " WHERE c.clientcode = '" },
            { 147563, "ADDRCATEGORY" },
            { 147588, "SELECT p.pincode, p.city" },
            { 147637, ", p.district, p.statecode, s.statename" },
            { 147742, " FROM cdslpincodes p JOIN cdslstates s" },
            { 147845, " ON s.statecode = p.statecode WHERE (s.statecode = '" },
            { 147966, "' OR upper(s.statename) = upper('" },
            { 148063, "'))" },
            { 148080, " AND p.pincode" },
            { 148111, " IN (SELECT c.pincode" },
            { 148186, " FROM cdslpincodes c" },
            { 148261, " WHERE nvl(c.blocked, 'N') = 'N'" },
            { 148366, " AND c.statecode = p.statecode" },
            { 148469, " AND nvl(c.addresstype, 'D') IN ('D', 'F')" },
            { 148609, " AND c.pincode = p.pincode" },
            { 148739, " AND c.pincode IS NOT NULL" },
            { 148875, " AND c.city" },
            { 148926, " IS NOT NULL" },
            { 149076, " AND length(trim(c.pincode)) = 6" },
            { 149242, " AND c.city = p.city" },
            { 149402, " AND upper(trim(c.city)) = upper(trim('" },
            { 149515, "'))" },
            { 149526, " AND trim(c.pincode) = trim('" },
            { 149603, "')" },
            { 149612, " AND (s.statecode = '" },
            { 149733, "')))" },
            { 149746, " FROM cdslpincodes p JOIN cdslstates s" },
            { 149853, " ON s.statecode = p.statecode WHERE (s.statecode = '" },
            { 149976, " AND nvl(c.addresstype, 'D') = 'D'" },
            { 150120, " AND c.pincode = p.pincode" },
            { 150254, " IS NOT NULL" },
            { 150408, " AND (s.statecode = '" },
            { 150527, "ER:Invalid pincode for State " },
            { 150590, " City " },
            { 150603, " and Pincode " },

            // getEkycHelpdetails
            { 150753, "SELECT h.helpcode, h.helptopic," },
            { 150828, " h.helptext, h.helporder" },
            { 150899, " FROM ekychelp h" },
            { 150974, " WHERE nvl(h.blocked, 'N') = 'N'" },
            { 151053, " AND h.helptopic IS NOT NULL" },
            { 151130, " AND h.helptext IS NOT NULL" },
            { 151217, " AND h.firmnumber = '" },
            { 151292, " AND h.helpcode = '" },
            { 151361, " ORDER BY h.helporder, h.helpcode" },

            // checkDuplicateDPid
            { 157036, "SELECT c.clientcode FROM clientdpdetails c WHERE c.clientcode <> '" },
            { 157170, " AND c.firmnumber = '" },
            { 157231, " AND c.dpcode = '" },
            { 157294, "' AND c.dpid = '" },
            { 157355, "'" },
            { 157376, "SELECT d.formcode CLIENTCODE FROM ekycdpdetails d INNER JOIN ekyclogin l ON l.formcode = d.formcode" },
            { 157646, " WHERE d.formcode <> '" },
            { 157725, " AND l.firm_number = '" },
            { 157806, " AND d.dpid IS NOT NULL" },
            { 157950, " AND d.clientid IS NOT NULL" },
            { 158126, " AND d.clientid = '" },
            { 158213, "' AND d.dpid = '" },
            { 158306, "DP Id " },
            { 158323, " Client " },
            { 158340, " is already held by client " },
            { 158403, "CLIENTCODE" },

            // getDigiodetails: one settings row serves every caller's column names
            { 102279, "QUESTION" },
            { 102298, "ANSWER" },
            { 105531, "Digio user name is not configured" },
            { 105725, "Digio configuration not found" },
            { 158426, "SELECT trim(s.codedesc) codedesc," },
            { 158529, " trim(s.question) question, trim(s.answer) answer," },
            { 158642, " trim(s.c_digiosa) c_digiosa, trim(s.c_digiosam) c_digiosam," },
            { 158784, " trim(s.c_digioak) c_digioak, trim(s.c_digiourl) c_digiourl," },
            { 158926, " trim(s.kycurl) kycurl, trim(s.client_id) client_id," },
            { 159070, " trim(s.apikey) apikey, trim(s.baseurl) baseurl," },
            { 159189, " trim(s.valid_validateprodresponseurl)" },
            { 159304, " valid_validateProdResponseURL, s.firmnumber" },
            { 159448, " FROM ekycapisettings s" },
            { 159578, " WHERE nvl(s.blocked, 'N') = 'N'" },
            { 159722, " AND nvl(s.apiprovider, 'DIGIO')" },
            { 159821, " = 'DIGIO'" },
            { 159936, " AND s.firmnumber IS NOT NULL" },
            { 160027, " AND s.firmnumber = '" },
            { 160118, "C_DIGIOURL" },
            { 160147, "Digio end point URL is not configured" },
            { 160226, "CODEDESC" },
            { 160243, "Digio request URL is not configured" },
            { 160316, "C_DIGIOSA" },
            { 160347, "Digio salt is not configured" },
            { 160428, "C_DIGIOAK" },
            { 160467, "Digio authentication key not configured" },
            { 160546, "KYCURL" },
            { 160577, "Digio KYC URL is not configured" },

            // getDpfeesdetails: the DP firm number is followed by MESSAGE1815, so it is read back with regexp_substr
            { 160648, "SELECT f.feescode, f.feesdescription, f.feesamount, f.fromdate," },
            { 160784, " f.todate, 'CDSL' depository FROM cdslfeesmaster f" },
            { 160926, " WHERE nvl(f.blocked, 'N') = 'N'" },
            { 161045, " AND f.dpfirm = regexp_substr('" },
            { 161122, "', '[0-9]+') AND f.fromdate <= to_date('" },
            { 161215, "','dd/mm/yyyy')" },
            { 161248, " AND nvl(f.todate, sysdate) >= to_date('" },
            { 161337, " AND f.feescode = '" },
            { 161442, " ORDER BY f.feescode" },
            { 161533, "SELECT f.feescode, f.feesdescription, f.feesamount, f.fromdate, f.todate, 'NSDL' depository FROM nsdlfeesmaster f" },
            { 161767, " WHERE nvl(f.blocked, 'N') = 'N'" },
            { 161874, " AND f.dpfirm = regexp_substr('" },
            { 161943, "', '[0-9]+') AND f.fromdate <= to_date('" },
            { 162042, " AND nvl(f.todate, sysdate) >= to_date('" },
            { 162139, " AND f.feescode = '" },
            { 162236, " ORDER BY f.feescode" },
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
