/*
 * Tests the master look-ups of the Ekyc class: code tables by document type, document submission
 * codes, IFSC branches, DP and KRA address-proof masters, pay-in channels, branch mapping,
 * JSON-to-DataTable conversion and the duplicate mobile or e-mail rule for applications. Most
 * tests empty the shared tables before inserting rows. Where a table is not emptied, keys carry
 * the unique u and assertions filter on it or look up by it. Each call gets a fresh connection
 * from Db.Open, and the text left in gcErrormessage is asserted next to the rows. The last test
 * passes an unopened connection to show each method's own error text.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Master look-ups of src/Ekyc/Ekyc.PersonalMasters.cs, Ekyc.NsdlPennyDrop.cs, Ekyc.EkycData.cs, Ekyc.Login.cs and Ekyc.FamilyContacts.cs.</summary>
    public class CodeMasterLookupTests
    {
        private readonly string u = Db.Unique(6);

        [Fact]
        public void Political_income_and_education_codes_by_document_type()
        {
            Db.Run(new[]
            {
                "delete from individual_ekyc_codes", "delete from setups",
                "insert into individual_ekyc_codes values ('P', 'PEP', '02', 'Politically Exposed', null)",
                "insert into individual_ekyc_codes values ('P', 'NA', '01', 'Not Applicable', null)",
                "insert into individual_ekyc_codes values ('I', '1', '31', 'Below 1 Lac', null)",
                "insert into individual_ekyc_codes values ('I', '2', '32', '1-5 Lac', null)",
                "insert into individual_ekyc_codes values ('E', 'G', '05', 'Graduate', 'EK')",
                "insert into individual_ekyc_codes values ('E', 'P', '06', 'Post Graduate', 'CI')",
            });

            var lo = Db.Open();
            // With the defaults, both P codes come back, NA before PEP, and the count appears in
            // the message.
            Assert.Equal(new[] { "NA", "PEP" }, Db.Column(new Ekyc().getPoliticalconn(lo), "SHORT_CODE"));
            Assert.Equal("Records found count = 2", lo.gcErrormessage);
            // Passing false and a description narrows the result to the one code with that
            // description.
            Assert.Equal(new[] { "PEP" }, Db.Column(new Ekyc().getPoliticalconn(Db.Open(), false, "Politically Exposed"), "SHORT_CODE"));

            // Annual income is filtered here by long code, so "32" selects only the 1-5 Lac row.
            Assert.Equal(new[] { "32" }, Db.Column(new Ekyc().getAnnualincome(Db.Open(), false, "32"), "LONG_CODE"));

            // With setups empty, only the CI row (06) is returned; after 'Y' is inserted, only the
            // EK row (05) is.
            Assert.Equal(new[] { "06" }, Db.Column(new Ekyc().getEducationcode(Db.Open()), "LONG_CODE"));
            Db.Run("insert into setups values ('Y')");
            Assert.Equal(new[] { "05" }, Db.Column(new Ekyc().getEducationcode(Db.Open()), "LONG_CODE"));

            lo = Db.Open();
            // A code with no row gives null rather than an empty table.
            Assert.Null(new Ekyc().getAnnualincome(lo, false, "99"));
            Assert.Equal("No records found.", lo.gcErrormessage);
        }

        [Fact]
        public void Document_submission_codes_keep_the_caller_s_code()
        {
            // The customer rows link customer 1 to the stored submission code '01', which the call
            // without a code reads back.
            Db.Run(new[]
            {
                "delete from individual_ekyc_codes", "delete from customers", "delete from extended_indiv_info",
                "insert into individual_ekyc_codes values ('A', 'POI', '01', 'Proof of Indentity', null)",
                "insert into individual_ekyc_codes values ('A', 'POA', '02', 'Proof of Address', null)",
                "insert into customers values ('1', 'C1')",
                "insert into extended_indiv_info values ('1', 'C1', '01')",
            });

            // A given code comes back unchanged, with its description in the STATUS column.
            DataTable given = new Ekyc().getDocsubmission(Db.Open(), false, "02");
            Assert.Equal(new[] { "Proof of Address" }, Db.Column(given, "STATUS"));

            DataTable stored = new Ekyc().getDocsubmission(Db.Open());
            Assert.Equal(new[] { "01" }, Db.Column(stored, "DOC_SUBMIT"));
        }

        [Fact]
        public void IFSC_master_gives_the_branch_and_its_CTS_institution()
        {
            // Both keys derive from u. For example, with u = "a1b2c3", ifsc is "HDFC0a1b2c3" and
            // micr is "56024a1b2".
            string ifsc = "HDFC0" + u, micr = "56024" + u.Substring(0, 4);
            // Only the first IFSC is in force today. The second starts ten days from now, and the
            // third ended yesterday; the CTS row maps the first IFSC's MICR.
            Db.Run(new[]
            {
                "insert into ifsc_master (ifsc, micr_code, bank, branch_name, effective_from) values (:ifsc, :micr, 'HDFC BANK', 'MG ROAD', sysdate - 10)",
                "insert into ifsc_master (ifsc, micr_code, bank, branch_name, effective_from) values ('HDFC1' || :u, null, 'HDFC BANK', 'LATER', sysdate + 10)",
                "insert into ifsc_master (ifsc, micr_code, bank, branch_name, effective_from, effective_to) values ('HDFC2' || :u, null, 'HDFC BANK', 'CLOSED', sysdate - 10, sysdate - 1)",
                "insert into ctrl_read_cts_bankdetails values (:micr, 'N')",
            }, "ifsc", ifsc, "micr", micr, "u", u);

            var lo = Db.Open();
            DataTable branch = new Ekyc().getNewEkycIFSCmaster(lo, ifsc);
            DataRow row = branch.Rows.Cast<DataRow>().Single();
            Assert.Equal("MG ROAD", row["BRANCH_NAME"]);
            // The institution code comes from the ctrl_read_cts_bankdetails row for the branch's
            // MICR.
            Assert.Equal(micr, row["CTRL_INSTITUTION_CODE"]);
            Assert.Equal("OK", lo.gcErrormessage);

            // With an empty IFSC and the MICR as the last argument, the look-up finds the branch
            // by MICR instead.
            DataTable byMicr = new Ekyc().getNewEkycIFSCmaster(Db.Open(), "", true, false, true, micr);
            Assert.Equal(new[] { ifsc }, Db.Column(byMicr, "IFSC"));

            lo = Db.Open();
            // A not-yet-effective IFSC and an expired one both give null.
            Assert.Null(new Ekyc().getNewEkycIFSCmaster(lo, "HDFC1" + u));
            Assert.Equal("IFSC is invalid or not yet updated", lo.gcErrormessage);
            Assert.Null(new Ekyc().getNewEkycIFSCmaster(Db.Open(), "HDFC2" + u));
        }

        [Fact]
        public void DP_master_of_the_firm_and_KRA_address_proofs()
        {
            // kycmaster is emptied, but trademaster is not, so the DP rows carry firm number u.
            // The RATION CARD row is marked 'N', and the test expects it to be left out.
            Db.Run(new[]
            {
                "delete from kycmaster",
                "insert into trademaster (cdpid, cdesc, cfirmno) values ('IN300', 'FIRST DP', :u)",
                "insert into trademaster (cdpid, cdesc, cfirmno) values ('IN301', 'SECOND DP', :u)",
                "insert into kycmaster values (2, 'AADHAAR', 'Y', '12', 'A', 1)",
                "insert into kycmaster values (1, 'PASSPORT', 'Y', '01', 'B', 1)",
                "insert into kycmaster values (3, 'RATION CARD', 'N', '09', 'A', 0)",
            }, "u", u);

            var lo = Db.Open();
            // Setting gcFirmnumber to u makes this test's two DP rows the only ones that can
            // match.
            lo.gcFirmnumber = u;
            DataTable dp = new Ekyc().getDPMaster(lo, "IN301");
            Assert.Equal("SECOND DP", dp.Rows.Cast<DataRow>().Single()["CDPDESCRIPTION"]);
            Assert.Equal("No. of Rows: 1", lo.gcErrormessage);

            lo = Db.Open();
            lo.gcFirmnumber = u;
            Assert.Null(new Ekyc().getDPMaster(lo, "IN999"));
            Assert.Equal("Data not available", lo.gcErrormessage);

            // Address proofs come back ordered by the first kycmaster column (PASSPORT 1, AADHAAR
            // 2); the extra true argument narrows them to the AADHAAR row.
            Assert.Equal(new[] { "PASSPORT", "AADHAAR" }, Db.Column(new Ekyc().getKraAddressProof(Db.Open()), "CDESCRIPTION"));
            Assert.Equal(new[] { "AADHAAR" }, Db.Column(new Ekyc().getKraAddressProof(Db.Open(), false, true), "CDESCRIPTION"));
        }

        [Fact]
        public void Pay_in_channels_and_express_modes_come_together()
        {
            // One row is put in each table; getAddresstype is expected to return both, pay-in
            // channel first, with the row count in its message.
            Db.Run(new[]
            {
                "delete from payinchannels", "delete from express_paymentmodes",
                "insert into payinchannels values ('NB', 'NET BANKING', 'P', 'Net banking')",
                "insert into express_paymentmodes values ('UPI', 'UPI', 'E', 'Unified payments')",
            });
            var lo = Db.Open();
            Assert.Equal(new[] { "NB", "UPI" }, Db.Column(new Ekyc().getAddresstype(lo), "CODE"));
            Assert.Equal("Success2", lo.gcErrormessage);

            // With both tables empty, the result is null, not an empty table.
            Db.Run(new[] { "delete from payinchannels", "delete from express_paymentmodes" });
            lo = Db.Open();
            Assert.Null(new Ekyc().getAddresstype(lo));
            Assert.Equal("Details could not be fetched", lo.gcErrormessage);
        }

        [Fact]
        public void Branches_of_the_firm_take_the_mapped_branch()
        {
            // MAIN OFFICE and COPY OFFICE have recpay 'R'; the 'P' firm is expected to be left
            // out. Only COPY OFFICE has an ekycmapping row.
            Db.Run(new[]
            {
                "insert into firm1 (firmcode, firmname, recpay, branch) values (:u || 'M', 'MAIN OFFICE', 'R', 'BR1')",
                "insert into firm1 (firmcode, firmname, recpay, branch) values (:u || 'P', 'PAYMENTS', 'P', 'BR2')",
                "insert into firm1 (firmcode, firmname, recpay, branch) values (:u || 'C', 'COPY OFFICE', 'R', 'BR3')",
                "insert into ekycmapping values (:u || 'C', :u || 'C', 'Y', 'MAPPED')",
            }, "u", u);

            var lo = Db.Open();
            lo.gcFirmnumber = "1";
            DataTable branches = new Ekyc().getBranchMaster(lo);
            // firm1 is not emptied, so rows are kept only when their code starts with u. For
            // example, BRANCH1 is "MAPPED" for the mapped firm, while the unmapped firm gets its
            // own firm code.
            var mine = branches.Rows.Cast<DataRow>().Where(r => ((string)r["FIRMCODE"]).StartsWith(u)).ToDictionary(r => (string)r["FIRMCODE"], r => (string)r["BRANCH1"]);
            Assert.Equal(2, mine.Count);
            Assert.Equal("MAPPED", mine[u + "C"]);
            Assert.Equal(u + "M", mine[u + "M"]);
            Assert.StartsWith("0~", lo.gcErrormessage);
        }

        [Fact]
        public void A_JSON_reply_with_two_objects_becomes_two_rows()
        {
            // Keys of the first object become the columns, and each object in the array becomes
            // one row.
            DataTable reply = new Ekyc().JsonStringToDataTable("[{\"id\":\"1\",\"status\":\"ok\"},{\"id\":\"2\",\"status\":\"failed\"}]");
            Assert.Equal(new[] { "id", "status" }, reply.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "1", "2" }, Db.Column(reply, "id"));
            Assert.Equal(new[] { "ok", "failed" }, Db.Column(reply, "status"));

            // With true, a comma inside a quoted value stays part of that value.
            DataTable commas = new Ekyc().JsonStringToDataTable("{\"name\":\"SHAH, RAJ\",\"code\":\"7\"}", true);
            Assert.Equal("SHAH, RAJ", commas.Rows[0]["name"]);
        }

        [Fact]
        public void Applications_of_a_family_and_the_duplicate_mobile_rule()
        {
            // Builds a ten-digit mobile from u's hash. For example, a hash of -12345 formats as
            // "-000012345"; its first nine characters "-00001234" become "100001234", and the
            // mobile is "9100001234".
            string mobile = "9" + u.GetHashCode().ToString("D9").Substring(0, 9).Replace("-", "1");
            // Two applications from different firm numbers share this mobile number, both marked
            // HF; only the first has an x_asr_sup value.
            Db.Run(new[]
            {
                "insert into ekycform (firm_no, pan_no, mobile_no, email_id, family_in, angelform_ok, unable_to_ok, x_asr_no, x_asr_sup) values (:u || '1', 'AAAPA1111A', :m, :u || 'a@x.in', 'HF', 'OK', 'NO', 'A1', 'S')",
                "insert into ekycform (firm_no, pan_no, mobile_no, email_id, family_in, angelform_ok, unable_to_ok, x_asr_no) values (:u || '2', 'AAAPB2222B', :m, :u || 'b@x.in', 'HF', 'OK', 'NO', 'A2')",
            }, "u", u, "m", mobile);

            var lo = Db.Open();
            // X_ASR_NO_2 joins the number and the supplement with a hyphen, as in A1-S, and shows
            // the number alone when there is no supplement.
            var asr = Db.Column(new Ekyc().getEmailMobileFamily(lo), "X_ASR_NO_2");
            Assert.Contains("A1-S", asr);
            Assert.Contains("A2", asr);

            // two applications with this mobile as head of family: the head of family allows one
            lo = Db.Open();
            // The relation is passed in lower case here, and the call is still expected to be
            // refused.
            Assert.False(new Ekyc().ValidateEmailMobileFamily(lo, 2, "F1", "", "MO", mobile, "hf"));
            Assert.Equal("There is already existing Ekyc Application with given Mobile Number & Status Relationship of Family, Please re-check and try again!!", lo.gcErrormessage);

            lo = Db.Open();
            // Only one application has this e-mail, so it passes; the message holds two spaces
            // before the colon.
            Assert.True(new Ekyc().ValidateEmailMobileFamily(lo, 2, "F1", "", "EM", u + "a@x.in", "HF"));
            Assert.Equal("No of rows fetched  :-1", lo.gcErrormessage);

            lo = Db.Open();
            // The same mobile with relation IN passes.
            Assert.True(new Ekyc().ValidateEmailMobileFamily(lo, 2, "F1", "", "MO", mobile, "IN"));
            Assert.Equal("OK", lo.gcErrormessage);

            lo = Db.Open();
            lo.gcFirmnumber = u + "9";
            // With 1 as the second argument and an unrelated firm number, the mobile check still
            // refuses, and the e-mail check still passes.
            Assert.False(new Ekyc().ValidateEmailMobileFamily(lo, 1, "F1", "", "MO", mobile, "HF"));
            Assert.StartsWith("There is already existing Ekyc Application with given Mobile Number", lo.gcErrormessage);

            lo = Db.Open();
            lo.gcFirmnumber = u + "9";
            Assert.True(new Ekyc().ValidateEmailMobileFamily(lo, 1, "F1", "", "EM", u + "a@x.in", "HF"), lo.gcErrormessage);
            Assert.Equal("No of rows fetched  :-1", lo.gcErrormessage);
        }

        [Fact]
        public void A_closed_connection_is_refused_with_each_file_s_message()
        {
            // This connection is never opened, so each call below fails before querying, and each
            // method's message differs.
            var lo = new Ldcommon.ldclasslibrary(Db.Connectionstring);
            Assert.Null(new Ekyc().getNewEkycIFSCmaster(lo, "X"));
            Assert.Equal("UP-GETSystemDate ERROR-The connection is not open.", lo.gcErrormessage);
            Assert.Null(new Ekyc().getKraAddressProof(lo));
            Assert.Equal(EKYCMSG.MESSAGE1, lo.gcErrormessage);
            Assert.Null(new Ekyc().getAddresstype(lo));
            Assert.Equal("Database connection not open", lo.gcErrormessage);
            Assert.Null(new Ekyc().getBranchMaster(lo));
            Assert.Equal("828~Connection Not Established", lo.gcErrormessage);
            Assert.False(new Ekyc().ValidateEmailMobileFamily(lo, 2, "F1", "", "MO", "9999999999", "IN"));
            Assert.Equal("Database Connection Failed!!!", lo.gcErrormessage);
        }
    }
}
