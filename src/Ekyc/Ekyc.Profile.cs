/*
 * Validates a profile's personal, occupation, nationality and two-address details for one form,
 * then saves them in a single Oracle transaction over the open connection held in the
 * ldclasslibrary object. Validation runs behind two gates: the form code must exist in afmastt
 * first, and after that every other check adds its message to one tilde-separated list, so the
 * caller sees all failures together. Only when that list is empty does the method begin a
 * transaction, call saveprofiledetails when the angle selection is 2, and stamp the form's profile
 * completion date. The outcome goes back as "Success", or as null with gcErrormessage set, and
 * every exit after the connection check closes gcConn if it is open.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns "Success" after a commit, or null with loLdcommon.gcErrormessage set. Callers
        /// must open gcConn first and reopen it before reusing it, because the method closes it on
        /// every later exit. Text inputs may be null: the checks below treat null like blank, and
        /// AddProfileParameter sends null as SQL NULL.
        /// </summary>
        public string UpdateProfileDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcPrefix, string tcFirstname
                                  , string tcSecondname, string tcLastname, string tcNameasperpan, string tcFatherspouseflag, string tcFatherspouseprefix
                                  , string tcFatherspousename, string tcMothersname, string tcGender, string tcMaritalstatus, string tcOccupation
                                  , string tcOtheroccupation, string tcNationality, string tcOthernationality, string tcResdstatuscode, string tcResphoneno
                                  , string tcCorrsaddline1, string tcCorrsaddline2, string tcCorrsaddline3, string tcCorrsaddcountry, string tcCorrsaddstate
                                  , string tcCorrsaddcity, string tcCorrsaddpin, string tcCorraddressproof, string tcCorraddressrefid
                                  , string tdCorraddressproofissuedt, string tdCorraddressproofexpirydt, string tcSameascorrespondence
                                  , string tcPermaddline1, string tcPermaddline2, string tcPermaddline3, string tcPermaddcountry, string tcPermaddstate
                                  , string tcPermaddcity, string tcPermaddpin, string tcPfraddressproof, string tcPfraddressproofrefid
                                  , string tdPfraddressproofissuedt, string tdPfraddressproofexpirydt
                                  , string tcAddressasperkra, string tcKYCchange, string tcPannamematch, string tcPandobmatch,string tcDigilockerstatus)
        {
            // Declared outside the try so the catch block can log whichever SQL text was assigned
            // last, which shows the statement that was running when the failure happened.
            string lcSql = string.Empty;
            string lcErrormsg = string.Empty;
            // Stays null until validation has passed and BeginTransaction runs, so the catch block
            // can tell whether there is anything to roll back.
            OracleTransaction loTransaction = null;
            // The connection is only checked here, never opened. Any state other than Open,
            // including Connecting or Broken, stops the method before any validation runs.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Internet connection is lost, we are working on it, will be back online soon. We apologize for the inconvenience caused. We request you to please try again later.";
                return null;
            }
            // On a 64-bit OS the method refuses to run inside a 32-bit process. It closes the
            // connection before returning, unlike the branch above, because here the connection is
            // open.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "32-bit Incoming files distributor process for e-konnect is not running. If you have already opened the 64-bit incoming files distributor for e-konnect locally on your computer or Terminal Server, please wait for 3-4 minutes and then right click on the distributor icon and opt for the option 'Run distributor for connect again'. If it still does not work, please verify with your administrator that the latest 64-bit incoming files distributor for e-connect is running and then try again.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            try
            {
                string lcCondition = string.Empty;
                string lcErrmsg = string.Empty;
                // Each lookup below fills a DataTable and then tests Rows.Count. Fill appends rows
                // to a table that already holds data, so later lookups create a fresh table first
                // to avoid counting rows left from the earlier query.
                System.Data.DataTable loDatatable = new System.Data.DataTable();
                // The form code is checked on its own, ahead of everything else. If it is missing
                // or unknown, the method returns before any other field is validated, so the
                // caller sees only this one message.
                if (string.IsNullOrWhiteSpace(tcFormcode))
                {
                    lcCondition = lcCondition + "~" + "Form code is not received.";
                }
                else
                {
                    lcSql = "select formcode from afmastt where formcode = :tcformcode";
                    // The adapter is stored in loLdcommon.moDataadapter and replaced on every
                    // lookup. Each value is bound as a named parameter rather than joined into the
                    // SQL text.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcformcode", tcFormcode);
                    int lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Invalid form code.";
                    }
                }

                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    // lcCondition always begins with "~", because each message is appended as "~"
                    // plus text. TrimStart removes only that leading separator: "~Form code is not
                    // received." becomes "Error: Form code is not received.". From this point the
                    // same string gathers every remaining error.
                    loLdcommon.gcErrormessage = "Error: " + lcCondition.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The match is exact and case-sensitive: "MR", "MS", "MX" and "MRS" pass, while
                // "Mr" or " MR" fail. A blank value gets its own message instead of the
                // invalid-title one.
                if (string.IsNullOrWhiteSpace(tcPrefix))
                {
                    lcCondition = lcCondition + "~" + "Title to be received.";
                }
                else if ((tcPrefix != "MR") && (tcPrefix != "MS") && (tcPrefix != "MX") && (tcPrefix != "MRS"))
                {
                    lcCondition = lcCondition + "~" + "Invalid title received.";
                }

                if (string.IsNullOrWhiteSpace(tcFirstname))
                {
                    lcCondition = lcCondition + "~" + "First name to be received.";
                }
                else
                {
                    lcErrormsg = string.Empty;
                    // checkspecialchar gets the trimmed name and returns a message. Any non-blank
                    // result counts as an error and is added to the list unchanged. First name is
                    // required, while second, last and PAN names are checked only when they are
                    // present.
                    lcErrormsg = checkspecialchar(tcFirstname.Trim(), "");
                    if (!string.IsNullOrWhiteSpace(lcErrormsg))
                    {
                        lcCondition = lcCondition + "~" + lcErrormsg;
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcSecondname))
                {
                    lcErrormsg = string.Empty;
                    lcErrormsg = checkspecialchar(tcSecondname.Trim(), "");
                    if (!string.IsNullOrWhiteSpace(lcErrormsg))
                    {
                        lcCondition = lcCondition + "~" + lcErrormsg;
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcLastname))
                {
                    lcErrormsg = string.Empty;
                    lcErrormsg = checkspecialchar(tcLastname.Trim(), "");
                    if (!string.IsNullOrWhiteSpace(lcErrormsg))
                    {
                        lcCondition = lcCondition + "~" + lcErrormsg;
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcNameasperpan))
                {
                    lcErrormsg = string.Empty;
                    lcErrormsg = checkspecialchar(tcNameasperpan.Trim(), "");
                    if (!string.IsNullOrWhiteSpace(lcErrormsg))
                    {
                        lcCondition = lcCondition + "~" + lcErrormsg;
                    }
                }

                // Null and blank values also fail here, because neither equals "F" or "S", so this
                // flag is effectively required.
                if ((tcFatherspouseflag != "F") && (tcFatherspouseflag != "S"))
                {
                    lcCondition = lcCondition + "~" + "Invalid Fatherspouse Flag received.";
                }

                // The father/spouse title is optional, but when one is given it must be exactly
                // "MR" or "MS". The "MX" and "MRS" values allowed for the applicant's own title
                // are rejected here.
                if (!string.IsNullOrWhiteSpace(tcFatherspouseprefix))
                {
                    if ((tcFatherspouseprefix != "MR") && (tcFatherspouseprefix != "MS"))
                    {
                        lcCondition = lcCondition + "~" + "Invalid Fatherspouse title";
                    }
                }

                lcErrormsg = string.Empty;
                // Unlike the optional names above, these two are always passed to
                // checkspecialchar. A null value is turned into an empty string first, so the Trim
                // call cannot throw.
                lcErrormsg = checkspecialchar((tcFatherspousename ?? "").Trim(), "");
                if (!string.IsNullOrWhiteSpace(lcErrormsg))
                {
                    lcCondition = lcCondition + "~" + lcErrormsg;
                }
                lcErrormsg = string.Empty;
                lcErrormsg = checkspecialchar((tcMothersname ?? "").Trim(), "");
                if (!string.IsNullOrWhiteSpace(lcErrormsg))
                {
                    lcCondition = lcCondition + "~" + lcErrormsg;
                }

                if (string.IsNullOrWhiteSpace(tcGender))
                {
                    lcCondition = lcCondition + "~" + "Gender to be received.";
                }
                else if (tcGender.Substring(0, 1) != "M" && tcGender.Substring(0, 1) != "F" && tcGender.Substring(0, 1) != "O")
                {
                    lcCondition = lcCondition + "~" + "Invalid gender received.";
                }

                if (string.IsNullOrWhiteSpace(tcMaritalstatus))
                {
                    lcCondition = lcCondition + "~" + "Marital status to be received.";
                }
                else if ((tcMaritalstatus != null) && (tcMaritalstatus != string.Empty))
                {
                    // Marital status is trimmed and upper-cased before the comparison, so " s"
                    // passes as "S". Only single and married codes are accepted.
                    if ((tcMaritalstatus.ToUpper().Trim() != "S") && (tcMaritalstatus.ToUpper().Trim() != "M"))
                    {
                        lcCondition = lcCondition + "~" + "Invalid marital status received.";
                    }
                }

                if (string.IsNullOrWhiteSpace(tcOccupation))
                {
                    lcCondition = lcCondition + "~" + "Occupation to be received.";
                }
                else
                {
                    // Occupation codes must exist in exsubclt under classtype '131'. The code is
                    // bound as given, with no trimming or case change.
                    loDatatable = new System.Data.DataTable();
                    lcSql = "select classdesc from exsubclt";
                    lcSql = lcSql + " where classtype = '131'";
                    lcSql = lcSql + " and classcd = :tcoccupation";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcoccupation", tcOccupation);
                    int lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Invalid occupation code.";
                    }
                }
                // This runs whether or not the lookup above found a row. Occupation code "999"
                // additionally requires free-text other-occupation details.
                if (tcOccupation == "999")
                {
                    if (string.IsNullOrWhiteSpace(tcOtheroccupation))
                    {
                        lcCondition = lcCondition + "~" + "Other occupation to be received.";
                    }
                }

                // Null or blank nationality fails here. Only "O" leads on to the country lookup
                // below.
                if ((tcNationality != "N") && (tcNationality != "O"))
                {
                    lcCondition = lcCondition + "~" + "Invalid nationality received.";
                }
                if (tcNationality == "O")
                {
                    if (string.IsNullOrWhiteSpace(tcOthernationality))
                    {
                        lcCondition = lcCondition + "~" + "Other nationality to be received.";
                    }
                    else
                    {
                        loDatatable = new System.Data.DataTable();
                        lcSql = "select countryname from gscountt";
                        // The table side is trimmed and upper-cased, but the parameter is bound as
                        // received. A code sent as "in" or " IN" therefore finds no row and is
                        // reported as an error.
                        lcSql = lcSql + " where trim(upper(countrycode)) = :tcothernationality";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcothernationality", tcOthernationality);
                        int lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                        if (loDatatable.Rows.Count == 0)
                        {
                            lcCondition = lcCondition + "~" + "Other nationality is considered if nationality received is O.";
                        }
                    }

                }
                // The residential status codes are compared as exact two-character strings, so "1"
                // or " 01" fails. A null value fails too.
                if ((tcResdstatuscode != "01") && (tcResdstatuscode != "02") && (tcResdstatuscode != "03"))
                {
                    lcCondition = lcCondition + "~" + "Invalid residential status received.";
                }
                if (!string.IsNullOrWhiteSpace(tcResphoneno))
                {
                    // The phone number is optional, but when given every character must be a
                    // digit. "+91 2222" fails because of the plus sign and the space.
                    if (!tcResphoneno.All(char.IsDigit))
                    {
                        lcCondition = lcCondition + "~" + "Residential phone number is received in incorrect format.";
                    }
                }
                if (string.IsNullOrWhiteSpace(tcCorrsaddline1))
                {
                    lcCondition = lcCondition + "~" + "Correspondence address line 1 is not received. blank values not allowed";
                }

                if (!string.IsNullOrWhiteSpace(tcCorrsaddline1))
                {
                    if (!string.IsNullOrWhiteSpace(tcCorrsaddline2))
                    {
                        // The duplicate-line checks compare trimmed, upper-cased text and run only
                        // when both lines are non-blank. "Flat 4 " and "flat 4" count as the same
                        // line, and two blank lines are never reported.
                        if (tcCorrsaddline1.ToUpper().Trim() == tcCorrsaddline2.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Correspondence address line 1 and line 2 are same.";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcCorrsaddline2))
                {
                    if (!string.IsNullOrWhiteSpace(tcCorrsaddline3))
                    {
                        if (tcCorrsaddline2.ToUpper().Trim() == tcCorrsaddline3.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Correspondence address line 2 and line 3 are same.";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcCorrsaddline1))
                {
                    if (!string.IsNullOrWhiteSpace(tcCorrsaddline3))
                    {
                        if (tcCorrsaddline1.ToUpper().Trim() == tcCorrsaddline3.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Correspondence address line 1 and line 3 are same.";
                        }
                    }
                }

                // The limit applies to the total trimmed length of all three lines, with null
                // counted as empty. For example, "A", "B" and null add up to 2 and fail, while one
                // line of 255 characters passes.
                if ((((tcCorrsaddline1 ?? "").ToUpper().Trim().Length + (tcCorrsaddline2 ?? "").ToUpper().Trim().Length
                    + (tcCorrsaddline3 ?? "").ToUpper().Trim().Length) < 3)
                    || (((tcCorrsaddline1 ?? "").ToUpper().Trim().Length + (tcCorrsaddline2 ?? "").ToUpper().Trim().Length
                    + (tcCorrsaddline3 ?? "").ToUpper().Trim().Length) > 255))
                {
                    lcCondition = lcCondition + "~" + "Correspondence address have to be minimum 3 and maximum 255 characters.";
                }

                if ((!string.IsNullOrWhiteSpace(tcCorrsaddline1) && tcCorrsaddline1.All(char.IsDigit)) ||
                    (!string.IsNullOrWhiteSpace(tcCorrsaddline2) && tcCorrsaddline2.All(char.IsDigit)) ||
                    (!string.IsNullOrWhiteSpace(tcCorrsaddline3) && tcCorrsaddline3.All(char.IsDigit)))
                {
                    lcCondition = lcCondition + "~" + "Correspondence address should have atleast 1 character.";
                }

                if (string.IsNullOrWhiteSpace(tcCorrsaddcity))
                {
                    lcCondition = lcCondition + "~" + "Correspondence city is not received.";
                }
                if (string.IsNullOrWhiteSpace(tcCorrsaddstate))
                {
                    lcCondition = lcCondition + "~" + "Correspondence state is not received.";
                }
                if (string.IsNullOrWhiteSpace(tcCorrsaddcountry))
                {
                    lcCondition = lcCondition + "~" + "Correspondence country is not received.";
                }

                // For India, the state and city lookups run only when both values are present.
                // Missing values have already been reported above, so this avoids a second,
                // misleading "incorrect" message for the same field.
                if ((tcCorrsaddcountry ?? "").Trim().ToUpper() == "IN")
                {
                    if (!string.IsNullOrWhiteSpace(tcCorrsaddstate))
                    {
                        if (!string.IsNullOrWhiteSpace(tcCorrsaddcity))
                        {
                            loDatatable = new System.Data.DataTable();
                            lcSql = "select statecode from gsstatet";
                            lcSql = lcSql + " where countrycode = 'IN'";
                            lcSql = lcSql + " and statecode = :tccorrsaddstate";
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddstate", tcCorrsaddstate);
                            int lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                            if (loDatatable.Rows.Count == 0)
                            {
                                lcCondition = lcCondition + "~" + "Correspondence state is incorrect.";
                            }

                            // The city must belong to the given state in excitymst. A valid city
                            // paired with the wrong state is reported as an incorrect city.
                            loDatatable = new System.Data.DataTable();
                            lcSql = "select code from excitymst";
                            lcSql = lcSql + " where country = 'IN'";
                            lcSql = lcSql + " and state = :tccorrsaddstate";
                            lcSql = lcSql + " and code = :tccorrsaddcity";
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                            AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddstate", tcCorrsaddstate);
                            AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddcity", tcCorrsaddcity);
                            lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                            if (loDatatable.Rows.Count == 0)
                            {
                                lcCondition = lcCondition + "~" + "Correspondence city is incorrect.";
                            }
                        }
                    }
                }

                // The country lookup runs even when the country is blank. A null value is bound as
                // SQL NULL, which matches no row, so a missing country also adds an "incorrect"
                // message.
                loDatatable = new System.Data.DataTable();
                lcSql = "select countryname from gscountt";
                lcSql = lcSql + " where countrycode = :tccorrsaddcountry";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddcountry", tcCorrsaddcountry);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0)
                {
                    lcCondition = lcCondition + "~" + "Correspondence country is incorrect.";
                }

                if ((tcCorrsaddcountry ?? "").Trim().ToUpper() == "IN")
                {
                    // An Indian pincode must be exactly six characters and must not consist only
                    // of zeros. For example, "000000" becomes an empty string after Replace and
                    // fails, while "400001" passes. Whether the characters are digits is not
                    // tested here.
                    if ((tcCorrsaddpin.Length != 6) || (tcCorrsaddpin.Replace("0", "").Length == 0))
                    {
                        lcCondition = lcCondition + "~" + "Correspondence pincode received is in incorrect format.";
                    }
                    // Independently of the format test, the pincode must fall between pinfrom and
                    // pinto of at least one gsstatet row for that state in India. Both the state
                    // and the pincode are trimmed first, and the state is upper-cased so it
                    // matches the upper-cased column.
                    loDatatable = new System.Data.DataTable();
                    lcSql = "select code from gsstatet";
                    lcSql = lcSql + " where trim(upper(countrycode)) = 'IN'";
                    lcSql = lcSql + " and trim(upper(statecode)) = :tccorrsaddstate";
                    lcSql = lcSql + " and :tccorrsaddpin between trim(pinfrom) and trim(pinto)";
                    lcSql = lcSql + " order by code";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddstate", tcCorrsaddstate.Trim().ToUpper());
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorrsaddpin", tcCorrsaddpin.Trim());
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Correspondence pincode received is not apocable for the provided state'."
                                                        + tcCorrsaddpin + "'and state '" + tcCorrsaddstate;
                    }
                }

                // There is no separate blank check for the correspondence proof. A blank value is
                // bound as NULL, finds no row among classtype '557', and is reported as invalid.
                loDatatable = new System.Data.DataTable();
                lcSql = "select classdesc from exsubclt";
                lcSql = lcSql + " where classtype = '557'";
                lcSql = lcSql + " and classcd = :tccorraddressproof";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tccorraddressproof", tcCorraddressproof);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0)
                {
                    lcCondition = lcCondition + "~" + "Correspondence address proof received is invalid.";
                }
                // The flag must be exactly "Y" or "N". Its value does not change which checks run
                // below, so the permanent address is validated in full even when the flag is "Y".
                if ((tcSameascorrespondence != "N") && (tcSameascorrespondence != "Y"))
                {
                    lcCondition = lcCondition + "~" + "Invalid same as correspondence address option received.";
                }
                if (string.IsNullOrWhiteSpace(tcPermaddline1))
                {
                    lcCondition = lcCondition + "~" + "Permanent address line 1 is not received. Blank values not allowed";
                }
                if (!string.IsNullOrWhiteSpace(tcPermaddline1))
                {
                    if (!string.IsNullOrWhiteSpace(tcPermaddline2))
                    {
                        if (tcPermaddline1.ToUpper().Trim() == tcPermaddline2.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Permanent address line 1 and line 2 are same.";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcPermaddline2))
                {
                    if (!string.IsNullOrWhiteSpace(tcPermaddline3))
                    {
                        if (tcPermaddline2.ToUpper().Trim() == tcPermaddline3.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Permanent address line 2 and line 3 are same.";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(tcPermaddline1))
                {
                    if (!string.IsNullOrWhiteSpace(tcPermaddline3))
                    {
                        if (tcPermaddline1.ToUpper().Trim() == tcPermaddline3.ToUpper().Trim())
                        {
                            lcCondition = lcCondition + "~" + "Permanent address line 1 and line 3 are same.";
                        }
                    }
                }

                if ((((tcPermaddline1 ?? "").ToUpper().Trim().Length + (tcPermaddline2 ?? "").ToUpper().Trim().Length
                    + (tcPermaddline3 ?? "").ToUpper().Trim().Length) < 3)
                    || (((tcPermaddline1 ?? "").ToUpper().Trim().Length + (tcPermaddline2 ?? "").ToUpper().Trim().Length
                    + (tcPermaddline3 ?? "").ToUpper().Trim().Length) > 255))
                {
                    lcCondition = lcCondition + "~" + "Permanent address have to be minimum 3 and maximum 255 characters.";
                }

                if ((!string.IsNullOrWhiteSpace(tcPermaddline1) && tcPermaddline1.All(char.IsDigit)) ||
                    (!string.IsNullOrWhiteSpace(tcPermaddline2) && tcPermaddline2.All(char.IsDigit)) ||
                    (!string.IsNullOrWhiteSpace(tcPermaddline3) && tcPermaddline3.All(char.IsDigit)))
                {
                    lcCondition = lcCondition + "~" + "Permanent address should have atleast 1 character.";
                }
                if (string.IsNullOrWhiteSpace(tcPermaddcity))
                {
                    lcCondition = lcCondition + "~" + "Permanent city is not received.";
                }
                if (string.IsNullOrWhiteSpace(tcPermaddstate))
                {
                    lcCondition = lcCondition + "~" + "Permanent state is not received.";
                }
                if (string.IsNullOrWhiteSpace(tcPermaddcountry))
                {
                    lcCondition = lcCondition + "~" + "Permanent country is not received.";
                }
                // The permanent state and city lookups have no guard for blank values, unlike the
                // correspondence branch. A blank state or city therefore also produces an
                // "incorrect" message here, in addition to the one added above.
                loDatatable = new System.Data.DataTable();
                if ((tcPermaddcountry ?? "").Trim().ToUpper() == "IN")
                {
                    lcSql = "select statecode from gsstatet";
                    lcSql = lcSql + " where countrycode = 'IN'";
                    lcSql = lcSql + " and statecode = :tcpermaddstate";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddstate", tcPermaddstate);
                    int lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Permanent state is incorrect.";
                    }

                    loDatatable = new System.Data.DataTable();
                    lcSql = "select code from excitymst";
                    lcSql = lcSql + " where country = 'IN'";
                    lcSql = lcSql + " and state = :tcpermaddstate";
                    lcSql = lcSql + " and code = :tcpermaddcity";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddstate", tcPermaddstate);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddcity", tcPermaddcity);
                    lnRowcnt = loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Permanent city is incorrect.";
                    }
                }
                loDatatable = new System.Data.DataTable();
                lcSql = "select countryname from gscountt";
                lcSql = lcSql + " where countrycode = :tcpermaddcountry";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddcountry", tcPermaddcountry);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0)
                {
                    lcCondition = lcCondition + "~" + "Permanent country is incorrect.";
                }

                if ((tcPermaddcountry ?? "").Trim().ToUpper() == "IN")
                {
                    // The permanent pincode follows the same rules as the correspondence one. It
                    // needs six characters, not all zeros, and must fall inside a pinfrom to pinto
                    // range for its state.
                    if ((tcPermaddpin.Length != 6) || (tcPermaddpin.Replace("0", "").Length == 0))
                    {
                        lcCondition = lcCondition + "~" + "Permanent pincode received is in incorrect format.";
                    }
                    loDatatable = new System.Data.DataTable();
                    lcSql = "select code from gsstatet";
                    lcSql = lcSql + " where trim(upper(countrycode)) = 'IN'";
                    lcSql = lcSql + " and trim(upper(statecode)) = :tcpermaddstate";
                    lcSql = lcSql + " and :tcpermaddpin between trim(pinfrom) and trim(pinto)";
                    lcSql = lcSql + " order by code";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddstate", tcPermaddstate.Trim().ToUpper());
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpermaddpin", tcPermaddpin.Trim());
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Permanent pincode received is not apocable for the provided state'."
                                                        + tcPermaddpin + "'and state '" + tcPermaddstate;
                    }
                }

                // The permanent proof has an explicit blank check, so a missing value gets its own
                // message. Otherwise it is looked up in the same classtype '557' list as the
                // correspondence proof.
                if (string.IsNullOrWhiteSpace(tcPfraddressproof))
                {
                    lcCondition = lcCondition + "~" + "Permanent address proof is not received.";
                }
                else
                {
                    loDatatable = new System.Data.DataTable();
                    lcSql = "select classdesc from exsubclt";
                    lcSql = lcSql + " where classtype = '557'";
                    lcSql = lcSql + " and classcd = :tcpfraddressproof";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    AddProfileParameter(loLdcommon.moDataadapter.SelectCommand, "tcpfraddressproof", tcPfraddressproof);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    {
                        lcCondition = lcCondition + "~" + "Invalid permanent address proof received.";
                    }
                }

                if ((tcAddressasperkra != "N") && (tcAddressasperkra != "Y"))
                {
                    lcCondition = lcCondition + "~" + "Invalid address as per KRA option received.";
                }

                // This second gate returns every collected message at once, joined by "~". For
                // example, a missing title and a bad gender give "Error: Title to be
                // received.~Invalid gender received.". No transaction has been started yet, so
                // nothing needs rolling back.
                if (!string.IsNullOrWhiteSpace(lcCondition))
                {
                    loLdcommon.gcErrormessage = "Error: " + lcCondition.TrimStart('~');
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                OracleCommand lcmd = loLdcommon.gcConn.CreateCommand();
                // The transaction starts only after every check has passed, so the lookups above
                // are not part of it. Both the procedure call and the completion-date update below
                // share this transaction and commit or roll back together.
                loTransaction = loLdcommon.gcConn.BeginTransaction();
                lcmd.Transaction = loTransaction;

                // The stored procedure runs only when the angle selection is 2. For any other
                // value, the transaction holds only the completion-date update below.
                if (tnAngleselection == 2)
                {
                    lcSql = "";
                    // This builds the anonymous PL/SQL block "begin
                    // saveprofiledetails(:tcformcode, ..., :tcdigilockerstatus); end;". Each
                    // placeholder is paired with an AddProfileParameter call of the same name.
                    // When adding or removing a field, change both together, because binding is by
                    // name and a missing or misspelled name breaks the call.
                    lcSql = lcSql + "begin saveprofiledetails(";
                    lcSql = lcSql + ":tcformcode" + ",";
                    AddProfileParameter(lcmd, "tcformcode", tcFormcode);
                    lcSql = lcSql + ":tnangleselection" + ",";
                    AddProfileParameter(lcmd, "tnangleselection", tnAngleselection);
                    lcSql = lcSql + ":tcprefix" + ",";
                    AddProfileParameter(lcmd, "tcprefix", tcPrefix);
                    lcSql = lcSql + ":tcfirstname" + ",";
                    AddProfileParameter(lcmd, "tcfirstname", tcFirstname);
                    lcSql = lcSql + ":tcsecondname" + ",";
                    AddProfileParameter(lcmd, "tcsecondname", tcSecondname);
                    lcSql = lcSql + ":tclastname" + ",";
                    AddProfileParameter(lcmd, "tclastname", tcLastname);
                    lcSql = lcSql + ":tcnameasperpan" + ",";
                    AddProfileParameter(lcmd, "tcnameasperpan", tcNameasperpan);
                    lcSql = lcSql + ":tcfatherspouseflag" + ",";
                    AddProfileParameter(lcmd, "tcfatherspouseflag", tcFatherspouseflag);
                    lcSql = lcSql + ":tcfatherspouseprefix" + ",";
                    AddProfileParameter(lcmd, "tcfatherspouseprefix", tcFatherspouseprefix);
                    lcSql = lcSql + ":tcfatherspousename" + ",";
                    AddProfileParameter(lcmd, "tcfatherspousename", tcFatherspousename);
                    lcSql = lcSql + ":tcmothersname" + ",";
                    AddProfileParameter(lcmd, "tcmothersname", tcMothersname);
                    lcSql = lcSql + ":tcgender" + ",";
                    AddProfileParameter(lcmd, "tcgender", tcGender);
                    lcSql = lcSql + ":tcmaritalstatus" + ",";
                    AddProfileParameter(lcmd, "tcmaritalstatus", tcMaritalstatus);
                    lcSql = lcSql + ":tcoccupation" + ",";
                    AddProfileParameter(lcmd, "tcoccupation", tcOccupation);
                    lcSql = lcSql + ":tcotheroccupation" + ",";
                    AddProfileParameter(lcmd, "tcotheroccupation", tcOtheroccupation);
                    lcSql = lcSql + ":tcnationality" + ",";
                    AddProfileParameter(lcmd, "tcnationality", tcNationality);
                    lcSql = lcSql + ":tcothernationality" + ",";
                    AddProfileParameter(lcmd, "tcothernationality", tcOthernationality);
                    lcSql = lcSql + ":tcresdstatuscode" + ",";
                    AddProfileParameter(lcmd, "tcresdstatuscode", tcResdstatuscode);
                    lcSql = lcSql + ":tcresphoneno" + ",";
                    AddProfileParameter(lcmd, "tcresphoneno", tcResphoneno);
                    lcSql = lcSql + ":tccorrsaddline1" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddline1", tcCorrsaddline1);
                    lcSql = lcSql + ":tccorrsaddline2" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddline2", tcCorrsaddline2);
                    lcSql = lcSql + ":tccorrsaddline3" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddline3", tcCorrsaddline3);
                    lcSql = lcSql + ":tccorrsaddcountry" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddcountry", tcCorrsaddcountry);
                    lcSql = lcSql + ":tccorrsaddstate" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddstate", tcCorrsaddstate);
                    lcSql = lcSql + ":tccorrsaddcity" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddcity", tcCorrsaddcity);
                    lcSql = lcSql + ":tccorrsaddpin" + ",";
                    AddProfileParameter(lcmd, "tccorrsaddpin", tcCorrsaddpin);
                    lcSql = lcSql + ":tccorraddressproof" + ",";
                    AddProfileParameter(lcmd, "tccorraddressproof", tcCorraddressproof);
                    lcSql = lcSql + ":tccorraddressrefid" + ",";
                    AddProfileParameter(lcmd, "tccorraddressrefid", tcCorraddressrefid);
                    lcSql = lcSql + ":tdcorraddressproofissuedt" + ",";
                    AddProfileParameter(lcmd, "tdcorraddressproofissuedt", tdCorraddressproofissuedt);
                    lcSql = lcSql + ":tdcorraddressproofexpirydt" + ",";
                    AddProfileParameter(lcmd, "tdcorraddressproofexpirydt", tdCorraddressproofexpirydt);
                    lcSql = lcSql + ":tcsameascorrespondence" + ",";
                    AddProfileParameter(lcmd, "tcsameascorrespondence", tcSameascorrespondence);
                    lcSql = lcSql + ":tcpermaddline1" + ",";
                    AddProfileParameter(lcmd, "tcpermaddline1", tcPermaddline1);
                    lcSql = lcSql + ":tcpermaddline2" + ",";
                    AddProfileParameter(lcmd, "tcpermaddline2", tcPermaddline2);
                    lcSql = lcSql + ":tcpermaddline3" + ",";
                    AddProfileParameter(lcmd, "tcpermaddline3", tcPermaddline3);
                    lcSql = lcSql + ":tcpermaddcountry" + ",";
                    AddProfileParameter(lcmd, "tcpermaddcountry", tcPermaddcountry);
                    lcSql = lcSql + ":tcpermaddstate" + ",";
                    AddProfileParameter(lcmd, "tcpermaddstate", tcPermaddstate);
                    lcSql = lcSql + ":tcpermaddcity" + ",";
                    AddProfileParameter(lcmd, "tcpermaddcity", tcPermaddcity);
                    lcSql = lcSql + ":tcpermaddpin" + ",";
                    AddProfileParameter(lcmd, "tcpermaddpin", tcPermaddpin);
                    lcSql = lcSql + ":tcpfraddressproof" + ",";
                    AddProfileParameter(lcmd, "tcpfraddressproof", tcPfraddressproof);
                    lcSql = lcSql + ":tcpfraddressproofrefid" + ",";
                    AddProfileParameter(lcmd, "tcpfraddressproofrefid", tcPfraddressproofrefid);
                    lcSql = lcSql + ":tdpfraddressproofissuedt" + ",";
                    AddProfileParameter(lcmd, "tdpfraddressproofissuedt", tdPfraddressproofissuedt);
                    lcSql = lcSql + ":tdpfraddressproofexpirydt" + ",";
                    AddProfileParameter(lcmd, "tdpfraddressproofexpirydt", tdPfraddressproofexpirydt);
                    lcSql = lcSql + ":tcaddressasperkra" + ",";
                    AddProfileParameter(lcmd, "tcaddressasperkra", tcAddressasperkra);
                    lcSql = lcSql + ":tckycchange" + ",";
                    AddProfileParameter(lcmd, "tckycchange", tcKYCchange);
                    lcSql = lcSql + ":tcpannamematch" + ",";
                    AddProfileParameter(lcmd, "tcpannamematch", tcPannamematch);
                    lcSql = lcSql + ":tcpandobmatch" + ",";
                    AddProfileParameter(lcmd, "tcpandobmatch", tcPandobmatch);
                    // The last placeholder closes the argument list and the block, so it carries
                    // no trailing comma.
                    lcSql = lcSql + ":tcdigilockerstatus" + "); end;";
                    AddProfileParameter(lcmd, "tcdigilockerstatus", tcDigilockerstatus);
                }

                if (tnAngleselection == 2)
                {
                    lcmd.CommandText = lcSql;
                    lcmd.CommandType = CommandType.Text;
                    // BindByName makes Oracle match parameters by name rather than by the order
                    // they were added. An ArrayBindCount of 0 makes the command execute once with
                    // single values instead of as an array bind.
                    lcmd.BindByName = true;
                    lcmd.ArrayBindCount = 0;
                    int lnArg = lcmd.ExecuteNonQuery();
                }

                // trunc(sysdate) stores the database server's current date with the time set to
                // midnight. The update runs for every angle selection value.
                lcSql = "update afmastt set profcompltdt = trunc(sysdate) where formcode = :tcformcode";
                // The command still holds the parameters from the procedure call. Clearing them
                // leaves only the form code bound for this one-parameter update.
                lcmd.Parameters.Clear();
                AddProfileParameter(lcmd, "tcformcode", tcFormcode);
                lcmd.CommandText = lcSql;
                lcmd.CommandType = CommandType.Text;
                lcmd.BindByName = true;
                lcmd.ArrayBindCount = 0;
                int lnProfup = lcmd.ExecuteNonQuery();

                // The connection is closed only after the commit. A failure in either statement
                // before this point jumps to the catch block, where the open transaction is rolled
                // back.
                loTransaction.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return "Success";
            }
            catch (Exception loEe)
            {
                int line = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loEe.StackTrace, @":line (\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEe.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        int.TryParse(loEe.StackTrace.Substring(loEe.StackTrace.LastIndexOf(":line") + 6), out line);
                    }
                }
                // A failure during validation happens before the transaction exists, so only
                // failures after BeginTransaction trigger a rollback.
                if (loTransaction != null)
                {
                    loTransaction.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The message has the form "Error: <exception message> in : UpdateProfileDetails
                // at 652". The log entry also records the user id joined directly to the login IP
                // address, plus the last SQL text held in lcSql.
                loLdcommon.gcErrormessage = "Error: " + loEe.Message + " in : " + MethodBase.GetCurrentMethod().Name + " at " + line;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEe.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
        }

        /// <summary>
        /// Adds a named parameter whose value is the given object. A null value becomes
        /// DBNull.Value so the database receives SQL NULL, which is why null optional fields and
        /// blank lookup values still bind without error.
        /// </summary>
        private static void AddProfileParameter(OracleCommand loCommand, string tcName, object toValue)
        {
            loCommand.Parameters.Add(tcName, toValue ?? DBNull.Value);
        }
    }
}
