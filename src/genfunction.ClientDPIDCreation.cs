/*
 * Builds and runs one Oracle query over prpw_clientdpid_prem_nch that returns authorised client
 * DPID premium rows for a firm and an inclusive date range, with computed premium, other-expense
 * and insightusa columns. The shared loLdcommon object supplies the open connection, firm, user
 * and branch settings. It also receives the outcome: a row count message on success, or an error
 * message plus an error-log entry on failure. The branch restriction is built first as SQL text
 * with its own bind list, then spliced into the main statement before all parameters are bound by
 * name. Every call, including early returns, disposes and clears loLdcommon.gcConn and
 * moDataadapter, so the caller must supply a fresh open connection before calling again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process is 32-bit
        /// on a 64-bit OS, or any exception occurs; in those cases gcErrormessage explains why.
        /// </summary>
        public DataTable getClientDPIDCreation(System.DateTime tdStartdate, System.DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon) //CS2401130002-001067-77436 dt 10/03/2024
        {
            string lcSqlStrg = string.Empty;
            // Binds for the branch filter are gathered here, before the command exists, and
            // appended after the three fixed parameters further down.
            List<OracleParameter> loParams = new List<OracleParameter>();
            try
            {
                // The finally block still runs on this return, so the unopened connection is
                // disposed and gcConn is set to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "ERROR! There are currently no connections available to the database";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the check is
                // skipped.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "INVALID client type! DO NOT use X86 application.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                string lcBranchfilter = string.Empty;
                // The branch restriction applies only when gcBranchid starts with "T" and is not
                // "TESTER9"; in every other case lcBranchfilter stays empty and all branches of
                // the firm are returned.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "T" && loLdcommon.gcBranchid != "TESTER9")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        int lnBranch = 0;

                        //CS1803090001-6206 start
                        if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                        {
                            // Each array entry gets its own placeholder; an entry whose successor
                            // is blank closes the list early. For gaSubbranchho = {"101","102",""}
                            // the text becomes " and branchid in( :pHo0  , :pHo1  )" with
                            // pHo0="101" and pHo1="102".
                            lcBranchfilter = " and branchid in(";
                            lnBranch = 0;
                            for (lnBranch = 0; lnBranch <= loLdcommon.gaSubbranchho.Length - 1; lnBranch++)
                            {
                                lcBranchfilter = lcBranchfilter + " :pHo" + lnBranch.ToString() + " ";
                                loParams.Add(new OracleParameter("pHo" + lnBranch.ToString(), loLdcommon.gaSubbranchho[lnBranch]));
                                if (lnBranch + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnBranch + 1].Trim() != string.Empty)
                                        lcBranchfilter += " ,";
                                    else
                                    {
                                        lcBranchfilter += " )";
                                        break;
                                    }
                                }
                                else
                                    lcBranchfilter += " )";
                            }
                            // Start CS1812070001-6667
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1
                                || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnBranch = 0;
                                lcBranchfilter = lcBranchfilter + " and (";
                                lnBranch = 0;
                                for (lnBranch = 0; lnBranch <= loLdcommon.gaSubbranchcode.Length - 1; lnBranch++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " branchfamilycode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " branchsubfamilycode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    //cs1807090002_6457
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " dealerlevel1branchcode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    //CS1809040001-6457 start
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " dealerlevel2branchcode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " teamleaderbranchcode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " dealerorintrobranchcode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    else
                                    {
                                        lcBranchfilter = lcBranchfilter + " relationshipbranchcode" + " = :pSb" + lnBranch.ToString() + " ";
                                    }
                                    //cs1809040001-6457 end
                                    loParams.Add(new OracleParameter("pSb" + lnBranch.ToString(), loLdcommon.gaSubbranchcode[lnBranch]));
                                    if (lnBranch + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnBranch + 1].Trim() != string.Empty)
                                            lcBranchfilter += " or";
                                        else
                                        {
                                            lcBranchfilter += " )";
                                            break;
                                        }
                                    }
                                    else
                                        lcBranchfilter += " )";
                                    // End CS1812070001-6667
                                }
                            } //CS1803090001-6206 end
                        }
                        else//CS1803090001-6206 start
                        {
                            // For lists longer than 75 entries that do not use individual login,
                            // branches are taken from prpo_branch_ho for this firm and user
                            // instead of being bound one by one. pFirmnumber here is the same
                            // named parameter bound later for the main WHERE clause.
                            lcBranchfilter = " and branchid in (select to_char(b.user_serial) from prpo_branch_ho b";
                            lcBranchfilter = lcBranchfilter + " where b.firmnumber = :pFirmnumber and b.userid = :pUserid";
                            loParams.Add(new OracleParameter("pUserid", loLdcommon.gcUserid));
                            lcBranchfilter += " )";
                        }//CS1803090001-6206 end
                    }
                    else
                    {
                        // When gnSubho is not 1 the user sees only the single branch gcBranchcode.
                        lcBranchfilter = " and branchid = :pBranchcode";
                        loParams.Add(new OracleParameter("pBranchcode", loLdcommon.gcBranchcode));
                    }
                }
                DataTable loDatatable = new DataTable();
                lcSqlStrg = string.Empty;
                lcSqlStrg += " select a.*,";
                // premiumdpidamount and premiumdpidn come from database functions fed by the row's
                // own columns; the trailing 0, null, null are fixed arguments for every row.
                lcSqlStrg += "          prem.utiwget_clientdpidprem_nch(premiuminsamount,premiumincentrate,reinsurancecalculatedamount ,freeservicesamount,withdrawalsamount,maturityindate,declardate,trans_date,period_day,statuscode,policytypeid ,policytypeindate,basedproductid,commonbranchid,intermediaryid,0,null,null) as premiumdpidamount,";
                lcSqlStrg += "          prem.utiwget_clientdpidprem(premiuminsamount,premiumincentrate,reinsurancecalculatedamount ,freeservicesamount,withdrawalsamount,maturityindate,declardate,trans_date,period_day,statuscode,policytypeid ,policytypeindate  )  as premiumdpidn,"; //cs1809060005-6481
                // otherexpenses is the stored amount only when status is not 6, updateviatrans is
                // null and the amount is non-zero; otherwise 0.
                lcSqlStrg += "          case when  statuscode not in (6) and updateviatrans is null AND  ";
                lcSqlStrg += "               nvl(otherexpensesamount, 0) <> 0 then otherexpensesamount ";
                lcSqlStrg += "          else 0 ";
                lcSqlStrg += "          end as otherexpenses,";
                lcSqlStrg += "          IIUDTG.FUNC_INSIGHT_USA_STATUS(authorised, statuscode, callingfrom, packagetype, policyno, policyholdercode, PERAPYRCOD, BROADCLASS, PROPOSER_CNTRY_CODE1) as insightusa";
                lcSqlStrg += "          from prpw_clientdpid_prem_nch a ";
                lcSqlStrg += "          where AUTHORISED = 'Y'";
                // These two exclusions drop status 4/5 rows flagged unissuedpeday=1 and status 2/6
                // rows with no REVISION_RESERVE_TRANSCODE.
                lcSqlStrg += "          and not (statuscode in ('4','5') and unissuedpeday=1 )";//CS1808150003_6466
                lcSqlStrg += "          and not (statuscode in ('2','6') and REVISION_RESERVE_TRANSCODE is null)"; //cs1809060005-6481
                lcSqlStrg = lcSqlStrg + "          and firmnumber = :pFirmnumber";
                // trunc drops the time part, so the end date counts as a whole day. With start
                // 01/03/2024 and end 31/03/2024, a transaction at 31/03/2024 23:59 is still
                // included.
                lcSqlStrg = lcSqlStrg + "          and trunc(trans_date) >= to_date(:pStartdate,'dd/mm/yyyy')";
                lcSqlStrg = lcSqlStrg + "          and trunc(trans_date) <= to_date(:pEnddate,'dd/mm/yyyy')";
                // The branch filter is appended after the date conditions and before ORDER BY, so
                // it must begin with " and".
                lcSqlStrg = lcSqlStrg + " " + lcBranchfilter;
                lcSqlStrg += "          order by branchid,";
                lcSqlStrg += "          trans_date, policyno";

                OracleCommand loCommand = new OracleCommand(lcSqlStrg, loLdcommon.gcConn);
                // Binding by name is required because parameters are added in a different order
                // than they appear in the SQL, and pFirmnumber may appear twice.
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("pFirmnumber", loLdcommon.gcFirmnumber));
                // Dates travel as dd/MM/yyyy strings to match the to_date mask in the SQL, not as
                // Oracle DATE values.
                loCommand.Parameters.Add(new OracleParameter("pStartdate", tdStartdate.ToString("dd/MM/yyyy")));
                loCommand.Parameters.Add(new OracleParameter("pEnddate", tdEnddate.ToString("dd/MM/yyyy")));
                foreach (OracleParameter loParam in loParams)
                    loCommand.Parameters.Add(loParam);
                // The adapter is kept on the shared loLdcommon object; the finally block disposes
                // it and clears the field.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // On success gcErrormessage carries an informational row count rather than an
                // error.
                loLdcommon.gcErrormessage = "Rows fetched - " + loDatatable.Rows.Count.ToString();

                lcSqlStrg = null;

                return loDatatable;
            }
            catch (Exception Ex)
            {
                int lnLineno = 0;
                // Looks for a stack trace ending in "VB:line" followed by digits and converts the
                // text after the first "line" into lnLineno; in every other case the reported row
                // number stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, "VB:line\\s+(\\d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, "VB:line\\s+(\\d+)$").Index > 0)
                    {
                        lnLineno = Convert.ToInt32(Ex.StackTrace.Substring(Ex.StackTrace.IndexOf("line", 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = "prpm_dpidcreation " + Ex.Message + Environment.NewLine +
                                           "CLASSNAME " + System.Reflection.MethodInfo.GetCurrentMethod().Name + " ROWNUMBER " + lnLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // lcSqlStrg is still the full statement if the failure happened after it was
                // built, so the logged text shows the query that failed; the user id and IP
                // address are concatenated into one argument.
                loLdcommon.WriteToErrorLog("Common", Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStrg);
                return null;
            }
            finally
            {
                // Runs on every exit path, so each call ends with gcConn disposed and null, even
                // when the method returned early because the connection was closed.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                    loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }
}
