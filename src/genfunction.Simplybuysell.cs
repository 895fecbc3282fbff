/*
 * Fetches buy/sell records for one firm over a date range from Oracle and returns them as a
 * DataTable, or null on any failure, with loLdcommon.gcErrormessage holding an error code or
 * message. It checks that the shared connection is open and that the process bitness is accepted.
 * It then builds a branch filter for logins whose branch id starts with "S" and runs a year-start
 * query so datecheck can validate the requested dates. After that it assembles the main query from
 * StringTable fragments plus escaped firm, date, ledger-date, year and filter values. The
 * connection, adapter and error message all live on loLdcommon. Every path ends in the finally
 * block, which disposes and nulls both the adapter and the connection, so the caller must supply a
 * freshly opened connection for each call.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ldcommon;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// On success the caller receives loDatatable and owns it; every failure returns null, so
        /// callers must check for null before reading rows.
        /// </summary>
        public DataTable Simplybuysell(DateTime tdStartdate, DateTime tdEnddate, DateTime tdLedgerdate, ldclasslibrary loLdcommon, string tcClientcode)
        {
            // loYearstart only feeds the date validation below, while loDatatable is the table
            // handed back on success.
            DataTable loYearstart = new DataTable();
            DataTable loDatatable = new DataTable();
            // Declared outside the try so the catch block can log whatever SQL text had been built
            // when the failure happened.
            string lcCommand = string.Empty;            
            try
            {                
                // The connection must already be open; this early exit returns code E006 without
                // touching the connection, but the finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open )
                {
                    loLdcommon.gcErrormessage = "E006";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected with code E001, and the connection
                // is closed before returning.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "E001";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                //for subbrokers and subbranches..
                string lcFilter = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    //subbroker or subbroker  manger login
                    if (loLdcommon.gcBranchid != "SA")
                    {
                        // gnSubho selects between filtering on the sub-branch list and the
                        // single-branch filter built from gcBranchcode further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;
                            //its possible that while subbroker100 is login assigned for subho/sub heads for subho[(branchcode)1 equal to 100],
                            //from the trasersonline we might receive 101 (branchcode) for login as subbroker, in that case it  should not
                            //check with subho branches because named is only for 100
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                // Builds " and (... or ...)" by stopping at the first blank entry.
                                // For {"100","101",""}: i=0 appends '100' and, since the next
                                // entry is non-blank, " or "; i=1 appends '101' and, since the
                                // next entry is blank, ")" and breaks, giving " and
                                // (sl_custom.branchcode='100' or sl_custom.branchcode='101')".
                                lcFilter = " and (";
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcFilter = lcFilter + "sl_custom.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchho[i]) + "'";
                                    // The group is closed either when the following entry is
                                    // blank, which ends the loop early, or when the last array
                                    // element has been written.
                                    if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty)
                                        {
                                            lcFilter = lcFilter + " or ";
                                        }
                                        else
                                        {
                                            lcFilter = lcFilter + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcFilter = lcFilter + ")";
                                    }
                                }

                                // This second AND group is added only if at least one hierarchy
                                // flag is set. The same column is used for every entry, picked in
                                // this order of precedence: family, sub-family, dealer, current
                                // dealer, team leader, introducer, otherwise relation.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 ||
                                       loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1) //intranet
                                {
                                    i = 0;
                                    lcFilter += " and (";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_familyown.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_familyby.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_dealer.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_currentdealer.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_teamleader.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFilter = lcFilter + "sub_introducer.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else
                                        {
                                            lcFilter = lcFilter + "sub_relation.branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        // Same termination rule as the first loop: a blank next
                                        // entry closes the group and breaks, and the last element
                                        // closes it without a break.
                                        if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                            {
                                                lcFilter = lcFilter + " or ";
                                            }
                                            else
                                            {
                                                lcFilter = lcFilter + ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcFilter = lcFilter + ")";
                                        }
                                    }
                                }
                            }
                            else//its subho login , should assigned subbrokerno(firmnumber as its not )
                            {
                                // The filter is composed from stored fragments around the escaped
                                // firm number and user id.
                                lcFilter = StringTable.GetString(714);
                                lcFilter = lcFilter + StringTable.GetString(888) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(961) + EscapeSqlText(loLdcommon.gcUserid) + "'";
                                lcFilter += StringTable.GetString(1022);
                            }
                        }
                        else
                        {
                            // A non-subho "S" login is restricted to its own escaped gcBranchcode.
                            lcFilter = StringTable.GetString(1107) + EscapeSqlText(loLdcommon.gcBranchcode) + "'";
                        }
                    }
                }

                // Dates are formatted with InvariantCulture, so month abbreviations stay English
                // whatever the thread culture is, e.g. 5 April 2024 becomes "05-Apr-2024".
                string lcDateformat = "dd-MMM-yyyy";

                // This lookup query is keyed by the escaped firm number and gcFinancialyear; its
                // yearstartdt and loginyearstart columns feed datecheck.
                lcCommand = ConcatStringTableParts(241978, 242091, 242192);
                lcCommand = lcCommand + StringTable.GetString(242291) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(44577);
                lcCommand = lcCommand + StringTable.GetString(242366) + EscapeSqlText(loLdcommon.gcFinancialyear) + "'";

                // The adapter is stored on loLdcommon so the finally block can dispose it. Because
                // the connection is already open, Fill leaves it open for the second query.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loYearstart);
                // Only the first returned row is read.
                if (loYearstart.Rows.Count > 0)
                {
                    // Any datecheck result other than 1 aborts with null; this branch sets no
                    // message of its own.
                    if (loLdcommon.datecheck(tdStartdate, tdEnddate, Convert.ToDateTime(loYearstart.Rows[0]["yearstartdt"]), Convert.ToDateTime(loYearstart.Rows[0]["loginyearstart"])) != 1)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loYearstart?.Dispose();
                        loYearstart = null;
                        loDatatable?.Dispose();
                        loDatatable = null;
                        return null;
                    }
                }
                else
                {
                    // A missing year-start row is reported with this text and returns null.
                    loLdcommon.gcErrormessage = "Yearstartdt not found in default table";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    lcCommand = null;
                    loYearstart?.Dispose();
                    loYearstart = null;
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }

                // The fragment order is the SQL text, so reordering calls changes the query. The
                // escaped firm number is inserted six times, the start and end dates three times
                // each, the ledger date once, and gnFinancialyear twice as a plain number via
                // ToString.
                lcCommand = string.Empty;
                lcCommand += ConcatStringTableParts(242556, 242593, 242638, 16582, 242725, 242824, 242947);
                lcCommand = lcCommand + StringTable.GetString(243077) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                lcCommand += StringTable.GetString(243146);
                lcCommand = lcCommand + StringTable.GetString(243328) + tdStartdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand = lcCommand + StringTable.GetString(243407) + tdEnddate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand += ConcatStringTableParts(243486, 243569, 243632, 243739, 243764, 243809, 243900);
                lcCommand = lcCommand + StringTable.GetString(243965) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                lcCommand += ConcatStringTableParts(244038, 244105);
                lcCommand = lcCommand + StringTable.GetString(244247) + tdStartdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand = lcCommand + StringTable.GetString(244330) + tdEnddate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(244413);
                lcCommand += ConcatStringTableParts(244452, 244483, 244574, 244695, 244750, 244843, 244962);
                lcCommand = lcCommand + StringTable.GetString(245087) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                lcCommand = lcCommand + StringTable.GetString(245164) + tdLedgerdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand = lcCommand + StringTable.GetString(245255) + loLdcommon.gnFinancialyear.ToString() + StringTable.GetString(15175);
                lcCommand += ConcatStringTableParts(245342, 115636, 245459, 245522, 245551, 245658, 245723, 245826, 245958);
                lcCommand = lcCommand + StringTable.GetString(246096) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                lcCommand = lcCommand + StringTable.GetString(246163) + tdStartdate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand = lcCommand + StringTable.GetString(246244) + tdEnddate.ToString(lcDateformat, CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcCommand = lcCommand + StringTable.GetString(246325) + loLdcommon.gnFinancialyear.ToString() + StringTable.GetString(15175);
                lcCommand += ConcatStringTableParts(243632, 246402, 26443, 26522, 26613, 26688, 26771, 26854, 26955, 27064,
                                          27143, 27228, 27303, 27398, 27485, 27584, 27669, 27766, 27857, 27960,
                                          28051, 28178, 28305, 28445, 28585, 28725, 28865, 29005, 29163, 29321,
                                          29455, 29589, 29735, 29881, 30015, 30149, 30283, 246497, 246608, 246661,
                                          246746, 246863, 246952, 20790);
                lcCommand = lcCommand + StringTable.GetString(247071) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                // The branch filter built above is spliced in here; when it is empty, the query
                // runs unrestricted by branch.
                lcCommand = lcCommand + StringTable.GetString(247138) + lcFilter;
                lcCommand += StringTable.GetString(247243);
                lcCommand = lcCommand + StringTable.GetString(247314) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'";
                lcCommand += ConcatStringTableParts(247385, 247494, 7242, 7343, 247557, 8539, 8660, 247656, 8860, 9000,
                                          247751, 10026, 10127, 247824, 10299, 10406, 247909, 10578, 10679, 247982,
                                          10875, 10992, 248083, 11218, 11335, 248184, 11578, 11699, 248293, 11950,
                                          12090, 248398, 12353, 12491, 248503, 12760, 12902, 248616, 13175, 13317,
                                          248721, 13598, 13744, 248842, 14033, 14181, 248951, 14452, 14594, 249060,
                                          249135, 249311);

                // A new adapter replaces the reference to the one used for the year-start query.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result is treated as failure: the message is set, the connection is
                // closed, and null is returned.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Record not found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcCommand = null;
                    return null;
                }
                else
                {
                    // Success also writes gcErrormessage, e.g. "Records fetched :12", so a
                    // non-empty message does not by itself mean an error.
                    loLdcommon.gcErrormessage = "Records fetched :" + loDatatable.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    lcCommand = null;
                    loYearstart?.Dispose();
                    loYearstart = null;
                    // The connection is already closed and the finally block disposes it, but the
                    // filled DataTable stays usable because Fill copied the rows into it.
                    return loDatatable;
                }

            }
            catch (Exception Exp)
            {
                // Keeps the stack trace text from 6 characters past the first "at ". A match at
                // index 0 is skipped, which leaves lcTrace empty.
                string lcTrace = string.Empty;
                if (Regex.IsMatch(Exp.StackTrace, "at "))
                {
                    if (Regex.Match(Exp.StackTrace, "at ").Index > 0)
                    {
                        lcTrace = Exp.StackTrace.Substring(Regex.Match(Exp.StackTrace, "at ").Index + 6);
                    }
                }
                // Despite the labels, "Method:" is followed by the exception message and "Line:"
                // by the current method name and the trimmed trace.
                loLdcommon.gcErrormessage = "Error at wlscl2007,Method:" + Exp.Message + System.Environment.NewLine + "Line:" + MethodInfo.GetCurrentMethod().Name + " " + lcTrace;

                // The partially or fully built lcCommand is logged together with the stack trace,
                // so the failing SQL text can be inspected.
                loLdcommon.WriteToErrorLog("Errlog", Exp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcCommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Cleaning up resources
                loLdcommon.moDataadapter?.Dispose();
                // This runs on every exit path, including the early returns and the successful
                // one. Nulling the connection means loLdcommon needs a new connection before any
                // further query.
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
