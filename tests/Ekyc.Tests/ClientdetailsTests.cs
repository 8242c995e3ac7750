/*
 * Tests the client look-ups of Ekycdata.Clientdetails against rows the test inserts itself: client
 * search by PAN, mobile, e-mail or CC address, client-code validation, sub-brokerage slabs and the
 * error log file. Every inserted row belongs to a random numeric firm and carries the unique
 * prefix u in its code, so assertions can match exact code lists. Passing true as the extra last
 * argument makes the search include ccmclientmaster as well as ekycclientmaster. A connection that
 * was never opened is expected to give null and the message "15".
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ekycdata;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Existing clients, client codes and sub-brokerage slabs (Ekycdata.Clientdetails).</summary>
    public class ClientdetailsTests
    {
        /// <summary>
        /// Gives a number from 10000 to 99998, which always has five digits. For example, a hash of
        /// 123456 gives 123456 % 89999 = 33457, and the firm becomes 43457. It is parsed back to
        /// int when bound.
        /// </summary>
        private readonly string firm = (10000 + Math.Abs(Guid.NewGuid().GetHashCode()) % 89999).ToString();
        private readonly string u = Db.Unique(5);

        /// <summary>
        /// All four clients share one PAN. The third has status 'C', and the fourth exists only in
        /// ccmclientmaster; u || '1' builds each client code in SQL from the bound prefix.
        /// </summary>
        private void Clients()
        {
            Db.Run(new[]
            {
                "insert into ekycclientmaster (firmnumber, clientcode, clientname, pannumber, mobilenumber, emailaddress, terminalnumber) values (:firm, :u || '1', 'ASHA RAO', 'ABCDE1234F', '9845000001', 'asha@example.in', 'T1')",
                "insert into ekycclientmaster (firmnumber, clientcode, clientname, pannumber, mobilenumber, emailaddress, terminalnumber, emailccaddress) values (:firm, :u || '2', 'ASHA RAO HUF', 'ABCDE1234F', '9845000002', 'huf@example.in', 'T2', 'cc@example.in')",
                "insert into ekycclientmaster (firmnumber, clientcode, clientname, pannumber, mobilenumber, status) values (:firm, :u || '3', 'CLOSED ONE', 'ABCDE1234F', '9845000003', 'C')",
                "insert into ccmclientmaster (firmnumber, clientcode, clientname, pannumber, mobilenumber) values (:firm, :u || '9', 'ASHA R', 'ABCDE1234F', '9845000009')",
            }, "firm", int.Parse(firm), "u", u);
        }

        [Fact]
        public void Clients_are_found_by_PAN_mobile_or_e_mail_within_the_firm()
        {
            Clients();
            var lo = Db.Open();
            DataTable byPan = new Clientdetails().Ekyc_clientinformation("ABCDE1234F", "", "", "", true, lo, firm);
            // Only u1 and u2 come back, even though three ekycclientmaster rows share the PAN, so
            // the row with status 'C' is expected to be left out.
            Assert.Equal(new[] { u + "1", u + "2" }, Db.Column(byPan, "CLIENTCODE").OrderBy(x => x).ToArray());
            Assert.Equal("Data loaded2", lo.gcErrormessage);

            // Adding the mobile number to the PAN narrows the result to the one matching client.
            Assert.Equal(new[] { u + "2" }, Db.Column(new Clientdetails().Ekyc_clientinformation("ABCDE1234F", "9845000002", "", "", true, Db.Open(), firm), "CLIENTCODE"));

            // With the trailing true, the ccmclientmaster client u9 joins the two ekycclientmaster
            // clients.
            DataTable fromCcm = new Clientdetails().Ekyc_clientinformation("ABCDE1234F", "", "", "", true, Db.Open(), firm, true);
            Assert.Equal(new[] { u + "1", u + "2", u + "9" }, Db.Column(fromCcm, "CLIENTCODE").OrderBy(x => x).ToArray());
            // The fourth string argument is matched against emailccaddress, which only u2 has.
            Assert.Equal(new[] { u + "2" }, Db.Column(new Clientdetails().Ekyc_clientinformation("", "", "", "cc@example.in", true, Db.Open(), firm, true), "CLIENTCODE"));

            lo = Db.Open();
            Assert.Null(new Clientdetails().Ekyc_clientinformation("", "", "nobody@example.in", "", true, lo, firm));
            Assert.Equal("Data not exist", lo.gcErrormessage);
            lo = Db.Open();
            Assert.Null(new Clientdetails().Ekyc_clientinformation("", "", "", "", true, lo, firm));
            Assert.Equal("Please enter a valid PAN Number or Mobile Number Or EmailAdress Or EmailCC", lo.gcErrormessage);
            // This ldclasslibrary is built straight from the connection string without Db.Open, so
            // its connection is not open.
            lo = new Ldcommon.ldclasslibrary(Db.Connectionstring);
            Assert.Null(new Clientdetails().Ekyc_clientinformation("ABCDE1234F", "", "", "", true, lo, firm));
            Assert.Equal("15", lo.gcErrormessage);
        }

        [Fact]
        public void A_client_code_and_terminal_are_checked_within_the_firm()
        {
            Clients();
            var lo = Db.Open();
            // Code and terminal must both match; the same code with terminal T9 gives null below.
            DataTable valid = new Clientdetails().EKyc_Clientcodevalidation(u + "1", "T1", true, lo, firm);
            Assert.Equal("ASHA RAO", valid.Rows.Cast<DataRow>().Single()["CLIENTNAME"]);
            // u9 is found only through the ccmclientmaster flag, here with an empty terminal.
            Assert.Equal(new[] { u + "9" }, Db.Column(new Clientdetails().EKyc_Clientcodevalidation(u + "9", "", true, Db.Open(), firm, true), "CLIENTCODE"));

            lo = Db.Open();
            Assert.Null(new Clientdetails().EKyc_Clientcodevalidation(u + "1", "T9", true, lo, firm));
            Assert.Equal("Data not exist", lo.gcErrormessage);
        }

        [Fact]
        public void Sub_brokers_come_with_their_slabs()
        {
            // Broker A has status 'A' and two slabs split at 100000; broker B has status 'I' and
            // is expected to be left out of the list.
            Db.Run(new[]
            {
                "insert into subbroker values (:firm, :u || 'A', 'ALPHA', 'S1', 'A')",
                "insert into subbroker values (:firm, :u || 'B', 'BETA', 'S2', 'I')",
                "insert into sbslab values (:u || 'A', 0, 100000, 0.5, 20)",
                "insert into sbslab values (:u || 'A', 100000, 999999999, 0.3, 20)",
            }, "firm", int.Parse(firm), "u", u);

            var lo = Db.Open();
            // The firm argument carries its own comparison operator text, "= " followed by the
            // firm number.
            DataSet slabs = new Clientdetails().EKyc_Subbrokerageslab(true, lo, "= " + firm, false);
            Assert.Equal(new[] { u + "A" }, Db.Column(slabs.Tables["Subbrokeragelist"], "SUBBROKERCODE"));
            // The percentages come back as text with four decimals, in the order of the two slabs.
            Assert.Equal(new[] { "0.5000", "0.3000" }, Db.Column(slabs.Tables["Subbrokerageslistdetail"], "BROKERAGEPERCENT"));
            Assert.Equal("Data loaded", lo.gcErrormessage);
        }

        [Fact]
        public void The_error_log_is_written_beside_the_program()
        {
            // The test reads the whole file and looks for text tagged with u, so entries from
            // other runs cannot satisfy it.
            string file = AppDomain.CurrentDomain.BaseDirectory + "ErrorLog\\Errorlog.txt";
            var lo = Db.Open();
            new Clientdetails().WriteToErrorLog("Test method", "trace", "title " + u, firm, "CODE" + u, lo);
            string log = File.ReadAllText(file);
            Assert.Contains("Code::::CODE" + u, log);
            Assert.Contains("Title:::::title " + u, log);
            Assert.Contains("-------------------- Error log end ----------------------", log);
            // WriteToErrorLog leaves the caller's connection open, so the test closes it itself.
            Assert.Equal(ConnectionState.Open, lo.gcConn.State);
            lo.gcConn.Close();
        }
    }
}
