/*
 * Validates and saves one e-KYC form's bank, income and declaration details in a single Oracle
 * transaction, reporting results through the shared loLdcommon object rather than by throwing.
 * UpdateBankIncomeDetails checks the connection and process bitness, then the form code, then the
 * remaining coded fields, collecting '~'-separated messages; any failure sets gcErrormessage to a
 * '204:' message and returns null. On success it writes the profile row, then each '|'-separated
 * bank row, then marks the login record as changed, commits, closes the connection and returns
 * "200:Success!". Exceptions roll back any open transaction, are logged with the last SQL text,
 * and also return null.
 */
using System;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using Ekyc;
using System.Web.Configuration;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;
using System.Linq;
using System.Text.RegularExpressions;
using App.Crypto;


namespace Ekyc
{
    public partial class Ekyc
    {
        #region UpdateBankIncomeDetails
        /// <summary>
        /// Function       	: UpdateBankIncomeDetails
        /// </summary>

        public string UpdateBankIncomeDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcGstnumber, string tcAuthorizationtype, string tdAuthorizationdate, string tcPepstatus,
               string tcEducation, string tcAnnualincome, int tnNetworth, string tdNetworthdate, string tcPermaddresstypeflag,
               string tcCorresaddresstypeflag, string tdDeclarationdate, string tcDeclarationplace, string tcDocipvcode, string tdDocipvdate, string tcNameofpersondoingipv, string tcIpvpersondesignation, string tcOrgpersonipv,
               string tcPriorexperienceflag, int tnYearsincommodities, int tnYearsinotherinvestment, string tcDocsubmissioncode, int tnUpdateBank, string tcBankdetails)
        {
            // Declared outside the try so the catch can log the last statement built; lotrans
            // stays null until BeginTransaction, which lets the catch tell whether there is
            // anything to roll back.
            string lcSqlstr = string.Empty;
            OracleTransaction lotrans = null;
            // The caller must open gcConn first; this exit leaves the connection as it is, while
            // every later exit closes it if it is open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not open";
                return null;
            }
            // Only a 32-bit process on a 64-bit OS is rejected; a 32-bit OS, or a 64-bit process,
            // passes this check.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "204:Compatibility issue, Application is running under 32 bit mode on 64bit O/S, Application will be abbended's";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
            }


            try
            {
                string lcError = string.Empty;
                string lcErrormessage = string.Empty;

                // The lookups below each assign a fresh DataTable before filling, so a row count
                // never includes rows left over from an earlier lookup.
                DataTable loTable = new DataTable();

                //Checking if empty // Validation        

                if (string.IsNullOrWhiteSpace(tcFormcode))
                {
                    lcError += "~Enter Valid FormCode";
                }
                else
                {
                    // The column side is trimmed and upper-cased but the input is not, so a match
                    // needs the form code already in upper case with no padding; deleted rows
                    // (delflag not 'F') are ignored, and a null delflag counts as 'F'.
                    lcSqlstr = "select * from mngnj.njgenuserdtl where upper(ltrim(rtrim(FormCode)))='" + EscapeSqlLiteral(tcFormcode) + "' and nvl(delflag,'F')='F'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loTable);
                    if (loTable.Rows.Count == 0)
                    {
                        lcError += "~Invalid FormCode";
                    }
                }

                // The form code is checked on its own first, so a bad form code is reported
                // without the other field errors. TrimStart removes only the leading separator,
                // e.g. "~Invalid FormCode" becomes "204:Invalid FormCode".
                if (!string.IsNullOrWhiteSpace(lcError))
                {
                    loLdcommon.gcErrormessage = "204:" + lcError.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // Case-sensitive check; "poa" is rejected, while a null or empty value is not an
                // error and defaults to "BO", and that default is what gets saved.
                if (!string.IsNullOrEmpty(tcAuthorizationtype))
                {
                    if (tcAuthorizationtype != ("POA") && tcAuthorizationtype != "BO" && tcAuthorizationtype != "HOLDER")
                    {
                        lcError += "~Please Enter Valid Authorization Type. It should be as 'POA' , 'HOLDER ' and 'BO' ";
                    }
                }
                else
                {
                    tcAuthorizationtype = "BO";
                }

                // Codes are checked against rows selected from dual rather than a table; both
                // sides are upper-cased, so "y" matches 'Y', and zero rows means the code is
                // unknown. An empty value skips the check and is saved as given.
                if (!string.IsNullOrEmpty(tcPepstatus))
                {
                    loTable = new DataTable();
                    lcSqlstr = "select * from (";
                    lcSqlstr += " select 'Yes' as title,'Y' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'No' as title,'N' as code from dual";
                    lcSqlstr = lcSqlstr + ") where ltrim(rtrim(upper(code)))=upper('" + EscapeSqlLiteral(tcPepstatus) + "')";
                    lcSqlstr += " order by upper(title)";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                    int lnFill = loLdcommon.moDataadapter.Fill(loTable);
                    if (loTable.Rows.Count == 0)
                    {
                        lcError += "~Invalid PEP Status";
                    }
                }

                // Valid codes are N, L, M, T, C, F and G; the input is trimmed before comparison,
                // so " g " passes, but the untrimmed value is what gets saved.
                if (!string.IsNullOrEmpty(tcEducation))
                {
                    loTable = new DataTable();
                    lcSqlstr = "select * from (";
                    lcSqlstr += " select 'Illiterate' as title,'N' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Below 10th' as title,'L' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '10th to 12th' as title,'M' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '10th Pass' as title,'T' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '12th Pass' as title,'C' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Graduate' as title,'F' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Post-Graduate' as title,'G' as code from dual";
                    lcSqlstr = lcSqlstr + ") where ltrim(rtrim(upper(code)))=upper('" + EscapeSqlLiteral(tcEducation.Trim()) + "')";
                    lcSqlstr += " order by upper(title)";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                    int lnFill = loLdcommon.moDataadapter.Fill(loTable);
                    if (loTable.Rows.Count == 0)
                    {
                        lcError += "~Invalid Education";
                    }
                }


                // Codes are the strings '1' to '5' compared as text, so "3" passes but "03" or
                // "3.0" returns no row and is reported invalid.
                if (!string.IsNullOrEmpty(tcAnnualincome))
                {
                    loTable = new DataTable();
                    lcSqlstr = "select * from (";
                    lcSqlstr += " select 'Below 1 Lakh' as title,'1' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '1-5 Lakh' as title,'2' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '5-10 Lakh' as title,'3' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select '10-25 Lakh' as title,'4' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Above 25 Lakh' as title,'5' as code from dual";
                    lcSqlstr = lcSqlstr + ") where ltrim(rtrim(upper(code)))=upper('" + EscapeSqlLiteral(tcAnnualincome) + "')";
                    lcSqlstr += " order by upper(title)";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                    int lnFill = loLdcommon.moDataadapter.Fill(loTable);
                    if (loTable.Rows.Count == 0)
                    {
                        lcError += "~Invalid Annual Income";
                    }
                }

                // Plain case-sensitive comparison, unlike the dual lookups: "i" fails; null, empty
                // or whitespace-only values skip the check.
                if (!string.IsNullOrWhiteSpace(tcPermaddresstypeflag))
                {
                    if (tcPermaddresstypeflag != ("I") && tcPermaddresstypeflag != "R" && tcPermaddresstypeflag != "B" && tcPermaddresstypeflag != "O" && tcPermaddresstypeflag != "P")
                    {
                        lcError += "~Please Enter Valid Per Address Type Flag. It should be as 'I','R' and 'B','O','P' ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcCorresaddresstypeflag))
                {
                    if (tcCorresaddresstypeflag != ("I") && tcCorresaddresstypeflag != "R" && tcCorresaddresstypeflag != "B" && tcCorresaddresstypeflag != "O" && tcCorresaddresstypeflag != "P")
                    {
                        lcError += "~Please Enter Valid Corres Address Type Flag. It should be as 'I','R' and 'B','O','P' ";
                    }
                }

                // Not optional: null or empty fails as well as any other value, and the comparison
                // is case-sensitive.
                if (tcDocipvcode != ("BYSELF") && tcDocipvcode != "OTHERS")
                {
                    lcError += "~Please Enter Valid Doc IPV Flag. It should be as 'BYSELF' and 'OTHERS' ";
                }

                if (!string.IsNullOrEmpty(tcDocsubmissioncode))
                {
                    loTable = new DataTable();
                    lcSqlstr = "select * from (";
                    lcSqlstr += " select 'Through Email' as title,'E' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Through Courier' as title,'C' as code from dual";
                    lcSqlstr += " union all";
                    lcSqlstr += " select 'Paper Format Submitted in person' as title,'P' as code from dual";
                    lcSqlstr = lcSqlstr + ") where ltrim(rtrim(upper(code)))=upper('" + EscapeSqlLiteral(tcDocsubmissioncode) + "')";
                    lcSqlstr += " order by upper(title)";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                    int lnFill = loLdcommon.moDataadapter.Fill(loTable);
                    if (loTable.Rows.Count == 0)
                    {
                        lcError += "~Invalid Doc Submission Code";
                    }
                }

                // All field errors are reported together, e.g. a bad PEP status and education give
                // "204:Invalid PEP Status~Invalid Education".
                if (!string.IsNullOrWhiteSpace(lcError))
                {
                    loLdcommon.gcErrormessage = "204:" + lcError.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Every write from here goes through this one command on one transaction, so the
                // profile row, the bank rows and the change flag commit or roll back together.
                OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
                lotrans = loLdcommon.gcConn.BeginTransaction();
                cmd.Transaction = lotrans;
                // The profile statement is built only when tnAngleselection is 2; string inputs
                // pass through EscapeSqlLiteral before being spliced in, and the three numeric
                // values are inserted with ToString.
                if (tnAngleselection == 2)
                {
                    lcSqlstr = "";
                    lcSqlstr += StringTable.Decode(23059);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23134) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(8700);
                    lcSqlstr += StringTable.Decode(17711);
                    lcSqlstr += StringTable.Decode(17784);
                    lcSqlstr += StringTable.Decode(23171);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23194) + EscapeSqlLiteral(tcGstnumber) + StringTable.Decode(23243) + EscapeSqlLiteral(tcAuthorizationtype) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23294) + EscapeSqlLiteral(tdAuthorizationdate) + StringTable.Decode(23375) + EscapeSqlLiteral(tcPepstatus) + StringTable.Decode(23440) + EscapeSqlLiteral(tcEducation) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23475) + EscapeSqlLiteral(tcAnnualincome) + StringTable.Decode(23530) + tnNetworth.ToString() + StringTable.Decode(23569) + EscapeSqlLiteral(tdNetworthdate) + StringTable.Decode(8993);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23630) + EscapeSqlLiteral(tcPermaddresstypeflag) + StringTable.Decode(23699) + EscapeSqlLiteral(tcCorresaddresstypeflag) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23758) + EscapeSqlLiteral(tdDeclarationdate) + StringTable.Decode(23835) + EscapeSqlLiteral(tcDeclarationplace) + StringTable.Decode(23914) + EscapeSqlLiteral(tcDocipvcode) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(23951) + EscapeSqlLiteral(tdDocipvdate) + StringTable.Decode(24018) + EscapeSqlLiteral(tcNameofpersondoingipv) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(24105) + EscapeSqlLiteral(tcIpvpersondesignation) + StringTable.Decode(24176) + EscapeSqlLiteral(tcOrgpersonipv) + StringTable.Decode(24217) + EscapeSqlLiteral(tcPriorexperienceflag) + StringTable.Decode(9095);
                    lcSqlstr = lcSqlstr + StringTable.Decode(24272) + tnYearsincommodities.ToString() + StringTable.Decode(24345) + tnYearsinotherinvestment.ToString() + StringTable.Decode(24416) + EscapeSqlLiteral(tcDocsubmissioncode) + StringTable.Decode(2207);
                }
                // No parameters are attached; all values are already part of the statement text,
                // and ArrayBindCount 0 keeps a single execution.
                cmd.CommandText = lcSqlstr;
                cmd.CommandType = CommandType.Text;
                cmd.BindByName = true;
                cmd.ArrayBindCount = 0;
                cmd.ExecuteNonQuery();

                //Bank Details update
                lcError = string.Empty;
                // Bank rows are processed only when tnUpdateBank is 1; any other value skips
                // straight to the change flag.
                if (tnUpdateBank == 1)
                {
                    string lcBranch = string.Empty, lcBankIfsc = string.Empty, lcBankName = string.Empty, lcAccountNumber = string.Empty,
                               lcIsPrimaryAccount = string.Empty, lcAccountCategory = string.Empty, lcAccountFacility = string.Empty, lcPhoneNumber = string.Empty;
                    string lcEmailAddress = string.Empty, lcState = string.Empty, lcPinCode = string.Empty, lcCity = string.Empty, lcDistrictName = string.Empty;

                    // Rows are separated by '|'; blank rows, such as the one after a trailing '|',
                    // are skipped.
                    string[] lcBankdetailsarray = tcBankdetails.Split('|');

                    if (lcBankdetailsarray != null && lcBankdetailsarray.Length > 0)
                    {
                        for (int i = 0; i <= lcBankdetailsarray.Length - 1; i++)
                        {
                            if (!string.IsNullOrWhiteSpace(lcBankdetailsarray[i]))
                            {
                                // Each row needs at least 13 '~'-separated fields in this fixed
                                // order: branch, IFSC, bank name, account facility, primary flag,
                                // account number, category, phone, email, state, pin code, city,
                                // district. A shorter row throws on indexing and ends up in the
                                // catch, which rolls back.
                                string[] lcArrayEllement = lcBankdetailsarray[i].Split('~');
                                if (lcArrayEllement != null && lcArrayEllement.Length > 0)
                                {
                                    lcBranch = Convert.ToString(lcArrayEllement[0]);
                                    lcBankIfsc = Convert.ToString(lcArrayEllement[1]);
                                    lcBankName = Convert.ToString(lcArrayEllement[2]);
                                    lcAccountFacility = Convert.ToString(lcArrayEllement[3]);
                                    lcIsPrimaryAccount = Convert.ToString(lcArrayEllement[4]);
                                    lcAccountNumber = Convert.ToString(lcArrayEllement[5]);
                                    lcAccountCategory = Convert.ToString(lcArrayEllement[6]);
                                    lcPhoneNumber = Convert.ToString(lcArrayEllement[7]);
                                    lcEmailAddress = Convert.ToString(lcArrayEllement[8]);
                                    lcState = Convert.ToString(lcArrayEllement[9]);
                                    lcPinCode = Convert.ToString(lcArrayEllement[10]);
                                    lcCity = Convert.ToString(lcArrayEllement[11]);
                                    lcDistrictName = Convert.ToString(lcArrayEllement[12]);
                                }

                                // This assigns rather than appends; lcError is empty at the start
                                // of every row, because a row with errors returns. An empty
                                // account number passes, since All is true for an empty sequence.
                                if ((!lcAccountNumber.All(char.IsDigit)))
                                {
                                    lcError = "~Account Number Should be a Numbers";
                                }
                                // The account facility must match a row returned by this lookup;
                                // zero rows marks it invalid.
                                loTable = new DataTable();
                                lcSqlstr = StringTable.Decode(24554);
                                lcSqlstr += StringTable.Decode(24824);
                                lcSqlstr = lcSqlstr + StringTable.Decode(24879) + EscapeSqlLiteral(lcAccountFacility) + StringTable.Decode(1114);
                                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                                loLdcommon.moDataadapter.Fill(loTable);
                                if (loTable.Rows.Count == 0)
                                {
                                    lcError += "~Please Enter Valid Account Facility";
                                }


                                // Case-sensitive: "savings" is rejected.
                                if (lcAccountCategory != ("Savings") && lcAccountCategory != "Current" && lcAccountCategory != "NRE")
                                {
                                    lcError += "~Please Enter Valid Account Category. It should be as 'Savings' or 'Current' or 'NRE' ";
                                }


                                // The branch must be found by this lookup before the row is
                                // written.
                                loTable = new DataTable();
                                lcSqlstr = StringTable.Decode(25095);
                                lcSqlstr += StringTable.Decode(25168);
                                lcSqlstr += StringTable.Decode(25239);
                                lcSqlstr = lcSqlstr + StringTable.Decode(25292) + EscapeSqlLiteral(lcBranch) + StringTable.Decode(1114);
                                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                                loLdcommon.moDataadapter.Fill(loTable);
                                if (loTable.Rows.Count == 0)
                                {
                                    lcError += "~Please Enter Valid Branch";
                                }


                                // A non-empty result from checkspecialchar counts as an error and
                                // is appended after a space; the IFSC is always checked, but the
                                // phone only when it is not blank.
                                lcErrormessage = checkspecialchar(lcBankIfsc.Trim(), StringTable.Decode(25422));
                                if (!string.IsNullOrWhiteSpace(lcErrormessage))
                                {
                                    lcError = lcError + " " + lcErrormessage;
                                }

                                if (!string.IsNullOrWhiteSpace(lcPhoneNumber))
                                {
                                    lcErrormessage = checkspecialchar(lcPhoneNumber.Trim(), "");
                                    if (!string.IsNullOrWhiteSpace(lcErrormessage))
                                    {
                                        lcError = lcError + " " + lcErrormessage;
                                    }
                                }

                                // Rows are validated and written one at a time, so a bad row stops
                                // the method after earlier rows were executed; Commit is never
                                // reached. The message keeps its leading '~' or space here, unlike
                                // the earlier checks.
                                if (!string.IsNullOrWhiteSpace(lcError))
                                {
                                    loLdcommon.gcErrormessage = "204:" + lcError;
                                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                                    return null;
                                }

                                // The bank row statement uses the form code, branch and account
                                // number first, then all the row's fields; each one passes through
                                // EscapeSqlLiteral.
                                if (tnAngleselection == 2)
                                {
                                    lcSqlstr = StringTable.Decode(25645);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(25716) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(25751) + EscapeSqlLiteral(lcBranch) + StringTable.Decode(25784) + EscapeSqlLiteral(lcAccountNumber) + StringTable.Decode(25817);
                                    lcSqlstr += StringTable.Decode(25886);
                                    lcSqlstr += StringTable.Decode(17784);
                                    lcSqlstr += StringTable.Decode(25981);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(26018) + EscapeSqlLiteral(lcBankIfsc) + StringTable.Decode(26174) + EscapeSqlLiteral(lcAccountFacility) + StringTable.Decode(26209) + EscapeSqlLiteral(lcBankName) + StringTable.Decode(26244) + EscapeSqlLiteral(lcAccountCategory) + StringTable.Decode(26289) + EscapeSqlLiteral(lcIsPrimaryAccount) + StringTable.Decode(26376) + EscapeSqlLiteral(lcPhoneNumber) + StringTable.Decode(26429);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(26448) + EscapeSqlLiteral(lcEmailAddress) + StringTable.Decode(26529) + EscapeSqlLiteral(lcState) + StringTable.Decode(26636);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(26691) + EscapeSqlLiteral(lcPinCode) + StringTable.Decode(26742) + EscapeSqlLiteral(lcCity) + StringTable.Decode(26787) + EscapeSqlLiteral(lcDistrictName) + StringTable.Decode(6950);
                                    lcSqlstr += StringTable.Decode(26820);
                                    lcSqlstr += StringTable.Decode(26871);
                                    lcSqlstr += StringTable.Decode(26904);
                                    lcSqlstr += StringTable.Decode(27166);
                                    lcSqlstr += StringTable.Decode(27376);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(27407) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(7447) + EscapeSqlLiteral(lcBranch) + StringTable.Decode(7447) + EscapeSqlLiteral(lcBankIfsc) + StringTable.Decode(7447) + EscapeSqlLiteral(lcIsPrimaryAccount) + StringTable.Decode(7447) + EscapeSqlLiteral(lcAccountFacility) + StringTable.Decode(7447) + EscapeSqlLiteral(lcBankName) + StringTable.Decode(27436) + EscapeSqlLiteral(lcAccountCategory) + StringTable.Decode(27457) + EscapeSqlLiteral(lcAccountNumber) + StringTable.Decode(27518) + EscapeSqlLiteral(lcPhoneNumber) + StringTable.Decode(26429);
                                    lcSqlstr = lcSqlstr + StringTable.Decode(27543) + EscapeSqlLiteral(lcDistrictName) + StringTable.Decode(27570) + EscapeSqlLiteral(lcEmailAddress) + StringTable.Decode(27595) + EscapeSqlLiteral(lcState) + StringTable.Decode(27668) + EscapeSqlLiteral(lcPinCode) + StringTable.Decode(7447) + EscapeSqlLiteral(lcCity) + StringTable.Decode(27725);
                                }
                                // Clears parameters before the command is reused for the next row.
                                if (cmd.Parameters != null) { cmd.Parameters.Clear(); }
                                cmd.CommandText = lcSqlstr;
                                cmd.CommandType = CommandType.Text;
                                cmd.BindByName = true;
                                cmd.ArrayBindCount = 0;
                                cmd.ExecuteNonQuery();

                            }
                        }
                    }
                }

                // Oracle's || treats a null chg_description as empty, so a null value becomes
                // ",PERSONAL,ADDRESS,BANK,INCOME,NOMINEE,KYC"; otherwise the list is appended
                // after a comma on every call, even when it is already present.
                lcSqlstr = "update gpc03.login_user_dtl set chg_flag='Y',chg_description=concat(chg_description||',','PERSONAL,ADDRESS,BANK,INCOME,NOMINEE,KYC') where upper(ltrim(rtrim(FormCode)))='" + EscapeSqlLiteral(tcFormcode) + "'";
                if (cmd.Parameters != null) { cmd.Parameters.Clear(); }
                cmd.CommandText = lcSqlstr;
                cmd.CommandType = CommandType.Text;
                cmd.BindByName = true;
                cmd.ArrayBindCount = 0;
                cmd.ExecuteNonQuery();

                // The only commit; the connection is closed after it, so the caller must reopen it
                // before the next call.
                lotrans.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return "200:Success!";
            }
            catch (Exception ex)
            {
                int linenumber_Y = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, ":line [0-9]+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line [0-9]+$").Index > 0)
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line ") + 6), out linenumber_Y);
                }
                // Rolls back only if BeginTransaction was reached; failures in the validation
                // queries occur with no transaction open.
                if (lotrans != null)
                {
                    lotrans.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // Combines the exception text, method name and parsed line number; the log also
                // receives lcSqlstr, the last statement built before the failure.
                loLdcommon.gcErrormessage = "204:" + ex.Message + "Error :" + MethodBase.GetCurrentMethod().Name + "," + "LineNumber: " + linenumber_Y.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstr);
                return null;
            }

        }
        #endregion UpdateBankIncomeDetails

    }
}
