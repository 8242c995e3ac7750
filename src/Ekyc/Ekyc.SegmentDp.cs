/*
 * Validates a form's segment and depository choices and saves them inside one Oracle transaction;
 * it returns a decoded success string, or null with the reason left in loLdcommon.gcErrormessage.
 * Validation runs before any transaction: the form code must exist, each two-valued flag must hold
 * one of its two allowed values, and the optional DP choice, introducer and brokerage scheme are
 * checked through lookups and helper methods. Only after that is a transaction begun. The main row
 * is written, each existing DP entry is parsed, checked and written, a last per-form statement
 * runs, and the work is committed. Each return leaves the shared connection not open, so the
 * caller must reopen it before the next call.
 */
using System;
using System.Data.Common;
using System.Net.Http;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Net.Http.Headers;
using System.Data;
using App.Crypto;


namespace Ekyc
{
	public partial class Ekyc
	{
	/// <summary>
	/// Returns the decoded success text once everything is committed, or null on any validation or
	/// runtime failure, with the reason placed in gcErrormessage.
	/// </summary>
	public string UpdateSegmentDPDetails(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcIntroducercode, string tcEquityFlag, string tcCommodityFlag, string tcCurrencyFlag, string tcFutureoptionflag, string tcMutualfundflag, string tcExistingdpflag, string tcDPdetails, string tcNewdpopenflag, string tcSelectdp,string tcPoaflag, string tcBrokerageScheme,string tcNSCCLFlag,string tcICCLFlag)
	{
	string lcSql = string.Empty;
	OracleTransaction loTrn = null;
	// The connection is not closed here because it is already not open.
	if (loLdcommon.gcConn.State != ConnectionState.Open)
	{
	loLdcommon.gcErrormessage = StringTable.Decode(1);
	return null;
	}
	// A 32-bit process on a 64-bit OS is refused up front, and the connection is closed before
	// returning.
	if (Environment.Is64BitOperatingSystem)
	{
	if (!Environment.Is64BitProcess)
	{
	loLdcommon.gcErrormessage = StringTable.Decode(205);
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	return null;
	}
	}
	try 
	{
	string lcErrormsg = string.Empty;
	string lcUpdflds = string.Empty;
	System.Data.DataTable loDatatable = new System.Data.DataTable();
	#region Validation Starts
	// The form code is checked on its own first. Its lookup must return at least one row, or the
	// form is treated as unknown.
	if (string.IsNullOrWhiteSpace(tcFormcode))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(7553);
	}
	else
	{
	lcSql = StringTable.Decode(20438);
	lcSql = lcSql + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(2207);
	loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
	loLdcommon.moDataadapter.Fill(loDatatable);
	if (loDatatable.Rows.Count == 0)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(7735);
	}
	}
	// This early return means every later query runs only for a form code that exists.
	if (!string.IsNullOrWhiteSpace(lcErrormsg))
	{
	// Messages are appended one after another; TrimStart strips any leading '~' from the joined
	// text before the decoded prefix is added.
	loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrormsg.TrimStart('~');
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	return null;
	}
	string tcSegmentactivateflag = string.Empty;
	// Each flag must equal one of two decoded values, so null or any other text adds a message.
	// Messages accumulate, so all bad flags are reported together.
	if (tcEquityFlag != StringTable.Decode(8363) && tcEquityFlag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28009);
	}
	if (tcCommodityFlag != StringTable.Decode(8363) && tcCommodityFlag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28072);
	}
	if (tcICCLFlag != StringTable.Decode(8363) && tcICCLFlag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28141);
	}
	if (tcNSCCLFlag != StringTable.Decode(8363) && tcNSCCLFlag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28200);
	}
	// Rejects the case where all four segment flags hold the second value, which means at least
	// one of them must hold the first.
	if (tcEquityFlag == StringTable.Decode(8366) && tcCommodityFlag == StringTable.Decode(8366) && tcICCLFlag == StringTable.Decode(8366) && tcNSCCLFlag == StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28261);
	}
	if (tcCurrencyFlag != StringTable.Decode(8363) && tcCurrencyFlag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28344);
	}
	if (tcFutureoptionflag != StringTable.Decode(8363) && tcFutureoptionflag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28411);
	}
	if (tcMutualfundflag != StringTable.Decode(8363) && tcMutualfundflag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28488);
	}
	if (tcExistingdpflag != StringTable.Decode(8363) && tcExistingdpflag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28559);
	}
	// tcDPdetails is required only when the existing-DP flag holds the first value.
	if (tcExistingdpflag == StringTable.Decode(8363))
	{
	if (string.IsNullOrWhiteSpace(tcDPdetails))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28632);
	}
	}
	if (tcNewdpopenflag != StringTable.Decode(8363) && tcNewdpopenflag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28693);
	}
	if (tcPoaflag != StringTable.Decode(8363) && tcPoaflag != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28766);
	}
	// A blank tcSelectdp is allowed; a non-blank one must be one of two codes.
	if (!string.IsNullOrWhiteSpace(tcSelectdp))
	{
	if (tcSelectdp != StringTable.Decode(28823) && tcSelectdp != StringTable.Decode(28832))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(28841);
	}
	}
	// Only the first code triggers a lookup of the form's stored DP data. Each of two column
	// groups is passed to ValidateCdslPin when its marker column matches the decoded value.
	if (tcSelectdp == StringTable.Decode(28823))
	{
	loDatatable = new System.Data.DataTable();
	lcSql = StringTable.Decode(28886);
	lcSql += StringTable.Decode(29184);
	lcSql += StringTable.Decode(29470);
	lcSql = lcSql + StringTable.Decode(29565) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(1114);
	loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
	int lnRowCount = loLdcommon.moDataadapter.Fill(loDatatable);
	if (loDatatable.Rows.Count > 0)
	{
	System.Data.DataTable loDt;
	try
	{
	loDt = new System.Data.DataTable();
	if (Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29644)]).ToUpper().Trim() == StringTable.Decode(14380))
	{
	loDt = ValidateCdslPin(loLdcommon, tnAngleselection, Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29677)]).ToUpper().Trim(), Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29706)]).ToUpper().Trim(), Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29733)]).ToUpper().Trim(), StringTable.Decode(29758),"",false);
	// ValidateCdslPin reports through gcErrormessage. Its first two characters act as a status
	// code, and the text from index 3 onward is appended when that code differs.
	if (loLdcommon.gcErrormessage.Substring(0, 2) != StringTable.Decode(12803))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(29767) + loLdcommon.gcErrormessage.Substring(3);
	}
	}
	loDt = new System.Data.DataTable();
	if (Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29770)]).ToUpper().Trim() == StringTable.Decode(14380))
	{
	loDt = ValidateCdslPin(loLdcommon, tnAngleselection, Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29801)]).ToUpper().Trim(), Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29828)]).ToUpper().Trim(), Convert.ToString(loDatatable.Rows[0][StringTable.Decode(29853)]).ToUpper().Trim(), StringTable.Decode(29758),"",false);
	if (loLdcommon.gcErrormessage.Substring(0, 2) != StringTable.Decode(12803))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(29767) + loLdcommon.gcErrormessage.Substring(3);
	}
	}
	}
	catch (Exception loEx)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(29767) + loEx.Message;
	}
	}
	}
	if (!string.IsNullOrWhiteSpace(tcIntroducercode))
	{
	loDatatable = new System.Data.DataTable();
	// getIntroducerMaster returning null is treated as the introducer not being found.
	loDatatable = getIntroducerMaster(loLdcommon, tcIntroducercode, false, false);
	if (loDatatable == null)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(29876);
	}
	}
	if (!string.IsNullOrWhiteSpace(tcBrokerageScheme))
	{
	loDatatable = new System.Data.DataTable();
	lcSql = StringTable.Decode(29983);
	lcSql += StringTable.Decode(30195);
	lcSql += StringTable.Decode(30397);
	lcSql += StringTable.Decode(30599);
	// The scheme code is escaped and must match at least one row of the scheme lookup.
	lcSql = lcSql + StringTable.Decode(30662) + EscapeSqlLiteral(tcBrokerageScheme) + StringTable.Decode(2207);
	lcSql += StringTable.Decode(30707);
	loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
	int lnRowCount = loLdcommon.moDataadapter.Fill(loDatatable);
	if (loDatatable.Rows.Count == 0)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(30756);
	}
	}
	// This is the second validation gate. It comes before BeginTransaction, so nothing needs
	// rolling back on this path.
	if (!string.IsNullOrWhiteSpace(lcErrormsg))
	{
	loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrormsg.TrimStart('~');
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	return null;
	}
	#endregion Validation Ends
	#region Update dpsegmentdetails table starts
	loDatatable = new System.Data.DataTable();
	// Reads a settings row to choose the segment-activate value. The equity flag is checked first,
	// then the commodity flag; the value stays empty if neither holds the first value or no row
	// comes back.
	lcSql = StringTable.Decode(30867);
	loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
	loLdcommon.moDataadapter.Fill(loDatatable);
	if (loDatatable.Rows.Count > 0)
	{
	if (tcEquityFlag == StringTable.Decode(8363))
	{
	tcSegmentactivateflag = Convert.ToString(loDatatable.Rows[0][StringTable.Decode(31053)]);
	}
	else if (tcCommodityFlag == StringTable.Decode(8363))
	{
	tcSegmentactivateflag = Convert.ToString(loDatatable.Rows[0][StringTable.Decode(31076)]);
	}
	}

	OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
	// The transaction is opened on the shared connection, and every later statement runs through
	// this one command bound to it.
	loTrn = loLdcommon.gcConn.BeginTransaction();
	loCmd.Transaction = loTrn;
	// The write statement is only assembled when tnAngleselection is 2. Each caller value passes
	// through EscapeSqlLiteral before it is concatenated into the SQL text.
	if (tnAngleselection == 2)
	{
	lcSql = "";
	lcSql += StringTable.Decode(23059);
	lcSql = lcSql + StringTable.Decode(23134) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(8700);
	lcSql += StringTable.Decode(17711);
	lcSql += StringTable.Decode(17784);
	lcSql += StringTable.Decode(23171);
	lcSql = lcSql + StringTable.Decode(31105) + EscapeSqlLiteral(tcIntroducercode) + StringTable.Decode(31164) + EscapeSqlLiteral(tcEquityFlag) + StringTable.Decode(9095);
	lcSql = lcSql + StringTable.Decode(31201) + EscapeSqlLiteral(tcCommodityFlag) + StringTable.Decode(31258) + EscapeSqlLiteral(tcCurrencyFlag) + StringTable.Decode(9095);
	lcSql = lcSql + StringTable.Decode(31299) + EscapeSqlLiteral(tcFutureoptionflag) + StringTable.Decode(31362) + EscapeSqlLiteral(tcMutualfundflag) + StringTable.Decode(9095);
	lcSql = lcSql + StringTable.Decode(31407) + EscapeSqlLiteral(tcExistingdpflag) + StringTable.Decode(31466) + EscapeSqlLiteral(tcNewdpopenflag) + StringTable.Decode(9095);
	lcSql = lcSql + StringTable.Decode(31509) + EscapeSqlLiteral(tcSelectdp) + StringTable.Decode(31556) + EscapeSqlLiteral(tcPoaflag) + StringTable.Decode(17967);
	lcSql = lcSql + StringTable.Decode(31587) + EscapeSqlLiteral(tcBrokerageScheme) + StringTable.Decode(31648) + EscapeSqlLiteral(tcSegmentactivateflag) + StringTable.Decode(9095);
	lcSql = lcSql + StringTable.Decode(31683) + EscapeSqlLiteral(tcNSCCLFlag) + StringTable.Decode(31732) + EscapeSqlLiteral(tcICCLFlag) + StringTable.Decode(1114);
	}
	loCmd.CommandText = lcSql;
	loCmd.CommandType = CommandType.Text;
	loCmd.BindByName = true;
	loCmd.ArrayBindCount = 0;
	int lnRowEffected = loCmd.ExecuteNonQuery();
	// Cleared because the validation gate already proved it empty; from here on it collects DP
	// entry errors only.
	lcErrormsg = string.Empty;
	if (tcExistingdpflag == StringTable.Decode(8363))
	{
	string tcDPdetails1 = string.Empty;
	string tcDPdetails2 = string.Empty;
	string tcDPdatavalidflg = string.Empty;
	// Entries are separated by '|' and fields by '~'. For example, "12345678~87654321~" followed
	// by a flag, then a trailing '|', gives one entry plus an empty one that the blank check
	// skips.
	string[] lcDetails = tcDPdetails.Split('|');
	if (lcDetails.Length > 0)
	{
	for (int i = 0; i <= lcDetails.Length - 1; i++)
	{
	if (!string.IsNullOrWhiteSpace(lcDetails[i]))
	{
	string[] lcDPdetail = lcDetails[i].Split('~');
	if (lcDPdetail.Length > 0)
	{
	tcDPdetails1 = Convert.ToString(lcDPdetail[0]);
	tcDPdetails2 = Convert.ToString(lcDPdetail[1]);
	tcDPdatavalidflg = Convert.ToString(lcDPdetail[2]);
	}
	// Both DP identifiers must be exactly 8 characters after trimming; " 1234567 " trims to 7 and
	// fails. The first one must also resolve through getNewEkycDPMaster.
	if (tcDPdetails1.Trim().Length != 8)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(31763);
	}
	else
	{
	loDatatable = new System.Data.DataTable();
	loDatatable = getNewEkycDPMaster(loLdcommon, tcDPdetails1, false, false);
	if (loDatatable == null)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(31830);
	}
	}
	if (tcDPdetails2.Trim().Length != 8)
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(31901);
	}
	if (tcDPdatavalidflg != StringTable.Decode(8363) && tcDPdatavalidflg != StringTable.Decode(8366))
	{
	lcErrormsg = lcErrormsg + StringTable.Decode(31972);
	}


	// The duplicate check receives the form code and both identifiers. A null result means the
	// helper itself failed, and its two-character-prefixed gcErrormessage is used when present.
	string lcDuplicateDPIDExist = checkDuplicateDPid(loLdcommon, tnAngleselection, tcFormcode, tcDPdetails1, tcDPdetails2, false, false);
	if (lcDuplicateDPIDExist == null)
	{
	lcErrormsg = lcErrormsg + ((loLdcommon.gcErrormessage.Substring(0, 2) == StringTable.Decode(11679)) ? loLdcommon.gcErrormessage.Substring(2) : StringTable.Decode(1815));
	}
	else if (lcDuplicateDPIDExist.Substring(0, 2) == StringTable.Decode(11679))
	{
	lcErrormsg = lcErrormsg + lcDuplicateDPIDExist.Replace(StringTable.Decode(4323), "");
	}

	// Any error in an entry ends the method at once. Entries before it have already run inside the
	// uncommitted transaction.
	if (!string.IsNullOrWhiteSpace(lcErrormsg))
	{
	loLdcommon.gcErrormessage = StringTable.Decode(4323) + lcErrormsg;
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	return null;
	}
	// Builds the per-entry insert and records it through WriteToErrorLog, together with the
	// current gcErrormessage, before it is executed.
	if (tnAngleselection == 2)
	{
	lcSql = StringTable.Decode(32041);
	lcSql = lcSql + StringTable.Decode(25716) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(25751) + EscapeSqlLiteral(tcDPdetails1) + StringTable.Decode(32104) + EscapeSqlLiteral(tcDPdetails2) + StringTable.Decode(32129);
	lcSql += StringTable.Decode(32186);
	lcSql += StringTable.Decode(17784);
	lcSql += StringTable.Decode(25981);
	lcSql = lcSql + StringTable.Decode(32255) + EscapeSqlLiteral(tcDPdatavalidflg) + StringTable.Decode(32298);
	lcSql += StringTable.Decode(26820);
	lcSql += StringTable.Decode(26871);
	lcSql += StringTable.Decode(32375);
	lcSql += StringTable.Decode(27376);
	lcSql = lcSql + StringTable.Decode(27407) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(7447) + EscapeSqlLiteral(tcDPdetails1) + StringTable.Decode(7447) + EscapeSqlLiteral(tcDPdetails2) + StringTable.Decode(7447) + EscapeSqlLiteral(tcDPdatavalidflg) + StringTable.Decode(27725);
	loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
	}
	// The command is reused for each entry, so its parameters are cleared before the new SQL text
	// is set.
	loCmd.Parameters.Clear();
	loCmd.CommandText = lcSql;
	loCmd.CommandType = CommandType.Text;
	loCmd.BindByName = true;
	loCmd.ArrayBindCount = 0;
	lnRowEffected = loCmd.ExecuteNonQuery();
	}
	}
	}
	}
	// This per-form statement runs after all entries. Reaching Commit is the only way any of the
	// writes are kept.
	lcSql = StringTable.Decode(32478) + EscapeSqlLiteral(tcFormcode) + StringTable.Decode(32672);
	loCmd.Parameters.Clear();
	loCmd.CommandText = lcSql;
	loCmd.CommandType = CommandType.Text;
	loCmd.BindByName = true;
	loCmd.ArrayBindCount = 0;
	lnRowEffected = loCmd.ExecuteNonQuery();
	loTrn.Commit();
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	return StringTable.Decode(1697);
	#endregion Update dpsegmentdetails table ends
	}
	catch (Exception loEx)
	{
	int lnErrorlineno = 0;
	// Tries to get a line number from the stack trace. When the decoded pattern matches past index
	// 0, the text six characters after the last decoded marker is parsed; otherwise lnErrorlineno
	// stays 0.
	if (Regex.IsMatch(loEx.StackTrace, StringTable.Decode(1704)))
	{
	if (Regex.Match(loEx.StackTrace, StringTable.Decode(1704)).Index > 0)
	{
	int.TryParse(loEx.StackTrace.Substring(loEx.StackTrace.LastIndexOf(StringTable.Decode(1715)) + 6), out lnErrorlineno);
	}
	}
	// Rolls back only if a transaction was begun and it still reports a connection; a failure
	// during validation has no transaction.
	if (loTrn != null)
	{
	if (loTrn.Connection != null)
	{
	loTrn.Rollback();
	}
	}
	if (loLdcommon.gcConn.State == ConnectionState.Open)
	{
	loLdcommon.gcConn.Close();
	}
	// The message combines the prefix, the exception text, the method name and the line number.
	// The log call passes the last SQL text, so the statement that was being built or run is
	// recorded.
	loLdcommon.gcErrormessage = StringTable.Decode(4323) + loEx.Message;
	loLdcommon.gcErrormessage = loLdcommon.gcErrormessage + StringTable.Decode(7509) + System.Reflection.MethodBase.GetCurrentMethod().Name;
	loLdcommon.gcErrormessage = loLdcommon.gcErrormessage + StringTable.Decode(7530) + lnErrorlineno.ToString();
	loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
	return null;
	}
	}

	}

}
