/*
 * Tests six genfunction reports: file import and export statistics, RM message requests, cheque
 * books, budgets, birthday SMS and branch income. Most tests first refill their tables with one
 * DELETE and INSERT script through moDb.Execute, take a session from DatabaseFixture and set its
 * login fields (gcBranchid, gcBranchcode, gnSubho with gaSubbranchho, a family or dealer filter
 * with gaSubbranchcode) to narrow the result. Rows are flattened by Join into one string and
 * compared whole, so values and row order are both checked, along with gcErrormessage. Several
 * reports are run again under DatabaseFixture.French and must dump the same, and each sub-HO list
 * is tried with and without an empty last entry.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 17: branch income, budget, birthday SMS, cheques, file statistics and RM messages.
    [Collection("db")]
    public class BranchIncomeBudgetSmsTests
    {
        private readonly DatabaseFixture moDb;
        public BranchIncomeBudgetSmsTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Joins one value per row with | in table order; DBNull prints as empty text, which is why
        /// a request with no dealer shows D2 followed by empty name and mobile.
        /// </summary>
        private static string Join(DataTable toTable, Func<DataRow, object> toValue) => string.Join("|", toTable.Rows.Cast<DataRow>().Select(toValue));

        // The line of a job's file that holds the text, as a failing job reports it.
        private static int Line(string tcFile, string tcText) => Array.FindIndex(File.ReadAllLines(DatabaseFixture.FindRepoFile(tcFile)), l => l.Contains(tcText)) + 1;

        // ---- FileImportExportstat ----
        private void FileStats()
        {
            // t1 and a1 have transaction dates in April 2024 and b1 in March, while the recorded
            // dates (createddate) put b1 and a1 in April and t1 in May, so the two date kinds pick
            // different files.
            moDb.Execute("DELETE FROM user_import_filesstat; INSERT INTO user_import_filesstat (firmnumber, userid, transactiondate, filetype, filename, importmode, "
                + "filemode, skippedrecords, totalrecords, processedrecords, filesize, rejectedrecords, createddate) VALUES "
                + "('1','ADMIN',DATE '2024-04-10','TRADE','t1.csv','I','A',2,100,90,2048,3,DATE '2024-05-01'), "
                + "('1','ADMIN',DATE '2024-03-31','BANK','b1.txt','E','M',0,10,10,512,0,DATE '2024-04-05'), "
                + "('1','U2',DATE '2024-04-20','ACCOUNTS','a1.xml','I','A',0,40,0,1024,0,DATE '2024-04-21')");
        }

        [Fact]
        public void FileImportExportstat_lists_the_files_of_the_transaction_dates()
        {
            FileStats();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().FileImportExportstat(1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), loSession);
            // The dump must equal one taken under DatabaseFixture.French, so no number or date in
            // the result may depend on the culture.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().FileImportExportstat(1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), moDb.Session()))));

            Assert.Equal("t1.csv:IMPORT:AUTO:5:90.00:2.00|a1.xml:IMPORT:AUTO:40:0.00:1.00", Join(loTable, r => r["FILENAME"] + ":" + r["IMPORTMODE"] + ":" + r["FILEMODE"] + ":"
                + r["PENDINGRECORDS"] + ":" + r["PROCESSEDPERCENT"] + ":" + r["FILESIZEKB"]));
            Assert.Equal("No of records found in source :2", loSession.gcErrormessage);
        }

        [Fact]
        public void FileImportExportstat_by_the_date_the_files_were_recorded()
        {
            FileStats();
            // A first argument of 0 filters by the recorded date instead, giving b1 (recorded
            // April 5) and a1 (April 21), with E and M shown as EXPORT and MANUAL.
            DataTable loTable = new genfunction().FileImportExportstat(0, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), moDb.Session());

            Assert.Equal("b1.txt:EXPORT:MANUAL|a1.xml:IMPORT:AUTO", Join(loTable, r => r["FILENAME"] + ":" + r["IMPORTMODE"] + ":" + r["FILEMODE"]));
        }

        [Fact]
        public void FileImportExportstat_needs_an_open_connection()
        {
            // DatabaseFixture.Closed gives a session whose connection is not open; the report must
            // then return null and set the message.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().FileImportExportstat(1, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), loSession));
            Assert.Equal("Oracle database connection failed. Please check the connection and try again.", loSession.gcErrormessage);
        }

        // ---- Rmmessagerequest ----
        private void Requests()
        {
            // Firm 1 has R1 (status P, dealer D1), R2 (status C, dealer D2, who has no sydealer
            // row) and R3 (status D, branch B103); R4 belongs to firm 2. sydealer holds D1 twice,
            // once for each firm.
            moDb.Execute("DELETE FROM tmessagerequestlog; DELETE FROM sydealer; "
                + "INSERT INTO sydealer VALUES ('1','D1','Meena','Shah','Senior','9800000001','meena@x.in'), ('2','D1','Other','Firm','X','1','o@x.in'); "
                + "INSERT INTO tmessagerequestlog (cfirmnumber, cbranchid, crequest_id, cdealercode, creqstatus, drequest_date, csname) VALUES "
                + "('1','B101','R1','D1','P',DATE '2024-04-02','Asha'), ('1','B102','R2','D2','C',DATE '2024-04-05','Ravi'), "
                + "('1','B103','R3','D1','D',DATE '2024-04-06','Dropped'), ('2','B101','R4','D1','P',DATE '2024-04-07','Firm two')");
        }

        [Fact]
        public void Rmmessagerequest_lists_the_firms_open_requests_with_their_dealer()
        {
            Requests();
            var loSession = moDb.Session();
            // With P, R1 and R2 come back and R3 and R4 do not.
            DataTable loTable = new genfunction().Rmmessagerequest("P", loSession);

            // R2, the later request, comes first; its dealer columns are DBNull, giving an empty
            // name and mobile, and R1 takes firm 1's D1 (Meena Shah), not firm 2's.
            Assert.Equal("R2:Ravi:D2::|R1:Asha:D1:Meena Shah:9800000001", Join(loTable, r => r["CREQUEST_ID"] + ":" + r["CSNAME"] + ":" + r["CDEALERCODE"] + ":"
                + (r["CDEALERNAME"] + " " + r["CDEALER_SURNAME"]).Trim() + ":" + r["CMOBILENO"]));
            Assert.Equal("No of records found in source :2", loSession.gcErrormessage);
        }

        [Fact]
        public void Rmmessagerequest_shows_a_branch_login_its_own_branch()
        {
            Requests();
            var loSession = moDb.Session();
            // A branch login, gcBranchid 0101 with code B101, narrows the list to R1.
            loSession.gcBranchid = "0101";
            loSession.gcBranchcode = "B101";

            Assert.Equal("R1", Join(new genfunction().Rmmessagerequest("P", loSession), r => r["CREQUEST_ID"]));
        }

        [Fact]
        public void Rmmessagerequest_shows_a_sub_ho_login_its_sub_branches()
        {
            Requests();
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = 1;
            // A sub-HO login lists its branches in gaSubbranchho, here ending with an empty entry;
            // R2 of B102 comes back, and R3 of B103 stays out because of its D status.
            loSession.gaSubbranchho = new[] { "B102", "B103", "" };

            Assert.Equal("R2", Join(new genfunction().Rmmessagerequest("P", loSession), r => r["CREQUEST_ID"]));
        }

        [Fact]
        public void Rmmessagerequest_of_a_sub_ho_login_whose_list_has_no_empty_end()
        {
            Requests();
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = 1;
            // The same list without the trailing empty entry must give the same result.
            loSession.gaSubbranchho = new[] { "B102", "B103" };

            Assert.Equal("R2", Join(new genfunction().Rmmessagerequest("P", loSession), r => r["CREQUEST_ID"]));
        }

        [Fact]
        public void Rmmessagerequest_of_a_sub_ho_login_with_a_dealer_filter_keeps_those_dealers()
        {
            Requests();
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            // gnDealerfilter 1 with the dealer D2 in gaSubbranchcode drops R1, whose dealer is D1,
            // though its branch B101 is in the list.
            loSession.gnSubho = loSession.gnDealerfilter = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102", "" };
            loSession.gaSubbranchcode = new[] { "D2" };

            Assert.Equal("R2", Join(new genfunction().Rmmessagerequest("P", loSession), r => r["CREQUEST_ID"]));
        }

        [Fact]
        public void Rmmessagerequest_of_a_failing_query_gives_its_line()
        {
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new string[0];   // no sub-branch: an empty IN list

            Assert.Null(new genfunction().Rmmessagerequest("P", loSession));
            // The failing query makes the report return null and end its message with the line of
            // its own source that holds int lnFilltable, which Line looks up in the repository
            // file.
            Assert.EndsWith("Line No: " + Line("src/genfunction.FileImportExportstatAndRmmessagerequest.cs", "int lnFilltable"), loSession.gcErrormessage);
        }

        [Fact]
        public void Rmmessagerequest_needs_an_open_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().Rmmessagerequest("P", loSession));
            Assert.Equal("Oracle database connection failed. Please check the connection and try again.", loSession.gcErrormessage);
        }

        // ---- getusedunusedchequedetails ----
        [Fact]
        public void getusedunusedchequedetails_counts_the_unused_leaves_of_each_book()
        {
            // Firm 1's 2024 books are BK1 (leaves 100 to 149), BK2 (500 to 524) and BK3 with
            // status C, and BK0 is of 2023; BK1 has three cheques, 101 of them cancelled, and firm
            // 2 has a BK1 with a cheque of its own.
            moDb.Execute("DELETE FROM masfirm_d; DELETE FROM trnfirm_d; INSERT INTO masfirm_d (firmnumber, financialyear, bank_code, client_code, b_book_no, "
                + "b_startnumber, b_endnumber, issue_date, book_status) VALUES "
                + "('1',2024,'HDFC','BNK01','BK1',100,149,DATE '2024-04-01','A'), ('1',2024,'ICICI','BNK02','BK2',500,524,DATE '2024-04-02','A'), "
                + "('1',2024,'HDFC','BNK01','BK3',150,199,DATE '2024-04-03','C'), ('1',2023,'HDFC','BNK01','BK0',50,99,DATE '2023-04-01','A'), "
                + "('2',2024,'SBI','BNK09','BK1',1,10,DATE '2024-04-01','A'); "
                + "INSERT INTO trnfirm_d (firmnumber, b_book_no, cheque_no, cheque_date, cancelled) VALUES "
                + "('1','BK1',100,DATE '2024-04-05','N'), ('1','BK1',101,DATE '2024-04-06','Y'), ('1','BK1',102,DATE '2024-04-07','N'), ('2','BK1',1,DATE '2024-04-05','N')");
            var loSession = moDb.Session();

            DataTable loTable = new genfunction().getusedunusedchequedetails(1, 1, "", "", "", loSession);

            // BK1 gives 3 cheques, 2 issued and 1 cancelled, with 47 of its 50 leaves left, hence
            // PARTLY USED; BK2 has all 25 left. BK3 and BK0 are absent, and firm 2's cheque is not
            // in BK1's 3.
            Assert.Equal("HDFC:BK1:BNK01:3:2:1:47:PARTLY USED|ICICI:BK2:BNK02:0:0:0:25:UNUSED", Join(loTable, r => r["BANK_CODE"] + ":" + r["BOOK_NO"] + ":" + r["CLIENT_CODE"] + ":"
                + r["TOT_CHQS"] + ":" + r["ISSUED_CHQS"] + ":" + r["CANCELLED_CHQS"] + ":" + r["NO_OF_CHQS"] + ":" + r["BOOK_STATUS"]));
            Assert.Equal("Success;Rec Count 2", loSession.gcErrormessage);
        }

        [Fact]
        public void getusedunusedchequedetails_of_another_angle_has_no_query()
        {
            var loSession = moDb.Session();
            // A first argument of 2 returns null with a message beginning Error Encountered During
            // Processing.
            Assert.Null(new genfunction().getusedunusedchequedetails(2, 1, "", "", "", loSession));
            Assert.StartsWith("Error Encountered During Processing", loSession.gcErrormessage);
        }

        // ---- getBudgetDetails ----
        private void Budget()
        {
            // The April 2024 budgets are 1000 for NSE, B101, product 1 and 500 for BSE, B102,
            // product 2, plus an inactive 9999; the brokerage rows include 5000 for C3, the one
            // client of type E, and 777 of financial year 2023.
            moDb.Execute("DELETE FROM client_brokerage; DELETE FROM budget_master; DELETE FROM budget_product; DELETE FROM client_master; DELETE FROM lsfirm; "
                + "DELETE FROM hierarchy_master; INSERT INTO lsfirm (firmnumber, firmname) VALUES ('1','Alpha Broking'); "
                + "INSERT INTO hierarchy_master VALUES ('1','BR','B101','Pune'), ('1','BR','B102','Nashik'); "
                + "INSERT INTO budget_product (product_code, product_name) VALUES (1,'Equity'), (2,'Derivatives'); "
                + "INSERT INTO client_master (firmnumber, client_code, branch_num, client_type) VALUES ('1','C1','B101','I'), ('1','C2','B102','I'), ('1','C3','B101','E'); "
                + "INSERT INTO client_brokerage (firmnumber, financialyear, trade_date, client_code, exchange_code, branch_code, product_code, brokerage) VALUES "
                + "('1',2024,DATE '2024-04-03','C1','NSE','B101',1,600), ('1',2024,DATE '2024-04-09','C1','NSE','B101',1,300), "
                + "('1',2024,DATE '2024-04-10','C3','NSE','B101',1,5000), ('1',2024,DATE '2024-04-11','C2','BSE','B102',2,250), "
                + "('1',2023,DATE '2024-03-11','C1','NSE','B101',1,777); "
                + "INSERT INTO budget_master (firmnumber, budget_month, exchange_code, branch_code, product_code, budget_amount, active) VALUES "
                + "('1','202404','NSE','B101',1,1000,1), ('1','202404','BSE','B102',2,500,1), ('1','202404','NSE','B101',1,9999,0)");
        }

        [Fact]
        public void getBudgetDetails_sets_the_brokerage_against_the_budget()
        {
            Budget();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getBudgetDetails(1, "", 1, "", 1, "", 1, loSession);

            // NSE B101 gets 900, C1's 600 and 300, without C3's 5000 or the 777 of 2023; the
            // variance -100 is 900 less 1000, and 90.00 percent is 900 of 1000. BSE B102 gets 250
            // of 500: a variance of -250 and 50.00 percent.
            Assert.Equal("202404:BSE:B102:Nashik:Derivatives:500.00:250.00:-250.00:50.00|202404:NSE:B101:Pune:Equity:1000.00:900.00:-100.00:90.00",
                Join(loTable, r => r["BUDGET_MONTH"] + ":" + r["EXCHANGE_CODE"] + ":" + r["BRANCH_CODE"] + ":" + r["BRANCH_NAME"] + ":" + r["PRODUCT_NAME"] + ":"
                    + r["BUDGET_AMOUNT"] + ":" + r["ACTUAL_AMOUNT"] + ":" + r["VARIANCE"] + ":" + r["ACHIEVED_PCT"]));
            Assert.Equal("OK:2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBudgetDetails_selects_exchanges_branches_and_products()
        {
            Budget();
            // With flags 0 the comma lists select the rows: of NSE and MCX, B101 and B109,
            // products 1 and 3, only NSE, B101 and product 1 have a budget; with flags 1 and empty
            // lists, as in the test above, every value is taken.
            DataTable loTable = new genfunction().getBudgetDetails(0, "NSE,MCX", 0, "B101,B109", 0, "1,3", 1, moDb.Session());

            Assert.Equal("NSE:B101:1:1000.00:900.00", Join(loTable, r => r["EXCHANGE_CODE"] + ":" + r["BRANCH_CODE"] + ":" + r["PRODUCT_CODE"] + ":" + r["BUDGET_AMOUNT"] + ":" + r["ACTUAL_AMOUNT"]));
            // a branch code holding a quote is a value of the list, not SQL
            Assert.Equal("B101", Join(new genfunction().getBudgetDetails(0, "NSE,MCX", 0, "B101,O'B", 0, "1,3", 1, moDb.Session()), r => r["BRANCH_CODE"]));
        }

        [Fact]
        public void getBudgetDetails_gives_a_branch_login_its_own_brokerage()
        {
            Budget();
            var loSession = moDb.Session();
            loSession.gcBranchid = "B102";
            loSession.gcBranchcode = "B102";

            // the code filters the brokerage by the login's branch, the budget by the selections only
            Assert.Equal("B102:500.00:250.00|B101:1000.00:0", Join(new genfunction().getBudgetDetails(1, "", 1, "", 1, "", 1, loSession),
                r => r["BRANCH_CODE"] + ":" + r["BUDGET_AMOUNT"] + ":" + r["ACTUAL_AMOUNT"]));

            // A sub-HO login with the single sub-branch B102 must give the same two rows as the
            // B102 branch login.
            loSession = moDb.Session();
            loSession.gcBranchid = "B100";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B102" };   // a sub-HO list without the empty last entry
            Assert.Equal("B102:500.00:250.00|B101:1000.00:0", Join(new genfunction().getBudgetDetails(1, "", 1, "", 1, "", 1, loSession),
                r => r["BRANCH_CODE"] + ":" + r["BUDGET_AMOUNT"] + ":" + r["ACTUAL_AMOUNT"]));
        }

        [Fact]
        public void getBudgetDetails_needs_an_open_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getBudgetDetails(1, "", 1, "", 1, "", 1, loSession));
            Assert.Equal("Oracle database connection failed. Please check the connection and try again.", loSession.gcErrormessage);
        }

        // ---- Sendbirthdaysms ----
        private void Birthdays(string tcTemplate, int tnProcessid)
        {
            // Of the firm 1 clients born on April 15, C3 has no mobile number, C5 opted out of
            // BIRTHDAY messages, C6 has status I, and C1 opted out only of ACOPEN; C4 was born a
            // day later and C7 is of firm 2. The setup row for 2024-2025 takes the template and
            // processid given, with NULL when tcTemplate is null.
            moDb.Execute("DELETE FROM client_master; DELETE FROM sms_optout; DELETE FROM lsfirm; DELETE FROM sms_setup; "
                + "INSERT INTO lsfirm (firmnumber, firmname) VALUES ('1','Alpha Broking'), ('2','Beta Broking'); "
                + "INSERT INTO sms_setup (firmnumber, financialyear, action_code, processid, action_query_1) VALUES ('1','2024-2025','BIRTHDAY'," + tnProcessid + ","
                + (tcTemplate == null ? "NULL" : "'" + tcTemplate + "'") + "), ('1','2024-2025','ACOPEN',1,'Welcome'); "
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, mobile_no, dob, client_status) VALUES "
                + "('1','C1','Asha Rao','B101','9800000001',DATE '1980-04-15','A'), ('1','C2','Ravi Iyer','B102','9800000002',DATE '1991-04-15','A'), "
                + "('1','C3','No Mobile','B101',NULL,DATE '1975-04-15','A'), ('1','C4','Other Day','B101','9800000004',DATE '1980-04-16','A'), "
                + "('1','C5','Opted Out','B101','9800000005',DATE '1980-04-15','A'), ('1','C6','Inactive','B101','9800000006',DATE '1980-04-15','I'), "
                + "('2','C7','Firm Two','B101','9800000007',DATE '1980-04-15','A'); "
                + "INSERT INTO sms_optout (firmnumber, client_code, action_code) VALUES ('1','C5','BIRTHDAY'), ('1','C1','ACOPEN')");
        }

        [Fact]
        public void Sendbirthdaysms_writes_the_greeting_for_the_clients_born_on_the_day()
        {
            Birthdays(null, 7);
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, "");
            // The result must dump the same under DatabaseFixture.French.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, moDb.Session(), 0, ""))));

            // B101's C1 and C3 come before B102's C2; C3, the one without a mobile, has an empty
            // message, and C5 and C6 are left out, while C1 still gets its greeting because its
            // opt-out is for ACOPEN. With no template the default greeting is written, ending in
            // %2B971 with processid 7, where processid 1 in the later tests gives %2B91.
            Assert.Equal("C1:B101:Dear Asha Rao%2B971, many happy returns of the day! Warm wishes from Alpha Broking%2B971|C3:B101:|"
                + "C2:B102:Dear Ravi Iyer%2B971, many happy returns of the day! Warm wishes from Alpha Broking%2B971",
                Join(loTable, r => r["CLIENTCODE"] + ":" + r["BRANCHID"] + ":" + r["ACTION_QUERY_1"]));
            // The count message covers the three rows, C3 included.
            Assert.Equal("No. of Records : 3", loSession.gcErrormessage);
        }

        [Fact]
        public void Sendbirthdaysms_fills_the_firms_own_message_for_the_firms_asked()
        {
            // With the fourth argument 1 and firms 1,2, firm 2's C7 is added and gets firm 1's
            // template, the only BIRTHDAY setup. $FULLNAME$ and $MOBILENO$ are filled in, and the
            // template's & and # come back percent-encoded as %26 and %23.
            Birthdays("Happy birthday $FULLNAME$ & many more #$MOBILENO$", 5);
            DataTable loTable = new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, moDb.Session(), 1, "1,2");

            Assert.Equal("C1:Happy birthday Asha Rao %26 many more %239800000001|C7:Happy birthday Firm Two %26 many more %239800000007|C3:|C2:Happy birthday Ravi Iyer %26 many more %239800000002",
                Join(loTable, r => r["CLIENTCODE"] + ":" + r["ACTION_QUERY_1"]));
        }

        [Fact]
        public void Sendbirthdaysms_sends_a_branch_login_its_branchs_clients()
        {
            Birthdays(null, 1);
            var loSession = moDb.Session();
            // A branch login with code B102 gets C2 only.
            loSession.gcBranchid = "0102";
            loSession.gcBranchcode = "B102";

            Assert.Equal("C2:Dear Ravi Iyer%2B91, many happy returns of the day! Warm wishes from Alpha Broking%2B91",
                Join(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""), r => r["CLIENTCODE"] + ":" + r["ACTION_QUERY_1"]));
        }

        [Fact]
        public void Sendbirthdaysms_of_a_sub_ho_login_lists_its_sub_branches()
        {
            Birthdays(null, 1);
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = 1;
            // B109 has no client, so the sub-HO list gives C2 of B102 alone.
            loSession.gaSubbranchho = new[] { "B102", "B109", "" };

            Assert.Equal("C2", Join(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""), r => r["CLIENTCODE"]));
        }

        [Fact]
        public void Sendbirthdaysms_of_a_sub_ho_login_with_a_family_filter_keeps_those_families()
        {
            Birthdays(null, 1);
            // The families are F1 for C1, F3 for C2 and F2 for all others, so a filter on F1 and
            // F3 keeps C1 and C2 of branches B101 and B102.
            moDb.Execute("UPDATE client_master SET family_code = CASE client_code WHEN 'C1' THEN 'F1' WHEN 'C2' THEN 'F3' ELSE 'F2' END");
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102", "" };
            loSession.gaSubbranchcode = new[] { "F1", "F3", "" };

            Assert.Equal("C1|C2", Join(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""), r => r["CLIENTCODE"]));
        }

        [Fact]
        public void Sendbirthdaysms_of_a_sub_ho_login_whose_lists_have_no_empty_end()
        {
            Birthdays(null, 1);
            moDb.Execute("UPDATE client_master SET family_code = CASE client_code WHEN 'C1' THEN 'F1' WHEN 'C2' THEN 'F3' ELSE 'F2' END");
            var loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = 1;
            // Lists with no empty last entry, first the branch list, then the family list, must
            // give the same clients as lists that have one.
            loSession.gaSubbranchho = new[] { "B102", "B109" };

            Assert.Equal("C2", Join(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""), r => r["CLIENTCODE"]));

            loSession = moDb.Session();
            loSession.gcBranchid = "0100";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102", "" };
            loSession.gaSubbranchcode = new[] { "F1", "F3" };

            Assert.Equal("C1|C2", Join(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""), r => r["CLIENTCODE"]));
        }

        [Fact]
        public void Sendbirthdaysms_needs_the_firms_sms_setup_for_the_year()
        {
            Birthdays(null, 1);
            var loSession = moDb.Session();
            // No sms_setup row exists for 2023-2024, so the report returns null with this message.
            loSession.gcFinancialyear = "2023-2024";

            Assert.Null(new genfunction().Sendbirthdaysms(new DateTime(2024, 4, 15), 1, loSession, 0, ""));
            Assert.Equal("Please Update the Former!!", loSession.gcErrormessage);
        }

        // ---- getBranchIncome ----
        private void Income()
        {
            // lsfirm holds the branch codes B101 and B102 as firm numbers with the branch names,
            // and the ledger's firmnumber holds the branch too. In B101, April of year 2024 has V1
            // to V4 (V2 a debit, V4 flagged Y); V5 falls in May and V6 in year 2023. B102 has V7
            // only, and B101's expenses are SALARY 400 and RECOVERY 50.
            moDb.Execute("DELETE FROM branch_income_ledger; DELETE FROM income_head_master; DELETE FROM income_segment_master; DELETE FROM branch_expense; "
                + "DELETE FROM lsfirm; INSERT INTO lsfirm (firmnumber, firmname) VALUES ('B101','Pune'), ('B102','Nashik'); "
                + "INSERT INTO income_head_master VALUES ('BRK','Brokerage','BROKERAGE'), ('DPC','DP charges','OTHER'); "
                + "INSERT INTO income_segment_master VALUES ('CM','Cash','EQ'), ('DP','Depository','DP'); "
                + "INSERT INTO branch_income_ledger (firmnumber, financialyear, transactiondate, voucherno, clientcode, incomehead, segmentcode, drcr, amount, "
                + "sharingflag, dealer_code, relationship_id) VALUES "
                + "('B101',2024,DATE '2024-04-02','V1','C1','BRK','CM','C',1000,'N','D1','R1'), ('B101',2024,DATE '2024-04-03','V2','C2','BRK','CM','D',100,'N','D1','R1'), "
                + "('B101',2024,DATE '2024-04-04','V3','C1','DPC','DP','C',300,'N','D1','R1'), ('B101',2024,DATE '2024-04-05','V4','C1','BRK','CM','C',200,'Y','D1','R1'), "
                + "('B101',2024,DATE '2024-05-02','V5','C1','BRK','CM','C',999,'N','D1','R1'), ('B101',2023,DATE '2024-04-06','V6','C1','BRK','CM','C',777,'N','D1','R1'), "
                + "('B102',2024,DATE '2024-04-10','V7','C3','BRK','DP','C',50,'N','D2','R2'); "
                + "INSERT INTO branch_expense (firmnumber, financialyear, expensedate, expensehead, dealer_code, amount) VALUES "
                + "('B101',2024,DATE '2024-04-30','SALARY','D1',400), ('B101',2024,DATE '2024-04-30','RECOVERY','D1',50)");
        }

        /// <summary>
        /// Runs getBranchIncome for April 2024 with a third argument of 0; tcMainstring is passed
        /// as the eighth argument.
        /// </summary>
        private static DataTable Income(Ldcommon.ldclasslibrary toSession, string tcMainstring = "")
            => new genfunction().getBranchIncome(new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), 0, 1, 1, "", "", tcMainstring, "", "", toSession);

        /// <summary>
        /// Twelve columns, in the order of the expected strings.
        /// </summary>
        private static string IncomeRow(DataRow toRow) => toRow["BRANCHCODE"] + ":" + toRow["BRANCHNAME"] + ":" + toRow["DEALERCODE"] + ":" + toRow["TOTALCREDITS"] + ":"
            + toRow["GROSSBROKERAGE"] + ":" + toRow["DPINCOME"] + ":" + toRow["EXCHANGEBROKERAGE"] + ":" + toRow["DPOTHERINCOME"] + ":" + toRow["SHAREDBROKERAGE"] + ":"
            + toRow["STATUS"] + ":" + toRow["EXPENSES"] + ":" + toRow["ENTRIES"];

        [Fact]
        public void getBranchIncome_sums_each_branchs_income_of_the_period()
        {
            Income();
            var loSession = moDb.Session();
            DataTable loTable = Income(loSession);
            // The result must dump the same under DatabaseFixture.French.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => Income(moDb.Session()))));

            // B101's TOTALCREDITS 1500 are the credits 1000, 300 and 200 of V1, V3 and V4,
            // SHAREDBROKERAGE 200 is V4, the one Y entry, EXPENSES 350 matches SALARY 400 less
            // RECOVERY 50, and ENTRIES 4 counts V1 to V4; B102 has V7's 50 alone.
            Assert.Equal("B101:Pune:D1:1500.00:900.00:300.00:1000.00:300.00:200.00:EARNING:350.00:4|B102:Nashik:D2:50.00:50.00:50.00:0:0:0:EARNING:0:1",
                Join(loTable, IncomeRow));
            Assert.Equal("OK:2", loSession.gcErrormessage);
        }

        [Fact]
        public void getBranchIncome_adds_the_callers_conditions()
        {
            Income();
            // The condition text goes into the query as written, so it names the ledger by the
            // query's alias a; V3 (300) and V7 (50) are the only DP entries.
            Assert.Equal("B101:300.00|B102:50.00", Join(Income(moDb.Session(), " AND a.SEGMENTCODE = 'DP'"), r => r["BRANCHCODE"] + ":" + r["TOTALCREDITS"]));
        }

        [Fact]
        public void getBranchIncome_shows_a_branch_login_its_branch()
        {
            Income();
            var loSession = moDb.Session();
            // A branch login with code B102 sees that branch only.
            loSession.gcBranchid = "O102";
            loSession.gcBranchcode = "B102";

            Assert.Equal("B102", Join(Income(loSession), r => r["BRANCHCODE"]));
        }

        [Fact]
        public void getBranchIncome_shows_a_sub_ho_login_its_sub_branches()
        {
            Income();
            var loSession = moDb.Session();
            loSession.gcBranchid = "O100";
            loSession.gnSubho = 1;
            // B109 has no entries, so of the sub-branches only B101 comes back.
            loSession.gaSubbranchho = new[] { "B101", "B109", "" };

            Assert.Equal("B101", Join(Income(loSession), r => r["BRANCHCODE"]));
        }

        [Fact]
        public void getBranchIncome_of_a_sub_ho_login_whose_list_has_no_empty_end()
        {
            Income();
            var loSession = moDb.Session();
            loSession.gcBranchid = "O100";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "B101", "B109" };

            // The same list without the trailing empty entry must give the same result.
            Assert.Equal("B101", Join(Income(loSession), r => r["BRANCHCODE"]));
        }

        [Fact]
        public void getBranchIncome_needs_the_firms_when_they_are_filtered()
        {
            var loSession = moDb.Session();
            // With a third argument of 1 and every list argument empty, the report returns null
            // and asks for a firm.
            Assert.Null(new genfunction().getBranchIncome(new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), 1, 1, 1, "", "", "", "", "", loSession));
            Assert.Equal("Please select at least one firm for the firm filter.", loSession.gcErrormessage);
        }
    }
}
