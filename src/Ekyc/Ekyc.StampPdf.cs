/*
 * Two Ekyc operations share one pattern: each runs on the caller's Oracle connection in
 * loLdcommon.gcConn, builds its SQL from StringTable.Decode entries, and reports failure by
 * setting loLdcommon.gcErrormessage and returning null. getStampPDFDownload reads a REST endpoint
 * and request id from the database, then fetches a document by id. It writes the base64 content of
 * that document to a file under tcFilepath, then stores the bytes and the response metadata
 * through two statements in one transaction. checkDuplicateDPid runs one of two queries, picked by
 * tnAngleselection, to look for rows matching a client, firm, DP code and DP id. Both close the
 * shared connection on every error path, so callers must reopen it before reusing it.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using App.Crypto;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns the success string from entry 1697 when the file is written and both statements
        /// commit, or null on any failure, with the reason in gcErrormessage. The shared connection
        /// is closed on every return after the first check, including success, so the caller cannot
        /// keep using it.
        /// </summary>
        public string getStampPDFDownload(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcClientcode, string tcDocumentID, long tnEkycDocumentno, string tcFilepath, bool tbCalledfromccm = false)
        {
            string lcSql = string.Empty;
            // The connection must already be open. This exit is the only one that leaves the
            // connection state untouched.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // On a 64-bit OS, a 32-bit process is refused. Unlike checkDuplicateDPid, no flag
            // bypasses this check here.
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

            string tccResult = string.Empty;

            try
            {
                DataTable loWalletinfo = new DataTable();
                string tccsignerreqid = string.Empty;
                byte[] bytes = null;
                string RESTUrl = string.Empty;
                #region
                // This query supplies the REST base URL and the signer request id that the HTTP
                // call below needs. Only the first row returned is read.
                lcSql = StringTable.Decode(151615);
                lcSql += StringTable.Decode(151694);
                lcSql += StringTable.Decode(154007);
                lcSql += StringTable.Decode(151937);
                #endregion
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loWalletinfo);
                // Success is judged by the first two characters of gcErrormessage, not by the fill
                // itself. A message shorter than two characters makes Substring throw, and that
                // ends in the catch block.
                if (loLdcommon.gcErrormessage.Substring(0, 2) == StringTable.Decode(12803))
                {
                    if (loWalletinfo.Rows.Count > 0)
                    {
                        // Two columns of the first row become the request URL base and the header
                        // value sent with the download.
                        RESTUrl = Convert.ToString(loWalletinfo.Rows[0][StringTable.Decode(151988)]);
                        tccsignerreqid = Convert.ToString(loWalletinfo.Rows[0][StringTable.Decode(152013)]);
                    }
                    else
                    {
                        // No configuration row means there is nothing to call, so the method stops
                        // with its own message.
                        loLdcommon.gcErrormessage = StringTable.Decode(105725);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                else
                {
                    // The status prefix did not match, so gcErrormessage keeps whatever it already
                    // held and is returned to the caller unchanged.
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                #region
                //****------ Get URL Response -----****
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                // The request URL is the configured base, then a fixed segment, then the caller's
                // document id appended verbatim.
                var RESTWeb = (HttpWebRequest)WebRequest.Create(RESTUrl + StringTable.Decode(154084) + tcDocumentID);
                RESTWeb.ContentType = StringTable.Decode(81435);
                // The signer request id read from the database travels as a custom header on every
                // download.
                RESTWeb.Headers.Add(StringTable.Decode(152967), tccsignerreqid);
                RESTWeb.Method = StringTable.Decode(105241);
                RESTWeb.Accept = StringTable.Decode(81435);
                RESTWeb.KeepAlive = true;
                // The whole response body is read as UTF-8 and then turned into a table, whose
                // first row carries the document fields. A non-success HTTP status makes
                // GetResponse throw, which lands in the catch block.
                string RESTWebResponse; using (var lpReader = new StreamReader(RESTWeb.GetResponse().GetResponseStream(), System.Text.Encoding.UTF8)) RESTWebResponse = lpReader.ReadToEnd();
                DataTable JSONdt = JsonStringToDataTable(RESTWebResponse, false);
                string tsProvidertype = string.Empty;
                #endregion
                // The local and stored file name is composed from the client code and the eKYC
                // document number, with fixed pieces between and after them. It does not depend on
                // the name in the response.
                string filename = tcClientcode + StringTable.Decode(154109) + tnEkycDocumentno.ToString() + StringTable.Decode(154112);
                string sSourceFolder = string.Empty;
                string sFilename = string.Empty;
                string sDataPath = string.Empty;
                // With no rows in the response, bytes stays null and the metadata strings stay
                // empty.
                if (JSONdt.Rows.Count > 0)
                {
                    tsProvidertype = Convert.ToString(JSONdt.Rows[0][StringTable.Decode(152992)]).Trim();
                    sDataPath = Convert.ToString(JSONdt.Rows[0][StringTable.Decode(154121)]).Trim();
                    sSourceFolder = Convert.ToString(JSONdt.Rows[0][StringTable.Decode(154130)]).Trim();
                    // A fixed substring is stripped from the response file name before it is
                    // stored by the second statement.
                    sFilename = Convert.ToString(JSONdt.Rows[0][StringTable.Decode(154141)]).Replace(StringTable.Decode(154156), "").Trim();



                    // The target file is created or overwritten under tcFilepath, joined with a
                    // fixed separator.
                    using (FileStream fs = File.Create(tcFilepath + StringTable.Decode(154177) + filename))
                    {
                        bytes = Convert.FromBase64String(Convert.ToString(JSONdt.Rows[0][StringTable.Decode(154180)]));
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }
                // The same bytes are written to the same path again. If the response had no rows,
                // bytes is null here, WriteAllBytes throws, and the method returns null through
                // the catch block.
                File.WriteAllBytes(tcFilepath + StringTable.Decode(154177) + filename, bytes);

                #region Data Push For eSign Image Apply
                DataTable dtTaskKey = new DataTable();
                // An empty firm number on the session is filled from the first row of a lookup
                // query. If that query finds nothing, the value stays empty.
                string gcFirmnumber = loLdcommon.gcFirmnumber;
                if (gcFirmnumber == string.Empty)
                {
                    lcSql = StringTable.Decode(71632);
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(dtTaskKey);
                    if (dtTaskKey.Rows.Count > 0)
                    {
                        gcFirmnumber = Convert.ToString(dtTaskKey.Rows[0][StringTable.Decode(31053)]);
                    }
                }

                // The downloaded file goes in as a BLOB input parameter, not as text in the SQL.
                OracleParameter oParafile = new OracleParameter(StringTable.Decode(32787), OracleDbType.Blob, ParameterDirection.Input);
                // Both statements below run on this one transaction and only become permanent at
                // Commit.
                OracleTransaction oTrans = loLdcommon.gcConn.BeginTransaction();
                OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
                cmd.Transaction = oTrans;
                const int iModule_Type = 99;
                lcSql = StringTable.Decode(154191);
                // The eKYC document number and the fixed module type 99 are written into the SQL
                // text itself. The firm number, client code and file name are bound as named
                // parameters.
                lcSql = lcSql + StringTable.Decode(154262) + StringTable.Decode(154295) + StringTable.Decode(154334) + tnEkycDocumentno.ToString() + StringTable.Decode(154369) + iModule_Type.ToString() + StringTable.Decode(154410) + StringTable.Decode(154505);
                lcSql += StringTable.Decode(154576);
                lcSql += StringTable.Decode(154886);
                lcSql += StringTable.Decode(154931);
                lcSql += StringTable.Decode(154968);
                lcSql += StringTable.Decode(26820);
                lcSql += StringTable.Decode(155093);
                lcSql += StringTable.Decode(155120);
                lcSql += StringTable.Decode(155316);
                lcSql += StringTable.Decode(155341);
                #endregion

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = lcSql;
                // BindByName matches parameters by name rather than by the order they were added.
                // The second statement relies on this as well.
                cmd.BindByName = true;
                // An ArrayBindCount of 0 keeps ordinary single-row binding.
                cmd.ArrayBindCount = 0; //For script execution
                cmd.Parameters.Clear();
                oParafile.Value = bytes;
                cmd.Parameters.Add(oParafile);
                AddSqlParameter(cmd, "firmnumber", gcFirmnumber);
                AddSqlParameter(cmd, "clientcode", tcClientcode);
                AddSqlParameter(cmd, "filename", filename);
                // The first statement stores the file bytes. The second statement below reuses the
                // same command and transaction.
                cmd.ExecuteNonQuery();

                // The second statement records the document id and the path, folder and file name
                // taken from the response, along with the eKYC document number in the SQL text.
                lcSql = StringTable.Decode(153028);
                lcSql = lcSql + StringTable.Decode(155565) + tnEkycDocumentno.ToString() + StringTable.Decode(155596) + StringTable.Decode(155637);
                lcSql = lcSql + StringTable.Decode(155684);
                lcSql = lcSql + StringTable.Decode(155777) + StringTable.Decode(155842) + StringTable.Decode(155905);
                lcSql += StringTable.Decode(156043);
                lcSql += StringTable.Decode(153292);
                lcSql += StringTable.Decode(17784);
                lcSql += StringTable.Decode(25981);
                lcSql += StringTable.Decode(156082);
                lcSql += StringTable.Decode(26820);
                lcSql += StringTable.Decode(33870);
                lcSql += StringTable.Decode(156472);
                lcSql += StringTable.Decode(27376);
                lcSql += StringTable.Decode(156784);
                // The parameters from the first statement are cleared before binding this
                // statement's own set.
                cmd.Parameters.Clear();
                AddSqlParameter(cmd, "clientcode", tcClientcode);
                AddSqlParameter(cmd, "documentid", tcDocumentID);
                AddSqlParameter(cmd, "datapath", sDataPath);
                AddSqlParameter(cmd, "sourcefolder", sSourceFolder);
                AddSqlParameter(cmd, "filename", sFilename);
                cmd.CommandText = lcSql;
                cmd.CommandType = CommandType.Text;
                cmd.BindByName = true;
                cmd.ArrayBindCount = 0; //For script execution
                int returncode = cmd.ExecuteNonQuery();
                // The commit happens only after both statements succeed. An exception before this
                // point skips it.
                oTrans.Commit();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // This string from entry 1697 is the same one checkDuplicateDPid returns when it
                // finds no match.
                tccResult = StringTable.Decode(1697);
            }
            catch (Exception ex)
            {
                int linenumber = 0;
                // The source line number is recovered from the stack trace: the text after the
                // last marker plus six characters is parsed. If parsing fails, the number stays 0.
                if (Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out linenumber);
                }
                // The message combines the exception text, the method name and the recovered line
                // number.
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + ex.Message + Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + linenumber.ToString();
                // The log entry includes lcSql, the last SQL built before the failure.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Any failure, including file, HTTP and database errors, ends with null after the
                // connection is closed.
                return null;
            }
            return tccResult;

        }
        /// <summary>
        /// The result has three outcomes: null on error, the success string from entry 1697 when no
        /// row matches, or a message naming the match. The connection is closed after a normal
        /// result only when lbShowerror is true.
        /// </summary>
        public string checkDuplicateDPid(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcClientcode, string tcDpid, string tcDpcode, bool lbCalledfromccm = false, bool lbShowerror = false)
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            if (Environment.Is64BitOperatingSystem)
            {
                // lbCalledfromccm lets a 32-bit process on a 64-bit OS through this check.
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }



            string lcSql = string.Empty;
            try
            {
                #region
                // tnAngleselection 1 selects the first query. Any other value, including 0 or
                // negative values, selects the second.
                if (tnAngleselection == 1)
                {
                    lcSql = StringTable.Decode(157036);
                    lcSql = lcSql + StringTable.Decode(157170);
                    lcSql = lcSql + StringTable.Decode(157231) + StringTable.Decode(157294);
                }
                else
                {
                    lcSql = StringTable.Decode(157376);
                    lcSql = lcSql + StringTable.Decode(157646);
                    lcSql = lcSql + StringTable.Decode(157725);
                    lcSql += StringTable.Decode(157806);
                    lcSql += StringTable.Decode(157950);
                    lcSql = lcSql + StringTable.Decode(158126) + StringTable.Decode(158213);
                }
                #endregion


                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Only the second query gets the client code right-padded with spaces to 10
                // characters. For example, "AB12" becomes "AB12" followed by six spaces. Codes of
                // 10 or more characters are passed unchanged.
                AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "clientcode", tnAngleselection == 1 ? tcClientcode : tcClientcode.PadRight(10, ' '));
                AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "firmnumber", loLdcommon.gcFirmnumber);
                AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "dpcode", tcDpcode);
                AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "dpid", tcDpid);
                DataTable dtDuplicateDp = new DataTable();
                loLdcommon.moDataadapter.Fill(dtDuplicateDp);
                string tcResult = string.Empty;
                // Only the first matching row is used, and one of its columns is appended to a
                // message that names the DP id and DP code.
                if (dtDuplicateDp.Rows.Count > 0)
                {
                    tcResult = StringTable.Decode(158306) + tcDpid + StringTable.Decode(158323) + tcDpcode + StringTable.Decode(158340) + Convert.ToString(dtDuplicateDp.Rows[0][StringTable.Decode(158403)]);
                }
                else
                {
                    // No matching row returns the shared success string.
                    tcResult = StringTable.Decode(1697);
                }

                // When lbShowerror is false, the connection stays open so the caller can keep
                // using it.
                if (lbShowerror)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                }

                return tcResult;
            }
            catch (Exception ex)
            {
                // The failure is logged twice: first with only the method name and data source,
                // then below with the full message and SQL.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loLdcommon.gcConn.DataSource, "", "", "", "");
                int linenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out linenumber);
                }
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + ex.Message + Environment.NewLine + StringTable.Decode(1775) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + linenumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                // Null tells the caller that the check itself failed, as distinct from finding a
                // duplicate.
                return null;
            }
        }
    }
}
