/*
 * Reads and writes eKYC login data in an Oracle database, using the open connection, shared data
 * adapter and error-message slot carried by the ldclasslibrary argument. Both public methods stop
 * if the connection is not open, or if a 32-bit process runs on a 64-bit OS. They report status in
 * gcErrormessage as "code~text" and close the connection before returning, so the caller has to
 * reopen it before each call. getBranchMaster lists receipt-type firms with a resolved branch.
 * UpdateLoginDetails looks for an existing mobile/email record, validates input, draws sequence
 * numbers, then inserts or updates an ekyclogin row in a transaction and reloads it through
 * getEkycloginDetails.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System.Linq;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Holds no state; each method takes its connection, adapter and error slot from the
        /// ldclasslibrary passed in.
        /// </summary>
        public Ekyc()
        {
        }

        #region To get Branch Master
        /// <summary>
        /// To get Branch Master
        /// </summary>
        /// <param name="loLdcommon"></param>
        /// <returns></returns>
        public DataTable getBranchMaster(Ldcommon.ldclasslibrary loLdcommon)
        {
            // Kept outside the try so the catch block can log the SQL that was being run when the
            // failure happened.
            string lcSql = string.Empty;
            DataTable ldtbBranchmaster = new DataTable();
            try
            {
                // The connection is never opened here; the caller must open it first, otherwise
                // the method returns null with code 828.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "828~" + "Connection Not Established";
                    return null;
                }

                
                #region Token
                // A 32-bit process on a 64-bit OS is refused with code 880, and the connection is
                // closed before returning.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "880~" + "Open in x64bit exe!";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                #endregion

                // FIRMNAME is selected twice, the second time aliased as BILLNAME, so the billing
                // name always equals the firm name.
                lcSql = "SELECT FIRMNAME,FIRMADD1,FIRMADD2,FIRMCITY,FIRMPIN,FIRMPAN,FIRMSTATE,FIRMCOUNTRY,FIRMPHONE,FIRMMOBILE,EMAIL,FIRMCODE,RECPAY,f.BRANCH,BILLADDRESS1,BILLADDRESS2,BILLCITY,BILLDIST,BILLPIN,BILLPHONE,BILLFAX,BILLEMAIL,BILLSTATE,BILLCOUNTRY,FIRMNAME AS BILLNAME";
                // Branch resolution: if the firm has both a master mapping and a copy mapping, the
                // copy mapping's branch is used; if it has neither, the firm code itself is used;
                // if it has exactly one, the firm's own BRANCH is kept.
                lcSql += ",case when mb.FIRMMASTER IS NOT NULL AND eb.FIRMMASTER IS NOT NULL then eb.branch WHEN mb.FIRMMASTER IS NULL AND eb.FIRMMASTER IS NULL then  firmcode else f.branch end as branch";
                lcSql += ",NVL(aadharbranch,'') as aadharbranch";
                // The firm table name is built by appending gcFirmnumber, so a firm number of "01"
                // reads from FIRM01.
                lcSql = lcSql + " FROM FIRM" + loLdcommon.gcFirmnumber + " f";
                // Both joins are outer joins, so firms without any mapping are still returned. A
                // firm code that matches several mapping rows yields one output row per
                // combination.
                lcSql += " LEFT OUTER JOIN ekycmapping mb ON mb.master_firmcode=firmcode";
                lcSql += " LEFT OUTER JOIN ekycmapping eb ON eb.copy_firmcode=firmcode";
                lcSql += " WHERE RECPAY='R'";
                // The adapter is stored on the shared object, replacing whatever adapter an
                // earlier call left there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(ldtbBranchmaster);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // On success the message carries the row count, for example "0~3" when three firms
                // are returned.
                loLdcommon.gcErrormessage = "0~" + ldtbBranchmaster.Rows.Count.ToString();
                return ldtbBranchmaster;
            }
            catch (Exception memErr)
            {
                string lcErrorLine = string.Empty;
                if (Regex.IsMatch(memErr.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(memErr.StackTrace, @":line \d+$").Index > 0)
                    {
                        lcErrorLine = Convert.ToString(memErr.StackTrace.Substring(memErr.StackTrace.LastIndexOf(@":line ") + 6));
                    }
                }
                loLdcommon.gcErrormessage = "828~" + memErr.Message + Environment.NewLine + " Error In Method :" + MethodBase.GetCurrentMethod().Name + " Line No :" + lcErrorLine;
                // The error is logged with an empty user field, together with the firm number and
                // the SQL text.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, memErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // Null signals failure; callers should read gcErrormessage for the reason.
                return null;
            }
        }

        #endregion

        #region To update login details
        /// <summary>
        /// To update login details
        /// </summary>
        /// <param name="loLdcommon"></param>
        /// <param name="tnAngleselection"></param>
        /// <param name="tnOption"></param>
        /// <param name="tcFormcode"></param>
        /// <param name="tcClientname"></param>
        /// <param name="tcMobile"></param>
        /// <param name="tcEmailaddress"></param>
        /// <param name="tcLocation"></param>
        /// <param name="tdtLoginData"></param>
        /// <returns></returns>
        public string UpdateLoginDetails(Ldcommon.ldclasslibrary loLdcommon,
                                        int tnAngleselection, int tnOption, string tcFormcode, string tcClientname, string tcMobile, string tcEmailaddress, string tcLocation,
                                        ref DataTable tdtLoginData, string tcFirmnumber, string tcLogintype, string tclogincode)
        {
            // Holds the login number found for an existing mobile/email match or drawn from a
            // sequence; it is part of the success result.
            string lcsql = string.Empty;
            OracleTransaction myTransaction = null;
            string lcEkycId = string.Empty;

            // These guards sit outside the try block, so their early returns skip the catch-block
            // logging.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "828~" + "Connection Not Established";
                return null;
            }

            #region Token
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "880~" + "Open in x64bit exe!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }
            #endregion

            try
            {
                string lccheckValid = string.Empty;
                string Msg = string.Empty;
                DataTable ldtbslot = new DataTable();
                string lcapt_id = string.Empty;
                OracleCommand loSelect;

                #region Mobile/Email Check..
                // Duplicate lookups run only when both mobile and email are supplied; otherwise
                // Msg stays empty and the request is treated as a new entry.
                if (!string.IsNullOrWhiteSpace(tcMobile) && !string.IsNullOrWhiteSpace(tcEmailaddress))
                {
                    DataTable ldtMobdt = new DataTable();
                    // With a login type and code given, any row with the same mobile, email, firm
                    // (when supplied), type and code is rejected with 876.
                    if (!string.IsNullOrWhiteSpace(tcLogintype) && !string.IsNullOrWhiteSpace(tclogincode))
                    {
                        lcsql = "select ekyclogin_no from ekyclogin";
                        lcsql = lcsql + " where 1=1";
                        lcsql = lcsql + " and Mobile_No=:pmobile";
                        lcsql = lcsql + " and Email_details=:pemail";
                        if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                        {
                            lcsql = lcsql + " AND firm_Number=:pfirm";
                        }
                        lcsql = lcsql + " AND logintype=:plogintype";
                        lcsql = lcsql + " AND logincode=:plogincode";

                        loSelect = new OracleCommand(lcsql, loLdcommon.gcConn);
                        AddSqlParameter(loSelect, "pmobile", tcMobile.Trim());
                        AddSqlParameter(loSelect, "pemail", tcEmailaddress.Trim());
                        if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                        {
                            AddSqlParameter(loSelect, "pfirm", tcFirmnumber);
                        }
                        AddSqlParameter(loSelect, "plogintype", tcLogintype);
                        AddSqlParameter(loSelect, "plogincode", tclogincode);
                        loLdcommon.moDataadapter = new OracleDataAdapter(loSelect);
                        loLdcommon.moDataadapter.Fill(ldtMobdt);

                        if (ldtMobdt.Rows.Count > 0)
                        {
                            loLdcommon.gcErrormessage = "876~" + "Entered Mobile Number:" + tcMobile.Trim() + " and Email Address:" + tcEmailaddress.Trim();
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            return null;
                        }
                        // A fresh table is used because Fill appends rows, so the next lookup
                        // would otherwise also see these results.
                        ldtMobdt = new DataTable();
                    }

                    // This second lookup ignores login type and code. The first matching row's
                    // login number and apt_id are kept, and Msg becomes "Y".
                    lcsql = "select ekyclogin_no, apt_id from ekyclogin";
                    lcsql = lcsql + " where 1=1";
                    lcsql = lcsql + " and Mobile_No=:pmobile";
                    lcsql = lcsql + " and Email_details=:pemail";
                    if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                    {
                        lcsql = lcsql + " AND firm_Number=:pfirm";
                    }
                    loSelect = new OracleCommand(lcsql, loLdcommon.gcConn);
                    AddSqlParameter(loSelect, "pmobile", tcMobile.Trim());
                    AddSqlParameter(loSelect, "pemail", tcEmailaddress.Trim());
                    if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                    {
                        AddSqlParameter(loSelect, "pfirm", tcFirmnumber);
                    }
                    loLdcommon.moDataadapter = new OracleDataAdapter(loSelect);
                    loLdcommon.moDataadapter.Fill(ldtMobdt);

                    if (ldtMobdt.Rows.Count > 0)
                    {
                        Msg = "Y";
                        lcEkycId = Convert.ToString(ldtMobdt.Rows[0]["ekyclogin_no"]).Trim();
                        lcapt_id = Convert.ToString(ldtMobdt.Rows[0]["apt_id"]).Trim();
                    }
                }
                #endregion

                #region Mobile Check
                // The matched row is fetched again by its login number, right-padded with spaces
                // to 10 characters (for example "123" plus seven spaces). Finding it rejects the
                // request as a duplicate.
                if (Msg == "Y")
                {
                    lcsql = "select *  from ekyclogin";
                    // The padded login number is put directly into the SQL text, while the firm
                    // filter is bound as a parameter.
                    lcsql = lcsql + " where ekyclogin_no ='" + lcEkycId.PadRight(10, ' ') + "'";
                    if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                    {
                        lcsql = lcsql + " AND firm_Number=:pfirm";
                    }
                    loSelect = new OracleCommand(lcsql, loLdcommon.gcConn);
                    if (!string.IsNullOrWhiteSpace(tcFirmnumber))
                    {
                        AddSqlParameter(loSelect, "pfirm", tcFirmnumber);
                    }
                    loLdcommon.moDataadapter = new OracleDataAdapter(loSelect);
                    loLdcommon.moDataadapter.Fill(ldtbslot);
                    if (ldtbslot.Rows.Count > 0)
                    {
                        loLdcommon.gcErrormessage = "876~" + "Entered Mobile Number and Email ID already Mapped, Duplicate Entry not Allowed";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                #endregion

                // A new table is needed for the sequence query, so rows from the reload above do
                // not carry over into it.
                ldtbslot = new DataTable();
                #region Validation
                // Validation runs only for option 1 on a new entry (no match found). Messages are
                // concatenated into one string.
                if (tnOption == 1)
                {
                    if (Msg != "Y")
                    {
                        if (string.IsNullOrWhiteSpace(tcClientname))
                        {
                            // A blank name is set to empty so the later Trim, All and Length
                            // checks run on a non-null value.
                            lccheckValid += "Enter Clientname" + "~";
                            tcClientname = string.Empty;
                        }
                        string station = string.Empty;
                        // checkspecialchar's result is treated as the list of restricted
                        // characters found; any non-blank result is reported back.
                        station = checkspecialchar(tcClientname.Trim(), "");
                        if (!string.IsNullOrWhiteSpace(station))
                        {
                            lccheckValid = lccheckValid + "Client Name Contains Special Character..Restricted Special Characters are " + station;
                        }
                        // All returns true for an empty string, so an empty name also gets "Please
                        // enter Alphabets..".
                        if (tcClientname.All(char.IsDigit))
                        {
                            lccheckValid = lccheckValid + "Please enter Alphabets..";
                        }
                        // Allowed length is 2 to 100 characters, counted on the untrimmed name.
                        if (tcClientname.Length < 2 || tcClientname.Length > 100)
                        {
                            lccheckValid = lccheckValid + "Client Name Should Contain Minimum 2 Alphabets  and Maximun 100 Alphanumeric";
                        }
                        if (string.IsNullOrWhiteSpace(tcMobile))
                        {
                            lccheckValid = lccheckValid + "Enter Mobileno.";
                        }
                        // An empty mobile passes this check, because All is true for an empty
                        // sequence; only the blank check above reports it.
                        if (!tcMobile.All(char.IsDigit))
                        {
                            lccheckValid = lccheckValid + "Please enter Digits..";
                        }
                        if (string.IsNullOrWhiteSpace(tcEmailaddress))
                        {
                            lccheckValid = lccheckValid + "Enter Emailaddress.";
                        }
                        bool isEmail2 = IsValidEmail(tcEmailaddress);
                        if (!isEmail2)
                        {
                            lccheckValid = lccheckValid + "Please Enter Valid Email Address...";
                        }
                        if (string.IsNullOrWhiteSpace(tcLogintype))
                        {
                            lccheckValid = lccheckValid + "Please Select Login As..";
                        }
                    }
                }
                #endregion

                if (!string.IsNullOrWhiteSpace(lccheckValid))
                {
                    // Any leading '~' is trimmed so the message begins with text after the "876~"
                    // code.
                    loLdcommon.gcErrormessage = "876~" + lccheckValid.TrimStart(new Char[] { '~' });
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                if (tnOption == 1)
                {
                    if (Msg != "Y")
                    {
                        // For angle selection 2, a new login number is taken from LOGINCODE_SEQ,
                        // with the value read back in the DOCNUMBER column.
                        if (tnAngleselection == 2)
                        {
                            lcsql = "SELECT LOGINCODE_SEQ.NEXTVAL DOCNUMBER FROM DUAL";
                        }

                        loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldtbslot);
                        if (ldtbslot.Rows.Count > 0)
                        {
                            lcEkycId = Convert.ToString(ldtbslot.Rows[0]["DOCNUMBER"]);
                        }
                        else
                        {
                            // An empty result aborts before any write, with code 876.
                            loLdcommon.gcErrormessage = "876~" + "Sequence Number Not Generated";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();
                            return null;
                        }
                    }

                    #region To Get EKYCAUTHPK sequence
                    lcsql = string.Empty;
                    DataTable ldtbauth = new DataTable();
                    // An existing apt_id from the matched row is reused. A new one is drawn from
                    // AUTHKEYEKYC only when it is blank and angle selection is 2.
                    if (lcapt_id.Trim() == string.Empty)
                    {
                        if (tnAngleselection == 2)
                        {
                            lcsql = lcsql + " select to_char(AUTHKEYEKYC.NEXTVAL) APT_ID  from dual";
                        }
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ldtbauth);
                        if (ldtbauth.Rows.Count > 0)
                        {
                            lcapt_id = Convert.ToString(ldtbauth.Rows[0]["APT_ID"]);
                        }
                    }
                    #endregion
                }

                #region Command
                // The command and transaction share the caller's connection, so the write and the
                // later reload go through the same session.
                OracleCommand loComm = loLdcommon.gcConn.CreateCommand();
                myTransaction = loLdcommon.gcConn.BeginTransaction();
                loComm.Transaction = myTransaction;
                lcsql = "";
                // SQL is built only for angle selection 2 with option 1: an update of name, apt_id
                // and station when a match was found, otherwise an insert with empty last-login
                // status fields.
                if (tnAngleselection == 2 && tnOption == 1)
                {
                    if (Msg == "Y")
                    {
                        lcsql = "";
                        lcsql = lcsql + " update ekyclogin set client_name=:pclient,apt_id=:paptid,Station=:plocation ";
                        lcsql = lcsql + " where ekyclogin_no=:pekycid";
                        AddSqlParameter(loComm, "pclient", tcClientname);
                        AddSqlParameter(loComm, "paptid", lcapt_id);
                        AddSqlParameter(loComm, "plocation", tcLocation);
                        // The update matches on the padded login number, in the same way as the
                        // reload above.
                        AddSqlParameter(loComm, "pekycid", lcEkycId.PadRight(10, ' '));
                    }
                    else
                    {
                        lcsql = "";
                        lcsql = lcsql + " INSERT INTO EKYCLOGIN(EKYCLOGIN_NO,CLIENT_NAME,MOBILE_NO,EMAIL_DETAILS,STATION,APT_ID,LASTLOGINSTATUS,LASTLOGINSTATUSDATE,FLAG,firm_Number,logintype,logincode)";
                        lcsql = lcsql + " VALUES (:pekycid,:pclient,:pmobile,:pemail,:plocation,:paptid,NULL,NULL,NULL,:pfirm,:plogintype,:plogincode)";
                        AddSqlParameter(loComm, "pekycid", lcEkycId);
                        AddSqlParameter(loComm, "pclient", tcClientname);
                        AddSqlParameter(loComm, "pmobile", tcMobile);
                        AddSqlParameter(loComm, "pemail", tcEmailaddress);
                        AddSqlParameter(loComm, "plocation", tcLocation);
                        AddSqlParameter(loComm, "paptid", lcapt_id);
                        AddSqlParameter(loComm, "pfirm", tcFirmnumber);
                        AddSqlParameter(loComm, "plogintype", tcLogintype);
                        AddSqlParameter(loComm, "plogincode", tclogincode);
                    }
                }
                loComm.CommandText = lcsql;
                loComm.CommandType = CommandType.Text;
                // Placeholders are matched by parameter name rather than by the order in which the
                // parameters were added.
                loComm.BindByName = true;
                loComm.ArrayBindCount = 0;
                int lnout = loComm.ExecuteNonQuery();
                #endregion
                // Committing before the reload lets getEkycloginDetails read the new or updated
                // row.
                myTransaction.Commit();

                if (tnOption == 1)
                {
                    // The saved row is reloaded by its login number into the caller's table, and
                    // the result becomes "0~id~aptid", for example "0~1045~88".
                    tdtLoginData = getEkycloginDetails(loLdcommon, tnAngleselection, 1, "", "", lcEkycId, "", "", "", "", "");
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return "0~" + lcEkycId + "~" + lcapt_id;
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Other option values return "0~" without ids and leave tdtLoginData unchanged.
                return "0~";
            }
            catch (Exception memErr)
            {
                // Here the line number is parsed as an integer and stays 0 when the trace gives no
                // line.
                int lnErrorLine = 0;
                if (Regex.IsMatch(memErr.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(memErr.StackTrace, @":line \d+$").Index > 0)
                    {
                        int.TryParse(memErr.StackTrace.Substring(memErr.StackTrace.LastIndexOf(@":line ") + 6), out lnErrorLine);
                    }
                }
                // The transaction is rolled back only if one was begun; failures before
                // BeginTransaction have nothing to undo.
                if (myTransaction != null)
                {
                    myTransaction.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.gcErrormessage = "876~" + memErr.Message + " In Method :" + MethodBase.GetCurrentMethod().Name + " Line No :" + lnErrorLine.ToString();
                // The log's user field joins the user id and the login IP address with no
                // separator.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, memErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcsql);
                return null;
            }
        }
        #endregion

        #region To add bind parameter
        /// <summary>
        /// Sets BindByName on every call, so parameters bind to ":name" placeholders by name, and
        /// turns a null value into DBNull.Value so the column receives SQL NULL.
        /// </summary>
        private static void AddSqlParameter(OracleCommand toCommand, string tcName, object toValue)
        {
            toCommand.BindByName = true;
            toCommand.Parameters.Add(new OracleParameter(tcName, toValue ?? DBNull.Value));
        }
        #endregion
    }
}
