using System;
using System.Data;
using System.IO;
using System.Net;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace Ekycdata.ftpservertransfer
{
    /// <summary>
    /// Uploads a file to the file server (the database server's import directory) with a WebRequest PUT.
    /// </summary>
    public static class WebRequestput
    {
        /// <summary>
        /// Puts the file into tcFolder on the server (tcServer, or when blank the FILEUPLOADURL setting of EKYCPARAM).
        /// gcErrormessage is "Y:..." when the file is there, another message when it is not.
        /// </summary>
        public static void Serverfileupload(string tcServer, string tcFilename, string tcFolder, ldclasslibrary loldclasslibrary)
        {
            try
            {
                string lcServer = tcServer;
                // EKYCPARAM is read only when no server is given. This replaces whatever adapter
                // moDataadapter held.
                if (string.IsNullOrWhiteSpace(lcServer))
                {
                    DataTable loSetting = new DataTable();
                    loldclasslibrary.moDataadapter = new OracleDataAdapter("SELECT PARAM_VALUE FROM EKYCPARAM WHERE PARAM_NAME = 'FILEUPLOADURL'", loldclasslibrary.gcConn);
                    loldclasslibrary.moDataadapter.Fill(loSetting);
                    // A missing row or a blank value stops before any file is read.
                    if (loSetting.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loSetting.Rows[0]["PARAM_VALUE"])))
                    {
                        loldclasslibrary.gcErrormessage = "N:File upload server is not configured";
                        return;
                    }
                    lcServer = Convert.ToString(loSetting.Rows[0]["PARAM_VALUE"]).Trim();
                }

                // For example, server "srv/", folder "abc.def/" and file "in\a b.txt" give
                // "srv/abc.def/a%20b.txt".
                string lcUrl = lcServer.TrimEnd('/') + "/" + tcFolder.Trim('/') + "/" + Uri.EscapeDataString(Path.GetFileName(tcFilename));
                byte[] laContent = File.ReadAllBytes(tcFilename);
                HttpWebRequest loRequest = (HttpWebRequest)WebRequest.Create(lcUrl);
                loRequest.Method = "PUT";
                loRequest.ContentType = "application/octet-stream";
                // The whole file is sent in one body. The bytes written must match ContentLength,
                // or the request fails.
                loRequest.ContentLength = laContent.Length;
                using (Stream loBody = loRequest.GetRequestStream())
                {
                    loBody.Write(laContent, 0, laContent.Length);
                }
                // An error status throws WebException, which becomes an "N:" message in the catch.
                // Reaching this line means the server accepted the file.
                using (HttpWebResponse loResponse = (HttpWebResponse)loRequest.GetResponse())
                {
                    loldclasslibrary.gcErrormessage = "Y:File uploaded to " + lcUrl;
                }
            }
            catch (Exception loError)
            {
                loldclasslibrary.gcErrormessage = "N:File upload failed: " + loError.Message;
            }
        }
    }
}
