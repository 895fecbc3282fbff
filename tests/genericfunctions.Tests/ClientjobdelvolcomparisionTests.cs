/*
 * Checks genfunction.Clientjobdelvolcomparision against a small seeded database: each dealer's
 * delivery and jobbing credit per month with the month before, plus a pledged-collateral row per
 * client. Every test that reads data calls Setup first, because the tables are shared through the
 * fixture and Setup wipes and refills them. The login scope lives on the session from
 * moDb.Session(): branch id and code, sub-HO lists and the family filter. The method narrows its
 * rows by that scope and writes a status text into gcErrormessage, which the tests read after the
 * call.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Clientjobdelvolcomparision: each dealer's delivery and jobbing volume by month against the month before,
    // and the month's pledged collateral (issue 9).
    [Collection("db")]
    public class ClientjobdelvolcomparisionTests
    {
        /// <summary>
        /// Shared through the xUnit "db" collection, whose tests run one at a time, so one test's
        /// Setup cannot clash with another test's reads.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public ClientjobdelvolcomparisionTests(DatabaseFixture toDb) { moDb = toDb; }

        private void Setup()
        {
            // U1 has a delivery buy of 1000 and a non-delivery sale of 300 in the first month,
            // then delivery trades of 2000 and 500 in the second. U2 has one non-delivery buy of
            // 700. The 9999 credit falls after the window and must never show up. ldv_3006 is only
            // cleared here.
            moDb.Execute(@"DELETE FROM sales_credit; DELETE FROM user_tree; DELETE FROM user_master; DELETE FROM ldv_3006;
                DELETE FROM ap_holdings; DELETE FROM ap_trades; DELETE FROM ap_master;
                INSERT INTO user_master VALUES ('1','U1','Dealer One',1), ('1','U2','Dealer Two',1);
                INSERT INTO user_tree (firm_number, user_for_code, branch_id_code, upline_min_1) VALUES ('1','U1','B101','F1'), ('1','U2','B102','F2');
                INSERT INTO sales_credit (firm_number, user_id_code, sales_credit_date, client_code, exchange_code, buy_sell, delivery_flag, quantity, credit_value) VALUES
                  ('1','U1','2024-04-10','C1','NSE','B',1,10,1000), ('1','U1','2024-04-11','C1','NSE','S',0,3,300),
                  ('1','U1','2024-05-03','C2','NSE','B',1,20,2000), ('1','U1','2024-05-04','C2','NSE','S',1,5,500),
                  ('1','U2','2024-05-05','C3','NSE','B',0,7,700), ('1','U1','2024-06-01','C1','NSE','B',1,1,9999);
                INSERT INTO ap_master (firmnumber, ap_code, ap_name, ap_status) VALUES ('1','AP1','AP one','A');
                INSERT INTO ap_trades (firmnumber, client_code, ap_code, trade_date, exchange_code) VALUES ('1','C2','AP1','2024-05-03','NSE');
                INSERT INTO ap_holdings (firmnumber, client_code, exchange_code, isin, quantity, pledged_qty, closing_rate) VALUES ('1','C2','NSE','INE1',10,4,100);");
        }

        /// <summary>
        /// The window always starts on the first of the earlier month and ends on tnEndday of the
        /// later one. tnAngle defaults to 1.
        /// </summary>
        private DataTable Run(Ldcommon.ldclasslibrary toSession, int tnAngle = 1, int tnEndday = 31)
            => new genfunction().Clientjobdelvolcomparision(new DateTime(2024, 4, 1), new DateTime(2024, 5, tnEndday), tnAngle, toSession);

        /// <summary>
        /// Joins SECTION:USERCODE:CMONTH in table order, so an assertion on Keys checks both which
        /// rows came back and their order.
        /// </summary>
        private static string[] Keys(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => r["SECTION"] + ":" + r["USERCODE"] + ":" + r["CMONTH"]).ToArray();

        [Fact]
        public void Gives_each_dealers_month_against_the_month_before()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loTable = Run(loSession);

            Assert.Equal("BranchCommdashboardsql Rows Count4", loSession.gcErrormessage);
            // The collateral row comes first, then the dealer rows by user and month, four in all
            // as the status text reports.
            Assert.Equal(new[] { "COLLATERAL:C2:202405", "DEALER:U1:202404", "DEALER:U1:202405", "DEALER:U2:202405" }, Keys(loTable));
            DataRow loMay = loTable.Rows[2];
            // Traced for U1's later month: DELIVERY is 2000 + 500 = 2500 and PREVDELIVERY is 1000.
            // The earlier 300 sale has delivery_flag 0, so it is not part of delivery.
            // DELIVERYCHANGE is 2500 - 1000 = 1500.
            Assert.Equal("2000.00|500.00|0|0|2500.00|1000.00|1500.00|Dealer One|B101",
                string.Join("|", loMay["BUYDELIVERY"], loMay["SELLDELIVERY"], loMay["BUYJOBBING"], loMay["SELLJOBBING"], loMay["DELIVERY"], loMay["PREVDELIVERY"], loMay["DELIVERYCHANGE"], loMay["USERNAME"], loMay["BRANCHCODE"]));
            Assert.Equal(400m, Convert.ToDecimal(loTable.Rows[0]["DELIVERY"]));     // 4 pledged of 10 at 100
            // Row 1 is U1's earlier month, where the flag-0 sale of 300 is booked as jobbing.
            Assert.Equal(300m, Convert.ToDecimal(loTable.Rows[1]["SELLJOBBING"]));
        }

        [Fact]
        public void The_other_angle_gives_the_same_dealer_months()
        {
            Setup();

            // Skip(1) drops the first row, so under angle 2 only the dealer rows are compared.
            Assert.Equal(new[] { "DEALER:U1:202404", "DEALER:U1:202405", "DEALER:U2:202405" }, Keys(Run(moDb.Session(), 2)).Skip(1).ToArray());
        }

        [Fact]
        public void Branch_logins_see_their_branches_families_or_allowed_branches()
        {
            Setup();
            // Gives ldv_3006 a row naming B102, which the branch login below matches.
            moDb.Execute("INSERT INTO ldv_3006 VALUES ('1','ADMIN','B102',1)");
            var loBranch = moDb.Session();
            loBranch.gcBranchid = "A102"; loBranch.gcBranchcode = "B102";
            var loFamily = moDb.Session();
            // The sub-HO list ends in a blank entry. The family filter F1 matches U1's
            // upline_min_1, so U2 drops out while the collateral row stays.
            loFamily.gcBranchid = "A100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F1", "" };
            var loMany = moDb.Session();
            // A sub-HO list of 80 copies of B102 with no blank end.
            loMany.gcBranchid = "A100"; loMany.gnSubho = 1; loMany.gaSubbranchho = Enumerable.Repeat("B102", 80).ToArray();

            Assert.Equal(new[] { "DEALER:U2:202405" }, Keys(Run(loBranch)));   // C2's collateral came with U1's credit
            Assert.Equal(new[] { "COLLATERAL:C2:202405", "DEALER:U1:202404", "DEALER:U1:202405" }, Keys(Run(loFamily)));
            // The long list still yields only U2 and the collateral row.
            Assert.Equal(new[] { "COLLATERAL:C2:202405", "DEALER:U2:202405" }, Keys(Run(loMany)));
        }

        [Fact]
        public void Sub_ho_lists_without_a_trailing_blank_entry_are_closed()
        {
            Setup();
            var loSubho = moDb.Session();
            // Without a blank end, the list B101, B102 gives the same four rows as an unscoped
            // session.
            loSubho.gcBranchid = "A100"; loSubho.gnSubho = 1; loSubho.gaSubbranchho = new[] { "B101", "B102" };
            var loFamily = moDb.Session();
            loFamily.gcBranchid = "A100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            // Here the family list has no blank end, yet F1 still keeps only U1's months.
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F1" };

            Assert.Equal(new[] { "COLLATERAL:C2:202405", "DEALER:U1:202404", "DEALER:U1:202405", "DEALER:U2:202405" }, Keys(Run(loSubho)));
            Assert.Equal(new[] { "COLLATERAL:C2:202405", "DEALER:U1:202404", "DEALER:U1:202405" }, Keys(Run(loFamily)));
        }

        [Fact]
        public void A_start_after_the_end_gives_null_and_the_message()
        {
            // No Setup is needed: the result does not rest on any table contents.
            var loSession = moDb.Session();

            Assert.Null(new genfunction().Clientjobdelvolcomparision(new DateTime(2024, 5, 2), new DateTime(2024, 5, 1), 1, loSession));
            Assert.Equal("Invalid Date Filter", loSession.gcErrormessage);
        }
    }
}
