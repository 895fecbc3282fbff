/*
 * Builds the table of birthday SMS rows for one firm and returns it, or returns null after putting
 * the reason in loLdcommon.gcErrormessage. The method first checks that the connection is open and
 * that the process bitness matches the OS. It then turns loLdcommon's branch and filter settings
 * into a SQL fragment and loads the firm's row. Next it runs the main query, filtered by
 * transaction date, branch and firm, and loads the SMS setup for the firm and financial year. From
 * these it writes a message into each row's ACTION_QUERY_1. All of this shares loLdcommon's
 * connection and adapter, and the finally block disposes both and sets them to null, so each call
 * needs a freshly opened connection.
 */
using System;
using System.Globalization;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using EmbeddedAssets;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// On success, gcErrormessage holds the record count rather than an error. The returned
        /// table belongs to the caller.
        /// </summary>
        public DataTable Sendbirthdaysms(DateTime tdTransactiondate, int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, int tnIgnoreFirmnumber, string tcFirmfilter)
        {
            string lcSqlcmd = String.Empty;
            string lcBranchfliter;
            DataTable loExportdatatable, loDatatable;
            string lcFirmfilterquery;
            // BuildInList fills this list, and the list is then bound to the main export query.
            // When tnIgnoreFirmnumber is not 1 the list stays empty and no parameters are bound.
            var laFilterparameters = new System.Collections.Generic.List<OracleParameter>();
            DataTable loSmssetup;
            string lcCountrycode;

            try
            {
                // An open connection is a precondition. Even on this early return, the finally
                // block still disposes and nulls gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Connection Not Opended";
                    return null;
                }
                // Rejects a 32-bit process on a 64-bit OS, closing the connection before returning
                // null.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Error: UnableTo get Electronic Stamp. Please change the Build Configuration To x86 For Electronic Stamp.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                lcBranchfliter = String.Empty;
                loExportdatatable = new DataTable();
                // A branch filter is built only when gcBranchid starts with "0" and is not "1901".
                // Otherwise lcBranchfliter stays empty and the query has no branch restriction. An
                // empty gcBranchid makes Substring throw, which the catch turns into a null
                // result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "1901")
                    {
                        // When gnSubho is 1 the filter covers the sub-branch list. Any other value
                        // restricts to the single branch in gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            Int32 i = 0;

                            // An inline IN list is used for up to 75 entries, or for any size when
                            // gnIndividuallogin is 1. Larger lists take the string-table form
                            // built from firm number and user id.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchfliter = " and TBL.BRANCHID in (";
                                // Each entry is quoted and followed by a comma, and the first
                                // blank entry ends the list early. For example, {"A","B",""} gives
                                // " and TBL.BRANCHID in ('A','B') ": at i=1 the next entry is
                                // blank, so ") " is added and the loop breaks. {"A"} closes
                                // through the else branch.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchfliter = lcBranchfliter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != "")
                                        {
                                            lcBranchfliter += ",";
                                        }
                                        else
                                        {
                                            lcBranchfliter += ") ";
                                            break;
                                        }
                                    }
                                    else
                                        lcBranchfliter += ") ";

                                }
                                // Adds a parenthesised OR group over gaSubbranchcode when any
                                // filter flag is 1. The if-chain below decides which fragment
                                // applies, so current dealer takes precedence over team leader
                                // even though the condition lists them the other way round.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 ||
           loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 ||
            loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcBranchfliter = lcBranchfliter + " and (";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        // Each term is the chosen fragment, then the code, then a
                                        // closing apostrophe. The final else applies when only
                                        // gnRelationshipfilter is set.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else if (loLdcommon.gnDealerfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[i] + "'";
                                        else
                                            lcBranchfliter = lcBranchfliter + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[i] + "'";

                                        // Uses the same termination rule as the branch list: terms
                                        // are joined with " OR ", and the group closes at the last
                                        // entry or before the first blank one.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != "")
                                            {
                                                lcBranchfliter += " OR ";
                                            }
                                            else
                                            {
                                                lcBranchfliter += ") ";
                                                break;
                                            }
                                        }
                                        else
                                            lcBranchfliter += ") ";
                                    }
                                }
                            }
                            else
                            {
                                // Three string-table fragments with firm number and user id in
                                // between replace the inline list when there are more than 75
                                // entries.
                                lcBranchfliter = StringTable.GetString(714);
                                lcBranchfliter = lcBranchfliter + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + "'";
                                lcBranchfliter += StringTable.GetString(1022);
                            }
                        }
                        else
                        {
                            // Without sub-branch handling, the filter matches only the user's own
                            // gcBranchcode.
                            lcBranchfliter = " and Branchid = '" + loLdcommon.gcBranchcode + "'";
                        }

                    }
                }

                // Loads the firm row for gcFirmnumber. Only Rows[0] is used later, for one column
                // inserted into the default message text.
                loDatatable = new DataTable();
                lcSqlcmd = String.Empty;
                lcSqlcmd += StringTable.GetString(1148);
                lcSqlcmd = lcSqlcmd + StringTable.GetString(1328) + loLdcommon.gcFirmnumber + "'";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // With no firm row the method stops with "No Data Found", closes the connection
                // and disposes the tables built so far.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No Data Found";
                    loDatatable?.Dispose();
                    loExportdatatable?.Dispose();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }

                // When tnIgnoreFirmnumber is 1, the firm condition comes from tcFirmfilter through
                // BuildInList. Any trailing or leading apostrophe is trimmed from the surrounding
                // fragments so the text returned by BuildInList sits between them unquoted.
                if (tnIgnoreFirmnumber == 1)
                {
                    lcFirmfilterquery = StringTable.GetString(394157).TrimEnd('\'') + BuildInList(tcFirmfilter, "firm", laFilterparameters) + StringTable.GetString(22666).TrimStart('\'');
                }
                else
                {
                    // Otherwise the query is limited to the logged-in firm number.
                    lcFirmfilterquery = StringTable.GetString(394309) + loLdcommon.gcFirmnumber + "'";
                }

                // The main query is assembled from string-table fragments. The branch and firm
                // filters are inserted right after the date, so any change to the fragment order
                // must keep that place valid.
                lcSqlcmd = String.Empty;
                lcSqlcmd = StringTable.GetString(394386);
                lcSqlcmd += StringTable.GetString(394401);
                lcSqlcmd += StringTable.GetString(394506);
                lcSqlcmd += StringTable.GetString(394591);
                lcSqlcmd += StringTable.GetString(394672);
                lcSqlcmd += StringTable.GetString(394761);
                lcSqlcmd += StringTable.GetString(394850);
                lcSqlcmd += StringTable.GetString(394957);
                lcSqlcmd += StringTable.GetString(395072);
                lcSqlcmd += StringTable.GetString(395157);
                lcSqlcmd += StringTable.GetString(395248);
                lcSqlcmd += StringTable.GetString(395329);
                lcSqlcmd += StringTable.GetString(395420);
                lcSqlcmd += StringTable.GetString(395521);
                lcSqlcmd += StringTable.GetString(395644);
                lcSqlcmd += StringTable.GetString(395776);
                lcSqlcmd += StringTable.GetString(395887);
                lcSqlcmd += StringTable.GetString(395954);
                lcSqlcmd += StringTable.GetString(396128);
                lcSqlcmd += StringTable.GetString(396247);
                lcSqlcmd += StringTable.GetString(396387);
                lcSqlcmd += StringTable.GetString(396531);
                lcSqlcmd += StringTable.GetString(396632);
                lcSqlcmd += StringTable.GetString(396776);
                lcSqlcmd += StringTable.GetString(396920);
                lcSqlcmd += StringTable.GetString(397003);
                lcSqlcmd += StringTable.GetString(397096);
                lcSqlcmd += StringTable.GetString(397211);
                // The date is formatted with the invariant culture, so the SQL text does not
                // depend on the machine's regional settings.
                lcSqlcmd = lcSqlcmd + StringTable.GetString(397324) + tdTransactiondate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(397472) + lcBranchfliter + lcFirmfilterquery;
                lcSqlcmd += StringTable.GetString(397523);
                lcSqlcmd += StringTable.GetString(397544);
                lcSqlcmd += StringTable.GetString(397623);
                lcSqlcmd += StringTable.GetString(250325);
                lcSqlcmd += StringTable.GetString(397694);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                // ODP.NET binds by position by default. Binding by name lets the parameters from
                // BuildInList match their placeholders wherever they appear in the text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
                loLdcommon.moDataadapter.Fill(loExportdatatable);

                // Loads the SMS setup for the firm and financial year. Its first row supplies both
                // PROCESSID and the optional message template.
                loSmssetup = new DataTable();
                lcSqlcmd = StringTable.GetString(21140);
                lcSqlcmd += StringTable.GetString(21251);
                lcSqlcmd += StringTable.GetString(21374);
                lcSqlcmd += StringTable.GetString(21477);
                lcSqlcmd += StringTable.GetString(21609);
                lcSqlcmd += StringTable.GetString(397751);
                lcSqlcmd = lcSqlcmd + StringTable.GetString(21735) + loLdcommon.gcFirmnumber + "'";
                lcSqlcmd = lcSqlcmd + StringTable.GetString(21812) + loLdcommon.gcFinancialyear + "'";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loSmssetup);
                // Without a setup row no messages can be built, so the method returns null after
                // closing the connection.
                if (loSmssetup.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Please Update the Former!!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                lcCountrycode = String.Empty;
                // A DBNull or negative PROCESSID makes Convert.ToUInt32 throw, which ends in the
                // catch block.
                var lnProcessid = Convert.ToUInt32(loSmssetup.Rows[0]["PROCESSID"]);

                // PROCESSID 5 maps to "+45"; 2, 6, 7, 10 and 11 map to "+971"; any other value
                // maps to "+91".
                switch (lnProcessid)
                {
                    case 5:
                        lcCountrycode = "+45";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcCountrycode = "+971";
                        break;
                    case 2:
                        lcCountrycode = "+971";
                        break;
                    case 7:
                        lcCountrycode = "+971";
                        break;
                    default:
                        lcCountrycode = "+91";
                        break;
                }


                // Rows with a null or empty mobile number are skipped and keep the ACTION_QUERY_1
                // value they were loaded with. The export query must return FULLNAME, Mobileno and
                // a writable ACTION_QUERY_1.
                for (int i = 0; i <= loExportdatatable.Rows.Count - 1; i++)
                {
                    if (!String.IsNullOrEmpty(System.Convert.ToString(loExportdatatable.Rows[i]["Mobileno"])))
                    {

                        // With a blank template the default text is built from string-table
                        // fragments, the trimmed full name and the firm row's column, with
                        // lcCountrycode appended after each. Only this branch uses lcCountrycode.
                        if (loSmssetup.Rows.Count == 0 || String.IsNullOrWhiteSpace(Convert.ToString(loSmssetup.Rows[0]["ACTION_QUERY_1"])))
                        {
                            loExportdatatable.Rows[i]["ACTION_QUERY_1"] = (StringTable.GetString(22044) + Convert.ToString(loExportdatatable.Rows[i]["FULLNAME"]).Trim() + lcCountrycode
                             + StringTable.GetString(397834) + Convert.ToString(loDatatable.Rows[0][StringTable.GetString(22210)]).Trim() + lcCountrycode
                             ).Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                        }
                        else
                        {
                            // Placeholders are replaced with trimmed values. For example, "Happy
                            // birthday $FULLNAME$" with FULLNAME " Asha " becomes "Happy birthday
                            // Asha".
                            string lcSmstext = Convert.ToString(loSmssetup.Rows[0]["ACTION_QUERY_1"]).Replace("$FULLNAME$", Convert.ToString(loExportdatatable.Rows[i]["FULLNAME"]).Trim());
                            lcSmstext = lcSmstext.Replace("$MOBILENO$", Convert.ToString(loExportdatatable.Rows[i]["MOBILENO"]).Trim());
                            // The same three replacements as the default branch run after
                            // placeholder substitution, so they also apply to the inserted name
                            // and number.
                            loExportdatatable.Rows[i]["ACTION_QUERY_1"] = lcSmstext.Replace(StringTable.GetString(22367), StringTable.GetString(22370)).Replace(StringTable.GetString(22379), StringTable.GetString(22382)).Replace(StringTable.GetString(22391), StringTable.GetString(22394));
                        }

                    }
                }
                // The count includes rows that were skipped for having no mobile number.
                loLdcommon.gcErrormessage = "No. of Records : " + loExportdatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlcmd = null;
                // Only the helper tables are disposed; the export table is handed to the caller.
                loDatatable?.Dispose();
                loDatatable = null;
                loSmssetup?.Dispose();
                loSmssetup = null;
                return loExportdatatable;
            }
            catch (Exception loException)
            {
                // When the configured pattern matches the stack trace past its start, the text
                // from six characters after the match is kept as the error location. A match at
                // index 0 is ignored.
                string lcErrorline = String.Empty;
                if (Regex.IsMatch(loException.StackTrace, StringTable.GetString(22447)))
                {
                    if (Regex.Match(loException.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        lcErrorline = loException.StackTrace.Substring(Regex.Match(loException.StackTrace, StringTable.GetString(22447)).Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + loException.Message + Environment.NewLine + StringTable.GetString(22518) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(43347) + lcErrorline;
                // lcSqlcmd holds the last SQL text assigned before the failure, so the log shows
                // which query was being built or run. If the failure came before the first query,
                // it is empty.
                loLdcommon.WriteToErrorLog(StringTable.GetString(397919), loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on every exit from the try block, including successful returns. Afterwards
                // loLdcommon has no adapter and no connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
