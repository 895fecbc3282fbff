/*
 * Builds one Oracle query from numbered StringTable fragments, runs it through an
 * OracleDataAdapter and returns the result as a DataTable. The shared ldclasslibrary object
 * supplies the open connection, firm number, branch id and filter flags, and it receives the
 * status or error text in gcErrormessage. The user's branch access rules produce three matching
 * filter strings (lcBranchfirm, lcFirm, lcBranchcodefilter), and each is spliced into a different
 * point of the query. The optional branch, region and zone lists go through BindFilterlist into
 * one shared parameter list that is attached to the command. The caller must supply an already
 * open connection, and on exit the adapter and connection held by the shared object are disposed
 * and set to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.Common;
using System.Reflection;

using System.Data.SqlClient;

using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {

        /// <summary>
        /// Returns the filled table, or null in three cases: the connection is not open, the
        /// process is 32-bit on a 64-bit OS, or an exception is caught. In each null case
        /// gcErrormessage carries the reason. When tnEntirebranch, tnEntireregion or tnEntirezone
        /// is 0, the matching tc...filter text is applied to the query. Any other value leaves that
        /// filter out.
        /// </summary>
        public DataTable getClientLevelnonusage(int tnAngleselection,
                                                         Ldcommon.ldclasslibrary loLdcommon,
                                                         int tnEntirebranch,
                                                         string tcBranchfilter,
                                                         int tnEntireregion,
                                                         string tcRegionfilter,
                                                         int tnEntirezone,
                                                         string tcZonefilter)
        {

           

            // Declared outside the try so the catch block can pass the query text to the error
            // log. That text is whatever had been built when the failure happened, or empty if the
            // failure came before assembly began.
            string lcSqlString = string.Empty;
            try
            {

               
               
                // The method never opens the connection itself. Returning here still runs the
                // finally block, so the connection is disposed and cleared from loLdcommon even on
                // this early exit.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }



                // A 32-bit process on a 64-bit OS is turned away before any query work. The
                // connection is closed here and then disposed by the finally block.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                string lcBranchfirm;
                DataTable loDatatable = new DataTable();

                // These three access strings stay empty unless the branch id checks below pass.
                // When they stay empty, they add nothing where they are spliced into the query.
                lcBranchfirm = string.Empty;
                string lcFirm = string.Empty;
                string lcBranchcodefilter = string.Empty;



                // Access filtering happens only when the first character of gcBranchid equals one
                // StringTable value and the whole id differs from another. In every other case the
                // query carries no access restriction from these three strings.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                    {
                        // A gnSubho of 1 selects the multi-entry path built from gaSubbranchho.
                        // Any other value restricts to the single gcBranchcode in the else branch
                        // further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int OuterLoop = 0;

                            // An explicit list is built only when there are at most 75 sub-branch
                            // entries, or when gnIndividuallogin is 1. A larger set switches to
                            // the else branch, which filters by firm number and user id instead of
                            // listing entries.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfirm = StringTable.GetString(340);

                                lcFirm = StringTable.GetString(340);

                                lcBranchcodefilter = StringTable.GetString(340);

                                OuterLoop = 0;

                                // Each entry is appended with its escaped value, followed by
                                // either a separator or a terminator. For example, ["A","B",""]
                                // gives: opener, A, separator (next entry "B" is not blank), B,
                                // then terminator and break (next entry is blank). An empty array
                                // skips the loop, so each string holds only its opener and no
                                // terminator.
                                for (OuterLoop = 0; OuterLoop <= loLdcommon.gaSubbranchho.Length - 1; OuterLoop++)
                                {

                                    // All three strings receive the same escaped entry and the
                                    // same closing piece; only the prefix fragment differs. This
                                    // keeps the three lists in step, with the same entries in the
                                    // same order.
                                    lcBranchfirm = lcBranchfirm + StringTable.GetString(353) + EscapeSqlText(loLdcommon.gaSubbranchho[OuterLoop]) + StringTable.GetString(386);
                                    lcFirm = lcFirm + StringTable.GetString(43490) + EscapeSqlText(loLdcommon.gaSubbranchho[OuterLoop]) + StringTable.GetString(386);
                                    lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(124515) + EscapeSqlText(loLdcommon.gaSubbranchho[OuterLoop]) + StringTable.GetString(386);
                                    // Looks ahead to the next entry to choose between separator
                                    // and terminator. The first blank entry (after Trim) ends the
                                    // list, and nothing after it is read.
                                    if ((OuterLoop + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[OuterLoop + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(391);

                                            lcFirm = lcFirm + StringTable.GetString(391);
                                            lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(391);
                                        }
                                        else
                                        {

                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(400);

                                            lcFirm = lcFirm + StringTable.GetString(400);
                                            lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(400);

                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // The final array entry always gets the terminator, so a
                                        // list with no blank entries is still closed.
                                        lcBranchfirm = lcBranchfirm + StringTable.GetString(400);
                                        lcFirm = lcFirm + StringTable.GetString(400);
                                        lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(400);
                                    }
                                }

                                // The extra list is built only when at least one filter flag is 1.
                                // It is appended to lcBranchfirm alone, so lcFirm and
                                // lcBranchcodefilter never carry it.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 ||
                                   loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1
                                   || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                                    || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    OuterLoop = 0;
                                    lcBranchfirm = lcBranchfirm + StringTable.GetString(340);

                                    OuterLoop = 0;
                                    // Walks gaSubbranchcode, not gaSubbranchho, using the same
                                    // look-ahead rule: the first blank entry closes the list and
                                    // stops the loop.
                                    for (OuterLoop = 0; OuterLoop <= loLdcommon.gaSubbranchcode.Length - 1; OuterLoop++)
                                    {
                                        // Exactly one prefix is chosen per entry, in this priority
                                        // order: family, sub-family, dealer, current dealer, team
                                        // leader, introducer. This differs from the flag order in
                                        // the enclosing condition, so current dealer wins over
                                        // team leader when both are 1.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {

                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(403) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(436) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(475) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(516) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(565) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(608) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }

                                        else
                                        {


                                            // Reached only when gnRelationshipfilter is the flag
                                            // that let the enclosing condition pass, because every
                                            // other qualifying flag is tested above.
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(659) + EscapeSqlText(loLdcommon.gaSubbranchcode[OuterLoop]) + StringTable.GetString(386);
                                        }


                                        if ((OuterLoop + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[OuterLoop + 1].Trim() != string.Empty)
                                            {
                                                lcBranchfirm = lcBranchfirm + StringTable.GetString(391);

                                            }

                                            else
                                            {
                                                lcBranchfirm = lcBranchfirm + StringTable.GetString(400);

                                                break;

                                            }
                                        }
                                        else
                                        {
                                            lcBranchfirm = lcBranchfirm + StringTable.GetString(400);
                                        }


                                    }
                                }
                            }

                            else
                            {
                                // For large sub-branch sets, each string is built from a different
                                // opener around the same escaped firm number and user id, then
                                // closed with the same fragment. No per-entry list is built in
                                // this branch.
                                lcBranchfirm = StringTable.GetString(714);
                                lcBranchfirm = lcBranchfirm + StringTable.GetString(888) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(961) + EscapeSqlText(loLdcommon.gcUserid) + StringTable.GetString(386);
                                lcBranchfirm = lcBranchfirm + StringTable.GetString(1022);

                                lcFirm = StringTable.GetString(43521);
                                lcFirm = lcFirm + StringTable.GetString(888) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(961) + EscapeSqlText(loLdcommon.gcUserid) + StringTable.GetString(386);
                                lcFirm = lcFirm + StringTable.GetString(1022);

                                lcBranchcodefilter = StringTable.GetString(124550);
                                lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(888) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(961) + EscapeSqlText(loLdcommon.gcUserid) + StringTable.GetString(386);
                                lcBranchcodefilter = lcBranchcodefilter + StringTable.GetString(1022);
                            }



                        }

                        else
                        {
                            // Single-branch case: each of the three strings compares against the
                            // escaped gcBranchcode, with its own prefix fragment.
                            lcBranchfirm = StringTable.GetString(1107) +
                                 EscapeSqlText(loLdcommon.gcBranchcode) + StringTable.GetString(386);
                            lcFirm = StringTable.GetString(43693) + EscapeSqlText(loLdcommon.gcBranchcode) + StringTable.GetString(386);

                            lcBranchcodefilter = StringTable.GetString(124726) + EscapeSqlText(loLdcommon.gcBranchcode) + StringTable.GetString(386);

                        }
                    }

                   

                }


                string lcBranchfilter;
                lcBranchfilter = string.Empty;
                // One list collects the parameters for all three optional filters. The whole list
                // is attached to the select command just before Fill.
                List<OracleParameter> laFilterparameters = new List<OracleParameter>();

                // A filter is added only when its "entire" flag is 0. Each flag is tested on its
                // own, so any combination of branch, region and zone filters can apply.
                if (tnEntirebranch == 0)
                {
                    // Quote characters are stripped at the joins: trailing quotes from the prefix,
                    // surrounding quotes from the column fragment passed to BindFilterlist, and
                    // leading quotes from the shared suffix 56282. The result of BindFilterlist
                    // sits between those trimmed fragments.
                    lcBranchfilter = StringTable.GetString(22579).TrimEnd('\'') + BindFilterlist(tcBranchfilter, "Branchfilter", StringTable.GetString(22625).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }

                string lcRegionfilter;
                lcRegionfilter = string.Empty;

                if (tnEntireregion == 0)
                {
                    // Built the same way as the branch filter, with its own prefix and column
                    // fragments and the same trimmed suffix, adding to the same parameter list.
                    lcRegionfilter = StringTable.GetString(307081).TrimEnd('\'') + BindFilterlist(tcRegionfilter, "Regionfilter", StringTable.GetString(307126).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }



                string lcZonefilter;
                lcZonefilter = string.Empty;

                if (tnEntirezone == 0)
                {
                    // Zone filter follows the same pattern. Because parameters bind by name, the
                    // order in which the three filters add to the list does not need to match
                    // their order in the query text.
                    lcZonefilter = StringTable.GetString(307169).TrimEnd('\'') + BindFilterlist(tcZonefilter, "Zonefilter", StringTable.GetString(307232).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }








                // The query is assembled strictly in this order. Moving a fragment changes the
                // statement text, and the spliced filters depend on landing after the exact
                // fragments they follow here.
                lcSqlString = string.Empty;

                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360338));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(157903));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360393));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360480));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360555));
                // The escaped firm number is closed by piece 386, and lcFirm follows directly, so
                // its access restriction extends this part of the query.
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360606) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcFirm);
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360683));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(17214));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(17251));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(115766));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360758));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360787));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360880));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(323332));
                // Same firm-number pattern as above, followed this time by lcBranchcodefilter.
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(360959) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386) + lcBranchcodefilter);
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361042));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(17214));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(18183));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361131));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361150));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361199));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361324));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361466));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(180486));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361575));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(18248));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361680));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361723));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361754));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(361912));
                // Here the escaped firm number is followed by fragment 44577 instead of the usual
                // closing piece 386.
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362031) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(44577));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362124));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362300));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362486));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362597));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362708));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362815));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(362918));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363029));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363132));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363235));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363338));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363441));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363534));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363639));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363732));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363862));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(363992));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364134));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364276));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364418));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364560));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364702));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(364862));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365022));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365158));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365294));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365442));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365590));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365726));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365862));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(365998));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366134));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366245));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366322));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366419));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(20790));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366553));
                // Each firm-number insertion passes through EscapeSqlText and is closed with piece
                // 386, matching how list entries are closed above.
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366670) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247243));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366737));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366858) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247494));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(366929));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367026));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247557));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367115));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367232));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247656));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367335));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367471));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247751));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367590));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367687));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247824));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367772));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367875));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247909));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(367972));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368069));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(247982));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368162));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368275));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(248083));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368398));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368511));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(11471));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368643));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368760));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(11847));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(368904));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369040));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(12250));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369196));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369330));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(12649));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369484));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369622));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(13072));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369788));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(369926));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(13479));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370084));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370226));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(13926));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370404));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370548));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(14345));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370708));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(370846));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(371000));
                // The access list and the three optional filters all join the query at this single
                // point, in this order: lcBranchfirm, branch, region, zone. Any that are empty add
                // nothing.
                lcSqlString = lcSqlString + StringTable.GetString(15175) + lcBranchfirm + lcBranchfilter + lcRegionfilter + lcZonefilter;
                
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(371023));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(249135));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(250325));
                lcSqlString = string.Concat(lcSqlString, StringTable.GetString(371108));






                // The adapter is stored on the shared object so the finally block can dispose it.
                // Any adapter previously held in moDataadapter is replaced here.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlString, loLdcommon.gcConn);
                // With BindByName on, Oracle matches the parameters from BindFilterlist to
                // placeholders by name, not by position in the list.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());

                // Fill runs the select on the already open connection and loads every returned row
                // into loDatatable.
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage holds a status text, not an error: a fragment followed
                // by the row count. For example, 12 rows gives that fragment followed by "12".
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDatatable.Rows.Count.ToString();


                // Closed here on success. The finally block disposes the connection either way.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                // Cleared only after a successful Fill. Any earlier failure leaves the built text
                // in place for the catch block to log.
                lcSqlString = null;
                


                return loDatatable;


            }
            catch (Exception errror)
            {

                // Holds the tail of the stack trace after the pattern match. It stays empty when
                // nothing matches or the match is at the very start.
                string lcMethString = string.Empty;

                // The same pattern is run twice: once to test for a match and once to get its
                // position.
                if (Regex.IsMatch(errror.StackTrace, StringTable.GetString(22447)))
                {
                    var loMatch = Regex.Match(errror.StackTrace, StringTable.GetString(22447));
                    // A match at index 0 is ignored. Otherwise the tail starts six characters past
                    // the match start, which drops the first six characters of the matched text.
                    if (loMatch.Index > 0)
                    {
                        lcMethString = errror.StackTrace.Substring(loMatch.Index + 6);
                    }
                }

                // Combines the exception message, a newline, the current method's name via
                // reflection, and the stack trace tail into one message. That message is shown
                // through gcErrormessage and also passed to the error log.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + errror.Message + Environment.NewLine +
                                             StringTable.GetString(22518) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcMethString;
                // Logs the stack trace, the composed message, the firm number and the query text
                // built so far. The query text is empty if the failure came before assembly began.
                loLdcommon.WriteToErrorLog(StringTable.GetString(371167), errror.StackTrace, loLdcommon.gcErrormessage,
                                    loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlString);


                // Any exception ends with a closed connection and a null result. Callers learn
                // what went wrong only through gcErrormessage.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs after every return path, including the early ones. The adapter is released
                // even when Fill failed.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;

                // The shared connection is disposed and set to null on every exit. Before calling
                // again, the caller must put a new open connection in gcConn, and any other code
                // reading gcConn afterwards sees null.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;


            }

        }
    }
}
