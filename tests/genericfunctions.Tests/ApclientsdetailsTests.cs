/*
 * Checks genfunction.Apclientsdetails against one fixed set of AP, client, trade, ledger and
 * holdings rows, which Rows reloads at the start of every test but the closed-connection one. Each
 * call passes a first argument of 0 or 1, a period, a session, a report number (1 in the
 * clientwise test, 2 in the apwise one) and an exchange operation code. The tests pick result rows
 * by RECORDTYPE through Of. The db collection groups the class with the others that share
 * DatabaseFixture, and xUnit runs no two tests of one collection in parallel, which matters
 * because each test empties and refills the same tables.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 12: Apclientsdetails, the authorised persons' (APs') client details.
    [Collection("db")]
    public class ApclientsdetailsTests
    {
        private readonly DatabaseFixture moDb;
        public ApclientsdetailsTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// The May 2024 period of most calls: every trade in Rows falls between May 10 and May 20,
        /// and C3's mapping to AP1 ends on May 31.
        /// </summary>
        private static readonly DateTime mdMay1 = new DateTime(2024, 5, 1), mdMay31 = new DateTime(2024, 5, 31);

        // AP1 (branch B101, 40% share) has C1; AP2 (B102, 30%) has C2 and C3 (C3 traded under AP1 before moving); AP3 has no client.
        private void Rows()
        {
            // The six tables are emptied before the inserts, so rows left by other tests can't
            // change any count. Trade statuses are N for C1 and C3, C with a cancel date for C2's
            // BSE trade, and R for C2's second trade; C1 and C2 have ledger and holdings rows, C3
            // none.
            moDb.Execute("DELETE FROM ap_master; DELETE FROM ap_client_map; DELETE FROM ap_trades; DELETE FROM ap_ledger; DELETE FROM ap_holdings; DELETE FROM client_master;"
                + "INSERT INTO ap_master VALUES ('1','AP1','Alpha Associates','B101','REG-1','AAAPA1111A','A',40,50,'2020-01-01',NULL),"
                + "('1','AP2','Beta Brokers','B102','REG-2',NULL,'A',30,NULL,'2021-01-01',NULL),('1','AP3','Gamma Capital','B101','REG-3',NULL,'A',20,NULL,'2022-01-01',NULL);"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, subbrokerage_id, pan_no) VALUES "
                + "('1','C1','Client One','B101','AP1','ABCDE1234F'),('1','C2','Client Two','B102','AP2',NULL),('1','C3','Client Three','B102','AP2','PQRST6789K');"
                + "INSERT INTO ap_client_map VALUES ('1','C1','AP1','NSE','2024-05-01',NULL,45,'A',0),('1','C2','AP2','NSE','2023-01-01',NULL,NULL,'A',0),"
                + "('1','C3','AP1','NSE','2023-06-01','2024-05-31',NULL,'A',0),('1','C3','AP2','NSE','2024-06-01',NULL,NULL,'A',0);"
                + "INSERT INTO ap_trades (firmnumber, client_code, ap_code, trade_date, exchange_code, segment, settlement_no, trade_status, cancel_date,"
                + " buy_qty, buy_value, sell_qty, sell_value, cash_turnover, fo_turnover, cash_brokerage, fo_brokerage, cash_trades, fo_trades) VALUES "
                + "('1','C1','AP1','2024-05-10','NSE','CM','S1','N',NULL,10,1000,0,0,1000,0,10,0,2,0),"
                + "('1','C1','AP1','2024-05-11','NSE','FO','S2','N',NULL,0,0,5,2000000,0,2000000,0,100,0,1),"
                + "('1','C2','AP2','2024-05-12','BSE','CM','S3','C','2024-05-13',1,100,0,0,100,0,1,0,1,0),"
                + "('1','C2','AP2','2024-05-14','NSE','CM','S4','R','2024-05-15',2,300,0,0,300,0,3,0,1,0),"
                + "('1','C3','AP1','2024-05-20','NSE','CM','S5','N',NULL,4,400,0,0,400,0,4,0,1,0);"
                + "INSERT INTO ap_ledger VALUES ('1','C1','NSE','2024-05-01',500,200),('1','C2','NSE','2024-05-02',100,0);"
                + "INSERT INTO ap_holdings VALUES ('1','C1','NSE','INE000A01011','ABC LTD','2024-05-31',100,40,10,20,25),"
                + "('1','C2','BSE','INF000B01022','XYZ FUND','2024-05-31',50,0,20,10,NULL)");
        }

        /// <summary>
        /// Gives the rows of one record type in table order; the cast needs RECORDTYPE to be a
        /// string, so a DBNull there would throw InvalidCastException.
        /// </summary>
        private static DataRow[] Of(DataTable toTable, string tcRecordtype) => toTable.Rows.Cast<DataRow>().Where(r => (string)r["RECORDTYPE"] == tcRecordtype).ToArray();

        /// <summary>
        /// A branch login from DatabaseFixture.Branch, with the branch passed twice and any
        /// sub-branch codes after it.
        /// </summary>
        private Ldcommon.ldclasslibrary Branch(string tcBranch, params string[] taSubho) => moDb.Branch(tcBranch, tcBranch, taSubho);

        [Fact]
        public void Clientwise_cash_report_gives_each_clients_trades_shares_and_the_aps_without_clients()
        {
            Rows();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().Apclientsdetails(1, mdMay1, mdMay31, loSession, 1, "C");

            DataRow loTrade = Of(loTable, "TRADES").Single(r => (string)r["CLIENT_CODE"] == "C1");
            Assert.Equal(("AP1", "Client One", "ABCDE1234F"), ((string)loTrade["AP_CODE"], (string)loTrade["CLIENT_NAME"], (string)loTrade["PAN_NO"]));
            // AP_SHARE 4 is 40 percent of the brokerage 10, matching AP1's 40 in ap_master rather
            // than the 45 on C1's mapping; NET_BROKERAGE 6 is the rest, and LEDGER_BALANCE 300 is
            // C1's ledger 500 less 200.
            Assert.Equal((1000m, 1000m, 10m, 4m, 6m, 300m), ((decimal)loTrade["BUY_VALUE"], (decimal)loTrade["TURNOVER"], (decimal)loTrade["BROKERAGE"],
                (decimal)loTrade["AP_SHARE"], (decimal)loTrade["NET_BROKERAGE"], (decimal)loTrade["LEDGER_BALANCE"]));
            DataRow loCancelled = Of(loTable, "CANCELLED").Single();
            // Only C2's BSE trade of status C gives a CANCELLED row, its buy value 100 negated and
            // its cancel date written into the status; the R trade of the next day gives none.
            Assert.Equal((-100m, "CANCELLED ON 13-MAY-2024"), ((decimal)loCancelled["BUY_VALUE"], (string)loCancelled["CLIENT_STATUS"]));
            // AP3 has no ap_client_map row, so it appears only as an AP WITHOUT CLIENTS row.
            Assert.Equal("AP3", (string)Of(loTable, "AP WITHOUT CLIENTS").Single()["AP_CODE"]);
            // Both expected buy values are 1000, the quantity times the third figure of each
            // holdings row: 100 × 10 for C1 and 50 × 20 for C2. The test sorts by client itself,
            // so the report's order is not checked.
            Assert.Equal(new[] { ("C1", 100m, 1000m), ("C2", 50m, 1000m) }, Of(loTable, "HOLDINGS").Select(r => ((string)r["CLIENT_CODE"], (decimal)r["NET_QTY"], (decimal)r["BUY_VALUE"])).OrderBy(x => x.Item1));
            // The count is of every row in the table, whatever its record type.
            Assert.Equal("Data Records Retrieved " + loTable.Rows.Count, loSession.gcErrormessage);
            // After a successful call the session's gcConn is null.
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void Apwise_fo_report_gives_the_high_value_trade_with_the_aps_share()
        {
            Rows();
            DataTable loTable = new genfunction().Apclientsdetails(1, mdMay1, mdMay31, moDb.Session(), 2, "F");

            // The high-value row is C1's FO trade with turnover 2,000,000; its AP_SHARE 40 is 40
            // percent of the brokerage 100.
            DataRow loTrade = Of(loTable, "HIGH VALUE TRADES").Single();
            Assert.Equal(("AP1", 2000000m, 100m, 40m, "Client One (C1)", "F&O"), ((string)loTrade["AP_CODE"], (decimal)loTrade["TURNOVER"],
                (decimal)loTrade["BROKERAGE"], (decimal)loTrade["AP_SHARE"], (string)loTrade["CLIENT_NAME"], (string)loTrade["SEGMENT"]));
            // Under operation F the TRADES rows hold FO segment trades only.
            Assert.Equal(new[] { "FO" }, Of(loTable, "TRADES").Select(r => (string)r["SEGMENT"]));
        }

        [Fact]
        public void Each_exchange_operation_keeps_its_own_trades()
        {
            Rows();
            // C gives the two cash trades of status N (C1 on May 10, C3 on May 20), F and FO both
            // give C1's FO trade, and CD finds none; C2's C and R trades are never counted as
            // TRADES.
            foreach (var (lcOperation, lnTrades) in new[] { ("C", 2), ("F", 1), ("FO", 1), ("CD", 0) })
                Assert.Equal(lnTrades, Of(new genfunction().Apclientsdetails(1, mdMay1, mdMay31, moDb.Session(), 1, lcOperation), "TRADES").Length);
        }

        [Fact]
        public void A_branch_login_sees_its_own_branch_or_its_sub_branches()
        {
            Rows();
            // At branch B101 only C1 appears: C3 traded under AP1 of B101 but is a B102 client in
            // client_master, and C2's cancelled trade belongs to B102 as well.
            DataTable loBranch = new genfunction().Apclientsdetails(1, mdMay1, mdMay31, Branch("B101"), 1, "C");
            Assert.Equal(new[] { "C1" }, Of(loBranch, "TRADES").Select(r => (string)r["CLIENT_CODE"]));
            Assert.Empty(Of(loBranch, "CANCELLED"));

            // With B102 among the sub-branches, report 2 gives C3 as its TRADES and C2's cancelled
            // trade as its one row of type CANCELLED TRADES, a different name from report 1's
            // CANCELLED.
            DataTable loSubho = new genfunction().Apclientsdetails(1, mdMay1, mdMay31, Branch("B101", "B102"), 2, "C");
            Assert.Equal(new[] { "C3" }, Of(loSubho, "TRADES").Select(r => (string)r["CLIENT_CODE"]));
            Assert.Single(Of(loSubho, "CANCELLED TRADES"));
        }

        [Fact]
        public void Sub_ho_lists_without_a_trailing_blank_entry_are_closed()
        {
            Rows();
            // F1 is set on C3 only, so the family filter below can match C3 alone.
            moDb.Execute("UPDATE client_master SET family_code = 'F1' WHERE client_code = 'C3'");
            var loSubho = Branch("B101", "B102");
            loSubho.gaSubbranchho = new[] { "B102" };
            var loFamily = Branch("B101", "B102");
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F1" };

            // A sub-HO list with no trailing empty entry, and a family filter on F1, must each
            // still narrow the apwise report to C3.
            Assert.Equal(new[] { "C3" }, Of(new genfunction().Apclientsdetails(1, mdMay1, mdMay31, loSubho, 2, "C"), "TRADES").Select(r => (string)r["CLIENT_CODE"]));
            Assert.Equal(new[] { "C3" }, Of(new genfunction().Apclientsdetails(1, mdMay1, mdMay31, loFamily, 2, "C"), "TRADES").Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void Entire_date_takes_the_mapped_clients_trades_outside_the_period()
        {
            Rows();
            DateTime ldJune1 = new DateTime(2024, 6, 1), ldJune30 = new DateTime(2024, 6, 30);
            // No trade falls in June, so with a first argument of 0 there are no EXCHANGE MAPPED
            // TRADES rows, while 1 gives three of them.
            Assert.Empty(Of(new genfunction().Apclientsdetails(0, ldJune1, ldJune30, moDb.Session(), 1, "C"), "EXCHANGE MAPPED TRADES"));
            Assert.Equal(3, Of(new genfunction().Apclientsdetails(1, ldJune1, ldJune30, moDb.Session(), 1, "C"), "EXCHANGE MAPPED TRADES").Length);
        }

        [Fact]
        public void A_french_culture_gives_the_same_trades()
        {
            Rows();
            // The same counts must come back when DatabaseFixture.French runs the call: two TRADES
            // rows for report 1 and one high-value trade for report 2.
            Assert.Equal(2, Of(DatabaseFixture.French(() => new genfunction().Apclientsdetails(1, mdMay1, mdMay31, moDb.Session(), 1, "C")), "TRADES").Length);
            Assert.Single(Of(DatabaseFixture.French(() => new genfunction().Apclientsdetails(1, mdMay1, mdMay31, moDb.Session(), 2, "F")), "HIGH VALUE TRADES"));
        }

        [Fact]
        public void A_closed_connection_gives_null_and_the_message()
        {
            // Rows is not called here; the call is expected to stop at the closed connection,
            // returning null with the message in gcErrormessage.
            var loSession = moDb.Session();
            loSession.gcConn.Close();
            Assert.Null(new genfunction().Apclientsdetails(1, mdMay1, mdMay31, loSession, 1, "C"));
            Assert.Equal("DB connection error", loSession.gcErrormessage);
        }
    }
}
