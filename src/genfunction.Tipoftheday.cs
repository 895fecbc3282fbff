/*
 * Runs a query built from string-table entries on the caller's open Oracle connection and returns
 * the TRUE_COL value of the first row as text. It returns an empty string when no rows come back
 * and null on any failure, with the reason left in gcErrormessage. On every path it disposes and
 * nulls the shared adapter and connection, so the caller must supply a fresh open connection
 * before each call.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {

        
        public string getTipoftheday(Ldcommon.ldclasslibrary loLdcommon)
        {
            // SQL query for get tip 
            string lcSql = "";
            string lcOutput = string.Empty;
            try
            {
                // The connection is never opened here; it must already be open, or the call
                // returns null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ("Oracle database connection failed.");
                    return null;
                }
                // A 32-bit process on a 64-bit system is refused with null before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = ("Please uncheck 'Prefer 32-bit' in 'Build' properties of Ldtrialbalance project.");
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }
                
                // The six entries, joined in this order, form the full query text.
                lcSql += StringTable.GetString(55565);
                lcSql += StringTable.GetString(55586);
                lcSql += StringTable.GetString(55750);
                lcSql += StringTable.GetString(55823);
                lcSql += StringTable.GetString(55890);
                lcSql += StringTable.GetString(55977);

                DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Only the first row is read, and it must contain a TRUE_COL column.
                if (loDatatable.Rows.Count > 0)
                {
                    lcOutput = Convert.ToString(loDatatable.Rows[0]["TRUE_COL"]);

                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                loDatatable?.Rows?.Clear();
                loDatatable?.Dispose();
                lcSql = null;
                return lcOutput;
            }
            catch (Exception ex)
            {
                string lcErrorline = string.Empty;
                // The error location is the stack-trace text from six characters past the first
                // "line" match, and only when that match does not start at position 0.
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                        lcErrorline = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, "line").Index + 6);

                }
                loLdcommon.gcErrormessage = "Error occured in " + ex.Message + Environment.NewLine + ": Function is" + MethodBase.GetCurrentMethod().Name + "Error from :" + lcErrorline;


                // The logged query may be partial if the failure happened while it was being
                // assembled.
                loLdcommon.WriteToErrorLog("LDCOMMON", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "LDCOMMON", lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return, including the early null returns, so gcConn is
                // always null afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        } 
}
    
}
