/*
 * Builds and runs one Oracle query that lists clients whose income declarations have expired, or
 * will expire within a given number of days of a transaction date, and returns the rows as a
 * DataTable, or null when a check or the query fails. The caller's ldclasslibrary object supplies
 * the open connection, the firm number and the user's branch scope, and receives the row count or
 * error text in gcErrormessage. Branch scope becomes text filters spliced into the family, dealer
 * and expiry parts of the query. The caller's branch code, region and zone selections are added to
 * the final select as bound parameters. On every path the finally block disposes the connection
 * and data adapter and sets them to null on loLdcommon, so each call needs a newly opened
 * connection.
 */
using System;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;


    namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// A zero in tnEntirebranch, tnEntireregion or tnEntirezone restricts the result to the
        /// matching comma list; any other value leaves that level unfiltered. tnTotaldays is the
        /// look-ahead window in days after tdTransactiondate. A nonzero tnIncludepreviousyear also
        /// takes expiry dates from INCOMEDETAILS_HIST when finding each client's latest expiry.
        /// </summary>
        public System.Data.DataTable getIncomedtexprydetails(DateTime tdTransactiondate,
            int tnAngleselection,
            Ldcommon.ldclasslibrary loLdcommon,
            int tnEntirebranch,
            string tcBranchfilter,
            int tnEntireregion,
            string tcRegionfilter,
            int tnEntirezone,
            string tcZonefilter,
            int tnTotaldays,
            int tnIncludepreviousyear
            )

        {

            // Declared outside the try so the catch block can pass the query text built so far to
            // the error log.
            string lcsql = System.String.Empty;
            
            try
            {
                // The query runs on loLdcommon.gcConn as given and never opens it, so the caller
                // must open it first; the finally block still disposes it after this early return.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                        loLdcommon.gcErrormessage = "Connection Failed, Please Check Connection";

                        return null;
                }

                // Stops when a 64-bit OS runs this as a 32-bit process, closing the connection and
                // returning null with an explanatory message.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Please Execute the 64 bit version of application to get the Data";

                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }


                string lcBranchfilter = string.Empty;

                DataTable loExpirydetails = new DataTable();

                lcBranchfilter = string.Empty;

                // lcfamilyfilter restricts the FAM and FAMDTL parts and lcdealerfilter the DEAL
                // and DEALDTL parts; lcBranchfilter restricts EXPIRY and FAMCNT. All three stay
                // empty, so no branch restriction applies, unless gcBranchid starts with "*".
                string lcfamilyfilter = string.Empty;
                string lcdealerfilter = string.Empty;



                #region "Filters for Branch, Area Manager, RAM and Zonal"


                if (loLdcommon.gcBranchid.Substring(0, 1) == "*")
                {
                    if (loLdcommon.gcBranchid != "Headoffice")
                    {
                        // gnSubho == 1 builds an IN list from the sub-branch array; otherwise each
                        // filter is a single equality on gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;

                            // Each filter opens two parentheses, " AND ( branchname IN (", and
                            // both are closed together by the "))" appended when the list ends.
                            lcBranchfilter = " AND ( branchname IN (";
                            lcfamilyfilter = " AND ( branchname IN (";
                            lcdealerfilter = " AND ( branchname IN (";

                            // Entries are quoted and comma-joined until a blank entry or the end
                            // of the array. With gaSubbranchho = {"B1","B2",""}, i = 0 appends
                            // 'B1' and a comma because "B2" is not blank; i = 1 appends 'B2' and
                            // then "))" because the next entry is blank, and the loop breaks. The
                            // result is " AND ( branchname IN ('B1','B2'))".
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                lcfamilyfilter = lcfamilyfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                lcdealerfilter = lcdealerfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";

                                // The comma is added only when a following, non-blank entry
                                // exists. This keeps the list from ending in a comma.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter += ",";
                                        lcfamilyfilter += ",";
                                        lcdealerfilter += ",";

                                    }
                                    else
                                    {
                                        lcBranchfilter += "))";
                                        lcfamilyfilter += "))";
                                        lcdealerfilter += "))";

                                        break;
                                    }
                                }
                                else
                                {
                                    // The last element of the array closes the list when no blank
                                    // entry appeared before it.
                                    lcBranchfilter += "))";
                                    lcfamilyfilter += "))";
                                    lcdealerfilter += "))";
                                }
                            }

                            //adding Family filter
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                // The second IN list is appended only to lcBranchfilter, so it
                                // narrows EXPIRY and FAMCNT but not the FAM and DEAL parts. It
                                // uses the same close-on-blank-or-end rule over gaSubbranchcode.
                                lcBranchfilter += " AND ( branchname IN (";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }

                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else
                                    {
                                        lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }

                                    // The comma and closing logic mirror the first loop, so the
                                    // same trailing-blank example yields the same closed list.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += ",";
                                        }
                                        else
                                        {
                                            lcBranchfilter += "))";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBranchfilter += "))";
                                    }
                                }
                            }
                        }

                        else
                        {
                            // Each of the three filters compares gcBranchcode against a different
                            // column: BRANCHNAME, familyname or deal_branchname.
                            lcBranchfilter = "  AND   BRANCHNAME = '" + loLdcommon.gcBranchcode + "'";
                            lcfamilyfilter = " AND  familyname  =  '" + loLdcommon.gcBranchcode + "'";
                            lcdealerfilter = " AND  deal_branchname =  '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }


                string lcBranchcodefilter = string.Empty;
                // Collects the OracleParameter objects for the branch code, region and zone lists.
                // They are attached to the final select command before Fill.
                var laFilterparameters = new System.Collections.Generic.List<OracleParameter>();

                if (tnEntirebranch == 0)
                {
                    // The "[QUOTE]" marker is removed from the caller's list before BuildInList
                    // turns it into the IN (...) content. These filters are applied only in the
                    // outermost WHERE, after the expiry rows and counts are computed.
                    lcBranchcodefilter = "  AND BRANCHCODE IN (" + BuildInList(tcBranchfilter.Replace("[QUOTE]", ""), "brfilter", laFilterparameters) + ") ";
                }

                string lcregionfilter = string.Empty;

                if (tnEntireregion == 0)
                {
                    lcregionfilter = "  AND REGION IN (" + BuildInList(tcRegionfilter.Replace("[QUOTE]", ""), "rgfilter", laFilterparameters) + ") ";
                }

                string lczonefilter = string.Empty;

                if (tnEntirezone == 0)
                {
                    lczonefilter = " AND  ZONE IN (" + BuildInList(tcZonefilter.Replace("[QUOTE]", ""), "znfilter", laFilterparameters) + ") ";
                }


                #endregion


                string lcfamilysuffix = "";

                string lcdealersuffix = "";

                lcsql = "";
                lcsql += "";
                lcsql += "Select m.*  from gftempstorement m where 1=2";
                // The adapter is stored on loLdcommon. It is replaced by the main query's adapter
                // below, and the finally block disposes whichever one is stored last.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);

                DataTable loTempstore = new DataTable();
                loLdcommon.moDataadapter.Fill(loTempstore);

                // Drives the "AND 0 = ..." term in both history branches below: true gives "0 =
                // 0", which keeps the INCOMEDETAILS_HIST rows; false gives "0 = 1", which removes
                // that branch's rows.
                bool llTempstoreEmpty = loTempstore.Rows.Count == 0;

                lcsql = "";
                if (tnIncludepreviousyear == 0)
                {
                    // FAM finds each client's latest expiry among declarations dated on or before
                    // the transaction date, using the family-scope filter. HAVING keeps only
                    // clients whose latest expiry falls no later than transaction date +
                    // tnTotaldays.
                    lcsql += "WITH FAM AS (";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    // The date is formatted with the invariant culture, so the month abbreviation
                    // does not change with the machine's culture and matches the DD/MON/YYYY mask
                    // in TO_DATE.
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcfamilyfilter + lcfamilysuffix;
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE";
                    // Oracle date + number adds days. With tnTotaldays = 30, a client whose latest
                    // expiry is 12 days ahead is kept, and one 40 days ahead is dropped. Expiries
                    // in the past always pass.
                    lcsql = lcsql + " HAVING MAX(EXPIRYDATE) <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') + " + tnTotaldays + "), ";
                    // DEAL repeats FAM but applies the dealer-scope filter, so a client can appear
                    // in either CTE, in both, or in neither.
                    lcsql += "DEAL AS (";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcdealerfilter + lcdealersuffix;
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE";
                    lcsql = lcsql + " HAVING MAX(EXPIRYDATE) <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') + " + tnTotaldays + "), ";

                }
                else
                {
                    // With history included, the current and history tables are each grouped per
                    // client. The outer MAX then takes the later of the two expiry dates before
                    // HAVING applies the window.
                    lcsql += "WITH FAM AS (SELECT X.CLIENTCODE, MAX(X.EXPIRYDATE) AS EXPIRYDATE FROM (";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcfamilyfilter + lcfamilysuffix;
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE";
                    lcsql += " UNION ALL ";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS_HIST";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcfamilyfilter + lcfamilysuffix;
                    // This term sits before GROUP BY, so when it is false the history branch
                    // contributes no rows and only current-table expiries count.
                    lcsql = lcsql + " AND 0 = " + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE) X";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += " GROUP BY ";
                    lcsql += "X.CLIENTCODE";
                    lcsql = lcsql + " HAVING MAX(X.EXPIRYDATE) <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') + " + tnTotaldays + "), ";
                    // DEAL applies the same two-source maximum with the dealer-scope filter.
                    lcsql += "DEAL AS (SELECT X.CLIENTCODE, MAX(X.EXPIRYDATE) AS EXPIRYDATE FROM (";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcdealerfilter + lcdealersuffix;
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE";
                    lcsql += " UNION ALL ";
                    lcsql += "SELECT CLIENTCODE,";
                    lcsql += " MAX(EXPIRYDATE) AS EXPIRYDATE";
                    lcsql += " FROM INCOMEDETAILS_HIST";
                    lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                    lcsql = lcsql + " AND CLIENTCODE IS NOT NULL" + lcdealerfilter + lcdealersuffix;
                    lcsql = lcsql + " AND 0 = " + (llTempstoreEmpty ? 0 : 1).ToString();
                    lcsql += " GROUP BY ";
                    lcsql += "CLIENTCODE) X";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += " GROUP BY ";
                    lcsql += "X.CLIENTCODE";
                    lcsql = lcsql + " HAVING MAX(X.EXPIRYDATE) <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') + " + tnTotaldays + "), ";

                }

                // FAMDTL always reads both the current and history tables, whatever
                // tnIncludepreviousyear is. SELECT * across UNION ALL requires both tables to have
                // the same column order and types.
                lcsql += "FAMDTL AS (SELECT CLIENTCODE, FAMILYCODE, FAMILYNAME,";
                lcsql += " INCOMERANGE, INCOMEAMOUNT, DECLARATIONDATE,";
                // RN = 1 marks each client's most recent declaration, with a tie on declaration
                // date broken by the later expiry date. EXPIRY joins only that row.
                lcsql += " ROW_NUMBER() OVER (PARTITION BY CLIENTCODE ORDER BY DECLARATIONDATE DESC, EXPIRYDATE DESC) AS RN";
                lcsql += " FROM (SELECT * FROM INCOMEDETAILS UNION ALL SELECT * FROM INCOMEDETAILS_HIST) I";
                lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                lcsql += " AND CLIENTCODE IS NOT NULL";
                lcsql += "";
                lcsql = lcsql + "" + lcfamilyfilter + lcfamilysuffix;
                lcsql += "), DEALDTL AS (SELECT CLIENTCODE, DEALERCODE, DEAL_BRANCHNAME,";
                lcsql += " INCOMERANGE, INCOMEAMOUNT, DECLARATIONDATE,";
                lcsql += " ROW_NUMBER() OVER (PARTITION BY CLIENTCODE ORDER BY DECLARATIONDATE DESC, EXPIRYDATE DESC) AS RN";
                lcsql += " FROM (SELECT * FROM INCOMEDETAILS UNION ALL SELECT * FROM INCOMEDETAILS_HIST) I";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                lcsql = lcsql + " AND DECLARATIONDATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY')";
                lcsql += " AND CLIENTCODE IS NOT NULL";
                lcsql = lcsql + "" + lcdealerfilter + lcdealersuffix;
                // CL reads the client master for the firm. A null CLIENT_STATUS becomes 'A', so
                // such clients pass the <> 'C' test later instead of being removed by a comparison
                // with null.
                lcsql += "), CL AS (SELECT A.FIRMNUMBER, A.CLIENT_CODE, A.CLIENT_NAME, A.BRANCH_NUM,";
                lcsql += " A.FAMILY_CODE, A.DEALER_CODE, A.PAN_NO, A.MOBILE_NO, A.EMAIL_ID,";
                lcsql += " NVL(A.CLIENT_STATUS, 'A') AS CLIENT_STATUS";
                lcsql += " FROM CLIENT_MASTER A";
                lcsql += "";
                lcsql = lcsql + " WHERE A.FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                // BR renames BRANCH_NAME to BRANCHNAME. This is the column the unqualified
                // branchname in lcBranchfilter resolves to inside EXPIRY.
                lcsql += "), BR AS (SELECT BRANCH_CODE, BRANCH_NAME AS BRANCHNAME, REGION, ZONE";
                lcsql += " FROM BRANCH_HIERARCHY";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";
                // EXPIRY produces one row per client, combining the expiry date, the client
                // details, the branch hierarchy and the latest family or dealer declaration.
                lcsql += "), EXPIRY AS (SELECT A.FIRMNUMBER, B.BRANCHNAME, A.BRANCH_NUM AS BRANCHCODE, B.REGION, B.ZONE,";
                lcsql += " A.CLIENT_CODE AS CLIENTCODE, NVL(F.INCOMEAMOUNT, D.INCOMEAMOUNT) AS INCOMEAMOUNT, X.EXPIRYDATE,";
                lcsql += " A.CLIENT_NAME AS CLIENTNAME,";
                // The day difference decides the status. With tnTotaldays = 30, an expiry 12 days
                // ahead gives 12, which is EXPIRING; one 5 days past gives -5, which is EXPIRED.
                lcsql = lcsql + " CASE WHEN CAST(X.EXPIRYDATE AS DATE) - TO_DATE('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','DD/MON/YYYY') BETWEEN 0 AND " + tnTotaldays + " THEN 'EXPIRING' ELSE 'EXPIRED' END AS EXPIRYSTATUS";
                // Income fields prefer the latest family-scope declaration and fall back to the
                // dealer-scope one when no family row matched.
                lcsql += ", NVL(F.INCOMERANGE, D.INCOMERANGE) AS INCOMERANGE";
                lcsql += ", NVL(F.DECLARATIONDATE, D.DECLARATIONDATE) AS DECLARATIONDATE";
                lcsql += ", NVL(F.FAMILYCODE, A.FAMILY_CODE) AS FAMILYCODE, F.FAMILYNAME";
                // MAX makes the subquery return at most one name even if several 'FM' hierarchy
                // rows share the code. When none match, FAMILYDESC is null.
                lcsql += ", (SELECT MAX(H.HIERARCHY_NAME) FROM HIERARCHY_MASTER H";
                lcsql += " WHERE H.HIERARCHY_TYPE = 'FM'";
                lcsql += " AND H.HIERARCHY_CODE = NVL(F.FAMILYCODE, A.FAMILY_CODE)";
                lcsql = lcsql + " AND H.FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";

                lcsql += ") AS FAMILYDESC";
                lcsql += ", NVL(D.DEALERCODE, A.DEALER_CODE) AS DEALERCODE, D.DEAL_BRANCHNAME";
                // Both CTEs matching gives 'FAMILY AND DEALER', and only FAM matching gives
                // 'FAMILY'. Any other case is labelled 'DEALER', because X draws only on FAM and
                // DEAL.
                lcsql += ", CASE WHEN FM.CLIENTCODE IS NOT NULL AND DL.CLIENTCODE IS NOT NULL THEN 'FAMILY AND DEALER'";
                lcsql += " WHEN FM.CLIENTCODE IS NOT NULL THEN 'FAMILY' ELSE 'DEALER' END AS EXPIRYSOURCE";
                lcsql += ", A.PAN_NO AS PANNO, A.MOBILE_NO AS MOBILENO, A.EMAIL_ID AS EMAILID";
                // When a client appears in both FAM and DEAL, the later of the two expiry dates is
                // used.
                lcsql += " FROM (SELECT U.CLIENTCODE, MAX(U.EXPIRYDATE) AS EXPIRYDATE FROM (";
                lcsql += "SELECT CLIENTCODE, EXPIRYDATE FROM FAM UNION ALL SELECT CLIENTCODE, EXPIRYDATE FROM DEAL) U GROUP BY U.CLIENTCODE) X";

                // This is an inner join, so expiring client codes with no CL row for the firm are
                // dropped. The remaining joins are outer and only add columns.
                lcsql += " JOIN CL A ON A.CLIENT_CODE = X.CLIENTCODE";
                lcsql += " LEFT JOIN FAM FM ON FM.CLIENTCODE = X.CLIENTCODE";
                lcsql += " LEFT JOIN DEAL DL ON DL.CLIENTCODE = X.CLIENTCODE";
                lcsql += " LEFT JOIN FAMDTL F ON F.CLIENTCODE = X.CLIENTCODE AND F.RN = 1";
                lcsql += " LEFT JOIN DEALDTL D ON D.CLIENTCODE = X.CLIENTCODE AND D.RN = 1";
                // A client whose branch number has no BR row keeps a null BRANCHNAME, REGION and
                // ZONE, so any branch, region or zone IN filter excludes it.
                lcsql += " LEFT JOIN BR B ON B.BRANCH_CODE = A.BRANCH_NUM";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                // lcBranchfilter is spliced in here, so a sub-branch or branch-code scope limits
                // which clients reach FAMCNT, DEALCNT and the final select.
                lcsql = lcsql + " WHERE A.FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'" + lcBranchfilter;
                lcsql += " AND A.CLIENT_STATUS <> 'C'";
                // FAMCNT counts EXPIRY rows per family code. Rows with a null FAMILYCODE form one
                // group, but the later equality join never matches null, so those rows get
                // FAMILYCLIENTS 0 through NVL.
                lcsql += "), FAMCNT AS (SELECT FAMILYCODE, COUNT(*) AS FAMILYCLIENTS FROM EXPIRY";
                lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'" + lcBranchfilter;

                lcsql += " GROUP BY FAMILYCODE";
                // DEALCNT counts EXPIRY rows per dealer code and has no branch filter of its own.
                // It relies on EXPIRY's filtering.
                lcsql += "), DEALCNT AS (SELECT DEALERCODE, COUNT(*) AS DEALERCLIENTS FROM EXPIRY";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + " WHERE FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'";

                lcsql += " GROUP BY DEALERCODE";

                // The counts are computed before the branch code, region and zone filters in this
                // WHERE. A family's count can therefore include clients from branches the caller
                // did not select.
                lcsql += ") SELECT E.*, NVL(FC.FAMILYCLIENTS, 0) AS FAMILYCLIENTS, NVL(DC.DEALERCLIENTS, 0) AS DEALERCLIENTS";
                lcsql += " FROM EXPIRY E";
                lcsql += " LEFT JOIN FAMCNT FC ON FC.FAMILYCODE = E.FAMILYCODE";
                lcsql += " LEFT JOIN DEALCNT DC ON DC.DEALERCODE = E.DEALERCODE";
                lcsql = lcsql + " WHERE E.FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'" + lcBranchcodefilter + lcregionfilter + lczonefilter;
                // Rows come back grouped by branch name, then by expiry date, then by client code.
                lcsql += " ORDER BY E.BRANCHNAME, E.EXPIRYDATE, E.CLIENTCODE";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";

                lcsql += "";
                lcsql += "";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                // ODP.NET binds by position by default. By-name binding matches each collected
                // parameter to the placeholder of the same name, even though the three IN lists
                // were built separately.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laFilterparameters.ToArray());

                loLdcommon.moDataadapter.Fill(loExpirydetails);

                // The count is appended with no separator, so 12 rows gives "Total Rows Found12".
                loLdcommon.gcErrormessage = "Total Rows Found" + loExpirydetails.Rows.Count;

                // The connection is closed here and disposed again in finally, which also runs
                // after this return.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcsql = null;
                // loTempstore is emptied and disposed. loExpirydetails is returned and belongs to
                // the caller.
                loTempstore?.Rows?.Clear();
                loTempstore?.Dispose();

                return loExpirydetails;
            }
            catch (Exception loEx)
            {
                string lcLineno = string.Empty;

                // The line number is taken from the first ":line N" in the stack trace. It stays
                // empty when the trace carries no line information.
                if (Regex.IsMatch(loEx.StackTrace, "line"))
                {
                    if (Regex.Match(loEx.StackTrace, "line").Index > 0)
                    {
                        lcLineno = Regex.Match(loEx.StackTrace, @":line (\d+)").Groups[1].Value;
                    }
                }

                // The message combines the exception text, the method name from reflection and the
                // line number, each on its own line. Callers read it from gcErrormessage after a
                // null return.
                loLdcommon.gcErrormessage = "Message: " + loEx.Message + System.Environment.NewLine + "CLASS getIncomedtexprydetails, FUNCTION: " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + lcLineno;

                // lcsql holds the query text built up to the failure, so the log records the
                // statement that was being built or run.
                loLdcommon.WriteToErrorLog("/RENTEVIA_Server/DML_LIBRARIES/renteviaDML/genericserviceclass.cs", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcsql);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Null is the only failure signal. The caller must check for null and read
                // gcErrormessage, because no exception leaves this method.
                return null;
            }
            finally
            {
                // Runs after every return and after the catch. It leaves moDataadapter and gcConn
                // null on loLdcommon, so the next data call on that object must assign and open a
                // new connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1591
