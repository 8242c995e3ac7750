/*
 * Reads state, district and pincode rows, screens a PAN against three rejection tables, and starts
 * a KYC request with an external HTTP service whose returned code is logged to an audit table. All
 * three methods work through the shared loLdcommon object. They need its connection gcConn to be
 * open on entry, reuse its moDataadapter, and report problems through gcErrormessage while
 * returning null or false. Every path after the opening connection check closes gcConn, so a
 * caller must reopen the connection before each further call. Exceptions are caught, given a line
 * number taken from the stack trace, and written through WriteToErrorLog together with the SQL or
 * request that was running.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;

//Additional Libraries
using System.Web;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Method to get State details and Pincode
        /// </summary>
        /// <returns>Returns Datatable loaded with values</returns>
        public DataTable getStatePincode(Ldcommon.ldclasslibrary loLdcommon, string tcStatecode, string tcPincode, bool lbCalledfromccm = false)
        {
            string tcSql = string.Empty;
            DataTable tblPassport = new DataTable();

            // A closed connection is rejected before any work is done; this is the only exit that
            // leaves the connection state as it found it.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "ORA-99999 : Database connection closed..";
                return null;
            }

            // A 32-bit process on a 64-bit OS is refused unless lbCalledfromccm is true; the
            // connection is closed before returning.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "ORA-108303 : Error retrieving from DIGILOCKER.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;
                    }
                }
            }

            try
            {
                // The left outer joins keep every pincode row even when its state or district has
                // no match; nvl turns a missing district name into an empty string (which Oracle
                // treats as null).
                tcSql = "Select a.statecode, b.descript statename, a.pincode, nvl(c.descript,'')districtname ";
                tcSql += "From  lr_stc_pincodems a left outer join REGSERVICE.state_mst b On a.statecode = b.statecode left outer join REGSERVICE.district_mst c On a.statecode = c.statecode And a.distcode = c.distcode ";

                // The WHERE clause is built from whichever filters are non-empty. Statecode only
                // gives "Where a.statecode=:statecode". Pincode only gives " Where
                // a.pincode=:pincode". Both give "Where a.statecode=:statecode And
                // a.pincode=:pincode", relying on the trailing space of the first fragment. With
                // neither filter every row is returned.
                if (!string.IsNullOrEmpty(tcStatecode))
                {
                    tcSql += " Where a.statecode=:statecode ";
                }
                 
                if (!string.IsNullOrEmpty(tcPincode))
                {
                    tcSql += (string.IsNullOrEmpty(tcStatecode) ? " Where " : "And ") + "a.pincode=:pincode ";
                }

                tcSql += " order by districtname, a.pincode";

                loLdcommon.moDataadapter = new OracleDataAdapter(tcSql, loLdcommon.gcConn);
                // Parameters are bound by name, and each is added only when its placeholder was
                // appended above, so the command text and parameter list always agree.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                if (!string.IsNullOrEmpty(tcStatecode))
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("statecode", OracleDbType.Varchar2).Value = tcStatecode.Trim().ToUpper();
                if (!string.IsNullOrEmpty(tcPincode))
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pincode", OracleDbType.Varchar2).Value = tcPincode.Trim();
                int retval = loLdcommon.moDataadapter.Fill(tblPassport);

                // An empty result is reported as an error and returns null rather than an empty
                // table. The message quotes the filters as passed, before trimming.
                if (tblPassport.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data received for pincode " + tcPincode + " and statecode " + tcStatecode + ".";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return tblPassport;
            }
            catch (Exception e1)
            {
                int StackTraceLineno = 0;
                if (Regex.IsMatch(e1.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(e1.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(e1.StackTrace.Substring(e1.StackTrace.LastIndexOf(":line ") + 6), out StackTraceLineno);
                    }
                }

                loLdcommon.gcErrormessage = "Error:" + e1.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "|Line No.:" + StackTraceLineno;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e1.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, tcSql);
                return null;
            }
        }


        /// <summary>
        /// Returns true when the PAN is found in none of the three lookup tables. It returns false
        /// when any lookup matches, when the environment checks fail, or on an exception.
        /// gcErrormessage is written only on rejection or failure; on success it keeps whatever
        /// value it had before.
        /// </summary>
        public bool ValidatePAN(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcPannumber, bool lbCalledfromccm = false)
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "ORA-99999 : Database connection closed..";
                return false;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "ORA-108303 : Error retrieving from DIGILOCKER.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return false;
                    }
                }
            }

            string sql = string.Empty;
            string msg = string.Empty;
            bool bAllow = true;

            DataTable tblKyc = new DataTable();

            try
            {
                // Each query selects a constant REMARKS literal, so a match yields that fixed text
                // once per matching row.
                sql = "SELECT 'Already blacklisted' REMARKS FROM AV_PANNO_BLACKLIST WHERE PANNO=:panno ";

                loLdcommon.moDataadapter = new OracleDataAdapter(sql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("panno", OracleDbType.Varchar2).Value = tcPannumber;
                int retval = loLdcommon.moDataadapter.Fill(tblKyc);

                if (tblKyc.Rows.Count > 0)
                {
                    sql = "";
                    string sData = "";

                    // Unlike the two later checks, this loop does not drop repeats: two blacklist
                    // rows produce "Already blacklisted\nAlready blacklisted\n".
                    for (int i = 0; i <= tblKyc.Rows.Count - 1; i++)
                    {
                        sData = sData + tblKyc.Rows[i]["REMARKS"].ToString() + "\n";
                    }

                    msg = "PAN Number has reported fraudulent earlier due to : " + sData;
                    bAllow = false;
                }

                // Check in INVALID_PISDATA_PAN in regservice for PAN number as mentioned
                tblKyc = new DataTable();

                sql = "SELECT 'Invalid PAN' REMARKS FROM INVALID_PISDATA_PAN WHERE PANNO=:panno ";

                loLdcommon.moDataadapter = new OracleDataAdapter(sql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("panno", OracleDbType.Varchar2).Value = tcPannumber;
                retval = loLdcommon.moDataadapter.Fill(tblKyc);

                if (tblKyc.Rows.Count > 0)
                {
                    string sData = "";

                    for (int i = 0; i <= tblKyc.Rows.Count - 1; i++)
                    {
                        // Because the remark is a constant, this IndexOf test collapses any number
                        // of matching rows into a single "Invalid PAN" line.
                        if (sData.IndexOf(tblKyc.Rows[i]["REMARKS"].ToString()) < 0)
                        {
                            sData = sData + tblKyc.Rows[i]["REMARKS"].ToString() + "\n";
                        }
                    }

                    // Messages accumulate rather than replace, so a PAN failing several checks
                    // reports all of them. If the first check passed, msg begins with a newline.
                    msg = msg + "\n" + "PAN Number is invalid as reported in pension referal." + sData;
                    bAllow = false;
                }

                // Check in AV_INVALID_PAN_ADMIN in regservice for PAN number as mentioned
                tblKyc = new DataTable();

                // The same named parameter appears twice; with BindByName one bound value serves
                // both, matching the PAN in either the multiplepan or the panno column.
                sql = "SELECT 'Invalid as reported admin' REMARKS FROM AV_INVALID_PAN_ADMIN WHERE multiplepan=:panno OR panno=:panno";

                loLdcommon.moDataadapter = new OracleDataAdapter(sql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("panno", OracleDbType.Varchar2).Value = tcPannumber;
                loLdcommon.moDataadapter.Fill(tblKyc);

                if (tblKyc.Rows.Count > 0)
                {
                    string sData = "";

                    for (int i = 0; i <= tblKyc.Rows.Count - 1; i++)
                    {
                        if (sData.IndexOf(tblKyc.Rows[i]["REMARKS"].ToString()) < 0)
                        {
                            sData = sData + tblKyc.Rows[i]["REMARKS"].ToString() + "\n";
                        }
                    }

                    msg = msg + "\n" + "PAN Number is invalid as reported by law team." + sData;
                    bAllow = false;
                }

                // bAllow can only become false together with msg being set, so this prefixes the
                // collected reasons once, after all three lookups.
                if (!string.IsNullOrWhiteSpace(msg) && !bAllow)
                {
                    loLdcommon.gcErrormessage = "Bank Payload Validation Errors : " + msg;
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return bAllow;
            }
            catch (Exception e1)
            {
                int StackTraceLineno = 0;
                if (Regex.IsMatch(e1.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(e1.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(e1.StackTrace.Substring(e1.StackTrace.LastIndexOf(":line ") + 6), out StackTraceLineno);
                    }
                }

                loLdcommon.gcErrormessage = "Error:" + e1.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "|Line No.:" + StackTraceLineno;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e1.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, sql);
                return false;
            }
        }



        //2020-12-14 Added Digilocker API calls for KYC information.
        public String getDigilockerKYCrequest(Ldcommon.ldclasslibrary loLdcommon, String tcIdentifier, String tcFormcode, out DataTable tblKyc)
        {
            string tcSql = string.Empty;
            string kycRefNo = string.Empty;
            string preBaseType = string.Empty;
            string kycURL = string.Empty;
            string reqBody = string.Empty;
            tblKyc = new DataTable();

            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            OracleTransaction loTrans = null;


            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "ORA-99999 : Database connection closed..";
                return null;
            }

            // Unlike the other two methods, there is no lbCalledfromccm override here: a 32-bit
            // process on a 64-bit OS is always refused.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "ORA-108303 : Error retrieving from DIGILOCKER.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }
            }

            // An all-digit identifier must be exactly 10 characters; any other identifier is
            // refused only when it starts with "-". So "98765" and "-AB12" are refused while
            // "9876543210" and "AB-12" pass. An empty string counts as all digits with length 0
            // and is refused.
            if ((tcIdentifier.All(Char.IsDigit) && tcIdentifier.Length != 10) || (!tcIdentifier.All(Char.IsDigit) && tcIdentifier.IndexOf("-") == 0))
            {
                loLdcommon.gcErrormessage = "ORA-108303 : Incorrect 'Identifier' provided for request :" + tcIdentifier.Trim();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }

            try
            {
                DataTable tblDigidetails = new DataTable();
                string dgClientID = string.Empty;
                string dgApiKey = string.Empty;
                string dgBaseURL = string.Empty;

                // getDigiodetails signals success by leaving gcErrormessage beginning with "OK".
                // On any other value this method returns null and keeps that call's message for
                // the caller.
                tblDigidetails = getDigiodetails(loLdcommon, false, false);

                //If Digilocker configuration details for URL and key are properly retrieved else return.
                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                {
                    if (tblDigidetails.Rows.Count > 0)
                    {
                        kycURL = Convert.ToString(tblDigidetails.Rows[0]["KYCURL"]);
                        dgClientID = Convert.ToString(tblDigidetails.Rows[0]["CLIENT_ID"]);
                        dgApiKey = Convert.ToString(tblDigidetails.Rows[0]["APIKEY"]);
                        dgBaseURL = Convert.ToString(tblDigidetails.Rows[0]["BASEURL"]);
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "ORA-108303 : Failed to read Digilocker Data";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;
                    }
                }
                else
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                if (string.IsNullOrEmpty(dgBaseURL))
                {
                    loLdcommon.gcErrormessage = "ORA-108303 : Invalid base URL from configured Digilocker";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                // The client ID and API key are joined as "id:key" and Base64-encoded to form an
                // HTTP Basic authorization value.
                preBaseType = Convert.ToBase64String(Encoding.UTF8.GetBytes(dgClientID + ":" + dgApiKey));
                reqBody = "{";
                // The JSON body is assembled by hand. The three caller- or configuration-supplied
                // values go through EscapeJsonValue so quotes or backslashes in them cannot break
                // the document. The verifier, state and nonce fields are sent as empty strings,
                // and the configured base URL is sent as redirect_url.
                reqBody += "\"identifier\": \"" + EscapeJsonValue(tcIdentifier) + "\",";
                reqBody += "\"context\": \"ekyc\",";
                reqBody += "\"purpose\": \"" + EscapeJsonValue(tcFormcode) + "\",";
                reqBody += "\"redirect_url\": \"" + EscapeJsonValue(dgBaseURL) + "\",";
                reqBody += "\"code_verifier\": \"\",";
                reqBody += "\"state\": \"\",";
                reqBody += "\"nonce\": \"\"";
                reqBody += "}";

                Byte[] byteArray = Encoding.UTF8.GetBytes(reqBody);
                // ServicePointManager settings are process-wide, so this protocol list also
                // applies to every later connection made by the process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(kycURL);
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Basic " + preBaseType);
                request.Method = "POST";
                request.Accept = "application/json";

                // The body is written and the stream closed before GetResponse, which sends the
                // request and blocks until the service answers. A non-success HTTP status surfaces
                // as a WebException and lands in the catch block.
                System.IO.Stream postData = request.GetRequestStream();
                postData.Write(byteArray, 0, byteArray.Length);
                postData.Close();

                request.KeepAlive = true;

                //Receive request response
                StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8);
                string response; using (reader) response = reader.ReadToEnd();

                // Only the first row's "code" column is read. If the parsed reply has no such
                // column, the lookup throws and is handled by the catch block.
                DataTable tblKycResponse = JsonStringToDataTable(response, false);
                if (tblKycResponse.Rows.Count > 0)
                {
                    tblKyc = tblKycResponse;
                    kycRefNo = Convert.ToString(tblKycResponse.Rows[0]["code"]);

                    //Insert code into pens_av_act for later use 
                    if (!string.IsNullOrWhiteSpace(kycRefNo))
                    {
                        loCommand.CommandType = CommandType.Text;
                        // The transaction is started only when there is a code to record, which is
                        // what the catch block's null check on loTrans depends on.
                        loTrans = loLdcommon.gcConn.BeginTransaction();
                        loCommand.Transaction = loTrans;

                        tcSql = "DECLARE ln_tokenno number:=0;";
                        tcSql += "BEGIN ";
                        // The audit row takes its token number from AVAUDIT_SEQ. It links the
                        // identifier to the returned code through linkcode and stores "Id:"
                        // followed by the identifier as its remark.
                        tcSql += " insert into pens_av_act (tokenno, logtype, formcode, indentifier, linkcode, acttime, apptype, remarks) select  AVAUDIT_SEQ.NEXTVAL, 'KYC-START'";
                        tcSql += ", :formcode, :identifier, :linkcode, sysdate, 'ACTIVATION MANAGER', 'Id:'||:identifier from dual;END;";

                        loCommand.CommandText = tcSql;
                        loCommand.CommandType = CommandType.Text;
                        loCommand.BindByName = true;
                        // ArrayBindCount and Parameters.Clear reset the command so that only the
                        // three named parameters below are bound, once each.
                        loCommand.ArrayBindCount = 0;
                        loCommand.Parameters.Clear();
                        loCommand.Parameters.Add("formcode", OracleDbType.Varchar2).Value = tcFormcode;
                        loCommand.Parameters.Add("identifier", OracleDbType.Varchar2).Value = tcIdentifier;
                        loCommand.Parameters.Add("linkcode", OracleDbType.Varchar2).Value = kycRefNo;
                        loCommand.ExecuteNonQuery();

                        loTrans.Commit();
                    }
                    else
                    {
                        // A reply that parses but has a blank code still reaches the close below
                        // and returns the empty kycRefNo, so callers must check gcErrormessage as
                        // well as null.
                        loLdcommon.gcErrormessage = "ORA-108303 : Failed to receive request code";
                    }
                }
                else
                {
                    loLdcommon.gcErrormessage = "ORA-108303 : Failed to receive request code";
                }
                //Close Database connection after writing to log table
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return kycRefNo;
            }
            catch (Exception e1)
            {
                int StackTraceLineno = 0;

                if (Regex.IsMatch(e1.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(e1.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(e1.StackTrace.Substring(e1.StackTrace.LastIndexOf(":line ") + 6), out StackTraceLineno);
                    }
                }

                loLdcommon.gcErrormessage = "Error:" + e1.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "|Line No.:" + StackTraceLineno;

                //Rollback all transactions if there is any error
                if (loTrans != null)
                {
                    if (loTrans.Connection != null)
                    {
                        loTrans.Rollback();
                    }
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // Two log entries are written: one with the SQL text, which is empty if the
                // failure came before the insert, and one with the request URL and body, for
                // tracing failures in the HTTP call.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e1.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, tcSql);
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e1.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, kycURL + "|" + reqBody);

                return null;
            }
        }

    }
}
