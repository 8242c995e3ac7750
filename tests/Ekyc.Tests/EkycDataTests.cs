/*
 * Tests getEkycData, which returns one application's data as a DataSet whose tables depend on an
 * option number, and Updateformstatus. Application seeds a client, a branch user "B" + u and rows
 * in many linked tables for one firm and form code. It first empties the shared lookup tables
 * (state codes, series heads, hold types, document types, entity types), so these tests assume
 * they run one at a time. Option 0 with a form code returns seven tables whose derived columns are
 * checked one by one. Option 7 reads the nominee set by client or by form and adds a reactivation
 * table. Other cases cover empty results, an unopened connection and status validation.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Reading an application's sets and setting its status (src/Ekyc/Ekyc.EkycData.cs).</summary>
    public class EkycDataTests
    {
        private readonly string u = Db.Unique(6);

        /// <summary>
        /// The branch's users row and its bank row share the firm but not the client code, so a set
        /// filtered to the client must leave them out. The two log rows are one and two days old;
        /// the newer one, APPROVED, is the recent status.
        /// </summary>
        private void Application(string client, string form, string firm)
        {
            Db.Run(new[]
            {
                "delete from statecode",
                "insert into statecode values ('29', 'KARNATAKA')",
                "insert into statecode values ('27', 'MAHARASHTRA')",
                "delete from ecserieshead", "delete from holdtype", "delete from documenttype",
                "insert into ecserieshead values (7, 'KYC')",
                "insert into users (firmnumber, clientcode, formcode, clienttype, br_code, ecserieshead, serialnume, firstname, lastname, dateofbirth, verifymonth, clpstatus, dematservice) "
                    + "values (:firm, :client, :form, 'USER', :br, 7, 42, 'ASHA', 'RAO', to_date('01/01/1990','dd/mm/yyyy'), 0, 'ACTIVE', 1)",
                "insert into users (firmnumber, clientcode, clienttype, loginid, username, printname) values (:firm, :br, 'BRANCH', :br, 'MYSURU', 'MYSURU BRANCH')",
                "insert into ekycinfo (firmnumber, clientcode, clientsincome, cityname) values (:firm, :client, 500000, 'MYSURU')",
                "insert into glinfo values (:firm, :client, 'ASHA TRADERS')",
                "insert into uciclients (firmnumber, clientcode, uciprintname) values (:firm, :client, 'ASHA RAO')",
                "insert into ekycclilog (firmnumber, clientcode, form_status, logdt) values (:firm, :client, 'PENDING', sysdate - 2)",
                "insert into ekycclilog (firmnumber, clientcode, form_status, logdt) values (:firm, :client, 'APPROVED', sysdate - 1)",
                "insert into performclosing values (:firm, :client, '6501', to_date('02/03/2026 10:20:30','dd/mm/yyyy hh24:mi:ss'))",
                "insert into firmwindows values (:firm, '69', 3)",
                "insert into bankac (clientcode, clienttype, mbankac, bankname, defbank) values (:client, 'USER', 1, 'SECOND BANK', 0)",
                "insert into bankac (clientcode, clienttype, mbankac, bankname, defbank) values (:client, 'USER', 2, 'DEFAULT BANK', 1)",
                "insert into bankac (clientcode, clienttype, mbankac, bankname, defbank) values (:br, 'USER', 3, 'OTHER CLIENT BANK', 1)",
                "insert into documents values (:client, 'Client Files', '0')",
                "insert into bklog values (:client, 'USER', 'IT2', 0)",
                "insert into bklog values (:client, 'USER', 'IT1', 0)",
                "insert into aomedit (clientcode, mdocumenttype, afrom, apprvstatus, acknowledgement, logdt) values (:client, 'D1', 'KYC', 0, 1, sysdate)",
                "insert into usersverifylog values (:client, 0, 'REACTIVATE')",
                "insert into documenttype values ('D1', 'PAN CARD')",
                "insert into docupoalog (clientcode, clienttype, documenttype, mdocumenttype, screenname, documentname, openedit, logdt) values (:client, 'USER', 'P', 'D1', 'KYC', 'PAN', 1, sysdate)",
                "insert into poaedit (poaedit, firmnumber, clientcode, nomineeno, nomineename, apprvstatus, logdone, freezeformcode, holdingtype, mholdingtype, percentageholding) "
                    + "values (9, :firm, :client, 1, 'MEERA RAO', 0, 0, 'WEB', '27', '27', 100)",
                "insert into poa (poaedit, firmnumber, clientcode, nomineeno, poatype, authappstatus) values (9, :firm, :client, 1, 3, 0)",
                "insert into holdtype values ('27', 'SOLE')",
                "delete from entitytype",
                "insert into entitytype values (3, 'EPOA', 5, 'DDPI')",
                "insert into entitytype values (5, 'SPOA', null, 'SPECIAL')",
            }, "firm", firm, "client", client, "form", form, "br", "B" + u);
        }

        [Fact]
        public void Every_set_of_one_application_comes_filtered_to_its_form()
        {
            string client = "C" + u, form = u;
            Application(client, form, "F" + u);
            var lo = Db.Open();
            lo.gcFirmnumber = "F" + u;

            // Option 0 with only a form code selects every set of that application.
            DataSet sets = new Ekyc().getEkycData(lo, 2, 0, "", "", form);
            Assert.True(sets != null, lo.gcErrormessage);
            Assert.Equal(7, sets.Tables.Count);

            DataRow j1 = sets.Tables[0].Rows.Cast<DataRow>().Single();
            // The id joins series head 7's name "KYC" with serial 42 padded to four digits, giving
            // "KYC0042".
            Assert.Equal("KYC0042", j1["CLIENTID"]);
            Assert.Equal("Approved", j1["RECENTSTATUS"]);
            // The birth date makes the client an adult, so ISMINOR is "N"; dematservice 1 reads
            // back as "Y".
            Assert.Equal("N", j1["ISMINOR"]);
            Assert.Equal("Y", j1["DEMATSERVICE"]);
            // The closing timestamp from performclosing comes back with slashes between hour,
            // minute and second.
            Assert.Equal("02-Mar-2026 10/20/30", j1["CLOSINGDATE"]);
            // The first word of the branch user's print name, taken through the client's branch
            // code.
            Assert.Equal("MYSURU", j1["PRINTNAME"].ToString().Split(' ')[0]);
            // Read from the firm's firmwindows row, whose last column is 3.
            Assert.Equal("3", j1["EKYCFORMSEQ"].ToString());

            // The bank flagged defbank 1 comes first; the branch's bank, also a default, is
            // excluded because it belongs to another code.
            Assert.Equal(new[] { "DEFAULT BANK", "SECOND BANK" }, Db.Column(sets.Tables[1], "BANKNAME"));
            DataRow j3 = sets.Tables[2].Rows.Cast<DataRow>().Single();
            Assert.Equal("Y", j3["NOIMAGE"]);
            Assert.Equal("45", j3["UPLOADMETHOD"].ToString());
            // The two bklog codes were inserted as IT2 then IT1 and come back sorted and joined
            // with ", ".
            Assert.Equal("IT1, IT2", j3["ITGFNUMBER"]);
            Assert.Equal("B", sets.Tables[3].Rows.Cast<DataRow>().Single()["TAB"]);
            // Both state rows come back, ordered by state code.
            Assert.Equal(new[] { "KARNATAKA", "MAHARASHTRA" }, Db.Column(sets.Tables[4], "STATENAME"));
            // The description is looked up from document type D1.
            Assert.Equal(new[] { "PAN CARD" }, Db.Column(sets.Tables[5], "DESCRIPTION"));
            DataRow j7 = sets.Tables[6].Rows.Cast<DataRow>().Single();
            Assert.Equal("MEERA RAO", j7["NOMINEENAME"]);
            // The nominee's holding type '27' resolves through holdtype to its description.
            Assert.Equal("SOLE", j7["HOLDDESC"]);
            Assert.Equal("Y", j7["VALUECHECK_G"]);
            // poa type 3 selects entity type 3, whose description fills DESCRIPTION; its third
            // column, 5, points to entity type 5, whose description fills TYPE.
            Assert.Equal("DDPI", j7["DESCRIPTION"]);
            Assert.Equal("SPECIAL", j7["TYPE"]);

            // An unknown form code still returns a DataSet; its bank table is just empty.
            Assert.Empty(new Ekyc().getEkycData(Db.Open(), 2, 0, "", "", "NO" + u).Tables[1].Rows);
        }

        [Fact]
        public void One_set_by_its_option_and_the_reactivation_status_with_the_seventh()
        {
            string client = "C" + u;
            Application(client, u, "F" + u);

            var lo = Db.Open();
            lo.gcFirmnumber = "F" + u;
            // Option 7 with a client code and status returns the nominee set and adds a table
            // named ClientReActivateStatus, read from usersverifylog.
            DataSet poa = new Ekyc().getEkycData(lo, 2, 7, client, "ACTIVE", "", 1);
            Assert.True(poa != null, lo.gcErrormessage);
            Assert.Equal(new[] { "MEERA RAO" }, Db.Column(poa.Tables[0], "NOMINEENAME"));
            Assert.Equal(new[] { "REACTIVATE" }, Db.Column(poa.Tables["ClientReActivateStatus"], "UPDATE_STATUS"));

            lo = Db.Open();
            lo.gcFirmnumber = "F" + u;
            // The same call with 2 as the last argument instead of 1 returns no nominee rows.
            Assert.Empty(new Ekyc().getEkycData(lo, 2, 7, client, "ACTIVE", "", 2).Tables[0].Rows);

            // The client was seeded ACTIVE; asking option 2 for CLOSED yields exactly one table
            // with no rows.
            DataSet bank = new Ekyc().getEkycData(Db.Open(), 2, 2, client, "CLOSED", "");
            Assert.Single(bank.Tables);
            Assert.Empty(bank.Tables[0].Rows);

            // The context's connection is never opened, so the call returns null instead of
            // opening it itself.
            lo = new Ldcommon.ldclasslibrary(Db.Connectionstring);
            Assert.Null(new Ekyc().getEkycData(lo, 2, 0, "", "", u));
            Assert.Equal("Database connection not open", lo.gcErrormessage);
        }

        [Fact]
        public void Each_application_of_a_firm_reads_its_own_latest_nominee()
        {
            // A second application, "D" + u, uses its client code as its form code and has its own
            // nominee with poa type 0, in the same firm.
            Application("C" + u, u, "F" + u);
            Db.Run(new[]
            {
                "insert into users (firmnumber, clientcode, formcode, clienttype) values (:firm, :client, :client, 'USER')",
                "insert into poaedit (poaedit, firmnumber, clientcode, nomineeno, nomineename, apprvstatus, logdone, freezeformcode, holdingtype, mholdingtype, percentageholding) "
                    + "values (10, :firm, :client, 1, 'RAVI RAO', 0, 0, 'WEB', '27', '27', 100)",
                "insert into poa (poaedit, firmnumber, clientcode, nomineeno, poatype, authappstatus) values (10, :firm, :client, 1, 0, 0)",
            }, "firm", "F" + u, "client", "D" + u);

            foreach (var application in new[] { new[] { u, "MEERA RAO" }, new[] { "D" + u, "RAVI RAO" } })
            {
                var lo = Db.Open();
                lo.gcFirmnumber = "F" + u;
                // Each form code must read its own nominee only, not the other application's.
                DataSet poa = new Ekyc().getEkycData(lo, 2, 7, "", "", application[0]);
                Assert.True(poa != null, lo.gcErrormessage);
                Assert.Equal(new[] { application[1] }, Db.Column(poa.Tables[0], "NOMINEENAME"));
            }
        }

        [Fact]
        public void The_form_status_takes_only_the_known_statuses()
        {
            // Seeds a form in status RAISED for the update to change.
            Db.Run("insert into formstatus (formcode, form_status) values (:u, 'RAISED')", "u", u);

            var lo = Db.Open();
            // A known status returns "Success", sets the approval date, and leaves the context's
            // connection closed.
            Assert.Equal("Success", new Ekyc().Updateformstatus(lo, 2, u, "APPRVD"));
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);
            DataTable stored = Db.Read("select form_status, apprvdate from formstatus where formcode = :u", "u", u);
            Assert.Equal("APPRVD", stored.Rows[0]["FORM_STATUS"]);
            Assert.NotEqual(System.DBNull.Value, stored.Rows[0]["APPRVDATE"]);

            lo = Db.Open();
            // An unknown status gives null and an error without writing.
            Assert.Null(new Ekyc().Updateformstatus(lo, 2, u, "DONE"));
            Assert.Equal("Error: Status is not valid", lo.gcErrormessage);
            lo = Db.Open();
            // With both values blank, both problems are reported in one message joined by "~".
            Assert.Null(new Ekyc().Updateformstatus(lo, 2, "", ""));
            Assert.Equal("Error: formcode is blank~Status is blank", lo.gcErrormessage);
        }
    }
}
