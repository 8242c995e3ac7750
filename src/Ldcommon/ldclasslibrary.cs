/*
 * Keeps what one caller's calls share: an Oracle connection built from a connection string but
 * left closed, a message field that starts as "OK", the caller's firm, user and IP address, and an
 * adapter and dump-directory field. WriteToErrorLog appends one block of error details to a text
 * file under the program's base directory.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// The caller's context: its Oracle connection, the last message of a call and who is calling.
    /// </summary>
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public string gcErrormessage = "OK";
        public OracleDataAdapter moDataadapter;
        public string gcFirmnumber = string.Empty;
        public string gcUserid = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcOracledmpdir = string.Empty;

        public ldclasslibrary() { }

        /// <summary>
        /// Only builds the connection; the caller must open it before any call, as Program does
        /// with gcConn.Open().
        /// </summary>
        public ldclasslibrary(string tcConnectionstring)
        {
            gcConn = new OracleConnection(tcConnectionstring);
        }

        /// <summary>
        /// Appends an error to ErrorLog\ErrorLog.txt beside the program.
        /// </summary>
        public void WriteToErrorLog(string tcMethodname, string tcStkTrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            try
            {
                string lcPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog");
                // Does nothing when the folder already exists, so every call can make it.
                Directory.CreateDirectory(lcPath);

                // true appends, creating ErrorLog.txt on first use; the using block closes the
                // file even when a write throws.
                using (StreamWriter swlog = new StreamWriter(Path.Combine(lcPath, "ErrorLog.txt"), true))
                {
                    swlog.WriteLine("-----------------------------------------------------------------");
                    swlog.WriteLine("Method::::" + tcMethodname);
                    swlog.WriteLine("Firm::::" + tcFirmnumber);
                    swlog.WriteLine("User::::" + tcUser);
                    swlog.WriteLine("Error Message::::" + tcMessage);
                    swlog.WriteLine("Stack Trace::::" + tcStkTrace);
                    swlog.WriteLine("Sql::::" + tcSql);
                    swlog.WriteLine("Computer name::::" + Environment.MachineName);
                    swlog.WriteLine("Error Date::" + DateTime.Now.ToString());
                }
            }
            catch (Exception)
            {
                // the log must not hide the caller's own message
            }
        }
    }
}
