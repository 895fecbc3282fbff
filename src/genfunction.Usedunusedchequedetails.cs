/*
 * Builds one Oracle query over cheque book number ranges, runs it on the caller's connection and
 * returns the rows with NO_OF_CHQS recomputed for each row. All shared state lives on loLdcommon:
 * it supplies the open connection, the branch and filter settings and the firm, user and year
 * values, and it receives the adapter and the status or error text. Every exit sets gcErrormessage
 * and returns null or the table. The finally block disposes and clears both gcConn and
 * moDataadapter, so loLdcommon must be given a new open connection before it is used again.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Microsoft.VisualBasic;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns null on every failure path (wrong process bitness, closed connection, no rows,
        /// exception), with the reason left in loLdcommon.gcErrormessage; callers should read that
        /// text rather than expect an exception.
        /// </summary>
        public DataTable getusedunusedchequedetails(int tnAngleselection, int tnDatasessionid, string tcDbfalias, string tcMainstring, string tcSubstring, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the partly or fully built query
            // text to the error log.
            string sqlQuery = string.Empty;
            try
            {
                // A 32-bit process on a 64-bit OS is turned away before any query is built; the
                // finally block still disposes the connection after this return.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please Login To Angel Software By Using The Client 64Bit Application --Sqlite Server 64Bit Application";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Without an open connection nothing is queried and the connection is not closed
                // here, though finally still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Not Connected - Contact Support";
                    return null;
                }

                DataTable dataTable = new DataTable();
                string lcBranchfilter = string.Empty;
                string lcFirmFromDb = string.Empty;
                string lcDetailFromDb = string.Empty;
                string lcVouhnodetail = string.Empty;
                // The three FROM fragments and the branch filter are filled only when the branch
                // id starts with "R" and is not the one fixed id tested next; otherwise they stay
                // empty and are concatenated into the query as empty strings.
                if (loLdcommon.gcBranchid.Substring(0,1) == "R")
                {
                    if (loLdcommon.gcBranchid != "R00000000000000000000000000000000000")
                    {
                        // Neither subselect is finished here; the rest of each comes from the
                        // fragments placed after it when the query is assembled, and only the
                        // TRNFIRM_D one is followed by lcBranchfilter.
                        lcFirmFromDb = " ( SELECT A.FIRMNUMBER,A.B_STARTNUMBER,A.B_ENDNUMBER,A.B_BOOK_NO FROM MASFIRM_D A WHERE A.HO_ID<>'#'";
                        lcDetailFromDb = " ( SELECT A.FIRMNUMBER,A.B_STARTNUMBER,A.B_ENDNUMBER,A.B_BOOK_NO FROM TRNFIRM_D A WHERE A.HO_ID<>'#'";
                        lcDetailFromDb += StringTable.GetString(155876);
                        lcDetailFromDb += StringTable.GetString(156042);
                        lcVouhnodetail = StringTable.GetString(156151);
                        // With gnSubho set, the filter is built from the sub-branch lists;
                        // otherwise it is a single condition on gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;
                            // Up to 75 sub-branches, or an individual login, get one escaped
                            // condition per entry; larger lists use a filter keyed on firm number
                            // and user id instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfilter = StringTable.GetString(340);
                                // A blank entry ends the list: if the next entry is non-blank a
                                // joining fragment is added and the loop continues, if it is blank
                                // the closing fragment is added and the loop stops, and the last
                                // entry always gets the closing fragment. For ["A","B",""] this
                                // gives A, join, B, close.
                                for(i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchfilter = lcBranchfilter + StringTable.GetString(156281) + EscapeSqlText(loLdcommon.gaSubbranchho[i]) + StringTable.GetString(386);
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim()  != string.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + StringTable.GetString(391);
                                            continue;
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
                                // A second group built from gaSubbranchcode is appended only when
                                // at least one right-based filter flag is set.
                                if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || (loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)))
                                {
                                    i = 0;
                                    lcBranchfilter = lcBranchfilter + StringTable.GetString(340);
                                    // Only the first matching flag in this chain picks the column,
                                    // in the order family, subfamily, dealer, current dealer, team
                                    // leader, introducer, with relationship manager as the
                                    // fallback; the end-of-list rules match the loop above.
                                    for(i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.FAMILY_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.SUBFAMILY_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.DEALER_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.CURRENTDEALER_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.TEAMLEADER_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.INTRODUCER_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        else
                                        {
                                            lcBranchfilter = lcBranchfilter + " B.RELATIONSHIP_MGR_RIGHT='" + EscapeSqlText(loLdcommon.gaSubbranchcode[i]) + StringTable.GetString(386);
                                        }
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim()  != string.Empty)
                                            {
                                                lcBranchfilter = lcBranchfilter + StringTable.GetString(391);
                                                continue;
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
                                // This path puts the firm number and user id into one condition
                                // instead of listing every sub-branch.
                                lcBranchfilter = StringTable.GetString(156330);
                                lcBranchfilter = lcBranchfilter + StringTable.GetString(888) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(961) + EscapeSqlText(loLdcommon.gcUserid) + StringTable.GetString(386);
                                lcBranchfilter = lcBranchfilter + StringTable.GetString(1022);
                            }
                        }
                        else
                        {
                            // With no sub-branch mode, the rows are limited to the user's own
                            // branch code.
                            lcBranchfilter = StringTable.GetString(156520) + EscapeSqlText(loLdcommon.gcBranchcode) + StringTable.GetString(386);
                        }
                    }
                }
                // Only a selection of 1 or -1 builds the query text, because Math.Abs drops the
                // sign; any other value leaves sqlQuery empty.
                if ((Math.Abs( tnAngleselection) == 1))
                {
                    sqlQuery += StringTable.GetString(156577);
                    sqlQuery += StringTable.GetString(156662);
                    sqlQuery += StringTable.GetString(156735);
                    sqlQuery += StringTable.GetString(156828);
                    sqlQuery += StringTable.GetString(156931);
                    sqlQuery += StringTable.GetString(157028);
                    sqlQuery += StringTable.GetString(157178);
                    sqlQuery += StringTable.GetString(157211);
                    sqlQuery += StringTable.GetString(157383);
                    sqlQuery += StringTable.GetString(157553);
                    sqlQuery += StringTable.GetString(157596);
                    sqlQuery += StringTable.GetString(157635);
                    sqlQuery += StringTable.GetString(157678);
                    sqlQuery += StringTable.GetString(157743);
                    sqlQuery += StringTable.GetString(157820);
                    // lcVouhnodetail is empty unless the branch block above ran.
                    sqlQuery = sqlQuery + StringTable.GetString(157903) + lcVouhnodetail + StringTable.GetString(157930);
                    sqlQuery += StringTable.GetString(157951);
                    sqlQuery += StringTable.GetString(158038);
                    sqlQuery = sqlQuery + StringTable.GetString(158135) + lcFirmFromDb + StringTable.GetString(15175);
                    // The firm number is escaped, but the financial year goes in as its plain
                    // integer text.
                    sqlQuery = sqlQuery + StringTable.GetString(158200) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                    sqlQuery = sqlQuery + StringTable.GetString(158281) + loLdcommon.gnFinancialyear.ToString() + StringTable.GetString(15175);
                    sqlQuery += StringTable.GetString(158372);
                    sqlQuery += StringTable.GetString(158483);
                    sqlQuery += StringTable.GetString(158592);
                    // The branch filter comes straight after the detail subselect, so it limits
                    // only the TRNFIRM_D rows.
                    sqlQuery = sqlQuery + StringTable.GetString(15175) + lcDetailFromDb + StringTable.GetString(15175) + lcBranchfilter + StringTable.GetString(158738);
                    sqlQuery = sqlQuery + StringTable.GetString(158763) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                    sqlQuery = sqlQuery + StringTable.GetString(158828) + EscapeSqlText(loLdcommon.gcFirmnumber) + StringTable.GetString(386);
                    sqlQuery += StringTable.GetString(158883);
                    sqlQuery += StringTable.GetString(158974);
                    sqlQuery += StringTable.GetString(159081);
                    sqlQuery += StringTable.GetString(159100);
                    sqlQuery += StringTable.GetString(159157);
                    sqlQuery += StringTable.GetString(159204);
                    sqlQuery += StringTable.GetString(159263);
                    sqlQuery += StringTable.GetString(159330);
                }
                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path.
                loLdcommon.moDataadapter = new OracleDataAdapter(sqlQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dataTable);
                // An empty result is reported as a message and null, not as an empty table; the
                // table is disposed before returning.
                if (dataTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Data Found To Generate Report";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); };
                    dataTable.Dispose(); dataTable = null;
                    return null;
                }

                for (int i = 0; i <= dataTable.Rows.Count - 1; i++)
                {
                    dataTable.Rows[i]["NO_OF_CHQS"] = Convert.ToDouble( dataTable.Rows[i]["END_NUMBER"]) - Convert.ToDouble(dataTable.Rows[i]["START_NUMBER"]) + 1 - Convert.ToDouble(dataTable.Rows[i]["TOT_CHQS"]);
                }

                // With 38 rows the status reads "Success;Rec Count 38"; callers can tell success
                // from the text prefix.
                loLdcommon.gcErrormessage = "Success;Rec Count " + dataTable.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); };
                sqlQuery = null; return dataTable;
            }
            catch(Exception exe)
            {
                int lnLineno = 0;
                if(Regex.IsMatch(exe.StackTrace, "Line") )
                {
                    if (Conversion.Val(Regex.Match(exe.StackTrace, "Line").Index) > 0)
                    {
                        int.TryParse(Regex.Match(exe.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }
                // Reflection supplies the current method name, and the message text is joined
                // without a separator after exe.Message.
                loLdcommon.gcErrormessage = "Error Encountered During Processing" + exe.Message + System.Environment.NewLine + "Occured Within - " + MethodBase.GetCurrentMethod().Name + "Line No :" + lnLineno.ToString();
                if(loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are joined with no separator, and sqlQuery
                // holds whatever text had been built when the exception happened.
                loLdcommon.WriteToErrorLog("getreportquery{2001}", exe.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, sqlQuery);
                return null;
            }
            finally
            {
                // Runs after every return and after the catch, so the adapter and connection are
                // always disposed and set to null, even on success.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
