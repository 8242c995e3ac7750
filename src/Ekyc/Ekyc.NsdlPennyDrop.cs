/*
 * Sends a penny-drop bank account check and reads two master tables over a shared Oracle
 * connection carried by loLdcommon. The penny-drop path reads the endpoint and credentials from
 * EKYCINTGMASTER, signs the joined field values with HMAC-SHA512 keyed by the partner token,
 * builds the JSON body by concatenation, POSTs it and turns the reply into a DataTable. The other
 * two methods run SELECTs on TRADEMASTER and KYCMASTER. Callers must open gcConn first. Each
 * method reports its outcome through gcErrormessage, returns null on failure, and closes the
 * connection on its exits except where getDPMaster is told not to.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Oracle.ManagedDataAccess.Client;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns the parsed reply table, or null with gcErrormessage set. It requires an open
        /// connection and, on a 64-bit OS, a 64-bit process unless lbCalledfromccm is true.
        /// tcChantranid receives the generated request id only on success and stays empty on every
        /// other path.
        /// </summary>
        public DataTable getNSDLpennydropresonse(Ldcommon.ldclasslibrary loLdcommon, string tcBankacnumber, string tcIFSCcode, string tcClientname,string tcMachineIP, out  string tcChantranid, bool lbCalledfromccm = false)
        {
            string lcSQLQuery = string.Empty;
            string lcBankAcctype = string.Empty;
            string lcRequesturl = string.Empty;
            tcChantranid = string.Empty;
            // These checks run before the try block, so failures here are reported but not written
            // to the error log.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1;
                return null;
            }

            // On a 32-bit OS no check is made; on a 64-bit OS a 32-bit process is rejected unless
            // the call comes from ccm.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE205;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {

                // Only the account number and IFSC code are validated. A null client name or
                // machine IP reaches Trim further down and ends in the catch block.
                if (string.IsNullOrEmpty(tcBankacnumber))
                {
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE162327;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;

                }

                if (string.IsNullOrEmpty(tcIFSCcode))
                {
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE162404;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;

                }

                DataTable loEkycintgMaster = new DataTable();
                string lcInputmode = string.Empty;
                string lcEntitytoken = string.Empty;
                string lcPartnertoken = string.Empty;
                // Second-resolution request id, used as reqId and partnerRequestId, inside
                // chanTelTypeCsv, and as the value returned through tcChantranid. Two calls within
                // the same second get the same id.
                string lcRequstid = DateTime.Now.ToString(EKYCCONSTANT.constDatetimeformatddMMyyyyhhmmss);
                string lcTransreletiontype = EKYCCONSTANT.constTransreletiontypelatest;
                string lcMachineipdelimiter = EKYCCONSTANT.constChanteltypedelimiter;
                // This holds the fixed NSDLPENNYDROP code sent as chanTranId, not the request id
                // that goes back to the caller.
                string lcChantranid = EKYCCONSTANT.constNSDlntegratorpennydrop;
                string lcChanrelationcode = EKYCCONSTANT.constChanrelationcode;
                string lcChannelid = EKYCCONSTANT.constChannelid;
                // For IFSC X and request id R this yields "IFSC:X,R".
                string lcChanteltypecsv = EKYCCONSTANT.constChanteltype + tcIFSCcode + "," + lcRequstid;
                // A separate DateTime.Now read, so if the clock ticks between the two reads the
                // timestamp can be one second later than the request id.
                var lcTimestamp = DateTime.Now.ToString(EKYCCONSTANT.constDatetimeformatyyyymmddhhmmss);
                string lcChantranssubtyp = EKYCCONSTANT.constNsdlpennydropchantranssubtyp;
                string lcMachineipcsv = "";

                lcSQLQuery = "SELECT CCODE,CVALUE FROM EKYCINTGMASTER WHERE CCODE IN('Inputmode','Partnerrequestid','Entitytoken','Partnertoken','Pennydropurl')";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLQuery, loLdcommon.gcConn);
                var loIntgmasterDt = loLdcommon.moDataadapter.Fill(loEkycintgMaster);

                if (loEkycintgMaster != null)
                {
                    if (loEkycintgMaster.Rows.Count > 0)
                    {
                        // Codes match case-insensitively after trimming. If a code appears in
                        // several rows, the last row read wins, and codes outside the four handled
                        // here are ignored.
                        foreach (DataRow r in loEkycintgMaster.Rows)
                        {
                            if (Convert.ToString(r[EKYCCONSTANT.constColumnccode]).ToUpper().Trim() == EKYCCONSTANT.constlblInputmode.ToUpper().Trim())
                            {
                                lcInputmode = Convert.ToString(r[EKYCCONSTANT.constColumncvalue]);

                            }
                            else if (Convert.ToString(r[EKYCCONSTANT.constColumnccode]).ToUpper().Trim() == EKYCCONSTANT.constlblEntitytoken.ToUpper().Trim())
                            {
                                lcEntitytoken = Convert.ToString(r[EKYCCONSTANT.constColumncvalue]);

                            }
                            else if (Convert.ToString(r[EKYCCONSTANT.constColumnccode]).ToUpper().Trim() == EKYCCONSTANT.constlblPartnertoken.ToUpper().Trim())
                            {
                                lcPartnertoken = Convert.ToString(r[EKYCCONSTANT.constColumncvalue]);

                            }
                            else if (Convert.ToString(r[EKYCCONSTANT.constColumnccode]).ToUpper().Trim() == EKYCCONSTANT.constlblPennydropurl.ToUpper().Trim())
                            {
                                lcRequesturl = Convert.ToString(r[EKYCCONSTANT.constColumncvalue]);

                            }

                        }

                        // The values are checked in this order (URL, input mode, partner token,
                        // entity token), and only the first missing one is reported.
                        if (string.IsNullOrEmpty(lcRequesturl))
                        {
                            loLdcommon.gcErrormessage = EKYCMSG.MESSAGE105476;
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                            return null;
                        }
                        if (string.IsNullOrEmpty(lcInputmode))
                        {
                            loLdcommon.gcErrormessage = EKYCMSG.MESSAGE163836;

                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                            return null;
                        }

                        if (string.IsNullOrEmpty(lcPartnertoken))
                        {
                            loLdcommon.gcErrormessage = EKYCMSG.MESSAGE105620;
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            return null;
                        }

                        if (string.IsNullOrEmpty(lcEntitytoken))
                        {
                            loLdcommon.gcErrormessage = EKYCMSG.MESSAGE163927;
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            return null;
                        }

                    }
                    else
                    {

                        // No configuration rows at all is reported as API details not configured.
                        loLdcommon.gcErrormessage = EKYCMSG.MESSAGE164042;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;

                    }
                }
                else
                {

                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE164042;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;

                }

                // This changes the process-wide ServicePointManager setting, so it affects every
                // later HttpWebRequest in the AppDomain, not just this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // The string to sign is every trimmed value joined with no separators. The request
                // id appears twice, to match reqId and partnerRequestId, and the fixed acType
                // value is left out. Changing any value or the order changes the signature.
                lcMachineipcsv = lcInputmode.Trim() + lcEntitytoken.Trim() + lcChantranid.Trim() + lcRequstid.Trim() + lcRequstid.Trim() + lcChannelid.Trim()
                       + tcBankacnumber.Trim() + tcClientname.Trim() + tcIFSCcode.Trim() + lcChanteltypecsv.Trim() + lcChanrelationcode.Trim()
                       + tcMachineIP.Trim() + lcMachineipdelimiter.Trim() + lcTransreletiontype.Trim() + lcTimestamp.Trim() + lcChantranssubtyp.Trim();


                // generate the signature
                string machineIPsignature = signaturechecksum(lcPartnertoken, lcMachineipcsv);




                // The body is assembled by hand. The root holds inputMode through
                // partnerRequestId, then channelDetails, which contains ridElecBlock with
                // bankDetails, then the signature members. Values are inserted without JSON
                // escaping, so a quote or backslash in any of them yields invalid JSON.
                lcBankAcctype = "{";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenInputmode + EKYCCONSTANT.constChanteltypedelimiter + "" + lcInputmode.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenentitytoken + EKYCCONSTANT.constChanteltypedelimiter + "" + lcEntitytoken.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenacType;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchantranid + EKYCCONSTANT.constChanteltypedelimiter + "" + lcChantranid.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenreqid + EKYCCONSTANT.constChanteltypedelimiter + "" + lcRequstid.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenPartnerrequestid + EKYCCONSTANT.constChanteltypedelimiter + "" + lcRequstid.Trim() + "" + EKYCCONSTANT.constChanteltypeclosedelimiter;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchanneldetails;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchanteltypecsv + EKYCCONSTANT.constChanteltypedelimiter + "" + lcChanteltypecsv.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchanrelationcode + EKYCCONSTANT.constChanteltypedelimiter + "" + lcChanrelationcode.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokeninqmachineip + EKYCCONSTANT.constChanteltypedelimiter + "" + tcMachineIP.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenridelecblock;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenbankdetails;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchanid + EKYCCONSTANT.constChanteltypedelimiter + "" + lcChannelid.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenbnkactnum + EKYCCONSTANT.constChanteltypedelimiter + "" + tcBankacnumber.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenClientname + EKYCCONSTANT.constChanteltypedelimiter + "" + tcClientname.Trim() + "" + EKYCCONSTANT.constChanteltypeclosedelimiter;
                // ifscCode and timestamp are the last members of their objects, so they close with
                // a bare quote and no comma before the "}," that follows.
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenIFSCcode + EKYCCONSTANT.constChanteltypedelimiter + "" + tcIFSCcode.Trim() + "\"";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenblockclose;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenridelimiter + EKYCCONSTANT.constChanteltypedelimiter + "" + lcMachineipdelimiter.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokentransreletiontype + EKYCCONSTANT.constChanteltypedelimiter + "" + lcTransreletiontype.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokentimestamp + EKYCCONSTANT.constChanteltypedelimiter + "" + lcTimestamp.Trim() + "\"";
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenblockclose;
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenchantranssubtyp + EKYCCONSTANT.constChanteltypedelimiter + "" + lcChantranssubtyp.Trim() + "" + EKYCCONSTANT.constChanteltypecommadelimiter + "";
                // The signature is Base64 text and so needs no escaping; the matching-scheme
                // fragment closes it and adds the last member.
                lcBankAcctype = lcBankAcctype + "\n  " + EKYCCONSTANT.constendtokenridelecsignature + EKYCCONSTANT.constChanteltypedelimiter + "" + machineIPsignature.Trim() + "" + EKYCCONSTANT.constendtokenridelecmatchingscheme;
                lcBankAcctype = lcBankAcctype + "\n" + EKYCCONSTANT.constendtokenridelecmatchingncurl;
                //  Encoding instance for byte[]
                var encoder = System.Text.Encoding.UTF8;

                // create the byte[]
                var reqBytes = encoder.GetBytes(lcBankAcctype);
                // With Expect100Continue the client sends an Expect: 100-continue header and waits
                // for the server's interim reply before sending the body.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // init the HttpWebRequest object ans set the content type and other properties
                var request = (HttpWebRequest)WebRequest.Create(lcRequesturl);
                request.ContentType = EKYCCONSTANT.constContenttypejson;
                request.Method = EKYCCONSTANT.constPost;
                request.Accept = EKYCCONSTANT.constContenttypejson;

                // get the request stream and write the bytes
                var dataStream = request.GetRequestStream();
                dataStream.Write(reqBytes, 0, reqBytes.Length);
                // Closing the request stream completes the body before GetResponse is called.
                dataStream.Close();

                // mark as a keep-alive request
                request.KeepAlive = true;



                // declare empty response code
                string lcResponseresult = string.Empty;

                // set up a response and read the result to a string 
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // set up a stream, by passing the response stream 
                    // and the UTF8 encoding
                    using (var stream = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        // read the stream to the end into a string
                        lcResponseresult = stream.ReadToEnd();
                    }
                }

                // The connection is closed only after the reply has been received, even though no
                // database work happens after the configuration read.
                DataTable ResponseApr = JsonStringToDataTable(lcResponseresult,false);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                tcChantranid = lcRequstid;

                return ResponseApr;



            }
            catch (Exception ex)
            {

                int errorline = 0;
                // The first "line N" in the stack trace gives the reported error line. Stack
                // traces without line information leave it at 0.
                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    Match match = Regex.Match(ex.StackTrace, @"line (\d+)");
                    if (match.Index > 0)
                    {
                        errorline = Convert.ToInt32(match.Groups[1].Value);
                    }
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The message combines the exception text, this method's name and the extracted
                // line.
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE4323 + ex.Message + EKYCMSG.MESSAGE7509
                    + System.Reflection.MethodBase.GetCurrentMethod().Name + EKYCMSG.MESSAGE7530 + errorline.ToString();

                // The entry is logged twice: the first call carries the configuration SQL and the
                // second the request URL, so both can be recovered from the log.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQLQuery);
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace,
               loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcRequesturl);
                return null;

            }

        }

        /// <summary>
        /// Returns the Base64 text of HMAC-SHA512 over the UTF-8 bytes of checksum, keyed by the
        /// UTF-8 bytes of secretkey. The 64-byte hash always encodes to 88 characters ending in
        /// "==". On an exception it returns an error message instead, and both outcomes are plain
        /// strings.
        /// </summary>
        public string signaturechecksum(string secretkey, string checksum)
        {
            try
            {
                using (HMACSHA512 hmac = new HMACSHA512())
                {
                    // The parameterless constructor creates a random key, which this assignment
                    // replaces, so the result depends only on secretkey and checksum.
                    hmac.Key = System.Text.Encoding.UTF8.GetBytes(secretkey);
                    return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(checksum)));
                }
            }

            catch (Exception ex)
            {

                int errorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    Match match = Regex.Match(ex.StackTrace, @"line (\d+)");
                    if (match.Index > 0)
                    {
                        errorline = Convert.ToInt32(match.Groups[1].Value);
                    }
                }


                // A null key or input, for example, lands here; the returned text carries the
                // message, the inner exception and the extracted line.
                return EKYCMSG.MESSAGE4323 + ex.Message + EKYCMSG.MESSAGE1815 + ex.InnerException?.ToString()
                    + EKYCMSG.MESSAGE164880 + errorline.ToString();
            }


        }
        /// <summary>
        /// Reads TRADEMASTER rows for the current firm (gcFirmnumber), optionally narrowed to one
        /// DP id. tbShowerror also controls the connection. When true, the connection is closed on
        /// the empty and success paths and "Data not available" is set when no rows match. When
        /// false, the connection is left open and an empty result returns null without setting a
        /// message.
        /// </summary>
        public DataTable getDPMaster(Ldcommon.ldclasslibrary loLdcommon, string tcDpid, bool tbShowerror=true, bool lbCalledfromccm = false)
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1;
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE205;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            DataTable loResult = new DataTable();
            try
            {
              
                // Oracle folds unquoted aliases to upper case, so the DataTable columns are named
                // CDPTYPE, CDPDESCRIPTION, CPINCODE and CFIRMNUMBER, whatever casing is written
                // here.
                string lcSQLQuery = ("SELECT CDPTYPE as CDPtype,CDPID,CBANKDPMAPLNO,CPRINCDP,CDESC as  CDPDESCRIPTION,CDPSNAME,CADDRESS1,CADDRESS2,CADDRESS3,CCITY,CCOUNTRY,CREGION,CSTATE,CZIP as  CPINCODE,CBRANCH,");
                lcSQLQuery = lcSQLQuery +   ("CTELNO1, CTELNO1STD, CTELEXT1, CTELNO2, CTELNO2STD, CTELEXT2, CFAXNO, CFAXSTD, CCONTACTPERSON, CCONTACTDESGN, CCONTACTTELNO, CCONTACTTELSTD, CEMAILID, CWEBSITE, DRENEWAL, CTYPEIDE, CNSDLIBTSERVICE, CGUARANTORNAME, CGUARANTORDESGN,");
                lcSQLQuery = lcSQLQuery +   ("CGUARANTORTAX, CGUARANTORADDRESS, CGUARANTORREGION, CGUARANTORCITY, CGUARANTORSTATE, CGUARANTORCOUNTRY, CGUARANTORTELNO, CGUARANTORFAXNO, CGUCORPGOVT, MLOGO, CBANNER, CREGDOCTYPE, MREGDOCCOPY,");
                lcSQLQuery = lcSQLQuery +   ("CBSENEWTRDMBR, CNSDLNEWTRDMBR, CNSDLCINCERTNO, CSDFVATNVARTNO, CSDFTIN,CSDFSERVTAXNO, DSEBIREG, CCURSTATUS, CSEBIAPPROVE,CSEBIREGNO, MDP, MSDF,CFIRMNO AS CFIRMNUMBER FROM TRADEMASTER WHERE  CFIRMNO = :cFirmno");
                // A null, empty or whitespace DP id adds no filter and returns every DP of the
                // firm.
                if (!string.IsNullOrWhiteSpace(tcDpid))
                {
                    lcSQLQuery = lcSQLQuery + " AND  CDPID = :cDpid";

                }

                        OracleCommand loDpCommand = new OracleCommand(lcSQLQuery, loLdcommon.gcConn);
                        // ODP.NET binds parameters by position by default; binding by name lets
                        // the optional :cDpid be added without caring about order.
                        loDpCommand.BindByName = true;
                        loDpCommand.Parameters.Add(new OracleParameter("cFirmno", loLdcommon.gcFirmnumber));
                        if (!string.IsNullOrWhiteSpace(tcDpid))
                            loDpCommand.Parameters.Add(new OracleParameter("cDpid", tcDpid));
                        loLdcommon.moDataadapter = new OracleDataAdapter(loDpCommand);
                        var loHolderDt = loLdcommon.moDataadapter.Fill(loResult);
                        if (loResult.Rows.Count ==0)
                        {
                        if (tbShowerror)
                        {
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            loLdcommon.gcErrormessage = EKYCMSG.MESSAGE70552;
                        }
                            return null;
                        }

                        // With tbShowerror false the connection stays open after a successful
                        // read, so the caller has to close it.
                        if (tbShowerror && loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                // Even on success gcErrormessage is overwritten, for example with "No. of Rows: 3"
                // when three rows match.
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1697 + loResult.Rows.Count.ToString();
                        return loResult;
             
            }
            catch (Exception ex)
            {
                int errorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    Match match = Regex.Match(ex.StackTrace, @"line (\d+)");
                    if (match.Index > 0)
                    {
                        errorline = Convert.ToInt32(match.Groups[1].Value);
                    }
                }

                // MESSAGE1775 already starts with a newline, so adding another one here leaves a
                // blank line before the function name.
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1728 + ex.Message + Environment.NewLine
                    + EKYCMSG.MESSAGE1775 + System.Reflection.MethodBase.GetCurrentMethod().Name + EKYCMSG.MESSAGE36914 + errorline.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The query text is not passed to the log here, unlike in the other two methods.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                return null;
            }
        }
        /// <summary>
        /// Returns the KYCMASTER proof rows flagged with LOKRA1 = 1, ordered by nSERIAL, and only
        /// those with cbroad 'A' when lbOnlyCKycproof is true. Every return after the query closes
        /// the connection, and zero rows yield null with "Data not available".
        /// </summary>
        public DataTable getKraAddressProof(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false, bool lbOnlyCKycproof = false)
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1;
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE205;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            string lcSQLQuery = string.Empty;
            DataTable loResult = new DataTable();
            try
            {
                // The mixed-case aliases come back upper-cased (CDESCRIPTION, CAPPLY, CDOCTYPE,
                // CBROAD) because they are unquoted.
                lcSQLQuery = " SELECT CDESC as cDescription,CAPPLY as cApply,CDOCTYPE as cDocType,cBROAD as cBroad";
                lcSQLQuery = lcSQLQuery +   " FROM KYCMASTER WHERE LOKRA1 = 1";

                if (lbOnlyCKycproof)
                {
                    lcSQLQuery = lcSQLQuery + ("  AND cbroad ='A'");
                }

                // Ordering by nSERIAL gives a stable order for display lists built from this
                // table.
                lcSQLQuery = lcSQLQuery +   " ORDER BY nSERIAL ";
             
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLQuery, loLdcommon.gcConn);
                var loHolderDt = loLdcommon.moDataadapter.Fill(loResult);
                if (loResult.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    loLdcommon.gcErrormessage = EKYCMSG.MESSAGE70552;
                    return null;
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // On success the caller reads the row count from gcErrormessage, for example "No.
                // of Rows: 5".
                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1697 + loResult.Rows.Count.ToString();
                return loResult;
            }
            catch (Exception ex)
            {
                int errorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    Match match = Regex.Match(ex.StackTrace, @"line (\d+)");
                    if (match.Index > 0)
                    {
                        errorline = Convert.ToInt32(match.Groups[1].Value);
                    }
                }

                loLdcommon.gcErrormessage = EKYCMSG.MESSAGE1728 + ex.Message + Environment.NewLine
                    + EKYCMSG.MESSAGE1775 + System.Reflection.MethodBase.GetCurrentMethod().Name + EKYCMSG.MESSAGE36914 + errorline.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The SQL text is logged with the error so the exact query, including the optional
                // cbroad filter, can be seen.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQLQuery);
                return null;
            }
        }
    }
}
