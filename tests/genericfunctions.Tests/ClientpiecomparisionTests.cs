/*
 * Checks Clientpiecomparision, which returns one row per branch. Each row holds client, trade and
 * turnover totals, per-slab client counts and the highest slab reached, for trades from 1 Apr 2024
 * to 31 May 2024. Every test calls Setup first, which wipes the shared tables and reloads the same
 * clients, hierarchy and trades. It then builds a session from the fixture, changes the login
 * fields, and compares rows flattened by Row. The tests cover head-office, premium, branch, region
 * and zone filters, sub-HO and family logins, codes that contain a quote, culture, and the date
 * check.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Clientpiecomparision: per branch, the clients whose trades fall in each value slab (the pie), from cash,
    // F&O and archived trades (issue 9).
    [Collection("db")]
    public class ClientpiecomparisionTests
    {
        /// <summary>
        /// The single database that every test class in the "db" collection shares, so the tests
        /// here depend on the rows each one loads.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public ClientpiecomparisionTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Deletes every table the job reads before inserting, so a test never sees rows left by
        /// another test or class. The C3 trade dated 2024-06-03 lies after the 31 May end date used
        /// by Run, and the MC exchange trade is the one the main test expects to be left out.
        /// </summary>
        private void Setup()
        {
            moDb.Execute(@"DELETE FROM client_master; DELETE FROM hierarchy_master; DELETE FROM ldv_3006;
                DELETE FROM cash_trades; DELETE FROM fo_trades; DELETE FROM cash_trades_hist; DELETE FROM fo_trades_hist;
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, family_code, premium) VALUES
                  ('1','C1','One','B101','F1',1), ('1','C2','Two','B102','F2',0), ('1','C3','Three','B101','F3',0);
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES
                  ('1','BR','B101','Branch 101','R1'), ('1','BR','B102','Branch 102','R2'), ('1','RG','R1','North','Z1'), ('1','RG','R2','South','Z2');
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value, squareoff) VALUES
                  ('1','NSE','2024-05-02','C1','B101','INFY','B',10,5000,0), ('1','NSE','2024-05-03','C1','B101','TCS','S',5,30000,0),
                  ('1','NSE','2024-05-03','C2','B102','INFY','B',1,20000,0), ('1','MC','2024-05-03','C2','B102','GOLD','B',1,20000,0),
                  ('1','NSE','2024-05-03','C3','B101','INFY','B',1,700,1), ('1','NSE','2024-06-03','C3','B101','INFY','B',1,900,0);
                INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE','2024-05-04','C1','B101','NIFTYFUT','S',50,120000), ('1','NSE','2024-05-04','C2','B102','NIFTY22000CE','B',50,3000);
                INSERT INTO cash_trades_hist (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE','2024-04-20','C3','B101','INFY','S',3,45000);");
        }

        /// <summary>
        /// A null list means no filter: the flag is passed as 1 with an empty string. A given list
        /// is passed with flag 0. The period is fixed at 1 Apr 2024 to 31 May 2024.
        /// </summary>
        private DataTable Run(Ldcommon.ldclasslibrary toSession, int tnPremium = 0, string tcBranches = null, string tcRegions = null, string tcZones = null)
            => new genfunction().Clientpiecomparision(new DateTime(2024, 4, 1), new DateTime(2024, 5, 31), 1, toSession, tnPremium,
                tcBranches == null ? 1 : 0, tcBranches ?? "", tcRegions == null ? 1 : 0, tcRegions ?? "", tcZones == null ? 1 : 0, tcZones ?? "");

        /// <summary>
        /// Flattens a result row into nine pipe-joined columns so a whole branch can be checked
        /// with one string. The expected text shows turnover with two decimals.
        /// </summary>
        private static string Row(DataRow toRow) => string.Join("|", new[] { "BRANCHCODE", "CLIENTS", "TRADES", "TURNOVER", "BUCKET1CLIENTS", "BUCKET2CLIENTS", "BUCKET3CLIENTS", "BUCKET5CLIENTS", "TOPBUCKET" }.Select(c => toRow[c]));
        /// <summary>
        /// Lists the branch codes in the order the job returned them, for tests that only check
        /// which branches appear.
        /// </summary>
        private static string[] Branches(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["BRANCHCODE"]).ToArray();

        [Fact]
        public void Counts_each_branchs_clients_per_trade_value_slab()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loPie = Run(loSession);

            // Both branch rows are returned here, and the session message reads OK:2.
            Assert.Equal("OK:2", loSession.gcErrormessage);
            // B101: C1 cash 5,000 (slab 1) and 30,000 (slab 3), F&O 120,000 (slab 5); C3's archived 45,000 (slab 3);
            // C3's squared-off trade is left out. B102: C2 20,000 (slab 2) and an option of 3,000; the MC trade is left out.
            Assert.Equal("B101|2|4|200000.00|1|0|2|1|5", Row(loPie.Rows[0]));
            // B102 turnover is 20,000 + 3,000 = 23,000 over 2 trades. Its one client reaches slabs
            // 1 and 2, so the top slab is 2.
            Assert.Equal("B102|1|2|23000.00|1|1|0|0|2", Row(loPie.Rows[1]));
            // Branch name and region come from the BR row of hierarchy_master. The zone comes from
            // that region's RG row (R1 to Z1).
            Assert.Equal("Branch 101|R1|Z1", string.Join("|", loPie.Rows[0]["BRANCHNAME"], loPie.Rows[0]["REGIONCODE"], loPie.Rows[0]["ZONECODE"]));
        }

        [Fact]
        public void Two_identical_trades_count_twice()
        {
            Setup();
            // A separate firm (3) with two cash rows that match in every column, including rate,
            // so nothing but row identity tells them apart.
            moDb.Execute(@"INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, premium) VALUES ('3','K9','Nine','B301',0);
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name) VALUES ('3','BR','B301','Branch 301');
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES
                  ('3','NSE','2024-05-02','K9','B301','INFY','B',5,1600,8000), ('3','NSE','2024-05-02','K9','B301','INFY','B',5,1600,8000);");
            var loSession = moDb.Session();
            // Switching the session to firm 3 keeps the firm-1 rows from Setup out of the result.
            loSession.gcFirmnumber = "3";

            // Both 8,000 trades are counted (TRADES 2, turnover 16,000), but K9 is counted once as
            // a client, in slab 1 only.
            Assert.Equal(new[] { "B301|1|2|16000.00|1|0|0|0|1" }, Run(loSession).Rows.Cast<DataRow>().Select(Row).ToArray());
        }

        [Fact]
        public void Premium_clients_and_a_branch_list_narrow_the_pie()
        {
            Setup();

            // Only C1 has premium 1, so B101 keeps 5,000 + 30,000 + 120,000 = 155,000 over 3
            // trades, and B102 drops out.
            Assert.Equal(new[] { "B101|1|3|155000.00|1|0|1|1|5" }, Run(moDb.Session(), tnPremium: 1).Rows.Cast<DataRow>().Select(Row).ToArray());
            // B999 has no clients or trades, so only B102 comes back, with no empty row for the
            // unknown code.
            Assert.Equal(new[] { "B102" }, Branches(Run(moDb.Session(), tcBranches: "B102,B999")));
        }

        [Fact]
        public void A_branch_region_or_zone_with_a_quote_is_found()
        {
            Setup();
            // In the SQL text 'O''B' stores O'B. B102 becomes O'B with parent region O'R, and R1's
            // zone becomes O'Z, so each filter level has a code containing a quote.
            moDb.Execute(@"UPDATE client_master SET branch_num = 'O''B' WHERE branch_num = 'B102';
                UPDATE hierarchy_master SET hierarchy_code = 'O''B', parent_code = 'O''R' WHERE hierarchy_code = 'B102';
                UPDATE hierarchy_master SET hierarchy_code = 'O''R' WHERE hierarchy_code = 'R2'; UPDATE hierarchy_master SET parent_code = 'O''Z' WHERE hierarchy_code = 'R1';");

            // The filter list holds the quoted code as typed, and it matches the stored O'B
            // branch.
            Assert.Equal(new[] { "O'B" }, Branches(Run(moDb.Session(), tcBranches: "O'B,B999")));
            // O'B lies in region O'R, so its slab 2 count stays at 1 here, unlike the R1 case in
            // the next test.
            Assert.Equal("O'B|1|2|23000.00|1|1|0|0|2", Row(Run(moDb.Session(), tcRegions: "O'R").Rows[1]));
            // B101's region R1 now belongs to zone O'Z, so B101 keeps its slab 3 count of 2.
            Assert.Equal("B101|2|4|200000.00|1|0|2|1|5", Row(Run(moDb.Session(), tcZones: "O'Z").Rows[0]));
        }

        [Fact]
        public void A_region_or_zone_list_keeps_its_slab_for_its_branches_only()
        {
            Setup();

            // Both branches still come back. Only the per-slab client counts change for branches
            // outside the list.
            DataTable loRegion = Run(moDb.Session(), tcRegions: "R1");     // slab 2 only for region R1
            DataTable loZone = Run(moDb.Session(), tcZones: "Z2");         // slab 3 only for zone Z2

            // B102 is in region R2, so its slab 2 client drops out and the top slab falls from 2
            // to 1. Its trades and turnover stay at 2 and 23,000.
            Assert.Equal("B102|1|2|23000.00|1|0|0|0|1", Row(loRegion.Rows[1]));
            // B101 is in zone Z1, not Z2, so its slab 3 count goes from 2 to 0. Its top slab stays
            // 5.
            Assert.Equal("B101|2|4|200000.00|1|0|0|1|5", Row(loZone.Rows[0]));
        }

        [Fact]
        public void Branch_logins_see_their_branch_sub_branches_and_families_or_allowed_branches()
        {
            Setup();
            // Adds an ldv_3006 row for user ADMIN and branch B102 in firm 1. The loMany login
            // relies on it as an allowed branch.
            moDb.Execute("INSERT INTO ldv_3006 VALUES ('1','ADMIN','B102',1)");
            var loBranch = moDb.Session();
            loBranch.gcBranchid = "B102"; loBranch.gcBranchcode = "B102";
            var loFamily = moDb.Session();
            // A sub-HO login over B101 and B102 whose family filter allows only F3. The family
            // array ends with the empty entry.
            loFamily.gcBranchid = "B100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F3", "" };
            var loMany = moDb.Session();
            // Eighty copies of B102 with no empty entry at the end.
            loMany.gcBranchid = "B100"; loMany.gnSubho = 1; loMany.gaSubbranchho = Enumerable.Repeat("B102", 80).ToArray();

            Assert.Equal(new[] { "B102" }, Branches(Run(loBranch)));
            // Only C3 (family F3) is left. Its in-range, unsquared trade is the archived 45,000,
            // so B101 shows 1 client, 1 trade, slab 3 and no slab 1.
            Assert.Equal(new[] { "B101|1|1|45000.00|0|0|1|0|3" }, Run(loFamily).Rows.Cast<DataRow>().Select(Row).ToArray());
            Assert.Equal(new[] { "B102" }, Branches(Run(loMany)));
        }

        [Fact]
        public void Sub_ho_lists_without_a_trailing_blank_entry_are_closed()
        {
            Setup();
            var loSubho = moDb.Session();
            // The same sub-HO branches as in the previous test, but with no trailing empty entry.
            loSubho.gcBranchid = "B100"; loSubho.gnSubho = 1; loSubho.gaSubbranchho = new[] { "B101", "B102" };
            var loFamily = moDb.Session();
            loFamily.gcBranchid = "B100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F3" };

            // Without the empty entry, both listed branches still appear.
            Assert.Equal(new[] { "B101", "B102" }, Branches(Run(loSubho)));
            // A family array with no trailing empty entry gives the same F3-only row as the one
            // that ends with "".
            Assert.Equal(new[] { "B101|1|1|45000.00|0|0|1|0|3" }, Run(loFamily).Rows.Cast<DataRow>().Select(Row).ToArray());
        }

        [Fact]
        public void A_french_culture_gives_the_same_pie()
        {
            Setup();
            // The job runs under fr-FR and must return the same branches in the same order.
            Assert.Equal(new[] { "B101", "B102" }, Branches(DatabaseFixture.French(() => Run(moDb.Session()))));
        }

        [Fact]
        public void A_start_after_the_end_gives_null_and_the_message()
        {
            var loSession = moDb.Session();

            // The start date (2 May) is after the end date (1 May), so the job returns null
            // instead of a table.
            Assert.Null(new genfunction().Clientpiecomparision(new DateTime(2024, 5, 2), new DateTime(2024, 5, 1), 1, loSession, 0, 1, "", 1, "", 1, ""));
            Assert.Equal("Start date should not be greater than end date.", loSession.gcErrormessage);
        }
    }
}
