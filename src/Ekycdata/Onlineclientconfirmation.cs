/*
 * Uploads the named file into a randomly named subfolder, then runs an Oracle stored procedure
 * inside a transaction, passing it the file name and the matching directory path. The bool result
 * and the shared gcErrormessage on loldclasslibrary together report the outcome, with a "Y:"
 * prefix marking success. On any exception the transaction is rolled back, the open connection is
 * closed and the error is logged.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Data;

namespace Ekycdata
{
    public class Onlineclientconfirmation
    {
        public Onlineclientconfirmation() { }
        public bool getClientImport(string tcfilename, ldclasslibrary loldclasslibrary)
        {
            OracleTransaction loConTran=null;
            try
            {
                // A fresh random name per call, such as "x3k2abcd.q1z/", gives each upload its own
                // subfolder, and the same string is reused below to build the procedure's
                // directory path.
                String mcdir = Path.GetRandomFileName()+"/";
                
                ftpservertransfer.WebRequestput.Serverfileupload("", tcfilename, mcdir, loldclasslibrary);
                // The upload reports its outcome only through gcErrormessage, so anything not
                // starting with "Y:" returns false and leaves that message for the caller.
                if (loldclasslibrary.gcErrormessage.Substring(0, 2) != "Y:")
                {
                    return false;
                }
                
                // BeginTransaction needs gcConn to be open already, because this method never
                // opens it.
                loConTran = loldclasslibrary.gcConn.BeginTransaction();

                OracleCommand lcCommand = new OracleCommand();
                lcCommand.Connection = loldclasslibrary.gcConn;

                lcCommand.CommandText = "ONLINECLIENTCONFIRMATIONDATA.MAINPROCESS";
                lcCommand.CommandType = CommandType.StoredProcedure;

                OracleParameter p_response = lcCommand.Parameters.Add("p_response", OracleDbType.Char, 1000);
                                
                p_response.Direction = ParameterDirection.Output;
                                
                OracleParameter p_filename = lcCommand.Parameters.Add("pp_filename", OracleDbType.Char);
                p_filename.Value = tcfilename;

                OracleParameter p_dir_path = lcCommand.Parameters.Add("p_dir_path", OracleDbType.Char, 100);
                // The path is gcOracledmpdir plus the same random subfolder given to the upload.
                p_dir_path.Value = loldclasslibrary.gcOracledmpdir + mcdir;
                
                OracleParameter p_log_stamp= lcCommand.Parameters.Add("p_log_stamp", OracleDbType.Char);
                p_log_stamp.Value = "N";
                
                int cnt = lcCommand.ExecuteNonQuery();
                // The commit runs only if the procedure returned without raising an
                // OracleException.
                loConTran.Commit();

                // This replaces the upload's "Y:" message, so the caller sees a single success
                // text.
                loldclasslibrary.gcErrormessage = "Y:File Imported Successfully!";

                return true;
            }
            catch (OracleException oacceptExc)
            {
                string strReturnval = "Oracle Sql error. Code:" + oacceptExc.ErrorCode.ToString() + "Msg:" + oacceptExc.Message;
                loldclasslibrary.gcErrormessage = strReturnval;

                // loConTran is still null when the failure happened before the transaction began,
                // so there is nothing to roll back.
                if (loConTran != null)
                {
                    loConTran.Rollback();
                }
                if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loldclasslibrary.gcConn.Close();
                }
                loldclasslibrary.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, oacceptExc.StackTrace,
                    loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress, strReturnval);
                return false;
            }
            catch (Exception ldException)
            {
                int lnLineno = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ldException.StackTrace, @"line\s([0-9]+)"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ldException.StackTrace, @"line\s([0-9]+)").Index > 0)
                    {
                        int.TryParse(ldException.StackTrace.Substring(ldException.StackTrace.LastIndexOf(":line ") + 6), out lnLineno);
                    }
                }
                loldclasslibrary.gcErrormessage = "Error!!" + ldException.Message + Environment.NewLine + "at module " + System.Reflection.MethodBase.GetCurrentMethod().Name +
                    " Line :" + lnLineno.ToString();
                if (loConTran != null)
                {
                    loConTran.Rollback();
                }
                if (loldclasslibrary.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loldclasslibrary.gcConn.Close();
                }
                // Unlike the Oracle branch, the last log argument is empty here, since the detail
                // is already in gcErrormessage.
                loldclasslibrary.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ldException.StackTrace,
                    loldclasslibrary.gcErrormessage, loldclasslibrary.gcFirmnumber, loldclasslibrary.gcUserid + loldclasslibrary.gcLoginipaddress, "");
                return false;
            }
        }
    }
}
