/*
 * Builds a bulk-deal query for Oracle and returns its rows as a DataTable. The SELECT text is put
 * together from numbered StringTable fragments, with the firm number, an optional branch
 * restriction, the caller's cash-settlement filter and the bulk percentage spliced in between
 * them. The query runs through an adapter held on loLdcommon over loLdcommon.gcConn, and the
 * outcome is reported through loLdcommon.gcErrormessage. The finally block disposes that
 * connection and sets it to null on every path, so each call needs a freshly opened gcConn.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using EmbeddedAssets;
namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {

        /// <summary>
        /// Returns the filled table on success, or null after an early exit or an exception. In
        /// both cases gcErrormessage holds either the row count or the reason for the failure.
        /// </summary>
        public DataTable getBulkdealdetails(string tcCashsettlementfilter,int tnAngleselection,double tnBulkpercentage, string tcMainstring,string tcSubstring, ldclasslibrary loLdcommon)
        {
            DataTable loDatatable = new DataTable();
            string lcSelectsql = string.Empty;
          
            try
            {
                // The connection must already be open when this method is called. Even on this
                // early return, the finally block still disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database is not connected.";
                    return null;
                }
                // A 32-bit process running on a 64-bit OS is refused before any SQL is built.
                if (Environment.Is64BitOperatingSystem==true && Environment.Is64BitProcess == false )
                {
                    loLdcommon.gcErrormessage = "Kindly run as 64bit Application";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // A null or empty settlement filter is refused here, because that filter is later
                // appended directly as the query's tail condition.
                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Invalid Input";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }


                // The branch filter stays empty, so the query is not restricted by branch, unless
                // gcBranchid starts with "B" and is not exactly "BX".
                string lcBranchcodeFilter = "";
                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "BX")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnBranch = 0;
                            // Up to 75 sub-branch codes, or any number for an individual login,
                            // are written into an inline IN list. Larger sets use a subquery on
                            // genbranchuser keyed by firm number and user id instead.
                            if ((loLdcommon.gaSubbranchho.Length <= 75) || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchcodeFilter = " and A.BRANCH_NUM in( ";
                                // Each code is quoted, and a comma follows only when the next
                                // entry is non-blank. A blank next entry closes the list and stops
                                // the loop. For example, {"01","02",""} gives " and A.BRANCH_NUM
                                // in( '01','02') ", and reaching the last element also closes the
                                // list with ") ".
                                for (lnBranch = 0; lnBranch <= loLdcommon.gaSubbranchho.Length - 1; lnBranch++)
                                {
                                    lcBranchcodeFilter = lcBranchcodeFilter + "'" + loLdcommon.gaSubbranchho[lnBranch] + "'";
                                    if (lnBranch + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnBranch + 1].Trim() != String.Empty)
                                        {
                                            lcBranchcodeFilter = lcBranchcodeFilter + ",";
                                        }
                                        else
                                        {
                                            lcBranchcodeFilter = lcBranchcodeFilter + ") ";
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        lcBranchcodeFilter = lcBranchcodeFilter + ") ";
                                    }
                                }
                            }
                            else
                            {
                                // The branch set is resolved inside the database from the user's
                                // rows in genbranchuser, rather than from gaSubbranchho.
                                lcBranchcodeFilter = " and A.BRANCH_NUM in( select branchcode from genbranchuser ";
                                lcBranchcodeFilter = lcBranchcodeFilter + " where firmnumber=" + loLdcommon.gcFirmnumber + "  and  userid='" + loLdcommon.gcUserid + "'";
                                lcBranchcodeFilter = lcBranchcodeFilter + "  )";
                            }

                        }
                        else
                        {
                            // Users who are not sub-HO are limited to their own single branch
                            // code.
                            lcBranchcodeFilter = " and A.BRANCH_NUM ='" + loLdcommon.gcBranchcode + "'";
                        }

                    }
                }

                lcSelectsql = string.Empty;

                // The fragments are concatenated strictly in array order. Several numbers repeat,
                // so the same fragment text appears more than once, and reordering the entries
                // changes the SQL.
                int[] laSelectparts = {
                    376556, 376635, 376726, 376815, 376894, 376977, 377064, 377155, 377250, 377347,
                    377460, 377581, 377688, 377795, 377898, 378001, 378096, 378187, 378290, 378381,
                    378508, 378635, 378775, 378915, 379055, 379195, 379335, 379493, 379651, 379785,
                    379919, 380065, 380211, 380345, 380479, 380613, 380747, 380824, 380913, 380988,
                    381067, 381146, 381213, 381288, 381379, 381464, 381549, 381584, 381675, 381746,
                    381787, 381832, 381895, 381936, 381999, 382118, 382217, 382286, 382359, 382440,
                    382505, 382626, 382758, 382829, 382904, 382973, 381999, 382118, 382217, 382286,
                    383036, 383099, 383146, 383197, 381895, 383302, 382973, 381999, 382118, 382217,
                    382286, 383403, 383099, 383516, 383565, 381549, 383654, 381675, 381746, 381787,
                    383745, 381895, 381936, 383808, 382118, 382217, 382286, 382359, 382440, 383927,
                    382626, 382758, 382829, 382904, 382973, 383808, 382118, 382217, 382286, 383036,
                    383099, 384048, 384095, 381895, 383302, 382973, 383808, 382118, 382217, 382286,
                    383403, 383099, 383516, 384166, 384241, 51916, 384286, 384387, 384480, 384551,
                    384654, 384749, 384822, 384927, 385016, 385087, 385190, 385277, 283941, 32150,
                    32249, 284214, 32340, 32459, 284557, 32564, 32702, 52690, 33795, 33894,
                    52765, 33981, 34086, 52852, 34185, 34284, 52927, 34379, 34494, 53030,
                    34619, 34734, 53133, 34868, 34987, 53244, 35133, 35271, 53351, 35429,
                    35565, 53458, 35721, 35861, 53573, 36029, 36169, 53680, 36329, 36473,
                    53803, 36653, 36799, 53914, 36961, 37101 };
                foreach (int lnPart in laSelectparts)
                {
                    lcSelectsql = lcSelectsql + StringTable.GetString(lnPart);
                }

                // Single quotes in the firm number are doubled before it is wrapped in the
                // literal. The branch filter is then appended directly after the closing quote.
                lcSelectsql = lcSelectsql + StringTable.GetString(385370) + Convert.ToString(loLdcommon.gcFirmnumber)?.Replace("'", "''") + "'" + lcBranchcodeFilter;
                // The settlement filter is appended verbatim as SQL text.
                lcSelectsql = lcSelectsql + StringTable.GetString(385427) + tcCashsettlementfilter;

                // This block, together with the one after it, embeds tnBulkpercentage twice. Each
                // copy is preceded by its own fragment run and the shared fragment 385941.
                int[] laFirstpercentparts = {
                    385484, 291533, 385537, 291586, 385598, 385655, 385704, 385753, 385806, 385867,
                    385926, 381895, 383302, 382973, 381999, 382118, 382217, 382286, 383403, 383099,
                    383516 };
                foreach (int lnPart in laFirstpercentparts)
                {
                    lcSelectsql = lcSelectsql + StringTable.GetString(lnPart);
                }
                // The percentage is formatted by double.ToString() under the current culture, so
                // 0.5 appears as "0.5" only where the culture uses a decimal point.
                lcSelectsql = lcSelectsql + StringTable.GetString(385941) + tnBulkpercentage.ToString();

                int[] laSecondpercentparts = {
                    385988, 381895, 383302, 382973, 383808, 382118, 382217, 382286, 383403, 383099,
                    383516 };
                foreach (int lnPart in laSecondpercentparts)
                {
                    lcSelectsql = lcSelectsql + StringTable.GetString(lnPart);
                }
                lcSelectsql = lcSelectsql + StringTable.GetString(385941) + tnBulkpercentage.ToString();

                // These trailing fragments complete the statement after the second percentage
                // comparison.
                int[] laClosingparts = { 43228, 386011, 386056, 386105, 386146, 386187, 386232, 386289 };
                foreach (int lnPart in laClosingparts)
                {
                    lcSelectsql = lcSelectsql + StringTable.GetString(lnPart);
                }


                // The adapter is stored on loLdcommon so that the finally block can dispose it
                // whether Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectsql,loLdcommon.gcConn);
                 loLdcommon.moDataadapter.Fill(loDatatable);

                 // On success, the message carries the row count, for example "Number of records
                 // :12".
                 loLdcommon.gcErrormessage = "Number of records :" + loDatatable.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // If an exception reaches the catch block, lcSelectsql still holds the text built
                // so far, which is then written to the error log.
                lcSelectsql = null;
                return loDatatable;
                }
            catch(Exception ex)
            {
              Int32 lnLineno = 0;
          
              // A line number is extracted only when the stack trace contains a dotted token that
              // does not start at position 0. It is read from the first ":line N" match and stays
              // 0 when no such text is present.
              if (Regex.IsMatch(ex.StackTrace, "[A-Za-z0-9\\S]+[.][A-Za-z0-9\\S]+"))
              {
                 if (Regex.Match(ex.StackTrace, "[A-Za-z0-9\\S]+[.][A-Za-z0-9\\S]+").Index > 0)
                 {
                     int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                 }
              }
              // The message combines the exception text, the current method's name and the parsed
              // line number.
              loLdcommon.gcErrormessage = "Error in :" + ex.Message + Environment.NewLine + "Executed in :" + MethodBase.GetCurrentMethod().Name + "lineno :"+lnLineno.ToString();
              
              if (loLdcommon.gcConn.State == ConnectionState.Open)
              {
                  loLdcommon.gcConn.Close();
              }
              // The log entry receives the stack trace, the message, the firm number, the user id
              // concatenated with the login IP address, and the SQL text.
              loLdcommon.WriteToErrorLog("Errlog", ex.StackTrace , loLdcommon.gcErrormessage,loLdcommon.gcFirmnumber,loLdcommon.gcUserid + loLdcommon.gcLoginipaddress,lcSelectsql);
              return null;
            }
            finally
            {
                // This cleanup runs after every return, including the early ones, and leaves both
                // moDataadapter and gcConn null for the next caller.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }    
    }
}
