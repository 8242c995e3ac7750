/*
 * Stores, clears and checks one-time passcodes for a form code in an Oracle database, runs
 * account-listing queries, and offers two small string checks. The database methods follow one
 * pattern. Each needs loLdcommon.gcConn to be open on entry, builds SQL text from StringTable
 * entries, runs it, and closes the connection on every path past the first check, so the caller
 * must reopen it before each call. On failure they return null and leave a message in
 * loLdcommon.gcErrormessage. Confirmotp reads the codes stored for the form code and compares them
 * with the supplied ones before it runs its own update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using Microsoft.VisualBasic;
using App.Crypto;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Writes or clears the passcodes for tcFormcode inside a transaction. With lbClearotp
        /// false, tcSendotp and tcSendEmailotp go into the statement text; with it true, neither is
        /// used and a fixed statement runs. Returns StringTable.Decode(1697) after commit, or null
        /// with gcErrormessage set.
        /// </summary>
        public string Updateotp(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, int tcSendotp, int tcSendEmailotp, bool lbClearotp = false)
        {
            // lcrun is declared outside the try block so that the catch block can log the
            // statement text as far as it was built.
            string lcrun = string.Empty;
            OracleTransaction poTrans = null;
            // This method never opens the connection. A closed one is reported and left closed,
            // and this is the only exit that does not call Close.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // A 32-bit process on a 64-bit OS is refused before any database work. The connection
            // is closed here so the caller finds the same state as after any other failure.
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            try
            {
                // Validation messages are concatenated into one string and reported together
                // rather than stopping at the first one.
                string lcErrorMessages = string.Empty;
                if (string.IsNullOrWhiteSpace(tcFormcode))
                {
                    lcErrorMessages += StringTable.Decode(7553);
                }
                if (lbClearotp == false)
                {
                    if (string.IsNullOrWhiteSpace(tcSendotp.ToString()))
                    {
                        lcErrorMessages += StringTable.Decode(36016);
                    }
                }
                if (!string.IsNullOrWhiteSpace(lcErrorMessages))
                {
                    // Any leading '~' characters are trimmed off the combined text, which is
                    // placed after the fixed prefix from StringTable 4323.
                    loLdcommon.gcErrormessage = StringTable.Decode(4323) +
                        lcErrorMessages.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
                // The command is enlisted in the transaction before it runs, so that Commit, or
                // the Rollback in the catch block, covers the write.
                poTrans = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = poTrans;
                // Statement text is built only for selection 2, and lbClearotp picks which of the
                // two statements is assembled.
                if (tnAngleselection == 2)
                {
                    if (lbClearotp == true)
                    {
                        lcrun = StringTable.Decode(36063);
                        lcrun += StringTable.Decode(36158);
                        lcrun += StringTable.Decode(36213);
                        lcrun += StringTable.Decode(36264);
                        lcrun += StringTable.Decode(36321);
                        lcrun = lcrun + StringTable.Decode(36521);
                    }
                    else
                    {
                        lcrun = StringTable.Decode(36562) + tcSendotp.ToString() +
                            StringTable.Decode(36649);
                        lcrun += StringTable.Decode(36654);
                        lcrun += StringTable.Decode(36213);
                        lcrun += StringTable.Decode(36264);
                        lcrun = lcrun + StringTable.Decode(36715) + tcSendEmailotp.ToString() +
                            StringTable.Decode(36754);
                        lcrun = lcrun + StringTable.Decode(36521);
                    }
                    // The form code is bound as a named parameter, right-padded with spaces to ten
                    // characters. For example, "AB12" becomes "AB12" followed by six spaces.
                    // PadRight never shortens, so a longer code is passed unchanged.
                    AddSqlParameter(loCmd, "formcode", tcFormcode.PadRight(10, ' '));
                }
                loCmd.CommandText = lcrun;
                loCmd.CommandType = CommandType.Text;
                // BindByName matches the parameter by its name, "formcode", rather than by
                // position. ArrayBindCount 0 keeps this a single execution without array binding.
                loCmd.BindByName = true;
                loCmd.ArrayBindCount = 0;
                int lngetrow = loCmd.ExecuteNonQuery();
                // The commit happens before the connection is closed, and success is returned
                // whatever row count ExecuteNonQuery reports.
                poTrans.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return StringTable.Decode(1697);
            }
            catch (Exception loError)
            {
                // The line number is taken from the stack trace. When pattern 1704 matches at a
                // position past the first character, the text starting six characters after the
                // last occurrence of StringTable 1715 is parsed as an int. If parsing fails,
                // lnLine stays 0.
                Int32 lnLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(
                        loError.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(loError.StackTrace.Substring(
                            loError.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLine);
                    }
                }
                // The message joins a fixed prefix, the exception text, a newline, the method name
                // and the parsed line number.
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + loError.Message +
                    Environment.NewLine + StringTable.Decode(1775) +
                    System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + lnLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Rollback is attempted only when a transaction was begun and still reports a
                // connection. An exception thrown before BeginTransaction leaves poTrans null.
                if (poTrans != null)
                {
                    if (poTrans.Connection != null)
                    {
                        poTrans.Rollback();
                    }
                }
                // The log entry gets the method name, the stack trace, the built message, the firm
                // number, the user id joined directly to the login IP address, and lcrun.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                   loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcrun);
                return null;
            }
        }

        /// <summary>
        /// Checks both supplied passcodes against the row stored for tcFormcode. When they match
        /// and the selection is 2, it runs an update inside a transaction. Returns
        /// StringTable.Decode(1697) on success; a mismatch, a missing row or an exception returns
        /// null with gcErrormessage set.
        /// </summary>
        public string Confirmotp(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, int tcConfirmotp, int tcConfirmEmailotp)
        {
            string lcrun = string.Empty;
            OracleTransaction poTrans = null;
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            try
            {
                string lcErrorMessages = string.Empty;
                string otptime = string.Empty;
                DataTable loDtotptime = new DataTable();
                string ststime = string.Empty;
                if (string.IsNullOrWhiteSpace(tcFormcode))
                {
                    lcErrorMessages += StringTable.Decode(7553);
                }
                if (string.IsNullOrWhiteSpace(tcConfirmotp.ToString()))
                {
                    lcErrorMessages += StringTable.Decode(36929);
                }
                if (string.IsNullOrWhiteSpace(tcConfirmEmailotp.ToString()))
                {
                    lcErrorMessages += StringTable.Decode(36992);
                }
                if (!string.IsNullOrWhiteSpace(lcErrorMessages))
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrorMessages.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // The lookup runs through a new adapter stored in loLdcommon.moDataadapter, which
                // replaces any earlier one. Fill uses the connection that is already open and
                // leaves it open for the update that follows.
                lcrun = StringTable.Decode(37067);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcrun, loLdcommon.gcConn);
                // The form code is padded to ten characters just as in Updateotp, so both methods
                // send the same key text for one form code.
                AddSqlParameter(loLdcommon.moDataadapter.SelectCommand, "formcode", tcFormcode.PadRight(10, ' '));
                loLdcommon.moDataadapter.Fill(loDtotptime);
                // Only the first returned row is compared. Each value is turned into text and
                // trimmed on both sides, so a stored " 123456 " matches a supplied 123456. When no
                // row comes back, both mismatch messages are added, so an unknown form code fails
                // with both reasons.
                if (loDtotptime.Rows.Count > 0)
                {
                    if (Convert.ToString(loDtotptime.Rows[0][StringTable.Decode(37297)]).Trim() != Convert.ToString(tcConfirmotp).Trim())
                    {
                        lcErrorMessages += StringTable.Decode(37314);
                    }
                    if (Convert.ToString(tcConfirmEmailotp).Trim() != Convert.ToString(loDtotptime.Rows[0][StringTable.Decode(37359)]).Trim())
                    {
                        lcErrorMessages += StringTable.Decode(37386);
                    }
                }
                else
                {
                    lcErrorMessages += StringTable.Decode(37314) + StringTable.Decode(37386);
                }
                // A mismatch ends the method here, before any transaction begins, so nothing is
                // written.
                if (!string.IsNullOrWhiteSpace(lcErrorMessages))
                {
                    loLdcommon.gcErrormessage = StringTable.Decode(4323) +
                        lcErrorMessages.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
                poTrans = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = poTrans;
                // Both supplied codes are written into the statement text. For any other selection
                // no statement runs, and the method still commits and returns the success value.
                if (tnAngleselection == 2)
                {
                    lcrun = StringTable.Decode(37429) + tcConfirmotp.ToString() + StringTable.Decode(37524);
                    lcrun = lcrun + StringTable.Decode(37579) + tcConfirmEmailotp.ToString() + StringTable.Decode(37636);
                    AddSqlParameter(loCmd, "formcode", tcFormcode.PadRight(10, ' '));
                    loCmd.CommandText = lcrun;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.BindByName = true;
                    loCmd.ArrayBindCount = 0;
                    int lngetrow = loCmd.ExecuteNonQuery();
                }
                poTrans.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return StringTable.Decode(1697);
            }
            catch (Exception loError)
            {
                Int32 lnLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(
                        loError.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(loError.StackTrace.Substring(
                            loError.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLine);
                    }
                }
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + loError.Message +
                    Environment.NewLine + StringTable.Decode(1775) +
                    System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + lnLine.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (poTrans != null)
                {
                    if (poTrans.Connection != null)
                    {
                        poTrans.Rollback();
                    }
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                   loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcrun);
                return null;
            }
        }

        /// <summary>
        /// Returns each character of the checking set that occurs anywhere in lcValue, in the order
        /// of the set. The set is lcPattern, or StringTable.Decode(37743) when lcPattern is null or
        /// empty. For example, lcValue "a@b#" with lcPattern "#@!" gives "#@", and an empty result
        /// means none were found. A character listed twice in the set is reported twice when
        /// present. lcValue must not be null.
        /// </summary>
        public string checkspecialchar(string lcValue, string lcPattern = "")
        {
            string lcSplChar = string.Empty;
            if (string.IsNullOrEmpty(lcPattern))
            {
                lcSplChar = StringTable.Decode(37743);
            }
            else
            {
                lcSplChar = lcPattern;
            }
            char[] delimiterChars = lcSplChar.ToCharArray();
            string word = string.Empty;
            for (int j = 0; j < delimiterChars.Length; j++)
            {
                if (lcValue.Contains(delimiterChars[j]))
                {
                    word += delimiterChars[j].ToString();
                }
            }
            return word;
        }

        public bool IsValidEmail(string lcEmail)
        {
            try
            {
                var clsAddr = new System.Net.Mail.MailAddress(lcEmail);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one of three listing queries, chosen by tnoption when tnAngleselection is 2, and
        /// returns the rows as a DataTable, or null with gcErrormessage set on error. An optional
        /// argument that is null or empty adds no filter; a non-empty one appends a StringTable
        /// fragment and a named parameter. Unlike the passcode methods, no transaction is used and
        /// there is no 64-bit process check.
        /// </summary>
        public DataTable getEkycloginDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, int tnoption, string tcUserid, string tcClientstatus,
            string tcFormcode,string tdStartequestdate, string tdEndrequestdate,string tcpendingtoacopen, string tcCurrentstage,string tcFirmnumber="")
        {
            string lcrun = string.Empty;
            DataTable loDT = new DataTable();
            // Parameters are collected alongside the text and attached to the command only after
            // the query is complete, so each fragment must be added together with its parameter.
            List<OracleParameter> loParameters = new List<OracleParameter>();
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            try
            {
                // Any other selection, or an option outside 1 to 3, leaves lcrun empty.
                if (tnAngleselection == 2)
                {
                    switch(tnoption)
                    {
                        // Option 1 starts from a long fixed text. It can filter by form code, user
                        // id, current stage, client status, a date range, the pending flag and
                        // firm number.
                        case 1:
                            lcrun = StringTable.Decode(37782);
                            lcrun += StringTable.Decode(37861);
                            lcrun += StringTable.Decode(37944);
                            lcrun += StringTable.Decode(38031);
                            lcrun += StringTable.Decode(38108);
                            lcrun += StringTable.Decode(38187);
                            lcrun += StringTable.Decode(38268);
                            lcrun += StringTable.Decode(38349);
                            lcrun += StringTable.Decode(38541);
                            lcrun += StringTable.Decode(38745);
                            lcrun += StringTable.Decode(38965);
                            lcrun += StringTable.Decode(39201);
                            lcrun += StringTable.Decode(39421);
                            lcrun += StringTable.Decode(39645);
                            lcrun += StringTable.Decode(39865);
                            lcrun += StringTable.Decode(39952);
                            lcrun += StringTable.Decode(40039);
                            lcrun += StringTable.Decode(40098);
                            lcrun += StringTable.Decode(40151);
                            lcrun += StringTable.Decode(40230);
                            lcrun += StringTable.Decode(40331);
                            lcrun += StringTable.Decode(40469);
                            lcrun += StringTable.Decode(40677);
                            lcrun += StringTable.Decode(40813);
                            lcrun += StringTable.Decode(40918);
                            lcrun += StringTable.Decode(41025);
                            lcrun += StringTable.Decode(40813);
                            lcrun += StringTable.Decode(41163);
                            lcrun += StringTable.Decode(41335);
                            lcrun += StringTable.Decode(41418);
                            lcrun += StringTable.Decode(41523);
                            lcrun += StringTable.Decode(41646);
                            lcrun += StringTable.Decode(41769);
                            lcrun += StringTable.Decode(41913);
                            if (!string.IsNullOrEmpty(tcFormcode))
                            {
                                lcrun = lcrun + StringTable.Decode(42020);
                                loParameters.Add(new OracleParameter("formcode", tcFormcode.PadRight(10, ' ')));
                            }
                            if (!string.IsNullOrEmpty(tcUserid))
                            {
                                lcrun = lcrun + StringTable.Decode(42095);
                                loParameters.Add(new OracleParameter("userid", tcUserid));
                            }
                            if (!string.IsNullOrEmpty(tcCurrentstage))
                            {
                                lcrun = lcrun + StringTable.Decode(42178);
                                loParameters.Add(new OracleParameter("currentstage", tcCurrentstage));
                            }
                            if (!string.IsNullOrEmpty(tcClientstatus))
                            {
                                lcrun = lcrun + StringTable.Decode(42259);
                                loParameters.Add(new OracleParameter("clientstatus", tcClientstatus));
                            }
                            // The date filter is added only when both dates are non-empty, so a
                            // start date alone or an end date alone is ignored. The dates are
                            // passed as trimmed strings.
                            if (!string.IsNullOrEmpty(tdStartequestdate))
                            {
                                if (!string.IsNullOrEmpty(tdEndrequestdate))
                                {
                                    lcrun = lcrun + StringTable.Decode(42350);
                                    loParameters.Add(new OracleParameter("startdate", tdStartequestdate.Trim()));
                                    lcrun = lcrun + StringTable.Decode(42573);
                                    loParameters.Add(new OracleParameter("enddate", tdEndrequestdate.Trim()));
                                }
                            }
                            // tcpendingtoacopen is trimmed and compared with StringTable 8363, and
                            // a match appends two fragments with no parameter. A null value throws
                            // here, and the catch block reports it as an error.
                            if (tcpendingtoacopen.Trim() == StringTable.Decode(8363))
                            {
                                lcrun += StringTable.Decode(42763);
                                lcrun += StringTable.Decode(42866);
                            }
                            if (!string.IsNullOrEmpty(tcFirmnumber))
                            {
                                lcrun = lcrun + StringTable.Decode(42985);
                                loParameters.Add(new OracleParameter("firmnumber", tcFirmnumber));
                            }
                            break;
                        // Options 2 and 3 share the two fragments after their first one. They
                        // filter by user id, by client status with a fragment different from
                        // option 1's, by the pending flag and by firm number.
                        case 2:
                            lcrun = StringTable.Decode(43064);
                            lcrun += StringTable.Decode(43129);
                            lcrun += StringTable.Decode(43186);
                            if (!string.IsNullOrEmpty(tcUserid))
                            {
                                lcrun = lcrun + StringTable.Decode(42095);
                                loParameters.Add(new OracleParameter("userid", tcUserid));
                            }
                            if (!string.IsNullOrEmpty(tcClientstatus))
                            {
                                lcrun = lcrun + StringTable.Decode(43265);
                                loParameters.Add(new OracleParameter("clientstatus", tcClientstatus));
                            }
                            if (tcpendingtoacopen.Trim() == StringTable.Decode(8363))
                            {
                                lcrun += StringTable.Decode(42763);
                                lcrun += StringTable.Decode(42866);
                            }
                            if (!string.IsNullOrEmpty(tcFirmnumber))
                            {
                                lcrun = lcrun + StringTable.Decode(42985);
                                loParameters.Add(new OracleParameter("firmnumber", tcFirmnumber));
                            }
                            break;
                        case 3:
                            lcrun = StringTable.Decode(43348);
                            lcrun += StringTable.Decode(43129);
                            lcrun += StringTable.Decode(43186);
                            if (!string.IsNullOrEmpty(tcUserid))
                            {
                                lcrun = lcrun + StringTable.Decode(42095);
                                loParameters.Add(new OracleParameter("userid", tcUserid));
                            }
                            if (!string.IsNullOrEmpty(tcClientstatus))
                            {
                                lcrun = lcrun + StringTable.Decode(43265);
                                loParameters.Add(new OracleParameter("clientstatus", tcClientstatus));
                            }
                            if (tcpendingtoacopen.Trim() == StringTable.Decode(8363))
                            {
                                lcrun += StringTable.Decode(42763);
                                lcrun += StringTable.Decode(42866);
                            }
                            if (!string.IsNullOrEmpty(tcFirmnumber))
                            {
                                lcrun = lcrun + StringTable.Decode(42985);
                                loParameters.Add(new OracleParameter("firmnumber", tcFirmnumber));
                            }
                            // Option 3 also accepts a current stage filter. It then appends a
                            // closing fragment, which must stay after every filter because text is
                            // only ever added to the end.
                            if (!string.IsNullOrEmpty(tcCurrentstage))
                            {
                                lcrun = lcrun + StringTable.Decode(42178);
                                loParameters.Add(new OracleParameter("currentstage", tcCurrentstage));
                            }
                            lcrun += StringTable.Decode(43546);
                            break;                
                        default:
                            break;
                    }              
                }
                // BindByName lets the collected parameters match by name, so their order in the
                // list does not need to follow the order of the fragments.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcrun, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                // Fill leaves the connection open because it was open before the call, so it is
                // closed explicitly before the table is returned.
                loLdcommon.moDataadapter.Fill(loDT);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDT;
            }
            catch (Exception loError)
            {
                Int32 lnLine = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(
                        loError.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(loError.StackTrace.Substring(
                            loError.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLine);
                    }
                }
                loLdcommon.gcErrormessage = StringTable.Decode(1728) + loError.Message +
                    Environment.NewLine + StringTable.Decode(1775) +
                    System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.Decode(36914) + lnLine.ToString();
                // Only the connection is closed here; this method begins no transaction, so there
                // is nothing to roll back.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                   loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcrun);
                return null;
            }
        }
    }
}
