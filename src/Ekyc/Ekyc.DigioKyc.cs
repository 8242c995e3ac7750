/*
 * Three Digio calls share one shape: check that the shared connection is open, refuse to run as a
 * 32-bit process on a 64-bit OS, read the Digio endpoint and credentials through getDigiodetails,
 * and then call the service with HTTP Basic authentication. One method posts an action status for
 * a KYC request, one downloads the request's response body to a zip file, and one posts a PAN,
 * name and date of birth for checking. Results come back as a DataTable, a file name or null.
 * Errors are reported through loLdcommon.gcErrormessage, and after an exception the details are
 * also written with WriteToErrorLog. Each failure path closes gcConn before returning null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Security;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace Ekyc
    {
    public partial class Ekyc
        {
        #region getKYCrequestmanagerapproval
        /// <summary>
        /// Posts an action status for the KYC request tcKycrequestID and returns the JSON reply as
        /// a DataTable. It returns null on any failure, with gcErrormessage saying why. On success
        /// gcConn is left open, so the caller still owns it.
        /// </summary>
        public DataTable getKYCrequestmanagerapproval(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcKycrequestID, string tcStatus)
            {
            string lcErrormessage = string.Empty;
            string lcBodytext = "";
            string lcDigiosalt = "";
            string lcAuthkey = "";
            string lcDigiourl = "";
            // The connection is only tested here, never used directly. A closed connection is
            // rejected at once, and the connection is left as it is because there is nothing to
            // close.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                loLdcommon.gcErrormessage = "Connection Open Error";
                return null;
                }
            // A 32-bit process on a 64-bit OS is refused, and the connection is closed first. A
            // 64-bit process, or any process on a 32-bit OS, goes on.
            if (Environment.Is64BitOperatingSystem == true)
                {
                if (!Environment.Is64BitProcess)
                    {
                    loLdcommon.gcErrormessage = "Library Bit Version Mismatch";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                       {
                       loLdcommon.gcConn.Close();
                       }
                    return null;
                    }
                }
            try
                {
                string lcToken = string.Empty;
                DataTable dtDigiodetails = new DataTable();
                // The flag passed here is true when gcFirmnumber is null, empty or whitespace.
                dtDigiodetails = getDigiodetails(loLdcommon, string.IsNullOrWhiteSpace(loLdcommon.gcFirmnumber),false);
                // getDigiodetails reports success by making gcErrormessage start with "OK". A null
                // or one-character message would throw here and land in the catch block.
                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                   {
                   if (dtDigiodetails.Rows.Count > 0)
                      {
                      // Only the first row is read. The column-to-variable pairing used here must
                      // match what getKYCrequestdownload reads, because both build the same base
                      // address and token.
                      lcDigiourl = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOSA"]);
                      lcAuthkey = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOAK"]);
                      lcDigiosalt = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOURL"]);
                      }
                   else
                      {
                      loLdcommon.gcErrormessage = "DIGIO Parameters not found";
                      if (loLdcommon.gcConn.State == ConnectionState.Open)
                         {
                         loLdcommon.gcConn.Close();
                         }
                      return null;
                      }
                   }
                else
                   {
                   // getDigiodetails did not report OK, so its own gcErrormessage is kept
                   // unchanged for the caller.
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                      {
                      loLdcommon.gcConn.Close();
                      }
                   return null;
                   }
                if (string.IsNullOrEmpty(lcDigiourl))
                   {
                   loLdcommon.gcErrormessage = "DIGIO URL Not Found";
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                      {
                      loLdcommon.gcConn.Close();
                      }
                   return null;
                   }
                lcDigiourl = lcDigiourl + "/client/v3/kyc/request/" + tcKycrequestID + "/update";
                // Builds the Basic credential as Base64 of "key:secret". For example, key "ab" and
                // secret "cd" give "ab:cd", which encodes to "YWI6Y2Q=".
                lcToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(lcAuthkey + ":" + lcDigiosalt));
                // tcStatus is placed verbatim between the quotes. For example, "approved" yields
                // {"action_status": "approved"}.
                lcBodytext = "{\"action_status\": \"" + tcStatus + "\"}";
                byte[] data = System.Text.Encoding.UTF8.GetBytes(lcBodytext);
                // These ServicePointManager settings are process-wide statics, so TLS 1.2 and
                // Expect100Continue also apply to every later request made in the process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lcDigiourl);
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Basic " + lcToken);
                request.Method = "POST";
                request.Accept = "application/json";
                request.KeepAlive = true;
                // The body is written and its stream disposed before GetResponse is called, so the
                // request is complete when it is sent.
                using (Stream body = request.GetRequestStream()) { body.Write(data, 0, data.Length); }
                // HttpWebRequest throws WebException when the service answers with an error
                // status. A rejected update therefore ends in the catch block, not in the
                // DataTable conversion.
                string result; using (var lpReader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8)) result = lpReader.ReadToEnd();
                // Passes true as the second argument of JsonStringToDataTable, whereas the PAN
                // check passes false.
                return JsonStringToDataTable(result, true);
                }
            catch (Exception e)
                {
                // lnLineNumber stays 0 unless the stack trace carries a "line N" marker that is
                // not at position 0.
                int lnLineNumber = 0;
                if (Regex.IsMatch(e.StackTrace, @"line\s\d+"))
                    {
                    if (Regex.Match(e.StackTrace, @"line\s\d+").Index > 0)
                        {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out lnLineNumber);
                        }
                    }
                // The message has the form "ErrorMessage:<text>", a newline, then
                // "Function:<method> Program:EkycDataLibrary Linenumber:<n>". The method name
                // comes from reflection, so it tracks renames.
                loLdcommon.gcErrormessage = "ErrorMessage:" + e.Message + Environment.NewLine + "Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Program:EkycDataLibrary" + " Linenumber:" + lnLineNumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                    loLdcommon.gcConn.Close();
                    }
                // The user id and login IP address are joined with no separator into a single log
                // argument.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcErrormessage);
                return null;
                }
            }
        #endregion
        #region getKYCrequestdownload
        /// <summary>
        /// Fetches the KYC request tcKycrequestrefid and saves the raw response body as a zip under
        /// tcFilepath. It returns the relative file name, not the full path, so callers must join
        /// it with tcFilepath themselves. It returns null on failure.
        /// </summary>
        public string getKYCrequestdownload(Ldcommon.ldclasslibrary loLdcommon, string tcIdentifier, string tcKycrequestrefid, string tcFilepath)
            {
            string lcErrormessage = string.Empty;
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                loLdcommon.gcErrormessage = "Connection Open Error";
                return null;
                }
            if (Environment.Is64BitOperatingSystem == true)
                {
                if (!Environment.Is64BitProcess)
                    {
                    loLdcommon.gcErrormessage = "Library Bit Version Mismatch";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                       {
                       loLdcommon.gcConn.Close();
                       }
                    return null;
                    }
                }
            try
                {
                string lcDigiosalt = "";
                string lcAuthkey = "";
                string lcDigioburl = "";
                DataTable dtDigiodetails = new DataTable();

                string lcurl = "kyc/request/";
                string lcfileName;
                string lcToken = string.Empty;
                DateTime ldToday = System.DateTime.Now;
                // The name is "kyc/request/" followed by a 14-digit local timestamp and
                // "_KYCdownload.zip". It has second resolution, so two downloads in the same
                // second get the same name.
                lcfileName = lcurl + ldToday.ToString("yyyyMMddHHmmss") + "_KYCdownload.zip";
                // The Digio settings are read exactly as in getKYCrequestmanagerapproval. Only the
                // URL suffix and the HTTP method differ.
                dtDigiodetails = getDigiodetails(loLdcommon, string.IsNullOrWhiteSpace(loLdcommon.gcFirmnumber),false);
                if (loLdcommon.gcErrormessage.Substring(0, 2) == "OK")
                   {
                   if (dtDigiodetails.Rows.Count > 0)
                      {
                      lcDigioburl = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOSA"]);
                      lcAuthkey = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOAK"]);
                      lcDigiosalt = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOURL"]);
                      }
                   else
                      {
                      loLdcommon.gcErrormessage = "DIGIO Parameters not found";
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
                if (string.IsNullOrEmpty(lcDigioburl))
                   {
                   loLdcommon.gcErrormessage = "DIGIO URL Not Found";
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                      {
                      loLdcommon.gcConn.Close();
                      }
                   return null;
                   }
                // No "/update" suffix is added, and a GET is sent to the request resource itself.
                lcDigioburl = lcDigioburl + "/client/v3/kyc/request/" + tcKycrequestrefid;
                lcToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(lcAuthkey + ":" + lcDigiosalt));
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lcDigioburl);
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Basic " + lcToken);
                request.Method = "GET";
                request.Accept = "application/json";
                request.KeepAlive = true;

                // A non-success status throws WebException here, before any file is created.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                var ms = new System.IO.MemoryStream();
                var ResponseStream = response.GetResponseStream();
                // The whole body is buffered in memory before it is written. Disposing the
                // response releases the connection. ToArray copies all bytes whatever the stream
                // position is.
                using (response) ResponseStream.CopyTo(ms);
                //saving file to file system
                byte[] imgData = ms.ToArray();
                // The path mixes a backslash with the forward slashes in lcfileName.
                // GetDirectoryName resolves it to tcFilepath\kyc\request, which is created if
                // missing.
                Directory.CreateDirectory(Path.GetDirectoryName(tcFilepath + "\\" + lcfileName));
                // WriteAllBytes overwrites an existing file of the same name. Any IO failure goes
                // to the catch block and returns null.
                File.WriteAllBytes(tcFilepath + "\\" + lcfileName, imgData);

                //end file saving
                return lcfileName;
                }
            catch (Exception e)
                {
                int lnLineNumber = 0;
                if (Regex.IsMatch(e.StackTrace, @"line\s\d+"))
                    {
                    if (Regex.Match(e.StackTrace, @"line\s\d+").Index > 0)
                        {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out lnLineNumber);
                        }
                    }
                loLdcommon.gcErrormessage = "ErrorMessage:" + e.Message + Environment.NewLine + "Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Program:EkycDataLibrary" + " Linenumber:" + lnLineNumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                    loLdcommon.gcConn.Close();
                    }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcErrormessage);
                return null;
                }
            }
        #endregion
        #region getPancheckwithdigio
        /// <summary>
        /// Posts PAN, client name and date of birth to Digio and returns the reply as a DataTable.
        /// Unlike the two KYC methods, it closes gcConn on success as well.
        /// </summary>
        public DataTable getPancheckwithdigio(Ldcommon.ldclasslibrary loLdcommon, string tcPannumber, string tcClientname, string tcDOB,bool lbCalledfromccm=false)
            {
            string lcErrormessage = string.Empty;
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                loLdcommon.gcErrormessage = "Connection Open Error";
                return null;
                }
            if (Environment.Is64BitOperatingSystem == true)
                {
                if (!Environment.Is64BitProcess)
                    {
                    // When lbCalledfromccm is true, the bitness mismatch is ignored and execution
                    // continues.
                    if (!lbCalledfromccm)
                       {
                       loLdcommon.gcErrormessage = "Library Bit Version Mismatch";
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
                // All three inputs must be non-empty. Each check closes the connection and names
                // the blank field in gcErrormessage.
                if (string.IsNullOrEmpty(tcPannumber))
                    {
                    loLdcommon.gcErrormessage = "Pan Number Blank";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                        loLdcommon.gcConn.Close();
                        }
                    return null;
                    }
                if (string.IsNullOrEmpty(tcClientname))
                    {
                    loLdcommon.gcErrormessage = "Client name Blank";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                        loLdcommon.gcConn.Close();
                        }
                    return null;
                    }

                if (string.IsNullOrEmpty(tcDOB))
                    {
                    loLdcommon.gcErrormessage = "Date of birth Blank";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                        loLdcommon.gcConn.Close();
                        }
                    return null;
                    }
                DataTable dtDigiodetails = new DataTable();
                string lcDigioid = string.Empty;
                string lcKey = string.Empty;
                string lcDigiosalt = "", lcToken = "";
                // Always passes true as the first flag, whatever gcFirmnumber holds. Success is
                // judged by a null table or an empty table, not by the "OK" prefix used in the KYC
                // methods.
                dtDigiodetails = getDigiodetails(loLdcommon, true,false);

                if (dtDigiodetails != null)
                   {
                   if (dtDigiodetails.Rows.Count > 0)
                      {
                      // Three values are read. C_DIGIOSAM becomes the full request address, and
                      // C_DIGIOAK and C_DIGIOURL become the two halves of the Basic credential.
                      // Each must be non-empty or the method stops with its own message.
                      lcDigiosalt = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOSAM"]);
                      lcDigioid = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOAK"]);
                      lcKey = Convert.ToString(dtDigiodetails.Rows[0]["C_DIGIOURL"]);
                      if (string.IsNullOrEmpty(lcDigiosalt))
                         {
                         loLdcommon.gcErrormessage = "Digio Salt Not found";
                         if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                            loLdcommon.gcConn.Close();
                            }
                         return null;
                         }
                      if (string.IsNullOrEmpty(lcDigioid))
                         {
                         loLdcommon.gcErrormessage = "Digio Authental Key Not found";
                         if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                            loLdcommon.gcConn.Close();
                            }
                         return null;
                         }
                      if (string.IsNullOrEmpty(lcKey))
                         {
                         loLdcommon.gcErrormessage = "Digio End Point Not found";
                         if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                            loLdcommon.gcConn.Close();
                            }
                         return null;
                         }
                      }
                   else
                      {
                      loLdcommon.gcErrormessage = "Digio Configurattion not found";
                      if (loLdcommon.gcConn.State == ConnectionState.Open)
                         {
                         loLdcommon.gcConn.Close();
                         }
                      return null;
                      }
                   }
                else
                   {
                   loLdcommon.gcErrormessage = "Digio Configurattion not found";
                   if (loLdcommon.gcConn.State == ConnectionState.Open)
                      {
                      loLdcommon.gcConn.Close();
                      }
                   return null;
                   }
                // Uses the same "id:key" Base64 scheme as the KYC methods, built from C_DIGIOAK
                // and C_DIGIOURL.
                lcToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(lcDigioid + ":" + lcKey));
               
                // The values are concatenated without escaping. For example, PAN P1, name N and
                // dob D give {"id_no":"P1","name": "N","dob": "D"}. The date is sent in whatever
                // format the caller supplied.
                String lcBodytext = "{\"id_no\":\"" + tcPannumber + "\",\"name\": \"" + tcClientname + "\",\"dob\": \"" + tcDOB + "\"}";

                byte[] data = System.Text.Encoding.UTF8.GetBytes(lcBodytext);

                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The address read from C_DIGIOSAM is used as is, with no path appended.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lcDigiosalt);
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "Basic " + lcToken);
                request.Method = "POST";
                request.Accept = "application/json";
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                request.KeepAlive = true;
                // As in the other methods, an error status from the service throws and is handled
                // in the catch block.
                string result; using (var lpReader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8)) result = lpReader.ReadToEnd();
                DataTable loDatatableResponse = JsonStringToDataTable(result,false);
                // The connection is closed only after the reply has been converted, so a
                // conversion failure still reaches the catch block, which closes it too.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                    loLdcommon.gcConn.Close();
                    }
                return loDatatableResponse;
            }
            catch (Exception e)
                {
                int lnLineNumber = 0;
                if (Regex.IsMatch(e.StackTrace, @"line\s\d+"))
                    {
                    if (Regex.Match(e.StackTrace, @"line\s\d+").Index > 0)
                        {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out lnLineNumber);
                        }
                    }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                    loLdcommon.gcConn.Close();
                    }
                // The message has the same format as in the other handlers, but the line break is
                // written as a literal "\r\n" instead of Environment.NewLine.
                loLdcommon.gcErrormessage = "ErrorMessage:" + e.Message + "\r\nFunction:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " Program:EkycDataLibrary" + " Linenumber:" + lnLineNumber.ToString();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcErrormessage);
                return null;
                }
            }
        #endregion     
       

        }
    }
