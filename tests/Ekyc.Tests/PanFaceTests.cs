/*
 * Tests the PAN checks and the face match of Ekyc against HTTP endpoints that Services serves,
 * configured by the Registry lines. Each test points a settings table (agencymst or
 * ekycapisettings) at a Services URL, then calls Ekyc and checks the returned string or table and
 * gcErrormessage. The signed PAN check also needs a PKCS#12 file beside the test binaries and its
 * password stored through Certificates.Encrypt, which Ekyc.Decrypt must read back.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>PAN checks (vasLibrary, Digio) and the face match against the web-services stand-in.</summary>
    public class PanFaceTests
    {
        /// <summary>
        /// Settings the endpoints check, and one PAN record: number, holder name, birth date,
        /// status, and city code BLR, which facttabl later turns into a city name.
        /// </summary>
        private static readonly string[] Registry =
        {
            "setting|vaslibrary.user|LAN01", "setting|digio.pan.user|digio-id", "setting|digio.pan.key|digio-key",
            "setting|facematch.id|VAS01", "setting|facematch.token|vaslibrarytoken",
            "pan|ABCDE1234F|ASHA RAO|15/08/1990|VALID|BLR",
        };

        [Fact]
        public void Decrypt_reads_what_was_encrypted_with_the_same_key()
        {
            // Output of Certificates.Encrypt must decrypt under 'ekyccertificate'; any other key
            // is expected to throw CryptographicException or a subclass.
            Assert.Equal("cert-pass", Ekyc.Decrypt(Certificates.Encrypt("cert-pass"), "ekyccertificate"));
            Assert.ThrowsAny<CryptographicException>(() => Ekyc.Decrypt(Certificates.Encrypt("cert-pass"), "another key"));
        }

        [Fact]
        public void The_vasLibrary_check_takes_a_signed_request_and_names_the_holder_s_city()
        {
            // the certificate the library signs with, in its folder under the name it joins with "\\"
            string p12 = Certificates.Pkcs12("vaslibrary", "cert-pass");
            File.Copy(p12, AppDomain.CurrentDomain.BaseDirectory + "\\vaslibrary.p12", true);

            using (var services = new Services(Registry))
            {
                // agencymst supplies the endpoint URL, the LAN id matching vaslibrary.user and the
                // encrypted password; errortable supplies the text for a NOTFOUND reply.
                Db.Run(new[]
                {
                    "delete from agencymst", "delete from facttabl", "delete from errortable",
                    "insert into agencymst (vaslibrarycode, gclanid, esignpassword, gauncertificatepath, lcdigitalsignature) values (:url, 'LAN01', :pass, 'AGENT', 'NO')",
                    "insert into facttabl values ('BLR', 'BENGALURU')",
                    "insert into errortable values ('NOTFOUND', 'PAN is not in the income tax records')",
                }, "url", services.Url("vaslibrary/pan"), "pass", Certificates.Encrypt("cert-pass"));

                var lo = Db.Open();
                // The PAN goes in lower case; the reply joins Y, the city mapped from BLR, holder
                // name, status and birth date with '|'.
                Assert.Equal("Y|BENGALURU|ASHA RAO|VALID|15/08/1990", new Ekyc().pancheckwithAPI(lo, 2, "abcde1234f", false));

                lo = Db.Open();
                Assert.Null(new Ekyc().pancheckwithAPI(lo, 2, "ZZZZZ9999Z", false));
                // An unknown PAN returns null, and the errortable text for NOTFOUND follows
                // 'ERROR: '.
                Assert.Equal("ERROR: PAN is not in the income tax records", lo.gcErrormessage);
            }
        }

        /// <summary>
        /// Draws a size-by-size PNG of noisy gradients; a fixed seed repeats the image on every
        /// run, and different seeds give different images.
        /// </summary>
        private static void Image(string path, int size, int seed)
        {
            var random = new Random(seed);
            using (var bitmap = new Bitmap(size, size))
            {
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        // Gradient plus noise wrapped into 0..255: at size 240, x = 120 gives 127
                        // plus 0 to 39, and x = 239 gives 253 + 39 = 292, which wraps to 36.
                        int shade = (x * 255 / size + random.Next(40)) % 256;
                        bitmap.SetPixel(x, y, Color.FromArgb(shade, (shade + y) % 256, random.Next(256)));
                    }
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        [Fact]
        public void Two_faces_get_a_score_and_a_small_image_is_refused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "faces" + Db.Unique(6));
            Directory.CreateDirectory(dir);
            Image(dir + "\\firm.png", 240, 1);
            Image(dir + "\\person.png", 240, 2);
            // The 50 px image is expected to fail both the file-size and the 200 by 200 resolution
            // checks.
            Image(dir + "\\small.png", 50, 3);

            using (var services = new Services(Registry))
            {
                // Here gclanid carries the endpoint URL and vaslibrarycode the id matching
                // facematch.id.
                Db.Run(new[] { "delete from agencymst", "insert into agencymst (vaslibrarycode, gclanid) values ('VAS01', :url)" }, "url", services.Url("facematch"));

                var lo = Db.Open();
                string score = new Ekyc().ImageComparewithAPI(lo, 2, dir, "firm.png", "person.png");
                Assert.True(score != null, lo.gcErrormessage);
                // Expected shape: 'Image Score : ', a number with optional decimals, '%/', then a
                // second number.
                Assert.Matches(@"^Image Score : \d+(\.\d+)?%/\d+(\.\d+)?$", score);

                lo = Db.Open();
                Assert.Null(new Ekyc().ImageComparewithAPI(lo, 2, dir, "firm.png", "small.png"));
                // Both failed checks come back in one message, each followed by '~'.
                Assert.Equal("Error:Image Dimension must be 10 KB You Have Uplaoded the Individual Image File of Size less than 10 KB .~Image Resolution must be 200px X 200px .~", lo.gcErrormessage);
            }
        }

        [Fact]
        public void Digio_matches_the_name_and_birth_date_of_a_PAN()
        {
            using (var services = new Services(Registry))
            {
                Db.Run(new[]
                {
                    "delete from ekycapisettings",
                    "insert into ekycapisettings (firmnumber, codedesc, question, answer, c_digiosa, c_digiosam, c_digioak, c_digiourl, kycurl) values ('F1', 'x', 'u', 'p', 's', :url, 'digio-id', 'digio-key', 'k')",
                }, "url", services.Url("digio/pan"));

                // The same name in mixed case and the registered birth date both match, reported
                // as the strings 'true'.
                DataTable match = new Ekyc().getPancheckwithdigio(Db.Open(), "ABCDE1234F", "Asha Rao", "15/08/1990");
                Assert.Equal("true", match.Rows[0]["name_matched"]);
                Assert.Equal("true", match.Rows[0]["dob_matched"]);

                DataTable other = new Ekyc().getPancheckwithdigio(Db.Open(), "ABCDE1234F", "Asha Rani", "16/08/1990");
                Assert.Equal("false", other.Rows[0]["name_matched"]);
                Assert.Equal("false", other.Rows[0]["dob_matched"]);

                var lo = Db.Open();
                // An empty birth date returns null with its own message.
                Assert.Null(new Ekyc().getPancheckwithdigio(lo, "ABCDE1234F", "Asha Rao", ""));
                Assert.Equal("Date of birth Blank", lo.gcErrormessage);
            }
        }
    }
}
