/*
 * Queries an external IMPS status-enquiry service for one transaction and returns the service's
 * JSON reply as a DataTable. It reads the endpoint and scheme identifiers from the EKYCPARAM table
 * over the shared connection in loLdcommon, builds a signed JSON body, posts it and parses the
 * response. The caller must open gcConn first. After that check, the method closes the connection
 * on each exit path. Each failure it detects returns null and leaves the reason in gcErrormessage.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;
using System.Data;//To use DataTable object
using Ldcommon;//To Fetch login properties
using Oracle.ManagedDataAccess.Client;//To use Managed client of Oracle
using System.Net;//To Consume API
using System.Text.RegularExpressions;
using System.Reflection;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Both reference numbers must be non-empty. Only tcChantxnrefno goes into the signature,
        /// while both go into the body. Setting lbCalledfromccm to true skips the 32-bit process
        /// check.
        /// </summary>
        public DataTable getIMPSstatusenquiry( ldclasslibrary loLdcommon, string tcChantxnrefno, string tcUsrtxnrefno ,bool lbCalledfromccm = false)
        {
            #region "Declare variables"          
            String lcSql = String.Empty;            
            String lcUrl = String.Empty;
            String lcToken = String.Empty;
            String lcRequest = String.Empty;
            #endregion

            #region Section - 1
            // The method returns here without closing anything, because the connection it would
            // close is not open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database Connection is not open";
                return null;
            }
            #endregion

            #region Added the requirement of DLL used from LDClientEKYCSystem
            // A 32-bit process on a 64-bit OS is rejected unless lbCalledfromccm is true. On a
            // 32-bit OS the check is skipped entirely.
            if (Environment.Is64BitOperatingSystem)//To check whether client using 32Bit or 64Bit machine. FOR Ticket No.53538
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Application is using 32BIT, Contact Norlerix Team";                    
                    if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;                   
                }
            }
            #endregion
            #region Section - 2
            try
            {
                #region Variables validation -2.1
                // Blank or null references stop the call before any database or network work is
                // done.
                if (string.IsNullOrEmpty(tcChantxnrefno))
                {
                    loLdcommon.gcErrormessage = "Chanel TXN Ref no is empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (string.IsNullOrEmpty(tcUsrtxnrefno))
                {
                    loLdcommon.gcErrormessage = "User TXN Ref no is empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                #endregion
                #region MPAY/Validations_Request Table -2.2                
                DataTable loDt = new DataTable();
                DataTable loDtResult = new DataTable();
                String lcSourceSysId = string.Empty;
                String lcCheckerScId = string.Empty;
                String lcMakerScId = string.Empty;
                #region Fetching the required Configuration values from DB -2.2.1                
                // Every parameter row is loaded, and the loop below keeps only the four names it
                // recognises.
                lcSql = "SELECT PARAM_NAME,PARAM_VALUE FROM EKYCPARAM";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDt);
                if (loDt != null && loDt.Rows.Count > 0)
                {
                    foreach (DataRow loDr in loDt.Rows)
                    {
                        // Names are trimmed and upper-cased before the comparison, so a stored
                        // name of " impsenqurl " still matches. If a name appears twice, the later
                        // row overwrites the earlier value. Any other names are ignored.
                        if (Convert.ToString(loDr["PARAM_NAME"]).ToUpper().Trim() == "IMPSENQURL")
                        {
                            lcUrl = Convert.ToString(loDr["PARAM_VALUE"]);
                            continue;
                        }
                        if (Convert.ToString(loDr["PARAM_NAME"]).ToUpper().Trim() == "IMPSENQSOURCESYSID")
                        {
                            lcSourceSysId = Convert.ToString(loDr["PARAM_VALUE"]);
                            continue;
                        }
                        if (Convert.ToString(loDr["PARAM_NAME"]).ToUpper().Trim() == "IMPSSTSENQCHECKERSCID")
                        {
                            lcCheckerScId = Convert.ToString(loDr["PARAM_VALUE"]);
                            continue;
                        }
                        if (Convert.ToString(loDr["PARAM_NAME"]).ToUpper().Trim() == "IMPSSTSENQMAKERSCID")
                        {
                            lcMakerScId = Convert.ToString(loDr["PARAM_VALUE"]);
                            continue;
                        }

                    }
                    #region Validation of the values fetched from the database
                    // All four values are required, and they are checked in this order. The first
                    // missing one sets the message and ends the call.
                    if (string.IsNullOrEmpty(lcUrl))
                    {
                        loLdcommon.gcErrormessage = "URL configuration is missing";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                        
                    }
                    if (string.IsNullOrEmpty(lcSourceSysId))
                    {
                        loLdcommon.gcErrormessage = "Source System configuration is missing";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                       
                    }
                    if (string.IsNullOrEmpty(lcMakerScId))
                    {
                        loLdcommon.gcErrormessage = "Maker Scheme Code configuration is missing";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                       
                    }
                    if (string.IsNullOrEmpty(lcCheckerScId))
                    {
                        loLdcommon.gcErrormessage = "Checker Scheme Code configuration is missing";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                       
                    }
                    #endregion
                }
                else
                {
                    // An empty EKYCPARAM table ends the call here, before the four individual
                    // checks run.
                    loLdcommon.gcErrormessage = "Config values are missing,kindly contact Norlerix team";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                    
                }
                #endregion
                #endregion
                #region Stetting up the variables to generate Signature & Request-2.3.1
                // The transaction type and the scheme-code field are fixed strings. They are used
                // both in the signature input and in the body, so the two must stay in step.
                String lcDummyVariable = "norlerix";
                String lcDummySalt = "YOUR_SALT_HERE";
                String lcParseData = "";
                // The protocol setting belongs to ServicePointManager, so it applies to the whole
                // process and not only to this request.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;//To handle the secure connection. One specific code to be written if security protocol is changed at server side
                // The signature input is the source system id, the checker scheme, the transaction
                // type and the channel reference, joined in that order with no separator.
                // Reordering them or adding a separator changes the token.
                lcParseData = lcSourceSysId.Trim() + lcCheckerScId.Trim() + lcDummyVariable.Trim() + tcChantxnrefno.Trim();
                // The maker scheme code is passed only to signaturechecksum. The body below sends
                // makerScheme as an empty string.
                lcToken = signaturechecksum(lcMakerScId,lcParseData);

                #region The request will be passed in the body, not in URL
                // The JSON is assembled by string concatenation. Values are inserted exactly as
                // trimmed, so quotes or backslashes in them are not escaped.
                lcRequest = "{";
                lcRequest = lcRequest + "\"sourceSystemId\":\"" + lcSourceSysId.Trim() + "\",";
                lcRequest = lcRequest + "\"checkerScheme\":\"" + lcCheckerScId.Trim() + "\",";
                lcRequest += "\"makerScheme\":\"\",";
                lcRequest = lcRequest + "\"transTyp\":\"" + lcDummyVariable.Trim() + "\",";
                lcRequest = lcRequest + "\"chanTxnRefId\":\"" + tcChantxnrefno.Trim() + "\",";
                lcRequest = lcRequest + "\"userTxnRefId\":\"" + tcUsrtxnrefno.Trim() + "\"";
                lcRequest += ",";
                lcRequest = lcRequest + "\"chanTxnSchemeCd\":\"" + lcDummySalt.Trim() + "\",";
                lcRequest = lcRequest + "\"token\":\"" + lcToken.Trim() + "\"";
                #endregion
                lcRequest += "}";
                // The body is encoded as UTF-8 bytes so the stream write below sends exactly the
                // encoded length.
                byte[] lbBytesparam = Encoding.UTF8.GetBytes(lcRequest);

                #endregion
                #region Requesting IMPS CHECKER SCHEME STATUS ENQUIRY using http protocol
                // These ServicePointManager settings are static and affect every later web request
                // in the process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The callback accepts a server certificate only when the platform reports no
                // policy errors. It replaces any process-wide callback that was set before.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(
                delegate (object loSender, System.Security.Cryptography.X509Certificates.X509Certificate loCertificate, System.Security.Cryptography.X509Certificates.X509Chain loChain, System.Net.Security.SslPolicyErrors loPolicyErrors) {
                    return loPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                }
                );
                HttpWebRequest lpRequest = (HttpWebRequest)WebRequest.Create(lcUrl);
                lpRequest.ContentType = "application/json";
                lpRequest.Method = "POST";
                lpRequest.Accept = "application/json";
                // Writing the body through GetRequestStream sends the POST. Disposing the stream
                // finishes the upload before GetResponse is called.
                using (var lpRequestbafSt = lpRequest.GetRequestStream())
                {
                    lpRequestbafSt.Write(lbBytesparam, 0, lbBytesparam.Length);
                    lpRequestbafSt.Close();
                }
                lpRequest.KeepAlive = true;
                
                // GetResponse throws on non-success HTTP status codes, which sends control to the
                // catch block. The whole body is read as UTF-8 text.
                String lcResponse; using (var lpReader = new System.IO.StreamReader(lpRequest.GetResponse().GetResponseStream(), Encoding.UTF8)) lcResponse = lpReader.ReadToEnd();
                // The parsed table is returned as it stands. Any status fields inside it are left
                // for the caller to interpret.
                System.Data.DataTable loDtApiresponse = JsonStringToDataTable(lcResponse, false);
                // The connection is used only for the configuration read, so it is closed before
                // returning the response.
                if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                {
                    loLdcommon.gcConn.Close();
                }
                
                return loDtApiresponse;
                #endregion
            }
            catch (Exception ex)
            {
                // lnLineno stays 0 when no line number can be read from the stack trace.
                int lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6), @"^\d+").Value, out lnLineno);
                    }
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open) //To close connection after process completion
                {
                    loLdcommon.gcConn.Close();
                }
                // The message combines the exception text, the method name and the extracted line
                // number, so callers that show gcErrormessage also see where the failure happened.
                loLdcommon.gcErrormessage = "Error Location-GetIMPSstatusenquiry :" + ex.Message + ". gcErrormessage [Section[2.3.2]" + MethodBase.GetCurrentMethod().Name + ". Local_Ref_Number : " + lnLineno.ToString();
                // The first log entry records the last SQL text, which is the EKYCPARAM query if
                // execution got that far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                // The second log entry records the URL and the request body, including the token,
                // both built before the failure.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "URL : " + lcUrl + "URL : " + lcRequest);
                return null;
            }
            #endregion
        }

    }


}
