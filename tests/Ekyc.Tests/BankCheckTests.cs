/*
 * Tests the library's bank-account checks and IMPS status enquiry against local HTTP services that
 * Services builds from the Registry lines. Before each call, the Digio or Nsdl helper rewrites the
 * provider rows in the database, and those rows decide which endpoint getbankresponce reaches.
 * Every call gets a fresh connection from Db.Open. After each call the test asserts on the
 * returned DataTable or null, and on the text left in lo.gcErrormessage. Calls made after the
 * using block ends, or made with keys that differ from the Registry, are expected to fail.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Bank account checks against the web-services stand-in: Digio and NSDL penny drops, IMPS status.</summary>
    public class BankCheckTests
    {
        /// <summary>
        /// Six unique characters behind "F" make a firm number of this test instance's own, so its
        /// ekycapisettings row does not clash with rows from other tests; xUnit builds a new
        /// instance for each test.
        /// </summary>
        private readonly string firm = "F" + Db.Unique(6);

        /// <summary>
        /// Each pipe-separated line is handed to Services. The credentials here must match the ones
        /// the helpers write: ekycuser/s3cret, partner-key for entity ENT01, maker scheme MAKER7
        /// and source EKYC. The one account line is the only account the checks can find.
        /// </summary>
        private static readonly string[] Registry =
        {
            "setting|digio.user|ekycuser", "setting|digio.password|s3cret",
            "setting|nsdl.partnertoken.ENT01|partner-key", "setting|imps.makerscheme|MAKER7", "setting|imps.sourcesystem|EKYC",
            "account|50100012345678|HDFC0000123|ASHA RAO",
        };

        /// <summary>
        /// Clears every ekycintgmaster row, selects DIGIO as provider and adds this firm's
        /// ekycapisettings row, with the same bank_account URL bound for codedesc, c_digiourl and
        /// kycurl. Callers must therefore set lo.gcFirmnumber to firm.
        /// </summary>
        private void Digio(Services services)
        {
            Db.Run(new[]
            {
                "delete from ekycintgmaster", "insert into ekycintgmaster values ('Provider', 'DIGIO')",
                "insert into ekycapisettings (firmnumber, codedesc, question, answer, c_digiosa, c_digioak, c_digiourl, kycurl) values (:firm, :url, 'ekycuser', 's3cret', 'salt', 'key', :url, :url)",
            }, "firm", firm, "url", services.Url("digio/bank_account"));
        }

        /// <summary>
        /// Static, because nothing here is keyed by firm. It rewrites both ekycintgmaster and
        /// ekycparam, so a second call fully replaces the first; passing a token other than
        /// partner-key makes the request disagree with the Registry's nsdl.partnertoken.ENT01.
        /// </summary>
        private static void Nsdl(Services services, string partnerToken)
        {
            Db.Run(new[]
            {
                "delete from ekycintgmaster", "insert into ekycintgmaster values ('Provider', 'NSDL')", "insert into ekycintgmaster values ('Digiostatus', 'N')",
                "insert into ekycintgmaster values ('Inputmode', 'API')", "insert into ekycintgmaster values ('Entitytoken', 'ENT01')",
                "insert into ekycintgmaster values ('Partnertoken', :token)", "insert into ekycintgmaster values ('Pennydropurl', :url)",
                "delete from ekycparam", "insert into ekycparam values ('IMPSENQURL', :imps)", "insert into ekycparam values ('IMPSENQSOURCESYSID', 'EKYC')",
                "insert into ekycparam values ('IMPSSTSENQCHECKERSCID', 'CHECK3')", "insert into ekycparam values ('IMPSSTSENQMAKERSCID', 'MAKER7')",
            }, "token", partnerToken, "url", services.Url("nsdl/pennydrop"), "imps", services.Url("imps/status"));
        }

        [Fact]
        public void Digio_gives_the_holder_of_a_registered_account_and_its_error_for_another()
        {
            // Disposing services at the end of this block stops the endpoints, which the last part
            // of the test relies on.
            using (var services = new Services(Registry))
            {
                Digio(services);
                var lo = Db.Open();
                lo.gcFirmnumber = firm;
                string reference;
                DataTable found = new Ekyc().getbankresponce(lo, "50100012345678", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference);
                Assert.True(found != null, lo.gcErrormessage);
                Assert.Equal("ASHA RAO", found.Rows[0]["beneficiary_name_with_bank"]);
                lo.gcConn.Close();

                lo = Db.Open();
                lo.gcFirmnumber = firm;
                // An account number missing from the Registry gives null, and the service's own
                // message comes back behind the "Error at Server Script : " prefix.
                Assert.Null(new Ekyc().getbankresponce(lo, "99999", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference));
                Assert.Equal("Error at Server Script : Account 99999 not found at HDFC0000123", lo.gcErrormessage);
            }

            // the service is down: no reply at all
            var down = Db.Open();
            // The ekycapisettings row still points at the disposed services' URL, so the call gets
            // no reply at all; the test demands only null and a message other than "OK".
            down.gcFirmnumber = firm;
            string none;
            Assert.Null(new Ekyc().getbankresponce(down, "50100012345678", "HDFC0000123", "ASHA RAO", "10.1.1.1", out none));
            Assert.NotEqual("OK", down.gcErrormessage);
        }

        [Fact]
        public void Three_bank_checks_in_one_program_all_answer()
        {
            using (var services = new Services(Registry))
            {
                Digio(services);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // Each of the three calls opens its own connection. Putting the call number in the
                // failure message shows which of the three went wrong, and the 30-second bound
                // catches calls that only succeed after a long wait.
                for (int call = 1; call <= 3; call++)
                {
                    var lo = Db.Open();
                    lo.gcFirmnumber = firm;
                    string reference;
                    DataTable found = new Ekyc().getbankresponce(lo, "50100012345678", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference);
                    Assert.True(found != null, "call " + call + ": " + lo.gcErrormessage);
                }
                // a reply left open holds one of the host's two connections until it times out
                Assert.True(watch.Elapsed.TotalSeconds < 30, "three calls took " + watch.Elapsed);
            }
        }

        [Fact]
        public void NSDL_checks_a_signed_request_and_IMPS_tells_its_status_by_reference()
        {
            using (var services = new Services(Registry))
            {
                // partner-key matches the Registry, so this request is accepted.
                Nsdl(services, "partner-key");
                var lo = Db.Open();
                string reference;
                // No gcFirmnumber is set here, because the NSDL rows written by Nsdl are not
                // stored per firm.
                DataTable found = new Ekyc().getbankresponce(lo, "50100012345678", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference);
                Assert.True(found != null, lo.gcErrormessage);
                Assert.Equal("SUCCESS", found.Rows[0]["status"]);
                Assert.Equal("ASHA RAO", found.Rows[0]["nameAsPerBank"]);
                // The out reference equals the reply's reqId, and the status enquiry that follows
                // uses it as its key.
                Assert.Equal(found.Rows[0]["reqId"], reference);

                DataTable status = new Ekyc().getIMPSstatusenquiry(Db.Open(), reference, "U1");
                Assert.Equal("SUCCESS", status.Rows[0]["status"]);
                Assert.Equal("ASHA RAO", status.Rows[0]["nameAsPerBank"]);
                // An unknown reference still returns a row, with status NOT_FOUND, rather than
                // null.
                Assert.Equal("NOT_FOUND", new Ekyc().getIMPSstatusenquiry(Db.Open(), "01012000000000", "U2").Rows[0]["status"]);
                // the token is made with the maker scheme both sides hold; one made with another key is refused
                Db.Run("update ekycparam set param_value = 'MAKER8' where param_name = 'IMPSSTSENQMAKERSCID'");
                // The ekycparam row now holds MAKER8 while the Registry holds MAKER7, so the same
                // enquiry is refused with (401).
                lo = Db.Open();
                Assert.Null(new Ekyc().getIMPSstatusenquiry(lo, reference, "U3"));
                Assert.Contains("(401)", lo.gcErrormessage);

                // Rewrites the provider rows with a token the Registry does not hold, then calls
                // the NSDL method directly.
                Nsdl(services, "wrong-key");
                lo = Db.Open();
                Assert.Null(new Ekyc().getNSDLpennydropresonse(lo, "50100012345678", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference));
                Assert.StartsWith("Error at Server Script : The remote server returned an error: (401)", lo.gcErrormessage);
            }
        }

        [Fact]
        public void A_blank_account_or_IFSC_or_missing_settings_stop_before_any_call()
        {
            // No Services exist in this test, so each expected message must come from the
            // library's own checks before any HTTP request.
            string reference;
            var lo = Db.Open();
            Assert.Null(new Ekyc().getbankresponce(lo, "", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference));
            Assert.Equal(EKYCMSG.MESSAGE162327, lo.gcErrormessage);
            lo = Db.Open();
            Assert.Null(new Ekyc().getNSDLpennydropresonse(lo, "123", "", "ASHA RAO", "10.1.1.1", out reference));
            Assert.Equal(EKYCMSG.MESSAGE162404, lo.gcErrormessage);

            // Emptying both settings tables leaves them empty for whatever runs next; every other
            // test here rewrites them before use.
            Db.Run(new[] { "delete from ekycintgmaster", "delete from ekycparam" });
            lo = Db.Open();
            Assert.Null(new Ekyc().getNSDLpennydropresonse(lo, "123", "HDFC0000123", "ASHA RAO", "10.1.1.1", out reference));
            Assert.Equal(EKYCMSG.MESSAGE164042, lo.gcErrormessage);
            lo = Db.Open();
            Assert.Null(new Ekyc().getIMPSstatusenquiry(lo, "R1", "U1"));
            Assert.Equal("Config values are missing,kindly contact Norlerix team", lo.gcErrormessage);
        }
    }
}
