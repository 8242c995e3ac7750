/*
 * Reads and updates eKYC client records in an Oracle database through a shared library object that
 * carries the connection, the data adapter, the firm and user identity and the last error message.
 * Each public method needs that connection open on entry and closes it before returning. Each
 * reports failure by returning null with the reason in gcErrormessage, so a caller must reopen the
 * connection between calls and read the message when null comes back. getEkycData builds up to
 * seven SELECT statements plus one extra status query, narrows them with form, client and status
 * conditions through AddFilter, and returns the results as tables of one DataSet. Updateformstatus
 * checks a status code and writes it to FORMSTATUS inside a transaction, and getAddresstype
 * returns the combined rows of two payment-mode tables. Caught exceptions go to WriteToErrorLog
 * together with the SQL text built so far.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Web.Security;
using System.Net.Http;
using System.Net.Http.Headers;


namespace Ekyc
{
    public partial class Ekyc
    {
        #region EKYCDATA
        /// <summary>
        /// Returns client eKYC data as a DataSet when tnAngleselection is 2, and an empty DataSet
        /// for any other value. A tnoption of 0 runs all seven queries in order, so table 0 holds
        /// client info and table 6 the POA rows; a value from 1 to 7 runs only that query into
        /// table 0. tcFormcode, tcUserid and tcClientstatus each add a condition on the joined
        /// users row, but only when they are not blank. tnNomineeno narrows only the POA query.
        /// </summary>
        public DataSet getEkycData(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, int tnoption, string tcUserid, string tcClientstatus, string tcFormcode, int tnNomineeno = 0)
        {
            // The caller opens the connection. When it is not open, the method returns null at
            // once and leaves the connection untouched.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database connection not open";
                return null;
            }
            DataTable dt = new DataTable();
            // Stays "N" when no active setting row is found.
            string lcEkyc = "N";
            // The ordering sits in an inner query because Oracle applies rownum before ORDER BY at
            // the same level. Wrapping it makes rownum = 1 pick the active EKYC setting with the
            // highest optioncode.
            string lcQuery = "select * from (select optioncode, attributevalue from settings where settingheading like '%EKYC%' and upper(status) ='ACTIVE' order by 1 desc) where rownum = 1";
            try
            {
            // Each query replaces the adapter stored on the shared library object, so after the
            // call it holds the last query that ran.
            loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(dt);
            if (dt.Rows.Count > 0)
            {
                // Convert.ToString turns a database null into an empty string, so a null
                // attributevalue acts like any value other than "Y".
                lcEkyc = Convert.ToString(dt.Rows[0]["attributevalue"]);
            }


                // Tables are added in the order their queries run. When tnAngleselection is not 2,
                // nothing is added and this empty set is returned.
                DataSet myEkyc = new DataSet();

                if (tnAngleselection == 2)
                {
                    string J1 = string.Empty;
                    string J2 = string.Empty;
                    string J3 = string.Empty;
                    string J4 = string.Empty;
                    string J5 = string.Empty;
                    string J6 = string.Empty;
                    string J7 = string.Empty;

                    //Clientinfo
                    J1 = "";
                    // clientid joins the series name to the serial number padded to four digits.
                    // to_char leaves a leading sign space that ltrim strips, so series "AB" with
                    // serial 42 gives "AB0042".
                    J1 += " select u.clientcode,h.seriesname || ltrim(to_char(u.serialnume,'0000')) clientid,u.title, ";
                    J1 += "u.firstname,u.middlename,u.lastname,u.uci,u.nativeincome,u.mparticipanttype, ";
                    J1 += "u.pendingamount,u.settledamount,decode(nvl(u.dematservice,0),0,'N','Y') dematservice, ";
                    // The decode lists code and label pairs with no default, so a holding type
                    // outside these codes yields null.
                    J1 += "decode(u.mholdingtype,'27','Sole','28','With Father/Husband','29','With Mother','30','With Guardian','26','Joint With Date Of Birth','Joint','Joint') holdingtype, ";
                    // isdateofbirtheditable is "Y" when a date of birth is stored and "N" when it
                    // is null.
                    J1 += "u.dateofbirth,decode(u.dateofbirth,null,'N','Y') isdateofbirtheditable,u.dateofincorp, ";
                    J1 += "u.gender,u.fathername,u.mothername,u.nationality,u.category,u.referinfo,u.credt,u.chgdt, ";
                    J1 += "u.dpphone,u.dpfax,u.email,u.mobile,u.occupationtext, ";
                    // A birth year of 1900 always gives "N" for isminor. Otherwise the date of
                    // birth is moved forward by verifymonth months, and the whole months up to
                    // today are divided by 12. For example, 200 months gives about 16.7 and "Y",
                    // while 216 months gives 18 and "N".
                    J1 += "decode(to_char(u.dateofbirth,'yyyy'),'1900','N',case when (trunc(months_between(sysdate,add_months(u.dateofbirth,u.verifymonth))) / 12) >= 18 then 'N' else 'Y' end) isminor,u.verified, ";
                    // closingdate is the newest performclosing log time for the same client and
                    // firm whose mode starts with "65" followed by at least two more characters.
                    // It is formatted on a 12-hour clock and is null when no such row exists.
                    J1 += "(select to_char(pc.logdt,'dd-Mon-yyyy hh/mi/ss') from performclosing pc where pc.clientcode = u.clientcode and pc.firmnumber = u.firmnumber and pc.mode like '65__%' order by pc.logdt desc fetch first 1 rows only) closingdate,u.utisrhplifestatus, ";
                    J1 += "i.clilotinvestamt,i.clientsincome,i.nomincount,i.clidpcount,i.clinationalisation,i.clinationality,i.politicallyexposed,i.pepcountry,i.taxresident,i.fincome,i.foccupation, ";
                    
                    if (lcEkyc == "Y")
                    {
                        J1 += "u.foresientsignurl documenturl,u.foresientphotourl documentphotourl, ";
                    }
                    else
                    {
                        J1 += "u.foresientsignurl documenturl,u.foresientphotourl documentphotourl, ";
                    }

                    J1 += "v.username,v.printname,initcap(it.form_status) recentstatus, ";
                    J1 += "initcap(u.clpstatus) clpstatus,u.atparity,nvl(u.closure,0) closure,u.marital,initcap(u.marital) maritalhead,u.manager,initcap(u.manager) managerhead,u.clisubcargory, ";
                    // A scalar subquery may return at most one row, so more than one firmwindows
                    // row with winid '69' for a firm makes the whole query fail.
                    J1 += "(select w.window_seq from firmwindows w where w.firmnumber = u.firmnumber and w.winid = '69') ekycformseq,j.establishmentname, ";
                    J1 += "i.nationalcategory,i.position,i.pincode,i.address1 off_address1,i.address2 off_address2,i.address3 off_address3,i.cityname offcity,";
                    J1 += "i.statename offstate, i.countryname offcountry, i.riskcategory, k.uciprintname,k.resregno,k.permregno ";
                    // Every join from users is a left outer join, so a client still appears, with
                    // nulls, when any of these related rows is missing.
                    J1 += " from users u left outer join ecserieshead h on (u.ecserieshead = h.seriesno) ";
                    J1 += " left outer join ekycinfo i on (u.firmnumber = i.firmnumber and u.clientcode = i.clientcode) ";
                    J1 += " left outer join glinfo j on (u.firmnumber = j.firmnumber and u.clientcode = j.clientcode) ";
                    J1 += " left outer join users v on (u.br_code = v.loginid and u.firmnumber = v.firmnumber and v.clienttype = 'BRANCH') ";
                    J1 += " left outer join uciclients k on (u.firmnumber = k.firmnumber and u.clientcode = k.clientcode) ";
                    // The it subquery supplies recentstatus. It takes ekycclilog rows plus
                    // archived rows for clients no longer in users, ranks them newest first per
                    // client, and keeps rank 1.
                    J1 += " left outer join (select g.clientcode,g.clientname,g.ipvstatus,g.docfetchstatus,g.form_status,g.logdt from ";
                    J1 += "(select c.*,rank() over (partition by c.clientcode order by c.logdt desc) rnk from ";
                    J1 += "(select * from ekycclilog union (select a.* from ekycclilogarchive a left outer join users b on (a.firmnumber = b.firmnumber and a.clientcode = b.clientcode) where b.clientcode is null)) c  ";
                    J1 += ") g ";
                    J1 += "where g.rnk = 1 ";
                    J1 += ") it on (u.clientcode = it.clientcode) ";
                    // where 1 = 1 lets every filter begin with "and". J1 has no top-level ORDER
                    // BY, so AddFilter simply appends the filters here.
                    J1 += "where 1 = 1 ";

                    //Bankinfo
                    J2 = "";
                    // Returns one row per bank account of the client, with isedit always set to
                    // the constant 'N'.
                    J2 += "select b.mbankac,b.bankname,b.accountnumber,b.ifsccode,b.microcode,b.branchcode,b.branchname,b.branchofbank,b.branchadd1, ";
                    J2 += "b.branchadd2,b.branchadd3,b.branchcityname,b.respcode, ";
                    J2 += "b.defbank,'N' isedit,b.branchstate,b.branchcountry,b.branchpincode,b.swiftcode,b.IBAD branchseq from bankac b, users u ";
                    // The default bank (defbank = 1) sorts first, then the rest by mbankac.
                    // AddFilter inserts the user filters before this ORDER BY because it sits at
                    // parenthesis depth zero.
                    J2 += "where b.clientcode = u.clientcode and b.clienttype = 'USER' order by decode(nvl(b.defbank,0),1,1,2),b.mbankac";

                    //IMAGEVIEWER
                    J3 = "";

                    // Returns one row per user with image and upload indicators and the list of
                    // that client's open bklog entries.
                    J3 += "SELECT u.clientcode, ";
                    J3 += "       Decode(J.clientcode, '', 'N', 'Y')   AS noimage, ";
                    J3 += "       Decode(K.mupload, '', 45, 46) uploadmethod,b.itgfnumber ";
                    J3 += "FROM   users u, ";
                    J3 += "       (SELECT * ";
                    J3 += "        FROM   documents ";
                    J3 += "        WHERE  imagetype = 'Client Files' ";
                    J3 += "               AND documenttype = '0' ";
                    J3 += "        ) J, ";
                    J3 += "       (SELECT * ";
                    J3 += "        FROM   glnkinfo ";
                    J3 += "        WHERE  nlnktype = '34' ";
                    J3 += "        ) K, ";
                    // Joins the itgfnumber values of each client's bklog USER rows not marked
                    // bankclosed, comma separated in ascending order. A client therefore yields
                    // one row here however many entries it has.
                    J3 += " (select a.clientcode,listagg(a.itgfnumber,', ') within group (order by a.itgfnumber) itgfnumber from bklog a where a.clienttype = 'USER' and nvl(a.bankclosed,0) = 0 group by a.clientcode) b ";
                    // The (+) markers are Oracle outer joins, which keep users that have no
                    // document, link or bklog row.
                    J3 += "WHERE  u.clientcode = J.clientcode (+) ";
                    J3 += "       AND u.clientcode = K.nlnkcode (+) ";
                    J3 += "       AND u.clientcode = b.clientcode (+) ";

                    //AOM RAISED POA LOG
                    J4 = "";
                    // tab is 'B' when the verify log shows bankrowexists as 0 or has no matching
                    // row, and 'P' otherwise.
                    J4 += "select case when cv.bankrowexists = 0 or cv.bankrowexists is null then 'B' else 'P' end tab,cv.* from ";
                    // Ranks current and archived aomedit rows per client and document type by log
                    // time to the second, newest first. Rank 1 is kept further down.
                    J4 += "(select c.* from (select a.*,rank() over (partition by a.clientcode,a.mdocumenttype order by to_number(to_char(a.logdt,'yyyymmddhh24miss')) desc) rnk from ";
                    J4 += "(select * from aomedit union (select * from aomeditarchive)) a left outer join ";
                    // This left join, combined with "c.clientcode is null", drops every client and
                    // document-type pair that has a POA aomedit row with apprvstatus 1 and
                    // documenttype 0 or 1.
                    J4 += "(select  a.clientcode,a.mdocumenttype from (select b.clientcode,b.mdocumenttype from aomedit b ";
                    J4 += " where b.afrom = 'POA' and nvl(b.apprvstatus,0) = 1 and nvl(b.documenttype,0) in (0,1)) a left outer join";
                    J4 += "(select  d.* from (select c.*,rank() over (partition by c.clientcode,c.mdocumenttype,c.reasoncode order by to_number(to_char(c.logdt,'yyyymmddhh24miss')) desc) rnk from aomedit c";
                    J4 += ") d where d.rnk = 1 and nvl(d.adirectupld,0) = 0 and d.afrom = 'POA' and nvl(d.apprvstatus,0) = 1 ";
                    // The final join to users keeps only existing clients and provides the u alias
                    // the filters refer to. With no ORDER BY, the filters are appended at the end.
                    J4 += "and d.reasoncode in ('05','07','08','10','11','15','19','22')) b on (a.clientcode = b.clientcode and a.mdocumenttype = b.mdocumenttype)) c on (a.clientcode = c.clientcode and a.mdocumenttype = c.mdocumenttype) where c.clientcode is null) c where c.rnk = 1) aomedit left outer join usersverifylog cv on (aomedit.clientcode = cv.clientcode), users u where u.clientcode = aomedit.clientcode ";

                    //Statecode
                    J5 = "";
                    // users is joined with no condition, so the u filters only decide whether the
                    // state list comes back at all. distinct removes the copies the join makes,
                    // and the filters go in before ORDER BY.
                    J5 += "select distinct c.statecode,c.statename from statecode c, users u where 1 = 1 order by c.statename";

                    //DocumentType
                    J6 = "";
                    // Lists document types whose latest docupoalog entry for a USER client has
                    // openedit = 1. "Latest" is taken per client, type, screen and document name.
                    J6 += "select a.mdocumenttype,a.description from documenttype a, (select b.mdocumenttype,b.clientcode from (select g.* from (select c.*,rank() over (partition by c.clientcode,c.clienttype,c.documenttype,c.screenname,c.documentname order by c.logdt desc) rnk ";
                    J6 += "from docupoalog c ";
                    J6 += "where c.clienttype = 'USER') g ";
                    // The NOT EXISTS compares only mdocumenttype. A POA aomedit row for that type
                    // that is neither approved nor acknowledged, under any client, removes the
                    // type from the list.
                    J6 += "where g.rnk = 1 and nvl(g.openedit,0) = 1) b where not exists (select * from aomedit f ";
                    J6 += "where nvl(f.apprvstatus,0) = 0 and nvl(f.acknowledgement,0) = 0 and f.mdocumenttype = b.mdocumenttype and f.afrom = 'POA')) x, users u where a.mdocumenttype = x.mdocumenttype and x.clientcode = u.clientcode order by a.description";

                    //POA INFO
                    J7 = "";
                    // Returns one row per pending POA edit with flag columns, plus the
                    // holding-type description and the POA entity descriptions.
                    J7 += "SELECT prof.*, ";
                    J7 += "       h.holddesc, ";
                    J7 += "       i.description, ";
                    J7 += "       j.description type ";
                    J7 += "FROM   (SELECT p.firmnumber, ";
                    J7 += "                p.clientcode, ";
                    J7 += "                p.nomineeno, ";
                    J7 += "                p.nomineename, ";
                    J7 += "                Nvl(p.nomineeaddstatus, 0)                     nomineeaddstatus, ";
                    J7 += "                Nvl(p.valuecheckstatus, 0)                     valuecheckstatus, ";
                    J7 += "                Nvl(p.apprvstatus, 0)                          apprvstatus, ";
                    J7 += "                m.authappstatus, ";
                    J7 += "                m.poatype, ";
                    J7 += "                p.percentageholding, ";
                    J7 += "                m.poaname, ";
                    J7 += "                p.mholdingtype, ";
                    // proedit is summed over each group, using percentageholding and then 0 where
                    // proedit is null.
                    J7 += "                Sum(Nvl(proedit, Nvl(p.percentageholding, 0))) newpercentageholding, ";
                    // valuecheck_g is 'N' when the value check is done or the holding type is
                    // '31'. Otherwise it is 'Y' only when the holding floors above 0 and the POA
                    // authorisation status floors to 0. A holding of 0.5 floors to 0 and so gives
                    // 'N'.
                    J7 += "                CASE ";
                    J7 += "                  WHEN Nvl(p.valuecheckstatus, 0) = 1 THEN 'N' ";
                    J7 += "                  WHEN p.mholdingtype = '31' THEN 'N' ";
                    J7 += "                  WHEN Floor(Nvl(p.percentageholding, 0)) > 0 AND Floor(Nvl(m.authappstatus, 0)) = 0 THEN 'Y' ";
                    J7 += "                  ELSE 'N' ";
                    J7 += "                END                                            valuecheck_g, ";
                    // The next four flags each test the floored approval status, with null counted
                    // as 0. At 1 editing is off; values 2, 3 and 4 turn on payment, view-payment
                    // and view-approval respectively.
                    J7 += "                CASE ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 1 THEN 'N' ";
                    J7 += "                  ELSE 'Y' ";
                    J7 += "                END                                            proedit_g, ";
                    J7 += "                CASE ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 2 THEN 'Y' ";
                    J7 += "                  ELSE 'N' ";
                    J7 += "                END                                            payment_g, ";
                    J7 += "                CASE ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 3 THEN 'Y' ";
                    J7 += "                  ELSE 'N' ";
                    J7 += "                END                                            viewpayment_g, ";
                    J7 += "                CASE ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 4 THEN 'Y' ";
                    J7 += "                  ELSE 'N' ";
                    J7 += "                END                                            viewapproval_g, ";
                    J7 += "                p.jholdnoedit, ";
                    J7 += "                p.iscorporate, ";
                    J7 += "                p.percentageholding                            origpercentageholding, ";
                    J7 += "                Nvl(p.jholdnoedit, 0)                          currjholdnoedit, ";
                    // Gives 'NEW' whenever jholdnoedit is 1, 'OLD' when only the approval status
                    // is 2, and 'NEW' in all other cases.
                    J7 += "                CASE ";
                    J7 += "                  WHEN Nvl(p.jholdnoedit, 0) = 1 THEN 'NEW' ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 2 THEN 'OLD' ";
                    J7 += "                  ELSE 'NEW' ";
                    J7 += "                END                                            jholdagainstonline, ";
                    J7 += "                CASE ";
                    J7 += "                  WHEN Floor(Nvl(p.apprvstatus, 0)) = 1 THEN 'N' ";
                    J7 += "                  ELSE 'Y' ";
                    J7 += "                END                                            editable, ";
                    J7 += "                p.processdate                                  poaprossdate, ";
                    J7 += "                p.userid                                       poapuserid, ";
                    J7 += "                p.unit                                         poaunit, ";
                    J7 += "                p.apprvprocessdate                             apprvprocessdate, ";
                    J7 += "                p.apprvuserid                                  validapprvuserid, ";
                    J7 += "                p.apprvunit                                    apprvunit, ";
                    J7 += "                p.validated                                    validated, ";
                    J7 += "                p.validatedby                                  validatedby, ";
                    J7 += "                p.validateddate                                validateddate, ";
                    J7 += "                p.pobankholiday                                pobankholiday, ";
                    J7 += "                p.poval                                        paymentmemo, ";
                    J7 += "                m.processdate, ";
                    J7 += "                m.userid, ";
                    J7 += "                m.unit, ";
                    J7 += "                m.authappprocessdate, ";
                    J7 += "                m.authappuserid                                authappuserid, ";
                    J7 += "                m.authappunit                                  poaauthorizeunit, ";
                    J7 += "                m.authorized, ";
                    J7 += "                m.validated                                    poavalidated, ";
                    J7 += "                m.validatedby                                  poavalidateduser, ";
                    J7 += "                m.validateddate                                poavalidateddate, ";
                    J7 += "                Decode(p.apprvstatus, 0, 'POA SETUP', '')      status";
                    // p is the full poaedit row holding the highest poaedit number per firm,
                    // client and nominee among the qualifying edits below.
                    J7 += "         FROM     (SELECT p.* ";
                    J7 += "                    FROM   (SELECT proedit_1nd.firmnumber, proedit_1nd.clientcode, proedit_1nd.nomineeno, ";
                    J7 += "                                Max(proedit_1nd.poaedit) proedit ";
                    // First set: unapproved, not-yet-logged edits for the current firm whose
                    // freeze form is not EKYC, that have a poa row, and whose holding type is
                    // outside the listed codes.
                    J7 += "                            FROM   (SELECT proedit_1.* ";
                    J7 += "                                    FROM   poaedit proedit_1 ";
                    J7 += "                                           LEFT OUTER JOIN poa poa_1 ";
                    J7 += "                                             ON ( proedit_1.firmnumber = poa_1.firmnumber ";
                    J7 += "                                                  AND proedit_1.clientcode = poa_1.clientcode ";
                    J7 += "                                                  AND proedit_1.nomineeno = poa_1.nomineeno ) ";
                    J7 += "                                    WHERE  ( proedit_1.apprvstatus = 0 ) ";
                    J7 += "                                           AND ( Nvl(proedit_1.logdone, 0) = 0 ) ";
                    // Single quotes in the firm number are doubled so the value stays inside the
                    // SQL literal. The same is done for every filter value below.
                    J7 += "                                           AND ( proedit_1.firmnumber = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' ) ";
                    J7 += "                                           AND ( proedit_1.freezeformcode <> 'EKYC' ) ";
                    J7 += "                                           AND ( poa_1.clientcode IS NOT NULL ) ";
                    J7 += "                                           AND ( proedit_1.holdingtype NOT IN ( '31', '33', '34', '35' ) ) ";
                    J7 += "                                    UNION ";
                    // Second set: unapproved edits already logged whose approval date is no later
                    // than the firm's latest validated, uncancelled performclosingwindows entry
                    // for one of the three window ids. If no such entry exists, the max is null
                    // and no row of this set qualifies.
                    J7 += "                                    SELECT proedit_2.* ";
                    J7 += "                                    FROM   poaedit proedit_2 ";
                    J7 += "                                    WHERE  ( proedit_2.firmnumber = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' ) ";
                    J7 += "                                           AND ( proedit_2.apprvstatus = 0 ) ";
                    J7 += "                                           AND ( Nvl(proedit_2.logdone, 0) = 1 ) ";
                    J7 += "                                           AND ( proedit_2.apprvdate <= (SELECT Max(logdt) ";
                    J7 += "                                                                         FROM   performclosingwindows ";
                    J7 += "                                                                         WHERE  ( firmnumber = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' ) ";
                    J7 += "                                                                                AND ( winid = '107' ";
                    J7 += "                                                                                       OR winid = '309' ";
                    J7 += "                                                                                       OR winid = '311' ) ";
                    J7 += "                                                                                AND ( validated = 1 ";
                    J7 += "                                                                                       AND ( cancelled <> 1 ";
                    J7 += "                                                                                              OR cancelled IS NULL ) ))) ) proedit_1nd ";
                    // Grouping picks the highest poaedit per nominee. Joining back to poaedit on
                    // that number then recovers the row's other columns.
                    J7 += "                            GROUP  BY proedit_1nd.firmnumber, proedit_1nd.clientcode, proedit_1nd.nomineeno) proedit_2nd, ";
                    J7 += "                           poaedit p ";
                    J7 += "                    WHERE  ( p.firmnumber = proedit_2nd.firmnumber AND p.clientcode = proedit_2nd.clientcode AND p.nomineeno = proedit_2nd.nomineeno ) ";
                    J7 += "                           AND ( p.poaedit = proedit_2nd.proedit ) ";
                    J7 += "                           AND ( p.firmnumber = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' )) p ";
                    // Although this is a left outer join, the conditions on m.poaedit and
                    // m.poatype below keep only edits with a matching poa row that has a POA type.
                    J7 += "                LEFT OUTER JOIN poa m ";
                    J7 += "                             ON ( p.firmnumber = m.firmnumber ";
                    J7 += "                                  AND p.clientcode = m.clientcode ";
                    J7 += "                                  AND p.nomineeno = m.nomineeno ) ";
                    J7 += "         WHERE    ( p.firmnumber = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' ) ";
                    J7 += "                  AND ( p.poaedit = m.poaedit ) ";
                    J7 += "                  AND ( m.poatype IS NOT NULL )";

                    J7 += "         GROUP BY p.firmnumber, ";
                    J7 += "                  p.clientcode, ";
                    J7 += "                  p.nomineeno, ";
                    J7 += "                  p.nomineename, ";
                    J7 += "                  p.nomineeaddstatus, ";
                    J7 += "                  p.valuecheckstatus, ";
                    J7 += "                  p.apprvstatus, ";
                    J7 += "                  m.authappstatus, ";
                    J7 += "                  m.poatype, ";
                    J7 += "                  p.percentageholding, ";
                    J7 += "                  m.poaname, ";
                    J7 += "                  p.mholdingtype, ";
                    J7 += "                  p.jholdnoedit, ";
                    J7 += "                  p.iscorporate, ";
                    J7 += "                  p.processdate, ";
                    J7 += "                  p.userid, ";
                    J7 += "                  p.unit, ";
                    J7 += "                  p.apprvprocessdate, ";
                    J7 += "                  p.apprvuserid, ";
                    J7 += "                  p.apprvunit, ";
                    J7 += "                  p.validated, ";
                    J7 += "                  p.validatedby, ";
                    J7 += "                  p.validateddate, ";
                    J7 += "                  p.pobankholiday, ";
                    J7 += "                  p.poval, ";
                    J7 += "                  m.authorized, ";
                    J7 += "                  m.processdate, ";
                    J7 += "                  m.userid, ";
                    J7 += "                  m.unit, ";
                    J7 += "                  m.authappprocessdate, ";
                    J7 += "                  m.authappuserid, ";
                    J7 += "                  m.authappunit, ";
                    J7 += "                  m.authorized, ";
                    J7 += "                  m.validated, ";
                    J7 += "                  m.validatedby, ";
                    J7 += "                  m.validateddate) prof";
                    // Lookups add the holding-type description, the EPOA entity description and,
                    // through its genericmasterid, the SPOA description as the column type.
                    J7 += "       LEFT OUTER JOIN holdtype h ";
                    J7 += "                    ON prof.mholdingtype = h.holdcode ";
                    J7 += "       LEFT OUTER JOIN entitytype i ";
                    J7 += "                    ON prof.poatype = i.entityid ";
                    J7 += "                       AND i.entitytype = 'EPOA' ";
                    J7 += "       LEFT OUTER JOIN entitytype j ";
                    J7 += "                    ON j.entityid = i.genericmasterid ";
                    J7 += "                       AND j.entitytype = 'SPOA' ";
                    // The inner join to users provides the u alias for the filters. Because ORDER
                    // BY h.holddesc ends the query at depth zero, every later filter is inserted
                    // before it.
                    J7 += "       INNER JOIN users u ON u.clientcode = prof.clientcode WHERE 1 = 1 ORDER BY h.holddesc ";
                    // Only nominee numbers 1 to 3 narrow the result. The default 0, or any other
                    // value, returns all nominees.
                    if (tnNomineeno == 1 || tnNomineeno == 2 || tnNomineeno == 3)
                    {
                        J7 = AddFilter(J7, "       AND prof.nomineeno = " + tnNomineeno.ToString());
                    }

                    // With tnoption 0, i runs from 1 to 7 and each query fills its own table.
                    // Otherwise i is forced to tnoption and the loop exits after one pass.
                    for (int i = 1; i <= 7; i++)
                    {
                        if (tnoption != 0)
                        {
                            i = tnoption;
                        }

                        switch (i)
                        {
                            case 1:
                                lcQuery = J1;
                                break;
                            case 2:
                                lcQuery = J2;
                                break;
                            case 3:
                                lcQuery = J3;
                                break;
                            case 4:
                                lcQuery = J4;
                                break;
                            case 5:
                                lcQuery = J5;
                                break;
                            case 6:
                                lcQuery = J6;
                                break;
                            case 7:
                                lcQuery = J7;
                                break;
                            default:
                                break;
                        }

                        // Filters are added in form, client, status order, and all compare columns
                        // of the users row u. Each goes before the query's top-level ORDER BY if
                        // there is one, otherwise at the end.
                        if (!string.IsNullOrWhiteSpace(tcFormcode))
                        {
                            lcQuery = AddFilter(lcQuery, " and u.formcode = '" + tcFormcode.Replace("'", "''") + "'");
                        }
                        if (!string.IsNullOrWhiteSpace(tcUserid))
                        {
                            lcQuery = AddFilter(lcQuery, " and u.clientcode = '" + tcUserid.Replace("'", "''") + "'");
                        }
                        if (!string.IsNullOrWhiteSpace(tcClientstatus))
                        {
                            lcQuery = AddFilter(lcQuery, " and u.clpstatus = '" + tcClientstatus.Replace("'", "''") + "'");
                        }


                        DataTable dt1 = new DataTable();
                        // The single chosen query fills one table at index 0.
                        if (tnoption != 0)
                        {
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                            int lnRowcount = loLdcommon.moDataadapter.Fill(dt1);                            
                            myEkyc.Tables.Add(dt1);
                            // Option 7 also returns a second table, named ClientReActivateStatus,
                            // at index 1.
                            if (tnoption == 7)
                            {
                                dt1 = new DataTable();
                                dt1.TableName = "ClientReActivateStatus";
                                // Uses the same latest-aomedit shape as J4, wrapped in d so that
                                // update_status from the verify log can be tested. Rows are kept
                                // only when update_status is set.
                                lcQuery = "select d.* from (select case when cv.bankrowexists = 0 or cv.bankrowexists is null then 'B' else 'P' end tab,cv.* from (";
                                lcQuery += "select c.* from (select a.*,rank() over (partition by a.clientcode,a.mdocumenttype order by to_number(to_char(a.logdt,'yyyymmddhh24miss')) desc) rnk from ";
                                lcQuery += "(select * from aomedit union (select * from aomeditarchive)) a left outer join ";
                                lcQuery += "(select  a.clientcode,a.mdocumenttype from (select b.clientcode,b.mdocumenttype from aomedit b ";
                                lcQuery += " where b.afrom = 'POA' and nvl(b.apprvstatus,0) = 1 and nvl(b.documenttype,0) in (0,1)) a left outer join";
                                lcQuery += "(select  d.* from (select c.*,rank() over (partition by c.clientcode,c.mdocumenttype,c.reasoncode order by to_number(to_char(c.logdt,'yyyymmddhh24miss')) desc) rnk from aomedit c";
                                lcQuery += ") d where d.rnk = 1 and nvl(d.adirectupld,0) = 0 and d.afrom = 'POA' and nvl(d.apprvstatus,0) = 1 ";
                                lcQuery += "and d.reasoncode = '03') b on (a.clientcode = b.clientcode and a.mdocumenttype = b.mdocumenttype)) c on (a.clientcode = c.clientcode and a.mdocumenttype = c.mdocumenttype) where c.clientcode is null) c where c.rnk = 1) aomedit left outer join usersverifylog cv on (aomedit.clientcode = cv.clientcode)) d, users u ";
                                lcQuery += "where d.clientcode = u.clientcode and update_status is not null ";
                                // This query has no ORDER BY, so the filters are appended directly
                                // instead of through AddFilter.
                                if (!string.IsNullOrWhiteSpace(tcFormcode))
                                {
                                    lcQuery = lcQuery + " and u.formcode = '" + tcFormcode.Replace("'", "''") + "'";
                                }
                                if (!string.IsNullOrWhiteSpace(tcUserid))
                                {
                                    lcQuery = lcQuery + " and u.clientcode = '" + tcUserid.Replace("'", "''") + "'";
                                }
                                if (!string.IsNullOrWhiteSpace(tcClientstatus))
                                {
                                    lcQuery = lcQuery + " and u.clpstatus = '" + tcClientstatus.Replace("'", "''") + "'";
                                }
                                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                                    loLdcommon.moDataadapter.Fill(dt1);
                                    myEkyc.Tables.Add(dt1);
                             }
                            // Leaves the loop after the single requested query.
                            break;
                        }
                        else
                        {
                            // Table i - 1 receives query i, so callers can rely on positions 0 to
                            // 6.
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                            dt1 = new DataTable();
                            int lnRowcount = loLdcommon.moDataadapter.Fill(dt1);
                            myEkyc.Tables.Add(dt1);

                        }

                    }
                }

                // The connection is closed on success too, so the caller must reopen it before the
                // next call.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return myEkyc;
            }
            catch (Exception err)
            {
                int linenum = 0;
                if (Regex.IsMatch(err.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(err.StackTrace, @":line \d+$").Index > 0)
                        int.TryParse(err.StackTrace.Substring(err.StackTrace.LastIndexOf(":line ") + 6), out linenum);
                }
                // The message names this method and the parsed line, so a caller that gets null
                // can show where it failed.
                loLdcommon.gcErrormessage = "Error: " + err.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number: " + linenum.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcQuery holds the last statement built, so the log records which query was
                // running. The user id and the login IP address are joined into one field.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }

        }
        #endregion

        /// <summary>Adds a condition to a query, before its closing ORDER BY if it has one.</summary>
        private static string AddFilter(string tcQuery, string tcFilter)
        {
            // lnOrderby stays -1 when there is no top-level ORDER BY. When there are several, the
            // last one found wins.
            int lnDepth = 0, lnOrderby = -1;
            for (int i = 0; i < tcQuery.Length; i++)
            {
                // Parentheses track nesting, so clauses such as "over (partition by ... order by
                // ...)" or an ORDER BY inside a subquery are skipped. A match needs single spaces
                // on both sides and ignores case, so " ORDER BY " in J7 counts.
                if (tcQuery[i] == '(') lnDepth++;
                else if (tcQuery[i] == ')') lnDepth--;
                else if (lnDepth == 0 && string.Compare(tcQuery, i, " order by ", 0, 10, StringComparison.OrdinalIgnoreCase) == 0) lnOrderby = i;
            }
            // For "... where 1 = 1 order by c.statename" and the filter " and u.clientcode = 'X'",
            // the result is "... where 1 = 1 and u.clientcode = 'X' order by c.statename". With no
            // match, the filter is appended.
            return lnOrderby < 0 ? tcQuery + tcFilter : tcQuery.Insert(lnOrderby, tcFilter);
        }

        #region Updateformstatus
        /// <summary>
        /// Sets the FORM_STATUS of one form when tnAngleselection is 2 and returns "Success". On
        /// failure it returns null with the reason in gcErrormessage.
        /// </summary>
        public string Updateformstatus(Ldcommon.ldclasslibrary loLdcommon, int tnAngleselection, string tcFormcode, string tcStatus)
        {
            string lcQuery = string.Empty;
            OracleTransaction oraTrans = null;
            // Returns null without closing anything when the caller's connection is not open.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database connection not open";
                return null;
            }

            try
            {
                // Each validation message is collected with a leading "~", so several problems are
                // reported together.
                string vcBackupTrans = string.Empty;
                if (String.IsNullOrWhiteSpace(tcFormcode))
                {
                    vcBackupTrans += "~formcode is blank";
                }

                if (String.IsNullOrWhiteSpace(tcStatus))
                {
                    vcBackupTrans += "~Status is blank";
                }
                else
                {
                    // The trimmed status must exactly match one of five codes, case included. For
                    // example, lower-case "raised" is rejected even though the update would
                    // upper-case it.
                    if (tcStatus.Trim() != "RAISED")
                    {
                        if (tcStatus.Trim() != "REQUEST")
                        {
                            if (tcStatus.Trim() != "PENDNG")
                            {
                                if (tcStatus.Trim() != "PENDIG")
                                {
                                    if (tcStatus.Trim() != "APPRVD")
                                    {
                                        vcBackupTrans += "~Status is not valid";
                                    }
                                }
                            }
                        }
                    }
                }
                // TrimStart drops only the leading separator. A blank form code and a blank status
                // give "Error: formcode is blank~Status is blank".
                if (!String.IsNullOrWhiteSpace(vcBackupTrans))
                {
                    loLdcommon.gcErrormessage = "Error: " + vcBackupTrans.TrimStart('~');
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The command is bound to a transaction, so the update is committed or rolled back
                // as a unit.
                OracleCommand oraComm = loLdcommon.gcConn.CreateCommand();
                oraTrans = loLdcommon.gcConn.BeginTransaction();
                oraComm.Transaction = oraTrans;

                // For any other angle selection no statement runs, the empty transaction is
                // committed, and "Success" is still returned.
                if (tnAngleselection == 2)
                {
                    // The stored value is the trimmed, upper-cased status.
                    lcQuery = " update FORMSTATUS set FORM_STATUS = '" + tcStatus.ToUpper().Trim() + "'";
                    // Only APPRVD also stamps APPRVDATE with the database time.
                    if (tcStatus.ToUpper().Trim() == "APPRVD")
                    {
                        lcQuery += ",APPRVDATE = sysdate ";
                    }

                    lcQuery = lcQuery + " where formcode = '" + tcFormcode.Replace("'", "''") + "'";
                    oraComm.CommandText = lcQuery;
                    oraComm.CommandType = CommandType.Text;
                    oraComm.BindByName = true;
                    oraComm.ArrayBindCount = 0;
                    // The affected row count is not checked, so a form code that matches no row
                    // also ends in "Success".
                    int lnRowcount = oraComm.ExecuteNonQuery();
                }

                oraTrans.Commit();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return "Success";
            }
            catch (Exception err)
            {
                int linenum = 0;
                if (Regex.IsMatch(err.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(err.StackTrace, @":line \d+$").Index > 0)
                        int.TryParse(err.StackTrace.Substring(err.StackTrace.LastIndexOf(":line ") + 6), out linenum);
                }
                // oraTrans is null when the failure came before BeginTransaction, so a rollback
                // happens only for a transaction that was started.
                if (oraTrans != null)
                {
                    oraTrans.Rollback();
                }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // This message keeps the method name and line on the same line as the error text,
                // with no line break between them.
                loLdcommon.gcErrormessage = "Error: " + err.Message + " Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number: " + linenum.ToString();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }
        }
        #endregion


        #region GetAddresstype
        /// <summary>
        /// Returns the code, description, type and title rows of two payment-mode tables as one
        /// DataTable. On failure it returns null with the reason in gcErrormessage.
        /// </summary>
        public DataTable getAddresstype(Ldcommon.ldclasslibrary loLdcommon, bool lbCalledfromccm = false)
        {
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database connection not open";
                return null;
            }

            // A 32-bit process on a 64-bit operating system is refused, and the connection closed,
            // unless lbCalledfromccm is true. A 64-bit process, or a 32-bit operating system,
            // passes.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    if (!lbCalledfromccm)
                    {
                        loLdcommon.gcErrormessage = "Application is not compatible with present environment";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
            }

            string lcSqlcmd = string.Empty;
            DataTable dt = new DataTable();
            try
            {
                // UNION ALL keeps rows that appear in both tables and takes its column names from
                // the first SELECT. Both tables must supply these four columns with compatible
                // types.
                lcSqlcmd = "SELECT CODE,";
                lcSqlcmd += "    DESCRIPTION,";
                lcSqlcmd += "    TYPE,";
                lcSqlcmd += "    TITLE";
                lcSqlcmd += " FROM PAYINCHANNELS";

                lcSqlcmd += " UNION ALL";

                lcSqlcmd += " SELECT CODE,";
                lcSqlcmd += "    DESCRIPTION,";
                lcSqlcmd += "    TYPE,";
                lcSqlcmd += "    TITLE";
                lcSqlcmd += " FROM EXPRESS_PAYMENTMODES";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dt);

                // An empty result counts as failure: the method returns null with "Details could
                // not be fetched".
                if (dt.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "Details could not be fetched";
                    return null;
                }
                // On success gcErrormessage holds "Success" followed directly by the row count, so
                // 12 rows give "Success12".
                loLdcommon.gcErrormessage = "Success" + dt.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return dt;
            }
            catch (Exception err)
            {
                int linenum = 0;
                if (Regex.IsMatch(err.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(err.StackTrace, @":line \d+$").Index > 0)
                        int.TryParse(err.StackTrace.Substring(err.StackTrace.LastIndexOf(":line ") + 6), out linenum);
                }
                // Uses the same stack-trace line parsing and message layout as getEkycData. The
                // union statement goes to the error log alongside the firm and the joined user id
                // and IP address.
                loLdcommon.gcErrormessage = "Error: " + err.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number: " + linenum.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlcmd);
                return null;
            }
        }
        #endregion
    } // public class Ekyc
}
