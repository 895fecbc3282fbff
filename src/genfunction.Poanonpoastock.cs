/*
 * Runs one of two Oracle SQL statements, chosen by tcPoaflag, and returns the rows as a DataTable,
 * or returns null with the reason left in loLdcommon.gcErrormessage. The method first checks that
 * the shared connection is open and that a 64-bit operating system is running a 64-bit process. It
 * then may build an extra branch filter from the sub-branch codes, validates the inputs, and joins
 * string-table fragments with escaped values into a single statement. The loLdcommon object
 * carries the connection, the adapter, the firm and user values and the error text between caller
 * and method. The finally block disposes the adapter and the connection and clears both fields on
 * every exit, so each call needs a fresh open connection.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Net.Mail;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a filled DataTable, or null on any failure or empty result. tnAuditpickup 0
        /// restricts to one client and needs all three client values. 1 drops the client
        /// restriction and adds extra audit fragments. Any other value drops the client restriction
        /// without adding the audit fragments.
        /// </summary>
        public DataTable getpoanonpoastock(Ldcommon.ldclasslibrary loLdcommon, string tcClientcode
                                           , string tcClientdpid, string tcClientdpcode, string tcPoaflag, DateTime tdTransactiondate, int tnAuditpickup)
        {
            // The result table; the adapter fills it below and it is disposed again if no rows
            // come back.
            DataTable loDatatable = new DataTable();
            // Declared outside the try so the catch block can write whatever statement text was
            // built so far to the error log.
            string lcSqlStatement = string.Empty;
            try
            {
                // This early return does not close the connection itself, but the finally block
                // still disposes it and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }
                // On a 32-bit operating system this check is skipped and a 32-bit process may
                // continue.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "32-bit Not Allowed";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                // Stays empty unless the sub-branch conditions below hold; it is appended right
                // after the date value in either statement.
                string lcMergefilter = string.Empty;
                // An empty gcBranchid makes Substring throw, and the catch block turns that into
                // an error message and a null return.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    // The single & evaluates both sides; the filter applies only to an H branch
                    // other than "HO" with gnSubho set to 1.
                    if (loLdcommon.gcBranchid != "HO" & loLdcommon.gnSubho == 1)
                    {
                        int lnCounter = 1;
                        // Any one of the seven flags set to 1 enables the filter; the else-if
                        // chain below then uses only the first set flag in its own order.
                        if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1
                            | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1
                            | loLdcommon.gnCurDealerfilter == 1)
                        {
                            lnCounter = 0;

                            // Opens the outer group and the first IN list; the loop adds one
                            // subquery per sub-branch code and closes the group at the end.
                            lcMergefilter += " and ( MergeClient.Branchcode in (";
                            for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                            {
                                // Order of precedence is family, sub-family, dealer, current
                                // dealer, team leader, introducer, then relationship manager, so
                                // two set flags never both contribute.
                                if (loLdcommon.gnFamilyfilter == 1)
                                {
                                    // Each subquery picks every branch sharing the grouping code
                                    // of this sub-branch; the trailing "')" + ") " closes both the
                                    // inner select and the current IN list.
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where familycode IN (SELECT familycode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";
                                }
                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                {
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where subfamilycode IN (SELECT subfamilycode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }
                                else if (loLdcommon.gnDealerfilter == 1)
                                {
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where dealercode IN (SELECT dealercode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }
                                else if (loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where Currentdealercode IN (SELECT Currentdealercode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }

                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                {
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where teamleadercode IN (SELECT teamleadercode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }

                                else if (loLdcommon.gnIntroducerfilter == 1)
                                {
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where introducercode IN (SELECT introducercode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }
                                else
                                {
                                    // Reached only when the relationship flag is the one set,
                                    // since the outer check required at least one flag and all six
                                    // others are 0 here.
                                    lcMergefilter = lcMergefilter + "select branchcode from t_branch where relationshipmgrcode IN (SELECT relationshipmgrcode FROM t_branch WHERE branchcode='" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "')" + ") ";

                                }

                                // Example with codes {"B1","B2",""}: B1 adds its subquery and,
                                // since "B2" is non-blank, " or MergeClient.Branchcode in ("; B2
                                // adds its subquery; the next code is blank, so ")" closes the
                                // group and the loop stops.
                                if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                    {
                                        lcMergefilter += " or MergeClient.Branchcode in (";
                                    }
                                    else
                                    {
                                        // A blank entry marks the end of the used codes, so the
                                        // group is closed and the remaining entries are not read.
                                        lcMergefilter += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    // The last array element closes the group; this case is
                                    // reached only when no blank entry came earlier.
                                    lcMergefilter += ")";
                                }
                            }
                        }
                    }
                }
                // Client values are checked only for a per-client query; the audit form does not
                // read them.
                if (tnAuditpickup == 0)
                {
                    // Each validation failure closes the connection before returning null; the
                    // finally block then disposes it.
                    if (string.IsNullOrWhiteSpace(tcClientcode))
                    {
                        loLdcommon.gcErrormessage = "Client Code is not Valid.Unable to Proceed...";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                    if (string.IsNullOrWhiteSpace(tcClientdpid) || string.IsNullOrWhiteSpace(tcClientdpcode))
                    {
                        loLdcommon.gcErrormessage = "DpId or DpCode is Not Valid.Unable to Proceed...";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                // Only the exact upper-case values "Y" and "D" pass; "y" or a padded value is
                // rejected.
                if (string.IsNullOrWhiteSpace(tcPoaflag)
                    || (tcPoaflag != "Y" && tcPoaflag != "D"))
                {
                    loLdcommon.gcErrormessage = "POA Flag is Not Valid.Unable to Proceed...";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                // "Y" builds the first statement; the else branch handles "D", which is the only
                // other value left after the check above.
                if (tcPoaflag == "Y")
                {
                    lcSqlStatement = StringTable.GetString(590444);
                    lcSqlStatement += StringTable.GetString(590489);
                    lcSqlStatement += StringTable.GetString(590530);
                    lcSqlStatement += StringTable.GetString(590609);
                    lcSqlStatement += StringTable.GetString(590688);
                    lcSqlStatement += StringTable.GetString(590757);
                    // The firm number is passed through EscapeSqlText before being joined into the
                    // text, as are all the client values below.
                    lcSqlStatement += StringTable.GetString(590802) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                    lcSqlStatement += StringTable.GetString(590857);
                    lcSqlStatement += StringTable.GetString(460873);
                    lcSqlStatement += StringTable.GetString(590926);
                    lcSqlStatement += StringTable.GetString(591005);
                    lcSqlStatement += StringTable.GetString(591130);
                    lcSqlStatement += StringTable.GetString(591255);
                    lcSqlStatement += StringTable.GetString(591380);
                    lcSqlStatement += StringTable.GetString(591499);
                    lcSqlStatement += StringTable.GetString(591622);
                    lcSqlStatement += StringTable.GetString(591747);
                    lcSqlStatement += StringTable.GetString(591872);
                    lcSqlStatement += StringTable.GetString(592006);
                    lcSqlStatement += StringTable.GetString(592144);
                    lcSqlStatement += StringTable.GetString(592267);
                    lcSqlStatement += StringTable.GetString(592354);
                    lcSqlStatement += StringTable.GetString(592475);
                    lcSqlStatement += StringTable.GetString(592605);
                    lcSqlStatement += StringTable.GetString(592730);
                    lcSqlStatement += StringTable.GetString(592851);
                    lcSqlStatement += StringTable.GetString(592972);
                    lcSqlStatement += StringTable.GetString(593097);
                    lcSqlStatement += StringTable.GetString(593222);
                    lcSqlStatement += StringTable.GetString(593349);
                    lcSqlStatement += StringTable.GetString(593481);
                    lcSqlStatement += StringTable.GetString(593608);
                    lcSqlStatement += StringTable.GetString(593748);
                    lcSqlStatement += StringTable.GetString(593882);
                    lcSqlStatement += StringTable.GetString(593937);
                    lcSqlStatement += StringTable.GetString(594010);
                    lcSqlStatement += StringTable.GetString(594135);
                    lcSqlStatement += StringTable.GetString(594262);
                    lcSqlStatement += StringTable.GetString(594327);
                    lcSqlStatement += StringTable.GetString(594448);
                    lcSqlStatement += StringTable.GetString(594575);
                    lcSqlStatement += StringTable.GetString(594700);
                    lcSqlStatement += StringTable.GetString(594817);
                    lcSqlStatement += StringTable.GetString(594878);
                    lcSqlStatement += StringTable.GetString(594997);
                    // Fragment 595122 is shared with the "D" statement; the three after it differ
                    // between the two forms.
                    if (tnAuditpickup == 1)
                    {
                        lcSqlStatement += StringTable.GetString(595122);
                        lcSqlStatement += StringTable.GetString(595211);
                        lcSqlStatement += StringTable.GetString(595343);
                        lcSqlStatement += StringTable.GetString(595487);
                    }
                    lcSqlStatement += StringTable.GetString(595623) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(595708);
                    // Without this block the statement carries no client, DP id or DP code
                    // condition, so it covers the whole firm.
                    if (tnAuditpickup == 0)
                    {
                        lcSqlStatement += StringTable.GetString(595717) + EscapeSqlText(tcClientcode) + StringTable.GetString(595708);
                        lcSqlStatement += StringTable.GetString(595802) + EscapeSqlText(tcClientdpid) + StringTable.GetString(402161);
                        lcSqlStatement += StringTable.GetString(595849) + EscapeSqlText(tcClientdpcode) + StringTable.GetString(386);
                    }
                    // The date is written as eight digits, year then month then day, zero-padded,
                    // so only the calendar day of tdTransactiondate is used and its time part is
                    // dropped.
                    lcSqlStatement += StringTable.GetString(595900) + tdTransactiondate.ToString("yyyyMMdd") + "" + lcMergefilter;
                    // Both statements end with this same closing fragment.
                    lcSqlStatement += StringTable.GetString(595993);
                }
                else
                {
                    // The first seven fragment lines, including the firm-number insert, are the
                    // same as in the "Y" statement; the rest differ.
                    lcSqlStatement = StringTable.GetString(590444);
                    lcSqlStatement += StringTable.GetString(590489);
                    lcSqlStatement += StringTable.GetString(590530);
                    lcSqlStatement += StringTable.GetString(590609);
                    lcSqlStatement += StringTable.GetString(590688);
                    lcSqlStatement += StringTable.GetString(590757);
                    lcSqlStatement += StringTable.GetString(590802) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                    lcSqlStatement += StringTable.GetString(596048);
                    lcSqlStatement += StringTable.GetString(460873);
                    lcSqlStatement += StringTable.GetString(596117);
                    lcSqlStatement += StringTable.GetString(596206);
                    lcSqlStatement += StringTable.GetString(596289);
                    lcSqlStatement += StringTable.GetString(596372);
                    lcSqlStatement += StringTable.GetString(596455);
                    lcSqlStatement += StringTable.GetString(596532);
                    lcSqlStatement += StringTable.GetString(596613);
                    lcSqlStatement += StringTable.GetString(596698);
                    lcSqlStatement += StringTable.GetString(596785);
                    lcSqlStatement += StringTable.GetString(596888);
                    lcSqlStatement += StringTable.GetString(597003);
                    lcSqlStatement += StringTable.GetString(597102);
                    lcSqlStatement += StringTable.GetString(597181);
                    lcSqlStatement += StringTable.GetString(597280);
                    lcSqlStatement += StringTable.GetString(597371);
                    lcSqlStatement += StringTable.GetString(597458);
                    lcSqlStatement += StringTable.GetString(597557);
                    lcSqlStatement += StringTable.GetString(597670);
                    lcSqlStatement += StringTable.GetString(597775);
                    lcSqlStatement += StringTable.GetString(597882);
                    lcSqlStatement += StringTable.GetString(597993);
                    lcSqlStatement += StringTable.GetString(598100);
                    lcSqlStatement += StringTable.GetString(598219);
                    lcSqlStatement += StringTable.GetString(598334);
                    lcSqlStatement += StringTable.GetString(598431);
                    lcSqlStatement += StringTable.GetString(598520);
                    lcSqlStatement += StringTable.GetString(598573);
                    lcSqlStatement += StringTable.GetString(598638);
                    lcSqlStatement += StringTable.GetString(598737);
                    lcSqlStatement += StringTable.GetString(598842);
                    lcSqlStatement += StringTable.GetString(598899);
                    lcSqlStatement += StringTable.GetString(598994);
                    lcSqlStatement += StringTable.GetString(599099);
                    lcSqlStatement += StringTable.GetString(599186);
                    lcSqlStatement += StringTable.GetString(599265);
                    lcSqlStatement += StringTable.GetString(599318);
                    lcSqlStatement += StringTable.GetString(599417);
                    if (tnAuditpickup == 1)
                    {
                        lcSqlStatement += StringTable.GetString(595122);
                        lcSqlStatement += StringTable.GetString(599524);
                        lcSqlStatement += StringTable.GetString(599637);
                        lcSqlStatement += StringTable.GetString(599750);
                    }
                    // The firm-number insert here is closed by a different fragment than in the
                    // "Y" statement.
                    lcSqlStatement += StringTable.GetString(599855) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(402161);
                    if (tnAuditpickup == 0)
                    {
                        lcSqlStatement += StringTable.GetString(599920) + EscapeSqlText(tcClientcode) + StringTable.GetString(402161);
                        lcSqlStatement += StringTable.GetString(599979) + EscapeSqlText(tcClientdpid) + StringTable.GetString(402161);
                        lcSqlStatement += StringTable.GetString(600018) + EscapeSqlText(tcClientdpcode) + StringTable.GetString(386);
                    }
                    // The merge filter is appended after the date here as well, so both statements
                    // share the same branch restriction.
                    lcSqlStatement += StringTable.GetString(600061) + tdTransactiondate.ToString("yyyyMMdd") + "" + lcMergefilter;
                    lcSqlStatement += StringTable.GetString(595993);
                }
                // The adapter is kept on loLdcommon so that the finally block can dispose it
                // whether or not Fill succeeds.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // An empty result counts as a failure: the table is disposed and null is returned,
                // so callers cannot tell "no rows" apart from an error except by the message text.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Records Found.Unable To Proceed...";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    if (loDatatable != null)
                    {
                        loDatatable.Dispose();
                        loDatatable = null;
                    }
                    return null;
                }
                // On success the connection is closed here, and the finally block disposes it
                // after the return value is set.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcSqlStatement = null;
                return loDatatable;

            }
            catch (Exception loExec)
            {
                int lncontrolline = 0;
                // In a regex, "." matches any character, so this test passes for any "cs" that has
                // a character before it, not only for a literal ".cs".
                if (System.Text.RegularExpressions.Regex.IsMatch(loExec.StackTrace, ".cs"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loExec.StackTrace, ".cs").Index > 0)
                    {
                        //Gets the line number which generated the err0r
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loExec.StackTrace, @":line (\d+)").Groups[1].Value, out lncontrolline);
                    }
                }
                // The message gives the exception text, then this method's name and the parsed
                // line on a new line.
                loLdcommon.gcErrormessage = "System Exception :-" + loExec.Message + Environment.NewLine + "Function Name :-"
                  + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Control Line :-" + lncontrolline.ToString();
                // The statement built so far is logged with the stack trace. It is empty if the
                // failure came before any fragment was appended.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loExec.StackTrace
                 , loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlStatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so the adapter never outlives
                // this call.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null on every exit, so the caller must assign a
                // new open connection before calling again. A null gcConn on entry throws here,
                // outside the catch block.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
