/*
 * Runs the Ekyc look-ups that read firm settings and masters: API settings, DP fees, e-sign
 * status, CDSL pincode checks, nominee proofs and help, and duplicate DP accounts. Each test seeds
 * rows keyed on the per-instance code u so it reads back only its own data. The exception is where
 * a whole master is emptied first. Each test then checks both the returned table and the message
 * left in gcErrormessage.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Look-ups whose SQL is in StringTable: src/Ekyc/Ekyc.DigioBankCheck.cs, Ekyc.Lookups.cs, Ekyc.StampPdf.cs.</summary>
    public class StringTableLookupTests
    {
        private readonly string u = Db.Unique(6);

        [Fact]
        public void Web_service_settings_of_the_firm_are_read_under_every_caller_s_names()
        {
            // CODEDESC is stored with spaces on both sides and is read back trimmed.
            Db.Run("insert into ekycapisettings (firmnumber, codedesc, question, answer, c_digiosa, c_digiosam, c_digioak, c_digiourl, kycurl, client_id, apikey, baseurl, valid_validateprodresponseurl) "
                + "values (:u, ' http://127.0.0.1/pennydrop ', 'user', 'secret', 'salt', 'http://127.0.0.1/pan', 'authkey', 'http://127.0.0.1/', 'http://127.0.0.1/kyc', 'client', 'key', 'http://127.0.0.1/back', 'http://127.0.0.1/resp')", "u", u);

            var lo = Db.Open();
            lo.gcFirmnumber = u;
            DataTable settings = new Ekyc().getDigiodetails(lo);
            DataRow row = settings.Rows.Cast<DataRow>().Single();
            Assert.Equal("http://127.0.0.1/pennydrop", row["CODEDESC"]);
            Assert.Equal("user", row["QUESTION"]);
            Assert.Equal("http://127.0.0.1/kyc", row["KYCURL"]);
            // This column comes back under its mixed-case name rather than in upper case.
            Assert.Equal("http://127.0.0.1/resp", row["valid_validateProdResponseURL"]);
            Assert.Equal("OK", lo.gcErrormessage);
            lo.gcConn.Close();

            // A null kycurl alone makes the read fail with its own message, and the connection is
            // closed afterwards.
            Db.Run("update ekycapisettings set kycurl = null where firmnumber = :u", "u", u);
            lo = Db.Open();
            lo.gcFirmnumber = u;
            Assert.Null(new Ekyc().getDigiodetails(lo));
            Assert.Equal("Digio KYC URL is not configured", lo.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);

            lo = Db.Open();
            // A firm with no settings row gives a separate message.
            lo.gcFirmnumber = "NO" + u;
            Assert.Null(new Ekyc().getDigiodetails(lo));
            Assert.Equal("Digio configuration not found", lo.gcErrormessage);
        }

        [Fact]
        public void DP_fees_in_force_today_for_each_depository()
        {
            // The firm number comes from u's hash and stays below 100000, so int.Parse accepts it.
            string firm = (System.Math.Abs(u.GetHashCode()) % 100000).ToString();
            // AMC is open-ended from 30 days ago, OLD ended 60 days ago, and ACO spans today. Only
            // ACO and AMC are in force.
            Db.Run(new[]
            {
                "insert into cdslfeesmaster (dpfirm, feescode, feesdescription, feesamount, fromdate, todate) values (:f, 'AMC', 'ANNUAL', 300, sysdate - 30, null)",
                "insert into cdslfeesmaster (dpfirm, feescode, feesdescription, feesamount, fromdate, todate) values (:f, 'OLD', 'EXPIRED', 100, sysdate - 90, sysdate - 60)",
                "insert into cdslfeesmaster (dpfirm, feescode, feesdescription, feesamount, fromdate, todate) values (:f, 'ACO', 'ACCOUNT OPENING', 0, sysdate - 1, sysdate + 1)",
                "insert into nsdlfeesmaster (dpfirm, feescode, feesdescription, feesamount, fromdate, todate) values (:f, 'AMC', 'ANNUAL', 450, sysdate - 30, sysdate + 30)",
            }, "f", firm);

            var lo = Db.Open();
            DataTable cdsl = new Ekyc().getDpfeesdetails(lo, "CDSL", false, int.Parse(firm), "");
            // Rows come in fee-code order, and the message carries the count 2.
            Assert.Equal(new[] { "ACO", "AMC" }, Db.Column(cdsl, "FEESCODE"));
            Assert.Equal("No. of Rows: 2", lo.gcErrormessage);

            // A fee code narrows the result to that one fee, and NSDL fees come from their own
            // table.
            DataTable nsdl = new Ekyc().getDpfeesdetails(Db.Open(), "NSDL", false, int.Parse(firm), "AMC");
            Assert.Equal(450m, nsdl.Rows.Cast<DataRow>().Single()["FEESAMOUNT"]);
        }

        [Fact]
        public void E_sign_is_done_when_a_signed_document_stands_for_the_form()
        {
            Db.Run(new[]
            {
                "insert into ekycesign (formcode, documentid, esignstatus, signeddate) values (:u || 'S', 'DOC1', 'Y', sysdate)",
                "insert into ekycesign (formcode, documentid, esignstatus, signeddate) values (:u || 'P', 'DOC2', 'N', null)",
            }, "u", u);

            // Only the form whose e-sign row has status Y and a signed date reads as signed.
            Assert.True(new Ekyc().getEsignstatus(Db.Open(), 2, 1, u + "S"));
            Assert.False(new Ekyc().getEsignstatus(Db.Open(), 2, 1, u + "P"));
        }

        [Fact]
        public void A_pincode_must_belong_to_the_city_and_state()
        {
            // Same construction as in the segment tests: 5 followed by the hash remainder padded
            // to five digits.
            string pin = "5" + (System.Math.Abs(u.GetHashCode()) % 100000).ToString("D5");
            Db.Run(new[]
            {
                "insert into cdslstates values (:u, 'KARNATAKA')",
                "insert into cdslpincodes (pincode, city, district, statecode, addresstype) values (:p, 'MYSURU', 'MYSURU', :u, 'D')",
                "insert into cdslclients values (:u || 'C', 1)",
            }, "u", u, "p", pin);

            var lo = Db.Open();
            DataTable valid = new Ekyc().ValidateCdslPin(lo, 2, u, "MYSURU", pin, "India", "");
            Assert.Equal(pin, valid.Rows.Cast<DataRow>().Single()["PINCODE"]);
            Assert.Equal("OK", lo.gcErrormessage);

            lo = Db.Open();
            // The state and city match by name regardless of case, so karnataka and mysuru pass.
            Assert.NotNull(new Ekyc().ValidateCdslPin(lo, 2, "karnataka", "mysuru", pin, "India", ""));

            lo = Db.Open();
            Assert.Null(new Ekyc().ValidateCdslPin(lo, 2, u, "HASSAN", pin, "India", ""));
            // The message carries a three-character ER: prefix before the reason.
            Assert.Equal("ER:Invalid pincode for State " + u + " City HASSAN and Pincode " + pin, lo.gcErrormessage);
            Assert.Equal("Invalid pincode for State " + u + " City HASSAN and Pincode " + pin, lo.gcErrormessage.Substring(3));

            // a CDSL client whose address category needs no check
            lo = Db.Open();
            // With country cdsl and a client listed in cdslclients, the wrong city gives an empty
            // table and OK instead of null.
            Assert.Empty(new Ekyc().ValidateCdslPin(lo, 2, u, "HASSAN", pin, "cdsl", u + "C").Rows);
            Assert.Equal("OK", lo.gcErrormessage);
        }

        [Fact]
        public void Nominee_proofs_and_help_of_the_firm()
        {
            // nomineeproof is emptied so that only these two proofs exist. Order by code or by
            // name puts AADHAAR first either way.
            Db.Run(new[]
            {
                "delete from nomineeproof",
                "insert into nomineeproof values ('02', 'PAN')",
                "insert into nomineeproof values ('01', 'AADHAAR')",
                "insert into ekychelp (firmnumber, helpcode, helptopic, helptext, helporder) values (:u, 'PAN', 'PAN card', 'Upload both sides', 2)",
                "insert into ekychelp (firmnumber, helpcode, helptopic, helptext, helporder) values (:u, 'BANK', 'Bank proof', 'A cancelled cheque', 1)",
            }, "u", u);

            var lo = Db.Open();
            Assert.Equal(new[] { "AADHAAR", "PAN" }, Db.Column(new Ekyc().getNomineeproofdet(lo), "PROOFNAME"));
            Assert.Equal("No. of Rows: 2", lo.gcErrormessage);

            // Help rows come in helporder, BANK (1) before PAN (2), and a help code narrows the
            // result to that row.
            Assert.Equal(new[] { "BANK", "PAN" }, Db.Column(new Ekyc().getEkycHelpdetails(Db.Open(), false, "", u), "HELPCODE"));
            Assert.Equal(new[] { "PAN" }, Db.Column(new Ekyc().getEkycHelpdetails(Db.Open(), false, "PAN", u), "HELPCODE"));

            lo = Db.Open();
            // A firm with no help rows gives null and Data not available.
            Assert.Null(new Ekyc().getEkycHelpdetails(lo, false, "", "NO" + u));
            Assert.Equal("Data not available", lo.gcErrormessage);

            Db.Run("delete from nomineeproof");
            lo = Db.Open();
            Assert.Null(new Ekyc().getNomineeproofdet(lo));
            Assert.Equal("Nominee proof details not found", lo.gcErrormessage);
        }

        [Fact]
        public void A_DP_account_held_by_another_client_or_application_is_refused()
        {
            string dpid = "IN3" + u, clientid = u + "77";
            Db.Run(new[]
            {
                "insert into clientdpdetails values (:u || 'C2', 'F1', :dpid, :cl)",
                "insert into ekyclogin (ekyclogin_no, firm_number) values (:f2, 'F1')",
                "insert into ekycdpdetails (formcode, dpid, clientid) values (:f2, :dpid, :cl)",
            }, "u", u, "f2", u + "F2", "dpid", dpid, "cl", clientid);

            var lo = Db.Open();
            lo.gcFirmnumber = "F1";
            // In mode 1 the holder listed in clientdpdetails passes. Any other client is refused
            // with the holder named.
            Assert.Equal("No. of Rows: ", new Ekyc().checkDuplicateDPid(lo, 1, u + "C2", dpid, clientid));
            Assert.Equal("DP Id " + dpid + " Client " + clientid + " is already held by client " + u + "C2", new Ekyc().checkDuplicateDPid(lo, 1, u + "C1", dpid, clientid));

            // In mode 2 application F2 already holds the account, so F1 is refused with F2 named,
            // possibly followed by blanks.
            string taken = new Ekyc().checkDuplicateDPid(lo, 2, u + "F1", dpid, clientid);
            Assert.StartsWith("DP Id " + dpid, taken);
            Assert.EndsWith(u + "F2", taken.TrimEnd());
            Assert.Equal("DP", taken.Substring(0, 2));
            // The holding application passes its own check.
            Assert.Equal("No. of Rows: ", new Ekyc().checkDuplicateDPid(lo, 2, u + "F2", dpid, clientid, false, true));
            // The connection handed in is closed after these calls.
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);
        }
    }
}
