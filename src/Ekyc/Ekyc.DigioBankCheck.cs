/*
 * Reads bank-check and DP fee settings from Oracle through the shared ldclasslibrary connection,
 * and posts a bank-account check to an HTTP endpoint. Each public method takes the same
 * ldclasslibrary object and requires its gcConn to be open already. Each reports failure by
 * returning null after writing text into gcErrormessage, and closes gcConn on its failure exits.
 * getbankresponce is the entry point for the account check: it reads a provider setting, then
 * either hands off to getNSDLpennydropresonse or loads credentials and the URL through
 * getDigiodetails and sends the request itself. getDpfeesdetails stands apart and returns fee rows
 * for one of two depositories. SQL fragments, column names and message text come from
 * StringTable.Decode.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ldcommon;
using App.Crypto;
using Oracle.ManagedDataAccess.Client;

namespace Ekyc
{ //Version number 1.0.3.5
    public partial class Ekyc
    {
        /// <summary>
        /// Loads the settings row for the account check. It returns that row only if row 0 has
        /// values in all seven required columns; otherwise it returns null with gcErrormessage set.
        /// </summary>
        public DataTable getDigiodetails(ldclasslibrary loLdcommon, bool tbIgnorefirm = false, bool tbCalledfromccm = false)
        {
            string lcSqlstring = string.Empty;
            DataTable loDatatable = new DataTable();
            // A closed connection fails at once, with no Close call, because nothing is open to
            // close.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // The bitness check is skipped when tbCalledfromccm is true. Otherwise a 32-bit
            // process on a 64-bit OS is rejected, while a 32-bit OS or a 64-bit process passes.
            if (!tbCalledfromccm)
            {
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
            }
            try
            {
                // The query is assembled from thirteen decoded fragments in a fixed order, and the
                // optional firm condition is appended after all of them.
                lcSqlstring = StringTable.Decode(158426);
                lcSqlstring = lcSqlstring + StringTable.Decode(158529);
                lcSqlstring = lcSqlstring + StringTable.Decode(158642);
                lcSqlstring = lcSqlstring + StringTable.Decode(158784);
                lcSqlstring = lcSqlstring + StringTable.Decode(158926);
                lcSqlstring = lcSqlstring + StringTable.Decode(159070);
                lcSqlstring = lcSqlstring + StringTable.Decode(159189);
                lcSqlstring = lcSqlstring + StringTable.Decode(159304);
                lcSqlstring = lcSqlstring + StringTable.Decode(159448);
                lcSqlstring = lcSqlstring + StringTable.Decode(159578);
                lcSqlstring = lcSqlstring + StringTable.Decode(159722);
                lcSqlstring = lcSqlstring + StringTable.Decode(159821);
                lcSqlstring = lcSqlstring + StringTable.Decode(159936);
                // With tbIgnorefirm false, gcFirmnumber is spliced between two decoded fragments
                // as an extra condition. With it true, no such condition is added, and row 0 is
                // whichever row the query yields first.
                if (!tbIgnorefirm) { 
                    lcSqlstring = lcSqlstring + StringTable.Decode(160027) + loLdcommon.gcFirmnumber + StringTable.Decode(1114);
                }
                // The adapter is stored on loLdcommon.moDataadapter, replacing any adapter a
                // previous call left there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                int res = loLdcommon.moDataadapter.Fill(loDatatable);
                // Only row 0 is validated; further rows are returned unchecked. An empty result
                // goes to the else branch, which has its own message.
                if (loDatatable.Rows.Count > 0)
                {
                    // Convert.ToString turns DBNull into an empty string, so a NULL column fails
                    // this test the same way an empty one does. Each of the seven checks sets its
                    // own message, closes gcConn and returns null, so the first empty column in
                    // this order decides the message.
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(160118)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(160147);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // getbankresponce reads the column checked here as the user id, the next one
                    // as the password, and the one after that as the request URL.
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(102279)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(105531);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(102298)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(105620);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(160226)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(160243);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(160316)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(160347);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(160428)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(160467);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    if (string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[0][StringTable.Decode(160546)])))
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(160577);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                else
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(105725);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Success returns without closing gcConn, unlike every failure path above, so
                // closing it falls to the caller; getbankresponce does so before it returns.
                return loDatatable;
            }
            catch (Exception e)
            {
                int _Line = 0;
                // The line number is recovered from the stack trace text. Only when the decoded
                // pattern matches at an index above 0 is the text after the last decoded marker,
                // plus 6 characters, parsed. If TryParse fails, for example because more text
                // follows the number, _Line stays 0.
                if (Regex.IsMatch(e.StackTrace, StringTable.Decode(1704)))
                {
                    if (Regex.Match(e.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out _Line);
                    }
                }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + e.Message + System.Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + _Line.ToString();
                // The log entry carries the assembled SQL, so the statement that failed can be
                // read from the error log.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstring);
                return null;
            }
        }
        /// <summary>
        /// Returns fee rows for one DP firm, choosing one of two query shapes by tcDepository, with
        /// the current time placed into two conditions. An empty table counts as success; null
        /// means failure.
        /// </summary>
        public DataTable getDpfeesdetails(ldclasslibrary loLdcommon, string tcDepository, bool lbCalledfromccm, Int32 tnDpfirmnumber, string tcFeescode)
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // The bitness rule applies only on a 64-bit OS and only when lbCalledfromccm is false,
            // which gives the same outcome as in getDigiodetails.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            string lcSqlString = string.Empty;
            string RequestedDate;
            DataTable dtFeesdetails;
            // The current local time is formatted once with a decoded pattern, so both conditions
            // in the query compare against the same instant.
            RequestedDate = System.DateTime.Now.ToString(StringTable.Decode(91950));
            dtFeesdetails = new DataTable();
            try
            {
                // tcDepository is compared with == against two decoded values, so matching is
                // ordinal and case-sensitive. The second value is also the one getbankresponce
                // compares the provider setting with.
                if (tcDepository == StringTable.Decode(28823))
                {
                    lcSqlString = StringTable.Decode(160648);
                    lcSqlString = lcSqlString + StringTable.Decode(160784);
                    lcSqlString = lcSqlString + StringTable.Decode(160926);
                    // tnDpfirmnumber is an Int32, so its text carries only digits and possibly a
                    // negative sign.
                    lcSqlString = lcSqlString + StringTable.Decode(161045) + tnDpfirmnumber.ToString()+ StringTable.Decode(1815);
                    lcSqlString = lcSqlString + StringTable.Decode(161122) + RequestedDate + StringTable.Decode(161215);
                    lcSqlString = lcSqlString + StringTable.Decode(161248) + RequestedDate + StringTable.Decode(161215);
                    // A null, empty or whitespace fee code adds no fee condition. Otherwise each
                    // single quote is doubled, which is how SQL writes a quote inside a string
                    // literal, so a'b becomes a''b.
                    if(!string.IsNullOrWhiteSpace(tcFeescode))
                    {
                        lcSqlString = lcSqlString + StringTable.Decode(161337) + tcFeescode.Replace("'", "''") + StringTable.Decode(27725);
                    }
                    lcSqlString = lcSqlString + StringTable.Decode(161442);                    
                }
                else if (tcDepository == StringTable.Decode(28832))
                {
                    // This branch builds the same parts in the same order with its own decoded
                    // fragments, and escapes the fee code the same way.
                    lcSqlString = StringTable.Decode(161533);
                    lcSqlString = lcSqlString + StringTable.Decode(161767);
                    lcSqlString = lcSqlString + StringTable.Decode(161874) + tnDpfirmnumber.ToString() + StringTable.Decode(1815);
                    lcSqlString = lcSqlString + StringTable.Decode(161943) + RequestedDate + StringTable.Decode(161215);
                    lcSqlString = lcSqlString + StringTable.Decode(162042) + RequestedDate + StringTable.Decode(161215);
                    if (!string.IsNullOrWhiteSpace(tcFeescode))
                    {
                        lcSqlString = lcSqlString + StringTable.Decode(162139) + tcFeescode.Replace("'", "''") + StringTable.Decode(27725);
                    }
                    lcSqlString = lcSqlString + StringTable.Decode(162236);
                }
                // If tcDepository matched neither value, lcSqlString is still empty here, and that
                // empty text is what the adapter receives.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dtFeesdetails);
                // gcErrormessage is written on success too, as a decoded prefix followed by the
                // row count (for three rows, the prefix then 3). A non-empty message therefore
                // does not mean failure for this method.
                loLdcommon.gcErrormessage = StringTable.Decode(1697)+dtFeesdetails.Rows.Count.ToString();                
                // Unlike getDigiodetails, this method closes gcConn on success as well.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                } 
                return dtFeesdetails;
            }
            catch (Exception e)
            {
                int _Line = 0;
                if (Regex.IsMatch(e.StackTrace, StringTable.Decode(1704)))
                {
                    if (Regex.Match(e.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out _Line);
                    }
                }
                // The message is built first, then the connection is closed, then the message is
                // logged together with the SQL text.
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + e.Message + System.Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + _Line.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }                
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlString);
                return null;
            }
        }
        /// <summary>
        /// Checks tcBankacnumber with tcIFSCcode and returns the parsed response as a DataTable, or
        /// null with gcErrormessage set. Only the getNSDLpennydropresonse route fills tcChantranid;
        /// the getDigiodetails route leaves it empty.
        /// </summary>
        public DataTable getbankresponce(ldclasslibrary loLdcommon, string tcBankacnumber, string tcIFSCcode, string tcClientname, string tcMachineIP, out string tcChantranid, bool tbIgnorefirm = false, bool lbCalledfromccm = false)
        {
            string lcRequestJsonstr = string.Empty;
            string lcSqlstring = string.Empty;
            string lcPostData = string.Empty;
            string RequestedDate = string.Empty;
            // lbIsNSDL starts true, so missing or unmatched settings choose the getDigiodetails
            // route.
            bool lbIsNSDL = true;
            // The out parameter is assigned first because C# requires it on every return path,
            // including the early returns below.
            tcChantranid = string.Empty;
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // This is the same bitness rule as in the other methods, written as one condition.
            if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess && !lbCalledfromccm)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(205);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            try
            {
                // Only null and empty values are rejected; whitespace or malformed values pass on
                // to the request.
                if (string.IsNullOrEmpty(tcBankacnumber))
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(162327);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcIFSCcode))
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(162404);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                DataTable dt = new DataTable();
                DataTable detail = new DataTable();
                string userid = string.Empty;
                string password = string.Empty;
                // This query is fixed text with no inserted values; its rows are read as key/value
                // pairs.
                lcSqlstring = StringTable.Decode(162461);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                int res = loLdcommon.moDataadapter.Fill(dt);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        string provider = ""; string status = "";
                        // Every row is scanned, rows with other keys are ignored, and when a key
                        // appears more than once the last row with that key wins.
                        for (int ii = 0; ii <= dt.Rows.Count - 1; ii++)
                        {
                            if (Convert.ToString(dt.Rows[ii][StringTable.Decode(162869)]) == StringTable.Decode(162878))
                            {
                                provider = Convert.ToString(dt.Rows[ii][StringTable.Decode(162901)]);
                            }
                            else if (Convert.ToString(dt.Rows[ii][StringTable.Decode(162869)]) == StringTable.Decode(162914))
                            {
                                status = Convert.ToString(dt.Rows[ii][StringTable.Decode(162901)]);
                            }
                        }
                        // Only these two exact provider/status pairs switch the route. Any other
                        // combination, including a listed provider with the other status, keeps
                        // lbIsNSDL true.
                        if ((provider == StringTable.Decode(28832) && status == StringTable.Decode(8366)) || (provider == StringTable.Decode(162973) && status == StringTable.Decode(8363)))
                        {
                            lbIsNSDL = false;
                        }
                    }
                }
                if (!lbIsNSDL)
                {
                    // tcChantranid is passed straight through as an out argument, so its final
                    // value comes from that method. lbCalledfromccm is forwarded, but tbIgnorefirm
                    // is not.
                    detail =  getNSDLpennydropresonse(loLdcommon,tcBankacnumber,tcIFSCcode,tcClientname, tcMachineIP, out tcChantranid, lbCalledfromccm);
                }
                else
                {
                    // dt is reused for the settings row, discarding the key/value rows read above.
                    dt = getDigiodetails(loLdcommon, tbIgnorefirm, lbCalledfromccm);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // RequestedDate is reused to hold the URL the request is sent to.
                        RequestedDate = Convert.ToString(dt.Rows[0][StringTable.Decode(160226)]);
                        userid = Convert.ToString(dt.Rows[0][StringTable.Decode(102279)]);
                        password = Convert.ToString(dt.Rows[0][StringTable.Decode(102298)]);
                        // These three checks repeat ones getDigiodetails already made on the same
                        // columns, each with its own message.
                        if (string.IsNullOrEmpty(RequestedDate))
                        {
                            loLdcommon.gcErrormessage = StringTable.Decode(105476);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        if (string.IsNullOrEmpty(userid))
                        {
                            loLdcommon.gcErrormessage = StringTable.Decode(105531);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        if (string.IsNullOrEmpty(password))
                        {
                            loLdcommon.gcErrormessage = StringTable.Decode(105620);
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                    }
                    else
                    {
                        // getDigiodetails sets a specific message before returning null; this
                        // branch replaces it with a general one and closes gcConn if it is still
                        // open.
                        loLdcommon.gcErrormessage = StringTable.Decode(105725);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // The user id and password are joined with a decoded separator, encoded as
                    // UTF-8, then Base64-encoded. For user a, password b and separator s, the
                    // bytes of asb are encoded.
                    String authDetails = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(userid + StringTable.Decode(81827) + password));
                    // The account number and IFSC code are inserted into the body as given,
                    // between decoded fragments.
                    lcRequestJsonstr = StringTable.Decode(162984) + tcBankacnumber + StringTable.Decode(163043) + tcIFSCcode + StringTable.Decode(104894);
                    byte[] postBytes = new UTF8Encoding().GetBytes(lcRequestJsonstr);
                    try
                    {
                        // ServicePointManager settings apply to the whole process, so these lines
                        // also set Expect100Continue and the allowed TLS versions for every later
                        // HttpWebRequest in it.
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        // A malformed or unsupported URL raises an exception that is not a
                        // WebException, so it skips the inner handler and reaches the outer catch.
                        var request = (HttpWebRequest)WebRequest.Create(RequestedDate);
                        request.ContentType = StringTable.Decode(81435);
                        request.Headers.Add(StringTable.Decode(102931), StringTable.Decode(102958) + authDetails);
                        request.Method = StringTable.Decode(80137);
                        request.Accept = StringTable.Decode(81435);
                        // The body must be written and its stream closed before GetResponse is
                        // called.
                        var requestStream = request.GetRequestStream();
                        requestStream.Write(postBytes, 0, postBytes.Length);
                        requestStream.Close();
                        request.KeepAlive = true;
                        // GetResponse throws WebException on HTTP error statuses, so only
                        // successful responses are parsed here.
                        string responseStr; using (var lpReader = new System.IO.StreamReader(request.GetResponse().GetResponseStream(), System.Text.Encoding.UTF8)) responseStr = lpReader.ReadToEnd();
                        detail=JsonStringToDataTable(responseStr, false);
                    }
                    catch (System.Net.WebException wex)
                    {
                        // lcRequestJsonstr is overwritten with the error text, so after the
                        // rethrow the outer catch logs that text instead of the request body.
                        lcRequestJsonstr = wex.Message + StringTable.Decode(29767) + wex.InnerException?.ToString();
                        // A response is attached when the server answered with an error status.
                        // Connection failures and timeouts carry none and go straight to the
                        // rethrow.
                        if (wex.Response != null)
                        {
                            string responseStr; using (var lpReader = new System.IO.StreamReader(wex.Response.GetResponseStream())) responseStr = lpReader.ReadToEnd();
                            loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, StringTable.Decode(163088), "", "", "", StringTable.Decode(163139) + responseStr);
                            detail = JsonStringToDataTable(responseStr, false);
                            if (detail != null)
                            {
                                if (detail.Rows.Count > 0)
                                {
                                    // If the parsed error body has the decoded error column, its
                                    // text becomes gcErrormessage and null is returned here,
                                    // without reaching the close of gcConn at the end of the try.
                                    if (detail.Columns.Contains(StringTable.Decode(163162)))
                                    {
                                        loLdcommon.gcErrormessage = StringTable.Decode(4323) + Convert.ToString(detail.Rows[0][StringTable.Decode(163177)]);
                                        // The log entry joins one decoded column with the error
                                        // column, after replacing a decoded substring in the error
                                        // column's text.
                                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, "", "", "", "", StringTable.Decode(4323) + Convert.ToString(detail.Rows[0][StringTable.Decode(163177)]) + StringTable.Decode(163192) + Convert.ToString(detail.Rows[0][StringTable.Decode(163162)]).Replace(StringTable.Decode(163227), StringTable.Decode(1815)));
                                        return null;
                                    }
                                }
                            }
                        }
                        // Any other WebException is rethrown with its stack intact and handled by
                        // the outer catch.
                        throw;
                    }
                }
                // Both routes reach this close, and detail is whatever the chosen route produced.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return detail;
            }
            catch (Exception e)
            {
                int _Line = 0;
                if (Regex.IsMatch(e.StackTrace, StringTable.Decode(1704)))
                {
                    if (Regex.Match(e.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out _Line);
                    }
                }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // This message uses different decoded separators from the ones in the other two
                // methods.
                loLdcommon.gcErrormessage = StringTable.Decode(4323) + e.Message + StringTable.Decode(7509) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(7530) + _Line.ToString();
                // Two log entries are written: the first carries the settings SQL. The second
                // carries the URL held in RequestedDate and lcRequestJsonstr, which holds either
                // the request body or, after a WebException, its error text.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstring);
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcPostData + StringTable.Decode(29767) + RequestedDate +StringTable.Decode(29767)+lcRequestJsonstr);
                return null;
            }
        }
    }
}
