/*
 * Runs client lookups for an eKYC flow against an Oracle database and logs attempts to a text
 * file. Each query method expects the caller's ldclasslibrary object to carry an already-open
 * connection in gcConn. It builds its SQL from encoded fragments plus caller values, fills a
 * DataTable or DataSet, and closes that connection before returning on every path except the
 * not-open check. Results are reported through gcErrormessage on the same object, with null
 * returned instead of data on any failure. WriteToErrorLog is called before the queries of the two
 * methods that take search values, and from the catch blocks of all three query methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.IO;
using Ldcommon;
using System.Reflection;
using App.Crypto;

namespace Ekycdata
{
    #region Clientdetails
    public class Clientdetails
    {
        #region Variable declaration
        /// <summary>
        /// Adapter held by the instance. The two lookup methods replace it with a new adapter for
        /// each query, so after a call it holds the last lookup command.
        /// </summary>
        OracleDataAdapter gldaSelect = new OracleDataAdapter();
        #endregion

        #region Ekyc_clientinformation       
        /// <summary>
        /// Finds client rows matching any combination of PAN, mobile, email and CC email for one
        /// firm. It returns null when no value is given, when nothing matches or when the query
        /// fails. Each non-empty value becomes an equality condition. When tbccmsoftware is true,
        /// the query also gets extra fragments, a second firm bind variable and the same four
        /// filters repeated.
        /// </summary>
        public DataTable Ekyc_clientinformation(string tcPannumber,string tcMobilenumber, string tcEmailaddress, string tcEmailcc,bool tlCashsegment, ldclasslibrary loldCommon,string tcfirmnumber,bool tbccmsoftware=false)
        {
            string lcSql = null;

            try
            {
                // The caller must open the connection. On this path the connection is left as it
                // is, and gcErrormessage gets the bare code "15" rather than a sentence.
                if (loldCommon.gcConn.State != ConnectionState.Open)
                {
                    loldCommon.gcErrormessage = "15";
                    return null;
                }

                string lccondition = string.Empty;
                
                // The nested checks reach the error only when all four search values are null or
                // empty. Any one filled value lets the query go ahead.
                if (string.IsNullOrEmpty(tcPannumber))
                {
                    if (string.IsNullOrEmpty(tcMobilenumber))
                    {
                        if (string.IsNullOrEmpty(tcEmailaddress))
                        {
                            if (string.IsNullOrEmpty(tcEmailcc))
                            {
                                loldCommon.gcErrormessage = "Please enter a valid PAN Number or Mobile Number Or EmailAdress Or EmailCC";
                                if (loldCommon.gcConn.State == ConnectionState.Open)
                                {
                                    loldCommon.gcConn.Close();
                                }
                                return null;
                            }

                        }

                    }
                }
                

                // Each filled value adds a condition ending in " and", which the fragment appended
                // after lccondition continues. For example, PAN ABC and mobile 98 give "
                // Pannumber='ABC' and Mobilenumber='98' and". Single quotes inside a value are
                // doubled so the literal stays well-formed, so O'Neil becomes O''Neil.
                if (!string.IsNullOrEmpty(tcPannumber))
                {
                    lccondition = lccondition + " Pannumber='" + tcPannumber.Replace("'", "''") + "'" +" and";
                }
                if (!string.IsNullOrEmpty(tcMobilenumber))
                {
                    lccondition = lccondition + " Mobilenumber='" + tcMobilenumber.Replace("'", "''") + "'" +" and";
                }
                if (!string.IsNullOrEmpty(tcEmailaddress))
                {
                    lccondition = lccondition + " emailaddress='" + tcEmailaddress.Replace("'", "''") + "'" + " and";
                }
                if (!string.IsNullOrEmpty(tcEmailcc))
                {
                    lccondition = lccondition + " emailccaddress='" + tcEmailcc.Replace("'", "''") + "'" + " and";
                }

                

                DataTable dt = new DataTable();
                // The query text is assembled in a fixed order from encoded fragments. lccondition
                // is spliced in after one particular fragment, so reordering these lines changes
                // where the conditions land.
                lcSql = lcSql + StringTable.Decode(165587);
                lcSql = lcSql + StringTable.Decode(165690);
                lcSql = lcSql + StringTable.Decode(165787);
                lcSql = lcSql + StringTable.Decode(165888);
                lcSql = lcSql + StringTable.Decode(165995);
                lcSql = lcSql + StringTable.Decode(166078);
                lcSql = lcSql + StringTable.Decode(166171);
                // The flag chooses between two three-fragment blocks here. Further down, the same
                // flag also appends a whole second block of fragments and filters.
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(166232);
                    lcSql = lcSql + StringTable.Decode(166331);
                    lcSql = lcSql + StringTable.Decode(166461);
                }
                else
                {
                    lcSql = lcSql + StringTable.Decode(166574);
                    lcSql = lcSql + StringTable.Decode(166655);
                    lcSql = lcSql + StringTable.Decode(166764);
                }
                lcSql = lcSql + StringTable.Decode(166857);
                lcSql = lcSql + StringTable.Decode(166972);
                lcSql = lcSql + StringTable.Decode(167035);
                lcSql = lcSql + StringTable.Decode(167167);
                lcSql = lcSql + StringTable.Decode(167276) + lccondition;
                lcSql = lcSql + StringTable.Decode(167387);
                lcSql = lcSql + StringTable.Decode(167446);
                lcSql = lcSql + StringTable.Decode(167505);
                lcSql = lcSql + StringTable.Decode(167582);
                lcSql = lcSql + StringTable.Decode(167659);
                lcSql = lcSql + StringTable.Decode(167720);
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(167785);
                    lcSql = lcSql + StringTable.Decode(167812);
                    lcSql = lcSql + StringTable.Decode(167937);
                    lcSql = lcSql + StringTable.Decode(168073);
                    lcSql = lcSql + StringTable.Decode(168198);
                    lcSql = lcSql + StringTable.Decode(168323);
                    lcSql = lcSql + StringTable.Decode(168446);
                    lcSql = lcSql + StringTable.Decode(168521);
                    lcSql = lcSql + StringTable.Decode(168620);
                    lcSql = lcSql + StringTable.Decode(168681);
                    lcSql = lcSql + StringTable.Decode(168762);
                    // This part uses its own named bind variable, which is filled below from the
                    // same tcfirmnumber, so both parts of the query see one firm.
                    lcSql = lcSql + " and  firmnumber=:ccmfirmnumber";
                    lcSql = lcSql + StringTable.Decode(168914);
                    lcSql = lcSql + StringTable.Decode(169066);
                    // The four filters are repeated for the added block, but here they are built
                    // from encoded fragments rather than from lccondition. The CC email condition
                    // is the one written out literally.
                    if (!string.IsNullOrEmpty(tcPannumber))
                    {
                        lcSql = lcSql + StringTable.Decode(169216) + tcPannumber.Replace("'", "''") + StringTable.Decode(1114);
                    }
                    if (!string.IsNullOrEmpty(tcMobilenumber))
                    {
                        lcSql = lcSql + StringTable.Decode(169277) + tcMobilenumber.Replace("'", "''") + StringTable.Decode(1114);
                    }
                    if (!string.IsNullOrEmpty(tcEmailaddress))
                    {
                        lcSql = lcSql + StringTable.Decode(169344) + tcEmailaddress.Replace("'", "''") + StringTable.Decode(1114);
                    }
                    if (!string.IsNullOrEmpty(tcEmailcc))
                    {
                        lcSql = lcSql + " and emailccaddress='" + tcEmailcc.Replace("'", "''") + "'";
                    }
                }

                // Logs the SQL before running it. The method name goes in as the message, the
                // caller's current gcErrormessage as the title, and the SQL text fills the "Code"
                // line of the log entry.
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, "", loldCommon.gcErrormessage, loldCommon.gcFirmnumber, lcSql, loldCommon);
                gldaSelect = new OracleDataAdapter(lcSql, loldCommon.gcConn);
                // BindByName makes Oracle match parameters to bind variables by name rather than
                // by the order they were added.
                gldaSelect.SelectCommand.BindByName = true;
                // The firm number is bound as a parameter, while the search values above are
                // embedded in the text as quoted literals.
                gldaSelect.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", tcfirmnumber));
                if (tbccmsoftware)
                {
                    gldaSelect.SelectCommand.Parameters.Add(new OracleParameter("ccmfirmnumber", tcfirmnumber));
                }
                gldaSelect.Fill(dt);
                // An empty result counts as failure: the caller gets null with a message, never an
                // empty table.
                if (dt.Rows.Count == 0)
                {
                    loldCommon.gcErrormessage = "Data not exist";
                    if (loldCommon.gcConn.State == ConnectionState.Open)
                    {
                        loldCommon.gcConn.Close();
                    }
                    return null;
                }
                // The row count is appended with no separator, so 3 rows give "Data loaded3".
                loldCommon.gcErrormessage = "Data loaded" + dt.Rows.Count.ToString();
                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                return dt;

            }
            catch (Exception lcex)
            {
                int lnlineno = 0;
                Match lomatch;

                if (Regex.IsMatch(lcex.StackTrace, @":line "))
                {
                    lomatch = Regex.Match(lcex.StackTrace, @":line ");
                    if (lomatch.Index > 0)

                    {
                        lnlineno = Convert.ToInt32(lcex.StackTrace.Substring(lcex.StackTrace.LastIndexOf(":line ") + 6));

                    }
                }


                // Replaces any earlier message, so callers see only this error text together with
                // the method name.
                loldCommon.gcErrormessage = "Error:" + lcex.Message + Environment.NewLine + "Err Trace:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lnlineno.ToString();

                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                // The log entry records the SQL built so far, which is null if the failure came
                // before the first fragment was added.
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lcex.StackTrace, loldCommon.gcErrormessage, loldCommon.gcFirmnumber, lcSql, loldCommon);
                return null;
            }
        }
        #endregion

        #region EKyc_Clientcodevalidation
        /// <summary>
        /// Looks up a client by client code and/or terminal id for one firm. Unlike the method
        /// above, it does not refuse blank input: it runs with no client or terminal condition.
        /// Whitespace-only values are treated as blank because IsNullOrWhiteSpace is used.
        /// </summary>
        public DataTable EKyc_Clientcodevalidation(string tcClientcode,string tcterminalid, bool tlCashsegment, ldclasslibrary loldCommon, string tcfirmnumber, bool tbccmsoftware = false)
        {
            string lcSql = null;

            try
            {
                if (loldCommon.gcConn.State != ConnectionState.Open)
                {
                    loldCommon.gcErrormessage = "15";
                    return null;
                }

               
                DataTable dt = new DataTable();
                lcSql = lcSql + StringTable.Decode(169464);
                lcSql = lcSql + StringTable.Decode(169563);
                lcSql = lcSql + StringTable.Decode(169654);
                lcSql = lcSql + StringTable.Decode(169735);
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(169796);
                }
                else
                {
                    lcSql = lcSql + StringTable.Decode(169863);
                }
                lcSql = lcSql + StringTable.Decode(169912);
                // These conditions begin with " and" rather than ending with it, and attach
                // straight after the fragment above.
                if (!string.IsNullOrWhiteSpace(tcClientcode))
                {
                    lcSql = lcSql + " and  clientcode='" + tcClientcode.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrWhiteSpace(tcterminalid))
                {
                    lcSql = lcSql + " and  terminalnumber='" + tcterminalid.Replace("'", "''") + "'";
                }
                // With the flag set, a second block with its own firm bind variable is appended,
                // and both filters are repeated inside it.
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(170073);
                    lcSql = lcSql + StringTable.Decode(170096);
                    lcSql = lcSql + StringTable.Decode(170185);
                    lcSql = lcSql + StringTable.Decode(170262);
                    lcSql = lcSql + StringTable.Decode(170339);
                    lcSql = lcSql + StringTable.Decode(170412);
                    lcSql = lcSql + " and  firmnumber=:ccmfirmnumber";
                    lcSql = lcSql + StringTable.Decode(170535);
                    if (!string.IsNullOrWhiteSpace(tcClientcode))
                    {
                        lcSql = lcSql + " and  clientcode='" + tcClientcode.Replace("'", "''") + "'";
                    }
                    if (!string.IsNullOrWhiteSpace(tcterminalid))
                    {
                        lcSql = lcSql + " and  terminalnumber='" + tcterminalid.Replace("'", "''") + "'";
                    }
                    
                }

                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, "", loldCommon.gcErrormessage, loldCommon.gcFirmnumber, lcSql, loldCommon);
                gldaSelect = new OracleDataAdapter(lcSql, loldCommon.gcConn);
                gldaSelect.SelectCommand.BindByName = true;
                gldaSelect.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", tcfirmnumber));
                if (tbccmsoftware)
                {
                    gldaSelect.SelectCommand.Parameters.Add(new OracleParameter("ccmfirmnumber", tcfirmnumber));
                }
                // Fill runs the select over the caller's connection. The empty-result and success
                // handling below mirror the first lookup.
                gldaSelect.Fill(dt);
                if (dt.Rows.Count == 0)
                {
                    loldCommon.gcErrormessage = "Data not exist";
                    if (loldCommon.gcConn.State == ConnectionState.Open)
                    {
                        loldCommon.gcConn.Close();
                    }
                    return null;
                }
                loldCommon.gcErrormessage = "Data loaded" + dt.Rows.Count.ToString();
                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                return dt;

            }
            catch (Exception lcex)
            {
                int lnlineno = 0;
                Match lomatch;

                if (Regex.IsMatch(lcex.StackTrace, @":line "))
                {
                    lomatch = Regex.Match(lcex.StackTrace, @":line ");
                    if (lomatch.Index > 0)

                    {
                        lnlineno = Convert.ToInt32(lcex.StackTrace.Substring(lcex.StackTrace.LastIndexOf(":line ") + 6));

                    }
                }


                loldCommon.gcErrormessage = "Error:" + lcex.Message + Environment.NewLine + "Err Trace:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lnlineno.ToString();

                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lcex.StackTrace, loldCommon.gcErrormessage, loldCommon.gcFirmnumber, lcSql, loldCommon);
                return null;
            }
        }
        #endregion

        #region EKyc_Subbrokerageslab
        /// <summary>
        /// Returns a DataSet with two tables, Subbrokeragelist and Subbrokerageslistdetail, loaded
        /// by two queries. The queries share their middle fragments and differ in their opening and
        /// closing fragments. Firmfilter is appended to the SQL text unchanged, with no quoting and
        /// no bind variable.
        /// </summary>
        public DataSet EKyc_Subbrokerageslab(bool tlCashsegment, ldclasslibrary loldCommon,string Firmfilter,bool tbccmsoftware)
        {
            string lcSql = null;
            DataSet ldsSubbrolist = new DataSet();
            try
            {


                // A local adapter is used for both queries, separate from the instance field.
                OracleDataAdapter lodaselect = new OracleDataAdapter();
                if (loldCommon.gcConn.State != ConnectionState.Open)
                {
                    loldCommon.gcErrormessage = "15";
                    return null;
                }

                DataTable ldtsubbrokeragelist = new DataTable();
                DataTable ldtsubbrokeragelistdetail = new DataTable();

                // Plain assignment, not appending, starts lcSql afresh for each of the two
                // queries.
                lcSql = StringTable.Decode(170916);
                lcSql = lcSql + StringTable.Decode(171011);
                lcSql = lcSql + StringTable.Decode(171106);
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(171201);
                }
                else
                {
                    lcSql = lcSql + StringTable.Decode(171270);
                }
                lcSql = lcSql + StringTable.Decode(171321) + Firmfilter;
                lcSql = lcSql + StringTable.Decode(171366);
                lcSql = lcSql + StringTable.Decode(171514);
                lcSql = lcSql + StringTable.Decode(171664);
                lcSql = lcSql + StringTable.Decode(171733);
                lodaselect = new OracleDataAdapter(lcSql, loldCommon.gcConn);
                // There is no row check, so an empty table is still added and returned.
                lodaselect.Fill(ldtsubbrokeragelist);

                lcSql = StringTable.Decode(171794);
                lcSql = lcSql + StringTable.Decode(171889);
                lcSql = lcSql + StringTable.Decode(171984);
                if (tbccmsoftware)
                {
                    lcSql = lcSql + StringTable.Decode(172079);
                }
                else
                {
                    lcSql = lcSql + StringTable.Decode(172148);
                }
                // The same firm fragment and Firmfilter as the first query are reused here.
                lcSql = lcSql + StringTable.Decode(171321) + Firmfilter;
                lcSql = lcSql + StringTable.Decode(171366);
                lcSql = lcSql + StringTable.Decode(171514);
                lcSql = lcSql + StringTable.Decode(171664);
                lcSql = lcSql + StringTable.Decode(172199);
                lodaselect = new OracleDataAdapter(lcSql, loldCommon.gcConn);
                lodaselect.Fill(ldtsubbrokeragelistdetail);

                // Each table is named before it is added. Readers of the DataSet must use these
                // exact names, including the different spelling of the two.
                ldtsubbrokeragelist.TableName = "Subbrokeragelist";
                ldsSubbrolist.Tables.Add(ldtsubbrokeragelist);
                ldtsubbrokeragelistdetail.TableName = "Subbrokerageslistdetail";
                ldsSubbrolist.Tables.Add(ldtsubbrokeragelistdetail);
                // Unlike the lookups, no row count is reported, and the success path writes no log
                // entry.
                loldCommon.gcErrormessage = "Data loaded";
                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                return ldsSubbrolist;

            }
            catch (Exception lcex)
            {
                int lnlineno = 0;
                Match lomatch;

                if (Regex.IsMatch(lcex.StackTrace, @":line "))
                {
                    lomatch = Regex.Match(lcex.StackTrace, @":line ");
                    if (lomatch.Index > 0)

                    {
                        lnlineno = Convert.ToInt32(lcex.StackTrace.Substring(lcex.StackTrace.LastIndexOf(":line ") + 6));

                    }
                }


                loldCommon.gcErrormessage = "Error:" + lcex.Message + Environment.NewLine + "Err Trace:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lnlineno.ToString();

                if (loldCommon.gcConn.State == ConnectionState.Open)
                {
                    loldCommon.gcConn.Close();
                }
                WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lcex.StackTrace, loldCommon.gcErrormessage, loldCommon.gcFirmnumber, lcSql, loldCommon);
                return null;
            }
        }
        #endregion

        #region Error log
        /// <summary>
        /// Appends one entry to a text log under the application base directory, holding the
        /// caller's values plus machine details and the connection state. The parameter names do
        /// not match what callers pass: the lookups put the method name in tcMessage and the SQL
        /// text in tcClientcode.
        /// </summary>
        public void WriteToErrorLog(string tcMessage, string tcStkTrace, string tcTitle, string tcFirmnumber, string tcClientcode, ldclasslibrary loldcommon)
        {
            FileStream lotxtlog = null;
            StreamWriter swlog = null;

            try
            {
                string lcPath = System.AppDomain.CurrentDomain.BaseDirectory.ToString();
                // ErrorLog is created under the base directory when it is missing.
                if (!Directory.Exists(lcPath + "ErrorLog\\"))
                {

                    Directory.CreateDirectory(lcPath + "ErrorLog\\");
                }

                // Opening with OpenOrCreate and closing at once creates an empty Stat.htm when it
                // is absent and leaves an existing one as it was.
                FileStream lofs = new FileStream(lcPath + "ErrorLog\\Stat.htm", FileMode.OpenOrCreate, FileAccess.ReadWrite);
                StreamWriter lotw = new StreamWriter(lofs);
                lotw.Close();
                lofs.Close();

                string lccomputername = System.Environment.MachineName;
                int gntotalcores = System.Environment.ProcessorCount;
                string lcosversion = System.Environment.OSVersion.ToString();
                long lnmemory = System.Environment.WorkingSet;
                bool llshutdown = System.Environment.HasShutdownStarted;
                string lcusername = System.Environment.UserName;

                // Append mode writes at the end and creates the file if needed.
                // FileShare.ReadWrite lets other handles read and write the file while it is open.
                lotxtlog = new FileStream(lcPath + StringTable.Decode(172356), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                swlog = new StreamWriter(lotxtlog);

                // Each entry is framed by two encoded lines, one written before the fields and one
                // after.
                swlog.WriteLine(StringTable.Decode(172401));
                swlog.WriteLine("Code::::" + tcClientcode);
                swlog.WriteLine("Title:::::" + tcTitle);
                swlog.WriteLine("Error Message::::" + tcMessage);
                swlog.WriteLine("Stack Trace::::" + tcStkTrace);
                swlog.WriteLine("Computer name::::" + lccomputername);
                swlog.WriteLine("Total cores::::" + gntotalcores.ToString());
                swlog.WriteLine("OS version::::" + lcosversion);
                swlog.WriteLine("Memory::::" + lnmemory.ToString());
                swlog.WriteLine("Shutdown::::" + ((llshutdown == true) ? "True" : "False"));
                swlog.WriteLine("User name::::" + lcusername);
                // DateTime.Now gives local time, formatted by the current culture.
                swlog.WriteLine("Error Date::" + DateTime.Now.ToString());
                // This reads the connection through loldcommon, so loldcommon and its gcConn must
                // not be null.
                swlog.WriteLine("Connection State::::" + loldcommon.gcConn.State.ToString());
                swlog.WriteLine(StringTable.Decode(172935));
                swlog.Close();
                lotxtlog.Close();
            }
            catch (Exception lcex)
            {
                // A logging failure is not rethrown. It replaces gcErrormessage and closes the
                // connection, so the caller's earlier message is lost. When this happens before a
                // lookup query, that query still goes on and sets its own message.
                int lnlineno = 0;
                Match lomatch;

                if (Regex.IsMatch(lcex.StackTrace, @":line "))
                {
                    lomatch = Regex.Match(lcex.StackTrace, @":line ");
                    if (lomatch.Index > 0)

                    {
                        lnlineno = Convert.ToInt32(lcex.StackTrace.Substring(lcex.StackTrace.LastIndexOf(":line ") + 6));

                    }
                }


                loldcommon.gcErrormessage = "Error:" + lcex.Message + Environment.NewLine + "Err Trace:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lnlineno.ToString();

                if (loldcommon.gcConn.State == ConnectionState.Open)
                {
                    loldcommon.gcConn.Close();
                }
                // The writer and stream are closed only if they were created before the failure.
                if (swlog != null)
                {
                    swlog.Close();
                }
                if (lotxtlog != null)
                {
                    lotxtlog.Close();
                }
            }
        }
        #endregion
    }
    #endregion
}
