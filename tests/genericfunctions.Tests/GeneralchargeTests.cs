/*
 * Tests for generalcharge, which reads a cheque XML, computes GST on each matched cheque's charge
 * and writes a journal file. Setup reseeds the clients, branches, states, GST rates, series and
 * clearing cheques, then writes the cheque XML into a fresh folder. Run calls generalcharge on a
 * new session with fixed account codes and returns the result table, the journal path and the
 * session. The tests check journal lines and amounts, which GST components apply, voucher
 * numbering and the error messages.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace genericfunctions.Tests
{
    // generalcharge: GST on clearing-cheque charges, written as a journal file (issue 13).
    [Collection("db")]
    public class GeneralchargeTests
    {
        private readonly DatabaseFixture moDb;
        public GeneralchargeTests(DatabaseFixture toDb) { moDb = toDb; }

        /// <summary>
        /// Every call wipes and reseeds the masters, so the GC series always restarts at 41 and the
        /// clearing cheques hold only 100001, 100002 and 100004. C2 has no state, so its branch's
        /// state (KA) is used.
        /// </summary>
        private string Setup(params (string Cheque, double Paid, string Tag)[] taCheques)
        {
            moDb.Execute(@"DELETE FROM clearing_cheques; DELETE FROM client_master; DELETE FROM hierarchy_master;
                DELETE FROM gst_master; DELETE FROM state_master; DELETE FROM series_master;
                INSERT INTO client_master (firmnumber, client_code, client_name, branch_num, state) VALUES
                  ('1','C1','One','B101','MH'), ('1','C2','Two','B102',NULL), ('1','C4','Four','B101','CH');
                INSERT INTO hierarchy_master (firmnumber, hierarchy_type, hierarchy_code, hierarchy_name, state_code, headoffice) VALUES
                  ('1','BR','B101','Branch 101','MH',0), ('1','BR','B102','Branch 102','KA',0), ('1','BR','HO','Head office','MH',1);
                INSERT INTO state_master VALUES ('MH','Maharashtra',0,1), ('KA','Karnataka',0,1), ('CH','Chandigarh',1,1);
                INSERT INTO gst_master VALUES ('1', 9, 9, 18);
                INSERT INTO series_master VALUES ('1','2024-2025','GC','W',41);
                INSERT INTO clearing_cheques (firmnumber, chequenumber, client_code, bookingentry) VALUES
                  ('1','100001','C1','BK1'), ('1','100002','C2','BK2'), ('1','100004','C4','BK4');");
            var loXml = new DataTable("Cheques");
            loXml.Columns.Add("Chequenumber", typeof(string));
            loXml.Columns.Add("Paidamount", typeof(double));
            loXml.Columns.Add("Servicetag", typeof(string));
            foreach (var loCheque in taCheques) loXml.Rows.Add(loCheque.Cheque, loCheque.Paid, loCheque.Tag);
            string lcDir = DatabaseFixture.NewFolder();
            // WriteSchema embeds the column types, so Paidamount is read back as a double rather
            // than as text.
            loXml.WriteXml(Path.Combine(lcDir, "cheques.xml"), XmlWriteMode.WriteSchema);
            return lcDir;
        }

        /// <summary>
        /// The four GST account arguments (CGST, SGST, IGST and UGST) become the tax lines'
        /// accounts. tcState is the service state, and a blank value leaves the choice to client
        /// and branch data.
        /// </summary>
        private DataTable Run(string tcDir, string tcState, out string tcOutput, out Ldcommon.ldclasslibrary toSession, string tcCgst = "CGSTAC", string tcSeries = "GC")
        {
            toSession = moDb.Session();
            return new genfunction().generalcharge(toSession, 7, tcDir, tcSeries, "W", "NSE", "n1", "n2", "n3", "n4", "SJV", "OFFACC",
                new DateTime(2024, 5, 10), "JV", 1, out tcOutput, tcCgst, "SGSTAC", "IGSTAC", "UGSTAC", tcState, Path.Combine(tcDir, "cheques.xml"));
        }

        [Fact]
        public void Writes_the_journal_of_the_charges_with_their_gst()
        {
            string lcDir = Setup(("100001", 100, "C"), ("100002", 50, "P"), ("100009", 0, "C"));

            DataTable loOut = Run(lcDir, "", out string lcFile, out var loSession);

            Assert.Equal("Records No :2", loSession.gcErrormessage);
            Assert.Equal(new[] { "100001", "100002" }, new[] { loOut.Rows[0]["CHEQUENUMBER"], loOut.Rows[1]["CHEQUENUMBER"] });
            // The head is W, then series GC padded to six characters, then the next number 41+1=42
            // as seven digits, then the date as dd/MM/yyyy. All lines share one voucher number.
            string lcHead = "WGC   0000042,10/05/2024,NSE,1,JV,";
            // Trace for 100001 (tag C, 100): the cheque is credited 118 = 100+9+9, and the offset,
            // CGST and SGST are debited. For 100002 (tag P, 50) the sides reverse: the cheque is
            // debited 59 against the offset and IGST 9 (18% of 50). Cheque 100009 is not in
            // clearing_cheques and is skipped, so the count is 2.
            Assert.Equal(new[] {
                lcHead + "BK1,SJV,100001,118,C,n1,n2,n3,n4,",
                lcHead + "BK1,SJV,OFFACC,100,D,n1,n2,n3,n4,", lcHead + "BK1,SJV,CGSTAC,9,D,n1,n2,n3,n4,", lcHead + "BK1,SJV,SGSTAC,9,D,n1,n2,n3,n4,",
                lcHead + "BK2,SJV,100002,59,D,n1,n2,n3,n4,",
                lcHead + "BK2,SJV,OFFACC,50,C,n1,n2,n3,n4,", lcHead + "BK2,SJV,IGSTAC,9,C,n1,n2,n3,n4," }, File.ReadAllLines(lcFile));
            Assert.StartsWith(lcDir + "/CC", lcFile);
        }

        [Fact]
        public void A_second_session_lists_only_its_own_cheques()
        {
            string lcDir = Setup(("100001", 100, "C"), ("100002", 50, "P"));
            Run(lcDir, "", out _, out _);
            string lcSecond = Setup(("100004", 100, "C"));

            DataTable loOut = Run(lcSecond, "", out string lcFile, out _);

            Assert.Equal("100004", Assert.Single(loOut.Rows.Cast<DataRow>())["CHEQUENUMBER"]);
            // Three lines are written: cheque, offset and a single tax line.
            Assert.Equal(3, File.ReadAllLines(lcFile).Length);
        }

        [Fact]
        public void A_given_service_state_decides_the_gst_and_a_union_territory_has_ugst()
        {
            string lcDir = Setup(("100001", 100, "C"), ("100002", 100, "C"), ("100004", 100, "C"));

            DataTable loKa = Run(lcDir, "KA", out _, out _);
            DataTable loCh = Run(lcDir, "CH", out _, out _);

            Assert.Equal("18.00|0|0|0", Rates(loKa.Rows[0]));      // MH client, KA service: IGST
            Assert.Equal("0|9.00|9.00|0", Rates(loKa.Rows[1]));    // no state, KA branch: CGST + SGST
            Assert.Equal("0|9.00|0.00|9.00", Rates(loCh.Rows[2])); // CH, a union territory: CGST + UGST
        }

        [Fact]
        public void A_service_state_with_a_quote_in_its_code_is_found()
        {
            string lcDir = Setup(("100004", 100, "C"));
            moDb.Execute("INSERT INTO state_master VALUES ('J''K','Jammu and Kashmir',1,1); UPDATE client_master SET state = 'J''K' WHERE client_code = 'C4'");

            DataTable loOut = Run(lcDir, "J'K", out _, out _);

            Assert.Equal("0|9.00|0.00|9.00", Rates(Assert.Single(loOut.Rows.Cast<DataRow>())));   // its own state, a union territory
        }

        [Fact]
        public void A_series_code_with_a_quote_is_found()
        {
            string lcDir = Setup(("100001", 100, "C"));
            moDb.Execute("INSERT INTO series_master VALUES ('1','2024-2025','G''C','W',7)");

            Run(lcDir, "", out string lcFile, out _, tcSeries: "G'C");

            // Series G'C is found through its quote. Its number 7 becomes 0000008, and "WG'C" is
            // padded to six characters with two spaces.
            Assert.StartsWith("WG'C  0000008,10/05/2024,NSE,1,JV,BK1,", File.ReadAllLines(lcFile)[0]);
        }

        /// <summary>
        /// Reads the four rate columns in IGST, CGST, SGST, UGST order, as the expected strings
        /// show. A computed component prints as 9.00 or 18.00 and an untouched one as 0.
        /// </summary>
        private static string Rates(DataRow toRow) => string.Join("|", toRow["SURCHAEXPEMATURITYSO2"], toRow["SURCHAEXPEINSURANCESP"], toRow["SURCHAEXPEMATURITYSO1"], toRow["SURCHAEXPESURRENDERSP"]);

        [Fact]
        public void An_unknown_series_or_a_blank_charge_code_gives_null_and_the_message()
        {
            string lcDir = Setup(("100001", 100, "C"));

            // An unknown series gives null before any journal is written.
            Assert.Null(Run(lcDir, "", out _, out var loSeries, tcSeries: "XX"));
            // A blank CGST code is refused with its own message.
            Assert.Null(Run(lcDir, "", out _, out var loBlank, tcCgst: ""));

            Assert.Equal("Invalid Series Code....", loSeries.gcErrormessage);
            Assert.Equal("CGST Chargecode is Blank...", loBlank.gcErrormessage);
        }
    }
}
