/*
 * Loads customer account rows into a DataTable for a date range, pairing each TBL_DATES entry in
 * that range with its customer's details and the cash and gold interest detail for its user and
 * plan. The single method checks the shared ldclasslibrary's connection and the process bitness,
 * builds an optional SQL filter from that object's branch arrays and filter flags, and appends the
 * filter to a fixed SELECT. It then fills the table through an adapter stored on the same object.
 * Results and failures both come back through that object: the row count or an error text goes
 * into gcErrormessage, and null is returned on failure. The connection and adapter are disposed
 * and cleared on every exit, so each call needs a freshly opened connection.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;


namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on a closed connection, on a 32-bit process under 64-bit Windows, or on any
        /// exception. Otherwise it returns one row per TBL_DATES entry whose customer belongs to
        /// the firm and whose date falls between the two bounds, ordered by that date.
        /// </summary>
        public DataTable getPaymentstopdetails(DateTime tdStartdate, DateTime tdEnddate,int tnAngleselection,ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch can pass the SQL built so far to the error
            // log. It is still empty if the failure happens before the query text is assembled.
            string lcSqlstring = string.Empty;
            try
            {
                // The caller must open gcConn beforehand, because this method never opens it.
                // Returning here still runs the finally block, which disposes the connection and
                // sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "B2B Server is busy.Please try again after sometime.¥" +
                    "COD_ERROR¤ERRORDET$B2B Server is busy.Please try again after sometime";
                    return null;
                }
                // On 64-bit Windows a 32-bit process is refused before any query runs. On a 32-bit
                // OS this check is skipped entirely.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "The Process is not running in Win64.Please recompile your exe in platform x64 by changing the properties under Manage-Configuration manager¥" +
                  "COD_ERROR¤ERRORDET$The Process is not running in Win64.Please recompile your exe in platform x64 by changing the properties under Manage-Configuration manager";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcBrcond = string.Empty;
                DataTable loGridtbl = new DataTable();
                lcBrcond = string.Empty;
                // Filtering applies only to branch ids that start with "D" and are not "DDD".
                // Every other id, including "DDD", leaves lcBrcond empty, so the result covers
                // every customer of the firm in the range. An empty gcBranchid makes Substring
                // throw, and the catch turns that into a null result.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "D")
                {

                    if (loLdcommon.gcBranchid != "DDD")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int I = 0;
                            // Builds an IN list from gaSubbranchho that stops at the first blank
                            // entry after the first one. Example: {"B1","B2",""} adds 'B1' at I=0,
                            // then a comma because "B2" is non-blank. At I=1 it adds 'B2', then
                            // ")" and breaks because the next entry is blank. The result is AND
                            // COD_BRCODE IN ('B1','B2'). Reaching the last element also closes the
                            // list, without a break.
                            lcBrcond = "AND COD_BRCODE IN (";
                            for (I = 0; I <= loLdcommon.gaSubbranchho.Length - 1; I++)
                            {
                                lcBrcond = lcBrcond + "'" + loLdcommon.gaSubbranchho[I] + "'";

                                if (I + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[I + 1].Trim() != string.Empty)
                                    {
                                        lcBrcond += ",";
                                    }
                                    else
                                    {
                                        lcBrcond += ")";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBrcond += ")";
                                }
                            }
                            // When any filter flag is 1, adds a second group over gaSubbranchcode,
                            // with its entries joined by OR. One column is used for every entry.
                            // It is chosen by the first flag set, in this order: family,
                            // sub-family, dealer, current dealer, team leader, introducer. When
                            // only the relationship flag is set, the else branch compares
                            // COD_SUPERVISEREMPID. Example: the family flag with {"F1","F2"} gives
                            // AND (COD_FAMILY='F1' OR COD_FAMILY='F2').
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                I = 0;
                                lcBrcond += "AND (";
                                for (I = 0; I <= loLdcommon.gaSubbranchcode.Length - 1; I++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_FAMILY='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_BRANCH_CODE='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_SBDEALERCD='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_DEALERBRANCHCODE='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_TEAMEMPID='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBrcond = lcBrcond + "COD_INTRODUCERACCTNO='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    else
                                    {
                                        lcBrcond = lcBrcond + "COD_SUPERVISEREMPID='" + loLdcommon.gaSubbranchcode[I] + "'";
                                    }
                                    // Same termination rule as the branch list: a blank next entry
                                    // closes the group early with ")" and ends the loop.
                                    if (I + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[I + 1].Trim() != string.Empty)
                                        {
                                            lcBrcond += " OR ";
                                        }
                                        else
                                        {
                                            lcBrcond += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBrcond += ")";
                                    }
                                }
                            }

                        }
                        else
                        {
                            // When gnSubho is not 1, the rows narrow to customers whose dealer
                            // code equals gcBranchcode, through a subquery on the same table.
                            lcBrcond = "AND TBL_CUSTOMERDTL.COD_CUSTOMERID IN ( SELECT COD_CUSTOMERID FROM TBL_CUSTOMERDTL WHERE COD_SBDEALERCD='" + loLdcommon.gcBranchcode + "')";
                        }
                    }

                }
                // Only some columns are table-qualified. Every unqualified name must exist in just
                // one of the joined tables, otherwise Oracle rejects the query as ambiguous.
                lcSqlstring = string.Empty;
                lcSqlstring += "SELECT TBL_CUSTOMERDTL.COD_CUSTOMERID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_RELATIONSHIPCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_LOANCATGCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_BRANCH_CODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_DEALERBRANCHCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_SBDEALERCD ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_FIRMNUMBER ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_BRCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CHQUEEXISTNO ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_COMPGRPCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_SUPERVISEREMPID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.FLG_STATUSTYPE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_DEPARTEDEMPID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSUALEMPID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.FLG_CUSTACTIVE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSTOMERIDREF ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_ACCTNOREF ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_BBCUSTCD ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_BBMEMBERCD ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSTREFMEMBCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_INTRODUCERACCTNO ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_FAMILY ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_MAJCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_NMEMSTATUSCODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_SECTOR ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_TEAMEMPID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CHITTYLAGREEMENT ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_AGENTID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_MATURITYPAYMODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSTPAYGROUP ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_GHOAREACODE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSTAREA ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_EMPGRPID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_KALITYPE ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_KATHABOOKID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_KATHACATGID ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CROSSGHONO ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CROSSTICKNO ";
                lcSqlstring +=  ",TBL_CUSTOMERDTL.COD_CUSTOMERTYPE ";
                lcSqlstring += ",TBL_CUSTOMERDTL.FLG_ISEDITED ";
                lcSqlstring +=   ",FLG_EXTERNALCUST ";
                lcSqlstring +=   ",FLG_REFLEVEL ";
                lcSqlstring +=   ",FLG_APPROWARDFROMBRANCH ";
                lcSqlstring +=   ",FLG_CASHPAYGENCODE ";
                lcSqlstring +=   ",NUM_APPLNUMBER ";
                lcSqlstring +=   ",FLG_APPROVEDSTAT ";
                lcSqlstring +=   ",FLG_TRASACTIONFROM ";
                lcSqlstring +=   ",COD_HMSHUMCODE ";
                lcSqlstring +=   ",FLG_HMSHUMFLG ";
                lcSqlstring +=   ",FLG_ISDEFERRED ";
                lcSqlstring += ",TBL_CUSTOMERDTL.FLG_CUSTAGREE ";
                lcSqlstring +=   ",DAT_AGRMNTNO ";
                lcSqlstring +=   ",DAT_DEFERREDTOPAYDATE ";
                lcSqlstring +=   ",DAT_KATHASTARTMONTH ";
                lcSqlstring +=   ",DAT_NDEMANDDATE ";
                lcSqlstring +=   ",FLG_EXTCHANGEFLG ";
                lcSqlstring +=   ",NUM_KATHALASTCONTRIBNO ";
                lcSqlstring +=   ",NUM_SUSPENDEDPERIOD ";
                lcSqlstring +=   ",TBL_CUSTOMERDTL.COD_SCHEMEGROUP ";
                // Each scalar subquery must return at most one row per customer, otherwise Oracle
                // raises an error that ends in the catch. When there is no match, the column is
                // NULL.
                lcSqlstring += ",(SELECT TBL_DEALERMST.NAM_DEALERNAME FROM TBL_DEALERMST WHERE TBL_DEALERMST.COD_SBDEALERCD=TBL_CUSTOMERDTL.COD_SBDEALERCD) AS NAM_DEALERNAME ";
                lcSqlstring += ",(SELECT TBL_MISMST.COD_LOOSEDESC FROM TBL_MISMST WHERE TBL_MISMST.COD_LOOSECODE=TBL_CUSTOMERDTL.COD_CHITTYLAGREEMENT) AS COD_CHITTYLAGREEMENT_DESC ";
                // nvl maps a null mail flag to '~', so only address rows flagged exactly '1'
                // supply the upper-cased customer name.
                lcSqlstring += ",(SELECT UPPER(TBL_ADDRESS.NAM_CUSTOMERNAME) FROM TBL_ADDRESS WHERE TBL_ADDRESS.COD_CUSTOMERID=TBL_CUSTOMERDTL.COD_CUSTOMERID AND nvl(TBL_ADDRESS.FLG_MAILFLG,'~')='1') AS NAM_CUSTOMERNAME ";
                lcSqlstring +=  ",DT.dat_datevalue as DAT_TDATE ";
                lcSqlstring +=  ",DAT_OPENDATE ";
                lcSqlstring +=  ",DAT_AUCTION ";
                lcSqlstring +=  ",DAT_AWARDED ";
                lcSqlstring +=  ",DAT_AGRMNTNO ";
                lcSqlstring +=  ",DAT_INITLDEPOSIT ";
                lcSqlstring +=  ",DAT_DEFERREDTOPAYDATE ";
                lcSqlstring +=  ",DAT_DEMAND ";
                lcSqlstring +=  ",DAT_KATHASTARTMONTH ";
                lcSqlstring +=  ",DAT_NDEMANDDATE ";
                lcSqlstring +=  ",DAT_PREVCLOSEDATE ";
                lcSqlstring +=  ",DAT_MATURITYDATE ";
                lcSqlstring +=  ",DAT_LASTPAYMENT ";
                lcSqlstring +=  ",NUM_TOTALCUSTREFERRED ";
                lcSqlstring +=  ",NUM_TOTALDEBTORREFERRED ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTREMAIN ";
                lcSqlstring +=  ",NUM_CHITTYLAMT ";
                lcSqlstring +=  ",NUM_COMMISSION ";
                lcSqlstring +=  ",NUM_BRANCHCOMMISSION ";
                lcSqlstring +=  ",NUM_NETVALUE ";
                lcSqlstring +=  ",NUM_PCVALUE ";
                lcSqlstring +=  ",NUM_AMTPAIDESTD ";
                lcSqlstring +=  ",NUM_AMTPAIDSTD ";
                lcSqlstring +=  ",NUM_AMTRECEIPTEDSTD ";
                lcSqlstring +=  ",NUM_AMTRECEIPTEDESTD ";
                lcSqlstring +=  ",NUM_ESTDAMT ";
                lcSqlstring +=  ",NUM_INSTALLMENTAMT ";
                lcSqlstring +=  ",NUM_INMTYPAID ";
                lcSqlstring +=  ",NUM_DIVIDENDPIG ";
                lcSqlstring +=  ",NUM_DIVIDMPIG ";
                lcSqlstring +=  ",NUM_REBATEPIG ";
                lcSqlstring +=  ",NUM_REFUNDAMT ";
                lcSqlstring +=  ",NUM_REBATEREFUNDED ";
                lcSqlstring +=  ",NUM_RETURNPAY ";
                lcSqlstring +=  ",NUM_PENDINGPAY ";
                lcSqlstring +=  ",NUM_INTPIG ";
                lcSqlstring +=  ",NUM_PBONUS ";
                lcSqlstring +=  ",NUM_MPBONUS ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTPAID ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTRCVD ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTREMAIN ";
                lcSqlstring +=  ",NUM_PREDPAIDAMT ";
                lcSqlstring +=  ",NUM_FINEAMT ";
                lcSqlstring +=  ",NUM_DIVIDAMT ";
                lcSqlstring +=  ",NUM_EXCESSINT ";
                lcSqlstring +=  ",DT.NUM_PLANID ";
                lcSqlstring +=  ",NUM_TOTALAMT ";
                lcSqlstring +=  ",NUM_INITIALDEPOSIT ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTTOTAL ";
                lcSqlstring +=  ",NUM_AMTRECEIVED ";
                lcSqlstring +=  ",NUM_BONUSAMT ";
                lcSqlstring +=  ",NUM_DIVIDAMTPAYSTOP ";
                lcSqlstring +=  ",NUM_EXTCHARGES ";
                lcSqlstring +=  ",NUM_GRACEPERIOD ";
                lcSqlstring +=  ",NUM_GROUPREFNO ";
                lcSqlstring +=  ",NUM_INTEREST ";
                lcSqlstring +=  ",NUM_INTAMTPAIDTILLDATE ";
                lcSqlstring +=  ",NUM_INTERESTBALANCE ";
                lcSqlstring +=  ",NUM_KATHALASTCONTRIBNO ";
                lcSqlstring +=  ",NUM_KATHATOTALCONTRIBAMT ";
                lcSqlstring +=  ",NUM_KATIACOMMISSION ";
                lcSqlstring +=  ",NUM_NOOFINSTALLMNTMISSED ";
                lcSqlstring +=  ",NUM_PAYDEPOSITINT ";
                lcSqlstring +=  ",NUM_SUSPENDEDPERIOD ";
                lcSqlstring +=  ",NUM_NETWORTH ";
                lcSqlstring +=  ",NUM_TPP ";
                lcSqlstring +=  ",NUM_RESERVED ";
                lcSqlstring += ",TBL_INTERESTDTL.PLANCASH AS array_cash";
                lcSqlstring += ",TBL_INTERESTDTL.PLANGOLD AS array_gold";
                lcSqlstring += ",TBL_USERMST.COD_USERID ";
                lcSqlstring += ",TBL_USERMST.COD_USERGROUP ";
                lcSqlstring += ",DAT_PAIDDATE,NUM_MATUREPAYAMT,BYTEA_WINPHOTO,FLG_AGRMNTCHANGED FROM TBL_CUSTOMERDTL ";
                // TBL_CUSTOMERDTL and TBL_DATES are comma-joined, with the pairing condition in
                // the WHERE clause. The LEFT OUTER JOINs attach to DT, so a dated row with no
                // matching user or interest record is kept, with nulls in those columns.
                lcSqlstring +=  ",TBL_DATES DT ";
                lcSqlstring +=  "LEFT OUTER JOIN TBL_USERMST ON DT.COD_USERID=TBL_USERMST.COD_USERID ";
                lcSqlstring +=  "LEFT OUTER JOIN TBL_INTERESTDTL ON DT.COD_USERID=TBL_INTERESTDTL.COD_USERID AND DT.NUM_PLANID=TBL_INTERESTDTL.NUM_PLANID ";
                // A null gcFirmnumber is bound as DBNull. Because an equality test against NULL is
                // never true, the query then returns no rows.
                lcSqlstring +=  "WHERE TBL_CUSTOMERDTL.COD_FIRMNUMBER=:FIRMNUMBER ";
                // Both bounds are inclusive and bound as midnight of their day. If DAT_DATEVALUE
                // carries a time of day, entries later than midnight on the end date fall outside
                // the range.
                lcSqlstring +=  "AND DT.DAT_DATEVALUE>=:STARTDATE ";
                lcSqlstring +=  "AND DT.DAT_DATEVALUE<=:ENDDATE ";
                lcSqlstring +=  "AND TBL_CUSTOMERDTL.COD_CUSTOMERID=DT.COD_CUSTOMERID ";
                // lcBrcond is either empty or begins with AND, so it slots between the WHERE
                // conditions and the ORDER BY.
                lcSqlstring += lcBrcond + " ";
                lcSqlstring +=  "ORDER BY DT.dat_datevalue ";

                OracleCommand loSelectcommand = new OracleCommand(lcSqlstring, loLdcommon.gcConn);
                // ODP.NET binds parameters by position unless BindByName is set. These Add calls
                // must therefore stay in the order the placeholders appear: FIRMNUMBER, STARTDATE,
                // ENDDATE.
                loSelectcommand.Parameters.Add("FIRMNUMBER", OracleDbType.Varchar2).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                loSelectcommand.Parameters.Add("STARTDATE", OracleDbType.Date).Value = tdStartdate.Date;
                loSelectcommand.Parameters.Add("ENDDATE", OracleDbType.Date).Value = tdEnddate.Date;
                // The adapter is kept on the shared object rather than in a local, and the finally
                // block disposes it.
                loLdcommon.moDataadapter = new OracleDataAdapter(loSelectcommand);
                loLdcommon.moDataadapter.Fill(loGridtbl);
                // On success gcErrormessage holds the row count rather than an error, for example
                // "SQL Query :42" for 42 rows. Callers tell success from failure by the non-null
                // return value.
                loLdcommon.gcErrormessage = "SQL Query :" + loGridtbl.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlstring = null;
                return loGridtbl;
            }
            catch (Exception loGenEx)
            {
                // Extracts the part of the stack trace after its first " in " for the message. It
                // stays empty when the trace has no " in " or the match sits at its very start.
                string lcStacktrace = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loGenEx.StackTrace, " in "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loGenEx.StackTrace, " in ").Index > 0)
                    {
                        // Starts six characters past the match index: the four characters of " in
                        // " plus two more.
                        lcStacktrace = loGenEx.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loGenEx.StackTrace, " in ").Index + 6);
                    }
                }
                // Replaces the message with the exception text, this method's name from reflection
                // and the extracted stack-trace tail, each on its own line.
                loLdcommon.gcErrormessage = "FUN_ERROR :" + loGenEx.Message + Environment.NewLine + "Calling Function:" + System.Reflection.MethodInfo.GetCurrentMethod().Name + Environment.NewLine + "On Page:" + lcStacktrace;
                // Logs the SQL text built so far together with the firm number and the full stack
                // trace, so the failing query can be inspected.
                loLdcommon.WriteToErrorLog("B2B->genericfunctions.dll->public DataTable getPaymentstopdetails", loGenEx.StackTrace, loLdcommon.gcErrormessage
                    , loLdcommon.gcFirmnumber, "getPaymentstopdetails()", lcSqlstring);
                // Closing here is followed by disposal in the finally block, so the connection is
                // released whether the failure came from the query or earlier.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return path, including the early busy and bitness returns. It
                // leaves moDataadapter null on the shared object.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null even after success. A caller reusing the same
                // ldclasslibrary must assign a new, opened connection before calling any method
                // that reads gcConn.
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }

    }
}
