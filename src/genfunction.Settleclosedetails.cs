/*
 * Builds a settlement close-out export for one exchange. It requires an open connection and a
 * 64-bit process, confirms each supplied book type and settlement number through
 * getSettlementmaster, and reads the exchange version. It then assembles one large Oracle query
 * from string-table fragments chosen by tnAngleselection and tcOperation. The rows are filled into
 * a DataTable and adjusted in place, and for selection 2 they are also written line by line to a
 * text file whose path comes back through tcExportfile. Outcomes are reported in
 * loLdcommon.gcErrormessage, with null returned on failure. The finally block disposes the shared
 * adapter and connection on every exit, so each call needs a fresh connection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using BLL;
using Microsoft.VisualBasic;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction :BLL.BllDisposable
    {

        #region getsettleclosedetails
        /// <summary>
        /// Book type codes travel in pairs with a settlement number: tcBooktypecode with tnVallan,
        /// the reversal code with tnReversevallan, the provisional code with tnProvVallan, the
        /// auction code with tnAucvallan, the close code with tnClosevallan, and the close-auction
        /// code with tnCloseaucVallan. tnAngleselection picks one of two query layouts, 1 or 2.
        /// tcOperation, compared with string-table entry 181427, switches the file name, the header
        /// and several query blocks. tnReconciliation, tnAuctionExch and tnCloseExch are read only
        /// in the per-row adjustments for selection 2. The method returns the filled table, or null
        /// with the reason left in gcErrormessage.
        /// </summary>
        public DataTable getsettleclosedetails(int tnAngleselection,int tnDatasessionid,string tcMainstring,string tcSubstring,string tcBackend, string tcExchangecode,string tcBooktypecode,
                                               int tnVallan,string tcInternalcode,string tcReversalbooktypecode,int tnReversevallan,
                                               string tcProvisionalbooktypecode,int tnProvVallan,string tcAuctionbooktypecode,
                                               int tnAucvallan,string tcClosebooktypecode,int tnClosevallan,DateTime tdMarketdate,
                                               Ldcommon.ldclasslibrary loLdcommon,LdAddon.ldclasslibrary loLdAddon,DateTime tdTransactiondate,
                                               string tcFilePath,out string tcExportfile,string tcOperation, int tnReconciliation,DateTime tdPayoutdate,int tnAuctionExch,string tcCloseaucbooktypecode,
                                               int tnCloseaucVallan,int tnCloseExch
           )
        {
            //To fetch open position data from the given parameters .
            Int32 lnWhereclauses = 0;
            // Holds the statement as it grows. The catch block passes it to WriteToErrorLog, so a
            // failure during the fill logs the full statement. A failure while building logs
            // whatever had been assembled so far.
            string lcsqlstatement = string.Empty;
            // Stays null until the query has returned rows and the export file is opened. The sw
            // != null guards on the earlier exits therefore find nothing to dispose.
            System.IO.StreamWriter sw = null;
            // The out parameter is assigned on entry so every return path satisfies definite
            // assignment. Only the successful path near the end replaces it with the written
            // file's path. Callers get null whenever null is returned.
            tcExportfile = null;
            // Receives the result of each getSettlementmaster check in turn. Only the success of
            // each call is used, never the rows, and each new result replaces the previous one.
            DataTable loDatatable = new DataTable();
            string lcDirname;
            string lcFilepath;
            // lnAccessall and lcAccessname are pure pass-through arguments for
            // getExchangeparameter. They are set again right before that call, so these initial
            // values are not what gets passed.
            Int32 lnAccessall = 1;
            String lcAccessname = String.Empty;
            string lcVersion;
            DataTable loVersion;
            // Optional client filter built from tcInternalcode. Only the selection-1 query inserts
            // it, and it stays empty when no internal code is given.
            string lcWhereclauses = string.Empty;
            // The table the main query fills. On success it is the return value and is left
            // undisposed for the caller to own.
            DataTable loClientmaster;
            string lcFilename;
            try
            {
                // The method never opens the connection itself; the caller must hand over an
                // already open gcConn. Even this early return passes through the finally block,
                // which disposes the connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open.Please re-open the application.";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is refused. On a 32-bit OS the inner check
                // is skipped and the method continues.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        // The message tells the user to rebuild for x64. The connection is closed
                        // here, and the finally block disposes it afterwards.
                        loLdcommon.gcErrormessage = "Need to run on 64bit platform.Settings >> Configuration Manager >> Change the platform target to x64 ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                loDatatable = new DataTable();
                // The main book type is the only mandatory code. A blank or whitespace-only value
                // is rejected with its own message. A null value makes Trim throw, which the outer
                // catch turns into a null return.
                if (tcBooktypecode.Trim() != "")
                {
                    // Checks the main book type and tnVallan with mode 5, the current clock time
                    // and the session id. The returned table is kept only so it can be cleared and
                    // disposed; its rows are never read.
                    loDatatable = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcBooktypecode, tnVallan, System.DateTime.Now, loLdcommon);
                    // The helpers report success by writing a message that starts with "OK" into
                    // gcErrormessage. Anything else is treated as failure, and the helper's own
                    // message is left in place for the caller to show.
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        // Each failure exit repeats the same cleanup: close the connection,
                        // dispose any writer and the lookup table, clear the statement and return
                        // null. The finally block still runs after each of these returns.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (sw != null)
                        {
                            sw.Dispose();
                        }
                        lcsqlstatement = null;
                        if (loDatatable != null)
                        {
                            loDatatable.Dispose();
                        }
                        loDatatable = null;
                        return null;
                    }
                }
                else
                {
                    // The blank-code message is set here because no helper ran that could have
                    // written one.
                    loLdcommon.gcErrormessage = "Booktypecode cannot be empty";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                    }
                    lcsqlstatement = null;
                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                    }
                    loDatatable = null;
                    return null;
                }
                // Empties the main-code lookup result before the optional checks reuse the same
                // variable.
                loDatatable.Clear();
                // Each optional book type is validated only when it is non-blank; a blank code
                // skips its check entirely. The same pattern repeats for the provisional, auction
                // and close codes. The close-auction code is never checked this way, so it reaches
                // the query without validation.
                if (tcReversalbooktypecode.Trim() != "")
                {
                    // The reversal code is validated against its own settlement number,
                    // tnReversevallan, not the main tnVallan.
                    loDatatable = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcReversalbooktypecode, tnReversevallan, System.DateTime.Now, loLdcommon);
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (sw != null)
                        {
                            sw.Dispose();
                        }
                        lcsqlstatement = null;
                        if (loDatatable != null)
                        {
                            loDatatable.Dispose();
                        }
                        loDatatable = null;
                        return null;
                    }
                }
                // Clears the previous result before the provisional check. If the reversal check
                // was skipped, this clears the main-code table again.
                loDatatable.Clear();
                if (tcProvisionalbooktypecode.Trim() != "")
                {
                    // The provisional code is paired with tnProvVallan for its check.
                    loDatatable = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcProvisionalbooktypecode, tnProvVallan, System.DateTime.Now, loLdcommon);
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (sw != null)
                        {
                            sw.Dispose();
                        }
                        lcsqlstatement = null;
                        if (loDatatable != null)
                        {
                            loDatatable.Dispose();
                        }
                        loDatatable = null;
                        return null;
                    }
                }
                loDatatable.Clear();
                if (tcAuctionbooktypecode.Trim() != "")
                {
                    // The auction code is paired with tnAucvallan for its check.
                    loDatatable = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcAuctionbooktypecode, tnAucvallan, System.DateTime.Now, loLdcommon);
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (sw != null)
                        {
                            sw.Dispose();
                        }
                        lcsqlstatement = null;
                        if (loDatatable != null)
                        {
                            loDatatable.Dispose();
                        }
                        loDatatable = null;
                        return null;
                    }
                }
                loDatatable.Clear();
                if (tcClosebooktypecode.Trim() != "")
                {
                    // The close code is paired with tnClosevallan. Once this passes, every
                    // supplied code has been confirmed before any directory or file is touched.
                    loDatatable = loLdAddon.getSettlementmaster(tnDatasessionid, 5, tcExchangecode, tcClosebooktypecode, tnClosevallan, System.DateTime.Now, loLdcommon);
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        if (sw != null)
                        {
                            sw.Dispose();
                        }
                        lcsqlstatement = null;
                        if (loDatatable != null)
                        {
                            loDatatable.Dispose();
                        }
                        loDatatable = null;
                        return null;
                    }
                }
                //create the settlement location
                if (tcFilePath.Trim() == "")
                {
                    // With no folder given, the export goes to the user's temporary folder.
                    // Path.GetTempPath returns a path ending in a directory separator, which
                    // matters when the file name is appended later.
                    lcDirname = Path.GetTempPath();
                }
                else
                {
                    // A supplied folder is used trimmed of surrounding spaces. A null tcFilePath
                    // throws at the Trim in the test above, and the outer catch handles it.
                    lcDirname = tcFilePath.Trim();
                }
                // Directory.CreateDirectory succeeds without change when the folder already
                // exists. Only real failures, such as a missing permission or an invalid path,
                // reach the catch.
                try
                {
                    //check and create the module directy if its doesnt exist
                    Directory.CreateDirectory(lcDirname);
                }
                catch (Exception exc)
                {
                    // The failure is reported and logged with the stack trace, and the method
                    // returns without touching the database query.
                    loLdcommon.gcErrormessage = "Error while creating the directory to store settlement data ." + lcDirname + ".Check if you have permission to write in to this specified segment";
                    loLdcommon.WriteToErrorLog(StringTable.GetString(159793), exc.StackTrace, loLdcommon.gcErrormessage, "", "", "");
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Each code has its single quotes doubled so it reads as one Oracle string literal
                // wherever it is spliced. For example, AB'C becomes AB''C. This runs after the
                // getSettlementmaster checks, so those checks saw the raw codes. The
                // null-conditional leaves a null code null, and a null concatenated into a string
                // contributes nothing.
                tcExchangecode = tcExchangecode?.Replace("'", "''");
                tcInternalcode = tcInternalcode?.Replace("'", "''");
                tcBooktypecode = tcBooktypecode?.Replace("'", "''");
                tcReversalbooktypecode = tcReversalbooktypecode?.Replace("'", "''");
                tcProvisionalbooktypecode = tcProvisionalbooktypecode?.Replace("'", "''");
                tcAuctionbooktypecode = tcAuctionbooktypecode?.Replace("'", "''");
                tcClosebooktypecode = tcClosebooktypecode?.Replace("'", "''");
                // The close-auction code is escaped like the others even though it was never
                // validated. It may be empty, in which case its filters receive an empty value.
                tcCloseaucbooktypecode = tcCloseaucbooktypecode?.Replace("'", "''");
                // The version lookup is keyed by the escaped exchange code and the session's
                // financial year from loLdcommon.
                lcVersion = "select exchange_version_billsoft from l_exchange where exchange_code ='" + tcExchangecode + "' and financial_year ='" + loLdcommon.gcFinancialyear + "'";
                lnWhereclauses = 1;
                lnAccessall = 1;
                lcAccessname = string.Empty;
                // getExchangeparameter receives the where flag 1, the access-all flag 1, the
                // version query, the backend name, a fixed label, the exchange code and the
                // operation. Like the earlier helpers, it reports success through an "OK" prefix
                // in gcErrormessage.
                loVersion = loLdAddon.getExchangeparameter(lnWhereclauses, lnAccessall, lcVersion, lcAccessname, tcBackend, "Exchangeparameter", tcExchangecode, tcOperation, loLdcommon);

                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                    }
                    lcsqlstatement = null;
                    if (loVersion != null)
                    {
                        loVersion.Dispose();
                    }
                    loVersion = null;
                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                    }
                    loDatatable = null;
                    return null;
                }
                // Takes the first row's version, trims it and left-pads it with zeros to four
                // characters. For example, 7 becomes 0007, while 12345 stays 12345 because PadLeft
                // never truncates. A DBNull converts to an empty string and becomes 0000. If the
                // lookup returned no rows, Rows[0] throws and the outer catch returns null. The
                // value is used only in the non-181427 file name.
                string lcExchangeversion = Convert.ToString(loVersion.Rows[0]["exchange_version_billsoft"]).Trim().PadLeft(4, '0');
                loClientmaster = new DataTable();
                    lcWhereclauses = "";
                // The filter is added only when the internal code has at least one non-whitespace
                // character. An empty or blank code leaves lcWhereclauses empty, so selection 1
                // runs for all clients.
                if (string.IsNullOrEmpty(tcInternalcode) == false && string.IsNullOrWhiteSpace(tcInternalcode) == false)
                {
                    // Built from the already escaped code, so a quote inside it stays within the
                    // literal.
                    lcWhereclauses = "and a.cln_impclicod ='" + tcInternalcode + "'";
                }
                lcsqlstatement = "";
                // Only selections 1 and 2 build a statement. Any other value leaves lcsqlstatement
                // empty, and the adapter below is then given an empty command text.
                switch (tnAngleselection)
                {
                    // Selection 1 concatenates a long run of fixed fragments. Firm, exchange, book
                    // type and settlement-number filters are spliced in at fixed points for each
                    // book type: main, reversal, provisional, auction, main again, then close with
                    // close-auction. Operation-dependent blocks and firm-only filters follow.
                    case 1:
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160135);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160180);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160265);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160350);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160530);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(100226);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160603);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160696);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160809);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160914);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161019);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161120);
                        // First filter group for the main book type: firm number, exchange, book
                        // type, then tnVallan. Each text value is followed by a literal single
                        // quote.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161217) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161276) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161343) + tcBooktypecode + "'";
                        // The settlement number is written with plain int ToString and is not
                        // quoted by this code. The same fragment 15175 follows every settlement
                        // number spliced this way.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161422) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161483);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161554);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161647);
                        // The client filter in this part is guarded, so a blank internal code adds
                        // nothing here.
                        if (string.IsNullOrEmpty(tcInternalcode) == false && string.IsNullOrWhiteSpace(tcInternalcode) == false)
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(161738) + tcInternalcode + "'";
                        }
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161791);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161816);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161867);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161916);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161937);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162091);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162118);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162139);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162218);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162291);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162354);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162453);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162494);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162561);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162660);
                        // Second main-book group. It uses its own set of fragments, with the
                        // settlement number placed before the book type instead of after it.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162757) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162816) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162879) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162936) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162995);
                        // Unlike the guarded filter above, this splice of the internal code is
                        // unconditional. A blank code puts an empty value between fragments 163074
                        // and 22666.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163074) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163248);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(54080);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163331);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163390);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(45710);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163470);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163563);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163656);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163790);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(120411);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163867);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(163948);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164027);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164064);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164202);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164227);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164310);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164391);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164466);
                        // Third main-book group, with another fragment 164610 inserted between the
                        // firm and exchange filters.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164537) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164610);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164715) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164786) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164853) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164918);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165015);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165124);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165219);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165256);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165339);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165422);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165499);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165566);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165651);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165778);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165849);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165900);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165991);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166102);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166205);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166320);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166443);
                        // Reversal group. It reuses the firm fragment 161217 from the first group
                        // but uses separate fragments for exchange, book type and settlement
                        // number, fed with the reversal code and tnReversevallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161217) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166550) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166625) + tcReversalbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166710) + tnReversevallan.ToString() + StringTable.GetString(15175);
                        // Fragment 161554 appears in the first main group and again here, so an
                        // edit to that entry changes both parts of the statement.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161554);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166858);
                        // The only place lcWhereclauses is used. It sits between two copies of
                        // fragment 15175, so with no internal code only those two fragments are
                        // added.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(15175) + lcWhereclauses + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(96839);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166957);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167012);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167065);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167090);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167250);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167281);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167368);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167449);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167520);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167678);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167751);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167856);
                        // Second reversal group. It reuses the fragments of the second main group
                        // but splices in the reversal code and settlement number.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162757) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162816) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162879) + tnReversevallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162936) + tcReversalbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162995);
                        // Unconditional internal-code splice for the reversal part, closed by
                        // fragment 22666 as in the main part.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(167959) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168135);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(96839);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168220);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168281);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168334);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168355);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168402);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168497);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168592);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168689);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168784);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168859);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(168942);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169023);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169054);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169181);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165256);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165339);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165422);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169228);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169289);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169376);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165849);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165900);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165991);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166102);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166205);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166320);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166443);
                        // Provisional group. It shares the firm, exchange and settlement fragments
                        // with the reversal group; only the book type fragment, 169495, differs.
                        // It is fed with tnProvVallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(161217) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166550) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169495) + tcProvisionalbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166710) + tnProvVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169578);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169653);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169754);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169851);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169987);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170018);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170075);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170130);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170157);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170323);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170360);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170447);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170534);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170617);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170682);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170771);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170898);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(170973);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(165900);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171028);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171143);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171250);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171369);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171496);
                        // First auction group, with the firm, exchange, book type and settlement
                        // number fragments in the 1716xx-1718xx range and tnAucvallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171607) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171672) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171753) + tcAuctionbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171842) + tnAucvallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171917);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172002);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172093);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172200);
                        // Unconditional internal-code splice for the auction part. The same
                        // fragment pair is reused in the close part below.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172305) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(24971);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172414);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172475);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(169023);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172534);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172702);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172739);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172832);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172919);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172996);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173109);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173164);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173245);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173358);
                        // Second auction group, again with the settlement number placed before the
                        // book type.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173469) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173538) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173611) + tnAucvallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173678) + tcAuctionbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173747);
                        // Here the internal code is closed by fragment 174044 instead of 22666.
                        // The same closing fragment is used in the second close group.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173836) + tcInternalcode + StringTable.GetString(174044);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(112831);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174053);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174124);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(18248);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174187);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174226);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174323);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174420);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174471);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174611);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174736);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174793);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174854);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174931);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(174980);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175118);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(83311);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175241);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175300);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175371);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(102478);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175440);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175521);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175600);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175643);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175777);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175824);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175901);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(175978);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176105);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176226);
                        // Main book type once more, with its own fragment set 1763xx-1765xx and
                        // tnVallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176301) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176384) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176471) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176554) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176635);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176762);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176803);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176892);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(176981);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177066);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177137);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177230);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177362);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(16582);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177536);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177653);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177762);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(177883);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178013);
                        // Close group. It reuses the auction group's firm and exchange fragments,
                        // then chains the close code and tnClosevallan with the close-auction code
                        // and tnCloseaucVallan. Fragments 178219 and 178325 close each settlement
                        // number in place of 15175.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171607) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171672) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178126) + tcClosebooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171842) + tnClosevallan.ToString() + StringTable.GetString(178219);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178232) + tcCloseaucbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171842) + tnCloseaucVallan.ToString() + StringTable.GetString(178325);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172093);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(171917);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172200);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172305) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(120411);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178332);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178399);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(164027);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178464);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172702);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172739);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172832);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172919);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(172996);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173109);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173164);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173245);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(173358);
                        // Second close group. Both book types are spliced between fragment 178839
                        // and their own closing fragments, 178904 and 178986.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178638) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178703) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178772) + tnClosevallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178839) + tcClosebooktypecode + StringTable.GetString(178904);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178919) + tnCloseaucVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178839) + tcCloseaucbooktypecode + StringTable.GetString(178986);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(178995);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179080) + tcInternalcode + StringTable.GetString(174044);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(115636);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179284);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179349);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(41222);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179406);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179447);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179542);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179637);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179682);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179824);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(108115);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179951);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180006);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179637);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180077);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180219);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(108115);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(179951);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180346);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180413);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180486);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180535);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180622);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180707);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180752);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180896);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(180935);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(181032);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(181123);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(181208) + loLdcommon.gcFirmnumber + "'";
                        // The market date is formatted with the format string stored in entry
                        // 17069 under the invariant culture, so the SQL text does not change with
                        // the machine's regional settings.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(181301) + tdMarketdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(181406);
                        // Two mirrored blocks follow. Both share fragments 181479, 181780 and the
                        // firm, exchange and book-type splices. In the 181427 operation, the first
                        // block takes 181580 plus 181681 and the second takes 182193; any other
                        // operation swaps them.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181430);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181580);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181681);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            // These splices use only the main book type; the settlement number is
                            // not part of this block.
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181942) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182027) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        else
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181430);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182193);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181942) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182027) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        // Mirror of the block above. Its leading fragment is 182294 instead of
                        // 181430, and its exchange and book-type fragments are 182353 and 182440.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182294);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182193);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182353) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182440) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        else
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182294);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181580);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181681);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182353) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182440) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182529);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182564);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182659);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182760);
                        // A firm-only filter with its own fragment. It is followed by fixed text
                        // that takes no parameters.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182813) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182896);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(182987);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183094);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183135);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183200);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183342);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183626);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183705);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(183987);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(184064);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(184143);
                        // Operation-specific block built around fragment 184329. For the 181427
                        // operation, the main book type is spliced repeatedly between fixed
                        // fragments. tnVallan is then added eleven times, each time followed by a
                        // literal single quote.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(63720);
                            // The same book type is inserted three times in one expression, so it
                            // must already be escaped, which the earlier quote-doubling step
                            // ensures.
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184362) + tcBooktypecode + StringTable.GetString(184385) + tcBooktypecode + StringTable.GetString(184408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184433);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184474);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184499);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184540);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184499);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184565);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184590);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184631) + tcBooktypecode + StringTable.GetString(184654);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184745);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(107408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184786);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184827);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(63720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184362) + tcBooktypecode + StringTable.GetString(184882);
                            // Here the settlement number is followed by a single quote, unlike the
                            // other settlement filters, which end with fragment 15175.
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184907) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184950) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184474);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184993) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184540);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185036) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184565);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185079) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185122);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185147) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184654);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185190) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185233) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185276);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185301) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(107408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185344) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185387);
                        }
                        else
                        {
                            // Non-181427 branch. It splices the book type seven times against
                            // different closing fragments and uses tnVallan only once, at its end,
                            // closed by fragment 185797.
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(63720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185446);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185471);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185510);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185535);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185574);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185471);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185599);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185535);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184565);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185624);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184631) + tcBooktypecode + StringTable.GetString(184654);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185663);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185702);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(107408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185741);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184827);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185780) + tnVallan.ToString() + StringTable.GetString(185797);
                        }
                        // From here to the firm filters below, only fixed fragments are appended.
                        // Several entries, such as 187348 and 188718, appear twice.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(26613);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(27228);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(185838);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(26688);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(26771);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(26854);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(26955);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(27064);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(185913);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(185992);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186079);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186186);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186295);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186402);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186507);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186612);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186713);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186818);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(186923);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187018);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187065);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187114);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187233);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187348);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187375);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187480);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187585);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187690);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187860);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187967);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188086);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188258);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188426);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188594);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188687);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188718);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188745);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(187348);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188804);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188978);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189083);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189204);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189370);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189540);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(188718);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189571);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189630);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189663);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189722);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189815);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189890);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(189999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190108);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190183);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190292);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190401);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190468);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190569);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190670);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190739);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190842);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(190945);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191020);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191133);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(20790);
                        // Two firm-only filters, each with its own fragment, close the
                        // parameterised part of selection 1.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191246) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191307);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191599);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191666) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(191729);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192023);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192084);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192382);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192457);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192769);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(192854);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193176);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193241);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193543);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193570);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193607);
                      // Ends selection 1. None of the statements for selection 2 below are added
                      // to it.
                      break;
                    // Selection 2 follows the same scheme with its own fragments. It covers the
                    // main book type three times, reversal combined with auction three times,
                    // auction three times, main once more, close with close-auction once, then the
                    // same operation blocks as selection 1 and several firm-only filters.
                    case 2:
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(160135);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193646);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193723);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193831);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193934);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194138);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194320);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194385);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194430);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194505);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194602);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194691);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194792);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194901);
                        // First main-book group for selection 2: firm, exchange, book type and
                        // tnVallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194994) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195055) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195124) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195201) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195333);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195424);
                        // Guarded client filter. It uses the same fragment 161738 as selection 1,
                        // so a blank code adds nothing.
                        if (string.IsNullOrEmpty(tcInternalcode) == false && string.IsNullOrWhiteSpace(tcInternalcode) == false)
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(161738) + tcInternalcode + "'";
                        }
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195515);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195574);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195670);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195944);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195979);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162091);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196412);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196457);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196524);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        // Second main-book group, reused in the same form for the third group
                        // further down.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197092) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        // Unconditional internal-code splice. A blank code leaves an empty value
                        // between fragments 197289 and 22666.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197289) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197404);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197527);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197837);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195944);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162091);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197888);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196457);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196524);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197092) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197289) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197933);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197527);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198050);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195944);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198101);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198120);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198240);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198331);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198426);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198562);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198635);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198801);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198931);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193646);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193723);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193831);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193934);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198964);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199110);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194385);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194430);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194505);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194602);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194691);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194792);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194901);
                        // The reversal and auction codes are spliced into a single filter, and
                        // that filter carries tnReversevallan, not tnAucvallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194994) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195055) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199155) + tcReversalbooktypecode + StringTable.GetString(199234) + tcAuctionbooktypecode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199301) + tnReversevallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199364);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195424);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195333);
                        // Guarded client filter for the reversal-with-auction part.
                        if (string.IsNullOrEmpty(tcInternalcode) == false && string.IsNullOrWhiteSpace(tcInternalcode) == false)
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(161738) + tcInternalcode + "'";
                        }
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195515);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195574);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195670);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199476);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199608);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196412);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199635);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199744);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnReversevallan.ToString() + StringTable.GetString(15175);
                        // Same reversal-with-auction pairing, spliced between fragments 199851 and
                        // 199906 and again tied to tnReversevallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199851) + tcReversalbooktypecode + StringTable.GetString(199906) + tcAuctionbooktypecode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197404);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        // Internal code closed by 199949 in this part instead of 22666.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197289) + tcInternalcode + StringTable.GetString(199949);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197837);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199608);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197888);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199635);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199744);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnReversevallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199851) + tcReversalbooktypecode + StringTable.GetString(199906) + tcAuctionbooktypecode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199958);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197289) + tcInternalcode + StringTable.GetString(199949);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198050);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(45710);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200075);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200114);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200203);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200292);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200385);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200476);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200565);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200634);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200796);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193646);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193723);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193831);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193934);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200825);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194320);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194385);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194430);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194505);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194602);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194691);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194792);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194901);
                        // Auction-only group. Its firm fragment, 200971, differs from the main
                        // group's 194994; the settlement number is tnAucvallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200971) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195055) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195124) + tcAuctionbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199301) + tnAucvallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199364);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195333);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195424);
                        // Unconditional internal-code splice with fragment 201032. The same
                        // fragment is reused in the close part.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201032) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195515);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195574);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195670);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201127);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162091);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196412);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196457);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199744);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnAucvallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197092) + tcAuctionbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197404);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        // The auction parts use fragment 201261 ahead of the internal code, where
                        // the main parts use 197289.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201261) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197837);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(162091);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196309);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197888);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196457);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199744);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196631);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196676);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196735);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196830);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196923) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(196984) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197041) + tnAucvallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197092) + tcAuctionbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197145);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197933);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197218);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201261) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197604);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197669);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(197728);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(198050);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(199439);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201403);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201414);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201445);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201530);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201615);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201704);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201797);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201886);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201947);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202054);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202121);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202238);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202277);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202342);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202407);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202522);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202748);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202857);
                        // Main book type once more, with fragments 2029xx-2031xx and tnVallan.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202924) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(202997) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203066) + tcBooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203131) + tnVallan.ToString() + StringTable.GetString(15175);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203194);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203311);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193646);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193723);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193800);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193831);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193934);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(193999);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194036);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194081);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203344);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203488);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194385);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194430);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194505);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194602);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194691);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194792);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(194901);
                        // Close group for selection 2. The close code with tnClosevallan and the
                        // close-auction code with tnCloseaucVallan are joined by fragments 178219
                        // and 178325, as in selection 1.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(200971) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195055) + tcExchangecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203630) + tcClosebooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166710) + tnClosevallan.ToString() + StringTable.GetString(178219);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203707) + tcCloseaucbooktypecode + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(166710) + tnCloseaucVallan.ToString() + StringTable.GetString(178325);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195333);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195424);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(201032) + tcInternalcode + StringTable.GetString(22666);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195515);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195574);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195633);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195670);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195850);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195893);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(195944);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203784);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203799);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203832);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(203921);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204010);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204103);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204200);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204293);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204362);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204477);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(45710);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204538);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204567);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204719);
                        // Firm-only filter ahead of the operation blocks.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204796) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(204873);
                        // The two mirrored operation blocks repeat those of selection 1 fragment
                        // for fragment, so an edit to one copy does not reach the other.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181430);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181580);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181681);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181942) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182027) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        else
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181430);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182193);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181942) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182027) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182294);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182193);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182353) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182440) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        else
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182294);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181479);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181580);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181681);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181780);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(181853) + loLdcommon.gcFirmnumber + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182353) + tcExchangecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182440) + tcBooktypecode + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(79679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(182114);
                        }
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205021);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205046);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205190);
                        // Another firm-only filter between the operation blocks and the book-type
                        // block.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205231) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205290);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205357);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205444);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205501);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205645);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205708);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205781);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205846);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(205945);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206014);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206077);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206150);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206215);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206312);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206381);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206450);
                        // The 181427 branch is identical to selection 1's. The other branch uses
                        // its own fragments 206626 through 207070 and ends with tnVallan closed by
                        // 185797.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(63720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184362) + tcBooktypecode + StringTable.GetString(184385) + tcBooktypecode + StringTable.GetString(184408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184433);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184474);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184499);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184540);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184499);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184565);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184590);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184631) + tcBooktypecode + StringTable.GetString(184654);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184679);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184745);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(107408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184786);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184827);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(63720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184362) + tcBooktypecode + StringTable.GetString(184882);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184907) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184950) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184474);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184993) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184540);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185036) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184565);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185079) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185122);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185147) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184654);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185190) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(184720);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185233) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(184329) + tcBooktypecode + StringTable.GetString(185276);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185301) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(107408);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185344) + tnVallan.ToString() + "'";
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(185387);
                        }
                        else
                        {
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206626);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206662);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206691);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206710);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206739);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206758);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206691);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206787);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206739);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206816);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206845);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206864) + tcBooktypecode + StringTable.GetString(206891);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206920);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206641) + tcBooktypecode + StringTable.GetString(206939);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206968);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(206987);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(207006);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(207025);
                            lcsqlstatement = lcsqlstatement + StringTable.GetString(207070) + tnVallan.ToString() + StringTable.GetString(185797);
                        }
                        // Fixed fragments only until the two firm filters further down.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207077);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207142);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207207);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207274);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207347);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207422);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207513);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207612);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207681);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207750);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207829);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(207928);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208025);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208112);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208149);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208188);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208299);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208406);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208423);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208522);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208617);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208638);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208663);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208710);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208725);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208824);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208917);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208638);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208940);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(208985);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209173);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209365);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209464);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209581);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209779);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209874);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209977);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210078);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210199);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210433);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209264);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209365);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210542);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210792);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209874);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(209977);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(210903);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(206626);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211020);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211105);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211210);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211315);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211422);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211539);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211654);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211761);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211868);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(211975);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212084);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212203);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212320);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212443);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212470);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212491);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212520);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212635);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212752);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(212888);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213005);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213048);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213083);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213126);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213155);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213196);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213233);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213302);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213409);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213516);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213627);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213688);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213787);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213886);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(213991);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214054);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214155);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214256);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214363);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214432);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214539);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214646);
                        // The last two parameterised splices of selection 2, both on the firm
                        // number.
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214701) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214760);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214835);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214920);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(214997);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215112);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215171) + loLdcommon.gcFirmnumber + "'";
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215232);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215307);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215392);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215469);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215586);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215641);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215307);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215392);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215716);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215837);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215641);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215307);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215392);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215906);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216042);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216121);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216389);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215641);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215307);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(215392);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216448);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216573);
                        lcsqlstatement = lcsqlstatement + StringTable.GetString(216602);
                        // Ends selection 2; the statement is now complete for either selection.
                        break;
                }



                // The adapter is stored on the shared loLdcommon object rather than in a local, so
                // the finally block can dispose it. Fill loads every returned row into
                // loClientmaster and creates its columns from the result set.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsqlstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loClientmaster);

                // An empty result ends the run before any file is created, so no empty export file
                // is left behind.
                if (loClientmaster.Rows.Count == 0)
                {
                    // The message covers both an empty selection and the case where the query's
                    // own conditions remove every row.
                    loLdcommon.gcErrormessage = "No data found or No data having difference greater than Zero";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null)
                    {
                        sw.Dispose();
                    }
                    lcsqlstatement = null;
                    if (loVersion != null)
                    {
                        loVersion.Dispose();
                    }
                    loVersion = null;
                    if (loClientmaster != null)
                    {
                        loClientmaster.Dispose();
                    }
                    loClientmaster = null;
                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                    }
                    loDatatable = null;
                    return null;
                }
                // The file name depends on the operation. The 181427 operation stamps it with the
                // payout date formatted with entry 216765. Any other operation uses today's date
                // plus the padded exchange version between fragments 216791 and 216794.
                lcFilename = string.Empty;
                if (tcOperation.Trim() == StringTable.GetString(181427))
                    lcFilename = StringTable.GetString(216726) + tdPayoutdate.ToString(StringTable.GetString(216765)) + StringTable.GetString(216782);
                else
                    lcFilename = StringTable.GetString(216726) + System.DateTime.Today.ToString(StringTable.GetString(216765)) + StringTable.GetString(216791) + lcExchangeversion + StringTable.GetString(216794);
                // The folder and file name are joined with fragment 216803, not with Path.Combine.
                lcFilepath = lcDirname + StringTable.GetString(216803) + lcFilename;
                // StreamWriter(string) creates the file or overwrites an existing one with the
                // same name, so a rerun on the same date replaces the earlier export.
                sw = new StreamWriter(lcFilepath);

                // Header line. In the 181427 operation it carries the payout date and the total
                // row count padded to seven digits; for example, 42 rows gives 0000042. Other
                // operations write a fixed header from entry 216813.
                if (tcOperation.Trim() == StringTable.GetString(181427))
                {
                    sw.WriteLine(StringTable.GetString(216806) + tdPayoutdate.ToString(StringTable.GetString(216765)) + StringTable.GetString(22622) + loClientmaster.Rows.Count.ToString().PadLeft(7, '0'));
                }
                else
                {
                    sw.WriteLine(StringTable.GetString(216813));
                }
                for (int i = 0; i <= loClientmaster.Rows.Count - 1; i++)
                {
                    // Selection 1 only recomputes columns in the returned table. No data lines are
                    // written for it, so its file holds just the header.
                    if (tnAngleselection == 1)
                    {
                        // The result column 217024 starts from column 217009 according to its
                        // sign. A positive value adds 217043. A negative value adds 217068, and
                        // then adds 217043 if that is also negative. Exactly zero matches neither
                        // branch, and 217024 keeps the value the query returned.
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) > 0)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217043)]);
                        }
                        else if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) < 0)
                        {
                            // For example, with 217009 at -10, 217068 at 4 and 217043 at -2, this
                            // gives -6, and the step below brings it to -8.
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217068)]);
                            if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217043)]) < 0)
                            {
                                loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217043)]);
                            }
                        }
                        // Columns 217095, 217122, 217149 and 217174 are added when non-zero, and
                        // 217199 is subtracted. Continuing the example at -8, a 217095 of 3 gives
                        // -5, and a 217199 of 1 gives -6.
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217095)]) != 0)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217095)]);
                        }
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217122)]) != 0)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217122)]);
                        }
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217149)]) != 0)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217149)]);
                        }
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217174)]) != 0)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) + Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217174)]);
                        }
                        if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217199)]) != 0)
                        {
                            // The only subtraction in the chain. Its order relative to the
                            // additions does not change the sum, but it must come before the
                            // product below.
                            loClientmaster.Rows[i][StringTable.GetString(217024)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) - Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217199)]);
                        }
                        // Column 217222 becomes the final 217024 times column 217243. In the
                        // example, -6 times 2.5 gives -15. This must run after all the
                        // adjustments, because it reads the updated 217024.
                        loClientmaster.Rows[i][StringTable.GetString(217222)] = Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217024)]) * Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217243)]);
                    }
                    else if (tnAngleselection == 2)
                    {
                        // The balance indicator starts from the query's column 217266 and is
                        // changed by the rules below before being written as the last field.
                        Int32 closingopnbalanceind = Convert.ToInt32(loClientmaster.Rows[i][StringTable.GetString(217266)]);

                        // With tnReconciliation at 3, a positive column 217281 forces the
                        // indicator to 3. A zero or negative value leaves it unchanged.
                        if (tnReconciliation == 3)
                        {
                            if (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217281)]) > 0) 
                            {
                                closingopnbalanceind = tnReconciliation;
                            }
                        }
                        // The auction flag is tested after the reconciliation rule, so it wins. It
                        // folds the absolute value of 217281 into 217296, zeroes 217281 and sets
                        // the indicator to 0. For example, 217296 of -4 and 217281 of 5 become 9
                        // and 0.
                        if (tnAuctionExch == 1)
                        {
                            loClientmaster.Rows[i][StringTable.GetString(217296)] = Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217296)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217281)]));
                            loClientmaster.Rows[i][StringTable.GetString(217281)] = 0;
                            closingopnbalanceind = 0;
                        }
                        else if (tnCloseExch == 1)
                        {
                            // The close flag is tested only when the auction flag is not 1. It
                            // moves the absolute value of 217281 into 217317 and zeroes 217281,
                            // but it leaves the indicator as it was.
                            loClientmaster.Rows[i][StringTable.GetString(217317)] = Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217317)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217281)]));
                            loClientmaster.Rows[i][StringTable.GetString(217281)] = 0;
                        }
                        // For a single-client run, indicator 2 is reported as 1. Because this runs
                        // last, an indicator already set to 0 by the auction rule or 3 by
                        // reconciliation is not affected.
                        if (string.IsNullOrWhiteSpace(tcInternalcode) == false && closingopnbalanceind == 2)
                        {
                            closingopnbalanceind = 1;
                        }
                        // Both branches write the same eleven fields joined by entry 22622. The
                        // 181427 operation adds the prefix from entry 217338 in front of them.
                        if (tcOperation.Trim() == StringTable.GetString(181427))
                        {
                            // The fields, in order, are: columns 217345 and 217368; trimmed
                            // columns 22348, 122577 and 217395; a side marker, 217413 when 217009
                            // is positive and 217410 otherwise, including zero; the absolute value
                            // of 217009; the sum of the absolute values of 217296 and 217416; the
                            // sum of the absolute values of 217317 and 217439; the signed 217281;
                            // and the indicator. Numbers are converted with the current culture.
                            sw.WriteLine(StringTable.GetString(217338) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217345)]) + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217368)]) + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(22348)]).Trim() + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(122577)]).Trim() + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217395)]).Trim() + StringTable.GetString(22622) + (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) > 0 ? StringTable.GetString(217413) : StringTable.GetString(217410)) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]))) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217296)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217416)]))) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217317)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217439)]))) + StringTable.GetString(22622) + Convert.ToString(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217281)])) + StringTable.GetString(22622) + closingopnbalanceind.ToString());
                        }
                        else
                        {
                            // Same line without the prefix, so downstream readers of the two
                            // formats differ only in that leading entry.
                            sw.WriteLine(Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217345)]) + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217368)]) + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(22348)]).Trim() + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(122577)]).Trim() + StringTable.GetString(22622) + Convert.ToString(loClientmaster.Rows[i][StringTable.GetString(217395)]).Trim() + StringTable.GetString(22622) + (Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]) > 0 ? StringTable.GetString(217413) : StringTable.GetString(217410)) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217009)]))) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217296)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217416)]))) + StringTable.GetString(22622) + Convert.ToString(Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217317)])) + Math.Abs(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217439)]))) + StringTable.GetString(22622) + Convert.ToString(Convert.ToDouble(loClientmaster.Rows[i][StringTable.GetString(217281)])) + StringTable.GetString(22622) + closingopnbalanceind.ToString());
                        }
                    }
                }
                // Closing the writer flushes its buffer to disk. The second Dispose call below is
                // harmless after Close.
                if (sw != null)
                {
                    sw.Close();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (sw != null)
                {
                    sw.Dispose();
                }
                lcsqlstatement = null;
                // Releases the version and lookup tables. The filled loClientmaster is kept
                // because it is the return value.
                if (loVersion != null)
                {
                    loVersion.Dispose();
                }
                loVersion = null;
                if (loDatatable != null)
                {
                    loDatatable.Dispose();
                }
                loDatatable = null;
                // tcExportfile is set only here, so callers receive a path only when the file has
                // been fully written and closed.
                tcExportfile = lcFilepath;
                // On success the helper's OK message is replaced by the row count, which includes
                // every filled row, not only the rows written to the file.
                loLdcommon.gcErrormessage = "Total Number of Rows Found :" + loClientmaster.Rows.Count.ToString();
                return loClientmaster;
            }
            catch (Exception exc)
            {
                // Any exception raised in the try block ends up here, including a missing version
                // row, DBNull values and query or file errors.
                String lcTrace = String.Empty;

                if (Regex.IsMatch(exc.StackTrace, @"at\s(.*\.cs:.*)"))
                {
                    if (Regex.Match(exc.StackTrace, @"at\s(.*\.cs:.*)").Index > 0)
                    {
                        // Takes the stack trace from six characters past the first occurrence of
                        // at. For example, if at first appears at index 3, the extracted text
                        // starts at index 9.
                        lcTrace = Convert.ToString(exc.StackTrace.Substring(exc.StackTrace.IndexOf("at", 0) + 6));
                    }
                }

                // The message combines a fixed prefix, the exception text, the current method name
                // from reflection and the extracted trace.
                loLdcommon.gcErrormessage = "Error while processing the getopeninterestreportdetails." + exc.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + " in " + lcTrace;
                // The log entry carries the firm number and the statement as far as it was built,
                // which on a fill failure is the complete query.
                loLdcommon.WriteToErrorLog(StringTable.GetString(217462), exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcsqlstatement);
                // On failure the writer is closed but the file is not removed, so a partly written
                // export may remain on disk while tcExportfile stays null.
                if (sw != null)
                {
                    sw.Close();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Dispose connection and dataadpter
                if (loLdcommon.moDataadapter != null)
                {
                    // Disposes whatever adapter is on the shared loLdcommon object, including one
                    // left there by an earlier call when this call exits before creating its own.
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;

                // The connection is disposed and cleared on every exit, so loLdcommon.gcConn is
                // null afterwards and the caller must supply a new open connection before the next
                // call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion

    }

}
