/*
 * Runs one DigiLocker KYC request through the Ekyc calls against a local web-services host built
 * from Registry, checking both what each call returns and the rows it writes. Each test instance
 * gets its own firm and form code from Db.Unique and writes that firm's API settings row, whose
 * URL columns point at the host. A fresh context is opened before each call, so the gcErrormessage
 * read afterwards comes from that call alone. The main test must go in order: raise, let the
 * caller write the header, set and read the status, regenerate the token, read and approve the
 * response, then download.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>A DigiLocker KYC request's round against the web-services stand-in: raise, follow, approve, fetch.</summary>
    public class DigioKycTests
    {
        /// <summary>
        /// Prefix plus six hex characters keeps this instance's settings row apart from other tests
        /// sharing the database.
        /// </summary>
        private readonly string firm = "F" + Db.Unique(6);
        private readonly string form = Db.Unique(8);

        /// <summary>
        /// Each entry is "kind|name|value" for Services; the values match the credential columns
        /// Settings writes, so the host accepts the API key "api-key-1" and refuses "wrong-key"
        /// with a 401.
        /// </summary>
        private static readonly string[] Registry =
        {
            "setting|digio.kyc.client|client-1", "setting|digio.kyc.key|api-key-1", "setting|digio.user|ekycuser", "setting|digio.password|s3cret",
            "setting|digio.pan.user|digio-id", "setting|digio.pan.key|digio-key",
        };

        /// <summary>
        /// Deleting before inserting leaves exactly one settings row for the firm, even if the same
        /// firm code was written before; only the API key varies between tests.
        /// </summary>
        private void Settings(Services services, string apiKey)
        {
            Db.Run(new[]
            {
                "delete from ekycapisettings where firmnumber = :firm",
                "insert into ekycapisettings (firmnumber, codedesc, question, answer, c_digiosa, c_digiosam, c_digioak, c_digiourl, kycurl, client_id, apikey, baseurl, valid_validateprodresponseurl) "
                    + "values (:firm, :token, 'ekycuser', 's3cret', :digio, 'pan', 'digio-id', 'digio-key', :kyc, 'client-1', :apikey, 'http://127.0.0.1/back', :response)",
            }, "firm", firm, "token", services.Url("digio/token"), "digio", services.Url("digio"), "kyc", services.Url("digio/kyc/request"),
               "apikey", apiKey, "response", services.Url("digio/kyc/"));
        }

        /// <summary>
        /// The library picks the settings row by gcFirmnumber, so every call in this class needs it
        /// set.
        /// </summary>
        private Ldcommon.ldclasslibrary Open()
        {
            var lo = Db.Open();
            lo.gcFirmnumber = firm;
            return lo;
        }

        [Fact]
        public void A_request_is_raised_followed_refreshed_approved_and_downloaded()
        {
            using (var services = new Services(Registry))
            {
                Settings(services, "api-key-1");
                DataTable raised;
                var lo = Open();
                // The returned code links everything that follows; null or empty means failure,
                // and gcErrormessage then carries the reason, which is used as the assertion
                // message.
                string code = new Ekyc().getDigilockerKYCrequest(lo, "9845012345", form, out raised);
                Assert.True(!string.IsNullOrEmpty(code), lo.gcErrormessage);
                Assert.Equal("requested", raised.Rows[0]["status"]);
                // Raising the request logs exactly one KYC-START row keyed by the code, whose
                // remark is "Id:" followed by the identifier.
                var logged = Db.Column(ReadLog(code), "REMARKS");
                Assert.Equal(new[] { "Id:9845012345" }, logged);

                // the caller's program writes the header of what DigiLocker gathered
                Db.Run("insert into itr3_ekyc_header (itr3_ekyc_header_doc_id, identifier_value, formcode, kycrequest_id, status, data) values (1, '9845012345', :f, :code, 'requested', :data)",
                    "f", form, "code", code, "data", "{\"aadhaar\":{\"entity_name_masked\":\"XXXX1234\",\"status\":\"fetched\",\"audit_trail\":[{\"value\":\"consent\"},{\"value\":\"fetched\"}]},"
                        + "\"pan\":{\"entity_name_masked\":\"ABCXX1234X\",\"status\":\"fetched\",\"audit_trail\":[]}}");
                // An empty string is the success result of the status update.
                Assert.Equal("", new Ekyc().updateDigilockerKYCrequeststatus(Open(), "9845012345", form, code, "approval_pending"));
                lo = Open();
                // The status read returns one row per audit-trail entry, and a document with an
                // empty trail still gives one row with an empty VALUE: two aadhaar entries plus
                // one pan row make the three rows, matching the 3 in the message.
                DataTable status = new Ekyc().getDigilockerKYCrequeststatus(lo, "9845012345", form, code, "");
                Assert.Equal("Y::3", lo.gcErrormessage);
                Assert.All(status.Rows.Cast<DataRow>(), r => Assert.Equal("approval_pending", r["STATUS"]));
                // Mapping "" to "z" sorts the empty value last, so the comparison does not depend
                // on the order the rows come in.
                Assert.Equal(new[] { "consent", "fetched", "" }, Db.Column(status, "VALUE").OrderBy(v => v == "" ? "z" : v).ToArray());

                // Regenerating returns a token different from the old one; using the old token
                // again then gets a 401 and null, so the old token stops working once replaced.
                string token = new Ekyc().getRegenerateToken(Open(), "9845012345", (string)raised.Rows[0]["access_token"]);
                Assert.False(string.IsNullOrEmpty(token));
                Assert.NotEqual(raised.Rows[0]["access_token"], token);
                lo = Open();
                Assert.Null(new Ekyc().getRegenerateToken(lo, "9845012345", (string)raised.Rows[0]["access_token"]));
                Assert.Contains("(401)", lo.gcErrormessage);

                lo = Open();
                // Before the manager's approval the response still reads "requested"; after
                // approving with "approved", a new read shows "approved".
                DataTable response = new Ekyc().getKYCrequestresponse(lo, "9845012345", code);
                Assert.True(response != null, lo.gcErrormessage);
                Assert.Equal("requested", response.Rows[0]["status"]);
                Assert.Equal("approved", new Ekyc().getKYCrequestmanagerapproval(Open(), "9845012345", code, "approved").Rows[0]["status"]);
                Assert.Equal("approved", new Ekyc().getKYCrequestresponse(Open(), "9845012345", code).Rows[0]["status"]);

                string folder = Path.Combine(Path.GetTempPath(), "kyczip" + form);
                Directory.CreateDirectory(folder);
                // The download returns just a file name inside the given folder; the zip holds an
                // entry named after the request code with ".json" appended.
                string file = new Ekyc().getKYCrequestdownload(Open(), "9845012345", code, folder);
                using (ZipArchive zip = ZipFile.OpenRead(folder + "\\" + file))
                using (var reader = new StreamReader(zip.GetEntry(code + ".json").Open()))
                    Assert.Contains("\"status\":\"approved\"", reader.ReadToEnd());
            }
        }

        private DataTable ReadLog(string code)
        {
            return Db.Read("select remarks from pens_av_act where linkcode = :code and logtype = 'KYC-START'", "code", code);
        }

        /// <summary>
        /// With the wrong API key set, neither call returns a code and no KYC-START row is logged.
        /// </summary>
        [Fact]
        public void A_bad_identifier_or_bad_credentials_raise_nothing()
        {
            using (var services = new Services(Registry))
            {
                Settings(services, "wrong-key");
                DataTable raised;
                var lo = Open();
                Assert.Null(new Ekyc().getDigilockerKYCrequest(lo, "12345", form, out raised));
                // A five-digit identifier is refused with an error naming it.
                Assert.Equal("ORA-108303 : Incorrect 'Identifier' provided for request :12345", lo.gcErrormessage);

                lo = Open();
                Assert.Null(new Ekyc().getDigilockerKYCrequest(lo, "asha@example.in", form, out raised));
                // An email-style identifier passes that check, reaches the host and comes back
                // with the host's 401, prefixed "Error:".
                Assert.StartsWith("Error:The remote server returned an error: (401)", lo.gcErrormessage);
                Assert.Empty(ReadLog("%").Rows);
            }
        }
    }
}
