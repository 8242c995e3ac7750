/*
 * Checks a supplied number against a remote service, and compares two image files through another
 * remote service, using settings read from agencymst over the shared Oracle connection held by
 * loLdcommon. pancheckwithAPI reads the service URL, certificate serial, encrypted password, agent
 * type and signature mode. It decrypts the password with Decrypt, builds a detached CMS signature
 * over "userid|number", posts it as a form, then parses the pipe-separated reply. Error codes in
 * the reply are translated through errortable. Both public methods report failure by returning
 * null and writing text to loLdcommon.gcErrormessage, and most exits close the shared connection,
 * so callers must reopen it before the next database call.
 */
using System;
using System.Text;
using Oracle.ManagedDataAccess.Client;

namespace Ekyc
{
    public partial class Ekyc
    {
      /// <summary>
        /// This method will check pan from API
        /// </summary>
        public String pancheckwithAPI(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, String tcPannumber, bool lbCalledfromccm)
        {

            // Declared outside the try so the catch block can pass the last SQL text to
            // WriteToErrorLog.
            String lcSQL = string.Empty;
            System.Data.DataTable loDataTable = new System.Data.DataTable();
            try
            {         
                //test if Connection is open 
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open) { loLdcommon.gcErrormessage = "Database connection is not open."; return null; }

                // The bitness check only applies on a 64-bit OS. There, a 32-bit process is
                // rejected unless lbCalledfromccm is true, which skips the check entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess && !lbCalledfromccm)

                    {
                        loLdcommon.gcErrormessage = "This application must run as a 64-bit process on a 64-bit operating system.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }

                }

                loDataTable = new System.Data.DataTable();
                String lcVasLibCode = String.Empty;
                String lcSerialnumber = String.Empty;
                String lcUserid = String.Empty;
                String lcPassword = String.Empty;
                String lcAgentType = String.Empty;
                String lcUseDigitalSignature = "NO";
                Boolean lbisEmibs = false;
                String lcresponsedMessage = String.Empty;

                // Each column is wrapped in nvl so that database nulls come back as defaults.
                // lcdigitalsignature defaults to "NO", which steers the code to the .p12 file
                // branch below.
                lcSQL = "SELECT ";
                lcSQL += "nvl(vaslibrarycode, '')as vaslibrarycode,";
                lcSQL += "nvl(gccaadnumber, '') as gccaadnumber,";
                lcSQL += "nvl(gclanid, '') AS gclanid,";
                lcSQL += "nvl(esignpassword, '') as  esignpassword,";
                lcSQL += "nvl(gauncertificatepath, '') as gauncertificatepath,";
                lcSQL += "nvl(gcgstnumber, '') as gcgstnumber,";
                lcSQL += "nvl(lcdigitalsignature,'NO') as lcdigitalsignature,";
                // gnlcUseEzi is selected but never read in this method.
                lcSQL += "CASE WHEN nvl(lceziapplogin,1)=0 THEN 1 ELSE 0 END AS gnlcUseEzi";
                lcSQL += " FROM  agencymst";


                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);
                // Only the first row of agencymst is used. If the table is empty, every setting
                // keeps its empty default, and lcUseDigitalSignature stays "NO".
                if (loDataTable.Rows.Count > 0)
                {
                    lcVasLibCode = Convert.ToString(loDataTable.Rows[0]["vaslibrarycode"]);
                    lcSerialnumber = Convert.ToString(loDataTable.Rows[0]["gccaadnumber"]);
                    lcUserid = Convert.ToString(loDataTable.Rows[0]["gclanid"]);
                    // The stored password is Base64 text that Decrypt turns back into the plain
                    // certificate password. A malformed value throws and ends up in the catch
                    // block.
                    lcPassword = Decrypt(Convert.ToString(loDataTable.Rows[0]["esignpassword"]), "ekyccertificate");
                    lcAgentType = Convert.ToString(loDataTable.Rows[0]["gauncertificatepath"]);
                    lcUseDigitalSignature = Convert.ToString(loDataTable.Rows[0]["lcdigitalsignature"]);
                }
                AppDomain gcCurrentDirectory = System.AppDomain.CurrentDomain;
                String BaseDirectory = gcCurrentDirectory.BaseDirectory.ToString();

                String gcVasLibraryCode = lcVasLibCode;
                String gcUserId = lcUserid;
                // Trimming here means the signed payload and the posted gcPanNumber field hold the
                // same text.
                String gcPanNumber = tcPannumber.Trim();
                String gcXmlString = "";
                String gcAgentType = lcAgentType;
                // These ASCII bytes of "userid|number" are the content that gets signed. Because
                // the SignedCms is built as detached, the encoded output carries only the
                // signature, and the server must rebuild the same string from the posted gcUserId
                // and gcPanNumber fields to verify it.
                Byte[] gcXmlBytes = Encoding.ASCII.GetBytes(gcUserId + "|" + gcPanNumber);
                System.Security.Cryptography.X509Certificates.X509Certificate2 Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
                // The value must be exactly "YES" (case-sensitive) to use a certificate from the
                // current user's personal store. Any other value uses vaslibrary.p12 from the
                // application folder.
                if (lcUseDigitalSignature == "YES")
                {
                    System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.My, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                    store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                    System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificateList = store.Certificates;
                    string keyName = string.Empty;
                    foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert in certificateList)
                    {
                        keyName += cert.Issuer + "\r\n" + cert.SerialNumber + "\r\n\r\n";
                    }
                    // Looks up the certificate by the serial held in gccaadnumber, including
                    // certificates that are not valid (the last argument is false). keyName, built
                    // just above, is not used afterwards.
                    System.Security.Cryptography.X509Certificates.X509Certificate2Collection certListByserial = certificateList.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindBySerialNumber, lcSerialnumber, false);
                    if (certListByserial.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "No Digital Certificate of Serializable Number : " + lcSerialnumber;
                        return null;
                    }
                    Cert = certListByserial[0];
                    // Sets the PIN on the private key before signing, so that ComputeSignature can
                    // use the key without prompting.
                    global::Ekyc.MyCertificatePin.X509Certificate2Extension.SetPinForPrivateKey(Cert, lcPassword);
                System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(gcXmlBytes), true);
                System.Security.Cryptography.Pkcs.CmsSigner cmsSigner = new System.Security.Cryptography.Pkcs.CmsSigner(System.Security.Cryptography.Pkcs.SubjectIdentifierType.IssuerAndSerialNumber, Cert);
                if (lcUseDigitalSignature == "YES")
                {
                    cmsSigner.IncludeOption = System.Security.Cryptography.X509Certificates.X509IncludeOption.EndCertOnly;
                }
                // Passing false as the second argument lets signing proceed without prompting for
                // a PIN.
                signedCms.ComputeSignature(cmsSigner, false);
                gcXmlBytes = signedCms.Encode();
                // Base64 keeps the binary CMS blob as text, and UrlEncode below escapes its '+',
                // '/' and '=' characters for the form body.
                gcXmlString = System.Convert.ToBase64String(gcXmlBytes);
                }
                else
                {
                    // The .p12 file is opened from the application base directory with the same
                    // decrypted password. If the file is absent, the method returns null without
                    // closing the connection.
                    String lcFileName = BaseDirectory + "\\vaslibrary.p12";
                    if (!System.IO.File.Exists(lcFileName))
                    { loLdcommon.gcErrormessage = "This Binary Folder doesn't contains vaslibrary certificate so digital Signature cannon't  performed :" + BaseDirectory; return null; }
                    Cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(lcFileName, lcPassword);
                    System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(gcXmlBytes), true);
                    System.Security.Cryptography.Pkcs.CmsSigner cmsSigner = new System.Security.Cryptography.Pkcs.CmsSigner(System.Security.Cryptography.Pkcs.SubjectIdentifierType.IssuerAndSerialNumber, Cert);
                    if (lcUseDigitalSignature == "YES")
                    {
                        cmsSigner.IncludeOption = System.Security.Cryptography.X509Certificates.X509IncludeOption.EndCertOnly;
                    }
                    signedCms.ComputeSignature(cmsSigner, false);
                    gcXmlBytes = signedCms.Encode();
                    gcXmlString = System.Convert.ToBase64String(gcXmlBytes);
                }
                // These ServicePointManager settings are process-wide. The later assignments
                // before GetRequestStream replace these ones, so TLS 1.2 alone is in effect when
                // the request is sent.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAnyServerCertificate);
                // gcVasLibraryCode holds the vaslibrarycode column and is used directly as the
                // request URL.
                var httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(gcVasLibraryCode);
                // gcUserId, gcPanNumber and agenttype go into the form body without URL encoding.
                // Only gcXmlString is encoded.
                String urlparam = "gcUserId=" + lcUserid + "&gcPanNumber=" + gcPanNumber.Trim();
                urlparam = urlparam + "&agenttype=" + gcAgentType.Trim();
                urlparam = urlparam + "&gcXmlString=" + System.Web.HttpUtility.UrlEncode(gcXmlString);

                Byte[] postBytes = Encoding.ASCII.GetBytes(urlparam);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is set from the character count. This equals postBytes.Length
                // because the body is encoded as ASCII with one byte per character.
                httpRequest.ContentLength = urlparam.Length;
                // The same certificate that signed the payload is also offered as the TLS client
                // certificate.
                httpRequest.ClientCertificates.Add(Cert);

                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(AcceptAnyServerCertificate);
                using (var sw = httpRequest.GetRequestStream()) { sw.Write(postBytes, 0, postBytes.Length); }
                
                // GetResponse throws on HTTP error statuses, which sends control to the catch
                // block rather than the error-table lookup below.
                String response; using (var lpReader = new System.IO.StreamReader(httpRequest.GetResponse().GetResponseStream())) response = lpReader.ReadToEnd();

                 // A limit of -1 means no limit on the split. For example, a reply with ten '|'
                 // separators yields the eleven fields that the next check requires.
                 String[] lcSplitresponse = Microsoft.VisualBasic.Strings.Split(response, "|", -1, Microsoft.VisualBasic.CompareMethod.Binary);

                if (lcSplitresponse.Length == 11)
                {
                    String firstReturn = "";
                    String fourthReturn = "";
                    String fifthReturn = "";
                    String secondReturn = "";
                    String lcsecondData = "";
                    String lcfirstData = "";
                    // Field 0 equal to "Y" marks success. For a reply [Y, a, C01, d3, d4, d5, …],
                    // the method returns "Y|<gccity for C01, or C01 itself>|d4|d5|d3".
                    if ((lcresponsedMessage = lcSplitresponse[0].Trim()) == "Y")
                    {
                        lbisEmibs = true;
                        firstReturn = lcSplitresponse[2].Trim();
                        fifthReturn = lcSplitresponse[3].Trim();
                        fourthReturn = lcSplitresponse[4].Trim();
                        secondReturn = lcSplitresponse[5].Trim();
                        loLdcommon.gcErrormessage = "";
                        loDataTable = new System.Data.DataTable();
                        // Field 2 is treated as a city_code key. When facttabl has a match, its
                        // gccity text replaces the raw code in the result.
                        lcSQL = "select gccity from facttabl where city_code=:p1";
                        OracleCommand loCommand = new OracleCommand(lcSQL, loLdcommon.gcConn);
                        loCommand.Parameters.Add(new OracleParameter("p1", firstReturn));
                        loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                        loLdcommon.moDataadapter.Fill(loDataTable);
                        if (loDataTable.Rows.Count > 0)
                        {
                            lcfirstData = Convert.ToString(loDataTable.Rows[0]["gccity"]);                           
                            lcsecondData = lcfirstData + "|" + fourthReturn + "|" + secondReturn + "|" + fifthReturn;
                        }
                        else
                        {
                            lcsecondData = firstReturn + "|" + fourthReturn + "|" + secondReturn + "|" + fifthReturn;
                        }


                        // This success path closes the shared connection before returning, as the
                        // other normal exits do.
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                        return "Y" + "|" + lcsecondData;

                    }

                    lbisEmibs = false;
                    // When an 11-field reply does not start with "Y", the whole reply, not just
                    // field 0, has its HTML tags and &nbsp; stripped. The remaining text is used
                    // as the error code to look up.
                    lcresponsedMessage = System.Text.RegularExpressions.Regex.Replace(response, @"<[^>]+>|&nbsp;", "");
                }
                else
                {
                    lbisEmibs = false;
                    // Replies with a field count other than 11 are handled the same way: markup is
                    // stripped and the text is used as the lookup key.
                    lcresponsedMessage = System.Text.RegularExpressions.Regex.Replace(response, @"<[^>]+>|&nbsp;", "");

                }

                if (!lbisEmibs)
                {
                    loDataTable = new System.Data.DataTable();
                    // The stripped reply text is matched exactly against errcode. Any leftover
                    // whitespace or extra text means no row matches, and the fallback message
                    // below is used.
                    lcSQL = "select gcErrormsg as ERRORMSG from errortable where errcode=:p1";
                    OracleCommand loCommand = new OracleCommand(lcSQL, loLdcommon.gcConn);
                    loCommand.Parameters.Add(new OracleParameter("p1", lcresponsedMessage));
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    loLdcommon.moDataadapter.Fill(loDataTable);
                    String lcmsg = String.Empty;
                    if (loDataTable.Rows.Count > 0)
                    {
                        lcmsg = Convert.ToString(loDataTable.Rows[0]["ERRORMSG"]);
                        loLdcommon.gcErrormessage = "ERROR: " + lcmsg;
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = " ERROR: Cannont Connect with vasLibrary. Server given the response but not able to give proper error: " + lcresponsedMessage;
                    }

                }

                // Failure paths reach this point and return null with gcErrormessage already set.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }

            catch (Exception loException)
            {

                int lnline = 0;

                // Pulls a position number from the stack trace. It takes the text after the last
                // ":line " and parses it. If anything follows the digits, TryParse fails and
                // lnline stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, "line [1-9]"))
                {
                    try
                    {

                        if (System.Text.RegularExpressions.Regex.Match(loException.StackTrace, "line [1-9]").Index > 0)
                        {
                            int.TryParse(loException.StackTrace.Substring(loException.StackTrace.LastIndexOf(":line ") + 6), out lnline);
                        }
                    }
                    catch (Exception)
                    {
                        lnline = 0;
                    }

                }
                // The message built here is both returned to the caller through gcErrormessage and
                // passed to WriteToErrorLog along with the user, IP and last SQL.
                loLdcommon.gcErrormessage = ("Error message: ") + loException.Message + Environment.NewLine + ("Error in: ") + System.Reflection.MethodBase.GetCurrentMethod().Name + (". Line Number : ") + lnline.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSQL);
                return null;

            }

        }
        /// <summary>
        /// This method is used to decrypt an encrypted string
        /// </summary>
        public static string Decrypt(string toDecrypt, string CryptingKey)
        {
            byte[] key;
            byte[] Results;
            // Despite its name, TDESKey holds the Base64-decoded ciphertext, not a key.
            byte[] TDESKey = Convert.FromBase64String(toDecrypt);

            //Calculates an MD5 hash value
            System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The 16-byte MD5 hash of CryptingKey becomes the TripleDES key. With 16 bytes, the
            // first 8 bytes are reused as the third key part.
            key = MD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(CryptingKey));
            MD5.Clear();

            //decrypts the string
            System.Security.Cryptography.TripleDESCryptoServiceProvider TDESAlgorithm = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = key;
            // ECB mode with PKCS7 padding, and no IV, must match the settings used when the value
            // was encrypted, or TransformFinalBlock throws on bad padding.
            TDESAlgorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
            TDESAlgorithm.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            Results = TDESAlgorithm.CreateDecryptor().TransformFinalBlock(TDESKey, 0, TDESKey.Length);

            TDESAlgorithm.Clear();
            // The decrypted bytes are read as UTF-8 text.
            return System.Text.Encoding.UTF8.GetString(Results);
        }

        /// <summary>
        /// This method is used to validate the SSL certificate
        /// </summary>
        private bool AcceptAnyServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors SslPolicyError)
        {
            // Accepts the server certificate only when the platform reports no SSL policy errors,
            // which is the same as the default validation result.
            return SslPolicyError == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Validates two image files under tcFilepath and posts them as multipart data to the
        /// service, using the gclanid value as the URL. On success it returns "Image Score :
        /// &lt;Response&gt;/&lt;average&gt;". On failure it returns null with gcErrormessage set.
        /// Unlike pancheckwithAPI, it does not check the connection state first and does not write
        /// to the error log.
        /// </summary>
        public String ImageComparewithAPI(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, String tcFilepath, String tcImageFile1, String tcImageFile2)
        {

            try
            {
                System.Data.DataTable loDataTable = new System.Data.DataTable();
                String lcString = string.Empty;
                String lcSQL = string.Empty;
                String lcLanid = string.Empty;
                String lcVasLibCode= string.Empty;
                // gclanid is used below as the POST URL, and vaslibrarycode is sent as the "id"
                // header.
                lcSQL = "SELECT agencymst.gclanid , nvl(agencymst.vaslibrarycode,'') as vaslibrarycode from agencymst";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);
                if (loDataTable.Rows.Count > 0)
                {
                    lcLanid = Convert.ToString(loDataTable.Rows[0]["gclanid"]);
                    lcVasLibCode = Convert.ToString(loDataTable.Rows[0]["vaslibrarycode"]);
                }

                // The missing-setting message is added only when both gclanid and vaslibrarycode
                // are blank.
                if (string.IsNullOrWhiteSpace(lcLanid))
                {
                    if (string.IsNullOrWhiteSpace(lcVasLibCode))
                    {
                        lcString += "No LanId has been Assigned for this Firm, Please Assign and Come.~";
                    }
                }


                // Problems are collected into lcString as messages ending in '~', so the user sees
                // every failed check at once instead of only the first.
                String FileRepository1 = tcFilepath + "\\" + tcImageFile1;
                String FileRepository2 = tcFilepath + "\\" + tcImageFile2;
                System.IO.FileInfo loFile1 = new System.IO.FileInfo(FileRepository1);
                // Length / 1024 is integer division on long, so fractions are dropped before the
                // value becomes a double. For example, a 10239-byte file gives 9 and fails the 10
                // KB check. A missing file throws here and goes to the catch block.
                double lnFile1size = loFile1.Length / 1024;
                System.IO.FileInfo loFile2 = new System.IO.FileInfo(FileRepository2);
                double lnFile2size = loFile2.Length / 1024;
                if (lnFile1size < 10)
                {
                    lcString += "Image Dimension must be 10 KB You Have Uplaoded the Firm Image File of Size less than 10 KB .~";
                }

                if (lnFile2size < 10)
                {
                    lcString += "Image Dimension must be 10 KB You Have Uplaoded the Individual Image File of Size less than 10 KB .~";
                }

                // Both images are loaded even if a size check has already failed. A file that is
                // not a readable image throws and ends in the catch block.
                System.Drawing.Image loImage1 = System.Drawing.Image.FromFile(FileRepository1);
                System.Drawing.Image loImage2 = System.Drawing.Image.FromFile(FileRepository2);
                // Either side below 200 pixels fails. For example, 300x199 is rejected.
                if (loImage1.Height < 200 || loImage1.Width < 200)
                {
                    lcString += "Image Resolution must be 200px X 200px .~";
                }

                if (loImage2.Height < 200 || loImage2.Width < 200)
                {
                    lcString += "Image Resolution must be 200px X 200px .~";
                }
                loImage1.Dispose();
                loImage2.Dispose();

                if (!string.IsNullOrWhiteSpace(lcString))
                {
                    // TrimStart removes only leading '~' characters, so the trailing separator of
                    // the last message stays in the text.
                    loLdcommon.gcErrormessage = "Error:" + lcString.TrimStart('~');  
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
               


                //load the file into bytes array;
                byte[] FileData1 = System.IO.File.ReadAllBytes(FileRepository1);
                byte[] FileData2 = System.IO.File.ReadAllBytes(FileRepository2);


                
                // The raw file bytes are sent unchanged, with the original file names as the
                // multipart file names.
                System.Net.Http.HttpContent _bytesContentWork = new System.Net.Http.ByteArrayContent(FileData1);
                System.Net.Http.HttpContent _bytesContentWork2 = new System.Net.Http.ByteArrayContent(FileData2);


                using (var client = new System.Net.Http.HttpClient())
                {
                    using (var formData = new System.Net.Http.MultipartFormDataContent())
                    {
                        
                        // These headers are set on the client's default headers, so they go with
                        // every request this client sends.
                        client.DefaultRequestHeaders.Add("id", lcVasLibCode);
                        client.DefaultRequestHeaders.Add("token", "vaslibrarytoken");
                        client.DefaultRequestHeaders.Add("userkey", "vaslibrarytoken");
                        formData.Add(_bytesContentWork, "Image1", tcImageFile1);
                        formData.Add(_bytesContentWork2, "Image2", tcImageFile2);
                        // .Result blocks until the POST and the body read complete. A transport
                        // failure surfaces as an AggregateException in the catch block.
                        var resposeResult = client.PostAsync(lcLanid, formData).Result;
                        var response = resposeResult.Content.ReadAsStringAsync().Result;
                        loDataTable = new System.Data.DataTable();
                        // The JSON reply is turned into a table. Only row 0 is read, and the
                        // branch taken depends on whether a "Response" or "Error" column is
                        // present.
                        loDataTable = JsonStringToDataTable(response, false);
                        String lcSplit = String.Empty;
                        if (loDataTable.Columns.Contains("Response"))
                        {
                            // Averages twelve values: Response with its '%' removed, plus eleven
                            // feature fields. For example, "80%" with the other eleven each equal
                            // to 1 gives 91/12 ≈ 7.58, which rounds to 8. A non-numeric or missing
                            // field throws.
                            Double lnVal = Math.Round((Convert.ToDouble(loDataTable.Rows[0]["Response"].ToString().Replace("%", "")) + Convert.ToDouble(loDataTable.Rows[0]["Accessories"]) + Convert.ToDouble(loDataTable.Rows[0]["Beard"]) + Convert.ToDouble(loDataTable.Rows[0]["Hair"]) + Convert.ToDouble(loDataTable.Rows[0]["Model"]) + Convert.ToDouble(loDataTable.Rows[0]["ModelLevel2"]) + Convert.ToDouble(loDataTable.Rows[0]["Moustache"]) + Convert.ToDouble(loDataTable.Rows[0]["NoFace"]) + Convert.ToDouble(loDataTable.Rows[0]["Nose"]) + Convert.ToDouble(loDataTable.Rows[0]["Eyebrows"]) + Convert.ToDouble(loDataTable.Rows[0]["Glasses"]) + Convert.ToDouble(loDataTable.Rows[0]["Mouth"])) / 12);
                            // The score shows the raw Response text, percent sign included,
                            // followed by the rounded average. For example: "Image Score : 80%/8".
                            lcSplit = "Image Score : " + Convert.ToString(loDataTable.Rows[0]["Response"]) + "/" + Convert.ToString(lnVal);
                        }
                        else
                        {
                            // An "Error" column means the service reported its own error, which is
                            // passed through. Any other shape is reported with the raw reply text.
                            if (loDataTable.Columns.Contains("Error"))
                            {
                                loLdcommon.gcErrormessage = "Error:" + Convert.ToString(loDataTable.Rows[0]["Error"]);  
                                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                                return null;

                            }
                            else
                            {
                                loLdcommon.gcErrormessage = "Error: Cannot Connect with API : " + response;
                                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                                return null;
                            }
                        }
                        // gcErrormessage is cleared on success, so a message from an earlier call
                        // does not remain.
                        loLdcommon.gcErrormessage = "";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return lcSplit;
                    }
                }

            }

            catch (Exception loException)
            {

                int lnline = 0;

                // Same position-number extraction as in pancheckwithAPI: the text after the last
                // ":line " in the stack trace is parsed, and 0 is used when that fails.
                if (System.Text.RegularExpressions.Regex.IsMatch(loException.StackTrace, "line [1-9]"))
                {
                    try
                    {
                        if (System.Text.RegularExpressions.Regex.Match(loException.StackTrace, "line [1-9]").Index > 0)
                        {
                            int.TryParse(loException.StackTrace.Substring(loException.StackTrace.LastIndexOf(":line ") + 6), out lnline);
                        }
                    }
                    catch (Exception)
                    {
                        lnline = 0;
                    }

                }
                // Only gcErrormessage is set here. The caller gets null and must read the message
                // from loLdcommon.
                loLdcommon.gcErrormessage = ("Error message: ") + loException.Message + Environment.NewLine + ("Error in: ") + System.Reflection.MethodBase.GetCurrentMethod().Name + (". Line Number : ") + lnline.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;

            }
        }
    }
}
