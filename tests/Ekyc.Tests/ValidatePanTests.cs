/*
 * Checks ValidatePAN against three lists: av_panno_blacklist, invalid_pisdata_pan, and the
 * multiplepan column of av_invalid_pan_admin. A PAN on no list returns true with OK. A listed PAN
 * returns false with one reason for each list it is on, after a common prefix. A connection never
 * opened returns false with the closed-connection message.
 */
using System.Data;
using Xunit;

namespace Ekyc.Tests
{
    public class ValidatePanTests
    {
        [Fact]
        public void A_pan_on_no_list_is_allowed()
        {
            var lo = Db.Open();
            // A two-letter prefix and a unique code give a PAN that is on no list.
            Assert.True(new Ekyc().ValidatePAN(lo, 2, "F1", "AB" + Db.Unique(8)));
            Assert.Equal("OK", lo.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);
        }

        [Fact]
        public void A_pan_on_each_list_is_refused_with_the_reasons()
        {
            string blacklisted = "BL" + Db.Unique(8), invalid = "IV" + Db.Unique(8), admin = "AD" + Db.Unique(8);
            // The blacklisted PAN is also on the invalid list, so its message carries two reasons.
            // The admin row matches through multiplepan, not panno.
            Db.Run(new[]
            {
                "insert into av_panno_blacklist (panno) values (:bl)",
                "insert into invalid_pisdata_pan (panno) values (:bl)",
                "insert into invalid_pisdata_pan (panno) values (:iv)",
                "insert into av_invalid_pan_admin (panno, multiplepan) values ('XXXXX0000X', :ad)",
            }, "bl", blacklisted, "iv", invalid, "ad", admin);

            var lo = Db.Open();
            Assert.False(new Ekyc().ValidatePAN(lo, 2, "F1", blacklisted));
            Assert.Equal("Bank Payload Validation Errors : PAN Number has reported fraudulent earlier due to : Already blacklisted\n"
                + "\nPAN Number is invalid as reported in pension referal.Invalid PAN\n", lo.gcErrormessage);

            lo = Db.Open();
            Assert.False(new Ekyc().ValidatePAN(lo, 2, "F1", invalid));
            Assert.Equal("Bank Payload Validation Errors : \nPAN Number is invalid as reported in pension referal.Invalid PAN\n", lo.gcErrormessage);

            lo = Db.Open();
            Assert.False(new Ekyc().ValidatePAN(lo, 2, "F1", admin));
            Assert.Contains("PAN Number is invalid as reported by law team.Invalid as reported admin", lo.gcErrormessage);
        }

        [Fact]
        public void A_closed_connection_refuses()
        {
            // This object is built straight from the connection string without Db.Open, so its
            // connection is not open.
            var lo = new Ldcommon.ldclasslibrary(Db.Connectionstring);
            Assert.False(new Ekyc().ValidatePAN(lo, 2, "F1", "ABCDE1234F"));
            Assert.Equal("ORA-99999 : Database connection closed..", lo.gcErrormessage);
        }
    }
}
