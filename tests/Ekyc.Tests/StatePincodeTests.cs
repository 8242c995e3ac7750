/*
 * Checks getStatePincode against fresh rows: one state with two districts, each holding one
 * pincode. A state and pincode give that pincode's row with state and district names. A state
 * alone lists both pincodes, and a pincode alone lists only itself. No match or a closed
 * connection gives null and a message, and the method closes the connection it was handed.
 */
using System.Data;
using Xunit;

namespace Ekyc.Tests
{
    public class StatePincodeTests
    {
        /// <summary>
        /// Unique codes keep these rows apart from those of other tests.
        /// </summary>
        private readonly string state = Db.Unique(6);
        private readonly string pin1 = Db.Unique(6);
        private readonly string pin2 = Db.Unique(6);

        public StatePincodeTests()
        {
            Db.Run(new[]
            {
                "insert into regservice.state_mst (statecode, descript) values (:st, 'KARNATAKA')",
                "insert into regservice.district_mst (statecode, distcode, descript) values (:st, 'D1', 'MYSORE')",
                "insert into regservice.district_mst (statecode, distcode, descript) values (:st, 'D2', 'BANGALORE')",
                "insert into lr_stc_pincodems (statecode, distcode, pincode) values (:st, 'D1', :p1)",
                "insert into lr_stc_pincodems (statecode, distcode, pincode) values (:st, 'D2', :p2)",
            }, "st", state, "p1", pin1, "p2", pin2);
        }

        [Fact]
        public void Pincode_of_a_state_comes_with_state_and_district_names()
        {
            var lo = Db.Open();
            // A lower-cased state code still finds the row.
            DataTable rows = new Ekyc().getStatePincode(lo, state.ToLower(), pin1);

            Assert.NotNull(rows);
            Assert.Single(rows.Rows);
            Assert.Equal("KARNATAKA", rows.Rows[0]["STATENAME"]);
            Assert.Equal("MYSORE", rows.Rows[0]["DISTRICTNAME"]);
            Assert.Equal(ConnectionState.Closed, lo.gcConn.State);
            Assert.Equal("OK", lo.gcErrormessage);
        }

        [Fact]
        public void A_state_alone_lists_its_pincodes_by_district_and_a_pincode_alone_only_itself()
        {
            DataTable all = new Ekyc().getStatePincode(Db.Open(), state, "");
            // Rows come in district-name order, so BANGALORE's pin2 comes before MYSORE's pin1.
            Assert.Equal(new[] { pin2, pin1 }, new[] { all.Rows[0]["PINCODE"], all.Rows[1]["PINCODE"] });

            DataTable one = new Ekyc().getStatePincode(Db.Open(), "", pin2);
            Assert.Single(one.Rows);
            Assert.Equal("BANGALORE", one.Rows[0]["DISTRICTNAME"]);
        }

        [Fact]
        public void No_rows_or_a_closed_connection_give_null_and_a_message()
        {
            var lo = Db.Open();
            // A pincode absent from the state gives null and a message naming both codes.
            Assert.Null(new Ekyc().getStatePincode(lo, state, "999999"));
            Assert.Equal("No data received for pincode 999999 and statecode " + state + ".", lo.gcErrormessage);

            // The first call closed lo's connection, so reusing lo gives the closed-connection
            // message.
            Assert.Null(new Ekyc().getStatePincode(lo, state, pin1));
            Assert.Equal("ORA-99999 : Database connection closed..", lo.gcErrormessage);
        }
    }
}
