/*
 * Reads circular and research-report data from a per-firm Oracle schema and writes stored PDF
 * bytes from those tables to files under a caller-given folder. Each public method borrows the
 * open connection and the data-adapter slot held by the passed ldclasslibrary, and reports status
 * through its gcErrormessage. On entry each method requires gcConn to be open. Every exit path
 * passes through a finally block that disposes and nulls both gcConn and moDataadapter, so the
 * caller must supply a fresh open connection before each call. Failures return null. Exceptions
 * are also logged through WriteToErrorLog together with the SQL text built so far.
 */
using BLL;
using Ldcommon;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Returns true only when tcFullPath resolves to a location strictly below tcBasePath. A
        /// file at the base folder itself, or a path that climbs out through "..", returns false.
        /// The download methods call it before creating any file.
        /// </summary>
        private static bool IsInsideFolder(string tcBasePath, string tcFullPath)
        {
            // The separator is appended before normalising so a sibling folder with a longer name
            // cannot pass the prefix test. For example, base C:\data becomes C:\data\, and
            // C:\database\x.pdf does not start with it. A null base is treated as empty, leaving
            // only the separator for GetFullPath to resolve.
            string lcBase = Path.GetFullPath((tcBasePath ?? string.Empty) + Path.DirectorySeparatorChar);
            string lcTarget = Path.GetFullPath(tcFullPath);
            return lcTarget.Length > lcBase.Length && lcTarget.StartsWith(lcBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns every row of customized_circular whose active_yn is '1', with id, exchange code,
        /// segment, file name and circular number. On success gcErrormessage is set to the row
        /// count. Null means the connection was not open, the process bitness check failed, or the
        /// query threw.
        /// </summary>
        public DataTable getCirculardetails(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loTable = new DataTable();
            string lcSqlStatement = string.Empty;
            try
            {
                // The connection must already be open when this method is called. An early return
                // still runs the finally block, so gcConn is disposed and nulled even on this
                // path.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Error occurred while calling the Fetchcircular_data";
                    return null;
                }

                //Check whether Calling Application process' architecture(OS)
                if (Environment.Is64BitOperatingSystem)
                {
                    // A 32-bit process on a 64-bit OS is refused before any SQL runs. The
                    // connection is closed here, and the finally block then disposes it.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please contact Support team to resolve the issue";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                // The statement is built by appending fragments, so each fragment keeps its own
                // leading space to stay separate from the one before.
                lcSqlStatement = "SELECT ";
                lcSqlStatement = lcSqlStatement + " cc.circular_id circular_id";
                lcSqlStatement = lcSqlStatement + " ,cc.exchange_code exchange_code";
                lcSqlStatement = lcSqlStatement + " ,cc.segment segment";
                lcSqlStatement = lcSqlStatement + " ,cc.pdf_file pdf_file";
                lcSqlStatement = lcSqlStatement + " ,cc.circular_no circular_no";
                lcSqlStatement = lcSqlStatement + " FROM ";
                // The schema name is "ucidatabase" followed by gcFirmnumber. For example, firm
                // number 7 reads from ucidatabase7.customized_circular.
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".customized_circular cc";
                lcSqlStatement = lcSqlStatement + " WHERE (cc.active_yn = '1') ";


                // The adapter is stored on the shared ldclasslibrary rather than in a local
                // variable, so the finally block can dispose it whatever path the method takes.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);

                // The connection is closed before the row count is written. The finally block
                // still disposes and nulls it afterwards.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // gcErrormessage carries a status on success as well. For example, three active
                // circulars give "Rows returned :3".
                loLdcommon.gcErrormessage = "Rows returned :" + loTable.Rows.Count;

                lcSqlStatement = null;


                return loTable;
            }
            catch (Exception oException)
            {
                // Stays 0 when the stack trace carries no ":line N" text, for example when no
                // symbol file is deployed.
                int ln_linenumber = 0;
                // The pattern is anchored to the end, so this test only passes when the last frame
                // of the trace ends with a line number.
                if (Regex.IsMatch(oException.StackTrace, @":line\s\d+$"))
                {
                    if (Regex.Match(oException.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out ln_linenumber);
                }

                // Produces text such as " Message :<error>", a newline, then " Line Number :
                // getCirculardetails - 56". The method name comes from reflection, not from a
                // literal.
                loLdcommon.gcErrormessage = " Message :" + oException.Message + Environment.NewLine + " Line Number : " + MethodBase.GetCurrentMethod().Name + " - " + ln_linenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                //To Write the error to error Log table
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);

                // The catch returns null like the early exits. Callers can only tell these cases
                // apart through gcErrormessage.
                return null;
            }
            finally
            {
                // Runs after every return, including the success return. After this call,
                // moDataadapter and gcConn on the shared object are null.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                // Because the connection is disposed here, a second method in this file cannot
                // reuse the same ldclasslibrary without a new gcConn being assigned.
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }

        public string getCirculardownload(Ldcommon.ldclasslibrary loLdcommon, string tcCircularid, string tcFilepath, string tcFilename)
        {
            DataTable loTable = new DataTable();
            string lcSqlStatement = string.Empty;
            try
            {
                // Same open-connection precondition as the listing method. The status text is
                // shared between both methods.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Error occurred while calling the Fetchcircular_data";
                    return null;
                }

                //Check whether Calling Application process' architecture(OS)
                if (Environment.Is64BitOperatingSystem)
                {
                    // Same bitness refusal as the listing method, applied before the blob query
                    // runs.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please contact Support team to resolve the issue";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                lcSqlStatement = "SELECT ";
                lcSqlStatement = lcSqlStatement + " CC.PDF_FILE_SOURCE ";
                lcSqlStatement = lcSqlStatement + "   FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".customized_circular CC";
                lcSqlStatement = lcSqlStatement + " WHERE ";
                // The id is bound as the :circularid parameter rather than appended to the text.
                // Only the schema name is concatenated.
                lcSqlStatement = lcSqlStatement + " CIRCULAR_ID = :circularid";


                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // A null id is sent as DBNull. The comparison CIRCULAR_ID = NULL matches nothing
                // in SQL, so the zero-row branch below returns null.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("circularid", (object)tcCircularid ?? DBNull.Value));
                loLdcommon.moDataadapter.Fill(loTable);
                // An unknown id produces the generic "Internal Error Occurred!" text. The table is
                // disposed here because this path returns before the normal cleanup.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Internal Error Occurred!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loTable?.Dispose(); loTable = null;
                    return null;
                }

                //Request to save the file in folder

                //File path to store the file in the server
                string lcFilepath = tcFilepath + Path.DirectorySeparatorChar + loLdcommon.gcUserid.Trim() + "\\" + tcFilename;

                // The file path was built above from the base folder, the trimmed user id and
                // tcFilename. Here tcFilename is checked so that a value such as "..\..\x.pdf"
                // cannot place the file outside tcFilepath; such a path fails and returns null.
                if (!IsInsideFolder(tcFilepath, lcFilepath))
                {
                    loLdcommon.gcErrormessage = "Internal Error Occurred!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loTable?.Dispose(); loTable = null;
                    return null;
                }

                // FileMode.Create overwrites an existing file of the same name. The user-id folder
                // is not created here, so if it is missing the constructor throws and the catch
                // block returns null.
                FileStream loFileStream = new FileStream(lcFilepath, FileMode.Create, FileAccess.ReadWrite);
                // Only the first row is used. A DBNull blob fails the byte[] cast and ends in the
                // catch block.
                byte[] laFilebytes = (byte[])loTable.Rows[0]["PDF_FILE_SOURCE"];
                loFileStream.Write(laFilebytes, 0, laFilebytes.Length);
                // The stream is closed before the buffer is cleared. A throw during Write skips
                // both lines and goes to the catch block.
                loFileStream.Close(); loFileStream?.Dispose();
                // The buffer is zeroed once the bytes are on disk, so the blob does not stay in
                // this array.
                Array.Clear(laFilebytes, 0, laFilebytes.Length); laFilebytes = null;

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcSqlStatement = null;

                loTable?.Dispose(); loTable = null;

                // The return value is relative to tcFilepath and always uses a backslash. It
                // matches the folder and name that were just written.
                return loLdcommon.gcUserid.Trim() + "\\" + tcFilename;

            }
            catch (Exception oException)
            {
                int ln_linenumber = 0;
                // This catch also receives errors from the file steps, such as a missing folder or
                // a denied write. lcSqlStatement is cleared only after the write, so it is still
                // logged with those errors.
                if (Regex.IsMatch(oException.StackTrace, @":line\s\d+$"))
                {
                    if (Regex.Match(oException.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out ln_linenumber);
                }

                // Same message layout as the listing method, with this method's name taken from
                // reflection.
                loLdcommon.gcErrormessage = " Message :" + oException.Message + Environment.NewLine + " Line Number : " + MethodBase.GetCurrentMethod().Name + " - " + ln_linenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                //To Write the error to error Log table
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);

                // The file may already exist on disk if the error came after Write. The method
                // still returns null.
                return null;
            }
            finally
            {
                // The adapter and connection are released here on every path, including the early
                // returns for a missing row and a rejected path.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Runs one large aggregate query that joins customized_research_report to per-(scrip_code,
        /// research_id) figures drawn from tran_events_log, user_activity_log and related tables.
        /// It returns the result as a DataTable. On success gcErrormessage holds the row count, and
        /// null means failure as in the other methods.
        /// </summary>
        public DataTable getResearchdetails(Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loTable = new DataTable();
            string lcSqlStatement = string.Empty;
            try
            {
                // Same open-connection precondition and the same status text as the circular
                // methods.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Error occurred while calling the Fetchcircular_data";
                    return null;
                }

                //Check whether Calling Application process' architecture(OS)
                if (Environment.Is64BitOperatingSystem)
                {
                    // Same 32-bit-process refusal as the other methods, checked before the long
                    // query is built.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please contact Support team to resolve the issue";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                // The outer select returns a fixed set of aliased columns. Some come from the dd
                // subquery and the rest are literals.
                lcSqlStatement = "SELECT ";
                // Literal columns such as this one give every row the same value ('BSE', 0, '' or
                // null), whatever the report.
                lcSqlStatement = lcSqlStatement + " 'BSE' scrip_company ";
                lcSqlStatement = lcSqlStatement + " ,0 sublabm_status";
                lcSqlStatement = lcSqlStatement + " ,0 codmodel_code";
                lcSqlStatement = lcSqlStatement + " ,0 flabel_status";
                lcSqlStatement = lcSqlStatement + " ,0 indmodel_code";
                lcSqlStatement = lcSqlStatement + " ,'0' stockstatus_code";
                lcSqlStatement = lcSqlStatement + " ,dd.scrip_code scrip_code";
                lcSqlStatement = lcSqlStatement + " ,dd.research_id ref_no";
                lcSqlStatement = lcSqlStatement + " ,null remarks";
                // decode returns 0 when total_served equals '0' and skips the division. Otherwise
                // it returns total_served divided by downloaddetails times 100. For example, 3
                // served over 12 downloads gives 25. A nonzero total_served over zero downloads
                // makes Oracle raise a divide error, which ends in the catch block.
                lcSqlStatement = lcSqlStatement + " ,decode(dd.total_served,'0',0,(dd.total_served/dd.downloaddetails)*100) abu";
                // Same percentage pattern as the previous column. For example, 2 removed over 8
                // popups gives 25, and 0 removed gives 0 without dividing.
                lcSqlStatement = lcSqlStatement + " ,decode(dd.total_removed,'0',0,(dd.total_removed/dd.Popupdetails)*100) cancelpaper";
                lcSqlStatement = lcSqlStatement + " ,dd.downloaddetails total_pageclicks";
                // A report with no fa_code gets 0 instead of null.
                lcSqlStatement = lcSqlStatement + " ,nvl(dd.fa_code,0) famodel_code";
                lcSqlStatement = lcSqlStatement + " ,dd.documents_name finance_file_dir";
                lcSqlStatement = lcSqlStatement + " ,dd.documents_name blob_title";
                lcSqlStatement = lcSqlStatement + " ,'' blog_heading";
                // maxtimegap and moreclickgap are renamed from the pickup-time columns computed
                // inside dd.
                lcSqlStatement = lcSqlStatement + " ,dd.maxpickup_time maxtimegap";
                lcSqlStatement = lcSqlStatement + " ,0 card_removed";
                lcSqlStatement = lcSqlStatement + " ,0 card_maximized";
                lcSqlStatement = lcSqlStatement + " ,dd.Popupclicks moretabclicks";
                lcSqlStatement = lcSqlStatement + " ,null entry_usermodule";
                lcSqlStatement = lcSqlStatement + " ,dd.Popupdetails popupdetails";
                lcSqlStatement = lcSqlStatement + " ,dd.popupfivedetails popupfivedetails";
                lcSqlStatement = lcSqlStatement + " ,dd.Popupminimumdetails popupminimumdetails";
                lcSqlStatement = lcSqlStatement + " ,dd.popupfordetails popupfordetails";
                lcSqlStatement = lcSqlStatement + " ,dd.minimumpickup_time moreclickgap";
                lcSqlStatement = lcSqlStatement + " ,dd.remback_clicks remback_clicks";
                lcSqlStatement = lcSqlStatement + " ,dd.popup3fivedetails popup3fivedetails";
                lcSqlStatement = lcSqlStatement + " ,dd.popup3minimumdetails popup3minimumdetails";
                lcSqlStatement = lcSqlStatement + " ,0 codmodel_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 slbm_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 stockfun_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 flabel_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 fa_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 preview_clickdet";
                lcSqlStatement = lcSqlStatement + " ,'' panelmore_clickdet";
                lcSqlStatement = lcSqlStatement + " ,'' paneldownload_clickdet";
                lcSqlStatement = lcSqlStatement + " ,'' panelview_clickdet";
                lcSqlStatement = lcSqlStatement + " ,0 monthdays ";
                lcSqlStatement = lcSqlStatement + " , 0 remove_clicks ";
                lcSqlStatement = lcSqlStatement + " FROM ";
                // The report table is read twice: once here for the outer rows, and once inside dd
                // where it supplies ifpopupclick.
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".customized_research_report cr ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                lcSqlStatement = lcSqlStatement + "w.scrip_code scrip_code ";
                lcSqlStatement = lcSqlStatement + ", w.research_id research_id ";
                lcSqlStatement = lcSqlStatement + ", w.minimumpickup_time ";
                lcSqlStatement = lcSqlStatement + ", w.maximumpickup_time maxpickup_time ";
                lcSqlStatement = lcSqlStatement + ", 0 SL_clicks ";
                lcSqlStatement = lcSqlStatement + ", w.remback_clicks ";
                lcSqlStatement = lcSqlStatement + ", 0 SUH_clicks ";
                lcSqlStatement = lcSqlStatement + ", 0 RT_Clicks ";
                lcSqlStatement = lcSqlStatement + ", popuppi.clickcount Popupclicks ";
                lcSqlStatement = lcSqlStatement + ", 0 remove_clicks ";
                lcSqlStatement = lcSqlStatement + ", w.total_download downloaddetails ";
                lcSqlStatement = lcSqlStatement + ", w.total_popup Popupdetails ";
                lcSqlStatement = lcSqlStatement + ", w.isiosdownload iosdownload ";
                lcSqlStatement = lcSqlStatement + ", w.ispopupdetails iospopup ";
                lcSqlStatement = lcSqlStatement + ", 0 downloady ";
                lcSqlStatement = lcSqlStatement + ", 0 marginownmax ";
                lcSqlStatement = lcSqlStatement + ", 0 indirectownmax ";
                lcSqlStatement = lcSqlStatement + ", 0 quoteownmax ";
                // Splits the value into whole hours and the remaining minutes. For example, 135
                // gives "2 Hrs 15 minutes" and 45 gives "0 Hrs 45 minutes". Both branches produce
                // the same layout, and the ELSE branch spells the zero out.
                lcSqlStatement = lcSqlStatement + ", (CASE WHEN (trunc(w.maximumpickup_time / 60)) > 0 THEN ((trunc(w.maximumpickup_time / 60)) || ' Hrs ' || (w.maximumpickup_time - ((trunc(w.maximumpickup_time / 60)) * 60) || ' minutes')) ELSE ('0 Hrs ' || (w.maximumpickup_time - ((trunc(w.maximumpickup_time / 60)) * 60) || ' minutes')) END) maxtimeopen ";
                // Same hour-and-minute formatting, applied to minimumpickup_time. The remainder
                // keeps any fraction, so 90.5 gives "1 Hrs 30.5 minutes".
                lcSqlStatement = lcSqlStatement + ", (CASE WHEN (trunc(w.minimumpickup_time / 60)) > 0 THEN ((trunc(w.minimumpickup_time / 60)) || ' Hrs ' || (w.minimumpickup_time - ((trunc(w.minimumpickup_time / 60)) * 60) || ' minutes')) ELSE ('0 Hrs ' || (w.minimumpickup_time - ((trunc(w.minimumpickup_time / 60)) * 60) || ' minutes')) END) mintimeopen ";
                lcSqlStatement = lcSqlStatement + ", 0 savechange_yesno ";
                lcSqlStatement = lcSqlStatement + ", NULL resource_link ";
                lcSqlStatement = lcSqlStatement + ", NULL resource_link_flabel ";
                lcSqlStatement = lcSqlStatement + ", NULL panel_event ";
                lcSqlStatement = lcSqlStatement + ", 0 download_count ";
                lcSqlStatement = lcSqlStatement + ", nvl(screensize.total_download, 0) screensize_download ";
                lcSqlStatement = lcSqlStatement + ", nvl(screensize.total_popup, 0) screensize_popup ";
                lcSqlStatement = lcSqlStatement + ", w.total_download ";
                lcSqlStatement = lcSqlStatement + ", w.total_popup ";
                lcSqlStatement = lcSqlStatement + ", 0 Popup3minimumdetails ";
                lcSqlStatement = lcSqlStatement + ", 0 Popup3fivedetails ";
                lcSqlStatement = lcSqlStatement + ", 0 Popupminimumdetails ";
                lcSqlStatement = lcSqlStatement + ", popuppi.popupfordetails ";
                lcSqlStatement = lcSqlStatement + ", popuppi.popupfivedetails ";
                lcSqlStatement = lcSqlStatement + ", NULL ";
                // decode falls back to the sum of the fourth- and fifth-bucket counts only when
                // popuppicount is null. Otherwise it uses popuppicount as is.
                lcSqlStatement = lcSqlStatement + ", decode(popuppi.popuppicount,null,(w.popupfourdetails+w.popupfivedetails),popuppi.popuppicount) Popuppidetails ";
                lcSqlStatement = lcSqlStatement + ", 0 ";
                lcSqlStatement = lcSqlStatement + ", 0 ";
                lcSqlStatement = lcSqlStatement + ", w.total_served ";
                lcSqlStatement = lcSqlStatement + ", w.total_removed ";
                lcSqlStatement = lcSqlStatement + ", 0 ";
                lcSqlStatement = lcSqlStatement + ", '' ";
                lcSqlStatement = lcSqlStatement + ", '' ";
                lcSqlStatement = lcSqlStatement + ", '' ";
                lcSqlStatement = lcSqlStatement + ", 0 ";
                lcSqlStatement = lcSqlStatement + ", 0 ";
                lcSqlStatement = lcSqlStatement + ", w.popupfordetails popupfordetails ";
                lcSqlStatement = lcSqlStatement + ", cr.ifpopupclick as ifpopupclick ";
                lcSqlStatement = lcSqlStatement + " FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".customized_research_report cr ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id research_id ";
                lcSqlStatement = lcSqlStatement + ",trel.downloaddetails ";
                lcSqlStatement = lcSqlStatement + ",trel.Popupdetails ";
                // NVL turns counts for groups that have no phis match into 0, because phis is
                // joined to trel with (+) below.
                lcSqlStatement = lcSqlStatement + ",NVL(phis.isiosdownload,0) isiosdownload ";
                lcSqlStatement = lcSqlStatement + ",NVL(phis.iospopup,0) iospopup ";
                lcSqlStatement = lcSqlStatement + ",NVL(phis.mdownload,0) mdownload ";
                lcSqlStatement = lcSqlStatement + ",NVL(phis.filedownload,0) filedownload ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                // Counts, per scrip_code and research_id, the source 'R' events named 'O' and
                // those named 'M'. Rows with a null scrip_code or research_id are left out.
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'O' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) downloaddetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'M' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) Popupdetails ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "trel.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id) trel ";
                lcSqlStatement = lcSqlStatement + ",(SELECT ";
                lcSqlStatement = lcSqlStatement + "phis.scrip_code scrip_code ";
                lcSqlStatement = lcSqlStatement + ",phis.research_id research_id ";
                // Splits the same events by fb_source. 'I' is counted for both 'O' and 'M' events,
                // 'M' for 'O' events, and a null fb_source for 'O' events. For example, an 'O'
                // event with fb_source 'I' adds 1 to isiosdownload only.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN phis.fb_source = 'I' AND phis.event_name = 'O' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) isiosdownload ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN phis.fb_source = 'I' AND phis.event_name = 'M' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) iospopup ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN phis.fb_source = 'M' AND phis.event_name = 'O' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) mdownload ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN phis.fb_source IS NULL AND phis.event_name = 'O' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) filedownload ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log phis ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "phis.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND phis.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND phis.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "phis.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",phis.research_id) phis ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // In Oracle's (+) syntax the marked side is optional, so every trel group is kept
                // even when phis has no matching group.
                lcSqlStatement = lcSqlStatement + "trel.scrip_code = phis.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id = phis.research_id(+) ";
                lcSqlStatement = lcSqlStatement + ") phis ";
                lcSqlStatement = lcSqlStatement + ",(SELECT ";
                lcSqlStatement = lcSqlStatement + "popuppi.* ";
                lcSqlStatement = lcSqlStatement + ",(SELECT ";
                // This inner select has no link to the row around it, so it sums the two bucket
                // counts over all groups together.
                lcSqlStatement = lcSqlStatement + "SUM(NVL(popuppi.popupfourdetails, 0) + NVL(popuppi.popupfivedetails, 0)) ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id research_id ";
                // seconds is divided by 1000 before bucketing. For example, 3000 gives 3, which
                // counts in the <5, =3, <=5 and IN (3,5) buckets. 4500 gives 4.5, which counts
                // only in <5 and <=5.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) < 5 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popupminimumdetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) = 5 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popupfivedetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) > 5 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popupfordetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) = 3 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popup3fivedetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) < 3 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popup3minimumdetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) <= 5 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popupfourdetails ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) > 5 THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popupfivedetails ";
                // Counts only values of exactly 3 or 5 after the division, so 3000 and 5000 count
                // here but 4000 does not.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN (ppm.seconds / 1000) IN (3,5) THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popuppicount ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + ",ucidatabase" + loLdcommon.gcFirmnumber + ".tran_pagecalculation ppm ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // This is an inner join, so events without a tran_pagecalculation row add nothing
                // to these buckets.
                lcSqlStatement = lcSqlStatement + "trel.EVENT_ID = ppm.EVENTS_ID ";
                lcSqlStatement = lcSqlStatement + "AND trel.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id) popuppi ";
                lcSqlStatement = lcSqlStatement + ") popuppi ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                // Both columns take the largest seconds value in the group. This one divides it by
                // 1000 and then by 60, while the next keeps the raw value. A null seconds counts
                // as 0.
                lcSqlStatement = lcSqlStatement + "MAX(NVL(trel.seconds, 0) / 1000 / 60) minimumpickup_time ";
                lcSqlStatement = lcSqlStatement + ",MAX(NVL(trel.seconds, 0)) maximumpickup_time ";
                lcSqlStatement = lcSqlStatement + ",trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ", trel.click_type ";
                lcSqlStatement = lcSqlStatement + ", trel.fileextension ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + ", ucidatabase" + loLdcommon.gcFirmnumber + ".tran_timediff ttime ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "trel.EVENT_ID = ttime.events_id ";
                lcSqlStatement = lcSqlStatement + "AND trel.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                // The grouping also includes click_type and fileextension, so one scrip_code and
                // research_id pair can produce several rows here.
                lcSqlStatement = lcSqlStatement + ", click_type ";
                lcSqlStatement = lcSqlStatement + ", fileextension ";
                lcSqlStatement = lcSqlStatement + ") w ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",trel.total_clicks totalclicks ";
                lcSqlStatement = lcSqlStatement + ",SUM(trel.total_clicks) FStotal_clicks ";
                lcSqlStatement = lcSqlStatement + ",SUM(trel.total_other_clicks) FSothertotal_clicks ";
                // movementdetails is the 'MC' count minus the count of rows without an External or
                // Hyperlink footer, summed per group. For example, 4 clicks with 3 such rows gives
                // 1.
                lcSqlStatement = lcSqlStatement + ",SUM(trel.total_clicks - trel.total_other_clicks) movementdetails ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",trel.event_id ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'MC' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_clicks ";
                // A row whose footer contains 'External' or 'Hyperlink' adds 0 and every other row
                // adds 1. An event with no tran_position match has a null footer, the LIKE tests
                // are not true, and it also adds 1.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN ppt.pagefooter_text1 LIKE '%External%' OR ppt.pagefooter_text1 LIKE '%Hyperlink%' THEN 0 ";
                lcSqlStatement = lcSqlStatement + "ELSE 1 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_other_clicks ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + ",ucidatabase" + loLdcommon.gcFirmnumber + ".tran_position ppt ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.source = 'R' ";
                // The (+) keeps events that have no tran_position row, so they still count toward
                // total_clicks.
                lcSqlStatement = lcSqlStatement + "AND trel.EVENT_ID = ppt.EVENTS_ID(+) ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",trel.event_id) trel ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",total_clicks";
                lcSqlStatement = lcSqlStatement + ") totalmove ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                // Counts, per scrip_code and research_id, the activity rows whose gap to the next
                // activity row is at least 5.
                lcSqlStatement = lcSqlStatement + "COUNT(*) clickcount ";
                lcSqlStatement = lcSqlStatement + ",scrip_code ";
                lcSqlStatement = lcSqlStatement + ",research_id ";
                lcSqlStatement = lcSqlStatement + ",popupfordetails popupfordetails ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "* ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "ae.log_detailid ";
                lcSqlStatement = lcSqlStatement + ",ae.entry_on ";
                lcSqlStatement = lcSqlStatement + ",ae.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",ae.research_id ";
                lcSqlStatement = lcSqlStatement + ",'' popupfordetails ";
                // LEAD is ordered by entry_on over all rows together, with no partition by
                // scrip_code or research_id. The latest row has no successor and gets 0.
                lcSqlStatement = lcSqlStatement + ",(CASE WHEN LEAD(ae.entry_on) OVER (ORDER BY ae.entry_on) IS NULL THEN 0 ";
                // The difference is multiplied by 86400, the number of seconds in a day. For
                // example, entries at 10:00:00 and 10:00:07 give the first row 7, so it passes the
                // >= 5 filter.
                lcSqlStatement = lcSqlStatement + "ELSE (LEAD(ae.entry_on) OVER (ORDER BY ae.entry_on) - ae.entry_on) * 86400 ";
                lcSqlStatement = lcSqlStatement + "END) AS popuptimediff ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "(SELECT ";
                lcSqlStatement = lcSqlStatement + "ae.log_detailid ";
                lcSqlStatement = lcSqlStatement + ",ae.entry_on ";
                lcSqlStatement = lcSqlStatement + ",jrnl.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",jrnl.research_id ";
                lcSqlStatement = lcSqlStatement + ",'' popupfordetails ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".user_activity_log ae ";
                lcSqlStatement = lcSqlStatement + ",ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log jrnl ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "ae.event_detailid = jrnl.EVENT_ID ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.scrip_code IS NOT NULL ";
                // Only activity rows with these module_id and activitytype_id codes feed the gap
                // calculation.
                lcSqlStatement = lcSqlStatement + "AND ae.module_id ='046' ";
                lcSqlStatement = lcSqlStatement + "AND ae.activitytype_id = '006' ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "ae.log_detailid ";
                lcSqlStatement = lcSqlStatement + ",ae.entry_on ";
                lcSqlStatement = lcSqlStatement + ",jrnl.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",jrnl.research_id ";
                lcSqlStatement = lcSqlStatement + ") ae ";
                lcSqlStatement = lcSqlStatement + ") ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // Applied after LEAD is computed, so rows removed here still served as the "next"
                // row for their predecessor.
                lcSqlStatement = lcSqlStatement + "popuptimediff >= 5 ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "scrip_code ";
                lcSqlStatement = lcSqlStatement + ",research_id ";
                lcSqlStatement = lcSqlStatement + ") popuppi ";
                lcSqlStatement = lcSqlStatement + ",(SELECT ";
                lcSqlStatement = lcSqlStatement + "jrnl.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",jrnl.research_id ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(ae.total_download, 0)) total_download ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(ae.total_remove, 0)) total_removed ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(ae.total_popup, 0)) total_popup ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log jrnl ";
                lcSqlStatement = lcSqlStatement + ",(SELECT ";
                lcSqlStatement = lcSqlStatement + "ae.event_detailid ";
                // Each event_detailid gets three counts, each chosen by a module_id and
                // activitytype_id pair. An activity row adds 1 only to the count whose pair it
                // matches.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN ae.module_id = '046' ";
                lcSqlStatement = lcSqlStatement + "AND ";
                lcSqlStatement = lcSqlStatement + "ae.activitytype_id = '005' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_remove ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN ae.module_id = '046' ";
                lcSqlStatement = lcSqlStatement + "AND ";
                lcSqlStatement = lcSqlStatement + "ae.activitytype_id = '006' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_popup ";
                // This pair uses a different module_id from the other two. total_download
                // therefore counts a separate kind of activity row.
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN ae.module_id = '006' ";
                lcSqlStatement = lcSqlStatement + "AND ";
                lcSqlStatement = lcSqlStatement + "ae.activitytype_id = '001' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_download ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".user_activity_log ae ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "ae.event_detailid IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "ae.event_detailid ";
                lcSqlStatement = lcSqlStatement + ") ae ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // The (+) keeps events with no activity rows. NVL then turns their missing counts
                // into 0 in the sums above.
                lcSqlStatement = lcSqlStatement + "jrnl.EVENT_ID = ae.event_detailid(+) ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND jrnl.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "jrnl.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",jrnl.research_id ";
                lcSqlStatement = lcSqlStatement + ") ae ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'O' ";
                // Splits 'O' events by fileextension, counting 'Web' and 'PDF' separately. Other
                // extensions are not counted in either column.
                lcSqlStatement = lcSqlStatement + "AND fileextension = 'Web' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) webdownload ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'O' ";
                lcSqlStatement = lcSqlStatement + "AND fileextension = 'PDF' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) pdfdownload ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "trel.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ", trel.research_id) sizedetails ";
                lcSqlStatement = lcSqlStatement + ", (SELECT ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'O' ";
                // Only events whose source_screenresolution is exactly the text '<1440' count
                // toward these two totals.
                lcSqlStatement = lcSqlStatement + "AND trel.source_screenresolution = '<1440' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_download ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'M' ";
                lcSqlStatement = lcSqlStatement + "AND trel.source_screenresolution = '<1440' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_popup ";
                // 'MC', 'LUC' and 'PLC' events are counted whatever their screen resolution.
                lcSqlStatement = lcSqlStatement + ", SUM(NVL(CASE WHEN trel.event_name = 'MC' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) total_moreclick ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'LUC' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) downloadlinkclick ";
                lcSqlStatement = lcSqlStatement + ",SUM(NVL(CASE WHEN trel.event_name = 'PLC' THEN 1 ";
                lcSqlStatement = lcSqlStatement + "ELSE 0 ";
                lcSqlStatement = lcSqlStatement + "END, 0)) popuplinkclick ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".tran_events_log trel ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                lcSqlStatement = lcSqlStatement + "trel.source = 'R' ";
                lcSqlStatement = lcSqlStatement + "AND trel.research_id IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "AND trel.scrip_code IS NOT NULL ";
                lcSqlStatement = lcSqlStatement + "GROUP BY ";
                lcSqlStatement = lcSqlStatement + "trel.scrip_code ";
                lcSqlStatement = lcSqlStatement + ",trel.research_id ";
                lcSqlStatement = lcSqlStatement + ") screensize ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // The (+) marks the optional side of each join. Report rows in cr are kept when w
                // has no match, and w rows are kept when popuppi, totalmove, ae or screensize have
                // no match.
                lcSqlStatement = lcSqlStatement + "cr.research_id = w.research_id(+) ";
                lcSqlStatement = lcSqlStatement + "AND cr.scrip_code = w.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.scrip_code = popuppi.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.research_id = popuppi.research_id(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.scrip_code = totalmove.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.research_id = totalmove.research_id(+) ";
                // The phis and sizedetails conditions have no (+), so a w row without a matching
                // phis or sizedetails group is dropped.
                lcSqlStatement = lcSqlStatement + "AND phis.scrip_code = w.scrip_code ";
                lcSqlStatement = lcSqlStatement + "AND phis.research_id = w.research_id ";
                lcSqlStatement = lcSqlStatement + "AND w.scrip_code = sizedetails.scrip_code ";
                lcSqlStatement = lcSqlStatement + "AND w.research_id = sizedetails.research_id ";
                lcSqlStatement = lcSqlStatement + "AND w.scrip_code = ae.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.research_id = ae.research_id(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.scrip_code = screensize.scrip_code(+) ";
                lcSqlStatement = lcSqlStatement + "AND w.research_id = screensize.research_id(+) ";
                lcSqlStatement = lcSqlStatement + ") dd ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // Report rows are inner-joined to dd on both keys, so a report without event data
                // in dd does not appear in the result.
                lcSqlStatement = lcSqlStatement + "cr.scrip_code = dd.scrip_code ";
                lcSqlStatement = lcSqlStatement + "AND cr.research_id = dd.research_id ";
                // Reports with a null research_id are excluded even when the other keys would
                // match.
                lcSqlStatement = lcSqlStatement + " AND cr.research_id is not null ";

                // The whole statement is sent as one query. Any Oracle error, such as a divide by
                // zero in the percentage columns, reaches the catch block.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // As in the circular listing, a successful call leaves "Rows returned :N" in
                // gcErrormessage.
                loLdcommon.gcErrormessage = "Rows returned :" + loTable.Rows.Count;

                lcSqlStatement = null;


                return loTable;
            }
            catch (Exception oException)
            {
                int ln_linenumber = 0;
                // Same line-number extraction as the other methods. On failure the full statement
                // text is passed to WriteToErrorLog.
                if (Regex.IsMatch(oException.StackTrace, @":line\s\d+$"))
                {
                    if (Regex.Match(oException.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out ln_linenumber);
                }

                loLdcommon.gcErrormessage = " Message :" + oException.Message + Environment.NewLine + " Line Number : " + MethodBase.GetCurrentMethod().Name + " - " + ln_linenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                //To Write the error to error Log table
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);

                return null;
            }
            finally
            {
                // The connection and adapter are released whether or not the large query
                // succeeded.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Fetches the pdf_document_file bytes for one scrip code and research id. It writes them
        /// under tcFilepath in a new timestamped subfolder and returns the path relative to
        /// tcFilepath. Null means no row was found, the path left the base folder, or an error
        /// occurred.
        /// </summary>
        public string getResearchdetdownload(Ldcommon.ldclasslibrary loLdcommon, string tcScripcode, string tcResearchId, string tcFilepath)
        {
            DataTable loTable = new DataTable();
            string lcSqlStatement = string.Empty;
            try
            {
                // Same open-connection precondition as the other methods.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB Error occurred while calling the Fetchcircular_data";
                    return null;
                }

                //Check whether Calling Application process' architecture(OS)
                if (Environment.Is64BitOperatingSystem)
                {
                    // Same 32-bit-process refusal before the blob query.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please contact Support team to resolve the issue";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                lcSqlStatement = "SELECT ";
                lcSqlStatement = lcSqlStatement + " pdf_document_file ";
                lcSqlStatement = lcSqlStatement + "FROM ";
                lcSqlStatement = lcSqlStatement + "ucidatabase" + loLdcommon.gcFirmnumber + ".customized_research_report ";
                lcSqlStatement = lcSqlStatement + "WHERE ";
                // Both keys are bound as parameters, and a row is returned only when both match.
                lcSqlStatement = lcSqlStatement + "scrip_code = :scripcode";
                lcSqlStatement = lcSqlStatement + " AND research_id = :researchid";


                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Null arguments become DBNull and match no row. The method then returns at the
                // zero-row check, before the Trim calls further down could see a null.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("scripcode", (object)tcScripcode ?? DBNull.Value));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("researchid", (object)tcResearchId ?? DBNull.Value));
                loLdcommon.moDataadapter.Fill(loTable);
                // When several rows match, only the first is written.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Internal Error Occurred!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loTable?.Dispose(); loTable = null;
                    return null;
                }

                //Request to save the file in folder
                string lcFileName = tcScripcode.Trim() + "\\"+ DateTime.Now.ToString("dd-MM-yyyyHHmmssff") +"\\" + tcResearchId.Trim() + ".pdf";

                //File path to store the file in the server
                if (!IsInsideFolder(tcFilepath, tcFilepath + Path.DirectorySeparatorChar + lcFileName))
                {
                    // The relative name built above is <trimmed scrip code>\<timestamp>\<trimmed
                    // research id>.pdf. The timestamp format dd-MM-yyyyHHmmssff is 18 characters
                    // and ends in hundredths of a second. Trimmed values containing ".." that
                    // resolve outside tcFilepath are rejected here.
                    loLdcommon.gcErrormessage = "Internal Error Occurred!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loTable?.Dispose(); loTable = null;
                    return null;
                }

                // Unlike the circular download, this creates the scrip-code and timestamp folders
                // first, so the FileStream below can open the file.
                Directory.CreateDirectory(Path.GetDirectoryName(tcFilepath + Path.DirectorySeparatorChar + lcFileName));
                // FileMode.Create overwrites an existing file. This only happens if two calls
                // build the same scrip code, research id and hundredth of a second.
                FileStream loFileStream = new FileStream(tcFilepath + Path.DirectorySeparatorChar + lcFileName, FileMode.Create, FileAccess.ReadWrite);
                // A DBNull blob fails this cast, and the catch block returns null after the
                // folders have already been created.
                byte[] laFilebytes = (byte[])loTable.Rows[0]["pdf_document_file"];
                loFileStream.Write(laFilebytes, 0, laFilebytes.Length);
                loFileStream?.Close();
                loFileStream?.Dispose();
                // The buffer is zeroed after the file is written and closed.
                Array.Clear(laFilebytes, 0, laFilebytes.Length); laFilebytes = null;

                // The connection is closed here and disposed in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcSqlStatement = null;

                // The returned name is relative to tcFilepath and always uses backslashes,
                // matching the folders created above.
                return lcFileName;

            }
            catch (Exception oException)
            {
                int ln_linenumber = 0;
                // Same line-number extraction as the other methods. File-system errors from the
                // folder and file steps also land here.
                if (Regex.IsMatch(oException.StackTrace, @":line\s\d+$"))
                {
                    if (Regex.Match(oException.StackTrace, @":line\s\d+$").Index > 0)
                        int.TryParse(Regex.Match(oException.StackTrace, @":line (\d+)").Groups[1].Value, out ln_linenumber);
                }

                // The message names this method via reflection, using the same layout as the
                // others.
                loLdcommon.gcErrormessage = " Message :" + oException.Message + Environment.NewLine + " Line Number : " + MethodBase.GetCurrentMethod().Name + " - " + ln_linenumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                //To Write the error to error Log table
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, oException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSqlStatement);

                // Null is returned even if the folders or file were already created before the
                // error.
                return null;
            }
            finally
            {
                // The adapter and connection are released on every path. The next call needs a
                // fresh open gcConn on the shared object.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
