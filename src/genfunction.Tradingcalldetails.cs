/*
 * Two read operations run against the Oracle connection held in the passed ldclasslibrary object.
 * The first returns a table of trading calls awaiting supervisor release. The second writes a
 * stored document for a scrip and research id to a folder and returns the generated file name.
 * Both check that the connection is open and the process bitness matches the OS, fill a result
 * through the shared moDataadapter with named bind parameters, and report through gcErrormessage.
 * Every exit, including early ones, passes through finally, which disposes the adapter and
 * connection and sets gcConn to null, so each call needs a freshly opened gcConn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Text.RegularExpressions;
using BLL;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns the filled table, or null on any refusal or error with the reason in
        /// gcErrormessage; on success gcErrormessage holds a record-count note instead of an error.
        /// </summary>
        public DataTable getTradingcalldetails(ldclasslibrary loLdcommon)
        {
            DataTable dtblTradingcallreport = new DataTable();
            string lcSql = String.Empty;
            try
            {
                // A connection that is not open ends the call here, yet the finally block still
                // disposes and nulls gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection not established.Please contact Admin Support Team. ";
                    return null;
                }
                // A 32-bit process on a 64-bit OS is refused with the same message as a closed
                // connection; on a 32-bit OS this check is skipped.
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Database connection not established.Please contact Admin Support Team. ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // First UNION branch: the firm's calls whose author login is active in
                // rs_research_authority and has an active CAPITAL or F&O segment, with subheading
                // taken from the call row itself.
                lcSql = "SELECT subheadid SUBHEADING_ID, a.Scripcode SCRIPCODE, ";
                lcSql = lcSql + " a.shortdesc SHORTDESCRIPTION, ";
                lcSql = lcSql + " a.resrecodtnum RESEARCHID, ";
                lcSql = lcSql + " to_char(resrecodtdt,'dd/mm/yyyy') ISSUEDATE, ";
                lcSql = lcSql + " to_char(resrecodtdt,'hh:mi:ss am') TIME, ";
                // Maps resconfirm codes to labels, e.g. 4 gives 'Release In Queue' when pdfversion
                // is null, otherwise 'Uploaded'; 9 tests the leading text of messagetosupervisor.
                // For hldorder, 1 gives 'Yes', null gives '' and any other value a single space.
                lcSql = lcSql + " DECODE(a.resconfirm, 1, 'Pending For Preview', 2, 'Bucket', 3, 'Pending For Release', 4, DECODE(a.pdfversion,NULL,'Release In Queue','Uploaded'), 5, 'Pending For Supervisor Release', 8, 'Doc Created For Decision Maker', 6, 'Aborted', 7, 'Decision maker override', 9, DECODE(SUBSTR(a.messagetosupervisor,0,10),'PDFV-After','Uploaded','Doc Created For Decision Maker','To Supervisor After PDF'), 'UnKnown') STATUS,decode(a.hldorder,1,'Yes',null,'',' ') as hldorder  ";
                lcSql = lcSql + " FROM rsrctradingcall.rs_tradingcall_new a ";
                lcSql = lcSql + " Where a.firmnumber=:firmnumber";
                lcSql = lcSql + " AND a.login_uuid IN";
                // The schema of rs_users_segment comes from gcResearchDB and is inserted into the
                // text, not bound as a parameter.
                lcSql = lcSql + " (SELECT a.login_uuid FROM rsrctradingcall.rs_research_authority a, " + loLdcommon.gcResearchDB + ".rs_users_segment b";
                lcSql = lcSql + " WHERE a.firmnumber=:firmnumber AND a.firmnumber=b.firmnumber AND a.userid=b.userid AND a.login_uuid=b.login_uuid";
                lcSql = lcSql + " AND a.deactive is null AND b.segment_now IN ('CAPITAL','F&O') AND b.deactive IS NULL)";
                // The date window runs from 31 days before now to one day after now; a query at
                // noon covers noon 31 days back to noon tomorrow.
                lcSql = lcSql + " AND resrecodtdt > (sysdate-31)";
                lcSql = lcSql + " and resrecodtdt < (sysdate+1)";
                // Both branches keep only resconfirm=5, so STATUS in the result is 'Pending For
                // Supervisor Release' on every row.
                lcSql = lcSql + " AND resconfirm=5";
                // UNION drops rows identical across both branches, but the second branch takes
                // subheadid from RS_SCRIP_INTERNAL, so a call whose subheading differs between the
                // two tables appears twice.
                lcSql = lcSql + " UNION";
                lcSql = lcSql + " select b.subheadid SUBHEADING_ID, a.scripcode SCRIPCODE, ";
                lcSql = lcSql + " a.shortdesc SHORTDESCRIPTION,";
                lcSql = lcSql + " a.resrecodtnum RESEARCHID,";
                lcSql = lcSql + " to_char(resrecodtdt,'dd/mm/yyyy') ISSUEDATE,";
                lcSql = lcSql + " to_char(resrecodtdt,'hh:mi:ss am') TIME,";
                lcSql = lcSql + " decode(resconfirm,1,'Pending For Preview',2,'Bucket',3,'Pending For Release',4,decode(a.pdfversion,null,'Release In Queue','Uploaded'),5,'Pending For Supervisor Release',8,'Doc Created For Decision Maker',6,'Aborted',7,'Decision maker override',9,decode(substr(messagetosupervisor,0,10),'PDFV-After','Uploaded','Doc Created For Decision Maker','To Supervisor After PDF'),'UnKnown') STATUS  ,decode(a.hldorder,1,'Yes',null,'',' ') as hldorder  ";
                lcSql = lcSql + " FROM rsrctradingcall.rs_tradingcall_new a,rsrctradingcall.RS_SCRIP_INTERNAL   b";
                lcSql = lcSql + " WHERE a.firmnumber=:firmnumber";
                // nvl turns a null series into 'NA', which the list then excludes, so calls with
                // no series never come from this branch.
                lcSql = lcSql + "  AND nvl(a.series,'NA') not in ('NA','F','FUTIDX','FUTSTK','X','OP','call','fut','OPTIDX','OPTSTK')";
                lcSql = lcSql + "  and firstpublish_dt > '11-APR-2013' ";
                lcSql = lcSql + "  and a.firmnumber=b.firmnumber";
                lcSql = lcSql + "  and a.scripcode=b.scripcode";
                lcSql = lcSql + "  and a.series=b.series";
                lcSql = lcSql + "  and b.issueid is not null";
                lcSql = lcSql + "  and resrecodtdt > (sysdate-31)";
                lcSql = lcSql + "  and resrecodtdt < (sysdate+1)";
                lcSql = lcSql + "  and resconfirm=5";
                lcSql = lcSql + "  and a.login_uuid IN";
                lcSql = lcSql + " (SELECT a.login_uuid FROM rsrctradingcall.rs_research_authority a, " + loLdcommon.gcResearchDB + ".rs_users_segment b";
                lcSql = lcSql + " WHERE a.firmnumber=:firmnumber AND a.firmnumber=b.firmnumber AND a.userid=b.userid AND a.login_uuid=b.login_uuid";
                lcSql = lcSql + " AND a.deactive is null AND b.segment_now IN ('CAPITAL','F&O') AND b.deactive IS NULL)";
                // ORDER BY applies to the whole union, newest research id first.
                lcSql = lcSql + " ORDER by RESEARCHID desc";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // :firmnumber appears three times in the text; binding by name lets the single
                // parameter fill all three.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter.Fill(dtblTradingcallreport);
                // Closed here so the success path leaves the connection closed before finally
                // disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.gcErrormessage = "Number of records in getTradingcalldetails : " + dtblTradingcallreport.Rows.Count.ToString();
                lcSql = null;
                return dtblTradingcallreport;
            }
            catch (Exception loDotNetException)
            {
                // The line number is read only when the trace ends with a ':line N' suffix; it
                // then takes the first ':line' in the trace, the innermost frame. Without line
                // info it stays 0.
                int lnLineno = 0;
                if (Regex.IsMatch(loDotNetException.StackTrace, @":line (\d+)\s*$"))
                {
                    var match = Regex.Match(loDotNetException.StackTrace, @":line (\d+)\s*$");
                    if (match.Index > 0)
                    {
                        int.TryParse(Regex.Match(loDotNetException.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loDotNetException.Message + "\r\n"
                                          + "\t Method: " + MethodBase.GetCurrentMethod().Name + " LineNo - " + lnLineno.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // lcSql still holds the query text here, since it is cleared only on success, so
                // the log receives the SQL that failed; user id and IP are joined into one
                // argument.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loDotNetException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // Runs after every return and exception, so callers always get gcConn back as
                // null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose(); loLdcommon.gcConn = null;
            }
        }


        /// <summary>
        /// Looks up the uploaded document for the firm, scrip and research id, writes its bytes
        /// into tcFilepath and returns the new file name, or null with gcErrormessage set.
        /// </summary>
        public string  getTradingcalldetdownload(ldclasslibrary loLdcommon,string tcScripcode,string tcResearchID,string tcFilepath)
        {
            DataTable loDocument = new DataTable();
            string lcSql = String.Empty;
            string lcfile;

            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection not established.Please contact Admin Support Team. ";
                    return null;
                }
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Database connection not established.Please contact Admin Support Team. ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // documenttype supplies the written file's extension and filebyte its content;
                // filename and localfilename are fetched but not read below.
                lcSql = " select filebyte FILEBYTE, filename,localfilename, documenttype DOCUMENTTYPE ";
                lcSql += " from rsrctradingcall.RS_DOCUMENT_UPLOAD_TBL a ";
                lcSql += " where firmnumber =:firmnumber";
                lcSql += " and scripcode =:scripcode";
                lcSql += " and researchreportid =:researchid";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("scripcode", tcScripcode));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("researchid", tcResearchID));
                loLdcommon.moDataadapter.Fill(loDocument);
                // No matching upload returns null with 'No data exist.' in gcErrormessage.
                if (loDocument.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No data exist. ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDocument?.Dispose(); loDocument = null;
                    return null;
                }
                // Name is trimmed scrip code, underscore, local timestamp and trimmed
                // DOCUMENTTYPE, e.g. scrip 'XYZ ' with type 'pdf' gives 'XYZ_<dd-MMM-yyyy
                // hhmmss>.pdf'. hh is a 12-hour clock with no am/pm marker.
                lcfile = tcScripcode.Trim() + "_" + DateTime.Now.ToString("dd-MMM-yyyy hhmmss") + "." + Convert.ToString(loDocument.Rows[0]["DOCUMENTTYPE"]).Trim();
                // A separator in the scrip code or document type would place the file outside
                // tcFilepath, so such names are refused.
                if (lcfile.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0)
                {
                    loLdcommon.gcErrormessage = "Invalid file name. ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDocument?.Dispose(); loDocument = null;
                    return null;
                }
                // Only the first matching row is written; FileMode.Create replaces any existing
                // file with the same name.
                FileStream fs = new FileStream(tcFilepath + Path.DirectorySeparatorChar + lcfile, FileMode.Create, FileAccess.ReadWrite);
                // The cast needs FILEBYTE to hold a byte array; a null column makes it throw, and
                // the catch block returns null.
                byte[] blob = (byte[])loDocument.Rows[0]["FILEBYTE"];
                fs.Write(blob, 0, blob.Length);
                fs?.Close(); fs = null;
                // The local buffer is zeroed after writing so the document bytes are not left in
                // it.
                if (blob != null) Array.Clear(blob, 0, blob.Length);
                blob = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return lcfile;
            }
            catch (Exception loDotNetException)
            {
                // Same line-number extraction as in getTradingcalldetails; lnLineno stays 0 when
                // the trace has no ':line' suffix.
                int lnLineno = 0;
                if (Regex.IsMatch(loDotNetException.StackTrace, @":line (\d+)\s*$"))
                {
                    var match = Regex.Match(loDotNetException.StackTrace, @":line (\d+)\s*$");
                    if (match.Index > 0)
                    {
                        int.TryParse(Regex.Match(loDotNetException.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loDotNetException.Message + "\r\n"
                                          + "\t Method: " + MethodBase.GetCurrentMethod().Name + " LineNo - " + lnLineno.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // lcSql holds the document query text at this point and is logged with the error.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loDotNetException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // As in getTradingcalldetails, every exit leaves the adapter disposed and gcConn
                // null, including the 'No data exist.' and invalid-name returns.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
