/*
 * Tests getsettleclosedetails against the fixed data set in Data. Each test reloads that data and
 * calls the method through Run with one or two arguments changed from their defaults. It then
 * compares the returned rows, the export file returned through the out parameter, and
 * gcErrormessage. Angle 1 tests compare the client, scrip, quantity and value columns through Row,
 * and angle 2 tests compare the exported lines. The auction, close-out and reconciliation flags
 * decide which column of an export line holds a client's undelivered balance, and an internal
 * client code narrows the rows to that client.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // getsettleclosedetails: a BSE settlement's close-out, per client and scrip, from the normal settlement (RM 100),
    // its reversal (RMR 100), provisional (RMP 100), auction (RMA 101), close-out (RMC 102) and close-out of the
    // auction (RMX 103) books, the clients' deliveries and the closing rates; angle 1 values the shortage, angle 2
    // writes the close-out file.
    [Collection("db")]
    public class SettleclosedetailsTests
    {
        private readonly DatabaseFixture moDb;
        /// <summary>
        /// xUnit injects the collection's shared DatabaseFixture, the same instance the other "db"
        /// test classes use.
        /// </summary>
        public SettleclosedetailsTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Each settlement_master row pairs a book code with the settlement number that Run passes
        /// for that book. In closing_rate, 500325 has a rate on the close-out day, while 500180 has
        /// only a row for the day before, with zero in its first rate column.
        /// </summary>
        private const string Data = @"
DELETE FROM settlement_master; DELETE FROM l_exchange; DELETE FROM settlement_obligation; DELETE FROM settlement_delivery;
DELETE FROM closing_rate; DELETE FROM scrip_master; DELETE FROM cash_trades; DELETE FROM client_master WHERE firmnumber = '1';
INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no) VALUES
 ('1','C001','Asha Rao','B101','ABCPR1234A'), ('1','C002','Vijay Nair','B102','ABCPN5678B');
INSERT INTO l_exchange VALUES ('BSE','2024-2025','12');
INSERT INTO settlement_master VALUES
 ('1','BSE','RM',100, DATE '2024-06-03', DATE '2024-06-03', DATE '2024-06-04', DATE '2024-06-05', 0),
 ('1','BSE','RMR',100, DATE '2024-06-03', DATE '2024-06-03', DATE '2024-06-04', DATE '2024-06-05', 0),
 ('1','BSE','RMP',100, DATE '2024-06-03', DATE '2024-06-03', DATE '2024-06-04', DATE '2024-06-05', 0),
 ('1','BSE','RMA',101, DATE '2024-06-05', DATE '2024-06-05', DATE '2024-06-06', DATE '2024-06-07', 1),
 ('1','BSE','RMC',102, DATE '2024-06-07', DATE '2024-06-07', DATE '2024-06-08', DATE '2024-06-10', 0),
 ('1','BSE','RMX',103, DATE '2024-06-07', DATE '2024-06-07', DATE '2024-06-08', DATE '2024-06-10', 1);
INSERT INTO scrip_master VALUES ('1','BSE','500325','INE002A01018','RELIANCE'), ('1','BSE','500180','INE040A01034','HDFCBANK');
INSERT INTO settlement_obligation (firmnumber, exchange_code, booktype_code, settlement_no, client_code, cln_impclicod, scrip_code, isin, buy_qty, sell_qty, internal_qty) VALUES
 ('1','BSE','RM',100,'C001','UCC1','500325','INE002A01018',0,100,10), ('1','BSE','RM',100,'C002','UCC2','500325','INE002A01018',60,0,10),
 ('1','BSE','RM',100,'C002','UCC2','500180','INE040A01034',0,40,0), ('1','BSE','RMR',100,'C001','UCC1','500325','INE002A01018',5,0,0),
 ('1','BSE','RMP',100,'C002','UCC2','500180','INE040A01034',0,3,0), ('1','BSE','RMA',101,'C001','UCC1','500325','INE002A01018',0,20,0),
 ('1','BSE','RMC',102,'C001','UCC1','500325','INE002A01018',4,0,0), ('1','BSE','RMX',103,'C002','UCC2','500180','INE040A01034',2,0,0);
INSERT INTO settlement_delivery (firmnumber, exchange_code, booktype_code, settlement_no, client_code, cln_impclicod, scrip_code, delivery_date, delivered_qty, received_qty) VALUES
 ('1','BSE','RM',100,'C001','UCC1','500325', DATE '2024-06-04', 70, 0), ('1','BSE','RM',100,'C002','UCC2','500180', DATE '2024-06-04', 40, 0),
 ('1','BSE','RM',100,'C002','UCC2','500325', DATE '2024-06-05', 0, 50), ('1','BSE','RMA',101,'C001','UCC1','500325', DATE '2024-06-06', 8, 0);
INSERT INTO closing_rate VALUES ('1','BSE','500325', DATE '2024-06-07', 2900, 2880), ('1','BSE','500180', DATE '2024-06-06', 0, 1500);";

        /// <summary>
        /// Payout equals the last date column of the RM, RMR and RMP rows and is passed as the
        /// method's payout argument. With operation C it shows up as ddMMyyyy in the file name and
        /// in the header line.
        /// </summary>
        private static readonly DateTime Payout = new DateTime(2024, 6, 5);

        // The job as its callers call it, on a fresh session; the export goes to a new temp folder.
        private DataTable Run(Ldcommon.ldclasslibrary toSession, int tnAngle, string tcOperation, out string tcFile, string tcInternal = "",
                              string tcBook = "RM", int tnVallan = 100, int tnReconciliation = 0, int tnAuctionExch = 0, int tnCloseExch = 0)
        {
            // Each call gets its own GUID-named folder, so the file read back can only be the one
            // that call wrote.
            string lcDir = Path.Combine(Path.GetTempPath(), "settleclose_" + Guid.NewGuid().ToString("N"));
            // Arguments go in the method's positional order. After the angle come 1 and three
            // empty strings, exchange BSE, the book and settlement, and the internal code. Then
            // come each related book with its settlement number as in Data, the two dates, the
            // session, an LdAddon library and the folder. The out file, operation, reconciliation
            // flag, Payout, auction flag, RMX book and close-out flag close the list.
            return new genfunction().getsettleclosedetails(tnAngle, 1, "", "", "", "BSE", tcBook, tnVallan, tcInternal, "RMR", 100, "RMP", 100,
                "RMA", 101, "RMC", 102, new DateTime(2024, 6, 7), toSession, new LdAddon.ldclasslibrary(), new DateTime(2024, 6, 7), lcDir,
                out tcFile, tcOperation, tnReconciliation, Payout, tnAuctionExch, "RMX", 103, tnCloseExch);
        }

        [Fact]
        public void Angle_1_values_each_clients_short_quantity_at_the_closing_rate()
        {
            moDb.Execute(Data);
            var loSession = moDb.Session();

            DataTable loRows = Run(loSession, 1, "C", out string lcFile);
            // A second run inside DatabaseFixture.French has to dump identically, so quantities
            // and rates must not be parsed or formatted with the thread's culture.
            Assert.Equal(DatabaseFixture.Dump(loRows), DatabaseFixture.Dump(DatabaseFixture.French(() => Run(moDb.Session(), 1, "C", out _))));

            // For C001 the short quantity is 100 − 5 + 20 − 4 − 10 − 70 − 8 = 23, and 23 × 2900 =
            // 66700. C002's rows give −2 × 1500 = −3000 and −50 × 2900 = −145000. So CLOSE_VAL is
            // SHORT_QTY times CLOSE_RATE, sign included.
            Assert.Equal("Total Number of Rows Found :3", loSession.gcErrormessage);
            // C001 sold 100 (RM): +reversal -5, +auction 20, +close-out -4, internal -10, delivered 70 + 8 in the auction
            Assert.Equal(new object[] { "C001", "500325", 100m, 23d, 2900d, 66700d }, Row(loRows.Rows[0]));
            // C002 sold 40 and delivered them; its close-out of the auction bought 2 (rate: the previous close of 6 June)
            Assert.Equal(new object[] { "C002", "500180", 40m, -2d, 1500d, -3000d }, Row(loRows.Rows[1]));
            // C002 bought 60, 10 of them internally; the 50 received after the pay-in day do not count
            Assert.Equal(new object[] { "C002", "500325", -60m, -50d, 2900d, -145000d }, Row(loRows.Rows[2]));
            // The file holds only this header: record type 10, the payout day as ddMMyyyy, and the
            // row count padded to seven digits, 3 here.
            Assert.Equal(new[] { "10,05062024,0000003" }, File.ReadAllLines(lcFile));
            Assert.Equal("BSECLOSEOUT_05062024.txt", Path.GetFileName(lcFile));
        }

        /// <summary>
        /// Each column goes through Convert, so the comparison holds whatever numeric type the
        /// provider returns. NET_QTY is compared as decimal and the other numbers as double.
        /// </summary>
        private static object[] Row(DataRow toRow) => new object[] { toRow["CLIENT_CODE"], toRow["SCRIP_CODE"], Convert.ToDecimal(toRow["NET_QTY"]),
            Convert.ToDouble(toRow["SHORT_QTY"]), Convert.ToDouble(toRow["CLOSE_RATE"]), Convert.ToDouble(toRow["CLOSE_VAL"]) };

        [Fact]
        public void Angle_2_writes_the_exchange_file_with_the_balance_sent_to_auction()
        {
            moDb.Execute(Data);
            var loSession = moDb.Session();

            DataTable loRows = Run(loSession, 2, "C", out string lcFile, tnAuctionExch: 1);

            // Seven rows, matching the seven-digit count in the header below.
            Assert.Equal(7, loRows.Rows.Count);
            // After the F/T mark, the fields follow the order of the CSV header: quantity,
            // auction, close-out, balance and indicator. C001's 100 sold less 70 delivered leaves
            // 30, and with the auction flag set it lands in the auction slot.
            Assert.Equal(new[]
            {
                "10,05062024,0000007",
                "20,100,C001,UCC1,500325,INE002A01018,F,100,30,0,0,0",
                "20,101,C001,UCC1,500325,INE002A01018,T,0,32,0,0,0",
                "20,100,C002,UCC2,500325,INE002A01018,T,60,10,0,0,0",
                "20,100,C001,UCC1,500325,INE002A01018,T,0,10,0,0,0",
                "20,102,C001,UCC1,500325,INE002A01018,T,0,0,4,0,0",
                "20,100,C002,UCC2,500180,INE040A01034,F,40,0,0,0,0",
                "20,103,C002,UCC2,500180,INE040A01034,T,0,0,2,0,0",
            }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void Angle_2_other_operations_write_a_titled_csv_with_the_balance_closed_out()
        {
            moDb.Execute(Data);

            // Operation N with reconciliation 3 and the close-out flag set, so the same 30 moves
            // to the close-out column.
            Run(moDb.Session(), 2, "N", out string lcFile, tnReconciliation: 3, tnCloseExch: 1);

            // For an operation other than C, the name takes today's date instead of Payout and
            // ends in _0012.csv.
            Assert.Equal("BSECLOSEOUT_" + DateTime.Today.ToString("ddMMyyyy") + "_0012.csv", Path.GetFileName(lcFile));
            string[] laLines = File.ReadAllLines(lcFile);
            Assert.Equal("SETTLEMENT,CLIENT,TRADE CODE,REF NO,ISIN,FROM/TO,QTY,AUCTION QTY,CLOSE OUT QTY,BALANCE QTY,INDICATOR", laLines[0]);
            // a positive balance is marked 3 (reconciliation), a receivable keeps its open-balance mark 2
            Assert.Equal("100,C001,UCC1,500325,INE002A01018,F,100,0,30,0,3", laLines[1]);
            // For C002's receivable, the 10 also goes to the close-out column and the indicator
            // stays 2.
            Assert.Equal("100,C002,UCC2,500325,INE002A01018,T,60,0,10,0,2", laLines[3]);

            // angle 1 the same way, for one client's code: its valuation is that of the whole run
            DataTable loRows = Run(moDb.Session(), 1, "N", out lcFile, tcInternal: "UCC1");
            Assert.Equal(new object[] { "C001", "500325", 100m, 23d, 2900d, 66700d }, Row(loRows.Rows[0]));
            // Angle 1 with operation N uses the same _0012.csv naming.
            Assert.EndsWith("_0012.csv", lcFile);
        }

        [Fact]
        public void An_internal_code_keeps_that_clients_rows_and_marks_their_open_balance_1()
        {
            moDb.Execute(Data);

            // Angle 2 with operation C, narrowed to the internal code UCC1.
            DataTable loRows = Run(moDb.Session(), 2, "C", out string lcFile, tcInternal: "UCC1");

            // Four rows, the same count as C001's lines in the full angle-2 export: settlement 100
            // twice, 101 and 102.
            Assert.Equal(4, loRows.Rows.Count);
            Assert.All(loRows.Rows.Cast<DataRow>(), r => Assert.Equal("C001", r["CLIENT_CODE"]));
            // With neither the auction nor the close-out flag set, the 30 stays in the balance
            // column, and the internal code makes the indicator 1.
            Assert.Equal("20,100,C001,UCC1,500325,INE002A01018,F,100,0,0,30,1", File.ReadAllLines(lcFile)[1]);
        }

        [Fact]
        public void A_settlement_not_in_the_master_or_no_book_type_gives_null_and_the_message()
        {
            moDb.Execute(Data);
            var loSession = moDb.Session();

            // Settlement 999 has no master row, so the call returns null with a message built from
            // book, number and exchange.
            Assert.Null(Run(loSession, 1, "C", out _, tnVallan: 999));
            Assert.Equal("Settlement RM 999 of exchange BSE is not in the settlement master", loSession.gcErrormessage);

            loSession = moDb.Session();
            // A book code of one space counts as empty.
            Assert.Null(Run(loSession, 1, "C", out _, tcBook: " "));
            Assert.Equal("Booktypecode cannot be empty", loSession.gcErrormessage);
        }
    }
}
