using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Certificates the tests make with openssl, and passwords stored as the library reads them.</summary>
    internal static class Certificates
    {
        /// <summary>A self-signed certificate with its key in a PKCS#12 file (legacy encryption, which Mono reads).</summary>
        public static string Pkcs12(string name, string password)
        {
            // A unique folder per call, so certificates of several tests never overwrite each
            // other.
            string dir = Path.Combine(Path.GetTempPath(), name + Db.Unique(6));
            Directory.CreateDirectory(dir);
            // -nodes leaves the key unencrypted in k.pem. Only the PKCS#12 file carries the
            // password.
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout " + dir + "/k.pem -out " + dir + "/c.pem -days 2 -subj /CN=" + name);
            // The password goes onto a space-split command line, so it must hold no spaces.
            Openssl("pkcs12 -export -in " + dir + "/c.pem -inkey " + dir + "/k.pem -out " + dir + "/c.p12 -passout pass:" + password
                + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return dir + "/c.p12";
        }

        private static void Openssl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to its end before waiting. Otherwise a full pipe could
                // block openssl and WaitForExit would never return.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>A value encrypted as the library's Decrypt expects: 3DES (ECB, PKCS7) with the MD5 of the key.</summary>
        public static string Encrypt(string text, string key = "ekyccertificate")
        {
            // The 16-byte MD5 digest serves as a two-key 3DES key.
            using (var md5 = MD5.Create())
            using (var des = new TripleDESCryptoServiceProvider { Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key)), Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
