/*
 * Reads eKYC lookup lists and bank branch (IFSC) details from an Oracle database through a shared
 * ldclasslibrary object, and returns each result as a DataTable or null. Every method first
 * requires the shared connection gcConn to be open already, and refuses to run from a 32-bit
 * process on a 64-bit OS unless the caller says it came through CCM. Each method then builds SQL
 * with an optional bound filter, fills it through the shared moDataadapter, and reports its status
 * through gcErrormessage. Most exit paths close gcConn, so a caller must reopen it before each
 * further call.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns SHORT_CODE and STATUS rows of type 'P', optionally limited to one STATUS. Zero
        /// rows, a refused call and an exception all return null, and only gcErrormessage tells
        /// them apart.
        /// </summary>
        public DataTable getPoliticalconn(Ldcommon.ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false, string lcPoliticalconn = "")
        {
            // Nothing here opens the connection. When it is closed the method returns null at once
            // and leaves the connection as it is.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "UP-GETSystemDate ERROR-The connection is not open.";
                return null;
            }
            // The check only applies on a 64-bit OS, where a 32-bit process is allowed only if
            // lbCalledfromccm is true. When the call is refused, the connection is closed before
            // returning null, unlike the closed-connection case above.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "From 64-bit program the functionality is available through CCM only.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // lcSql is declared outside the try so the catch block can pass the SQL text that
            // failed to the error log.
            string lcSql = String.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                lcSql = " SELECT SHORT_CODE,STATUS ";
                lcSql += " FROM INDIVIDUAL_EKYC_CODES ";
                lcSql += " WHERE DOCUMENT_TYPE = 'P' ";
                // A null argument is not equal to string.Empty, so it also adds the filter. The
                // null is then bound as an empty string, which Oracle treats as NULL, so "STATUS =
                // NULL" matches nothing and the call returns null with "No records found."
                if (lcPoliticalconn != string.Empty)
                {
                    lcSql = lcSql + " AND STATUS = :lcPoliticalconn";
                }
                lcSql += " ORDER BY LONG_CODE";
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                // BindByName makes ODP.NET match the parameter to ":lcPoliticalconn" by name
                // instead of by position. The same emptiness test guards both the SQL clause and
                // the Add, so the placeholder and the parameter are always added together.
                loCommand.BindByName = true;
                if (lcPoliticalconn != string.Empty)
                {
                    loCommand.Parameters.Add("lcPoliticalconn", lcPoliticalconn ?? string.Empty);
                }
                // The adapter is stored on the shared object, and each call replaces the one left
                // by the previous call.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int lnReadrecords = loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result is treated as a failure: the method closes the connection and
                // returns null instead of an empty table.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No records found.";
                    return null;
                }
                else
                {
                    // On success gcErrormessage holds an informational count, for example "Records
                    // found count = 4", not an error.
                    loLdcommon.gcErrormessage = "Records found count = " + loDatatable.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return loDatatable;
                }
            }
            catch (Exception leError)
            {
                int lnerrornumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(leError.StackTrace, @":line\s\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(leError.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(leError.StackTrace.Substring(leError.StackTrace.LastIndexOf(":line") + 6), out lnerrornumber);
                }

                // This produces a two-line message, for example "Error - <message>" followed by
                // "Method Name - getPoliticalconn:57".
                loLdcommon.gcErrormessage = "Error - " + leError.Message + Environment.NewLine + "Method Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + lnerrornumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are joined into a single argument. The SQL text
                // is logged with the error, and the exception is not rethrown, so callers see only
                // the null.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, leError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Returns DOC_SUBMIT codes with their STATUS for type 'A' rows. When the caller passes no
        /// code, the filter code is taken from the first stored individual record.
        /// </summary>
        public DataTable getDocsubmission(Ldcommon.ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false, string lcDocsubmitcode = "")
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "UP-GETSystemDate ERROR-The connection is not open.";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "From 64-bit program the functionality is available through CCM only.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            string lcSql = String.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                // This query has no WHERE clause and no ORDER BY. Because of that, "first row" is
                // whichever joined EXTENDED_INDIV_INFO/CUSTOMERS row the database returns first.
                // NVL turns a missing DOC_SUBMITTED_CODE into '00'.
                lcSql += " SELECT NVL(DOC_SUBMITTED_CODE,'00') DOC_SUBMIT ";
                lcSql += " FROM EXTENDED_INDIV_INFO A INNER JOIN CUSTOMERS B ON A.FIRM_ID = B.FIRM_ID AND A.INDIVIDUAL_CODE = B.INDIVIDUAL_CODE ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // A code passed in by the caller always wins. The stored code is used only when
                // lcDocsubmitcode is empty and the first query returned at least one row.
                if (loDatatable.Rows.Count > 0 && lcDocsubmitcode == string.Empty)
                {
                    lcDocsubmitcode = Convert.ToString(loDatatable.Rows[0]["DOC_SUBMIT"]).Trim();
                }

                // A fresh table is needed here, because filling the old one would merge the second
                // result's columns and rows into the first query's DOC_SUBMIT rows.
                loDatatable = new DataTable();
                // The CASE maps STATUS text to a code. 'Proof of Indentity' becomes '01', 'Proof
                // of Address' becomes '02', and anything else becomes '00'. The text is compared
                // exactly as written.
                lcSql = " SELECT CASE WHEN STATUS = 'Proof of Indentity' THEN '01' ";
                lcSql += " WHEN STATUS = 'Proof of Address' THEN '02' ";
                lcSql += " ELSE '00' END DOC_SUBMIT,STATUS ";
                lcSql += " FROM INDIVIDUAL_EKYC_CODES ";
                lcSql += " WHERE DOCUMENT_TYPE = 'A' ";
                // If the first query found no rows and no code was passed, no filter is added and
                // every type 'A' row is returned.
                if (lcDocsubmitcode != string.Empty)
                {
                    // Oracle cannot use a SELECT alias in WHERE, so the whole CASE is repeated.
                    // For example, code "02" keeps only rows whose STATUS is 'Proof of Address',
                    // and "00" keeps rows matching neither text.
                    lcSql = lcSql + " AND CASE WHEN STATUS = 'Proof of Indentity' THEN '01' WHEN STATUS = 'Proof of Address' THEN '02' ELSE '00' END = :lcDocsubmitcode";
                }
                lcSql += " ORDER BY LONG_CODE";
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (lcDocsubmitcode != string.Empty)
                {
                    loCommand.Parameters.Add("lcDocsubmitcode", lcDocsubmitcode ?? string.Empty);
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int lnReadrecords = loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No records found.";
                    return null;
                }
                else
                {
                    loLdcommon.gcErrormessage = "Records found count = " + loDatatable.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return loDatatable;
                }
            }
            catch (Exception leError)
            {
                int lnerrornumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(leError.StackTrace, @":line\s\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(leError.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(leError.StackTrace.Substring(leError.StackTrace.LastIndexOf(":line") + 6), out lnerrornumber);
                }

                loLdcommon.gcErrormessage = "Error - " + leError.Message + Environment.NewLine + "Method Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + lnerrornumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, leError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Returns LONG_CODE and STATUS rows of type 'I'. It can filter by LONG_CODE but orders by
        /// SHORT_CODE, so the returned order follows a column that is not returned.
        /// </summary>
        public DataTable getAnnualincome(Ldcommon.ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false, string lcAicode = "")
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "UP-GETSystemDate ERROR-The connection is not open.";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "From 64-bit program the functionality is available through CCM only.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            string lcSql = String.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                lcSql = " SELECT LONG_CODE,STATUS ";
                lcSql += " FROM INDIVIDUAL_EKYC_CODES ";
                lcSql += " WHERE DOCUMENT_TYPE = 'I' ";
                // As in the other lookups, a null lcAicode adds the filter and binds an empty
                // string, which Oracle treats as NULL, so nothing matches.
                if (lcAicode != string.Empty)
                {
                    lcSql = lcSql + " AND LONG_CODE = :lcAicode";
                }
                lcSql += " ORDER BY SHORT_CODE";
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (lcAicode != string.Empty)
                {
                    loCommand.Parameters.Add("lcAicode", lcAicode ?? string.Empty);
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int lnReadrecords = loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No records found.";
                    return null;
                }
                else
                {
                    loLdcommon.gcErrormessage = "Records found count = " + loDatatable.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return loDatatable;
                }
            }
            catch (Exception leError)
            {
                int lnerrornumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(leError.StackTrace, @":line\s\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(leError.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(leError.StackTrace.Substring(leError.StackTrace.LastIndexOf(":line") + 6), out lnerrornumber);
                }

                loLdcommon.gcErrormessage = "Error - " + leError.Message + Environment.NewLine + "Method Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + lnerrornumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, leError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Returns distinct LONG_CODE and STATUS rows of type 'E'. The category source is chosen by
        /// the GENERAL flag in SETUPS.
        /// </summary>
        public DataTable getEducationcode(Ldcommon.ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false, string lcEducationcode = "")
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "UP-GETSystemDate ERROR-The connection is not open.";
                return null;
            }
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "From 64-bit program the functionality is available through CCM only.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // EducationStatus defaults to "N", so with an empty SETUPS table the 'CI' source is
            // used.
            string lcSql = String.Empty, EducationStatus = "N";
            DataTable loDatatable = new DataTable();
            // This SETUPS read runs before the try block. An exception here is not caught or
            // logged by this method, and it propagates to the caller with the connection still
            // open.
            lcSql = " SELECT NVL(GENERAL,'N') GENERAL FROM SETUPS ";
            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
            int lnReadrecord = loLdcommon.moDataadapter.Fill(loDatatable);
            if (loDatatable.Rows.Count > 0)
            {
                // Only the first SETUPS row is read, and the value is not trimmed. NVL maps a NULL
                // GENERAL to 'N'.
                EducationStatus = Convert.ToString(loDatatable.Rows[0]["GENERAL"]);
            }

            DataTable loDatatable1 = new DataTable();
            try
            {

                // DISTINCT removes repeated LONG_CODE/STATUS pairs that can appear within the
                // chosen category source.
                lcSql = " SELECT DISTINCT LONG_CODE,STATUS ";              
                lcSql += " FROM INDIVIDUAL_EKYC_CODES ";
                lcSql += " WHERE DOCUMENT_TYPE = 'E' ";
                // The comparison is exact and case-sensitive. Only "Y" selects 'EK'; any other
                // value, such as "y" or "Y " with a trailing space, selects 'CI'.
                if (EducationStatus == "Y")
                {
                   lcSql += " AND CATEGORY_SOURCE = 'EK' ";
                }
                else {
                    lcSql += " AND CATEGORY_SOURCE = 'CI' ";
                }
                if (lcEducationcode != string.Empty)
                {
                    lcSql = lcSql + "  AND LONG_CODE = :lcEducationcode";
                }

                lcSql += " ORDER BY LONG_CODE";
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                loCommand.BindByName = true;
                if (lcEducationcode != string.Empty)
                {
                    // The value is trimmed only when it is bound, but the emptiness test above
                    // uses the untrimmed value. A code of "  " therefore adds the filter and binds
                    // "", which Oracle treats as NULL, so no rows match.
                    loCommand.Parameters.Add("lcEducationcode", lcEducationcode.Trim());
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable1);
                if (loDatatable1.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No records found.";
                    return null;
                }
                else
                {
                    loLdcommon.gcErrormessage = "Records found count = " + loDatatable1.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return loDatatable1;
                }
            }
            catch (Exception leError)
            {
                int lnerrornumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(leError.StackTrace, @":line\s\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(leError.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(leError.StackTrace.Substring(leError.StackTrace.LastIndexOf(":line") + 6), out lnerrornumber);
                }

                loLdcommon.gcErrormessage = "Error - " + leError.Message + Environment.NewLine + "Method Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + lnerrornumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, leError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Looks up current IFSC master rows by IFSC code, MICR code, both or neither. lbOnlyMICR
        /// picks a short single-table column set; otherwise the full row is returned plus a CTS
        /// institution code.
        /// </summary>
        public DataTable getNewEkycIFSCmaster(Ldcommon.ldclasslibrary loLdcommon, string tcIfSCcode, Boolean lbShowError = true, Boolean lbCalledfromccm = false, Boolean lbOnlyMICR = false, String tcMICRcode = "")
        {
            // lcSql is declared before the checks so the catch block can log whichever of the two
            // queries was running when it failed.
            string lcSql = String.Empty;
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "UP-GETSystemDate ERROR-The connection is not open.";
                return null;
            }

            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false && lbCalledfromccm == false)
                {
                    loLdcommon.gcErrormessage = "From 64-bit program the functionality is available through CCM only.";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            try
            {
                DataTable loDatatable = new DataTable();
                string lccc = string.Empty;
                // Reads the SYMBOLFORCC parameter. If no row exists, lccc stays empty.
                lcSql = "SELECT TRIM(VALUE) CC FROM GENPARAMETERS WHERE NAME = 'SYMBOLFORCC'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                int lnReadrecord = loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count > 0)
                {
                    lccc = Convert.ToString(loDatatable.Rows[0]["CC"]);
                }

                lcSql = string.Empty;
                DataTable loDatatable1 = new DataTable();
                if (lbOnlyMICR)
                {
                    // Oracle treats '' as NULL, so NVL(column,'') still returns NULL here. Null
                    // columns therefore arrive in the DataTable as DBNull.
                    lcSql = " SELECT IM.IFSC, NVL(IM.MICR_CODE,'') MICR_CODE, NVL(IM.BANK_CODE,'') BANK_CODE, NVL(IM.BANK,'') BANK, NVL(IM.BRANCH_FAX_NUM,'') BRANCH_FAX, NVL(IM.BRANCH_NAME,'') BRANCH_NAME ";
                    lcSql += " FROM ifsc_master IM ";
                    // The effective window is open on any side that is NULL. For example, a row
                    // with a NULL effective_from and an effective_to of yesterday fails the test
                    // and is excluded. A row with both dates NULL is always current.
                    lcSql += " WHERE SYSDATE BETWEEN NVL(IM.effective_from,SYSDATE) AND NVL(IM.effective_to,SYSDATE) ";
                    if (!string.IsNullOrWhiteSpace(tcIfSCcode))
                    {
                        lcSql = lcSql + " AND IM.ifsc = :tcIfSCcode";
                    }
                    if (!string.IsNullOrWhiteSpace(tcMICRcode))
                    {
                        // Because NVL(MICR_CODE,'') stays NULL, rows without a MICR code never
                        // match a MICR filter.
                        lcSql = lcSql + " AND NVL(IM.MICR_CODE,'') = :tcMICRcode";
                    }
                }
                else {
                    // The WITH clause x holds only the currently effective ifsc_master rows. It is
                    // used inside the join so that MICR codes are matched only against current
                    // rows.
                    lcSql = " WITH x ";
                    lcSql += " AS(SELECT * ";
                    lcSql += " FROM ifsc_master IM ";
                    lcSql += " WHERE SYSDATE BETWEEN NVL(IM.effective_from,SYSDATE) AND NVL(IM.effective_to,SYSDATE)) ";
                    lcSql += " SELECT ifsc_master.IFSC, ifsc_master.BRANCH_FAX_NUM BRANCH_FAX, ifsc_master.BRANCH_NAME, ifsc_master.BRANCH_STATE, ifsc_master.MICR_CODE, ifsc_master.BANK_CODE, ifsc_master.BANK, ifsc_master.AC_NEFT_OPERATION_DT, ifsc_master.AC_RTGS_OPERATION_DT, ifsc_master.AC_IMPS_OPERATION_DT, ";
                    lcSql += " ifsc_master.AC_UPI_OPERATION_DT, ifsc_master.NEFT,ifsc_master.RTGS,ifsc_master.IMPS,ifsc_master.UPI,ifsc_master.EFFECTIVE_FROM,ifsc_master.EFFECTIVE_TO, ctrl_read_cts_bankdetails.INSTITUTION_CODE CTRL_INSTITUTION_CODE ";
                    lcSql += " FROM ifsc_master ";
                    // For each IFSC, takes the smallest institution code among matching CTS rows.
                    // This yields at most one row per IFSC, so the LEFT JOIN cannot duplicate
                    // master rows. IFSCs without a match are still returned with a NULL
                    // CTRL_INSTITUTION_CODE.
                    lcSql += " LEFT JOIN (SELECT IM.ifsc, MIN(CTS.INSTITUTION_CODE) INSTITUTION_CODE ";
                    lcSql += " FROM ctrl_read_cts_bankdetails CTS ";
                    // CTS institution codes are trimmed and left-padded with zeros to nine
                    // characters before comparing. For example, '1234567' becomes '001234567' and
                    // then matches a MICR code stored as '001234567'.
                    lcSql += " INNER JOIN x IM ON trim(IM.MICR_CODE) = lpad(trim(CTS.INSTITUTION_CODE),9,'0') ";
                    // lccc is pasted into the SQL text unbound, between DIRECTION_CODE and the
                    // literal N'. The stored parameter must supply text that turns this into a
                    // valid condition. With an empty lccc the text reads "DIRECTION_CODEN'", which
                    // fails to parse and ends in the catch block.
                    lcSql = lcSql + " WHERE CTS.DIRECTION_CODE" + lccc + "N' AND lpad(trim(CTS.INSTITUTION_CODE),9,'0') <> '000000000' GROUP BY IM.ifsc) ctrl_read_cts_bankdetails ON ifsc_master.ifsc = ctrl_read_cts_bankdetails.ifsc ";
                    lcSql += " WHERE SYSDATE BETWEEN NVL(ifsc_master.effective_from,SYSDATE) AND NVL(ifsc_master.effective_to,SYSDATE) ";
                    // Whitespace-only or null codes add no filter. With neither filter set, every
                    // currently effective row is returned.
                    if (!string.IsNullOrWhiteSpace(tcIfSCcode))
                    {
                        lcSql = lcSql + " AND ifsc_master.ifsc = :tcIfSCcode";
                    }
                    if (!string.IsNullOrWhiteSpace(tcMICRcode))
                    {
                        lcSql = lcSql + " AND NVL(ifsc_master.MICR_CODE,'') = :tcMICRcode";
                    }
                }
                OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                loCommand.BindByName = true;
                // These bindings use the same IsNullOrWhiteSpace tests as the SQL clauses, so each
                // placeholder gets a parameter. The values are not trimmed, so a code with
                // surrounding spaces is compared exactly as given.
                if (!string.IsNullOrWhiteSpace(tcIfSCcode))
                {
                    loCommand.Parameters.Add("tcIfSCcode", tcIfSCcode);
                }
                if (!string.IsNullOrWhiteSpace(tcMICRcode))
                {
                    loCommand.Parameters.Add("tcMICRcode", tcMICRcode);
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int lnReadrecords = loLdcommon.moDataadapter.Fill(loDatatable1);
                // Only an IFSC lookup treats an empty result as an error. A MICR-only or
                // unfiltered query with no matches returns an empty table rather than null.
                if (!string.IsNullOrWhiteSpace(tcIfSCcode))
                {
                    if (loDatatable1.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = "IFSC is invalid or not yet updated";
                        // lbShowError only decides whether the connection is closed here. When it
                        // is false, this path returns null with gcConn left open and
                        // gcErrormessage set.
                        if (lbShowError)
                        {
                            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                        }
                        return null;
                    }
                }

                // The success path does not set gcErrormessage, so it keeps whatever text an
                // earlier call left there.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDatatable1;
            }
            catch (Exception leError)
            {
                int lnerrornumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(leError.StackTrace, @":line\s\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(leError.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(leError.StackTrace.Substring(leError.StackTrace.LastIndexOf(":line") + 6), out lnerrornumber);
                }

                loLdcommon.gcErrormessage = "Error - " + leError.Message + Environment.NewLine + "Method Name - " + System.Reflection.MethodBase.GetCurrentMethod().Name + ":" + lnerrornumber.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The logged SQL is whichever statement was last assigned. That can be the
                // SYMBOLFORCC query if that read failed, or the fully built IFSC query otherwise.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, leError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }
    }
}
