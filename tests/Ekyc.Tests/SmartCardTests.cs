/*
 * Puts a signing certificate and its RSA private key into the CurrentUser My store. It then checks
 * that the key accepts the configured PIN and refuses another. It also checks that pancheckwithAPI
 * signs with the certificate whose serial number agencymst names. The constructor stores the key
 * under a container named from the certificate's to-be-signed bytes and adds the certificate.
 * Dispose removes both.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ekyc.MyCertificatePin;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>The signing certificate on a smart card (the token stand-in) and the PAN check signed with it.</summary>
    public class SmartCardTests : IDisposable
    {
        private readonly X509Certificate2 certificate;
        private readonly RSACryptoServiceProvider key;

        /// <summary>A certificate in the CurrentUser My store with its private key where Mono looks for it.</summary>
        public SmartCardTests()
        {
            // 4321 is the PIN the first test expects to be accepted and the PAN test stores
            // encrypted.
            Environment.SetEnvironmentVariable("EKYC_TOKEN_PIN", "4321");
            // Mono's store loses a private key with a part that starts with a zero byte, so such a key is made again
            X509Certificate2 withKey;
            RSAParameters parameters;
            do
            {
                // Each pass makes a fresh key pair. Exportable lets ExportParameters(true) return
                // the private parts that the loop condition checks.
                withKey = new X509Certificate2(Certificates.Pkcs12("ekyc-token", "p"), "p", X509KeyStorageFlags.Exportable);
                parameters = ((RSA)withKey.PrivateKey).ExportParameters(true);
            }
            while (new[] { parameters.D, parameters.P, parameters.Q, parameters.DP, parameters.DQ, parameters.InverseQ }.Any(part => part[0] == 0));

            // Mono keeps a store certificate's key in a container named by the hash of its to-be-signed part
            byte[] raw = withKey.RawData;
            // Byte 0 is the outer SEQUENCE tag. Reading starts at 1 and skips the outer length,
            // leaving at on the inner to-be-signed tag.
            int at = 1;
            Length(raw, ref at);
            // start marks the inner tag, and at++ steps past it to its length.
            int start = at++;
            int length = Length(raw, ref at);
            // The span covers the tag, the length bytes and the content. At - start counts tag
            // plus length bytes, for example 4 for a tag followed by 82 xx xx.
            byte[] tbs = new byte[at - start + length];
            Array.Copy(raw, start, tbs, 0, tbs.Length);
            string container = BitConverter.ToString(SHA256.Create().ComputeHash(tbs)).Replace("-", "");
            key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container });
            key.ImportParameters(parameters);
            key.PersistKeyInCsp = true;   // saves the key just imported

            certificate = new X509Certificate2(raw);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
        }

        /// <summary>
        /// Reads a DER length at at and moves past it. Below 0x80 the byte is the length itself.
        /// Otherwise its low seven bits count the big-endian bytes that follow, so 82 01 F4 gives
        /// 500.
        /// </summary>
        private static int Length(byte[] der, ref int at)
        {
            int first = der[at++];
            if (first < 0x80) return first;
            int value = 0;
            for (int n = first & 0x7f; n > 0; n--) value = (value << 8) | der[at++];
            return value;
        }

        private X509Certificate2 FromStore()
        {
            // A fresh store handle means the tests use the certificate as the store returns it,
            // not the object built in the constructor.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.OpenExistingOnly);
                return store.Certificates.Find(X509FindType.FindBySerialNumber, certificate.SerialNumber, false)[0];
            }
        }

        [Fact]
        public void The_token_takes_its_own_PIN_and_refuses_another()
        {
            FromStore().SetPinForPrivateKey("4321");
            var refused = Assert.Throws<Win32Exception>(() => FromStore().SetPinForPrivateKey("1111"));
            // unchecked turns the unsigned code into the negative int that NativeErrorCode holds.
            Assert.Equal(unchecked((int)0x8010006B), refused.NativeErrorCode);
        }

        [Fact]
        public void The_PAN_check_signs_with_the_card_s_certificate()
        {
            using (var services = new Services("setting|vaslibrary.user|LAN01", "pan|ABCDE1234F|ASHA RAO|15/08/1990|VALID|BLR"))
            {
                Db.Run(new[]
                {
                    "delete from agencymst", "delete from facttabl",
                    "insert into agencymst (vaslibrarycode, gccaadnumber, gclanid, esignpassword, gauncertificatepath, lcdigitalsignature) values (:url, :serial, 'LAN01', :pin, 'AGENT', 'YES')",
                    "insert into facttabl values ('BLR', 'BENGALURU')",
                }, "url", services.Url("vaslibrary/pan"), "serial", certificate.SerialNumber, "pin", Certificates.Encrypt("4321"));

                var lo = Db.Open();
                // The result joins Y, the city looked up for code BLR in facttabl, the name, the
                // status and the birth date with |.
                Assert.True(new Ekyc().pancheckwithAPI(lo, 2, "ABCDE1234F", false) == "Y|BENGALURU|ASHA RAO|VALID|15/08/1990", lo.gcErrormessage);

                // Serial 00 matches no certificate in the store, so the call returns null and
                // names the serial.
                Db.Run("update agencymst set gccaadnumber = '00'");
                lo = Db.Open();
                Assert.Null(new Ekyc().pancheckwithAPI(lo, 2, "ABCDE1234F", false));
                Assert.Equal("No Digital Certificate of Serializable Number : 00", lo.gcErrormessage);
            }
        }

        public void Dispose()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(certificate);
            }
            // Turning persistence off before Clear deletes the key container instead of leaving it
            // in place.
            key.PersistKeyInCsp = false;
            key.Clear();
        }
    }
}
