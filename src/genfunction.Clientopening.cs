/*
 * Builds and runs a query on the Oracle connection held by the shared loLdcommon object, and
 * returns the rows as a DataTable. On any failed check or exception it returns null and sets
 * gcErrormessage instead. After checking process bitness and that the connection is open, it
 * builds a client restriction from loLdcommon's branch, sub-branch and filter settings and reads
 * rows for the firm number. It then runs one of two query shapes chosen by tnAngleselection, and
 * for angle 1 fills a text column in each result row from a setup template or fixed fragments. All
 * SQL is StringTable fragments concatenated with values from loLdcommon and the dates. The adapter
 * and connection on loLdcommon are disposed and set to null on every exit, so each call needs a
 * freshly opened connection.
 */
using EmbeddedAssets;
using Microsoft.VisualBasic;
using System;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

#region "===============genfunction namespace start ============"

namespace genericfunctions
{
    /// <summary>
    /// Bll Disposable
    /// </summary>

    #region  " *************** Class: genfunction  *************** "
    public partial class genfunction : BLL.BllDisposable
    {

        /// <summary>
        /// Needs an already open loLdcommon.gcConn and a non-null tcStatus. The two dates are
        /// written into the query as text. A tnAngleselection of 1 or 2 selects the first query
        /// shape; any other value selects the second. The returned table belongs to the caller. A
        /// null return always comes with an explanatory gcErrormessage.
        /// </summary>
        public DataTable Clientopening(DateTime tdStartdate , DateTime tdEnddate , string tcStatus, Ldcommon.ldclasslibrary loLdcommon , bool tlMobile , string tcClientcode , int tnAngleselection)
        {

                string lcQuestion = string.Empty;
                string lcWherecondition;
                DataTable loDatatable;
                string lcWhereclient;
                DataTable loRes;

                try
            {

                // On a 64-bit OS a 32-bit process is refused before any query runs: it gets a
                // string-table message, the connection is closed and null is returned. On a 32-bit
                // OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        // Only closes here; the finally block still disposes the connection and
                        // clears the field.
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        loRes = default;
                        return loRes;
                    }

                }
                // This method never opens the connection itself. A connection in any state other
                // than Open gives null with an error message, and finally still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {

                    loLdcommon.gcErrormessage = StringTable.GetString(122); loRes = default;
                    return loRes;
                }

                // Stays empty unless the branch id passes both tests below. In that case the
                // queries carry no client restriction at all.
                lcWhereclient = string.Empty;

                // Substring(0, 1) throws for an empty branch id and dereferences a null one.
                // Either failure lands in the catch block and the call returns null.
                if ((loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326)))
                {
                    if ((loLdcommon.gcBranchid != StringTable.GetString(329)))
                    {
                        // When gnSubho is 1 the restriction lists sub-branch entries. Any other
                        // value restricts by the single gcBranchcode further down.
                        if ((loLdcommon.gnSubho == 1))
                        {
                            int loSub = 0;
                            // Entries are listed one by one only for at most 75 entries or an
                            // individual login. For example, 76 entries with gnIndividuallogin 0
                            // go to the else branch, which uses one fixed fragment built from firm
                            // number and user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // This is the opening fragment. Each entry then adds a prefix, its
                                // value and a closing fragment, with a separator between entries.
                                // With an empty array the loop never runs, so only this opening
                                // fragment remains.
                                lcWhereclient = StringTable.GetString(340);
                                for (loSub = 0; loSub <= loLdcommon.gaSubbranchho.Length - 1; loSub++)
                                {
                                    // The entry is inserted exactly as stored; trimming is used
                                    // only for the blank test on the next entry.
                                    lcWhereclient = lcWhereclient + StringTable.GetString(353) + loLdcommon.gaSubbranchho[loSub] + StringTable.GetString(386);
                                    // Tracing entries A, B, "": A is written, then the separator
                                    // because B is non-blank. B is written, then the blank third
                                    // entry triggers the terminator and a break, so the blank
                                    // entry and everything after it are dropped. For entries A, B
                                    // the last entry reaches the else below and gets the
                                    // terminator.
                                    if ((loSub + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if ((loLdcommon.gaSubbranchho[loSub + 1].Trim() != string.Empty))
                                        {
                                            lcWhereclient += StringTable.GetString(391);
                                        }

                                        else
                                        {
                                            // Breaking here also ends the list; later non-blank
                                            // entries after a blank one are never used.
                                            lcWhereclient += StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // The final array element always ends the list with the
                                        // terminator.
                                        lcWhereclient += StringTable.GetString(400);
                                    }
                                }
                                // When any of these seven flags equals 1, a second list over
                                // gaSubbranchcode is appended after the first. It follows the same
                                // separator, terminator and blank-stop rules, and the flag decides
                                // which prefix every entry receives.
                                if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1))
                                {
                                    loSub = 0;
                                    lcWhereclient += StringTable.GetString(340);
                                    for (loSub = 0; loSub <= loLdcommon.gaSubbranchcode.Length - 1; loSub++)
                                    {
                                        // Flags are tested in this order: gnFamilyfilter,
                                        // gnSubFamilyfilter, gnDealerfilter, gnCurDealerfilter,
                                        // gnTeamleaderfilter, gnIntroducerfilter. If several are
                                        // 1, only the first one in this order sets the prefix, and
                                        // it is the same for every entry.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);

                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);

                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcWhereclient = lcWhereclient + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            // Reached only when gnRelationshipfilter is 1. The
                                            // guard above requires one of the seven flags to be 1,
                                            // and all six earlier tests have failed.
                                            lcWhereclient = lcWhereclient + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[loSub] + StringTable.GetString(386);
                                        }

                                        // This uses the same blank-terminated join as the
                                        // gaSubbranchho list above.
                                        if ((loSub + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if ((loLdcommon.gaSubbranchcode[loSub + 1].Trim() != string.Empty))
                                            {
                                                lcWhereclient += StringTable.GetString(391);
                                            }

                                            else
                                            {
                                                lcWhereclient += StringTable.GetString(400);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcWhereclient += StringTable.GetString(400);
                                        }
                                    }
                                }



                            }

                            else
                            {
                                // For large lists there is no per-entry loop. One restriction is
                                // built from fixed fragments with gcFirmnumber and gcUserid
                                // embedded, so the query length does not grow with the array
                                // length, and the filter flags add nothing here.
                                lcWhereclient = StringTable.GetString(714);
                                lcWhereclient = lcWhereclient + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcWhereclient += StringTable.GetString(1022);
                            }

                        }
                        else
                        {
                            // Restricts by gcBranchcode alone; the sub-branch arrays are not read
                            // on this path.
                            lcWhereclient = StringTable.GetString(1107) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }

                    }
                }


                // The first row of this firm lookup is needed until the end, because the angle 1
                // fallback text reads a column from loDatatable.Rows[0].
                loDatatable = new DataTable();

                lcQuestion = string.Empty;
                lcQuestion += StringTable.GetString(1148);
                lcQuestion = lcQuestion + StringTable.GetString(1328) + loLdcommon.gcFirmnumber + StringTable.GetString(386);

                // Every query in this method runs through the shared loLdcommon.moDataadapter
                // field, replacing whatever adapter it held before.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuestion, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // With no row for the firm the call stops here with an error and a null result,
                // and no further queries run.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loLdcommon.gcErrormessage = StringTable.GetString(1391);
                    loDatatable?.Dispose(); loDatatable = null;
            
                    loRes = default;
                    return loRes;
                }

                lcWherecondition = string.Empty;
                // Trim throws on a null tcStatus, which leads to the catch block and a null
                // result. The comparisons below are exact, case-sensitive and run on the trimmed
                // value.
                string lcStatus = tcStatus.Trim();
                // There are three outcomes: one status value adds no condition, a second adds one
                // fragment, and any other value adds a different fragment. The resulting
                // lcWherecondition is only placed into the angle 1 and 2 query.
                if (lcStatus == StringTable.GetString(1535))
                {
                    lcWherecondition = string.Empty;
                }
                else if (lcStatus == StringTable.GetString(1542))
                {
                    lcWherecondition = StringTable.GetString(1555);
                }
                else
                {
                    lcWherecondition = StringTable.GetString(1606);
                }

                // Angles 1 and 2 share this query shape, and angle 1 inserts twenty extra
                // fragments after the common head. Any other value, including 0 or a negative
                // number, builds the second shape in the else branch.
                if (tnAngleselection == 1 || tnAngleselection == 2)
                {
                    lcQuestion = StringTable.GetString(1659);
                    lcQuestion += StringTable.GetString(1732);
                    lcQuestion += StringTable.GetString(1815);
                    lcQuestion += StringTable.GetString(1910);
                    lcQuestion += StringTable.GetString(2009);
                    lcQuestion += StringTable.GetString(2116);
                    lcQuestion += StringTable.GetString(2227);
                    lcQuestion += StringTable.GetString(2340);
                    lcQuestion += StringTable.GetString(2467);
                    if (tnAngleselection == 1)
                    {
                        lcQuestion += StringTable.GetString(2605);
                        lcQuestion += StringTable.GetString(2694);
                        lcQuestion += StringTable.GetString(2795);
                        lcQuestion += StringTable.GetString(2884);
                        lcQuestion += StringTable.GetString(3009);
                        lcQuestion += StringTable.GetString(3134);
                        lcQuestion += StringTable.GetString(3272);
                        lcQuestion += StringTable.GetString(3410);
                        lcQuestion += StringTable.GetString(3548);
                        lcQuestion += StringTable.GetString(3686);
                        lcQuestion += StringTable.GetString(3824);
                        lcQuestion += StringTable.GetString(3980);
                        lcQuestion += StringTable.GetString(4136);
                        lcQuestion += StringTable.GetString(4268);
                        lcQuestion += StringTable.GetString(4400);
                        lcQuestion += StringTable.GetString(4544);
                        lcQuestion += StringTable.GetString(4688);
                        lcQuestion += StringTable.GetString(4820);
                        lcQuestion += StringTable.GetString(4952);
                        lcQuestion += StringTable.GetString(5084);
                    }
                    lcQuestion += StringTable.GetString(5216);
                    lcQuestion += StringTable.GetString(5321);
                    lcQuestion += StringTable.GetString(5384);
                    lcQuestion += StringTable.GetString(5465);
                    lcQuestion += StringTable.GetString(5550);
                    lcQuestion += StringTable.GetString(5635);
                    lcQuestion += StringTable.GetString(5718);
                    lcQuestion += StringTable.GetString(5801);
                    lcQuestion += StringTable.GetString(5868);
                    lcQuestion += StringTable.GetString(5941);
                    lcQuestion += StringTable.GetString(6052);
                    lcQuestion += StringTable.GetString(6125);
                    lcQuestion += StringTable.GetString(6216);
                    lcQuestion += StringTable.GetString(6295);
                    lcQuestion += StringTable.GetString(6368);
                    lcQuestion += StringTable.GetString(6461);
                    lcQuestion += StringTable.GetString(6576);
                    lcQuestion += StringTable.GetString(6699);
                    lcQuestion += StringTable.GetString(6802);
                    lcQuestion += StringTable.GetString(6871);
                    lcQuestion += StringTable.GetString(6910);
                    lcQuestion += StringTable.GetString(6979);
                    lcQuestion += StringTable.GetString(7084);
                    lcQuestion += StringTable.GetString(7181);
                    lcQuestion += StringTable.GetString(7242);
                    lcQuestion += StringTable.GetString(7343);
                    lcQuestion += StringTable.GetString(7436);
                    lcQuestion += StringTable.GetString(7533);
                    lcQuestion += StringTable.GetString(7644);
                    lcQuestion += StringTable.GetString(7763);
                    lcQuestion += StringTable.GetString(7852);
                    lcQuestion += StringTable.GetString(7967);
                    lcQuestion += StringTable.GetString(8074);
                    lcQuestion += StringTable.GetString(8191);
                    lcQuestion += StringTable.GetString(8321);
                    lcQuestion += StringTable.GetString(8442);
                    lcQuestion += StringTable.GetString(8539);
                    lcQuestion += StringTable.GetString(8660);
                    lcQuestion += StringTable.GetString(8767);
                    lcQuestion += StringTable.GetString(8860);
                    lcQuestion += StringTable.GetString(9000);
                    lcQuestion += StringTable.GetString(9123);
                    lcQuestion += StringTable.GetString(9236);
                    lcQuestion += StringTable.GetString(9361);
                    lcQuestion += StringTable.GetString(9491);
                    lcQuestion += StringTable.GetString(9596);
                    lcQuestion += StringTable.GetString(9705);
                    lcQuestion += StringTable.GetString(9828);
                    lcQuestion += StringTable.GetString(9955);
                    lcQuestion += StringTable.GetString(10026);
                    lcQuestion += StringTable.GetString(10127);
                    lcQuestion += StringTable.GetString(10216);
                    lcQuestion += StringTable.GetString(10299);
                    lcQuestion += StringTable.GetString(10406);
                    lcQuestion += StringTable.GetString(10507);
                    lcQuestion += StringTable.GetString(10578);
                    lcQuestion += StringTable.GetString(10679);
                    lcQuestion += StringTable.GetString(10776);
                    lcQuestion += StringTable.GetString(10875);
                    lcQuestion += StringTable.GetString(10992);
                    lcQuestion += StringTable.GetString(11119);
                    lcQuestion += StringTable.GetString(11218);
                    lcQuestion += StringTable.GetString(11335);
                    lcQuestion += StringTable.GetString(11471);
                    lcQuestion += StringTable.GetString(11578);
                    lcQuestion += StringTable.GetString(11699);
                    lcQuestion += StringTable.GetString(11847);
                    lcQuestion += StringTable.GetString(11950);
                    lcQuestion += StringTable.GetString(12090);
                    lcQuestion += StringTable.GetString(12250);
                    lcQuestion += StringTable.GetString(12353);
                    lcQuestion += StringTable.GetString(12491);
                    lcQuestion += StringTable.GetString(12649);
                    lcQuestion += StringTable.GetString(12760);
                    lcQuestion += StringTable.GetString(12902);
                    lcQuestion += StringTable.GetString(13072);
                    lcQuestion += StringTable.GetString(13175);
                    lcQuestion += StringTable.GetString(13317);
                    lcQuestion += StringTable.GetString(13479);
                    lcQuestion += StringTable.GetString(13598);
                    lcQuestion += StringTable.GetString(13744);
                    lcQuestion += StringTable.GetString(13926);
                    lcQuestion += StringTable.GetString(14033);
                    lcQuestion += StringTable.GetString(14181);
                    lcQuestion += StringTable.GetString(14345);
                    lcQuestion += StringTable.GetString(14452);
                    lcQuestion += StringTable.GetString(14594);
                    // The firm number is inserted as literal text between two fixed fragments, the
                    // same way as in the firm lookup above.
                    lcQuestion = lcQuestion + StringTable.GetString(14752) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // Both dates use the shared format string with no culture argument, so the
                    // current thread culture supplies the separators and month names. The second
                    // shape passes InvariantCulture instead.
                    lcQuestion = lcQuestion + StringTable.GetString(14803) + tdStartdate.ToString(StringTable.GetString(14902)) + StringTable.GetString(14941);
                    lcQuestion = lcQuestion + StringTable.GetString(14996) + tdEnddate.ToString(StringTable.GetString(14902)) + StringTable.GetString(14941);
                    lcQuestion += StringTable.GetString(15095);
                    // The status condition and client restriction are joined with nothing between
                    // them, so either one may be empty without changing the rest of the text.
                    lcQuestion = lcQuestion + StringTable.GetString(15162) + lcWherecondition + lcWhereclient + StringTable.GetString(15175);
                    lcQuestion += StringTable.GetString(15178);
                }
                else
                {
                    // In this shape the status condition is not used. The client restriction
                    // appears three times: once as built, and then twice with one fragment
                    // replaced, each time by a different replacement.
                    lcQuestion = string.Empty;
                    lcQuestion += StringTable.GetString(15199);
                    lcQuestion += StringTable.GetString(15240);
                    lcQuestion += StringTable.GetString(15390);
                    lcQuestion += StringTable.GetString(15509);
                    lcQuestion += StringTable.GetString(15602);
                    lcQuestion += StringTable.GetString(15681);
                    lcQuestion += StringTable.GetString(15813);
                    // Here the client restriction is used unchanged, right after the firm number.
                    lcQuestion = lcQuestion + StringTable.GetString(15936) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcWhereclient + StringTable.GetString(15175);
                    lcQuestion = lcQuestion + StringTable.GetString(16033) + tdStartdate.ToString(StringTable.GetString(14902)) + StringTable.GetString(14941);
                    lcQuestion = lcQuestion + StringTable.GetString(16152) + tdEnddate.ToString(StringTable.GetString(14902)) + StringTable.GetString(14941);
                    lcQuestion += StringTable.GetString(16271);
                    lcQuestion += StringTable.GetString(16298);
                    lcQuestion += StringTable.GetString(16351);
                    lcQuestion += StringTable.GetString(16483);
                    lcQuestion += StringTable.GetString(16582);
                    // Three extra fragments are added to this section whenever any of the same
                    // seven filter flags used while building lcWhereclient is 1.
                    if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1))
                    {
                        lcQuestion += StringTable.GetString(15602);
                        lcQuestion += StringTable.GetString(16639);
                        lcQuestion += StringTable.GetString(16750);
                    }
                    // String.Replace here is ordinal and case-sensitive and replaces every
                    // occurrence. The restriction text must therefore contain the search fragment
                    // exactly for this section to differ from the one above. An empty restriction
                    // stays empty.
                    lcQuestion = lcQuestion + StringTable.GetString(16853) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcWhereclient.Replace(StringTable.GetString(16928), StringTable.GetString(16955));
                    // These dates use a second format string with InvariantCulture, so the output
                    // does not depend on the machine's regional settings.
                    lcQuestion = lcQuestion + StringTable.GetString(16980) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcQuestion = lcQuestion + StringTable.GetString(17125) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcQuestion += StringTable.GetString(17214);
                    lcQuestion += StringTable.GetString(17251);
                    lcQuestion += StringTable.GetString(17312);
                    lcQuestion += StringTable.GetString(17351);
                    lcQuestion += StringTable.GetString(17489);
                    lcQuestion += StringTable.GetString(17594);
                    if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1))
                    {
                        lcQuestion += StringTable.GetString(15602);
                        lcQuestion += StringTable.GetString(17667);
                        lcQuestion += StringTable.GetString(17782);
                    }
                    // The same search fragment as in the previous section is swapped for a
                    // different replacement text.
                    lcQuestion = lcQuestion + StringTable.GetString(17889) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcWhereclient.Replace(StringTable.GetString(16928), StringTable.GetString(17968));
                    lcQuestion = lcQuestion + StringTable.GetString(17997) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcQuestion = lcQuestion + StringTable.GetString(18090) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcQuestion += StringTable.GetString(17214);
                    lcQuestion += StringTable.GetString(18183);
                    lcQuestion += StringTable.GetString(18248);
                    lcQuestion += StringTable.GetString(18271);
                    lcQuestion += StringTable.GetString(18312);
                    lcQuestion += StringTable.GetString(18468);
                    lcQuestion += StringTable.GetString(18589);
                    lcQuestion += StringTable.GetString(18680);
                    lcQuestion += StringTable.GetString(18731);
                    lcQuestion += StringTable.GetString(18828);
                    lcQuestion += StringTable.GetString(18851);
                    lcQuestion += StringTable.GetString(18946);
                    lcQuestion += StringTable.GetString(19039);
                    lcQuestion += StringTable.GetString(19138);
                    lcQuestion += StringTable.GetString(19241);
                    lcQuestion += StringTable.GetString(19352);
                    lcQuestion += StringTable.GetString(19467);
                    lcQuestion += StringTable.GetString(19584);
                    lcQuestion += StringTable.GetString(19716);
                    lcQuestion += StringTable.GetString(19858);
                    lcQuestion += StringTable.GetString(19957);
                    lcQuestion += StringTable.GetString(20056);
                    lcQuestion += StringTable.GetString(20238);
                    lcQuestion += StringTable.GetString(20329);
                    lcQuestion += StringTable.GetString(20549);
                    lcQuestion += StringTable.GetString(20606);
                    lcQuestion += StringTable.GetString(20675);
                    lcQuestion += StringTable.GetString(20790);
                    // The firm number is also inserted into this final section of the query.
                    lcQuestion = lcQuestion + StringTable.GetString(20853) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcQuestion += StringTable.GetString(20914);
                    lcQuestion += StringTable.GetString(21015);
                    lcQuestion += StringTable.GetString(21040);
                    lcQuestion += StringTable.GetString(21077);
                }

                DataTable loDtrst;

                loDtrst = new DataTable();
                // Replacing the adapter stored on loLdcommon means finally disposes the adapter
                // used for this result query.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuestion, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loDtrst);


                // Angle 1 only: loads a setup row for the firm and financial year, then writes a
                // text column into each result row of loDtrst.
                if (tnAngleselection == 1)
                {
                    DataTable loSmssetup = new DataTable();

                    lcQuestion = StringTable.GetString(21140);
                    lcQuestion += StringTable.GetString(21251);
                    lcQuestion += StringTable.GetString(21374);
                    lcQuestion += StringTable.GetString(21477);
                    lcQuestion += StringTable.GetString(21609);
                    lcQuestion += StringTable.GetString(21654);
                    lcQuestion = lcQuestion + StringTable.GetString(21735) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // The financial year comes from loLdcommon and is inserted as literal text,
                    // like the firm number.
                    lcQuestion = lcQuestion + StringTable.GetString(21812) + loLdcommon.gcFinancialyear + StringTable.GetString(386);
                    loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuestion, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loSmssetup);
                    // Without a setup row the already-filled result is thrown away: all three
                    // tables are disposed and null is returned.
                    if (loSmssetup.Rows.Count == 0)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(21881);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        loSmssetup?.Dispose(); loSmssetup = null;
                        loDtrst?.Dispose(); loDtrst = null;
                        loDatatable?.Dispose(); loDatatable = null;
       
                        loRes = default;
                        return loRes;
                    }
                    string lcCountrycode = string.Empty;
                    // Only the first setup row is read. The column must hold a non-null,
                    // non-negative number, because DBNull or a negative value makes Convert throw
                    // and the call ends in the catch block.
                    var lnProcessid = Convert.ToUInt32(loSmssetup.Rows[0][StringTable.GetString(21962)]);
                    // A value of 5 selects one suffix; 2, 6, 7, 10 and 11 share a second; every
                    // other value takes the default. The chosen suffix is used only in the
                    // fallback text below, never in the template branch.
                    switch (lnProcessid)
                    {
                        case 5:
                            {
                                lcCountrycode = StringTable.GetString(21987);
                                break;
                            }

                        case 6: case 10: case 11:
                            {
                                lcCountrycode = StringTable.GetString(21990);
                                break;
                            }

                        case 2:
                            {
                                lcCountrycode = StringTable.GetString(21990);
                                break;
                            }

                        case 7:
                            {
                                lcCountrycode = StringTable.GetString(21990);
                                break;
                            }

                        default:
                            {
                                lcCountrycode = StringTable.GetString(21997);
                                break;
                            }
                    }

                    // lnLastrow is fixed before the loop starts. The loop only edits cells and
                    // never adds or removes rows, so the bound stays valid; an empty result skips
                    // the loop entirely.
                    for (int lnRow = 0, lnLastrow = loDtrst.Rows.Count - 1; lnRow <= lnLastrow; lnRow++)
                    {
                        // Convert.ToString turns DBNull into an empty string, so a row whose
                        // checked column is null or empty keeps its text column exactly as the
                        // query returned it.
                        if (!string.IsNullOrEmpty(Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22006)])))
                        {
                            // A template that is blank or only whitespace selects the fixed
                            // composition below; any other template is filled with row values.
                            if (loSmssetup.Rows.Count == 0 || string.IsNullOrWhiteSpace(Convert.ToString(loSmssetup.Rows[0][StringTable.GetString(22021)])))
                            {
                                // The fallback text joins fixed fragments, trimmed row values, one
                                // value from the firm lookup row and the chosen suffix, which is
                                // appended twice. The three chained Replace calls are applied to
                                // the whole assembled string, the same way as in the template
                                // branch.
                                loDtrst.Rows[lnRow][StringTable.GetString(22021)] = (StringTable.GetString(22044) + Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22055)]).Trim() + lcCountrycode + StringTable.GetString(22072) + Convert.ToString(loDatatable.Rows[0][StringTable.GetString(22210)]).Trim() + StringTable.GetString(22229) + Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22276)]).Trim() + StringTable.GetString(22293) + Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22348)]).Trim() + lcCountrycode).Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                            }
                            else
                            {
                                // Each placeholder is replaced everywhere it occurs. A placeholder
                                // that is missing from the template is skipped without error.
                                var lcSmstext = Convert.ToString(loSmssetup.Rows[0][StringTable.GetString(22021)]).Replace(StringTable.GetString(22403), Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22276)]).Trim());
                                lcSmstext = lcSmstext.Replace(StringTable.GetString(22408), Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22348)]).Trim());
                                // The third placeholder receives two trimmed row values joined
                                // with no separator between them.
                                lcSmstext = lcSmstext.Replace(StringTable.GetString(22413), Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22418)]).Trim() + Convert.ToString(loDtrst.Rows[lnRow][StringTable.GetString(22427)]).Trim());
                                // The final three replacements run after placeholder substitution,
                                // so they also rewrite characters inside the inserted row values.
                                loDtrst.Rows[lnRow][StringTable.GetString(22021)] = lcSmstext.Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                            }
                        }
                    }

                    // The setup table is released here, while loDatatable is kept until the common
                    // exit below.
                    loSmssetup?.Rows?.Clear(); loSmssetup?.Dispose();
                }

                // A successful call also writes gcErrormessage: a fixed prefix followed by the row
                // count, for example the prefix then 42 for 42 rows. A non-empty gcErrormessage
                // alone therefore does not mean failure; the null return does.
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDtrst.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                // The connection is closed here, before finally disposes it.
                lcQuestion = null;
                loDatatable?.Dispose(); loDatatable = null;
                // Ownership of the result table passes to the caller; the other tables are already
                // disposed.
                loRes = loDtrst;
                return loRes;

            }
            catch (Exception ex)
            {
                // Stays 0 unless a line number can be read from the stack trace.
                int lnErrline = 0;
                // Extraction is attempted only when the string-table pattern matches at a position
                // after index 0. The number itself comes from the ":line N" pattern, and TryParse
                // leaves 0 if parsing fails.
                if ((System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, StringTable.GetString(22447))) == true)
                {
                    if ((Conversion.Val(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, StringTable.GetString(22447)).Index)) > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrline);
                    }
                }

                // The error text is made of a prefix, the exception message, a newline, this
                // method's name and the line number found above.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + ex.Message + Environment.NewLine + StringTable.GetString(22518) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.GetString(22537) + lnErrline;
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                // lcQuestion holds the query text as it stood when the exception was thrown, or an
                // empty string if no query had been started, so the log keeps the statement being
                // built or run. User id and login IP address are passed together as one
                // concatenated argument.
                loLdcommon.WriteToErrorLog(StringTable.GetString(22552), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuestion);

                loRes = default;
                return loRes;
            }
            finally
            {
                // Runs on every exit, including each early return in the try block and the catch
                // path, and disposes the adapter last stored on loLdcommon.
                if (loLdcommon.moDataadapter != null)
                {

                    loLdcommon.moDataadapter.Dispose();
                    loLdcommon.moDataadapter = null;


                }
                // Because the connection is disposed and set to null after each call,
                // loLdcommon.gcConn must be created and opened again before the next call, or that
                // call fails.
                if (loLdcommon.gcConn != null)
                {

                    loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }
        }
    }
    #endregion
}

#endregion
