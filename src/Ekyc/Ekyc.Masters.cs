/*
 * Reads master and lookup rows from an Oracle database through the connection held by the shared
 * loLdcommon object and returns them as DataTables. Every method runs the same steps: it requires
 * gcConn to be open already, refuses a 32-bit process on a 64-bit OS unless lbCalledfromccm is
 * true, builds SQL with optional named bind parameters, fills a table through
 * loLdcommon.moDataadapter and closes the connection on most exits. Failure comes back as a null
 * return with the reason in loLdcommon.gcErrormessage. Caught exceptions are also passed to
 * WriteToErrorLog with the SQL text. A caller reusing loLdcommon must reopen gcConn before the
 * next call, except after the DP and introducer lookups run with tbShowerror false.
 */
using System;

using System.Data;

using System.Linq;

using System.Diagnostics;

using System.Reflection;
using System.Web;
using System.Security;
using System.Management;
using System.Security.Cryptography;
using System.Timers;
using System.ServiceProcess;
using System.Xml.XPath;
using System.Xml.Serialization;

using System.Text.RegularExpressions;

using Microsoft.VisualBasic;


using Oracle.ManagedDataAccess.Client;
using System.Reflection.Emit;

namespace Ekyc
{
    public partial class Ekyc
    {

        /// <summary>
        /// Returns bank rows whose due_diligence_done is 'C', limited to one bank code when
        /// tcBankcode has text. When nothing matches it returns an empty table, not null, so null
        /// here always means a failure.
        /// </summary>
        public DataTable getNewEkycBankmasterdetails(Ldcommon.ldclasslibrary loLdcommon, string tcBankcode, bool lbCalledfromccm = false)
        {
            string lcSqlstr = string.Empty;
            DataTable loDatatable = new DataTable();
            
            // The caller must open gcConn first, because this method never opens it. The early
            // return leaves the connection state as it found it.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }
            // On a 32-bit OS the bitness check is skipped. On a 64-bit OS a 32-bit process gets
            // null and a closed connection, unless lbCalledfromccm lets it through.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
               
            }

            try
            {
                lcSqlstr = "select bankcode,bankname,funddate,bankadd1,bankadd2,bankadd3,bankadd4,siteid  from ";
                lcSqlstr += " bankmaster";
                lcSqlstr += " where nvl(due_diligence_done,'') ='C'";
                // The clause text and the parameter are added under the same whitespace test. Keep
                // the two tests matched, or the command will carry a placeholder with no value or
                // a value with no placeholder.
                if (!String.IsNullOrWhiteSpace(tcBankcode))
                {
                    lcSqlstr = lcSqlstr + "and bankcode =:bankcode";
                }
                OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                // Binding by name matches :bankcode to the parameter called "bankcode" rather than
                // by position. The two-parameter queries below depend on this.
                loCommand.BindByName = true;
                if (!String.IsNullOrWhiteSpace(tcBankcode))
                {
                    loCommand.Parameters.Add("bankcode", tcBankcode);
                }
                // The adapter is stored on the shared object and replaced by each call, so it
                // always belongs to the most recent query.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);
                
                // The connection is closed before the table is returned, so a caller running
                // another query must reopen it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return loDatatable;

            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                // The message has the form "SP - <exception message>", a newline, then "Method
                // :<name> Linenumber :<n>". It is also the text passed to the error log below.
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // The log gets the user id joined directly to the login IP address, plus lcSqlstr,
                // so the failing SQL is recorded. If the failure came before the SQL was built,
                // that text is empty.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress,lcSqlstr);
                return null;

            }
        }

        /// <summary>
        /// Returns depository participant rows from dematmasterupdationdistribution, excluding one
        /// constitution value read from ekyccodesetup and optionally limited to one dp_id. Zero
        /// rows always return null. tbShowerror decides whether the connection is closed and "No
        /// records found" is set.
        /// </summary>
        public DataTable getNewEkycDPMaster(Ldcommon.ldclasslibrary loLdcommon, string tcDpid, bool tbShowerror = true, bool lbCalledfromccm = false)
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
            }
            DataTable loDatatable = new DataTable();

            string lcSqlstr = string.Empty;
            string lcCdno = string.Empty;

            // This code lookup runs before the try block, so an exception here reaches the caller
            // without being logged and without gcConn being closed. Only one row is read.
            lcSqlstr = "select codevalue from ekyccodesetup where codename = 'CONSTITUTION' fetch first 1 rows only";
            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(loDatatable);
            if (loDatatable.Rows.Count > 0)
            {
                // If codevalue is DBNull, Convert.ToString gives an empty string, and the
                // exclusion filter below is then left out.
                lcCdno = Convert.ToString(loDatatable.Rows[0]["codevalue"]);
            }

            lcSqlstr = string.Empty;
            // A fresh table keeps the code-setup row out of the result set.
            loDatatable = new DataTable();
            try
            {
                // poaflag is a constant column, so every returned table has the same shape as
                // other DP result sets that carry the flag.
                lcSqlstr = "select dp_id,depository_participant_name as dpname,depository,Address1,city,state,country,pincode,'' as poaflag from  ";
                lcSqlstr += "dematmasterupdationdistribution ";
                // The WHERE clause is assembled in parts. With both values present the text ends
                // "where constitution <> :constitution and dp_id =:dpid". With only a DP id it
                // ends " where dp_id =:dpid". With neither, every row is returned. Under SQL
                // comparison rules, a row whose constitution is null does not satisfy "<>", so it
                // is excluded as well.
                if (!string.IsNullOrWhiteSpace(lcCdno))
                {
                    lcSqlstr += "where constitution <> :constitution";
                }
                if (!String.IsNullOrWhiteSpace(tcDpid))
                {
                    lcSqlstr = lcSqlstr + (string.IsNullOrWhiteSpace(lcCdno) ? " where" : " and") + " dp_id =:dpid";
                }
                OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (!string.IsNullOrWhiteSpace(lcCdno))
                {
                    loCommand.Parameters.Add("constitution", lcCdno);
                }
                if (!String.IsNullOrWhiteSpace(tcDpid))
                {
                    loCommand.Parameters.Add("dpid", tcDpid);
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);

                // No rows gives null whatever tbShowerror is. With tbShowerror false, gcConn stays
                // open and gcErrormessage keeps its earlier value.
                if (loDatatable.Rows.Count == 0)
                {
                    if (tbShowerror)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loLdcommon.gcErrormessage = @"No records found";
                    }
                    return null;
                }
                // gcErrormessage is written on success too, so after a non-null return it holds a
                // row count, not an error.
                loLdcommon.gcErrormessage = "No of records retrieved :" + loDatatable.Rows.Count;
                // With tbShowerror false the connection is left open, so the caller can issue more
                // queries on it and must close it later.
                if (tbShowerror)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                }
                return loDatatable;
            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;

            }


        }

        /// <summary>
        /// Returns the same DP source rows as getNewEkycDPMaster, renamed into introducer columns.
        /// Each row has the constant type 'DP' and category 'B', dp_id becomes introducer_code and
        /// the participant name becomes introducer_name. The constitution exclusion and the null
        /// and connection handling are the same.
        /// </summary>
        public DataTable getIntroducerMaster(Ldcommon.ldclasslibrary loLdcommon, string tcIntroducer, bool tbShowerror = true, bool lbCalledfromccm = false)
        {

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
            }
            DataTable loDatatable = new DataTable();
            string lcSqlstr = string.Empty;
            string lcCdno = string.Empty;

            // Runs outside the try block, like the DP lookup, so a failure here propagates to the
            // caller unlogged.
            lcSqlstr = "select codevalue from ekyccodesetup where codename = 'CONSTITUTION' fetch first 1 rows only";
            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(loDatatable);
            if (loDatatable.Rows.Count > 0)
            {
                lcCdno = Convert.ToString(loDatatable.Rows[0]["codevalue"]);
            }

            lcSqlstr = string.Empty;
            loDatatable = new DataTable();
            try
            {
                // introducet_type, poaflag and gst_state_code are constant columns. They keep the
                // table's column set fixed, whatever the source holds.
                lcSqlstr = "select 'DP' as introducet_type,dp_id as introducer_code,depository_participant_name as  introducer_name,'B' as introducer_cat,depository,Address1,city,state,country,pincode,'' as poaflag, ";
                lcSqlstr += " '' as gst_state_code from dematmasterupdationdistribution  ";
                if (!string.IsNullOrWhiteSpace(lcCdno))
                {
                    lcSqlstr += "where constitution <> :constitution";
                }
                if (!String.IsNullOrWhiteSpace(tcIntroducer))
                {
                    // tcIntroducer is matched against dp_id. " where" or " and" is chosen by
                    // whether the constitution clause was already added.
                    lcSqlstr = lcSqlstr + (string.IsNullOrWhiteSpace(lcCdno) ? " where" : " and") + " dp_id =:introducer";
                }

                OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (!string.IsNullOrWhiteSpace(lcCdno))
                {
                    loCommand.Parameters.Add("constitution", lcCdno);
                }
                if (!String.IsNullOrWhiteSpace(tcIntroducer))
                {
                    loCommand.Parameters.Add("introducer", tcIntroducer);
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);
                
                // As in the DP lookup, zero rows returns null whatever tbShowerror is, and only
                // tbShowerror true closes the connection and sets the message.
                if (loDatatable.Rows.Count == 0)
                {
                    if (tbShowerror)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loLdcommon.gcErrormessage = @"No records found";
                    }
                    return null;
                }
                loLdcommon.gcErrormessage = "No of records retrieved :" + loDatatable.Rows.Count;
                if (tbShowerror)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                }
                return loDatatable;
            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;
            }
        }

        /// <summary>
        /// Reads DPSchemedefinition and returns at most one scheme row, optionally for one da_code.
        /// Unlike the DP and introducer lookups, it always closes gcConn before returning.
        /// </summary>
        public DataTable getBrokSchemeMaster(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false, string lcSchemecode = "")
        {
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
            }
            string lcSqlstr = string.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                // scheme_type is the constant 2, and the description is cut to its first 200
                // characters. da_status 'Y' maps to 'A' and every other status, null included,
                // maps to 'I'.
                lcSqlstr = "Select cast(2 as numeric) as scheme_type,substr(da_description,1,200) as scheme_desc,effectfromdate as start_date,effecttodate as end_date,";
                lcSqlstr += " case when da_status = 'Y' then 'A' else 'I' End as schemestatus,";
                lcSqlstr += " minonamount,maxonamount from DPSchemedefinition  ";
                // The test is against string.Empty, not whitespace, so a blank code of spaces adds
                // the filter. A null code is not equal to string.Empty either, so it also adds the
                // filter, and the ?? below binds string.Empty in its place.
                if (lcSchemecode!= string.Empty)
                { lcSqlstr = lcSqlstr + " where da_code =:schemecode"; }
                // The row limit is applied after the optional filter, so the result holds zero
                // rows or one.
                lcSqlstr += " Order by 1 fetch first 1 rows only";

                OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (lcSchemecode != string.Empty)
                { loCommand.Parameters.Add("schemecode", lcSchemecode ?? string.Empty); }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);
                // Zero rows always closes the connection, sets "No records found" and returns
                // null. Callers cannot tell this apart from an exception except through the
                // message text.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = @"No records found";
                    return null;
                }
                loLdcommon.gcErrormessage = "No of records retrieved :" + loDatatable.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDatatable;

            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;
            }



        }

        /// <summary>
        /// Despite the method name, the query returns state names from statelist, one row per
        /// distinct non-null state, each numbered SrNo. No rows gives an empty table, not null.
        /// </summary>
        public DataTable getCountrymasterdetails(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false)
        {
            string lcSqlstr = string.Empty;
            DataTable loDatatable = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
            }

            try
            {
                // GROUP BY state removes duplicates before ROW_NUMBER runs, so SrNo counts
                // distinct states in order. For source values B, A, A the rows are (1, A) and (2,
                // B). The cast makes SrNo an integer column.
                lcSqlstr = "Select cast(Row_Number()over(order by state) as int)  as SrNo ,state from statelist  ";
                lcSqlstr += " where state is not null group by state ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);

                // The connection is closed on success, so the caller must reopen it before another
                // query.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return loDatatable;

            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;

            }
        }

        /// <summary>
        /// Returns the same distinct, numbered state list as getCountrymasterdetails, with the
        /// state value copied into both statename and statecode. An empty table, not null, means no
        /// states were found.
        /// </summary>
        public DataTable getStatemasterdetails(Ldcommon.ldclasslibrary loLdcommon, string tcCountry, bool lbCalledfromccm = false)
        {

            string lcSqlstr = string.Empty;
            DataTable loDatatable = new DataTable();
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not initiated";
                return null;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please run the application in 64 bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }
            }
            try
            {
                // statename and statecode come from the same column, so consumers expecting a
                // separate code see the name in both fields.
                lcSqlstr = "Select Cast(Row_Number()over(order by STATE) as int) as SrNo,state as statename,STATE as statecode from statelist  ";
                
                lcSqlstr += " where STATE is not null Group by STATE";
             
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                int recordsaffected = loLdcommon.moDataadapter.Fill(loDatatable);
               
                // Like the other lookups, this method closes gcConn after filling the table, and
                // its error path below reports and logs the same way.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return loDatatable;

            }
            catch (Exception lo_Err)
            {
                int stackLineNumber = 0;
                if (Regex.IsMatch(lo_Err.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(lo_Err.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(lo_Err.StackTrace.Substring(lo_Err.StackTrace.LastIndexOf(@":line ") + 6), out stackLineNumber);
                    }
                }
                loLdcommon.gcErrormessage = "SP - " + lo_Err.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " Linenumber :" + stackLineNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;

            }
        }

    }
}
