/*
 * Records a checker's decision on one client's pending row in KRA_AWL_IPV and, when that decision
 * is status "01", carries the client's details into several other tables, all inside one
 * transaction on loLdcommon.gcConn. The first UPDATE gates everything else: the later statements
 * run only if it changed at least one row and tcStatus is "01", and the block that writes proof,
 * advnbi and dmat_cmf_online data runs only when tcKraaddressipv is also "F". Each statement
 * reuses one command, clearing its parameters and binding by name. Success commits and returns
 * "Success"; any exception inside the try is logged and yields null. The finally block disposes
 * and nulls loLdcommon.gcConn, so every call needs a fresh connection.
 */
using BLL;
using EmbeddedAssets;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Requires loLdcommon.gcConn to be open, because BeginTransaction is called on it.
        /// tcClientCode must not be null, since every statement pads it. When the gated block runs,
        /// tcGender and tcMaritalStatus need at least one character and gcFinancialyear needs at
        /// least four; otherwise Substring throws and the method returns null.
        /// </summary>
        public string UpdateIpvDetails(ldclasslibrary loLdcommon, string tcClientCode, string tcOccupation, string tcResdstatuscode, long tnAnnualincome, string tcGender, string tcMaritalStatus, string tcfathersousename, string tcMothername, string tcAccounttype, string tcCorresaddresstypeflag, string tcPermaddresstypeflag, string tcRiskcategory, string tcDeclarationplace, DateTime tdDeclarationdate, string tcfhckycresponserefno, string tcCheckerName, string tcCheckerRemarks, DateTime tdCheckerDate, string tcCheckerIpAddress, string tcStatus, DateTime tdDateofReceipt, string tcKraaddressipv)
        {
            // Holds the most recent statement text, so the catch block can log the statement that
            // was being built or run when the failure happened.
            string lcQuery = string.Empty;
            string lcAnnualincome = string.Empty;
            // Runs before the try, so a null loLdcommon or gcConn throws straight to the caller
            // instead of returning null, and the finally block does not run.
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            DataTable loDatatable = new DataTable();
            try
            {
                loCommand.CommandType = System.Data.CommandType.Text;

                // Every later statement is attached to this transaction, so nothing is committed
                // until the Commit below runs.
                OracleTransaction loTransaction = loLdcommon.gcConn.BeginTransaction();
                loCommand.Transaction = loTransaction;
                // With binding by name, each parameter is matched to its :name placeholder, so the
                // order of the Add calls does not have to follow the order in the SQL.
                loCommand.BindByName = true;
                // Zero turns off array binding, so each ExecuteNonQuery runs its statement once
                // with scalar values.
                loCommand.ArrayBindCount = 0;

                // KRA_AWL_IPV
                lcQuery = "Update KRA_AWL_IPV set ";
                lcQuery = lcQuery + " ipv_yn='Y',ipv_checkername=:tcCheckerName";
                lcQuery = lcQuery + ",ipv_checkerremarks=:tcCheckerRemarks";
                // Only the date part of tdCheckerDate is kept, and the value is stored as midnight
                // of that day.
                lcQuery = lcQuery + ",ipv_checkerdate=to_date('" + tdCheckerDate.ToString("yyyy-MM-dd") + " 00:00:00','yyyy-mm-dd hh24:mi:ss')";
                lcQuery = lcQuery + ",ipv_checkeripaddress=:tcCheckerIpAddress";
                lcQuery = lcQuery + ",ipv_status=:tcStatus";
                lcQuery = lcQuery + ",firm_number='" + loLdcommon.gcFirmnumber + "'";
                lcQuery = lcQuery + " where slcd_glsl_clcd=:tcClientCode";
                // The receipt date is also truncated to midnight, so only rows whose ipv_entrydate
                // is exactly midnight of that day match.
                lcQuery = lcQuery + " and ipv_entrydate=to_date('" + tdDateofReceipt.ToString("yyyy-MM-dd") + " 00:00:00','yyyy-mm-dd hh24:mi:ss')";
                // Restricting the update to rows whose status is still null means a row that has
                // already been checked is not changed again, and a repeat call updates zero rows.
                lcQuery = lcQuery + "  and ipv_status is null";
                loCommand.CommandText = lcQuery;
                loCommand.CommandType = CommandType.Text;
                loCommand.Parameters.Clear();
                loCommand.Parameters.Add("tcCheckerName", tcCheckerName);
                loCommand.Parameters.Add("tcCheckerRemarks", tcCheckerRemarks);
                loCommand.Parameters.Add("tcCheckerIpAddress", tcCheckerIpAddress);
                loCommand.Parameters.Add("tcStatus", tcStatus);
                // The client code is padded with spaces to 10 characters: "AB12" becomes "AB12"
                // followed by six spaces. A code longer than 10 is left unchanged.
                loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));

                // ExecuteNonQuery returns the number of rows updated. When no pending row matched,
                // everything below is skipped, but the empty transaction is still committed and
                // the method returns "Success".
                if (loCommand.ExecuteNonQuery() > 0)
                {
                    // Only status "01" carries the decision on to the other tables. Any other
                    // status changes the IPV row alone.
                    if (tcStatus == "01")
                    {
                        lcQuery = StringTable.GetString(526054);
                        lcQuery = lcQuery + StringTable.GetString(526089);
                        lcQuery = lcQuery + "where trim(brokerclientcode)=:tcClientCode";
                        lcQuery = lcQuery + " and firm_number='" + loLdcommon.gcFirmnumber + "'";
                        loCommand.CommandText = lcQuery;
                        loCommand.Parameters.Clear();
                        loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                        loCommand.ExecuteNonQuery();

                        lcQuery = StringTable.GetString(526220);
                        lcQuery = lcQuery + StringTable.GetString(526269);
                        lcQuery = lcQuery + StringTable.GetString(526374);
                        lcQuery = lcQuery + StringTable.GetString(526459) + ":tcClientCode";
                        lcQuery = lcQuery + StringTable.GetString(526530) + loLdcommon.gcFirmnumber + "'";
                        lcQuery = lcQuery + StringTable.GetString(526605);
                        loCommand.CommandText = lcQuery;
                        loCommand.Parameters.Clear();
                        loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                        loCommand.ExecuteNonQuery();

                        lcQuery = StringTable.GetString(526704);
                        lcQuery = lcQuery + StringTable.GetString(526813);
                        lcQuery = lcQuery + StringTable.GetString(526910) + loLdcommon.gcFirmnumber + "'";
                        lcQuery = lcQuery + StringTable.GetString(526995) + ":tcClientCode";
                        lcQuery = lcQuery + " and dpcm_dpai_dpid='" + loLdcommon.gcFirmnumber + "'";
                        loCommand.CommandText = lcQuery;
                        loCommand.Parameters.Clear();
                        loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                        loCommand.ExecuteNonQuery();

                        lcQuery = StringTable.GetString(527457);
                        lcQuery = lcQuery + StringTable.GetString(527556);
                        lcQuery = lcQuery + StringTable.GetString(527661);
                        lcQuery = lcQuery + StringTable.GetString(527746);
                        lcQuery = lcQuery + StringTable.GetString(527845) + ":tcClientCode";
                        lcQuery = lcQuery + " and dpcm_dpai_dpid='" + loLdcommon.gcFirmnumber + "'";
                        loCommand.CommandText = lcQuery;
                        loCommand.Parameters.Clear();
                        loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                        loCommand.ExecuteNonQuery();

                        // The proof, advnbi and dmat_cmf_online writes below run only when this
                        // flag is exactly "F", compared with case sensitivity.
                        if (tcKraaddressipv == "F")
                        {
                            // clientproy master
                            lcQuery = "";
                            lcQuery = lcQuery + "Update kra_awl_clientproof ";
                            lcQuery = lcQuery + " set CLPF_PROOFOFIDENTITY=:tcGender";
                            lcQuery = lcQuery + ",CLPF_PROOFOFADDRESS=:tcMaritalStatus";
                            lcQuery = lcQuery + ",CLPF_PROOFOFAGE=:tcOccupation";
                            lcQuery = lcQuery + " where slcd_glsl_clcd= :tcClientCode";
                            lcQuery = lcQuery + " and Dpai_Dpid='" + loLdcommon.gcFirmnumber + "'";
                            loCommand.CommandText = lcQuery;
                            loCommand.Parameters.Clear();
                            // Only the first character of tcGender is stored. An empty string
                            // throws here and the method falls through to the catch.
                            loCommand.Parameters.Add("tcGender", tcGender.Substring(0, 1));
                            // Here tcMaritalStatus is bound whole, while the dmat_cmf_online
                            // update further down binds only its first character.
                            loCommand.Parameters.Add("tcMaritalStatus", tcMaritalStatus);
                            loCommand.Parameters.Add("tcOccupation", tcOccupation);
                            loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                            loCommand.ExecuteNonQuery();


                            // advnbi
                            lcQuery = "";
                            lcQuery = "Update kra_advnbi";
                            lcQuery = lcQuery + " set advnb_fathersousename=:tcfathersousename";
                            lcQuery = lcQuery + ",advnb_mothername=:tcMothername";
                            lcQuery = lcQuery + ",advnb_resdstatuscode=:tcResdstatuscode";
                            lcQuery = lcQuery + ",advnb_riskcategory=:tcRiskcategory";
                            lcQuery = lcQuery + ",advnb_permaddresstypeflag=:tcPermaddresstypeflag";
                            lcQuery = lcQuery + ",advnb_corresaddresstypeflag=:tcCorresaddresstypeflag";
                            lcQuery = lcQuery + ",advnb_declarationdate=to_date('" + tdDeclarationdate.ToString("yyyy-MM-dd") + " 00:00:00','yyyy-mm-dd hh24:mi:ss')";
                            lcQuery = lcQuery + ",advnb_declarationplace=:tcDeclarationplace";
                            lcQuery = lcQuery + ",advnb_fhfhckycresponserefno=:tcfhckycresponserefno";
                            lcQuery = lcQuery + " where slcd_glsl_clcd= :tcClientCode";
                            lcQuery = lcQuery + " and firm_number='" + loLdcommon.gcFirmnumber + "'";
                            loCommand.CommandText = lcQuery;
                            loCommand.Parameters.Clear();
                            loCommand.Parameters.Add("tcfathersousename", tcfathersousename);
                            loCommand.Parameters.Add("tcMothername", tcMothername);
                            loCommand.Parameters.Add("tcResdstatuscode", tcResdstatuscode);
                            loCommand.Parameters.Add("tcRiskcategory", tcRiskcategory);
                            loCommand.Parameters.Add("tcPermaddresstypeflag", tcPermaddresstypeflag);
                            loCommand.Parameters.Add("tcCorresaddresstypeflag", tcCorresaddresstypeflag);
                            loCommand.Parameters.Add("tcDeclarationplace", tcDeclarationplace);
                            loCommand.Parameters.Add("tcfhckycresponserefno", tcfhckycresponserefno);
                            loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                            loCommand.ExecuteNonQuery();

                            lcQuery = StringTable.GetString(529619);
                            lcQuery = lcQuery + StringTable.GetString(529734) + ":tcClientCode" + StringTable.GetString(529868) + loLdcommon.gcFirmnumber + StringTable.GetString(22666);
                            // Appends only the first four characters of gcFinancialyear. This
                            // statement also binds a second name, :tcClient, which receives the
                            // unpadded client code.
                            lcQuery = lcQuery + StringTable.GetString(529905) + ":tcClient" + StringTable.GetString(529990) + loLdcommon.gcFirmnumber + StringTable.GetString(530031) + loLdcommon.gcFinancialyear.Substring(0, 4) + StringTable.GetString(530070);
                            lcQuery = lcQuery + StringTable.GetString(530095) + tnAnnualincome.ToString() + StringTable.GetString(530110);
                            lcQuery = lcQuery + StringTable.GetString(530181);
                            lcQuery = lcQuery + StringTable.GetString(124158);
                            lcQuery = lcQuery + StringTable.GetString(530485);
                            lcQuery = lcQuery + StringTable.GetString(530502) + tnAnnualincome.ToString() + StringTable.GetString(530575);
                            lcQuery = lcQuery + StringTable.GetString(530624);
                            lcQuery = lcQuery + StringTable.GetString(487233);
                            lcQuery = lcQuery + StringTable.GetString(530675);
                            lcQuery = lcQuery + StringTable.GetString(530831);
                            lcQuery = lcQuery + StringTable.GetString(530850);
                            loCommand.CommandText = lcQuery;
                            loCommand.Parameters.Clear();
                            loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                            // tcClient is the raw code without padding, unlike tcClientCode, which
                            // is padded to 10 characters.
                            loCommand.Parameters.Add("tcClient", tcClientCode);
                            loCommand.ExecuteNonQuery();

                            // Starts empty. If the lookup below returns no row, both income values
                            // are written into dmat_cmf_online as empty strings.
                            string lcNDSLAnnualincome = string.Empty;
                            lcQuery = StringTable.GetString(530998) + tnAnnualincome.ToString() + StringTable.GetString(531188) + tnAnnualincome.ToString() + StringTable.GetString(531221);
                            lcQuery = lcQuery + StringTable.GetString(531256) + ":tcOccupation)";
                            lcQuery = lcQuery + StringTable.GetString(531586);

                            // The adapter is stored on loLdcommon rather than in a local, which is
                            // why the finally block disposes it through loLdcommon.
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.SelectCommand.Parameters.Add("tcOccupation", tcOccupation);
                            // Fill opens and closes the connection only if it is closed; here it
                            // is already open, so the connection stays open for the update that
                            // follows.
                            loLdcommon.moDataadapter.Fill(loDatatable);
                            if (loDatatable.Rows.Count > 0)
                            {
                                // Only the first row is read, even if the lookup returns several.
                                // Convert.ToString turns a DBNull column into an empty string.
                                lcAnnualincome = Convert.ToString(loDatatable.Rows[0]["modified_incomerange"]);
                                lcNDSLAnnualincome = Convert.ToString(loDatatable.Rows[0]["ndslincomerange"]);
                            }

                            lcQuery = "";
                            lcQuery = "Update dmat_cmf_online";
                            // The two income values come from the lookup rather than from bind
                            // parameters, so they are spliced into the text inside quotes.
                            lcQuery = lcQuery + " set dpcm_income='" + lcNDSLAnnualincome + "'";
                            lcQuery = lcQuery + ",dpcm_resi_status=:tcResdstatuscode";
                            lcQuery = lcQuery + StringTable.GetString(532091) + ":tcMothername";
                            lcQuery = lcQuery + StringTable.GetString(532188) + lcAnnualincome + "'";
                            lcQuery = lcQuery + StringTable.GetString(532263) + ":tcfathersousename";
                            lcQuery = lcQuery + ",dpcm_gender=:tcGender";
                            lcQuery = lcQuery + ",dpcm_maritalstatus=:tcMaritalStatus";
                            lcQuery = lcQuery + ",dpcm_account_type=:tcAccounttype";
                            lcQuery = lcQuery + ",dpcm_corresadd_typecd=:tcCorresaddresstypeflag";
                            lcQuery = lcQuery + ",dpcm_permanentadd_typecd=:tcPermaddresstypeflag";
                            lcQuery = lcQuery + ",dpcm_risk_cat=:tcRiskcategory";
                            lcQuery = lcQuery + ",dpcm_piis_plce=:tcDeclarationplace";
                            lcQuery = lcQuery + ",dpcm_piis_date=to_date('" + tdDeclarationdate.ToString("yyyy-MM-dd") + " 00:00:00','yyyy-mm-dd hh24:mi:ss')";
                            lcQuery = lcQuery + ",fhckyc_response_refno=:tcfhckycresponserefno";
                            lcQuery = lcQuery + " where slcd_glsl_clcd= :tcClientCode";
                            lcQuery = lcQuery + " and dpcm_dpai_dpid='" + loLdcommon.gcFirmnumber + "'";
                            lcQuery = lcQuery + StringTable.GetString(533505);
                            loCommand.CommandText = lcQuery;
                            loCommand.Parameters.Clear();
                            loCommand.Parameters.Add("tcResdstatuscode", tcResdstatuscode);
                            loCommand.Parameters.Add("tcMothername", tcMothername);
                            loCommand.Parameters.Add("tcfathersousename", tcfathersousename);
                            loCommand.Parameters.Add("tcGender", tcGender.Substring(0, 1));
                            // Only the first character of the marital status reaches
                            // dmat_cmf_online.
                            loCommand.Parameters.Add("tcMaritalStatus", tcMaritalStatus.Substring(0, 1));
                            loCommand.Parameters.Add("tcAccounttype", tcAccounttype);
                            loCommand.Parameters.Add("tcCorresaddresstypeflag", tcCorresaddresstypeflag);
                            loCommand.Parameters.Add("tcPermaddresstypeflag", tcPermaddresstypeflag);
                            loCommand.Parameters.Add("tcRiskcategory", tcRiskcategory);
                            loCommand.Parameters.Add("tcDeclarationplace", tcDeclarationplace);
                            loCommand.Parameters.Add("tcfhckycresponserefno", tcfhckycresponserefno);
                            loCommand.Parameters.Add("tcClientCode", tcClientCode.PadRight(10, ' '));
                            loCommand.ExecuteNonQuery();
                        }
                    }
                }
                // Reached only if every statement above succeeded. An exception skips the commit
                // and goes to the catch, which closes the connection without committing.
                loTransaction.Commit();

                // Closes the connection before it is disposed in the finally block.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // This cleanup runs only on success. On the failure path the command and
                // transaction are left for the finally block and the garbage collector.
                lcQuery = null;
                loTransaction?.Dispose();
                loTransaction = null;
                loCommand?.Parameters?.Clear();
                loCommand?.Dispose();
                loCommand = null;
                lcQuery = null;
                loDatatable?.Rows?.Clear();
                loDatatable?.Dispose();
                loDatatable = null;

                // This is the only non-null result. Callers can tell success from failure by
                // testing for null.
                return "Success";
            }
            catch (Exception loExc)
            {
                Int32 lnErrorLineno = 0;
                // Looks for a stack trace that ends in ":line N", which is present only when line
                // information is available. Otherwise lnErrorLineno stays 0.
                if (Regex.IsMatch(loExc.StackTrace, @":line\s+[0-9]+\s*$"))
                {
                    if (Regex.Match(loExc.StackTrace, @":line\s+[0-9]+\s*$").Index > 0)
                    {
                        int.TryParse(Regex.Match(loExc.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrorLineno);
                    }
                }
                // Stores the message and method name on loLdcommon so the caller can read them
                // after receiving null.
                loLdcommon.gcErrormessage = "Logerrorsource Server : " + loExc.Message + Environment.NewLine + "Method Name :" + MethodBase.GetCurrentMethod().Name + " - " + lnErrorLineno.ToString();

                // Passes the last statement text, which identifies the step that failed because
                // each step overwrites lcQuery before it runs.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loExc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "SERVER", lcQuery);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on both success and failure, so loLdcommon never keeps the adapter or the
                // connection after a call entered the try.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Disposing and nulling gcConn means any further use of this loLdcommon must first
                // give it a new connection.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
