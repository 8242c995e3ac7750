/*
 * Records reviewer rejection points for a form in an Oracle database as one transaction. The
 * method first checks that the shared connection in loLdcommon is open and that the process
 * bitness is acceptable. It then confirms the form code returns rows from a lookup query, and
 * parses the rejection string into one statement per point. A final statement for the form
 * follows, and then a commit. Failures set gcErrormessage and return null, success returns a
 * decoded status string, and the exit paths after the first check close the shared connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Net.Http;

using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Web;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic;
using App.Crypto;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// tcRejectiondet holds entries separated by '|', each being point number, flag and text
        /// separated by '~'. For example, "3~F~blurry|5~F~cut off" yields two points, 3 and 5.
        /// </summary>
        public string UpdateRejectionDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcRejectiondet, bool tbCalledfromccm)
        {           
            var lcQuery = string.Empty;
            OracleTransaction oraTran = null;

            // Check the Ora Database Connection 
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                // This early exit leaves the connection as it is, because it was never open.
                loLdcommon.gcErrormessage = StringTable.Decode(1);
                return null;
            }
            // A 32-bit process on a 64-bit OS is refused unless tbCalledfromccm is true.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    if (tbCalledfromccm == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.Decode(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }                    
                }
            }
            try
            {
                var lcErrmsg = string.Empty;
                DataTable loDatatable = new DataTable();

                // Validation messages accumulate in lcErrmsg so that all problems are reported
                // together.
                if (string.IsNullOrWhiteSpace(tcFormcode) == true)
                {
                    lcErrmsg += StringTable.Decode(7553);
                }
                else
                {
                    // Single quotes in the form code are doubled so they cannot end the SQL string
                    // literal early.
                    lcQuery = StringTable.Decode(20438) + tcFormcode.Replace("'", "''") + StringTable.Decode(2207);
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);

                    loLdcommon.moDataadapter.Fill(loDatatable);
                    
                    // No matching row means the form code is unknown, which is treated as a
                    // validation failure.
                    if(loDatatable.Rows.Count == 0)
                    {
                        lcErrmsg += StringTable.Decode(7735);
                    }
                }

                if (string.IsNullOrWhiteSpace(lcErrmsg) == false)
                {
                    // Leading '~' separators are trimmed so the combined message does not start
                    // with a delimiter.
                    loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrmsg.TrimStart('~');
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                                
                OracleCommand oraupdatecmd = loLdcommon.gcConn.CreateCommand();                
                // The transaction starts only after validation, so oraTran is still null if
                // anything before this throws, and the catch block then skips the rollback.
                oraTran = loLdcommon.gcConn.BeginTransaction();
                oraupdatecmd.Transaction = oraTran;

                var lnPoint = 0;
                string lcRej = string.Empty;
                string lcRejtxt = string.Empty;
                string[] lcRejectionpoints = null;
                string[] lcRejectionfields = null;

                // Split always returns at least one element, so an empty input gives one blank
                // entry, which the whitespace check below skips.
                lcRejectionpoints = tcRejectiondet.Split('|');
                if (lcRejectionpoints.Length != 0)
                {
                    for (int lnIndex = 0; lnIndex <= lcRejectionpoints.Length - 1; lnIndex++)
                    {
                        if (string.IsNullOrWhiteSpace(lcRejectionpoints[lnIndex]) == false)
                        {
                            // An entry with fewer than three '~' fields makes the indexing throw,
                            // and a non-numeric point makes Convert.ToInt32 throw. Both cases go
                            // to the catch block and roll back.
                            lcRejectionfields = lcRejectionpoints[lnIndex].Split('~');
                            if (lcRejectionfields.Length != 0)
                            {
                                lnPoint = Convert.ToInt32(lcRejectionfields[0]);
                                lcRej = Convert.ToString(lcRejectionfields[1]);
                                lcRejtxt = Convert.ToString(lcRejectionfields[2]);
                            }

                            // The flag must equal one of two decoded values. Any other value adds
                            // an error and returns before Commit is reached.
                            if (lcRej != StringTable.Decode(8363))
                            {
                                if (lcRej != StringTable.Decode(8366))
                                {
                                    lcErrmsg += StringTable.Decode(85525);
                                }
                            }
                            // lcErrmsg was empty after the earlier check, so only the flag test
                            // can make this true.
                            if (string.IsNullOrWhiteSpace(lcErrmsg) == false)
                            {
                                loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrmsg;
                                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                return null;
                            }
                            lcQuery = string.Empty;
                            // A statement is built only when tnAngleselection is 2. lcRej is
                            // concatenated without quote doubling, and it is limited to the two
                            // accepted flag values. lcRejtxt is escaped.
                            if (tnAngleselection == 2)
                            {
                                lcQuery = StringTable.Decode(85596);
                                lcQuery = lcQuery + StringTable.Decode(25716) + tcFormcode.Replace("'", "''") + StringTable.Decode(25751) + lnPoint.ToString()
                                                  + StringTable.Decode(85677) + lcRej + StringTable.Decode(85708) + lcRejtxt.Replace("'", "''") + StringTable.Decode(85751);

                                lcQuery += StringTable.Decode(85826);
                                lcQuery += StringTable.Decode(17784);
                                lcQuery += StringTable.Decode(25981);
                                lcQuery += StringTable.Decode(85951);
                                lcQuery += StringTable.Decode(26820);
                                lcQuery += StringTable.Decode(26871);
                                lcQuery += StringTable.Decode(86109);
                                lcQuery += StringTable.Decode(27376);
                                lcQuery = lcQuery + StringTable.Decode(27407) + tcFormcode.Replace("'", "''") + StringTable.Decode(86245);
                            }

                            // One command object is reused for every point. Clearing parameters
                            // and setting ArrayBindCount to 0 keeps each execution a single plain
                            // statement.
                            oraupdatecmd.Parameters.Clear();
                            oraupdatecmd.CommandText = lcQuery;
                            oraupdatecmd.CommandType = CommandType.Text;
                            oraupdatecmd.BindByName = true;
                            oraupdatecmd.ArrayBindCount = 0;
                            int result = oraupdatecmd.ExecuteNonQuery();

                        }
                    }
                }

                // This form-level statement runs once after the loop, even when no point was
                // processed.
                lcQuery = StringTable.Decode(86352) + tcFormcode.Replace("'", "''") + StringTable.Decode(2207);
                oraupdatecmd.Parameters.Clear();
                oraupdatecmd.CommandText = lcQuery;
                oraupdatecmd.CommandType = CommandType.Text;
                oraupdatecmd.BindByName = true;
                oraupdatecmd.ArrayBindCount = 0;
                oraupdatecmd.ExecuteNonQuery();

                // Commit makes the per-point statements and the form statement permanent together.
                oraTran.Commit();
                
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return StringTable.Decode(1697);
            }
            catch (Exception ex)
            {
                int lnLine = 0;
                // When the pattern matches past the start of the trace, the text six characters
                // after the last marker is parsed. If parsing fails, lnLine stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.Decode(1704)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.Decode(1704)).Index > 0)
                    {
                        int.TryParse(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnLine);
                    }
                }

                // A rollback happens only if the transaction had begun, discarding any statements
                // already run.
                if (oraTran != null)
                {
                    oraTran.Rollback();
                }

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The message combines the exception text, the method name and the parsed line
                // number.
                loLdcommon.gcErrormessage = StringTable.Decode(4323) + ex.Message + StringTable.Decode(7509) + (MethodBase.GetCurrentMethod().Name)
                   + StringTable.Decode(7530) + lnLine.ToString();

                // The log receives the firm number, the user id joined with the login IP, and the
                // last query attempted.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);

                return null;
            }
        }


    }
}
