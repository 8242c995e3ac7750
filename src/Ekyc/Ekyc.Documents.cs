/*
 * Stores, removes and reassigns eKYC documents and applications in an Oracle database through the
 * caller's shared connection in loLdcommon. Each public method follows the same sequence: require
 * an open connection, refuse to run as a 32-bit process on a 64-bit OS, validate inputs with
 * lookup queries, then run its writes inside one transaction. Every exit path after the
 * open-connection check closes the shared connection, so the caller must reopen it before the next
 * call. Success returns "Success"; failure returns null and leaves the reason in gcErrormessage,
 * and caught exceptions are also written through WriteToErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using App.Crypto;
namespace Ekyc
{
  public partial class Ekyc
  {
    /// <summary>
    /// Turns a file name from the document list into a full path and throws
    /// UnauthorizedAccessException unless it resolves inside tcFilePath. UpdateDocumentDetails
    /// calls it before reading each file.
    /// </summary>
    private static string ResolveDocumentPath(string tcFilePath, string tcFilename)
    {
      // The trailing separator stops a sibling folder from passing as a prefix. For example, base
      // "D:\docs" becomes "D:\docs\", so "D:\docs2\a.jpg" fails the check.
      string lcBase = Path.GetFullPath(string.IsNullOrEmpty(tcFilePath) ? "." : tcFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      // GetFullPath collapses ".." segments, so "..\x.jpg" under "D:\docs" becomes "D:\x.jpg" and
      // is rejected below. A rooted tcFilename replaces the folder in Path.Combine, so it passes
      // only if it still lies under the base.
      string lcFull = Path.GetFullPath(Path.Combine(tcFilePath, tcFilename));
      // The comparison ignores case, matching Windows path rules. For example, "d:\DOCS\a.jpg"
      // passes for base "D:\docs\".
      if (!lcFull.StartsWith(lcBase, StringComparison.OrdinalIgnoreCase))
        throw new UnauthorizedAccessException("Document path is outside the document folder: " + tcFilename);
      return lcFull;
    }
    /// <summary>
    /// EKYC - INSERT UPDATE DOCUMENTS
    /// </summary>
    /// <param name="loLdcommon">OBJECT REFERENCE VARIABLE OF LDCOMMON CLASS WHERE WE FILL FORMCODE,FIRM_NUMBER,USERID,IP ADDRESS AND SESSION ID FOR AUDIT TRAIL</param>
    /// <param name="tnAngleselection">CHECK</param>
    /// <param name="tcFormcode">EKYC(PROSPECT CODE OF EKFAST SCREEN IS FILLED)</param>
    /// <param name="tcFilePath">DOCUMENT DRIVE LOCATION FOR UPLOADING THE DOCUMENT</param>
    /// <param name="tcDocdetails">DOCUMENT NAME IF FRONTEND APP IS USED FOR CAPTURING</param>
    public string UpdateDocumentDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcFilePath, string tcDocdetails)
    {
      string lcSqlcmd = string.Empty;
      OracleTransaction loTransaction = null;
      // The connection is checked but never opened here. When it is not open, the method returns
      // without closing anything.
      if (loLdcommon.gcConn.State != ConnectionState.Open)
      {
        loLdcommon.gcErrormessage = "Connection not open";
        return null;
      }
      // This guard applies only on a 64-bit OS: a 32-bit process there is turned away and the
      // connection is closed. On a 32-bit OS the check is skipped.
      if (Environment.Is64BitOperatingSystem == true)
      {
        if (Environment.Is64BitProcess == false)
        {
          loLdcommon.gcErrormessage = "INCORRECT APPLICATION RUNNING. PLEASE CONTACT IT DEPT.";
          if (loLdcommon.gcConn.State == ConnectionState.Open)
            loLdcommon.gcConn.Close();
          return null;
        }
      }
      try
      {
        string lcMessage = string.Empty;
        string lcTemp = string.Empty;
        DataTable loTemp = new DataTable();
        // Validation messages are collected with a leading "~" and joined. The first "~" is
        // trimmed when the message is copied to gcErrormessage.
        if (string.IsNullOrWhiteSpace(tcFormcode))
          lcMessage += "~Form code is mandatory";
        else
        {
          // The form code is compared trimmed and case-insensitively, with single quotes doubled.
          // The lookup only tests that the row exists; FIRST_NAME is not used afterwards.
          lcSqlcmd = "SELECT INITCAP(FIRST_NAME) AS FIRST_NAME FROM EKYC_DETAILS WHERE UPPER(TRIM(FORM_CODE))=UPPER(TRIM('" + tcFormcode.Replace("'", "''") + "'))";
          loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
          loLdcommon.moDataadapter.Fill(loTemp);
          if (loTemp.Rows.Count == 0)
            lcMessage += "~Form code does not exists";
        }
        if (string.IsNullOrWhiteSpace(lcMessage) == false)
        {
          loLdcommon.gcErrormessage = "ERROR : " + lcMessage.TrimStart('~');
          if (loLdcommon.gcConn.State == ConnectionState.Open)
            loLdcommon.gcConn.Close();
          return null;
        }
        OracleCommand loInsert = loLdcommon.gcConn.CreateCommand();
        // Every write below runs on this transaction. The catch block rolls it back, so a failure
        // in the flag update, the document insert or the MERGE undoes all of them.
        loTransaction = loLdcommon.gcConn.BeginTransaction();
        loInsert.Transaction = loTransaction;
        // These five lists are filled in step, one element per document entry. Each list later
        // becomes one array-bound parameter, so they must stay the same length.
        List<byte[]> laBytes = new List<byte[]>();
        List<string> laDocument = new List<string>();
        List<int> laDocumentId = new List<int>();
        List<string> lFilename = new List<string>();
        List<string> lFilenamewithpath = new List<string>();
        OracleParameter poDCNO = new OracleParameter("CDOCUMENTID", OracleDbType.NChar, ParameterDirection.Input);
        OracleParameter poDCH = new OracleParameter("CDOCUMENT", OracleDbType.NChar, ParameterDirection.Input);
        OracleParameter poLocinput = new OracleParameter("a_DOCUMENT", OracleDbType.Blob, ParameterDirection.Input);
        OracleParameter poTimestamp = new OracleParameter("DTIMESTAMP", OracleDbType.Char, ParameterDirection.Input);
        OracleParameter poFileNameWithPath = new OracleParameter("FILENAME", OracleDbType.Char, ParameterDirection.Input);
        string lcSp = string.Empty;
        // tcDocdetails holds entries separated by "|". Each entry has "~"-separated fields:
        // document code, numeric document id, file name relative to tcFilePath, and a fourth
        // value. Empty entries between separators are skipped.
        string[] fileinformation = tcDocdetails.Split('|');
        if (fileinformation.Length > 0)
        {
          for (int i = 0; i <= fileinformation.Length - 1; i++)
          {
            if (string.IsNullOrWhiteSpace(fileinformation[i]) == false)
            {
              // Split always returns at least one element, so this test always passes. An entry
              // with fewer than three fields throws IndexOutOfRangeException, which the catch
              // block handles like any other failure. The fourth field is read only after the file
              // is read.
              string[] fileval = fileinformation[i].Split('~');
              if (fileval.Length > 0)
              {
                if (fileval[0] == "SUBJIDT" || fileval[0] == "SUBJADD")
                {
                  // Codes are joined with "','" so the list fits inside the quotes of the IN
                  // clause below. For example, "SUBJIDT" then "SUBJADD" gives "SUBJIDT','SUBJADD",
                  // which makes IN ('SUBJIDT','SUBJADD'). A repeated code only repeats a value in
                  // the list.
                  lcSp = lcSp + (string.IsNullOrWhiteSpace(lcSp.Trim()) == false ? "','" : null) + fileval[0];
                }
                laDocument.Add(fileval[0]);
                // A non-numeric id throws FormatException here, before any write has run.
                laDocumentId.Add(Convert.ToInt32(fileval[1]));
                // The whole file is loaded into memory and bound later as a BLOB. A path outside
                // the folder or a missing file throws, and the catch block rolls back.
                byte[] bytearr = System.IO.File.ReadAllBytes(ResolveDocumentPath(tcFilePath, fileval[2]));
                laBytes.Add(bytearr);
                // The fourth field is bound to the DTIMESTAMP parameter, while the relative file
                // name from the third field is bound to FILENAME.
                lFilename.Add(fileval[3]);
                lFilenamewithpath.Add(fileval[2]);
              }
            }
          }
        }
        // This update runs only when at least one SUBJIDT or SUBJADD document was supplied.
        if (string.IsNullOrWhiteSpace(lcSp) == false)
        {
          // FOI_SEQ_NO is set to the matching CLIENT_MASTER value plus one, with a blank value
          // counted as 0. For example, a stored "7" becomes 8. The update also sets
          // CUST_TYPE_STATUS to 'E' and EKYC_STATUS to '1', and touches only rows of this form
          // whose trimmed, upper-cased EKYC_NAME is in the list.
          lcSqlcmd = "UPDATE EKYC_DETAILS SET FOI_SEQ_NO = (SELECT NVL(TRIM(FOI_SEQ_NO),'0')+1 AS FOI_SEQ_NO FROM CLIENT_MASTER WHERE TRIM(FIRM_NUMBER) = TRIM(OWNER_FIRM_NUMBER) AND TRIM(CLIENT_CODE) = TRIM(EKYC_DETAILS.JSTG_CLIENT_CODE)),CUST_TYPE_STATUS ='E', EKYC_STATUS ='1' WHERE FORM_CODE='" + tcFormcode.Replace("'", "''") + "' AND UPPER(TRIM(EKYC_NAME)) IN ('" + lcSp + "') ";
          loInsert.Parameters.Clear();
          loInsert.CommandText = lcSqlcmd;
          loInsert.CommandType = CommandType.Text;
          loInsert.BindByName = true;
          // A count of 0 makes this a single ordinary execution rather than an array-bound one.
          loInsert.ArrayBindCount = 0;
          loInsert.ExecuteNonQuery();
        }
        // The statement is assembled from StringTable pieces, with the escaped form code spliced
        // in twice. It binds the five named parameters below.
        lcSqlcmd = StringTable.Decode(33052);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(25716) + tcFormcode.Replace("'", "''") + StringTable.Decode(33115);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(33206);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(33478);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(17784);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(25981);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(33684);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(26820);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(33870);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(33901);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(27376);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(27407) + tcFormcode.Replace("'", "''") + StringTable.Decode(34067);
        loInsert.Parameters.Clear();
        loInsert.CommandText = lcSqlcmd;
        loInsert.CommandType = CommandType.Text;
        loInsert.BindByName = true;
        // With array binding, ODP.NET runs the statement once per element. So each parameter's
        // Value must be an array with exactly laBytes.Count items, in the same order as the parsed
        // entries.
        loInsert.ArrayBindCount = laBytes.Count;
        poDCNO.Value = laDocumentId.ToArray();
        poDCH.Value = laDocument.ToArray();
        poLocinput.Value = laBytes.ToArray();
        poTimestamp.Value = lFilename.ToArray();
        poFileNameWithPath.Value = lFilenamewithpath.ToArray();
        loInsert.Parameters.Add(poDCNO);
        loInsert.Parameters.Add(poDCH);
        loInsert.Parameters.Add(poLocinput);
        loInsert.Parameters.Add(poTimestamp);
        loInsert.Parameters.Add(poFileNameWithPath);
        int rows = loInsert.ExecuteNonQuery();
        // This MERGE runs after the array-bound statement on the same transaction, so it sees this
        // call's uncommitted document rows. It copies this form's SUBJIDT and SUBJADD rows from
        // EKYC_DOCUMENTS into EKYC_PHOTOCOPY.
        lcSqlcmd = "MERGE INTO EKYC_PHOTOCOPY t USING";
        lcSqlcmd = lcSqlcmd + " (SELECT APP_NO AS ACNO,FORM_CODE,DOCUMENT AS PROOF_CODE,1 AS PROOF_SRNO,A_FILES AS PHOTOCOPY";
        lcSqlcmd = lcSqlcmd + ", FILENAME ,'' AS FILEPATH,'' AS DOC_ID,DTIMESTAMP AS DTIMESTAMP,'' AS CTAXCODE, 'IMAGE' AS BTYPE,FIRM_NUMBER,CDOCUMENTID,1 AS DOCNO FROM EKYC_DOCUMENTS WHERE FORM_CODE ='" + tcFormcode.Replace("'", "''") + "' AND DOCUMENT IN ('SUBJIDT','SUBJADD')) s";
        // Rows are matched on firm, form and proof code. A matched row has its image and metadata
        // overwritten, and an unmatched one is inserted with PROOF_SRNO and DOCNO fixed at 1.
        lcSqlcmd = lcSqlcmd + " ON (t.FIRM_NUMBER = s.FIRM_NUMBER AND t.FORM_CODE = s.FORM_CODE AND t.PROOF_CODE = s.PROOF_CODE)";
        lcSqlcmd = lcSqlcmd + " WHEN MATCHED THEN UPDATE SET PHOTOCOPY =s.PHOTOCOPY";
        lcSqlcmd = lcSqlcmd + ", FILENAME=s.FILENAME,FILEPATH=s.FILEPATH,DOC_ID=s.DOC_ID";
        lcSqlcmd = lcSqlcmd + ",DTIMESTAMP=s.DTIMESTAMP,CTAXCODE=s.CTAXCODE,BTYPE=s.BTYPE,CDOCUMENTID=s.CDOCUMENTID,DOCNO=s.DOCNO";
        lcSqlcmd = lcSqlcmd + " WHEN NOT MATCHED THEN INSERT (ACNO,FORM_CODE,PROOF_CODE,PROOF_SRNO,PHOTOCOPY,FILENAME,FILEPATH,DOC_ID,DTIMESTAMP,CTAXCODE,BTYPE,FIRM_NUMBER,CDOCUMENTID,DOCNO)";
        lcSqlcmd = lcSqlcmd + " VALUES (s.ACNO,s.FORM_CODE,s.PROOF_CODE,s.PROOF_SRNO,s.PHOTOCOPY,s.FILENAME,s.FILEPATH,s.DOC_ID,s.DTIMESTAMP,s.CTAXCODE,s.BTYPE,s.FIRM_NUMBER,s.CDOCUMENTID,s.DOCNO)";
        // The parameters and array count are cleared so the MERGE runs once, with no leftover
        // bindings from the document statement.
        loInsert.Parameters.Clear();
        loInsert.CommandText = lcSqlcmd;
        loInsert.CommandType = CommandType.Text;
        loInsert.BindByName = true;
        loInsert.ArrayBindCount = 0;
        rows = loInsert.ExecuteNonQuery();
        // The connection is closed after commit, like on every other exit path.
        loTransaction.Commit();
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        return "Success";
      }
      catch (Exception ex)
      {
        int lnErrorLine = 0;
        if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
          if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
            int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnErrorLine);
        if (loTransaction != null)
        {
          // The rollback is skipped when the transaction no longer has a connection, as happens
          // once it has been committed. This keeps an exception raised after Commit from rolling
          // back completed work.
          if (loTransaction.Connection != null)
            loTransaction.Rollback();
        }
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        // gcErrormessage combines the exception text, the method name and the parsed line. The
        // last SQL text built is also passed to the error log.
        loLdcommon.gcErrormessage = "ERROR : " + ex.Message + "\n In Method :" + MethodBase.GetCurrentMethod().Name + "\n at line :" + lnErrorLine.ToString();
        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSqlcmd);
        return null;
      }
    }
    /// <summary>
    /// EKYC - REMOVE DOCUMENT
    /// </summary>
    /// <param name="loLdcommon">OBJECT REFERENCE VARIABLE OF LDCOMMON CLASS WHERE WE FILL FORMCODE,FIRM_NUMBER,USERID,IP ADDRESS AND SESSION ID FOR AUDIT TRAIL</param>
    /// <param name="tnAngleselection">CHECK</param>
    /// <param name="tcFormcode">EKYC(PROSPECT CODE OF EKFAST SCREEN IS FILLED)</param>
    /// <param name="tnDcoumentid">DOCUMENT ID FOR EACH UPLODED DOCUMENT</param>
    public string DeleteDocuments(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, int tnDcoumentid)
    {
      string lcSqlcmd = string.Empty;
      OracleTransaction loTransaction = null;
      if (loLdcommon.gcConn.State != ConnectionState.Open)
      {
        loLdcommon.gcErrormessage = "Connection not open";
        return null;
      }
      if (Environment.Is64BitOperatingSystem == true)
      {
        if (Environment.Is64BitProcess == false)
        {
          loLdcommon.gcErrormessage = "INCORRECT APPLICATION RUNNING. PLEASE CONTACT IT DEPT.";
          if (loLdcommon.gcConn.State == ConnectionState.Open)
            loLdcommon.gcConn.Close();
          return null;
        }
      }
      try
      {
        string lcMessage = string.Empty;
        string lcTemp = string.Empty;
        DataTable loTemp = new DataTable();
        if (string.IsNullOrWhiteSpace(tcFormcode))
          lcMessage += "~Form code is mandatory";
        else
        {
          lcSqlcmd = "SELECT INITCAP(FIRST_NAME) AS FIRST_NAME FROM EKYC_DETAILS WHERE UPPER(TRIM(FORM_CODE))=UPPER(TRIM('" + tcFormcode.Replace("'", "''") + "'))";
          loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
          loLdcommon.moDataadapter.Fill(loTemp);
          if (loTemp.Rows.Count == 0)
            lcMessage += "~Form code does not exists";
        }
        if (string.IsNullOrWhiteSpace(lcMessage) == false)
        {
          loLdcommon.gcErrormessage = "ERROR : " + lcMessage.TrimStart('~');
          if (loLdcommon.gcConn.State == ConnectionState.Open)
            loLdcommon.gcConn.Close();
          return null;
        }
        // The form code has been validated before this point, so any exception from here on rolls
        // back the delete.
        OracleCommand loInsert = loLdcommon.gcConn.CreateCommand();
        loTransaction = loLdcommon.gcConn.BeginTransaction();
        loInsert.Transaction = loTransaction;
        lcSqlcmd = "";
        // The delete statement is built only when tnAngleselection is 2. It combines StringTable
        // pieces with the escaped form code and the numeric document id, so at most the document
        // with that id for this form is addressed.
        if (tnAngleselection == 2)
        {
          lcSqlcmd = lcSqlcmd + StringTable.Decode(34498);
          lcSqlcmd = lcSqlcmd + StringTable.Decode(34565) + tcFormcode.Replace("'", "''") + StringTable.Decode(1114);
          lcSqlcmd = lcSqlcmd + StringTable.Decode(34646) + tnDcoumentid.ToString();
        }
        loInsert.CommandText = lcSqlcmd;
        loInsert.CommandType = CommandType.Text;
        loInsert.BindByName = true;
        loInsert.ArrayBindCount = 0;
        loInsert.ExecuteNonQuery();
        loTransaction.Commit();
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        return "Success";
      }
      catch (Exception ex)
      {
        int lnErrorLine = 0;
        if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
          if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
            int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnErrorLine);
        // Unlike UpdateDocumentDetails, this rollback has no connection check, so it relies on the
        // exception being raised before Commit.
        if (loTransaction != null)
          loTransaction.Rollback();
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        loLdcommon.gcErrormessage = "ERROR : " + ex.Message + "\n In Method :" + MethodBase.GetCurrentMethod().Name + "\n at line :" + lnErrorLine.ToString();
        // The user id and login IP address are concatenated into one audit argument for the error
        // log.
        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
        return null;
      }
    }
    /// <summary>
    /// EKYC - ASSIGNMENT - ASSIGNED TO AN EMPLOYEE
    /// </summary>
    /// <param name="loLdcommon">OBJECT REFERENCE VARIABLE OF LDCOMMON CLASS WHERE WE FILL FORMCODE,FIRM_NUMBER,USERID,IP ADDRESS AND SESSION ID FOR AUDIT TRAIL</param>
    /// <param name="tnAngleselection">CHECK</param>
    /// <param name="tcUsername">USER CODE TO WHICH THE APPLICATION IS ASSIGNED</param>
    public string UpdateAssignuser(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcUsername)
    {
      string lcSqlcmd = string.Empty;
      string lcEmpcode = string.Empty;
      OracleTransaction loTransaction = null;
      if (loLdcommon.gcConn.State != ConnectionState.Open)
      {
        loLdcommon.gcErrormessage = "Connection not open";
        return null;
      }
      if (Environment.Is64BitOperatingSystem == true)
      {
        if (Environment.Is64BitProcess == false)
        {
          loLdcommon.gcErrormessage = "INCORRECT APPLICATION RUNNING. PLEASE CONTACT IT DEPT.";
          if (loLdcommon.gcConn.State == ConnectionState.Open)
            loLdcommon.gcConn.Close();
          return null;
        }
      }
      // These validation lookups run before the try block, so an exception from them is not caught
      // or logged here and reaches the caller.
      string lcMessage = string.Empty;
      if (string.IsNullOrWhiteSpace(tcUsername))
        lcMessage += "~Username is mandatory";
      else
      {
        DataTable loTemp = new DataTable();
        lcSqlcmd = "";
        lcSqlcmd = lcSqlcmd + " SELECT TRIM(USER_CODE) AS USER_CODE FROM USER_DESC ";
        // The user code is trimmed, upper-cased and quote-escaped before the comparison, and it is
        // compared case-insensitively.
        lcSqlcmd = lcSqlcmd + " WHERE UPPER(TRIM(USER_CODE))=UPPER(TRIM('" + tcUsername.Trim().ToUpper().Replace("'", "''") + "')) ";
        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
        loLdcommon.moDataadapter.Fill(loTemp);
        if (loTemp.Rows.Count == 0)
          lcMessage += "~Username does not exists";
        loTemp = new DataTable();
        // The application lookup takes no parameter from this method. Its first row must supply a
        // BRANCHCODE column, which becomes lcEmpcode for the update.
        lcSqlcmd = StringTable.Decode(34975);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35018);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35119);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35303);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35422);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35558);
        lcSqlcmd = lcSqlcmd + StringTable.Decode(35758);
        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
        loLdcommon.moDataadapter.Fill(loTemp);
        // An empty result adds a validation message. When several rows come back, only the first
        // row's BRANCHCODE is used.
        if (loTemp.Rows.Count == 0)
        {
          lcMessage += "~Application does not exists";
        }
        else
        {
          lcEmpcode = Convert.ToString(loTemp.Rows[0]["BRANCHCODE"]);
        }
      }
      // Both lookups run before this check, so an unknown user and a missing application are
      // reported together, joined by "~".
      if (string.IsNullOrWhiteSpace(lcMessage) == false)
      {
        loLdcommon.gcErrormessage = "ERROR : " + lcMessage.TrimStart('~');
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        return null;
      }
      try
      {
        OracleCommand loInsert = loLdcommon.gcConn.CreateCommand();
        loTransaction = loLdcommon.gcConn.BeginTransaction();
        loInsert.Transaction = loTransaction;
        lcSqlcmd = "";
        // The update is built only when tnAngleselection is 2. It combines StringTable pieces with
        // the escaped user code and the escaped value from BRANCHCODE.
        if (tnAngleselection == 2)
        {
          lcSqlcmd = StringTable.Decode(35921) + tcUsername.Replace("'", "''") + StringTable.Decode(1114);
          lcSqlcmd = lcSqlcmd + StringTable.Decode(6957) + lcEmpcode.Replace("'", "''") + StringTable.Decode(1114);
        }
        loInsert.CommandText = lcSqlcmd;
        loInsert.CommandType = CommandType.Text;
        loInsert.BindByName = true;
        loInsert.ArrayBindCount = 0;
        loInsert.ExecuteNonQuery();
        loTransaction.Commit();
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        return "Success";
      }
      catch (Exception ex)
      {
        int lnErrorLine = 0;
        if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
          if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
            int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out lnErrorLine);
        // Rolling back here undoes the assignment update when it fails. The connection is then
        // closed before the error is recorded.
        if (loTransaction != null)
          loTransaction.Rollback();
        if (loLdcommon.gcConn.State == ConnectionState.Open)
          loLdcommon.gcConn.Close();
        loLdcommon.gcErrormessage = "ERROR : " + ex.Message + "\n In Method :" + MethodBase.GetCurrentMethod().Name + "\n at line :" + lnErrorLine.ToString();
        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
        return null;
      }
    }
  }
}
