/*
 * Tests genfunction.Clientopening and genfunction.Clientinactive against a seeded firm, SMS setup,
 * branch names, four clients, cash and F&O trades and ledger balances. Recent trade dates are
 * computed from today through D, so the age buckets and "NO TRADE SINCE" remarks stay stable
 * whenever the tests run. Clientopening is called over the fixed window mdStart to mdEnd with an
 * angle argument. Clientinactive goes through the Inactive helper over the last 30 days. Some
 * tests compare DatabaseFixture.Dump of a normal run with that of the same call wrapped in
 * DatabaseFixture.French, so both outputs must match text for text.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Clientopening: the clients opened in a period (angles 1, 2) with their welcome SMS (angle 1), or a branch
    // summary (angle 3). Clientinactive: the clients whose last trade is shown, and those that never traded (issue 10).
    [Collection("db")]
    public class ClientopeningInactiveTests
    {
        private readonly DatabaseFixture moDb;
        /// <summary>
        /// C1 and C2 open inside this window. C3 and C4 opened before it, so Clientopening leaves
        /// them out, though they still count as branch clients.
        /// </summary>
        private static readonly DateTime mdStart = new DateTime(2024, 4, 1), mdEnd = new DateTime(2025, 3, 31);
        public ClientopeningInactiveTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Builds an SQL DATE literal for the local date tnDaysago days back. D(10), for example,
        /// renders as DATE 'yyyy-MM-dd' of ten days ago.
        /// </summary>
        private static string D(int tnDaysago) => "DATE '" + DateTime.Today.AddDays(-tnDaysago).ToString("yyyy-MM-dd") + "'";

        /// <summary>
        /// tcTemplate is spliced into the SQL as it stands, so callers pass a quoted literal. The
        /// default NULL leaves the firm with no template, and the method uses its own text, as the
        /// first test shows.
        /// </summary>
        private void Setup(string tcTemplate = "NULL")
        {
            // C1 traded in the window and again 10 and 5 days ago; the 5-day trade is a
            // squared-off sale. C3 last traded 40 days ago, C4 never traded, and C2 has only an
            // F&O trade. Only C1 and C2 have ledger rows.
            moDb.Execute($@"DELETE FROM client_master; DELETE FROM lsfirm; DELETE FROM sms_setup; DELETE FROM hierarchy_master;
                DELETE FROM cash_trades; DELETE FROM fo_trades; DELETE FROM ledger; DELETE FROM gftempstorement;
                INSERT INTO lsfirm (firmnumber, firmname) VALUES ('1','ACME SECURITIES');
                INSERT INTO sms_setup (firmnumber, financialyear, action_code, processid, action_query_1) VALUES ('1','2024-2025','ACOPEN',6,{tcTemplate});
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name) VALUES ('1','BR','B101','MUMBAI FORT');
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, client_status, account_opendate, mobile_no, ucc_code, dp_id, dp_clientid, annual_income) VALUES
                  ('1','C1','RAVI KUMAR','B101','A',DATE '2024-05-10','9800000001','U1','12081600','00001234',350000),
                  ('1','C2','ANITA DESAI','B102','I',DATE '2024-06-10',NULL,NULL,NULL,NULL,NULL),
                  ('1','C3','OLD CLIENT','B101','A',DATE '2020-03-10',NULL,NULL,NULL,NULL,NULL),
                  ('1','C4','NEVER TRADED','B101','A',DATE '2024-01-15',NULL,NULL,NULL,NULL,NULL);
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value, squareoff) VALUES
                  ('1','NSE',DATE '2024-05-20','C1','B101','INFY','B',100,150000,0), ('1','NSE',{D(10)},'C1','B101','INFY','B',10,15000,0),
                  ('1','NSE',{D(5)},'C1','B101','INFY','S',10,15100,1), ('1','NSE',{D(40)},'C3','B101','TCS','B',10,35000,0);
                INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE',DATE '2024-07-01','C2','B102','NIFTYFUT','B',50,1100000);
                INSERT INTO ledger (firmnumber, tradeaccno, accountcode, ctradedate, ledgerbalance) VALUES ('1','C1','CASH',DATE '2024-06-03',-1000), ('1','C2','FO',DATE '2024-07-01',2500);");
        }

        /// <summary>
        /// Only the branch id varies from test to test; the branch code is always B101.
        /// </summary>
        private static Ldcommon.ldclasslibrary Branch(Ldcommon.ldclasslibrary toSession, string tcBranchid)
        {
            toSession.gcBranchid = tcBranchid;
            toSession.gcBranchcode = "B101";
            return toSession;
        }

        /// <summary>
        /// Reads CLIENTID by default, as Clientopening returns it. The Clientinactive tests pass
        /// CLIENT_CODE instead.
        /// </summary>
        private static string[] Clients(DataTable toTable, string tcColumn = "CLIENTID")
            => toTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).ToArray();

        [Fact]
        public void Clientopening_lists_the_new_clients_with_their_income_group_and_welcome_sms()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loTable = new genfunction().Clientopening(mdStart, mdEnd, "ALL", loSession, false, "", 1);

            // Two clients opened in the window, and the status text carries that count.
            Assert.Equal("OK:2", loSession.gcErrormessage);
            Assert.Equal(new[] { "C1", "C2" }, Clients(loTable));
            // C1's declared income of 350000 lands in the group whose INCOMEFROM is 250000.
            // BRANCHNAME comes from the BR row of hierarchy_master for B101, and DPID from dp_id.
            Assert.Equal("6|250000|MUMBAI FORT|12081600", string.Join("|", loTable.Rows[0]["INCOMEGROUP"], loTable.Rows[0]["INCOMEFROM"], loTable.Rows[0]["BRANCHNAME"], loTable.Rows[0]["DPID"]));
            // With no firm template, the default text carries the client name, the firm name, the
            // client code and the ucc_code.
            Assert.Equal("Dear RAVI KUMAR%2B971, your trading account has been opened successfully with ACME SECURITIES. "
                + "Your client code is C1 and your trading code is U1%2B971", loTable.Rows[0]["ACTION_QUERY_1"]);
            Assert.Equal(20, Convert.ToInt32(loTable.Rows[1]["INCOMEGROUP"]));     // no income declared
            Assert.Equal(DBNull.Value, loTable.Rows[1]["ACTION_QUERY_1"]);       // no mobile, no SMS
        }

        [Fact]
        public void Clientopening_fills_the_firms_sms_text()
        {
            // The template uses #1, #2 and #3 as placeholders.
            Setup("'Welcome #1 & trade as #2, demat #3'");
            DataTable loTable = new genfunction().Clientopening(mdStart, mdEnd, "ALL", moDb.Session(), false, "", 1);

            // #1 becomes the client code and #2 the ucc_code. #3 is dp_id followed by dp_clientid,
            // 12081600 + 00001234. The & is URL-encoded as %26.
            Assert.Equal("Welcome C1 %26 trade as U1, demat 1208160000001234", loTable.Rows[0]["ACTION_QUERY_1"]);
        }

        [Fact]
        public void Clientopening_angle_2_selects_by_status_and_by_the_branch_login()
        {
            Setup();
            var loGen = new genfunction();

            // Status INACTIVE matches C2's client_status 'I', and ACTIVE matches C1's 'A'.
            DataTable loInactive = loGen.Clientopening(mdStart, mdEnd, "INACTIVE", moDb.Session(), false, "", 2);
            DataTable loActive = loGen.Clientopening(mdStart, mdEnd, "ACTIVE", moDb.Session(), false, "", 2);
            DataTable loBranch = loGen.Clientopening(mdStart, mdEnd, "ALL", Branch(moDb.Session(), "B101"), false, "", 2);
            var loSubho = Branch(moDb.Session(), "B101");
            loSubho.gnSubho = 1;
            loSubho.gaSubbranchho = new[] { "B101", "B102", "" };
            DataTable loSubbranches = loGen.Clientopening(mdStart, mdEnd, "ALL", loSubho, false, "", 2);

            Assert.Equal(new[] { "C2" }, Clients(loInactive));
            Assert.Equal(new[] { "C1" }, Clients(loActive));
            // Angle 2 returns no MOBILENO column.
            Assert.False(loActive.Columns.Contains("MOBILENO"));
            Assert.Equal(new[] { "C1" }, Clients(loBranch));
            // The B101 login alone sees only C1. Its sub-HO list adds B102 and so brings in C2.
            Assert.Equal(new[] { "C1", "C2" }, Clients(loSubbranches));
        }

        [Fact]
        public void Clientopening_of_a_sub_ho_login_whose_lists_have_no_blank_end()
        {
            Setup();
            // Puts C2 in family F1, so the family filter below has one client to keep.
            moDb.Execute("UPDATE client_master SET family_code = 'F1' WHERE client_code = 'C2'");
            var loSession = Branch(moDb.Session(), "B100");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102" };
            DataTable loBranches = new genfunction().Clientopening(mdStart, mdEnd, "ALL", loSession, false, "", 2);
            loSession = Branch(moDb.Session(), "B100");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102" };
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "F1" };
            DataTable loFamily = new genfunction().Clientopening(mdStart, mdEnd, "ALL", loSession, false, "", 2);

            Assert.Equal(new[] { "C1", "C2" }, Clients(loBranches));
            // Both branches are listed without a blank end: the plain list keeps both clients, and
            // the F1 filter narrows them to C2.
            Assert.Equal(new[] { "C2" }, Clients(loFamily));
        }

        [Fact]
        public void Clientopening_angle_3_counts_a_branchs_new_accounts_and_those_that_traded()
        {
            Setup();
            DataTable loTable = new genfunction().Clientopening(mdStart, mdEnd, "ALL", moDb.Session(), false, "", 3);
            // Angle 3 must give the same dump under French culture as under the default culture.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().Clientopening(mdStart, mdEnd, "ALL", moDb.Session(), false, "", 3))));

            string Row(DataRow r) => string.Join("|", r["BRANCHCODE"], r["BRANCHNAME"], r["OPENED"], r["CASHACTIVE"], r["FOACTIVE"], r["ACTIVATED"], r["TOTALCLIENTS"]);
            // B101 traced: one opening (C1) that traded cash only, and three clients in total (C1,
            // C3, C4). B102 has no hierarchy row, so its name is empty; its one client, C2, traded
            // F&O only.
            Assert.Equal(new[] { "B101|MUMBAI FORT|1|1|0|1|3", "B102||1|0|1|1|1" }, loTable.Rows.Cast<DataRow>().Select(Row).ToArray());
        }

        [Fact]
        public void Clientopening_angle_3_of_a_sub_ho_login_keeps_the_clients_of_its_families()
        {
            Setup();
            // K1 (family F1) and K2 (family F2) share branch B701, and each trades in both
            // segments, so only the family filter can tell them apart.
            moDb.Execute(@"INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, family_code, client_status, account_opendate) VALUES
                  ('1','K1','FAMILY ONE','B701','F1','A',DATE '2024-05-10'), ('1','K2','FAMILY TWO','B701','F2','A',DATE '2024-05-11');
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name) VALUES ('1','BR','B701','PUNE');
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE',DATE '2024-06-03','K1','B701','INFY','B',1,1500), ('1','NSE',DATE '2024-06-03','K2','B701','INFY','B',1,1500);
                INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE',DATE '2024-06-04','K1','B701','NIFTYFUT','B',50,1000), ('1','NSE',DATE '2024-06-04','K2','B701','NIFTYFUT','B',50,1000);");
            var loSession = moDb.Branch("B700", "B700", "B701");
            loSession.gnFamilyfilter = 1;
            // With the filter on F1, only K1 should count.
            loSession.gaSubbranchcode = new[] { "F1", "" };

            DataTable loTable = new genfunction().Clientopening(mdStart, mdEnd, "ALL", loSession, false, "", 3);

            // Every count is 1 because K2 is dropped. Take(6) stops before TOTALCLIENTS, so the
            // check relies on the column order.
            Assert.Equal("B701|PUNE|1|1|1|1", string.Join("|", Assert.Single(loTable.Rows.Cast<DataRow>()).ItemArray.Take(6)));
        }

        [Fact]
        public void Clientopening_without_the_firms_details_gives_null_and_the_message()
        {
            Setup();
            moDb.Execute("DELETE FROM lsfirm");
            var loSession = moDb.Session();

            Assert.Null(new genfunction().Clientopening(mdStart, mdEnd, "ALL", loSession, false, "", 1));
            // StartsWith allows more text after this prefix.
            Assert.StartsWith("Firm details not found.", loSession.gcErrormessage);
        }

        /// <summary>
        /// The window is the last 30 days and the as-of date is today. tcBranches is a list of
        /// quoted codes, as in "'B102'".
        /// </summary>
        private static DataTable Inactive(Ldcommon.ldclasslibrary toSession, int tnEntiredate = 1, int tnEntirebranch = 1, string tcBranches = "", int tnAcross = 0)
            => new genfunction().Clientinactive(tnEntiredate, DateTime.Today.AddDays(-30), DateTime.Today, tnEntirebranch, tcBranches, DateTime.Today, toSession, tnAcross);

        private static string Line(DataRow r)
        {
            // Single throws unless exactly one of the 17 bucket flags (0 to 16) is 1, so every row
            // must sit in just one age bucket.
            int lnBucket = Enumerable.Range(0, 17).Single(k => Convert.ToInt32(r["BUCKET" + k + "CLIENTS"]) == 1);
            return string.Join("|", r["CLIENT_CODE"], r["SEGMENT"], r["LASTTRADEDATE"], r["TRADES"], r["TURNOVER"], r["BALANCE"], lnBucket, r["REMARKS"]);
        }

        /// <summary>
        /// The month abbreviation comes from the current culture and is then uppercased.
        /// </summary>
        private static string Dmy(int tnDaysago) => DateTime.Today.AddDays(-tnDaysago).ToString("dd-MMM-yyyy").ToUpperInvariant();

        [Fact]
        public void Clientinactive_gives_each_clients_last_trade_per_segment_and_the_clients_that_never_traded()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loTable = Inactive(loSession);

            Assert.Equal("Rows retrieved: 4", loSession.gcErrormessage);
            // C1's trade count is 3 and its turnover 150000 + 15000 + 15100 = 180100, so the
            // squared-off sale still counts toward trades and turnover. Ten days gives bucket 2
            // and forty days bucket 4. C2, in F&O, comes last, after the never-traded C4.
            Assert.Equal(new[]
            {
                $"C1|CASH|{Dmy(10)}|3|180100.00|-1000.00|2|NO TRADE SINCE {Dmy(10)}",      // the squared-off sale is no activity
                $"C3|CASH|{Dmy(40)}|1|35000.00|0|4|NO TRADE SINCE {Dmy(40)}",
                "C4|NONE||0|0|0|" + Bucket((DateTime.Today - new DateTime(2024, 1, 15)).Days) + "|NEVER TRADED",
                "C2|FO|01-JUL-2024|1|1100000.00|2500.00|" + Bucket((DateTime.Today - new DateTime(2024, 7, 1)).Days) + "|NO TRADE SINCE 01-JUL-2024",
            }, loTable.Rows.Cast<DataRow>().Select(Line).ToArray());
        }

        private static int Bucket(int tnDays)
        {
            // Exclusive upper bounds in days. The result is the index of the first bound above
            // tnDays, plus one: 3 days gives 1, 10 gives 2, 40 gives 4.
            int[] laUpper = { 7, 15, 30, 60, 90, 120, 180, 270, 365, 548, 730, 1095, 1460, 1825, 3650, 99999 };
            return Array.FindIndex(laUpper, u => tnDays < u) + 1;
        }

        [Fact]
        public void Clientinactive_counts_a_square_off_when_the_work_table_has_rows_and_keeps_to_the_dates_and_branches_asked()
        {
            Setup();
            // A work-table row for C1 makes its squared-off sale count as activity.
            moDb.Execute("INSERT INTO gftempstorement (firmnumber, clientcode) VALUES ('1','C1')");

            DataTable loSquareoff = Inactive(moDb.Session());
            // With tnEntiredate 0 and a 7-day window, only clients whose last activity falls in
            // that week come back.
            DataTable loDates = new genfunction().Clientinactive(0, DateTime.Today.AddDays(-7), DateTime.Today, 1, "", DateTime.Today, moDb.Session(), 0);
            Assert.Equal(DatabaseFixture.Dump(loDates), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().Clientinactive(0, DateTime.Today.AddDays(-7), DateTime.Today, 1, "", DateTime.Today, moDb.Session(), 0))));
            // tnEntirebranch 0 limits the result to the listed branch B102.
            DataTable loBranches = Inactive(moDb.Session(), 1, 0, "'B102'");

            // The 5-day sale now counts, so the age is 5 days, which is bucket 1.
            Assert.Equal($"C1|CASH|{Dmy(5)}|3|180100.00|-1000.00|1|NO TRADE SINCE {Dmy(5)}", Line(loSquareoff.Rows[0]));
            Assert.Equal(new[] { "C1" }, Clients(loDates, "CLIENT_CODE"));          // its last activity is in the week; no other
            Assert.Equal(new[] { "C2" }, Clients(loBranches, "CLIENT_CODE"));
        }

        [Fact]
        public void Clientinactive_across_segments_and_for_a_branch_login()
        {
            Setup();
            // Adds a C1 cash trade two days ago, booked under B102 rather than C1's own branch.
            moDb.Execute($"INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value, squareoff) VALUES ('1','NSE',{D(2)},'C1','B102','INFY','B',5,7000,0)");

            // Across segments, SEGMENT reads ALL; the never-traded C4 has an empty segment.
            DataTable loAcross = Inactive(moDb.Session(), tnAcross: 1);
            DataTable loBranch = Inactive(Branch(moDb.Session(), "A101"));
            DataTable loAcrossBranch = Inactive(Branch(moDb.Session(), "A101"), tnAcross: 1);

            Assert.Equal(new[] { "C1|ALL", "C3|ALL", "C4|", "C2|ALL" },
                loAcross.Rows.Cast<DataRow>().Select(r => r["CLIENT_CODE"] + "|" + r["SEGMENT"]).ToArray());
            Assert.Equal("NEVER TRADED", loAcross.Rows[2]["REMARKS"]);
            // The B101 login loses C2, whose client and trades belong to B102.
            Assert.Equal(new[] { "C1", "C3", "C4" }, Clients(loBranch, "CLIENT_CODE"));
            // C1's last trade: the one of B102 for the head office; for B101 its own before the squared-off sale
            Assert.Equal((Dmy(2), Dmy(10)), ((string)loAcross.Rows[0]["LASTTRADEDATE"], (string)loAcrossBranch.Rows[0]["LASTTRADEDATE"]));
        }

        [Fact]
        public void Clientinactive_finds_a_branch_with_a_quote_in_its_code()
        {
            Setup();
            // The SQL doubles the quote to store the code O'B.
            moDb.Execute("UPDATE client_master SET branch_num = 'O''B' WHERE client_code = 'C2'; UPDATE fo_trades SET branchcode = 'O''B'");

            // The branch list passes O'B inside single quotes as it stands, and C2 must still be
            // found.
            Assert.Equal(new[] { "C2" }, Clients(Inactive(moDb.Session(), 1, 0, "'B105', 'O'B'"), "CLIENT_CODE"));
        }

        [Fact]
        public void Clientinactive_of_a_sub_ho_login_with_a_family_filter_has_only_the_clients_of_its_families()
        {
            Setup();
            // Only C1 and C2 are in family F1, and C2 is on B102.
            moDb.Execute("UPDATE client_master SET family_code = 'F1' WHERE client_code IN ('C1','C2')");
            var loSession = moDb.Branch("A700", "A700", "B101");
            loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "F1", "" };
            var loNoblankend = moDb.Branch("A700", "A700");
            loNoblankend.gnSubho = 1;
            // The sub-HO list and the family list both lack a blank end.
            loNoblankend.gaSubbranchho = new[] { "B101" };
            loNoblankend.gnFamilyfilter = 1;
            loNoblankend.gaSubbranchcode = new[] { "F1" };

            Assert.Equal(new[] { "C1" }, Clients(Inactive(loSession), "CLIENT_CODE"));
            // Both logins get only C1: the only F1 client on B101.
            Assert.Equal(new[] { "C1" }, Clients(Inactive(loNoblankend), "CLIENT_CODE"));
        }

        [Fact]
        public void Clientinactive_with_the_end_before_the_start_gives_null_and_the_message()
        {
            var loSession = moDb.Session();

            // No Setup is needed: the result does not rest on any table contents.
            Assert.Null(new genfunction().Clientinactive(0, DateTime.Today, DateTime.Today.AddDays(-1), 1, "", DateTime.Today, loSession, 0));
            Assert.Equal("End Date cannot be less than Start Date", loSession.gcErrormessage);
        }
    }
}
