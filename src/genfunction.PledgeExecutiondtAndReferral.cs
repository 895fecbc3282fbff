/*
 * Both methods read from the Oracle connection held in the shared loLdcommon object. The first
 * returns a pledge execution date as a string, and the second returns a table of referral rows
 * filtered by firm, branch and an optional referral code. Each method first checks that gcConn is
 * open and that a 64-bit OS is running a 64-bit process. On any problem it sets
 * loLdcommon.gcErrormessage and returns null. On an exception it parses the line number from the
 * stack trace, writes to the error log and closes the connection.
 */
using System;
using System.Linq;
using Ldcommon;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;


namespace genericfunctions
{
      public partial class genfunction : BLL.BllDisposable
    {
        
        /// <summary>
        /// Returns the chosen LSEXECUTEDATE text in dd/MM/YYYY form, or null with gcErrormessage
        /// set when the connection is closed, the bitness check fails, or anything throws.
        /// </summary>
        public String getPledgeExecutiondt(Ldcommon.ldclasslibrary loLdcommon)
        {
            String lcSpName = String.Empty;
            DataTable loDatatable= new DataTable();
            try
            {
               
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection Is Missing";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused and the connection closed; on a
                // 32-bit OS this check never triggers.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Switch the process in 64 bit";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return null;
                }

                // LSEXECUTEDATE is yesterday's date moved forward by FIELD5 years (FIELD5 * 12
                // months) and truncated to the day, so FIELD5 = 2 adds 24 months; FIELD6 comes
                // back as column 0.
                lcSpName = "SELECT op.FIELD6 ,to_char(TRUNC(ADD_MONTHS(SYSDATE - 1,CAST(FIELD5 AS INTEGER)*12)),'dd/MM/YYYY')  LSEXECUTEDATE ";
                lcSpName = lcSpName + "FROM firmlakh.loantypemaster lm , firmlakh.Others op WHERE lm.loantypecode = op.child_code AND lm.assetcode = op.parent_code";
                // Firm number and financial year are concatenated in as quoted literals, while
                // loan type 'tn' and value type 'PLEDGE_EXECUTE_DT' are fixed.
                lcSpName = lcSpName + " and lm.firm_number = '" + loLdcommon.gcFirmnumber + "'";
                lcSpName = lcSpName + " and lm.financialyear = '" + loLdcommon.gcFinancialyear + "'";
                lcSpName = lcSpName + " AND lm.loantypecode =";
                lcSpName = lcSpName + " 'tn'";
                lcSpName = lcSpName + " AND op.value_type =";
                lcSpName = lcSpName + " 'PLEDGE_EXECUTE_DT'";
                // The adapter is kept on loLdcommon.moDataadapter; this method does not dispose it
                // or close the connection on success.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSpName, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                String lcExecutiondate;
                // Every path below reads Rows[1], so at least two rows are relied on; with fewer,
                // the indexer throws and the catch block returns null.
                if (!string.IsNullOrWhiteSpace(loDatatable.Rows[0][0].ToString()))
                {
                    // FIELD6 of both rows is parsed with Convert.ToDateTime under the current
                    // culture, and the row whose FIELD6 is later supplies the date; on a tie row 0
                    // wins.
                    if (Convert.ToDateTime(loDatatable.Rows[1][0]) > Convert.ToDateTime(loDatatable.Rows[0][0]))
                    {
                        lcExecutiondate = Convert.ToString(loDatatable.Rows[1]["LSEXECUTEDATE"]);
                    }
                    else
                    {
                        lcExecutiondate = loDatatable.Rows[0]["LSEXECUTEDATE"].ToString();
                    }
                }
                else
                {
                    // A blank FIELD6 in row 0 means row 1's date is taken without comparison.
                    lcExecutiondate = loDatatable.Rows[1]["LSEXECUTEDATE"].ToString();
                }
                lcSpName = null;
                loDatatable?.Dispose();
                loDatatable = null;
                return lcExecutiondate;
            }
            catch (System.Exception loException)
            {
                int lnlinenumber = 0;
                if (Regex.IsMatch(loException.StackTrace, @":line "))
                    if (Regex.Match(loException.StackTrace, @":line ").Index > 0)
                        int.TryParse(Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value, out lnlinenumber);
                loLdcommon.gcErrormessage = " Oops. Something I did wasn't good, please take a screenshot" + loException.Message + System.Environment.NewLine +
                                                "Please login again.If you are working with nephrite, Please logout then login again -> LDCORE." + MethodBase.GetCurrentMethod().Name + "() at line no " + lnlinenumber.ToString();
                // Logs a fixed label, the stack trace, the built message, firm number, user id and
                // the SQL text as it stood when the exception hit.
                loLdcommon.WriteToErrorLog("getpledgeExecutiondealday()", loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSpName);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
        }

        /// <summary>
        /// Returns non-client personalinfo rows with referral details, or null when no rows match
        /// or a failure occurs; the finally block always disposes the adapter and the connection.
        /// </summary>
        public DataTable getreferral(Ldcommon.ldclasslibrary loLdcommon, String tcrefclientcode)
        {
            String lcSpName = String.Empty;
            DataTable loDatatable = new DataTable();
            try
            {
                // A closed connection returns null straight away, but the finally block below
                // still runs and disposes gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection Is Missing";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Switch the process in 64 bit";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        return null;
                    }
                }
                // Holds the text placed after "lld.BRANCH_CODE"; it stays empty, adding no branch
                // filter, unless the branch id starts with "D" and is not "DHO".
                String lsSubbranchobq = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == ("D"))
                {
                    if (loLdcommon.gcBranchid != ("DHO"))
                    {
                        // With gnSubho = 1 an IN list is built from gaSubbranchho, stopping at the
                        // first blank entry after the first, so {"A","B",""} gives " IN
                        // ('A','B')".
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnLoop = 0;
                            lsSubbranchobq = " IN (";
                            for (lnLoop = 0; lnLoop <= loLdcommon.gaSubbranchho.Length - 1; lnLoop++)
                            {
                                lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchho[lnLoop] + "'";
                                // A comma is added only when a non-blank element follows; a blank
                                // next element closes the list and breaks, and the last element
                                // closes it.
                                if (lnLoop + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnLoop + 1].Trim() != string.Empty)
                                    { lsSubbranchobq = lsSubbranchobq + ","; }
                                    else
                                    { lsSubbranchobq = lsSubbranchobq + ")"; break; }
                                }
                                else
                                { lsSubbranchobq = lsSubbranchobq + ")"; }
                            }
                            // When any listed filter flag is 1, a second IN list from
                            // gaSubbranchcode is appended under the same comma and blank-stop
                            // rules; every branch of the if chain appends the same quoted code, so
                            // which flag is set does not change the text.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnLoop = 0;
                                lsSubbranchobq = lsSubbranchobq + " and lld.BRANCH_CODE IN (";
                                for (lnLoop = 0; lnLoop <= loLdcommon.gaSubbranchcode.Length - 1; lnLoop++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";
                                    else
                                        lsSubbranchobq = lsSubbranchobq + "'" + loLdcommon.gaSubbranchcode[lnLoop] + "'";

                                    if (lnLoop + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnLoop + 1].Trim() != string.Empty)
                                        { lsSubbranchobq = lsSubbranchobq + ","; }
                                        else
                                        { lsSubbranchobq = lsSubbranchobq + ")"; break; }
                                    }
                                    else
                                    { lsSubbranchobq = lsSubbranchobq + ")"; }
                                }
                            }
                        }
                        else
                            lsSubbranchobq = " = '" + loLdcommon.gcBranchcode + "'";
                    }
                }

                // Adds noofdays (days since referalstartdate, rounded), referalbranch ("code -
                // name" of the referrer's branch) and teamleaderdetail (referrer name, plus
                // father/spouse name when proprietorship is '1', '-' for unknown values).
                lcSpName = "SELECT lld.*,";
                lcSpName = lcSpName + " ROUND(to_date(SYSDATE) - to_date(lld.referalstartdate), 0) noofdays,";
                lcSpName = lcSpName + " (select (cast(ld.branch_code as varchar(10))||' - '||";
                lcSpName = lcSpName + " (select cr.name from firmsaas.customerreference cr where cr.code = ld.branch_code)) from";
                lcSpName = lcSpName + " personalinfo ld";
                // The subqueries match firm_number = 1 as a fixed value, while the outer query
                // uses gcFirmnumber.
                lcSpName = lcSpName + " where ld.firm_number = 1 and ld.code = lld.referralcode";
                lcSpName = lcSpName + " ) referalbranch,";
                lcSpName = lcSpName + " (select decode(ld.proprietorship,'1',ld.clientname|| ' - '||ld.FATHERSPOUSENAME,'2',ld.clientname,'3',ld.clientname,'-') from";
                lcSpName = lcSpName + " personalinfo ld";
                lcSpName = lcSpName + " where ld.firm_number = 1 and ld.code = lld.referralcode";
                lcSpName = lcSpName + " ) as teamleaderdetail";

                lcSpName = lcSpName + " from personalinfo lld";
                // Keeps active, non-dormant rows with lmscode 'N' whose custstatus is not flagged
                // as a client; WALKIN is excluded further down and rows are ordered by code.
                lcSpName = lcSpName + " WHERE lld.lmscode = 'N'";
                lcSpName = lcSpName + " and lld.DormantStatus = 'N'";
                lcSpName = lcSpName + " and lld.isactive = 1";
                lcSpName = lcSpName + " and lld.custstatus in (select cscc.code from firmsaas.customerstatus cscc where cscc.isclient <> 1)";
                lcSpName = lcSpName + " and lld.FIRM_NUMBER = '" + loLdcommon.gcFirmnumber + "'";

                // The :refclientcode placeholder is added under the same non-blank test used when
                // binding the parameter below, so placeholder and parameter always appear
                // together.
                if (!string.IsNullOrWhiteSpace(tcrefclientcode))
                    lcSpName = lcSpName + " and lld.referralcode = :refclientcode";

                // The suffix is appended right after the column name, so it must begin with " IN
                // (" or " = ".
                if (lsSubbranchobq != string.Empty) lcSpName = lcSpName + " and lld.BRANCH_CODE " + lsSubbranchobq;
                lcSpName = lcSpName + " and lld.code <> 'WALKIN'";
                lcSpName = lcSpName + " order by lld.code";

                OracleCommand loCommand = new OracleCommand(lcSpName, loLdcommon.gcConn);
                if (!string.IsNullOrWhiteSpace(tcrefclientcode))
                    loCommand.Parameters.Add(new OracleParameter("refclientcode", tcrefclientcode));
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // No rows is reported as null with a message, the same return value as a failure,
                // so callers tell them apart only through gcErrormessage.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No referral data available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    lcSpName = null; loDatatable?.Dispose(); loDatatable = null;
                    return null;
                }

                // On success gcErrormessage carries a row count rather than an error.
                loLdcommon.gcErrormessage = "No of rows fetched " + Convert.ToString(loDatatable.Rows.Count);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcSpName = null;
                return loDatatable;

            }
            catch (System.Exception loException)
            {
                int lnlinenumber = 0;
                if (Regex.IsMatch(loException.StackTrace, @":line "))
                    if (Regex.Match(loException.StackTrace, @":line ").Index > 0)
                        int.TryParse(Regex.Match(loException.StackTrace, @":line (\d+)").Groups[1].Value, out lnlinenumber);
                loLdcommon.gcErrormessage = " Oops. Something I did wasn't good, please take a screenshot" + loException.Message + System.Environment.NewLine +
                                                "Please login again.If you are working with nephrite, Please logout then login again -> LDCORE." + MethodBase.GetCurrentMethod().Name + "() at line no " + lnlinenumber.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "getreferral", lcSpName);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // This runs after every return, including the early ones, so callers must set a
                // new open gcConn before the next database call on this loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null; 
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }



        }

    }


}
