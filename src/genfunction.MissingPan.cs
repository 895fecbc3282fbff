/*
 * Runs one report query against Oracle for a date range and the caller's firm, and returns the
 * rows as a DataTable, or null with the reason left in loLdcommon.gcErrormessage. It first checks
 * that the connection is open, the process bitness and the date order. It then builds a branch
 * filter fragment from the branch settings on loLdcommon and splices it, along with the firm
 * number and the formatted dates, into SQL text made entirely of StringTable entries. Finally it
 * fills a table through an OracleDataAdapter kept on loLdcommon. Every exit path disposes and
 * nulls both the connection and the adapter, so each call uses up the connection it was handed.
 */
using System;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        public DataTable MissingPan(DateTime tdStartdate, DateTime tdEnddate, Int32 tnDatasessionid, String tcBackend, String tcMainstring, Ldcommon.ldclasslibrary loLdcommon, Int32 tnMissingpan)
        {
            // lcSql is declared outside the try so the catch block can pass whatever SQL was built
            // so far, possibly only part of it, to the error log.
            string lcSql = string.Empty;
            string lcBranch = string.Empty;
            string lcBranchlist = string.Empty;

            // Every return in this block, including the early validation returns, still runs the
            // finally block. That means even a rejected call leaves loLdcommon.gcConn disposed and
            // set to null.
            try
            {
                // Nothing else runs against a closed connection; the caller has to open gcConn
                // before calling. This branch returns without calling Close, but the finally block
                // still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected here. A 32-bit process on a
                // 32-bit OS, or a 64-bit process, carries on.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Only a start date strictly later than the end date is rejected; equal dates are
                // allowed and give a one-day range.
                if (tdStartdate > tdEnddate)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(43397);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                lcBranch = string.Empty;

                // The branch filter is built only when the first character of gcBranchid matches
                // table entry 326 and the whole id differs from entry 329. Otherwise lcBranch
                // stays empty and the empty fragment is spliced into the SQL as is. An empty
                // gcBranchid makes Substring throw, and the catch block then logs the error and
                // returns null.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            Int32 i = 0;

                            // When more than 75 sub-branches are held and the login is not
                            // individual, the code does not list each code. It emits one fragment
                            // keyed on the firm number and user id instead, and the family-style
                            // filters below are not applied in that case.
                            if (loLdcommon.gaSubbranchho.Length > 75 && loLdcommon.gnIndividuallogin != 1)
                            {
                                lcBranch = StringTable.GetString(43521);
                                lcBranch = lcBranch + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);
                                lcBranch = lcBranch + StringTable.GetString(1022);
                            }
                            else
                            {
                                lcBranch = StringTable.GetString(340);

                                // The loop wraps each element in entry 43490 and entry 386, joins
                                // elements with entry 391, and closes with entry 400. It stops at
                                // the first blank element that follows. Example: {"A","B",""}
                                // gives opener, A, separator, B, closer, and breaks at i=1.
                                // {"A","B"} closes after B through the else branch. An empty array
                                // leaves only the opener, with no closer.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranch = lcBranch + StringTable.GetString(43490) + loLdcommon.gaSubbranchho[i] + StringTable.GetString(386);

                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if ((loLdcommon.gaSubbranchho[i + 1]).Trim() != string.Empty)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranch = lcBranch + StringTable.GetString(400);
                                    }
                                }
                                // When any one of the seven filter flags is 1, a second group is
                                // appended, built from gaSubbranchcode rather than gaSubbranchho.
                                // It uses the same join and close rules as the first list.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    i = 0;
                                    lcBranch = lcBranch + StringTable.GetString(340);

                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[i] + StringTable.GetString(386);
                                        }

                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if ((loLdcommon.gaSubbranchcode[i + 1]).Trim() != string.Empty)
                                            {
                                                lcBranch = lcBranch + StringTable.GetString(391);
                                            }
                                            else
                                            {
                                                lcBranch = lcBranch + StringTable.GetString(400);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranch = lcBranch + StringTable.GetString(400);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            lcBranch = StringTable.GetString(43693) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }
                    }
                }

                lcBranchlist = StringTable.GetString(43732);

                // The query text is concatenated in a fixed order, so the order of these lines is
                // the order of the SQL. Moving or dropping a line changes the statement Oracle
                // receives. Inserted values are the firm number, both dates, lcBranchlist and
                // lcBranch.
                lcSql = lcSql + StringTable.GetString(386745);
                lcSql = lcSql + StringTable.GetString(386792);
                lcSql = lcSql + StringTable.GetString(386903);
                lcSql = lcSql + StringTable.GetString(386964) + loLdcommon.gcFirmnumber + StringTable.GetString(44577);
                lcSql = lcSql + StringTable.GetString(387043) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
                lcSql = lcSql + StringTable.GetString(387136) + lcBranchlist + StringTable.GetString(387209);
                lcSql = lcSql + StringTable.GetString(387268) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(44675);
                lcSql = lcSql + StringTable.GetString(387361);
                lcSql = lcSql + StringTable.GetString(387503);
                // This is the first place lcBranch is inserted. When it is empty, the surrounding
                // fragments are joined with nothing between them.
                lcSql = lcSql + StringTable.GetString(387604) + lcBranch + StringTable.GetString(15175);
                lcSql = lcSql + StringTable.GetString(387697);
                lcSql = lcSql + StringTable.GetString(387740);
                lcSql = lcSql + StringTable.GetString(387857);
                lcSql = lcSql + StringTable.GetString(314694) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSql = lcSql + StringTable.GetString(361042);
                lcSql = lcSql + StringTable.GetString(387934) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSql = lcSql + StringTable.GetString(388029) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(126583);
                lcSql = lcSql + StringTable.GetString(388124);
                lcSql = lcSql + StringTable.GetString(388326) + lcBranch.Replace(StringTable.GetString(46842), StringTable.GetString(46855)) + StringTable.GetString(15175);
                lcSql = lcSql + StringTable.GetString(388421);
                lcSql = lcSql + StringTable.GetString(388442);
                lcSql = lcSql + StringTable.GetString(388551);
                lcSql = lcSql + StringTable.GetString(329790);
                lcSql = lcSql + StringTable.GetString(388642);
                lcSql = lcSql + StringTable.GetString(329695);
                lcSql = lcSql + StringTable.GetString(388753);
                lcSql = lcSql + StringTable.GetString(388860);
                lcSql = lcSql + StringTable.GetString(388971);
                lcSql = lcSql + StringTable.GetString(389090);
                lcSql = lcSql + StringTable.GetString(389213);
                lcSql = lcSql + StringTable.GetString(389338);
                lcSql = lcSql + StringTable.GetString(389478);
                lcSql = lcSql + StringTable.GetString(389628);
                lcSql = lcSql + StringTable.GetString(389745);
                lcSql = lcSql + StringTable.GetString(389862);
                lcSql = lcSql + StringTable.GetString(389975);
                lcSql = lcSql + StringTable.GetString(329875);
                lcSql = lcSql + StringTable.GetString(330388);
                lcSql = lcSql + StringTable.GetString(330489);
                lcSql = lcSql + StringTable.GetString(330602);
                lcSql = lcSql + StringTable.GetString(330703);
                lcSql = lcSql + StringTable.GetString(330841);
                lcSql = lcSql + StringTable.GetString(330979);
                lcSql = lcSql + StringTable.GetString(331129);
                lcSql = lcSql + StringTable.GetString(331279);
                lcSql = lcSql + StringTable.GetString(331429);
                lcSql = lcSql + StringTable.GetString(331579);
                lcSql = lcSql + StringTable.GetString(331729);
                lcSql = lcSql + StringTable.GetString(331897);
                lcSql = lcSql + StringTable.GetString(332065);
                lcSql = lcSql + StringTable.GetString(332209);
                lcSql = lcSql + StringTable.GetString(332353);
                lcSql = lcSql + StringTable.GetString(332509);
                lcSql = lcSql + StringTable.GetString(332665);
                lcSql = lcSql + StringTable.GetString(332809);
                lcSql = lcSql + StringTable.GetString(332953);
                lcSql = lcSql + StringTable.GetString(390088);
                lcSql = lcSql + StringTable.GetString(390230);
                lcSql = lcSql + StringTable.GetString(94209);
                lcSql = lcSql + StringTable.GetString(390301);
                lcSql = lcSql + StringTable.GetString(390424) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSql = lcSql + StringTable.GetString(390507);
                lcSql = lcSql + StringTable.GetString(390647) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcSql = lcSql + StringTable.GetString(390758);
                lcSql = lcSql + StringTable.GetString(390918);
                lcSql = lcSql + StringTable.GetString(336405);
                lcSql = lcSql + StringTable.GetString(336522);
                lcSql = lcSql + StringTable.GetString(391005);
                lcSql = lcSql + StringTable.GetString(336756);
                lcSql = lcSql + StringTable.GetString(336894);
                lcSql = lcSql + StringTable.GetString(391128);
                lcSql = lcSql + StringTable.GetString(337138);
                lcSql = lcSql + StringTable.GetString(337294);
                lcSql = lcSql + StringTable.GetString(391247);
                lcSql = lcSql + StringTable.GetString(340020);
                lcSql = lcSql + StringTable.GetString(340137);
                lcSql = lcSql + StringTable.GetString(391334);
                lcSql = lcSql + StringTable.GetString(340343);
                lcSql = lcSql + StringTable.GetString(340466);
                lcSql = lcSql + StringTable.GetString(391433);
                lcSql = lcSql + StringTable.GetString(340672);
                lcSql = lcSql + StringTable.GetString(340789);
                lcSql = lcSql + StringTable.GetString(391520);
                lcSql = lcSql + StringTable.GetString(341019);
                lcSql = lcSql + StringTable.GetString(341153);
                lcSql = lcSql + StringTable.GetString(391635);
                lcSql = lcSql + StringTable.GetString(341414);
                lcSql = lcSql + StringTable.GetString(341548);
                lcSql = lcSql + StringTable.GetString(391750);
                lcSql = lcSql + StringTable.GetString(341825);
                lcSql = lcSql + StringTable.GetString(341963);
                lcSql = lcSql + StringTable.GetString(391873);
                lcSql = lcSql + StringTable.GetString(342248);
                lcSql = lcSql + StringTable.GetString(342404);
                lcSql = lcSql + StringTable.GetString(391992);
                lcSql = lcSql + StringTable.GetString(342701);
                lcSql = lcSql + StringTable.GetString(342855);
                lcSql = lcSql + StringTable.GetString(392111);
                lcSql = lcSql + StringTable.GetString(343159);
                lcSql = lcSql + StringTable.GetString(343317);
                lcSql = lcSql + StringTable.GetString(392238);
                lcSql = lcSql + StringTable.GetString(343624);
                lcSql = lcSql + StringTable.GetString(343782);
                lcSql = lcSql + StringTable.GetString(392357);
                lcSql = lcSql + StringTable.GetString(344098);
                lcSql = lcSql + StringTable.GetString(344260);
                lcSql = lcSql + StringTable.GetString(392493);
                lcSql = lcSql + StringTable.GetString(344583);
                lcSql = lcSql + StringTable.GetString(344747);
                lcSql = lcSql + StringTable.GetString(392616);
                lcSql = lcSql + StringTable.GetString(345052);
                lcSql = lcSql + StringTable.GetString(345210);
                lcSql = lcSql + StringTable.GetString(392739);
                // Only a value of exactly 1 adds the extra fragment. Any other tnMissingpan value,
                // including 0 or negative numbers, builds the same SQL.
                if (tnMissingpan == 1)
                {
                    lcSql = lcSql + StringTable.GetString(392782);
                }
                lcSql = lcSql + StringTable.GetString(392905);
                lcSql = lcSql + StringTable.GetString(392932);

                DataTable loDatatable = new DataTable();
                // The adapter is stored on loLdcommon rather than in a local variable. This is why
                // the finally block can dispose it through that shared field.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success gcErrormessage is still written, with entry 22440 followed by the row
                // count. Callers can read the count from it, and a result with no rows gives a
                // message ending in "0".
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDatatable.Rows.Count.ToString();
                // The connection is closed here as well as disposed in the finally block, so a
                // successful call also leaves gcConn null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                return loDatatable;
            }
            catch (Exception ex)
            {
                string lcLinenumber = string.Empty;
                // The stack trace is searched for the pattern in entry 22447. Text is taken only
                // when a match starts after index 0, beginning six characters past the start of
                // the match. Example: a match at index 120 yields the substring from index 126 to
                // the end. With no match, lcLinenumber stays empty.
                if (Regex.IsMatch(ex.StackTrace, StringTable.GetString(22447)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, StringTable.GetString(22447)).Index + 6);
                    }
                }

                // The message combines entry 22471, the exception text, a new line, the current
                // method name from reflection and the extracted trace text. It replaces any
                // earlier value of gcErrormessage.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + ex.Message + System.Environment.NewLine + StringTable.GetString(22518) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcLinenumber;
                // The log entry receives the stack trace, the message just built, the firm number
                // and lcSql. Because lcSql is built step by step, it holds only the fragments
                // appended before the failure.
                loLdcommon.WriteToErrorLog(StringTable.GetString(392997), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Every failure returns null rather than rethrowing. Callers have to test for null
                // and read gcErrormessage to tell a failure apart from a result.
                return null;
            }
            finally
            {
                // This runs after every return and after the catch block. It disposes the adapter
                // if one was created, then clears the field so no later call sees a stale adapter.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;

                // The connection is disposed and the field set to null on every path, even when
                // validation failed before any query ran. A caller that reuses loLdcommon must
                // assign and open a new gcConn before calling again.
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
