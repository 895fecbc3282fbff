/*
 * Builds one long Oracle SELECT text for the client-detail query out of numbered fragments from
 * StringTable.GetString, runs it through an OracleDataAdapter on the caller's connection, and
 * returns the rows as a DataTable. Apclientsdetails works through shared state on the
 * Ldcommon.ldclasslibrary object. It reads the connection, firm number, branch id and code,
 * sub-branch arrays and filter flags, and it writes gcErrormessage and moDataadapter. The caller
 * must open gcConn first. On every exit path the finally block disposes the adapter and the
 * connection and sets both to null, so each call uses up the connection it is given. Failures
 * return null with the reason in gcErrormessage, and caught exceptions are also passed to
 * WriteToErrorLog.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Globalization;
using System.Diagnostics;
using Microsoft.VisualBasic;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled DataTable on success, or null after putting a reason in
        /// loLdcommon.gcErrormessage. tnAngleselection picks between two query shapes: 1 takes the
        /// first, and any other value, including 0 or negatives, takes the second. tnEntiredate is
        /// written into the text as a plain integer. tdStartdate and tdEnddate are written as
        /// formatted dates. tcExchangeOperation is trimmed and compared against two table entries.
        /// Any other value is embedded as a quoted literal. The connection in loLdcommon.gcConn
        /// must already be open, and it is disposed and set to null before the method returns.
        /// </summary>
        public DataTable Apclientsdetails(int tnEntiredate, DateTime tdStartdate, DateTime
                                            tdEnddate, Ldcommon.ldclasslibrary loLdcommon, Int32 tnAngleselection, string tcExchangeOperation)
        {
            // Declared outside the try so the catch block can pass the text built so far to
            // WriteToErrorLog. If the failure happens before any fragment is added, that text is
            // the empty string.
            string lcSqlstsmt = string.Empty;
            try
            {
                // This check runs before any database work. On a 64-bit operating system, a
                // process that is not itself 64-bit gets the message below and a null result. On a
                // 32-bit operating system the inner test is skipped entirely.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Your Application Server is 64bit, Please make sure IIS Application Pool is enabled with 32 bit. It may be changed in 'use 32bit instead of 64 bit' section in advanced setting of Application Pool";
                        // Closes the connection before the early return. The finally block still
                        // runs afterwards and disposes it and sets it to null.
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // The method never opens the connection itself. A closed or broken connection ends
                // the call here with a null result, and the finally block still disposes gcConn
                // and sets it to null, so the caller must supply a new one.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB connection error";
                    return null;
                }
                // Created here but filled only at the end. Every failure path returns null rather
                // than this table.
                DataTable loDt = new DataTable();
                // Stays empty unless the branch id passes both tests below. In that case the
                // fragments that later precede the branch filter are followed by nothing.
                string lcBranchfilter = string.Empty;
                // Substring(0, 1) throws when gcBranchid is empty, and a null gcBranchid throws
                // too. The catch block turns either case into a null result with an error message.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
                {
                    // A branch id equal to table entry 329 leaves lcBranchfilter empty, so the
                    // query gets no branch restriction.
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                    {
                        // With gnSubho equal to 1 the filter is built from the sub-branch arrays.
                        // Any other value falls through to the single-branch form at the bottom.
                        if (loLdcommon.gnSubho == 1) //SUB HO
                        {
                            Int32 lnCounter;
                            // The filter opens with entry 340. Each element is then wrapped in
                            // entries 353 and 386, with entry 391 between elements and entry 400
                            // after the last one taken.
                            lcBranchfilter = StringTable.GetString(340);
                            // Example: with gaSubbranchho = {"A", "B", ""}, step 0 appends A and
                            // sees that "B" is not blank, so it adds entry 391. Step 1 appends B,
                            // sees the blank third element, adds entry 400 and breaks. Everything
                            // from the first blank element onward is ignored.
                            for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                            {
                                // The element at the current index is appended even if it is
                                // blank. Only the following element is tested for blankness, so a
                                // blank first element still goes into the text.
                                lcBranchfilter = lcBranchfilter + StringTable.GetString(353) + loLdcommon.gaSubbranchho[lnCounter] + StringTable.GetString(386);
                                // When the current element is the last one, the else branch closes
                                // the list with entry 400. An empty array skips the loop entirely
                                // and leaves only the opening entry 340, with no closing entry.
                                if ((lnCounter + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(391);
                                    }
                                    else
                                    {
                                        // A blank next element ends the list. The closing entry is
                                        // added before the break so the list is still terminated.
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(400);
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchfilter = lcBranchfilter + StringTable.GetString(400);
                                }
                            }
                            // A second list is added only when at least one of the seven filter
                            // flags equals 1. Otherwise the filter holds just the sub-branch list
                            // built above.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 ||
                                loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 ||
                                loLdcommon.gnCurDealerfilter == 1)
                            {
                                // This list is appended directly after the first one and opens
                                // with entry 340 again. It uses gaSubbranchcode rather than
                                // gaSubbranchho.
                                lcBranchfilter = lcBranchfilter + StringTable.GetString(340);
                                // Each code gets the prefix of the first flag that equals 1,
                                // tested in this order: family, sub-family, dealer, current
                                // dealer, team leader, introducer. For example, with both the
                                // dealer and introducer flags set, every code takes entry 475.
                                // Because the outer test requires some flag to be 1, the final
                                // else is reached only when gnRelationshipfilter is the flag set.
                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    else
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[lnCounter] + StringTable.GetString(386);
                                    // Ends the list by the same rule as the first loop: a
                                    // separator while the next code is not blank, the closing
                                    // entry 400 after the last code, and a break at the first
                                    // blank one.
                                    if ((lnCounter + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            lcBranchfilter = lcBranchfilter + StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchfilter = lcBranchfilter + StringTable.GetString(400);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without the sub-HO setting the filter names only gcBranchcode,
                            // wrapped in entries 1107 and 386.
                            lcBranchfilter = StringTable.GetString(1107) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }
                    }
                }
                // The query text is rebuilt from scratch on every call.
                lcSqlstsmt = string.Empty;
                // Only the value 1 selects this first shape. Both shapes are long chains of
                // fragments in which the same few inputs recur: the exchange test, the firm
                // number, the branch filter, the dates and tnEntiredate. A change to one input's
                // handling usually has to be repeated in every section of both shapes.
                if (tnAngleselection == 1)
                {
                    // This shape opens with entries 542028 and 542085, like the second shape, and
                    // then adds 542243 and 542387, which the second shape does not use.
                    lcSqlstsmt += StringTable.GetString(542028);
                    lcSqlstsmt += StringTable.GetString(542085);
                    lcSqlstsmt += StringTable.GetString(542243);
                    lcSqlstsmt += StringTable.GetString(542387);
                    // The comparison is an exact, case-sensitive string match after trimming
                    // surrounding white space. A null tcExchangeOperation throws at Trim and ends
                    // in the catch block.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        // Matching block of twelve fragments. It shares entries 542521, 542560,
                        // 542945, 543595, 543866 and 543980 with the non-matching block below and
                        // differs in the other six positions, so the two blocks must be changed
                        // together.
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        // Non-matching block. It has the same length and the same shared positions
                        // as the block above, with entries 544047, 544108, 544171, 544389, 544452
                        // and 544525 in the positions that differ.
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(544171);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    // The fragments after each twelve-fragment block do not depend on the exchange
                    // value. They run on to the exchange test that follows.
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(218925);
                    lcSqlstsmt += StringTable.GetString(544651);
                    lcSqlstsmt += StringTable.GetString(544764);
                    lcSqlstsmt += StringTable.GetString(544869);
                    lcSqlstsmt += StringTable.GetString(545001);
                    lcSqlstsmt += StringTable.GetString(545147);
                    lcSqlstsmt += StringTable.GetString(545295);
                    lcSqlstsmt += StringTable.GetString(545427);
                    lcSqlstsmt += StringTable.GetString(545573);
                    lcSqlstsmt += StringTable.GetString(545715);
                    lcSqlstsmt += StringTable.GetString(545877);
                    lcSqlstsmt += StringTable.GetString(546033);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(546148);
                    lcSqlstsmt += StringTable.GetString(546298);
                    // Three-way choice: entry 181427 appends 546432, entry 217413 appends 546553,
                    // and any other trimmed value is embedded as a literal.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        // Every single quote in the value is doubled before it is placed between
                        // entries 546674 and 386. For example, O'K becomes O''K, which follows the
                        // standard SQL way of writing a quote inside a quoted string.
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    lcSqlstsmt += StringTable.GetString(546759);
                    lcSqlstsmt += StringTable.GetString(546882);
                    lcSqlstsmt += StringTable.GetString(547022);
                    // The firm number is inserted between entry 547156 and the closing entry 386,
                    // with no change to its text.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(547223);
                    lcSqlstsmt += StringTable.GetString(547320);
                    // The branch filter built above follows entry 547407 and may be empty.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547407) + lcBranchfilter;
                    // Both dates use the format from entry 17069 with the invariant culture. The
                    // text therefore does not change with the server's regional settings, for
                    // example a culture whose default calendar is not Gregorian.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547484) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547605) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // From here the text repeats the pattern above as a new section. This time
                    // entries 548321 and 548657 take the second and fourth positions of the
                    // twelve-fragment block.
                    lcSqlstsmt += StringTable.GetString(54860);
                    lcSqlstsmt += StringTable.GetString(547726);
                    lcSqlstsmt += StringTable.GetString(547843);
                    lcSqlstsmt += StringTable.GetString(548087);
                    // Same exchange test as before. Only the second and fourth fragments of each
                    // block differ from the first section's blocks.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(544171);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(218925);
                    lcSqlstsmt += StringTable.GetString(544651);
                    lcSqlstsmt += StringTable.GetString(544764);
                    lcSqlstsmt += StringTable.GetString(544869);
                    lcSqlstsmt += StringTable.GetString(545001);
                    lcSqlstsmt += StringTable.GetString(545147);
                    // Entries 548991 to 549623 replace the run 545295 to 545877 used in the first
                    // section. The surrounding fragments are the same as there.
                    lcSqlstsmt += StringTable.GetString(548991);
                    lcSqlstsmt += StringTable.GetString(549143);
                    lcSqlstsmt += StringTable.GetString(549299);
                    lcSqlstsmt += StringTable.GetString(549451);
                    lcSqlstsmt += StringTable.GetString(549623);
                    lcSqlstsmt += StringTable.GetString(546033);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(549789);
                    lcSqlstsmt += StringTable.GetString(549949);
                    // This exchange test and its literal handling repeat the first section
                    // exactly, so all of these copies must stay identical.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // In this section the firm number comes before entries 550093 and 550206, and
                    // the dates use prefixes 550319 and 550446 instead of 547484 and 547605.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(550093);
                    lcSqlstsmt += StringTable.GetString(550206);
                    lcSqlstsmt += StringTable.GetString(547320);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547407) + lcBranchfilter;
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550319) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550446) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // The fragments from here to the next firm number take no inputs.
                    lcSqlstsmt += StringTable.GetString(181406);
                    lcSqlstsmt += StringTable.GetString(550573);
                    lcSqlstsmt += StringTable.GetString(550626);
                    lcSqlstsmt += StringTable.GetString(550820);
                    lcSqlstsmt += StringTable.GetString(550891);
                    lcSqlstsmt += StringTable.GetString(550926);
                    lcSqlstsmt += StringTable.GetString(550951);
                    lcSqlstsmt += StringTable.GetString(551006);
                    lcSqlstsmt += StringTable.GetString(551071);
                    lcSqlstsmt += StringTable.GetString(551138);
                    lcSqlstsmt += StringTable.GetString(551205);
                    // Here the firm number is closed by entry 551335 instead of the usual 386.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(551272) + loLdcommon.gcFirmnumber + StringTable.GetString(551335);
                    lcSqlstsmt += StringTable.GetString(181406);
                    lcSqlstsmt += StringTable.GetString(551410);
                    lcSqlstsmt += StringTable.GetString(59447);
                    lcSqlstsmt += StringTable.GetString(551483);
                    lcSqlstsmt += StringTable.GetString(551602);
                    // The firm number and date range here use their own prefixes (551713, 551818,
                    // 551950), and no branch filter is added.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(551713) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(551818) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(551950) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt += StringTable.GetString(552082);
                    lcSqlstsmt += StringTable.GetString(552214);
                    // tnEntiredate is written with Int32.ToString. A value of 1 gives the text 1,
                    // and it is closed by entry 15175.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(552348) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    lcSqlstsmt += StringTable.GetString(18248);
                    lcSqlstsmt += StringTable.GetString(552397);
                    lcSqlstsmt += StringTable.GetString(552470);
                    lcSqlstsmt += StringTable.GetString(552559);
                    lcSqlstsmt += StringTable.GetString(552689);
                    lcSqlstsmt += StringTable.GetString(552829);
                    // Blocks in this section end with entry 552959 instead of 543980. Otherwise
                    // they match the first section's blocks.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(544171);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    // A run of seventeen fragments that take no inputs comes before the next
                    // exchange test.
                    lcSqlstsmt += StringTable.GetString(553028);
                    lcSqlstsmt += StringTable.GetString(553170);
                    lcSqlstsmt += StringTable.GetString(553281);
                    lcSqlstsmt += StringTable.GetString(553372);
                    lcSqlstsmt += StringTable.GetString(553520);
                    lcSqlstsmt += StringTable.GetString(553674);
                    lcSqlstsmt += StringTable.GetString(553810);
                    lcSqlstsmt += StringTable.GetString(553960);
                    lcSqlstsmt += StringTable.GetString(554112);
                    lcSqlstsmt += StringTable.GetString(554248);
                    lcSqlstsmt += StringTable.GetString(554420);
                    lcSqlstsmt += StringTable.GetString(554592);
                    lcSqlstsmt += StringTable.GetString(554758);
                    lcSqlstsmt += StringTable.GetString(554918);
                    lcSqlstsmt += StringTable.GetString(555037);
                    lcSqlstsmt += StringTable.GetString(555136);
                    lcSqlstsmt += StringTable.GetString(555290);
                    // Same three-way exchange test, with the literal quote-doubling as before.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // This combination, firm number after 555428, dates after 555523 and 555646,
                    // and tnEntiredate after 555769, is used again later in this shape, and here
                    // too no branch filter is added.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555428) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555523) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555646) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555769) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    // The fragments below start the next section. Entries 54860, 547843 and 548087
                    // also appear at the start of the second section.
                    lcSqlstsmt += StringTable.GetString(555810);
                    lcSqlstsmt += StringTable.GetString(555905);
                    lcSqlstsmt += StringTable.GetString(555990);
                    lcSqlstsmt += StringTable.GetString(54860);
                    lcSqlstsmt += StringTable.GetString(556164);
                    lcSqlstsmt += StringTable.GetString(547843);
                    lcSqlstsmt += StringTable.GetString(548087);
                    // In this block the two variants end with different entries: 552959 for the
                    // matching value and 556320 otherwise.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(544171);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(556320);
                    }
                    // Entry 556387 comes before the run of fragments that follows each block in
                    // the earlier sections.
                    lcSqlstsmt += StringTable.GetString(556387);
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(218925);
                    lcSqlstsmt += StringTable.GetString(544651);
                    lcSqlstsmt += StringTable.GetString(544764);
                    lcSqlstsmt += StringTable.GetString(544869);
                    lcSqlstsmt += StringTable.GetString(545001);
                    lcSqlstsmt += StringTable.GetString(545147);
                    lcSqlstsmt += StringTable.GetString(548991);
                    lcSqlstsmt += StringTable.GetString(549143);
                    lcSqlstsmt += StringTable.GetString(549299);
                    lcSqlstsmt += StringTable.GetString(549451);
                    lcSqlstsmt += StringTable.GetString(549623);
                    lcSqlstsmt += StringTable.GetString(546033);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(549789);
                    lcSqlstsmt += StringTable.GetString(549949);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // Firm number, branch filter and date range, using the same prefixes as the
                    // second section.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(556480);
                    lcSqlstsmt += StringTable.GetString(556593);
                    lcSqlstsmt += StringTable.GetString(547320);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547407) + lcBranchfilter;
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550319) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550446) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // Entries 556706 to 557158 start another section before the next
                    // twelve-fragment block.
                    lcSqlstsmt += StringTable.GetString(556706);
                    lcSqlstsmt += StringTable.GetString(556739);
                    lcSqlstsmt += StringTable.GetString(556812);
                    lcSqlstsmt += StringTable.GetString(556897);
                    lcSqlstsmt += StringTable.GetString(557022);
                    lcSqlstsmt += StringTable.GetString(557158);
                    // Both variants of this block end with entry 552959.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(544171);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    // Entries 544869, 545001, 545147, 545715, 545877 and 546033 reappear here
                    // among fragments unique to this section.
                    lcSqlstsmt += StringTable.GetString(557283);
                    lcSqlstsmt += StringTable.GetString(557421);
                    lcSqlstsmt += StringTable.GetString(557524);
                    lcSqlstsmt += StringTable.GetString(557609);
                    lcSqlstsmt += StringTable.GetString(557755);
                    lcSqlstsmt += StringTable.GetString(557907);
                    lcSqlstsmt += StringTable.GetString(558034);
                    lcSqlstsmt += StringTable.GetString(544869);
                    lcSqlstsmt += StringTable.GetString(545001);
                    lcSqlstsmt += StringTable.GetString(545147);
                    lcSqlstsmt += StringTable.GetString(558151);
                    lcSqlstsmt += StringTable.GetString(558281);
                    lcSqlstsmt += StringTable.GetString(558451);
                    lcSqlstsmt += StringTable.GetString(545715);
                    lcSqlstsmt += StringTable.GetString(545877);
                    lcSqlstsmt += StringTable.GetString(546033);
                    lcSqlstsmt += StringTable.GetString(558621);
                    lcSqlstsmt += StringTable.GetString(558714);
                    lcSqlstsmt += StringTable.GetString(558866);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // Firm number after entry 559002, then entry 559095 and the same date and
                    // tnEntiredate prefixes used earlier in this shape. There is no branch filter
                    // in this section.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(559002) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(559095);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555523) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555646) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555769) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    // Entry 556706 appears again here, as at the start of the previous section.
                    lcSqlstsmt += StringTable.GetString(559237);
                    lcSqlstsmt += StringTable.GetString(556706);
                    lcSqlstsmt += StringTable.GetString(559409);
                    lcSqlstsmt += StringTable.GetString(559474);
                    lcSqlstsmt += StringTable.GetString(559632);
                    lcSqlstsmt += StringTable.GetString(559774);
                    // In this non-matching block the sixth fragment is 543328, the same as in the
                    // matching block. Earlier non-matching blocks in this shape used 544171 there.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    // The fifteen fragments from here take no inputs and run up to the next
                    // exchange test.
                    lcSqlstsmt += StringTable.GetString(559906);
                    lcSqlstsmt += StringTable.GetString(559977);
                    lcSqlstsmt += StringTable.GetString(560086);
                    lcSqlstsmt += StringTable.GetString(560232);
                    lcSqlstsmt += StringTable.GetString(560372);
                    lcSqlstsmt += StringTable.GetString(560518);
                    lcSqlstsmt += StringTable.GetString(560656);
                    lcSqlstsmt += StringTable.GetString(560796);
                    lcSqlstsmt += StringTable.GetString(560950);
                    lcSqlstsmt += StringTable.GetString(561100);
                    lcSqlstsmt += StringTable.GetString(561270);
                    lcSqlstsmt += StringTable.GetString(561434);
                    lcSqlstsmt += StringTable.GetString(561557);
                    lcSqlstsmt += StringTable.GetString(561660);
                    lcSqlstsmt += StringTable.GetString(561818);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // The firm number here follows entry 562734, and no date range or branch
                    // filter goes with it.
                    lcSqlstsmt += StringTable.GetString(561960);
                    lcSqlstsmt += StringTable.GetString(562092);
                    lcSqlstsmt += StringTable.GetString(562240);
                    lcSqlstsmt += StringTable.GetString(562382);
                    lcSqlstsmt += StringTable.GetString(562477);
                    lcSqlstsmt += StringTable.GetString(562609);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(562734) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // The fragments from here on do not come in twelve-fragment blocks. The
                    // exchange value is tested only against entry 217413 further down.
                    lcSqlstsmt += StringTable.GetString(562809);
                    lcSqlstsmt += StringTable.GetString(562914);
                    lcSqlstsmt += StringTable.GetString(328701);
                    lcSqlstsmt += StringTable.GetString(563005);
                    lcSqlstsmt += StringTable.GetString(563098);
                    lcSqlstsmt += StringTable.GetString(563191);
                    lcSqlstsmt += StringTable.GetString(563329);
                    lcSqlstsmt += StringTable.GetString(563454);
                    lcSqlstsmt += StringTable.GetString(563569);
                    lcSqlstsmt += StringTable.GetString(329695);
                    lcSqlstsmt += StringTable.GetString(563668);
                    lcSqlstsmt += StringTable.GetString(563773);
                    lcSqlstsmt += StringTable.GetString(563890);
                    lcSqlstsmt += StringTable.GetString(564011);
                    lcSqlstsmt += StringTable.GetString(564141);
                    lcSqlstsmt += StringTable.GetString(564275);
                    lcSqlstsmt += StringTable.GetString(564411);
                    lcSqlstsmt += StringTable.GetString(564561);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(564842);
                    // Two-way test. Entry 217413 gives 564947, while entry 181427 and any other
                    // value share 565008, so in this section the raw exchange value is never
                    // written into the text.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(564947);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(565008);
                    }
                    // Seventeen fragments that take no inputs, running up to the firm number.
                    lcSqlstsmt += StringTable.GetString(565075);
                    lcSqlstsmt += StringTable.GetString(565134);
                    lcSqlstsmt += StringTable.GetString(565217);
                    lcSqlstsmt += StringTable.GetString(565332);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(565577);
                    lcSqlstsmt += StringTable.GetString(565721);
                    lcSqlstsmt += StringTable.GetString(565857);
                    lcSqlstsmt += StringTable.GetString(565972);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(566350);
                    lcSqlstsmt += StringTable.GetString(566469);
                    lcSqlstsmt += StringTable.GetString(566605);
                    lcSqlstsmt += StringTable.GetString(566735);
                    lcSqlstsmt += StringTable.GetString(566820);
                    lcSqlstsmt += StringTable.GetString(566939);
                    // Firm number, then entry 567050, then the branch filter after entry 547407.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(567050);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547407) + lcBranchfilter;
                    // Entries 567145 and 567226 follow the branch filter here and in the next two
                    // sections.
                    lcSqlstsmt += StringTable.GetString(567145);
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(169987);
                    lcSqlstsmt += StringTable.GetString(567323);
                    lcSqlstsmt += StringTable.GetString(567378);
                    lcSqlstsmt += StringTable.GetString(567441);
                    lcSqlstsmt += StringTable.GetString(567502);
                    lcSqlstsmt += StringTable.GetString(567577);
                    lcSqlstsmt += StringTable.GetString(567658);
                    lcSqlstsmt += StringTable.GetString(567697);
                    lcSqlstsmt += StringTable.GetString(563098);
                    lcSqlstsmt += StringTable.GetString(567792);
                    lcSqlstsmt += StringTable.GetString(567936);
                    lcSqlstsmt += StringTable.GetString(563454);
                    lcSqlstsmt += StringTable.GetString(563569);
                    lcSqlstsmt += StringTable.GetString(329695);
                    lcSqlstsmt += StringTable.GetString(563668);
                    lcSqlstsmt += StringTable.GetString(563773);
                    lcSqlstsmt += StringTable.GetString(563890);
                    lcSqlstsmt += StringTable.GetString(564011);
                    lcSqlstsmt += StringTable.GetString(564141);
                    lcSqlstsmt += StringTable.GetString(564275);
                    lcSqlstsmt += StringTable.GetString(564411);
                    lcSqlstsmt += StringTable.GetString(564561);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(568068);
                    // Two-way test with its own fragments: 568179 for entry 217413, and 568248 for
                    // every other value.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(568179);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(568248);
                    }
                    // Most of these fragments repeat the section above. Entries 568331 and 568458
                    // replace 565857 and 565972.
                    lcSqlstsmt += StringTable.GetString(565075);
                    lcSqlstsmt += StringTable.GetString(565134);
                    lcSqlstsmt += StringTable.GetString(565217);
                    lcSqlstsmt += StringTable.GetString(565332);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(565577);
                    lcSqlstsmt += StringTable.GetString(565721);
                    lcSqlstsmt += StringTable.GetString(568331);
                    lcSqlstsmt += StringTable.GetString(568458);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(566350);
                    lcSqlstsmt += StringTable.GetString(566469);
                    lcSqlstsmt += StringTable.GetString(566605);
                    lcSqlstsmt += StringTable.GetString(566735);
                    lcSqlstsmt += StringTable.GetString(566820);
                    lcSqlstsmt += StringTable.GetString(566939);
                    // Firm number, closing entry 386 and branch filter are appended in one
                    // statement, with no separate prefix before the filter.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchfilter;
                    // The fragments below start the next section, which ends in another two-way
                    // exchange test.
                    lcSqlstsmt += StringTable.GetString(567145);
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(568596);
                    lcSqlstsmt += StringTable.GetString(568643);
                    lcSqlstsmt += StringTable.GetString(568706);
                    lcSqlstsmt += StringTable.GetString(568777);
                    lcSqlstsmt += StringTable.GetString(568846);
                    lcSqlstsmt += StringTable.GetString(568935);
                    lcSqlstsmt += StringTable.GetString(40575);
                    lcSqlstsmt += StringTable.GetString(567697);
                    lcSqlstsmt += StringTable.GetString(569026);
                    lcSqlstsmt += StringTable.GetString(569121);
                    lcSqlstsmt += StringTable.GetString(569275);
                    lcSqlstsmt += StringTable.GetString(569417);
                    lcSqlstsmt += StringTable.GetString(569534);
                    lcSqlstsmt += StringTable.GetString(569635);
                    lcSqlstsmt += StringTable.GetString(569732);
                    lcSqlstsmt += StringTable.GetString(569839);
                    lcSqlstsmt += StringTable.GetString(569958);
                    lcSqlstsmt += StringTable.GetString(570081);
                    lcSqlstsmt += StringTable.GetString(570213);
                    lcSqlstsmt += StringTable.GetString(570349);
                    lcSqlstsmt += StringTable.GetString(570487);
                    lcSqlstsmt += StringTable.GetString(570639);
                    lcSqlstsmt += StringTable.GetString(570801);
                    lcSqlstsmt += StringTable.GetString(570924);
                    // Two-way test: 571045 for entry 217413, and 571106 for every other value.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(571045);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(571106);
                    }
                    // Entries 571173 to 571959 and 572099 to 572348 replace parts of the repeated
                    // run seen in the previous two sections.
                    lcSqlstsmt += StringTable.GetString(565075);
                    lcSqlstsmt += StringTable.GetString(571173);
                    lcSqlstsmt += StringTable.GetString(571315);
                    lcSqlstsmt += StringTable.GetString(571463);
                    lcSqlstsmt += StringTable.GetString(571544);
                    lcSqlstsmt += StringTable.GetString(571657);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(571817);
                    lcSqlstsmt += StringTable.GetString(571959);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(572099);
                    lcSqlstsmt += StringTable.GetString(572216);
                    lcSqlstsmt += StringTable.GetString(572348);
                    lcSqlstsmt += StringTable.GetString(566735);
                    lcSqlstsmt += StringTable.GetString(566820);
                    lcSqlstsmt += StringTable.GetString(566939);
                    // Firm number and branch filter in one statement, as in the previous section.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchfilter;
                    // The fragments below start the last section of this shape.
                    lcSqlstsmt += StringTable.GetString(567145);
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(572478);
                    lcSqlstsmt += StringTable.GetString(572519);
                    lcSqlstsmt += StringTable.GetString(572576);
                    lcSqlstsmt += StringTable.GetString(572641);
                    lcSqlstsmt += StringTable.GetString(572704);
                    lcSqlstsmt += StringTable.GetString(572795);
                    lcSqlstsmt += StringTable.GetString(572878);
                    lcSqlstsmt += StringTable.GetString(563005);
                    lcSqlstsmt += StringTable.GetString(563098);
                    lcSqlstsmt += StringTable.GetString(572915);
                    lcSqlstsmt += StringTable.GetString(573073);
                    lcSqlstsmt += StringTable.GetString(563454);
                    lcSqlstsmt += StringTable.GetString(573219);
                    lcSqlstsmt += StringTable.GetString(573324);
                    lcSqlstsmt += StringTable.GetString(573425);
                    lcSqlstsmt += StringTable.GetString(573536);
                    lcSqlstsmt += StringTable.GetString(573661);
                    lcSqlstsmt += StringTable.GetString(573791);
                    lcSqlstsmt += StringTable.GetString(573929);
                    lcSqlstsmt += StringTable.GetString(574071);
                    lcSqlstsmt += StringTable.GetString(574215);
                    lcSqlstsmt += StringTable.GetString(574375);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(574543);
                    // Two-way test: 574668 for entry 217413, and the same 565008 used earlier for
                    // every other value.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(574668);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(565008);
                    }
                    // Fragments that take no inputs, running up to the last firm number.
                    lcSqlstsmt += StringTable.GetString(574727);
                    lcSqlstsmt += StringTable.GetString(574784);
                    lcSqlstsmt += StringTable.GetString(574936);
                    lcSqlstsmt += StringTable.GetString(575086);
                    lcSqlstsmt += StringTable.GetString(575165);
                    lcSqlstsmt += StringTable.GetString(575274);
                    lcSqlstsmt += StringTable.GetString(575436);
                    lcSqlstsmt += StringTable.GetString(575572);
                    lcSqlstsmt += StringTable.GetString(575710);
                    lcSqlstsmt += StringTable.GetString(575846);
                    lcSqlstsmt += StringTable.GetString(575969);
                    lcSqlstsmt += StringTable.GetString(576086);
                    lcSqlstsmt += StringTable.GetString(576195);
                    lcSqlstsmt += StringTable.GetString(576322);
                    lcSqlstsmt += StringTable.GetString(566735);
                    lcSqlstsmt += StringTable.GetString(566820);
                    lcSqlstsmt += StringTable.GetString(566939);
                    // The last firm number uses prefix 576447 and has no branch filter after it.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(576447) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // The closing fragments. Entry 577018 is the last piece of the text in both
                    // shapes.
                    lcSqlstsmt += StringTable.GetString(576514);
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(117219);
                    lcSqlstsmt += StringTable.GetString(576597);
                    lcSqlstsmt += StringTable.GetString(576664);
                    lcSqlstsmt += StringTable.GetString(576739);
                    lcSqlstsmt += StringTable.GetString(576812);
                    lcSqlstsmt += StringTable.GetString(576919);
                    lcSqlstsmt += StringTable.GetString(577018);
                }
                else
                {
                    // The second shape opens with the same two entries but leaves out 542243 and
                    // 542387.
                    lcSqlstsmt += StringTable.GetString(542028);
                    lcSqlstsmt += StringTable.GetString(542085);
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        // In this shape most non-matching blocks use entry 543328 as their sixth
                        // fragment, the same as the matching block. Only the block in the fifth
                        // section differs.
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    // Entries 577067 to 577638 and 577782 to 578478 stand where the first shape
                    // has 218925 to 545147 and 545715 to 546033.
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(577067);
                    lcSqlstsmt += StringTable.GetString(577146);
                    lcSqlstsmt += StringTable.GetString(577259);
                    lcSqlstsmt += StringTable.GetString(577360);
                    lcSqlstsmt += StringTable.GetString(577492);
                    lcSqlstsmt += StringTable.GetString(577638);
                    lcSqlstsmt += StringTable.GetString(545295);
                    lcSqlstsmt += StringTable.GetString(545427);
                    lcSqlstsmt += StringTable.GetString(545573);
                    lcSqlstsmt += StringTable.GetString(577782);
                    lcSqlstsmt += StringTable.GetString(577944);
                    lcSqlstsmt += StringTable.GetString(578100);
                    lcSqlstsmt += StringTable.GetString(578215);
                    lcSqlstsmt += StringTable.GetString(578326);
                    lcSqlstsmt += StringTable.GetString(578478);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(546148);
                    lcSqlstsmt += StringTable.GetString(546298);
                    // Same three-way exchange test and literal handling as in the first shape.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    lcSqlstsmt += StringTable.GetString(546759);
                    lcSqlstsmt += StringTable.GetString(546882);
                    lcSqlstsmt += StringTable.GetString(547022);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(547223);
                    // Entry 578632 and prefix 578836 replace 547320 and 547407 before the branch
                    // filter in this shape.
                    lcSqlstsmt += StringTable.GetString(578632);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578836) + lcBranchfilter;
                    // This shape adds an extra condition on tdEnddate alone, closed by entry
                    // 22938, before the usual start and end range. For example, the end date
                    // appears twice in this section: once in this clause and once in the range.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578857) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(22938);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547484) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547605) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // Entries 579003, 579114 and 579133 separate this section from the next
                    // twelve-fragment block.
                    lcSqlstsmt += StringTable.GetString(579003);
                    lcSqlstsmt += StringTable.GetString(579114);
                    lcSqlstsmt += StringTable.GetString(579133);
                    // Like the first shape's second section, this block uses entries 548321 and
                    // 548657 in the second and fourth positions.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(577067);
                    lcSqlstsmt += StringTable.GetString(577146);
                    lcSqlstsmt += StringTable.GetString(577259);
                    lcSqlstsmt += StringTable.GetString(577360);
                    lcSqlstsmt += StringTable.GetString(577492);
                    lcSqlstsmt += StringTable.GetString(577638);
                    lcSqlstsmt += StringTable.GetString(548991);
                    lcSqlstsmt += StringTable.GetString(549143);
                    lcSqlstsmt += StringTable.GetString(549299);
                    // Entries 579291 and 579463 take the place of 549451 and 549623 from the first
                    // shape.
                    lcSqlstsmt += StringTable.GetString(579291);
                    lcSqlstsmt += StringTable.GetString(579463);
                    lcSqlstsmt += StringTable.GetString(578100);
                    lcSqlstsmt += StringTable.GetString(578215);
                    lcSqlstsmt += StringTable.GetString(578326);
                    lcSqlstsmt += StringTable.GetString(578478);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(549789);
                    lcSqlstsmt += StringTable.GetString(549949);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    lcSqlstsmt += StringTable.GetString(546759);
                    lcSqlstsmt += StringTable.GetString(546882);
                    lcSqlstsmt += StringTable.GetString(547022);
                    // Firm number, then entries 550206 and 550093 in the reverse of the first
                    // shape's order, then the branch filter, the extra end-date clause and the
                    // date range.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(550206);
                    lcSqlstsmt += StringTable.GetString(550093);
                    lcSqlstsmt += StringTable.GetString(578632);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578836) + lcBranchfilter;
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578857) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(22938);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550319) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550446) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // Entry 579003 closes the date part here, as it did in the first section of
                    // this shape.
                    lcSqlstsmt += StringTable.GetString(579003);
                    lcSqlstsmt += StringTable.GetString(181406);
                    lcSqlstsmt += StringTable.GetString(550573);
                    lcSqlstsmt += StringTable.GetString(550626);
                    lcSqlstsmt += StringTable.GetString(550820);
                    lcSqlstsmt += StringTable.GetString(550891);
                    lcSqlstsmt += StringTable.GetString(550926);
                    lcSqlstsmt += StringTable.GetString(550951);
                    lcSqlstsmt += StringTable.GetString(551006);
                    lcSqlstsmt += StringTable.GetString(551071);
                    lcSqlstsmt += StringTable.GetString(551138);
                    lcSqlstsmt += StringTable.GetString(551205);
                    // As in the first shape, this firm number is closed by entry 551335.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(551272) + loLdcommon.gcFirmnumber + StringTable.GetString(551335);
                    lcSqlstsmt += StringTable.GetString(181406);
                    lcSqlstsmt += StringTable.GetString(551410);
                    lcSqlstsmt += StringTable.GetString(59447);
                    // Firm number and date range with this shape's own prefixes (579847, 579948,
                    // 580075) and no branch filter.
                    lcSqlstsmt += StringTable.GetString(579629);
                    lcSqlstsmt += StringTable.GetString(579744);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(579847) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(579948) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(580075) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // Four fragments that take no inputs come before the tnEntiredate clause,
                    // which reuses prefix 552348 and closer 15175.
                    lcSqlstsmt += StringTable.GetString(580202);
                    lcSqlstsmt += StringTable.GetString(580348);
                    lcSqlstsmt += StringTable.GetString(580500);
                    lcSqlstsmt += StringTable.GetString(580652);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(552348) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    lcSqlstsmt += StringTable.GetString(18248);
                    lcSqlstsmt += StringTable.GetString(552397);
                    lcSqlstsmt += StringTable.GetString(552470);
                    lcSqlstsmt += StringTable.GetString(552559);
                    // Both variants here end with entry 580816.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(580816);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(580816);
                    }
                    // Entries 580881 to 582529 form the run before this section's exchange test.
                    // Several of them, such as 553170, 554112, 554248 and 554420, are shared with
                    // the first shape.
                    lcSqlstsmt += StringTable.GetString(580881);
                    lcSqlstsmt += StringTable.GetString(553170);
                    lcSqlstsmt += StringTable.GetString(580998);
                    lcSqlstsmt += StringTable.GetString(581083);
                    lcSqlstsmt += StringTable.GetString(581231);
                    lcSqlstsmt += StringTable.GetString(581365);
                    lcSqlstsmt += StringTable.GetString(581501);
                    lcSqlstsmt += StringTable.GetString(581651);
                    lcSqlstsmt += StringTable.GetString(554112);
                    lcSqlstsmt += StringTable.GetString(554248);
                    lcSqlstsmt += StringTable.GetString(554420);
                    lcSqlstsmt += StringTable.GetString(581799);
                    lcSqlstsmt += StringTable.GetString(581965);
                    lcSqlstsmt += StringTable.GetString(582125);
                    lcSqlstsmt += StringTable.GetString(582244);
                    lcSqlstsmt += StringTable.GetString(582359);
                    lcSqlstsmt += StringTable.GetString(582529);
                    lcSqlstsmt += StringTable.GetString(555037);
                    lcSqlstsmt += StringTable.GetString(555136);
                    lcSqlstsmt += StringTable.GetString(555290);
                    // Here the two known values map to 582699 and 582824 rather than 546432 and
                    // 546553, while any other value still becomes a literal after entry 546674.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(582699);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(582824);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // Firm number, dates and tnEntiredate use the same prefixes as the matching
                    // section of the first shape, with no branch filter.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555428) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555523) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555646) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555769) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    // Entries 582949 to 583432, then 556164, start the next section.
                    lcSqlstsmt += StringTable.GetString(582949);
                    lcSqlstsmt += StringTable.GetString(583161);
                    lcSqlstsmt += StringTable.GetString(583313);
                    lcSqlstsmt += StringTable.GetString(583432);
                    lcSqlstsmt += StringTable.GetString(556164);
                    // As in the first shape's fourth section, the two variants end with different
                    // entries: 552959 for the matching value and 556320 otherwise.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(552959);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(548321);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(548657);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(556320);
                    }
                    // Entry 556387 again comes before the run of fragments that follows the block.
                    lcSqlstsmt += StringTable.GetString(556387);
                    lcSqlstsmt += StringTable.GetString(544588);
                    lcSqlstsmt += StringTable.GetString(577067);
                    lcSqlstsmt += StringTable.GetString(577146);
                    lcSqlstsmt += StringTable.GetString(577259);
                    lcSqlstsmt += StringTable.GetString(577360);
                    lcSqlstsmt += StringTable.GetString(577492);
                    lcSqlstsmt += StringTable.GetString(577638);
                    lcSqlstsmt += StringTable.GetString(548991);
                    lcSqlstsmt += StringTable.GetString(549143);
                    lcSqlstsmt += StringTable.GetString(549299);
                    lcSqlstsmt += StringTable.GetString(579291);
                    lcSqlstsmt += StringTable.GetString(579463);
                    lcSqlstsmt += StringTable.GetString(578100);
                    lcSqlstsmt += StringTable.GetString(578215);
                    lcSqlstsmt += StringTable.GetString(578326);
                    lcSqlstsmt += StringTable.GetString(578478);
                    lcSqlstsmt += StringTable.GetString(23511);
                    lcSqlstsmt += StringTable.GetString(549789);
                    lcSqlstsmt += StringTable.GetString(549949);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    lcSqlstsmt += StringTable.GetString(546759);
                    lcSqlstsmt += StringTable.GetString(546882);
                    lcSqlstsmt += StringTable.GetString(547022);
                    // Firm number, then 556593 and 556480 in the reverse of the first shape's
                    // order, then the branch filter, the extra end-date clause and the date range.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(556593);
                    lcSqlstsmt += StringTable.GetString(556480);
                    lcSqlstsmt += StringTable.GetString(578632);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578836) + lcBranchfilter;
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578857) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(22938);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550319) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(550446) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt += StringTable.GetString(579003);
                    lcSqlstsmt += StringTable.GetString(556706);
                    lcSqlstsmt += StringTable.GetString(556739);
                    lcSqlstsmt += StringTable.GetString(556812);
                    lcSqlstsmt += StringTable.GetString(556897);
                    // The non-matching block here is the only one in this shape whose sixth and
                    // eighth fragments (583449, 583649) differ from the shared entries 543328 and
                    // 543595.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(580816);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(583449);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(583649);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(580816);
                    }
                    // Entries 583853 to 584748 mix new fragments with ones already used in this
                    // shape before the exchange test.
                    lcSqlstsmt += StringTable.GetString(583853);
                    lcSqlstsmt += StringTable.GetString(557421);
                    lcSqlstsmt += StringTable.GetString(577067);
                    lcSqlstsmt += StringTable.GetString(583966);
                    lcSqlstsmt += StringTable.GetString(584112);
                    lcSqlstsmt += StringTable.GetString(577360);
                    lcSqlstsmt += StringTable.GetString(577492);
                    lcSqlstsmt += StringTable.GetString(577638);
                    lcSqlstsmt += StringTable.GetString(545295);
                    lcSqlstsmt += StringTable.GetString(584246);
                    lcSqlstsmt += StringTable.GetString(584414);
                    lcSqlstsmt += StringTable.GetString(577782);
                    lcSqlstsmt += StringTable.GetString(577944);
                    lcSqlstsmt += StringTable.GetString(578100);
                    lcSqlstsmt += StringTable.GetString(578215);
                    lcSqlstsmt += StringTable.GetString(584582);
                    lcSqlstsmt += StringTable.GetString(584748);
                    lcSqlstsmt += StringTable.GetString(558621);
                    lcSqlstsmt += StringTable.GetString(558714);
                    lcSqlstsmt += StringTable.GetString(558866);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // Firm number after 559002, then the shared date and tnEntiredate prefixes.
                    // This shape does not add entry 559095 here.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(559002) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555523) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555646) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(555769) + tnEntiredate.ToString() + StringTable.GetString(15175);
                    // Entries 582949, 584914 and 583313 lead into another twelve-fragment block.
                    lcSqlstsmt += StringTable.GetString(582949);
                    lcSqlstsmt += StringTable.GetString(584914);
                    lcSqlstsmt += StringTable.GetString(583313);
                    lcSqlstsmt += StringTable.GetString(556706);
                    lcSqlstsmt += StringTable.GetString(559409);
                    lcSqlstsmt += StringTable.GetString(559474);
                    // Both variants end with entry 543980, as in the first section of each shape.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(542886);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(543269);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(543536);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(543807);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(543919);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(542521);
                        lcSqlstsmt += StringTable.GetString(542560);
                        lcSqlstsmt += StringTable.GetString(544047);
                        lcSqlstsmt += StringTable.GetString(542945);
                        lcSqlstsmt += StringTable.GetString(544108);
                        lcSqlstsmt += StringTable.GetString(543328);
                        lcSqlstsmt += StringTable.GetString(544389);
                        lcSqlstsmt += StringTable.GetString(543595);
                        lcSqlstsmt += StringTable.GetString(544452);
                        lcSqlstsmt += StringTable.GetString(543866);
                        lcSqlstsmt += StringTable.GetString(544525);
                        lcSqlstsmt += StringTable.GetString(543980);
                    }
                    // Fifteen fragments that take no inputs; entries 585070 to 586376 differ from
                    // the first shape's matching run.
                    lcSqlstsmt += StringTable.GetString(559906);
                    lcSqlstsmt += StringTable.GetString(559977);
                    lcSqlstsmt += StringTable.GetString(585070);
                    lcSqlstsmt += StringTable.GetString(585216);
                    lcSqlstsmt += StringTable.GetString(585356);
                    lcSqlstsmt += StringTable.GetString(585502);
                    lcSqlstsmt += StringTable.GetString(560656);
                    lcSqlstsmt += StringTable.GetString(560796);
                    lcSqlstsmt += StringTable.GetString(560950);
                    lcSqlstsmt += StringTable.GetString(585640);
                    lcSqlstsmt += StringTable.GetString(585810);
                    lcSqlstsmt += StringTable.GetString(585974);
                    lcSqlstsmt += StringTable.GetString(586097);
                    lcSqlstsmt += StringTable.GetString(586216);
                    lcSqlstsmt += StringTable.GetString(586376);
                    lcSqlstsmt += StringTable.GetString(561557);
                    lcSqlstsmt += StringTable.GetString(561660);
                    lcSqlstsmt += StringTable.GetString(561818);
                    // Same three-way exchange test as the other sections.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(181427))
                    {
                        lcSqlstsmt += StringTable.GetString(546432);
                    }
                    else if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(546553);
                    }
                    else
                    {
                        lcSqlstsmt = lcSqlstsmt + StringTable.GetString(546674) + tcExchangeOperation.Trim().Replace("'", "''") + StringTable.GetString(386);
                    }
                    // The firm number follows 562734 here too, after only three of the fragments
                    // the first shape has at this point.
                    lcSqlstsmt += StringTable.GetString(561960);
                    lcSqlstsmt += StringTable.GetString(562092);
                    lcSqlstsmt += StringTable.GetString(562240);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(562734) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // The fragments below start the part of this shape that is tested only against
                    // entry 217413.
                    lcSqlstsmt += StringTable.GetString(562809);
                    lcSqlstsmt += StringTable.GetString(583313);
                    lcSqlstsmt += StringTable.GetString(328701);
                    lcSqlstsmt += StringTable.GetString(586538);
                    lcSqlstsmt += StringTable.GetString(586631);
                    lcSqlstsmt += StringTable.GetString(586726);
                    lcSqlstsmt += StringTable.GetString(563569);
                    lcSqlstsmt += StringTable.GetString(329695);
                    lcSqlstsmt += StringTable.GetString(563668);
                    lcSqlstsmt += StringTable.GetString(563773);
                    lcSqlstsmt += StringTable.GetString(563890);
                    lcSqlstsmt += StringTable.GetString(564011);
                    lcSqlstsmt += StringTable.GetString(564141);
                    lcSqlstsmt += StringTable.GetString(564275);
                    lcSqlstsmt += StringTable.GetString(564411);
                    lcSqlstsmt += StringTable.GetString(564561);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(564842);
                    // Two-way test: entry 217413 gives 564947, and every other value gives 565008.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(564947);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(565008);
                    }
                    // Entries 586831, 586906 and 300240 replace 565134 to 565332 from the first
                    // shape.
                    lcSqlstsmt += StringTable.GetString(565075);
                    lcSqlstsmt += StringTable.GetString(586831);
                    lcSqlstsmt += StringTable.GetString(586906);
                    lcSqlstsmt += StringTable.GetString(300240);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(565577);
                    lcSqlstsmt += StringTable.GetString(565721);
                    lcSqlstsmt += StringTable.GetString(565857);
                    lcSqlstsmt += StringTable.GetString(565972);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(566350);
                    lcSqlstsmt += StringTable.GetString(566469);
                    lcSqlstsmt += StringTable.GetString(566605);
                    // In this shape the firm number is followed by the branch filter, the extra
                    // end-date clause, entry 567226 and then the start and end range.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    lcSqlstsmt += StringTable.GetString(578632);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578836) + lcBranchfilter;
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(578857) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(22938);
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547484) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547605) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                    // The fragments below start the next section, again closed by a two-way
                    // exchange test.
                    lcSqlstsmt += StringTable.GetString(169987);
                    lcSqlstsmt += StringTable.GetString(587021);
                    lcSqlstsmt += StringTable.GetString(567441);
                    lcSqlstsmt += StringTable.GetString(567502);
                    lcSqlstsmt += StringTable.GetString(567577);
                    lcSqlstsmt += StringTable.GetString(567658);
                    lcSqlstsmt += StringTable.GetString(587076);
                    lcSqlstsmt += StringTable.GetString(586631);
                    lcSqlstsmt += StringTable.GetString(586726);
                    lcSqlstsmt += StringTable.GetString(563569);
                    lcSqlstsmt += StringTable.GetString(329695);
                    lcSqlstsmt += StringTable.GetString(563668);
                    lcSqlstsmt += StringTable.GetString(563773);
                    lcSqlstsmt += StringTable.GetString(563890);
                    lcSqlstsmt += StringTable.GetString(564011);
                    lcSqlstsmt += StringTable.GetString(564141);
                    lcSqlstsmt += StringTable.GetString(564275);
                    lcSqlstsmt += StringTable.GetString(564411);
                    lcSqlstsmt += StringTable.GetString(564561);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(587171);
                    // Two-way test: 571045 for entry 217413, and 571106 for every other value.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(571045);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(571106);
                    }
                    // Entry 587282 takes the place of 565075 used at this point in the first
                    // shape.
                    lcSqlstsmt += StringTable.GetString(587282);
                    lcSqlstsmt += StringTable.GetString(586831);
                    lcSqlstsmt += StringTable.GetString(300133);
                    lcSqlstsmt += StringTable.GetString(300240);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(565577);
                    lcSqlstsmt += StringTable.GetString(565721);
                    lcSqlstsmt += StringTable.GetString(568331);
                    lcSqlstsmt += StringTable.GetString(568458);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(566350);
                    lcSqlstsmt += StringTable.GetString(566469);
                    lcSqlstsmt += StringTable.GetString(566605);
                    // Firm number, closing entry and branch filter in one statement. Unlike at the
                    // earlier point in this shape, no end-date clause or date range follows.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchfilter;
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(568596);
                    // Entries 587335 and 587398 replace 568706 and 568846 from the first shape's
                    // matching section.
                    lcSqlstsmt += StringTable.GetString(587335);
                    lcSqlstsmt += StringTable.GetString(568777);
                    lcSqlstsmt += StringTable.GetString(587398);
                    lcSqlstsmt += StringTable.GetString(568935);
                    lcSqlstsmt += StringTable.GetString(40575);
                    lcSqlstsmt += StringTable.GetString(587076);
                    lcSqlstsmt += StringTable.GetString(586631);
                    lcSqlstsmt += StringTable.GetString(586726);
                    lcSqlstsmt += StringTable.GetString(563569);
                    lcSqlstsmt += StringTable.GetString(329695);
                    lcSqlstsmt += StringTable.GetString(563668);
                    lcSqlstsmt += StringTable.GetString(587487);
                    lcSqlstsmt += StringTable.GetString(563890);
                    lcSqlstsmt += StringTable.GetString(564011);
                    lcSqlstsmt += StringTable.GetString(564141);
                    lcSqlstsmt += StringTable.GetString(564275);
                    lcSqlstsmt += StringTable.GetString(564411);
                    lcSqlstsmt += StringTable.GetString(564561);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(587643);
                    // Two-way test with the same fragments as the previous section.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(571045);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(571106);
                    }
                    lcSqlstsmt += StringTable.GetString(587282);
                    lcSqlstsmt += StringTable.GetString(571173);
                    lcSqlstsmt += StringTable.GetString(571315);
                    lcSqlstsmt += StringTable.GetString(586831);
                    lcSqlstsmt += StringTable.GetString(586906);
                    // Entry 587762 is the one fragment in this run that appears in neither the
                    // first shape nor the earlier sections of this one.
                    lcSqlstsmt += StringTable.GetString(587762);
                    lcSqlstsmt += StringTable.GetString(565439);
                    lcSqlstsmt += StringTable.GetString(571817);
                    lcSqlstsmt += StringTable.GetString(571959);
                    lcSqlstsmt += StringTable.GetString(566104);
                    lcSqlstsmt += StringTable.GetString(566229);
                    lcSqlstsmt += StringTable.GetString(572099);
                    lcSqlstsmt += StringTable.GetString(572216);
                    lcSqlstsmt += StringTable.GetString(572348);
                    // Firm number and branch filter in one statement, as in the previous section.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(547156) + loLdcommon.gcFirmnumber + StringTable.GetString(386) + lcBranchfilter;
                    lcSqlstsmt += StringTable.GetString(567226);
                    lcSqlstsmt += StringTable.GetString(572478);
                    lcSqlstsmt += StringTable.GetString(587896);
                    lcSqlstsmt += StringTable.GetString(572641);
                    lcSqlstsmt += StringTable.GetString(587953);
                    lcSqlstsmt += StringTable.GetString(572795);
                    lcSqlstsmt += StringTable.GetString(567658);
                    lcSqlstsmt += StringTable.GetString(587076);
                    lcSqlstsmt += StringTable.GetString(586631);
                    lcSqlstsmt += StringTable.GetString(586726);
                    lcSqlstsmt += StringTable.GetString(573219);
                    lcSqlstsmt += StringTable.GetString(573324);
                    lcSqlstsmt += StringTable.GetString(573425);
                    lcSqlstsmt += StringTable.GetString(573536);
                    lcSqlstsmt += StringTable.GetString(573661);
                    lcSqlstsmt += StringTable.GetString(573791);
                    lcSqlstsmt += StringTable.GetString(573929);
                    lcSqlstsmt += StringTable.GetString(574071);
                    lcSqlstsmt += StringTable.GetString(574215);
                    lcSqlstsmt += StringTable.GetString(574375);
                    lcSqlstsmt += StringTable.GetString(564721);
                    lcSqlstsmt += StringTable.GetString(574543);
                    // Two-way test. This shape uses 564947 for entry 217413 here, while the first
                    // shape's corresponding section uses 574668.
                    if (tcExchangeOperation.Trim() == StringTable.GetString(217413))
                    {
                        lcSqlstsmt += StringTable.GetString(564947);
                    }
                    else
                    {
                        lcSqlstsmt += StringTable.GetString(565008);
                    }
                    lcSqlstsmt += StringTable.GetString(574727);
                    lcSqlstsmt += StringTable.GetString(574784);
                    lcSqlstsmt += StringTable.GetString(574936);
                    // Entries 588050 to 588329 replace 575086 to 575274 from the first shape. The
                    // fragments that follow are shared.
                    lcSqlstsmt += StringTable.GetString(588050);
                    lcSqlstsmt += StringTable.GetString(588123);
                    lcSqlstsmt += StringTable.GetString(588232);
                    lcSqlstsmt += StringTable.GetString(588329);
                    lcSqlstsmt += StringTable.GetString(575436);
                    lcSqlstsmt += StringTable.GetString(575572);
                    lcSqlstsmt += StringTable.GetString(575710);
                    lcSqlstsmt += StringTable.GetString(575846);
                    lcSqlstsmt += StringTable.GetString(575969);
                    lcSqlstsmt += StringTable.GetString(576086);
                    lcSqlstsmt += StringTable.GetString(576195);
                    lcSqlstsmt += StringTable.GetString(576322);
                    // The last firm number, with prefix 576447 and no branch filter, as in the
                    // first shape.
                    lcSqlstsmt = lcSqlstsmt + StringTable.GetString(576447) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                    // Closing fragments, ending with entry 577018 as in the first shape.
                    lcSqlstsmt += StringTable.GetString(588467);
                    lcSqlstsmt += StringTable.GetString(117219);
                    lcSqlstsmt += StringTable.GetString(588560);
                    lcSqlstsmt += StringTable.GetString(576739);
                    lcSqlstsmt += StringTable.GetString(588627);
                    lcSqlstsmt += StringTable.GetString(576919);
                    lcSqlstsmt += StringTable.GetString(577018);
                }

                // The adapter is stored on the shared object rather than in a local variable, so
                // the finally block can dispose it on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstsmt, loLdcommon.gcConn);
                // Fill runs the whole text as one command. A query that matches nothing still
                // yields a table with zero rows, not null.
                loLdcommon.moDataadapter.Fill(loDt);
                // gcErrormessage also carries the success status. With no rows it reads "Data
                // Records Retrieved 0".
                loLdcommon.gcErrormessage = "Data Records Retrieved " + loDt.Rows.Count.ToString();
                // A DataAdapter leaves an already open connection open after Fill, so it is closed
                // here explicitly before the finally block disposes it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The text is dropped before returning, so it cannot be reached after a successful
                // call.
                lcSqlstsmt = null;
                return loDt;
            }
            catch (Exception Ex)
            {
                // Stays 0 when the stack trace holds no line information. The logged message then
                // shows line number 0.
                int lnError = 0;
                // The stack trace is first tested against the pattern in table entry 22447. Only
                // then is a line number looked for, and only when that match does not start at the
                // very beginning of the trace.
                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, StringTable.GetString(22447)))
                {
                    // Takes the first ":line N" in the trace text, which belongs to the first
                    // listed frame that has line information. A number too large for an int leaves
                    // lnError at 0, because TryParse fails.
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, StringTable.GetString(22447)).Index > 0)
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnError);
                }
                // The message combines the exception text, the name returned for the running
                // method and the parsed line number. It replaces any earlier message.
                loLdcommon.gcErrormessage = "Error:" + Ex.Message + System.Environment.NewLine + "Method Name:" + MethodBase.GetCurrentMethod().Name + "   Line Number:" + lnError.ToString();
                // The connection is closed here first. The finally block then disposes it and sets
                // it to null as on the success path.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The text built up to the failure point is logged along with the stack trace,
                // message, firm number and user details. It may be partial, or empty if the
                // exception came before the query building started.
                loLdcommon.WriteToErrorLog("PickGamesBL.cs", Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstsmt);
                return null;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns at the bitness
                // and connection checks. The null-conditional call covers those returns, where no
                // adapter was ever created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and setting gcConn to null hands the connection back on every call.
                // The next call on the same object needs a new, opened connection, or it fails at
                // the state check with a null result.
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
