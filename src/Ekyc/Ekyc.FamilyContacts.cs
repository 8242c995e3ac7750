/*
 * Reads JSON text into a DataTable by plain string splitting, loads every ekycform row, and checks
 * whether an email id or mobile number is already used by other eKYC applications beyond what the
 * requested family relationship allows. The two database methods share the connection, data
 * adapter and message fields of the passed ldclasslibrary object. The connection must already be
 * open when they are called, and they close it on most exits. Callers read the outcome from the
 * return value and its explanation from gcErrormessage, which is set on success too. On any
 * exception, both methods write an error log entry and return null or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using Oracle.ManagedDataAccess.Client;
using Ldcommon;
namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Handles only a flat array of flat objects. All square brackets are removed, and the
        /// objects are split on "},". Column names come from the first object, and each object
        /// becomes a row of string values. For example, [{"a":"1","b":"2"},{"a":"3","b":"4"}] gives
        /// columns a and b with rows (1,2) and (3,4). An empty string throws at the column pass
        /// because the single fragment has no colon, and a null string throws on the first Replace.
        /// </summary>
        public DataTable JsonStringToDataTable(string jsonString, bool datawithseparater = false)
        {
            DataTable dt = new DataTable();

            // Brackets and braces are stripped even when they appear inside values. Splitting on
            // "}," leaves the last object with its closing brace, which the later Replace of "}"
            // removes.
            string[] jsonParts = Regex.Split(jsonString.Replace("[", "").Replace("]", ""), "},");

            List<string> ColumnsName = new List<string>();
            foreach (string jp in jsonParts)
            {
                //Some times , In json some data(,) is comming with "," separator. That data we should handel otherwise column and data wont be map properly
                string[] propData;
                // With the flag set, pairs are split on ,\" instead of a bare comma. A comma
                // inside a value then stays in the value unless a quote follows it.
                if (datawithseparater)
                {
                    propData = Regex.Split(jp.Replace("{", "").Replace("}", ""), ",\"");
                }
                else
                {
                    propData = Regex.Split(jp.Replace("{", "").Replace("}", ""), ",");
                }

                foreach (string rowData in propData)
                {
                    try
                    {
                        // The name is everything before the first colon minus one character, so
                        // each key must end with a quote directly before the colon. For "a":"1",
                        // idx is 3 and Substring(0, 2) gives "a, which becomes a once the quote is
                        // removed. With the separator split, b":"2" gives idx 2 and the name b.
                        int idx = rowData.IndexOf(":");
                        string n = rowData.Substring(0, idx - 1).Replace("\"", "");
                        if (!ColumnsName.Contains(n))
                        {
                            ColumnsName.Add(n);
                        }
                    }
                    catch (Exception)
                    {

                        // A fragment with no colon (idx -1) or a colon at the start (idx 0) makes
                        // Substring throw. The inner exception is dropped, and only the offending
                        // fragment text is reported.
                        throw new Exception(string.Format("Error Parsing Column Name : {0}", rowData));
                    }

                }
                // Only the first object defines the columns. Keys that appear only in later
                // objects have no column, so their pairs fail in the row pass and are skipped.
                break;
            }


            foreach (string AddColumnName in ColumnsName)
            {
                // Names are de-duplicated before trimming but added after it. The trimmed names
                // must therefore stay distinct, because Columns.Add throws on a duplicate name.
                DataColumn dc = dt.Columns.Add(AddColumnName.Trim());
            }


            // The first object is parsed again here so that it also becomes a row.
            foreach (string jp in jsonParts)
            {
                //Some times , In json some data(,) is comming with "," separator. That data we should handel otherwise column and data wont be map properly
                string[] propData;
                if (datawithseparater)
                {
                    propData = Regex.Split(jp.Replace("{", "").Replace("}", ""), ",\"");
                }
                else
                {
                    propData = Regex.Split(jp.Replace("{", "").Replace("}", ""), ",");
                }

                // Columns that a given object does not mention stay DBNull in its row.
                DataRow nr = dt.NewRow();
                foreach (string rowData in propData)
                {
                    try
                    {
                        int idx = rowData.IndexOf(":");
                        string n = rowData.Substring(0, idx - 1).Replace("\"", "");
                        // The value is everything after the first colon with all quotes removed. A
                        // later colon is kept, so "t":"10:30" stores 10:30 as a string.
                        string v = rowData.Substring(idx + 1).Replace("\"", "");
                        nr[n.Trim()] = v;
                    }
                    catch (Exception ex)
                    {
                    }

                }

                // The row is added even if none of its pairs could be parsed.
                dt.Rows.Add(nr);
            }

            return dt;
        }
        /// <summary>
        /// Returns the whole ekycform table, or null when the connection is not open, when a 32-bit
        /// process runs on a 64-bit OS and the call is not marked as coming from ccm, when no rows
        /// exist, or on an error. gcErrormessage says which case occurred.
        /// </summary>
        public DataTable getEmailMobileFamily(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false)
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database Connection Failed!!!";
                return null;
            }

            // On a 32-bit OS this check is skipped. On a 64-bit OS, only a 64-bit process or a ccm
            // caller may continue.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please open application in \"64 Bit\" mode to Perform OCR operation.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            string lcSql = string.Empty;
            DataTable dt = new DataTable();
            try
            {
                // Builds x_asr_no_2 by appending "-" and x_asr_sup only when x_asr_sup is not
                // null. For example, A12 with sup 3 gives A12-3, and A12 with a null sup stays
                // A12.
                lcSql = "Select lx.x_asr_no||CASE WHEN lx.x_asr_sup is null THEN '' ELSE '-'||lx.x_asr_sup End x_asr_no_2 ,";
                lcSql += " lx.x_p_name,lx.x_f_h_name,lx.x_d_name,lx.x_sex,lx.d_birth,lx.x_m_status,";
                lcSql += "lx.x_m_name,lx.x_fil_no,lx.x_p_name1,lx.x_f_h_name1,lx.x_fil_no1,lx.x_cat,";
                lcSql += "lx.x_scat,lx.x_door_sec,lx.x_c_a_add1,lx.x_o_state,lx.x_stay,lx.x_land,lx.pan_no,";
                lcSql += "lx.x_area_dst,lx.x_region,lx.x_type_ent,lx.x_relation,lx.x_depend,lx.x_prog,lx.x_cs_1,";
                lcSql += "lx.x_cs_2, lx.n_fam_income,lx.x_angel,lx.x_rel_code,lx.req_id,lx.unique_id,lx.tax_payer_amt Tax_payer_amt";
                // There is no WHERE clause, so every row of ekycform is fetched.
                lcSql += " from ekycform lx ";

                // The adapter is stored on the shared object, replacing any adapter set by an
                // earlier call.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dt);

                // An empty result returns null rather than an empty table. Callers can tell this
                // case apart from an error only through gcErrormessage.
                if (dt.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No rows fetched..";
                    return null;
                }

                loLdcommon.gcErrormessage = "No of rows fetched  :-" + dt.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return dt;
            }
            catch (Exception lo_e)
            {
                int iRowNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(lo_e.StackTrace, @"line\s\d+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(lo_e.StackTrace, @"line\s\d+").Index > 0)
                    {
                        //Get Line number
                        int.TryParse(lo_e.StackTrace.Substring(lo_e.StackTrace.LastIndexOf(":line ") + 6), out iRowNumber);
                    }
                }

                loLdcommon.gcErrormessage = "Error : " + lo_e.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line : " + iRowNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log gets the method name, the stack trace, the built message, the firm
                // number, the user id joined directly to the login IP address, and the SQL that
                // was running.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, lo_e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
        /// <summary>
        /// Returns true when the given mobile (flag "MO") or email (flag "EM") may be used for the
        /// requested family relationship, and false when too many applications already match or
        /// anything fails. tnAngleselection 2 or 1 selects one of two query shapes. Any other
        /// selection or flag leaves lcSql empty.
        /// </summary>
        public bool ValidateEmailMobileFamily(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcPannumber, string tcEmailMobileFlag, string tcEmailMobiledata, string tcFamily, bool lbCalledfromccm = false, bool lbshowError = true)
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database Connection Failed!!!";
                return false;
            }

            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please open application in \"64 Bit\" mode to Perform OCR operation.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }
            }
            string lcSql = string.Empty;
            string lcMsg;

            // Any flag other than "MO" is labelled Email Id in the duplicate message.
            if (tcEmailMobileFlag == "MO")
            {
                lcMsg = "Mobile Number";
            }
            else
            {
                lcMsg = "Email Id";
            }
            DataTable dt = new DataTable();
            List<OracleParameter> loParameters = new List<OracleParameter>();
            try
            {
                // Selection 2 looks only at approved forms (angelform_ok OK) that have a real firm
                // number and no group file, where a null group file counts as '0000000' through
                // nvl. Family links are left joined from ekycform_f15ca15cb. The contact from the
                // linked form d is compared when d has one; otherwise the form's own contact is
                // used.
                if (tnAngleselection == 2)
                {
                    if (tcEmailMobileFlag == "MO")
                    {
                        lcSql = "select a.firm_no,a.pan_no,a.mobile_no,a.family_in,max(b.x_fil_no) firm_no,max(d.pan_no) pan_no,sum(b.n_fam_income) n_fam_income,count(1) cnt from ";
                        lcSql += "(";
                        lcSql += " Select firm_no,pan_no,mobile_no,family_in";
                        lcSql += " FROM ekycform where angelform_ok = 'OK' and firm_no <> '0000000' and nvl(group_file_no,'0000000') = '0000000'";
                        lcSql += " ) a";
                        lcSql += " left join ekycform_f15ca15cb b on a.firm_no = b.x_fil_no";
                        lcSql += " left join ekycform_f15ca15cb_master c on b.req_id = c.unique_id";
                        lcSql += " left join ekycform d on b.x_fil_no = d.firm_no";
                        lcSql += " where 1 = 1";
                        // When a PAN is given, rows whose master record has no angel PAN are kept
                        // along with rows whose angel PAN matches. Without a PAN, no filtering on
                        // the master happens.
                        if (!string.IsNullOrWhiteSpace(tcPannumber))
                        {
                            lcSql += " and (c.x_angel_pan is null or c.x_angel_pan = :tc_pan)";
                            loParameters.Add(new OracleParameter("tc_pan", tcPannumber));
                        }
                        // Drops a row only when its relation change code is 'C' and its family_in
                        // is 'JO' or null. A null change code counts as 'A', so it never drops.
                        lcSql += " and (nvl(b.x_rel_cd_chng,'A') <> 'C' or nvl(a.family_in,'JO') <> 'JO') and (case when d.mobile_no is null then a.mobile_no else d.mobile_no end = :tc_data)";
                        loParameters.Add(new OracleParameter("tc_data", tcEmailMobiledata));
                        lcSql += " group by a.firm_no,a.pan_no,";
                        lcSql += " a.mobile_no,a.family_in ";
                        // A null family_in is treated as 'IN' and compared with the upper-cased,
                        // trimmed tcFamily. A null tcFamily throws here and ends in the catch,
                        // which returns false.
                        lcSql += " having (case when a.family_in is null then 'IN' else a.family_in end = :tc_family)";
                        loParameters.Add(new OracleParameter("tc_family", tcFamily.ToUpper().Trim()));
                    }
                    else if (tcEmailMobileFlag == "EM")
                    {
                        lcSql = "select a.firm_no,a.pan_no,a.email,a.family_in,max(b.x_fil_no) firm_no,max(d.pan_no) pan_no,sum(b.n_fam_income) n_fam_income,count(1) cnt from ";
                        lcSql += "(";
                        lcSql += " Select firm_no,pan_no,nvl(email_id,'') email,family_in";
                        lcSql += " FROM ekycform where angelform_ok = 'OK' and firm_no <> '0000000' and nvl(group_file_no,'0000000') = '0000000'";
                        lcSql += " ) a";
                        lcSql += " left join ekycform_f15ca15cb b on a.firm_no = b.x_fil_no";
                        lcSql += " left join ekycform_f15ca15cb_master c on b.req_id = c.unique_id";
                        lcSql += " left join ekycform d on b.x_fil_no = d.firm_no";
                        lcSql += " where 1 = 1";
                        if (!string.IsNullOrWhiteSpace(tcPannumber))
                        {
                            lcSql += " and (c.x_angel_pan is null or c.x_angel_pan = :tc_pan)";
                            loParameters.Add(new OracleParameter("tc_pan", tcPannumber));
                        }
                        lcSql += " and (nvl(b.x_rel_cd_chng,'A') <> 'C' or nvl(a.family_in,'JO') <> 'JO') and (case when d.email_id is null then a.email else d.email_id end = :tc_data)";
                        loParameters.Add(new OracleParameter("tc_data", tcEmailMobiledata));
                        lcSql += " group by a.firm_no,a.pan_no,";
                        lcSql += " a.email,a.family_in ";
                        lcSql += " having (case when a.family_in is null then 'IN' else a.family_in end = :tc_family)";
                        loParameters.Add(new OracleParameter("tc_family", tcFamily.ToUpper().Trim()));
                    }
                }
                else if (tnAngleselection == 1)
                {
                    // Selection 1 also counts the current user's own firm (gcFirmnumber) even
                    // before it is approved. It requires unable_to_ok 'NO' and a null group file.
                    // The reported firm_no becomes the current firm whenever the linked form has a
                    // PAN.
                    if (tcEmailMobileFlag == "MO")
                    {
                        // add_cnt is 0 when the current firm is recorded with relation HF in
                        // ekycform_f15ca15cb, and 1 otherwise. Here it only splits groups, because
                        // it appears in GROUP BY but not in the select list.
                        lcSql = "select a.firm_no,a.pan_no,a.mobile_no,a.family_in,case when d.pan_no is null then a.firm_no else :tc_firm end firm_no,case when d.pan_no is null then a.firm_no else d.pan_no end pan_no,count(1) cnt ";
                        lcSql += " from (select a.firm_no,a.pan_no,a.mobile_no,a.family_in,count(1) cnt,sum(n_fam_income) n_fam_income,(case when ";
                        lcSql += ":tc_firm = ";
                        lcSql += "(select x_fil_no from ekycform_f15ca15cb where relation = 'HF' and x_fil_no = :tc_firm)";
                        lcSql += " then 0 else 1 end) add_cnt from((select firm_no,pan_no,mobile_no,family_in,n_fam_income from ekycform where (angelform_ok = 'OK' or firm_no = :tc_firm) and unable_to_ok = 'NO' and group_file_no is null and firm_no <> '0000000' ";
                        lcSql += ") ) a group by a.firm_no,a.pan_no,a.mobile_no,a.family_in) a";
                        lcSql += " left join ekycform_f15ca15cb b on a.firm_no = b.x_fil_no ";
                        lcSql += " left join ekycform_f15ca15cb_master c on b.req_id = c.unique_id ";
                        lcSql += " left join (Select distinct firm_no,pan_no,mobile_no FROM ekycform where (angelform_ok = 'OK' or firm_no = :tc_firm) and unable_to_ok = 'NO') d on b.x_fil_no = d.firm_no";
                        lcSql += " where 1 = 1";
                        // tc_firm is added once but used many times in the SQL. Name binding at
                        // the adapter lets that single parameter fill every :tc_firm placeholder.
                        loParameters.Add(new OracleParameter("tc_firm", loLdcommon.gcFirmnumber));
                        if (!string.IsNullOrWhiteSpace(tcPannumber))
                        {
                            lcSql += " and(c.x_angel_pan is null or c.x_angel_pan = :tc_pan)";
                            loParameters.Add(new OracleParameter("tc_pan", tcPannumber));
                        }
                        lcSql += " and (nvl(b.x_rel_cd_chng,'A') <> 'C' or nvl(a.family_in,'JO') <> 'JO') and(case when d.mobile_no is null then a.mobile_no else d.mobile_no end = :tc_data)";
                        loParameters.Add(new OracleParameter("tc_data", tcEmailMobiledata));
                        lcSql += " group by a.firm_no,case when d.pan_no is null then a.firm_no else :tc_firm end,";
                        lcSql += " case when d.pan_no is null then a.firm_no else d.pan_no end, a.pan_no,";
                        lcSql += " a.mobile_no,a.family_in,a.add_cnt ";
                        lcSql += " having (case when a.family_in is null then 'IN' else a.family_in end = :tc_family)";
                        loParameters.Add(new OracleParameter("tc_family", tcFamily.ToUpper().Trim()));
                        // Drops groups whose effective PAN is already an HF angel PAN with a set,
                        // non-'X' f15ca15cb_ok flag. The current firm's own PAN is exempt.
                        lcSql += " and ((case when d.pan_no is null then a.firm_no else d.pan_no end NOT IN (Select distinct x_angel_pan From ekycform_f15ca15cb where x_relation = 'HF' and x_angel_pan is not null and nvl(f15ca15cb_ok,'X') <> 'X')) OR (case when d.pan_no is null then a.firm_no else d.pan_no end = :tc_firm))";
                        // This condition does not depend on the group. If any master record tied
                        // to a pair of firms (the current firm or approved ones) has
                        // x_angle_fll_ok 'YES', every group is removed and the check returns true.
                        // When no master record is tied to such a pair, the NOT IN test passes.
                        lcSql += " and ('YES' Not In (select DISTINCT nvl(reject,'NO') from (select unique_id,x_angel_pan,nvl(x_angle_fll_ok,'NO') reject from ekycform_f15ca15cb_master where unique_id in(select distinct req_id from ekycform_f15ca15cb where x_angel_pan in (select firm_no from ekycform where ((firm_no = :tc_firm) OR (angelform_ok = 'OK' and unable_to_ok = 'NO'))) and x_fil_no in (select firm_no from ekycform where ((firm_no = :tc_firm) OR (angelform_ok = 'OK' and unable_to_ok = 'NO')))))A)";
                        lcSql += ")";
                    }
                    else if (tcEmailMobileFlag == "EM")
                    {
                        lcSql = "select a.firm_no,a.pan_no,a.email,a.family_in,case when d.pan_no is null then a.firm_no else :tc_firm end firm_no,case when d.pan_no is null then a.firm_no else d.pan_no end pan_no,count(1) cnt ";
                        lcSql += " from (select a.firm_no,a.pan_no,a.email,a.family_in,count(1) cnt,sum(n_fam_income) n_fam_income,(case when ";
                        lcSql += ":tc_firm = ";
                        lcSql += "(select x_fil_no from ekycform_f15ca15cb where relation = 'HF' and x_fil_no = :tc_firm)";
                        lcSql += " then 0 else 1 end) add_cnt from((select firm_no,pan_no,nvl(email_id,'') email,family_in,n_fam_income from ekycform where (angelform_ok = 'OK' or firm_no = :tc_firm) and unable_to_ok = 'NO' and group_file_no is null and firm_no <> '0000000' ";
                        lcSql += ") ) a group by a.firm_no,a.pan_no,a.email,a.family_in) a";
                        lcSql += " left join ekycform_f15ca15cb b on a.firm_no = b.x_fil_no ";
                        lcSql += " left join ekycform_f15ca15cb_master c on b.req_id = c.unique_id ";
                        lcSql += " left join (Select distinct firm_no,pan_no,nvl(email_id,'') email FROM ekycform where (angelform_ok = 'OK' or firm_no = :tc_firm) and unable_to_ok = 'NO') d on b.x_fil_no = d.firm_no";
                        lcSql += " where 1 = 1";
                        loParameters.Add(new OracleParameter("tc_firm", loLdcommon.gcFirmnumber));
                        if (!string.IsNullOrWhiteSpace(tcPannumber))
                        {
                            lcSql += " and(c.x_angel_pan is null or c.x_angel_pan = :tc_pan)";
                            loParameters.Add(new OracleParameter("tc_pan", tcPannumber));
                        }
                        lcSql += " and (nvl(b.x_rel_cd_chng,'A') <> 'C' or nvl(a.family_in,'JO') <> 'JO') and(case when d.email is null then a.email else d.email end = :tc_data)";
                        loParameters.Add(new OracleParameter("tc_data", tcEmailMobiledata));
                        lcSql += " group by a.firm_no,case when d.pan_no is null then a.firm_no else :tc_firm end,";
                        lcSql += " case when d.pan_no is null then a.firm_no else d.pan_no end, a.pan_no,";
                        lcSql += " a.email,a.family_in,a.add_cnt ";
                        lcSql += " having (case when a.family_in is null then 'IN' else a.family_in end = :tc_family)";
                        loParameters.Add(new OracleParameter("tc_family", tcFamily.ToUpper().Trim()));
                        lcSql += " and ((case when d.pan_no is null then a.firm_no else d.pan_no end NOT IN (Select distinct x_angel_pan From ekycform_f15ca15cb where x_relation = 'HF' and x_angel_pan is not null and nvl(f15ca15cb_ok,'X') <> 'X')) OR (case when d.pan_no is null then a.firm_no else d.pan_no end = :tc_firm))";
                        lcSql += " and ('YES' not In (select DISTINCT nvl(reject,'NO') from (select unique_id,x_angel_pan,nvl(x_angle_fll_ok,'NO') reject from ekycform_f15ca15cb_master where unique_id in(select distinct req_id from ekycform_f15ca15cb where x_angel_pan in (select firm_no from ekycform where ((firm_no = :tc_firm) OR (angelform_ok = 'OK' and unable_to_ok = 'NO'))) and x_fil_no in (select firm_no from ekycform where ((firm_no = :tc_firm) OR (angelform_ok = 'OK' and unable_to_ok = 'NO')))))A)";
                        lcSql += ")";
                    }
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // ODP.NET binds by position unless BindByName is set. Here the parameters are
                // added in a different order from the placeholders, and tc_firm repeats, so names
                // are required.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParameters.ToArray());
                loLdcommon.moDataadapter.Fill(dt);

                // With zero rows, the method returns true and leaves gcErrormessage holding
                // whatever an earlier call put there.
                bool lbResult = true;
                if (dt.Rows.Count > 0)
                {
                    int iRowCount = dt.Rows.Count;
                    // Each relationship allows a different number of existing matches. IN allows
                    // none, HF allows one, and HW and HS allow two, so HW fails at 3 rows and
                    // passes at 2. Any other code never fails.
                    switch (tcFamily.ToUpper().Trim())
                    {
                        case "IN":
                            if(iRowCount > 0)
                                lbResult = false;
                            break;
                        case "HF":
                            if (iRowCount > 1)
                                lbResult = false;
                            break;
                        case "HW":
                            if (iRowCount > 2)
                                lbResult = false;
                            break;
                        case "HS":
                            if (iRowCount > 2)
                                lbResult = false;
                            break;
                        default:
                            break;
                    }
                    if (lbResult)
                    {
                        loLdcommon.gcErrormessage = "No of rows fetched  :-" + dt.Rows.Count;
                    }
                    else
                    {
                        loLdcommon.gcErrormessage = "There is already existing Ekyc Application with given " + lcMsg + " & Status Relationship of Family, Please re-check and try again!!";
                    }
                }

                // When lbshowError is false on a normal return, the connection is left open so the
                // caller can keep using it. The error path always closes it.
                if (lbshowError)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                }
                return lbResult;
            }
            catch (Exception lo_e)
            {
                // The same line-number recovery and logging as in getEmailMobileFamily are used
                // here. Because this path also returns false, a caller tells an error apart from a
                // duplicate only through gcErrormessage.
                int iRowNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(lo_e.StackTrace, @"line\s\d+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(lo_e.StackTrace, @"line\s\d+").Index > 0)
                    {
                        //Get Line number
                        int.TryParse(lo_e.StackTrace.Substring(lo_e.StackTrace.LastIndexOf(":line ") + 6), out iRowNumber);
                    }
                }

                loLdcommon.gcErrormessage = "Error : " + lo_e.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line : " + iRowNumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, lo_e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return false;
            }
        }
    }
}
