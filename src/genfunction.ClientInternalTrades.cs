/*
 * Builds one Oracle query over a date range and returns its rows as a DataTable, using the open
 * connection and user settings held on the ldclasslibrary object. It first checks that the
 * connection is open and that a 32-bit process is not running on a 64-bit OS, returning null if
 * either check fails. It then builds branch and group filter fragments from the caller's branch,
 * sub-branch and filter flags, and assembles the query from numbered StringTable fragments with
 * the firm number, dates and those filters spliced in. It fills the table through an adapter kept
 * on the shared object, and closes the connection. Whether it succeeds or fails, the finally block
 * disposes the adapter and connection and sets both to null, so each call needs a freshly assigned
 * open connection.
 */
using BLL;
using EmbeddedAssets;
using Ldcommon;
using Microsoft.VisualBasic;
using System;
using System.Globalization;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// ENHANCEMENT:
        /// 1) it will get client internal trades between given start & end date
        /// 2) tdStartdate and tdEnddate are of type DateTime (ex: DateTime.TryParse( lcDesdate, out ldDesdate ))
        /// 3) must have valid loLdcommon object with proper DB conn
        /// </summary>
        public DataTable getClientInternalTrades(DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can log however much of the query had
            // been built before an exception; it stays empty if the failure came before assembly
            // began.
            string lcSQLStr = string.Empty;
            try
            {
                // This early return still runs the finally block, so even an unopened connection
                // is disposed and gcConn is left null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Operation Attempt Before Opening DB Connection";
                    return null;
                }
                // The connection is closed here before returning. The finally block then disposes
                // it as well.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Application should not run in 32-Bit mode for Working with Oracle DB on 64-Bit OS.";
                    // Guarded so Close is only called on an open connection.
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                #region RCV BRANCH CONDITION
                // All three strings stay empty unless the branch id starts with "7" and is not
                // "72", and the query then gets no branch-specific restriction. The MR and MM
                // variants are built in parallel from different prefix fragments and feed
                // different halves of the query.
                string lcSubbranCondStrMR = "";
                string lcSubbranCondStrMM = "";
                string lcGroupCondStr = "";
                // An empty gcBranchid makes Substring(0, 1) throw, and a null one throws too.
                // Either way the exception is caught below and the method returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1).Equals("7"))
                {
                    if (!(loLdcommon.gcBranchid == "72"))
                    {
                        // gnSubho of 1 selects a sub-branch list or user-based condition. Any
                        // other value falls to a single-branch condition built from gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            // The list form is only used for 75 or fewer sub-branches, or for
                            // individual logins. Otherwise the condition is expressed through the
                            // firm number and user id instead of listing every entry.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Fragment 340 opens the list. Each entry is then wrapped between
                                // a prefix fragment and fragment 386, joined by fragment 391 and
                                // terminated by fragment 400.
                                lcSubbranCondStrMR = StringTable.GetString(340);
                                lcSubbranCondStrMM = StringTable.GetString(340);
                                // The first entry is always appended, even if it is blank. A blank
                                // entry in any later position ends the list early. With an empty
                                // array the loop never runs, so each string is just fragment 340
                                // with no terminator.
                                for (int i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    // Example with gaSubbranchho = {"A","B",""}: i=0 appends A,
                                    // and since "B" is non-blank it adds 391. i=1 appends B, then
                                    // sees "" next, adds 400 and breaks, giving 340+43490 A
                                    // 386+391+43490 B 386+400.
                                    lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(43490) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(386);
                                    lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(124515) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(386);
                                    // Looks ahead one entry to decide between a separator, an
                                    // early terminator, or the final terminator.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(391);
                                            lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            // The break matters: without it the loop would append
                                            // the blank entry and a further terminator.
                                            lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(400);
                                            lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only for the last array element, so a list with
                                        // no blank entries is always closed exactly once.
                                        lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(400);
                                        lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(400);
                                    }
                                }

                                // The group condition is built only when at least one of the seven
                                // filter flags equals 1. When none is set, lcGroupCondStr and the
                                // derived lcCascon stay empty.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcGroupCondStr = lcGroupCondStr + StringTable.GetString(340);
                                    // It walks gaSubbranchcode, not gaSubbranchho. The same
                                    // look-ahead, separator and early-break rules as the loop
                                    // above apply.
                                    for (int i=0; i<= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        // When several flags are set only one prefix is used,
                                        // chosen in this order: family, sub-family, dealer,
                                        // current dealer, team leader, introducer. This differs
                                        // from the order in the condition above, where current
                                        // dealer is tested last.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            // Given the outer condition, this branch is reached
                                            // only when the relationship flag is the only one set.
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        // For gaSubbranchcode = {"X"}, i=0 appends the prefix, X
                                        // and 386. There is no next entry, so it adds 400 and the
                                        // loop ends.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcGroupCondStr = lcGroupCondStr + StringTable.GetString(391);
                                            }
                                            else
                                            {
                                                lcGroupCondStr = lcGroupCondStr + StringTable.GetString(400);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcGroupCondStr = lcGroupCondStr + StringTable.GetString(400);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The large-list case: the list is replaced by a condition keyed
                                // on gcFirmnumber and gcUserid, each followed by the closing
                                // fragment 386 or 961. lcGroupCondStr stays empty on this path.
                                lcSubbranCondStrMR = StringTable.GetString(43521);
                                lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcSubbranCondStrMR = lcSubbranCondStrMR + StringTable.GetString(1022);
                                // Same shape as the MR string but opened with a different
                                // fragment, so the two variants differ only in their leading text.
                                lcSubbranCondStrMM = StringTable.GetString(124550);
                                lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcSubbranCondStrMM = lcSubbranCondStrMM + StringTable.GetString(1022);
                            }
                        }
                        else
                        {
                            // Single-branch case: one gcBranchcode value between an MR or MM
                            // prefix and fragment 386.
                            lcSubbranCondStrMR = StringTable.GetString(43693) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                            lcSubbranCondStrMM = StringTable.GetString(124726) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }
                    }
                }
                #endregion
                // lcCascon is lcGroupCondStr with every occurrence of fragment 124769 replaced by
                // fragment 124782. Both are appended together later, so an empty group condition
                // contributes nothing twice.
                var lcCascon = lcGroupCondStr.Replace(StringTable.GetString(124769), StringTable.GetString(124782));
                // These three values are fixed fragments, unlike the branch strings above, and do
                // not depend on the caller's settings.
                string lcCascade = StringTable.GetString(124803);
                string lcSubbranCondStrIV = StringTable.GetString(124808);
                string lcBillCond = StringTable.GetString(124829);
                // Filled only after the full query is assembled; an empty result still returns
                // this non-null table.
                var loDatatable = new DataTable();

                // These fragment ids are reused unchanged in both of the final two query blocks,
                // so editing this array changes both at once.
                int[] laClientColumnParts =
                {
                    131259, 131338, 131417, 131496, 131587, 131670, 131759, 131854, 131967, 132064,
                    132185, 132298, 132411, 132520, 132629, 132730, 132827, 132936, 133033, 133167,
                    133301, 133447, 133593, 133739, 133885, 134031, 134195, 134359, 134499, 134639,
                    134791, 134943, 135083, 135223, 135363, 135503, 135586, 135679, 135762, 135849,
                    135940, 136035, 136134, 136235, 136352, 136477, 136600, 136723, 136842, 136961,
                    137072, 137179, 137298, 137405, 137549, 137693, 137849, 138005, 138161, 138317,
                    138473, 138647, 138821, 138971, 139121, 139283, 139445, 139595, 139745, 139895,
                    140045
                };
                // These ids are also shared by both final blocks. Their order matters because the
                // resolved fragments are joined in the listed sequence.
                int[] laClientFilterParts =
                {
                    142218, 142289, 142382, 142467, 142574, 142687, 142786, 142889, 143021, 9955,
                    143136, 143229, 10216, 143310, 143409, 10507, 143502, 143595, 10776, 143684,
                    143793, 11119, 143912, 144021, 11471, 144148, 144261, 11847, 144401, 144533,
                    12250, 144685, 144815, 12649, 144965, 145099, 13072, 145261, 145395, 13479,
                    145549, 145687, 13926, 145861, 146001, 14345, 146157, 146291, 146441, 146522,
                    146633, 146736, 146853, 146987, 147106, 147219, 147371, 147507, 147588, 147699,
                    147798, 147891, 148008, 148119, 148200, 148311, 148418, 148527, 148654, 148792,
                    148901, 149028, 149174, 149291, 149423, 149581, 149694, 149846, 150018, 150131,
                    150281, 150451, 150572, 150726, 150908, 151021, 151175, 151349, 151479, 151637,
                    151831, 151948, 152108, 152284, 152401, 152555
                };

                // The query is assembled in six blocks. Two use the MR branch condition, two use
                // the MM condition, and two use the shared column and filter lists with the group
                // condition.
                lcSQLStr = "";
                lcSQLStr = lcSQLStr + ConcatStringTableParts(124834, 124885, 125045, 125134, 125221, 125306, 125395, 125472, 125557, 125648, 125737);
                // The firm number appears twice per block, each time closed by fragment 386. Every
                // inserted value in this query uses that same closing fragment.
                lcSQLStr = lcSQLStr + StringTable.GetString(44506) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(125881) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(125976, 126112, 126217, 126314, 126409);
                // Dates are formatted with the format string from fragment 17069 under the
                // invariant culture, so the text does not change with the machine's regional
                // settings. Only the date part of the DateTime is used if that format carries no
                // time.
                lcSQLStr = lcSQLStr + StringTable.GetString(126498) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126616) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126701);
                lcSQLStr = lcSQLStr + StringTable.GetString(126772) + lcCascade + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(126843);
                lcSQLStr = lcSQLStr + StringTable.GetString(126914) + lcSubbranCondStrIV + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(126983);
                // lcBillCond and the MR sub-branch string are inserted together here. When the
                // branch rules produced nothing, only the fixed fragments remain. Fragment 127068
                // closes the block.
                lcSQLStr = lcSQLStr + StringTable.GetString(126772) + lcBillCond + StringTable.GetString(386) + lcSubbranCondStrMR + StringTable.GetString(127068);

                // The second MR block matches the first except for the ids 127075, 127122, 127207
                // and 127298, so edits to the shared pieces must be made in both.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(127075, 124885, 127122, 125134, 125221, 125306, 125395, 125472, 127207, 125737);
                lcSQLStr = lcSQLStr + StringTable.GetString(44506) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(125881) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(125976, 126112, 126217, 126314, 126409);
                lcSQLStr = lcSQLStr + StringTable.GetString(126498) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126616) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126701);
                lcSQLStr = lcSQLStr + StringTable.GetString(126772) + lcCascade + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(127298);
                lcSQLStr = lcSQLStr + StringTable.GetString(126914) + lcSubbranCondStrIV + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(126983);
                lcSQLStr = lcSQLStr + StringTable.GetString(126772) + lcBillCond + StringTable.GetString(386) + lcSubbranCondStrMR + StringTable.GetString(127068);

                // The next two blocks mirror the first two but use prefixes 46233 and 128628 and
                // the MM sub-branch string.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(127369, 127406, 127562, 127655, 127746, 127847, 127944, 128033, 128126, 128207, 128296, 128391, 128484);
                lcSQLStr = lcSQLStr + StringTable.GetString(46233) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(128628) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(128719, 128855, 128964, 129065, 129164);
                lcSQLStr = lcSQLStr + StringTable.GetString(126498) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126616) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(129257);
                lcSQLStr = lcSQLStr + StringTable.GetString(129332) + lcCascade + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(129407);
                lcSQLStr = lcSQLStr + StringTable.GetString(129482) + lcSubbranCondStrIV + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(129555);
                // The same layout as the MR blocks: bill condition, then MM sub-branch condition,
                // then fragment 127068.
                lcSQLStr = lcSQLStr + StringTable.GetString(129332) + lcBillCond + StringTable.GetString(386) + lcSubbranCondStrMM + StringTable.GetString(127068);

                // The fourth block differs from the third only in ids 129644, 129687, 129776 and
                // 129871, and in its closing fragment 54922.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(129644, 127406, 129687, 127655, 127746, 127847, 127944, 128033, 128126, 128207, 129776, 128484);
                lcSQLStr = lcSQLStr + StringTable.GetString(46233) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(128628) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(128719, 128855, 128964, 129065, 129164);
                lcSQLStr = lcSQLStr + StringTable.GetString(126498) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(126616) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSQLStr = lcSQLStr + StringTable.GetString(129257);
                lcSQLStr = lcSQLStr + StringTable.GetString(129332) + lcCascade + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(129871);
                lcSQLStr = lcSQLStr + StringTable.GetString(129482) + lcSubbranCondStrIV + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + StringTable.GetString(129555);
                lcSQLStr = lcSQLStr + StringTable.GetString(129332) + lcBillCond + StringTable.GetString(386) + lcSubbranCondStrMM + StringTable.GetString(54922);

                // The fifth block builds its column list from fixed ids, then the shared client
                // column array.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(129946, 130051, 130148, 130253, 130354, 130455, 130550, 130643, 63542, 130752, 130837, 130930, 131035, 131148);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(laClientColumnParts);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(140122, 140193, 140290, 140428, 140553, 140695, 140812, 140942, 141080, 141214);
                // The four firm-number slots use different leading fragments (20853, 141453,
                // 141702, 141939) and are interleaved with fixed pairs. Reordering them would
                // mismatch the surrounding text.
                lcSQLStr = lcSQLStr + StringTable.GetString(20853) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(141275, 141384);
                lcSQLStr = lcSQLStr + StringTable.GetString(141453) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(141522, 141637);
                lcSQLStr = lcSQLStr + StringTable.GetString(141702) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(141765, 141874);
                lcSQLStr = lcSQLStr + StringTable.GetString(141939) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(142002, 142101);
                // Shared filter fragments are followed by the group condition and its rewritten
                // copy, so both final blocks receive identical filtering.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(laClientFilterParts);
                // Fragment 152725 is appended even when both group strings are empty.
                lcSQLStr = lcSQLStr + StringTable.GetString(152725) + lcGroupCondStr + lcCascon;

                // The sixth block repeats the fifth's structure with its own leading and join
                // fragments, but reuses both shared arrays and the same firm-number prefixes.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(37740, 152756, 152865, 152966, 153019, 153090, 153195, 153294, 153391, 63542, 153504, 153593, 153690, 153799, 153916);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(laClientColumnParts);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(154031, 154110, 154215, 154361, 154495, 154645, 154770, 141214);
                lcSQLStr = lcSQLStr + StringTable.GetString(20853) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(154908, 141384);
                lcSQLStr = lcSQLStr + StringTable.GetString(141453) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(155021, 141637);
                lcSQLStr = lcSQLStr + StringTable.GetString(141702) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(155140, 141874);
                lcSQLStr = lcSQLStr + StringTable.GetString(141939) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(155253, 155356);
                lcSQLStr = lcSQLStr + ConcatStringTableParts(laClientFilterParts);
                lcSQLStr = lcSQLStr + StringTable.GetString(152725) + lcGroupCondStr + lcCascon;
                // The closing fragments end the whole statement. Nothing after this point alters
                // the SQL.
                lcSQLStr = lcSQLStr + ConcatStringTableParts(155477, 155500, 155521, 155542, 155565);

                // The adapter is stored on the shared object rather than in a local, which is why
                // the finally block disposes it through loLdcommon.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSQLStr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Closing right after Fill; the finally block then disposes the connection anyway.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // gcErrormessage is overwritten on success too, with a row count, so callers
                // cannot tell success from failure by this field alone. They need to check whether
                // the return value is null.
                loLdcommon.gcErrormessage = "Mdata Varibles : Total Table Count : " + loDatatable.Rows.Count;
                // Cleared only on the success path. After an exception, the catch block still sees
                // the partial query.
                lcSQLStr = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                // Stays 0 when the stack trace does not match fragment 22447 or carries no ":line"
                // text, for example without debug symbols.
                int lnLineNo = 0;
                // Requires a match at a position greater than zero; a match at index 0 leaves the
                // line number at 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.GetString(22447)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        // Takes the digits from the first ":line N" in the trace, whichever frame
                        // that belongs to. TryParse leaves 0 if they cannot be parsed.
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineNo);
                    }
                }
                // The message combines the exception text, this method's name via reflection, and
                // the extracted line number.
                loLdcommon.gcErrormessage = "Error Detail : " + ex.Message + System.Environment.NewLine + " Error In " + System.Reflection.MethodBase.GetCurrentMethod().Name + " In Line Number" + lnLineNo;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log call receives the stack trace, the composed message, the firm number,
                // the user id joined directly to the login IP address, and the SQL built so far.
                loLdcommon.WriteToErrorLog(StringTable.GetString(155586), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSQLStr);
                return null;
            }
            finally
            {
                // Runs after every return above, including the two early ones. The
                // null-conditional calls avoid a second exception when the adapter was never
                // created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Nulling gcConn means the next call on this object fails the open-state check, so
                // a caller must assign and open a new connection before each use.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
