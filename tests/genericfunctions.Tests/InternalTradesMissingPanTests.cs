/*
 * Tests two reports on the shared database. getClientInternalTrades lists, per client and segment,
 * the firm's cash and F&O trades made against other firm clients. MissingPan lists clients who
 * traded in the period, with what their PAN, e-mail and mobile details lack. InternalRows and
 * PanRows clear and refill the client and trade tables and append the common Branches seed. Tests
 * then call over the 2024-25 year and check keys in row order, totals and session messages. Branch
 * and sub-HO logins are made by setting session fields before the call, and a closed connection
 * and reversed dates check the failure paths.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 11: getClientInternalTrades (trades of the firm's clients against each other) and MissingPan (traded clients lacking their PAN / KYC).
    [Collection("db")]
    public class InternalTradesMissingPanTests
    {
        /// <summary>
        /// Shared database fixture; tests in the "db" collection run one at a time.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public InternalTradesMissingPanTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Bounds of the 1 April 2024 to 31 March 2025 year used by most calls.
        /// </summary>
        private static readonly DateTime mdApr1 = new DateTime(2024, 4, 1), mdMar31 = new DateTime(2025, 3, 31);

        /// <summary>
        /// Also clears client_flags, so flags added by one test (NOINTERNAL, PANEXEMPT, RP) do not
        /// carry into the next. R1 and R2 both sit under zone Z1.
        /// </summary>
        private const string Branches = "DELETE FROM hierarchy_master; DELETE FROM client_flags;"
            + "INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES "
            + "('1','BR','B101','Mumbai','R1'),('1','BR','B102','Pune','R2'),('1','RG','R1','West 1','Z1'),('1','RG','R2','West 2','Z1');";

        // I1 (B101) bought 100 INFY at 1500 from I2 (B102) on 10-Jun-2024 and 50 NIFTYFUT from I3 on 01-Jul-2024; I4's buy has no seller in the firm.
        private void InternalRows()
        {
            // I4's TCS buy has no firm seller, so I4 must never appear; the F&O pair is dated 1
            // July, which lets a shorter range drop it.
            moDb.Execute("DELETE FROM client_master; DELETE FROM cash_trades; DELETE FROM fo_trades;" + Branches
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num) VALUES "
                + "('1','I1','Buyer One','B101'),('1','I2','Seller Two','B102'),('1','I3','Fo Seller','B101'),('1','I4','Lone Buyer','B101');"
                + "INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-06-10','I1','B101','INFY','B',100,1500,150000),('1','NSE','2024-06-10','I2','B102','INFY','S',100,1500,150000),"
                + "('1','NSE','2024-06-10','I4','B101','TCS','B',10,4000,40000);"
                + "INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-07-01','I1','B101','NIFTYFUT','B',50,24000,1200000),('1','NSE','2024-07-01','I3','B101','NIFTYFUT','S',50,24000,1200000)");
        }

        /// <summary>
        /// Keys join client and segment, so one client trading in both segments gives two keys.
        /// </summary>
        private static string[] Keys(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"] + "/" + r["SEGMENT"]).ToArray();

        [Fact]
        public void Internal_trades_give_each_client_and_segment_its_trades_against_other_clients()
        {
            InternalRows();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getClientInternalTrades(mdApr1, mdMar31, loSession);
            DataTable loFrench = DatabaseFixture.French(() => new genfunction().getClientInternalTrades(mdApr1, mdMar31, moDb.Session()));
            // EXPORTDATE is dropped from a copy, so loTable keeps all its columns for the asserts
            // below.
            Assert.Equal(DatabaseFixture.Dump(WithoutCalltime(loTable.Copy())), DatabaseFixture.Dump(WithoutCalltime(loFrench)));

            // Four matches the four keys asserted next.
            Assert.Equal("Mdata Varibles : Total Table Count : 4", loSession.gcErrormessage);
            // B101's clients I1 and I3 come before B102's I2; I1's CM row precedes its FO row.
            Assert.Equal(new[] { "I1/CM", "I1/FO", "I3/FO", "I2/CM" }, Keys(loTable));
            DataRow loI1 = loTable.Rows[0];
            // I1 bought once in cash: 100 shares for 150000, with no internal sells.
            Assert.Equal(new[] { 1m, 100m, 150000m, 0m }, new[] { "BUY_TRADES", "BUY_QUANTITY", "BUY_VALUE", "SELL_TRADES" }.Select(c => Convert.ToDecimal(loI1[c])));
            Assert.Equal(new DateTime(2024, 6, 10), loI1["FIRST_BUY_DATE"]);
            Assert.Equal("Buyer One", loI1["CLIENT_NAME"]);
            Assert.Equal("R1", loI1["REGION"]);
            // Row 2 is I3's FO row, holding the 50 lots sold to I1.
            Assert.Equal(50m, Convert.ToDecimal(loTable.Rows[2]["SELL_QUANTITY"]));
        }

        // EXPORTDATE is the time of the call: two calls may fall in different seconds.
        private static DataTable WithoutCalltime(DataTable toTable)
        {
            // Remove changes the table passed in, which is why callers pass a copy of anything
            // they still read.
            toTable.Columns.Remove("EXPORTDATE");
            return toTable;
        }

        [Fact]
        public void Internal_trades_keep_to_the_dates_and_leave_out_flagged_clients()
        {
            InternalRows();
            // An end date of 30 June drops the 1 July F&O pair, so both I1/FO and I3/FO go.
            Assert.Equal(new[] { "I1/CM", "I2/CM" }, Keys(new genfunction().getClientInternalTrades(mdApr1, new DateTime(2024, 6, 30), moDb.Session())));

            // The flag removes only I3's own row; I1's FO trade against I3 is still listed.
            moDb.Execute("INSERT INTO client_flags (firmnumber, client_code, flag_code) VALUES ('1','I3','NOINTERNAL')");
            Assert.Equal(new[] { "I1/CM", "I1/FO", "I2/CM" }, Keys(new genfunction().getClientInternalTrades(mdApr1, mdMar31, moDb.Session())));
        }

        [Fact]
        public void Internal_trades_for_a_branch_login_count_the_trades_booked_at_its_branch()
        {
            InternalRows();
            var loSession = moDb.Session();
            loSession.gcBranchid = "7101";   // this job's branch logins start with 7 (72 is the head office)
            // A B101 login loses I2/CM, even though its counterparty I1 is in B101.
            loSession.gcBranchcode = "B101";

            Assert.Equal(new[] { "I1/CM", "I1/FO", "I3/FO" }, Keys(new genfunction().getClientInternalTrades(mdApr1, mdMar31, loSession)));

            loSession = moDb.Session();
            loSession.gcBranchid = "7100";
            // A sub-HO login whose list holds B101 must give the same three keys as the branch
            // login.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B101" };   // a sub-HO list without the empty last entry
            Assert.Equal(new[] { "I1/CM", "I1/FO", "I3/FO" }, Keys(new genfunction().getClientInternalTrades(mdApr1, mdMar31, loSession)));
        }

        [Fact]
        public void Internal_trades_on_a_closed_connection_give_null_and_the_message()
        {
            var loSession = moDb.Session();
            loSession.gcConn.Close();

            // A closed connection returns null rather than an empty table.
            Assert.Null(new genfunction().getClientInternalTrades(mdApr1, mdMar31, loSession));
            Assert.Equal("Operation Attempt Before Opening DB Connection", loSession.gcErrormessage);
        }

        // P1 (B101) traded cash without PAN and e-mail; P2 (B102) traded F&O with PAN but no mobile; P3 did not trade;
        // P4 is PAN-exempt and P5 a related party (both left out).
        private void PanRows()
        {
            // P3's only trade is in 2023, outside the period. P4 and P5 trade in the period but
            // are left out by their flags.
            moDb.Execute("DELETE FROM client_master; DELETE FROM cash_trades; DELETE FROM fo_trades;" + Branches
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no, email_id, mobile_no, address1) VALUES "
                + "('1','P1','Pan Less','B101',NULL,NULL,'9000000011','Addr 1'),('1','P2','Pan Given','B102','ABCDE1234F','p2@x.in',NULL,'Addr 2'),"
                + "('1','P3','No Trade','B101',NULL,NULL,NULL,NULL),('1','P4','Exempt','B101',NULL,NULL,NULL,NULL),('1','P5','Related','B101',NULL,NULL,NULL,NULL);"
                + "INSERT INTO client_flags (firmnumber, client_code, flag_code) VALUES ('1','P4','PANEXEMPT'),('1','P5','RP');"
                + "INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-05-01','P1','B101','INFY','B',10,1500,15000),('1','NSE','2024-05-01','P4','B101','INFY','B',1,1500,1500),"
                + "('1','NSE','2024-05-01','P5','B101','INFY','B',1,1500,1500),('1','NSE','2023-05-01','P3','B101','INFY','B',1,1000,1000);"
                + "INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, rate, trade_value) VALUES "
                + "('1','NSE','2024-06-01','P2','B102','NIFTYFUT','B',50,24000,1200000)");
        }

        /// <summary>
        /// Firm 1, "ORACLE" and the empty string go through unchanged; tdStart defaults to 1 April
        /// 2024, and the end is always 31 March 2025.
        /// </summary>
        private static DataTable Pan(Ldcommon.ldclasslibrary toSession, int tnMissingpan, DateTime? tdStart = null)
            => new genfunction().MissingPan(tdStart ?? mdApr1, mdMar31, 1, "ORACLE", "", toSession, tnMissingpan);

        [Fact]
        public void MissingPan_lists_the_clients_who_traded_with_what_their_kyc_lacks()
        {
            PanRows();
            var loSession = moDb.Session();
            DataTable loTable = Pan(loSession, 0);
            // The call inside DatabaseFixture.French must dump the same as the plain one.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => Pan(moDb.Session(), 0))));

            // "OK:" is followed by the row count.
            Assert.Equal("OK:2", loSession.gcErrormessage);
            Assert.Equal(new[] { "P1", "P2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            // P1 has a mobile number, so only PAN and e-mail are missing; turnover 15000 is 10 ×
            // 1500 in CM.
            Assert.Equal(new object[] { "PAN MISSING", "E-MAIL MISSING", "OK", "CM", 15000m },
                new[] { "PAN_REMARK", "EMAIL_REMARK", "MOBILE_REMARK", "SEGMENTS", "TURNOVER" }.Select(c => loTable.Rows[0][c]));
            // P2 has a PAN and an e-mail but no mobile; its branch name comes from hierarchy B102.
            Assert.Equal(new object[] { "OK", "MOBILE MISSING", "FO", "Pune" },
                new[] { "PAN_REMARK", "MOBILE_REMARK", "SEGMENTS", "BRANCH_NAME" }.Select(c => loTable.Rows[1][c]));
        }

        [Fact]
        public void MissingPan_with_the_option_keeps_only_the_clients_without_pan()
        {
            PanRows();
            // Option 1 drops P2, which has a PAN, leaving P1.
            Assert.Equal(new[] { "P1" }, Pan(moDb.Session(), 1).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void MissingPan_for_a_branch_login_keeps_to_its_branch()
        {
            PanRows();
            var loSession = moDb.Session();
            // This branch login uses the branch code as its id.
            loSession.gcBranchid = "B102";
            loSession.gcBranchcode = "B102";

            Assert.Equal(new[] { "P2" }, Pan(loSession, 0).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));

            loSession = moDb.Session();
            loSession.gcBranchid = "B100";
            // The sub-HO login's list names only B102, so P1 in B101 is left out.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B102" };   // a sub-HO list without the empty last entry
            Assert.Equal(new[] { "P2" }, Pan(loSession, 0).Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void MissingPan_refuses_a_start_date_after_the_end_date()
        {
            var loSession = moDb.Session();

            // A start of 1 April 2025 falls after the fixed 31 March 2025 end, so the call returns
            // null.
            Assert.Null(Pan(loSession, 0, new DateTime(2025, 4, 1)));
            Assert.Equal("Start date should not be greater than end date.", loSession.gcErrormessage);
        }
    }
}
