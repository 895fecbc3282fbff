/*
 * Builds and runs a set of Oracle queries on the connection held in loLdcommon and returns a table
 * of account rows, with one column of each row filled with generated message text. Control passes
 * through a guard on connection state and process bitness, then builds three parallel restriction
 * fragments from the caller's branch state and a branch, region and zone filter whose values are
 * bound as parameters. A probe query sets a 0/1 flag, and the main query is assembled in one of
 * two forms and filled. A setup row is then read to compose the text for each row. loLdcommon is
 * shared state: its connection and adapter are disposed and set to null when the call ends, and
 * gcErrormessage carries the outcome.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using BLL;
using System.Data;
using EmbeddedAssets;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns the filled account table, or null when the connection is not open, the process
        /// is 32-bit on a 64-bit OS, the setup query returns no rows, or any exception is thrown.
        /// On every one of these exits the finally block disposes loLdcommon.gcConn and sets it to
        /// null, so a caller must give loLdcommon a new open connection before each call.
        /// </summary>
        public DataTable getDormantaccountdetails(DateTime tdTransactiondate, int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter, int tnTotaldays, int tnIncludepreviousyear)
        {
            // Declared outside the try so the catch block can pass the most recently assigned
            // query text to the error log.
            string lcSqlstr = string.Empty;
            string lcBranchQry;

            DataTable aaAccountdetail;
            string lcSubbranchquery;
            string lcCashtradefilter;
            string lcFotradefilter;
            string lcSubbranchquery1;
            DataTable loSmssetup;
            // True when the probe query at 196 returns no rows. It is only used as a 1/0 literal
            // inside the previous-year form of the query.
            bool llTempstoreEmpty;
            DataTable loTempstore;
            // Holds the optional branch, region and zone restriction. It stays empty when all
            // three tnEntire* flags are nonzero.
            string lcBranchregionzonefilter;
            try
            {
                // The method never opens the connection itself. It must arrive already open, and
                // any other state sets the message and returns null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any query runs. On a 32-bit OS
                // this check is skipped.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // These start empty so that, when the branch-id checks below do not match, the
                // fragments add nothing to the query text they are concatenated into.
                lcBranchQry = string.Empty;
                aaAccountdetail = new DataTable();
                lcSubbranchquery = string.Empty;
                lcSubbranchquery1 = string.Empty;
                // Fragments are built only when the first character of gcBranchid equals one table
                // string and the whole id differs from another. gcBranchid must be non-empty,
                // because Substring(0, 1) throws on an empty string and the call then ends in the
                // catch block with null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                    {
                        // With gnSubho equal to 1 the restriction comes from the gaSubbranchho
                        // array. With any other value it comes from the single gcBranchcode at
                        // 167.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int stat = 0;
                            // The entries are inlined one by one only when the array has at most
                            // 75 elements or gnIndividuallogin is 1. Otherwise the branch at 151
                            // builds fragments from the firm number and user id instead of listing
                            // entries.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchQry = StringTable.GetString(340);
                                lcSubbranchquery = StringTable.GetString(340);
                                lcSubbranchquery1 = StringTable.GetString(340);
                                stat = 0;
                                // The three fragments are built in lockstep, so they stay the same
                                // length in entries and differ only in their per-entry prefix. For
                                // ["A","B"]: A is added followed by the separator (next entry
                                // non-blank), then B is added followed by the closing string
                                // because no entry follows.
                                for (stat = 0; stat <= loLdcommon.gaSubbranchho.Length - 1; stat++)
                                {
                                    lcBranchQry = lcBranchQry + StringTable.GetString(353) + loLdcommon.gaSubbranchho[stat] + StringTable.GetString(386);

                                    lcSubbranchquery = lcSubbranchquery + StringTable.GetString(43490) + loLdcommon.gaSubbranchho[stat] + StringTable.GetString(386);
                                    lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(124515) + loLdcommon.gaSubbranchho[stat] + StringTable.GetString(386);

                                    // This looks ahead one entry to pick what follows the current
                                    // one: the separator when another non-blank entry follows, and
                                    // the closing string when the array ends.
                                    if ((stat + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        // A blank or whitespace-only next entry closes the list
                                        // and stops the loop. For ["A","B","","C"], only A and B
                                        // are listed and C is ignored. Trailing blank slots in the
                                        // array are therefore harmless.
                                        if (loLdcommon.gaSubbranchho[(stat + 1)].Trim() != string.Empty)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(391);
                                            lcSubbranchquery = lcSubbranchquery + StringTable.GetString(391);
                                            lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(400);
                                            lcSubbranchquery = lcSubbranchquery + StringTable.GetString(400);
                                            lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchQry = lcBranchQry + StringTable.GetString(400);
                                        lcSubbranchquery = lcSubbranchquery + StringTable.GetString(400);
                                        lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(400);
                                    }
                                }
                                // If any of the seven filter flags is 1, a second list built from
                                // gaSubbranchcode is appended, but only to lcBranchQry.
                                // lcSubbranchquery and lcSubbranchquery1 keep just the sub-branch
                                // list.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    stat = 0;
                                    // The second list starts with the same opening string right
                                    // after the first list's closing string.
                                    lcBranchQry = lcBranchQry + StringTable.GetString(340);
                                    for (stat = 0; stat <= loLdcommon.gaSubbranchcode.Length - 1; stat++)
                                    {
                                        // The per-entry prefix is chosen by the first flag that is
                                        // set, in the order Family, SubFamily, Dealer, CurDealer,
                                        // Teamleader, Introducer. If several flags are 1, only the
                                        // earliest in this chain counts. The final else is reached
                                        // only when gnRelationshipfilter is the one set, because
                                        // the outer condition guarantees at least one flag is 1.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[stat] + StringTable.GetString(386);
                                        }

                                        // This uses the same termination rule as the first list: a
                                        // blank next entry closes the list and breaks out, and the
                                        // last entry gets the closing string.
                                        if ((stat + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[(stat + 1)].Trim() != string.Empty)
                                            {
                                                lcBranchQry = lcBranchQry + StringTable.GetString(391);
                                            }
                                            else
                                            {
                                                lcBranchQry = lcBranchQry + StringTable.GetString(400);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranchQry = lcBranchQry + StringTable.GetString(400);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // For longer arrays none of the entries are inlined. Each fragment
                                // is a fixed leading string followed by gcFirmnumber and gcUserid
                                // between quote strings, and the three fragments differ only in
                                // that leading string. The seven filter flags are not consulted on
                                // this path.
                                lcBranchQry = StringTable.GetString(714);
                                lcBranchQry = lcBranchQry + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcBranchQry = lcBranchQry + StringTable.GetString(1022);

                                lcSubbranchquery = StringTable.GetString(43521);
                                lcSubbranchquery = lcSubbranchquery + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcSubbranchquery = lcSubbranchquery + StringTable.GetString(1022);

                                lcSubbranchquery1 = StringTable.GetString(124550);
                                lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcSubbranchquery1 = lcSubbranchquery1 + StringTable.GetString(1022);

                            }
                        }
                        else
                        {
                            // A single branch: each fragment wraps gcBranchcode with its own
                            // prefix and the closing quote string.
                            lcBranchQry = StringTable.GetString(1107) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                            lcSubbranchquery = StringTable.GetString(43693) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                            lcSubbranchquery1 = StringTable.GetString(124726) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }
                    }
                }
                lcBranchregionzonefilter = string.Empty;
                // Parameters added by BindFilterlist are collected here and attached to the main
                // query's command at 306. Only that command receives them.
                List<OracleParameter> laFilterparameters = new List<OracleParameter>();
                // A filter is added only when the flag is exactly 0. Any other value leaves that
                // dimension unrestricted in the text.
                if (tnEntirebranch == 0)
                {
                    // The quote characters at both junctions are trimmed from the table strings,
                    // so whatever BindFilterlist returns for the filter text is spliced in without
                    // surrounding single quotes. The parameter name base passed here is
                    // "Branchfilter".
                    lcBranchregionzonefilter = StringTable.GetString(22579).TrimEnd('\'') + BindFilterlist(tcBranchfilter, "Branchfilter", StringTable.GetString(22625).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }
                if (tnEntireregion == 0)
                {
                    // This appends to any branch filter already present, so the branch, region and
                    // zone pieces combine in that fixed order.
                    lcBranchregionzonefilter = lcBranchregionzonefilter + StringTable.GetString(307081).TrimEnd('\'') + BindFilterlist(tcRegionfilter, "Regionfilter", StringTable.GetString(307126).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }
                if (tnEntirezone == 0)
                {
                    lcBranchregionzonefilter = lcBranchregionzonefilter + StringTable.GetString(307169).TrimEnd('\'') + BindFilterlist(tcZonefilter, "Zonefilter", StringTable.GetString(307232).Trim('\''), laFilterparameters) + StringTable.GetString(56282).TrimStart('\'');
                }

                // The cash fragment always follows lcSubbranchquery and the Fo fragment always
                // follows lcSubbranchquery1 in the query text below. Keep these pairings when
                // editing the concatenations.
                lcCashtradefilter = StringTable.GetString(307303);
                lcFotradefilter = StringTable.GetString(318699);
                // Every date written into the query text uses this format with InvariantCulture,
                // so the literal does not change with the machine's regional settings.
                string lcDateformat = StringTable.GetString(17069);

                // This probe query's rows are never read. Only whether it returned any rows is
                // kept, in llTempstoreEmpty.
                loTempstore = new DataTable();
                lcSqlstr = StringTable.GetString(22975) +
                    StringTable.GetString(23032) +
                    StringTable.GetString(23047);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTempstore);
                llTempstoreEmpty = (loTempstore.Rows.Count == 0);

                lcSqlstr = string.Empty;
                // A value of exactly 0 selects the shorter form. Any other value selects the
                // longer form, which adds further blocks built from the same cash and Fo
                // fragments, each carrying the probe flag as 1 (rows found) or 0 (none). Both
                // forms embed the firm number, the transaction date and tnTotaldays as text.
                if (tnIncludepreviousyear == 0)
                {
                    lcSqlstr = lcSqlstr + StringTable.GetString(318826) + StringTable.GetString(318865) + StringTable.GetString(318960) + StringTable.GetString(319057) +
                        StringTable.GetString(319114) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319193) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(319284) + lcSubbranchquery + lcCashtradefilter +
                        StringTable.GetString(24971) + StringTable.GetString(319365) +
                        StringTable.GetString(319424) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(319473) + tnTotaldays.ToString() + StringTable.GetString(127068) +
                        StringTable.GetString(319558) + StringTable.GetString(319603) + StringTable.GetString(319704) + StringTable.GetString(319807) +
                        StringTable.GetString(319876) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319961) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(320058) + lcSubbranchquery1 + lcFotradefilter +
                        StringTable.GetString(112831) + StringTable.GetString(320145) +
                        StringTable.GetString(320212) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(320263) + tnTotaldays.ToString() + StringTable.GetString(127068);
                }
                else
                {
                    // The longer form starts with a different leading string than the short form,
                    // then repeats the cash block twice and the Fo block twice. The second copy of
                    // each block carries the probe flag.
                    lcSqlstr = lcSqlstr + StringTable.GetString(320352) + StringTable.GetString(318865) + StringTable.GetString(318960) + StringTable.GetString(319057) +
                        StringTable.GetString(319114) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319193) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(319284) + lcSubbranchquery + lcCashtradefilter +
                        StringTable.GetString(24971) + StringTable.GetString(319365) + StringTable.GetString(172702) + StringTable.GetString(320407) + StringTable.GetString(318960) + StringTable.GetString(320502) +
                        StringTable.GetString(319114) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319193) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(319284) + lcSubbranchquery + lcCashtradefilter +
                        StringTable.GetString(320607) + (llTempstoreEmpty == false ? 1 : 0).ToString() +
                        StringTable.GetString(24971) + StringTable.GetString(320650) + StringTable.GetString(320713) + StringTable.GetString(320746) + StringTable.GetString(320867) + StringTable.GetString(320984) + StringTable.GetString(24971) + StringTable.GetString(321077) +
                        StringTable.GetString(319424) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(321162) + tnTotaldays.ToString() + StringTable.GetString(127068) +
                        StringTable.GetString(321267) + StringTable.GetString(319603) + StringTable.GetString(319704) + StringTable.GetString(319807) +
                        StringTable.GetString(319876) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319961) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(320058) + lcSubbranchquery1 + lcFotradefilter +
                        StringTable.GetString(112831) + StringTable.GetString(320145) + StringTable.GetString(115766) + StringTable.GetString(321328) + StringTable.GetString(319704) + StringTable.GetString(321429) +
                        StringTable.GetString(319876) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                        StringTable.GetString(319961) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                        StringTable.GetString(320058) + lcSubbranchquery1 + lcFotradefilter +
                        StringTable.GetString(321546) + (llTempstoreEmpty == false ? 1 : 0).ToString() +
                        StringTable.GetString(112831) + StringTable.GetString(320145) + StringTable.GetString(41222) + StringTable.GetString(321591) + StringTable.GetString(321630) + StringTable.GetString(321757) + StringTable.GetString(321880) + StringTable.GetString(24971) + StringTable.GetString(321985) +
                        StringTable.GetString(319424) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(322076) + tnTotaldays.ToString() + StringTable.GetString(127068);
                }

                // This is the lower date bound for the block below. For tnTotaldays 90 it is 90
                // days before tdTransactiondate at the same time of day. A negative tnTotaldays
                // moves it after the transaction date.
                DateTime ldFromdate = tdTransactiondate.AddDays(tnTotaldays * -1);

                // This block is appended in both forms. Unlike the earlier blocks, it bounds by
                // both ldFromdate and tdTransactiondate and also embeds tnTotaldays.
                lcSqlstr = lcSqlstr + StringTable.GetString(322187) + StringTable.GetString(322242) + StringTable.GetString(322339) + StringTable.GetString(322475) +
                    StringTable.GetString(322534) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(322615) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                    StringTable.GetString(322708) + StringTable.GetString(322803) +
                    StringTable.GetString(322890) + lcSubbranchquery + lcCashtradefilter +
                    StringTable.GetString(24971) + StringTable.GetString(322979) + StringTable.GetString(323048) + StringTable.GetString(323099) + StringTable.GetString(323194) + StringTable.GetString(323332) +
                    StringTable.GetString(243965) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(323393) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090) +
                    StringTable.GetString(323478) +
                    StringTable.GetString(323557) + lcSubbranchquery1 + lcFotradefilter +
                    StringTable.GetString(24971) + StringTable.GetString(25006) + StringTable.GetString(323638) + StringTable.GetString(323697) + StringTable.GetString(323865) + StringTable.GetString(324019) +
                    StringTable.GetString(324130) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(112831) + StringTable.GetString(324239) + StringTable.GetString(324338) + StringTable.GetString(324385) + StringTable.GetString(324504) + StringTable.GetString(324652) + StringTable.GetString(324822) +
                    StringTable.GetString(324921) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(325012) +
                    StringTable.GetString(325139) + tnTotaldays.ToString() + StringTable.GetString(54922) +
                    StringTable.GetString(325317) + StringTable.GetString(325410) + StringTable.GetString(325523) + StringTable.GetString(325572) + StringTable.GetString(325639) + StringTable.GetString(325787) +
                    StringTable.GetString(325914) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(326027) + ldFromdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(126583) +
                    StringTable.GetString(326167) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(126583) +
                    StringTable.GetString(326307) + StringTable.GetString(326503) + StringTable.GetString(326697) + StringTable.GetString(326891) + StringTable.GetString(327069) + StringTable.GetString(327259) +
                    StringTable.GetString(327441) + StringTable.GetString(327631) + StringTable.GetString(327819) + StringTable.GetString(327856) + StringTable.GetString(328008) +
                    StringTable.GetString(328146) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(328255) + ldFromdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(126583) +
                    StringTable.GetString(328391) + tdTransactiondate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(126583);

                // lcBranchQry is inserted twice, each time right after the firm number. The
                // branch, region and zone filter follows only the second occurrence, so bound
                // filter parameters appear in only one place in the text.
                lcSqlstr = lcSqlstr + StringTable.GetString(328527) + StringTable.GetString(328701) + StringTable.GetString(328720) + StringTable.GetString(328998) + StringTable.GetString(329105) +
                    StringTable.GetString(329190) + StringTable.GetString(329283) + StringTable.GetString(329376) + StringTable.GetString(329487) + StringTable.GetString(329606) +
                    StringTable.GetString(329695) + StringTable.GetString(329790) + StringTable.GetString(329875) + StringTable.GetString(329980) + StringTable.GetString(330077) +
                    StringTable.GetString(330186) + StringTable.GetString(330281) + StringTable.GetString(330388) + StringTable.GetString(330489) + StringTable.GetString(330602) +
                    StringTable.GetString(330703) + StringTable.GetString(330841) + StringTable.GetString(330979) + StringTable.GetString(331129) + StringTable.GetString(331279) +
                    StringTable.GetString(331429) + StringTable.GetString(331579) + StringTable.GetString(331729) + StringTable.GetString(331897) + StringTable.GetString(332065) +
                    StringTable.GetString(332209) + StringTable.GetString(332353) + StringTable.GetString(332509) + StringTable.GetString(332665) + StringTable.GetString(332809) +
                    StringTable.GetString(332953) + StringTable.GetString(333097) + StringTable.GetString(333241) + StringTable.GetString(333334) + StringTable.GetString(333429) +
                    StringTable.GetString(333571) + StringTable.GetString(333684) + StringTable.GetString(333822) + StringTable.GetString(333927) + StringTable.GetString(334014) +
                    StringTable.GetString(334141) + StringTable.GetString(334277) + StringTable.GetString(334392) + StringTable.GetString(334530) + StringTable.GetString(334611) +
                    StringTable.GetString(334662) + StringTable.GetString(334753) + StringTable.GetString(334893) + StringTable.GetString(334994) + StringTable.GetString(335210) +
                    StringTable.GetString(335307) + StringTable.GetString(15602) +
                    StringTable.GetString(335575) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchQry +
                    StringTable.GetString(335658) + StringTable.GetString(335898) +
                    StringTable.GetString(335985) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchQry + lcBranchregionzonefilter;

                // The closing block interpolates only the firm number. Everything else in it comes
                // from fixed table strings.
                lcSqlstr = lcSqlstr + StringTable.GetString(336072) + StringTable.GetString(336316) + StringTable.GetString(336405) + StringTable.GetString(336522) + StringTable.GetString(336631) +
                    StringTable.GetString(336756) + StringTable.GetString(336894) + StringTable.GetString(337017) + StringTable.GetString(337138) + StringTable.GetString(337294) +
                    StringTable.GetString(337434) + StringTable.GetString(337570) + StringTable.GetString(337716) + StringTable.GetString(337854) + StringTable.GetString(337969) +
                    StringTable.GetString(338094) + StringTable.GetString(338226) + StringTable.GetString(338370) + StringTable.GetString(338516) + StringTable.GetString(338641) +
                    StringTable.GetString(338771) + StringTable.GetString(338907) + StringTable.GetString(339043) +
                    StringTable.GetString(339160) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(339257) + StringTable.GetString(339378) + StringTable.GetString(339520) + StringTable.GetString(339662) + StringTable.GetString(339808) +
                    StringTable.GetString(339931) + StringTable.GetString(340020) + StringTable.GetString(340137) + StringTable.GetString(340242) + StringTable.GetString(340343) +
                    StringTable.GetString(340466) + StringTable.GetString(340583) + StringTable.GetString(340672) + StringTable.GetString(340789) + StringTable.GetString(340902) +
                    StringTable.GetString(341019) + StringTable.GetString(341153) + StringTable.GetString(341297) + StringTable.GetString(341414) + StringTable.GetString(341548) +
                    StringTable.GetString(341700) + StringTable.GetString(341825) + StringTable.GetString(341963) + StringTable.GetString(342127) + StringTable.GetString(342248) +
                    StringTable.GetString(342404) + StringTable.GetString(342580) + StringTable.GetString(342701) + StringTable.GetString(342855) + StringTable.GetString(343029) +
                    StringTable.GetString(343159) + StringTable.GetString(343317) + StringTable.GetString(343503) + StringTable.GetString(343624) + StringTable.GetString(343782) +
                    StringTable.GetString(343960) + StringTable.GetString(344098) + StringTable.GetString(344260) + StringTable.GetString(344458) + StringTable.GetString(344583) +
                    StringTable.GetString(344747) + StringTable.GetString(344927) + StringTable.GetString(345052) + StringTable.GetString(345210) + StringTable.GetString(345384) +
                    StringTable.GetString(345514) + StringTable.GetString(345627) + StringTable.GetString(345865) + StringTable.GetString(345970) + StringTable.GetString(346172) +
                    StringTable.GetString(346255) + StringTable.GetString(346370) + StringTable.GetString(346413);

                // This replaces the probe's adapter on loLdcommon. Only the adapter held when the
                // finally block runs is disposed there.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                // ODP.NET binds parameters by position unless BindByName is true. Binding by name
                // lets the parameters from laFilterparameters match their placeholders regardless
                // of the order they were added or where they fall in the text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
                // The columns of the returned table come from this query. The loop below writes
                // into one of them, so that column must be part of the select list.
                loLdcommon.moDataadapter.Fill(aaAccountdetail);

                loSmssetup = new DataTable();
                // The setup query is keyed by firm number and gcFinancialyear. Only its first row
                // is used.
                lcSqlstr = StringTable.GetString(21140) + StringTable.GetString(21251) + StringTable.GetString(21374) + StringTable.GetString(21477) + StringTable.GetString(21609) + StringTable.GetString(346494) +
                    StringTable.GetString(21735) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                    StringTable.GetString(21812) + loLdcommon.gcFinancialyear + StringTable.GetString(386);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loSmssetup);
                // With no setup row, the account rows already fetched are discarded and the method
                // returns null with a message.
                if (loSmssetup.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(21881);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcCountrycode = string.Empty;
                // The first setup row's value chooses the string inserted after the trimmed field
                // in the default text. Values 2, 6, 7, 10 and 11 share one string, 5 has its own,
                // and every other value gets the default. A DBNull or negative value makes
                // Convert.ToUInt32 throw, which ends the call in the catch block.
                switch (Convert.ToUInt32(loSmssetup.Rows[0][StringTable.GetString(21962)]))
                {
                    case 5:
                        lcCountrycode = StringTable.GetString(21987);
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcCountrycode = StringTable.GetString(21990);
                        break;
                    case 2:
                        lcCountrycode = StringTable.GetString(21990);
                        break;
                    case 7:
                        lcCountrycode = StringTable.GetString(21990);
                        break;
                    default:
                        lcCountrycode = StringTable.GetString(21997);
                        break;
                }

                // Rows whose column converts to an empty string are left untouched.
                // Convert.ToString turns DBNull into an empty string, so null values are skipped
                // too.
                for (int i = 0; i <= aaAccountdetail.Rows.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(22006)])))
                    {
                        double ldDaysdiff = 0;
                        TimeSpan daysDiff;
                        // The day count is measured from the current local clock, not from
                        // tdTransactiondate, and keeps its fraction: 10 days and 12 hours gives
                        // 10.5. It stays 0 when the column is DBNull.
                        if (!DBNull.Value.Equals(aaAccountdetail.Rows[i][StringTable.GetString(346577)]))
                        {
                            daysDiff = (DateTime.Now - Convert.ToDateTime(aaAccountdetail.Rows[i][StringTable.GetString(346577)]));
                            ldDaysdiff = daysDiff.TotalDays;
                        }

                        // The second date column is handled the same way, with the same result of
                        // 0 when DBNull.
                        double ldOrgDaysdiff = 0;
                        if (!DBNull.Value.Equals(aaAccountdetail.Rows[i][StringTable.GetString(346604)]))
                        {
                            daysDiff = (DateTime.Now - Convert.ToDateTime(aaAccountdetail.Rows[i][StringTable.GetString(346604)]));
                            ldOrgDaysdiff = daysDiff.TotalDays;
                        }

                        // A blank or whitespace-only template in the setup row selects the default
                        // text. Otherwise the template's placeholders are substituted. Both paths
                        // end with the same three Replace calls, applied in that order.
                        if (loSmssetup.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loSmssetup.Rows[0][StringTable.GetString(22021)])))
                        {
                            // The default text is a leading string, the trimmed field, and
                            // lcCountrycode. Then, for each day count that is nonzero, a segment
                            // is added with the count and a matching column value. A day count of
                            // 0, including one from a DBNull date, leaves its segment out.
                            // double.ToString uses the current culture, so 10.5 may appear as
                            // "10,5".
                            aaAccountdetail.Rows[i][StringTable.GetString(22021)] = (StringTable.GetString(22044) + Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346637)]).Trim() + lcCountrycode + (ldDaysdiff != 0 ? StringTable.GetString(346660) + ldDaysdiff.ToString() + StringTable.GetString(346723) + Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346784)]) + StringTable.GetString(346815) : "") + (ldOrgDaysdiff != 0 ? StringTable.GetString(346660) + ldOrgDaysdiff.ToString() + StringTable.GetString(346820) + Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346895)]) + StringTable.GetString(346815) : "")).Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                        }
                        else
                        {
                            // Six placeholders are replaced in sequence, by the first day count, a
                            // column value, another column value, a trimmed field, the second day
                            // count and a final column value. Because each Replace runs on the
                            // output of the one before, a substituted value that contains a later
                            // placeholder is replaced again.
                            string lcSmstext = (Convert.ToString(loSmssetup.Rows[0][StringTable.GetString(22021)])).Replace(StringTable.GetString(22403), Convert.ToString(ldDaysdiff)).Replace(StringTable.GetString(22408), Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346784)])).Replace(StringTable.GetString(346932), Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346637)])).Replace(StringTable.GetString(22413), Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346937)]).Trim()).Replace(StringTable.GetString(346964), Convert.ToString(ldOrgDaysdiff)).Replace(StringTable.GetString(346969), Convert.ToString(aaAccountdetail.Rows[i][StringTable.GetString(346895)]));
                            // The three final replacements run on the substituted template,
                            // matching the default path.
                            aaAccountdetail.Rows[i][StringTable.GetString(22021)] = lcSmstext.Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                        }
                    }
                }
                // On success gcErrormessage holds a leading string followed by the row count, so
                // callers can read the count from it.
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + aaAccountdetail.Rows.Count.ToString();
                // The connection is closed here before the finally block disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlstr = null;
                return aaAccountdetail;
            }
            catch (Exception loExc)
            {

                // The text after the first regex match in the stack trace is kept, starting six
                // characters past the match start. It is taken only when the match does not begin
                // at position 0, and otherwise stays empty.
                string lcErrorline = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loExc.StackTrace, StringTable.GetString(22447)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loExc.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        lcErrorline = loExc.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loExc.StackTrace, StringTable.GetString(22447)).Index + 6);
                    }
                }
                // The stored message joins the exception message, a newline, this method's name
                // taken by reflection, and the extracted stack-trace tail.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + loExc.Message + Environment.NewLine + StringTable.GetString(22518) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcErrorline;

                // lcSqlstr holds the last query text fully assigned before the failure. It is
                // empty if the exception came before the probe query was built.
                loLdcommon.WriteToErrorLog(StringTable.GetString(346974), loExc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlstr);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return in the try and catch blocks, including the early
                // null returns. It disposes the adapter and the connection held on loLdcommon and
                // sets both to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
