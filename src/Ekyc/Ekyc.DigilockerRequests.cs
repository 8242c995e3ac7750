/*
 * Handles the records for KYC requests made through a DigiLocker-style service. It works in two
 * places: the ITR3_EKYC_HEADER table in Oracle, and an external HTTP gateway whose URL and
 * credentials come from getDigiodetails. Every method takes the shared ldclasslibrary object and
 * follows the same pattern: gcConn must already be open, the method closes it on most exits, and
 * it reports through gcErrormessage as well as through its return value. On failure each method
 * returns null, writes a message that includes the method name and line number, and calls
 * WriteToErrorLog.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Rewrites the header row for one KYC request, matched by tcKycrequestid, and stamps
        /// KYCRESP_TIME with the database time. It returns an empty string after the commit and
        /// null when the connection is not open, the platform check fails, a required argument is
        /// empty, or any exception occurs.
        /// </summary>
        public string updateDigilockerKYCrequeststatus(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcFormcode, string tcKycrequestid, string tcStatus)
        {
            string lcSQLQuery = string.Empty;
            string result = string.Empty;

            OracleCommand loOraCommand = loLdcommon.gcConn.CreateCommand();
            OracleTransaction loOrTransaction = null;

            // This check comes first because every later exit tries to close gcConn; a connection
            // that is not open is returned unchanged.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "To perform Task DataBase connection should be Open";
                return null;
            }

            // Only a 32-bit process on a 64-bit OS is rejected here; on a 32-bit OS the check is
            // skipped entirely.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Invalid platform. We Can Run only on 64 bit environment";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            try
            {
                // The arguments are validated before BeginTransaction, so these early exits never
                // leave a transaction open that would need a rollback.
                if (string.IsNullOrEmpty(tcKycrequestid))
                {
                    loLdcommon.gcErrormessage = "Identifier cannot be empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcFormcode))
                {
                    loLdcommon.gcErrormessage = "Form code cannot be empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcIdentifier))
                {
                    loLdcommon.gcErrormessage = "Identifier cannot be empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                loOraCommand.CommandType = CommandType.Text;
                // The UPDATE runs inside its own transaction on gcConn, and the command must be
                // enlisted in it on the next line before it executes.
                loOrTransaction = loLdcommon.gcConn.BeginTransaction();

                loOraCommand.Transaction = loOrTransaction;

                lcSQLQuery = " UPDATE ITR3_EKYC_HEADER SET ";
                lcSQLQuery = lcSQLQuery + " FORMCODE = :FORMCODE,";
                lcSQLQuery = lcSQLQuery + " IDENTIFIER_VALUE = :IDENTIFIER_VALUE,";
                lcSQLQuery = lcSQLQuery + " KYCREQUEST_ID = :KYCREQUEST_ID,";
                lcSQLQuery = lcSQLQuery + " KYCRESP_TIME=SYSDATE,";
                lcSQLQuery = lcSQLQuery + " STATUS= :STATUS";
                // KYCREQUEST_ID appears in both the SET list and the WHERE clause. With
                // BindByName, the single KYCREQUEST_ID parameter fills both, so the key is written
                // back to its own value.
                lcSQLQuery = lcSQLQuery + " WHERE KYCREQUEST_ID= :KYCREQUEST_ID";

                loOraCommand.CommandText = lcSQLQuery;
                loOraCommand.CommandType = CommandType.Text;
                loOraCommand.BindByName = true;

                // Setting ArrayBindCount to 0 and clearing Parameters makes the command run once,
                // with only the four scalar parameters added below.
                loOraCommand.ArrayBindCount = 0;
                loOraCommand.Parameters.Clear();
                loOraCommand.Parameters.Add(new OracleParameter("FORMCODE", tcFormcode));
                loOraCommand.Parameters.Add(new OracleParameter("IDENTIFIER_VALUE", tcIdentifier));
                loOraCommand.Parameters.Add(new OracleParameter("KYCREQUEST_ID", tcKycrequestid));
                // A null tcStatus is sent as DBNull, which sets STATUS to SQL NULL. The other
                // three arguments cannot be null by this point because they were checked above.
                loOraCommand.Parameters.Add(new OracleParameter("STATUS", (object)tcStatus ?? DBNull.Value));
                // The number of affected rows is not checked. When no row matches the request id,
                // the commit still happens and the method returns an empty string.
                loOraCommand.ExecuteNonQuery();

                loOrTransaction.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return ("");
            }
            catch (Exception ex)
            {
                int lnIndex_Start = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line \\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, ":line \\d+$").Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnIndex_Start);
                }
                loLdcommon.gcErrormessage = "Error  : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + ", Error at Line No : " + lnIndex_Start.ToString();
                // The transaction is null when the failure happened before BeginTransaction, so
                // the rollback is attempted only after a transaction was actually started.
                if (loOrTransaction != null && loOrTransaction.Connection != null)
                {
                    loOrTransaction.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The last argument logs the SQL text built so far, which is empty when the
                // failure came before the query was assembled.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSQLQuery);
                return null;
            }
            finally
            {
            }


        }

        /// <summary>
        /// Returns the parsed JSON detail for one header row as a DataTable, filtered by form code,
        /// identifier and request id. tcStatus is accepted but not used in the query. On success
        /// gcErrormessage becomes "Y::" followed by the row count; when nothing matches it becomes
        /// "No Data Found" and the method returns null.
        /// </summary>
        public DataTable getDigilockerKYCrequeststatus(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcFormcode, string tcKycrequestid, string tcStatus)
        {
            string lcSQLQuery = string.Empty;
            DataTable loDatatable = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "To perform Task DataBase connection should be Open";
                return null;
            }

            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Invalid platform. We Can Run only on 64 bit environment";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            try
            {

                // JSON_TABLE expands each top-level member of the DATA column ('$.*'). The NESTED
                // PATH then produces one row for each entry in that member's audit_trail array, so
                // a single header can return several rows that repeat the same header columns and
                // differ in VALUE.
                lcSQLQuery = " SELECT H.ITR3_EKYC_HEADER_DOC_ID,H.IDENTIFIER_VALUE,H.FORMCODE,H.KYCREQUEST_ID,H.STATUS,H.REQUEST_ID,H.CREATED_BY,";
                // TO_CLOB turns the JSON-extracted columns into CLOBs, so these columns come back
                // as CLOB values rather than plain strings.
                lcSQLQuery = lcSQLQuery + " TO_CLOB(JU.ENTITY_NAME_MASKED) AS ENTITY_NAME_MASKED,";
                lcSQLQuery = lcSQLQuery + " TO_CLOB(JU.STATUS) AS STATUSJSON,H.ERR_DESC,";
                lcSQLQuery = lcSQLQuery + " TO_CLOB(JU.VALUE) AS VALUE FROM ITR3_EKYC_HEADER H,";
                lcSQLQuery = lcSQLQuery + " JSON_TABLE (DATA, '$.*'";
                lcSQLQuery = lcSQLQuery + " COLUMNS (ENTITY_NAME_MASKED PATH '$.entity_name_masked',";
                lcSQLQuery = lcSQLQuery + " STATUS PATH '$.status', ";
                lcSQLQuery = lcSQLQuery + " NESTED PATH '$.audit_trail[*]'";
                lcSQLQuery = lcSQLQuery + " COLUMNS (VALUE PATH '$.value')";
                lcSQLQuery = lcSQLQuery + " )) JU ";
                lcSQLQuery = lcSQLQuery + " WHERE H.FORMCODE= :FORMCODE";
                lcSQLQuery = lcSQLQuery + " AND H.IDENTIFIER_VALUE= :IDENTIFIER_VALUE";
                lcSQLQuery = lcSQLQuery + " AND H.KYCREQUEST_ID= :KYCREQUEST_ID";

                // The adapter is stored in the shared moDataadapter field, so it replaces whatever
                // adapter an earlier call left there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // The form code is right-padded with spaces to 10 characters, so "AB" is bound as
                // "AB" followed by eight spaces. A null tcFormcode throws here and ends in the
                // catch block.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FORMCODE", tcFormcode.PadRight(10, ' ')));
                // Null identifier or request id values are bound as DBNull. An equality test
                // against NULL matches no rows, so the method then takes the "No Data Found" path.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("IDENTIFIER_VALUE", (object)tcIdentifier ?? DBNull.Value));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("KYCREQUEST_ID", (object)tcKycrequestid ?? DBNull.Value));
                loLdcommon.moDataadapter.Fill(loDatatable);

                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Data Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                else
                {
                    // Callers read the count from this message. For example, three returned rows
                    // give "Y::3".
                    loLdcommon.gcErrormessage = "Y::" + Convert.ToString(loDatatable.Rows.Count);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return loDatatable;
                }

            }
            catch (Exception ex)
            {
                int lnIndex_Start = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line \\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, ":line \\d+$").Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnIndex_Start);
                }
                loLdcommon.gcErrormessage = "Error  : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + ", Error at Line No : " + lnIndex_Start.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSQLQuery);
                return null;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Asks the gateway for a new access token by posting a refresh_token grant and returns the
        /// access_token field from the JSON reply. It returns an empty string when the reply parses
        /// to no rows, and null when configuration is missing or the call fails.
        /// </summary>
        public string getRegenerateToken(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcKycrequestID)
        {
            string result = string.Empty;
            string lcAccessToken = string.Empty;

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "To perform Task DataBase connection should be Open";
                return null;
            }

            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Invalid platform. We Can Run only on 64 bit environment";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            try
            {
                DataTable loDatatable = new DataTable();
                string url = string.Empty;
                string usr = string.Empty;
                string psw = string.Empty;

                loDatatable = getDigiodetails(loLdcommon, false, false);

                // The code treats a gcErrormessage that starts with "OK" as success from
                // getDigiodetails; any other value is left in place for the caller, and the method
                // exits.
                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                {
                    if (loDatatable.Rows.Count > 0)
                    {
                        // The first configuration row supplies three values: the token endpoint
                        // from CODEDESC, and the Basic-auth user name and password from QUESTION
                        // and ANSWER.
                        url = Convert.ToString(loDatatable.Rows[0]["CODEDESC"]);
                        usr = Convert.ToString(loDatatable.Rows[0]["QUESTION"]);
                        psw = Convert.ToString(loDatatable.Rows[0]["ANSWER"]);
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "Values not Found while calling getDigiodetails ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                else
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string dataPart = "";
                // Builds the Basic authorization value by Base64-encoding "user:password" as
                // UTF-8.
                string authURLSec = Convert.ToBase64String(Encoding.UTF8.GetBytes(usr + ":" + psw));

                // The form body is assembled by concatenation without URL encoding, and the
                // tcKycrequestID argument is placed in the access_token field.
                dataPart = "access_token=" + tcKycrequestID + "&grant_type=refresh_token";

                byte[] data = Encoding.UTF8.GetBytes(dataPart);

                // These ServicePointManager settings are process-wide, so they also apply to every
                // later HttpWebRequest in the same process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Authorization", "Basic " + authURLSec);
                request.Method = "POST";
                request.Accept = "application/json";

                // The body has to be written to the request stream before GetResponse sends the
                // request. An HTTP error status makes GetResponse throw a WebException, which the
                // catch block handles.
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                request.KeepAlive = true;

                HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
                string lcResponse; using (resp) lcResponse = new StreamReader(resp.GetResponseStream(), Encoding.UTF8).ReadToEnd();

                DataTable loDatatableResponse = new DataTable();
                // JsonStringToDataTable flattens the JSON reply. Only the first row's access_token
                // column is read, and a missing column throws into the catch block.
                loDatatableResponse = JsonStringToDataTable(lcResponse, false);

                if (loDatatableResponse.Rows.Count > 0)
                {
                    lcAccessToken = Convert.ToString(loDatatableResponse.Rows[0]["access_token"]);
                }

                // On success gcConn is not closed here and gcErrormessage keeps whatever
                // getDigiodetails set.
                return lcAccessToken;

            }
            catch (Exception ex)
            {
                int lnIndex_Start = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line \\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, ":line \\d+$").Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnIndex_Start);
                }
                loLdcommon.gcErrormessage = "Error  : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + ", Error at Line No : " + lnIndex_Start.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The last argument passes result, which is still the empty string set at the
                // start of the method.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, result);
                return null;
            }
            finally
            {
            }


        }

        /// <summary>
        /// Fetches the gateway's stored response for one KYC request and returns it as a DataTable
        /// produced by JsonStringToDataTable, or null on any failure.
        /// </summary>
        public DataTable getKYCrequestresponse(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcKycrequestID)
        {
            string result = string.Empty;
            string dataPart = string.Empty;
            string url = string.Empty;
            string usr = string.Empty;
            string psw = string.Empty;

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "To perform Task DataBase connection should be Open";
                return null;
            }

            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Invalid platform. We Can Run only on 64 bit environment";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            try
            {
                DataTable loDatatable = new DataTable();

                // The second argument to getDigiodetails is true exactly when gcFirmnumber is
                // null, empty or whitespace.
                loDatatable = getDigiodetails(loLdcommon, string.IsNullOrWhiteSpace(loLdcommon.gcFirmnumber), false);

                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                {
                    if (loDatatable.Rows.Count > 0)
                    {
                        // The base URL comes from the valid_validateProdResponseURL column. The
                        // credentials come from QUESTION and ANSWER, as in getRegenerateToken.
                        url = Convert.ToString(loDatatable.Rows[0]["valid_validateProdResponseURL"]);
                        usr = Convert.ToString(loDatatable.Rows[0]["QUESTION"]);
                        psw = Convert.ToString(loDatatable.Rows[0]["ANSWER"]);
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "Values not Found while calling getDigiodetails ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                else
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // An empty base URL would produce a malformed request, so the method stops here
                // with its own message instead.
                if (string.IsNullOrEmpty(url))
                {
                    loLdcommon.gcErrormessage = "digio_GatewayURL not set";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                else
                {
                    url = url + tcKycrequestID + "/response";
                }

                String authURLSec = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(usr + ":" + psw));

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Basic " + authURLSec);
                // The POST carries no body, so ContentLength is set to 0 below. That lets
                // GetResponse send the request without any request stream being opened.
                request.Method = "POST";
                request.Accept = "application/json";

                request.KeepAlive = true;
                request.ContentLength = 0;

                HttpWebResponse resp = (HttpWebResponse)request.GetResponse();
                string lcResponse; using (resp) lcResponse = new StreamReader(resp.GetResponseStream(), Encoding.UTF8).ReadToEnd();

                // The result of JsonStringToDataTable is returned as is; on this success path
                // gcConn is not closed and gcErrormessage is not changed.
                return JsonStringToDataTable(lcResponse, true);

            }
            catch (Exception ex)
            {
                int lnIndex_Start = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line \\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, ":line \\d+$").Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnIndex_Start);
                }
                loLdcommon.gcErrormessage = "Error  : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + ", Error at Line No : " + lnIndex_Start.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Two log entries are written. The second records the URL as it stood when the
                // failure happened (the base URL, or the full request URL after the append)
                // followed by " |" and dataPart, which stays empty in this method.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, result);
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, url + " |" + dataPart);
                return null;
            }
            finally
            {
            }


        }


    }


}
