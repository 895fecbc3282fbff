/*
 * Tests genfunction's POA and non-POA stock, margin shortfall, MTF value factor, pledge execution
 * date, referral and square-off margin routines against one shared database. Each test deletes and
 * seeds the tables it reads with SQL, then calls the method with a session from the fixture and
 * reads the rows back. Input files come from DatabaseFixture.WriteFile for delimited text, or from
 * WriteXml for a typed DataTable; PoaXml and PoaLine build the POA stock XML on top of WriteXml.
 * Results are compared as one string_agg string, so each assertion fixes the values, their order
 * and their number formatting. Failures are checked as a null return plus the session's
 * gcErrormessage.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 5: POA stock, margin shortfall, MTF value factors, pledge execution date and referrals.
    [Collection("db")]
    public class PoaMarginMtfPledgeTests
    {
        /// <summary>
        /// Shared through the "db" collection, so these tests run one at a time against the same
        /// database.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public PoaMarginMtfPledgeTests(DatabaseFixture toDb) { moDb = toDb; }

        // an XML file as the callers write it: a DataTable with its schema
        internal static string WriteXml(string tcColumns, params object[][] taRows)
        {
            // The table name becomes the element name of every record in the written XML.
            var loTable = new DataTable("ROW");
            // A column spec is "name", "name:n" or "name:d"; for example, "POSNQTY:n" gives a
            // double column named POSNQTY, ":d" gives DateTime, and anything else gives string.
            foreach (string lcColumn in tcColumns.Split(','))
                loTable.Columns.Add(lcColumn.Split(':')[0], lcColumn.EndsWith(":n") ? typeof(double) : lcColumn.EndsWith(":d") ? typeof(DateTime) : typeof(string));
            // Values are matched to the columns by position, so a row longer than the spec, or a
            // value that can't convert to its column type, makes Rows.Add throw.
            foreach (object[] laRow in taRows)
                loTable.Rows.Add(laRow);
            string lcFile = Path.Combine(DatabaseFixture.NewFolder(), "in.xml");
            // WriteSchema embeds the XSD, so a reader using ReadXml gets the double and DateTime
            // types back rather than plain strings.
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }

        [Fact]
        public void UpdatePoaMarginshortfall_inserts_new_accounts_and_updates_known_ones()
        {
            // AC1 is seeded with tms_id 900 so the assertion can tell an updated row, which keeps
            // 900, from an inserted one.
            moDb.Execute("DELETE FROM cmdv_tms_marginshortfall; INSERT INTO cmdv_tms_marginshortfall VALUES "
                + "(900, 'AC1', DATE '2024-06-03', 1, 2, 1, 'X', DATE '2024-06-03', NULL)");
            // A header line, then AC1, which already exists, and AC2, which is new.
            string lcFile = DatabaseFixture.WriteFile("TRADEAC|DATE|HAIRCUT|SHORTFALL\nAC1|2024-06-03|150.5|20\nAC2|2024-06-03|75|0\n");

            var loSession = moDb.Session();
            Assert.Equal("OK", new genfunction().UpdatePoaMarginshortfall(loSession, new DateTime(2024, 6, 3), lcFile));

            // Amounts come back with two decimals, so 150.5 reads as 150.50 and 0 as 0.00; any
            // tms_id other than 900 is printed as 'new'.
            Assert.Equal("AC1:150.50:20.00:900|AC2:75.00:0.00:new", moDb.Scalar("SELECT string_agg(akshar_tradeac_no || ':' || tms_haircut_value || ':' "
                + "|| tms_marginshortfall_amt || ':' || CASE WHEN tms_id = 900 THEN '900' ELSE 'new' END, '|' ORDER BY 1) FROM cmdv_tms_marginshortfall "
                + "WHERE akshar_trans_date = DATE '2024-06-03' AND akshar_firm_number = 1"));
        }

        [Fact]
        public void UpdatePoaMarginshortfall_refuses_a_file_of_another_business_date()
        {
            moDb.Execute("DELETE FROM cmdv_tms_marginshortfall");
            var loSession = moDb.Session();
            // The data row is dated 2024-06-04 while the business date passed is 2024-06-03, so
            // the whole file is refused.
            Assert.Null(new genfunction().UpdatePoaMarginshortfall(loSession, new DateTime(2024, 6, 3), DatabaseFixture.WriteFile("H\nAC1|2024-06-04|1|2\n")));
            Assert.Equal("File uploaded with invalid business date. Transaction date 2024-06-04", loSession.gcErrormessage);
            // The count is compared with 0L because the scalar comes back as a 64-bit integer;
            // nothing may be written before the date check.
            Assert.Equal(0L, moDb.Scalar("SELECT count(*) FROM cmdv_tms_marginshortfall"));
        }

        [Fact]
        public void UpdatePoaMarginshortfall_and_OTPNonConfSqOffsave_without_an_open_connection_say_so()
        {
            // With a closed connection and no data adapter, the method must return null and report
            // the problem rather than throw.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().UpdatePoaMarginshortfall(loSession, DateTime.Today, "in.txt"));
            Assert.Equal("No connection", loSession.gcErrormessage);
            // A fresh closed session for the second method, so the message from the first call
            // can't satisfy this check.
            loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().OTPNonConfSqOffsave(loSession, "in.xml", "", "E", DateTime.Today, 11, "NSE", "MARGIN", "07", 5, "C"));
            Assert.Equal("No connection", loSession.gcErrormessage);
        }

        [Fact]
        public void impMTFvalfactor_loads_the_factors_of_the_firm_and_clears_the_upload_flag()
        {
            moDb.Execute("DELETE FROM mtf_factor_mst");
            var loSession = moDb.Session();
            // The return text is matched verbatim.
            Assert.Equal("Succesfully inserted records.", new genfunction().impMTFvalfactor(loSession, DatabaseFixture.WriteFile("GRP1,1.25\nGRP2,2.5\n")));

            // Fields are mtfvaluefactor, mtfvaluefactorseqno, padt_orgnsllr and firm_number: 1.25
            // is stored as 1.2500, padt_orgnsllr as 0 and firm as 1; only rows uploaded today are
            // read.
            Assert.Equal("GRP1:1.2500:0:1|GRP2:2.5000:0:1", moDb.Scalar("SELECT string_agg(mtfvaluefactor || ':' || mtfvaluefactorseqno || ':' "
                + "|| padt_orgnsllr || ':' || firm_number, '|' ORDER BY 1) FROM mtf_factor_mst WHERE trunc(padt_upload_update) = trunc(sysdate())"));
        }

        [Fact]
        public void impMTFvalfactor_inserts_only_the_rows_of_the_file()
        {
            // Older rows of firms 1 and 2; the expected result keeps both next to the new ones, so
            // the import adds rather than replaces.
            moDb.Execute("DELETE FROM mtf_factor_mst; INSERT INTO mtf_factor_mst VALUES (0, DATE '2024-01-02', 1, 'OLD1', 1), (0, DATE '2024-01-02', 2, 'OTH2', 2)");
            Assert.Equal("Succesfully inserted records.", new genfunction().impMTFvalfactor(moDb.Session(), DatabaseFixture.WriteFile("GRPA,1.25\nGRPB,2.5\n")));
            // Ordered by mtfvaluefactor, so GRPA and GRPB sort before OLD1 and OTH2.
            Assert.Equal("GRPA:1|GRPB:1|OLD1:1|OTH2:2", moDb.Scalar("SELECT string_agg(mtfvaluefactor || ':' || firm_number, '|' ORDER BY mtfvaluefactor) FROM mtf_factor_mst"));
        }

        [Fact]
        public void impMTFvalfactor_refuses_a_row_without_two_values()
        {
            moDb.Execute("DELETE FROM mtf_factor_mst");
            var loSession = moDb.Session();
            // A row with three comma-separated values instead of two makes the import return null.
            Assert.Null(new genfunction().impMTFvalfactor(loSession, DatabaseFixture.WriteFile("GRP1,1.25,9\n")));
            Assert.Equal("Invalid format in data row :", loSession.gcErrormessage);
        }

        [Fact]
        public void getPledgeExecutiondt_gives_the_second_execution_date_of_the_loan_type()
        {
            // Only loan type SH of year 2024-2025 should count; the 2023-2024 type OLD and SH's
            // OTHER_VALUE row are there to be ignored.
            moDb.Execute("DELETE FROM firmlakh.loantypemaster; DELETE FROM firmlakh.others;"
                + "INSERT INTO firmlakh.loantypemaster VALUES ('1','2024-2025','tn','SH','Shares'), ('1','2023-2024','tn','OLD','Old year');"
                + "INSERT INTO firmlakh.others VALUES ('SH','tn','PLEDGE_EXECUTE_DT','1','2024-04-01'), ('SH','tn','PLEDGE_EXECUTE_DT','2','2024-05-01'),"
                + "('SH','tn','OTHER_VALUE','5','2024-01-01'), ('OLD','tn','PLEDGE_EXECUTE_DT','9','2024-01-01')");

            string lcDate = new genfunction().getPledgeExecutiondt(moDb.Session());

            // The expected value is yesterday plus 2 years, written as dd/MM/yyyy; 2 is the value
            // of the PLEDGE_EXECUTE_DT row dated 2024-05-01, the later of the two.
            Assert.Equal(DateTime.Today.AddDays(-1).AddYears(2).ToString("dd/MM/yyyy"), lcDate);
        }

        [Fact]
        public void getPledgeExecutiondt_gives_the_later_execution_date_when_it_comes_first()
        {
            // The row dated 2024-06-01 is inserted before the row dated 2024-04-01, so insertion
            // order can't decide the result.
            moDb.Execute("DELETE FROM firmlakh.loantypemaster; DELETE FROM firmlakh.others;"
                + "INSERT INTO firmlakh.loantypemaster VALUES ('1','2024-2025','tn','SH','Shares');"
                + "INSERT INTO firmlakh.others VALUES ('SH','tn','PLEDGE_EXECUTE_DT','3','2024-06-01'), ('SH','tn','PLEDGE_EXECUTE_DT','1','2024-04-01')");
            // Yesterday plus 3 years, taking the value of the later-dated row even though it came
            // first.
            Assert.Equal(DateTime.Today.AddDays(-1).AddYears(3).ToString("dd/MM/yyyy"), new genfunction().getPledgeExecutiondt(moDb.Session()));
        }

        [Fact]
        public void getPledgeExecutiondt_fails_with_a_single_execution_date()
        {
            moDb.Execute("DELETE FROM firmlakh.loantypemaster; DELETE FROM firmlakh.others;"
                + "INSERT INTO firmlakh.loantypemaster VALUES ('1','2024-2025','tn','SH','Shares');"
                + "INSERT INTO firmlakh.others VALUES ('SH','tn','PLEDGE_EXECUTE_DT','1','2024-04-01')");
            var loSession = moDb.Session();
            // With only one PLEDGE_EXECUTE_DT row, the method returns null.
            Assert.Null(new genfunction().getPledgeExecutiondt(loSession));
            // Only the fixed lead of the message, including its leading space, is checked.
            Assert.StartsWith(" Oops. Something I did wasn't good", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seeds branches D101 and D102, statuses LEAD (flag 0) and CLI (flag 1), referrers R1 and
        /// R2, and open leads L1 to L3 referred ten days ago. L4 ('Y' in the tenth column), L5
        /// (status CLI), WALKIN and L6 (firm 2) each differ from L1 in one field, and each must be
        /// left out.
        /// </summary>
        private void Referrals()
        {
            // The referral date is set ten days back, so the tests expect NOOFDAYS of 10.
            string lcStart = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
            moDb.Execute("DELETE FROM personalinfo; DELETE FROM firmsaas.customerreference; DELETE FROM firmsaas.customerstatus;"
                + "INSERT INTO firmsaas.customerreference VALUES ('D101','Delhi one'), ('D102','Delhi two');"
                + "INSERT INTO firmsaas.customerstatus VALUES ('LEAD','Lead',0), ('CLI','Client',1);"
                + "INSERT INTO personalinfo VALUES "
                + "(1,'R1','Ravi','Mohan','1','D101',NULL,NULL,'N','N',1,'CLI'),"
                + "(1,'R2','Rita',NULL,'2','D102',NULL,NULL,'N','N',1,'CLI'),"
                + "(1,'L1','Lead one',NULL,'2','D101','R1','" + lcStart + "','N','N',1,'LEAD'),"
                + "(1,'L2','Lead two',NULL,'2','D102','R2','" + lcStart + "','N','N',1,'LEAD'),"
                + "(1,'L3','Lead three',NULL,'2','D102','R1','" + lcStart + "','N','N',1,'LEAD'),"
                + "(1,'L4','Dormant lead',NULL,'2','D101','R1','" + lcStart + "','N','Y',1,'LEAD'),"
                + "(1,'L5','A client',NULL,'2','D101','R1','" + lcStart + "','N','N',1,'CLI'),"
                + "(1,'WALKIN','Walk in',NULL,'2','D101','R1','" + lcStart + "','N','N',1,'LEAD'),"
                + "(2,'L6','Other firm',NULL,'2','D101','R1','" + lcStart + "','N','N',1,'LEAD')");
        }

        /// <summary>
        /// Lists the CODE column of the rows in their returned order.
        /// </summary>
        private static string Codes(DataTable toTable) => string.Join(",", toTable.Rows.Cast<DataRow>().Select(r => (string)r["CODE"]));

        [Fact]
        public void getreferral_lists_the_open_leads_with_their_referrer_and_days()
        {
            Referrals();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getreferral(loSession, "R1");

            // L1 and L3 are R1's open leads; L4, L5, WALKIN and L6 also name R1 but are excluded.
            Assert.Equal("L1,L3", Codes(loTable));
            Assert.Equal("No of rows fetched 2", loSession.gcErrormessage);
            DataRow loRow = loTable.Rows[0];
            // The day count comes back as a decimal.
            Assert.Equal(10m, loRow["NOOFDAYS"]);
            // The branch is shown as code " - " name from customerreference, and the referrer as
            // first " - " last name.
            Assert.Equal("D101 - Delhi one", loRow["REFERALBRANCH"]);
            Assert.Equal("Ravi - Mohan", loRow["TEAMLEADERDETAIL"]);
            // An empty referrer code lists the open leads of every referrer.
            Assert.Equal("L1,L2,L3", Codes(new genfunction().getreferral(moDb.Session(), "")));
        }

        [Fact]
        public void getreferral_keeps_a_branch_login_to_its_branch_or_sub_branches()
        {
            Referrals();
            var loSession = moDb.Session();
            loSession.gcBranchid = loSession.gcBranchcode = "D102";
            // A D102 branch login sees L2 and L3; L3 was referred by R1 of D101, so the filter
            // follows the lead's own branch.
            Assert.Equal("L2,L3", Codes(new genfunction().getreferral(loSession, "")));

            loSession = moDb.Session();
            loSession.gcBranchid = loSession.gcBranchcode = "D100";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "D101", "D103", "" };
            // A sub-HO login with gnSubho 1 is limited to gaSubbranchho; D101 yields L1, and D103
            // and the empty entry match nothing.
            Assert.Equal("L1", Codes(new genfunction().getreferral(loSession, "")));
        }

        [Fact]
        public void getreferral_for_a_sub_ho_login_whose_lists_have_no_empty_entry_or_a_family_filter()
        {
            Referrals();
            var loSession = moDb.Session();
            loSession.gcBranchid = loSession.gcBranchcode = "D100";
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "D101", "D103" };
            // The same list without the trailing empty entry gives the same result.
            Assert.Equal("L1", Codes(new genfunction().getreferral(loSession, "")));

            loSession = moDb.Session();
            loSession.gcBranchid = loSession.gcBranchcode = "D100";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "D101", "D102", "" };
            loSession.gaSubbranchcode = new[] { "D102", "" };
            // With gnFamilyfilter also set, gaSubbranchcode (D102) decides and the D101 entry in
            // gaSubbranchho has no effect, giving L2 and L3.
            Assert.Equal("L2,L3", Codes(new genfunction().getreferral(loSession, "")));
        }

        [Fact]
        public void getreferral_says_when_there_is_no_referral()
        {
            Referrals();
            var loSession = moDb.Session();
            // An unknown referrer returns null, not an empty table.
            Assert.Null(new genfunction().getreferral(loSession, "R9"));
            Assert.Equal("No referral data available", loSession.gcErrormessage);
        }

        [Fact]
        public void OTPNonConfSqOffsave_writes_the_margin_lines_of_the_open_positions_and_loads_them_on_the_server()
        {
            // Exchange codes for firm 1 are seeded; the call passes exchange NSE and segment "C".
            moDb.Execute("DELETE FROM br_stockfile; DELETE FROM stock_exchange_code; INSERT INTO stock_exchange_code VALUES ('1','C','NSE'), ('1','F','NFO')");
            // Positions of +10, 0 and -4; the zero position must produce no line.
            string lcXml = WriteXml("BRANCH,ISINCODE,SECID,POSNQTY:n", new object[] { "B1", "INE001", "S1", 10.0 }, new object[] { "B2", "INE002", "S2", 0.0 },
                                    new object[] { "B3", "INE003", "S3", -4.0 });
            var loSession = moDb.Session();
            loSession.gcOracledmpdir = DatabaseFixture.NewFolder();
            string lcFolder = DatabaseFixture.NewFolder();

            // Book type "07" is accepted; "01" is refused in the next test.
            Assert.Equal("OK", new genfunction().OTPNonConfSqOffsave(loSession, lcXml, lcFolder, "E", new DateTime(2024, 6, 3), 11, "NSE", "MARGIN", "07", 5, "C"));

            // Exactly one file whose name ends in OTP_SQ_MARGIN.TXT is expected in the output
            // folder.
            string[] laLines = File.ReadAllLines(Directory.GetFiles(lcFolder, "*OTP_SQ_MARGIN.TXT").Single());
            // A positive quantity is written as DR and a negative one as CR with its absolute
            // value, so -4 becomes 4. The date 2024-06-03 appears as 03062024, and the last, empty
            // element shows an empty line after the final record.
            Assert.Equal(new[] { "MAR|NSE|07|5|B1|NSE|DR|INE001|DR|00000000000000000000|0000000000000000|DC|||10|20||0||S1|0|11||0|0|03062024|0||03062024|",
                                 "MAR|NSE|07|5|B3|NSE|CR|INE003|CR|00000000000000000000|0000000000000000|DC|||4|20||0||S3|0|11||0|0|03062024|0||03062024|", "" }, laLines);
            // Loaded lines keep their line_no order; field 7 of each line is DR or CR, and
            // quantity has three decimals.
            Assert.Equal("B1:DR:10.000|B3:CR:4.000", moDb.Scalar("SELECT string_agg(branch_code || ':' || split_part(line_text, '|', 7) || ':' || quantity, '|' "
                + "ORDER BY line_no) FROM br_stockfile WHERE firmnumber = '1' AND exchange_code = 'NSE' AND booktype_code = '07' AND settlement = 5"));
        }

        [Fact]
        public void OTPNonConfSqOffsave_takes_only_the_default_and_client_position_book()
        {
            var loSession = moDb.Session();
            // Book type "01" is refused with a message.
            Assert.Null(new genfunction().OTPNonConfSqOffsave(loSession, WriteXml("POSNQTY:n", new object[] { 1.0 }), DatabaseFixture.NewFolder(), "E", DateTime.Today, 11, "NSE", "MARGIN", "01", 5, "C"));
            Assert.Equal("Only default and client position allowed to insert", loSession.gcErrormessage);
        }

        /// <summary>
        /// Builds the POA stock XML; one column name comes from EmbeddedAssets.StringTable. With
        /// tlPoa false, the toqty column and the eleventh value of each row are dropped, so one
        /// PoaLine fits both layouts.
        /// </summary>
        private static string PoaXml(bool tlPoa, params object[][] taRows)
        {
            // pono, orderref, warecode, catcode, stockcode: client, reference, DP id, DP client id, ISIN
            string lcColumns = "pono,pordno,ordtype,stockcode,oskzeile," + EmbeddedAssets.StringTable.GetString(122577) + ",warecode,catcode,potrandate:d,ordqty:n,"
                + (tlPoa ? "toqty:n," : "") + "rate:n,vatper:n,strtype,csttax:n,discount:n,netvalue:n";
            return WriteXml(lcColumns, taRows.Select(r => (tlPoa ? r : r.Take(10).Concat(r.Skip(11))).ToArray()).ToArray());
        }

        /// <summary>
        /// Values follow the PoaXml column order: quantity fills both ordqty and toqty, vatper 20
        /// becomes haircut_per, csttax 90 becomes rate_bf, and netvalue is qty * rate - 5; for
        /// example, 10 * 100 - 5 = 995.
        /// </summary>
        private static object[] PoaLine(string tcClient, string tcRef, string tcIsin, double tnQty, double tnRate)
            => new object[] { tcClient, "PO1", "B", tcIsin, "1", tcRef, "DP1", "DPC1", new DateTime(2024, 6, 3), tnQty, tnQty, tnRate, 20.0, "FREE", 90.0, 5.0, tnQty * tnRate - 5 };

        /// <summary>
        /// The caller appends the table name and any WHERE clause; lines are joined in orderref
        /// order.
        /// </summary>
        private const string mcStock = "SELECT string_agg(trim(client_code) || ':' || trim(orderref) || ':' || trim(isin_code) || ':' || quantity || ':' || rate || ':' "
            + "|| haircut_per || ':' || stock_type || ':' || rate_bf || ':' || net_value || ':' || trim(dpid) || ':' || trim(dp_clientid), '|' ORDER BY orderref) FROM ";

        [Fact]
        public void updatepoanonpoastock_merges_the_poa_lines_into_the_poa_stock_and_takes_them_out_of_the_non_poa_stock()
        {
            // Firm 1 already holds R1 with quantity 1, and firm 2 holds the same key with 7, which
            // must not change; R2 is in non-POA stock and in the file, while R3 is only in non-POA
            // stock.
            moDb.Execute("DELETE FROM poa_stock; DELETE FROM nonpoa_stock;"
                + "INSERT INTO poa_stock (firmnumber, client_code, orderref, dpid, dp_clientid, isin_code, trandate, quantity, rate) VALUES "
                + "('1','C1','R1','DP1','DPC1','INE001',DATE '2024-06-03',1,1), ('2','C1','R1','DP1','DPC1','INE001',DATE '2024-06-03',7,7);"
                + "INSERT INTO nonpoa_stock (firmnumber, client_code, orderref, dpid, dp_clientid, isin_code, trandate, quantity) VALUES "
                + "('1','C1','R2','DP1','DPC1','INE002',DATE '2024-06-03',4), ('1','C1','R3','DP1','DPC1','INE003',DATE '2024-06-03',6)");
            string lcXml = PoaXml(true, PoaLine("C1", "R1", "INE001", 10, 100), PoaLine("C1", "R2", "INE002", 4, 50));

            // "Y" selects the POA layout and target; success returns "OK:".
            Assert.Equal("OK:", new genfunction().updatepoanonpoastock(moDb.Session(), lcXml, "Y", new DateTime(2024, 6, 3)));

            // R1 is updated to 10 at 100 and R2 is added with 4 * 50 - 5 = 195.
            Assert.Equal("C1:R1:INE001:10.000:100.0000:20:FREE:90.0000:995.00:DP1:DPC1|C1:R2:INE002:4.000:50.0000:20:FREE:90.0000:195.00:DP1:DPC1",
                         moDb.Scalar(mcStock + "poa_stock WHERE firmnumber = '1'"));
            // R2 leaves the non-POA stock, while R3, which is absent from the file, stays.
            Assert.Equal("C1:R3:INE003", moDb.Scalar("SELECT string_agg(trim(client_code) || ':' || trim(orderref) || ':' || trim(isin_code), '|') FROM nonpoa_stock"));
            Assert.Equal(7m, moDb.Scalar("SELECT quantity FROM poa_stock WHERE firmnumber = '2'"));
        }

        [Fact]
        public void updatepoanonpoastock_moves_non_poa_lines_out_of_the_poa_stock()
        {
            moDb.Execute("DELETE FROM poa_stock; DELETE FROM nonpoa_stock;"
                + "INSERT INTO poa_stock (firmnumber, client_code, orderref, dpid, dp_clientid, isin_code, trandate, quantity) VALUES "
                + "('1','C1','R1','DP1','DPC1','INE001',DATE '2024-06-03',1), ('1','C1','R2','DP1','DPC1','INE002',DATE '2024-06-03',2)");

            // "D" with the layout that has no toqty moves R1 into non-POA stock at quantity 3; R2
            // is absent from the file and stays in POA stock.
            Assert.Equal("OK:", new genfunction().updatepoanonpoastock(moDb.Session(), PoaXml(false, PoaLine("C1", "R1", "INE001", 3, 10)), "D", new DateTime(2024, 6, 3)));

            Assert.Equal("C1:R1:INE001:3.000:10.0000:20:FREE:90.0000:25.00:DP1:DPC1", moDb.Scalar(mcStock + "nonpoa_stock"));
            Assert.Equal("R2", moDb.Scalar("SELECT string_agg(trim(orderref), '|') FROM poa_stock"));
        }

        [Fact]
        public void updatepoanonpoastock_keeps_the_fraction_of_the_rate_bf()
        {
            moDb.Execute("DELETE FROM poa_stock; DELETE FROM nonpoa_stock");
            object[] laLine = PoaLine("C1", "R1", "INE001", 3, 10);
            // Index 14 is the csttax value, which is stored as rate_bf.
            laLine[14] = 90.25;
            Assert.Equal("OK:", new genfunction().updatepoanonpoastock(moDb.Session(), PoaXml(true, laLine), "Y", new DateTime(2024, 6, 3)));
            // The fraction must survive as 90.25 rather than being rounded.
            Assert.Equal(90.25m, moDb.Scalar("SELECT rate_bf FROM poa_stock"));
        }

        [Fact]
        public void updatepoanonpoastock_without_an_open_connection_says_so()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().updatepoanonpoastock(loSession, "poa.xml", "Y", DateTime.Today));
            // This method uses different wording from UpdatePoaMarginshortfall for the same case.
            Assert.Equal("Connection Not Open", loSession.gcErrormessage);
        }

        [Fact]
        public void updatepoanonpoastock_says_when_the_file_is_missing()
        {
            var loSession = moDb.Session();
            Assert.Null(new genfunction().updatepoanonpoastock(loSession, "/nonexistent/poa.xml", "Y", DateTime.Today));
            // A missing input file returns null with its path in the message.
            Assert.Equal("File /nonexistent/poa.xml not Found", loSession.gcErrormessage);
        }

        /// <summary>
        /// Seeds clients C1 (branch B1) and C2 (branch B2), with B1 and B3 sharing family F1. C1
        /// has R1 (the valid line), R2 (dated after the 3rd), R3 (zero quantity) and R4 (another DP
        /// account); C2 has R5. Non-POA stock gets a copy, and poa_stock_audit holds one 'D' record
        /// for C1/R1/INE001.
        /// </summary>
        private void PoaStock()
        {
            moDb.Execute("DELETE FROM client_master; DELETE FROM t_branch; DELETE FROM poa_stock; DELETE FROM nonpoa_stock; DELETE FROM poa_stock_audit;"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, pan_no) VALUES ('1','C1','Client one','B1','PAN1'), ('1','C2','Client two','B2','PAN2');"
                + "INSERT INTO t_branch (branchcode, familycode) VALUES ('B1','F1'), ('B2','F2'), ('B3','F1');"
                + "INSERT INTO poa_stock (firmnumber, client_code, orderref, dpid, dp_clientid, isin_code, trandate, quantity, rate, rate_bf, haircut_per, haircut_amt, net_value, stock_type) VALUES "
                + "('1','C1','R1','DP1','DPC1','INE001',DATE '2024-06-01',10,100,90,20,200,800,'FREE'),"
                + "('1','C1','R2','DP1','DPC1','INE002',DATE '2024-06-05',5,10,10,0,0,50,'FREE'),"
                + "('1','C1','R3','DP1','DPC1','INE003',DATE '2024-06-01',0,10,10,0,0,0,'FREE'),"
                + "('1','C1','R4','DP9','DPC9','INE004',DATE '2024-06-01',3,10,10,0,0,30,'PLEDGED'),"
                + "('1','C2','R5','DP2','DPC2','INE001',DATE '2024-06-01',2,100,100,0,0,200,'PLEDGED');"
                + "INSERT INTO nonpoa_stock SELECT * FROM poa_stock;"
                + "INSERT INTO poa_stock_audit VALUES ('D','1','C1','INE001',DATE '2024-06-01','R1','ADMIN',DATE '2024-06-02')");
        }

        /// <summary>
        /// Client code and order ref are trimmed because the columns come back padded.
        /// </summary>
        private static string Stock(DataTable toTable) => string.Join("|", toTable.Rows.Cast<DataRow>().Select(r => ((string)r["CLIENT_CODE"]).Trim() + ":" + ((string)r["ORDERREF"]).Trim()));

        [Fact]
        public void getpoanonpoastock_gives_the_poa_stock_of_the_client_account_up_to_the_date()
        {
            PoaStock();
            DataTable loTable = new genfunction().getpoanonpoastock(moDb.Session(), "C1", "DP1", "DPC1", "Y", new DateTime(2024, 6, 3), 0);

            // R2 is dated after the date passed, R3 has no quantity and R4 is in account DP9/DPC9,
            // so only R1 remains.
            Assert.Equal("C1:R1", Stock(loTable));
            DataRow loRow = loTable.Rows[0];
            // The holding date comes back as DD-MON-YYYY; the name and branch come from
            // client_master.
            Assert.Equal("Y|Client one|B1|01-JUN-2024", loRow["POAFLAG"] + "|" + loRow["CLIENT_NAME"] + "|" + loRow["BRANCHCODE"] + "|" + loRow["HOLDING_DATE"]);
            // For R1: market value 10 * 100 = 1000; value change (100 - 90) * 10 = 100; free value
            // equals its net value 800 as the line is FREE; free quantity is 10.
            Assert.Equal(new object[] { 1000m, 100m, 0m, 800m, 10m }, new[] { "MARKET_VALUE", "VALUE_CHANGE", "PLEDGED_VALUE", "FREE_VALUE", "FREE_QTY" }.Select(c => loRow[c]));
        }

        [Fact]
        public void getpoanonpoastock_picks_up_the_non_poa_stock_not_yet_audited_or_of_the_client_account()
        {
            PoaStock();
            // With flag "D", no account and 1 as the last argument, R1 drops out through its audit
            // record, leaving R4 and R5.
            Assert.Equal("C1:R4|C2:R5", Stock(new genfunction().getpoanonpoastock(moDb.Session(), "", "", "", "D", new DateTime(2024, 6, 3), 1)));
            // Naming account C2/DP2/DPC2 narrows the result to R5.
            Assert.Equal("C2:R5", Stock(new genfunction().getpoanonpoastock(moDb.Session(), "C2", "DP2", "DPC2", "D", new DateTime(2024, 6, 3), 0)));
        }

        [Fact]
        public void getpoanonpoastock_keeps_a_sub_ho_login_to_the_branches_of_its_family()
        {
            PoaStock();
            var loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "B3", "" };
            // With the family filter, B3 brings in every branch of family F1, including B1, so
            // C1's R1 and R4 appear but not C2.
            Assert.Equal("C1:R1|C1:R4", Stock(new genfunction().getpoanonpoastock(loSession, "", "", "", "Y", new DateTime(2024, 6, 3), 1)));
            loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "B3", "B2", "" };
            // Adding B2 to the list also brings in C2's R5.
            Assert.Equal("C1:R1|C1:R4|C2:R5", Stock(new genfunction().getpoanonpoastock(loSession, "", "", "", "Y", new DateTime(2024, 6, 3), 1)));
        }

        [Fact]
        public void getpoanonpoastock_keeps_a_sub_ho_login_to_the_branches_of_its_introducer()
        {
            PoaStock();
            // Introducer I1 covers B1 and B3 and I2 covers B2; relationship managers are split
            // differently, so a result that follows them would include R5.
            moDb.Execute("UPDATE t_branch SET introducercode = CASE branchcode WHEN 'B2' THEN 'I2' ELSE 'I1' END, relationshipmgrcode = CASE branchcode WHEN 'B1' THEN 'M1' ELSE 'M2' END");
            var loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnIntroducerfilter = 1;
            loSession.gaSubbranchcode = new[] { "B3", "" };
            // Only B1 shares introducer I1 with B3, so only C1's lines appear.
            Assert.Equal("C1:R1|C1:R4", Stock(new genfunction().getpoanonpoastock(loSession, "", "", "", "Y", new DateTime(2024, 6, 3), 1)));
        }

        [Fact]
        public void getpoanonpoastock_for_a_sub_ho_login_whose_list_has_no_empty_entry_or_no_entry()
        {
            PoaStock();
            var loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new[] { "B3" };
            // A list without the trailing empty entry gives the same rows.
            Assert.Equal("C1:R1|C1:R4", Stock(new genfunction().getpoanonpoastock(loSession, "", "", "", "Y", new DateTime(2024, 6, 3), 1)));

            loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchcode = new string[0];
            // An empty branch list makes the query fail; the method returns null with a system
            // exception message and leaves gcConn null.
            Assert.Null(new genfunction().getpoanonpoastock(loSession, "", "", "", "Y", new DateTime(2024, 6, 3), 1));
            Assert.StartsWith("System Exception :-", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        [Fact]
        public void getpoanonpoastock_refuses_an_unknown_poa_flag_and_a_missing_account()
        {
            var loSession = moDb.Session();
            // Only "Y" and "D" are expected as POA flags; "N" is refused.
            Assert.Null(new genfunction().getpoanonpoastock(loSession, "C1", "DP1", "DPC1", "N", DateTime.Today, 0));
            Assert.Equal("POA Flag is Not Valid.Unable to Proceed...", loSession.gcErrormessage);
            loSession = moDb.Session();
            // An empty DP id is refused before any query runs.
            Assert.Null(new genfunction().getpoanonpoastock(loSession, "C1", "", "DPC1", "Y", DateTime.Today, 0));
            Assert.Equal("DpId or DpCode is Not Valid.Unable to Proceed...", loSession.gcErrormessage);
        }
    }
}
