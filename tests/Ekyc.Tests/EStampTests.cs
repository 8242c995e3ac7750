/*
 * Tests e-Stamp stamping and download against local services holding one access key and one secret
 * key, and the reading of a client's e-sign data. The stamping test seeds the wallet, stamp log
 * and firm tables, stamps a small PDF, takes the document id from the new stamp log row, downloads
 * the stamped file to a temp folder, and checks the copy stored in the document store and the
 * stamp log. It ends with the two input checks on stamping. The e-sign test seeds two clients,
 * only one with a CKYC number, and reads each, plus one unknown client.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>e-Stamp documents against the web-services stand-in, and the e-sign data of a client.</summary>
    public class EStampTests
    {
        /// <summary>
        /// Used as the form code and, with a letter prefixed, as client codes, so rows from other
        /// runs never match.
        /// </summary>
        private readonly string u = Db.Unique(6);

        [Fact]
        public void A_document_is_stamped_then_downloaded_stored_and_logged()
        {
            // The keys given to Services match wallet 5's columns only, not wallet 4's.
            using (var services = new Services("setting|estamp.secretkey|secret-9", "setting|estamp.accesskey|access-9"))
            {
                // These deletes clear whole tables, which is why test parallelization is disabled
                // for the assembly.
                Db.Run(new[]
                {
                    "delete from fpwallet", "delete from fpstamplog", "delete from ekycintgmaster",
                    // the wallet was renewed: stamping and download both take the newest one logged
                    "insert into fpwallet values (4, :up, :base, 'access-8', 'secret-8', 'ORG1', 'W4')",
                    "insert into fpwallet values (5, :up, :base, 'access-9', 'secret-9', 'ORG1', 'W5')",
                    "insert into fpstamplog (fi_logid, fi_emailno, fi_walletno) values (1, 706896612252, 4)",
                    "insert into fpstamplog (fi_logid, fi_emailno, fi_walletno) values (2, 706896612252, 5)",
                    "insert into ekycintgmaster values ('Firmnumber', 'F1')",
                }, "up", services.Url("estamp/documents"), "base", services.Url("estamp").TrimEnd('/'));

                // A minimal PDF as ASCII bytes; the download is later compared byte for byte
                // against it.
                byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
                var lo = Db.Open();
                // On success the call returns a message naming the document and sets
                // gcErrormessage to "OK".
                string message = new Ekyc().getStampDocumentid(lo, u, "agreement.pdf", "asha@example.in", "9845012345", Convert.ToBase64String(pdf), "ASHA RAO");
                Assert.True(message == "Document agreement.pdf received for stamping", lo.gcErrormessage);
                Assert.Equal("OK", lo.gcErrormessage);
                // Single() demands exactly one stamp log row for this form code; the document id
                // stored there is what the download needs.
                DataRow log = Db.Read("select * from fpstamplog where fi_formcode = '" + u + "'").Rows.Cast<DataRow>().Single();
                Assert.Null(log["FA_REFID"] as string);
                Assert.Equal(message, log["FA_RESPONSEMESSAGE"]);
                string documentId = (string)log["FA_DOCUMENTID"];

                string folder = Path.Combine(Path.GetTempPath(), "stamped" + u);
                Directory.CreateDirectory(folder);
                lo = Db.Open();
                // The result "No. of Rows: " means success; the file is named from the client code
                // and the number passed, here "C" + u + "_7.pdf".
                Assert.True(new Ekyc().getStampPDFDownload(lo, 2, "C" + u, documentId, 7, folder) == "No. of Rows: ", lo.gcErrormessage);

                // The stamped file begins with the original bytes unchanged and carries "e-Stamp"
                // plus the document id after them.
                byte[] stamped = File.ReadAllBytes(folder + "\\C" + u + "_7.pdf");
                Assert.Equal(pdf, stamped.Take(pdf.Length).ToArray());
                Assert.Contains("e-Stamp " + documentId, Encoding.ASCII.GetString(stamped, pdf.Length, stamped.Length - pdf.Length));
                // The stored document equals the downloaded bytes, and its firm comes from the
                // 'Firmnumber' row seeded in ekycintgmaster.
                DataRow stored = Db.Read("select * from ekycdocstore where clientcode = 'C" + u + "'").Rows.Cast<DataRow>().Single();
                Assert.Equal(stamped, stored["DOCUMENT"]);
                Assert.Equal("F1", stored["FIRMNUMBER"]);
                DataRow logged = Db.Read("select * from ekycstamplog where clientcode = 'C" + u + "'").Rows.Cast<DataRow>().Single();
                Assert.Equal(documentId, logged["FILENAME"]);
                Assert.Equal("stamped", logged["SOURCEFOLDER"]);

                lo = Db.Open();
                // An empty document name is checked first and gives eSign:002.
                Assert.Null(new Ekyc().getStampDocumentid(lo, u, "", "", "", "x", "ASHA RAO"));
                Assert.Equal("eSign:002 Document name cannot be empty.", lo.gcErrormessage);
                lo = Db.Open();
                // With a name but empty contents the error is eSign:003.
                Assert.Null(new Ekyc().getStampDocumentid(lo, u, "a.pdf", "", "", "", "ASHA RAO"));
                Assert.Equal("eSign:003 Document contents cannot be empty.", lo.gcErrormessage);
            }
        }

        [Fact]
        public void The_e_sign_data_of_a_client_keeps_one_without_CKYC_details()
        {
            // "A" + u has a CKYC row and nominee data; "R" + u has neither, while both have a test
            // log row in the same cluster.
            Db.Run(new[]
            {
                "insert into clientmaster (firmnumber, branchcode, clientcode, clientname, segment_code, nominee2_mobile, nominee1_dob) values ('F1', 'B1', :c1, 'ASHA RAO', 'NSE', '9800000002', to_date('01/02/2010','dd/mm/yyyy'))",
                "insert into clientmaster (firmnumber, branchcode, clientcode, clientname, segment_code) values ('F1', 'B1', :c2, 'RAVI RAO', 'BSE')",
                "insert into ckycdetails values ('F1', 'B1', :c1, '12345678901234')",
                "insert into dbmltestekyclog (firm_code, client_code, format_type, clustercode) values ('F1', :c1, 'PDF', :cl)",
                "insert into dbmltestekyclog (firm_code, client_code, format_type, clustercode) values ('F1', :c2, 'PDF', :cl)",
            }, "c1", "A" + u, "c2", "R" + u, "cl", "CL" + u);

            var lo = Db.Open();
            // Returns a DataSet with HeadTable and DetailTable, or null with the reason in
            // gcErrormessage.
            DataSet withCkyc = new Ekyc().getDataforEsign(lo, "A" + u);
            Assert.True(withCkyc != null, lo.gcErrormessage);
            DataRow head = withCkyc.Tables["HeadTable"].Rows.Cast<DataRow>().Single();
            Assert.Equal("12345678901234", head["CKYC_ID_NO"]);
            Assert.Equal("9800000002", head["NOMINEE2_MOBILE"]);
            // The nominee's date of birth comes back as text in dd-mm-yyyy form.
            Assert.Equal("01-02-2010", head["NOMINEE1DOB"]);
            // The message counts the clients read, here one.
            Assert.Equal("Downloaded Clients:1", lo.gcErrormessage);
            Assert.Equal("Y", withCkyc.Tables["DetailTable"].Rows[0]["REPCANCHK"]);

            // A client without CKYC details still yields its head row, with a null CKYC number.
            DataRow without = new Ekyc().getDataforEsign(Db.Open(), "R" + u).Tables["HeadTable"].Rows.Cast<DataRow>().Single();
            Assert.Equal(DBNull.Value, without["CKYC_ID_NO"]);
            Assert.Equal("RAVI RAO", without["CLIENTNAME"]);

            lo = Db.Open();
            // An unknown client gives null and "No Records Found." rather than an empty set.
            Assert.Null(new Ekyc().getDataforEsign(lo, "NO" + u));
            Assert.Equal("No Records Found.", lo.gcErrormessage);
        }
    }
}
