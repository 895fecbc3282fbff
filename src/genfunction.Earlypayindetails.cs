/*
 * Runs one Oracle query for a single firm's records within a date range and returns them as a
 * DataTable, reporting status through loLdcommon.gcErrormessage. The SQL text is built by joining
 * fragments fetched from StringTable by number, with the firm number and the two dates spliced in
 * between. The connection and adapter live on the shared ldclasslibrary object, and this method
 * disposes and nulls both before it returns on every path, so each call needs a freshly opened
 * connection. Any failure returns null after the message is written to the error log.
 */
using System;
using System.Globalization;
using System.Data;
using System.Linq;
using System.Text;
using Ldcommon;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows;
using BLL;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        public DataTable getEarlypayindetails(DateTime tdStartdate,DateTime tdEnddate, int tnAngleselection, ldclasslibrary loLdcommon)
        {
            string lcSqlstrquery = string.Empty;

            try
            {
                // The caller must open gcConn first. A closed connection yields null, and the
                // finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    //Error In Connecting 
                    loLdcommon.gcErrormessage = "Connection State is Closed, Please try to login Again!!";

                    return null;
                }


                // A 32-bit process on a 64-bit OS is refused before any query runs. The connection
                // is closed and null is returned, with the message telling the user how to log in
                // again.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {

                        loLdcommon.gcErrormessage = "First select either Link or Ldfirm as source program icon, " + Environment.NewLine +
                             "then try to login with Ldsmart application!!";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)

                        {
                            loLdcommon.gcConn.Close();
                        }


                        return null;
                    }
                }


                DataTable loDtDatatable = new DataTable();

                lcSqlstrquery = string.Empty;

                // Fragments are appended in array order, so reordering or dropping an entry
                // changes the SQL text itself.
                int[] laQueryhead = { 355603, 355638, 355725, 355818 };
                foreach (int lnPart in laQueryhead)
                {
                    lcSqlstrquery += StringTable.GetString(lnPart);
                }

                // The firm number passes through EscapeSqlText and is then closed by the literal
                // quote that follows. The next fragment starts right after the trailing spaces.
                lcSqlstrquery = lcSqlstrquery + StringTable.GetString(355867) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'    ";

                int[] laQuerybody =
                {
                    355946, 356033, 356136, 356169, 356226, 356364, 347374, 347489, 347596, 347705,
                    347814, 347921, 348038, 348159, 348266, 348379, 348488, 348589, 348690, 348791,
                    27766, 27857, 27960, 28051, 28178, 28305, 28445, 28585, 28725, 28865,
                    29005, 29163, 29321, 29455, 29589, 29735, 29881, 30015, 30149, 30283,
                    356491, 356596, 356705, 184064, 356784, 356881, 356978, 357099, 357204, 357309,
                    357489, 357596, 141214, 357679, 357809, 141637, 357934, 358066, 358191, 358266,
                    7181, 351105, 351200, 8442, 351287, 351402, 8767, 351503, 351637, 9955,
                    351754, 351849, 10216, 351932, 352033, 10507, 352128, 352223, 10776, 352314,
                    352425, 11119, 352546, 352657, 11471, 352787, 352902, 11847, 353044, 353178,
                    12250, 353332, 353464, 12649, 353616, 353752, 13072, 353916, 354052, 13479,
                    354208, 354348, 13926, 354524, 354666, 14345, 354824, 354960
                };
                foreach (int lnPart in laQuerybody)
                {
                    lcSqlstrquery += StringTable.GetString(lnPart);
                }

                lcSqlstrquery = lcSqlstrquery + StringTable.GetString(358385) + EscapeSqlText(loLdcommon.gcFirmnumber) + "'    ";
                // Both dates use a format string taken from StringTable. InvariantCulture keeps
                // the date text the same whatever the machine's regional settings are.
                lcSqlstrquery = lcSqlstrquery + StringTable.GetString(358464) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcSqlstrquery = lcSqlstrquery + StringTable.GetString(358575) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);

                int[] laQuerytail = { 355377, 358686, 355501 };
                foreach (int lnPart in laQuerytail)
                {
                    lcSqlstrquery += StringTable.GetString(lnPart);
                }

                // The adapter is stored on loLdcommon rather than in a local variable, so the
                // finally block can dispose it on success and failure alike.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstrquery, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loDtDatatable);

                // gcErrormessage also carries the row count on success, so callers read it as a
                // status line and not only as an error.
                loLdcommon.gcErrormessage = "No. of record found =" + loDtDatatable.Rows.Count.ToString();

                //close connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();

                }


                lcSqlstrquery = null;

                return loDtDatatable;

            }
            catch (Exception ex)
            {

                string lcLineno = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"line \d+"))
                { //try to find Regular expression
                    //Get the First Location where line appears
                    if (Regex.Match(ex.StackTrace, @"line \d+").Index > 0)
                    {
                        lcLineno = Regex.Match(ex.StackTrace, @"line (\d+)").Groups[1].Value;
                    }
                }//if (Regex.IsMatch(ex.StackTrace, @"line \d+"))

                loLdcommon.gcErrormessage = "Error Message=" + ex.Message + Environment.NewLine
                    + "Error in function=" + MethodBase.GetCurrentMethod().Name + Environment.NewLine
                     + "Error in Line No =" + lcLineno;


                // The query text built so far is logged with the error. It may be partial if the
                // failure came during assembly.
                loLdcommon.WriteToErrorLog("Ldfirm", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Ldfirm", lcSqlstrquery);

                //close connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();

                }

                return null;
            }
            finally
            {
                // This runs after every return above, including the early null returns. On exit,
                // gcConn and moDataadapter are always null, so any later use of loLdcommon must
                // first assign a new connection.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }
    }

}
