/*
 * Validates one nominee's details against lookup tables in an Oracle database, and also the
 * guardian's details when the nominee is a minor. It then stores the details and resets the form's
 * guardian validation state in one transaction. UpdateNomineeGuarDetails expects the caller to
 * pass an already open connection in loLdcommon.gcConn, and it closes that connection before
 * leaving on every path past the opening state check. Validation messages are gathered into one
 * "~"-separated string so all problems are reported together, and nothing is written unless that
 * string stays empty. Results come back as "OK" or null, with the reason for a failure left in
 * loLdcommon.gcErrormessage, which ValidateCdslPin also writes to.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using App.Crypto;

namespace Ekyc
{
    public partial class Ekyc
    {
        /// <summary>
        /// Returns "OK" after committing, or null with a message prefixed "D01", "P2054" or "P2271"
        /// in loLdcommon.gcErrormessage. The form is checked first, and a bad form stops the call
        /// before any nominee check. After that every nominee and guardian rule runs to the end, so
        /// one call can report many faults. Guardian fields are validated only when tcMinor is "Y",
        /// yet the insert built below includes them either way.
        /// </summary>
        public string UpdateNomineeGuarDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, int tnNomineeno, string tcNomineename, string tcNomineemiddlename, string tcNomineelastname, string tcNomineeaddress1, string tcNomineeaddress2, string tcNomineeaddress3, string tcNomineecity, string tcNomineestate, string tcNomineecountry, string tcNomineepin, string tcNomineepan, string tcMinor, string tdMinordateofbirth, string tdNomineesetupdate, string tcNomineerelationship, int tnNomineerelationcode, string tcNomineeresidualcode, string tcNomineeemail, string tcNomineephone, string tcNomineeuid, string tcNomineeuidverification, int tnNomineesharepercent, string tcNmguardianfirstname, string tcNmguardianmiddlename, string tcNmguardianlastname, string tcNmguardianaddress1, string tcNmguardianaddress2, string tcNmguardianaddress3, string tcNmguardiancity, string tcNmguardianstate, string tcNmguardiancountry, string tcNmguardianpin, string tcNmguardianpan, string tcNmguardianresidualcode, int tnNmguardianrelationcode, int tnNmguardiansharepercent, string tnNmguardianuid, string tcNmguardianuidverification, string tcNmguardianphone, string tcNmguardianemail, string tcNomvid, string tcNomprefix, string tcNomproofid, int tnNomobtain, string tdnmGuardob, string tcnmGuarvid, string tcnmGuarprefix)
        {
            // oTransaction is declared outside the try so the catch block can tell whether a
            // transaction was begun. It stays null until validation has passed, so a failure
            // during validation has nothing to roll back.
            string lcSqlStatement = string.Empty; string lcErrormessage = string.Empty; OracleTransaction oTransaction = null;
            // The caller is responsible for opening the connection. This method does not try to
            // open it; it only reports "D01" and returns null.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "D01: Oracle database connection failed. Check connection string";
                return null;
            }
            // On a 64-bit operating system, a 32-bit process is refused with "P2054" after the
            // connection is closed. On a 32-bit operating system this check is skipped entirely.
            if (Environment.Is64BitOperatingSystem)//64 Bit process changes start
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "P2054: Operating System is 64 Bit. Component not registered with the 64 bit operating system";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                    return null;
                }
            }
            try
            {
                // lcErrormsg gathers every validation message, each prefixed with "~". The leading
                // "~" is trimmed when the message is reported, so "~A~B" becomes "A~B".
                string lcErrormsg = string.Empty; string lcnomineetelephonenumberstatus = string.Empty;
                // loSelectcommand is reused for both pin lookups, which need a bound :Zipcode
                // parameter. The other lookups run as plain adapter text.
                OracleCommand loSelectcommand = null;
                System.Data.DataTable loDatatable = new System.Data.DataTable();
                // The form code must be present and must have a row in Income. Only the row count
                // is used; the selected columns are never read afterwards.
                if (string.IsNullOrWhiteSpace(tcFormcode)) { lcErrormsg = lcErrormsg + "~" + "Form Code is not available"; }
                else
                {
                    lcSqlStatement = string.Empty;
                    lcSqlStatement = "Select Formtype,Nomineecount,Formstatus,Guarvalidation From Income Where Formcode = '" + EscapeSqlLiteral(tcFormcode) + "'";
                    // Every lookup replaces loLdcommon.moDataadapter, a field shared on the
                    // caller's object, so after this method returns it holds the adapter of the
                    // last query run.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0)
                    { lcErrormsg = lcErrormsg + "~" + "Form Code not available in the system"; }
                }
                // A bad form code ends the call here with "P2271" and the form message alone,
                // before any nominee field is inspected.
                if (!string.IsNullOrWhiteSpace(lcErrormsg)) { loLdcommon.gcErrormessage = "P2271:" + lcErrormsg.TrimStart('~'); if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) { loLdcommon.gcConn.Close(); } return null; }
                // From here on each rule appends to lcErrormsg instead of returning, so all
                // remaining checks still run after one fails.
                if (string.IsNullOrWhiteSpace(tcNomineename)) { lcErrormsg = lcErrormsg + "~" + "Nominee name not available in the system. Values cant be null"; }
                else
                {
                    // checkspecialchar returns a non-empty message when the trimmed name fails its
                    // test, and that message is appended unchanged.
                    lcErrormessage = checkspecialchar(tcNomineename.Trim(), "");
                    if (!string.IsNullOrWhiteSpace(lcErrormessage))
                    { lcErrormsg = lcErrormsg + "~" + lcErrormessage; }
                }
                // lcErrormessage is cleared so a message left by the name check cannot be mistaken
                // for a later result.
                lcErrormessage = string.Empty;
                if (string.IsNullOrWhiteSpace(tcNomineeaddress1)) { lcErrormsg = lcErrormsg + "~" + "Nominee address1 not available in the system. Values cant be null"; }
                // Address lines are compared in pairs after trimming and upper-casing, so "Main
                // Rd" and " MAIN RD " count as the same. A pair is compared only when both lines
                // have content.
                if (!string.IsNullOrWhiteSpace(tcNomineeaddress1) && !string.IsNullOrWhiteSpace(tcNomineeaddress2))
                { if (tcNomineeaddress1.ToUpper().Trim() == tcNomineeaddress2.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee address1 cant be same as Nominee address2"; } }
                if (!string.IsNullOrWhiteSpace(tcNomineeaddress2))
                { if (!string.IsNullOrWhiteSpace(tcNomineeaddress3)) { if (tcNomineeaddress2.ToUpper().Trim() == tcNomineeaddress3.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee address2 cant be same as Nominee address3"; } } }
                if (!string.IsNullOrWhiteSpace(tcNomineeaddress1) && !string.IsNullOrWhiteSpace(tcNomineeaddress3))
                { if (tcNomineeaddress1.ToUpper().Trim() == tcNomineeaddress3.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee address1 cant be same as Nominee address3"; } }
                // The combined trimmed length of the three lines must be from 3 to 255 inclusive,
                // with null lines counted as empty. For example "A", "B" and null total 2 and
                // fail, while "Flat 4" alone totals 6 and passes. Only length is measured here.
                if (((tcNomineeaddress1 ?? "").ToUpper().Trim().Length + (tcNomineeaddress2 ?? "").ToUpper().Trim().Length + (tcNomineeaddress3 ?? "").ToUpper().Trim().Length) < 3 || ((tcNomineeaddress1 ?? "").ToUpper().Trim().Length + (tcNomineeaddress2 ?? "").ToUpper().Trim().Length + (tcNomineeaddress3 ?? "").ToUpper().Trim().Length) > 255) { lcErrormsg = lcErrormsg + "~" + "Address should consist atleast 3 Alphabetical characters. Total length should be less than 255"; }
                // A line made only of digits, such as "123", fails. "12A" or "12 B" passes because
                // a non-digit character is present, and blank lines are not tested.
                if ((!string.IsNullOrWhiteSpace(tcNomineeaddress1) && tcNomineeaddress1.All(char.IsDigit)) || (!string.IsNullOrWhiteSpace(tcNomineeaddress2) && tcNomineeaddress2.All(char.IsDigit)) || (!string.IsNullOrWhiteSpace(tcNomineeaddress3) && tcNomineeaddress3.All(char.IsDigit)))
                { lcErrormsg = lcErrormsg + "~" + "Address numeric validation is failed. Address atleast should have one alphabetical character"; }
                if (string.IsNullOrWhiteSpace(tcNomineecity)) { lcErrormsg = lcErrormsg + "~" + "Nominee city not available in the system. Values cant be null"; }
                if (string.IsNullOrWhiteSpace(tcNomineestate)) { lcErrormsg = lcErrormsg + "~" + "Nominee state not available in the system. Values cant be null"; }
                if (string.IsNullOrWhiteSpace(tcNomineecountry)) { lcErrormsg = lcErrormsg + "~" + "Nominee country not available in the system. Values cant be null"; }
                // The country is padded to 50 characters before upper-casing, and the SQL's Trim
                // removes that padding again, so the match is on the trimmed upper-case name.
                // rownum=1 limits the result to at most one row, and one match is enough.
                loDatatable = new System.Data.DataTable();
                lcSqlStatement = "Select Rownum As Id,Zipcode from (";
                lcSqlStatement += "Select Zipcode from Icpostalcodes Where upper(Trim(Country)) = upper(Trim('" + EscapeSqlLiteral((tcNomineecountry ?? "").PadRight(50, ' ').ToUpper()) + "'))";
                lcSqlStatement += ") where rownum=1";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid Country for Nominee"; }
                loDatatable = new System.Data.DataTable();
                // The state lookup text comes from StringTable, with the trimmed upper-case state
                // spliced in. An empty result adds the state message.
                lcSqlStatement = StringTable.Decode(87873);
                lcSqlStatement += StringTable.Decode(87992);
                lcSqlStatement = lcSqlStatement + StringTable.Decode(88071) + EscapeSqlLiteral(tcNomineestate.Trim().ToUpper()) + StringTable.Decode(2207);
                lcSqlStatement += StringTable.Decode(88172);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid State for Nominee"; }
                // The six-character pin rule applies only when the country reads "INDIA" after
                // trimming and upper-casing. A pin made only of "?" characters, such as "??????",
                // has length 6 but is empty after Replace, so it is rejected. A pin like "5600A1"
                // passes this rule and is left to the postal code lookups below.
                if ((tcNomineecountry ?? "").Trim().ToUpper() == "INDIA")
                {
                    if ((tcNomineepin.Length != 6) || (tcNomineepin.Replace("?", "").Length == 0))
                    { lcErrormsg = lcErrormsg + "~" + "Pin code cant be invalid for India"; }
                }
                // A phone number is optional. When given, every character must be a digit, so
                // "+919..." or "98 76" fails.
                if (!string.IsNullOrEmpty(tcNomineephone))
                { if (!tcNomineephone.All(char.IsDigit)) { lcErrormsg = lcErrormsg + "~" + "Invalid phone number for Nominee"; } }
                // Email is optional, and IsValidEmail decides the format when a value is given.
                if (!string.IsNullOrEmpty(tcNomineeemail)) { if (!IsValidEmail(tcNomineeemail)) { lcErrormsg = lcErrormsg + "~" + "Invalid email address for Nominee"; } }
                // The comparison is case-sensitive, so "y", "n" and null are all rejected.
                if (tcMinor != "N" && tcMinor != "Y") { lcErrormsg = lcErrormsg + "~" + "Incorrect minor information for Nominee. Only Y/N allowed"; }
                // A residual code is optional. When given, it must match a row in Icresidualcodes
                // whose Valid column is '0', compared trimmed and without regard to case.
                if (!string.IsNullOrEmpty(tcNomineeresidualcode))
                {
                    loDatatable = new System.Data.DataTable();
                    lcSqlStatement = string.Empty;
                    lcSqlStatement = "Select 1 As Id from Icresidualcodes Where Upper(Trim(Residualcode)) = UPPER('" + EscapeSqlLiteral(tcNomineeresidualcode.Trim()) + "')";
                    lcSqlStatement = lcSqlStatement + " And Valid = '0'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid residual code for Nominee"; }
                }
                // The relationship text decides whether this lookup runs, but the lookup itself
                // uses the integer tnNomineerelationcode. A valid text paired with an unknown code
                // therefore still fails.
                if (!string.IsNullOrEmpty(tcNomineerelationship))
                {
                    loDatatable = new System.Data.DataTable();
                    lcSqlStatement = string.Empty;
                    lcSqlStatement = "Select 1 As Id from Icrelationshipcodespi Where Code = " + tnNomineerelationcode.ToString().Trim();
                    lcSqlStatement = lcSqlStatement + " And Valid = '0'";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid nominee individual  relationship code for Nominee"; }
                }
                // A UID, when given, must be 12 characters long after trimming and all digits
                // without trimming. A value with surrounding spaces passes the length test but
                // fails the digit test.
                if (!string.IsNullOrEmpty(tcNomineeuid))
                {
                    if ((tcNomineeuid.Trim().Length != 12) || (!tcNomineeuid.All(char.IsDigit)))
                    { lcErrormsg = lcErrormsg + "~" + "Invalid uid for Nominee"; }
                }
                // The share percent is an int, so its text holds only digits unless it is
                // negative; -10 becomes "-10" and fails. Neither range nor total is checked in
                // this method. The same test is repeated further down, so a negative value adds
                // two messages.
                if (!tnNomineesharepercent.ToString().All(char.IsDigit)) { lcErrormsg = lcErrormsg + "~" + "Invalid sharepercent for Nominee. Nominee sharepercent will be checked at the end"; }
                // This follows the same exact "Y"/"N" rule as the minor flag, so null or lower
                // case fails.
                if (tcNomineeuidverification != "N" && tcNomineeuidverification != "Y")
                { lcErrormsg = lcErrormsg + "~" + "Invalid uid verification information for Nominee. Only Y/N allowed"; }


                // This lookup fixes the country to India whatever tcNomineecountry holds. It
                // requires a postal code row for the nominee's state whose ZIPCODE equals the
                // bound pin, and rownum=1 limits the result to one row.
                loDatatable = new System.Data.DataTable();
                lcSqlStatement = "Select Rownum As Id,Zipcode from (";
                lcSqlStatement += "Select Zipcode from Icpostalcodes Where upper(Trim(Country)) = upper(Trim('India'))";
                lcSqlStatement = lcSqlStatement + " And  UPPER(STATE) = UPPER('" + EscapeSqlLiteral(tcNomineestate.Trim().ToUpper()) + "') AND ZIPCODE = :Zipcode";
                lcSqlStatement += ") where rownum=1";
                loSelectcommand = new OracleCommand(lcSqlStatement, loLdcommon.gcConn);
                // BindByName matches the :Zipcode placeholder to the parameter by name rather than
                // by position.
                loSelectcommand.BindByName = true;
                loSelectcommand.Parameters.Add(new OracleParameter("Zipcode", tcNomineepin));
                loLdcommon.moDataadapter = new OracleDataAdapter(loSelectcommand);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid Pin Code for Nominee"; }
                loDatatable = new System.Data.DataTable();
                // ValidateCdslPin is called with "India" fixed. Its returned table replaces
                // loDatatable but is never read; the outcome is taken from
                // loLdcommon.gcErrormessage instead.
                loDatatable = ValidateCdslPin(loLdcommon, tnAngleselection, tcNomineestate.ToUpper().Trim(), tcNomineecity.ToUpper().Trim(), tcNomineepin.ToString(), "India", "", false);
                // A message that does not start with "OK" has its first three characters dropped,
                // and the rest is appended to lcErrormsg unchanged.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK") { lcErrormsg = lcErrormsg + loLdcommon.gcErrormessage.Substring(3); }
                if ((!tnNomineesharepercent.ToString().All(char.IsDigit))) { lcErrormsg = lcErrormsg + "~" + "Invalid share percent. Values should be numeric. Nominee share percent will be checked at the end"; }
                // Only 0 or 1 is accepted. For example 2 adds "Invalid Nomineeobtain value for
                // Nominee 2".
                if ((tnNomobtain != 0) && (tnNomobtain != 1)) { lcErrormsg = lcErrormsg + "~" + "Invalid Nomineeobtain value for Nominee " + tnNomobtain.ToString(); }
                // The proof id must be present; its content is not checked any further.
                if (string.IsNullOrWhiteSpace(tcNomproofid)) { lcErrormsg = lcErrormsg + "~" + "Nominee proof id not available in the system. Values cant be null"; }
                // The prefix must be exactly "Mr", "Ms" or "Dr", and the match is case-sensitive.
                // "MR" or "Mrs" fails, and the rejected value is appended to the message.
                if (tcNomprefix != "Mr" && tcNomprefix != "Ms" && tcNomprefix != "Dr") { lcErrormsg = lcErrormsg + "~" + "Invalid prefix " + tcNomprefix; }
                // The guardian block repeats the nominee checks and runs only for a minor nominee.
                // For "N" no guardian value is validated, though the values are still stored by
                // the insert.
                if (tcMinor == "Y")
                {
                    // The guardian's first name must be present and pass checkspecialchar. The
                    // guardian's middle and last names are not checked.
                    if (string.IsNullOrWhiteSpace(tcNmguardianfirstname)) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian firstname not available in the system. Values cant be null"; }
                    else
                    {
                        lcErrormessage = checkspecialchar(tcNmguardianfirstname.Trim(), "");
                        if (!string.IsNullOrWhiteSpace(lcErrormessage))
                        { lcErrormsg = lcErrormsg + "~" + lcErrormessage; }
                    }
                    lcErrormessage = string.Empty;
                    if (string.IsNullOrWhiteSpace(tcNmguardianaddress1)) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address1 not available in the system. Values cant be null"; }
                    if (!string.IsNullOrWhiteSpace(tcNmguardianaddress1))
                    { if (!string.IsNullOrWhiteSpace(tcNmguardianaddress2)) { if (tcNmguardianaddress1.ToUpper().Trim() == tcNmguardianaddress2.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address1 cant be same as Nominee Guardian address2"; } } }
                    if (!string.IsNullOrWhiteSpace(tcNmguardianaddress2))
                    { if (!string.IsNullOrWhiteSpace(tcNmguardianaddress3)) { if (tcNmguardianaddress2.ToUpper().Trim() == tcNmguardianaddress3.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address2 cant be same as Nominee Guardian address3"; } } }
                    if (!string.IsNullOrWhiteSpace(tcNmguardianaddress1))
                    { if (!string.IsNullOrWhiteSpace(tcNmguardianaddress3)) { if (tcNmguardianaddress1.ToUpper().Trim() == tcNmguardianaddress3.ToUpper().Trim()) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address1 cant be same as Nominee Guardian address3"; } } }
                    // The guardian's address lines follow the same 3 to 255 total-length rule as
                    // the nominee's address.
                    if ((tcNmguardianaddress1.ToUpper().Trim().Length + (tcNmguardianaddress2 ?? "").ToUpper().Trim().Length + (tcNmguardianaddress3 ?? "").ToUpper().Trim().Length) < 3 || (tcNmguardianaddress1.ToUpper().Trim().Length + (tcNmguardianaddress2 ?? "").ToUpper().Trim().Length + (tcNmguardianaddress3 ?? "").ToUpper().Trim().Length) > 255) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address should consist atleast 3 Alphabetical characters. Total length should be less than 255"; }
                    if ((!string.IsNullOrWhiteSpace(tcNmguardianaddress1) && tcNmguardianaddress1.All(char.IsDigit)) || (!string.IsNullOrWhiteSpace(tcNmguardianaddress2) && tcNmguardianaddress2.All(char.IsDigit)) || (!string.IsNullOrWhiteSpace(tcNmguardianaddress3) && tcNmguardianaddress3.All(char.IsDigit)))
                    { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian address numeric validation is failed. Address atleast should have one alphabetical character"; }
                    if (string.IsNullOrWhiteSpace(tcNmguardiancity)) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian city not available in the system. Values cant be null"; }
                    if (string.IsNullOrWhiteSpace(tcNmguardianstate)) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian state not available in the system. Values cant be null"; }
                    if (string.IsNullOrWhiteSpace(tcNmguardiancountry)) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian country not available in the system. Values cant be null"; }
                    loDatatable = new System.Data.DataTable();
                    lcSqlStatement = "Select Rownum As Id,Zipcode from (";
                    // The guardian's country uses the same padded and trimmed lookup as the
                    // nominee's country.
                    lcSqlStatement += "Select Zipcode from Icpostalcodes Where upper(Trim(Country)) = upper(Trim('" + EscapeSqlLiteral(tcNmguardiancountry.PadRight(50, ' ').ToUpper()) + "'))";
                    lcSqlStatement += ") where rownum=1";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid Country for Nominee Guardian"; }
                    loDatatable = new System.Data.DataTable();
                    lcSqlStatement = StringTable.Decode(87873);
                    lcSqlStatement += StringTable.Decode(87992);
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(88071) + EscapeSqlLiteral(tcNmguardianstate.Trim().ToUpper()) + StringTable.Decode(2207);
                    lcSqlStatement += StringTable.Decode(88172);
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid State for Nominee Guardian"; }
                    // The same India-only six-character pin rule applies as for the nominee.
                    if (tcNmguardiancountry.Trim().ToUpper() == "INDIA")
                    {
                        if ((tcNmguardianpin.Length != 6) || (tcNmguardianpin.Replace("?", "").Length == 0))
                        { lcErrormsg = lcErrormsg + "~" + "Pin code cant be invalid for India"; }
                    }
                    if (!string.IsNullOrEmpty(tcNmguardianphone))
                    { if (!tcNmguardianphone.All(char.IsDigit)) { lcErrormsg = lcErrormsg + "~" + "Invalid phone number for Nominee Guardian"; } }
                    if (!string.IsNullOrEmpty(tcNmguardianemail))
                    { if (!IsValidEmail(tcNmguardianemail)) { lcErrormsg = lcErrormsg + "~" + "Invalid email address for Nominee Guardian"; } }
                    // The guardian's residual code is optional and checked against the same table
                    // and Valid flag as the nominee's.
                    if (!string.IsNullOrEmpty(tcNmguardianresidualcode))
                    {
                        loDatatable = new System.Data.DataTable();
                        lcSqlStatement = string.Empty;
                        lcSqlStatement = "Select 1 As Id from Icresidualcodes Where Upper(Trim(Residualcode)) = UPPER('" + EscapeSqlLiteral(tcNmguardianresidualcode.Trim()) + "')";
                        lcSqlStatement = lcSqlStatement + " And Valid = '0'";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loDatatable);
                        if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid residual code for Nominee Guardian"; }
                    }
                    // An int's text is never empty, so this lookup always runs for a minor
                    // nominee. The nominee's own relation lookup, by contrast, depends on the
                    // relationship text.
                    if (!string.IsNullOrEmpty(tnNmguardianrelationcode.ToString()))
                    {
                        loDatatable = new System.Data.DataTable();
                        lcSqlStatement = string.Empty;
                        lcSqlStatement = "Select 1 As Id from Icrelationshipcodespi Where Code = " + System.Convert.ToString(tnNmguardianrelationcode).Trim();
                        lcSqlStatement = lcSqlStatement + " And Valid = '0'";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loDatatable);
                        if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid nominee guardian individual  relationship code for Nominee"; }
                    }
                    // A blank guardian UID, or one that is exactly "?", is skipped. Any other
                    // value must be 12 digits.
                    if (!string.IsNullOrWhiteSpace(tnNmguardianuid))
                    {
                        if (tnNmguardianuid != "?")
                        {
                            if ((tnNmguardianuid.ToString().Trim().Length != 12) || (!tnNmguardianuid.ToString().All(char.IsDigit))) { lcErrormsg = lcErrormsg + "~" + "Invalid uid for Nominee Guardian"; }
                        }
                    }
                    if (tcNmguardianuidverification != "N" && tcNmguardianuidverification != "Y") { lcErrormsg = lcErrormsg + "~" + "Invalid uid verification information for Nominee Guardian. Only Y/N allowed"; }

                    // This is the same India-fixed lookup on state and pin as for the nominee,
                    // with the guardian's pin bound as :Zipcode.
                    loDatatable = new System.Data.DataTable();
                    lcSqlStatement = "Select Rownum As Id,Zipcode from (";
                    lcSqlStatement += "Select Zipcode from Icpostalcodes Where upper(Trim(Country)) = upper(Trim('India'))";
                    lcSqlStatement = lcSqlStatement + " And  UPPER(STATE) = UPPER('" + EscapeSqlLiteral(tcNmguardianstate.Trim().ToUpper()) + "') AND ZIPCODE = :Zipcode";
                    lcSqlStatement += ") where rownum=1";
                    loSelectcommand = new OracleCommand(lcSqlStatement, loLdcommon.gcConn);
                    loSelectcommand.BindByName = true;
                    loSelectcommand.Parameters.Add(new OracleParameter("Zipcode", tcNmguardianpin));
                    loLdcommon.moDataadapter = new OracleDataAdapter(loSelectcommand);
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    if (loDatatable.Rows.Count == 0) { lcErrormsg = lcErrormsg + "~" + "Invalid Pin Code for Nominee Guardian"; }
                    loDatatable = new System.Data.DataTable();
                    // As with the nominee, the outcome is read from loLdcommon.gcErrormessage, not
                    // from the returned table.
                    loDatatable = ValidateCdslPin(loLdcommon, tnAngleselection, tcNmguardianstate.ToUpper().Trim(), tcNmguardiancity.ToUpper().Trim(), tcNmguardianpin.ToString(), "India", "", false);
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK") { lcErrormsg = lcErrormsg + loLdcommon.gcErrormessage.Substring(3); }
                    // The guardian's prefix follows the same case-sensitive "Mr", "Ms" or "Dr"
                    // rule.
                    if (tcnmGuarprefix != "Mr" && tcnmGuarprefix != "Ms" && tcnmGuarprefix != "Dr") { lcErrormsg = lcErrormsg + "~" + "Invalid prefix " + tcnmGuarprefix; }
                    // Only null counts as missing here. An empty or malformed date reaches
                    // ParseExact, which throws and sends control to the catch block, where no
                    // transaction exists yet.
                    if (tdnmGuardob == null) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian DOB is not available " + tdnmGuardob; }
                    else
                    {
                        // The date is parsed with a fixed pattern from StringTable under en-GB
                        // culture, so the input must match that pattern exactly.
                        DateTime nomDOB = DateTime.ParseExact(tdnmGuardob, StringTable.Decode(91950), new System.Globalization.CultureInfo("en-GB"));
                        // Age is the number of whole days divided by 365 with integer division,
                        // which ignores leap days. For example 6,570 days gives 18 and passes,
                        // while 6,569 gives 17 and fails. Because eighteen years contain four or
                        // five leap days, the cut-off falls a few days before the actual
                        // eighteenth birthday.
                        if ((((System.DateTime.Today) - nomDOB).Days) / 365 < 18) { lcErrormsg = lcErrormsg + "~" + "Nominee Guardian DOB should be >= 18 years " + tdnmGuardob; }
                    }
                }
                // Any collected message stops the call with the nominee number in the text, for
                // example "P2271:Error for Nominee:2 is Invalid State for Nominee~Invalid uid for
                // Nominee". Nothing has been written at this point.
                if (!string.IsNullOrWhiteSpace(lcErrormsg))
                {
                    loLdcommon.gcErrormessage = "P2271:Error for Nominee:" + tnNomineeno.ToString() + " is " + lcErrormsg.TrimStart('~');
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // The command and the transaction are created only after validation passes, so
                // every database write below belongs to one transaction.
                OracleCommand oAdcmd = loLdcommon.gcConn.CreateCommand();
                #region
                oTransaction = loLdcommon.gcConn.BeginTransaction();
                oAdcmd.Transaction = oTransaction;
                lcSqlStatement = "";
                // The insert text is built only when tnAngleselection is 2. Its fixed pieces come
                // from StringTable, every string value goes through EscapeSqlLiteral before being
                // spliced in, and int values are appended as plain text.
                if (tnAngleselection == 2)
                {
                    // These four StringTable pieces are reused to join the field groups and value
                    // groups of the statement.
                    string lcFieldend = StringTable.Decode(92613);
                    string lcValuestart = StringTable.Decode(97121);
                    string lcValuesep = StringTable.Decode(7447);
                    string lcValueend = StringTable.Decode(97116);
                    lcSqlStatement += StringTable.Decode(92151);
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(17676) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(92226) + tnNomineeno.ToString() + StringTable.Decode(92257);
                    lcSqlStatement += StringTable.Decode(92316);
                    lcSqlStatement += StringTable.Decode(17784);
                    lcSqlStatement += StringTable.Decode(17827);
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(92458) + EscapeSqlLiteral(tcNomineename) + StringTable.Decode(92515) + EscapeSqlLiteral(tcNomineemiddlename) + StringTable.Decode(92566) + EscapeSqlLiteral(tcNomineelastname) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(92622) + EscapeSqlLiteral(tcNomineeaddress1) + StringTable.Decode(92681) + EscapeSqlLiteral(tcNomineeaddress2) + StringTable.Decode(92728) + EscapeSqlLiteral(tcNomineeaddress3) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(92775) + EscapeSqlLiteral(tcNomineecity) + StringTable.Decode(92826) + EscapeSqlLiteral(tcNomineestate) + StringTable.Decode(92867) + EscapeSqlLiteral(tcNomineecountry) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(92912) + EscapeSqlLiteral(tcNomineepin) + StringTable.Decode(92961) + EscapeSqlLiteral(tcNomineepan) + StringTable.Decode(92998) + EscapeSqlLiteral(tcMinor) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93025) + EscapeSqlLiteral(tdMinordateofbirth) + StringTable.Decode(93102) + EscapeSqlLiteral(tcNomineerelationship) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93185) + tnNomineerelationcode.ToString() + StringTable.Decode(93252) + EscapeSqlLiteral(tcNomineeresidualcode) + StringTable.Decode(93307) + EscapeSqlLiteral(tcNomineeemail) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93348) + EscapeSqlLiteral(tcNomineephone) + StringTable.Decode(93401) + EscapeSqlLiteral(tcNomineeuid) + StringTable.Decode(93438) + EscapeSqlLiteral(tcNomineeuidverification) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93499) + tnNomineesharepercent.ToString() + StringTable.Decode(93566) + EscapeSqlLiteral(tcNmguardianfirstname) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93621) + EscapeSqlLiteral(tcNmguardianmiddlename) + StringTable.Decode(93690) + EscapeSqlLiteral(tcNmguardianlastname) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93743) + EscapeSqlLiteral(tcNmguardianaddress1) + StringTable.Decode(93808) + EscapeSqlLiteral(tcNmguardianaddress2) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(93861) + EscapeSqlLiteral(tcNmguardianaddress3) + StringTable.Decode(93926) + EscapeSqlLiteral(tcNmguardiancity) + StringTable.Decode(93971) + EscapeSqlLiteral(tcNmguardianstate) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94018) + EscapeSqlLiteral(tcNmguardiancountry) + StringTable.Decode(94081) + EscapeSqlLiteral(tcNmguardianpin) + StringTable.Decode(94124) + EscapeSqlLiteral(tcNmguardianpan) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94167) + EscapeSqlLiteral(tcNmguardianresidualcode) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94242) + tnNmguardianrelationcode.ToString() + StringTable.Decode(94315) + tnNmguardiansharepercent.ToString() + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94376) + EscapeSqlLiteral(tnNmguardianuid) + StringTable.Decode(94439) + EscapeSqlLiteral(tcNmguardianuidverification) + lcFieldend;
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94510) + EscapeSqlLiteral(tcNmguardianphone) + StringTable.Decode(94569) + EscapeSqlLiteral(tcNmguardianemail) + StringTable.Decode(94616);
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94623) + EscapeSqlLiteral(tcNomvid) + StringTable.Decode(94668) + EscapeSqlLiteral(tcNomprefix) + StringTable.Decode(94701) + EscapeSqlLiteral(tcNomproofid) + StringTable.Decode(94738) + tnNomobtain.ToString() + StringTable.Decode(17967);
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(94771) + EscapeSqlLiteral(tdnmGuardob) + StringTable.Decode(94836) + EscapeSqlLiteral(tcnmGuarvid) + StringTable.Decode(94897) + EscapeSqlLiteral(tcnmGuarprefix) + StringTable.Decode(1114);
                    lcSqlStatement += StringTable.Decode(94936);
                    lcSqlStatement += StringTable.Decode(94993);
                    lcSqlStatement += StringTable.Decode(95030);
                    lcSqlStatement += StringTable.Decode(95320);
                    lcSqlStatement += StringTable.Decode(95634);
                    lcSqlStatement += StringTable.Decode(95936);
                    lcSqlStatement += StringTable.Decode(96228);
                    lcSqlStatement += StringTable.Decode(96488);
                    lcSqlStatement += StringTable.Decode(96780);
                    lcSqlStatement += StringTable.Decode(96992);
                    // The values are appended in the same order as the field names above. Adding
                    // or moving a column means changing both halves together so they stay aligned.
                    lcSqlStatement = lcSqlStatement + StringTable.Decode(97027) + EscapeSqlLiteral(tcNomineename) + lcValuesep + EscapeSqlLiteral(tcNomineemiddlename) + lcValuesep + EscapeSqlLiteral(tcNomineelastname) + lcValuesep + EscapeSqlLiteral(tcNomineeaddress1) + lcValuesep + EscapeSqlLiteral(tcNomineeaddress2) + lcValuesep + EscapeSqlLiteral(tcNomineeaddress3) + lcValueend;
                    lcSqlStatement = lcSqlStatement + lcValuestart + EscapeSqlLiteral(tcNomineecity) + lcValuesep + EscapeSqlLiteral(tcNomineestate) + lcValuesep + EscapeSqlLiteral(tcNomineecountry) + lcValuesep + EscapeSqlLiteral(tcNomineepin) + lcValuesep + EscapeSqlLiteral(tcNomineepan) + lcValuesep + EscapeSqlLiteral(tcMinor) + StringTable.Decode(97156) + EscapeSqlLiteral(tdMinordateofbirth) + StringTable.Decode(97179) + EscapeSqlLiteral(tcNomineerelationship) + lcValueend;
                    // tnNomineesharepercent is placed outside the quoted group, written as plain
                    // number text between lcValueend and the following piece.
                    lcSqlStatement = lcSqlStatement + lcValuestart + tnNomineerelationcode.ToString() + lcValuesep + EscapeSqlLiteral(tcNomineeresidualcode) + lcValuesep + EscapeSqlLiteral(tcNomineeemail) + lcValuesep + EscapeSqlLiteral(tcNomineephone) + lcValuesep + EscapeSqlLiteral(tcNomineeuid) + lcValuesep + EscapeSqlLiteral(tcNomineeuidverification) + lcValueend + tnNomineesharepercent.ToString() + StringTable.Decode(32872);
                    lcSqlStatement = lcSqlStatement + lcValuestart + EscapeSqlLiteral(tcNmguardianfirstname) + lcValuesep + EscapeSqlLiteral(tcNmguardianmiddlename) + lcValuesep + EscapeSqlLiteral(tcNmguardianlastname) + lcValuesep + EscapeSqlLiteral(tcNmguardianaddress1) + lcValuesep + EscapeSqlLiteral(tcNmguardianaddress2) + lcValuesep + EscapeSqlLiteral(tcNmguardianaddress3) + lcValueend;
                    lcSqlStatement = lcSqlStatement + lcValuestart + EscapeSqlLiteral(tcNmguardiancity) + lcValuesep + EscapeSqlLiteral(tcNmguardianstate) + lcValuesep + EscapeSqlLiteral(tcNmguardiancountry) + lcValuesep + EscapeSqlLiteral(tcNmguardianpin) + lcValuesep + EscapeSqlLiteral(tcNmguardianpan) + lcValuesep + EscapeSqlLiteral(tcNmguardianresidualcode) + lcValueend;
                    lcSqlStatement = lcSqlStatement + lcValuestart + tnNmguardianrelationcode.ToString() + lcValueend + tnNmguardiansharepercent.ToString() + StringTable.Decode(97230) + EscapeSqlLiteral(tnNmguardianuid) + StringTable.Decode(97243) + EscapeSqlLiteral(tcNmguardianuidverification) + lcValuesep + EscapeSqlLiteral(tcNmguardianphone) + lcValuesep + EscapeSqlLiteral(tcNmguardianemail) + StringTable.Decode(9095);
                    lcSqlStatement = lcSqlStatement + lcValuestart + EscapeSqlLiteral(tcNomvid) + lcValuesep + EscapeSqlLiteral(tcNomprefix) + lcValuesep + EscapeSqlLiteral(tcNomproofid) + StringTable.Decode(97156) + EscapeSqlLiteral(tdnmGuardob) + StringTable.Decode(97254) + EscapeSqlLiteral(tcnmGuarvid) + lcValuesep + EscapeSqlLiteral(tcnmGuarprefix) + lcValueend + tnNomobtain.ToString() + StringTable.Decode(97289);
                }
                // ArrayBindCount 0 runs the command once rather than as an array bind.
                oAdcmd.CommandText = lcSqlStatement; oAdcmd.CommandType = CommandType.Text; oAdcmd.BindByName = true; oAdcmd.ArrayBindCount = 0;
                int rowsAffected = oAdcmd.ExecuteNonQuery();
                #endregion

                // After the nominee row is written, the form's Income row gets valmode '1',
                // Guarvalidation 0 and Guardate null in the same transaction. Any earlier guardian
                // validation recorded on the form is cleared.
                lcSqlStatement = "Update income Set valmode = '1',Guarvalidation = 0,Guardate = null Where formcode = '" + EscapeSqlLiteral(tcFormcode) + "'";
                // Parameters are cleared before the command is reused for the update text.
                oAdcmd.Parameters.Clear(); oAdcmd.CommandText = lcSqlStatement; oAdcmd.CommandType = CommandType.Text; oAdcmd.BindByName = true; oAdcmd.ArrayBindCount = 0;
                oAdcmd.ExecuteNonQuery();
                // The commit happens only after both statements succeed. A failure in either one
                // jumps to the catch block, which rolls both back.
                if (oTransaction != null)
                { oTransaction.Commit(); }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                // "OK" is returned only after the commit and after the connection is closed.
                return ("OK");
            }
            catch (Exception loError)
            {
                int LineNumber = 0; if (Regex.IsMatch(loError.StackTrace, @":line \d+$")) { if (Regex.Match(loError.StackTrace, @":line \d+$").Index > 0) { int.TryParse(loError.StackTrace.Substring(loError.StackTrace.LastIndexOf(":line") + 6), out LineNumber); } }
                // A transaction exists only if the failure came after validation, so errors during
                // validation skip the rollback.
                if (oTransaction != null)
                { oTransaction.Rollback(); }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
                // The message keeps the "P2271" prefix used by the validation failures, followed
                // by the exception text, the method name and the recovered line.
                loLdcommon.gcErrormessage = "P2271:" + loError.Message + " on " + MethodBase.GetCurrentMethod().Name + " LineNumber " + LineNumber.ToString();
                // lcSqlStatement still holds the last statement built before the failure, so the
                // log records the query or command that was running or about to run.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);
                // As on the other failure paths, the caller gets null and must read
                // loLdcommon.gcErrormessage for the reason.
                return null;
            }
            
        }
    }
}
