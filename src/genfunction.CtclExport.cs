/*
 * Exports the current firm's CMCLIM rows whose status is not 'C' to a comma-separated .DAT file
 * and returns those rows as a DataTable. All shared state lives on the passed ldclasslibrary: it
 * supplies the open Oracle connection, firm number and user id, receives any failure text in
 * gcErrormessage, and holds the active data adapter. The CTCLIM rows act as keys. Their claim id,
 * unique sysdate and status values drive one array-bound UPDATE that sets matching CMCLIM rows to
 * status 'X' inside a transaction, and only then is the file written. A null return means failure,
 * with the reason left in gcErrormessage.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BLL;
using Microsoft.VisualBasic;
using System.Data.OleDb;
using System.Collections.Generic;
using static System.Text.RegularExpressions.Regex;
using static System.Reflection.MethodBase;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Returns the CMCLIM rows read before the status update, so the returned CVSTATUS values
        /// are the pre-update ones. A null return means failure; read gcErrormessage for the
        /// reason. tcExchange is matched against CVMODULENAME in the update. Only tnchkSuccessflag
        /// 1 loads the CTCLIM keys.
        /// </summary>
        public DataTable CtclExport(Ldcommon.ldclasslibrary loLdcommon, string tcExchange, string tcOperation, int tnchkSuccessflag, string tcFilepath)
        {
            // The caller must open gcConn first; this check and the next one run before the try
            // block, so the finally block does not dispose the connection on these two returns.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not open";
                return null;
            }
            // True only for a 32-bit process on a 64-bit OS; that combination is refused after
            // closing the connection.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loLdcommon.gcErrormessage = "Run Time should be X86.";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            DataTable loDttable = new DataTable();
            DataTable loDtCtcl = new DataTable();
            OracleTransaction loTransaction = null;
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            StreamWriter loWriter = null;
            try
            {
                // The comparison is exact and case-sensitive after trimming, so " Export " passes
                // but "export" does not. A null tcOperation throws inside the try and is reported
                // through the catch block.
                if (tcOperation.Trim() != "Export")
                {
                    loLdcommon.gcErrormessage = "Unknown Operation transferred.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    loDtCtcl?.Dispose();
                    loDtCtcl = null;
                    loDttable?.Dispose();
                    loDttable = null;
                    return null;
                }
                string lcFilepath = string.Empty;
                // An empty or all-blank path falls back to the user's temp directory.
                if (tcFilepath.Trim() == "")
                    lcFilepath = Path.GetTempPath();
                else
                    lcFilepath = tcFilepath.Trim();
                // Because of short-circuit evaluation, Createdirectory is called only when the
                // directory is missing. If creation fails, the finally block still disposes the
                // connection.
                if ((!Directory.Exists(lcFilepath)) && (!loLdcommon.Createdirectory(lcFilepath)))
                    return null;
                string lcSqlstring = String.Empty;
                // With any other flag value, loDtCtcl stays empty, so the check below ends the
                // export as "Nothing to Export" whenever the connection is open.
                if (tnchkSuccessflag == 1)
                {
                    lcSqlstring = "SELECT CDRECEIPTDATETIME,";
                    lcSqlstring = lcSqlstring + "CVAUTHORISEDBY,";
                    lcSqlstring = lcSqlstring + "CVUNIQUESYSDATE,";
                    lcSqlstring = lcSqlstring + "CVAMENDEDBY,";
                    lcSqlstring = lcSqlstring + "CVMACHINEMODEL,";
                    lcSqlstring = lcSqlstring + "CVROUTERNO,";
                    lcSqlstring = lcSqlstring + "CVDEALER,";
                    lcSqlstring = lcSqlstring + "CVSTATUS,";
                    lcSqlstring = lcSqlstring + "CVMACHINECLAIMID,";
                    lcSqlstring = lcSqlstring + "CVFIRM ";
                    lcSqlstring = lcSqlstring + "FROM CTCLIM WHERE CVSTATUS <>'C' AND CVFIRM=:vFirm";
                    OracleDataAdapter loCtclAdapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                    // A null firm number is bound as DBNull.
                    loCtclAdapter.SelectCommand.Parameters.Add("vFirm", OracleDbType.Char).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                    // Storing the adapter on loLdcommon lets the finally block dispose it.
                    loLdcommon.moDataadapter = loCtclAdapter;
                    loLdcommon.moDataadapter.Fill(loDtCtcl);
                }
                // No CTCLIM keys means nothing to mark. The early return happens only while the
                // connection is still open.
                if (loDtCtcl.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Nothing to Export";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                        loDtCtcl?.Dispose();
                        loDtCtcl = null;
                        loDttable?.Dispose();
                        loDttable = null;
                        return null;
                    }
                }
                // Reselects the claim rows from CMCLIM with every column the file needs, filtered
                // by the same firm and non-'C' status rule.
                lcSqlstring = "SELECT CDRECEIPTDATETIME,";
                lcSqlstring = lcSqlstring + "CVAUTHORISEDBY,";
                lcSqlstring = lcSqlstring + "CVUNIQUESYSDATE,";
                lcSqlstring = lcSqlstring + "CVAMENDEDBY,";
                lcSqlstring = lcSqlstring + "CVMACHINENO,";
                lcSqlstring = lcSqlstring + "CVCONTRACTNO,";
                lcSqlstring = lcSqlstring + "CVMACHINEMODEL,";
                lcSqlstring = lcSqlstring + "CVROUTERNO,";
                lcSqlstring = lcSqlstring + "CVDEALER,";
                lcSqlstring = lcSqlstring + "CDPAYMENTDATE,";
                lcSqlstring = lcSqlstring + "CLCLAIMSTATUS,";
                lcSqlstring = lcSqlstring + "CVCOMMENTS,";
                lcSqlstring = lcSqlstring + "CDMACHINECLAIMID,";
                lcSqlstring = lcSqlstring + "CVCONTACTTEL,";
                lcSqlstring = lcSqlstring + "CTREPORTINGTIME,";
                lcSqlstring = lcSqlstring + "CTMACHINECLAIMIDTIME,";
                lcSqlstring = lcSqlstring + "CTARRIVALTIME,";
                lcSqlstring = lcSqlstring + "CTCALCULATIONTIME,";
                lcSqlstring = lcSqlstring + "CTCOMPLETIONTIME,";
                lcSqlstring = lcSqlstring + "CVDEALERPRICE,";
                lcSqlstring = lcSqlstring + "CVINSURANCENUMBER,";
                lcSqlstring = lcSqlstring + "CVAUTHORISEDCENTERID,";
                lcSqlstring = lcSqlstring + "CDAUTHORISEDDATE,";
                lcSqlstring = lcSqlstring + "CVAUTHORISEDTIME,";
                lcSqlstring = lcSqlstring + "CVAUTHORISEDUSERNAME,";
                lcSqlstring = lcSqlstring + "CVAUTHORISEDSYSDATE,";
                lcSqlstring = lcSqlstring + "CDAMENDEDDATE,";
                lcSqlstring = lcSqlstring + "CVAMENDEDCENTERID,";
                lcSqlstring = lcSqlstring + "CVAMENDEDTIME,";
                lcSqlstring = lcSqlstring + "CVSTATUS,";
                lcSqlstring = lcSqlstring + "CVAMENDEDUSERNAME,";
                lcSqlstring = lcSqlstring + "CVAMENDEDSYSDATE,";
                lcSqlstring = lcSqlstring + "CVRESPONSIBLECENTERID,";
                lcSqlstring = lcSqlstring + "CVUNIQUECENTERID,";
                lcSqlstring = lcSqlstring + "CVUNIQUEUSERNAME,";
                lcSqlstring = lcSqlstring + "CVUNIQUETIME,";
                lcSqlstring = lcSqlstring + "CLUNIQUEDATE,";
                lcSqlstring = lcSqlstring + "CVAUTHORISATIONSTATUS,";
                lcSqlstring = lcSqlstring + "CVFLOORNO,";
                lcSqlstring = lcSqlstring + "CVAPPANUAL,";
                lcSqlstring = lcSqlstring + "CVRECEIPTNO,";
                lcSqlstring = lcSqlstring + "CVPAYEE ";
                lcSqlstring = lcSqlstring + "FROM CMCLIM WHERE CVSTATUS <>'C' AND CVFIRM=:vFirm";
                OracleDataAdapter loClimAdapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                loClimAdapter.SelectCommand.Parameters.Add("vFirm", OracleDbType.Char).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                loLdcommon.moDataadapter = loClimAdapter;
                loLdcommon.moDataadapter.Fill(loDttable);
                // The return here also depends on the connection being open.
                if (loDttable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Nothing to Export";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                        return null;
                    }
                    loDtCtcl?.Dispose();
                    loDtCtcl = null;
                    loDttable?.Dispose();
                    loDttable = null;
                }
                // Builds three parallel lists in which index i of each list comes from CTCLIM row
                // i. Array binding pairs them up by position.
                List<string> loIds = new List<string>();
                List<string> loSeries = new List<string>();
                List<string> loStatus = new List<string>();
                for (int i = 0; i <= loDtCtcl.Rows.Count - 1; i++)
                {
                    loIds.Add(Convert.ToString(loDtCtcl.Rows[i]["CVMACHINECLAIMID"]));
                    loSeries.Add(Convert.ToString(loDtCtcl.Rows[i]["CVUNIQUESYSDATE"]));
                    loStatus.Add(Convert.ToString(loDtCtcl.Rows[i]["CVSTATUS"]));
                }
                OracleParameter id = new OracleParameter("vIds", OracleDbType.Char);
                OracleParameter Series = new OracleParameter("vSeries", OracleDbType.Char);
                OracleParameter NStatus = new OracleParameter("vNStatus", OracleDbType.Char);
                // Array binding runs the UPDATE once per array element. For example, 3 CTCLIM rows
                // give ArrayBindCount 3, and each execution matches one claim id, sysdate and
                // status triple.
                if (loSeries.Count > 0)
                {
                    lcSqlstring = "UPDATE CMCLIM ";
                    lcSqlstring = lcSqlstring + "SET CVSTATUS='X' ";
                    lcSqlstring = lcSqlstring + "WHERE CVFIRM=:vFirm";
                    lcSqlstring = lcSqlstring + " AND CVMACHINECLAIMID=:vIds";
                    lcSqlstring = lcSqlstring + " AND CVUNIQUESYSDATE=:vSeries";
                    lcSqlstring = lcSqlstring + " AND CVSTATUS=:vNStatus";
                    lcSqlstring = lcSqlstring + " AND CVMODULENAME=:vExchange";
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = lcSqlstring;
                    loTransaction = loLdcommon.gcConn.BeginTransaction();
                    loCommand.Transaction = loTransaction;
                    // The parameters are added in a different order from their placeholders, so
                    // binding must be by name.
                    loCommand.BindByName = true;
                    loCommand.ArrayBindCount = loSeries.Count();
                    loCommand.Parameters.Clear();
                    id.Value = loIds.ToArray();
                    Series.Value = loSeries.ToArray();
                    NStatus.Value = loStatus.ToArray();
                    loCommand.Parameters.Add(id);
                    loCommand.Parameters.Add(Series);
                    loCommand.Parameters.Add(NStatus);
                    // Under array binding every parameter must be an array of ArrayBindCount
                    // length, so the single firm number and exchange are repeated. With 3 rows,
                    // vFirm becomes three copies of the firm number.
                    loCommand.Parameters.Add("vFirm", OracleDbType.Char).Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), loSeries.Count).ToArray();
                    loCommand.Parameters.Add("vExchange", OracleDbType.Char).Value = Enumerable.Repeat(tcExchange, loSeries.Count).ToArray();
                    loCommand.ExecuteNonQuery();
                    // The commit makes the 'X' statuses permanent before the file is written. If
                    // the write then fails, the rows stay marked.
                    loTransaction.Commit();
                }
                // Releases the bind parameters and lists before file output; none of them are
                // needed afterwards.
                id?.Dispose();
                Series?.Dispose();
                NStatus?.Dispose();
                id = null;
                Series = null;
                NStatus = null;
                loSeries?.Clear();
                loStatus?.Clear();
                loIds?.Clear();
                loSeries = null;
                loStatus = null;
                loIds = null;
                // The file name is the trimmed user id, an underscore, the local time as
                // yyyyMMdd_HHmmss, and ".DAT". For user "U1" that gives U1_<yyyyMMdd_HHmmss>.DAT
                // in lcFilepath. Two exports by the same user in the same second target the same
                // name.
                loWriter = new StreamWriter(Path.Combine(lcFilepath, loLdcommon.gcUserid.Trim()) + @"_" + DateTime.Now.ToString(@"yyyyMMdd_HHmmss") + ".DAT");
                string lcText = string.Empty;
                for (int i = 0; i <= loDttable.Rows.Count - 1; i++)
                {
                    // Writes one line per CMCLIM row with the columns in select order, from
                    // CDRECEIPTDATETIME through CVRECEIPTNO, joined by commas. Convert.ToString
                    // turns DBNull into an empty field and formats dates and numbers with the
                    // current culture.
                    lcText = Convert.ToString(loDttable.Rows[i]["CDRECEIPTDATETIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISEDBY"]) + "," + Convert.ToString(loDttable.Rows[i]["CVUNIQUESYSDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAMENDEDBY"]) + "," + Convert.ToString(loDttable.Rows[i]["CVMACHINENO"]) + "," + Convert.ToString(loDttable.Rows[i]["CVCONTRACTNO"]) + "," + Convert.ToString(loDttable.Rows[i]["CVMACHINEMODEL"]) + "," + Convert.ToString(loDttable.Rows[i]["CVROUTERNO"]) + "," + Convert.ToString(loDttable.Rows[i]["CVDEALER"]) + "," + Convert.ToString(loDttable.Rows[i]["CDPAYMENTDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CLCLAIMSTATUS"]) + "," + Convert.ToString(loDttable.Rows[i]["CVCOMMENTS"]) + "," + Convert.ToString(loDttable.Rows[i]["CDMACHINECLAIMID"]) + "," + Convert.ToString(loDttable.Rows[i]["CVCONTACTTEL"]) + "," + Convert.ToString(loDttable.Rows[i]["CTREPORTINGTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CTMACHINECLAIMIDTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CTARRIVALTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CTCALCULATIONTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CTCOMPLETIONTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVDEALERPRICE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVINSURANCENUMBER"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISEDCENTERID"]) + "," + Convert.ToString(loDttable.Rows[i]["CDAUTHORISEDDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISEDTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISEDUSERNAME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISEDSYSDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CDAMENDEDDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAMENDEDCENTERID"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAMENDEDTIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVSTATUS"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAMENDEDUSERNAME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAMENDEDSYSDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVRESPONSIBLECENTERID"]) + "," + Convert.ToString(loDttable.Rows[i]["CVUNIQUECENTERID"]) + "," + Convert.ToString(loDttable.Rows[i]["CVUNIQUEUSERNAME"]) + "," + Convert.ToString(loDttable.Rows[i]["CVUNIQUETIME"]) + "," + Convert.ToString(loDttable.Rows[i]["CLUNIQUEDATE"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAUTHORISATIONSTATUS"]) + "," + Convert.ToString(loDttable.Rows[i]["CVFLOORNO"]) + "," + Convert.ToString(loDttable.Rows[i]["CVAPPANUAL"]) + "," + Convert.ToString(loDttable.Rows[i]["CVRECEIPTNO"]);
                    loWriter.WriteLine(lcText);
                }
                // Closing the writer flushes the buffered lines to disk before the method returns.
                if (loWriter != null)
                    loWriter.Close();
                // The connection is closed here as well as being disposed in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loWriter?.Dispose();
                loWriter = null;
                loDtCtcl?.Rows?.Clear();
                loDtCtcl?.Dispose();
                lcSqlstring = null;
                loTransaction?.Dispose();
                loTransaction = null;
                loCommand?.Parameters?.Clear();
                loCommand?.Dispose();
                loCommand = null;
                // The caller receives ownership of the CMCLIM table; loDttable is deliberately not
                // disposed.
                return loDttable;
            }
            catch (Exception loEx)
            {
                // Looks for a ":log=<n>" marker in the stack trace and takes n as liDupIndex. For
                // example, ":log=<42>" gives 42. With no marker, a marker at index 0 or an
                // unparsable number, liDupIndex stays 0.
                var liDupIndex = 0;
                if (IsMatch(loEx.StackTrace, @":log=<\d+>"))
                    if (Match(loEx.StackTrace, @":log=<\d+>").Index > 0)
                        int.TryParse(Match(loEx.StackTrace, @":log=<(\d+)>").Groups[1].Value, out liDupIndex);
                // The message combines the exception text, this method's name and liDupIndex, and
                // the same text is written to the error log with the firm and user.
                loLdcommon.gcErrormessage = "Error : " + loEx.Message + Environment.NewLine + "At : " + GetCurrentMethod().Name + " : " + liDupIndex.ToString();
                loLdcommon.WriteToErrorLog(GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Closing the writer here keeps the partly written file from staying locked after
                // a failure.
                if (loWriter != null)
                    loWriter.Close();
                return null;
            }
            finally
            {
                // Runs after every exit inside the try block, including the early null returns and
                // the catch. It leaves loLdcommon without a connection or adapter, so a caller
                // must supply a new open gcConn before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
