/*
 * Sends a document to a remote HTTP stamping service and records the returned document id in the
 * Oracle table fpstamplog. getStampDocumentid first checks the shared connection and its inputs.
 * It then reads the endpoint, key, organisation and wallet from the newest fpstamplog row joined
 * to fpwallet, builds the JSON body with EscapeJsonValue, posts it and parses the reply. Status
 * and error text go back to the caller through loLdcommon.gcErrormessage. Every return path closes
 * loLdcommon.gcConn if it is open, so callers must open the connection before each call.
 */
namespace Ekyc
{
    using System;
    using System.Data;
    using System.Text;
    using System.Net;
    using System.IO;
    using System.Data.Common;
    using System.Net.Security;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using Oracle.ManagedDataAccess.Client;
    using Microsoft.VisualBasic;
    using System.Text.RegularExpressions;

    public partial class Ekyc
    {
        #region
        /// <summary>
        /// Returns null when a precondition fails, the wallet lookup fails or an exception is
        /// thrown. Otherwise it returns the service's response message, even when no document id
        /// came back; in that case gcErrormessage holds the failure text. gcErrormessage is "OK"
        /// only after the log row is inserted and committed. Setting tbCalledfromccm to true skips
        /// the process bitness check.
        /// </summary>
        public string getStampDocumentid(Ldcommon.ldclasslibrary loLdcommon, string tcFormcode, string tcFilename, string tcEmailID, string tcMobile,
            string tcFiledata, string tcClientname, bool tbCalledfromccm = false)
        {
            string lcSql = string.Empty;
            string lcRequestbody = string.Empty;
            string lcurl = string.Empty; ;
            string lcNonce = string.Empty;
            OracleCommand command;
            // The command is created up front but is only used for the insert, after a document id
            // comes back.
            command = loLdcommon.gcConn.CreateCommand();
            OracleTransaction transaction = null;

            // A closed connection is rejected before anything else, so there is nothing to close
            // on this path.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "eSign:001 ";
                return null;
            }
            if (!tbCalledfromccm)
            {
                // On a 64-bit OS, a 32-bit process is refused with the same error code as a closed
                // connection.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "eSign:001 ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
            }
            try
            {
                // Each of these input checks closes the connection before returning, as every
                // other failure path in the method does.
                if (string.IsNullOrEmpty(tcFilename))
                {
                    loLdcommon.gcErrormessage = "eSign:002 Document name cannot be empty.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcFiledata))
                {
                    loLdcommon.gcErrormessage = "eSign:003 Document contents cannot be empty.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                DataTable lcTbl = new DataTable();
                lcurl = "";
                string lcSecretkey = string.Empty;
                string lcOrgid = string.Empty;
                string lcWalletid = string.Empty;

                lcSql = "SELECT fa_url,fa_accesskey,fa_secretkey,fa_orgid,fa_walletid ";
                lcSql += "FROM fpstamplog a INNER JOIN fpwallet b ";
                lcSql += "ON a.fi_walletno = b.fi_walletno ";
                // Takes the wallet from the newest log row (highest fi_logid) for the fixed email
                // number. The endpoint, secret key, org id and wallet id all come from that single
                // row.
                lcSql += "WHERE a.fi_emailno = 706896612252 ORDER BY fi_logid DESC FETCH FIRST 1 ROWS ONLY";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                int rowsaffected = loLdcommon.moDataadapter.Fill(lcTbl);
                // Goes on only when the shared message starts with "OK". Otherwise it returns null
                // and leaves the existing message as it is.
                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                {
                    if (lcTbl.Rows.Count > 0)
                    {
                        lcurl = Convert.ToString(lcTbl.Rows[0]["fa_url"]);
                        lcSecretkey = Convert.ToString(lcTbl.Rows[0]["fa_secretkey"]);
                        lcOrgid = Convert.ToString(lcTbl.Rows[0]["fa_orgid"]);
                        lcWalletid = Convert.ToString(lcTbl.Rows[0]["fa_walletid"]);
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "Unable to fetch details of wallet.";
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


                string lcDocumentid = string.Empty;
                string lcResponsemsg = string.Empty;
                // Only the file-name part is sent, so a path such as "C:\docs\form.pdf" goes out
                // as "form.pdf".
                string lcFilename = Path.GetFileName(tcFilename);
                // The body is assembled by hand. Each value from the caller or the database passes
                // through EscapeJsonValue, so quotes, backslashes and control characters are
                // escaped rather than ending the JSON string.
                lcRequestbody = "{";
                lcRequestbody += "\"companyId\": \"India\",";
                lcRequestbody += "\"documentDetails\": {";
                lcRequestbody = lcRequestbody + "  \"documentName\": \"" + EscapeJsonValue(lcFilename) + "\",";
                lcRequestbody = lcRequestbody + "  \"documentContent\": \"" + EscapeJsonValue(tcFiledata) + "\",";
                lcRequestbody += "  \"signatureCoordinates\": {";
                lcRequestbody = lcRequestbody + "   \"llx\": \"879\",";
                lcRequestbody = lcRequestbody + "   \"lly\": \"170\",";
                lcRequestbody = lcRequestbody + "   \"urx\": \"933\",";
                lcRequestbody = lcRequestbody + "   \"ury\": \"137\",";
                lcRequestbody = lcRequestbody + "   \"pageNo\": \"1\"";
                lcRequestbody += "  },";
                lcRequestbody = lcRequestbody + "  \"signerName\": \"" + EscapeJsonValue(tcClientname) + "\",";
                lcRequestbody = lcRequestbody + "  \"signerEmailid\": \"" + EscapeJsonValue(tcEmailID) + "\",";
                lcRequestbody = lcRequestbody + "  \"signerMobileNumber\": \"" + EscapeJsonValue(tcMobile) + "\",";
                lcRequestbody += "  \"coordinates\": {";
                // llx is the wallet id, and urx is the wallet id with a literal "1" appended, so a
                // wallet id of "25" yields "251".
                lcRequestbody = lcRequestbody + "    \"llx\": \"" + EscapeJsonValue(lcWalletid) + "\",";
                lcRequestbody += "    \"lly\": \"0\",";
                lcRequestbody = lcRequestbody + "    \"urx\": \"" + EscapeJsonValue(lcWalletid) + "1\",";
                lcRequestbody = lcRequestbody + "    \"ury\": \"1\",";
                lcRequestbody = lcRequestbody + "    \"pageNo\": \"1\"";
                lcRequestbody += "  },";
                lcRequestbody = lcRequestbody + "  \"orgid\": \"" + EscapeJsonValue(lcOrgid) + "\"";
                lcRequestbody += " }";
                lcRequestbody += "}";

                byte[] data = Encoding.UTF8.GetBytes(lcRequestbody);
                // These ServicePointManager settings are process-wide and affect every later
                // request in the process, not only this one.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lcurl);
                request.ContentType = "application/json";
                // The secret key from the wallet row is sent as the raw Authorization header
                // value, with no scheme prefix.
                request.Headers.Add("Authorization", lcSecretkey);
                request.Method = "POST";
                request.Accept = "application/json";
                // The body must be written and the stream closed before GetResponse is called.
                // GetResponse throws a WebException on an error status, which ends up in the catch
                // block.
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                request.KeepAlive = true;
                string lcResult; using (var lpReader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8)) lcResult = lpReader.ReadToEnd();
                // Only the first row of the parsed reply is read, for its documentId and
                // responseMsg values.
                DataTable dtPostresult = JsonStringToDataTable(lcResult, false);
                if (dtPostresult.Rows.Count > 0)
                {
                    lcDocumentid = Convert.ToString(dtPostresult.Rows[0]["documentId"]);
                    lcResponsemsg = Convert.ToString(dtPostresult.Rows[0]["responseMsg"]);
                }
                // A blank or whitespace-only document id skips the insert. The response message is
                // still returned, with gcErrormessage set to the failure text.
                if (!string.IsNullOrWhiteSpace(lcDocumentid))
                {
                    command.CommandType = CommandType.Text;
                    // The transaction covers only this one insert; if anything throws after this
                    // point, the catch block rolls it back.
                    transaction = loLdcommon.gcConn.BeginTransaction();
                    command.Transaction = transaction;
                    lcSql = "INSERT INTO fpstamplog (fi_formcode,fa_refid,fa_documentid,fa_responsemessage,";
                    // Apart from the three bound values, the row gets fixed literals: 'P' in the
                    // three status columns, 'C' for log status, zero allocation and wallet
                    // numbers, and the same email number used in the lookup.
                    lcSql += "fa_status,fa_paymentstatus,fa_ccmstatus,fa_logstatus,fi_allocationid,fi_emailno,fi_walletno)";
                    lcSql += "VALUES ";
                    lcSql += "(:formcode,'',:documentid,:responsemsg,";
                    lcSql += "'P','P','P','C',0,706896612252,0)";
                    command.CommandText = lcSql;
                    command.CommandType = CommandType.Text;
                    // BindByName matches :formcode, :documentid and :responsemsg by name rather
                    // than by position, and an ArrayBindCount of 0 keeps this a single-row
                    // execute.
                    command.BindByName = true;
                    command.ArrayBindCount = 0;
                    command.Parameters.Clear();
                    command.Parameters.Add(new OracleParameter("formcode", tcFormcode));
                    command.Parameters.Add(new OracleParameter("documentid", lcDocumentid));
                    command.Parameters.Add(new OracleParameter("responsemsg", lcResponsemsg));
                    int lnResult = command.ExecuteNonQuery();
                    transaction.Commit();
                    loLdcommon.gcErrormessage = "OK";
                }
                else
                {
                    loLdcommon.gcErrormessage = "Could not get document reference from E-kyc.Contact PelviLin Support";
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return lcResponsemsg;
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "Class.vb:"))
                {
                    if (Regex.Match(ex.StackTrace, "Class.vb:").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line ") + 6), out lnLinenumber);
                    }
                }
                loLdcommon.gcErrormessage = ex.Message + Environment.NewLine + " Error in:" + MethodInfo.GetCurrentMethod().Name + " So reference Row :" + lnLinenumber.ToString();
                // The transaction is non-null only if the failure came after BeginTransaction,
                // that is, during the insert or commit.
                if (transaction != null)
                {
                    // If connection still exists, rollback the transaction
                    if (transaction.Connection != null)
                    {
                        transaction.Rollback();
                    }
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Two log entries carry the same message. The first holds the last SQL text; the
                // second holds the request body and URL, so a failed post can be reproduced.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcRequestbody + "," + lcurl + "," + lcNonce);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Returns null or empty input unchanged; when concatenated into the body, a null value
        /// becomes an empty string.
        /// </summary>
        private static string EscapeJsonValue(string tcValue)
        {
            if (string.IsNullOrEmpty(tcValue))
            {
                return tcValue;
            }
            // The builder starts at the input length as its capacity and grows as escapes add
            // characters.
            StringBuilder loBuilder = new StringBuilder(tcValue.Length);
            foreach (char lcChar in tcValue)
            {
                switch (lcChar)
                {
                    case '"':
                        loBuilder.Append("\\\"");
                        break;
                    case '\\':
                        loBuilder.Append("\\\\");
                        break;
                    default:
                        if (lcChar < 0x20)
                        {
                            loBuilder.Append("\\u").Append(((int)lcChar).ToString("x4"));
                        }
                        else
                        {
                            loBuilder.Append(lcChar);
                        }
                        break;
                }
            }
            return loBuilder.ToString();
        }
    }
}
