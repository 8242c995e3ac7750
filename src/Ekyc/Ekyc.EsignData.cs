/*
 * Loads one client's e-sign data from Oracle into a DataSet with a header table and a detail
 * table. getDataforEsign first checks that the shared connection on the passed object is open. It
 * then rejects a 32-bit process on a 64-bit OS unless lbCalledfromccm is set. Next it runs two
 * queries bound to the same client code. Status and error text are left in gcErrormessage. Once
 * the connection has been found open, it is closed before each return.
 */
using System;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;


namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns null on any failure, with the reason in loLdcommon.gcErrormessage. The caller
        /// must open gcConn beforehand, and gets it back closed once the method gets past the open
        /// check.
        /// </summary>
        public DataSet getDataforEsign(Ldcommon.ldclasslibrary loLdcommon, string tcClientcode, Boolean lbCalledfromccm = false)
        {
            DataTable loDthead = new DataTable();
            DataTable loDtdetail = new DataTable();
            DataSet loDs = new DataSet();
            string lcSql = String.Empty;
            // Check if the Oracle database connection is open ??//
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "DataBase Connection is not Open .Please Retry.";
                // The connection is not open here, so nothing is closed before returning.
                return null;
            }

            // On a 32-bit OS this check is skipped. On a 64-bit OS a 32-bit process is refused
            // unless lbCalledfromccm is true.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess && !lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "Please use 64Bit [CCM-Ekyc Esign Download Files.exe] available in Ekyc Folder";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

            }


            try
            {
                #region QUERY
                // Header query. A and B are both ClientMaster, joined on trimmed firm and branch
                // and an exact client code, so B adds the nominee and guardian columns of the same
                // client. C is an Oracle (+) outer join, so a client without a CkycDetails row
                // still yields a header row with CKYC_ID_NO null.
                lcSql = "SELECT A.FIRMNUMBER, A.BRANCHCODE, A.CLIENTCODE, A.CLIENTNAME, A.TEMP_ADDRESS1 AS ADDRESS1, A.TEMP_ADDRESS2 AS ADDRESS2, A.TEMP_ADDRESS3 AS ADDRESS3, A.TEMP_CITY, A.TEMP_PINCODE, A.TEMP_TEHSIL_CODE, A.TEMP_DIST_CODE, A.TEMP_STATE_CODE, A.TEMP_COUNTRY_CODE, A.PERM_ADDRESS1, A.PERM_ADDRESS2, A.PERM_ADDRESS3, A.PERM_CITY, A.PERM_PINCODE, A.PERM_TEHSIL_CODE, A.PERM_DIST_CODE, A.PERM_STATE_CODE, A.PERM_COUNTRY_CODE, " + "\n";
                lcSql = lcSql + " A.PHONE1 AS TELNOR_OFF, A.PHONE2 AS TELNOR_RES, A.MOBILE AS MOBILENO, A.EMAILID AS EMAILADD, A.SEGMENT_CODE, A.PAN, A.MASKED_PANEXTRACT AS MASKEDPANEXTRACTED, A.CLIENT_TYPE AS REQUESTTYPE,trunc(A.GROSS_ANNUAL_INC) as GROSSINCOME_FY, A.MARITAL_STATUS,   " + "\n";
                lcSql = lcSql + " A.FATHERS_FIRSTNAME AS GAURDNAME,A.GENDER,A.DOB,A.OCCUPATION_CODE,A.QUALIFICATION,A.PREF_CORRESPONCE,a.aadhaar_no,  " + "\n";
                lcSql = lcSql + " C.CKYC_ID_NO,  " + "\n";
                lcSql = lcSql + " B.AC_NOMINATE_OPT AS ACC_NOMINATE_OPT, B.NOMINEE1_NAME, B.NOMINEE1_DOB, B.NOMINEE1_RELSHIP_CODE AS NOMINEE1_RELSHIP, B.NOMINEE2_NAME, B.NOMINEE2_DOB,  B.NOMINEE2_RELSHIP_CODE AS NOMINEE2_RELSHIP, B.NOMINEE3_NAME, B.NOMINEE3_DOB,  B.NOMINEE3_RELSHIP_CODE AS NOMINEE3_RELSHIP, B.GUARDIAN1_NAME, B.GUARDIAN1_DOB, B.GUARDIAN1_ADDRESS1 AS GUARD1_ADD1, B.GUARDIAN1_ADDRESS2 AS GUARD1_ADD2, B.GUARDIAN1_ADDRESS3 AS GUARD1_ADD3, B.GUARDIAN1_CITY AS GUARD1_CITY, B.GUARDIAN1_PINCODE AS GUARD1_PINCODE, B.GUARDIAN1_STATE AS GUARD1_STATE, B.GUARDIAN1_TEHSIL AS GUARD1_TEHSIL,  " + "\n";
                lcSql = lcSql + " B.GUARDIAN1_DIST AS GUARD1_DIST, B.GUARDIAN1_PIN AS GUARD1_PIN, B.GUARDIAN1_PAN AS GUARD1_PAN, B.GUARDIAN1_REL AS GUARD1_REL, B.GUARDIAN2_NAME, B.GUARDIAN2_DOB, B.GUARDIAN2_ADDRESS1 AS GUARD2_ADD1, B.GUARDIAN2_ADDRESS2 AS GUARD2_ADD2, B.GUARDIAN2_ADDRESS3 AS GUARD2_ADD3, B.GUARDIAN2_CITY AS GUARD2_CITY,  " + "\n";
                lcSql = lcSql + " B.GUARDIAN2_PINCODE AS GUARD2_PINCODE, B.GUARDIAN2_STATE AS GUARD2_STATE, B.GUARDIAN2_TEHSIL AS GUARD2_TEHSIL, B.GUARDIAN2_DIST AS GUARD2_DIST, B.GUARDIAN2_PIN AS GUARD2_PIN, B.GUARDIAN2_PAN AS GUARD2_PAN, B.GUARDIAN2_REL AS GUARD2_REL, B.GUARDIAN3_NAME, B.GUARDIAN3_DOB,  " + "\n";
                lcSql = lcSql + " B.GUARDIAN3_ADDRESS1 AS GUARD3_ADD1, B.GUARDIAN3_ADDRESS2 AS GUARD3_ADD2, B.GUARDIAN3_ADDRESS3 AS GUARD3_ADD3, B.GUARDIAN3_CITY AS GUARD3_CITY, B.GUARDIAN3_PINCODE AS GUARD3_PINCODE, B.GUARDIAN3_STATE AS GUARD3_STATE,  " + "\n";
                lcSql = lcSql + " B.GUARDIAN3_TEHSIL AS GUARD3_TEHSIL, B.GUARDIAN3_DIST AS GUARD3_DIST, B.GUARDIAN3_PIN AS GUARD3_PIN, B.GUARDIAN3_PAN AS GUARD3_PAN, B.GUARDIAN3_REL AS GUARD3_REL, B.GUARDIAN_COUNTRY_CODE AS GUARDCOUNTRY,  " + "\n";
                lcSql = lcSql + " B.NOMINEE1_PER AS NOMINEE1, B.NOMINEE2_PER AS NOMINEE2, B.NOMINEE3_PER AS NOMINEE3, B.NOMINEE4_PER AS NOMINEE4, B.NOMINEE5_PER AS NOMINEE5, A.ODD_LOT_DEMAT AS ODD_LOT_ISSUANCE_OPTION, B.NOMINEE1_MOBILE, B.NOMINEE2_MOBILE," + "\n";
                lcSql = lcSql + " TO_CHAR(B.NOMINEE1_DOB,'DD-MM-YYYY') as NOMINEE1DOB,TO_CHAR(B.NOMINEE2_DOB,'DD-MM-YYYY') as NOMINEE2DOB, A.group_id AS groupid,A.SEGMENT_CODE  " + "\n";
                lcSql = lcSql + " FROM ClientMaster  A, ClientMaster B, CkycDetails C" + "\n";
                lcSql = lcSql + " WHERE TRIM (C.FIRMNUMBER(+)) = TRIM (A.FIRMNUMBER)  " + "\n";
                lcSql = lcSql + " AND TRIM (C.BRANCHCODE(+)) = TRIM (A.BRANCHCODE)  " + "\n";
                lcSql = lcSql + " AND TRIM (C.CLIENTCODE(+)) = TRIM (A.CLIENTCODE)  " + "\n";
                lcSql = lcSql + " AND TRIM (A.FIRMNUMBER) = TRIM (B.FIRMNUMBER) " + "\n";
                lcSql = lcSql + " AND TRIM (A.BRANCHCODE) = TRIM (B.BRANCHCODE) AND A.CLIENTCODE = B.CLIENTCODE" + "\n";
                // A.CLIENTCODE is trimmed but the bound value is not. For example, tcClientcode
                // "AB12 " with a trailing space would match no row.
                lcSql = lcSql + " AND TRIM (A.CLIENTCODE) = :clientcode" + "\n";
                // Rows are kept only where the firm number equals what the database function
                // cf_bselcpa_fnum returns for that client code.
                lcSql = lcSql + " and trim(a.firmnumber) = cf_bselcpa_fnum( a.clientcode ) " + "\n";

                OracleDataAdapter loOra = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loOra.SelectCommand.BindByName = true;
                // A null client code is bound as DBNull. The comparison then matches nothing and
                // the method ends with "No Records Found."
                loOra.SelectCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                // The adapter is stored on the shared object and is replaced by the detail adapter
                // below, so after the call moDataadapter holds the detail query.
                loLdcommon.moDataadapter = loOra;
                loLdcommon.moDataadapter.Fill(loDthead);

                // :clientcode appears twice in this SQL. With BindByName set, the single parameter
                // added below fills both places. Unlike the header query, client_code is compared
                // here without trimming.
                lcSql = "select client_code as clientcode ,FORMAT_TYPE AS FORMTYPE, format_type as FILEFORMAT,active_sheet_flag,active_sheet_document,suspense_code,cf_repeated_cancelledcheque(firm_code,client_code,trim(cf_getsegment_code(firm_code,client_code)),'1',:clientcode ,'0','0',clustercode) as repcanchk " ;
                lcSql = lcSql + " from DBMltestEkyclog where client_code = :clientcode" ;

                loOra = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loOra.SelectCommand.BindByName = true;
                loOra.SelectCommand.Parameters.Add("clientcode", (object)tcClientcode ?? DBNull.Value);
                loLdcommon.moDataadapter = loOra;
                loLdcommon.moDataadapter.Fill(loDtdetail);

                #endregion

                // Only the header table decides success. An empty detail table still produces a
                // returned DataSet.
                if (loDthead.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records Found.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }


                // Callers find the two tables by these names in the returned DataSet.
                loDthead.TableName = "HeadTable";
                loDtdetail.TableName = "DetailTable";
                loDs.Tables.Add(loDthead);
                loDs.Tables.Add(loDtdetail);


                // gcErrormessage also carries the success text, e.g. "Downloaded Clients:1" for
                // one header row.
                loLdcommon.gcErrormessage = "Downloaded Clients:" + Convert.ToString(loDthead.Rows.Count);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDs;
            }
            catch (Exception loErr)
            {
                int liLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loErr.StackTrace, ":line \\d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loErr.StackTrace, ":line \\d+$").Index > 0)
                    {
                        int.TryParse(loErr.StackTrace.Substring(loErr.StackTrace.LastIndexOf(":line ") + 6), out liLinenumber);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loErr.Message + System.Environment.NewLine + "Method Name:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " , Linenumber:" + liLinenumber.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcSql holds whichever query was assigned last. A failure after the detail SQL is
                // built therefore logs the detail query, not the header query.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);

                return null;
            }
        }

    }

}
