/*
 * Validates a set of KYC check fields for a form code and, when they pass, writes them to Oracle
 * inside one transaction. UpdateKYCCheckDetails requires an open connection on loLdcommon and a
 * 64-bit process, then checks each input, collecting messages instead of stopping at the first bad
 * one. Only when no message was collected does it begin a transaction, run the built statement and
 * a second statement keyed by form code, and commit. All SQL text is joined from
 * StringTable.Decode fragments and values passed through EscapeSqlLiteral. Every exit after the
 * first check closes the shared connection, and each failure sets gcErrormessage and returns null.
 */
namespace Ekyc
{
    using App.Crypto;
    using Ldcommon;
    using Oracle.ManagedDataAccess.Client;
    using System;
    using System.Data;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.RegularExpressions;

    public partial class Ekyc
    {
      /// <summary>
      /// Returns a decoded success string after commit, or null with loLdcommon.gcErrormessage set.
      /// The caller must open gcConn first, and because each later exit closes it, it has to be
      /// reopened before any further call.
      /// </summary>
      public string UpdateKYCCheckDetails(ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcPannumber, string tcBirthdate, string tcIsUSCitizen, string tcIsKRAVerified, string tcKraresponse, string tcMobileFamily, string tcEmailFamily, string tcConsentforEsign, string tcConsentline, string tcMobileFamilypername, string tcEmailFamilypername, string tcCityofbirth, string tcAuthforInterExch, string tcEconfirmation, string tcAuthforFundSecurities)
      {
        string lcSql = string.Empty;
        // Declared outside the try so the catch can roll back only when a transaction was actually
        // begun.
        OracleTransaction oracleTransaction = null;
        if (loLdcommon.gcConn.State != ConnectionState.Open)
        {
          loLdcommon.gcErrormessage = StringTable.Decode(1);
          return null;
        }
        // A 32-bit process on a 64-bit OS is rejected before any database work, and the connection
        // is closed.
        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
        {
          loLdcommon.gcErrormessage = StringTable.Decode(205);
          if (loLdcommon.gcConn.State == ConnectionState.Open)
          {
            loLdcommon.gcConn.Close();
          }
          return null;
        }
        try
        {
          // Messages are appended, so a call with several bad fields reports all of them at once.
          string lcErrormessages = string.Empty;
          DataTable loTemptable = new DataTable();
          if (string.IsNullOrWhiteSpace(tcFormcode))
          {
            lcErrormessages += StringTable.Decode(7553);
          }
          else
          {
            // The form code must match at least one row of this lookup. The adapter is stored on
            // loLdcommon.moDataadapter, replacing any earlier one.
            lcSql = StringTable.Decode(7612) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(2207);
            loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(loTemptable);
            if (loTemptable.Rows.Count == 0)
            {
              lcErrormessages += StringTable.Decode(7735);
            }
          }
          if (string.IsNullOrWhiteSpace(tcPannumber))
          {
            lcErrormessages += StringTable.Decode(7776);
          }
          else
          {
            // PAN is trimmed only for this match. The untrimmed value is the one written later.
            Regex regex = new Regex(StringTable.Decode(7837));
            if (!regex.IsMatch(tcPannumber.Trim()))
            {
              lcErrormessages += StringTable.Decode(7900);
            }
          }
          // Birth date is checked only for presence. Its format is not validated here.
          if (string.IsNullOrWhiteSpace(tcBirthdate))
          {
            lcErrormessages += StringTable.Decode(7943);
          }
          // Blank is allowed. Otherwise the trimmed value must equal one of four decoded codes,
          // and the same four codes apply to tcMobileFamily below.
          if (!string.IsNullOrWhiteSpace(tcEmailFamily) && (tcEmailFamily.Trim() != StringTable.Decode(8004)) && (tcEmailFamily.Trim() != StringTable.Decode(8013)) && ((tcEmailFamily.Trim() != StringTable.Decode(8026)) && (tcEmailFamily.Trim() != StringTable.Decode(8063))))
          {
            lcErrormessages += StringTable.Decode(8098);
          }
          if (!string.IsNullOrWhiteSpace(tcMobileFamily) && (tcMobileFamily.Trim() != StringTable.Decode(8004)) && (tcMobileFamily.Trim() != StringTable.Decode(8013)) && ((tcMobileFamily.Trim() != StringTable.Decode(8026)) && (tcMobileFamily.Trim() != StringTable.Decode(8063))))
          {
            lcErrormessages += StringTable.Decode(8145);
          }
          // When the family value equals one particular decoded code, the matching per-name field
          // becomes mandatory.
          if (!string.IsNullOrWhiteSpace(tcEmailFamily) && (tcEmailFamily.Trim() == StringTable.Decode(8194)) && string.IsNullOrWhiteSpace(tcEmailFamilypername))
          {
            lcErrormessages += StringTable.Decode(8207);
          }
          if (!string.IsNullOrWhiteSpace(tcMobileFamily) && (tcMobileFamily.Trim() == StringTable.Decode(8194)) && string.IsNullOrWhiteSpace(tcMobileFamilypername))
          {
            lcErrormessages += StringTable.Decode(8284);
          }
          // These three flags are compared untrimmed, unlike the family fields, so surrounding
          // spaces make an otherwise accepted value fail.
          if (!string.IsNullOrWhiteSpace(tcEconfirmation) && (tcEconfirmation != StringTable.Decode(8363)) && (tcEconfirmation != StringTable.Decode(8366)))
          {
            lcErrormessages += StringTable.Decode(8369);
          }
          if (!string.IsNullOrWhiteSpace(tcAuthforInterExch) && (tcAuthforInterExch != StringTable.Decode(8363)) && (tcAuthforInterExch != StringTable.Decode(8366)))
          {
            lcErrormessages += StringTable.Decode(8426);
          }
          if (!string.IsNullOrWhiteSpace(tcAuthforFundSecurities) && (tcAuthforFundSecurities != StringTable.Decode(8363)) && (tcAuthforFundSecurities != StringTable.Decode(8366)))
          {
            lcErrormessages += StringTable.Decode(8483);
          }
          if (!string.IsNullOrWhiteSpace(lcErrormessages))
          {
            // Leading '~' characters are trimmed from the combined messages before the decoded
            // prefix is added. For example, two failures accumulated as "~A~B" are reported after
            // the prefix as "A~B".
            loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrormessages.TrimStart('~');
            if (loLdcommon.gcConn.State == ConnectionState.Open)
            {
              loLdcommon.gcConn.Close();
            }
            return null;
          }
          // The command and transaction are created only after validation passes, so rejected
          // input never opens a transaction.
          OracleCommand loSqlcmd = loLdcommon.gcConn.CreateCommand();
          oracleTransaction = loLdcommon.gcConn.BeginTransaction();
          loSqlcmd.Transaction = oracleTransaction;
          // The statement is assembled only when tnAngleselection is 2. For any other value, lcSql
          // still holds the form-code lookup built during validation, and that text is what
          // ExecuteNonQuery runs below.
          if (tnAngleselection == 2)
          {
            lcSql = StringTable.Decode(8580);
            // Each caller value goes through EscapeSqlLiteral before concatenation. For example,
            // O'Neil becomes O''Neil.
            lcSql += StringTable.Decode(8659) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(8700);
            lcSql += StringTable.Decode(8759);
            lcSql += StringTable.Decode(8836);
            lcSql += StringTable.Decode(8883);
            lcSql += StringTable.Decode(8912) + EscapeSqlLiteral(tcBirthdate) + StringTable.Decode(8993);
            lcSql += StringTable.Decode(9030) + EscapeSqlLiteral(tcPannumber) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9102) + EscapeSqlLiteral(tcIsUSCitizen) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9167) + EscapeSqlLiteral(tcIsKRAVerified) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9232) + EscapeSqlLiteral(tcKraresponse) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9293) + EscapeSqlLiteral(tcMobileFamily) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9356) + EscapeSqlLiteral(tcEmailFamily) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9417) + EscapeSqlLiteral(tcConsentforEsign) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9486) + EscapeSqlLiteral(tcConsentline) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9545) + EscapeSqlLiteral(tcMobileFamilypername) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9620) + EscapeSqlLiteral(tcEmailFamilypername) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9693) + EscapeSqlLiteral(tcCityofbirth) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9752) + EscapeSqlLiteral(tcAuthforInterExch) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9819) + EscapeSqlLiteral(tcEconfirmation) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(9882) + EscapeSqlLiteral(tcAuthforFundSecurities) + StringTable.Decode(1114);
            lcSql += StringTable.Decode(9961);
            lcSql += StringTable.Decode(10016);
            lcSql += StringTable.Decode(10045);
            lcSql += StringTable.Decode(10313);
            lcSql += StringTable.Decode(10601);
            // The fields embedded above are embedded again here in the same order, split across
            // this line and the next, so a field change touches both places.
            lcSql += StringTable.Decode(10630) + EscapeSqlLiteral(tcBirthdate) + StringTable.Decode(10697) + EscapeSqlLiteral(tcPannumber) + StringTable.Decode(7438) + EscapeSqlLiteral(tcIsUSCitizen) + StringTable.Decode(7438) + EscapeSqlLiteral(tcIsKRAVerified) + StringTable.Decode(7447) + EscapeSqlLiteral(tcKraresponse) + StringTable.Decode(7447) + EscapeSqlLiteral(tcMobileFamily) + StringTable.Decode(7447) + EscapeSqlLiteral(tcEmailFamily) + StringTable.Decode(7447) + EscapeSqlLiteral(tcConsentforEsign) + StringTable.Decode(9095);
            lcSql += StringTable.Decode(10736) + EscapeSqlLiteral(tcConsentline) + StringTable.Decode(7447) + EscapeSqlLiteral(tcMobileFamilypername) + StringTable.Decode(7447) + EscapeSqlLiteral(tcEmailFamilypername) + StringTable.Decode(7447) + EscapeSqlLiteral(tcCityofbirth) + StringTable.Decode(7447) + EscapeSqlLiteral(tcAuthforInterExch) + StringTable.Decode(7447) + EscapeSqlLiteral(tcEconfirmation) + StringTable.Decode(7447) + EscapeSqlLiteral(tcAuthforFundSecurities) + StringTable.Decode(10759);
          }
          loSqlcmd.CommandText = lcSql;
          loSqlcmd.CommandType = CommandType.Text;
          loSqlcmd.BindByName = true;
          // No parameters are bound, and each statement runs once, because all values are inline
          // in the text.
          loSqlcmd.ArrayBindCount = 0;
          loSqlcmd.ExecuteNonQuery();
          // This second statement runs in the same transaction and is keyed by the form code. Both
          // statements must succeed before Commit.
          lcSql = StringTable.Decode(10768) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(10954);
          loSqlcmd.Parameters.Clear();
          loSqlcmd.CommandText = lcSql;
          loSqlcmd.CommandType = CommandType.Text;
          loSqlcmd.BindByName = true;
          loSqlcmd.ArrayBindCount = 0;
          loSqlcmd.ExecuteNonQuery();
          // The connection is closed only after commit. An exception from Commit falls to the
          // catch, which rolls back.
          oracleTransaction.Commit();
          if (loLdcommon.gcConn.State == ConnectionState.Open)
          {
            loLdcommon.gcConn.Close();
          }
          return StringTable.Decode(1697);
        }
        catch (Exception exception)
        {
          int lnLine = 0;
          // lnLine stays 0 unless the decoded pattern matches the stack trace somewhere after
          // position 0. In that case, the text six characters past the decoded marker is parsed as
          // the line number.
          if (Regex.IsMatch(exception.StackTrace, StringTable.Decode(1704)) && (Regex.Match(exception.StackTrace, StringTable.Decode(1704)).Index > 0))
          {
            lnLine = Convert.ToInt32(exception.StackTrace.Substring(exception.StackTrace.IndexOf(StringTable.Decode(1715)) + 6));
          }
          if (oracleTransaction != null)
          {
            // Rollback undoes the first statement if the second statement or the commit threw.
            oracleTransaction.Rollback();
          }
          if (loLdcommon.gcConn.State == ConnectionState.Open)
          {
            loLdcommon.gcConn.Close();
          }
          // The message combines the decoded prefix, the exception text, the method name and the
          // parsed line number.
          loLdcommon.gcErrormessage = StringTable.Decode(4323) + exception.Message + StringTable.Decode(7509) + MethodBase.GetCurrentMethod().Name + StringTable.Decode(7530) + lnLine.ToString();
          // The SQL text last held in lcSql is logged with the firm number and with the user id
          // joined directly to the login IP.
          loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
          return null;
        }
      }

      /// <summary>
      /// Returns null for null input. Otherwise it returns the value with each single quote
      /// doubled, so the value can sit inside a quoted SQL literal.
      /// </summary>
      private static string EscapeSqlLiteral(string tcValue)
      {
        return tcValue == null ? null : tcValue.Replace("'", "''");
      }
    }
}
