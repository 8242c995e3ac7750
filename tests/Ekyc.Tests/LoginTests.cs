/*
 * Tests creating logins, storing and confirming OTPs, listing applications with filters, assigning
 * a user to unassigned applications, and two input checks. Codes come from Db.Unique with
 * prefixes, and Mobile turns them into a ten-digit number, so tests running against one database
 * do not collide. The Ekyc calls return null on failure and put the reason in gcErrormessage, so
 * each call gets its own freshly opened context. Listing and assignment tests insert ekyclogin
 * rows directly; the OTP test first creates its login through UpdateLoginDetails.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Logins, OTPs, the list of applications and assigning a user (src/Ekyc/Ekyc.Login.cs, Ekyc.Otp.cs, Ekyc.Documents.cs).</summary>
    public class LoginTests
    {
        private readonly string u = Db.Unique(6);

        /// <summary>
        /// "9" followed by nine digits of the code's hash; D9 pads short values, so a hash of 12345
        /// gives "9000012345".
        /// </summary>
        private string Mobile() { return "9" + System.Math.Abs(u.GetHashCode()).ToString("D9").Substring(0, 9); }

        /// <summary>
        /// Creates a client login for the given mobile and email, closes its connection, and
        /// returns the "~"-separated result.
        /// </summary>
        private string CreateLogin(string mobile, string email, string firm)
        {
            DataTable login = null;
            var lo = Db.Open();
            string result = new Ekyc().UpdateLoginDetails(lo, 2, 1, "", "RAVI KUMAR", mobile, email, "MYSURU", ref login, firm, "CLIENT", "C" + u);
            Assert.True(result != null, lo.gcErrormessage);
            lo.gcConn.Close();
            return result;
        }

        [Fact]
        public void A_login_is_created_once_for_a_mobile_and_email()
        {
            string mobile = Mobile(), email = u.ToLower() + "@example.in";
            DataTable login = null;
            var lo = Db.Open();
            string created = new Ekyc().UpdateLoginDetails(lo, 2, 1, "", "RAVI KUMAR", mobile, email, "MYSURU", ref login, "F" + u, "CLIENT", "C" + u);

            // The result reads "0~" followed by the login number and the APT id, and the login
            // table returned through ref holds the same values.
            string[] parts = created.Split('~');
            Assert.Equal("0", parts[0]);
            // The stored login number is trimmed before comparing, as it may come back padded.
            Assert.Equal(parts[1], ((string)login.Rows.Cast<DataRow>().Single()["EKYCLOGIN_NO"]).Trim());
            Assert.Equal(parts[2], login.Rows[0]["APT_ID"]);
            Assert.Equal("RAVI KUMAR", login.Rows[0]["CLIENT_NAME"]);
            lo.gcConn.Close();

            lo = Db.Open();
            // The same mobile and email for the same client are refused, and the message begins
            // with the mobile number.
            Assert.Null(new Ekyc().UpdateLoginDetails(lo, 2, 1, "", "RAVI KUMAR", mobile, email, "MYSURU", ref login, "F" + u, "CLIENT", "C" + u));
            Assert.StartsWith("876~Entered Mobile Number:" + mobile, lo.gcErrormessage);

            lo = Db.Open();
            // A different login type and code do not get around the check; the pair is still
            // reported as already mapped.
            Assert.Null(new Ekyc().UpdateLoginDetails(lo, 2, 1, "", "RAVI KUMAR", mobile, email, "MYSURU", ref login, "F" + u, "AGENT", "A" + u));
            Assert.Equal("876~Entered Mobile Number and Email ID already Mapped, Duplicate Entry not Allowed", lo.gcErrormessage);
        }

        [Fact]
        public void A_new_login_is_checked_before_it_is_written()
        {
            DataTable login = null;
            var lo = Db.Open();
            // Every field is checked before any write, and the messages for name, mobile, email
            // and login type are concatenated in that order into one 876 error.
            Assert.Null(new Ekyc().UpdateLoginDetails(lo, 2, 1, "", "R@VI", "98x", "not-an-email", "MYSURU", ref login, "F" + u, "", ""));
            Assert.Equal("876~Client Name Contains Special Character..Restricted Special Characters are @Please enter Digits..Please Enter Valid Email Address...Please Select Login As..", lo.gcErrormessage);
        }

        [Fact]
        public void OTPs_are_stored_confirmed_and_cleared()
        {
            // The second "~" part of the creation result is the form code the OTP calls take.
            string formcode = CreateLogin(Mobile(), u.ToLower() + "@otp.in", "F" + u).Split('~')[1];

            var lo = Db.Open();
            // Stores mobile OTP 123456 and email OTP 654321; success reads "No. of Rows: ", and
            // the call closes the connection.
            Assert.Equal("No. of Rows: ", new Ekyc().Updateotp(lo, 2, formcode, 123456, 654321));
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);

            lo = Db.Open();
            // Only the email OTP is wrong here, so only its mismatch is reported.
            Assert.Null(new Ekyc().Confirmotp(lo, 2, formcode, 123456, 111111));
            Assert.Equal("Error at Server Script : Email OTP mismatch", lo.gcErrormessage);

            lo = Db.Open();
            // Matching both OTPs marks both statuses "Verified" on the login row.
            Assert.Equal("No. of Rows: ", new Ekyc().Confirmotp(lo, 2, formcode, 123456, 654321));
            DataTable row = new Ekyc().getEkycloginDetails(Db.Open(), 2, 1, "", "", formcode, "", "", "", "", "");
            Assert.Equal("Verified", row.Rows[0]["MOBILEOTPSTATUS"]);
            Assert.Equal("Verified", row.Rows[0]["EMAILOTPSTATUS"]);

            lo = Db.Open();
            // Passing zeros with the final flag true clears the stored OTPs, so the same pair then
            // fails on both, joined by "~".
            Assert.Equal("No. of Rows: ", new Ekyc().Updateotp(lo, 2, formcode, 0, 0, true));
            lo = Db.Open();
            Assert.Null(new Ekyc().Confirmotp(lo, 2, formcode, 123456, 654321));
            Assert.Equal("Error at Server Script : Mobile OTP mismatch~Email OTP mismatch", lo.gcErrormessage);

            lo = Db.Open();
            // An unknown form code fails the same way as cleared OTPs.
            Assert.Null(new Ekyc().Confirmotp(lo, 2, "N" + u, 123456, 654321));
            Assert.Equal("Error at Server Script : Mobile OTP mismatch~Email OTP mismatch", lo.gcErrormessage);

            lo = Db.Open();
            Assert.Null(new Ekyc().Updateotp(lo, 2, "", 1, 1));
            Assert.Equal("Error at Server Script : Form code is blank", lo.gcErrormessage);
        }

        [Fact]
        public void Applications_are_listed_by_user_status_date_and_firm()
        {
            string firm = "F" + u;
            // FIRST (P) and SECOND (A) are assigned to "U" + u with January dates; THIRD (S) is
            // unassigned in February; only SECOND has a formstatus row.
            Db.Run(new[]
            {
                "insert into user_desc values (:usr, 'ASHA RAO')",
                "insert into ekyclogin (ekyclogin_no, client_name, firm_number, assigneduser, clientstatus, currentstage, requestdate) values (:u || '1', 'FIRST', :firm, :usr, 'P', 2, to_date('05/01/2026','dd/mm/yyyy'))",
                "insert into ekyclogin (ekyclogin_no, client_name, firm_number, assigneduser, clientstatus, currentstage, requestdate, clientcode) values (:u || '2', 'SECOND', :firm, :usr, 'A', 3, to_date('20/01/2026','dd/mm/yyyy'), 'CL01')",
                "insert into ekyclogin (ekyclogin_no, client_name, firm_number, clientstatus, currentstage, requestdate) values (:u || '3', 'THIRD', :firm, 'S', 2, to_date('25/02/2026','dd/mm/yyyy'))",
                "insert into formstatus values (:u || '2', 'APPRVD', sysdate)",
            }, "u", u, "firm", firm, "usr", "U" + u);

            DataTable all = new Ekyc().getEkycloginDetails(Db.Open(), 2, 1, "", "", "", "", "", "", "", firm);
            Assert.Equal(new[] { "FIRST", "SECOND", "THIRD" }, Db.Column(all, "CLIENT_NAME").OrderBy(x => x).ToArray());

            // Statuses are a comma list and dates are dd/mm/yyyy; THIRD fails both the user and
            // the date filter.
            DataTable mine = new Ekyc().getEkycloginDetails(Db.Open(), 2, 1, "U" + u, "P,A", "", "01/01/2026", "31/01/2026", "", "", firm);
            Assert.Equal(new[] { "FIRST", "SECOND" }, Db.Column(mine, "CLIENT_NAME").OrderBy(x => x).ToArray());
            Assert.Equal("ASHA RAO", mine.Rows[0]["ASSIGNEDUSERNAME"]);
            // FORM_STATUS is joined in from formstatus by login number.
            Assert.Equal("APPRVD", mine.Rows.Cast<DataRow>().Single(r => (string)r["CLIENT_NAME"] == "SECOND")["FORM_STATUS"]);

            // With "Y" in that position only FIRST, the one still in status P, comes back.
            DataTable pending = new Ekyc().getEkycloginDetails(Db.Open(), 2, 1, "U" + u, "", "", "", "", "Y", "", firm);
            Assert.Equal(new[] { "FIRST" }, Db.Column(pending, "CLIENT_NAME"));

            Db.Run("update ekyclogin set assigneduser = :usr where ekyclogin_no = :u || '3'", "u", u, "usr", "D'" + u);
            // An assigned user containing an apostrophe still matches its row.
            DataTable quoted = new Ekyc().getEkycloginDetails(Db.Open(), 2, 1, "D'" + u, "S", "", "", "", "", "", firm);
            Assert.Equal(new[] { "THIRD" }, Db.Column(quoted, "CLIENT_NAME"));

            // Option 2 counts applications in the given status: only THIRD is S.
            DataTable count = new Ekyc().getEkycloginDetails(Db.Open(), 2, 2, "", "S", "", "", "", "", "", firm);
            Assert.Equal("1", count.Rows[0]["APPLICATIONS"].ToString());

            // Option 3 groups by stage in stage order: FIRST and THIRD at stage 2, SECOND at stage
            // 3.
            DataTable stages = new Ekyc().getEkycloginDetails(Db.Open(), 2, 3, "", "", "", "", "", "", "", firm);
            Assert.Equal(new[] { "2", "3" }, Db.Column(stages, "CURRENTSTAGE"));
            Assert.Equal(new[] { "2", "1" }, Db.Column(stages, "APPLICATIONS"));

            var lo = Db.Open();
            // An unknown option gives null with a server script error.
            Assert.Null(new Ekyc().getEkycloginDetails(lo, 2, 9, "", "", "", "", "", "", "", firm));
            Assert.StartsWith("Server Script Error : ", lo.gcErrormessage);
        }

        [Fact]
        public void A_user_takes_the_unassigned_applications_of_the_oldest_one_s_branch()
        {
            // Marking every unassigned row 'OLD' first leaves only this test's rows unassigned, so
            // the oldest one, ONE, fixes the branch.
            Db.Run(new[]
            {
                "update ekyclogin set assigneduser = 'OLD' where assigneduser is null",
                "insert into user_desc values (:usr, 'VIJAY')",
                "insert into ekyclogin (ekyclogin_no, client_name, station, requestdate) values (:u || '1', 'ONE', :br, sysdate - 2)",
                "insert into ekyclogin (ekyclogin_no, client_name, station, requestdate) values (:u || '2', 'TWO', :br, sysdate - 1)",
                "insert into ekyclogin (ekyclogin_no, client_name, station, requestdate) values (:u || '3', 'THREE', 'OTHER', sysdate)",
            }, "u", u, "usr", "V" + u, "br", "BR" + u);

            var lo = Db.Open();
            // The user name is passed in lower case while user_desc holds it in upper case, and it
            // is still found.
            Assert.Equal("Success", new Ekyc().UpdateAssignuser(lo, 2, "v" + u.ToLower()));
            lo = Db.Open();
            DataTable assigned = new Ekyc().getEkycloginDetails(lo, 2, 1, "v" + u.ToLower(), "", "", "", "", "", "", "");
            // ONE and TWO share the oldest application's branch and are assigned; THREE, at
            // another station, is not.
            Assert.Equal(new[] { "ONE", "TWO" }, Db.Column(assigned, "CLIENT_NAME").OrderBy(x => x).ToArray());

            lo = Db.Open();
            // A user name missing from user_desc gives null and an error.
            Assert.Null(new Ekyc().UpdateAssignuser(lo, 2, "NOBODY" + u));
            Assert.Equal("ERROR : Username does not exists", lo.gcErrormessage);
        }

        [Fact]
        public void Special_characters_and_email_addresses()
        {
            var ekyc = new Ekyc();
            // Dots and spaces pass; each restricted character found is returned in the order met.
            Assert.Equal("", ekyc.checkspecialchar("R. K. SHAH"));
            Assert.Equal("@#", ekyc.checkspecialchar("A@B#C"));
            // Characters in the second argument are checked as well, so "-" is reported.
            Assert.Equal("-", ekyc.checkspecialchar("A-B", "-_"));
            Assert.True(ekyc.IsValidEmail("asha.rao@example.in"));
            // Without an "@" the address is rejected.
            Assert.False(ekyc.IsValidEmail("asha.rao.example.in"));
        }
    }
}
