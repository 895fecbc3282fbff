/*
 * Fills cash and F&O trade tables, both current and archived, with trades dated relative to today,
 * then calls TradingStatistics and checks the result. The calls cover per-segment output (tnAcross
 * 0), across-segment output (tnAcross 1), branch and access-control filtering, and a start date
 * after the end date. Expected rows are compared as pipe-joined strings built by Row, and message
 * text is read from the session's gcErrormessage.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // TradingStatistics: a client's trading days, turnover and age buckets per segment or across them (issue 13).
    [Collection("db")]
    public class TradingStatisticsTests
    {
        private readonly DatabaseFixture moDb;
        private static readonly DateTime mdToday = DateTime.Today;
        public TradingStatisticsTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Builds an SQL date literal for the day that lies tnDaysago days before mdToday. D(3),
        /// for example, is three days back, and the ISO format keeps the literal independent of the
        /// current culture.
        /// </summary>
        private static string D(int tnDaysago) => "DATE '" + mdToday.AddDays(-tnDaysago).ToString("yyyy-MM-dd") + "'";

        private void Setup()
        {
            // Only B101 has a hierarchy row. C1's 90-day-old trade falls outside the default
            // 40-day window. The archived trade is squared off, so whether it counts depends on
            // gftempstorement.
            moDb.Execute($@"DELETE FROM client_master; DELETE FROM hierarchy_master; DELETE FROM ldv_3006; DELETE FROM gftempstorement;
                DELETE FROM cash_trades; DELETE FROM cash_trades_hist; DELETE FROM fo_trades; DELETE FROM fo_trades_hist;
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, family_code) VALUES
                  ('1','C1','Client One','B101','F1'), ('1','C2','Client Two','B102','F2');
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name) VALUES ('1','BR','B101','Branch 101');
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value, squareoff) VALUES
                  ('1','NSE',{D(10)},'C1','B101','INFY','B',10,1000,0), ('1','NSE',{D(3)},'C1','B101','TCS','S',5,1200,0),
                  ('1','NSE',{D(3)},'C2','B102','INFY','B',1,100,0), ('1','NSE',{D(90)},'C1','B101','INFY','B',1,5000,0);
                INSERT INTO cash_trades_hist (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value, squareoff) VALUES
                  ('1','NSE',{D(20)},'C1','B101','INFY','S',2,200,1);
                INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, trade_value, squareoff) VALUES
                  ('1','NSE',{D(10)},'C1','B101','NIFTYFUT','B',50,1000,0);");
        }

        /// <summary>
        /// The window runs from tnFrom days before today up to today. Firm 1 and the empty string
        /// filters are fixed, so only the session and tnAcross vary.
        /// </summary>
        private DataTable Run(Ldcommon.ldclasslibrary toSession, int tnAcross, int tnFrom = 40)
            => new genfunction().TradingStatistics(mdToday.AddDays(-tnFrom), mdToday, 1, "", "", toSession, tnAcross);

        private static string Row(DataTable toTable, string tcSegment, string tcClient)
        {
            // Single throws unless exactly one row matches the segment and client, so a duplicated
            // or missing row fails the test.
            DataRow loRow = toTable.Select($"SEGMENTNAME = '{tcSegment}' AND CLIENT_CODE = '{tcClient}'").Single();
            return string.Join("|", loRow["TRADEDAYS"], loRow["TRADES"], loRow["BUYVALUE"], loRow["SELLVALUE"], loRow["TURNOVER"], loRow["RECENTBUCKET"], loRow["OLDESTBUCKET"]);
        }

        [Fact]
        public void Gives_each_clients_statistics_per_segment()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loStats = Run(loSession, 0);
            // Running the same call under a French culture must give an identical dump, so the
            // output may not depend on the current culture.
            Assert.Equal(DatabaseFixture.Dump(loStats), DatabaseFixture.Dump(DatabaseFixture.French(() => Run(moDb.Session(), 0))));

            // The three rows are C1 CASH, C1 F&O and C2 CASH.
            Assert.Equal("Rows retrieved- 3", loSession.gcErrormessage);
            // C1's cash trades in the window are a buy of 1000 ten days ago and a sell of 1200
            // three days ago. That gives 2 days, 2 trades and a turnover of 2200, with buckets 2
            // and 3 for ages of 3 and 10 days.
            Assert.Equal("2|2|1000.00|1200.00|2200.00|2|3", Row(loStats, "CASH", "C1"));   // the squared-off archived trade is left out
            // The single F&O trade is ten days old, so both buckets are 3 and the sell value is 0.
            Assert.Equal("1|1|1000.00|0|1000.00|3|3", Row(loStats, "F&O", "C1"));
            Assert.Equal("Branch 101", loStats.Select("SEGMENTNAME = 'CASH' AND CLIENT_CODE = 'C1'")[0]["BRANCHNAME"]);
        }

        [Fact]
        public void Across_segments_sums_them_and_counts_squared_off_trades_when_the_flag_table_has_rows()
        {
            Setup();
            // Any row in gftempstorement makes the squared-off archived trade count.
            moDb.Execute("INSERT INTO gftempstorement (firmnumber, clientcode) VALUES ('1','X')");

            DataTable loStats = Run(moDb.Session(), 1);

            // Across segments there is one row per client, C1 and C2, under segment ALL.
            Assert.Equal(2, loStats.Rows.Count);
            // C1 now has trades 3, 10 (cash and F&O) and 20 days ago, which is 3 distinct days and
            // 4 trades. Buys are 1000+1000=2000, sells are 1200+200=1400, and the turnover is
            // 3400. The oldest bucket moves to 4 for the 20-day-old trade.
            Assert.Equal("3|4|2000.00|1400.00|3400.00|2|4", Row(loStats, "ALL", "C1"));
        }

        [Fact]
        public void A_branch_login_sees_its_branch_and_access_control_its_allowed_branches()
        {
            Setup();
            var loBranch = moDb.Session();
            // A branch session with code B102 should see only C2.
            loBranch.gcBranchid = "H102"; loBranch.gcBranchcode = "B102";
            var loSubho = moDb.Session();
            // The sub-branch list holds both branches, but the family filter list holds only F2,
            // so only C2 is expected.
            loSubho.gcBranchid = "H100"; loSubho.gnSubho = 1; loSubho.gaSubbranchho = new[] { "B101", "B102", "" };
            loSubho.gnFamilyfilter = 1; loSubho.gaSubbranchcode = new[] { "F2", "" };
            var loAccess = moDb.Session();
            loAccess.gnAccessControl = 1;
            // The access-control session is expected to see only clients of branch B101, which
            // this ldv_3006 row names.
            moDb.Execute("INSERT INTO ldv_3006 VALUES ('1','ADMIN','B101',1)");

            Assert.Equal(new object[] { "C2" }, Run(loBranch, 0).Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"]).ToArray());
            Assert.Equal(new object[] { "C2" }, Run(loSubho, 1).Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"]).ToArray());
            loSubho = moDb.Session();
            loSubho.gcBranchid = "H100"; loSubho.gnSubho = loSubho.gnFamilyfilter = 1;
            // The same result is expected whether or not the lists end in an empty entry.
            loSubho.gaSubbranchho = new[] { "B101", "B102" }; loSubho.gaSubbranchcode = new[] { "F2" };   // lists without the empty last entry
            Assert.Equal(new object[] { "C2" }, Run(loSubho, 1).Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"]).ToArray());
            // C1 appears twice because the per-segment call gives its CASH and F&O rows.
            Assert.Equal(new object[] { "C1", "C1" }, Run(loAccess, 0).Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"]).ToArray());
        }

        [Fact]
        public void A_start_after_the_end_gives_null_and_the_message()
        {
            var loSession = moDb.Session();

            // tnFrom = -1 makes the start tomorrow, one day after the end.
            Assert.Null(Run(loSession, 0, -1));
            Assert.Equal("End date should be greater than or equal to Start date", loSession.gcErrormessage);
        }
    }
}
