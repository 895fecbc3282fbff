/*
 * Runs a budget query against Oracle through the shared connection held in loLdcommon and returns
 * the rows as a DataTable. The SQL text is built from string-table fragments, a branch/family
 * filter drawn from loLdcommon's settings, and exchange, branch and product clauses whose values
 * are added to a parameter list that is later bound to the command. On any failure the method sets
 * loLdcommon.gcErrormessage and returns null. On every path the finally block disposes the adapter
 * and the connection and sets both fields to null, so the caller must supply a fresh, already open
 * connection before each call.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Policy;
using BLL;
using System.Reflection;
using EmbeddedAssets;


namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {

        /// <summary>
        /// For tnEntireexchange, tnEntirebranch and tnEntireProduct, 0 restricts the query to the
        /// matching code string and any other value leaves that dimension unfiltered. Returns the
        /// filled table, or null with gcErrormessage set when the process is 32-bit on a 64-bit OS,
        /// the connection is not open, or an exception occurs.
        /// </summary>
        public DataTable getBudgetDetails(int tnEntireexchange, string tcExchangecode, int tnEntirebranch, string tcBranchcode, int tnEntireProduct, string tcProductcode
                                            , int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcQuery = string.Empty;
            try
            {
                // A 32-bit process on a 64-bit OS is rejected before any query work; the finally
                // block still disposes the connection after this early return.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The method never opens the connection itself, so a closed connection ends the
                // call here, and the finally block then disposes it anyway.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }

                DataTable loDatatable = new DataTable();
                string lcFamilyfilter = string.Empty;

                // The family filter is built only when the branch id's first character equals one
                // looked-up string and the whole id differs from another; otherwise lcFamilyfilter
                // stays empty. An empty gcBranchid makes Substring throw, which the catch turns
                // into a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == StringTable.GetString(326))
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                    {
                        // With gnSubho set to 1, the filter lists the gaSubbranchho entries; with
                        // any other value it becomes a single clause for gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnRow = 0;
                            lcFamilyfilter = StringTable.GetString(340);
                            // Each entry is appended between two fixed fragments, with separator
                            // 391 between entries and closing fragment 400 after the last one. A
                            // blank entry ends the list early: for {"A","B",""}, A gets a
                            // separator, B gets the closing fragment because the next entry is
                            // blank, and the loop breaks.
                            for (lnRow = 0; lnRow <= loLdcommon.gaSubbranchho.Length - 1; lnRow++)
                            {
                                lcFamilyfilter += StringTable.GetString(472027) + loLdcommon.gaSubbranchho[lnRow] + StringTable.GetString(386);
                                if ((lnRow + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnRow + 1].Trim() != string.Empty)
                                    {
                                        lcFamilyfilter += StringTable.GetString(391);
                                    }
                                    else
                                    {
                                        lcFamilyfilter += StringTable.GetString(400);
                                        break;
                                    }
                                }
                                else
                                {
                                    lcFamilyfilter += StringTable.GetString(400);
                                }
                            } //- End for 

                            // A second list from gaSubbranchcode is appended when any of the seven
                            // filter flags is 1. The per-entry prefix follows the if/else order
                            // below, so when several flags are set, family wins over subfamily,
                            // dealer, current dealer, team leader and introducer. The final else
                            // is reached only when the relationship flag caused entry.
                            if ((loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1
                                || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1
                                || loLdcommon.gnCurDealerfilter == 1))
                            {
                                lnRow = 0;
                                lcFamilyfilter += StringTable.GetString(340);
                                for (lnRow = 0; lnRow <= loLdcommon.gaSubbranchcode.Length - 1; lnRow++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(403) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(436) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(475) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(516) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(565) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(608) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }
                                    else
                                    {
                                        lcFamilyfilter = lcFamilyfilter + StringTable.GetString(659) + loLdcommon.gaSubbranchcode[lnRow] + StringTable.GetString(386);
                                    }

                                    // Same termination rule as the first list: a blank following
                                    // entry closes the list and stops the loop.
                                    if ((lnRow + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnRow + 1].Trim() != string.Empty)
                                        {
                                            lcFamilyfilter += StringTable.GetString(391);
                                        }
                                        else
                                        {
                                            lcFamilyfilter += StringTable.GetString(400);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcFamilyfilter += StringTable.GetString(400);
                                    }
                                } //- End for 

                            }
                        }
                        else
                        {
                            // Here the branch code is concatenated into the SQL text rather than
                            // bound as a parameter.
                            lcFamilyfilter = StringTable.GetString(472086) + loLdcommon.gcBranchcode + StringTable.GetString(386);
                        }
                    }
                }



                // Collects the bound values for the exchange, branch and product clauses. When a
                // flag is nonzero the conditional skips BuildInList, so that clause is an empty
                // string and adds no parameters.
                var laFilterparameters = new System.Collections.Generic.List<OracleParameter>();
                // The trims remove a quote character where the fragments meet the list from
                // BuildInList, so the list is not wrapped in literal quotes. Exchange and branch
                // each get two clauses under different names ("exchange"/"exchangeb",
                // "branch"/"branchb"), one for each half of the query.
                string lcEntireexchange = tnEntireexchange == 0 ? StringTable.GetString(472153).TrimEnd('\'') + BuildInList(tcExchangecode, "exchange", laFilterparameters) + StringTable.GetString(22666).TrimStart('\'') : "";
                string lcEntireexchange2 = tnEntireexchange == 0 ? StringTable.GetString(472237).TrimEnd('\'') + BuildInList(tcExchangecode, "exchangeb", laFilterparameters) + StringTable.GetString(22666).TrimStart('\'') : "";

                string lcEntirebranch = tnEntirebranch == 0 ? StringTable.GetString(472365).TrimEnd('\'') + BuildInList(tcBranchcode, "branch", laFilterparameters) + StringTable.GetString(22666).TrimStart('\'') : "";
                string lcEntirebranch2 = tnEntirebranch == 0 ? StringTable.GetString(472465).TrimEnd('\'') + BuildInList(tcBranchcode, "branchb", laFilterparameters) + StringTable.GetString(22666).TrimStart('\'') : "";

                // This clause is built once but inserted into both halves of the query (176 and
                // 194). Because the command binds by name, the same product parameters serve both
                // occurrences.
                string lcEntirebookingtype = tnEntireProduct == 0 ? StringTable.GetString(472601) + BuildInList(tcProductcode, "product", laFilterparameters) + StringTable.GetString(54922) : "";

                #region Query
                // The fragment order is fixed: a first section filtered by firm number, financial
                // year, the family filter and the "b" clauses, a second section filtered by firm
                // number and the plain clauses, then closing fragments. Reordering or dropping any
                // append changes the SQL structure.
                lcQuery = StringTable.GetString(472719);
                lcQuery += StringTable.GetString(472802);
                lcQuery += StringTable.GetString(472891);
                lcQuery += StringTable.GetString(472984);
                lcQuery += StringTable.GetString(473077);
                lcQuery += StringTable.GetString(473170);
                lcQuery += StringTable.GetString(473277);
                lcQuery += StringTable.GetString(473396);
                lcQuery += StringTable.GetString(473413);
                lcQuery += StringTable.GetString(473522);
                lcQuery += StringTable.GetString(473639);
                lcQuery += StringTable.GetString(473760);
                lcQuery += StringTable.GetString(473881);
                lcQuery += StringTable.GetString(473978);
                lcQuery += StringTable.GetString(474103);
                lcQuery += StringTable.GetString(474243);

                // Firm number and financial year are embedded as text, not bound.
                lcQuery = lcQuery + StringTable.GetString(474407) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcQuery = lcQuery + StringTable.GetString(474506) + loLdcommon.gnFinancialyear.ToString() + StringTable.GetString(15175);
                lcQuery += StringTable.GetString(474609);
                lcQuery += StringTable.GetString(474743);
                lcQuery += StringTable.GetString(474875);
                // lcFamilyfilter may be empty here when the branch-id condition above failed.
                lcQuery = lcQuery + StringTable.GetString(475019) + lcFamilyfilter;
                lcQuery = lcQuery + StringTable.GetString(15175) + lcEntireexchange2 + StringTable.GetString(15175) + lcEntirebranch2 + StringTable.GetString(15175) + lcEntirebookingtype;

                lcQuery += StringTable.GetString(475167);
                lcQuery += StringTable.GetString(475196);
                lcQuery += StringTable.GetString(475283);
                lcQuery += StringTable.GetString(475382);
                lcQuery += StringTable.GetString(475479);
                lcQuery += StringTable.GetString(473881);
                lcQuery += StringTable.GetString(475592);
                lcQuery += StringTable.GetString(474103);
                lcQuery += StringTable.GetString(475669);
                lcQuery += StringTable.GetString(475839);

                lcQuery = lcQuery + StringTable.GetString(475954) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
                lcQuery += StringTable.GetString(476031);
                lcQuery += StringTable.GetString(476171);
                lcQuery += StringTable.GetString(476301);
                lcQuery += StringTable.GetString(476416);
                lcQuery = lcQuery + StringTable.GetString(15175) + lcEntireexchange + StringTable.GetString(15175) + lcEntirebranch + StringTable.GetString(15175) + lcEntirebookingtype;

                lcQuery += StringTable.GetString(476527);
                lcQuery += StringTable.GetString(476556);
                lcQuery += StringTable.GetString(476583);
                lcQuery += StringTable.GetString(476646);
                lcQuery += StringTable.GetString(476713);
                lcQuery += StringTable.GetString(476782);
                lcQuery += StringTable.GetString(476851);
                lcQuery += StringTable.GetString(476920);
                lcQuery += StringTable.GetString(392905);
                lcQuery += StringTable.GetString(476851);
                lcQuery += StringTable.GetString(476583);
                lcQuery += StringTable.GetString(476646);
                lcQuery += StringTable.GetString(476920);
                #endregion

                // The adapter is stored on loLdcommon so the finally block can dispose it.
                // BindByName matches parameters by name rather than position, which the reused
                // product clause and the separately named lists depend on.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());
                loLdcommon.moDataadapter.Fill(loDatatable);

                // On success gcErrormessage holds a row-count message, not an error, so callers
                // should test the return value for null rather than the message.
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loDatatable.Rows.Count.ToString();


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcQuery = null;
                return loDatatable;

            }
            catch (Exception ex)
            {
                int lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, StringTable.GetString(22447)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.GetString(22447)).Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }

                // The message combines the exception text, this method's name and the extracted
                // line number.
                loLdcommon.gcErrormessage = StringTable.GetString(22471) + ex.Message + Environment.NewLine + StringTable.GetString(22518) + MethodBase.GetCurrentMethod().Name + StringTable.GetString(22537) + lnLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log receives user id and login IP concatenated with no separator, plus the
                // query text built so far, which is empty if the failure happened before query
                // assembly.
                loLdcommon.WriteToErrorLog(StringTable.GetString(477001), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcQuery);
                return null;
            }
            finally
            {
                // This runs after every return above, including the early ones. Afterwards
                // moDataadapter and gcConn are both null, so any later use of loLdcommon needs a
                // new connection assigned first.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        } //- getBudgetDetails




    }
}
