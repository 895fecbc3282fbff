/*
 * Integration tests for the genfunction export, import and transfer methods, run against the
 * shared database fixture. Each test first resets the tables it reads with raw SQL. Where a method
 * takes XML input, the test writes that file through the shared writer. It then calls the method
 * on a fresh session and checks the returned path or table, the lines of any written file, the
 * session's gcErrormessage and the rows left behind. Failure cases expect a null result plus a
 * message, some with moDataadapter cleared to match the "after an earlier job" cases. Tests in the
 * "db" collection run one after another, so table contents carry over between them and each test
 * rewrites what it depends on.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 6: exports, imports and transfers.
    [Collection("db")]
    public class ExportsImportsTransfersTests
    {
        /// <summary>
        /// Injected by xUnit through the "db" collection and shared by every test in it. Database
        /// state is therefore not isolated per test.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public ExportsImportsTransfersTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Delegates to PoaMarginMtfPledgeTests.WriteXml and returns the path that the methods
        /// under test take as their input file. In the column list, ":d" columns are given DateTime
        /// values and ":n" columns doubles, with DBNull.Value for empty cells.
        /// </summary>
        private static string Xml(string tcColumns, params object[][] taRows) => PoaMarginMtfPledgeTests.WriteXml(tcColumns, taRows);

        /// <summary>
        /// Firm '1' has a GENRACC value on two exchanges and firm '2' on one. A lookup for firm 1
        /// on the export's exchange must therefore pick 77, not 88 or 99, and agency AG01, not
        /// AG02.
        /// </summary>
        private void ApRows()
        {
            moDb.Execute("DELETE FROM exchange_parameter; DELETE FROM lsfirm;"
                + "INSERT INTO exchange_parameter VALUES ('1','NSE','GENRACC','77'), ('1','BSE','GENRACC','88'), ('2','NSE','GENRACC','99');"
                + "INSERT INTO lsfirm VALUES ('1','First firm','AG01'), ('2','Second firm','AG02')");
        }

        /// <summary>
        /// BILLADATE stays a plain string that is copied as written, while BILLDATE and PAYMENTDATE
        /// are typed dates the payment export reformats.
        /// </summary>
        private static readonly string mcApColumns = "ACCTCODE,BILLADATE,CHQAMT,DESCRIPTION,BILLNO,BILLDATE:d,PAYMENTDATE:d";

        [Fact]
        public void ApdetailsExport_writes_the_payments_with_the_firm_exchange_id_and_agency()
        {
            ApRows();
            string lcXml = Xml(mcApColumns, new object[] { "C1", "01-06-2024", "1500", "Bill one", "B1", new DateTime(2024, 6, 1), new DateTime(2024, 6, 5) },
                                            new object[] { "C2", "02-06-2024", "250", "Bill two", "B2", DBNull.Value, new DateTime(2024, 6, 7) });
            string lcFolder = DatabaseFixture.NewFolder();
            var loSession = moDb.Session();

            string lcFile = new genfunction().ApdetailsExport(lcXml, loSession, lcFolder, "PaymentExp", "NSE", "ORACLE", new LdAddon.ldclasslibrary());

            Assert.Equal("OK", loSession.gcErrormessage);
            Assert.Equal(Path.Combine(lcFolder, "APTRANSREPORT" + DateTime.Today.ToString("ddMMMMyyyy") + ".txt"), lcFile);
            // Payment layout, traced for C1: parameter 77, agency AG01, ACCTCODE, BILLNO,
            // BILLADATE, DESCRIPTION, CHQAMT, then PAYMENTDATE and BILLDATE as yyyyMMdd. C2's
            // DBNull BILLDATE leaves the last field empty, so its line ends in a comma. The file
            // name uses today's date with the full month name, not a date from the data.
            Assert.Equal(new[] { "77,AG01,C1,B1,01-06-2024,Bill one,1500,20240605,20240601", "77,AG01,C2,B2,02-06-2024,Bill two,250,20240607," },
                         File.ReadAllLines(lcFile));
        }

        [Fact]
        public void ApdetailsExport_writes_the_bill_details_for_an_ap_details_export()
        {
            ApRows();
            string lcXml = Xml(mcApColumns, new object[] { "C1", "01-06-2024", "1500", "Bill one", "B1", new DateTime(2024, 6, 1), DBNull.Value });
            string lcFile = new genfunction().ApdetailsExport(lcXml, moDb.Session(), DatabaseFixture.NewFolder(), "ApDetailsExp", "NSE", "ORACLE", new LdAddon.ldclasslibrary());
            // In ApDetailsExp mode no exchange parameter or agency is written. The five text
            // columns come out in XML order and the line ends with one empty field.
            Assert.Equal(new[] { "C1,01-06-2024,1500,Bill one,B1," }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void ApdetailsExport_needs_the_exchange_parameter_of_the_exchange()
        {
            ApRows();
            var loSession = moDb.Session();
            string lcXml = Xml(mcApColumns, new object[] { "C1", "x", "1", "d", "B1", DBNull.Value, DBNull.Value });
            // No GENRACC row exists for this exchange. The export returns null, and the message
            // names the parameter, the exchange and the mode.
            Assert.Null(new genfunction().ApdetailsExport(lcXml, loSession, DatabaseFixture.NewFolder(), "PaymentExp", "MCX", "ORACLE", new LdAddon.ldclasslibrary()));
            Assert.Equal("Exchange parameter GENRACC not defined for exchange MCX (PaymentExp)", loSession.gcErrormessage);
        }

        [Fact]
        public void ApdetailsExport_says_when_the_xml_file_is_missing_after_an_earlier_job()
        {
            var loSession = moDb.Session();
            loSession.moDataadapter = null;
            // Even with the adapter cleared, a missing input path gives null and the "does not
            // exist" message, which ends with a trailing space.
            Assert.Null(new genfunction().ApdetailsExport("/nonexistent/ap.xml", loSession, DatabaseFixture.NewFolder(), "PaymentExp", "NSE", "ORACLE", new LdAddon.ldclasslibrary()));
            Assert.Equal("File '/nonexistent/ap.xml' you are trying to import does not exist ", loSession.gcErrormessage);
        }

        [Fact]
        public void getExchangeparameter_reads_a_parameter_of_every_exchange_without_the_exchange_clause()
        {
            ApRows();
            var loSession = moDb.Session();
            // With 0 as the first argument the query is not narrowed to the exchange passed. Both
            // of firm 1's GENRACC values come back, while firm 2's 99 does not. The values are
            // sorted before comparing because row order is not fixed.
            DataTable loTable = new LdAddon.ldclasslibrary().getExchangeparameter(0, 1, "GENRACC", "GENRACC", "ORACLE", "V", "NSE", "PaymentExp", loSession);
            Assert.Equal("OK", loSession.gcErrormessage);
            Assert.Equal("77,88", string.Join(",", loTable.Rows.Cast<DataRow>().Select(r => (string)r["EXCPARVAL"]).OrderBy(x => x)));
        }

        [Fact]
        public void BulkExport_writes_a_journal_line_for_each_debit_and_credit_of_the_c_transfers()
        {
            // Only rows with tsf_typ "C" are exported; the "D" row is dropped entirely.
            string lcXml = Xml("tsf_typ,glmast_id,description,ref_no,dr_amt:n,cr_amt:n,dr_amt_inr:n,cr_amt_inr:n",
                new object[] { "C", "GL1", "Rent", "R1", 100.0, 0.0, 8300.0, 0.0 },
                new object[] { "C", "GL2", "Bank", "R1", 0.0, 100.0, 0.0, 8300.0 },
                new object[] { "D", "GL3", "Skipped", "R2", 50.0, 0.0, 1.0, 0.0 });
            string lcFolder = DatabaseFixture.NewFolder();
            var loSession = moDb.Session();

            string lcFile = new genfunction().BulkExport(lcXml, loSession, lcFolder, new DateTime(2024, 6, 3));

            Assert.Equal(Path.Combine(lcFolder, "BULK" + DateTime.Today.ToString("ddMMyyyy") + ".csv"), lcFile);
            // A debit row writes glmast_id twice, description, ref_no, "GEN-JV", dr_amt 100,
            // dr_amt_inr 8300 and the posting date as dd-MMM-yyyy. A credit row writes a leading 0
            // before cr_amt and cr_amt_inr, so it has one more field. The file name uses today's
            // date as ddMMyyyy, not the posting date.
            Assert.Equal(new[] { "GL1,GL1,Rent,R1,GEN-JV,100,8300,03-Jun-2024", "GL2,GL2,Bank,R1,GEN-JV,0,100,8300,03-Jun-2024" }, File.ReadAllLines(lcFile));
            Assert.Equal("EXPORT OF XML TO .CSV HAS BEEN COMPELETED ... ", loSession.gcErrormessage);
        }

        [Fact]
        public void BulkExport_quotes_a_description_or_reference_holding_a_comma()
        {
            string lcXml = Xml("tsf_typ,glmast_id,description,ref_no,dr_amt:n,cr_amt:n,dr_amt_inr:n,cr_amt_inr:n",
                new object[] { "C", "GL1", "Rent, June", "R1,R2", 100.0, 0.0, 8300.0, 0.0 });
            string lcFile = new genfunction().BulkExport(lcXml, moDb.Session(), DatabaseFixture.NewFolder(), new DateTime(2024, 6, 3));
            // Only fields that contain a comma are wrapped in double quotes; the rest of the line
            // is unchanged.
            Assert.Equal(new[] { "GL1,GL1,\"Rent, June\",\"R1,R2\",GEN-JV,100,8300,03-Jun-2024" }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void BulkExport_writes_amounts_under_one()
        {
            string lcXml = Xml("tsf_typ,glmast_id,description,ref_no,dr_amt:n,cr_amt:n,dr_amt_inr:n,cr_amt_inr:n",
                new object[] { "C", "GL1", "Fee", "R1", 0.4, 0.0, 33.2, 0.0 },
                new object[] { "C", "GL2", "Bank", "R1", 0.0, 0.5, 0.0, 41.5 });
            string lcFile = new genfunction().BulkExport(lcXml, moDb.Session(), DatabaseFixture.NewFolder(), new DateTime(2024, 6, 3));
            // Amounts below one keep their leading zero: a debit of 0.4 is written "0.4", and a
            // credit of 0.5 becomes "0,0.5,41.5".
            Assert.Equal(new[] { "GL1,GL1,Fee,R1,GEN-JV,0.4,33.2,03-Jun-2024", "GL2,GL2,Bank,R1,GEN-JV,0,0.5,41.5,03-Jun-2024" }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void BulkExport_says_when_the_xml_file_is_missing()
        {
            var loSession = moDb.Session();
            Assert.Null(new genfunction().BulkExport("/nonexistent/bulk.xml", loSession, DatabaseFixture.NewFolder(), DateTime.Today));
            Assert.Equal("BACKUP FILE SELECTED (/nonexistent/bulk.xml) NOT EXISTS FOR RETRIVAL ...", loSession.gcErrormessage);
            // A second run with the adapter cleared must give the same null and message as the
            // first.
            loSession = moDb.Session();
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().BulkExport("/nonexistent/bulk.xml", loSession, DatabaseFixture.NewFolder(), DateTime.Today));
            Assert.Equal("BACKUP FILE SELECTED (/nonexistent/bulk.xml) NOT EXISTS FOR RETRIVAL ...", loSession.gcErrormessage);
        }

        [Fact]
        public void CtclExport_exports_the_open_claims_and_marks_the_ctcl_ones_exported()
        {
            // Firm 1 has open ('N') claim M1/S1 in ctclim. cmclim holds M1 under two modules, M4
            // with no ctclim match, M5 already 'C', and a firm-2 row. These rows separate what is
            // exported from what gets marked.
            moDb.Execute("DELETE FROM ctclim; DELETE FROM cmclim;"
                + "INSERT INTO ctclim (cvfirm, cvmachineclaimid, cvuniquesysdate, cvstatus) VALUES ('1','M1','S1','N'), ('1','M3','S3','C'), ('2','M2','S2','N');"
                + "INSERT INTO cmclim (cvfirm, cvmodulename, cvmachineclaimid, cvuniquesysdate, cvmachineno, cvdealer, cvstatus, cvpayee) VALUES "
                + "('1','NSE','M1','S1','MC1','D1','N','P1'), ('1','BSE','M1','S1','MC1','D1','N','P2'), ('1','NSE','M4','S4','MC4','D4','N','P4'),"
                + "('1','NSE','M5','S5','MC5','D5','C','P5'), ('2','NSE','M2','S2','MC2','D2','N','P6')");
            string lcFolder = DatabaseFixture.NewFolder();

            DataTable loTable = new genfunction().CtclExport(moDb.Session(), "NSE", "Export", 1, lcFolder);

            // Every open firm-1 cmclim row is exported, whatever its module, including the second
            // module's P2 and the unmatched P4. The closed P5 and firm 2's P6 are left out.
            Assert.Equal("P1,P2,P4", string.Join(",", loTable.Rows.Cast<DataRow>().Select(r => (string)r["CVPAYEE"]).OrderBy(x => x)));
            // Only the cmclim row of the requested module that matches an open ctclim claim is set
            // to 'X'. The same claim under the other module and the unmatched M4 stay 'N'. The
            // aggregate is ordered by firm and payee so the string is deterministic.
            Assert.Equal("NSE:M1:X|BSE:M1:N|NSE:M4:N|NSE:M5:C|NSE:M2:N", moDb.Scalar("SELECT string_agg(cvmodulename || ':' || cvmachineclaimid || ':' || cvstatus, '|' "
                + "ORDER BY cvfirm, cvpayee) FROM cmclim"));
            // The export writes a single ADMIN_*.DAT file with one line per exported row. Its
            // first line is the M1 row, holding sysdate S1, machine MC1 and dealer D1 at fixed
            // comma positions.
            string[] laLines = File.ReadAllLines(Directory.GetFiles(lcFolder, "ADMIN_*.DAT").Single());
            Assert.Equal(3, laLines.Length);
            Assert.Contains(",S1,,MC1,,,,D1,", laLines[0]);
        }

        [Fact]
        public void CtclExport_has_nothing_to_export_without_the_success_check_and_refuses_other_operations()
        {
            var loSession = moDb.Session();
            // A success flag of 0 yields null and "Nothing to Export" before any operation check.
            // Any operation other than "Export" is refused with its own message.
            Assert.Null(new genfunction().CtclExport(loSession, "NSE", "Export", 0, DatabaseFixture.NewFolder()));
            Assert.Equal("Nothing to Export", loSession.gcErrormessage);
            loSession = moDb.Session();
            Assert.Null(new genfunction().CtclExport(loSession, "NSE", "Import", 1, DatabaseFixture.NewFolder()));
            Assert.Equal("Unknown Operation transferred.", loSession.gcErrormessage);
        }

        [Fact]
        public void CopyFiletoServer_puts_the_stock_file_in_the_database_folder_and_loads_its_lines()
        {
            moDb.Execute("DELETE FROM br_stockfile; INSERT INTO br_stockfile (firmnumber, financial_year, exchange_code, booktype_code, settlement, line_text) "
                + "VALUES ('1','2024-2025','NSE','07',5,'old line'), ('1','2024-2025','NSE','07',6,'other settlement')");
            string lcStock = Path.Combine(DatabaseFixture.NewFolder(), "stock.txt");
            File.WriteAllText(lcStock, "MAR|NSE|07|5|B1|NSE|DR|INE001|DR|0|0|DC|||10|20|\n\nMAR|NSE|07|5|B2|NSE|CR|INE002|CR|0|0|DC|||-4|20|\n");
            var loSession = moDb.Session();
            loSession.gcOracledmpdir = DatabaseFixture.NewFolder();

            Assert.True(new genfunction().CopyFiletoServer(lcStock, loSession, "NSE", "MARGIN", "07", 5));

            Assert.Equal("", loSession.gcErrormessage);
            // The file placed in gcOracledmpdir has a .zip name but exactly the source text.
            Assert.Equal(File.ReadAllText(lcStock), File.ReadAllText(Directory.GetFiles(loSession.gcOracledmpdir, "*.zip").Single()));
            // Settlement 5's old row is replaced by the two parsed lines, with the quantity stored
            // to three decimals. Settlement 6 is untouched. coalesce shows line_text for rows that
            // have no line number.
            Assert.Equal("5:1:MAR:B1:INE001:10.000|5:2:MAR:B2:INE002:-4.000|6:other settlement", moDb.Scalar("SELECT string_agg(settlement || ':' || "
                + "coalesce(line_no || ':' || record_type || ':' || branch_code || ':' || isin_code || ':' || quantity, line_text), '|' ORDER BY settlement, line_no) FROM br_stockfile"));
        }

        [Fact]
        public void CopyFiletoServer_fails_without_the_database_folder()
        {
            string lcStock = Path.Combine(DatabaseFixture.NewFolder(), "stock.txt");
            File.WriteAllText(lcStock, "MAR|\n");
            var loSession = moDb.Session();
            // With gcOracledmpdir never set, the method returns false and names that setting in
            // the message.
            Assert.False(new genfunction().CopyFiletoServer(lcStock, loSession, "NSE", "MARGIN", "07", 5));
            Assert.Equal("Server folder for the files (gcOracledmpdir) is not set", loSession.gcErrormessage);
        }

        [Fact]
        public void FetchItrAisData_totals_the_ais_entries_of_the_period_for_each_client_asked_for()
        {
            // Only firm-1, status-'A' rows dated within the period count for PAN1. The
            // previous-year row, the 'C' row and the firm-2 row are all excluded. C3's download
            // row is flagged 'Y', and C4 is never requested.
            moDb.Execute("DELETE FROM client_master; DELETE FROM itr_ais_data; DELETE FROM itr_ais_download;"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no) VALUES "
                + "('1','C1','Client one','B1','PAN1'), ('1','C2','Client two','B2','PAN2'), ('1','C3','Opted out','B1','PAN3'), ('1','C4','Not asked','B1','PAN4');"
                + "INSERT INTO itr_ais_data VALUES ('1','PAN1','SFT-018',DATE '2024-05-10',5000,0,NULL,'A'), ('1','PAN1','SFT-017',DATE '2024-06-10',3000,0,'ok','A'),"
                + "('1','PAN1','TDS-194',DATE '2024-07-01',400,40,NULL,'A'), ('1','PAN1','TDS-194A',DATE '2024-08-01',100,10,NULL,'A'),"
                + "('1','PAN1','SFT-018',DATE '2023-05-10',9999,0,NULL,'A'), ('1','PAN1','SFT-018',DATE '2024-05-11',7777,0,NULL,'C'),"
                + "('2','PAN1','SFT-018',DATE '2024-05-10',8888,0,NULL,'A'), ('1','PAN3','SFT-018',DATE '2024-05-10',1,0,NULL,'A');"
                + "INSERT INTO itr_ais_download VALUES ('1','PAN1','2025-2026',DATE '2025-06-01','N'), ('1','PAN3','2025-2026',DATE '2025-06-01','Y')");
            var loSession = moDb.Session();

            DataTable loTable = new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), loSession, "C1,C2,C3");
            // The same call made inside DatabaseFixture.French must dump identically to the plain
            // call, so the result cannot depend on the current culture.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), moDb.Session(), "C1,C2,C3"))));

            Assert.Equal("OK2", loSession.gcErrormessage);
            // Trace for C1: 4 entries. SFT-018 gives a sale of 5000 and SFT-017 a purchase of
            // 3000, so net is 2000. TDS-194 gives a dividend of 400 and TDS-194A interest of 100.
            // TDS is 40+10=50. The first date is the earliest in the period, in upper-case
            // dd-MON-yyyy. C2 has neither data nor a download row, so it gets zeros, empty dates
            // and "AIS NOT DOWNLOADED". C3 is absent.
            Assert.Equal("C1:4:5000.00:3000.00:2000.00:400.00:100.00:50.00:10-MAY-2024:01-JUN-2025:AVAILABLE|C2:0:0:0:0:0:0:0:::AIS NOT DOWNLOADED",
                string.Join("|", loTable.Rows.Cast<DataRow>().Select(r => string.Join(":", new[] { "CLIENT_CODE", "AIS_ENTRIES", "SALE_OF_SECURITIES",
                    "PURCHASE_OF_SECURITIES", "NET_SECURITIES_VALUE", "DIVIDEND_INCOME", "INTEREST_INCOME", "TDS_DEDUCTED", "FIRST_TRANSACTION",
                    "AIS_DOWNLOADED_ON", "AIS_STATUS" }.Select(c => Convert.ToString(r[c], System.Globalization.CultureInfo.InvariantCulture))))));
        }

        [Fact]
        public void FetchItrAisData_says_when_no_client_has_ais_data()
        {
            moDb.Execute("DELETE FROM client_master; DELETE FROM itr_ais_download");
            var loSession = moDb.Session();
            // With no client_master rows, the result is null, not an empty table.
            Assert.Null(new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), loSession, "C9"));
            Assert.Equal("No ITR AIS data found for the client(s)", loSession.gcErrormessage);
        }

        [Fact]
        public void FetchItrAisData_gives_a_branch_login_only_its_branch_clients()
        {
            moDb.Execute("DELETE FROM client_master; DELETE FROM itr_ais_download;"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no) VALUES ('1','C1','One','B1','PAN1'), ('1','C2','Two','B2','PAN2')");
            // A branch session for B1 gets only its branch's C1, even though C2 was asked for.
            DataTable loTable = new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), moDb.Branch("0101", "B1"), "C1,C2");
            Assert.Equal(new[] { "C1" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
            var loSubho = moDb.Branch("0101", "B1", "B2");
            // This session is built with B1 and B2, but gaSubbranchho lists only B2, and only C2
            // comes back.
            loSubho.gaSubbranchho = new[] { "B2" };
            loTable = new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), loSubho, "C1,C2");
            Assert.Equal(new[] { "C2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        [Fact]
        public void FetchItrAisData_finds_a_client_code_holding_a_quote()
        {
            moDb.Execute("DELETE FROM client_master; DELETE FROM itr_ais_download;"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no) VALUES ('1','O''B1','One','B1','PAN1'), ('1','C2','Two','B2','PAN2')");
            // The requested list holds a code with an apostrophe that must match the stored
            // 'O''B1'. Rows come back ordered by client code, so C2 precedes O'B1.
            DataTable loTable = new genfunction().FetchItrAisData(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31), moDb.Session(), "O'B1,C2");
            Assert.Equal(new[] { "C2", "O'B1" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CLIENT_CODE"]));
        }

        /// <summary>
        /// Callers append the firm number as a quoted literal. The output shows bounds with two
        /// decimals and rates with four.
        /// </summary>
        private const string mcRanges = "SELECT string_agg(lbound || '-' || ubound || ':' || ifarate, '|' ORDER BY lbound) FROM tbl_ldiclientmaster_valuationrange WHERE firmnumber = ";

        [Fact]
        public void UpdateValuationRange_replaces_the_firm_ranges_for_all_and_merges_them_for_ask1()
        {
            moDb.Execute("DELETE FROM tbl_ldiclientmaster_valuationrange; INSERT INTO tbl_ldiclientmaster_valuationrange (firmnumber, lbound, ubound, ifarate) "
                + "VALUES ('1',0,1000,1), ('1',1000,5000,2), ('2',0,1000,9)");
            string lcXml = Xml("LBOUND:n,UBOUND:n,IFARATE:n", new object[] { 0.0, 1000.0, 1.5 }, new object[] { 5000.0, 10000.0, 3.0 });

            // ASK1 updates the 0-1000 range to the new rate 1.5, keeps the 1000-5000 range that is
            // missing from the file, and adds 5000-10000.
            Assert.Equal("OK", new genfunction().UpdateValuationRange(lcXml, moDb.Session(), "ASK1"));
            Assert.Equal("0.00-1000.00:1.5000|1000.00-5000.00:2.0000|5000.00-10000.00:3.0000", moDb.Scalar(mcRanges + "'1'"));

            // ALL replaces firm 1's ranges with exactly the file's two rows. Firm 2's range
            // survives both calls.
            Assert.Equal("OK", new genfunction().UpdateValuationRange(lcXml, moDb.Session(), "ALL"));
            Assert.Equal("0.00-1000.00:1.5000|5000.00-10000.00:3.0000", moDb.Scalar(mcRanges + "'1'"));
            Assert.Equal("0.00-1000.00:9.0000", moDb.Scalar(mcRanges + "'2'"));
        }

        [Fact]
        public void UpdateValuationRange_refuses_an_unknown_user_state_and_a_missing_file()
        {
            string lcXml = Xml("LBOUND:n,UBOUND:n,IFARATE:n", new object[] { 0.0, 1.0, 1.0 });
            // An unknown user state comes back as the returned string itself, not through
            // gcErrormessage.
            Assert.Equal("Call with wrong parameter.", new genfunction().UpdateValuationRange(lcXml, moDb.Session(), "ASK2"));
            var loSession = moDb.Session();
            // A missing file returns null with the message in the session.
            Assert.Null(new genfunction().UpdateValuationRange("/nonexistent/range.xml", loSession, "ALL"));
            Assert.Equal("Ldiclientmaster_Valuationrange.xml File(/nonexistent/range.xml) Not Found", loSession.gcErrormessage);
        }

        [Fact]
        public void UpdateValuationRange_keeps_the_firm_ranges_when_the_file_cannot_be_read()
        {
            moDb.Execute("DELETE FROM tbl_ldiclientmaster_valuationrange; INSERT INTO tbl_ldiclientmaster_valuationrange (firmnumber, lbound, ubound, ifarate) VALUES ('1',0,1000,1)");
            // This file lacks the IFARATE column. The call returns null and firm 1's existing
            // range is still there afterwards.
            string lcXml = Xml("LBOUND:n,UBOUND:n", new object[] { 0.0, 1.0 });
            Assert.Null(new genfunction().UpdateValuationRange(lcXml, moDb.Session(), "ALL"));
            Assert.Equal("0.00-1000.00:1.0000", moDb.Scalar(mcRanges + "'1'"));
        }

        private void NeatClients()
        {
            // C3 is desktop and inactive. C4 registered before its opt-out date, while C5
            // registered after its own. C3 has no NEAT version. C6 belongs to firm '80', and each
            // partner solution id routes a client to a different output file.
            moDb.Execute("DELETE FROM clients; DELETE FROM nu_company; DELETE FROM neat_optout; DELETE FROM user_import_filesstat;"
                + "INSERT INTO clients (cfirmnumber, cclientcode, cclientid, cclientname, ncloud, nactive, dlastlogin) VALUES "
                + "('1','C1','ID1','Cloud three',1,1,DATE '2024-06-02'), ('1','C2','ID2','Cloud four',1,1,DATE '2024-05-02'),"
                + "('1','C3','ID3','Desktop one',0,0,DATE '2024-06-03'), ('1','C4','ID4','Opted out',1,1,DATE '2024-06-03'),"
                + "('1','C5','ID5','Opted back',1,1,DATE '2024-06-03'), ('80','C6','ID6','Excluded firm',1,1,DATE '2024-06-03');"
                + "INSERT INTO nu_company (nregid, cfirmnumber, client_code, partnersolutionid, neatversion, capikey_en, dregistered) VALUES "
                + "(1,'1','C1','id3-1','2.1','K1',DATE '2024-01-10'), (2,'1','C2','id4-1','2.2','K2',DATE '2024-01-10'),"
                + "(3,'1','C3','id1-32',NULL,'K3',DATE '2024-01-10'), (4,'1','C4','id3-1','2.1','K4',DATE '2024-01-10'),"
                + "(5,'1','C5','id3-1','2.1','K5',DATE '2024-06-01'), (6,'80','C6','id3-1','2.1','K6',DATE '2024-06-01');"
                + "INSERT INTO neat_optout VALUES ('ID4', DATE '2024-02-01'), ('ID5', DATE '2024-02-01')");
        }

        /// <summary>
        /// Fixes the period to one month, maps the three partner solutions to id3.txt, id4.txt and
        /// id1.txt, and defaults the firm filter to the already-quoted literal '80'. Only the
        /// entire flag, client id, criteria, active and ignore-firm flags vary per test.
        /// </summary>
        private DataTable Neat(Ldcommon.ldclasslibrary toSession, int tnEntire, string tcClient, string tcCriteria, string tcFolder, out DataTable toClients, int tnActive = 0, int tnIgnorefirm = 0, string tcFirmfilter = "'80'")
            => new genfunction().Neatregistrationexport(tnEntire, tcClient, "NEAT", tnIgnorefirm, 1, tcCriteria, new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), tcFolder,
                                                         "id3.txt", "id4.txt", toSession, "id1.txt", tcFirmfilter, tnActive, "V2", out toClients);

        /// <summary>
        /// Codes are sorted so the comparison does not depend on row order.
        /// </summary>
        private static string Codes(DataTable toTable) => string.Join(",", toTable.Rows.Cast<DataRow>().Select(r => (string)r["CCLIENTCODE"]).OrderBy(x => x));

        [Fact]
        public void Neatregistrationexport_writes_a_file_per_partner_solution_and_records_the_export()
        {
            NeatClients();
            string lcFolder = DatabaseFixture.NewFolder();
            var loSession = moDb.Session();

            DataTable loFiles = Neat(loSession, 1, "", "ALL", lcFolder, out DataTable loClients);

            // C4 is left out because its registration precedes its opt-out, while C5, registered
            // after opting out, is kept. C6 is removed by the '80' firm filter.
            Assert.Equal("C1,C2,C3,C5", Codes(loClients));
            Assert.Equal("Total Number of Native Neat Export Records - 4", loSession.gcErrormessage);
            Assert.Equal(new[] { "0", "1", "1" }, loFiles.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["FILETYPE"])));
            // Each line is client code, comma, API key, a tab, then the version. C3, with a NULL
            // version, is written as 1.0 in id1.txt.
            Assert.Equal(new[] { "C1,K1\t2.1", "C5,K5\t2.1" }, File.ReadAllLines(Path.Combine(lcFolder, "id3.txt")).OrderBy(x => x));
            Assert.Equal(new[] { "C2,K2\t2.2" }, File.ReadAllLines(Path.Combine(lcFolder, "id4.txt")));
            Assert.Equal(new[] { "C3,K3\t1.0" }, File.ReadAllLines(Path.Combine(lcFolder, "id1.txt")));
            // A single stats row is recorded. Its filename holds the id3.txt path followed by "||"
            // and the version argument. It also stores mode AD, 4 total and 4 processed records,
            // user ADMIN, and the period start as the transaction date.
            Assert.Equal("NEAT REGISTRATION EXPORT:" + Path.Combine(lcFolder, "id3.txt") + "||V2:AD:4:4:ADMIN:2024-06-01", moDb.Scalar("SELECT filetype || ':' || "
                + "filename || ':' || importmode || ':' || totalrecords || ':' || processedrecords || ':' || userid || ':' || to_char(transactiondate, 'YYYY-MM-DD') FROM user_import_filesstat"));
        }

        [Fact]
        public void Neatregistrationexport_selects_by_last_login_dates_client_activity_and_any_firm()
        {
            NeatClients();
            DataTable loClients;
            Neat(moDb.Session(), 1, "", "SELECTED-DATES", DatabaseFixture.NewFolder(), out loClients);
            // By last login, C2 falls outside the period and is dropped, while C1 and C3 remain.
            Assert.Equal("C1,C3", Codes(loClients));
            // With the entire flag 0, the client is chosen by client id (ID2), not by code.
            Neat(moDb.Session(), 0, "ID2", "ALL", DatabaseFixture.NewFolder(), out loClients);
            Assert.Equal("C2", Codes(loClients));
            // An active flag of 1 drops the inactive C3.
            Neat(moDb.Session(), 1, "", "ALL", DatabaseFixture.NewFolder(), out loClients, 1);
            Assert.Equal("C1,C2,C5", Codes(loClients));
            // With the ignore-firm flag set but '80' still passed as the filter, C6 stays
            // excluded.
            Neat(moDb.Session(), 1, "", "ALL", DatabaseFixture.NewFolder(), out loClients, 0, 1);
            Assert.Equal("C1,C2,C3,C5", Codes(loClients));
        }

        [Fact]
        public void Neatregistrationexport_without_a_firm_to_exclude_takes_every_firm()
        {
            NeatClients();
            // Only an empty filter together with the ignore-firm flag brings in firm 80's C6.
            Neat(moDb.Session(), 1, "", "ALL", DatabaseFixture.NewFolder(), out DataTable loClients, 0, 1, "");
            Assert.Equal("C1,C2,C3,C5,C6", Codes(loClients));
        }

        [Fact]
        public void Neatregistrationexport_finds_a_client_id_holding_a_quote()
        {
            NeatClients();
            moDb.Execute("UPDATE clients SET cclientid = 'O''B2' WHERE cclientcode = 'C2'");
            Neat(moDb.Session(), 0, "O'B2", "ALL", DatabaseFixture.NewFolder(), out DataTable loClients);
            Assert.Equal("C2", Codes(loClients));
        }

        [Fact]
        public void Neatregistrationexport_says_when_the_folder_cannot_be_made_after_an_earlier_job()
        {
            // The folder path sits under an existing file, so the directory cannot be created.
            string lcFolder = Path.Combine(DatabaseFixture.WriteFile("x"), "sub");
            var loSession = moDb.Session();
            loSession.moDataadapter = null;
            Assert.Null(Neat(loSession, 1, "", "ALL", lcFolder, out DataTable loClients));
            Assert.Equal("Error trying to create Directory - " + lcFolder + " - Check user permissions.", loSession.gcErrormessage);
        }

        [Fact]
        public void Neatregistrationexport_says_when_no_client_matches()
        {
            NeatClients();
            var loSession = moDb.Session();
            // The entire flag 0 with an unknown client id gives null and the no-match message.
            Assert.Null(Neat(loSession, 0, "C9", "ALL", DatabaseFixture.NewFolder(), out DataTable loClients));
            Assert.Equal("There were no clients matching your export criteria - please select another set of clients.", loSession.gcErrormessage);
        }
    }
}
