/*
 * Builds and runs an Oracle query that returns a DataTable of inactive clients for the current
 * firm. The query is limited by the login's branch scope, an optional list of branches and an
 * optional batch-date range. The SQL text is put together from numbered StringTable fragments,
 * with the firm number, branch clauses and filter clauses spliced in between them. The caller's
 * branch list goes through BindFilterlist and is bound as parameters. A preliminary query's row
 * count sets a 0/1 literal inside the main statement, and tnAcrosssegment picks one of two
 * statement layouts. Every exit leaves a message in gcErrormessage, and the finally block disposes
 * and nulls the adapter and connection on loLdcommon.
 */
using BLL;
using EmbeddedAssets;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null on any failure or when no rows come back. tnEntiredate
        /// 1 skips the date range; otherwise tdStartdate and tdEnddate are whole inclusive days.
        /// tnEntirebranch 0 restricts the result to the comma-separated codes in tcBranchcode.
        /// loLdcommon supplies the open connection, login scope and firm number, and receives the
        /// status text. Because the connection is disposed on exit, each call needs a freshly
        /// opened connection.
        /// </summary>
        public DataTable Clientinactive(int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, int tnEntirebranch,
                                                        string tcBranchcode, DateTime tdTodaydate, ldclasslibrary loLdcommon, int tnAcrosssegment)
        {
            // Declared outside the try so the catch block can log whatever statement text had been
            // built when the failure happened.
            string lcSqlStatement = string.Empty;

            try
            {
                #region Connection Open

                // Precondition: the caller must open the connection, because nothing here opens
                // it. Even on this early return, the finally block still disposes
                // loLdcommon.gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Process failed: Connection not open";
                    return null;
                }
                #endregion
                #region OS Architecture
                // Only a 32-bit process on a 64-bit OS is rejected here. A 64-bit process, or any
                // process on a 32-bit OS, passes this check.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Process failed: Platform x64 not supported";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                #endregion OS Architecture
                // lcValidbranches receives the login-scope branch clause and lcValidfilters the
                // optional family/dealer/team-leader style clause. Both stay empty unless the
                // block below fills them, and they are spliced into the SQL even when empty.
                string lcValidbranches = string.Empty;
                string lcValidfilters = string.Empty;
                #region Normal Login
                // The scope clause is built only when gcBranchid starts with "A" and is not
                // exactly "AMGLOBAL". Any other id leaves both strings empty. An empty gcBranchid
                // makes Substring throw, and the catch block turns that into a null return.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "AMGLOBAL")
                    {
                        // When gnSubho is 1, the clause covers a set of sub-branches. Any other
                        // value restricts the query to the single gcBranchcode in the else branch
                        // further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI = 0;
                            // If there are more than 75 sub-branch entries and the login is not
                            // individual, the branch list is not written out. Instead the clause
                            // is built from the firm number and user id, each followed by fixed
                            // fragments. In this case lcValidfilters is never built, because the
                            // filter block sits only in the else branch.
                            if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                            {
                                lcValidbranches = StringTable.GetString(714);
                                lcValidbranches = lcValidbranches + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + "'";
                                lcValidbranches += StringTable.GetString(1022);
                            }
                            else
                            {
                                lcValidbranches = StringTable.GetString(340);
                                lnI = 0;
                                // Trace with gaSubbranchho = {"B1","B2",""}. At index 0 the code
                                // appends 353+B1+386, then 391 because "B2" is not blank. At index
                                // 1 it appends 353+B2+386, then 400 because the next entry is
                                // blank, and the loop breaks. The first blank entry ends the list.
                                // An empty array leaves only fragment 340 with no closing 400.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcValidbranches = lcValidbranches + StringTable.GetString(353) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(386);
                                    // The blank test looks one entry ahead, so the current entry
                                    // is always written, even if it is itself blank. Only the
                                    // following entry decides between separator 391 and terminator
                                    // 400. The last element always gets 400 through the else
                                    // branch.
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcValidbranches = lcValidbranches + StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            lcValidbranches = lcValidbranches + StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcValidbranches = lcValidbranches + StringTable.GetString(400);
                                    }
                                }
                                // Filter clauses are built only when at least one of the seven
                                // filter flags is 1. They use gaSubbranchcode rather than
                                // gaSubbranchho, but follow the same 340 / entry / 391 / 400
                                // layout as the branch loop above.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1
                                    || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1
                                    || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                                    || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lnI = 0;
                                    lcValidfilters = lcValidfilters + StringTable.GetString(340);
                                    lnI = 0;
                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        // The prefix fragment is picked by a fixed priority:
                                        // family, sub-family, dealer, current dealer, team leader,
                                        // introducer, and otherwise 659. The first flag that is 1
                                        // wins, and the same prefix is used for every element. For
                                        // example, if both the dealer and team-leader flags are 1,
                                        // only 475 is used.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[lnI] + StringTable.GetString(386);
                                        }
                                        // Uses the same termination rule as the branch loop. A
                                        // blank next entry appends 400 and stops, and the final
                                        // element always gets 400.
                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcValidfilters = lcValidfilters + StringTable.GetString(391);
                                            }
                                            else
                                            {
                                                lcValidfilters = lcValidfilters + StringTable.GetString(400);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcValidfilters = lcValidfilters + StringTable.GetString(400);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The trailing single quote closes the quoted branch code that
                            // fragment 1107 opens. gcBranchcode is placed directly into the SQL
                            // text.
                            lcValidbranches = StringTable.GetString(1107) + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }
                #endregion Normal Login

                string lcClientfilter = string.Empty;
                string lcClientdate = string.Empty;
                List<OracleParameter> laFilterparameters = new List<OracleParameter>();

                if (tnEntirebranch == 0) //client not added if entire/all branch is selected
                {
                    // Each comma-separated code is trimmed of spaces and then of single quotes,
                    // and any '|' becomes a quote. For example, "'B01', B02" becomes "B01,B02"
                    // before being handed to BindFilterlist. That call fills laFilterparameters,
                    // which is attached to the final command later. A null tcBranchcode throws
                    // here and ends in the catch.
                    lcClientfilter = "and  clbtran.branchcode in (" + BindFilterlist(string.Join(",", Array.ConvertAll(tcBranchcode.Split(','), lcCode => lcCode.Trim().Trim('\'').Replace("|", "'"))), "Branchcode", ",", laFilterparameters) + ") ";
                }

                // Only the value 1 skips the date range. Any other value applies the range and
                // validates it.
                if ((tnEntiredate == 1))
                {
                }
                else
                {
                    // Equal start and end dates are allowed and cover that single day in full.
                    if (tdEnddate < tdStartdate)
                    {
                        loLdcommon.gcErrormessage = "End Date cannot be less than Start Date";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }

                    lcClientdate = "AND clbtran.batchdate between ";
                    // Start and end are written as day, three-letter month abbreviation and
                    // four-digit year. They are paired with Oracle's 'dd-Mon-yyyy hh24:mi:ss'
                    // mask, with 00:00:00 on the first day and 23:59:59 on the last, so both end
                    // days are fully included. The invariant culture keeps the month abbreviation
                    // independent of the machine's culture.
                    lcClientdate = lcClientdate + "  to_date('" + tdStartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + " 00:00:00'";
                    lcClientdate = lcClientdate + " ,'dd-Mon-yyyy hh24:mi:ss') ";
                    lcClientdate = lcClientdate + " and to_date('" + tdEnddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + " 23:59:59','dd-Mon-yyyy hh24:mi:ss') ";
                }
                DataTable loTempstore;
                loTempstore = new DataTable();

                // This preliminary statement is run only to find out whether it returns rows. Its
                // contents are not read anywhere else; only the row count taken below is used.
                lcSqlStatement = StringTable.GetString(22975);
                lcSqlStatement += StringTable.GetString(23032);
                lcSqlStatement += StringTable.GetString(23047);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTempstore);

                // This flag becomes the literal 0 when the preliminary table is empty and 1
                // otherwise. The literal is written after fragment 25245 at two points in
                // whichever layout is chosen.
                bool llTempstoreEmpty = loTempstore.Rows.Count == 0;

                // Cleared so the main statement starts fresh. After this point the preliminary
                // statement text is no longer available to the catch block's log.
                lcSqlStatement = string.Empty;
                lcSqlStatement += StringTable.GetString(23154);

                // tnAcrosssegment 0 selects the first layout. Any other value selects the second,
                // which begins with fragment 40429 instead of 23165 but reuses many of the same
                // fragments.
                if (tnAcrosssegment == 0)
                {
                    lcSqlStatement += StringTable.GetString(23165) + StringTable.GetString(23220) + StringTable.GetString(23347);
                    lcSqlStatement += StringTable.GetString(23450) + StringTable.GetString(23511) + StringTable.GetString(23598);
                    lcSqlStatement += StringTable.GetString(23713);
                    // The firm number is placed directly into the text, followed by a closing
                    // quote. The same pattern repeats in every block of both layouts.
                    lcSqlStatement += StringTable.GetString(23812) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(23885) + StringTable.GetString(23962) + StringTable.GetString(24110);
                    // The same branch clause is spliced into several places. Each copy has
                    // fragment 16928 swapped for 16955 or 17968 and is wrapped in fragment 15175
                    // on both sides. If lcValidbranches is empty, only the two 15175 fragments are
                    // added.
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(16955)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(24217) + StringTable.GetString(24282);
                    lcSqlStatement += StringTable.GetString(24333) + StringTable.GetString(24465) + StringTable.GetString(24572);
                    lcSqlStatement += StringTable.GetString(24641) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(24718) + StringTable.GetString(24821) + StringTable.GetString(24902);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(17968)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(24971) + StringTable.GetString(25006) + StringTable.GetString(25073);
                    lcSqlStatement += StringTable.GetString(23220) + StringTable.GetString(23347) + StringTable.GetString(25136);
                    lcSqlStatement += StringTable.GetString(23511) + StringTable.GetString(23598) + StringTable.GetString(23713);
                    lcSqlStatement += StringTable.GetString(23812) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(23885) + StringTable.GetString(23962) + StringTable.GetString(24110);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(16955)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(25245) + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(24217) + StringTable.GetString(25282);
                    lcSqlStatement += StringTable.GetString(24333) + StringTable.GetString(24465) + StringTable.GetString(25341);
                    lcSqlStatement += StringTable.GetString(24641) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(24718) + StringTable.GetString(24821) + StringTable.GetString(24902);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(17968)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(25245) + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcSqlStatement += StringTable.GetString(24971) + StringTable.GetString(25006) + StringTable.GetString(25458);
                    lcSqlStatement += StringTable.GetString(25517) + StringTable.GetString(25602) + StringTable.GetString(25721);
                    lcSqlStatement += StringTable.GetString(25826) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(25923) + StringTable.GetString(26042) + StringTable.GetString(26149);
                    lcSqlStatement += StringTable.GetString(25517) + StringTable.GetString(25602) + StringTable.GetString(25721);
                    lcSqlStatement += StringTable.GetString(25826) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(26204) + StringTable.GetString(26338) + StringTable.GetString(26443);
                    lcSqlStatement += StringTable.GetString(26522) + StringTable.GetString(26613) + StringTable.GetString(26688);
                    lcSqlStatement += StringTable.GetString(26771) + StringTable.GetString(26854) + StringTable.GetString(26955);
                    lcSqlStatement += StringTable.GetString(27064) + StringTable.GetString(27143) + StringTable.GetString(27228);
                    lcSqlStatement += StringTable.GetString(27303) + StringTable.GetString(27398) + StringTable.GetString(27485);
                    lcSqlStatement += StringTable.GetString(27584) + StringTable.GetString(27669) + StringTable.GetString(27766);
                    lcSqlStatement += StringTable.GetString(27857) + StringTable.GetString(27960) + StringTable.GetString(28051);
                    lcSqlStatement += StringTable.GetString(28178) + StringTable.GetString(28305) + StringTable.GetString(28445);
                    lcSqlStatement += StringTable.GetString(28585) + StringTable.GetString(28725) + StringTable.GetString(28865);
                    lcSqlStatement += StringTable.GetString(29005) + StringTable.GetString(29163) + StringTable.GetString(29321);
                    lcSqlStatement += StringTable.GetString(29455) + StringTable.GetString(29589) + StringTable.GetString(29735);
                    lcSqlStatement += StringTable.GetString(29881) + StringTable.GetString(30015) + StringTable.GetString(30149);
                    lcSqlStatement += StringTable.GetString(30283) + StringTable.GetString(30417) + StringTable.GetString(30500);
                    lcSqlStatement += StringTable.GetString(30607) + StringTable.GetString(30825) + StringTable.GetString(30932);
                    lcSqlStatement += StringTable.GetString(31062) + StringTable.GetString(31380) + StringTable.GetString(31447);
                    lcSqlStatement += StringTable.GetString(31486) + StringTable.GetString(31605);
                    lcSqlStatement += StringTable.GetString(6910) + StringTable.GetString(31726) + StringTable.GetString(31829);
                    lcSqlStatement += StringTable.GetString(7436) + StringTable.GetString(31924) + StringTable.GetString(32041);
                    lcSqlStatement += StringTable.GetString(7181) + StringTable.GetString(32150) + StringTable.GetString(32249);
                    lcSqlStatement += StringTable.GetString(8442) + StringTable.GetString(32340) + StringTable.GetString(32459);
                    lcSqlStatement += StringTable.GetString(8767) + StringTable.GetString(32564) + StringTable.GetString(32702);
                    lcSqlStatement += StringTable.GetString(7763) + StringTable.GetString(32823) + StringTable.GetString(32936);
                    lcSqlStatement += StringTable.GetString(8074) + StringTable.GetString(33041) + StringTable.GetString(33168);
                    lcSqlStatement += StringTable.GetString(33287) + StringTable.GetString(33404) + StringTable.GetString(33529);
                    lcSqlStatement += StringTable.GetString(33665);
                    lcSqlStatement += StringTable.GetString(9955) + StringTable.GetString(33795) + StringTable.GetString(33894);
                    lcSqlStatement += StringTable.GetString(10216) + StringTable.GetString(33981) + StringTable.GetString(34086);
                    lcSqlStatement += StringTable.GetString(10507) + StringTable.GetString(34185) + StringTable.GetString(34284);
                    lcSqlStatement += StringTable.GetString(10776) + StringTable.GetString(34379) + StringTable.GetString(34494);
                    lcSqlStatement += StringTable.GetString(11119) + StringTable.GetString(34619) + StringTable.GetString(34734);
                    lcSqlStatement += StringTable.GetString(11471) + StringTable.GetString(34868) + StringTable.GetString(34987);
                    lcSqlStatement += StringTable.GetString(11847) + StringTable.GetString(35133) + StringTable.GetString(35271);
                    lcSqlStatement += StringTable.GetString(12250) + StringTable.GetString(35429) + StringTable.GetString(35565);
                    lcSqlStatement += StringTable.GetString(12649) + StringTable.GetString(35721) + StringTable.GetString(35861);
                    lcSqlStatement += StringTable.GetString(13072) + StringTable.GetString(36029) + StringTable.GetString(36169);
                    lcSqlStatement += StringTable.GetString(13479) + StringTable.GetString(36329) + StringTable.GetString(36473);
                    lcSqlStatement += StringTable.GetString(13926) + StringTable.GetString(36653) + StringTable.GetString(36799);
                    lcSqlStatement += StringTable.GetString(14345) + StringTable.GetString(36961) + StringTable.GetString(37101);
                    lcSqlStatement += StringTable.GetString(14752) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(37257) + StringTable.GetString(37360) + StringTable.GetString(37427);
                    lcSqlStatement += StringTable.GetString(37508);
                    // In this layout the client-branch filter, date range, branch clause and
                    // filter clause are inserted here in the middle, and appended again after the
                    // if/else. They therefore constrain two parts of this statement. The other
                    // layout gets them only once, at the end.
                    lcSqlStatement = lcSqlStatement + lcClientfilter + lcClientdate + lcValidbranches + StringTable.GetString(15175) + lcValidfilters;
                    lcSqlStatement += StringTable.GetString(37740) + StringTable.GetString(26443) + StringTable.GetString(37761);
                    lcSqlStatement += StringTable.GetString(37850) + StringTable.GetString(37923) + StringTable.GetString(38004);
                    lcSqlStatement += StringTable.GetString(38085) + StringTable.GetString(38184) + StringTable.GetString(38291);
                    lcSqlStatement += StringTable.GetString(38368) + StringTable.GetString(38451) + StringTable.GetString(38524);
                    lcSqlStatement += StringTable.GetString(5465) + StringTable.GetString(38617) + StringTable.GetString(5635);
                    lcSqlStatement += StringTable.GetString(38714) + StringTable.GetString(2605) + StringTable.GetString(2694);
                    lcSqlStatement += StringTable.GetString(2795) + StringTable.GetString(2884) + StringTable.GetString(3009);
                    lcSqlStatement += StringTable.GetString(3134) + StringTable.GetString(3272) + StringTable.GetString(3410);
                    lcSqlStatement += StringTable.GetString(3548) + StringTable.GetString(3686) + StringTable.GetString(3824);
                    lcSqlStatement += StringTable.GetString(3980) + StringTable.GetString(4136) + StringTable.GetString(4268);
                    lcSqlStatement += StringTable.GetString(4400) + StringTable.GetString(4544) + StringTable.GetString(4688);
                    lcSqlStatement += StringTable.GetString(4820) + StringTable.GetString(4952) + StringTable.GetString(5084);
                    lcSqlStatement += StringTable.GetString(38809) + StringTable.GetString(5216) + StringTable.GetString(38890);
                    lcSqlStatement += StringTable.GetString(39098) + StringTable.GetString(39203) + StringTable.GetString(39330);
                    lcSqlStatement += StringTable.GetString(39638) + StringTable.GetString(6871) + StringTable.GetString(39719);
                    lcSqlStatement += StringTable.GetString(39830);
                    lcSqlStatement += StringTable.GetString(6910) + StringTable.GetString(31726) + StringTable.GetString(31829);
                    lcSqlStatement += StringTable.GetString(7436) + StringTable.GetString(31924) + StringTable.GetString(32041);
                    lcSqlStatement += StringTable.GetString(7181) + StringTable.GetString(32150) + StringTable.GetString(32249);
                    lcSqlStatement += StringTable.GetString(8442) + StringTable.GetString(32340) + StringTable.GetString(32459);
                    lcSqlStatement += StringTable.GetString(8767) + StringTable.GetString(32564) + StringTable.GetString(32702);
                    lcSqlStatement += StringTable.GetString(7763) + StringTable.GetString(32823) + StringTable.GetString(32936);
                    lcSqlStatement += StringTable.GetString(8074) + StringTable.GetString(33041) + StringTable.GetString(33168);
                    lcSqlStatement += StringTable.GetString(39947) + StringTable.GetString(40056) + StringTable.GetString(40177);
                    lcSqlStatement += StringTable.GetString(40304);
                    lcSqlStatement += StringTable.GetString(9955) + StringTable.GetString(33795) + StringTable.GetString(33894);
                    lcSqlStatement += StringTable.GetString(10216) + StringTable.GetString(33981) + StringTable.GetString(34086);
                    lcSqlStatement += StringTable.GetString(10507) + StringTable.GetString(34185) + StringTable.GetString(34284);
                    lcSqlStatement += StringTable.GetString(10776) + StringTable.GetString(34379) + StringTable.GetString(34494);
                    lcSqlStatement += StringTable.GetString(11119) + StringTable.GetString(34619) + StringTable.GetString(34734);
                    lcSqlStatement += StringTable.GetString(11471) + StringTable.GetString(34868) + StringTable.GetString(34987);
                    lcSqlStatement += StringTable.GetString(11847) + StringTable.GetString(35133) + StringTable.GetString(35271);
                    lcSqlStatement += StringTable.GetString(12250) + StringTable.GetString(35429) + StringTable.GetString(35565);
                    lcSqlStatement += StringTable.GetString(12649) + StringTable.GetString(35721) + StringTable.GetString(35861);
                    lcSqlStatement += StringTable.GetString(13072) + StringTable.GetString(36029) + StringTable.GetString(36169);
                    lcSqlStatement += StringTable.GetString(13479) + StringTable.GetString(36329) + StringTable.GetString(36473);
                    lcSqlStatement += StringTable.GetString(13926) + StringTable.GetString(36653) + StringTable.GetString(36799);
                    lcSqlStatement += StringTable.GetString(14345) + StringTable.GetString(36961) + StringTable.GetString(37101);
                    lcSqlStatement += StringTable.GetString(14752) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(37257) + StringTable.GetString(37360) + StringTable.GetString(37427);
                    lcSqlStatement += StringTable.GetString(37508);
                }
                else
                {
                    // In the second layout the firm and branch blocks, the 0/1 literal and the
                    // long shared middle sections appear in the same order as in the first. The
                    // fragments around them differ, and no mid-statement copy of the filters is
                    // inserted.
                    lcSqlStatement += StringTable.GetString(40429) + StringTable.GetString(23220) + StringTable.GetString(23347);
                    lcSqlStatement += StringTable.GetString(23450) + StringTable.GetString(23511) + StringTable.GetString(23598);
                    lcSqlStatement += StringTable.GetString(23713);
                    lcSqlStatement += StringTable.GetString(23812) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(23885) + StringTable.GetString(40476) + StringTable.GetString(23962);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(16955)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(17251) + StringTable.GetString(40575);
                    lcSqlStatement += StringTable.GetString(40608) + StringTable.GetString(24465) + StringTable.GetString(24572);
                    lcSqlStatement += StringTable.GetString(24641) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(24718) + StringTable.GetString(24821) + StringTable.GetString(24902);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(17968)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(24971) + StringTable.GetString(25006) + StringTable.GetString(40701);
                    lcSqlStatement += StringTable.GetString(40754) + StringTable.GetString(40906) + StringTable.GetString(41040);
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(41137) + StringTable.GetString(41222);
                    lcSqlStatement += StringTable.GetString(41241) + StringTable.GetString(23220) + StringTable.GetString(23347);
                    lcSqlStatement += StringTable.GetString(25136) + StringTable.GetString(23511) + StringTable.GetString(23598);
                    lcSqlStatement += StringTable.GetString(23713);
                    lcSqlStatement += StringTable.GetString(23812) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(23885) + StringTable.GetString(40476) + StringTable.GetString(23962);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(16955)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(25245) + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(17251) + StringTable.GetString(40575);
                    lcSqlStatement += StringTable.GetString(40608) + StringTable.GetString(24465) + StringTable.GetString(25341);
                    lcSqlStatement += StringTable.GetString(24641) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(24718) + StringTable.GetString(24821) + StringTable.GetString(24902);
                    lcSqlStatement += StringTable.GetString(15175) + lcValidbranches.Replace(StringTable.GetString(16928), StringTable.GetString(17968)) + StringTable.GetString(15175);
                    lcSqlStatement += StringTable.GetString(25245) + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcSqlStatement += StringTable.GetString(24971) + StringTable.GetString(25006) + StringTable.GetString(41296);
                    lcSqlStatement += StringTable.GetString(41357) + StringTable.GetString(41517) + StringTable.GetString(41659);
                    lcSqlStatement += StringTable.GetString(17214) + StringTable.GetString(41772) + StringTable.GetString(41222);
                    lcSqlStatement += StringTable.GetString(41865) + StringTable.GetString(25517) + StringTable.GetString(25602);
                    lcSqlStatement += StringTable.GetString(25721);
                    lcSqlStatement += StringTable.GetString(25826) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(26338) + StringTable.GetString(26443) + StringTable.GetString(26522);
                    lcSqlStatement += StringTable.GetString(26613) + StringTable.GetString(26688) + StringTable.GetString(26771);
                    lcSqlStatement += StringTable.GetString(26854) + StringTable.GetString(26955) + StringTable.GetString(27064);
                    lcSqlStatement += StringTable.GetString(27143) + StringTable.GetString(27228) + StringTable.GetString(27303);
                    lcSqlStatement += StringTable.GetString(27398) + StringTable.GetString(27485) + StringTable.GetString(27584);
                    lcSqlStatement += StringTable.GetString(27669) + StringTable.GetString(27766) + StringTable.GetString(27857);
                    lcSqlStatement += StringTable.GetString(27960) + StringTable.GetString(28051) + StringTable.GetString(28178);
                    lcSqlStatement += StringTable.GetString(28305) + StringTable.GetString(28445) + StringTable.GetString(28585);
                    lcSqlStatement += StringTable.GetString(28725) + StringTable.GetString(28865) + StringTable.GetString(29005);
                    lcSqlStatement += StringTable.GetString(29163) + StringTable.GetString(29321) + StringTable.GetString(29455);
                    lcSqlStatement += StringTable.GetString(29589) + StringTable.GetString(29735) + StringTable.GetString(29881);
                    lcSqlStatement += StringTable.GetString(30015) + StringTable.GetString(30149) + StringTable.GetString(30283);
                    lcSqlStatement += StringTable.GetString(30417) + StringTable.GetString(30500) + StringTable.GetString(41916);
                    lcSqlStatement += StringTable.GetString(30825) + StringTable.GetString(30932) + StringTable.GetString(42130);
                    lcSqlStatement += StringTable.GetString(42444) + StringTable.GetString(6871) + StringTable.GetString(42517);
                    lcSqlStatement += StringTable.GetString(42632);
                    lcSqlStatement += StringTable.GetString(6910) + StringTable.GetString(31726) + StringTable.GetString(31829);
                    lcSqlStatement += StringTable.GetString(7436) + StringTable.GetString(31924) + StringTable.GetString(32041);
                    lcSqlStatement += StringTable.GetString(7181) + StringTable.GetString(32150) + StringTable.GetString(32249);
                    lcSqlStatement += StringTable.GetString(8442) + StringTable.GetString(32340) + StringTable.GetString(32459);
                    lcSqlStatement += StringTable.GetString(8767) + StringTable.GetString(32564) + StringTable.GetString(32702);
                    lcSqlStatement += StringTable.GetString(7763) + StringTable.GetString(32823) + StringTable.GetString(32936);
                    lcSqlStatement += StringTable.GetString(8074) + StringTable.GetString(33041) + StringTable.GetString(33168);
                    lcSqlStatement += StringTable.GetString(42751) + StringTable.GetString(42852) + StringTable.GetString(42969);
                    lcSqlStatement += StringTable.GetString(43101);
                    lcSqlStatement += StringTable.GetString(9955) + StringTable.GetString(33795) + StringTable.GetString(33894);
                    lcSqlStatement += StringTable.GetString(10216) + StringTable.GetString(33981) + StringTable.GetString(34086);
                    lcSqlStatement += StringTable.GetString(10507) + StringTable.GetString(34185) + StringTable.GetString(34284);
                    lcSqlStatement += StringTable.GetString(10776) + StringTable.GetString(34379) + StringTable.GetString(34494);
                    lcSqlStatement += StringTable.GetString(11119) + StringTable.GetString(34619) + StringTable.GetString(34734);
                    lcSqlStatement += StringTable.GetString(11471) + StringTable.GetString(34868) + StringTable.GetString(34987);
                    lcSqlStatement += StringTable.GetString(11847) + StringTable.GetString(35133) + StringTable.GetString(35271);
                    lcSqlStatement += StringTable.GetString(12250) + StringTable.GetString(35429) + StringTable.GetString(35565);
                    lcSqlStatement += StringTable.GetString(12649) + StringTable.GetString(35721) + StringTable.GetString(35861);
                    lcSqlStatement += StringTable.GetString(13072) + StringTable.GetString(36029) + StringTable.GetString(36169);
                    lcSqlStatement += StringTable.GetString(13479) + StringTable.GetString(36329) + StringTable.GetString(36473);
                    lcSqlStatement += StringTable.GetString(13926) + StringTable.GetString(36653) + StringTable.GetString(36799);
                    lcSqlStatement += StringTable.GetString(14345) + StringTable.GetString(36961) + StringTable.GetString(37101);
                    lcSqlStatement += StringTable.GetString(14752) + loLdcommon.gcFirmnumber + "'";
                    lcSqlStatement += StringTable.GetString(37257) + StringTable.GetString(37360) + StringTable.GetString(37427);
                    lcSqlStatement += StringTable.GetString(37508);
                }

                // Appended for both layouts, in the same order as the mid-statement copy: client
                // branch list, date range, branch clause, fragment 15175, filter clause. Empty
                // strings contribute nothing beyond 15175.
                lcSqlStatement = lcSqlStatement + lcClientfilter + lcClientdate + lcValidbranches + StringTable.GetString(15175) + lcValidfilters;
                lcSqlStatement += StringTable.GetString(43228);
                lcSqlStatement += StringTable.GetString(43247);

                DataTable loInactiveclients;
                loInactiveclients = new DataTable();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Parameters are matched to placeholders by name instead of by position, which is
                // ODP.NET's default. In the first layout the client filter text appears twice, and
                // name binding lets the single parameter list serve both occurrences.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // When tnEntirebranch is not 0, BindFilterlist is never called. The list stays
                // empty and no parameters are added.
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
                loLdcommon.moDataadapter.Fill(loInactiveclients);

                // An empty result is treated as a failure. The method returns null with "No
                // Inactive Clients" rather than an empty table, so callers must read
                // gcErrormessage to tell this apart from an error.
                if (loInactiveclients.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Inactive Clients";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    // Only the two local tables are disposed here. The adapter and connection are
                    // released by the finally block, which runs after this return.
                    loInactiveclients?.Dispose();
                    loInactiveclients = null;

                    loTempstore?.Dispose();
                    loTempstore = null;

                    lcSqlStatement = null;

                    return null;
                }
                // The success path also writes gcErrormessage, for example "Rows retrieved: 12". A
                // non-empty message therefore does not by itself mean the call failed.
                loLdcommon.gcErrormessage = "Rows retrieved: " + loInactiveclients.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlStatement = null;
                loTempstore?.Dispose();
                loTempstore = null;

                // The caller receives ownership of this table. loTempstore has already been
                // disposed, and the connection is disposed by the finally block before control
                // returns.
                return loInactiveclients;
            }
            catch (Exception ex)
            {
                string lcSpname = string.Empty;
                // Looks for "at Oracle" in the stack trace to capture the part of the trace that
                // starts inside the Oracle client. A match at position 0 is ignored, which leaves
                // lcSpname empty.
                if (Regex.IsMatch(ex.StackTrace, "at Oracle"))
                {
                    if (Regex.Match(ex.StackTrace, "at Oracle").Index > 0)
                    {
                        // Takes the rest of the stack trace starting six characters past the start
                        // of the match. For a long trace, this whole remainder ends up in the
                        // error message.
                        lcSpname = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "at Oracle").Index + 6);
                    }
                }
                // Combines the exception message, the current method's name taken through
                // reflection, and the captured trace tail into the status text the caller reads.
                loLdcommon.gcErrormessage = "Catch: " + ex.Message + Environment.NewLine +
                    " in Method: " + (MethodBase.GetCurrentMethod().Name) +
                    " error Procedure: " + lcSpname;

                loLdcommon.WriteToErrorLog("Client Inactive: Order ID Null", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlStatement);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {

                // Runs after every return, including the one in catch. The adapter and connection
                // on loLdcommon are disposed and set to null, so any later use of gcConn needs a
                // new connection to be assigned first.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
