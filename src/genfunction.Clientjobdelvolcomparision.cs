/*
 * Builds an Oracle SQL query comparing client job volumes over a date range, runs it on the
 * caller's connection, and returns the rows as a DataTable. It returns null with a message in
 * gcErrormessage when the checks fail or an exception is thrown. The query text comes from
 * StringTable pieces picked by id, and the user's firm number, branch or hierarchy filters and
 * dates are inserted between them. The connection and adapter held on the ldclasslibrary instance
 * are disposed and set to null on every exit, so each call needs a fresh, open connection.
 */
using System;
using System.Data;
using System.Data.OleDb;
using static System.Convert;
using Ldcommon;
using BLL;
using System.Data.Common;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Reads the connection, firm number, user id, branch id and filter flags from loLdcommon,
        /// and writes gcErrormessage and moDataadapter back to it. Any tnAngleselection other than
        /// 1, including 0 or negatives, takes the second query layout.
        /// </summary>
        public DataTable Clientjobdelvolcomparision(DateTime tdStartdate, DateTime tdEnddate, int tnAngleselection, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log.
            string lcAddsql = string.Empty;
            try
            {
                // The connection is not opened here, so the caller must open it first. This early
                // return still reaches the finally block, which disposes gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "connection failure";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS the check
                // passes and the query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "App handling Excel should run in 64-bit process";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                string lcBranches, lcBranchheadoffice;
                DataTable loResult = new DataTable();
                // Equal start and end dates are allowed. Only a start after the end is rejected.
                if (tdStartdate > tdEnddate)
                {
                    loLdcommon.gcErrormessage = "Invalid Date Filter";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // Both filters stay empty unless the branch id starts with "A" and is not
                // "A-HOFF". In that case the query gets no branch restriction. An empty gcBranchid
                // makes Substring throw, and the catch returns null.
                lcBranches = string.Empty;
                lcBranchheadoffice = string.Empty;
                // lcBranches goes into the detail part of the query and lcBranchheadoffice into
                // the head-office part. They start the same, but only lcBranches gets the
                // hierarchy and join conditions.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "A-HOFF")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int m = 0;
                            // An explicit IN list is built when the sub-branch array has at most
                            // 75 entries or the login is individual. Otherwise a subquery on
                            // ldv_3006 picks the branches.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranches = " and branch_id_code in (";
                                lcBranchheadoffice = " and branch_id_code in (";
                                // The loop stops at the first blank entry, so trailing blanks in
                                // the array are ignored. For {"B1","B2",""} the result is " and
                                // branch_id_code in ( 'B1', 'B2')": a comma is added after B1, and
                                // ")" plus a break come after B2 because the next entry is blank.
                                for (m = 0; m <= loLdcommon.gaSubbranchho.Length - 1; m++)
                                {
                                    lcBranches = lcBranches + " '" + loLdcommon.gaSubbranchho[m] + "'";
                                    lcBranchheadoffice = lcBranchheadoffice + " '" + loLdcommon.gaSubbranchho[m] + "'";

                                    // The last array element has no next entry to check, so the
                                    // list is closed with ")" here.
                                    if (m + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[m + 1].Trim() != string.Empty)
                                        {
                                            lcBranches += ",";
                                            lcBranchheadoffice += ",";
                                        }
                                        else
                                        {
                                            lcBranches += ")";
                                            lcBranchheadoffice += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranches += ")";
                                        lcBranchheadoffice += ")";
                                    }
                                }

                                // Any one flag turns on the hierarchy filter. It also adds join
                                // conditions between t1 and vc, so the SQL pieces used with
                                // lcBranches must supply a vc alias.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 ||
                                    loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    m = 0;
                                    lcBranches += " and t1.firm_number = vc.firm_number and t1.user_for_code = vc.user_id_code and (";
                                    // Each code becomes an equality on one t1 column, joined with
                                    // " or " inside parentheses. For {"D1","D2"} with the dealer
                                    // flag this gives "( t1.upline_min_3 ='D1' or t1.upline_min_3
                                    // ='D2')". As in the branch list, a blank entry ends the group
                                    // early.
                                    for (m = 0; m <= loLdcommon.gaSubbranchcode.Length - 1; m++)
                                    {
                                        // When several flags are set, the column comes from the
                                        // first match in this chain: family, sub-family, dealer,
                                        // current dealer, team leader, introducer.
                                        // cash_relation_code is used only when none of those is
                                        // set.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.upline_min_1 ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.upline_min_2 ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.upline_min_3 ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.dealer_code ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.team_leader_code ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranches = lcBranches + " t1.dealer_intro_code ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }
                                        else
                                        {
                                            lcBranches = lcBranches + " t1.cash_relation_code ='" + loLdcommon.gaSubbranchcode[m] + "'";
                                        }

                                        if (m + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[m + 1].Trim() != string.Empty)
                                            {
                                                lcBranches += " or ";
                                            }
                                            else
                                            {
                                                lcBranches += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranches += ")";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This path keeps the subquery inside the SQL instead of listing
                                // branches, and both filters add a join from t1 to a ts alias.
                                lcBranches = " and branch_id_code in (";
                                lcBranches = lcBranches + "select branch_id_code from ldv_3006 where admin_dealership = 1 and firm_number = " + loLdcommon.gcFirmnumber + " and user_id_code = '" + loLdcommon.gcUserid + "') ";
                                lcBranches += " and t1.user_for_code = ts.user_id_code";

                                lcBranchheadoffice = " and to_char(vc.sales_credit_date,'YYYY')||to_char(vc.sales_credit_date,'MM') in (";
                                lcBranchheadoffice = lcBranchheadoffice + "select to_char(vc.sales_credit_date,'YYYY')||to_char(vc.sales_credit_date,'MM') as cmonth from ldv_3006 where admin_dealership = 1 and firm_number = " + loLdcommon.gcFirmnumber + " and user_id_code = '" + loLdcommon.gcUserid + "') ";
                                lcBranchheadoffice += " and t1.user_for_code = ts.user_id_code";
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, both filters limit t1 to the user's single
                            // branch code.
                            lcBranches = " and t1.branch_id_code  = '" + loLdcommon.gcBranchcode + "'";
                            lcBranchheadoffice = " and t1.branch_id_code = '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // Both angle layouts share these two id sequences, the middle part after the dates
                // and the closing part, so changing an id here changes both queries.
                int[] laMiddleparts = {
                    290923, 290990, 291065, 291184, 291324, 54080, 291480, 291533, 291586, 291639,
                    291692, 291795, 291882, 291961, 292048, 292135, 292240, 292353, 292436, 292525,
                    292604, 292703, 292794, 292897, 292986, 293087, 293182, 293289, 293384, 293516,
                    293648, 293792, 293936, 294080, 294224, 294368, 294530, 294692, 294830, 294968,
                    295118, 295268, 295406, 295544, 295682, 295820, 295907, 296000, 296095, 296218,
                    296321, 296432, 296519 };
                int[] laTailparts = {
                    299027, 299106, 299213, 299312, 299427, 299554, 299667, 299778, 299924, 300054,
                    300133, 300240, 300335, 300426, 300539, 300646, 300725, 300832, 300935, 301042,
                    301165, 301299, 301406, 301529, 301671, 301786, 301913, 302067, 302178, 302324,
                    302490, 302601, 302745, 302909, 303028, 303176, 303352, 303463, 303611, 303779,
                    303906, 304058, 304246, 304361, 304515, 304685, 304800, 304948, 155477, 305112,
                    305195, 305264 };

                lcAddsql = "";
                // The two layouts differ in their opening pieces, in the piece before
                // lcBranchheadoffice, and in the block after the middle part. Only the first
                // layout adds the firm-number condition built from id 298408.
                if (tnAngleselection == 1)
                {
                    lcAddsql += ConcatStringTableParts(
                        289366, 289413, 289500, 289585, 289668, 179637, 289765, 289886, 108115, 289967,
                        290020, 179637, 289765, 290095, 108115, 289967, 290206, 179637, 290285, 289886,
                        108115, 289967, 290408, 179637, 290285, 290475, 108115, 289967, 290582, 290651);
                    // The firm number is placed between a StringTable piece and a closing quote,
                    // so it is inserted as a quoted SQL literal.
                    lcAddsql = lcAddsql + StringTable.GetString(290694) + loLdcommon.gcFirmnumber + "'";
                    lcAddsql = lcAddsql + StringTable.GetString(15175) + lcBranchheadoffice;
                    // Both dates are written as text in day/month/four-digit-year form. The
                    // StringTable pieces on each side of them receive that text.
                    lcAddsql = lcAddsql + StringTable.GetString(290761) + tdStartdate.ToString("dd/MM/yyyy") + StringTable.GetString(17090);
                    lcAddsql = lcAddsql + StringTable.GetString(290842) + tdEnddate.ToString("dd/MM/yyyy") + StringTable.GetString(17090);
                    lcAddsql += ConcatStringTableParts(laMiddleparts);
                    lcAddsql += ConcatStringTableParts(
                        296614, 296741, 212491, 296862, 296987, 297177, 297212, 297251, 212491, 297300,
                        297427, 297609, 297212, 297626, 297677, 297798, 297845, 297966, 298112, 298252);
                    lcAddsql = lcAddsql + StringTable.GetString(298408) + loLdcommon.gcFirmnumber + "'";
                    lcAddsql += ConcatStringTableParts(298505, 298572);
                    // lcBranches is appended straight after the quoted firm number. Its leading "
                    // and" ties the branch or hierarchy conditions to that part of the query.
                    lcAddsql = lcAddsql + StringTable.GetString(298693) + loLdcommon.gcFirmnumber + "'" + lcBranches;
                    lcAddsql += ConcatStringTableParts(298766, 298831);
                    lcAddsql = lcAddsql + StringTable.GetString(298952) + loLdcommon.gcFirmnumber + "'";
                    lcAddsql += ConcatStringTableParts(laTailparts);
                }
                else
                {
                    lcAddsql += ConcatStringTableParts(
                        289366, 289413, 289500, 289585, 289668, 179637, 289765, 289886, 108115, 289967,
                        290020, 305325, 289765, 289886, 108115, 289967, 305378, 179637, 289765, 290095,
                        108115, 289967, 290206, 179637, 290285, 289886, 108115, 289967, 290408, 305325,
                        290285, 290475, 108115, 289967, 305596, 179637, 290285, 290475, 108115, 289967,
                        305816, 290651);
                    // This mirrors the firm, branch and date steps of the first layout. Only the
                    // piece before lcBranchheadoffice uses a different id.
                    lcAddsql = lcAddsql + StringTable.GetString(290694) + loLdcommon.gcFirmnumber + "'";
                    lcAddsql = lcAddsql + StringTable.GetString(305887) + lcBranchheadoffice;
                    lcAddsql = lcAddsql + StringTable.GetString(290761) + tdStartdate.ToString("dd/MM/yyyy") + StringTable.GetString(17090);
                    lcAddsql = lcAddsql + StringTable.GetString(290842) + tdEnddate.ToString("dd/MM/yyyy") + StringTable.GetString(17090);
                    lcAddsql += ConcatStringTableParts(laMiddleparts);
                    lcAddsql += ConcatStringTableParts(
                        305892, 306024, 212491, 306149, 306279, 297177, 297212, 297251, 212491, 306473,
                        306605, 297609, 297212, 306791, 297798, 298505, 298572);
                    lcAddsql = lcAddsql + StringTable.GetString(298693) + loLdcommon.gcFirmnumber + "'" + lcBranches;
                    lcAddsql += ConcatStringTableParts(298766, 298831);
                    lcAddsql = lcAddsql + StringTable.GetString(298952) + loLdcommon.gcFirmnumber + "'";
                    lcAddsql += ConcatStringTableParts(laTailparts);
                }

                // The adapter is kept on loLdcommon rather than in a local, so the finally block
                // can dispose it on both the success and failure paths.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcAddsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loResult);
                // Even on success, gcErrormessage is overwritten with a row-count text, so callers
                // cannot tell failure from success by this field alone. A null return is what
                // signals failure.
                loLdcommon.gcErrormessage = "BranchCommdashboardsql Rows Count" + loResult.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // Clearing the SQL here means a later exception would log null instead of the
                // query.
                lcAddsql = null;

                return loResult;
            }
            catch (Exception e)
            {
                string lcErrorline = String.Empty;
                // The stack trace has ":line" markers only when line information is available.
                // Without them lcErrorline stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace, @":line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(e.StackTrace, @":line").Index > 0)
                    {
                        lcErrorline = e.StackTrace.Substring(Regex.Match(e.StackTrace, @":line").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = "#" + e.Message + Environment.NewLine + "Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " | " + "Source:" + lcErrorline;
                // The SQL built before the failure is logged with the message, which helps show
                // which filter or layout produced a bad query.
                loLdcommon.WriteToErrorLog("CommflowDashboardlog", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Admin", lcAddsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                return null;
            }
            finally
            {
                // Runs after every return, including the early validation exits. Afterwards
                // loLdcommon.gcConn is null, and the caller must set a new, open connection before
                // calling again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
