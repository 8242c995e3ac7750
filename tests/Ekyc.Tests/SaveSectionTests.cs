/*
 * Tests the Ekyc section-saving methods against a live database through the Db helper. Each test
 * opens a connection with Db.Open and calls one Update method. It then reads the tables back to
 * check what was written, or checks that the call returned null and left the joined reasons in
 * gcErrormessage. The constructor seeds an ekyclogin row under a fresh form code. It also empties
 * and refills the bank facility and branch masters that bank rows are checked against. Each
 * checked message comes from a fresh object from Db.Open.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Saving the sections of an application: KYC check, bank and income, segments and DP, rejection points.</summary>
    public class SaveSectionTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own code and its own
        /// ekyclogin row under firm F1.
        /// </summary>
        private readonly string form = Db.Unique(8);

        public SaveSectionTests()
        {
            Db.Run("insert into ekyclogin (ekyclogin_no, client_name, firm_number) values (:f, 'ASHA RAO', 'F1')", "f", form);
            // Only facility NET and branches BR1 and BR2 exist after this. A bank row naming FAX
            // or BR9 therefore fails the master look-ups.
            Db.Run(new[]
            {
                "delete from ekycbankfacility", "delete from bankbranchmaster",
                "insert into ekycbankfacility (code, description) values ('NET', 'NET BANKING')",
                "insert into bankbranchmaster values ('BR1', 'MYSURU')", "insert into bankbranchmaster values ('BR2', 'MANDYA')",
            });
        }

        [Fact]
        public void The_KYC_check_is_saved_then_updated()
        {
            var lo = Db.Open();
            // This is the first save at stage 2. The expected return is exactly "No. of Rows: "
            // with nothing after it, and the message must read OK.
            Assert.Equal("No. of Rows: ", new Ekyc().UpdateKYCCheckDetails(lo, 2, form, "ABCDE1234F", "15/08/1990", "N", "Y", "", "SELF", "SPOUSE",
                "Y", "I agree", "", "MEERA RAO", "MYSURU", "Y", "N", "Y"));
            Assert.True(lo.gcErrormessage == "OK", lo.gcErrormessage);

            // A second save of the same form must update its one row rather than add another,
            // because Single below fails on two rows. Dates go in as dd/MM/yyyy, so 16/08/1990 is
            // read back as 16 August 1990.
            Assert.Equal("No. of Rows: ", new Ekyc().UpdateKYCCheckDetails(Db.Open(), 2, form, "ABCDE1234F", "16/08/1990", "N", "Y", "KRA'S RECORD FOUND", "SELF", "SELF",
                "Y", "I agree", "", "", "MYSURU", "Y", "Y", "Y"));
            DataRow row = Db.Read("select * from ekyckyccheck where formcode = :f", "f", form).Rows.Cast<DataRow>().Single();
            Assert.Equal(new System.DateTime(1990, 8, 16), row["BIRTHDATE"]);
            Assert.Equal("SELF", row["EMAILFAMILY"]);
            Assert.Equal("KRA'S RECORD FOUND", row["KRARESPONSE"]);
            Assert.Equal("Y", row["ECONFIRMATION"]);
            Assert.Equal("MYSURU", row["CITYOFBIRTH"]);
            // currentstage holds the stage number passed to the call, 2.
            Assert.Equal(2, System.Convert.ToInt32(Db.Read("select currentstage from ekyclogin where ekyclogin_no = :f", "f", form).Rows[0][0]));
        }

        [Fact]
        public void A_KYC_check_with_bad_answers_is_refused_with_each_reason()
        {
            var lo = Db.Open();
            // Every bad answer is checked in the one call and the call returns null. Each reason
            // is joined with ~ in the order the checks run: the unknown form code, the PAN with a
            // digit where a letter belongs, the blank birth date, BROTHER as family, the blank
            // name and the X flag.
            Assert.Null(new Ekyc().UpdateKYCCheckDetails(lo, 2, "NO" + form, "ABCDE12345", "", "N", "Y", "", "BROTHER", "SPOUSE",
                "Y", "", "", "", "", "X", "N", "Y"));
            Assert.Equal("Error at Server Script : Invalid form code~Invalid PAN number~Birth date is blank~Invalid mobile family~Email family person name is blank~Invalid inter-exchange flag",
                lo.gcErrormessage);
        }

        /// <summary>
        /// A bank row is thirteen ~-separated fields, and rows are joined with |. The tests below
        /// alter the branch code, bank name, facility, account number and mobile inside it.
        /// </summary>
        private const string BankRow = "BR1~HDFC0000123~HDFC BANK~NET~Y~50100012345678~Savings~9845012345~asha@example.in~KARNATAKA~570001~MYSURU~MYSURU";

        [Fact]
        public void Income_and_bank_rows_are_saved_and_the_login_flagged_as_changed()
        {
            // The form must be present in mngnj.njgenuserdtl. gpc03.login_user_dtl is the table
            // whose change list is checked after the save.
            Db.Run(new[]
            {
                "insert into mngnj.njgenuserdtl values (:f, 'F')",
                "insert into gpc03.login_user_dtl (formcode) values (:f)",
            }, "f", form);

            var lo = Db.Open();
            // Two bank rows joined by | are passed. The second leaves its mobile and email fields
            // blank and is still accepted.
            string saved = new Ekyc().UpdateBankIncomeDetails(lo, 2, form, "29ABCDE1234F1Z5", "", "01/04/2026", "N", "F", "3", 1500000, "31/03/2026", "R", "R",
                "10/04/2026", "MYSURU", "BYSELF", "10/04/2026", "", "", "", "Y", 2, 5, "E", 1, BankRow + "|BR2~SBIN0000456~SBI~NET~N~30012345678~Current~~~KARNATAKA~570002~MYSURU~MYSURU");
            Assert.True(saved == "200:Success!", lo.gcErrormessage);

            DataRow income = Db.Read("select * from ekyclogin where ekyclogin_no = :f", "f", form).Rows[0];
            Assert.Equal("29ABCDE1234F1Z5", income["GSTNUMBER"]);
            // The authorization-type argument was blank, yet BO is stored, so a blank value is
            // saved as BO.
            Assert.Equal("BO", income["AUTHORIZATIONTYPE"]);
            Assert.Equal(1500000m, income["NETWORTH"]);
            Assert.Equal(new System.DateTime(2026, 3, 31), income["NETWORTHDATE"]);
            // Both accounts are stored. Ordering by the text column puts 300... before 501...
            Assert.Equal(new[] { "30012345678", "50100012345678" }, Db.Column(Db.Read("select accountnumber from ekycbankdetails where formcode = :f order by 1", "f", form), "ACCOUNTNUMBER"));
            // Each of the six section names follows a comma, so the stored text starts with one.
            Assert.Equal(",PERSONAL,ADDRESS,BANK,INCOME,NOMINEE,KYC", Db.Read("select chg_description from gpc03.login_user_dtl where formcode = :f", "f", form).Rows[0][0]);

            // the same account again updates its row
            new Ekyc().UpdateBankIncomeDetails(Db.Open(), 2, form, "", "POA", "", "N", "F", "3", 0, "", "R", "R", "", "", "OTHERS", "", "", "", "", "N", 0, 0, "", 1, BankRow.Replace("HDFC BANK", "HDFC BANK LTD"));
            // An account number already stored for the form updates that row in place. The bank
            // name changes and only one row remains for the account.
            Assert.Equal(new[] { "HDFC BANK LTD" }, Db.Column(Db.Read("select bankname from ekycbankdetails where formcode = :f and accountnumber = '50100012345678'", "f", form), "BANKNAME"));
        }

        [Fact]
        public void Bad_income_answers_and_a_malformed_bank_row_are_refused()
        {
            Db.Run("insert into mngnj.njgenuserdtl values (:f, 'F')", "f", form);

            var lo = Db.Open();
            // All answer checks run before null is returned. The failures are joined with ~ after
            // the 204: prefix.
            Assert.Null(new Ekyc().UpdateBankIncomeDetails(lo, 2, form, "", "SELF", "", "X", "Z", "9", 0, "", "Q", "R", "", "", "NOBODY", "", "", "", "", "N", 0, 0, "", 0, ""));
            Assert.Equal("204:Please Enter Valid Authorization Type. It should be as 'POA' , 'HOLDER ' and 'BO' ~Invalid PEP Status~Invalid Education~Invalid Annual Income"
                + "~Please Enter Valid Per Address Type Flag. It should be as 'I','R' and 'B','O','P' ~Please Enter Valid Doc IPV Flag. It should be as 'BYSELF' and 'OTHERS' ", lo.gcErrormessage);

            lo = Db.Open();
            // A reason from a bank row starts with ~, so the text reads 204:~. The next assert
            // shows that no bank row was stored for the refused row.
            Assert.Null(new Ekyc().UpdateBankIncomeDetails(lo, 2, form, "", "", "", "N", "F", "3", 0, "", "R", "R", "", "", "BYSELF", "", "", "", "", "N", 0, 0, "", 1,
                BankRow.Replace("50100012345678", "5010-0012").Replace("9845012345", "98450@12345")));
            Assert.Equal("204:~Account Number Should be a Numbers @", lo.gcErrormessage);
            Assert.Empty(Db.Read("select * from ekycbankdetails where formcode = :f", "f", form).Rows);

            lo = Db.Open();
            // Both FAX and BR9 are missing from the masters, so one row yields two reasons.
            Assert.Null(new Ekyc().UpdateBankIncomeDetails(lo, 2, form, "", "", "", "N", "F", "3", 0, "", "R", "R", "", "", "BYSELF", "", "", "", "", "N", 0, 0, "", 1,
                BankRow.Replace("~NET~", "~FAX~").Replace("BR1~", "BR9~")));
            Assert.Equal("204:~Please Enter Valid Account Facility~Please Enter Valid Branch", lo.gcErrormessage);

            lo = Db.Open();
            // An unknown form code yields this single reason.
            Assert.Null(new Ekyc().UpdateBankIncomeDetails(lo, 2, "NO" + form, "", "", "", "", "", "", 0, "", "", "", "", "", "BYSELF", "", "", "", "", "", 0, 0, "", 0, ""));
            Assert.Equal("204:Invalid FormCode", lo.gcErrormessage);
        }

        private void SegmentMasters(string other)
        {
            // Builds a six-digit pin that starts with 5 from the form's hash. D5 pads the
            // remainder, so a remainder of 42 gives 500042.
            string pin = "5" + System.Math.Abs(form.GetHashCode() % 100000).ToString("D5");
            // Segment and code setups are emptied. A DP master, a scheme, a state, a pin and a
            // profile using them are added. A second application, other, already holds client
            // 87654321 under the same DP id, which is IN plus the form's first six characters.
            Db.Run(new[]
            {
                "delete from ekyccodesetup", "delete from ekycsegmentsetup",
                "insert into ekycsegmentsetup values ('E', 'C')",
                "insert into dematmasterupdationdistribution (dp_id, depository_participant_name, constitution) values (:dp, 'FIRST DP', 'CORPORATE')",
                "insert into dpschemedefinition (da_code, da_description, da_status) values (:f, 'BASIC', 'Y')",
                "insert into cdslstates values (:st, 'KARNATAKA')",
                "insert into cdslpincodes (pincode, city, district, statecode) values (:pin, 'MYSURU', 'MYSURU', :st)",
                "insert into ekycprofile (formcode, corrsaddcountry, corrsaddstate, corrsaddcity, corrsaddpin, permaddcountry, permaddstate, permaddcity, permaddpin) "
                    + "values (:f, 'IN', :st, 'MYSURU', :pin, 'IN', :st, 'MYSURU', :pin)",
                "insert into ekyclogin (ekyclogin_no, firm_number) values (:other, 'F1')",
                "insert into ekycdpdetails (formcode, dpid, clientid) values (:other, :dp, '87654321')",
            }, "f", form, "dp", "IN" + form.Substring(0, 6), "st", "S" + form.Substring(0, 5), "pin", pin, "other", other);
        }

        [Fact]
        public void Segments_and_the_existing_DP_account_are_saved()
        {
            // The other application's code differs from form only in its first character.
            SegmentMasters("O" + form.Substring(1));
            string dp = "IN" + form.Substring(0, 6);

            var lo = Db.Open();
            // F1 is the firm of the seeded login rows.
            lo.gcFirmnumber = "F1";
            // The DP account is passed as dpid~clientid~flag. Client 12345678 is held by nobody,
            // unlike 87654321.
            string saved = new Ekyc().UpdateSegmentDPDetails(lo, 2, form, dp, "Y", "N", "N", "Y", "N", "Y", dp + "~12345678~Y", "N", "CDSL", "N", form, "N", "N");
            Assert.True(saved == "No. of Rows: ", lo.gcErrormessage);

            DataRow row = Db.Read("select * from ekyclogin where ekyclogin_no = :f", "f", form).Rows[0];
            Assert.Equal("Y", row["EQUITYFLAG"]);
            // Selecting equity alone stores segment flag E. The stage moves from the 2 passed in
            // to 3.
            Assert.Equal("E", row["SEGACTFLAG"]);
            Assert.Equal(dp, row["INTRODUCERCODE"]);
            Assert.Equal(3, System.Convert.ToInt32(row["CURRENTSTAGE"]));
            DataRow account = Db.Read("select * from ekycdpdetails where formcode = :f", "f", form).Rows.Cast<DataRow>().Single();
            Assert.Equal("12345678", account["CLIENTID"]);
            // DPVALIDFLAG takes the third field of the DP account text.
            Assert.Equal("Y", account["DPVALIDFLAG"]);
        }

        [Fact]
        public void Segments_are_refused_for_no_segment_or_a_DP_account_held_elsewhere()
        {
            string other = "O" + form.Substring(1);
            SegmentMasters(other);
            string dp = "IN" + form.Substring(0, 6);

            var lo = Db.Open();
            // With every segment flag N, only this one reason is given.
            Assert.Null(new Ekyc().UpdateSegmentDPDetails(lo, 2, form, "", "N", "N", "N", "N", "N", "N", "", "N", "", "N", "", "N", "N"));
            Assert.Equal("Error at Server Script : Select at least one segment", lo.gcErrormessage);

            lo = Db.Open();
            lo.gcFirmnumber = "F1";
            // The same DP id and client 87654321 belong to other, so the save is refused with that
            // code named. TrimEnd allows blanks after it.
            Assert.Null(new Ekyc().UpdateSegmentDPDetails(lo, 2, form, "", "Y", "N", "N", "N", "N", "Y", dp + "~87654321~Y", "N", "NSDL", "N", "", "N", "N"));
            Assert.Equal("Error at Server Script : DP Id " + dp + " Client 87654321 is already held by client " + other, lo.gcErrormessage.TrimEnd());

            lo = Db.Open();
            // IN999999 is absent from the DP master and 1234 is four characters long, so both
            // reasons are listed.
            Assert.Null(new Ekyc().UpdateSegmentDPDetails(lo, 2, form, "", "Y", "N", "N", "N", "N", "Y", "IN999999~1234~Y", "N", "NSDL", "N", "", "N", "N"));
            Assert.Equal("Error at Server Script : ~DP id not found in the DP master~Client id should be 8 characters", lo.gcErrormessage);
        }

        [Fact]
        public void Rejection_points_are_saved_and_reject_the_application()
        {
            var lo = Db.Open();
            // Points are point~flag~remark joined by |. A point flagged Y marks the application
            // rejected with clientstatus R.
            Assert.Equal("No. of Rows: ", new Ekyc().UpdateRejectionDetails(lo, 2, form, "1~N~ok|2~Y~Photo is blurred", false));
            Assert.Equal(new[] { "N", "Y" }, Db.Column(Db.Read("select rejected from ekycrejection where formcode = :f order by point", "f", form), "REJECTED"));
            Assert.Equal("R", Db.Read("select clientstatus from ekyclogin where ekyclogin_no = :f", "f", form).Rows[0][0]);

            lo = Db.Open();
            // A flag other than Y or N is refused and the call returns null.
            Assert.Null(new Ekyc().UpdateRejectionDetails(lo, 2, form, "3~X~unclear", false));
            Assert.Equal("Error at Server Script : ~Rejection flag should be Y or N", lo.gcErrormessage);
        }
    }
}
