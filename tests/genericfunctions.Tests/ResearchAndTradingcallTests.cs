/*
 * Tests the circular, research and trading-call methods of genfunction against the shared database
 * fixture. Each test clears and reseeds the tables it reads with moDb.Execute and takes a fresh
 * session from moDb.Session(). It then calls one method and checks the returned table or file name
 * together with the text left in gcErrormessage. Download tests pass a folder from
 * DatabaseFixture.NewFolder and read the bytes back through Path.Combine with the returned name,
 * so that name has to be relative to the folder. Failing calls are checked by a null result plus
 * an exact or leading message.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    /// <summary>
    /// Membership in the "db" collection makes xUnit run these tests one after another with the
    /// other classes in it. This matters because every test deletes and reseeds tables the classes
    /// share.
    /// </summary>
    [Collection("db")]
    public class ResearchAndTradingcallTests
    {
        private readonly DatabaseFixture moDb;
        /// <summary>
        /// xUnit hands the collection's one DatabaseFixture to each test class, so the database and
        /// its schema are shared rather than rebuilt per test.
        /// </summary>
        public ResearchAndTradingcallTests(DatabaseFixture toDb) { moDb = toDb; }

        [Fact]
        public void Circulars_lists_the_active_ones_and_downloads_one_into_the_folder()
        {
            // Seeds three circulars. The last column is '1' for C1 and C2 and '0' for C3. Only C1
            // carries a stored document, and its bytea literal is the same three bytes the
            // download check reads back.
            moDb.Execute("DELETE FROM ucidatabase1.customized_circular;"
                + "INSERT INTO ucidatabase1.customized_circular VALUES ('C1','NSE','CASH','NSE/1','c1.pdf','\\x255044'::bytea,'1'),"
                + "('C2','BSE','FO','BSE/2','c2.pdf',NULL,'1'),('C3','MCX','COMM','MCX/3','c3.pdf',NULL,'0')");
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getCirculardetails(1, loSession);
            // Ids are sorted before comparing, so only membership is checked, not the query's row
            // order. C3, whose last column is '0', must not be returned.
            Assert.Equal(new[] { "C1", "C2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["CIRCULAR_ID"]).OrderBy(x => x));
            // The message is an exact text ending in the number of rows returned, two here.
            Assert.Equal("Rows returned :2", loSession.gcErrormessage);

            string lcFolder = DatabaseFixture.NewFolder();
            // A second session is used, so the download's message can't be confused with the one
            // left by the listing.
            string lcPath = new genfunction().getCirculardownload(moDb.Session(), "C1", lcFolder, "circular.pdf");
            // The result is relative: an ADMIN subfolder and the requested name joined by a
            // backslash. The next assertion resolves it against the folder that was passed in.
            Assert.Equal("ADMIN\\circular.pdf", lcPath);
            Assert.Equal(new byte[] { 0x25, 0x50, 0x44 }, File.ReadAllBytes(Path.Combine(lcFolder, lcPath)));
        }

        [Fact]
        public void Circular_downloaded_over_a_longer_file_leaves_only_the_stored_document()
        {
            // The first stored document is seven bytes long, so a later two-byte download to the
            // same name shows whether stale tail bytes remain.
            moDb.Execute("DELETE FROM ucidatabase1.customized_circular;"
                + "INSERT INTO ucidatabase1.customized_circular VALUES ('C1','NSE','CASH','NSE/1','c1.pdf','\\x25504425504425'::bytea,'1')");
            string lcFolder = DatabaseFixture.NewFolder();
            new genfunction().getCirculardownload(moDb.Session(), "C1", lcFolder, "circular.pdf");
            // Between the two downloads to the same folder and name, this replaces the document of
            // every circular, which here is only C1.
            moDb.Execute("UPDATE ucidatabase1.customized_circular SET pdf_file_source = '\\x0102'::bytea");

            string lcPath = new genfunction().getCirculardownload(moDb.Session(), "C1", lcFolder, "circular.pdf");

            // Exactly two bytes must come back. Writing them over the old seven-byte file without
            // truncating it would leave five extra bytes and fail this check.
            Assert.Equal(new byte[] { 0x01, 0x02 }, File.ReadAllBytes(Path.Combine(lcFolder, lcPath)));
        }

        [Fact]
        public void Circular_download_refuses_an_unknown_circular_and_a_name_leaving_the_folder()
        {
            moDb.Execute("DELETE FROM ucidatabase1.customized_circular;"
                + "INSERT INTO ucidatabase1.customized_circular VALUES ('C1','NSE','CASH','NSE/1','c1.pdf','\\x01'::bytea,'1')");
            var loSession = moDb.Session();
            // C9 is not seeded, so the call returns null and sets the generic message instead of
            // writing a file.
            Assert.Null(new genfunction().getCirculardownload(loSession, "C9", DatabaseFixture.NewFolder(), "x.pdf"));
            Assert.Equal("Internal Error Occurred!", loSession.gcErrormessage);

            string lcFolder = DatabaseFixture.NewFolder();
            loSession = moDb.Session();
            // The requested name climbs out of the target folder with relative segments. Even for
            // an existing circular, the result is null with the same generic message.
            Assert.Null(new genfunction().getCirculardownload(loSession, "C1", lcFolder, "../../../outside.pdf"));
            Assert.Equal("Internal Error Occurred!", loSession.gcErrormessage);
            // Only the folder's parent is checked for the file, so the refusal has to happen
            // before anything is written there.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(lcFolder), "outside.pdf")));
        }

        [Fact]
        public void Research_document_is_written_under_the_scrip_and_time_name()
        {
            // One report R1 is seeded for scrip INFY with a three-byte document. R2 is not seeded,
            // for the failing call at the end.
            moDb.Execute("DELETE FROM ucidatabase1.customized_research_report;"
                + "INSERT INTO ucidatabase1.customized_research_report VALUES ('R1','INFY',0,'\\x0a0b0c'::bytea)");
            string lcFolder = DatabaseFixture.NewFolder();
            string lcName = new genfunction().getResearchdetdownload(moDb.Session(), "INFY", "R1", lcFolder);

            // The returned name has the scrip folder, a middle part and the report id with .pdf,
            // separated by backslashes. The middle part is not fixed here; it only has to contain
            // no colon.
            Assert.StartsWith("INFY\\", lcName);
            Assert.EndsWith("\\R1.pdf", lcName);
            Assert.DoesNotContain(":", lcName);
            Assert.Equal(new byte[] { 0x0a, 0x0b, 0x0c }, File.ReadAllBytes(Path.Combine(lcFolder, lcName)));

            var loSession = moDb.Session();
            // The same scrip and folder with an unseeded report id gives null and the generic
            // message.
            Assert.Null(new genfunction().getResearchdetdownload(loSession, "INFY", "R2", lcFolder));
            Assert.Equal("Internal Error Occurred!", loSession.gcErrormessage);
        }

        [Fact]
        public void Research_details_on_a_closed_connection_give_null_and_the_message()
        {
            var loSession = moDb.Session();
            // Closing the session's connection before the call drives the failure path. The
            // expected message names Fetchcircular_data, and the test pins that exact text.
            loSession.gcConn.Close();
            Assert.Null(new genfunction().getResearchdetails(loSession));
            Assert.Equal("DB Error occurred while calling the Fetchcircular_data", loSession.gcErrormessage);
        }

        private void TradingCalls()
        {
            // Seeds analysts U1 and U2 under research authority, with U1 in segment F&O and U2 in
            // CURRENCY. It also adds one internal scrip row mapping TCS/EQ to subheading SH9. The
            // five calls are dated relative to sysdate(), so the expectations don't age as the
            // calendar moves.
            moDb.Execute("DELETE FROM rsrctradingcall.rs_tradingcall_new; DELETE FROM rsrctradingcall.rs_research_authority;"
                + "DELETE FROM researchdb.rs_users_segment; DELETE FROM rsrctradingcall.rs_scrip_internal;"
                + "INSERT INTO rsrctradingcall.rs_research_authority VALUES ('1','AN1','U1',NULL),('1','AN2','U2',NULL);"
                + "INSERT INTO researchdb.rs_users_segment VALUES ('1','AN1','U1','F&O',NULL),('1','AN2','U2','CURRENCY',NULL);"
                + "INSERT INTO rsrctradingcall.rs_scrip_internal VALUES ('1','TCS','EQ','SH9','ISS1');"
                // 101: cash call (series NA) by an authorised analyst; 102: equity call, also found through the scrip list
                + "INSERT INTO rsrctradingcall.rs_tradingcall_new VALUES "
                + "('1','SH1','INFY','NA','Buy Infosys',101,sysdate()-2,sysdate()-2,5,NULL,NULL,1,'U1'),"
                + "('1','SH1','TCS','EQ','Buy TCS',102,sysdate()-1,sysdate()-1,5,NULL,NULL,NULL,'U1'),"
                // not listed: too old, not released (resconfirm 3), analyst without a CAPITAL/F&O segment
                + "('1','SH1','SBIN','NA','Old call',103,sysdate()-40,sysdate()-40,5,NULL,NULL,NULL,'U1'),"
                + "('1','SH1','SBIN','NA','Draft call',104,sysdate()-1,sysdate()-1,3,NULL,NULL,NULL,'U1'),"
                + "('1','SH1','SBIN','NA','Other desk',105,sysdate()-1,sysdate()-1,5,NULL,NULL,NULL,'U2')");
        }

        [Fact]
        public void Trading_calls_of_the_last_month_released_by_authorised_analysts()
        {
            TradingCalls();
            var loSession = moDb.Session();
            // gcResearchDB names the schema holding rs_users_segment. It has to match researchdb,
            // where the setup inserts the segments.
            loSession.gcResearchDB = "researchdb";
            DataTable loTable = new genfunction().getTradingcalldetails(loSession);

            // newest first; the equity call comes both as written and through the scrip list
            var laRows = loTable.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["RESEARCHID"]) + "/" + r["SUBHEADING_ID"]).ToList();
            // Both 102 rows come from one call with one timestamp, so their order relative to each
            // other is not fixed and they are sorted first. The two-day-old 101 must follow them.
            // For example, 102/SH9, 102/SH1, 101/SH1 becomes 102/SH1, 102/SH9, 101/SH1.
            Assert.Equal(new[] { "102/SH1", "102/SH9", "101/SH1" }, laRows.Take(2).OrderBy(x => x).Concat(laRows.Skip(2)));
            DataRow loInfy = loTable.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["RESEARCHID"]) == 101);
            // Call 101 was seeded with 5 in the column after its dates and with the only non-null
            // value in the column before the analyst. The method reports these as this status and
            // as Yes in HLDORDER.
            Assert.Equal("Pending For Supervisor Release", loInfy["STATUS"]);
            Assert.Equal("Yes", loInfy["HLDORDER"]);
            // ISSUEDATE is text in dd/MM/yyyy, and here it is two days before today, matching
            // sysdate()-2 in the seed.
            Assert.Equal(DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy"), loInfy["ISSUEDATE"]);
            // The count is three because the equity call is counted twice.
            Assert.Equal("Number of records in getTradingcalldetails : 3", loSession.gcErrormessage);
        }

        [Fact]
        public void Trading_calls_on_a_closed_connection_give_null_and_the_message()
        {
            var loSession = moDb.Session();
            loSession.gcConn.Close();
            // Only the start of the message is pinned, so whatever follows it may vary.
            Assert.Null(new genfunction().getTradingcalldetails(loSession));
            Assert.StartsWith("Database connection not established", loSession.gcErrormessage);
        }

        [Fact]
        public void Trading_call_jobs_on_a_closed_connection_after_a_cleared_adapter_give_null_and_the_message()
        {
            // The session goes through DatabaseFixture.Closed and then has moDataadapter set to
            // null. The expected outcome is still null with the connection message.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().getTradingcalldetails(loSession));
            Assert.StartsWith("Database connection not established", loSession.gcErrormessage);

            // Each method gets its own freshly prepared session, so the message checked is the one
            // this call set.
            loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().getTradingcalldetdownload(loSession, "TCS", "102", DatabaseFixture.NewFolder()));
            Assert.StartsWith("Database connection not established", loSession.gcErrormessage);
        }

        [Fact]
        public void Trading_call_document_is_written_with_its_document_type()
        {
            // Seeds one uploaded document for TCS call 102, with type pdf and two bytes. No other
            // call has an upload.
            moDb.Execute("DELETE FROM rsrctradingcall.rs_document_upload_tbl;"
                + "INSERT INTO rsrctradingcall.rs_document_upload_tbl VALUES ('1','TCS','102','tcs.pdf','tcs_local.pdf','pdf','\\x0102'::bytea)");
            string lcFolder = DatabaseFixture.NewFolder();
            string lcFile = new genfunction().getTradingcalldetdownload(moDb.Session(), "TCS", "102", lcFolder);

            // The name starts with the scrip and an underscore and ends with the stored document
            // type as its extension. The part between them only has to be free of colons.
            Assert.StartsWith("TCS_", lcFile);
            Assert.EndsWith(".pdf", lcFile);
            Assert.DoesNotContain(":", lcFile);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(lcFolder, lcFile)));

            var loSession = moDb.Session();
            // Call 999 has no upload, which gives null and this exact message, trailing space
            // included.
            Assert.Null(new genfunction().getTradingcalldetdownload(loSession, "TCS", "999", lcFolder));
            Assert.Equal("No data exist. ", loSession.gcErrormessage);
        }
    }
}
