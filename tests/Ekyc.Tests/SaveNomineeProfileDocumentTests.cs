/*
 * Tests three save paths of Ekyc for one application form: nominee with guardian, profile, and
 * documents. Each test seeds the master rows its validation reads under a fresh form code, then
 * calls the update method through Nominee or Profile, which wrap long positional argument lists.
 * Stored rows are read back with Db.Read. The refusal tests expect several failed rules reported
 * together in gcErrormessage and nothing stored. A second save checks that the existing row is
 * updated, not duplicated.
 */
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Ekyc.Tests
{
    /// <summary>Saving the sections of an application: nominees and guardians, the profile, documents.</summary>
    public class SaveNomineeProfileDocumentTests
    {
        /// <summary>
        /// Form code for this test; xUnit builds a new instance per test, so each test reads its
        /// own call of Db.Unique(8).
        /// </summary>
        private readonly string form = Db.Unique(8);

        /// <summary>
        /// Seeds what nominee validation reads: the form's income row, the pin's state, a
        /// cdslpincodes row naming MYSURU as the pin's city, and relationship codes 1 and 3 only.
        /// </summary>
        private void NomineeMasters(string pin)
        {
            Db.Run(new[]
            {
                "insert into income (formcode, formtype, guarvalidation, valmode) values (:f, 'IND', 1, '0')",
                "insert into icpostalcodes values (:pin, 'INDIA', 'KARNATAKA')",
                "insert into icstatecodes values ('KA', 'KARNATAKA', '0')",
                "insert into cdslstates values ('KA', 'KARNATAKA')",
                "insert into cdslpincodes (pincode, city, district, statecode) values (:pin, 'MYSURU', 'MYSURU', 'KA')",
                "delete from icrelationshipcodespi", "insert into icrelationshipcodespi values (1, '0')", "insert into icrelationshipcodespi values (3, '0')",
            }, "f", form, "pin", pin);
        }

        /// <summary>
        /// Only the pin, minor flag, guardian birth date, nominee city and relation code vary; the
        /// rest is a fixed nominee with a guardian and a 100 percent share.
        /// </summary>
        private string Nominee(Ldcommon.ldclasslibrary lo, string pin, string minor, string guardianDob, string nomineeCity = "Mysuru", int relationCode = 3)
        {
            return new Ekyc().UpdateNomineeGuarDetails(lo, 2, form, 1, "MEERA", "", "RAO", "12 TEMPLE ROAD", "CHAMUNDI PURAM", null, nomineeCity, "Karnataka", "India",
                pin, "ABCDE1234F", minor, "01/06/2015", "", "DAUGHTER", relationCode, "", "meera@example.in", "9845012345", "", "N", 100,
                "RAVI", "", "RAO", "12 TEMPLE ROAD", "CHAMUNDI PURAM", "", "Mysuru", "Karnataka", "India", pin, "AAAPR1234C", "", 1, 0, "", "N",
                "9845098450", "ravi@example.in", "V1", "Ms", "P123", 1, guardianDob, "V2", "Mr");
        }

        [Fact]
        public void A_minor_nominee_is_saved_with_the_guardian()
        {
            // Six-digit pin from the form code: hash % 100000 lies in -99999..99999, so Math.Abs
            // cannot overflow; for example -4217 gives '04217' and the pin 504217.
            string pin = "5" + System.Math.Abs(form.GetHashCode() % 100000).ToString("D5");
            NomineeMasters(pin);

            var lo = Db.Open();
            Assert.Equal("OK", Nominee(lo, pin, "Y", "15/08/1980"));
            Assert.True(lo.gcErrormessage == "OK", lo.gcErrormessage);

            DataRow row = Db.Read("select * from ekycnominee where formcode = :f", "f", form).Rows.Cast<DataRow>().Single();
            Assert.Equal("MEERA", row["NOMINEENAME"]);
            Assert.Equal(new System.DateTime(2015, 6, 1), row["MINORDATEOFBIRTH"]);
            Assert.Equal("RAVI", row["GUARDIANFIRSTNAME"]);
            Assert.Equal(new System.DateTime(1980, 8, 15), row["GUARDIANDOB"]);
            Assert.Equal(100, System.Convert.ToInt32(row["NOMINEESHAREPERCENT"]));
            DataRow income = Db.Read("select * from income where formcode = :f", "f", form).Rows[0];
            // A successful save is expected to change the income row from valmode '0' and
            // guarvalidation 1 to '1' and 0.
            Assert.Equal("1", income["VALMODE"]);
            Assert.Equal(0, System.Convert.ToInt32(income["GUARVALIDATION"]));

            // saved again, the same nominee number is updated
            Assert.Equal("OK", Nominee(Db.Open(), pin, "Y", "15/08/1981"));
            // Single() shows the second save replaced the guardian birth date in the same row
            // rather than adding one.
            Assert.Equal(new System.DateTime(1981, 8, 15), Db.Read("select guardiandob from ekycnominee where formcode = :f", "f", form).Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void A_nominee_outside_the_pin_s_city_of_an_unknown_relation_or_with_a_young_guardian_is_refused()
        {
            string pin = "5" + System.Math.Abs(form.GetHashCode() % 100000).ToString("D5");
            NomineeMasters(pin);

            var lo = Db.Open();
            // Relation 9 is not seeded, Hassan is not the pin's city, and the guardian birth date
            // gives an age under 18: three failures in one call.
            Assert.Null(Nominee(lo, pin, "Y", "15/08/2015", "Hassan", 9));
            // The message opens with the relation error, names the city in upper case with the
            // pin, and ends with the guardian age error.
            Assert.StartsWith("P2271:Error for Nominee:1 is Invalid nominee individual  relationship code for Nominee", lo.gcErrormessage);
            Assert.Contains("Invalid pincode for State KARNATAKA City HASSAN and Pincode " + pin, lo.gcErrormessage);
            Assert.EndsWith("~Nominee Guardian DOB should be >= 18 years 15/08/2015", lo.gcErrormessage);
            Assert.Empty(Db.Read("select * from ekycnominee where formcode = :f", "f", form).Rows);
        }

        /// <summary>
        /// Seeds the profile look-ups: the form's afmastt row, occupation and proof codes, country
        /// IN, state KA with pins 560000 to 591999, and city MYS.
        /// </summary>
        private void ProfileMasters()
        {
            Db.Run(new[]
            {
                "insert into afmastt (formcode) values (:f)",
                "delete from exsubclt", "delete from gscountt", "delete from gsstatet", "delete from excitymst",
                "insert into exsubclt values ('131', '01', 'BUSINESS')",
                "insert into exsubclt values ('557', 'PP', 'PASSPORT')",
                "insert into gscountt values ('IN', 'INDIA')",
                "insert into gsstatet values ('IN', 'KA', 'KA', '560000', '591999')",
                "insert into excitymst values ('IN', 'KA', 'MYS', 'MYSURU')",
            }, "f", form);
        }

        private string Profile(Ldcommon.ldclasslibrary lo, string prefix, string corrPin)
        {
            // Only the title prefix and the correspondence pin vary; the permanent address always
            // uses 570001.
            return new Ekyc().UpdateProfileDetails(lo, 2, form, prefix, "ASHA", "", "RAO", "ASHA RAO", "F", "MR", "RAVI RAO", "LATA RAO", "F", "M", "01",
                "", "N", "", "01", "0821244556", "12 TEMPLE ROAD", "CHAMUNDI PURAM", null, "IN", "KA", "MYS", corrPin, "PP", "P1234567", "01/01/2020", "31/12/2029", "Y",
                "12 TEMPLE ROAD", "CHAMUNDI PURAM", "", "IN", "KA", "MYS", "570001", "PP", "P1234567", "01/01/2020", "31/12/2029", "Y", "N", "Y", "Y", "VERIFIED");
        }

        [Fact]
        public void The_profile_is_stored_by_the_procedure_and_stamped()
        {
            ProfileMasters();

            var lo = Db.Open();
            Assert.True(Profile(lo, "MS", "570001") == "Success", lo.gcErrormessage);

            DataRow row = Db.Read("select * from ekycprofile where formcode = :f", "f", form).Rows.Cast<DataRow>().Single();
            Assert.Equal("ASHA", row["FIRSTNAME"]);
            Assert.Equal("MYS", row["CORRSADDCITY"]);
            Assert.Equal("VERIFIED", row["DIGILOCKERSTATUS"]);
            // Saving stamps today's date as profcompltdt on the form's afmastt row.
            Assert.Equal(System.DateTime.Today, Db.Read("select profcompltdt from afmastt where formcode = :f", "f", form).Rows[0][0]);

            // A second save with prefix MRS updates the single profile row.
            Assert.Equal("Success", Profile(Db.Open(), "MRS", "570001"));
            Assert.Equal("MRS", Db.Read("select prefix from ekycprofile where formcode = :f", "f", form).Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void A_profile_with_a_bad_title_or_a_pin_of_another_state_is_refused()
        {
            ProfileMasters();

            var lo = Db.Open();
            // SIR is not an accepted title and 110001 lies outside KA's range 560000 to 591999;
            // both errors come back together, title first.
            Assert.Null(Profile(lo, "SIR", "110001"));
            Assert.StartsWith("Error: Invalid title received.~", lo.gcErrormessage);
            Assert.Contains("Correspondence pincode", lo.gcErrormessage);
            Assert.Empty(Db.Read("select * from ekycprofile where formcode = :f", "f", form).Rows);
        }

        [Fact]
        public void Documents_are_stored_copied_as_photocopies_replaced_and_deleted()
        {
            // ekyc_details supplies the firm number F1 that stored document rows are expected to
            // carry.
            Db.Run("insert into ekyc_details (form_code, app_no, firm_number, first_name) values (:f, 'APP1', 'F1', 'asha')", "f", form);
            string folder = Path.Combine(Path.GetTempPath(), "ekycdocs" + form);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "pan.jpg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), new byte[] { 4, 5 });

            var lo = Db.Open();
            // Entries are split by '|' and fields by '~': document code, document id, file name
            // inside the folder, then a fourth value; each file's bytes land in A_FILES.
            Assert.True(new Ekyc().UpdateDocumentDetails(lo, 2, form, folder, "SUBJIDT~1~pan.jpg~20260101|PHOTO~2~photo.jpg~20260102") == "Success", lo.gcErrormessage);

            DataTable documents = Db.Read("select * from ekyc_documents where form_code = :f order by cdocumentid", "f", form);
            Assert.Equal(new[] { "SUBJIDT", "PHOTO" }, Db.Column(documents, "DOCUMENT"));
            Assert.Equal(new byte[] { 4, 5 }, documents.Rows[1]["A_FILES"]);
            Assert.Equal("F1", documents.Rows[0]["FIRM_NUMBER"]);
            // Only the proof document SUBJIDT also gets a photocopy row; PHOTO does not.
            DataRow copy = Db.Read("select * from ekyc_photocopy where form_code = :f", "f", form).Rows.Cast<DataRow>().Single();
            Assert.Equal("SUBJIDT", copy["PROOF_CODE"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy["PHOTOCOPY"]);

            // the address proof, then a new file for it: each proof keeps its own photocopy row
            File.WriteAllBytes(Path.Combine(folder, "address.jpg"), new byte[] { 6 });
            File.WriteAllBytes(Path.Combine(folder, "address2.jpg"), new byte[] { 7, 8 });
            Assert.Equal("Success", new Ekyc().UpdateDocumentDetails(Db.Open(), 2, form, folder, "SUBJADD~3~address.jpg~20260103"));
            lo = Db.Open();
            // A new file under the same code and id replaces SUBJADD's photocopy bytes, while
            // SUBJIDT keeps its own row.
            Assert.True(new Ekyc().UpdateDocumentDetails(lo, 2, form, folder, "SUBJADD~3~address2.jpg~20260104") == "Success", lo.gcErrormessage);
            DataTable copies = Db.Read("select * from ekyc_photocopy where form_code = :f order by proof_code", "f", form);
            Assert.Equal(new[] { "SUBJADD", "SUBJIDT" }, Db.Column(copies, "PROOF_CODE"));
            Assert.Equal(new byte[] { 7, 8 }, copies.Rows[0]["PHOTOCOPY"]);

            lo = Db.Open();
            // Deleting id 1 removes SUBJIDT and leaves PHOTO and SUBJADD in id order.
            Assert.Equal("Success", new Ekyc().DeleteDocuments(lo, 2, form, 1));
            Assert.Equal(new[] { "PHOTO", "SUBJADD" }, Db.Column(Db.Read("select document from ekyc_documents where form_code = :f order by cdocumentid", "f", form), "DOCUMENT"));

            lo = Db.Open();
            // A missing file makes the save return null, with the file-not-found text after 'ERROR
            // : '.
            Assert.Null(new Ekyc().UpdateDocumentDetails(lo, 2, form, folder, "PHOTO~3~missing.jpg~x"));
            Assert.StartsWith("ERROR : Could not find file", lo.gcErrormessage);
            lo = Db.Open();
            // DeleteDocuments refuses a form code that has no rows.
            Assert.Null(new Ekyc().DeleteDocuments(lo, 2, "NO" + form, 1));
            Assert.Equal("ERROR : Form code does not exists", lo.gcErrormessage);
        }
    }
}
