/*
 * Builds a branch income report by putting together an Oracle SQL query from string-table
 * fragments and filling a DataTable through the connection held on the shared ldclasslibrary
 * object. Guard checks run first, and each failure sets gcErrormessage and returns null. Next, a
 * firm-number clause is derived from the branch id and sub-branch settings. That clause is spliced
 * into the query with the dates, the caller's main and sub strings and the financial year. On
 * every path, including early returns and exceptions, the finally block disposes the adapter and
 * connection and sets them to null, so each call needs a freshly opened connection.
 */
using System;
using System.Globalization;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text;
using BLL;
using System.Text.RegularExpressions;
using System.Reflection;
using Ldcommon;
using EmbeddedAssets;

namespace genericfunctions
    {
    public partial class genfunction:BllDisposable
    {
        public DataTable getBranchIncome(DateTime tdStartdate, DateTime tdEnddate, int tnIgnorefirmnumber, int tnAngleselection, int tnDatasessionid, string tcBackend, string tcDbfalias, string tcMainstring, string tcSubstring, string tcFirmfilter, ldclasslibrary loLdcommon)
        {
            DataTable loTable = new DataTable();
            string lcSql = string.Empty;
            try
            {
                // The connection must already be open, because this method never opens it. Even on
                // this early return the finally block still disposes gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(122);
                    return null;
                }
                // The check only applies on a 64-bit OS, where a 32-bit process is rejected. On a
                // 32-bit OS the method goes on.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(1);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // When tnIgnorefirmnumber is 1, a non-empty tcFirmfilter is required. Null and ""
                // are both rejected.
                if (tnIgnorefirmnumber == 1 && string.IsNullOrEmpty(tcFirmfilter))
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(217505);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcFirmnumberfilter = "";
                if (loLdcommon.gcBranchid.Substring(0, 1) == "O")
                {
                    if (loLdcommon.gcBranchid != StringTable.GetString(329))
                        {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI = 0;
                            // With at most 75 sub-branch entries, or with an individual login, an
                            // explicit IN list is built. Otherwise a clause is built from the firm
                            // number and user id instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcFirmnumberfilter = "and a.FirmNumber in (";
                                // Each entry is wrapped between fragments 217628 and 386, and
                                // separators are added before non-blank successors. For example,
                                // ["A","B",""] adds A, then " ,", then B. Because the entry after
                                // B is blank, ") " is added and the loop stops. ["A","B"] closes
                                // with ") " after its last entry.
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                    {
                                    lcFirmnumberfilter = lcFirmnumberfilter + StringTable.GetString(217628) + loLdcommon.gaSubbranchho[lnI] + StringTable.GetString(386);

                                    if (lnI + 1 <= (loLdcommon.gaSubbranchho.Length - 1))
                                        {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                            {
                                            lcFirmnumberfilter = lcFirmnumberfilter + " ,";
                                            }
                                        else
                                            {
                                            lcFirmnumberfilter = lcFirmnumberfilter + ") ";
                                            break;
                                            }
                                        }
                                    else
                                        {
                                        lcFirmnumberfilter = lcFirmnumberfilter + ") ";
                                        }
                                    }
                            }
                            else
                            {
                                lcFirmnumberfilter = StringTable.GetString(217669);
                                lcFirmnumberfilter = lcFirmnumberfilter + StringTable.GetString(888) + loLdcommon.gcFirmnumber + StringTable.GetString(961) + loLdcommon.gcUserid + StringTable.GetString(386);

                                lcFirmnumberfilter += ")";
                            }
                        }
                        else
                        {
                            // A branch that is not a sub-HO is limited to its own gcBranchcode.
                            lcFirmnumberfilter = " and a.FirmNumber in ('" + loLdcommon.gcBranchcode + StringTable.GetString(386) + ")";
                        }
                    }
                }

                lcSql = StringTable.GetString(259284);
                // The fragments are appended in exactly this order, and some ids recur (222693,
                // 193999, 260662 and others). Reordering or dropping an entry changes the query
                // text.
                int[] laQueryparts = { 259430, 259553, 259634, 259725, 259816, 259911, 5465, 5635, 222693, 260004,
                                       260152, 193999, 222914, 239759, 222693, 260249, 260399, 193999, 222914, 260496,
                                       222693, 260004, 260152, 260249, 260555, 193999, 260662, 260709, 222693, 260778,
                                       260399, 193999, 260662, 260986, 261045, 260004, 260152, 260249, 260555, 193999,
                                       260662, 261078, 261111, 260778, 260399, 193999, 260662, 261142, 261201, 261236,
                                       261283, 261447, 261560, 261726, 78596, 261849, 261912, 77046, 261979, 262145,
                                       262260, 262428, 83311, 262553, 262618, 262669, 262720, 262948, 174736, 263065,
                                       263132, 99690, 261283, 261447, 261560, 261726, 78596, 261849, 263189, 263248,
                                       263277, 263308, 263363, 263525, 263683, 263788, 263885 };
                foreach (int lnPart in laQueryparts)
                {
                    lcSql += StringTable.GetString(lnPart);
                }
                // tcMainstring and tcSubstring are appended to the SQL verbatim.
                lcSql = lcSql + StringTable.GetString(263990) + tcMainstring + tcSubstring;
                lcSql += StringTable.GetString(264087);
                lcSql += StringTable.GetString(264210);
                lcSql += StringTable.GetString(264321);
                lcSql += StringTable.GetString(264465);
                // Both dates use the format string from entry 17069 with the invariant culture, so
                // the SQL text does not depend on the thread's culture.
                lcSql = lcSql + StringTable.GetString(264592) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                lcSql = lcSql + StringTable.GetString(264669) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
                // lcFirmnumberfilter is spliced in here and adds nothing when empty.
                lcSql = lcSql + StringTable.GetString(264746) + lcFirmnumberfilter + StringTable.GetString(15175);
                lcSql = lcSql + StringTable.GetString(264829) + loLdcommon.gnFinancialyear.ToString() + StringTable.GetString(15175);
                lcSql += StringTable.GetString(264902);
                lcSql += StringTable.GetString(265027);
                lcSql += StringTable.GetString(265154);
                lcSql += StringTable.GetString(265177);
                lcSql += StringTable.GetString(265232);
                lcSql += StringTable.GetString(265299);
                lcSql += StringTable.GetString(265364);

                // The adapter is stored on the shared object so that the finally block can dispose
                // it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);
                // gcErrormessage also carries the success message, here a prefix followed by the
                // row count.
                loLdcommon.gcErrormessage = StringTable.GetString(22440) + loTable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSql = null;
                return loTable;
            }
            catch (Exception ex)
            {
                int lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, @" \d")) // To the check string whether contain numeric value
                {
                    if (Regex.Match(ex.StackTrace, @" \d").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }
                // MethodBase.GetCurrentMethod().Name gives the name of the executing method for
                // the message.
                loLdcommon.gcErrormessage = "Error: " + ex.Message + System.Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + " Line No:" + lnLineno.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcSql holds the query as far as it was built when the exception occurred, so the
                // log shows the text reached. The user id and IP address are joined without a
                // separator.
                loLdcommon.WriteToErrorLog("getBranchIncome", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // The finally block runs after every return above, so after any call both
                // moDataadapter and gcConn are null on loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
