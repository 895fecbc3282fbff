/*
 * Builds and runs one Oracle query that lists cash-segment trades whose pay-in date falls in a
 * given range, with per-account pay-in totals and a prior ledger balance. An SQL fragment is
 * assembled first from the login context in loLdcommon to narrow rows by branch, sub-branch list
 * or a family, dealer or similar column. It is then spliced into a SELECT whose firm number is
 * bound three times. The method shares the connection and data adapter held on loLdcommon: it
 * expects an open connection, and it closes, disposes and nulls both on every exit. Results come
 * back as a DataTable, and status or error text is left in gcErrormessage, with null returned on
 * any failure.
 */
using System;
using System.Globalization;
using System.Data;
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;
using Ldcommon;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable 
    {
        /// <summary>
        /// Returns the filled table, or null when the connection is not open, the process is 32-bit
        /// on a 64-bit OS, or any exception occurs.
        /// </summary>
        public DataTable getFinEarlypayindetails(DateTime tdStartdate,DateTime tdEnddate,int tnAngleselection,Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try block so the catch block can pass the SQL built so far to
            // the error log; it is still empty if the failure happens before the query text is
            // assembled.
            string lcTsql = string.Empty;
            try
            {
                // The early return here still runs the finally block, so the connection is
                // disposed and nulled even though it was never used.
                if(loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "No connection to database";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused with a message; a 32-bit OS skips
                // this check.
                if(Environment.Is64BitOperatingSystem)
                {
                    if(!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "1-Run The Setup in 64 bit for porting Solution";
                        if(loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcBranchcodes = string.Empty;
                DataTable loDt = new DataTable();
                lcBranchcodes = string.Empty;
                OracleParameter loParam;
                // Branch filtering applies only when the branch id starts with "S"; otherwise
                // lcBranchcodes stays empty and the WHERE clause is just "1=1". An empty branch id
                // makes Substring throw, which lands in the catch block.
                if(loLdcommon.gcBranchid.Substring(0, 1) == "S")
                {
                    if(loLdcommon.gcBranchid != "HO")
                    {
                        if(loLdcommon.gnSubho == 1)
                        {
                            // Up to 75 entries, or any individual login, are listed inline; longer
                            // lists switch to the SUBBROKERS subquery below.
                            if(loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcBranchcodes = "AND C.BRANCHCODE IN (";
                                // The loop stops at the first blank entry after the current one
                                // and closes the list there. For ["A","B",""] the result is "AND
                                // C.BRANCHCODE IN ('A','B')": 'A' is followed by a comma, then 'B'
                                // sees a blank next entry, appends ")" and breaks.
                                for(int k = 0; k <= loLdcommon.gaSubbranchho.Length - 1; k ++)
                                {
                                    lcBranchcodes = lcBranchcodes + "'" + loLdcommon.gaSubbranchho[k] + "'" + "";
                                    if(k + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if(loLdcommon.gaSubbranchho[k + 1].Trim() != string.Empty)
                                        {
                                            lcBranchcodes += ",";
                                        }
                                        else
                                        {
                                            lcBranchcodes += ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Reached only for the last array element, so a list with
                                        // no blank entries is still closed.
                                        lcBranchcodes += ")";
                                    }
                                }
                                if(loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    // Seeding with "1=0" lets every code be added as " OR ..."
                                    // without a special case for the first. The closing ")" is
                                    // appended right after the IN list with no space before "AND".
                                    lcBranchcodes += "AND (1=0";
                                    for(int k = 0; k <= loLdcommon.gaSubbranchcode.Length - 1; k ++)
                                    {
                                        // Only one column is used per call, taken in this order:
                                        // family, subfamily, dealer, current dealer, team leader,
                                        // introducer, and relationship as the fallback. With the
                                        // family filter and codes ["F1","F2",""], the fragment
                                        // becomes "AND (1=0 OR c.FAMILY = 'F1'  OR c.FAMILY =
                                        // 'F2')".
                                        if(loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.FAMILY = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else if(loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.SUBFAMILY = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else if(loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.DEALER = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else if(loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.CUSTDEALER = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else if(loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.TEAMLEADER = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else if(loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.INTRODUCER = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        else
                                        {
                                            lcBranchcodes = lcBranchcodes + " OR c.RELATIONSHIP = '" + loLdcommon.gaSubbranchcode[k] + "'";
                                        }
                                        if(k + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if(loLdcommon.gaSubbranchcode[k + 1].Trim() != string.Empty)
                                            {
                                                lcBranchcodes += " ";
                                            }
                                            else
                                            {
                                                lcBranchcodes += ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBranchcodes += ")";
                                        }
                                    }
                                }
                            } 
                            else
                            {
                                // Selects the branch codes of every sub-broker whose FIRMNUMBER
                                // equals either the firm number or the user id.
                                lcBranchcodes = "AND  C.branchcode in (SELECT A.SCODE FROM SUBBROKERS A  WHERE  A.FIRMNUMBER in (";
                                lcBranchcodes = lcBranchcodes + "'" + loLdcommon.gcFirmnumber + "','" + loLdcommon.gcUserid + "'";
                                lcBranchcodes += ")) ";
                            }
                        }
                        else
                        {
                            // When gnSubho is not 1, the filter is the single branch code.
                            lcBranchcodes = ("AND C.BRANCHCODE ='" + loLdcommon.gcBranchcode + "'");
                        }
                    }
                }
                lcTsql = string.Empty;
                lcTsql += "SELECT ";
                lcTsql += "CASE ";
                // For exchange code '2' the whole trimmed account number is shown; otherwise only
                // the last seven characters are kept. For a 10-character account, SUBSTR starts at
                // position 10-6 = 4 and returns positions 4 to 10.
                lcTsql += "WHEN A.EXCHANGECODE= '2' THEN  TRIM(A.TRADEACCNO)  ";
                lcTsql += "ELSE SUBSTR(A.TRADEACCNO, (LENGTH(TRIM(A.TRADEACCNO))-6))  ";
                lcTsql += "END AS TRADEACCNO , ";
                lcTsql += "A.NETSETTVAL + A.DELIVERYCHGS TOTSHAREVALUECASH, ";
                // A correlated subquery sums the ledger balances for bill type 2 and the fixed
                // account code, up to the trade date of each row. NVL turns "no ledger rows" into
                // 0 rather than null.
                lcTsql += "NVL((SELECT SUM(LEDGERBALANCE) FROM LEDGER WHERE BILLTYPE=2 AND ";
                lcTsql += "TRADEACCNO=A.TRADEACCNO AND ACCOUNTCODE='0000000144' AND CTRADEDATE<=A.TRADEDATE AND FIRMNUMBER= :1),0) AS PREVBAL, ";
                lcTsql += "NVL(ROUND((SUM(A.NETOBLIGATION+NVL(A.DELIVERYINCMLPUR,0))),2),0) PAYINAMT , ";
                lcTsql += "NVL(ROUND((SUM(A.NETSETTVAL+A.DELIVERYCHGS)),2),0) TOTALPAYINAMT, ";
                lcTsql += "TO_DATE(A.PAYIN,'YYYY-MM-DD')  VALDATE, ";
                lcTsql += "B.BRANCHCODE, B.NAME ";
                lcTsql += "FROM ";
                lcTsql += "(";
                lcTsql += "SELECT ";
                lcTsql += "NSECASHTRADECONF.EXCHANGECODE,  NSECASHTRADECONF.NETSETTVAL,NSECASHTRADECONF.DELIVERYCHGS,";
                lcTsql += "NSECASHTRADECONF.TRADEACCNO, NSECASHTRADECONF.NETOBLIGATION,NSECASHTRADECONF.PAYIN, ";
                lcTsql += "NSECASHTRADECONF.TRADEDATE,NVL(SUM(NSECASHTRADECONF.TOTALCHARGES),0) DELIVERYINCMLPUR  ";
                lcTsql += "FROM ";
                // The CONF row is matched on rate, firm, net number and contract. The name type
                // must either be equal, or be a CONF 'SETT' row with NAME6 'I' against a
                // non-'SETT' info row, or the info row must be 'AUCT'.
                lcTsql += "NSECASHTRADEINFO LEFT OUTER JOIN NSECASHTRADECONF ON ";
                lcTsql += "NSECASHTRADEINFO.MARKERATE = NSECASHTRADECONF.MARKERATE  AND ";
                lcTsql += "(NSECASHTRADEINFO.NAMETYPE=NSECASHTRADECONF.NAMETYPE  OR   (NSECASHTRADECONF.NAMETYPE = 'SETT' AND   ";
                lcTsql += "NSECASHTRADEINFO.NAMETYPE <> 'SETT'  AND   NSECASHTRADECONF.NAME6 ='I') OR ";
                lcTsql += "(NSECASHTRADEINFO.NAMETYPE='AUCT')) AND NSECASHTRADEINFO.FIRMNUMBER = NSECASHTRADECONF.FIRMNUMBER AND ";
                lcTsql += "NSECASHTRADEINFO.NETNUMBER = NSECASHTRADECONF.NETNUMBER AND NSECASHTRADEINFO.CONTRACTNO = NSECASHTRADECONF.CONTRACTNO ";
                lcTsql += "WHERE  NSECASHTRADECONF.FIRMNUMBER = :2  ";
                lcTsql += "AND CLEARINGBANK IS NOT NULL   AND NSECASHTRADECONF.DELETED = 'N' ";
                lcTsql += "AND NSECASHTRADEINFO.DELETED = 'N' AND NSECASHTRADECONF.ISDATE = '00010101' ";
                lcTsql += "AND NSECASHTRADECONF.AMENDFLAG = 'N'  AND CASE  WHEN NSECASHTRADECONF.DELETED = 'N' ";
                lcTsql += "AND NSECASHTRADECONF.AMENDFLAG <> 'A' AND NSECASHTRADECONF.MARKETTYPE IN ('N','D') ";
                lcTsql += "AND NSECASHTRADECONF.SETTLEMENT NOT IN ('N','Z') THEN 1  ELSE 0  END = 1  ";
                // to_date is given no format mask, so the text produced by the StringTable format
                // must match the session's default date format. BETWEEN includes both ends of the
                // range.
                lcTsql = lcTsql + "AND  NSECASHTRADECONF.PAYIN between to_date('" + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + "') ";
                lcTsql = lcTsql + "and to_date('" + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + "') ";
                lcTsql += "GROUP BY ";
                lcTsql += "NSECASHTRADECONF.EXCHANGECODE, ";
                lcTsql += "NSECASHTRADECONF.TRADEDATE, NSECASHTRADECONF.NETSETTVAL, NSECASHTRADECONF.DELIVERYCHGS,NSECASHTRADECONF.NAMECODE, ";
                lcTsql += "NSECASHTRADECONF.TRADEACCNO, NSECASHTRADECONF.PAYIN, NSECASHTRADECONF.NMANUAL, NSECASHTRADECONF.NETOBLIGATION ";
                lcTsql += ") A ";
                lcTsql += "LEFT JOIN ";
                lcTsql += "(SELECT A.FIRMNUMBER, A.BRANCHCODE, A.SCODE, A.NAME, A.TRADEACCNO, A.FAMILY, A.SUBFAMILY,A.RELATIONSHIP,A.DEALER, ";
                lcTsql += "A.INTRODUCER, A.CLEARINGBANK, A.TEAMLEADER, A.SEBICODE, A.MOBILE FROM SCRIPMASTER A WHERE  ";
                // C carries the columns used by the filter fragment, such as FAMILY and DEALER. It
                // must expose every column the fragment names, or the query fails at execution.
                lcTsql += "A.FIRMNUMBER=:5) C ";
                lcTsql += "ON C.TRADEACCNO = A.TRADEACCNO LEFT JOIN SUBBROKERS B ON B.SCODE = C.SCODE  ";
                // lcBranchcodes is inserted as raw SQL text and must start with "AND" or be empty.
                lcTsql += "WHERE 1=1 " + lcBranchcodes + " ";
                lcTsql += "GROUP BY ";
                lcTsql += "A.TRADEACCNO,   A.NETSETTVAL,A.DELIVERYCHGS,   TRADEDATE,   A.PAYIN,   B.BRANCHCODE,   B.NAME,A.EXCHANGECODE ";
                lcTsql += "ORDER BY ";
                lcTsql += "TRADEACCNO ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcTsql, loLdcommon.gcConn);
                // ODP.NET binds parameters by position unless BindByName is set, so these three
                // fill :1, :2 and :5 in the order they are added, whatever their names. All three
                // carry the same firm number.
                loParam = new OracleParameter("firmnumber", OracleDbType.Char, 10);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParam).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber2", OracleDbType.Char, 10)).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber5", OracleDbType.Char, 10)).Value = loLdcommon.gcFirmnumber;
                loLdcommon.moDataadapter.Fill(loDt);
                // gcErrormessage doubles as a status field and holds the row count on success.
                loLdcommon.gcErrormessage = "Fetched " + loDt.Rows.Count.ToString();
                if(loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcTsql = null;
                return loDt;
            }
            catch(Exception ex)
            {
                string lcErrorplace = string.Empty;
                // The stack trace is searched for a slash or backslash followed by a source file
                // name. Text from six characters past the match onward is kept as the failure
                // location, so a match at index 40 yields the substring from index 46. A match at
                // index 0 leaves the location empty.
                if(System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"[\\/]\w+.cs"))
                {
                    if(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"[\\/]\w+.cs").Index > 0)
                    {
                        lcErrorplace = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"[\\/]\w+.cs").Index + 6);
                    }
                }
                loLdcommon.gcErrormessage = string.Concat("Error: ", ex.Message, Environment.NewLine, "Caller is on ", MethodBase.GetCurrentMethod().Name, " Service", " Place : ", lcErrorplace);
                // The log entry records the stack trace, the composed message, the firm number and
                // the SQL text built before the failure.
                loLdcommon.WriteToErrorLog(StringTable.GetString(360291), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcTsql);
                if(loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return path, including the early ones. On each path it leaves
                // moDataadapter and gcConn null, so the caller must assign a fresh connection
                // before the next call.
                if(loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // No null check is made here, so gcConn is assumed non-null on entry.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
