/*
 * Each public method reads one master list and returns it as a DataTable: cities for a state and
 * country, residential statuses, address proof types, nationalities, bank codes for the caller's
 * firm, or occupation codes. The list comes from the Oracle connection held on the shared
 * ldclasslibrary object. Every method follows the same sequence: require the caller's connection
 * to be already open, reject a 32-bit process on a 64-bit OS unless lbCalledfromccm is true, fill
 * the table through the shared moDataadapter, then close the connection. A failure returns null
 * with the reason in gcErrormessage, and exceptions are also passed to WriteToErrorLog together
 * with the SQL text. Because most paths close the connection, the caller must reopen it before the
 * next call; getBankmasterdetails and getKraOccupation leave it open when their show-error flag is
 * false.
 */
using Ldcommon;
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.Http;
using System.Reflection.Emit;
using System.Security.Cryptography;
namespace Ekyc
{    
    public partial class Ekyc
    {
        /// <summary>
        /// Error text that every method here puts in gcErrormessage when the caller's connection is
        /// not open; in that case the method returns null and leaves the connection untouched.
        /// </summary>
        private string gcConnectionerrormessage = EKYCMSG.MESSAGE1;

        /// <summary>
        /// Getcitymasterdetails
        /// </summary>
        /// <param name="loLdcommon"> LDC object</param>
        /// <param name="tcCountry">Country</param>
        /// <param name="tcState">State</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable getCitymasterdetails(Ldcommon.ldclasslibrary loLdcommon, string tcCountry, string tcState, bool lbCalledfromccm = false)
        {
            string lcSelectstr = string.Empty;
            // The table is only handed back on success; every failure path returns null instead,
            // so callers can treat null as failure and an empty table as no matching rows.
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            {
                // Nothing here opens the connection, so the caller must open gcConn before each
                // call; a closed or broken connection gives null without any log entry.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = gcConnectionerrormessage;
                    return null;
                }

                // validate the dll version
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    // Only a 32-bit process on a 64-bit OS reaches this test; with lbCalledfromccm
                    // true the rejection is skipped and the query runs anyway, otherwise the
                    // connection is closed and null is returned.
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The try starts after both checks, so the connection and bitness failures above
                // are reported only through gcErrormessage and never reach WriteToErrorLog.
                try
                {
                    // Selects only unblocked cities, joins each to its state and country for the
                    // code and name columns, and orders the rows by city name; the constant 'S'
                    // comes back in the srch column of every row.
                    lcSelectstr = "SELECT 'S' srch, a.citymastercd cd,a.citymastername name,b.statemastercd state_cd,b.statemastername state_name,c.countrycode country_cd,c.countryname country_name,";
                    lcSelectstr = lcSelectstr +  "nvl(b.gst_stateno, '') gst_stateno, nvl(a.regionmastcd, '') region_cd FROM citymaster a ";
                    lcSelectstr = lcSelectstr + " INNER JOIN statemaster b ON a.statemastercd = b.statemastercd ";
                    lcSelectstr = lcSelectstr + " INNER JOIN countrymaster c ON a.countrycode = c.countrycode ";
                    // Names are compared for exact equality, and the bound values are trimmed and
                    // upper-cased, so " Maharashtra " is sent as "MAHARASHTRA" and only matches
                    // rows stored in that case.
                    lcSelectstr = lcSelectstr + "where b.statemastername = :tcState ";
                    lcSelectstr = lcSelectstr + "AND c.countryname = :tcCountry";
                    lcSelectstr = lcSelectstr + " AND a.Blocked = '0'";
                    lcSelectstr = lcSelectstr + " ORDER BY a.citymastername";

                    OracleCommand loCommand = new OracleCommand(lcSelectstr, loLdcommon.gcConn);
                    // BindByName makes Oracle match :tcState and :tcCountry by name rather than by
                    // the order they are added.
                    loCommand.BindByName = true;
                    // A null tcState or tcCountry throws on Trim inside the try, so it ends in the
                    // catch block with a logged error and a null result.
                    loCommand.Parameters.Add(new OracleParameter("tcState", tcState.Trim().ToUpper()));
                    loCommand.Parameters.Add(new OracleParameter("tcCountry", tcCountry.Trim().ToUpper()));

                    // The adapter is stored on the shared object and replaces whatever adapter an
                    // earlier call left there.
                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    // Because the connection was already open before Fill, the adapter leaves it
                    // open afterwards, which is why the explicit close follows.
                    int i = loLdcommon.moDataadapter.Fill(loDatatable);

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // Zero matching cities still returns an empty table here, not null.
                    return loDatatable;
                }
                catch (Exception e)
                {
                    // Stays 0 unless a line number can be recovered from the stack trace.
                    int tnErrorinLine = 0;
                    // The ".cs" test only passes when the trace carries source file information;
                    // without it no line number is looked for.
                    if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                    {
                        if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                        {
                            int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                        }
                    }
                    // Produces text such as "Error :<message>", a newline, then " On Function
                    // :getCitymasterdetails at line67"; there is no space before the number.
                    loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    // The log receives the method name, the stack trace, the composed message, the
                    // firm number, the user id joined directly to the login IP address, and the
                    // SQL text that was being run.
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectstr);
                    return null;
                }
            }
        }


        /// <summary>
        /// getResidentialstatus
        /// </summary>
        /// <param name="loLdcommon"> LDC object</param>
        /// <param name="lbCalledfromccm">lbCalledfromccm</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable getResidentialstatus(Ldcommon.ldclasslibrary loLdcommon, Boolean lbCalledfromccm = false)
        {
            string lcSelectstr = string.Empty;
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = gcConnectionerrormessage;
                    return null;
                }

                // The nested tests are equivalent to the combined bitness test used by the other
                // methods.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        if (!lbCalledfromccm)
                        {
                            loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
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

                    // Takes no parameters, so the SQL is fixed text; only unblocked statuses are
                    // returned, ordered by the residentialstatus alias.
                    lcSelectstr = "SELECT 'S' srch, a.ekycresidentialstatuscode cd,a.ekycresidentialstatus residentialstatus";
                    lcSelectstr = lcSelectstr +  " FROM ekycresidentialstatus a WHERE a.blocked='0' ";
                    lcSelectstr = lcSelectstr + " ORDER BY residentialstatus";

                    // With no bind values, the adapter is built straight from the SQL text instead
                    // of from an OracleCommand.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // As with cities, an empty result is returned as an empty table.
                    return loDatatable;
                }
                catch (Exception e)
                {
                    int tnErrorinLine = 0;
                    if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                    {
                        if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                        {
                            int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                        }
                    }
                    loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectstr);
                    return null;
                }
            }
        }


        /// <summary>
        /// getAddressproofdetails
        /// </summary>
        /// <param name="loLdcommon"> LDC object</param>
        /// <param name="lbCalledfromccm">lbCalledfromccm</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable getAddressproofdetails(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false)
        {
            string lcSelectstr = string.Empty;
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = gcConnectionerrormessage;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        if (!lbCalledfromccm)
                        {
                            loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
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
                   

                    // Returns the code in column cd and the description in column name, only for
                    // unblocked proof types, ordered by name.
                    lcSelectstr = "SELECT 'S' srch, a.billproofmastercd cd,a.billproofmastername name";
                    lcSelectstr = lcSelectstr +  " FROM addressprooftype a WHERE a.blocked='0' ";
                    lcSelectstr = lcSelectstr + " ORDER BY name";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // An empty proof-type table is still a success.
                    return loDatatable;
                }
                catch (Exception e)
                {
                    int tnErrorinLine = 0;
                    if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                    {
                        if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                        {
                            int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                        }
                    }
                    loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectstr);
                    return null;
                }
            }
        }

        /// <summary>
        /// getNationality
        /// </summary>
        /// <param name="loLdcommon"> LDC object</param>
        /// <param name="lbCalledfromccm">lbCalledfromccm</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable getNationality(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false)
        {
            string lcSelectstr = string.Empty;
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = gcConnectionerrormessage;
                    return null;
                }

                // validate the dll version
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                try
                {                    

                    // This list names its code column "code", not "cd" as in the city, status and
                    // proof lists, so callers reading by column name must use the right one.
                    lcSelectstr = "SELECT 'S' srch, a.citizencode code, a.citizenname name";
                    lcSelectstr = lcSelectstr +  " FROM Citizen a WHERE a.Blocked = '0' ";
                    lcSelectstr = lcSelectstr + " ORDER BY name";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                    // Fill runs on the open connection and leaves it open for the close below.
                    int i = loLdcommon.moDataadapter.Fill(loDatatable);

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // An empty nationality table is still a success.
                    return loDatatable;
                }
                catch (Exception e)
                {
                    int tnErrorinLine = 0;
                    if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                    {
                        if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                        {
                            int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                        }
                    }
                    loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectstr);
                    return null;
                }
            }
        }



        /// <summary>
        /// getBankmasterdetails
        /// </summary>
        /// <param name="loLdcommon"> LDC object</param>
        /// <param name="tcBankcode">tcBankcode</param>
        /// <param name="lbCalledfromccm">lbCalledfromccm</param>
        /// <param name="lbShowError">lbShowError</param>
        /// <returns>DataTable</returns> 
        public System.Data.DataTable getBankmasterdetails(Ldcommon.ldclasslibrary loLdcommon, string tcBankcode, bool lbCalledfromccm = false, bool lbShowError = true)
        {
            string lcSelectstr = string.Empty;
            System.Data.DataTable loDatatable = new System.Data.DataTable();
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = gcConnectionerrormessage;
                    return null;
                }

                // validate the dll version
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                try
                {
                    // The name column appends " - " and logocode when logocode has a value, so
                    // "ABC BANK" with logocode "XYZ" gives "ABC BANK - XYZ", and a NULL logocode
                    // gives "ABC BANK"; the code column is CODE followed by a dot, so 123 becomes
                    // "123.".
                    lcSelectstr = "SELECT 'S' srch, cd.CODE cd, cd.Name || CASE WHEN logocode IS NULL THEN '' WHEN logocode = '' THEN '' ELSE ' - ' || logocode END name, cd.CODE||'.' code, logocode ";
                    // Rows are limited to a single tabcode and to the firm number taken from the
                    // shared object, not from a parameter.
                    lcSelectstr = lcSelectstr + "FROM codemaster cd WHERE cd.Tabcode = 79615 AND cd.FirmNmbr = :gcFirmnumber ";
                    // A null, empty or whitespace bank code returns every bank row for the firm;
                    // otherwise only rows whose CODE equals it.
                    if (!String.IsNullOrWhiteSpace(tcBankcode))
                    {
                        lcSelectstr = lcSelectstr + "AND cd.CODE = :tcBankcode";
                    }

                    OracleCommand loCommand = new OracleCommand(lcSelectstr, loLdcommon.gcConn);
                    loCommand.BindByName = true;
                    loCommand.Parameters.Add(new OracleParameter("gcFirmnumber", loLdcommon.gcFirmnumber));
                    // This test must match the one that added the :tcBankcode placeholder, so that
                    // the parameter list and the SQL stay in step; the value is bound untrimmed,
                    // so " 12" does not match "12".
                    if (!String.IsNullOrWhiteSpace(tcBankcode))
                    {
                        loCommand.Parameters.Add(new OracleParameter("tcBankcode", tcBankcode));
                    }

                    loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                    loLdcommon.moDataadapter.Fill(loDatatable);

                    // With lbShowError false the connection stays open after a successful fill so
                    // the caller can keep using it; the catch block below still closes it on any
                    // exception.
                    if (lbShowError)
                    {
                        //Close connection
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }

                    // An empty table is returned when no bank row matches; this method does not
                    // turn zero rows into an error.
                    return loDatatable;
                }
                catch (Exception e)
                {
                    int tnErrorinLine = 0;
                    if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                    {
                        if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                        {
                            int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                        }
                    }
                    loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                    //Close connection
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectstr);
                    return null;
                }
            }
        }


        /// <summary>
        /// getKraOccupation
        /// </summary>
        /// <param name="loLdcommon">loLdcommon</param>
        /// <param name="tcOccupation">tcOccupation</param>
        /// <param name="lbShowerror">lbShowerror</param>
        /// <param name="lbCalledfromccm">lbCalledfromccm</param>
        /// <returns>DataTable</returns>
        public System.Data.DataTable getKraOccupation(Ldcommon.ldclasslibrary loLdcommon, string tcOccupation, bool lbShowerror = true, bool lbCalledfromccm = false)
        {
            // Get KRA Occupation 

            //01	Business
            //02	Service
            //03	Others
            //04	Professional
            //05	Agriculture
            //06	Retired
            //07	Housewife
            //08	Student
             
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                // Unlike the other methods, this one runs the connection check before declaring
                // its locals, but the outcome is the same: null and the shared connection message.
                loLdcommon.gcErrormessage = gcConnectionerrormessage;
                return null;
            }

            // validate the dll version
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                // A 32-bit process on a 64-bit OS is rejected here unless lbCalledfromccm is true,
                // as in the other methods.
                if (!lbCalledfromccm)
                {
                    loLdcommon.gcErrormessage = "This Dll Veriosn is not compatible with the operating system.Please call in 64 bit mode";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            string lcSelectstr = string.Empty;
            DataTable loDatatable = new System.Data.DataTable();
            try
            {
                // Name is derived from CODE through the CASE list, so any CODE outside '01' to
                // '08' comes back with a NULL Name; kracode is the two characters at positions 87
                // and 88 of basicfield, because substr counts from 1.
                lcSelectstr = "SELECT code CD, CASE WHEN CODE = '01' THEN 'Business' WHEN CODE = '02' THEN 'Service' WHEN CODE = '03' THEN 'Others' WHEN CODE = '04' THEN 'Professional'  WHEN CODE = '05' THEN 'Agriculture'  WHEN CODE = '06' THEN 'Retired'";
                lcSelectstr = lcSelectstr + "WHEN CODE = '07' THEN 'Housewife'  WHEN CODE = '08' THEN 'Student' END Name  , substr(basicfield, 87, 2) kracode ";
                lcSelectstr = lcSelectstr + "FROM codemaster WHERE tabcode = 79611 ";
                // The filter is applied to the kracode slice of basicfield, not to CD, and the
                // value is bound untrimmed, so a blank tcOccupation returns every row for the
                // tabcode.
                if (!String.IsNullOrWhiteSpace(tcOccupation))
                {
                    lcSelectstr = lcSelectstr + "AND substr(basicfield, 87, 2) = :tcOccupation";
                }

                OracleCommand loCommand = new OracleCommand(lcSelectstr, loLdcommon.gcConn);
                loCommand.BindByName = true;
                // Must use the same test as the WHERE clause above so the :tcOccupation
                // placeholder always has a bound value.
                if (!String.IsNullOrWhiteSpace(tcOccupation))
                {
                    loCommand.Parameters.Add(new OracleParameter("tcOccupation", tcOccupation));
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                int i = loLdcommon.moDataadapter.Fill(loDatatable);

                // Unlike the other lists, zero rows count as a failure here and return null.
                if (loDatatable.Rows.Count == 0)
                {
                    // With lbShowerror false an empty result returns null with no new message and
                    // leaves the connection open.
                    if (lbShowerror)
                    {
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        loLdcommon.gcErrormessage = "Unable to locate Occupation details";
                    }
                    return null;
                }

                //Close connection
                if (lbShowerror)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                }
                // Writes a success marker into the error field; eight rows give "OK-S-8". No other
                // method in this class sets a message on success.
                loLdcommon.gcErrormessage = "OK-S-" + loDatatable.Rows.Count.ToString();
                return loDatatable;
            }
            catch (Exception e)
            {
                int tnErrorinLine = 0;
                if (Regex.IsMatch(e.StackTrace, @"((\.cs))"))
                {
                    if (Regex.Match(e.StackTrace, @"((\.cs))").Index > 0)
                    {
                        int.TryParse(e.StackTrace.Substring(e.StackTrace.LastIndexOf(":line ") + 6), out tnErrorinLine);
                    }
                }
                loLdcommon.gcErrormessage = "Error :" + e.Message + Environment.NewLine + " On Function :" + MethodBase.GetCurrentMethod().Name + " at line" + tnErrorinLine.ToString();

                //Close connection
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives gcUserid alone, without the login IP address that the other
                // methods append.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSelectstr);
                return null;
            }
        }
    }
}
