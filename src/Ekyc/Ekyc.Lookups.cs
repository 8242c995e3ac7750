/*
 * Runs read-only Oracle lookups for an eKYC flow on a connection the caller has already opened and
 * passes in through loLdcommon: whether an e-sign row exists for a form code, whether a state,
 * city and pincode combination is valid, nominee proof rows, and help rows. Each method follows
 * the same path: refuse if the connection is not open, refuse a 32-bit process on a 64-bit OS
 * unless lbCalledfromccm is true, build SQL from StringTable fragments, fill a DataTable through
 * loLdcommon.moDataadapter, then close the connection. Failures come back as false or null with
 * text in loLdcommon.gcErrormessage, and exceptions are also passed to WriteToErrorLog along with
 * the SQL. Because the methods close the shared connection, the caller must reopen it before the
 * next call, except after ValidateCdslPin with lbShowerror false.
 */
using App.Crypto;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Linq;
using System.Reflection;


namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns true only when the lookup for the padded form code yields at least one row;
        /// false covers both "no row" and any failure, and the no-row case leaves gcErrormessage
        /// untouched.
        /// </summary>
        public bool getEsignstatus(ldclasslibrary loLdcommon, int tnAngleselection, int tnOption, string tcFormcode)
        {
            string lcSql = string.Empty;
            bool lbEsigndone = false;
            // Opening the connection is the caller's job; this check returns without touching it.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return false;
            }
            // A 32-bit process on a 64-bit OS is rejected and the connection closed; on a 32-bit
            // OS the check is skipped.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }
            }
            try
            {
                DataTable ldt_Esigndetails = new DataTable();
                lcSql = StringTable.Decode(2697);
                lcSql = lcSql + StringTable.Decode(2989);
                lcSql = lcSql + StringTable.Decode(3088);
                lcSql = lcSql + StringTable.Decode(3228);
                lcSql = lcSql + StringTable.Decode(3372);
                // PadRight pads the form code with spaces to 10 characters, e.g. "F12" becomes
                // "F12" followed by seven spaces; codes of 10 or more characters pass unchanged
                // because PadRight never truncates. A null form code throws here and ends in the
                // catch block, returning false.
                lcSql = lcSql + StringTable.Decode(3499) + EscapeSqlLiteral(tcFormcode.PadRight(10,' ')) + StringTable.Decode(1114);
                // The adapter is stored on the shared loLdcommon object, replacing whatever
                // adapter an earlier call left there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ldt_Esigndetails);
                // Only the row count matters; no column value is read.
                if (ldt_Esigndetails.Rows.Count > 0)
                {
                    lbEsigndone = true;
                }                
                // The connection is closed on success too, so a caller making another lookup must
                // reopen it first.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return lbEsigndone;
            }
            catch (Exception ex)
            {
                // The line number is parsed from the text six characters after the last occurrence
                // of the decoded marker in the stack trace; if the pattern is absent, matches only
                // at position 0, or the tail is not a whole number, the reported line number is 0.
                int lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLinenumber);
                    }
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The message joins a decoded prefix, the exception text, the method name from
                // reflection and the parsed line number; the log also receives whatever SQL
                // fragments were appended before the failure.
                loLdcommon.gcErrormessage = StringTable.Decode(4323) + ex.Message + StringTable.Decode(7509) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(7530) + Convert.ToString(lnLinenumber);
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return false;
            }
        }

        /// <summary>
        /// Returns the matching rows when the combination is valid, null on failure or when no row
        /// matches, and an empty table when the client check below rules the lookup out, so callers
        /// must tell null from an empty table.
        /// </summary>
        public DataTable ValidateCdslPin(ldclasslibrary loLdcommon, int tnAngleselection, string tcState, string tcCity, string tcPincode, string tcCallingfrom,string tcClientcode, bool lbShowerror = true)
        {
            string lcSql = string.Empty;
            DataTable ldt_Pincodevalid = new DataTable();
            bool IsPinforeemailable = false;
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            try
            {
                // Only when tcCallingfrom, upper-cased, equals the decoded token is the client row
                // read; every other caller is treated as eligible. A null tcCallingfrom throws and
                // the catch block returns null.
                if (tcCallingfrom.ToUpper() == StringTable.Decode(147135))
                {
                     DataTable ldt_Clientdetails = new DataTable();
                    lcSql = StringTable.Decode(147146);
                    lcSql = lcSql + StringTable.Decode(147324) ;
                    lcSql = lcSql + StringTable.Decode(147490) + EscapeSqlLiteral(tcClientcode) + StringTable.Decode(1114);
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldt_Clientdetails);
                    // If the client code has no row, the flag stays false and the pincode query is
                    // skipped, so the still-empty table is returned rather than null.
                    if (ldt_Clientdetails.Rows.Count > 0)
                    {
                        // The decoded column must convert to a 16-bit integer: 2 or 3 makes the
                        // client eligible, e.g. 3 sets the flag and 1 clears it; a database null
                        // makes Convert.ToInt16 throw, which lands in the catch block.
                        if (Convert.ToInt16(ldt_Clientdetails.Rows[0][StringTable.Decode(147563)]) == 2 || Convert.ToInt16(ldt_Clientdetails.Rows[0][StringTable.Decode(147563)]) == 3)
                        { IsPinforeemailable = true; }
                        else { IsPinforeemailable = false; }
                    }                    
                }
                else { IsPinforeemailable = true;}
                if (IsPinforeemailable)
                {
                    // The same tcCallingfrom test picks between two query variants that share most
                    // fragments but differ in a few; both insert tcState twice in an early clause
                    // and twice in the last one, with tcCity and tcPincode once each.
                    if (tcCallingfrom.ToUpper() == StringTable.Decode(147135))
                    {
                        lcSql = StringTable.Decode(147588);
                        lcSql = lcSql + StringTable.Decode(147637);
                        lcSql = lcSql + StringTable.Decode(147742);
                        lcSql = lcSql + StringTable.Decode(147845) + EscapeSqlLiteral(tcState) + StringTable.Decode(147966) + EscapeSqlLiteral(tcState) + StringTable.Decode(148063);
                        lcSql = lcSql + StringTable.Decode(148080);
                        lcSql = lcSql + StringTable.Decode(148111);
                        lcSql = lcSql + StringTable.Decode(148186);
                        lcSql = lcSql + StringTable.Decode(148261);
                        lcSql = lcSql + StringTable.Decode(148366);
                        lcSql = lcSql + StringTable.Decode(148469);
                        lcSql = lcSql + StringTable.Decode(148609);
                        lcSql = lcSql + StringTable.Decode(148739);
                        lcSql = lcSql + StringTable.Decode(148875);
                        lcSql = lcSql + StringTable.Decode(148926);
                        lcSql = lcSql + StringTable.Decode(149076);
                        lcSql = lcSql + StringTable.Decode(149242);
                        lcSql = lcSql + StringTable.Decode(149402) + EscapeSqlLiteral(tcCity) + StringTable.Decode(149515);
                        lcSql = lcSql + StringTable.Decode(149526) + EscapeSqlLiteral(tcPincode) + StringTable.Decode(149603);
                        lcSql = lcSql + StringTable.Decode(149612) + EscapeSqlLiteral(tcState) + StringTable.Decode(147966) + EscapeSqlLiteral(tcState) + StringTable.Decode(149733);
                    }
                    else 
                    {
                        lcSql = StringTable.Decode(147588);
                        lcSql = lcSql + StringTable.Decode(147637);
                        lcSql = lcSql + StringTable.Decode(149746);
                        lcSql = lcSql + StringTable.Decode(149853) + EscapeSqlLiteral(tcState) + StringTable.Decode(147966) + EscapeSqlLiteral(tcState) + StringTable.Decode(148063);
                        lcSql = lcSql + StringTable.Decode(148080);
                        lcSql = lcSql + StringTable.Decode(148111);
                        lcSql = lcSql + StringTable.Decode(148186);
                        lcSql = lcSql + StringTable.Decode(148261);
                        lcSql = lcSql + StringTable.Decode(148366);
                        lcSql = lcSql + StringTable.Decode(149976);
                        lcSql = lcSql + StringTable.Decode(150120);
                        lcSql = lcSql + StringTable.Decode(148739);
                        lcSql = lcSql + StringTable.Decode(148875);
                        lcSql = lcSql + StringTable.Decode(150254);
                        lcSql = lcSql + StringTable.Decode(149076);
                        lcSql = lcSql + StringTable.Decode(149242);
                        lcSql = lcSql + StringTable.Decode(149402) + EscapeSqlLiteral(tcCity) + StringTable.Decode(149515);
                        lcSql = lcSql + StringTable.Decode(149526) + EscapeSqlLiteral(tcPincode) + StringTable.Decode(149603);
                        lcSql = lcSql + StringTable.Decode(150408) + EscapeSqlLiteral(tcState) + StringTable.Decode(147966) + EscapeSqlLiteral(tcState) + StringTable.Decode(149733);                        
                    }

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(ldt_Pincodevalid);
                    // No row means the combination is invalid; the message embeds the raw,
                    // unescaped state, city and pincode for display.
                    if (ldt_Pincodevalid.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(150527) + tcState + StringTable.Decode(150590) + tcCity + StringTable.Decode(150603) + tcPincode;
                        // lbShowerror also decides who closes the connection: when it is false the
                        // connection stays open on this path and on the success path, so the
                        // caller can run further queries and must close it.
                        if (lbShowerror)
                        {
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            { loLdcommon.gcConn.Close(); }
                        }
                        return null;
                    }
                }
                // Same rule as the no-row path: with lbShowerror false the open connection is left
                // to the caller.
                if (lbShowerror)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                }
                return ldt_Pincodevalid;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLinenumber);
                    }
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.gcErrormessage = StringTable.Decode(4323) + ex.Message + StringTable.Decode(7509) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(7530) + Convert.ToString(lnLinenumber);
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
        /// <summary>
        /// Loads nominee proof rows with a fixed query that takes no input; lbCalledfromccm true
        /// skips only the 64-bit process check, not the open-connection check.
        /// </summary>
        public DataTable getNomineeproofdet(ldclasslibrary loLdcommon,bool lbCalledfromccm = false)
        {
            DataTable myDT = new DataTable();
            string lcSql = string.Empty;
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            if (Environment.Is64BitOperatingSystem && lbCalledfromccm == false)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            try
            {
                lcSql = StringTable.Decode(150630);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(myDT);
                // An empty result is treated as a failure, returning null with a decoded message.
                if (myDT.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage =StringTable.Decode(104644);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // gcErrormessage is written on success as well, holding a decoded prefix followed
                // by the row count, e.g. a count of 4 appends "4".
                loLdcommon.gcErrormessage = StringTable.Decode(1697) + Convert.ToString(myDT.Rows.Count);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                return myDT;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLinenumber);
                    }
                }
                // This message uses different decoded pieces from the first two methods and puts a
                // line break after the exception text.
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + ex.Message + Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + Convert.ToString(lnLinenumber);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
        /// <summary>
        /// Returns help rows for the firm number, optionally narrowed by tcOption; an empty result
        /// returns null and, unlike the other lookups here, is also written to the error log.
        /// </summary>
        public DataTable getEkycHelpdetails(ldclasslibrary loLdcommon, bool lbCalledfromccm = false,string tcOption = "",string lcFirmnumber = "")
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            if (Environment.Is64BitOperatingSystem && lbCalledfromccm == false)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            string lcSql = string.Empty;
            DataTable lodtHelp = new DataTable();
            try
            {
                lcSql = StringTable.Decode(150753);
                lcSql = lcSql + StringTable.Decode(150828);
                lcSql = lcSql + StringTable.Decode(150899);
                lcSql = lcSql + StringTable.Decode(150974);
                lcSql = lcSql + StringTable.Decode(151053);
                lcSql = lcSql + StringTable.Decode(151130);
                // The firm number is escaped and inlined into the SQL text, whereas tcOption is
                // passed as a bind parameter further down.
                lcSql = lcSql + StringTable.Decode(151217) + EscapeSqlLiteral(lcFirmnumber) + StringTable.Decode(1114);
                // Both tcOption checks use the same condition, so the extra fragment and the
                // "helpcode" parameter are added together; a null tcOption passes the check
                // because null differs from string.Empty.
                if (tcOption != string.Empty)
                {
                    lcSql = lcSql + StringTable.Decode(151292);
                }
                // Appended after the optional fragment, so this piece always ends the statement.
                lcSql = lcSql + StringTable.Decode(151361);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                if (tcOption != string.Empty)
                {
                    // The parameter goes on the adapter's SelectCommand, which exists only once
                    // the adapter has been built from lcSql.
                    AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "helpcode", tcOption);
                }
                loLdcommon.moDataadapter.Fill(lodtHelp);
                if (lodtHelp.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                    loLdcommon.gcErrormessage = StringTable.Decode(70552);
                    // The log gets an empty stack trace because no exception occurred; the SQL is
                    // logged so the firm number and filter used can be checked.
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, "", loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                    return null;
                }
                // As in getNomineeproofdet, success leaves a decoded prefix plus the row count in
                // gcErrormessage.
                loLdcommon.gcErrormessage = StringTable.Decode(1697) + lodtHelp.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                return lodtHelp;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLinenumber);
                    }
                }
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + ex.Message + Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + Convert.ToString(lnLinenumber);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}
