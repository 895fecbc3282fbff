/*
 * Builds an Oracle turnover query for one firm and date range, runs it, and returns the rows as a
 * DataTable, with the shared ldclasslibrary object supplying the connection, the filter settings
 * and the status message. It first checks process bitness and that the connection is open, then
 * works out a branch-filter fragment from the branch id, sub-branch arrays and agent flags. That
 * fragment goes into the first of two select statements joined by UNION ALL; the tnAngleselection
 * value picks one of two nearly identical query texts. After the text is built, every "Position."
 * prefix is rewritten to "Xposition." and the query is filled through an adapter stored on the
 * shared object. A finally block disposes and clears both the adapter and the connection, so each
 * call needs a freshly opened connection on loLdcommon.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Text.RegularExpressions;
namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null when the bitness check fails, the connection is not
        /// open, or any exception occurs. In every case gcErrormessage carries a status text. A
        /// tnAngleselection of 2 adds ag_c_year = 'YTD' to the second union part; any other value
        /// leaves that part without a year condition, and the first part is the same in both cases.
        /// </summary>
        public DataTable ItTurnover(DateTime tdStartdate, DateTime tdEnddate, int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Set before the try so the catch block can pass whatever SQL has been built so far,
            // possibly still empty, to WriteToErrorLog.
            string lcSqlstring = System.String.Empty;

            try
            {
                // Operating System has to be 64-bit
                if (Environment.Is64BitOperatingSystem)
                {
                    // On a 64-bit operating system a 32-bit process stops here with null. Because
                    // the return is inside the try, the finally block still disposes the
                    // connection.
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "You are only allowed to do 32-Bit Processes";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                // The method never opens the connection itself; the caller must open it
                // beforehand. This early return also goes through finally, which disposes the
                // connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error Connecting To Server"; // [ErrorConOpening]
                    return null;
                }

                DataTable loDatatabletorecords = new DataTable();

                string lcBrcode = string.Empty;
                // The firm number is passed through EscapeSqlText once and reused in every firm
                // condition and in the branch subquery.
                string lcFirmnumber = EscapeSqlText(loLdcommon.gcFirmnumber);

                // Set Branch Filter from gaSubbranchho array
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    // Branch ids that do not start with "A", and the id "AGY" itself, leave
                    // lcBrcode empty, so the query gets no branch restriction. An empty gcBranchid
                    // makes Substring throw, and the catch block handles that.
                    if (loLdcommon.gcBranchid != "AGY")
                    {
                        // gnSubho == 1 builds a filter over several branches; any other value
                        // restricts the query to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCounter = 0;
                            // Set to the array 
                            if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
                            {
                                // An explicit IN list is used when the array has at most 75
                                // entries or the user is an individual login; larger arrays use
                                // the subquery form further down. The leading " and " lets the
                                // fragment be appended straight after another condition.
                                lcBrcode = " and BrCode  in ( ";
                                // Entries are quoted and separated by commas, and the list is
                                // closed at the first following entry that is blank after Trim, or
                                // after the last entry. For example, {"B1","B2",""} gives " and
                                // BrCode  in (  'B1' , 'B2' )". The list is only closed if the
                                // array holds at least one entry.
                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                                {
                                    lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchho[lnCounter]) + "' ";
                                    if (lnCounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcBrcode = lcBrcode + ",";
                                        }
                                        else
                                        {
                                            lcBrcode = lcBrcode + ")";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcBrcode = lcBrcode + ")";
                                    }
                                }

                                // add the agent value
                                if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1)
                                {
                                    // When any agent-type flag is 1, a second IN condition over
                                    // gaSubbranchcode is appended to the first one. Every flag
                                    // branch below appends the same quoted code, so which flag is
                                    // set does not change the text.
                                    lnCounter = 0;
                                    lcBrcode = lcBrcode + " and BrCode  in ( ";
                                    for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";

                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";

                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";

                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";

                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";
                                        }
                                        else
                                        {
                                            lcBrcode = lcBrcode + " '" + EscapeSqlText(loLdcommon.gaSubbranchcode[lnCounter]) + "' ";
                                        }
                                        // Same closing rule as the first list: a comma before a
                                        // non-blank next entry, and a ")" plus break before a
                                        // blank entry or after the last one.
                                        if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                            {
                                                lcBrcode = lcBrcode + ",";
                                            }
                                            else
                                            {
                                                lcBrcode = lcBrcode + ")";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            lcBrcode = lcBrcode + ")";
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // [modification for 1GB Includes the UserId and Firmid]
                                lcBrcode = " and brcode in (select brcode from xbranch where ";
                                // The subquery lets the database pick the branches through its own
                                // functions, using the firm number and the user id. Its column is
                                // spelled lowercase "brcode", so the later case-sensitive
                                // Replace("BrCode", ...) calls leave this form unchanged.
                                lcBrcode = lcBrcode + "brmain_subsano(Brcode,'" + lcFirmnumber + "')= 1 and brmain_useris_brmanager(brcode, '" + EscapeSqlText(loLdcommon.gcUserid) + "' ";
                                lcBrcode = lcBrcode + ") = 1) ";
                            }


                        }
                        else
                        {
                            // Set To the Dashboard Branch
                            lcBrcode = " and BrCode = '" + EscapeSqlText(loLdcommon.gcBranchcode) + "' ";
                        }
                    }
                }


                lcSqlstring = string.Empty;


                // YTD
                if (tnAngleselection == 2)
                {
                    // First union part. It reads raw Xposition amounts and applies the branch
                    // filter, the firm conditions and the tdStartdate..tdEnddate range on voucher,
                    // position and ledger dates. The literal '' and 0 columns make its column list
                    // match the second part, because UNION ALL pairs columns by position; a column
                    // added to one part must be added at the same position in the other.
                    lcSqlstring = lcSqlstring + " select brcode as vchtype , AdvM as VchNo , genco as BrId, '' as MCAdv , VVCode  , " + " '101' as VchCode ,'CPS' as CashBankTag , " + "'' as Vchnumber ,'' as MasterBrno, '' as userlogid, AGC_Customerid as customerid ,0 as productid, '' as customercode," + "'AGM_Sagentown' as Customertag, AGM_SagentOwn  as Maincustomerid, '' as Maincustomercode , '' as MaincustomerTag,  " + "'' as voucherdategroup, '' as customername , '' as productname , '' as productcategoryname,  " + "'' as productlocation, '' as productlocationname,  in_Genbrchrfn(Xbrm_Xbrid,'Brname','') , " + "'' as productLedgerName, '' as maincustomername , '' as Productgroup, '' as ProductSubgroup, " + "'' as Productledgername, '' as Maincustomerledgername, " + "IL_Creditamt as Cramt , IL_Creditamt as Dtamt ," + "xposition.POS_SALES_AMT as Salesamt , xposition.pos_purchase_amt as Purchaseamt , " + "xposition.pos_lockin_amt as Lockinamt, Xposition.pos_channelfund_amt as ChannelFundAmt,  xposition.pos_alm1_amt as alm1_amt ," + "xposition.pos_alm2_amt as alm2_Amt , xposition.pos_alm3_amt as alm3_amt  , " + "xposition.pos_lockin_lock_amt as Locklockinamt ," + "Xposition.pos_channelfund_lock_amt as ChannelFundLockamt , " + "xposition.pos_alm1_lock_amt as alm1_Lock_amt  , " + "xposition.pos_alm2_lock_amt as alm2_Lock_amt , xposition.pos_alm3_lock_amt as alm3_Lock_amt , " + "'' as LocationType , '' as VchCees , 'XSSales' as VoucherTag , '' as Productcode , '' as Productsubgroup," + "'' as maincustomerledgercode, 'IL_Creditamt' as IL_Creditamt , 'IL_Creditamt' as IL_Debitamt , '' as ORGCAdjective," + "'' as MBranchcode, '' as EBranchcode, '' as BACode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " from xssales, xgenco , Xposition, XVoucherSummary , Xvouchercode, ";
                    // The branch fragment is appended three times against different columns: here
                    // as Position.Brcode (later rewritten to Xposition.Brcode), after Sl_Loccode
                    // as BrCode unchanged, and as xg_combrcode.
                    lcSqlstring = lcSqlstring + " Xledgersub , xcustomers, Xagent Where Ag_Firmnumber = '" + lcFirmnumber + "' " + lcBrcode.Replace("BrCode", "Position.Brcode");
                    lcSqlstring = lcSqlstring + " and ag_c_year = 'YTD' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Slcode  = ag_cmpocode and Xledgersub.IL_Slmcode  = ag_cmpmocode and Xledgersub.IL_Ctlcode = ag_cmpgroupcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGC_firmnumber = il_firmnumber and POS_Firmnumber = agc_firmnumber and POS_Firmnumber = IL_firmnumber " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and POS_sicode = il_sicode and POS_X = IL_X " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.pos_refadvm = XG_advm and Position.pos_poscode = xg_poscode and Position.pos_refmcode = xg_mcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and substr(Position.pos_refsicode, 12, 1) = '1' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherno = Position.Pos_refadvm and XVoucherSummary.Branchcode = Position.Brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Vouchertag = Position.Pos_Postag and Xvouchercode.vchcode = Position.PoS_VchCode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Sl_Firmnumber = '" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and Sl_Loccode = 'AGY' " + lcBrcode;
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and xsv_activestatus like '%%' and xsv_vchcategory = '1' " + System.Environment.NewLine;
                    // Dates are formatted as day/month/year text with the time dropped, so the
                    // upper bound is midnight at the start of tdEnddate. The "/" in a .NET custom
                    // format becomes the current culture's date separator, so the text matches the
                    // 'dd/mm/yyyy' mask only where that separator is "/".
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherdate >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherdate <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and xsv_firmnumber = '" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and xg_combrcode = xbrm_brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and POS_REFPRSNCODE0 = in_subgencode " + lcBrcode.Replace("BrCode", "xg_combrcode");
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and Position.Pos_Date >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.Pos_Date <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    // Only rows whose major group code appears in the firm's configuration values
                    // for this keyword and category are kept. An empty configuration set therefore
                    // removes every row from this part.
                    lcSqlstring += " and POS_REFMAJORGROUPCODE0 in (select confvalues from xsysconfig1 where configkeyword  ='LEAVE TYPE' and configcategory = 'HR MASTERS' and Firmnumber = '" + lcFirmnumber + "') ";
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and Xledgersub.IL_Date >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Date <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;

                    // Not Job Generation vouchers
                    lcSqlstring = lcSqlstring + " union all" + System.Environment.NewLine;
                    // Second union part, joined to xsalesowners instead of Xagent and limited to
                    // customer types 1 to 3. Many of its amount columns are wrapped in
                    // isnull(...,0). Unlike the first part, it applies neither lcBrcode nor the
                    // tdStartdate/tdEnddate range.
                    lcSqlstring = lcSqlstring + " select brcode as vchtype , AdvM as VchNo , genco as BrId, '' as MCAdv , VVCode  , " + "'101' as VchCode ,'CPS' as CashBankTag , " + "'' as Vchnumber ,'' as MasterBrno, '' as userlogid, 0 as customerid," + "0 as productid, '' as customercode ,'AGM_SOwner' as Customertag,  " + "AGM_sOwn  as Maincustomerid, '' as Maincustomercode , '' as MaincustomerTag,  " + "'' as voucherdategroup, '' as customername , '' as productname , '' as productcategoryname," + "'' as productlocation, '' as productlocationname, in_Genbrchrfn(Xbrm_Xbrid,'Brname','') , '' as productLedgerName, " + "'' as maincustomername , '' as Productgroup, '' as ProductSubgroup, '' as Productledgername,  " + "'' as Maincustomerledgername, IL_Creditamt as Cramt , IL_Creditamt as Dtamt ," + "isnull(xposition.POS_SALES_AMT,0) as Salesamt , isnull(xposition.pos_purchase_amt,0) as Purchaseamt , " + "isnull(xposition.pos_lockin_amt,0) as Lockinamt, isnull(Xposition.pos_channelfund_amt,0) as ChannelFundAmt, " + "isnull(xposition.pos_alm1_amt,0) as alm1_amt ,isnull(xposition.pos_alm2_amt,0) as alm2_Amt , xposition.pos_alm3_amt as alm3_amt , " + "isnull(xposition.pos_lockin_lock_amt,0) as Locklockinamt ,isnull(Xposition.pos_channelfund_lock_amt,0) as ChannelFundLockamt , " + "isnull(xposition.pos_alm1_lock_amt,0) as alm1_Lock_amt  , isnull(xposition.pos_alm2_lock_amt,0) as alm2_Lock_amt , " + "isnull(xposition.pos_alm3_lock_amt,0) as alm3_Lock_amt , '' as LocationType , '' as VchCees , 'XSSales' as VoucherTag," + "'' as Productcode , '' as Productsubgroup, '' as maincustomerledgercode, 'IL_Creditamt' as IL_Creditamt , 'IL_Creditamt' as IL_Debitamt,  " + "'' as ORGCAdjective, '' as MBranchcode, '' as EBranchcode, '' as BACode" + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " from xssales, xgenco , Xposition, XVoucherSummary , xvouchercode, Xledgersub , xcustomers,xsalesowners where " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " Ag_Firmnumber = '" + lcFirmnumber + "' ";
                    // This ag_c_year = 'YTD' condition is the only difference between the
                    // tnAngleselection == 2 text and the other branch.
                    lcSqlstring = lcSqlstring + " and ag_vchcode in ('101') and ag_c_year = 'YTD' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and CU_Firmnumber='" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and CU_CustType in ('1','2','3')" + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Slcode  = ag_cmpocode and Xledgersub.IL_Slmcode  = ag_cmpmcode and Xledgersub.IL_Ctlcode = ag_cmpcustcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGC_firmnumber = IL_firmnumber and POS_Firmnumber = IL_firmnumber " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and POS_sicode = il_sosicode and POS_X = IL_X " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.pos_refadvm = XG_advm and Position.pos_poscode = xg_poscode and Position.pos_refmcode = xg_mcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherno = Position.Pos_refadvm and XVoucherSummary.Branchcode = Position.Brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Vouchertag = Position.Pos_Postag and Xvouchercode.vchcode = Position.PoS_VchCode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGM_SOwner = CU_Customerid AND AGM_OwnCategory <> '-9998' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and xsv_activestatus like '%%' and xsv_vchcategory not in ('REV-1-IG','REV-2-IG','REV-3-IG') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and POS_REFPRSNCODE0 = in_subgencode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and Position.Postag Not in ( 'CRSR' , 'DRSR') " + System.Environment.NewLine;
                }
                else
                {
                    // Same first union part as in the YTD branch, condition for condition,
                    // including ag_c_year = 'YTD'.
                    lcSqlstring = lcSqlstring + " select brcode as vchtype , AdvM as VchNo , genco as BrId, '' as MCAdv , VVCode  , " + " '101' as VchCode ,'CPS' as CashBankTag , " + "'' as Vchnumber ,'' as MasterBrno, '' as userlogid, AGC_Customerid as customerid ,0 as productid, '' as customercode," + "'AGM_Sagentown' as Customertag, AGM_SagentOwn  as Maincustomerid, '' as Maincustomercode , '' as MaincustomerTag,  " + "'' as voucherdategroup, '' as customername , '' as productname , '' as productcategoryname,  " + "'' as productlocation, '' as productlocationname,  in_Genbrchrfn(Xbrm_Xbrid,'Brname','') , " + "'' as productLedgerName, '' as maincustomername , '' as Productgroup, '' as ProductSubgroup, " + "'' as Productledgername, '' as Maincustomerledgername, " + "IL_Creditamt as Cramt , IL_Creditamt as Dtamt ," + "xposition.POS_SALES_AMT as Salesamt , xposition.pos_purchase_amt as Purchaseamt , " + "xposition.pos_lockin_amt as Lockinamt, Xposition.pos_channelfund_amt as ChannelFundAmt,  xposition.pos_alm1_amt as alm1_amt ," + "xposition.pos_alm2_amt as alm2_Amt , xposition.pos_alm3_amt as alm3_amt  , " + "xposition.pos_lockin_lock_amt as Locklockinamt ," + "Xposition.pos_channelfund_lock_amt as ChannelFundLockamt , " + "xposition.pos_alm1_lock_amt as alm1_Lock_amt  , " + "xposition.pos_alm2_lock_amt as alm2_Lock_amt , xposition.pos_alm3_lock_amt as alm3_Lock_amt , " + "'' as LocationType , '' as VchCees , 'XSSales' as VoucherTag , '' as Productcode , '' as Productsubgroup," + "'' as maincustomerledgercode, 'IL_Creditamt' as IL_Creditamt , 'IL_Creditamt' as IL_Debitamt , '' as ORGCAdjective," + "'' as MBranchcode, '' as EBranchcode, '' as BACode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " from xssales, xgenco , Xposition, XVoucherSummary , Xvouchercode, ";
                    lcSqlstring = lcSqlstring + " Xledgersub , xcustomers, Xagent Where Ag_Firmnumber = '" + lcFirmnumber + "' " + lcBrcode.Replace("BrCode", "Position.Brcode");
                    lcSqlstring = lcSqlstring + " and ag_c_year = 'YTD' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Slcode  = ag_cmpocode and Xledgersub.IL_Slmcode  = ag_cmpmocode and Xledgersub.IL_Ctlcode = ag_cmpgroupcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGC_firmnumber = il_firmnumber and POS_Firmnumber = agc_firmnumber and POS_Firmnumber = IL_firmnumber " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and POS_sicode = il_sicode and POS_X = IL_X " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.pos_refadvm = XG_advm and Position.pos_poscode = xg_poscode and Position.pos_refmcode = xg_mcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherno = Position.Pos_refadvm and XVoucherSummary.Branchcode = Position.Brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Vouchertag = Position.Pos_Postag and Xvouchercode.vchcode = Position.PoS_VchCode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Sl_Firmnumber = '" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and Sl_Loccode = 'AGY' " + lcBrcode;
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and xsv_activestatus like '%%' and xsv_vchcategory = '1' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherdate >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherdate <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and xsv_firmnumber = '" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and xg_combrcode = xbrm_brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and POS_REFPRSNCODE0 = in_subgencode " + lcBrcode.Replace("BrCode", "xg_combrcode");
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and Position.Pos_Date >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.Pos_Date <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring += " and POS_REFMAJORGROUPCODE0 in (select confvalues from xsysconfig1 where configkeyword  ='LEAVE TYPE' and configcategory = 'HR MASTERS' and Firmnumber = '" + lcFirmnumber + "') ";
                    lcSqlstring = lcSqlstring + System.Environment.NewLine + "  and Xledgersub.IL_Date >= to_date('" + tdStartdate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Date <= to_date('" + tdEnddate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy') " + System.Environment.NewLine;

                    // Not Job Generation vouchers
                    lcSqlstring = lcSqlstring + " union all" + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " select brcode as vchtype , AdvM as VchNo , genco as BrId, '' as MCAdv , VVCode  , " + "'101' as VchCode ,'CPS' as CashBankTag , " + "'' as Vchnumber ,'' as MasterBrno, '' as userlogid, 0 as customerid," + "0 as productid, '' as customercode ,'AGM_SOwner' as Customertag,  " + "AGM_sOwn  as Maincustomerid, '' as Maincustomercode , '' as MaincustomerTag,  " + "'' as voucherdategroup, '' as customername , '' as productname , '' as productcategoryname," + "'' as productlocation, '' as productlocationname, in_Genbrchrfn(Xbrm_Xbrid,'Brname','') , '' as productLedgerName, " + "'' as maincustomername , '' as Productgroup, '' as ProductSubgroup, '' as Productledgername,  " + "'' as Maincustomerledgername, IL_Creditamt as Cramt , IL_Creditamt as Dtamt ," + "isnull(xposition.POS_SALES_AMT,0) as Salesamt , isnull(xposition.pos_purchase_amt,0) as Purchaseamt , " + "isnull(xposition.pos_lockin_amt,0) as Lockinamt, isnull(Xposition.pos_channelfund_amt,0) as ChannelFundAmt, " + "isnull(xposition.pos_alm1_amt,0) as alm1_amt ,isnull(xposition.pos_alm2_amt,0) as alm2_Amt , xposition.pos_alm3_amt as alm3_amt , " + "isnull(xposition.pos_lockin_lock_amt,0) as Locklockinamt ,isnull(Xposition.pos_channelfund_lock_amt,0) as ChannelFundLockamt , " + "isnull(xposition.pos_alm1_lock_amt,0) as alm1_Lock_amt  , isnull(xposition.pos_alm2_lock_amt,0) as alm2_Lock_amt , " + "isnull(xposition.pos_alm3_lock_amt,0) as alm3_Lock_amt , '' as LocationType , '' as VchCees , 'XSSales' as VoucherTag," + "'' as Productcode , '' as Productsubgroup, '' as maincustomerledgercode, 'IL_Creditamt' as IL_Creditamt , 'IL_Creditamt' as IL_Debitamt,  " + "'' as ORGCAdjective, '' as MBranchcode, '' as EBranchcode, '' as BACode" + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " from xssales, xgenco , Xposition, XVoucherSummary , xvouchercode, Xledgersub , xcustomers,xsalesowners where " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " Ag_Firmnumber = '" + lcFirmnumber + "' ";
                    // Without the year condition that the YTD branch adds at this point, the
                    // second part covers rows of every ag_c_year value.
                    lcSqlstring = lcSqlstring + " and ag_vchcode in ('101') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and CU_Firmnumber='" + lcFirmnumber + "' ";
                    lcSqlstring = lcSqlstring + " and CU_CustType in ('1','2','3')" + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Xledgersub.IL_Slcode  = ag_cmpocode and Xledgersub.IL_Slmcode  = ag_cmpmcode and Xledgersub.IL_Ctlcode = ag_cmpcustcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGC_firmnumber = IL_firmnumber and POS_Firmnumber = IL_firmnumber " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and POS_sicode = il_sosicode and POS_X = IL_X " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and Position.pos_refadvm = XG_advm and Position.pos_poscode = xg_poscode and Position.pos_refmcode = xg_mcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Voucherno = Position.Pos_refadvm and XVoucherSummary.Branchcode = Position.Brcode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and XVoucherSummary.Vouchertag = Position.Pos_Postag and Xvouchercode.vchcode = Position.PoS_VchCode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and AGM_SOwner = CU_Customerid AND AGM_OwnCategory <> '-9998' " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + "  and xsv_activestatus like '%%' and xsv_vchcategory not in ('REV-1-IG','REV-2-IG','REV-3-IG') " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and POS_REFPRSNCODE0 = in_subgencode " + System.Environment.NewLine;
                    lcSqlstring = lcSqlstring + " and Position.Postag Not in ( 'CRSR' , 'DRSR') " + System.Environment.NewLine;
                }


                // This must run after the whole text is assembled, because the branch fragments
                // and the join conditions all use the "Position." prefix. Replace is
                // case-sensitive, so the existing "xposition." and "Xposition." references are
                // left as they are.
                lcSqlstring = lcSqlstring.Replace("Position.", "Xposition."); // the position table is Xposition (no alias Position)
                // The adapter is stored on the shared object rather than in a local, which is why
                // finally disposes and clears loLdcommon.moDataadapter.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);

                // Fill runs the query on the already open connection. Zero matching rows gives an
                // empty table, not null.
                loLdcommon.moDataadapter.Fill(loDatatabletorecords);

                // gcErrormessage also carries success status, so callers tell success from failure
                // by the null return, not by whether a message is present.
                loLdcommon.gcErrormessage = "No. of records returned -  " + loDatatabletorecords.Rows.Count.ToString();
                // The connection is closed here and then disposed in finally as well.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }


                lcSqlstring = null;
                return loDatatabletorecords;
            }
            catch (Exception Ex)
            {
                // Stays 0 unless a ":line N" entry can be parsed from the stack trace. Such
                // entries appear only when line information is available at run time.
                int lnerrorpos = 0;
                // The pattern matches a "byte" text, a ">" with optional leading "<" characters,
                // or a colon. A line number is looked for only when the first such match is not at
                // position 0.
                if (Regex.IsMatch(Ex.StackTrace, @"byte|<*>|:"))
                {
                    if (Regex.Match(Ex.StackTrace, @"byte|<*>|:").Index > 0)
                    {
                        // TryParse writes 0 to lnerrorpos when the ":line" group did not match and
                        // holds an empty string.
                        int.TryParse(Regex.Match(Ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnerrorpos);
                    }
                }
                // The message combines a fixed label, the exception text, the current method name
                // and the parsed line position. It replaces any status set earlier in the call.
                loLdcommon.gcErrormessage = "Function: ItTurnover : LINE_ITEM : Position : Customer Location Filter" + Ex.Message + Environment.NewLine + "Class: " + MethodBase.GetCurrentMethod().Name + " | " + "Position :" + lnerrorpos.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // lcSqlstring is still populated here, since it is only set to null on the success
                // path, so the log records the SQL that failed. The user id and login IP address
                // are joined without a separator.
                loLdcommon.WriteToErrorLog("ItTurnover", Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlstring);
                return null;
            }
            finally
            {
                // Runs on every exit, including the early null returns. Setting the field to null
                // stops a later call from reusing a disposed adapter.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposes the caller's connection and clears the reference, so gcConn is null
                // after the call. The caller must assign and open a new connection before calling
                // this or any other method that reads loLdcommon.gcConn.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }
}
