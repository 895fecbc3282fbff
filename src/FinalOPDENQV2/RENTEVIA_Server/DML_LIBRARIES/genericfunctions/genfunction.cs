using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;


    namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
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

            string lcsql = System.String.Empty;
            
            try
            {
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                        loLdcommon.gcErrormessage = "Connection Failed, Please Check Connection";

                        return null;
                }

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

                DataTable lodt_filter = new DataTable();

                lcBranchfilter = string.Empty;

                string lcfamilyfilter = string.Empty;
                string lcdealerfilter = string.Empty;



                #region "Filters for Branch, Area Manager, RAM and Zonal"


                if (loLdcommon.gcBranchid.Substring(0, 1) == "*")
                {
                    if (loLdcommon.gcBranchid != "Headoffice")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;

                            lcBranchfilter = " AND ( branchname IN (";
                            lcfamilyfilter = " AND ( branchname IN (";
                            lcdealerfilter = " AND ( branchname IN (";

                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                lcfamilyfilter = lcfamilyfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                lcdealerfilter = lcdealerfilter + "'" + loLdcommon.gaSubbranchho[i] + "'";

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
                                        lcBranchfilter += ")";
                                        lcfamilyfilter += ")";
                                        lcdealerfilter += ")";

                                        break;
                                    }
                                }
                            }

                            //adding Family filter
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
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

                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += ",";
                                        }
                                        else
                                        {
                                            lcBranchfilter += ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        else
                        {
                            lcBranchfilter = "  AND   BRANCHNAME = '" + loLdcommon.gcBranchcode + "'";
                            lcfamilyfilter = " AND  familyname  =  '" + loLdcommon.gcBranchcode + "'";
                            lcdealerfilter = " AND  deal_branchname =  '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }


                string lcbranchfilter = string.Empty;

                if (tnEntirebranch == 0)
                {
                    lcbranchfilter = "  AND BRANCHCODE IN (" + tcBranchfilter.Replace("[QUOTE]", "'") + ") ";
                }

                string lcregionfilter = string.Empty;

                if (tnEntireregion == 0)
                {
                    lcregionfilter = "  AND REGION IN (" + tcRegionfilter.Replace("[QUOTE]", "'") + ") ";
                }

                string lczonefilter = string.Empty;

                if (tnEntirezone == 0)
                {
                    lczonefilter = " AND  ZONE IN (" + tcZonefilter.Replace("[QUOTE]", "'") + ") ";
                }


                #endregion


                string lcfamilysuffix = "";

                string lcdealersuffix = "";

                lcsql = "";
                lcsql += "";
                lcsql += "Select m.*  from gftempstorement m where 1=2";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);

                DataTable lodtincomefinal = new DataTable();
                int lncnt = loLdcommon.moDataadapter.Fill(lodtincomefinal);

                bool lb_Flg = lodtincomefinal.Rows.Count == 0;

                lcsql = "";
                if (tnIncludepreviousyear == 0)
                {
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcfamilyfilter + lcfamilysuffix;
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "" + tnTotaldays + "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcdealerfilter + lcdealersuffix;
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "" + tnTotaldays + "";

                }
                else
                {
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcfamilyfilter + lcfamilysuffix;
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcfamilyfilter + lcfamilysuffix;
                    lcsql = lcsql + "" + (lb_Flg ? 0 : 1).ToString();
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "" + tnTotaldays + "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcdealerfilter + lcdealersuffix;
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                    lcsql = lcsql + "" + lcdealerfilter + lcdealersuffix;
                    lcsql = lcsql + "" + (lb_Flg ? 0 : 1).ToString();
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql += "";
                    lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "" + tnTotaldays + "";

                }

                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + lcfamilyfilter + lcfamilysuffix;
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "";
                lcsql += "";
                lcsql = lcsql + "" + lcdealerfilter + lcdealersuffix;
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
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
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + tdTransactiondate.ToString("dd/MMM/yyyy") + "" + tnTotaldays + "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";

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
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'" + lcBranchfilter;
                lcsql += "";
                lcsql += "";
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'" + lcBranchfilter;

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
                lcsql = lcsql + "" + loLdcommon.gcFirmnumber + "'";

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

                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);

                int lnCnt2 = loLdcommon.moDataadapter.Fill(lodt_filter);

                loLdcommon.gcErrormessage = "Total Rows Found" + lodt_filter.Rows.Count;

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcsql = null;
                lodtincomefinal?.Rows?.Clear();
                lodtincomefinal?.Dispose();

                return lodt_filter;
            }
            catch (Exception loEx)
            {
                string lcLingNum = string.Empty;

                if (Regex.IsMatch(loEx.StackTrace, "line"))
                {
                    if (Regex.Match(loEx.StackTrace, "line").Index > 0)
                    {
                        lcLingNum = loEx.StackTrace.Substring(Regex.Match(loEx.StackTrace, "line").Index + 6);
                    }
                }

                loLdcommon.gcErrormessage = "Message: " + loEx.Message + System.Environment.NewLine + "CLASS getIncomedtexprydetails, FUNCTION: " + System.Reflection.MethodBase.GetCurrentMethod().Name + System.Environment.NewLine + lcLingNum;

                loLdcommon.WriteToErrorLog("/RENTEVIA_Server/DML_LIBRARIES/renteviaDML/genericserviceclass.cs", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcsql);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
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
