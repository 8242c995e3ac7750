/*
 * Exercises the master-data lookups of Ekyc against a live database. Most tests insert rows keyed
 * with u through Db.Run, call one or more lookups on a connection from Db.Open, and check the
 * returned DataTable columns and the text left in gcErrormessage. Membership checks with Contains
 * and DoesNotContain let u-keyed rows be judged among whatever the shared tables already hold. The
 * tests that delete from a whole table (ekyccodesetup, statelist, euinmst and others) depend on
 * that table holding only their rows while they run. Several asserts also check whether a call
 * leaves the connection open or closed.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Master look-ups of src/Ekyc/Ekyc.Masters.cs, Ekyc.KraNomineeMasters.cs and Ekyc.ProfileMasters.cs.</summary>
    public class MasterLookupTests
    {
        /// <summary>
        /// Key prefix or suffix for this test's rows; xUnit builds a new instance per test, so each
        /// test reads its own call of Db.Unique(6).
        /// </summary>
        private readonly string u = Db.Unique(6);

        [Fact]
        public void Banks_that_passed_due_diligence_are_listed_or_found_by_code()
        {
            // Two banks marked 'C' in due_diligence_done and one with null; only the 'C' rows are
            // expected back.
            Db.Run(new[]
            {
                "insert into bankmaster (bankcode, bankname, due_diligence_done) values (:u || 'A', 'ALPHA BANK', 'C')",
                "insert into bankmaster (bankcode, bankname, due_diligence_done) values (:u || 'B', 'BETA BANK', 'C')",
                "insert into bankmaster (bankcode, bankname, due_diligence_done) values (:u || 'N', 'NEW BANK', null)",
            }, "u", u);

            // An empty code lists every qualifying bank; Db.Column pulls out the BANKCODE values
            // for the membership checks.
            var codes = Db.Column(new Ekyc().getNewEkycBankmasterdetails(Db.Open(), ""), "BANKCODE");
            Assert.Contains(u + "A", codes);
            Assert.Contains(u + "B", codes);
            Assert.DoesNotContain(u + "N", codes);

            var lo = Db.Open();
            // A code narrows the result to one bank; Single() fails the test if zero or several
            // rows come back.
            DataTable one = new Ekyc().getNewEkycBankmasterdetails(lo, u + "B");
            Assert.Equal("BETA BANK", one.Rows.Cast<DataRow>().Single()["BANKNAME"]);
            // With the default error flag the lookup closes the connection it was given before
            // returning.
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);
        }

        [Fact]
        public void DP_and_introducer_masters_leave_out_the_excluded_constitution()
        {
            // Emptying ekyccodesetup means no constitution is excluded yet; the two DPs differ in
            // constitution so the later setup drops just one.
            Db.Run(new[]
            {
                "delete from ekyccodesetup",
                "insert into dematmasterupdationdistribution (dp_id, depository_participant_name, depository, constitution) values (:u || '1', 'FIRST DP', 'CDSL', 'CORPORATE')",
                "insert into dematmasterupdationdistribution (dp_id, depository_participant_name, depository, constitution) values (:u || '2', 'SECOND DP', 'NSDL', 'BANK')",
            }, "u", u);

            // with no constitution set up, a DP id alone filters
            var lo = Db.Open();
            DataTable dp = new Ekyc().getNewEkycDPMaster(lo, u + "2");
            Assert.Equal("SECOND DP", dp.Rows.Cast<DataRow>().Single()["DPNAME"]);
            // A successful lookup also reports its row count in gcErrormessage.
            Assert.Equal("No of records retrieved :1", lo.gcErrormessage);

            // CONSTITUTION = BANK excludes DP 2, whose constitution is BANK, from both the full
            // list and a lookup by its id.
            Db.Run("insert into ekyccodesetup (codename, codevalue) values ('CONSTITUTION', 'BANK')");
            var ids = Db.Column(new Ekyc().getNewEkycDPMaster(Db.Open(), ""), "DP_ID");
            Assert.Contains(u + "1", ids);
            Assert.DoesNotContain(u + "2", ids);

            lo = Db.Open();
            // A filter that leaves no rows returns null rather than an empty table.
            Assert.Null(new Ekyc().getNewEkycDPMaster(lo, u + "2"));
            Assert.Equal("No records found", lo.gcErrormessage);

            lo = Db.Open();
            // The introducer master reads the same DP rows, giving the DP name as INTRODUCER_NAME
            // and the type DP in the column spelled INTRODUCET_TYPE; the excluded DP 2 gives null
            // here too.
            DataTable introducer = new Ekyc().getIntroducerMaster(lo, u + "1");
            Assert.Equal("FIRST DP", introducer.Rows.Cast<DataRow>().Single()["INTRODUCER_NAME"]);
            Assert.Equal("DP", introducer.Rows[0]["INTRODUCET_TYPE"]);
            Assert.Null(new Ekyc().getIntroducerMaster(Db.Open(), u + "2"));

            // without tbShowerror the connection stays open for the caller's next step
            lo = Db.Open();
            Assert.NotNull(new Ekyc().getIntroducerMaster(lo, u + "1", false));
            Assert.Equal(ConnectionState.Open, lo.gcConn.State);
            // Closed here because the call above left it open.
            lo.gcConn.Close();
            // Removes the constitution setup so no later test sees the exclusion.
            Db.Run("delete from ekyccodesetup");
        }

        [Fact]
        public void A_brokerage_scheme_is_found_by_its_code()
        {
            // One scheme keyed by u; the test expects da_status 'Y' back as SCHEMESTATUS 'A'.
            Db.Run("insert into dpschemedefinition (da_code, da_description, da_status, minonamount, maxonamount) values (:u, 'ZERO BROKERAGE', 'Y', 0, 5000)", "u", u);

            var lo = Db.Open();
            DataTable scheme = new Ekyc().getBrokSchemeMaster(lo, false, u);
            DataRow row = scheme.Rows.Cast<DataRow>().Single();
            Assert.Equal("ZERO BROKERAGE", row["SCHEME_DESC"]);
            Assert.Equal("A", row["SCHEMESTATUS"]);
            // SCHEME_TYPE comes back from a numeric column, so it is compared with the decimal 2m,
            // not an int.
            Assert.Equal(2m, row["SCHEME_TYPE"]);

            lo = Db.Open();
            Assert.Null(new Ekyc().getBrokSchemeMaster(lo, false, "NONE" + u));
            Assert.Equal("No records found", lo.gcErrormessage);
        }

        [Fact]
        public void State_lists_number_the_states_once_each()
        {
            // The duplicate '29' and the null row test that the list is distinct and drops nulls;
            // '27' goes in after '29' to test ordering.
            Db.Run(new[] { "delete from statelist", "insert into statelist values ('29')", "insert into statelist values ('27')",
                "insert into statelist values ('29')", "insert into statelist values (null)" });

            DataTable states = new Ekyc().getCountrymasterdetails(Db.Open());
            Assert.Equal(new[] { "27", "29" }, Db.Column(states, "STATE"));
            // SRNO numbers the sorted states from 1, as strings.
            Assert.Equal(new[] { "1", "2" }, Db.Column(states, "SRNO"));

            // The state master for INDIA reads the same statelist values and returns them as
            // STATECODE.
            DataTable master = new Ekyc().getStatemasterdetails(Db.Open(), "INDIA");
            Assert.Equal(new[] { "27", "29" }, Db.Column(master, "STATECODE"));

            Db.Run(new[] { "delete from statelist", "insert into statelist values ('KARNATAKA')", "insert into statelist values ('GOA')" });
            // With names in statelist the same values come back as STATENAME, sorted: GOA first
            // though inserted second.
            Assert.Equal(new[] { "GOA", "KARNATAKA" }, Db.Column(new Ekyc().getStatemasterdetails(Db.Open(), "INDIA"), "STATENAME"));
        }

        [Fact]
        public void KRA_country_and_state_codes_are_found_by_description()
        {
            Db.Run(new[]
            {
                "insert into kracountrymaster (countrykey, countrydesc, isokrano) values (1, :u, '101')",
                "insert into krastatemaster (countrykey, statedesc, isokrastatecode) values (1, :u, '027')",
            }, "u", "LAND" + u);

            // Both lookups pass the description in lower case, the state one with spaces around
            // it, so matching is expected to ignore case and trim.
            Assert.Equal(new[] { "101" }, Db.Column(new Ekyc().getKRACountrymaster(Db.Open(), "land" + u.ToLower()), "ISOKRANO"));
            Assert.Equal(new[] { "027" }, Db.Column(new Ekyc().getKRAStatemaster(Db.Open(), " land" + u.ToLower() + " "), "ISOKRASTATECODE"));
        }

        [Fact]
        public void Residual_and_relation_codes_follow_the_NRI_option()
        {
            // euinmst holds the single settings row whose nrioptionflag decides which residual and
            // relation codes are listed; residual 2 is inserted before 1 to test ordering.
            Db.Run(new[]
            {
                "delete from euinmst", "delete from kraresidual", "delete from krarelation",
                "insert into euinmst (nrioptionflag, videocallflag, geolocationflag, kraverifyconfig, ccinboardingconfig) values ('N', 'Y', 'N', 'KRA1', 'CC2')",
                "insert into kraresidual values (2, 'R02', 'NON RESIDENT', '02')",
                "insert into kraresidual values (1, 'R01', 'RESIDENT', '01')",
                "insert into krarelation values (1, 'SP', 'SPOUSE', '01', '01')",
                "insert into krarelation values (2, 'NR', 'NRI RELATIVE', '01', '04')",
            });

            // With the option 'N' only the resident code and only the SP relation are listed.
            Assert.Equal(new[] { "R01" }, Db.Column(new Ekyc().getNomineeResidualcode(Db.Open(), ""), "ISOKRARESIDUAL"));
            Assert.Equal(new[] { "SP" }, Db.Column(new Ekyc().getNomineeRelationcode(Db.Open(), ""), "ISOKRACODE"));

            Db.Run("update euinmst set nrioptionflag = 'Y'");
            // With 'Y' both residual codes appear, R01 before R02, and a description filter
            // matches in any case.
            Assert.Equal(new[] { "R01", "R02" }, Db.Column(new Ekyc().getNomineeResidualcode(Db.Open(), ""), "ISOKRARESIDUAL"));
            Assert.Equal(new[] { "R02" }, Db.Column(new Ekyc().getNomineeResidualcode(Db.Open(), "NON RESIDENT"), "ISOKRARESIDUAL"));
            Assert.Equal(new[] { "R02" }, Db.Column(new Ekyc().getNomineeResidualcode(Db.Open(), "Non Resident"), "ISOKRARESIDUAL"));
            // The relation filter '2' matches the row whose first column is 2.
            Assert.Equal(new[] { "NR" }, Db.Column(new Ekyc().getNomineeRelationcode(Db.Open(), "2"), "ISOKRACODE"));

            DataTable parameters = new Ekyc().getEkycParameter(Db.Open());
            Assert.Equal("KRA1", parameters.Rows[0]["KRAVERIFYCONFIG"]);
        }

        [Fact]
        public void Default_values_are_read_whole()
        {
            Db.Run(new[] { "delete from ekycdefault", "insert into ekycdefault values ('COUNTRY', 'INDIA')", "insert into ekycdefault values ('SEGMENT', 'NSE')" });
            DataTable defaults = new Ekyc().getEkycDefaultvalues(Db.Open());
            // No order is asserted for the defaults, so the names are sorted before comparing.
            Assert.Equal(new[] { "COUNTRY", "SEGMENT" }, Db.Column(defaults, "DEFAULTNAME").OrderBy(x => x).ToArray());
        }

        [Fact]
        public void A_GST_number_must_match_the_state_and_the_PAN()
        {
            // Maps the state code u to the GST state number '29' in filler2.
            Db.Run("insert into ccmstatemaster (statecode, filler2) values (:u, '29')", "u", u);
            var ekyc = new Ekyc();

            // Accepted: 15 characters made of the state number 29, the 10-character PAN
            // ABCDE1234F, then 1Z5.
            Assert.True(ekyc.validategstno(Db.Open(), "29ABCDE1234F1Z5", "ABCDE1234F", u));

            var lo = Db.Open();
            // Only 12 characters, so the length check fails first.
            Assert.False(ekyc.validategstno(lo, "29ABCDE1234F", "ABCDE1234F", u));
            Assert.Equal("GST No length can not be less than 15 character", lo.gcErrormessage);

            lo = Db.Open();
            // Starts with 27 while the state maps to 29.
            Assert.False(ekyc.validategstno(lo, "27ABCDE1234F1Z5", "ABCDE1234F", u));
            Assert.Equal("Invalid GST Number", lo.gcErrormessage);

            lo = Db.Open();
            // An unknown state code gives the same message as a state-number mismatch.
            Assert.False(ekyc.validategstno(lo, "29ABCDE1234F1Z5", "ABCDE1234F", "NO" + u));
            Assert.Equal("Invalid GST Number", lo.gcErrormessage);

            lo = Db.Open();
            // Right state and length, but characters 3 to 12 differ from the PAN passed in.
            Assert.False(ekyc.validategstno(lo, "29ZZZZZ9999Z1Z5", "ABCDE1234F", u));
            Assert.StartsWith("Invalid GST Number as Pan no doesnot match", lo.gcErrormessage);
        }

        [Fact]
        public void Cities_of_a_state_leave_out_blocked_ones()
        {
            // One country, one state with GST number '29', and three cities; C3 is blocked ('1')
            // and MYSURU goes in before BENGALURU to test ordering.
            Db.Run(new[]
            {
                "insert into countrymaster values (:u, :country)",
                "insert into statemaster values (:u, :state, '29')",
                "insert into citymaster (citymastercd, citymastername, statemastercd, countrycode, blocked) values ('C2', 'MYSURU', :u, :u, '0')",
                "insert into citymaster (citymastercd, citymastername, statemastercd, countrycode, blocked) values ('C1', 'BENGALURU', :u, :u, '0')",
                "insert into citymaster (citymastercd, citymastername, statemastercd, countrycode, blocked) values ('C3', 'OLDTOWN', :u, :u, '1')",
            }, "u", u, "country", "INDIA" + u, "state", "KARNATAKA" + u);

            // Country and state names are passed in lower case and still expected to match.
            DataTable cities = new Ekyc().getCitymasterdetails(Db.Open(), "india" + u, "karnataka" + u);
            Assert.Equal(new[] { "BENGALURU", "MYSURU" }, Db.Column(cities, "NAME"));
            Assert.Equal("29", cities.Rows[0]["GST_STATENO"]);
        }

        [Fact]
        public void Statuses_proofs_and_nationalities_list_the_unblocked_rows()
        {
            // Each of the three masters gets an open row ('0') and a blocked row ('1') under the u
            // prefix.
            Db.Run(new[]
            {
                "insert into ekycresidentialstatus values (:u || '1', 'RESIDENT', '0')",
                "insert into ekycresidentialstatus values (:u || '2', 'BLOCKED', '1')",
                "insert into addressprooftype values (:u || '1', 'PASSPORT', '0')",
                "insert into addressprooftype values (:u || '2', 'OLD CARD', '1')",
                "insert into citizen values (:u || '1', 'INDIAN', '0')",
                "insert into citizen values (:u || '2', 'OTHER', '1')",
            }, "u", u);

            var statuses = Db.Column(new Ekyc().getResidentialstatus(Db.Open()), "CD");
            Assert.Contains(u + "1", statuses);
            Assert.DoesNotContain(u + "2", statuses);
            var proofs = Db.Column(new Ekyc().getAddressproofdetails(Db.Open()), "CD");
            Assert.Contains(u + "1", proofs);
            Assert.DoesNotContain(u + "2", proofs);
            var nations = Db.Column(new Ekyc().getNationality(Db.Open()), "CODE");
            Assert.Contains(u + "1", nations);
            Assert.DoesNotContain(u + "2", nations);
        }

        [Fact]
        public void Banks_of_the_firm_and_KRA_occupations_come_from_the_code_master()
        {
            // Two banks for different firms, and an occupation row whose basicfield is 86 'x'
            // characters followed by the first two characters of u.
            Db.Run(new[]
            {
                "insert into codemaster (tabcode, firmnmbr, code, name, logocode) values (79615, :u, 'HDFC', 'HDFC BANK', 'HD')",
                "insert into codemaster (tabcode, firmnmbr, code, name, logocode) values (79615, 'OTHER', 'SBI', 'STATE BANK', null)",
                "insert into codemaster (tabcode, code, basicfield) values (79611, '01', rpad('x', 86, 'x') || :k)",
            }, "u", u, "k", u.Substring(0, 2));

            var lo = Db.Open();
            // The bank lookup filters by the caller's firm number, so the OTHER firm's bank is
            // left out.
            lo.gcFirmnumber = u;
            DataTable banks = new Ekyc().getBankmasterdetails(lo, "");
            // NAME joins the bank name and its logo code with ' - '.
            Assert.Equal(new[] { "HDFC BANK - HD" }, Db.Column(banks, "NAME"));

            lo = Db.Open();
            // The two characters after the padding are expected to find the row, named Business,
            // with OK-S-1 as the message.
            DataTable occupation = new Ekyc().getKraOccupation(lo, u.Substring(0, 2));
            Assert.Equal("Business", occupation.Rows.Cast<DataRow>().Single()["NAME"]);
            Assert.Equal("OK-S-1", lo.gcErrormessage);

            lo = Db.Open();
            Assert.Null(new Ekyc().getKraOccupation(lo, "ZZ"));
            Assert.Equal("Unable to locate Occupation details", lo.gcErrormessage);
        }

        [Fact]
        public void A_closed_connection_is_refused_with_each_file_s_message()
        {
            // Built from the connection string but never opened, to see how each lookup treats a
            // connection that is not open.
            var lo = new Ldcommon.ldclasslibrary(Db.Connectionstring);
            Assert.Null(new Ekyc().getNewEkycDPMaster(lo, "X"));
            Assert.Equal("Connection is not initiated", lo.gcErrormessage);
            Assert.Null(new Ekyc().getKRAStatemaster(lo, "X"));
            Assert.Equal("Connection should be in open state to use this method", lo.gcErrormessage);
            // The GST check only returns false here; no message is asserted.
            Assert.False(new Ekyc().validategstno(lo, "29ABCDE1234F1Z5", "ABCDE1234F", "29"));
            Assert.Null(new Ekyc().getNationality(lo));
            Assert.Equal(EKYCMSG.MESSAGE1, lo.gcErrormessage);
        }
    }
}
