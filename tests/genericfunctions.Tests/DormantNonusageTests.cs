/*
 * Checks two jobs against a seeded database. getDormantaccountdetails lists clients with no trade
 * in the 90 days before 15 Jan 2025, with their dormant segment, last ledger date and a built SMS
 * text. getClientLevelnonusage gives each client a trade flag for each month counting back from
 * today, with active and non-usage month totals. DormantRows and NonusageRows first clear the
 * tables the jobs read and then load their rows. Each test then runs the job on a fresh session,
 * sometimes with a branch or sub-HO login or a branch, region or zone list.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 8: getDormantaccountdetails (dormant accounts with their SMS text) and getClientLevelnonusage (months a client used).
    [Collection("db")]
    public class DormantNonusageTests
    {
        /// <summary>
        /// The database shared by every test class in the "db" collection, so every test reloads
        /// its rows before it runs.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public DormantNonusageTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// The as-of date. D1's trade on 01-Sep-2024 is 136 days earlier and D2's on 05-Oct-2024 is
        /// 102 days earlier, both past 90. D3's trade on 10-Jan-2025 is 5 days earlier.
        /// </summary>
        private static readonly DateTime mdJan15 = new DateTime(2025, 1, 15);

        // As of 15-Jan-2025 with 90 days: D1 (B101) last traded CM on 01-Sep-2024, D2 (B102) F&O on 05-Oct-2024, both dormant;
        // D3 traded on 10-Jan-2025, D4 is closed; D5 traded only in the previous year (CASH_TRADES_HIST).
        private void DormantRows(string tcSmstext)
        {
            // The sms_setup row is keyed to firm 1 and year 2024-2025, matching the session's
            // gcFinancialyear. A null tcSmstext stores NULL there, which the first test expects to
            // produce the default SMS wording. D1 has a ledger row on 20-Sep-2024 and no e-mail.
            // D2 has no mobile number.
            moDb.Execute("DELETE FROM client_master; DELETE FROM cash_trades; DELETE FROM fo_trades; DELETE FROM cash_trades_hist; DELETE FROM fo_trades_hist;"
                + "DELETE FROM ledger; DELETE FROM sms_setup; DELETE FROM gftempstorement; DELETE FROM hierarchy_master;"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, mobile_no, client_status, pan_no, email_id) VALUES "
                + "('1','D1','Ravi Kumar','B101','9000000001','A','ABCDE1234F',NULL),('1','D2','Sita Devi','B102',NULL,'A',NULL,'s@x.in'),"
                + "('1','D3','Active One','B101','9000000003','A',NULL,NULL),('1','D4','Closed One','B101','9000000004','C',NULL,NULL),"
                + "('1','D5','Old Trader','B101','9000000005','A',NULL,NULL);"
                + "INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-09-01','D1','B101','INFY','B',10,1500,15000),('1','NSE','2024-09-01','D3','B101','INFY','B',5,1500,7500),"
                + "('1','NSE','2025-01-10','D3','B101','TCS','S',5,4000,20000),('1','NSE','2024-08-01','D4','B101','INFY','B',1,1500,1500);"
                + "INSERT INTO cash_trades_hist (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-03-01','D5','B101','INFY','B',1,1400,1400);"
                + "INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-10-05','D2','B102','NIFTYFUT','B',50,24000,1200000);"
                + "INSERT INTO ledger (firmnumber, tradeaccno, ctradedate, ledgerbalance) VALUES ('1','D1','2024-09-20',-500);"
                + "INSERT INTO sms_setup (firmnumber, financialyear, action_code, processid, action_query_1) VALUES ('1','2024-2025','DORMANT',1,"
                + (tcSmstext == null ? "NULL" : "'" + tcSmstext + "'") + ")");
        }

        /// <summary>
        /// Runs with no branch, region or zone filter (flags 1, empty lists) and a 90-day window.
        /// tnIncludepreviousyear defaults to 0.
        /// </summary>
        private DataTable Dormant(Ldcommon.ldclasslibrary toSession, int tnIncludepreviousyear = 0)
            => new genfunction().getDormantaccountdetails(mdJan15, 1, toSession, 1, "", 1, "", 1, "", 90, tnIncludepreviousyear);

        [Fact]
        public void Dormant_accounts_are_the_clients_without_a_trade_in_the_days_with_the_default_sms()
        {
            DormantRows(null);
            var loSession = moDb.Session();
            DataTable loTable = Dormant(loSession);

            // Two dormant clients are returned, and the message reads OK:2.
            Assert.Equal("OK:2", loSession.gcErrormessage);
            Assert.Equal(new[] { "D1", "D2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            // The same run under fr-FR must still find D1 and D2.
            Assert.Equal(new[] { "D1", "D2" }, DatabaseFixture.French(() => Dormant(moDb.Session())).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            DataRow loD1 = loTable.Rows[0];
            Assert.Equal(new DateTime(2024, 9, 1), loD1["LASTTRADEDATE"]);
            Assert.Equal(new DateTime(2024, 9, 20), loD1["LASTLEDGERDATE"]);
            Assert.Equal("CM", loD1["DORMANT_SEGMENT"]);
            // D1's email_id is NULL, so its status reads E-MAIL MISSING.
            Assert.Equal("E-MAIL MISSING", loD1["EMAIL_STATUS"]);
            // The day count is matched loosely as digits and dots. Dates appear as dd-MON-yyyy in
            // capitals, and %2B91 is the percent-encoded +91.
            Assert.Matches(@"^Dear Ravi Kumar%2B91, your account is inactive for [\d.]+ days, last trade date being 01-SEP-2024\. "
                + @", your account is inactive for [\d.]+ days, last ledger entry date being 20-SEP-2024\. $", (string)loD1["ACTION_QUERY_1"]);
            Assert.Equal("FO", loTable.Rows[1]["DORMANT_SEGMENT"]);
            Assert.Equal(DBNull.Value, loTable.Rows[1]["ACTION_QUERY_1"]);   // no mobile number, no SMS
        }

        [Fact]
        public void The_firms_sms_text_gets_the_clients_values_in_its_placeholders()
        {
            // Stores a firm template. The expected text shows #4 as the client name, #3 the code,
            // #1 the days, #2 the last trade date and #6 the last ledger date.
            DormantRows("Dear #4 (#3): no trade for #1 days since #2 & ledger #6");
            DataTable loTable = Dormant(moDb.Session());

            // The & in the template comes out percent-encoded as %26.
            Assert.Matches(@"^Dear Ravi Kumar \(D1\): no trade for [\d.]+ days since 01-SEP-2024 %26 ledger 20-SEP-2024$", (string)loTable.Rows[0]["ACTION_QUERY_1"]);
        }

        [Fact]
        public void The_previous_year_counts_when_asked_for_and_the_store_table_has_rows()
        {
            DormantRows(null);
            // Asking for the previous year is not enough while gftempstorement is empty: D5, whose
            // only trade is archived, stays out.
            Assert.DoesNotContain("D5", Dormant(moDb.Session(), 1).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));

            // With D5 in gftempstorement, the archived 01-Mar-2024 trade is used as its last trade
            // date.
            moDb.Execute("INSERT INTO gftempstorement (firmnumber, clientcode) VALUES ('1','D5')");
            DataTable loTable = Dormant(moDb.Session(), 1);

            // D5 and D1 are both in B101, and "Old Trader" sorts before "Ravi Kumar".
            Assert.Equal(new[] { "D5", "D1", "D2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));   // by branch, then name
            Assert.Equal(new DateTime(2024, 3, 1), loTable.Rows[0]["LASTTRADEDATE"]);
        }

        [Fact]
        public void A_branch_login_gets_its_own_clients_and_trades()
        {
            DormantRows(null);
            var loSession = moDb.Session();
            // A B102 login with no sub-branches gets only the B102 client, D2.
            loSession.gcBranchid = "B102";
            loSession.gcBranchcode = "B102";

            Assert.Equal(new[] { "D2" }, Dormant(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void Dormant_is_limited_to_the_chosen_branches_regions_and_zones()
        {
            DormantRows(null);
            // Places B101 in R1/Z1 and B102 in R2/Z2, so each filter level picks out exactly one
            // dormant client.
            moDb.Execute("INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES "
                + "('1','BR','B101','Mumbai','R1'),('1','BR','B102','Pune','R2'),('1','RG','R1','West 1','Z1'),('1','RG','R2','West 2','Z2')");
            // Takes each filter's flag and list directly, with the as-of date and 90 days as in
            // Dormant, and returns the client codes in order.
            string[] Codes(int tnBranch, string tcBranch, int tnRegion, string tcRegion, int tnZone, string tcZone)
                => new genfunction().getDormantaccountdetails(mdJan15, 1, moDb.Session(), tnBranch, tcBranch, tnRegion, tcRegion, tnZone, tcZone, 90, 0)
                    .Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]).ToArray();

            // A list entry containing a quote does not disturb the match on B102.
            Assert.Equal(new[] { "D2" }, Codes(0, "B102,O'B", 1, "", 1, ""));
            // Region R1 covers only B101. There, D3 is recent, D4 is closed and D5 has no current
            // trade, leaving D1.
            Assert.Equal(new[] { "D1" }, Codes(1, "", 0, "R1", 1, ""));
            Assert.Equal(new[] { "D2" }, Codes(1, "", 1, "", 0, "Z2"));
        }

        [Fact]
        public void Dormant_for_a_sub_ho_login_whose_list_has_no_blank_end_has_only_its_clients()
        {
            DormantRows(null);
            // A B900 branch login turned into a sub-HO by hand, with a list that has no empty last
            // entry.
            var loSession = moDb.Branch("B900", "B900");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B102", "B105" };

            Assert.Equal(new[] { "D2" }, Dormant(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void Without_the_sms_setup_of_the_year_the_job_gives_null_and_the_message()
        {
            DormantRows(null);
            // Removes the only SMS setup row, so the job stops before building its table.
            moDb.Execute("DELETE FROM sms_setup");
            var loSession = moDb.Session();

            Assert.Null(Dormant(loSession));
            Assert.Equal("SMS setup is not defined for the firm and year.", loSession.gcErrormessage);
        }

        // Months back from this month: N1 traded this month and 3 months ago, N2 never, N3 is closed. B101 is in region R1, B102 in R2 (zone Z1).
        private void NonusageRows()
        {
            // Trade dates are built from today with trunc(sysdate()) and add_months, so the month
            // columns line up whenever the tests run. N3 trades this month but is closed, and both
            // regions sit in zone Z1.
            moDb.Execute("DELETE FROM client_master; DELETE FROM cash_trades; DELETE FROM fo_trades; DELETE FROM hierarchy_master;"
                + "INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES "
                + "('1','BR','B101','Mumbai','R1'),('1','BR','B102','Pune','R2'),('1','RG','R1','West 1','Z1'),('1','RG','R2','West 2','Z1');"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, client_status) VALUES "
                + "('1','N1','Used One','B101','A'),('1','N2','Never Used','B102','A'),('1','N3','Closed One','B101','C');"
                + "INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity) VALUES "
                + "('1','NSE',trunc(sysdate()),'N1','B101','INFY','B',1),('1','NSE',trunc(sysdate()),'N3','B101','INFY','B',1);"
                + "INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity) VALUES "
                + "('1','NSE',add_months(trunc(sysdate()),-3),'N1','B101','NIFTYFUT','S',50)");
        }

        /// <summary>
        /// Unlike Run in the pie tests, a null list is passed through as null with flag 1, not as
        /// an empty string.
        /// </summary>
        private static DataTable Nonusage(Ldcommon.ldclasslibrary toSession, string tcBranches = null, string tcRegions = null, string tcZones = null)
            => new genfunction().getClientLevelnonusage(1, toSession, tcBranches == null ? 1 : 0, tcBranches, tcRegions == null ? 1 : 0, tcRegions,
                tcZones == null ? 1 : 0, tcZones);

        [Fact]
        public void Nonusage_gives_each_client_the_months_it_traded_in()
        {
            NonusageRows();
            var loSession = moDb.Session();
            DataTable loTable = Nonusage(loSession);

            // N3 is closed and is left out, so two rows come back, and the message reads OK:2.
            Assert.Equal("OK:2", loSession.gcErrormessage);
            Assert.Equal(new[] { "N1", "N2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            DataRow loN1 = loTable.Rows[0];
            // M01 is the current month and M04 the month three back, matching N1's cash trade
            // today and F&O trade three months ago.
            Assert.Equal(new[] { 1, 0, 0, 1 }, new[] { "M01", "M02", "M03", "M04" }.Select(c => Convert.ToInt32(loN1[c])));
            Assert.Equal(2, Convert.ToInt32(loN1["ACTIVE_MONTHS"]));
            // Active plus non-usage months make 16: N1 has 2 + 14, and N2, with no trades, has 0 +
            // 16.
            Assert.Equal(14, Convert.ToInt32(loN1["NONUSAGE_MONTHS"]));
            Assert.Equal(2, Convert.ToInt32(loN1["TOTALTRADES"]));
            Assert.Equal("R1", loN1["REGION"]);
            Assert.Equal("NOT USED", loTable.Rows[1]["USAGE_STATUS"]);
            Assert.Equal(16, Convert.ToInt32(loTable.Rows[1]["NONUSAGE_MONTHS"]));
        }

        [Fact]
        public void Nonusage_is_limited_to_the_chosen_branches_regions_and_zones()
        {
            NonusageRows();

            // B103 has no clients, so only B102's N2 comes back.
            Assert.Equal(new[] { "N2" }, Nonusage(moDb.Session(), "B102,B103").Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            Assert.Equal(new[] { "N1" }, Nonusage(moDb.Session(), null, "R1").Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            // Both regions belong to Z1, so zone Z2 yields an empty table rather than null.
            Assert.Equal(0, Nonusage(moDb.Session(), null, null, "Z2").Rows.Count);
        }

        [Fact]
        public void Nonusage_finds_a_branch_region_or_zone_with_a_quote_in_its_code()
        {
            NonusageRows();
            // Moves N2 and its branch to the code O'B, which is stored with a single quote.
            moDb.Execute("UPDATE client_master SET branch_num = 'O''B' WHERE client_code = 'N2'; UPDATE hierarchy_master SET hierarchy_code = 'O''B' WHERE hierarchy_code = 'B102'");

            Assert.Equal(new[] { "N2" }, Nonusage(moDb.Session(), "O'B,B103").Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            // A region or zone code containing a quote that matches nothing gives zero rows, not
            // an error.
            Assert.Equal(0, Nonusage(moDb.Session(), null, "R'1").Rows.Count);
            Assert.Equal(0, Nonusage(moDb.Session(), null, null, "Z'1").Rows.Count);
        }

        [Fact]
        public void Nonusage_for_a_branch_login_with_sub_branches_has_only_their_clients()
        {
            NonusageRows();
            var loSession = moDb.Session();
            loSession.gcBranchid = "B900";
            loSession.gcBranchcode = "B900";
            loSession.gnSubho = 1;
            // A sub-HO list ending with the empty entry, as DatabaseFixture.Session fills it. B105
            // has no clients.
            loSession.gaSubbranchho = new[] { "B102", "B105", "" };

            Assert.Equal(new[] { "N2" }, Nonusage(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void Nonusage_for_a_sub_ho_login_whose_list_has_no_blank_end_has_only_its_clients()
        {
            NonusageRows();
            var loSession = moDb.Branch("B900", "B900");
            loSession.gnSubho = 1;
            // The same list without the empty entry must still limit the rows to B102.
            loSession.gaSubbranchho = new[] { "B102", "B105" };

            Assert.Equal(new[] { "N2" }, Nonusage(loSession).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void Nonusage_on_a_closed_connection_gives_null_and_the_message()
        {
            var loSession = moDb.Session();
            // The job gets a session whose connection is already closed.
            loSession.gcConn.Close();

            Assert.Null(Nonusage(loSession));
            Assert.Equal("Oracle database connection failed. Please check the connection and try again.", loSession.gcErrormessage);
        }
    }
}
