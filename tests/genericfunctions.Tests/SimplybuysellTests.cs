/*
 * Tests genfunction.Simplybuysell on a small seeded book of two clients. Setup replaces the firm
 * years, clients, cash and F&O trades, ledger and ldv_3006 rows. Run asks for a period that ends
 * on the last day of May and starts in a chosen month. Tests compare client codes or selected
 * columns and gcErrormessage, and vary the session's branch, sub-HO and family fields to check
 * which clients a login sees.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Simplybuysell: each client's cash and F&O buys and sells, ledger and the slab of its largest cash trade (issue 13).
    [Collection("db")]
    public class SimplybuysellTests
    {
        private readonly DatabaseFixture moDb;
        public SimplybuysellTests(DatabaseFixture toDb) { moDb = toDb; }

        private void Setup()
        {
            // In the period, C1 has two cash trades and one F&O sell, and C2 has one cash trade.
            // C2's June trade and C1's March ledger entry fall outside the period.
            moDb.Execute(@"DELETE FROM firm_years; DELETE FROM client_master; DELETE FROM cash_trades; DELETE FROM fo_trades; DELETE FROM ledger; DELETE FROM ldv_3006;
                INSERT INTO firm_years VALUES ('1','2023-2024','2023-04-01','2024-03-31'), ('1','2024-2025','2024-04-01','2025-03-31');
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, family_code, dealer_code) VALUES
                  ('1','C1','One','B101','F1','D1'), ('1','C2','Two','B102','F2','D2');
                INSERT INTO cash_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE','2024-05-02','C1','B101','INFY','B',10,30000), ('1','NSE','2024-05-03','C1','B101','TCS','S',5,5000),
                  ('1','NSE','2024-05-03','C2','B102','INFY','B',1,700), ('1','NSE','2024-06-03','C2','B102','INFY','B',1,900);
                INSERT INTO fo_trades (firmnumber, exchange_code, trade_date, client_code, branchcode, contract_code, buy_sell, quantity, trade_value) VALUES
                  ('1','NSE','2024-05-04','C1','B101','NIFTY','S',50,120000);
                INSERT INTO ledger (firmnumber, tradeaccno, accountcode, billtype, ctradedate, ledgerbalance) VALUES
                  ('1','C1','CL',1,'2024-04-10',-5000), ('1','C1','CL',1,'2024-05-10',2000), ('1','C1','CL',1,'2024-03-10',-7), ('1','C2','CL',1,'2024-06-10',100);");
        }

        /// <summary>
        /// The from-date is the first day of tnStartmonth, and both other dates are the last day of
        /// May.
        /// </summary>
        private DataTable Run(Ldcommon.ldclasslibrary toSession, int tnStartmonth = 4)
            => new genfunction().Simplybuysell(new DateTime(2024, tnStartmonth, 1), new DateTime(2024, 5, 31), new DateTime(2024, 5, 31), toSession, "");

        private static string[] Clients(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]).ToArray();

        [Fact]
        public void Gives_each_clients_buys_sells_ledger_and_slab()
        {
            Setup();
            var loSession = moDb.Session();

            DataTable loTable = Run(loSession);

            // Two clients are returned.
            Assert.Equal("Records fetched :2", loSession.gcErrormessage);
            DataRow loC1 = loTable.Rows[0];
            // For C1, buys are 30000. Sells are 5000 cash plus 120000 F&O, giving 125000. Net is
            // 30000 − 125000 = −95000. Ledger is −5000 + 2000 = −3000, without the March −7. The
            // last three columns count clients per bucket over the whole result: C2 in bucket 1,
            // C1 in bucket 3, none in bucket 2.
            Assert.Equal("C1|30000.00|125000.00|-95000.00|-3000.00|-3000.00|3|1|1|0",
                string.Join("|", loC1["CLIENT_CODE"], loC1["BUYVALUE"], loC1["SELLVALUE"], loC1["NETVALUE"], loC1["LEDGERBALANCE"], loC1["PERIODMOVEMENT"],
                    loC1["BUCKET_NO"], loC1["BUCKET1CLIENTS"], loC1["BUCKET3CLIENTS"], loC1["BUCKET2CLIENTS"]));
            // C2's buy value is only the 700 trade, since its 900 trade is in June.
            Assert.Equal("C2|700.00|1", string.Join("|", loTable.Rows[1]["CLIENT_CODE"], loTable.Rows[1]["BUYVALUE"], loTable.Rows[1]["BUCKET_NO"]));
        }

        [Fact]
        public void Sub_broker_logins_see_their_branches_families_or_allowed_branches()
        {
            Setup();
            // Gives ADMIN branch B102 in ldv_3006.
            moDb.Execute("INSERT INTO ldv_3006 VALUES ('1','ADMIN','B102',1)");
            var loBranch = moDb.Session();
            // A branch login for B102 sees only that branch's client.
            loBranch.gcBranchid = "S102"; loBranch.gcBranchcode = "B102";
            var loFamily = moDb.Session();
            // A sub-HO list ending in a blank entry, filtered to family F1.
            loFamily.gcBranchid = "S100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F1", "" };
            var loMany = moDb.Session();
            // Eighty copies of B102 with no blank end still yield only the B102 client.
            loMany.gcBranchid = "S100"; loMany.gnSubho = 1; loMany.gaSubbranchho = Enumerable.Repeat("B102", 80).ToArray();

            Assert.Equal(new[] { "C2" }, Clients(Run(loBranch)));
            Assert.Equal(new[] { "C1" }, Clients(Run(loFamily)));
            Assert.Equal(new[] { "C2" }, Clients(Run(loMany)));
        }

        [Fact]
        public void Sub_ho_lists_without_a_trailing_blank_entry_are_closed()
        {
            Setup();
            var loSubho = moDb.Session();
            loSubho.gcBranchid = "S100"; loSubho.gnSubho = 1; loSubho.gaSubbranchho = new[] { "B101", "B102" };
            var loFamily = moDb.Session();
            loFamily.gcBranchid = "S100"; loFamily.gnSubho = 1; loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gnFamilyfilter = 1; loFamily.gaSubbranchcode = new[] { "F1" };

            // A list without a blank end still sees both of its branches' clients.
            Assert.Equal(new[] { "C1", "C2" }, Clients(Run(loSubho)));
            // A family list without a blank end still filters to F1.
            Assert.Equal(new[] { "C1" }, Clients(Run(loFamily)));
        }

        [Fact]
        public void A_french_culture_gives_the_same_clients()
        {
            Setup();
            // The same run under DatabaseFixture.French must return the same clients in the same
            // order.
            Assert.Equal(new[] { "C1", "C2" }, Clients(DatabaseFixture.French(() => Run(moDb.Session()))));
        }

        [Fact]
        public void Dates_outside_the_login_year_or_no_year_give_null_and_the_message()
        {
            Setup();
            var loEarly = moDb.Session();
            // Starting in March puts the from-date before the login year, so the call returns null
            // and the message gives that year as dd-MMM-yyyy.
            Assert.Null(Run(loEarly, 3));
            Assert.Equal("Dates should be within the financial year 01-Apr-2024 to 31-Mar-2025", loEarly.gcErrormessage);

            // With no firm years there is no year start, which gives a different message.
            moDb.Execute("DELETE FROM firm_years");
            var loNoyear = moDb.Session();
            Assert.Null(Run(loNoyear));
            Assert.Equal("Yearstartdt not found in default table", loNoyear.gcErrormessage);
        }
    }
}
