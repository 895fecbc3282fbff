/*
 * Tests getSubbrokeragecheck and getBulkdealdetails against one seeded set of clients,
 * sub-brokers, brokerage slabs, securities and cash trades. Setup reloads that set, and Lines
 * turns chosen columns of each row into pipe-joined text in row order, so a whole result is
 * checked with one array. Logins are varied through branch, sub-HO and family fields. Failing
 * queries are checked through their message, which ends in a source line number that Line looks up
 * in the repository file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // getSubbrokeragecheck: clients whose sub-brokerage needs a look, with the sub-broker's summary (angles 1, 2) or
    // segment by segment (angle 3). getBulkdealdetails: a client's deals in a scrip above a part of its listed shares.
    [Collection("db")]
    public class SubbrokerageBulkdealTests
    {
        private readonly DatabaseFixture moDb;
        public SubbrokerageBulkdealTests(DatabaseFixture toDb) { moDb = toDb; }

        private void Setup()
        {
            // C1 is under SB1, which has a 40 share and a long registration. C2 is under SB2,
            // which has a 0 share, an expired registration and another branch. C3 is under the
            // inactive SB3 but was introduced by SB1. C2's trade is dated 20 days before today.
            moDb.Execute(@"DELETE FROM client_master; DELETE FROM subbrokers; DELETE FROM client_brokerage_slab; DELETE FROM cash_trades;
                DELETE FROM security_master; DELETE FROM nu_company;
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, account_opendate, subbrokerage_id, introducer_code) VALUES
                  ('1','C1','RAVI KUMAR','B101',DATE '2024-05-10','SB1','SB1'), ('1','C2','ANITA DESAI','B101',DATE '2024-06-10','SB2',NULL),
                  ('1','C3','OLD CLIENT','B102',DATE '2020-03-10','SB3','SB1');
                INSERT INTO subbrokers (firmnumber, scode, branchcode, name, regn_no, regn_validupto, sharing_pct, status) VALUES
                  ('1','SB1','B101','SUB ONE','AP001',DATE '2099-03-31',40,'A'), ('1','SB2','B102','SUB TWO','AP002',DATE '2020-03-31',0,'A'),
                  ('1','SB3','B102','SUB THREE',NULL,NULL,25,'I');
                INSERT INTO client_brokerage_slab VALUES ('1','C1','CM',0.5,30), ('1','C1','FO',0.05,50), ('1','C2','CM',0.3,20), ('1','C3','CM',NULL,10);
                INSERT INTO security_master VALUES ('NSE','INFY','INFOSYS','INE009A01021',10000), ('NSE','TCS','TCS LTD','INE467B01029',1000000);
                INSERT INTO cash_trades (firmnumber, exchange_code, settlement_no, trade_date, client_code, branchcode, scrip_code, buy_sell, quantity, rate, trade_value) VALUES
                  ('1','NSE','2024001',DATE '2024-05-20','C1','B101','INFY','B',100,1500,150000), ('1','NSE','2024001',DATE '2024-05-21','C1','B101','INFY','S',60,1510,90600),
                  ('1','NSE','2024002',DATE '2024-05-27','C3','B102','TCS','B',10,3500,35000), ('1','NSE','2024003',localtimestamp::date - 20,'C2','B101','INFY','B',5,1500,7500);");
        }

        /// <summary>
        /// Joins the named columns of every row with '|' and keeps the table's row order.
        /// </summary>
        private static string[] Lines(DataTable toTable, params string[] taColumns)
            => toTable.Rows.Cast<DataRow>().Select(r => string.Join("|", taColumns.Select(c => r[c]))).ToArray();

        // The line of a job's file that holds the text, as a failing job reports it.
        private static int Line(string tcFile, string tcText) => Array.FindIndex(File.ReadAllLines(DatabaseFixture.FindRepoFile(tcFile)), l => l.Contains(tcText)) + 1;

        [Fact]
        public void Subbrokeragecheck_angle_1_lists_the_exceptions_with_the_sub_brokers_summary()
        {
            Setup();
            var loSession = moDb.Session();

            // Angle 1 is evaluated over all clients, since the session has no branch limits.
            DataTable loTable = new genfunction().getSubbrokeragecheck(1, loSession);

            // Six rows, one per client, segment and remark.
            Assert.Equal("Datatable Rows Cnt : 6", loSession.gcErrormessage);
            // These match the seed. C1's FO slab share of 50 is above SB1's 40. C2 gets SB2's 0
            // share, other branch, expired registration, and a slab share of 20 above 0. C3
            // reports its introducer SB1 as the sub-broker.
            Assert.Equal(new[]
            {
                "C1|FO|SB1|SUB-BROKER SHARE ABOVE THE AGREED SHARE|1",
                "C2|CM|SB2|NO SHARING SET FOR THE SUB-BROKER|1",
                "C2|CM|SB2|SUB-BROKER OF ANOTHER BRANCH|1",
                "C2|CM|SB2|SUB-BROKER REGISTRATION EXPIRED|1",
                "C2|CM|SB2|SUB-BROKER SHARE ABOVE THE AGREED SHARE|1",
                "C3|CM|SB1|INTRODUCED BY ANOTHER SUB-BROKER|1",
            }, Lines(loTable, "CLIENT_CODE", "SEGMENT", "SUBBROKER", "REMARKS", "CLIENTS"));
            // The second row belongs to SB2, whose registration date has passed.
            Assert.Equal("EXPIRED", loTable.Rows[1]["REGNSTATUS"]);
        }

        [Fact]
        public void Subbrokeragecheck_angle_2_adds_the_clients_share_and_angle_3_checks_segment_by_segment()
        {
            Setup();
            var loGen = new genfunction();

            DataTable loAngle2 = loGen.getSubbrokeragecheck(2, moDb.Session());
            DataTable loAngle3 = loGen.getSubbrokeragecheck(3, moDb.Session());

            // Angle 2 shows the client's slab share with two decimals. None of C1's remarks
            // appears at this angle.
            Assert.Equal(new[]
            {
                "C2|SB2|20.00|NO SHARING SET FOR THE SUB-BROKER", "C2|SB2|20.00|SUB-BROKER OF ANOTHER BRANCH",
                "C2|SB2|20.00|SUB-BROKER REGISTRATION EXPIRED", "C3|SB1|10.00|INTRODUCED BY ANOTHER SUB-BROKER",
            }, Lines(loAngle2, "CLIENT_CODE", "SUBBROKER", "SUBBROKER_PCT", "REMARKS"));
            // Angle 3 checks per segment. C2 traded INFY after SB2 expired, and SB3's status 'I'
            // yields not active for C3.
            Assert.Equal(new[]
            {
                "C1|FO|FO SHARE ABOVE THE AGREED SHARE", "C2|CM|EXPIRED SUB-BROKER TRADED INFY", "C2|CM|NO SHARING SET FOR THE SUB-BROKER",
                "C2|CM|SUB-BROKER REGISTRATION EXPIRED", "C2|CM|TRADED AFTER THE REGISTRATION EXPIRED", "C3|CM|SUB-BROKER NOT ACTIVE",
            }, Lines(loAngle3, "CLIENT_CODE", "SEGMENT", "REMARKS"));
        }

        [Fact]
        public void Subbrokeragecheck_for_a_branch_login_and_its_sub_branches()
        {
            Setup();
            var loBranch = moDb.Session();
            loBranch.gcBranchid = "S101";
            loBranch.gcBranchcode = "B101";
            var loSubho = moDb.Session();
            loSubho.gcBranchid = "S101";
            loSubho.gnSubho = 1;
            loSubho.gaSubbranchho = new[] { "B101", "B102", "" };

            // A branch login for B101 compared with a sub-HO login over B101 and B102.
            DataTable loOne = new genfunction().getSubbrokeragecheck(1, loBranch);
            DataTable loBoth = new genfunction().getSubbrokeragecheck(1, loSubho);

            // the branch filter holds for the branch check; the others filter their own codes (relationship, dealer...)
            Assert.Equal(new[] { "C2|SUB-BROKER OF ANOTHER BRANCH", "C2|SUB-BROKER REGISTRATION EXPIRED" }, Lines(loOne, "CLIENT_CODE", "REMARKS"));
            // Both logins must give the same clients and remarks.
            Assert.Equal(Lines(loOne, "CLIENT_CODE", "REMARKS"), Lines(loBoth, "CLIENT_CODE", "REMARKS"));
        }

        [Fact]
        public void Subbrokeragecheck_of_a_sub_ho_login_whose_lists_have_no_empty_end()
        {
            Setup();
            // Gives C2 family F2, so the family-filtered login below can reach it.
            moDb.Execute("UPDATE client_master SET family_code = 'F2' WHERE client_code = 'C2'");
            var loEnded = moDb.Session();
            loEnded.gcBranchid = "S101";
            loEnded.gnSubho = 1;
            loEnded.gaSubbranchho = new[] { "B101", "B102", "" };
            var loFull = moDb.Session();
            loFull.gcBranchid = "S101";
            loFull.gnSubho = 1;
            loFull.gaSubbranchho = new[] { "B101", "B102" };
            var loFamily = moDb.Session();
            loFamily.gcBranchid = "S101";
            loFamily.gnSubho = loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchho = new[] { "B101", "B102", "" };
            loFamily.gaSubbranchcode = new[] { "F2" };

            // A list with a trailing blank and one without must give the same result.
            Assert.Equal(Lines(new genfunction().getSubbrokeragecheck(1, loEnded), "CLIENT_CODE", "REMARKS"),
                Lines(new genfunction().getSubbrokeragecheck(1, loFull), "CLIENT_CODE", "REMARKS"));
            // Angle 2 under the family filter keeps only C2's remarks.
            Assert.Equal(new[] { "C2|SUB-BROKER OF ANOTHER BRANCH", "C2|SUB-BROKER REGISTRATION EXPIRED" },
                Lines(new genfunction().getSubbrokeragecheck(2, loFamily), "CLIENT_CODE", "REMARKS"));
        }

        [Fact]
        public void Subbrokeragecheck_of_another_angle_gives_null_and_its_line()
        {
            var loSession = moDb.Session();

            Assert.Null(new genfunction().getSubbrokeragecheck(4, loSession));
            // The message has to end with the line number of the Fill(loTable) call. Line finds
            // that number by searching the source file and counts from 1, so the expectation
            // follows edits to that file.
            Assert.EndsWith(" Line No. : " + Line("src/genfunction.Subbrokeragecheck.cs", "Fill(loTable)"), loSession.gcErrormessage);
        }

        [Fact]
        public void Subbrokeragecheck_on_a_closed_connection_gives_null_and_the_message()
        {
            var loSession = moDb.Session();
            loSession.gcConn.Close();

            Assert.Null(new genfunction().getSubbrokeragecheck(1, loSession));
            // A closed connection is reported before any query runs.
            Assert.Equal("Please Open the Connection", loSession.gcErrormessage);
        }

        [Fact]
        public void Bulkdealdetails_gives_a_clients_buys_and_sells_of_a_scrip_against_its_listed_shares()
        {
            Setup();
            // Gives C1 a CAPIKEY and PARTNERID, which appear in its bulk-deal row.
            moDb.Execute("INSERT INTO nu_company (nregid, cfirmnumber, client_code, capikey, partnersolutionid) VALUES (1,'1','C1','KEY1','P9')");
            var loSession = moDb.Session();

            // Settlements go in as one string of quoted codes separated by commas, followed by 1
            // and a percentage of 0.5.
            DataTable loTable = new genfunction().getBulkdealdetails("'2024001'", 1, 0.5, "", "", loSession);

            Assert.Equal("Number of records :1", loSession.gcErrormessage);
            // C1 bought 100 of INFY's 10000 listed shares: 100 / 10000 × 100 = 1.0000%, at an
            // average of 1500 for 150000. It sold 60, which is 0.6000%, at 1510. Two trades in
            // total.
            Assert.Equal(new[] { "2024001|C1|INFY|10000|2|100|1500.0000|150000.00|1.0000|60|1510.0000|90600.00|0.6000|KEY1|P9" },
                Lines(loTable, "SETTLEMENTNO", "CLIENTCODE", "SCRIPCODE", "LISTEDSHARES", "TRADES", "BUYQTY", "BUYAVGRATE", "BUYVALUE",
                      "BUYPCT", "SELLQTY", "SELLAVGRATE", "SELLVALUE", "SELLPCT", "CAPIKEY", "PARTNERID"));
        }

        [Fact]
        public void Bulkdealdetails_keeps_to_the_settlements_and_the_percentage_asked()
        {
            Setup();
            var loGen = new genfunction();

            // C3's 10 of 1000000 TCS shares is exactly 0.001% and is still kept. C2's settlement
            // is not in the list.
            DataTable loSmall = loGen.getBulkdealdetails("'2024001','2024002'", 1, 0.001, "", "", moDb.Session());
            DataTable loLarge = loGen.getBulkdealdetails("'2024001','2024002'", 1, 0.8, "", "", moDb.Session());

            Assert.Equal(new[] { "2024001|C1|INFY", "2024002|C3|TCS" }, Lines(loSmall, "SETTLEMENTNO", "CLIENTCODE", "SCRIPCODE"));
            // At 0.8 only C1's 1% purchase passes.
            Assert.Equal(new[] { "2024001|C1|INFY" }, Lines(loLarge, "SETTLEMENTNO", "CLIENTCODE", "SCRIPCODE"));   // bought 1%, sold 0.6%
        }

        [Fact]
        public void Bulkdealdetails_for_a_branch_login_and_a_sub_ho_login()
        {
            Setup();
            var loBranch = moDb.Session();
            loBranch.gcBranchid = "B102";
            loBranch.gcBranchcode = "B102";
            var loSubho = moDb.Session();
            loSubho.gcBranchid = "B100";
            loSubho.gnSubho = 1;
            loSubho.gaSubbranchho = new[] { "B101", "B103" };

            // The branch login B102 sees only C3's TCS deal.
            Assert.Equal(new[] { "2024002|C3|TCS" }, Lines(new genfunction().getBulkdealdetails("'2024001','2024002'", 1, 0.001, "", "", loBranch), "SETTLEMENTNO", "CLIENTCODE", "SCRIPCODE"));
            // The sub-HO login over B101 and B103 sees only C1's INFY deal.
            Assert.Equal(new[] { "2024001|C1|INFY" }, Lines(new genfunction().getBulkdealdetails("'2024001','2024002'", 1, 0.001, "", "", loSubho), "SETTLEMENTNO", "CLIENTCODE", "SCRIPCODE"));
        }

        [Fact]
        public void Bulkdealdetails_of_a_failing_query_gives_null_and_its_line()
        {
            var loSession = moDb.Session();
            loSession.gcBranchid = "B100";
            loSession.gnSubho = 1;
            // An empty sub-branch list makes the query fail, so the message ends with the line of
            // Fill(loDatatable).
            loSession.gaSubbranchho = new string[0];   // no sub-branch: an empty IN list

            Assert.Null(new genfunction().getBulkdealdetails("'2024001'", 1, 0.5, "", "", loSession));
            Assert.EndsWith("lineno :" + Line("src/genfunction.Bulkdealdetails.cs", "Fill(loDatatable)"), loSession.gcErrormessage);
        }

        [Fact]
        public void Bulkdealdetails_without_a_settlement_gives_null_and_the_message()
        {
            var loSession = moDb.Session();

            // An empty settlement string is rejected as invalid input before any query.
            Assert.Null(new genfunction().getBulkdealdetails("", 1, 0.5, "", "", loSession));
            Assert.Equal("Invalid Input", loSession.gcErrormessage);
        }
    }
}
