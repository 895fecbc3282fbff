/*
 * Applies CKYC status results from pipe-delimited text files to POLICYTYPEMASTER, and records the
 * lines it rejects in MSC.CSBT_REJECT_POLICYMASTER. The single-file layout carries the policy
 * number, reference number and status on one line. The two-file layout pairs a reference file with
 * a periodic response file, and the two are joined in memory on the reference value. Policies are
 * checked against INLIFE rows for the firm. Accepted rows are written with one array-bound UPDATE
 * and rejects with one array-bound INSERT, both inside a single transaction. The caller's
 * connection is disposed and set to null on every exit.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Environment = System.Environment;

using System.Data.OleDb;

using BLL;

using Microsoft.Win32;

namespace genericfunctions
{
    public partial class genfunction : BllDisposable
    {
        #region public methods

        /// <summary>
        /// Returns "Success" once the transaction commits, or null after setting gcErrormessage.
        /// tblerror is filled only when at least one line was rejected. tnSingleFileFormat 1
        /// selects the 17-field single-file layout. Any other value parses the reference file as
        /// two fields per line, but only 0 merges those lines with the response file.
        /// </summary>
        public string CkycStatusUpdate(Ldcommon.ldclasslibrary loLdcommon, string tcCkycRefNoFile, string tcPeriodicResponseFile,
            int tnSingleFileFormat, out DataTable tblerror)
        {
            var lcSql = string.Empty;
            // Assigned before any early return, so the out parameter is always set, even when the
            // call fails.
            tblerror = new DataTable();

            // Define transaction object
            OracleTransaction loTransaction = null;
            // Created outside the try so that both the UPDATE and the INSERT later run on this one
            // command under the same transaction.
            var loCommand = loLdcommon.gcConn.CreateCommand();

            try
            {
                // make sure connection is open
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // This return still passes through the finally block, which disposes the
                    // caller's connection.
                    loLdcommon.gcErrormessage = "Database connection is not open";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused; a 32-bit OS is allowed to continue.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please shift to 64bit Environment Before using Ckyc Status Update";
                        loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                if (!File.Exists(tcCkycRefNoFile))
                {
                    loLdcommon.gcErrormessage = "File Check 'ckycref' : File[" + tcCkycRefNoFile + "] Does Not Exists";
                    loLdcommon.gcConn.Close();
                    return null;
                }

                if (string.IsNullOrWhiteSpace(tcCkycRefNoFile))
                {
                    loLdcommon.gcErrormessage = "File Check 'ckycref' : File[" + tcCkycRefNoFile + "] Is Blank";
                    loLdcommon.gcConn.Close();
                    return null;
                }

                if (tnSingleFileFormat == 1) // if single file format sent other file to blank will degrade performance and will create logic issue
                {
                    if (string.IsNullOrWhiteSpace(tcCkycRefNoFile))
                    {
                        loLdcommon.gcErrormessage = "File Check 'ckycref' : File[" + tcCkycRefNoFile + "] Is Blank";
                        loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Only the two-file layout needs the response file to exist up front. In
                // single-file mode a missing response path is ignored.
                if (tnSingleFileFormat == 0)
                {
                    if (!File.Exists(tcPeriodicResponseFile))
                    {
                        loLdcommon.gcErrormessage = "File Check 'response' : File[" + tcPeriodicResponseFile + "] Does Not Exists";
                        loLdcommon.gcConn.Close();
                        return null;
                    }

                    if (string.IsNullOrWhiteSpace(tcPeriodicResponseFile))
                    {
                        loLdcommon.gcErrormessage = "File Check 'response' : File[" + tcPeriodicResponseFile + "] Is Blank";
                        loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                DataTable tblinlife = new DataTable();

                lcSql = string.Empty;
                // Loads every INLIFE row for the firm once. The parsing loops then use it as an
                // in-memory list of known policy numbers through DataTable.Select, instead of
                // querying per line.
                lcSql = "SELECT LRETAILLIFE,AGE,COVER,TARGET,RIDER,MEDICALSUM,AGEPROOF,RIDERPREM,CLASS,PREMTYPE,RCD"
                         + " ,MEDICAL_DATE,MODALPREM,INSTALLPREM,OSECTOR,PLANCODE,PTA,PPTR,SPAREC3,SPAREC5,SPAREC1,SPAREC2"
                         + " ,PWVR,PWOP,PDAB,NOP FROM INLIFE WHERE CFIRMNUMBER = :firmnumber";

                var loInlifeCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
                // A null firm number binds as DBNull, so the WHERE clause matches no rows and
                // every policy lookup later fails.
                loInlifeCommand.Parameters.Add("firmnumber", OracleDbType.Char).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                loLdcommon.moDataadapter = new OracleDataAdapter(loInlifeCommand);
                loLdcommon.moDataadapter.Fill(tblinlife);

                lcSql = string.Empty;

                DataTable tblpolicytypemaster = new DataTable();

                // Fetched without a firm filter. In two-file mode the reference lines are appended
                // to this table, and Fill leaves the fetched rows Unchanged, so RowState Added
                // later picks out only the file's rows.
                lcSql +=
                    "SELECT KRETAILLIFE"
                    + " ,CKYCREFNO,DNEWKYCREFRECVD,NCERSAEDCODE"
                    + " ,NSTATUSCSBT,DSTATUSCKYC,NSTATUSCKYC,NRECTYPE"
                    + " FROM POLICYTYPEMASTER";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblpolicytypemaster);

                // Two groups of lists that must stay index-aligned: policy/reference/status lists
                // feed the UPDATE row by row, and lclinlist/lcregectlist feed the reject INSERT in
                // pairs. Adding to one list of a group without its partners would misalign the
                // array binds.
                var lclinlist = new List<string>();
                var lcpolicytypemasterlist = new List<string>();
                var lckycrefnolist = new List<string>();
                var lcregectlist = new List<string>();
                var lcstatuslist = new List<long>();

                StreamReader loStreamreader;
                if (File.Exists(tcCkycRefNoFile))
                {
                    loStreamreader = null;
                    loStreamreader = File.OpenText(tcCkycRefNoFile);

                    if (tnSingleFileFormat == 1)
                    {
                        // The single-file layout starts with a header line, which is discarded.
                        // The two-field layout has no header, so its first line is data.
                        loStreamreader.ReadLine();
                    }

                    // Peek returns -1 only at end of stream, so the loop reads every remaining
                    // line. Empty lines are skipped without producing a reject.
                    while (!loStreamreader.Peek().Equals(-1))
                    {
                        var lcKycReferenceLine = loStreamreader.ReadLine();
                        if (!string.IsNullOrEmpty(lcKycReferenceLine))
                        {
                            lcSql = string.Empty;
                            var lcKycReferenceLinearray = lcKycReferenceLine.Split('|');

                            if (tnSingleFileFormat == 1)
                            {
                                // A single malformed line aborts the whole call. No transaction
                                // exists yet, so nothing has been written and all collected lines
                                // are discarded.
                                if (lcKycReferenceLinearray.Length != 17)
                                {
                                    loStreamreader.Close();
                                    loLdcommon.gcErrormessage = "The File[" + tcCkycRefNoFile.Trim() + "] does not have correct Format Please modify it and please try again";
                                    loLdcommon.gcConn.Close();
                                    return null;
                                }

                                // Field 3 is the policy number and field 4 the status. Only a
                                // non-blank, exactly 10-character policy number goes through the
                                // lookup; anything else falls through to the generic reject below.
                                if (!string.IsNullOrWhiteSpace(lcKycReferenceLinearray[3]))
                                {
                                    if (lcKycReferenceLinearray[3].Length == 10)
                                    {
                                        // A line with a valid-length policy but blank status is
                                        // dropped silently, with no reject entry.
                                        if (string.IsNullOrWhiteSpace(lcKycReferenceLinearray[4]))
                                        {
                                            continue;
                                        }

                                        // Quotes are doubled to escape them in the DataTable
                                        // filter expression. Padding to 10 matches fixed-width
                                        // CHAR values, e.g. " AB1234567" trims to 9 characters and
                                        // pads back to "AB1234567 ".
                                        var loFindrow = tblinlife.Select("LRETAILLIFE='"+
                                                                          lcKycReferenceLinearray[3].Trim().PadRight(10, ' ').Replace("'", "''") + "'");
                                        if (loFindrow != null && Enumerable.Count(loFindrow) > 0)
                                        {
                                            // The pattern accepts only letters, digits and
                                            // backslash, so a policy with spaces or punctuation is
                                            // rejected as "CRN is Invalid" even if INLIFE matched
                                            // it.
                                            if (Regex.IsMatch(lcKycReferenceLinearray[3], "^[a-zA-Z0-9\\\\]+$"))
                                            {
                                                lcpolicytypemasterlist.Add(lcKycReferenceLinearray[3]);
                                                lckycrefnolist.Add(lcKycReferenceLinearray[0]);
                                                // A non-numeric status makes Convert.ToInt64 throw.
                                                // The catch block then fails the entire call rather
                                                // than rejecting just this line.
                                                lcstatuslist.Add(Convert.ToInt64(lcKycReferenceLinearray[4]));
                                                continue;
                                            }

                                            lclinlist.Add(lcKycReferenceLinearray[3]);
                                            lcregectlist.Add(lcKycReferenceLinearray[4] + " CRN is Invalid");
                                            continue;
                                        }

                                        lclinlist.Add(lcKycReferenceLinearray[3]);
                                        lcregectlist.Add(lcKycReferenceLinearray[4] + " Policy does not exists in table");
                                        continue;
                                    }
                                }

                                // The policy column is "Blank Line" when field 0 is blank,
                                // otherwise field 3. The reason uses field 4, or "Blank Line" when
                                // field 1 is blank, followed by " Rejection Remarks".
                                lclinlist.Add(string.IsNullOrWhiteSpace(lcKycReferenceLinearray[0]) ? "Blank Line" : lcKycReferenceLinearray[3]);
                                lcregectlist.Add((string.IsNullOrWhiteSpace(lcKycReferenceLinearray[1]) ? "Blank Line" : lcKycReferenceLinearray[4]) + " Rejection Remarks");
                            }
                            else
                            {
                                // The two-field layout requires exactly two pipe-separated values
                                // per line. Any other count aborts the call before anything is
                                // written.
                                if (lcKycReferenceLinearray.Length != 2)
                                {
                                    loStreamreader.Close();
                                    loLdcommon.gcErrormessage = "The File[" + tcCkycRefNoFile.Trim() + "] does not have correct Format Please modify it and please try again";
                                    loLdcommon.gcConn.Close();
                                    return null;
                                }

                                // NewRow only creates a detached row; it joins the table and gets
                                // state Added only through Rows.Add below.
                                var loDrextra = tblpolicytypemaster.NewRow();

                                if (!string.IsNullOrWhiteSpace(lcKycReferenceLinearray[0]))
                                {
                                    // Here field 0 is the 10-character value checked against
                                    // INLIFE. Field 1 is stored as KRETAILLIFE and later serves as
                                    // the key matched against field 7 of the response file.
                                    if (lcKycReferenceLinearray[0].Length == 10)
                                    {
                                        var loFindrow = tblinlife.Select("LRETAILLIFE='"+
                                                                          lcKycReferenceLinearray[0].Trim()
                                                                              .PadRight(10, ' ').Replace("'", "''") + "'");


                                        if (loFindrow != null && Enumerable.Count(loFindrow) > 0)
                                        {
                                            if (Regex.IsMatch(lcKycReferenceLinearray[0], "^[a-zA-Z0-9\\\\]+$"))
                                            {
                                                // The column named ckycrefno holds field 0, the
                                                // value looked up in INLIFE, and KRETAILLIFE holds
                                                // field 1. The merge loop below depends on this
                                                // placement.
                                                loDrextra["ckycrefno"] = lcKycReferenceLinearray[0];
                                                loDrextra["KRETAILLIFE"] = lcKycReferenceLinearray[1];
                                                tblpolicytypemaster.Rows.Add(loDrextra);
                                                continue;
                                            }

                                            lclinlist.Add(lcKycReferenceLinearray[0]);
                                            lcregectlist.Add(lcKycReferenceLinearray[1] + " CRN is Invalid");
                                            continue;
                                        }

                                        lclinlist.Add(lcKycReferenceLinearray[0]);
                                        lcregectlist.Add(lcKycReferenceLinearray[1] + " Policy does not exists in table");
                                        continue;
                                    }
                                }

                                lclinlist.Add(string.IsNullOrWhiteSpace(lcKycReferenceLinearray[0]) ? "Blank Line" : lcKycReferenceLinearray[0]);
                                lcregectlist.Add((string.IsNullOrWhiteSpace(lcKycReferenceLinearray[1]) ? "Blank Line" : lcKycReferenceLinearray[1]) + " Rejection Remarks");
                            }

                        }
                    }
                    loStreamreader.Close();
                    loStreamreader?.Dispose();
                    loStreamreader = null;
                }


                //==========
                // NOW READ RESPONSE FILE
                //==========
                lcSql = string.Empty;
                // A second, separately fetched copy of POLICYTYPEMASTER, keyed so that Rows.Find
                // and LoadDataRow can match on KRETAILLIFE without disturbing the first table's
                // row states.
                var tblpolicytypemaster1 = new DataTable();
                lcSql += "SELECT KRETAILLIFE";
                lcSql += " ,CKYCREFNO,DNEWKYCREFRECVD";
                lcSql += " ,NSTATUSCSBT,DSTATUSCKYC,NSTATUSCKYC,NRECTYPE";
                lcSql += " FROM POLICYTYPEMASTER";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblpolicytypemaster1);
                // Setting the key requires the fetched KRETAILLIFE values to be unique and
                // non-null. Otherwise DataTable throws and the call fails through the catch.
                tblpolicytypemaster1.PrimaryKey = new[] { tblpolicytypemaster1.Columns["KRETAILLIFE"] };


                // Read whenever the file exists, including single-file mode. In that mode only its
                // reject entries affect the outcome, since the merge loop runs only for format 0.
                if (File.Exists(tcPeriodicResponseFile))
                {
                    StreamReader loStreamreader1;
                    loStreamreader1 = null;
                    loStreamreader1 = File.OpenText(tcPeriodicResponseFile);
                    // The response file always begins with a header line, which is skipped.
                    loStreamreader1.ReadLine();


                    while (!loStreamreader1.Peek().Equals(-1))
                    {
                        var lcpolicyresponseline = loStreamreader1.ReadLine();
                        if (!string.IsNullOrEmpty(lcpolicyresponseline))
                        {
                            var lcpolicyresponselinearray = lcpolicyresponseline.Split('|');
                            var loDrextra = tblpolicytypemaster1.NewRow();

                            // Each response line must have exactly 11 fields. Field 7 is the key
                            // and field 8 the status.
                            if (lcpolicyresponselinearray.Length != 11)
                            {
                                loStreamreader1.Close();
                                loLdcommon.gcErrormessage = "The File[" + tcPeriodicResponseFile.Trim() + "] does not have correct Format Please modify it and please try again";
                                loLdcommon.gcConn.Close();
                                return null;
                            }

                            if (!string.IsNullOrWhiteSpace(lcpolicyresponselinearray[8]))
                            {
                                // char.IsNumber tests each character of the status field. A status
                                // such as "12A" becomes a reject whose reason concatenates field
                                // 7, "Blank Line", field 8 and the suffix.
                                if (Enumerable.All(lcpolicyresponselinearray[8], char.IsNumber))
                                {
                                    loDrextra["KRETAILLIFE"] = lcpolicyresponselinearray[7];
                                    loDrextra["NSTATUSCKYC"] = lcpolicyresponselinearray[8];
                                    // With a primary key set, LoadDataRow updates the row whose
                                    // KRETAILLIFE equals field 7, or adds a new one if none
                                    // exists. Passing true accepts the change immediately.
                                    tblpolicytypemaster1.LoadDataRow(loDrextra.ItemArray, true);
                                }
                                else
                                {
                                    lclinlist.Add("Blank Line");
                                    lcregectlist.Add(lcpolicyresponselinearray[7] + "Blank Line" + lcpolicyresponselinearray[8] +
                                                     " Status cannot be alphabets");
                                }
                            }
                            else
                            {
                                lclinlist.Add("Blank Line");
                                lcregectlist.Add((string.IsNullOrWhiteSpace(lcpolicyresponselinearray[7]) ? "Blank Line" : lcpolicyresponselinearray[7]) +
                                                 " Rejection Remarks");
                            }
                        }
                    }

                    loStreamreader1.Close();
                    loStreamreader1?.Dispose();
                    loStreamreader1 = null;
                }





                //==========
                // THE DOWNLOADED FILE DATA IS LOADED INTO ARRAYS
                // LOOP THROUGH ARRAY AND UPDATE RDX
                //==========


                loTransaction = loLdcommon.gcConn.BeginTransaction();
                // Both writes below share this transaction, so a failure in either rolls back the
                // whole batch.
                loCommand.Transaction = loTransaction;



                // Joins each appended reference row with the response data on KRETAILLIFE. Only
                // joined rows enter the update lists; unmatched ones become rejects.
                if (tnSingleFileFormat == 0)
                {
                    for (var lnloop = 0; lnloop <= tblpolicytypemaster.Rows.Count - 1; lnloop++)
                    {
                        // Added rows are the reference-file lines; rows fetched from the database
                        // are skipped by this state test.
                        if (tblpolicytypemaster.Rows[lnloop].RowState == DataRowState.Added && !string.IsNullOrEmpty(Convert.ToString(tblpolicytypemaster.Rows[lnloop]["ckycrefno"])))
                        {
                            var loDr = tblpolicytypemaster1.Rows.Find(tblpolicytypemaster.Rows[lnloop]["KRETAILLIFE"]);
                            if (loDr != null)
                            {
                                // POLICYNO receives the value from reference field 0, and
                                // CKYCREFNO receives the response key, which equals reference
                                // field 1. This keeps the same binding order the single-file
                                // branch uses.
                                lcpolicytypemasterlist.Add(Convert.ToString(tblpolicytypemaster.Rows[lnloop]["ckycrefno"]));
                                lckycrefnolist.Add(Convert.ToString(loDr["KRETAILLIFE"]));
                                // Throws into the catch, rolling back, if the matched row has a
                                // null or non-numeric NSTATUSCKYC.
                                lcstatuslist.Add(Convert.ToInt64(loDr["NSTATUSCKYC"]));
                            }
                            else
                            {
                                lclinlist.Add(Convert.ToString(tblpolicytypemaster.Rows[lnloop]["ckycrefno"]));
                                lcregectlist.Add(Convert.ToString(tblpolicytypemaster.Rows[lnloop]["KRETAILLIFE"]) + " Policy does not exists in table");
                            }
                        }
                    }
                }

                lcSql = string.Empty;
                // Bound by name, so each parameter's name must match its placeholder in the SQL;
                // the order of Add calls does not matter.
                var loParamPolicyno = new OracleParameter("POLICYNO", OracleDbType.Char);
                var loParamRejectreason = new OracleParameter("b2", OracleDbType.Char);
                var loParam3update = new OracleParameter("nstatus", OracleDbType.NChar);
                var loParamRejectpolicy = new OracleParameter("b1", OracleDbType.Char);

                // Skipped when no line was accepted. Executing with an array bind count of zero
                // would have no rows to send.
                if (lcstatuslist.Count > 0)
                {
                    lcSql = "UPDATE POLICYTYPEMASTER SET";
                    lcSql += "  KYCREFNO = :CKYCREFNO";
                    lcSql += ", NSTATUSCKYC = :nstatus";
                    lcSql += ",NRECTYPE = 601 ";
                    lcSql += ",DSTATUSCKYC = SYSDATE";
                    lcSql += ", CNAMEKEYSTAFFRETU1 = 'TALBEVIOPOLICY'";
                    lcSql += ",DNEWKYCREFRECVD = SYSDATE";
                    lcSql += ",MEDB = SYSDATE";
                    lcSql += ",MUSERNAME = 'TALBEVIOPOLICY'";
                    // Only rows of this firm whose CKYCREFNO is still null are changed. A policy
                    // that already has a value, or is not found, is silently left alone and is not
                    // reported as a reject.
                    lcSql += " WHERE CFIRMNUMBER = :firmnumber";
                    lcSql += " and CKYCREFNO is null";
                    lcSql += " and KRETAILLIFE =:POLICYNO";

                    loCommand.CommandText = lcSql;

                    // Array binding runs the statement once per list element in a single round
                    // trip. Every bound array must have exactly this many entries.
                    loCommand.ArrayBindCount = lcstatuslist.Count;
                    loCommand.BindByName = true;
                    loCommand.Parameters.Clear();
                    loCommand.Parameters.Add(loParamPolicyno).Value = lcpolicytypemasterlist.ToArray();
                    loCommand.Parameters.Add("CKYCREFNO", OracleDbType.Char).Value = lckycrefnolist.ToArray();
                    loCommand.Parameters.Add(loParam3update).Value = lcstatuslist.ToArray();
                    // The firm number is the same for every row, but array binding needs an array
                    // for each parameter, so it is repeated once per status.
                    loCommand.Parameters.Add("firmnumber", OracleDbType.Char).Value =
                        Enumerable.Repeat((object)loLdcommon.gcFirmnumber ?? DBNull.Value, lcstatuslist.Count).ToArray();
                    loCommand.ExecuteNonQuery();
                }

                // Writes the rejects in the same transaction as the update, so they commit or roll
                // back together.
                if (lclinlist.Count > 0)
                {
                    loCommand.CommandText = "INSERT INTO MSC.csbt_reject_policymaster ";
                    loCommand.CommandText += "( cPolicyNo, cRejectionReason, dCreatedDate ) ";
                    loCommand.CommandText += "VALUES ( :b1, :b2, SYSDATE ) ";

                    loCommand.CommandType = CommandType.Text;
                    loCommand.BindByName = true;

                    // Parameters are cleared first so the UPDATE's bindings do not carry over into
                    // this statement.
                    loCommand.ArrayBindCount = Enumerable.Count(lclinlist);
                    loCommand.Parameters.Clear();
                    loCommand.Parameters.Add(loParamRejectpolicy).Value = lclinlist.ToArray();
                    loCommand.Parameters.Add(loParamRejectreason).Value = lcregectlist.ToArray();
                    loCommand.ExecuteNonQuery();


                    // Reads the entire reject table, including rows from earlier runs, newest
                    // first. This same-session read inside the transaction also sees the rows just
                    // inserted.
                    lcSql = "SELECT * FROM MSC.CSBT_REJECT_POLICYMASTER ORDER BY DCREATEDDATE DESC,CPOLICYNO ASC";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(tblerror);
                }

                // Commit the transaction
                if (loTransaction != null) loTransaction.Commit();

                // Cleanup on success; the connection itself is disposed in the finally block.
                loTransaction?.Dispose();
                loTransaction = null;

                loCommand?.Parameters?.Clear();
                loCommand?.Dispose();
                loCommand = null;

                tblinlife?.Rows?.Clear();
                tblinlife?.Dispose();

                tblpolicytypemaster1?.Rows?.Clear();
                tblpolicytypemaster1?.Dispose();

                tblpolicytypemaster?.Rows?.Clear();
                tblpolicytypemaster?.Dispose();

                lcSql = null;

                loParamPolicyno?.Dispose();
                loParamPolicyno = null;
                loParamRejectreason?.Dispose();
                loParamRejectreason = null;
                loParam3update?.Dispose();
                loParam3update = null;
                loParamRejectpolicy?.Dispose();
                loParamRejectpolicy = null;

                lclinlist?.Clear();
                lcpolicytypemasterlist?.Clear();
                lcregectlist?.Clear();
                lckycrefnolist?.Clear();
                lcstatuslist?.Clear();


                lclinlist = null;
                lcpolicytypemasterlist = null;
                lckycrefnolist = null;
                lcregectlist = null;
                lcstatuslist = null;


                // Reaching here means the transaction committed.
                return "Success";
            }
            catch (Exception e)
            {
                var lcLinenumber = string.Empty;
                // Without the Multiline option, $ matches only at the end of the whole trace, so
                // the test passes only when the final frame carries line information. The
                // extraction below then takes the first ":line N" found anywhere in the trace.
                if (Regex.IsMatch(e.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(e.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lcLinenumber = Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value;
                    }
                }

                loLdcommon.gcErrormessage = "Method name Failed: ckycstatus_update" + Environment.NewLine + "Error: " + e.Message
                                            + Environment.NewLine + "Class name: " + System.Reflection.MethodBase.GetCurrentMethod().Name
                                            + " with Linenumber: " + lcLinenumber;

                // Also logs the last SQL text assigned, which shows which stage was running when
                // the failure happened.
                loLdcommon.WriteToErrorLog("Method name Failed: ckycstatus_update", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);

                // A transaction exists only if the failure came after BeginTransaction. Earlier
                // failures had written nothing.
                if (loTransaction != null)
                    if (loTransaction.Connection != null)
                        loTransaction.Rollback();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs on every exit, including the early validation returns. The shared adapter
                // is released here.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;


                // The caller's connection is disposed and set to null on every call, so the caller
                // must supply a new open connection before calling again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }


        #endregion public methods
    }
}
