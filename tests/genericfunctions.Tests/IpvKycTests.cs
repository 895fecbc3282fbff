/*
 * Tests four KYC and in-person verification routines on the shared database. getIpvDetails reports
 * a period's agreements with their IPV stage. UpdateIpvDetails records a checker's decision and
 * copies KYC details into several tables. getIPVDocumnetdownload writes stored documents into a
 * folder. CkycStatusUpdate loads CKYC numbers and statuses from pipe-separated files into the
 * policy table. Each group's helper (Agreements, PendingIpv, Policies) clears and refills its
 * tables, and results are read back through moDb.Scalar or Rows. Failure tests close the
 * connection, clear the adapter or feed bad input, then check gcErrormessage; some match it
 * against the source line that SourceLine finds.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 4: KYC and in-person verification (getIpvDetails, UpdateIpvDetails, getIPVDocumnetdownload, CkycStatusUpdate).
    [Collection("db")]
    public class IpvKycTests
    {
        private readonly DatabaseFixture moDb;
        public IpvKycTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Treats the query as one column x and joins its values with "|" in sorted order, so
        /// asserts do not depend on row order.
        /// </summary>
        private string Rows(string tcSql) => Convert.ToString(moDb.Scalar("SELECT string_agg(x, '|' ORDER BY x) FROM (" + tcSql + ") q(x)"));

        // the number of the first line of a job's source file that holds tcText, as its error message should name it
        private static int SourceLine(string tcFile, string tcText) => Array.FindIndex(File.ReadAllLines(DatabaseFixture.FindRepoFile(tcFile)), l => l.Contains(tcText)) + 1;

        // ---- getIpvDetails ----
        // its head office signs in as "HOB"; "H..." ids are its sub-HO logins
        private Ldcommon.ldclasslibrary HeadOffice()
        {
            var loSession = moDb.Session();
            loSession.gcBranchid = "HOB";
            return loSession;
        }

        private void Agreements()
        {
            // In the April range only AG001 and AG002 should remain: AG003 is dated June, AG004
            // carries 'Y' in its last column, and AG005 belongs to firm 2. Only C000000001 has an
            // IPV row.
            moDb.Execute("DELETE FROM client_agreement; DELETE FROM client_registration; DELETE FROM kra_awl_ipv; "
                + "INSERT INTO client_registration (firm_number, cr_code, cr_name, cr_branch_code) VALUES "
                + "('1','C000000001','Asha Rao','B101'), ('1','C000000002','Ravi Iyer','B102'), ('2','C000000001','Other firm','B101'); "
                + "INSERT INTO client_agreement VALUES ('1','C000000001','AG002',DATE '2024-04-10','00','NEW','N'), "
                + "('1','C000000002','AG001',DATE '2024-04-20','01','NEW','N'), ('1','C000000002','AG003',DATE '2024-06-01','00','MODIFY','N'), "
                + "('1','C000000001','AG004',DATE '2024-04-12','00','NEW','Y'), ('2','C000000001','AG005',DATE '2024-04-15','00','NEW','N'); "
                + "INSERT INTO kra_awl_ipv (firm_number, slcd_glsl_clcd, ipv_entrydate, ipv_name, ipv_yn) VALUES ('1','C000000001',DATE '2024-04-11','Kiran','Y')");
        }

        [Fact]
        public void getIpvDetails_lists_the_firms_agreements_of_the_period_with_their_ipv()
        {
            Agreements();
            DataTable loTable = new genfunction().getIpvDetails(HeadOffice(), new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL");
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().getIpvDetails(HeadOffice(), new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL"))));

            // Rows are in agreement-number order. AG001 has status 01 and no IPV row, giving
            // APPROVED and IPV NOT DONE; AG002 has status 00 and an IPV row, giving PENDING and
            // AWAITING CHECKER.
            Assert.Equal(new[] { "AG001:C000000002:Ravi Iyer:APPROVED:IPV NOT DONE", "AG002:C000000001:Asha Rao:PENDING:AWAITING CHECKER" },
                loTable.Rows.Cast<DataRow>().Select(r => r["AGREEMENT_NUMBER"] + ":" + r["CLIENT_CODE"] + ":" + r["CLIENT_NAME"] + ":" + r["AGREEMENT_STATUS_DESC"] + ":" + r["IPV_STAGE"]));
            Assert.Equal("Kiran", loTable.Rows[1]["IPV_NAME"]);
            // The due date is the agreement date plus 30 days: 10 April to 10 May.
            Assert.Equal(new DateTime(2024, 5, 10), loTable.Rows[1]["IPV_DUE_DATE"]);
        }

        [Fact]
        public void getIpvDetails_selects_one_client_and_one_status()
        {
            Agreements();
            // Only AG003 (status 00, 1 June) fits C000000002 and status 00; AG001 has status 01.
            DataTable loTable = new genfunction().getIpvDetails(HeadOffice(), new DateTime(2024, 4, 1), new DateTime(2024, 6, 30), "C000000002", "00");

            Assert.Equal("AG003", Assert.Single(loTable.Rows.Cast<DataRow>())["AGREEMENT_NUMBER"]);
        }

        [Fact]
        public void getIpvDetails_keeps_a_sub_ho_login_to_its_sub_branches_and_their_filter()
        {
            Agreements();
            // Allotment codes: C000000002 gets A1, and C000000001 gets A2.
            moDb.Execute("UPDATE client_registration SET cr_allotment_branch_code = CASE cr_code WHEN 'C000000002' THEN 'A1' ELSE 'A2' END");
            var loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = 1;
            // The list allows B101 only, so C000000001 and its AG002 remain.
            loSession.gaSubbranchho = new[] { "B101", "B109", "" };
            Assert.Equal("AG002", Assert.Single(new genfunction().getIpvDetails(loSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL").Rows.Cast<DataRow>())["AGREEMENT_NUMBER"]);

            loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            // Both branches pass the list, but with the family filter on, the allotment list A1/A3
            // keeps only C000000002 (A1), giving AG001.
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            loSession.gaSubbranchho = new[] { "B101", "B102", "" };
            loSession.gaSubbranchcode = new[] { "A1", "A3", "" };
            Assert.Equal("AG001", Assert.Single(new genfunction().getIpvDetails(loSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL").Rows.Cast<DataRow>())["AGREEMENT_NUMBER"]);
        }

        [Fact]
        public void getIpvDetails_closes_the_sub_branch_lists_without_a_trailing_empty_entry()
        {
            Agreements();
            moDb.Execute("UPDATE client_registration SET cr_allotment_branch_code = CASE cr_code WHEN 'C000000002' THEN 'A1' ELSE 'A2' END");
            var loSession = moDb.Session();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = loSession.gnFamilyfilter = 1;
            // The same lists without the trailing "" entry must select the same agreement.
            loSession.gaSubbranchho = new[] { "B101", "B102" };
            loSession.gaSubbranchcode = new[] { "A1", "A3" };

            Assert.Equal("AG001", Assert.Single(new genfunction().getIpvDetails(loSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL").Rows.Cast<DataRow>())["AGREEMENT_NUMBER"]);
        }

        [Fact]
        public void getIpvDetails_needs_an_open_connection()
        {
            var loSession = moDb.Session();
            loSession.gcConn.Close();

            // A closed connection returns null and sets the message below.
            Assert.Null(new genfunction().getIpvDetails(loSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL"));
            Assert.Equal("Database engine is not connected.", loSession.gcErrormessage);
        }

        [Fact]
        public void getIpvDetails_names_the_line_of_its_failed_query()
        {
            // a sub-HO login whose sub-branch list is empty gives no valid query
            var loSession = HeadOffice();
            loSession.gcBranchid = "H01";
            loSession.gnSubho = 1;
            // A sub-HO login with an empty list makes the query fail, so the message must end with
            // the line of the Fill call.
            loSession.gaSubbranchho = new string[0];

            Assert.Null(new genfunction().getIpvDetails(loSession, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "", "ALL"));
            // SourceLine returns 0 when the text is not in the file, so renaming that statement
            // breaks this assert.
            Assert.EndsWith("Line     :" + SourceLine("src/genfunction.IpvDetails.cs", "moDataadapter.Fill(loDatatable)"), loSession.gcErrormessage);
        }

        // ---- UpdateIpvDetails ----
        private void PendingIpv()
        {
            // Seeds one pending IPV with a row in each table UpdateIpvDetails touches. Ranges 02/B
            // and 03/C apply to any occupation ('*'); range 12/S applies to SERVICE only.
            moDb.Execute("DELETE FROM kra_awl_ipv; DELETE FROM kra_upload; DELETE FROM kra_awl_clientproof; DELETE FROM kra_advnbi; "
                + "DELETE FROM kra_client_income; DELETE FROM kra_income_range; DELETE FROM dmat_cmf_online; DELETE FROM dmat_cmf; "
                + "INSERT INTO kra_awl_ipv (firm_number, slcd_glsl_clcd, ipv_entrydate, ipv_name) VALUES ('1','C000000001',DATE '2024-05-02','Kiran'); "
                + "INSERT INTO kra_upload (firm_number, brokerclientcode) VALUES ('1','C000000001'); "
                + "INSERT INTO kra_awl_clientproof (dpai_dpid, slcd_glsl_clcd) VALUES ('1','C000000001'); "
                + "INSERT INTO kra_advnbi (firm_number, slcd_glsl_clcd) VALUES ('1','C000000001'); "
                + "INSERT INTO dmat_cmf_online (dpcm_dpai_dpid, slcd_glsl_clcd) VALUES ('1','C000000001'); "
                + "INSERT INTO dmat_cmf (dpcm_dpai_dpid, slcd_glsl_clcd) VALUES ('1','C000000001'); "
                + "INSERT INTO kra_income_range VALUES ('02','B',100001,500000,'*','Y'), ('03','C',500001,1000000,'*','Y'), ('12','S',100001,600000,'SERVICE','Y')");
        }

        /// <summary>
        /// The client, occupation, names, dates and checker details stay fixed; only the status,
        /// the KRA address flag and the income vary.
        /// </summary>
        private static string Update(Ldcommon.ldclasslibrary toSession, string tcStatus, string tcKraaddressipv, long tnIncome)
            => new genfunction().UpdateIpvDetails(toSession, "C000000001", "SERVICE", "01", tnIncome, "FEMALE", "MARRIED", "Suresh Rao", "Lata Rao",
                "01", "1", "2", "L", "Pune", new DateTime(2024, 5, 1), "RF77", "Checker1", "seen in person", new DateTime(2024, 5, 3), "10.0.0.7",
                tcStatus, new DateTime(2024, 5, 2), tcKraaddressipv);

        [Fact]
        public void UpdateIpvDetails_approves_the_ipv_and_carries_the_kyc_details_everywhere()
        {
            PendingIpv();
            // Status 01 with address flag "F" and income 550000: this falls in both 03/C and the
            // service range 12/S.
            Assert.Equal("Success", Update(moDb.Session(), "01", "F", 550000));

            Assert.Equal("Y:01:Checker1:seen in person:2024-05-03:10.0.0.7", moDb.Scalar("SELECT ipv_yn || ':' || ipv_status || ':' || ipv_checkername || ':' "
                + "|| ipv_checkerremarks || ':' || to_char(ipv_checkerdate, 'YYYY-MM-DD') || ':' || ipv_checkeripaddress FROM kra_awl_ipv"));
            // The upload row is flagged Y with upload status P.
            Assert.Equal("Y:P", moDb.Scalar("SELECT ipv_flag || ':' || upload_status FROM kra_upload"));
            Assert.Equal("F:MARRIED:SERVICE:Y", moDb.Scalar("SELECT clpf_proofofidentity || ':' || clpf_proofofaddress || ':' || clpf_proofofage || ':' || clpf_ipv_flag FROM kra_awl_clientproof"));
            // dmat_cmf records "IPV" as the modifier.
            Assert.Equal("Y:IPV", moDb.Scalar("SELECT dpcm_ipv_flag || ':' || dpcm_modifiedby FROM dmat_cmf"));
            Assert.Equal("Suresh Rao:Lata Rao:L:2024-05-01:RF77", moDb.Scalar("SELECT advnb_fathersousename || ':' || advnb_mothername || ':' || advnb_riskcategory || ':' "
                + "|| to_char(advnb_declarationdate, 'YYYY-MM-DD') || ':' || advnb_fhfhckycresponserefno FROM kra_advnbi"));
            // the service occupation's own range (12/S) before the general one
            Assert.Equal("Y:01:S:12:Lata Rao:Suresh Rao:F:M:Pune", moDb.Scalar("SELECT dpcm_ipv_flag || ':' || dpcm_kyc_status || ':' || dpcm_income || ':' || dpcm_annual_income || ':' "
                + "|| dpcm_mother_name || ':' || dpcm_father_name || ':' || dpcm_gender || ':' || dpcm_maritalstatus || ':' || dpcm_piis_plce FROM dmat_cmf_online"));
            // The income row keeps the full 550000 with risk category L.
            Assert.Equal("C000000001:2024:550000:L", moDb.Scalar("SELECT client_code || ':' || fin_year || ':' || annual_income || ':' || riskcategory FROM kra_client_income"));
        }

        [Fact]
        public void UpdateIpvDetails_updates_the_income_already_kept_for_the_year()
        {
            PendingIpv();
            // Gives the client a 2024 income row and a 2023 one, so the update must pick the right
            // year.
            moDb.Execute("INSERT INTO kra_client_income (slcd_glsl_clcd, client_code, firm_number, fin_year, annual_income) VALUES "
                + "('C000000001','C000000001','1','2024',90000), ('C000000001','C000000001','1','2023',80000)");
            Assert.Equal("Success", Update(moDb.Session(), "01", "F", 750000));

            // Only the 2024 row changes, to 750000; the 2023 row keeps 80000.
            Assert.Equal("2023:80000|2024:750000", Rows("SELECT fin_year || ':' || annual_income FROM kra_client_income"));
        }

        [Fact]
        public void UpdateIpvDetails_without_the_kra_address_only_marks_the_ipv_done()
        {
            PendingIpv();
            // Address flag "N": the IPV flags are set, but no income row is added and the advnbi
            // names stay null.
            Assert.Equal("Success", Update(moDb.Session(), "01", "N", 550000));

            Assert.Equal("Y:Y:Y", moDb.Scalar("SELECT (SELECT clpf_ipv_flag FROM kra_awl_clientproof) || ':' || (SELECT dpcm_ipv_flag FROM dmat_cmf_online) || ':' || (SELECT ipv_flag FROM kra_upload)"));
            Assert.Equal(0L, moDb.Scalar("SELECT COUNT(*) FROM kra_client_income"));
            Assert.Equal("-", moDb.Scalar("SELECT NVL(advnb_mothername, '-') FROM kra_advnbi"));
        }

        [Fact]
        public void UpdateIpvDetails_rejected_ipv_changes_only_the_ipv()
        {
            PendingIpv();
            // Status 02 records the rejection on the IPV row only; the other flags stay N.
            Assert.Equal("Success", Update(moDb.Session(), "02", "F", 550000));

            Assert.Equal("02", moDb.Scalar("SELECT ipv_status FROM kra_awl_ipv"));
            Assert.Equal("N:N", moDb.Scalar("SELECT (SELECT ipv_flag FROM kra_upload) || ':' || (SELECT dpcm_ipv_flag FROM dmat_cmf_online)"));
        }

        [Fact]
        public void UpdateIpvDetails_with_a_closed_connection_gives_null_and_the_message()
        {
            var loSession = moDb.Session();
            loSession.gcConn.Close();

            // With a closed connection the call returns null instead of "Success".
            Assert.Null(Update(loSession, "01", "F", 550000));
            Assert.StartsWith("Logerrorsource Server : ", loSession.gcErrormessage);
        }

        [Fact]
        public void UpdateIpvDetails_stores_names_and_remarks_holding_a_quote()
        {
            PendingIpv();
            // Names, place, checker name and remarks holding apostrophes must be stored exactly as
            // given.
            Assert.Equal("Success", new genfunction().UpdateIpvDetails(moDb.Session(), "C000000001", "SERVICE", "01", 550000, "FEMALE", "MARRIED", "Suresh D'Souza", "Lata D'Souza",
                "01", "1", "2", "L", "Bishop's Town", new DateTime(2024, 5, 1), "RF77", "O'Brien", "client's own photo", new DateTime(2024, 5, 3), "10.0.0.7",
                "01", new DateTime(2024, 5, 2), "F"));

            Assert.Equal("O'Brien:client's own photo", moDb.Scalar("SELECT ipv_checkername || ':' || ipv_checkerremarks FROM kra_awl_ipv"));
            Assert.Equal("Suresh D'Souza:Lata D'Souza:Bishop's Town", moDb.Scalar("SELECT advnb_fathersousename || ':' || advnb_mothername || ':' || advnb_declarationplace FROM kra_advnbi"));
            Assert.Equal("Lata D'Souza:Suresh D'Souza:Bishop's Town:S", moDb.Scalar("SELECT dpcm_mother_name || ':' || dpcm_father_name || ':' || dpcm_piis_plce || ':' || dpcm_income FROM dmat_cmf_online"));
        }

        [Fact]
        public void UpdateIpvDetails_after_a_cleared_adapter_still_succeeds()
        {
            PendingIpv();
            var loSession = moDb.Session();
            // With the session adapter cleared, the update must still succeed.
            loSession.moDataadapter = null;

            Assert.Equal("Success", Update(loSession, "02", "F", 550000));
            Assert.Equal("02", moDb.Scalar("SELECT ipv_status FROM kra_awl_ipv"));
        }

        // ---- getIPVDocumnetdownload ----
        [Fact]
        public void getIPVDocumnetdownload_writes_the_stored_documents_into_the_folder()
        {
            // Two requests for C1 are stored without a column list; the 3 May row must not be used
            // for a 2 May download.
            moDb.Execute("DELETE FROM dtodptransextdata; INSERT INTO dtodptransextdata VALUES "
                + "('1','C1',DATE '2024-05-02','01','\\x50414e'::bytea,'\\x2050484f544f20'::bytea,'\\x564944'::bytea,'\\x5031'::bytea,NULL), "
                + "('1','C1',DATE '2024-05-03','01','\\x58'::bytea,NULL,NULL,NULL,NULL)");
            string lcFolder = DatabaseFixture.NewFolder();

            // Each document file is named with the client code, "_", and the given name.
            string lcNames = new genfunction().getIPVDocumnetdownload(moDb.Session(), lcFolder, "C1", "ALL", new DateTime(2024, 5, 2),
                "pan.pdf", "photo.jpg", "video.mp4", "proof1.pdf", "proof2.pdf");

            // Names come in the order proof1, proof2, pan, photo, video, joined by commas; the
            // missing proof2 leaves an empty slot.
            Assert.Equal("C1_proof1.pdf,,C1_pan.pdf,C1_photo.jpg,C1_video.mp4", lcNames);
            Assert.Equal("PAN", File.ReadAllText(Path.Combine(lcFolder, "C1_pan.pdf")));
            Assert.Equal(" PHOTO ", File.ReadAllText(Path.Combine(lcFolder, "C1_photo.jpg")));
            Assert.Equal("VID", File.ReadAllText(Path.Combine(lcFolder, "C1_video.mp4")));
            Assert.Equal("P1", File.ReadAllText(Path.Combine(lcFolder, "C1_proof1.pdf")));
        }

        [Fact]
        public void getIPVDocumnetdownload_writes_each_document_as_stored()
        {
            moDb.Execute("DELETE FROM dtodptransextdata; INSERT INTO dtodptransextdata VALUES "
                + "('1','C1',DATE '2024-05-02','01','\\x20'::bytea,'\\x20ff20'::bytea,NULL,'\\x0a2031'::bytea,'\\x322020'::bytea)");
            string lcFolder = DatabaseFixture.NewFolder();

            // Status "01" picks the row; the missing video leaves the final slot empty.
            Assert.Equal("C1_proof1.pdf,C1_proof2.pdf,C1_pan.pdf,C1_photo.jpg,", new genfunction().getIPVDocumnetdownload(moDb.Session(), lcFolder, "C1", "01", new DateTime(2024, 5, 2),
                "pan.pdf", "photo.jpg", "video.mp4", "proof1.pdf", "proof2.pdf"));
            // Files must hold the stored bytes exactly, with nothing trimmed or converted.
            Assert.Equal(new byte[] { 0x20, 0xff, 0x20 }, File.ReadAllBytes(Path.Combine(lcFolder, "C1_photo.jpg")));
            Assert.Equal(new byte[] { 0x0a, 0x20, 0x31 }, File.ReadAllBytes(Path.Combine(lcFolder, "C1_proof1.pdf")));
            Assert.Equal(new byte[] { 0x32, 0x20, 0x20 }, File.ReadAllBytes(Path.Combine(lcFolder, "C1_proof2.pdf")));
        }

        [Fact]
        public void getIPVDocumnetdownload_after_a_cleared_adapter_gives_null_and_the_message()
        {
            // A closed session with a cleared adapter returns null and the message below.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;

            Assert.Null(new genfunction().getIPVDocumnetdownload(loSession, DatabaseFixture.NewFolder(), "C1", "ALL", new DateTime(2024, 5, 2), "a", "b", "c", "d", "e"));
            Assert.Equal("Database Connection Error", loSession.gcErrormessage);
        }

        [Fact]
        public void getIPVDocumnetdownload_names_the_line_where_a_document_could_not_be_written()
        {
            moDb.Execute("DELETE FROM dtodptransextdata; INSERT INTO dtodptransextdata (firmnumber, clientcode, rqstdate, status, pancopy) VALUES "
                + "('1','C1',DATE '2024-05-02','01','\\x50'::bytea)");
            var loSession = moDb.Session();

            // The target subfolder does not exist, so the write fails; proof1 is the first file
            // written, so the message names its FileStream line.
            Assert.Null(new genfunction().getIPVDocumnetdownload(loSession, Path.Combine(DatabaseFixture.NewFolder(), "none"), "C1", "ALL", new DateTime(2024, 5, 2), "a", "b", "c", "d", "e"));
            Assert.EndsWith("Line : " + SourceLine("src/genfunction.IpvDocumentdownload.cs", "new FileStream(lcProof1path"), loSession.gcErrormessage);
        }

        [Fact]
        public void getIPVDocumnetdownload_of_another_status_finds_no_documents()
        {
            moDb.Execute("DELETE FROM dtodptransextdata; INSERT INTO dtodptransextdata (firmnumber, clientcode, rqstdate, status, pancopy) VALUES "
                + "('1','C1',DATE '2024-05-02','01','\\x50'::bytea)");
            var loSession = moDb.Session();

            // Status 02 matches no stored row, so the call returns null.
            Assert.Null(new genfunction().getIPVDocumnetdownload(loSession, DatabaseFixture.NewFolder(), "C1", "02", new DateTime(2024, 5, 2), "a", "b", "c", "d", "e"));
            Assert.Equal("No IPV Documents Found!", loSession.gcErrormessage);
        }

        // ---- CkycStatusUpdate ----
        private void Policies()
        {
            // inlife holds three firm-1 policies and one firm-2 policy; policytypemaster holds
            // P000000001, P000000002 and P000000004.
            moDb.Execute("DELETE FROM inlife; DELETE FROM policytypemaster; DELETE FROM msc.csbt_reject_policymaster; "
                + "INSERT INTO inlife (cfirmnumber, lretaillife) VALUES ('1','P000000001'), ('1','P000000002'), ('1','P-00000003'), ('2','P000000009'); "
                + "INSERT INTO policytypemaster (cfirmnumber, kretaillife) VALUES ('1','P000000001'), ('1','P000000002'), ('1','P000000004')");
        }

        /// <summary>
        /// Rejects are sorted ordinally, so the expected string does not depend on the order they
        /// were added.
        /// </summary>
        private string Rejects(DataTable toError) => string.Join("|", toError.Rows.Cast<DataRow>().Select(r => r["CPOLICYNO"] + ":" + r["CREJECTIONREASON"]).OrderBy(x => x, StringComparer.Ordinal));

        [Fact]
        public void CkycStatusUpdate_sets_the_reference_and_status_of_the_policies_in_both_files()
        {
            Policies();
            // The reference file maps each policy to its CKYC number. The response has a header
            // line and 11 fields per line, with the CKYC number in field 7 and the status in field
            // 8.
            string lcRefFile = DatabaseFixture.WriteFile("P000000001|CKYC000001\nP000000002|CKYC000002\nP-00000003|CKYC000003\nP000000009|CKYC000009\nP1|CKYC000010\n");
            string lcResponse = DatabaseFixture.WriteFile("H1|H2|H3|H4|H5|H6|H7|H8|H9|H10|H11\n" + "a|b|c|d|e|f|g|CKYC000001|7|j|k\n" + "a|b|c|d|e|f|g|CKYC000005|X1|j|k\n");

            string lcResult = new genfunction().CkycStatusUpdate(moDb.Session(), lcRefFile, lcResponse, 0, out DataTable loError);

            Assert.Equal("Success", lcResult);
            // P000000001 gets CKYC000001, status 7 and record type 601; policies without a
            // matching response line keep nulls.
            Assert.Equal("P000000001:CKYC000001:7:601|P000000002:-:-:-|P000000004:-:-:-", Rows("SELECT TRIM(kretaillife) || ':' || NVL(kycrefno, '-') || ':' "
                + "|| NVL(TO_CHAR(nstatusckyc), '-') || ':' || NVL(TO_CHAR(nrectype), '-') FROM policytypemaster"));
            // The response line for CKYC000005 has no policy and is rejected as "Blank Line",
            // because its status X1 is not numeric.
            Assert.Equal("Blank Line:CKYC000005Blank LineX1 Status cannot be alphabets|P-00000003:CKYC000003 CRN is Invalid|P000000002:CKYC000002 Policy does not exists in table"
                + "|P000000009:CKYC000009 Policy does not exists in table|P1:CKYC000010 Rejection Remarks", Rejects(loError));
        }

        [Fact]
        public void CkycStatusUpdate_reads_the_single_file_format()
        {
            Policies();
            // The single-file format has 17 fields: the CKYC number first, the policy in field 3
            // and the status in field 4. The empty status leaves P000000001 unchanged, and
            // P000000007 is not in the table.
            string lcFile = DatabaseFixture.WriteFile("H0|H1|H2|H3|H4|H5|H6|H7|H8|H9|H10|H11|H12|H13|H14|H15|H16\n"
                + "CKYC000002|x|x|P000000002|5|x|x|x|x|x|x|x|x|x|x|x|x\n" + "CKYC000001|x|x|P000000001||x|x|x|x|x|x|x|x|x|x|x|x\n"
                + "CKYC000007|x|x|P000000007|5|x|x|x|x|x|x|x|x|x|x|x|x\n");

            Assert.Equal("Success", new genfunction().CkycStatusUpdate(moDb.Session(), lcFile, "", 1, out DataTable loError));

            Assert.Equal("P000000001:-:-|P000000002:CKYC000002:5|P000000004:-:-", Rows("SELECT TRIM(kretaillife) || ':' || NVL(kycrefno, '-') || ':' "
                + "|| NVL(TO_CHAR(nstatusckyc), '-') FROM policytypemaster"));
            Assert.Equal("P000000007:5 Policy does not exists in table", Rejects(loError));
        }

        [Fact]
        public void CkycStatusUpdate_refuses_a_line_of_another_format()
        {
            Policies();
            var loSession = moDb.Session();
            // A reference line with three fields instead of two makes the call return null with
            // the format message.
            string lcRefFile = DatabaseFixture.WriteFile("P000000001|CKYC000001|extra\n");

            Assert.Null(new genfunction().CkycStatusUpdate(loSession, lcRefFile, lcRefFile, 0, out DataTable loError));
            Assert.Equal("The File[" + lcRefFile + "] does not have correct Format Please modify it and please try again", loSession.gcErrormessage);
        }

        [Fact]
        public void CkycStatusUpdate_needs_the_reference_file()
        {
            var loSession = moDb.Session();
            string lcMissing = Path.Combine(DatabaseFixture.NewFolder(), "none.txt");

            // A missing reference file is reported under the name 'ckycref'.
            Assert.Null(new genfunction().CkycStatusUpdate(loSession, lcMissing, lcMissing, 0, out DataTable loError));
            Assert.Equal("File Check 'ckycref' : File[" + lcMissing + "] Does Not Exists", loSession.gcErrormessage);
        }

        [Fact]
        public void CkycStatusUpdate_after_a_cleared_adapter_gives_null_and_the_message()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;

            // The connection check comes before any file is read, so the missing file is never
            // reported.
            Assert.Null(new genfunction().CkycStatusUpdate(loSession, "none.txt", "none.txt", 0, out DataTable loError));
            Assert.Equal("Database connection is not open", loSession.gcErrormessage);
        }

        [Fact]
        public void CkycStatusUpdate_sets_every_policy_of_one_ckyc_number_once_listed_twice_in_the_response()
        {
            Policies();
            // Both policies share one CKYC number, which the response lists twice with statuses 6
            // and 7; both policies end with 7, the later line.
            string lcRefFile = DatabaseFixture.WriteFile("P000000001|CKYC000001\nP000000002|CKYC000001\n");
            string lcResponse = DatabaseFixture.WriteFile("H1|H2|H3|H4|H5|H6|H7|H8|H9|H10|H11\n" + "a|b|c|d|e|f|g|CKYC000001|6|j|k\n" + "a|b|c|d|e|f|g|CKYC000001|7|j|k\n");

            Assert.Equal("Success", new genfunction().CkycStatusUpdate(moDb.Session(), lcRefFile, lcResponse, 0, out DataTable loError));
            Assert.Equal("P000000001:CKYC000001:7|P000000002:CKYC000001:7|P000000004:-:-", Rows("SELECT TRIM(kretaillife) || ':' || NVL(kycrefno, '-') || ':' "
                + "|| NVL(TO_CHAR(nstatusckyc), '-') FROM policytypemaster"));
        }

        [Fact]
        public void CkycStatusUpdate_passes_over_a_policy_that_already_has_a_ckyc_number()
        {
            Policies();
            // P000000004 already has a ckycrefno and must stay untouched.
            moDb.Execute("UPDATE policytypemaster SET ckycrefno = 'CKYC000004' WHERE kretaillife = 'P000000004'");
            string lcRefFile = DatabaseFixture.WriteFile("P000000001|CKYC000001\n");
            string lcResponse = DatabaseFixture.WriteFile("H1|H2|H3|H4|H5|H6|H7|H8|H9|H10|H11\n" + "a|b|c|d|e|f|g|CKYC000001|7|j|k\n");

            Assert.Equal("Success", new genfunction().CkycStatusUpdate(moDb.Session(), lcRefFile, lcResponse, 0, out DataTable loError));
            Assert.Equal("P000000001:CKYC000001:7|P000000002:-:-|P000000004:-:-", Rows("SELECT TRIM(kretaillife) || ':' || NVL(kycrefno, '-') || ':' "
                + "|| NVL(TO_CHAR(nstatusckyc), '-') FROM policytypemaster"));
        }

        [Fact]
        public void CkycStatusUpdate_names_the_line_of_a_status_that_is_no_number()
        {
            Policies();
            var loSession = moDb.Session();
            // The status "5A" fails Convert.ToInt64, so the call returns null and the message ends
            // with that statement's line.
            string lcFile = DatabaseFixture.WriteFile("H0|H1|H2|H3|H4|H5|H6|H7|H8|H9|H10|H11|H12|H13|H14|H15|H16\n" + "CKYC000001|x|x|P000000001|5A|x|x|x|x|x|x|x|x|x|x|x|x\n");

            Assert.Null(new genfunction().CkycStatusUpdate(loSession, lcFile, "", 1, out DataTable loError));
            Assert.EndsWith("with Linenumber: " + SourceLine("src/genfunction.CkycStatusUpdate.cs", "lcstatuslist.Add(Convert.ToInt64(lcKycReferenceLinearray[4]))"), loSession.gcErrormessage);
        }
    }
}
