/*
 * Fetches overpayment lien-surplus commission statement rows for one firm into a DataTable,
 * limited to the branches the current user may see and, optionally, to chosen branches, regions,
 * zones and an agreement-date range. The method first checks that the shared connection is open
 * and that a 64-bit OS is running a 64-bit process. It then builds the SQL text as a string and
 * fills an OracleParameter list alongside it, so that every placeholder added to the text has a
 * matching named parameter. The query is run through an adapter stored on loLdcommon, and the
 * outcome is reported through gcErrormessage. The finally block disposes that adapter and the
 * connection on every exit path, so each call uses up the connection it was given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BLL;
using Ldcommon;


namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null after setting loLdcommon.gcErrormessage. A tnEntire*
        /// flag of 0 turns on the matching filter; any other value leaves that filter off. The
        /// caller must set loLdcommon.gcConn to an open connection before each call, because the
        /// finally block disposes it and sets it to null.
        /// </summary>
        public DataTable getLiendetails(int tnEntiredates, DateTime tdStartdate, DateTime tdEnddate, int tnAngleselection, ldclasslibrary loLdcommon, int tnEntirebranch, string tcBranchfilter, int tnEntireregion, string tcRegionfilter, int tnEntirezone, string tcZonefilter)
        {
            // This is declared outside the try block so that the catch block can log whatever SQL
            // text had been built before the failure.
            string lcSqlstring = string.Empty;
            // Retrieve details
            try
            {
                // Even on this early return, the finally block still disposes the connection and
                // sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Unauthorised Connection#";
                    return null;
                }

                // A 32-bit OS passes this check. Only a 32-bit process running on a 64-bit OS is
                // refused.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "The form was opened in 32-bit mode. Kindly close and relaunch in 64-bit mode. E-Mail mails@telrefen.co.za for any queries";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                string lcAuthorisedbranches = string.Empty;
                var loDatatable = new DataTable();
                var loParameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                // All of the many :firmnumber placeholders in the query share this one parameter,
                // because the command binds by name. A null firm number is sent as DBNull.
                loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));

                lcAuthorisedbranches = string.Empty;
                // Only branch IDs that start with "V", other than "V000", get an authorisation
                // clause. Every other ID, including "V000", sees all of the firm's rows.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "V" & loLdcommon.gcBranchid != "V000")
                {
                    // When gnSubho is 1, access comes from the user's sub-branch lists. Otherwise
                    // it is limited to the user's own branch code (the else block further down).
                    if (loLdcommon.gnSubho == 1)
                    {
                        int lnCounter = 0;
                        // An explicit list is used when there are at most 75 sub-branch entries,
                        // or when gnIndividuallogin is 1. Otherwise the clause uses the
                        // owning-user subquery in the else block.
                        if (loLdcommon.gaSubbranchho.Length <= 75 | loLdcommon.gnIndividuallogin == 1)
                        {
                            lcAuthorisedbranches = " AND (f.firmgroup in (";
                            lnCounter = 0;
                            // Placeholders are numbered :subho0, :subho1, and so on. The list ends
                            // at the first blank entry after the current one. Example: {"A","B","
                            // "} gives " AND (f.firmgroup in (:subho0,:subho1))". The two closing
                            // brackets match both "(" opened above.
                            for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchho.Length - 1; lnCounter++)
                            {
                                lcAuthorisedbranches = lcAuthorisedbranches + ":subho" + lnCounter;
                                loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("subho" + lnCounter, (object)loLdcommon.gaSubbranchho[lnCounter] ?? DBNull.Value));
                                if (lnCounter + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnCounter + 1].Trim() != string.Empty)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + ",";
                                    }
                                    else
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "))";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcAuthorisedbranches = lcAuthorisedbranches + "))";
                                }
                            }

                            // At most one extra column restriction is added. The else-if chain
                            // picks the first flag set, in this order: family, sub-family, dealer,
                            // current dealer, team leader, introducer. When only
                            // gnRelationshipfilter is set, the chain reaches the final else and
                            // filters on new_mandbranch.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter==1|| loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnCounter = 0;
                                lcAuthorisedbranches = lcAuthorisedbranches + " AND (";
                                lnCounter = 0;
                                // The terms are joined with OR, and the same blank-entry rule ends
                                // the group. Example: with the dealer flag and codes {"X","Y"},
                                // this builds " AND (new_dealertype1=:subcode0 OR
                                // new_dealertype1=:subcode1)".
                                for (lnCounter = 0; lnCounter <= loLdcommon.gaSubbranchcode.Length - 1; lnCounter++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_managementbranch=:subcode" + lnCounter;
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_empbranch=:subcode" + lnCounter;
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_dealertype1=:subcode" + lnCounter;
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_dealertype2=:subcode" + lnCounter;
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_marketingtlbranch=:subcode" + lnCounter;
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_introducerprimebranch=:subcode" + lnCounter;
                                    }
                                    else
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + "new_mandbranch=:subcode" + lnCounter;
                                    }
                                    loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("subcode" + lnCounter, (object)loLdcommon.gaSubbranchcode[lnCounter] ?? DBNull.Value));

                                    if (lnCounter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnCounter + 1].Trim() != string.Empty)
                                        {
                                            lcAuthorisedbranches = lcAuthorisedbranches + " OR ";
                                        }
                                        else
                                        {
                                            lcAuthorisedbranches = lcAuthorisedbranches + ')';
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcAuthorisedbranches = lcAuthorisedbranches + ')';
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a large sub-branch list, rows are limited to firms whose system
                            // user appears in the subquery for the current user id. That subquery
                            // reuses the :firmnumber parameter added earlier.
                            lcAuthorisedbranches = " AND (";
                            lcAuthorisedbranches = lcAuthorisedbranches + "(f.systemuser in (select systemuserid from filteredsystemuser where organizationid=:firmnumber and owninguser=:userid))";
                            loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("userid", (object)loLdcommon.gcUserid ?? DBNull.Value));
                            lcAuthorisedbranches = lcAuthorisedbranches + ")";
                        }
                    }
                    else
                    {
                        // A user without sub-branch access sees only rows whose new_mandbranch
                        // equals their own branch code.
                        lcAuthorisedbranches = " AND (new_mandbranch=:branchcode)";
                        loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("branchcode", (object)loLdcommon.gcBranchcode ?? DBNull.Value));
                    }
                }

                string lcbranchstring = string.Empty;
                if (tnEntirebranch == 0)
                {
                    // BuildInList receives the filter text, a placeholder prefix and the shared
                    // parameter list. Its result is placed inside IN (...). Each list gets its own
                    // prefix: "brfilter", "rgfilter" or "znfilter".
                    lcbranchstring = " AND (mb.New_mandbranchesId in (" + BuildInList(tcBranchfilter, "brfilter", loParameters) + ")) ";
                }

                string lcregionstring = string.Empty;
                if (tnEntireregion == 0)
                {
                    lcregionstring = " AND (mr.New_managementregionId in (" + BuildInList(tcRegionfilter, "rgfilter", loParameters) + ")) ";
                }

                string lczonestring = string.Empty;
                if (tnEntirezone == 0)
                {
                    lczonestring = " AND (z.New_zoneId in (" + BuildInList(tcZonefilter, "znfilter", loParameters) + ")) ";
                }

                // ag.new_payeecode is selected twice, once as intermediarycode and once as
                // consultantcode.
                lcSqlstring = string.Empty;
                lcSqlstring = lcSqlstring + "Select ";
                lcSqlstring = lcSqlstring + "mb.New_mandbranchesId as mandbranchid, ";
                lcSqlstring = lcSqlstring + "mr.New_managementregionId as mandregionid, ";
                lcSqlstring = lcSqlstring + "z.New_zoneId as zoneid, ";
                lcSqlstring = lcSqlstring + "ag.new_typeofagreement as typeid,  ";
                lcSqlstring = lcSqlstring + "ag.new_agreementdate, ";
                lcSqlstring = lcSqlstring + "ag.new_agreementnumber as contractnumber,  ";
                lcSqlstring = lcSqlstring + "mr.new_regionname as region,  ";
                lcSqlstring = lcSqlstring + "z.new_name as zone,  ";
                lcSqlstring = lcSqlstring + "mb.new_name as branch,   ";
                lcSqlstring = lcSqlstring + "ICA.New_icbranchesId as icbranchid,  ";
                lcSqlstring = lcSqlstring + "IC.New_insurancecompaniesid as icid,  ";
                lcSqlstring = lcSqlstring + "ICA.New_insurancecompanyaccountsId as icaid,  ";
                lcSqlstring = lcSqlstring + "IC.New_name as icname,  ";
                lcSqlstring = lcSqlstring + "ICA.new_name as icbranchname,  ";
                lcSqlstring = lcSqlstring + "ICA.new_accountholder as icaname,  ";
                lcSqlstring = lcSqlstring + "f.new_firmname as agentagency,   ";
                lcSqlstring = lcSqlstring + "f.statecode as statecode,  ";
                lcSqlstring = lcSqlstring + "f.new_firmnumber as branchcode,  ";
                lcSqlstring = lcSqlstring + "su.fullname as consultant, ";
                lcSqlstring = lcSqlstring + "su.domainname as username,  ";
                lcSqlstring = lcSqlstring + "su.new_team as team, ";
                lcSqlstring = lcSqlstring + "ag.new_payeecode as intermediarycode, ";
                lcSqlstring = lcSqlstring + "ag.new_payeename as intermediaryname,  ";
                lcSqlstring = lcSqlstring + "ag.new_payeecode as consultantcode, ";
                lcSqlstring = lcSqlstring + "ag.New_periodasatdate as asatdate, ";
                lcSqlstring = lcSqlstring + "ag.New_liensurplusamount as amount, ";
                lcSqlstring = lcSqlstring + "ag.New_liensurplusamountexVAT as amountexvat, ";
                lcSqlstring = lcSqlstring + "ag.New_liencommission as commission, ";
                lcSqlstring = lcSqlstring + "ag.New_Liensurpluscommissionrate as commrate ";
                // The inner joins keep only statements whose insurer account, insurer and
                // recipient branch are all active in this firm. The firm, management, branch,
                // region, zone and user joins are left joins, so their columns come back null when
                // there is no match. A branch, region or zone filter then drops those null rows,
                // because a NULL never matches an IN list.
                lcSqlstring = lcSqlstring + "FROM CRMSchema.new_commission_statements  ag INNER JOIN  ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_insurancecompanyaccounts ica on ag.New_insurancecompanyaccountsid=ica.new_insurancecompanyaccountsid and ica.organizationid=:firmnumber and ica.statecode='Active' INNER JOIN  ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_insurancecompanies ic on ica.new_accountholder=ic.new_insurancecompaniesid and ic.organizationid=:firmnumber and ic.statecode='Active' INNER JOIN  ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_icbranches icb on ag.new_recipientbranch=icb.new_icbranchesid and icb.statecode='Active' and ag.organizationid=:firmnumber and icb.organizationid=:firmnumber LEFT OUTER JOIN    ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_firm f on ag.new_agent2=f.new_firmid and f.statecode='Active' and f.organizationid=:firmnumber LEFT OUTER JOIN   ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_management m  on f.new_mandid=m.new_managementid and m.statecode='Active' and m.organizationid=:firmnumber LEFT OUTER JOIN    ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_managementbranches mb on m.new_managementbranch=mb.new_mandbranchesid and mb.statecode='Active' and mb.organizationid=:firmnumber LEFT OUTER JOIN    ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_managementregions mr on mb.new_managementregion=mr.new_managementregionid and mr.statecode='Active' and mr.organizationid=:firmnumber LEFT OUTER JOIN ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredNew_zone z on mr.new_zone=z.new_zoneid and z.statecode='Active' and z.organizationid=:firmnumber LEFT OUTER JOIN ";
                lcSqlstring = lcSqlstring + "CRMSchema.FilteredSystemuser su on ag.owninguser=su.systemuserid and su.organizationid=:firmnumber ";
                // "(1=1)" lets every later fragment start with " AND", whichever fragments are
                // present.
                lcSqlstring = lcSqlstring + "WHERE (1=1) ";
                lcSqlstring = lcSqlstring + "and (ag.organizationid=:firmnumber)  ";
                lcSqlstring = lcSqlstring + lcAuthorisedbranches + lcbranchstring + lcregionstring + lczonestring;
                // Both ends of the date range are inclusive.
                if (tnEntiredates == 0)
                {
                    lcSqlstring = lcSqlstring + " AND (ag.new_agreementdate>=:startdate) ";
                    lcSqlstring = lcSqlstring + "     AND (ag.new_agreementdate<=:enddate) ";
                    loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("startdate", tdStartdate));
                    loParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("enddate", tdEnddate));
                }

                // Only rows of agreement type 'Overpayment' that have no mandator are returned.
                lcSqlstring = lcSqlstring + "  AND (ag.new_Agreementtypepolicynumber='Overpayment') ";
                lcSqlstring = lcSqlstring + "  AND (ag.new_mandatorid is null) ";
                // Newest agreements come first.
                lcSqlstring = lcSqlstring + "ORDER BY new_agreementdate DESC ";

                var loAdapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // Binding by name is required here. The parameters were added in an order that
                // does not follow their placeholders, and :firmnumber occurs many times in the
                // query.
                loAdapter.SelectCommand.BindByName = true;
                foreach (var loParameter in loParameters)
                {
                    loAdapter.SelectCommand.Parameters.Add(loParameter);
                }
                // The adapter is kept on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(loDatatable);
                // On success, the message holds the row count, for example "Records : 12".
                loLdcommon.gcErrormessage = "Records : " + loDatatable.Rows.Count;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlstring = null;

                return loDatatable;
            }
            catch (Exception loEx)
            {
                string lcStacktrace = string.Empty;
                // The trace is kept only from a fixed offset past the first " at " match, and only
                // when that match is not at index 0. Otherwise lcStacktrace stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, " at "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, " at ").Index > 0)
                    {
                        lcStacktrace = loEx.StackTrace.Substring(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, " at ").Index + 6);
                    }
                }

                loLdcommon.gcErrormessage = "Error retrieving details: " + loEx.Message + System.Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",in Page : " + lcStacktrace;
                // The log gets the full stack trace, the composed message and the SQL text built
                // so far. That text is empty if the failure came before the query was built.
                loLdcommon.WriteToErrorLog("Data Science Control", loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Data Science Control", lcSqlstring);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // A null return tells the caller to read gcErrormessage.
                return null;
            }
            finally
            {
                // This runs on every exit, including the early null returns. After it runs, gcConn
                // is null, so the caller must assign a new open connection before calling again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
