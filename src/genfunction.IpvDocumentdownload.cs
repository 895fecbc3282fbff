/*
 * Reads one client's IPV documents (two proofs, a PAN copy, a photo copy and a video clip) from a
 * database row and writes each one to a file in a given folder, then returns the file names as a
 * comma-separated string. getIPVDocumnetdownload uses the connection held in loLdcommon and runs a
 * single query. It builds every target path through GetDocumentPath, which refuses names that
 * resolve outside the folder. On failure it sets loLdcommon.gcErrormessage and returns null. The
 * finally block disposes the connection and adapter in loLdcommon and sets them to null, so each
 * call needs a newly opened connection.
 */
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
        /// Returns null when it stops early: a closed connection, a 32-bit process on a 64-bit OS,
        /// no matching row, or an exception.
        /// </summary>
        public string getIPVDocumnetdownload(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, string tcClientcode, string tcStatus, DateTime tdRequestdate, string tcPancopyfilename, string tPhotocopyfilename, string tcVideoclipfilename, string tcProof1filename, string tcProof2filename)
        {
            string lcSqlstr = string.Empty;
            // Each stored name is the trimmed client code, an underscore and the given name, so
            // client " C01 " with proof "a.pdf" gives "C01_a.pdf". The same names are used for the
            // files and for the returned list.
            string lcProofname1 = tcClientcode.Trim() + "_" + tcProof1filename;
            string lcProofname2 = tcClientcode.Trim() + "_" + tcProof2filename;
            string lcPancopyname = tcClientcode.Trim() + "_" + tcPancopyfilename;
            string lcPhotocopyname = tcClientcode.Trim() + "_" + tPhotocopyfilename;
            string lcVideoname = tcClientcode.Trim() + "_" + tcVideoclipfilename;
            DataTable loDatatable;
            string lcFunctionreturn = String.Empty;
            try
            {
                // An open connection is required; the finally block still disposes it even on this
                // early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection Error";

                    lcFunctionreturn = null;
                    return lcFunctionreturn;
                }

                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the check
                // passes.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please Start Application with 64Bit Mode !";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                        lcFunctionreturn = null;
                        return lcFunctionreturn;
                    }
                }

                loDatatable = new DataTable();

                lcSqlstr = "SELECT A.PANCOPY, A.PHOTOCOPY, A.VIDEOCLIP, A.PROOF1, A.PROOF2 ";
                lcSqlstr += "FROM DTODPTRANSEXTDATA A ";
                lcSqlstr += "WHERE A.FIRMNUMBER = :FIRMNUMBER ";
                lcSqlstr += "AND A.CLIENTCODE = :CLIENTCODE ";
                // A status of "ALL" drops the status filter. This test must stay in step with the
                // one that adds the STATUS parameter, so that the placeholders and the bound
                // parameters match.
                if (tcStatus != "ALL")
                {
                    lcSqlstr += "AND A.STATUS = :STATUS ";
                }
                lcSqlstr += "AND A.RQSTDATE = TO_DATE(:RQSTDATE,'DD/MM/YYYY') ";

                OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                // The parameters are matched to the placeholders by name rather than by the order
                // they were added.
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                loCommand.Parameters.Add(new OracleParameter("CLIENTCODE", tcClientcode));
                if (tcStatus != "ALL")
                {
                    loCommand.Parameters.Add(new OracleParameter("STATUS", tcStatus));
                }
                // The date is sent as text and parsed back by TO_DATE. The ToString pattern must
                // therefore agree with the 'DD/MM/YYYY' mask in the query.
                loCommand.Parameters.Add(new OracleParameter("RQSTDATE", tdRequestdate.ToString("dd/MM/yyyy")));

                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // Only the first row is used below, so if the query returns more than one row, the
                // later rows are ignored.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No IPV Documents Found!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                    loDatatable?.Rows?.Clear(); loDatatable?.Dispose(); loDatatable = null;

                    lcFunctionreturn = null;
                    return lcFunctionreturn;
                }
               
                // All five paths are checked before any file is opened, so one bad name raises an
                // exception in the catch block before any file is written.
                string lcProof1path = GetDocumentPath(tcFilepath, lcProofname1);
                string lcProof2path = GetDocumentPath(tcFilepath, lcProofname2);
                string lcPhotocopypath = GetDocumentPath(tcFilepath, lcPhotocopyname);
                string lcPancopypath = GetDocumentPath(tcFilepath, lcPancopyname);
                string lcVideopath = GetDocumentPath(tcFilepath, lcVideoname);

                //>> Proof1
                Byte[] laFilebytes = null;
                // FileMode.Create creates the file or empties an existing one. The file is
                // therefore left on disk at zero length even when the column is empty.
                FileStream loStream = new FileStream(lcProof1path, FileMode.Create, FileAccess.ReadWrite);

                // Convert.ToString turns DBNull into an empty string, which is treated as "no
                // document"; a byte array converts to its type name, so it does not count as
                // blank. A blank column clears this name in the returned list.
                if (string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[0]["PROOF1"])))
                {
                    lcProofname1 = "";
                }
                else
                {
                    laFilebytes = (byte[])loDatatable.Rows[0]["PROOF1"];
                    // A zero-length array leaves the file empty but keeps its name in the result.
                    if (laFilebytes.Length > 0) { loStream.Write(laFilebytes, 0, laFilebytes.Length); }
                }
                if (loStream != null) loStream.Close();
                loStream = null;
                laFilebytes = null;
                //<<

                //>> Proof2
                loStream = new FileStream(lcProof2path, FileMode.Create, FileAccess.ReadWrite);
                if (string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[0]["PROOF2"])))
                {
                    lcProofname2 = "";
                }
                else
                {
                    laFilebytes = (byte[])loDatatable.Rows[0]["PROOF2"];
                    if (laFilebytes.Length > 0) { loStream.Write(laFilebytes, 0, laFilebytes.Length); }
                }
                loStream.Close();
                loStream = null;
                laFilebytes = null;
                //<<

                //>> Photo Copy
                loStream = new FileStream(lcPhotocopypath, FileMode.Create, FileAccess.ReadWrite);
                if (string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[0]["PHOTOCOPY"])))
                {
                    lcPhotocopyname = "";
                }
                else
                {
                    laFilebytes = (byte[])loDatatable.Rows[0]["PHOTOCOPY"];
                    if (laFilebytes.Length > 0) { loStream.Write(laFilebytes, 0, laFilebytes.Length); }
                }
                loStream.Close();
                loStream = null;
                laFilebytes = null;
                //<<

                //>> Pan Copy
                loStream = new FileStream(lcPancopypath, FileMode.Create, FileAccess.ReadWrite);
                if (string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[0]["PANCOPY"])))
                {
                    lcPancopyname = "";
                }
                else
                {
                    laFilebytes = (byte[])loDatatable.Rows[0]["PANCOPY"];
                    if (laFilebytes.Length > 0) { loStream.Write(laFilebytes, 0, laFilebytes.Length); }
                }
                
                loStream.Close();
                loStream = null;
                laFilebytes = null;
                //<<

                //>> Video Clip
                loStream = new FileStream(lcVideopath, FileMode.Create, FileAccess.ReadWrite);
                if (string.IsNullOrWhiteSpace(Convert.ToString(loDatatable.Rows[0]["VIDEOCLIP"])))
                {
                    lcVideoname = "";
                }
                else
                {
                    laFilebytes = (byte[])loDatatable.Rows[0]["VIDEOCLIP"];
                    if (laFilebytes.Length > 0) { loStream.Write(laFilebytes, 0, laFilebytes.Length); }
                }
                loStream.Close();
                loStream = null;
                laFilebytes = null;
                //<<

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcSqlstr = null;
                loDatatable?.Rows?.Clear(); loDatatable?.Dispose(); loDatatable = null;

                // The order is proof1, proof2, PAN copy, photo copy, video, which differs from the
                // write order. Missing documents leave empty slots, so if only proof2 exists the
                // result is ",C01_b.pdf,,,".
                lcFunctionreturn = lcProofname1 + "," + lcProofname2 + "," + lcPancopyname  + "," + lcPhotocopyname + "," + lcVideoname;
                return lcFunctionreturn;
            }
            catch (Exception ex)
            {
                int lnLine = 0;
                // Gets the first ":line n" number from the stack trace; lnLine stays 0 when the
                // trace has no line numbers.
                if (Regex.IsMatch(ex.StackTrace, "(:line )([0-9])"))
                {
                    if (Regex.Match(ex.StackTrace, "(:line )([0-9])").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLine);
                    }
                }

                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + "\nLine : " + lnLine;
                // The SQL text is logged; it is still empty if the failure happened before the
                // query was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "SERVERDATA01", lcSqlstr);

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                lcFunctionreturn = null;
                return lcFunctionreturn;
            }
            finally
            {
                // This runs after every return above, including the successful one, so loLdcommon
                // is left with no connection or adapter.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Resolves the folder and the folder plus name to full paths. The file path must be
        /// strictly longer than the folder path and begin with it, compared without case. For
        /// example, with folder "/docs" the name "../x" resolves to "/x" and is rejected, and an
        /// empty name resolves back to the folder itself and is also rejected.
        /// </summary>
        private static string GetDocumentPath(string tcFilepath, string tcFilename)
        {
            string lcBase = Path.GetFullPath(tcFilepath + Path.DirectorySeparatorChar);
            string lcFull = Path.GetFullPath(tcFilepath + Path.DirectorySeparatorChar + tcFilename);
            if (lcFull.Length <= lcBase.Length || !lcFull.StartsWith(lcBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid document file name : " + tcFilename);
            }
            return lcFull;
        }
    }
}
