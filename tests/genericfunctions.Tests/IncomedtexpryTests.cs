/*
 * Tests the income-declaration expiry report. Each data test first reseeds the hierarchy, client
 * and income tables through Incomedetails. It then calls getIncomedtexprydetails through Expiry,
 * which fixes the date at 31 May 2024 and the window at 30 days. Results are checked by client
 * code in row order, along with the session's message and connection fields. Sessions come from
 * the fixture as head-office logins or as branch logins built with Branch, and some tests change
 * session fields before the call. The last test closes the connection to check the failure path.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 7: getIncomedtexprydetails, the clients whose declared income details lapse by the date + tnTotaldays.
    [Collection("db")]
    public class IncomedtexpryTests
    {
        /// <summary>
        /// Fixture shared by the "db" collection; xUnit does not run tests of one collection in
        /// parallel, so one test's deletes cannot wipe another's rows mid-run.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public IncomedtexpryTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Report date: C1's 14 June expiry lies within 30 days after it, while C3's April 2025
        /// expiry does not.
        /// </summary>
        private static readonly DateTime mdMay31 = new DateTime(2024, 5, 31);

        // Branches B101 MUMBAI (region R1, zone Z1) and B102 PUNE (R2, Z2). As at 31 May 2024 with 30 days:
        // C1 lapses 14 Jun (expiring), C2 lapsed 9 May (its dealer in PUNE), C3 renewed (lapses 2025),
        // C5 (branch PUNE, dealer in MUMBAI) lapses 31 May, C4 only in last year's history (lapsed 2023).
        private void Incomedetails()
        {
            // Deletes run before inserts so every test starts from the same rows; the income rows
            // are inserted without a column list, so their values must follow the tables' column
            // order.
            moDb.Execute("DELETE FROM incomedetails; DELETE FROM incomedetails_hist; DELETE FROM client_master; DELETE FROM hierarchy_master;"
                + "INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES "
                + "('1','BR','B101','MUMBAI','R1'),('1','BR','B102','PUNE','R2'),('1','RG','R1','West One','Z1'),('1','RG','R2','West Two','Z2'),('1','FM','F1','Shah Family',NULL);"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, family_code, dealer_code, client_status) VALUES "
                + "('1','C1','Client One','B101','F1','D1','A'),('1','C2','Client Two','B101','F1','D2','A'),('1','C3','Client Three','B102','F2','D2','A'),"
                + "('1','C4','Client Four','B101','F1','D1','A'),('1','C5','Client Five','B102','F2','D1','A');"
                + "INSERT INTO incomedetails VALUES "
                + "('1','C1','MUMBAI','F1','MUMBAI','D1','MUMBAI','03',500000,'2023-06-15','2024-06-14'),"
                + "('1','C2','MUMBAI','F1','MUMBAI','D2','PUNE','02',200000,'2023-05-10','2024-05-09'),"
                + "('1','C3','PUNE','F2','PUNE','D2','PUNE','04',900000,'2024-04-20','2025-04-19'),"
                + "('1','C5','PUNE','F2','PUNE','D1','MUMBAI','01',100000,'2023-06-01','2024-05-31');"
                + "INSERT INTO incomedetails_hist VALUES "
                + "('1','C3','PUNE','F2','PUNE','D2','PUNE','03',700000,'2023-04-01','2024-03-31'),"
                + "('1','C4','MUMBAI','F1','MUMBAI','D1','MUMBAI','02',300000,'2022-06-20','2023-06-19')");
        }

        /// <summary>
        /// A null region or zone sends its "all" flag as 1 with a null list, and a given list sends
        /// 0; branches are always "all" here, and tnTotaldays is 30.
        /// </summary>
        private static DataTable Expiry(Ldcommon.ldclasslibrary toSession, int tnIncludepreviousyear = 0, string tcRegion = null, string tcZone = null)
            => new genfunction().getIncomedtexprydetails(mdMay31, 1, toSession, 1, null, tcRegion == null ? 1 : 0, tcRegion,
                tcZone == null ? 1 : 0, tcZone, 30, tnIncludepreviousyear);

        /// <summary>
        /// Asserts compare arrays in order, so the row order the report returns is part of what is
        /// tested.
        /// </summary>
        private static string[] Clients(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENTCODE"]).ToArray();

        /// <summary>
        /// The login id is the branch code prefixed with "*", and any further names go to the
        /// fixture as the sub-HO list.
        /// </summary>
        private Ldcommon.ldclasslibrary Branch(string tcBranchcode, params string[] taSubho) => moDb.Branch("*" + tcBranchcode, tcBranchcode, taSubho);

        [Fact]
        public void Incomedtexpry_lists_lapsed_and_lapsing_declarations_with_family_and_dealer_counts()
        {
            Incomedetails();
            var loSession = moDb.Session();
            DataTable loTable = Expiry(loSession);
            // The call made inside DatabaseFixture.French must dump identically to the plain one.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => Expiry(moDb.Session()))));

            // Rows come MUMBAI first, then PUNE; within MUMBAI, C2 (9 May) comes before C1 (14
            // June). C3 lapses in 2025 and C4 exists only in history, so neither appears.
            Assert.Equal(new[] { "C2", "C1", "C5" }, Clients(loTable));
            // Row 1 is C1.
            DataRow loRow = loTable.Rows[1];
            // Region and zone are found up the hierarchy: B101's parent is R1, and R1's parent is
            // Z1.
            Assert.Equal(("MUMBAI", "B101", "R1", "Z1"), ((string)loRow["BRANCHNAME"], (string)loRow["BRANCHCODE"], (string)loRow["REGION"], (string)loRow["ZONE"]));
            Assert.Equal((500000m, new DateTime(2024, 6, 14), new DateTime(2023, 6, 15)), ((decimal)loRow["INCOMEAMOUNT"], (DateTime)loRow["EXPIRYDATE"], (DateTime)loRow["DECLARATIONDATE"]));
            Assert.Equal(("EXPIRING", "Shah Family", "FAMILY AND DEALER"), ((string)loRow["EXPIRYSTATUS"], (string)loRow["FAMILYDESC"], (string)loRow["EXPIRYSOURCE"]));
            // C5 lapses on the report date itself and counts as EXPIRING, not EXPIRED.
            Assert.Equal(new[] { "EXPIRED", "EXPIRING", "EXPIRING" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["EXPIRYSTATUS"]).ToArray());
            // Family counts cover listed rows only: F1 holds C2 and C1 (2); F2 holds C5 alone (1),
            // because C3 is not lapsing.
            Assert.Equal(new[] { 2, 2, 1 }, loTable.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["FAMILYCLIENTS"])).ToArray());
            // Dealer counts likewise: D2 has only C2 (1), and D1 has C1 and C5 (2).
            Assert.Equal(new[] { 1, 2, 2 }, loTable.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["DEALERCLIENTS"])).ToArray());
            // The row count is appended with no separator.
            Assert.Equal("Total Rows Found3", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void Incomedtexpry_with_previous_year_adds_the_history_and_takes_the_latest_declaration()
        {
            Incomedetails();
            DataTable loTable = Expiry(moDb.Session(), 1);

            // With history, C4's 2023 lapse joins and sorts first. C3's history row lapsed 31
            // March 2024, but its current declaration runs to 2025 and wins, so C3 stays out.
            Assert.Equal(new[] { "C4", "C2", "C1", "C5" }, Clients(loTable));
            // C4's amount comes from its history row.
            Assert.Equal((300000m, "EXPIRED"), ((decimal)loTable.Rows[0]["INCOMEAMOUNT"], (string)loTable.Rows[0]["EXPIRYSTATUS"]));
        }

        [Fact]
        public void Incomedtexpry_for_a_branch_login_keeps_its_clients_by_family_and_dealer_branch()
        {
            Incomedetails();
            // For the MUMBAI login, C2 is still kept by family, but its source is FAMILY alone
            // because its dealer's branch is PUNE.
            DataTable loTable = Expiry(Branch("MUMBAI"), 1);
            Assert.Equal(new[] { "C4", "C2", "C1" }, Clients(loTable));
            Assert.Equal(new[] { "FAMILY AND DEALER", "FAMILY", "FAMILY AND DEALER" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["EXPIRYSOURCE"]).ToArray());

            // A sub-HO login listing PUNE gets C5; C3 is in PUNE too, but it is not lapsing.
            Assert.Equal(new[] { "C5" }, Clients(Expiry(Branch("SUBHO", "PUNE"))));
        }

        [Fact]
        public void Incomedtexpry_keeps_to_the_branches_regions_and_zones_chosen()
        {
            Incomedetails();
            // R2 and Z2 lead only to B102; even with history on, C3 stays out, so C5 alone
            // remains.
            Assert.Equal(new[] { "C5" }, Clients(Expiry(moDb.Session(), 1, "[QUOTE]R2[QUOTE]", "[QUOTE]Z2[QUOTE]")));
            // Zone Z1 alone, with all regions: B101 lies under R1 and Z1, which gives C2 and C1.
            Assert.Equal(new[] { "C2", "C1" }, Clients(Expiry(moDb.Session(), 0, null, "[QUOTE]Z1[QUOTE]")));
            // The fourth argument 0 with a branch list limits the report to that branch.
            Assert.Equal(new[] { "C5" }, Clients(new genfunction().getIncomedtexprydetails(mdMay31, 1, moDb.Session(), 0, "[QUOTE]B102[QUOTE]", 1, null, 1, null, 30, 0)));
            // A branch list holding an apostrophe must give an empty table, not null, since
            // Clients reads the result directly.
            Assert.Empty(Clients(new genfunction().getIncomedtexprydetails(mdMay31, 1, moDb.Session(), 0, "[QUOTE]O'B[QUOTE]", 1, null, 1, null, 30, 0)));
        }

        [Fact]
        public void Incomedtexpry_for_a_sub_ho_login_whose_lists_have_no_empty_entry()
        {
            Incomedetails();
            var loSession = Branch("SUBHO", "PUNE");
            // A sub-HO list with no trailing empty entry must still find C5.
            loSession.gaSubbranchho = new[] { "PUNE" };
            Assert.Equal(new[] { "C5" }, Clients(Expiry(loSession)));

            loSession = Branch("SUBHO", "PUNE");
            // With the family filter on, the sub-branch code list is used as well.
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "PUNE" };
            Assert.Equal(new[] { "C5" }, Clients(Expiry(loSession)));
        }

        [Fact]
        public void Incomedtexpry_without_an_open_connection_says_so()
        {
            var loSession = moDb.Session();
            // With the connection closed, the call must return null and set the message below.
            loSession.gcConn.Close();
            Assert.Null(Expiry(loSession));
            Assert.Equal("Connection Failed, Please Check Connection", loSession.gcErrormessage);
        }
    }
}
