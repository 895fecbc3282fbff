/*
 * Integration tests for several branch reports of genfunction, run against the shared database of
 * DatabaseFixture. Each report has a seeding method that empties the report's tables and inserts a
 * small fixed data set, so every test starts from the same rows whatever ran before it. The tests
 * then call the report with a session built by the fixture and check the returned DataTable, the
 * session's gcErrormessage text, and, for branch logins, which rows the sub-branch, family or
 * dealer lists keep. A closed connection should make every report return null and leave its own
 * message text on the session.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // Issue 7: the branch reports whose SQL is written out.
    [Collection("db")]
    public class BranchReportsTests
    {
        /// <summary>
        /// One fixture instance is shared by every test in the "db" collection, and xUnit runs the
        /// tests of one collection one at a time, so the delete-then-insert seeding of one test
        /// cannot interleave with another's.
        /// </summary>
        private readonly DatabaseFixture moDb;
        public BranchReportsTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// The report window used by most tests is the May one. The June end date widens it where a
        /// test needs rows from both months.
        /// </summary>
        private static readonly DateTime mdMay1 = new DateTime(2024, 5, 1), mdMay31 = new DateTime(2024, 5, 31), mdJun30 = new DateTime(2024, 6, 30);

        /// <summary>
        /// Reads one column of every row, in table order, as strings, so a whole result column can
        /// be compared with one array. Convert.ToString turns a DBNull cell into an empty string,
        /// so a missing value compares as "" rather than failing the cast.
        /// </summary>
        private static string[] Column(DataTable toTable, string tcColumn) => toTable.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[tcColumn])).ToArray();

        /// <summary>
        /// Builds a branch-login session through the fixture. The first two arguments are the
        /// branch id and branch code, and any further values become the session's sub-branch list;
        /// the tests below set gnSubho, gnFamilyfilter or gaSubbranchcode on the result when they
        /// need more.
        /// </summary>
        private Ldcommon.ldclasslibrary Branch(string tcBranchid, string tcBranchcode, params string[] taSubho) => moDb.Branch(tcBranchid, tcBranchcode, taSubho);

        // ---- getLiendetails: two overpayment statements (May: agency F1 in branch MB1/region MR1/zone Z1, June: F2 in MB2/MR2/Z2)
        private void Liens()
        {
            // Four statements seed the lien report. S1 is a May overpayment of F1 and S2 a June
            // overpayment of F2. S3 is an underpayment and S4 an overpayment carrying a non-null
            // value in the column after the type. None of the tests expects S3 or S4 in a result,
            // so a change that lets either through fails them. The lookup rows tie each agency to
            // its management branch, region and zone, and SU1 to the ADMIN login.
            moDb.Execute("DELETE FROM crmschema.new_commission_statements; DELETE FROM crmschema.filterednew_insurancecompanyaccounts;"
                + "DELETE FROM crmschema.filterednew_insurancecompanies; DELETE FROM crmschema.filterednew_icbranches; DELETE FROM crmschema.filterednew_firm;"
                + "DELETE FROM crmschema.filterednew_management; DELETE FROM crmschema.filterednew_managementbranches;"
                + "DELETE FROM crmschema.filterednew_managementregions; DELETE FROM crmschema.filterednew_zone; DELETE FROM crmschema.filteredsystemuser;"
                + "INSERT INTO crmschema.new_commission_statements VALUES "
                + "('S1','1','ICA1','ICB1','F1','SU1','T1','2024-05-10','AG-1','Overpayment',NULL,'P1','Payee One','2024-05-31',1150,1000,100,10),"
                + "('S2','1','ICA1','ICB1','F2','SU1','T1','2024-06-15','AG-2','Overpayment',NULL,'P2','Payee Two','2024-06-30',2300,2000,150,7.5),"
                + "('S3','1','ICA1','ICB1','F1','SU1','T1','2024-05-12','AG-3','Underpayment',NULL,'P1','Payee One','2024-05-31',10,10,1,10),"
                + "('S4','1','ICA1','ICB1','F1','SU1','T1','2024-05-13','AG-4','Overpayment','MD1','P1','Payee One','2024-05-31',10,10,1,10);"
                + "INSERT INTO crmschema.filterednew_insurancecompanyaccounts VALUES ('ICA1','1','Active','IC1','ICB1','Account One');"
                + "INSERT INTO crmschema.filterednew_insurancecompanies VALUES ('IC1','1','Active','Insurer One');"
                + "INSERT INTO crmschema.filterednew_icbranches VALUES ('ICB1','1','Active','IC Branch');"
                + "INSERT INTO crmschema.filterednew_firm VALUES ('F1','1','Active','Agency One','AG01','M1','V101','G1','SU1'),('F2','1','Active','Agency Two','AG02','M2','V202','G2','SU2');"
                + "INSERT INTO crmschema.filterednew_management VALUES ('M1','1','Active','MB1'),('M2','1','Active','MB2');"
                + "INSERT INTO crmschema.filterednew_managementbranches VALUES ('MB1','1','Active','MR1','Branch One'),('MB2','1','Active','MR2','Branch Two');"
                + "INSERT INTO crmschema.filterednew_managementregions VALUES ('MR1','1','Active','Z1','Region One'),('MR2','1','Active','Z2','Region Two');"
                + "INSERT INTO crmschema.filterednew_zone VALUES ('Z1','1','Active','Zone One'),('Z2','1','Active','Zone Two');"
                + "INSERT INTO crmschema.filteredsystemuser VALUES ('SU1','1','ADMIN','Consultant One','dom\\c1','Team A')");
        }

        /// <summary>
        /// Turns each missing filter into an "all" flag. A null branch, region or zone passes 1
        /// with a null list, and a given value passes 0 with the value as written. For example,
        /// tcBranch "'MB2'" sends flag 0 and the quoted text. The period is always the May window,
        /// and the parameter passed as 1 after the end date is not varied by any test.
        /// </summary>
        private static DataTable Liendetails(Ldcommon.ldclasslibrary toSession, int tnEntiredates = 1, string tcBranch = null, string tcRegion = null, string tcZone = null)
            => new genfunction().getLiendetails(tnEntiredates, mdMay1, mdMay31, 1, toSession, tcBranch == null ? 1 : 0, tcBranch, tcRegion == null ? 1 : 0, tcRegion, tcZone == null ? 1 : 0, tcZone);

        /// <summary>
        /// tnEntiredates 1 with no filters returns S2 as well, although its June date lies outside
        /// the May window. This shows the flag widens the report beyond the given dates. AG-2 comes
        /// before AG-1, newer first.
        /// </summary>
        [Fact]
        public void Liendetails_lists_the_overpayment_liens_newest_first_with_their_hierarchy()
        {
            Liens();
            var loSession = moDb.Session();
            DataTable loTable = Liendetails(loSession);

            Assert.Equal(new[] { "AG-2", "AG-1" }, Column(loTable, "CONTRACTNUMBER"));
            // Row 1 is AG-1 because of that ordering. Its hierarchy, names and amounts are the S1
            // values joined through F1, MB1, MR1 and Z1.
            DataRow loRow = loTable.Rows[1];
            Assert.Equal(("Branch One", "Region One", "Zone One"), ((string)loRow["BRANCH"], (string)loRow["REGION"], (string)loRow["ZONE"]));
            Assert.Equal(("Insurer One", "Agency One", "Consultant One", "Team A"), ((string)loRow["ICNAME"], (string)loRow["AGENTAGENCY"], (string)loRow["CONSULTANT"], (string)loRow["TEAM"]));
            Assert.Equal((1150m, 1000m, 100m, 10m), ((decimal)loRow["AMOUNT"], (decimal)loRow["AMOUNTEXVAT"], (decimal)loRow["COMMISSION"], (decimal)loRow["COMMRATE"]));
            // The report writes its row count into gcErrormessage, here "Records : 2" for the two
            // liens. It also leaves gcConn null on the session after returning.
            Assert.Equal("Records : 2", loSession.gcErrormessage);
            Assert.Null(loSession.gcConn);
        }

        /// <summary>
        /// One filter at a time against the same data. tnEntiredates 0 limits the result to the May
        /// window, so only AG-1 remains. A quoted branch list, an unquoted region and a two-zone
        /// quoted list each keep the agencies under them, and both zones give both liens back in
        /// newest-first order.
        /// </summary>
        [Fact]
        public void Liendetails_keeps_the_chosen_dates_branches_regions_and_zones()
        {
            Liens();
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(moDb.Session(), tnEntiredates: 0), "CONTRACTNUMBER"));
            Assert.Equal(new[] { "AG-2" }, Column(Liendetails(moDb.Session(), tcBranch: "'MB2'"), "CONTRACTNUMBER"));
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(moDb.Session(), tcRegion: "MR1"), "CONTRACTNUMBER"));
            Assert.Equal(new[] { "AG-2", "AG-1" }, Column(Liendetails(moDb.Session(), tcZone: "'Z1','Z2'"), "CONTRACTNUMBER"));
        }

        /// <summary>
        /// Branch login V101 matches the V101 value on F1, so only F1's lien AG-1 is shown. The
        /// same answer must come from an 80-entry sub-branch list and from the short list G1, G3,
        /// where G1 is F1's group.
        /// </summary>
        [Fact]
        public void Liendetails_shows_a_branch_login_its_own_agencies_only()
        {
            Liens();
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(Branch("V101", "V101")), "CONTRACTNUMBER"));
            // more than 75 sub-branches: the agencies of the login user's system users
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(Branch("V101", "V101", Enumerable.Range(1, 80).Select(i => "G" + i).ToArray())), "CONTRACTNUMBER"));
            // up to 75 sub-branches: the agencies of those firm groups
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(Branch("V101", "V101", "G1", "G3")), "CONTRACTNUMBER"));
        }

        /// <summary>
        /// The sub-branch list is assigned directly as G1, G3 with no trailing empty entry, and
        /// gnSubho is set by hand. The report must still return AG-1, the same answer the
        /// Branch-built lists give.
        /// </summary>
        [Fact]
        public void Liendetails_closes_the_sub_branch_lists_that_end_without_an_empty_entry()
        {
            Liens();
            var loSession = Branch("V101", "V101");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "G1", "G3" };
            Assert.Equal(new[] { "AG-1" }, Column(Liendetails(loSession), "CONTRACTNUMBER"));
            // a family filter: the agencies of those management branches among the sub-branches
            var loFamily = Branch("V101", "V101", "G1", "G2");
            // With the family filter on, gaSubbranchcode picks management branches. The list MB2
            // plus an empty entry keeps only F2's lien AG-2. MB1, MB2 with no empty entry keeps
            // both, so the result must not depend on whether the list ends in an empty string.
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "MB2", "" };
            Assert.Equal(new[] { "AG-2" }, Column(Liendetails(loFamily), "CONTRACTNUMBER"));
            loFamily = Branch("V101", "V101", "G1", "G2");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "MB1", "MB2" };
            Assert.Equal(new[] { "AG-2", "AG-1" }, Column(Liendetails(loFamily), "CONTRACTNUMBER"));
        }

        /// <summary>
        /// DatabaseFixture.Closed gives a session whose connection is not open. The report returns
        /// null instead of a table, and its message ends in "#".
        /// </summary>
        [Fact]
        public void Liendetails_refuses_a_closed_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(Liendetails(loSession));
            Assert.Equal("Unauthorised Connection#", loSession.gcErrormessage);
        }

        // ---- getIncomedtexprydetails: its SQL text is lost (empty literals); only its own checks can be run
        [Fact]
        public void Incomedtexprydetails_refuses_a_closed_connection()
        {
            // Only the closed-connection branch is exercised. The numeric arguments after the date
            // mirror the lien report's all-flag pattern with empty lists, and two trailing numbers
            // are passed as 30 and 0.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getIncomedtexprydetails(mdMay31, 1, loSession, 1, "", 1, "", 1, "", 30, 0));
            Assert.Equal("Connection Failed, Please Check Connection", loSession.gcErrormessage);
        }

        // ---- ItTurnover: one YTD sales voucher of branch A101 (agent part) and its sales-owner part, plus a
        // current-year voucher (CY) that only the sales-owner part of the non-YTD angle takes.
        private void Turnover()
        {
            // The YTD and CY sales rows are identical except for the period tag. The xposition row
            // carries the amounts the report reads, and its last value, 9, is the one expected in
            // ALM3_LOCK_AMT. xledgersub supplies 250 for CRAMT. xagent and xsalesowners give the
            // ids 900 and 77, and xbranch gives A101 the name shown in IN_GENBRCHRFN. A101 starts
            // with subho 0 and no manager, and a later test changes both.
            moDb.Execute("DELETE FROM xssales; DELETE FROM xgenco; DELETE FROM xposition; DELETE FROM xvouchersummary; DELETE FROM xvouchercode;"
                + "DELETE FROM xledgersub; DELETE FROM xcustomers; DELETE FROM xagent; DELETE FROM xsalesowners; DELETE FROM xsysconfig1; DELETE FROM xbranch;"
                + "INSERT INTO xssales VALUES ('1','YTD','101','O1','MO1','G1','MO1','G1','1',501,'ADV1','VV1','1','AGY'),"
                + "('1','CY','101','O1','MO1','G1','MO1','G1','1',501,'ADV1','VV1','1','AGY');"
                + "INSERT INTO xgenco VALUES ('GEN1','ADV1','P1','RM1','A101','A101','A101','SG1');"
                + "INSERT INTO xposition VALUES ('A101','1','SI1','X1','ADV1','P1','RM1','00000000000100','S','SL','101','2024-05-10','SG1','LV1',"
                + "1000,400,50,20,1,2,3,5,6,7,8,9);"
                + "INSERT INTO xvouchersummary VALUES ('ADV1','A101','S','2024-05-10','1','A','1');"
                + "INSERT INTO xvouchercode VALUES ('101','Sales');"
                + "INSERT INTO xledgersub VALUES ('1','SI1','SI1','X1','O1','MO1','G1','2024-05-10',250);"
                + "INSERT INTO xcustomers VALUES ('1',501,'1');"
                + "INSERT INTO xagent VALUES (900);"
                + "INSERT INTO xsalesowners VALUES (501,77,'1');"
                + "INSERT INTO xsysconfig1 VALUES ('1','HR MASTERS','LEAVE TYPE','LV1');"
                + "INSERT INTO xbranch VALUES ('A101','Agency Branch','1',0,NULL)");
        }

        /// <summary>
        /// Angle 2 takes only the YTD voucher, so there is one agent row tagged AGM_Sagentown with
        /// id 900 and one sales-owner row tagged AGM_SOwner with id 77. The message text has two
        /// spaces before the count.
        /// </summary>
        [Fact]
        public void ItTurnover_gives_the_agent_and_sales_owner_rows_of_the_ytd_vouchers()
        {
            Turnover();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().ItTurnover(mdMay1, mdMay31, 2, loSession);

            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(loTable, "CUSTOMERTAG"));
            Assert.Equal(new[] { "900", "77" }, Column(loTable, "MAINCUSTOMERID"));
            Assert.Equal(new[] { "Agency Branch", "Agency Branch" }, Column(loTable, "IN_GENBRCHRFN"));
            // The first row's amounts trace straight to the seed: CRAMT 250 from xledgersub,
            // SALESAMT 1000 and PURCHASEAMT 400 from xposition, and ALM3_LOCK_AMT 9 from the last
            // xposition value.
            Assert.Equal((250m, 1000m, 400m, 9m), ((decimal)loTable.Rows[0]["CRAMT"], (decimal)loTable.Rows[0]["SALESAMT"], (decimal)loTable.Rows[0]["PURCHASEAMT"], (decimal)loTable.Rows[0]["ALM3_LOCK_AMT"]));
            Assert.Equal("No. of records returned -  2", loSession.gcErrormessage);
        }

        /// <summary>
        /// Angle 1 adds the CY voucher to the sales-owner part only, giving three rows. The agent
        /// part still returns one row, so the two parts apply the period tag differently.
        /// </summary>
        [Fact]
        public void ItTurnover_other_angles_take_every_year_in_the_sales_owner_part()
        {
            Turnover();
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 1, moDb.Session()), "CUSTOMERTAG"));
        }

        /// <summary>
        /// Login A101 owns the voucher and sees both rows. Login A202, with only itself as
        /// sub-branch, loses the agent row while the sales-owner row stays, so only the agent part
        /// is filtered by branch.
        /// </summary>
        [Fact]
        public void ItTurnover_filters_the_agent_part_by_the_branch_login()
        {
            Turnover();
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, Branch("A101", "A101")), "CUSTOMERTAG"));
            Assert.Equal(new[] { "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, Branch("A202", "A202", "A202")), "CUSTOMERTAG"));
            // more than 75 sub-branches: the firm's sub-HO branches that the user manages
            moDb.Execute("UPDATE xbranch SET subho = 1, brmanager = 'ADMIN' WHERE brcode = 'A101'");
            // With 80 sub-branches, none of which is A101, the agent row comes back only because
            // A101 was just marked as a sub-HO branch managed by ADMIN. Without that update the
            // expected result would not hold.
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, Branch("A202", "A202", Enumerable.Range(1, 80).Select(i => "X" + i).ToArray())), "CUSTOMERTAG"));
        }

        [Fact]
        public void ItTurnover_closes_the_sub_branch_lists_that_end_without_an_empty_entry()
        {
            Turnover();
            // The sub-HO list A202, A101 is set without a trailing empty entry and still brings in
            // A101's agent row.
            var loSession = Branch("A202", "A202");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "A202", "A101" };
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loSession), "CUSTOMERTAG"));
            // a family filter adds the list of the family codes
            var loFamily = Branch("A202", "A202", "A101");
            // With the family filter, the family codes are a second list next to the sub-branches.
            // Both the form ending in an empty entry and the form without one must keep A101's
            // rows.
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "A101", "" };
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loFamily), "CUSTOMERTAG"));
            loFamily = Branch("A202", "A202", "A101");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "A202", "A101" };
            Assert.Equal(new[] { "AGM_Sagentown", "AGM_SOwner" }, Column(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loFamily), "CUSTOMERTAG"));
        }

        [Fact]
        public void ItTurnover_reports_a_failed_query()
        {
            // gnSubho 1 with an empty sub-branch list makes the query fail. ItTurnover then
            // returns null and puts its own name at the start of gcErrormessage, so a caller can
            // tell which report failed.
            Turnover();
            var loSession = Branch("A202", "A202");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new string[0];
            Assert.Null(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loSession));
            Assert.StartsWith("Function: ItTurnover", loSession.gcErrormessage);
        }

        [Fact]
        public void ItTurnover_refuses_a_closed_connection_without_an_adapter()
        {
            // The adapter is cleared as well as the connection being closed. The expected message
            // is the same as in the test below, where only the connection is closed.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            loSession.moDataadapter = null;
            Assert.Null(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loSession));
            Assert.Equal("Error Connecting To Server", loSession.gcErrormessage);
        }

        [Fact]
        public void ItTurnover_refuses_a_closed_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().ItTurnover(mdMay1, mdMay31, 2, loSession));
            Assert.Equal("Error Connecting To Server", loSession.gcErrormessage);
        }

        // ---- getPaymentstopdetails: customer C1 with payment-stop dates in May and June
        private void Paymentstops()
        {
            // C1 of firm 1 has stop dates in May and June. C2 belongs to firm 2 and has a May
            // date, which must not appear. U1's group and interest row give the cash, gold and
            // plan values. The two address rows of C1 differ in their flag, and only the one
            // flagged '1' supplies the name.
            moDb.Execute("DELETE FROM tbl_customerdtl; DELETE FROM tbl_dates; DELETE FROM tbl_usermst; DELETE FROM tbl_interestdtl;"
                + "DELETE FROM tbl_dealermst; DELETE FROM tbl_mismst; DELETE FROM tbl_address;"
                + "INSERT INTO tbl_customerdtl (cod_customerid, cod_firmnumber, cod_brcode, cod_sbdealercd, cod_chittylagreement, num_chittylamt, dat_maturitydate)"
                + " VALUES ('C1','1','D101','DL1','AGR',50000,'2025-03-31'),('C2','2','D101','DL1','AGR',10,NULL);"
                + "INSERT INTO tbl_dates VALUES ('C1','2024-05-10','U1',3),('C1','2024-06-10','U1',3),('C2','2024-05-11','U1',3);"
                + "INSERT INTO tbl_usermst VALUES ('U1','CLERKS');"
                + "INSERT INTO tbl_interestdtl VALUES ('U1',3,100,5);"
                + "INSERT INTO tbl_dealermst VALUES ('DL1','Dealer One');"
                + "INSERT INTO tbl_mismst VALUES ('AGR','Agreement signed');"
                + "INSERT INTO tbl_address VALUES ('C1','john smith','1'),('C1','old name','0')");
        }

        /// <summary>
        /// Only C1's May stop date qualifies: the June date lies after the window and C2 has a
        /// different firm. The customer name comes back upper-cased from the address row flagged
        /// '1'. The message reports the count as "SQL Query :1".
        /// </summary>
        [Fact]
        public void Paymentstopdetails_lists_the_firms_stop_dates_in_the_period_with_their_customer()
        {
            Paymentstops();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getPaymentstopdetails(mdMay1, mdMay31, 1, loSession);

            Assert.Single(loTable.Rows);
            DataRow loRow = loTable.Rows[0];
            Assert.Equal(("C1", new DateTime(2024, 5, 10), "JOHN SMITH", "Dealer One", "Agreement signed"),
                ((string)loRow["COD_CUSTOMERID"], (DateTime)loRow["DAT_TDATE"], (string)loRow["NAM_CUSTOMERNAME"], (string)loRow["NAM_DEALERNAME"], (string)loRow["COD_CHITTYLAGREEMENT_DESC"]));
            // ARRAY_CASH 100 and ARRAY_GOLD 5 are the two amounts of the tbl_interestdtl row for
            // U1 and plan 3. NUM_CHITTYLAMT is C1's 50000.
            Assert.Equal((100m, 5m, "CLERKS", 3m, 50000m), ((decimal)loRow["ARRAY_CASH"], (decimal)loRow["ARRAY_GOLD"], (string)loRow["COD_USERGROUP"], (decimal)loRow["NUM_PLANID"], (decimal)loRow["NUM_CHITTYLAMT"]));
            Assert.Equal("SQL Query :1", loSession.gcErrormessage);
        }

        [Fact]
        public void Paymentstopdetails_shows_a_branch_login_its_own_customers_only()
        {
            Paymentstops();
            // C3 is added under branch D303 with dealer DL3 and a May date, giving a customer that
            // only some logins may see.
            moDb.Execute("INSERT INTO tbl_customerdtl (cod_customerid, cod_firmnumber, cod_brcode, cod_sbdealercd) VALUES ('C3','1','D303','DL3');"
                + "INSERT INTO tbl_dates VALUES ('C3','2024-05-12','U1',3)");
            // Over the May-to-June window, a login with code DL1 gets both of C1's stop dates, two
            // rows. C3, under another branch and dealer, is left out.
            Assert.Equal(new[] { "C1", "C1" }, Column(new genfunction().getPaymentstopdetails(mdMay1, mdJun30, 1, Branch("D202", "DL1")), "COD_CUSTOMERID"));
            // a sub-HO login: the customers of its sub-branches, and with a dealer filter those of its dealers
            var loSession = Branch("D202", "DL1");
            // A sub-HO login whose list is just D303 switches to that branch's customers. It gets
            // C3 and loses C1, even though C1 matched the login's own code above.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "D303" };
            Assert.Equal(new[] { "C3" }, Column(new genfunction().getPaymentstopdetails(mdMay1, mdJun30, 1, loSession), "COD_CUSTOMERID"));
            var loDealer = Branch("D202", "DL1", "D101", "D303");
            // With the dealer filter on, the sub-branches D101 and D303 both qualify, but the
            // dealer list DL3 narrows the result to C3.
            loDealer.gnDealerfilter = 1;
            loDealer.gaSubbranchcode = new[] { "DL3" };
            Assert.Equal(new[] { "C3" }, Column(new genfunction().getPaymentstopdetails(mdMay1, mdJun30, 1, loDealer), "COD_CUSTOMERID"));
        }

        [Fact]
        public void Paymentstopdetails_refuses_a_closed_connection()
        {
            // Only the start of the message is checked, so any text the report appends after it
            // does not matter.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getPaymentstopdetails(mdMay1, mdMay31, 1, loSession));
            Assert.StartsWith("B2B Server is busy.Please try again after sometime.", loSession.gcErrormessage);
        }

        // ---- getClientDPIDCreation: authorised policies of branches 101 and 202 in May, and those the report leaves out
        private void Policies()
        {
            // P1 and P4 are authorised May policies of branches 101 and 202. Each of P2 to P7
            // differs from P1 in one point: status with unissued flag, status, authorisation, a
            // June date, or firm 2. The expected results leave all of them out. prpo_branch_ho
            // links ADMIN to branch 202 for the login tests.
            moDb.Execute("DELETE FROM prpw_clientdpid_prem_nch; DELETE FROM prpo_branch_ho;"
                + "INSERT INTO prpw_clientdpid_prem_nch (firmnumber, branchid, policyno, trans_date, authorised, statuscode, unissuedpeday, revision_reserve_transcode,"
                + " premiuminsamount, premiumincentrate, reinsurancecalculatedamount, otherexpensesamount, period_day, proposer_cntry_code1) VALUES "
                + "('1','101','P1','2024-05-10 10:30:00','Y',1,0,NULL,1000,10,50,20,30,'US'),"
                + "('1','202','P4','2024-05-20','Y',6,0,'R1',500,0,0,15,30,'IN'),"
                + "('1','101','P2','2024-05-11','Y',4,1,NULL,1,0,0,0,30,NULL),"
                + "('1','101','P3','2024-05-12','Y',2,0,NULL,1,0,0,0,30,NULL),"
                + "('1','101','P5','2024-05-13','N',1,0,NULL,1,0,0,0,30,NULL),"
                + "('1','101','P6','2024-06-01','Y',1,0,NULL,1,0,0,0,30,NULL),"
                + "('2','101','P7','2024-05-14','Y',1,0,NULL,1,0,0,0,30,NULL);"
                + "INSERT INTO prpo_branch_ho VALUES ('1','ADMIN',202)");
        }

        /// <summary>
        /// P1's time of day does not keep it out of the window. Its expected premium columns are
        /// 1050, from a row carrying 1000 premium and 50 reinsurance, and P4's are 0 although it
        /// stores 500. The INSIGHTUSA flag is Y for P1, whose country code is US, and N for P4,
        /// whose code is IN.
        /// </summary>
        [Fact]
        public void ClientDPIDCreation_gives_the_authorised_policies_with_their_premiums()
        {
            Policies();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getClientDPIDCreation(mdMay1, mdMay31, loSession);

            Assert.Equal(new[] { "P1", "P4" }, Column(loTable, "POLICYNO"));
            Assert.Equal(new[] { 1050m, 0m }, loTable.Rows.Cast<DataRow>().Select(r => (decimal)r["PREMIUMDPIDN"]));
            Assert.Equal(new[] { 1050m, 0m }, loTable.Rows.Cast<DataRow>().Select(r => (decimal)r["PREMIUMDPIDAMOUNT"]));
            Assert.Equal(new[] { 20m, 0m }, loTable.Rows.Cast<DataRow>().Select(r => (decimal)r["OTHEREXPENSES"]));
            Assert.Equal(new[] { "Y", "N" }, Column(loTable, "INSIGHTUSA"));
            Assert.Equal("Rows fetched - 2", loSession.gcErrormessage);
        }

        [Fact]
        public void ClientDPIDCreation_filters_a_branch_login_by_its_branch_its_sub_branches_or_its_user_list()
        {
            Policies();
            // Login branch 101 sees P1. Adding sub-branch 202 replaces it with P4, so the
            // sub-branch list rather than the login's own branch then decides.
            Assert.Equal(new[] { "P1" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, Branch("T101", "101")), "POLICYNO"));
            Assert.Equal(new[] { "P4" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, Branch("T101", "101", "202")), "POLICYNO"));
            string[] laMany = Enumerable.Range(1, 80).Select(i => "9" + i).ToArray();
            // With 80 sub-branches that match no policy, P4 still comes back, reached through
            // branch 202 linked to ADMIN in prpo_branch_ho.
            Assert.Equal(new[] { "P4" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, Branch("T101", "101", laMany)), "POLICYNO"));
            // sub-branches with a family filter: only the policies of those branch families
            moDb.Execute("UPDATE prpw_clientdpid_prem_nch SET branchfamilycode = 'FAM1' WHERE policyno = 'P4'");
            var loFamily = Branch("T101", "101", "101", "202");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "FAM1", "FAM2", "" };
            Assert.Equal(new[] { "P4" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, loFamily), "POLICYNO"));
        }

        [Fact]
        public void ClientDPIDCreation_closes_the_sub_branch_lists_that_end_without_an_empty_entry()
        {
            Policies();
            // A directly assigned sub-HO list without an empty entry returns both branches'
            // policies. The family list FAM2, FAM1 without an empty entry again keeps only P4.
            var loSession = Branch("T101", "101");
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "101", "202" };
            Assert.Equal(new[] { "P1", "P4" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, loSession), "POLICYNO"));
            moDb.Execute("UPDATE prpw_clientdpid_prem_nch SET branchfamilycode = 'FAM1' WHERE policyno = 'P4'");
            var loFamily = Branch("T101", "101", "101", "202");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "FAM2", "FAM1" };
            Assert.Equal(new[] { "P4" }, Column(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, loFamily), "POLICYNO"));
        }

        [Fact]
        public void ClientDPIDCreation_refuses_a_closed_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getClientDPIDCreation(mdMay1, mdMay31, loSession));
            Assert.Equal("ERROR! There are currently no connections available to the database", loSession.gcErrormessage);
        }

        // ---- getFinEarlypayindetails: an NSE (exchange 1) and a BSE (exchange 2) trade paid in in May, one in June
        private void Earlypayins()
        {
            // Two May trades of settlement 2024001, on C1 and C2, and one June trade on C3. The
            // first and third share account ACC0001234, and the second is on account "BSE77 " with
            // a trailing space. Two ledger rows for that account fall before and after the pay-in.
            // scripmaster and subbrokers link each account to branch S101 or S202.
            moDb.Execute("DELETE FROM nsecashtradeinfo; DELETE FROM nsecashtradeconf; DELETE FROM ledger; DELETE FROM scripmaster; DELETE FROM subbrokers;"
                + "INSERT INTO nsecashtradeinfo VALUES ('1','N1','C1','M','NORM','HDFC','N'),('1','N1','C2','M','NORM','HDFC','N'),('1','N2','C3','M','NORM','HDFC','N');"
                + "INSERT INTO nsecashtradeconf VALUES "
                + "('1','N1','C1','M','NORM',NULL,'X','1','ACC0001234','2024-05-09','2024-05-10',1000,10,990,5,'N','00010101','N','N','2024001','N'),"
                + "('1','N1','C2','M','NORM',NULL,'X','2','BSE77 ','2024-05-09','2024-05-10',200,2,198,1,'N','00010101','N','D','2024001','N'),"
                + "('1','N2','C3','M','NORM',NULL,'X','1','ACC0001234','2024-06-09','2024-06-10',50,1,49,0,'N','00010101','N','N','2024002','N');"
                + "INSERT INTO ledger VALUES ('1','ACC0001234','0000000144',2,'2024-05-01',300),('1','ACC0001234','0000000144',2,'2024-05-20',999);"
                + "INSERT INTO scripmaster (firmnumber, tradeaccno, scode, branchcode, name) VALUES ('1','ACC0001234','S1','S101','Client One'),('1','BSE77 ','S2','S202','Client Two');"
                + "INSERT INTO subbrokers VALUES ('1','S1','S101','Sub One'),('1','S2','S202','Sub Two')");
        }

        [Fact]
        public void FinEarlypayindetails_sums_the_payins_of_the_period_per_trading_account()
        {
            Earlypayins();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, loSession);
            // The plain call and a call made through DatabaseFixture.French must produce the same
            // Dump text, so the report's rows and values must not change under that wrapper.
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, moDb.Session()))));

            // The account values come back changed from the stored text: ACC0001234 as 0001234,
            // and BSE77 without its trailing space. The June trade on the same account is not
            // added in.
            Assert.Equal(new[] { "0001234", "BSE77" }, Column(loTable, "TRADEACCNO"));
            DataRow loRow = loTable.Rows[0];
            // For the first account, TOTSHAREVALUECASH and TOTALPAYINAMT are 1000 + 10 = 1010, and
            // PAYINAMT is 990 + 5 = 995. PREVBAL is 300, the amount of the ledger row dated before
            // the pay-in; the 999 row after it is not counted.
            Assert.Equal((1010m, 300m, 995m, 1010m), ((decimal)loRow["TOTSHAREVALUECASH"], (decimal)loRow["PREVBAL"], (decimal)loRow["PAYINAMT"], (decimal)loRow["TOTALPAYINAMT"]));
            Assert.Equal((new DateTime(2024, 5, 10), "S101", "Sub One"), ((DateTime)loRow["VALDATE"], (string)loRow["BRANCHCODE"], (string)loRow["NAME"]));
            Assert.Equal("Fetched 2", loSession.gcErrormessage);
        }

        [Fact]
        public void FinEarlypayindetails_shows_a_branch_login_its_own_trading_accounts_only()
        {
            Earlypayins();
            // Login S202 sees only the account mapped to its branch.
            Assert.Equal(new[] { "BSE77" }, Column(new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, Branch("S202", "S202")), "TRADEACCNO"));
            // a sub-HO login: the accounts of its sub-branches, and with a family filter those of its families
            var loSession = Branch("S202", "S202");
            // A sub-HO list of S101 shows that branch's account instead of the login's own.
            loSession.gnSubho = 1;
            loSession.gaSubbranchho = new[] { "S101" };
            Assert.Equal(new[] { "0001234" }, Column(new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, loSession), "TRADEACCNO"));
            // The family filter keeps the account whose scripmaster family is FAM2. Listing both
            // branches as sub-branches does not bring back the S101 account.
            moDb.Execute("UPDATE scripmaster SET family = 'FAM2' WHERE scode = 'S2'");
            var loFamily = Branch("S202", "S202", "S101", "S202");
            loFamily.gnFamilyfilter = 1;
            loFamily.gaSubbranchcode = new[] { "FAM1", "FAM2" };
            Assert.Equal(new[] { "BSE77" }, Column(new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, loFamily), "TRADEACCNO"));
            // more than 75 sub-branches: the branches that are the firm's sub-brokers
            moDb.Execute("INSERT INTO subbrokers (firmnumber, scode, branchcode, name) VALUES ('1','S202','S202','Branch S202')");
            Assert.Equal(new[] { "BSE77" }, Column(new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, Branch("S202", "S202", Enumerable.Range(1, 80).Select(i => "X" + i).ToArray())), "TRADEACCNO"));
        }

        [Fact]
        public void FinEarlypayindetails_refuses_a_closed_connection()
        {
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getFinEarlypayindetails(mdMay1, mdMay31, 1, loSession));
            Assert.Equal("No connection to database", loSession.gcErrormessage);
        }

        // ---- getEarlypayindetails: clients' pay-ins bucketed by amount, per branch
        private void Payins()
        {
            // The hierarchy links branch S101 to region RG1 and RG1 to zone Z1. C1 has sub-broker
            // SB1 and C2 has none. Of C2's May trades, K4 is marked deleted, and K5 falls in June,
            // so the May report sums K1, K2 and K3.
            moDb.Execute("DELETE FROM nsecashtradeconf; DELETE FROM client_master; DELETE FROM subbrokers; DELETE FROM hierarchy_master WHERE firmnumber = '1';"
                + "INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, parent_code) VALUES ('1','BR','S101','Sub Branch One','RG1'),('1','RG','RG1','Region One','Z1');"
                + "INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, subbrokerage_id) VALUES ('1','C1','Client One','S101','SB1'),('1','C2','Client Two','S101',NULL);"
                + "INSERT INTO subbrokers VALUES ('1','SB1','S101','Sub One');"
                + "INSERT INTO nsecashtradeconf (firmnumber, contractno, exchangecode, tradeaccno, tradedate, payin, netsettval, deliverychgs, netobligation, deleted, markettype, settlement) VALUES "
                + "('1','K1','1','C1','2024-05-08','2024-05-10',3000,100,3000,'N','N','2024001'),('1','K2','2','C1','2024-05-17','2024-05-20',8000,0,8000,'N','N','2024002'),"
                + "('1','K3','1','C2','2024-05-09','2024-05-11',120000,0,120000,'N','D','2024003'),('1','K4','1','C2','2024-05-09','2024-05-11',500,0,500,'Y','N','2024003'),"
                + "('1','K5','1','C2','2024-06-03','2024-06-05',700,0,700,'N','N','2024009')");
        }

        [Fact]
        public void Earlypayindetails_counts_each_branchs_clients_by_payin_amount()
        {
            Payins();
            var loSession = moDb.Session();
            DataTable loTable = new genfunction().getEarlypayindetails(mdMay1, mdMay31, 1, loSession);
            Assert.Equal(DatabaseFixture.Dump(loTable), DatabaseFixture.Dump(DatabaseFixture.French(() => new genfunction().getEarlypayindetails(mdMay1, mdMay31, 1, moDb.Session()))));

            // All May pay-ins belong to S101 and come back as one row, with zone and region read
            // through the hierarchy parents.
            DataRow loRow = Assert.Single(loTable.Rows.Cast<DataRow>());
            Assert.Equal(("Z1", "RG1", "S101", "Sub Branch One"), ((string)loRow["ZONE"], (string)loRow["REGION"], (string)loRow["BRANCH_CODE"], (string)loRow["BRANCH_NAME"]));
            // TOTALCLIENTS counts C1 and C2, and the bucket counts are fixed at one, one, none and
            // one for buckets 1, 2, 3 and 6.
            Assert.Equal(new long[] { 2, 1, 1, 0, 1 }, new[] { "TOTALCLIENTS", "BUCKET1CLIENTS", "BUCKET2CLIENTS", "BUCKET3CLIENTS", "BUCKET6CLIENTS" }.Select(c => Convert.ToInt64(loRow[c])));
            // Up to one lakh is K1's 3000 plus 100 delivery charges plus K2's 8000, giving 11100.
            // Above one lakh is K3's 120000. The total is 131100 over three records, and one
            // client has a sub-broker.
            Assert.Equal((11100m, 120000m, 131100m, 3L, 1L), ((decimal)loRow["UPTO1LAKHAMOUNT"], (decimal)loRow["ABOVE1LAKHAMOUNT"], (decimal)loRow["TOTALPAYINAMOUNT"],
                Convert.ToInt64(loRow["NOOFRECORDS"]), Convert.ToInt64(loRow["SUBBROKERS"])));
            Assert.Equal("No. of record found =1", loSession.gcErrormessage);
        }

        [Fact]
        public void Earlypayindetails_keeps_the_payins_of_the_period()
        {
            Payins();
            // The June window finds only K5, so the single row holds 700 from one client.
            DataRow loRow = Assert.Single(new genfunction().getEarlypayindetails(new DateTime(2024, 6, 1), mdJun30, 1, moDb.Session()).Rows.Cast<DataRow>());
            Assert.Equal((700m, 1L), ((decimal)loRow["TOTALPAYINAMOUNT"], Convert.ToInt64(loRow["TOTALCLIENTS"])));
        }

        [Fact]
        public void Earlypayindetails_refuses_a_closed_connection()
        {
            // The closed connection gives null and a message asking the user to log in again.
            var loSession = DatabaseFixture.Closed(moDb.Session());
            Assert.Null(new genfunction().getEarlypayindetails(mdMay1, mdMay31, 1, loSession));
            Assert.Equal("Connection State is Closed, Please try to login Again!!", loSession.gcErrormessage);
        }
    }
}
