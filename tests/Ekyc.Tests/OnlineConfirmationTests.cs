/*
 * Sends a confirmation CSV to an upload endpoint and imports it into onlineclientconfirmation.
 * Services runs the endpoint writing into the uploads folder, and ekycparam's FILEUPLOADURL points
 * getClientImport at it. Caller puts the same folder in gcOracledmpdir. A well-formed file imports
 * both rows and a semicolon-separated one imports none. Once Services is disposed, the upload
 * itself fails.
 */
using System.Data;
using System.IO;
using Ekycdata;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Importing a client confirmation file through the upload server and the import procedure.</summary>
    public class OnlineConfirmationTests
    {
        private readonly string u = Db.Unique(6);
        /// <summary>
        /// Kept with a trailing '/', the form both the service setting and gcOracledmpdir receive.
        /// </summary>
        private readonly string uploads = Path.Combine(Path.GetTempPath(), "ekycimport" + Db.Unique(6)) + "/";

        private string File(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), "outbox" + u);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        private static int Imported(string client)
        {
            // Counts rows whose client code starts with the prefix, so u alone matches both u+A
            // and u+B.
            return Db.Read("select * from onlineclientconfirmation where clientcode like :client", "client", client + "%").Rows.Count;
        }

        private Ldcommon.ldclasslibrary Caller()
        {
            var lo = Db.Open();
            lo.gcOracledmpdir = uploads;
            return lo;
        }

        [Fact]
        public void A_confirmation_file_is_uploaded_and_imported()
        {
            Directory.CreateDirectory(uploads);
            using (var services = new Services("setting|upload.folder|" + uploads))
            {
                Db.Run(new[] { "delete from ekycparam", "insert into ekycparam values ('FILEUPLOADURL', :url)" }, "url", services.Url("upload"));

                // Header plus two data rows, one ending in a bare newline and one in carriage
                // return and newline.
                string good = File("confirm" + u + ".csv", "clientcode,confirmedon,status,remarks\n" + u + "A,01/12/2026,CONFIRMED,ok\r\n" + u + "B,02/12/2026,DISPUTED,wrong quantity\n");
                var lo = Caller();
                Assert.True(new Onlineclientconfirmation().getClientImport(good, lo), lo.gcErrormessage);
                Assert.Equal("Y:File Imported Successfully!", lo.gcErrormessage);
                Assert.Equal(2, Imported(u));

                // Semicolons instead of commas and a missing column, so nothing for u+C may be
                // stored.
                string bad = File("broken" + u + ".csv", "clientcode,confirmedon,status,remarks\n" + u + "C;01/12/2026;CONFIRMED\n");
                lo = Caller();
                Assert.False(new Onlineclientconfirmation().getClientImport(bad, lo));
                Assert.Equal(0, Imported(u + "C"));
            }

            // the upload server is down
            var down = Caller();
            Assert.False(new Onlineclientconfirmation().getClientImport(File("late" + u + ".csv", "x"), down));
            Assert.StartsWith("N:File upload failed", down.gcErrormessage);
        }
    }
}
