/*
 * Loads a fixed set of clients, accounts, bills, bill charges and vouchers, then calls
 * ValreniaTally with different angle numbers (1, 2, 22, 3, 4), branch lists and filter strings.
 * Results are read through Row, which finds exactly one row by one or two column values, and
 * Column, which lists the sorted distinct values of a column. The expected amounts are traced from
 * the loaded bills and charges. The last test checks that a missing bill or ledger filter gives
 * null and a message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // ValreniaTally: the Tally export of bills, ledger vouchers and exchange money. The filters are SQL
    // conditions the calling screen builds: bills and money on alias B (BILL_MASTER), vouchers on alias V.
    [Collection("db")]
    public class ValreniaTallyTests
    {
        private readonly DatabaseFixture moDb;
        public ValreniaTallyTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Selects the loaded bills by bill date.
        /// </summary>
        private const string Bills = " AND B.BILL_DATE = TO_DATE('03-Jun-2024','DD-MON-YYYY')";
        /// <summary>
        /// Selects the loaded bills by pay date, for the money postings.
        /// </summary>
        private const string PaidOn = " AND B.PAY_DATE = TO_DATE('04-Jun-2024','DD-MON-YYYY')";
        /// <summary>
        /// Selects all loaded vouchers by date.
        /// </summary>
        private const string Vouchers = " AND V.VOUCHER_DATE >= TO_DATE('01-Jun-2024','DD-MON-YYYY')";

        // Two clients of B101 (C1, C3) and two of B102 (C2, C4, a custodian's client); cash bills of NSE and BSE
        // and F&O bills of 3 June, paid on 4 June; a receipt, a payment, a journal and an unbalanced journal.
        private void Load()
        {
            // Each bill amount is the negated sum of its charges. CM001 has -1000-50-9 = -1059,
            // giving 1059, and FO001 has 500-20-3 = 477, giving -477. JV/4 has a debit line only.
            moDb.Execute(@"DELETE FROM client_master; DELETE FROM account_master; DELETE FROM bill_master; DELETE FROM bill_charges; DELETE FROM voucher_details;
INSERT INTO client_master (firmnumber, client_code, client_name, branch_num) VALUES ('1','C1','Asha Rao','B101'),('1','C2','Vikram Shah','B102'),('1','C3','Meera Iyer','B101'),('1','C4','Global Fund','B102');
INSERT INTO account_master (firmnumber, account_code, tally_ledger, head_code, account_group) VALUES
 ('1','NSECM','NSE Clearing A/c','TRADE','EXCHANGE'),('1','BSECM','BSE Clearing A/c','TRADE','EXCHANGE'),('1','NSEFO','NSE F&O Clearing A/c','TRADE','EXCHANGE'),
 ('1','BRK','Brokerage Income','BROKERAGE','CHARGES'),('1','CGST','CGST Payable','CGST','CHARGES'),('1','TOC','Exchange Charges Payable','TURNOVER','CHARGES'),
 ('1','HDFC','HDFC Bank A/c','BANK','BANK'),('1','AXIS','Axis Bank Clearing A/c','BANK','CLEARING'),('1','CUST','Stock Holding Corp A/c',NULL,'CUSTODIAN'),
 ('1','SUSP','Suspense A/c','SUSPENSE','GENERAL'),('1','B101','Branch B101 Clients',NULL,'BRANCH'),('1','B102','Branch B102 Clients',NULL,'BRANCH');
INSERT INTO bill_master (firmnumber, bill_no, bill_date, exchange_code, segment_code, settlement_no, client_code, branch_num, bill_amount, custodian, pay_date, financial_year) VALUES
 ('1','CM001',DATE '2024-06-03','NSE','CM','2024101','C1','B101',1059,0,DATE '2024-06-04','2024-2025'),
 ('1','CM002',DATE '2024-06-03','NSE','CM','2024101','C3','B101',-200,0,DATE '2024-06-04','2024-2025'),
 ('1','BS001',DATE '2024-06-03','BSE','CM','B24101','C1','B101',300,0,DATE '2024-06-04','2024-2025'),
 ('1','FO001',DATE '2024-06-03','NSE','FO','F240603','C2','B102',-477,0,DATE '2024-06-04','2024-2025'),
 ('1','FO002',DATE '2024-06-03','NSE','FO','F240603','C4','B102',1002,1,DATE '2024-06-04','2024-2025');
INSERT INTO bill_charges VALUES ('1','CM001','NSECM',-1000),('1','CM001','BRK',-50),('1','CM001','CGST',-9),('1','CM002','NSECM',210),('1','CM002','BRK',-10),
 ('1','BS001','BSECM',-295),('1','BS001','BRK',-5),('1','FO001','NSEFO',500),('1','FO001','BRK',-20),('1','FO001','TOC',-3),('1','FO002','NSEFO',-1000),('1','FO002','TOC',-2);
INSERT INTO voucher_details (firmnumber, voucher_type, voucher_no, voucher_date, line_no, account_code, client_code, branch_num, dr_amount, cr_amount, cheque_no, narration) VALUES
 ('1','BR','101',DATE '2024-06-05',1,'C1','C1','B101',0,1059,'445566','Received from Asha Rao'),
 ('1','BR','101',DATE '2024-06-05',2,'HDFC',NULL,'B101',1059,0,'445566','Received from Asha Rao'),
 ('1','BP','7',DATE '2024-06-06',1,'C2','C2','B102',477,0,'990011','Paid to Vikram Shah'),
 ('1','BP','7',DATE '2024-06-06',2,'HDFC',NULL,'B102',0,477,'990011','Paid to Vikram Shah'),
 ('1','JV','3',DATE '2024-06-07',1,'HDFC',NULL,'B101',25,0,NULL,'Bank charges reversed'),
 ('1','JV','3',DATE '2024-06-07',2,'BRK',NULL,'B101',0,25,NULL,'Bank charges reversed'),
 ('1','JV','4',DATE '2024-06-07',1,'HDFC',NULL,'B101',10,0,NULL,'Unbalanced');");
        }

        /// <summary>
        /// Defaults select the loaded bills and vouchers with no branch, cash, F&amp;O or money
        /// filter and custodians excluded.
        /// </summary>
        private DataTable Run(int tnAngle, string tcBranches = "", string tcCash = "", string tcFo = "", string tcMoney = "",
                              int tnCustodian = 0, string tcBill = Bills, string tcLedger = Vouchers, DateTime? tdDate = null)
        {
            // The date defaults to the bills' date. tcMoney fills three money filter arguments and
            // tcBill is passed a second time as the last filter.
            return new genfunction().ValreniaTally(tdDate ?? new DateTime(2024, 6, 3), tcBill, tcLedger, tcBranches, moDb.Session(), tnAngle,
                tcCash, tcFo, tcMoney, tcMoney, tcMoney, tcBill, tnCustodian);
        }

        /// <summary>
        /// Values are compared as strings, and Single makes a missing or repeated match fail the
        /// test.
        /// </summary>
        private static DataRow Row(DataTable toTable, string tcColumn, string tcValue, string tcColumn2 = null, string tcValue2 = null)
            => toTable.Rows.Cast<DataRow>().Single(r => Convert.ToString(r[tcColumn]) == tcValue && (tcColumn2 == null || Convert.ToString(r[tcColumn2]) == tcValue2));

        /// <summary>
        /// The values are distinct and sorted, so the order in which the export returns rows does
        /// not matter.
        /// </summary>
        private static string[] Column(DataTable toTable, string tcColumn)
            => toTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).Distinct().OrderBy(c => c).ToArray();

        [Fact]
        public void Bill_angle_gives_a_row_a_bill_or_balanced_voucher_with_a_column_a_head()
        {
            Load();
            DataTable loTable = Run(1);

            // JV/4 is left out because its debits and credits do not balance.
            Assert.Equal(new[] { "BP/7", "BR/101", "BS001", "CM001", "CM002", "FO001", "FO002", "JV/3" }, Column(loTable, "VOUCHERNO"));
            DataRow loBill = Row(loTable, "VOUCHERNO", "CM001");
            // Bills are exported as Journal vouchers.
            Assert.Equal("Journal", loBill["VOUCHERTYPE"]);
            Assert.Equal("Asha Rao", loBill["PARTYLEDGER"]);
            Assert.Equal(1059m, loBill["PARTYAMOUNT"]);
            Assert.Equal(-1000m, loBill["TRADE"]);
            Assert.Equal(-50m, loBill["BROKERAGE"]);
            Assert.Equal(-9m, loBill["CGST"]);
            // A head with no charge on the bill is left as DBNull rather than 0.
            Assert.Equal(DBNull.Value, loBill["STT"]);
            // 1059 - 1000 - 50 - 9 = 0, so the bill balances.
            Assert.Equal(0m, loBill["DIFFERENCE"]);
            Assert.Equal("NSE Clearing A/c", loBill["TRADE_LEDGER"]);
            Assert.Equal("Bill NSE settlement 2024101", loBill["NARRATION"]);
            // F&O bills name the exchange and pay date in dd-MM-yyyy, while cash bills name the
            // settlement.
            Assert.Equal("F&O bill NSE pay-in 04-06-2024", Row(loTable, "VOUCHERNO", "FO001")["NARRATION"]);
            DataRow loReceipt = Row(loTable, "VOUCHERNO", "BR/101");
            Assert.Equal("Receipt", loReceipt["VOUCHERTYPE"]);
            // The receipt's client line is a credit of 1059, shown as a negative party amount, and
            // the cheque number is appended to the narration.
            Assert.Equal(-1059m, loReceipt["PARTYAMOUNT"]);
            Assert.Equal(1059m, loReceipt["BANK"]);
            Assert.Equal("HDFC Bank A/c", loReceipt["BANK_LEDGER"]);
            Assert.Equal("Received from Asha Rao Chq No 445566", loReceipt["NARRATION"]);
            DataRow loJournal = Row(loTable, "VOUCHERNO", "JV/3");
            // JV/3 has no client line, so the party is the account whose head is SUSPENSE.
            Assert.Equal("Suspense A/c", loJournal["PARTYLEDGER"]);
            // A credit of 25 to BRK appears as -25 under its head.
            Assert.Equal(-25m, loJournal["BROKERAGE"]);
        }

        [Fact]
        public void The_branch_filter_keeps_the_listed_branches()
        {
            Load();

            // Only B101's bills and vouchers remain. BP/7 and both F&O bills belong to B102.
            Assert.Equal(new[] { "BR/101", "BS001", "CM001", "CM002", "JV/3" }, Column(Run(1, "B101"), "VOUCHERNO"));
            // A comma-separated list of both branches keeps all 8 vouchers.
            Assert.Equal(8, Column(Run(1, "B101,B102"), "VOUCHERNO").Length);
            // In the ledger angle the branch becomes the cost centre.
            Assert.Equal(new[] { "B102" }, Column(Run(2, "B102", tcCash: Bills, tcFo: Bills), "COSTCENTRE"));
        }

        [Fact]
        public void A_branch_with_a_quote_is_found()
        {
            Load();
            // Renames branch B102 to O'B in all three tables, so the branch name in the list
            // contains a single quote.
            moDb.Execute(@"UPDATE client_master SET branch_num = 'O''B' WHERE branch_num = 'B102'; UPDATE bill_master SET branch_num = 'O''B' WHERE branch_num = 'B102';
                UPDATE voucher_details SET branch_num = 'O''B' WHERE branch_num = 'B102';");

            // The unknown B999 matches nothing, and the quoted name still finds B102's former
            // vouchers.
            Assert.Equal(new[] { "BP/7", "FO001", "FO002" }, Column(Run(1, "O'B,B999"), "VOUCHERNO"));
            Assert.Equal(new[] { "O'B" }, Column(Run(2, "O'B", tcCash: Bills, tcFo: Bills), "COSTCENTRE"));
        }

        [Fact]
        public void Ledger_angle_posts_a_line_an_account_of_vouchers_bills_and_charges()
        {
            Load();
            // Cash bills are limited to NSE, yet BS001 is still expected among the voucher
            // numbers, with no party line for C1.
            DataTable loTable = Run(2, tcCash: " AND B.EXCHANGE_CODE = 'NSE'", tcFo: Bills);

            // Unlike the bill angle, the unbalanced JV/4 is posted here.
            Assert.Equal(new[] { "BP/7", "BR/101", "BS001", "CM001", "CM002", "FO001", "FO002", "JV/3", "JV/4" }, Column(loTable, "VOUCHERNO"));
            DataRow loParty = Row(loTable, "VOUCHERNO", "CM001", "LEDGERCODE", "C1");
            Assert.Equal("Asha Rao", loParty["LEDGERNAME"]);
            Assert.Equal("Sundry Debtors", loParty["LEDGERPARENT"]);
            Assert.Equal(1059m, loParty["DRAMOUNT"]);
            // AMOUNT is the negated debit, and the line is marked deemed positive.
            Assert.Equal(-1059m, loParty["AMOUNT"]);
            Assert.Equal("Yes", loParty["ISDEEMEDPOSITIVE"]);
            // The negative charges of the bill become credits, 1000 to NSECM and 50 to BRK.
            Assert.Equal(1000m, Row(loTable, "VOUCHERNO", "CM001", "LEDGERCODE", "NSECM")["CRAMOUNT"]);
            Assert.Equal(50m, Row(loTable, "VOUCHERNO", "CM001", "LEDGERCODE", "BRK")["CRAMOUNT"]);
            Assert.Empty(loTable.Select("VOUCHERNO = 'BS001' AND LEDGERCODE = 'C1'"));
            // The negative FO001 bill becomes a credit of 477 to C2, and its positive NSEFO charge
            // becomes a debit of 500.
            Assert.Equal(477m, Row(loTable, "VOUCHERNO", "FO001", "LEDGERCODE", "C2")["CRAMOUNT"]);
            Assert.Equal(500m, Row(loTable, "VOUCHERNO", "FO001", "LEDGERCODE", "NSEFO")["DRAMOUNT"]);
            Assert.Equal("Receipt", Row(loTable, "VOUCHERNO", "BR/101", "LEDGERCODE", "HDFC")["VOUCHERTYPE"]);
        }

        [Fact]
        public void Branchwise_ledger_angle_posts_a_voucher_a_branch_and_settlement()
        {
            Load();
            // The ledger filter matches no voucher type, so only the branch vouchers remain.
            DataTable loTable = Run(22, tcCash: Bills, tcFo: Bills, tcLedger: " AND V.VOUCHER_TYPE = 'XX'");

            // One voucher is built per branch and settlement. CM001 and CM002 merge into
            // B101/2024101, and FO001 and FO002 merge into B102/F240603.
            Assert.Equal(new[] { "B101/2024101", "B101/B24101", "B102/F240603" }, Column(loTable, "VOUCHERNO"));
            DataRow loBranch = Row(loTable, "VOUCHERNO", "B101/2024101", "LEDGERCODE", "B101");
            Assert.Equal("Branch B101 Clients", loBranch["LEDGERNAME"]);
            // 1059 + (-200) = 859 is debited to the branch ledger.
            Assert.Equal(859m, loBranch["DRAMOUNT"]);
            // The NSECM charges are -1000 + 210 = -790, so 790 is credited.
            Assert.Equal(790m, Row(loTable, "VOUCHERNO", "B101/2024101", "LEDGERCODE", "NSECM")["CRAMOUNT"]);
            Assert.Equal("Charges of settlement 2024101 of branch B101 (2 bills of 2 clients)",
                Row(loTable, "VOUCHERNO", "B101/2024101", "LEDGERCODE", "BRK")["NARRATION"]);
            // -477 + 1002 = 525 for branch B102's F&O settlement.
            Assert.Equal(525m, Row(loTable, "VOUCHERNO", "B102/F240603", "LEDGERCODE", "B102")["DRAMOUNT"]);
        }

        [Fact]
        public void Money_angle_posts_client_money_bills_and_each_settlements_money()
        {
            Load();
            // The money angle selects bills by pay date, with custodians included.
            DataTable loTable = Run(3, tcCash: PaidOn, tcMoney: PaidOn, tnCustodian: 1);

            DataRow loNse = Row(loTable, "VOUCHERNO", "NSE/2024101", "LEDGERCODE", "AXIS");
            Assert.Equal("Payment", loNse["VOUCHERTYPE"]);
            // NSE cash clearing charges net to -790, so 790 is paid out through the clearing bank.
            Assert.Equal(790m, loNse["CRAMOUNT"]);
            Assert.Equal("e-Fund Transfer", loNse["TRANSACTIONTYPE"]);
            Assert.Equal("NSE money of settlement 2024101 (2 bills of 2 clients of 1 branches), year 2024-2025", loNse["NARRATION"]);
            // BS001's NSE-excluded... rather, BS001's BSECM charge of -295 is posted as a 295
            // debit under its own BSE settlement voucher.
            Assert.Equal(295m, Row(loTable, "VOUCHERNO", "BSE/B24101", "LEDGERCODE", "BSECM")["DRAMOUNT"]);
            Assert.Equal(1059m, Row(loTable, "VOUCHERNO", "BR/101", "LEDGERCODE", "C1")["CRAMOUNT"]);
            Assert.Equal("445566", Row(loTable, "VOUCHERNO", "BR/101", "LEDGERCODE", "C1")["INSTRUMENTNO"]);
            Assert.Equal("Bill of settlement 2024101 of Asha Rao", Row(loTable, "VOUCHERNO", "CM001", "LEDGERCODE", "C1")["NARRATION"]);
            // The custodian's bill FO002 is settled through the custodian account for its 1002.
            Assert.Equal(1002m, Row(loTable, "VOUCHERNO", "NSE/F240603", "LEDGERCODE", "CUST")["CRAMOUNT"]);
            Assert.Equal(497m, Row(loTable, "VOUCHERNO", "NSE/F240603", "LEDGERCODE", "AXIS")["DRAMOUNT"]);
        }

        [Fact]
        public void Money_angle_filters_vouchers_on_the_vouchers_branch()
        {
            Load();
            moDb.Execute("UPDATE voucher_details SET branch_num = 'B102' WHERE voucher_no = '101'");

            // The receipt is still found under B102 although client C1 belongs to B101, so the
            // filter is applied to the voucher's own branch.
            Assert.Equal(1059m, Row(Run(3, "B102", tcCash: PaidOn, tcMoney: PaidOn), "VOUCHERNO", "BR/101", "LEDGERCODE", "C1")["CRAMOUNT"]);
        }

        [Fact]
        public void Without_custodians_their_bills_stay_out_and_their_money_goes_through_the_clearing_bank()
        {
            Load();
            // Marks a cash bill as a custodian's bill, so that with tnCustodian 0 it is expected
            // to drop out.
            moDb.Execute("UPDATE bill_master SET custodian = 1 WHERE bill_no = 'CM002'");
            DataTable loTable = Run(3, tcCash: PaidOn, tcMoney: PaidOn, tnCustodian: 0);

            Assert.Empty(loTable.Select("LEDGERCODE = 'CUST'"));
            Assert.Empty(loTable.Select("VOUCHERNO = 'CM002'"));
            // FO002's money goes through AXIS instead of CUST, which gives two AXIS lines.
            Assert.Equal(2, loTable.Select("VOUCHERNO = 'NSE/F240603' AND LEDGERCODE = 'AXIS'").Length);
        }

        [Fact]
        public void Date_angle_posts_the_days_bills_and_the_money_paid_that_day()
        {
            Load();
            // With empty bill and ledger filters, the date angle posts the bills of tdDate.
            DataTable loBills = Run(4, tcBill: "", tcLedger: "");
            // On the pay date with an NSE cash filter, only NSE settlement money is expected.
            DataTable loMoney = Run(4, tcBill: "", tcLedger: "", tcCash: " AND B.EXCHANGE_CODE = 'NSE'", tdDate: new DateTime(2024, 6, 4));

            Assert.Equal(new[] { "BS001", "CM001", "CM002", "FO001", "FO002" }, Column(loBills, "VOUCHERNO"));
            Assert.Equal(1059m, Row(loBills, "VOUCHERNO", "CM001", "AP_CODE", "C1")["DRAMOUNT"]);
            // FO001's TOC charge of -3 is posted as a credit of 3.
            Assert.Equal(3m, Row(loBills, "VOUCHERNO", "FO001", "AP_CODE", "TOC")["CRAMOUNT"]);
            Assert.Equal(new[] { "NSE/2024101", "NSE/F240603" }, Column(loMoney, "VOUCHERNO"));
            DataRow loBank = Row(loMoney, "VOUCHERNO", "NSE/2024101", "AP_CODE", "AXIS");
            Assert.Equal("Payment", loBank["VOUCHERTYPE"]);
            // This is the same 790 NSE cash payment as in the money angle.
            Assert.Equal(790m, loBank["CRAMOUNT"]);
            Assert.Equal(497m, Row(loMoney, "VOUCHERNO", "NSE/F240603", "AP_CODE", "AXIS")["DRAMOUNT"]);
            // The F&O money voucher is expected to carry the AXIS, NSEFO and TOC lines.
            Assert.Equal(new[] { "AXIS", "NSEFO", "TOC" }, Column(loMoney.Select("VOUCHERNO = 'NSE/F240603'").CopyToDataTable(), "AP_CODE"));
        }

        [Fact]
        public void Date_angle_in_a_french_culture_posts_the_same_bills()
        {
            Load();
            // A French culture must not change which bills are posted for the date.
            Assert.Equal(new[] { "BS001", "CM001", "CM002", "FO001", "FO002" }, Column(DatabaseFixture.French(() => Run(4, tcBill: "", tcLedger: "")), "VOUCHERNO"));
        }

        [Fact]
        public void Without_a_bill_or_ledger_filter_it_gives_null_and_the_message()
        {
            var loSession = moDb.Session();
            // An empty bill filter with angle 2 gives null.
            Assert.Null(new genfunction().ValreniaTally(DateTime.Today, "", Vouchers, "", loSession, 2, "", "", "", "", "", "", 0));
            Assert.Equal("Please select the bills to export.", loSession.gcErrormessage);

            loSession = moDb.Session();
            // A null ledger filter with angle 1 gives null.
            Assert.Null(new genfunction().ValreniaTally(DateTime.Today, Bills, null, "", loSession, 1, "", "", "", "", "", "", 0));
            Assert.Equal("Please select the ledgers to export.", loSession.gcErrormessage);
        }
    }
}
