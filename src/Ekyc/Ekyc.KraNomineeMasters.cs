/*
 * Reads lookup and configuration tables from an Oracle database over the caller's open connection
 * in `loLdcommon`, and checks a GST number against a state code and a PAN. Every public method
 * follows the same steps. It refuses to run unless the connection is open. It refuses a non-64-bit
 * process on a 64-bit OS unless `lbCalledfromccm` is true. It builds the SQL, with an optional
 * bind parameter, into the shared `loLdcommon.moDataadapter` and fills a table. It then closes the
 * connection and returns. Failures come back as null or false, with the reason left in
 * `loLdcommon.gcErrormessage`, so callers must reopen the connection before each call.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns the `isokrano` codes from `kracountrymaster`, skipping rows whose code is blank
        /// or only spaces. When `tcCountrydesc` is null or empty, every such row is returned.
        /// Otherwise only rows whose trimmed, uppercased `CountryDesc` equals the trimmed,
        /// uppercased argument are returned. If nothing matches, the result is an empty table, not
        /// null. Null means a guard failed or an exception was caught.
        /// </summary>
        public DataTable getKRACountrymaster(ldclasslibrary loLdcommon, String tcCountrydesc, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            // The connection is not closed on this path because it is not open. The caller gets
            // null with only the error message set.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            // Only a process that is not 64-bit on a 64-bit OS is rejected, and only when
            // `lbCalledfromccm` is false. On a 32-bit OS this check never fires.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    // The connection is closed before returning here too, so a refused call still
                    // leaves it closed.
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                lcSQL = "SELECT isokrano FROM kracountrymaster";
                // Trimming both sides before `LENGTH` drops codes that are only spaces. In Oracle,
                // `LENGTH` of an empty string is null, and null is not greater than 0, so null
                // codes are dropped as well.
                lcSQL = lcSQL + " WHERE LENGTH(RTRIM(LTRIM(isokrano))) > 0";

                if ((!String.IsNullOrEmpty(tcCountrydesc)))
                {
                    // Both sides are trimmed and uppercased, so the match ignores case and
                    // padding. For example, an argument of "  india " becomes "INDIA" and matches
                    // a stored "India ".
                    lcSQL = lcSQL + " AND UPPER(RTRIM(LTRIM(CountryDesc))) " + "=" + " :countrydesc";
                }
                // Rows come back in descending `countrykey` order, so a caller reading only row 0
                // gets the highest key among the matches.
                lcSQL = lcSQL + " ORDER BY countrykey DESC" ;
                // The adapter is stored on the shared `loLdcommon` object, so each call replaces
                // whatever adapter an earlier call left there.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                // The parameter is added only under the same condition that put `:countrydesc`
                // into the SQL, so the placeholder and the bound value always go together.
                if ((!String.IsNullOrEmpty(tcCountrydesc)))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("countrydesc", tcCountrydesc.Trim().ToUpper()));
                }
                // `Fill` opens and closes a connection only when it was closed on entry. The guard
                // above ensures it is open, so it is still open afterwards and is closed
                // explicitly below.
                int i = loLdcommon.moDataadapter.Fill(ldt);

                // The connection is closed on success as well, so every call ends with it closed
                // whatever the outcome.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                // Pulls a line number out of the stack trace for the error text. It stays 0 when
                // the trace has no ":line" marker or the text after it is not a plain integer.
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                // The message joins the exception text, this method's name and the parsed line
                // number. It is also passed to `WriteToErrorLog` below.
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // The log entry also records the firm number, the user id and login IP joined
                // together with no separator, and the SQL being run when the failure happened.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }
        }

        /// <summary>
        /// Same steps as the country lookup, but against `KRAStateMaster`. It returns
        /// `isokraStatecode` values whose trimmed, uppercased `StateDesc` matches `tcStatedesc`
        /// when that is given.
        /// </summary>
        public DataTable getKRAStatemaster(ldclasslibrary loLdcommon, String tcStatedesc, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                lcSQL = "SELECT isokraStatecode FROM KRAStateMaster";
                lcSQL = lcSQL + " WHERE LENGTH(RTRIM(LTRIM(isokraStatecode))) > 0";

                if ((!String.IsNullOrEmpty(tcStatedesc)))
                {
                    // The match is case-insensitive and ignores padding on both sides, as in the
                    // country lookup.
                    lcSQL = lcSQL + " AND UPPER(RTRIM(LTRIM(StateDesc))) " + "=" + " :statedesc";
                }
                // Results are ordered by `Countrykey` descending, so matches are grouped by that
                // key and not by state.
                lcSQL = lcSQL + " ORDER BY Countrykey DESC" ;
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                if ((!String.IsNullOrEmpty(tcStatedesc)))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("statedesc", tcStatedesc.Trim().ToUpper()));
                }
                int i = loLdcommon.moDataadapter.Fill(ldt);


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }
        }

        /// <summary>
        /// Returns the `KraResidual` rows usable as residual codes, with `residentflag` included.
        /// Which rows appear depends on `NRIoptionflag` in `Euinmst`, read first over the same
        /// connection. When `tcResidualcode` is given, rows are also filtered on a case-insensitive
        /// match of `ResidualDescription`.
        /// </summary>
        public DataTable getNomineeResidualcode(ldclasslibrary loLdcommon, String tcResidualcode, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                DataTable ldt2 = new DataTable();
                // Defaults to "N", so an empty `Euinmst` behaves the same as the option being off.
                string lcNRIoption = "N"; 

                lcSQL = "Select NRIoptionflag from Euinmst";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ldt2);
                // Only the first row's flag is used. A `DBNull` there becomes an empty string
                // through `Convert.ToString`, which is not "Y" and so counts as off.
                if (ldt2.Rows.Count > 0)
                {
                    lcNRIoption = Convert.ToString(ldt2.Rows[0]["NRIoptionflag"]);
                }
                lcSQL = "SELECT isokraresidual,residentflag";
                // With the option on, rows of every `residentflag` are returned and `keyno` is
                // added to the columns.
                if (lcNRIoption == "Y")
                {
                    lcSQL = lcSQL + ",keyno FROM KraResidual WHERE  LENGTH(RTRIM(LTRIM(isokraResidual))) > 0";
                }
                else
                {
                    // With the option off, only rows with `residentflag` '01' are returned, and
                    // `keyno` is not in the select list.
                    lcSQL = lcSQL + " FROM KraResidual WHERE  residentflag  = '01' and  LENGTH(RTRIM(LTRIM(isokraResidual))) > 0";
                }

                if ((!String.IsNullOrEmpty(tcResidualcode)))
                {
                    lcSQL = lcSQL + " AND UPPER(RTRIM(LTRIM(ResidualDescription))) " + "=" + " :residualcode";
                }
                // Ordering by `Keyno` applies in both branches. Oracle allows ordering on a column
                // that is not selected, so the order is the same whether or not `keyno` is
                // returned.
                lcSQL = lcSQL + " ORDER BY Keyno";
                // A new adapter replaces the one used for the flag query. `lcSQL` now holds this
                // statement, so an error from here on is logged with it.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                if ((!String.IsNullOrEmpty(tcResidualcode)))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("residualcode", tcResidualcode.Trim().ToUpper()));
                }
                int i = loLdcommon.moDataadapter.Fill(ldt);


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid+loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }

        }
        /// <summary>
        /// Returns rows of `KraRelation` (key, code, description and the two flags), skipping rows
        /// with a blank code or blank description. When `tnRelationcode` is given, only the row
        /// whose `keyno` matches is returned. Like the residual lookup, it first reads
        /// `NRIoptionflag` from the first row of `Euinmst`, treating no row or a null value as off.
        /// </summary>
        public DataTable getNomineeRelationcode(ldclasslibrary loLdcommon, String tnRelationcode, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                DataTable ldt2 = new DataTable();
                string lcNRIoption = "N";

                lcSQL = "Select NRIoptionflag from Euinmst";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ldt2);
                if (ldt2.Rows.Count > 0)
                {
                    lcNRIoption = Convert.ToString(ldt2.Rows[0]["NRIoptionflag"]);
                }

                lcSQL = "SELECT KeyNo,isokracode, Relationdescription,relationflag,residentflag FROM KraRelation";
                // With the option on, relations of every `residentflag` are included.
                if (lcNRIoption == "Y")
                {
                    lcSQL = lcSQL + " WHERE length(rtrim(ltrim(isokracode))) > 0 and length(rtrim(ltrim(Relationdescription))) > 0";
                }
                else
                {
                    // With the option off, relations whose `residentflag` is '04' are left out.
                    lcSQL = lcSQL + " WHERE length(rtrim(ltrim(isokracode))) > 0 and length(rtrim(ltrim(Relationdescription))) > 0 AND residentflag <> '04'";
                }

                if ((!String.IsNullOrEmpty(tnRelationcode)))
                {
                    // This compares `keyno` directly, not a description, so the argument is only
                    // trimmed and not uppercased before binding.
                    lcSQL = lcSQL + " AND keyno " + "=" + " :relationcode";
                }
                lcSQL = lcSQL + " ORDER BY KeyNo";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                if ((!String.IsNullOrEmpty(tnRelationcode)))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("relationcode", tnRelationcode.Trim()));
                }
                int i = loLdcommon.moDataadapter.Fill(ldt);


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }

        }

        /// <summary>
        /// Returns `videocallflag`, `geolocationflag`, `kraverifyconfig` and `ccinboardingconfig`
        /// from `EUINMST`. This is the same table whose `NRIoptionflag` drives the residual and
        /// relation lookups.
        /// </summary>
        public DataTable getEkycParameter(ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                lcSQL = "SELECT videocallflag,geolocationflag";
                lcSQL = lcSQL + ",kraverifyconfig";
                lcSQL = lcSQL + ",ccinboardingconfig";
                // There is no `WHERE` clause, so every row of the table comes back. The caller
                // decides which row to read.
                lcSQL = lcSQL + " FROM EUINMST";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                int i = loLdcommon.moDataadapter.Fill(ldt);
  
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }
        }

        /// <summary>
        /// Returns every column and row of `ekycdefault` as stored, with no filtering or ordering.
        /// The columns of the result follow the table's own definition.
        /// </summary>
        public DataTable getEkycDefaultvalues(ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            DataTable ldt = new DataTable();

            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            try
            {
                // Because of `SELECT *`, the result's columns change whenever the table's columns
                // change. Callers reading columns by name depend on those names.
                lcSQL = "SELECT * FROM ekycdefault";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                int i = loLdcommon.moDataadapter.Fill(ldt);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return ldt;
            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);
                return null;
            }

        }


        /// <summary>
        /// Checks a GST number in three steps and returns true only if all of them pass. First, its
        /// trimmed length must be exactly 15. Second, its first two characters must equal `Filler2`
        /// in the `ccmstatemaster` row for `tcstate`. Third, its characters at positions 2 to 11
        /// must equal `tcPANno`. Every exit closes the connection, and every false result sets
        /// `gcErrormessage`.
        /// </summary>
        public Boolean validategstno(ldclasslibrary loLdcommon, String tcGSTno, String tcPANno, String tcstate, Boolean lbCalledfromccm = false)
        {
            string lcSQL = string.Empty;
            string lcstatecode = string.Empty;
            DataTable ldt = new DataTable();

            // Unlike the lookups, the guards here sit inside the `try`. So a null `tcGSTno` throws
            // when `Trim` is called, is caught below, and gives false with a logged error.
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection should be in open state to use this method";
                    return false;
                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                    {
                        loLdcommon.gcErrormessage = "Operate in 32 bit mode to use this method";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return false;
                    }
                }
                // Any trimmed length other than 15 is rejected, including numbers longer than 15.
                if (tcGSTno.Trim().Length != 15)
                {
                    loLdcommon.gcErrormessage = "GST No length can not be less than 15 character";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }

                // `tcstate` is bound as given, with no trimming or case change, so it must match
                // `Statecode` exactly.
                lcSQL = "SELECT Filler2 FROM ccmstatemaster WHERE Statecode=:statecode";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("statecode", tcstate));
                int i = loLdcommon.moDataadapter.Fill(ldt);
                // An unknown state code is reported with the same message as a wrong prefix, so
                // the caller cannot tell the two cases apart.
                if (ldt.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Invalid GST Number";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }
                else
                {
                    // If several rows share the state code, only the first one's `Filler2` is
                    // used. A null `Filler2` becomes an empty string and can never equal a
                    // two-character prefix.
                    lcstatecode = Convert.ToString(ldt.Rows[0]["Filler2"]);
                }
                // The comparison uses the untrimmed argument and is case-sensitive. For example,
                // with `Filler2` "27", the number "27ABCDE1234F1Z5" passes this step.
                if (tcGSTno.Substring(0, 2) != lcstatecode)
                {
                    loLdcommon.gcErrormessage = "Invalid GST Number";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }

                // `Substring(2, 10)` takes the ten characters after the prefix. In
                // "27ABCDE1234F1Z5" that is "ABCDE1234F", which must equal `tcPANno` exactly, with
                // no trimming or case folding on either side.
                if (tcGSTno.Substring(2, 10) != tcPANno)
                {
                    loLdcommon.gcErrormessage = "Invalid GST Number as Pan no doesnot match with the gst no ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }

                // The success path also closes the connection, so the caller must reopen it before
                // the next call.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return true;

            }
            catch (Exception ex)
            {
                int llLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, "(?<=:line)(.*)") == true)
                {
                    if (Regex.Match(ex.StackTrace, "(?<=:line)(.*)").Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line") + 6), out llLineno);
                    }
                }
                // The error text and line number are built the same way as in the lookups. The SQL
                // is logged even when the failure happened before any query ran, in which case it
                // is still empty.
                loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + " Method Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number : " + llLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcSQL);

                // Every exception ends as a plain false. The only way to tell it apart from a
                // failed check is the logged entry and the contents of `gcErrormessage`.
                return false;
            }
        }

    }
}
