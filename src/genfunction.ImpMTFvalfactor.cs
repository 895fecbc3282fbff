/*
 * Imports a two-column comma-separated file of MTF value factors and sequence numbers into
 * MTF_FACTOR_MST for the firm held in the shared ldclasslibrary, reporting the outcome through its
 * gcErrormessage. The method checks the connection and process bitness, reads every line into a
 * DataTable shaped like the target table, copies the columns into two parallel lists, then runs
 * one array-bound PL/SQL block inside a transaction. It returns the success text when it finishes,
 * including for a file with no lines, and null on any failure. Once execution enters the try
 * block, the finally block disposes the caller's connection and sets it to null, so each call
 * needs a freshly opened gcConn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Net.Mail;
using System.IO;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        #region MTF Value factor file processing - START

        /// <summary>
        /// Processes the MTF Value Factor file and loads its rows into table: MTF_FACTOR_MST.
        /// If any error occurs during processing - function returns null.
        /// </summary>
        /// <param name="loLdcommon"></param>
        /// <param name="tcMtfValfactorfile"></param>
        /// <returns></returns>
        public string impMTFvalfactor(Ldcommon.ldclasslibrary loLdcommon, string tcMtfValfactorfile)
        {
            string lcSql = string.Empty;
            OracleCommand loDatacommand = null;
            OracleTransaction loTransaction = null;

            System.IO.StreamReader loStreamreader = null;
            List<string> laMTFvalfactor = null;
            List<double> laMTFvalfactorseqno = null;
            // Filled with the target table's schema only; its rows hold the parsed file before
            // they are copied into the bind lists.
            DataTable dt = null;

            // These early returns sit before the try block, so the finally block does not run and
            // the connection and data adapter are left as they are.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not open. Couldn't Import MTF Value Factor file.";
                return null;
            }

            // Check for the current environment to be 64 bit processor
            if (Environment.Is64BitOperatingSystem == true)
            {
                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS this check is
                // skipped entirely.
                if (Environment.Is64BitProcess != true)
                {
                    loLdcommon.gcErrormessage = "Couldn't find 64 bit enviornment.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
            }

            loDatacommand = loLdcommon.gcConn.CreateCommand();

            try
            {
                if (string.IsNullOrEmpty(tcMtfValfactorfile))
                {
                    loLdcommon.gcErrormessage = "Please pass the file name to import MTF Value Factor.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
                else
                {
                    // Every return inside this try block, including the missing-file and bad-row
                    // exits, also runs the finally block, so gcConn ends up disposed and null.
                    if (File.Exists(tcMtfValfactorfile) == false)
                    {
                        loLdcommon.gcErrormessage = "Couldn't import " + tcMtfValfactorfile + " as it doesn't exists. ";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return null;
                    }
                    else
                    {
                        laMTFvalfactor = new List<string>();
                        laMTFvalfactorseqno = new List<double>();

                        lcSql = string.Empty;
                        // The always-false predicate makes Fill return no rows but still create
                        // the table's columns, so the column names used below must exist in
                        // MTF_FACTOR_MST or the assignments throw.
                        lcSql += "select * from MTF_FACTOR_MST padt where 1 = 0 ";

                        dt = new DataTable();
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(dt);
                        loStreamreader = File.OpenText(tcMtfValfactorfile);
                        while (loStreamreader.Peek() != -1)
                        {
                            // Each line must split into exactly two fields: "ABC,2.5" gives
                            // ["ABC","2.5"], while an empty line gives [""] and "A,B,C" gives
                            // three fields, so both of those are rejected.
                            string[] Rowval = loStreamreader.ReadLine().Split(',');

                            // One malformed line aborts the whole import before any database
                            // write, so nothing from the file is inserted.
                            if (Rowval.Length != 2)
                            {
                                loStreamreader.Close();
                                loLdcommon.gcErrormessage = "Invalid format in data row :";

                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }

                                loStreamreader?.Dispose();
                                loStreamreader = null;

                                return null;
                            }

                            DataRow dr = dt.NewRow();
                            dr["MTFValueFactor"] = Convert.ToString(Rowval[0]);
                            dr["MTFValueFactorSeqno"] = Convert.ToDouble(Rowval[1]);
                            dt.Rows.Add(dr);
                        }

                        if (loStreamreader != null)
                            loStreamreader.Close();

                        // Copies the two columns into parallel lists so index i of each list is
                        // the same file line; array binding below depends on both arrays having
                        // equal length.
                        for (var i = 0; i <= dt.Rows.Count - 1; i++)
                        {
                            laMTFvalfactor.Add(Convert.ToString(dt.Rows[i]["MTFValueFactor"]));
                            laMTFvalfactorseqno.Add(Convert.ToDouble(dt.Rows[i]["MTFValueFactorSeqno"]));
                        }

                        // An empty file skips the transaction and database call but still falls
                        // through to the success return.
                        if (laMTFvalfactor.Count > 0)
                        {
                            // begin transaction
                            loTransaction = loLdcommon.gcConn.BeginTransaction();
                            loDatacommand.Transaction = loTransaction;

                            // insert new data in MTF_FACTOR_MST table
                            lcSql = string.Empty;

                            // The firm number is written into the SQL text as a literal, while the
                            // factor and sequence number come from the :d101 and :d102 bind
                            // arrays.
                            lcSql += "begin insert into MTF_FACTOR_MST padt ";
                            lcSql += "(padt_orgnsllr,padt_upload_update,";
                            lcSql += "firm_number,";
                            lcSql += "MTFValueFactor,MTFValueFactorSeqno";
                            lcSql += ") values (";

                            lcSql += "1,SYSDATE,";
                            lcSql += loLdcommon.gcFirmnumber + ",";
                            lcSql += ":d101,";
                            lcSql += ":d102";
                            lcSql += ");";

                            //update PADT to change the record to indicate MTF Value Factor  data updation is done
                            lcSql += " declare";
                            lcSql += " Begin";
                            // Within each execution, the row just inserted with padt_orgnsllr 1 is
                            // immediately reset to 0 together with any other flag-1 rows for the
                            // same firm.
                            lcSql += " update MTF_FACTOR_MST padt set padt_orgnsllr=0";
                            lcSql += " where";
                            lcSql += " padt.firm_number =" + loLdcommon.gcFirmnumber;
                            lcSql += " and padt.padt_orgnsllr=1;";
                            lcSql += " End; end;";

                            loDatacommand.CommandText = lcSql;
                            loDatacommand.CommandType = CommandType.Text;

                            loDatacommand.BindByName = true;
                            // With array binding, the block runs once per list element, using
                            // element i of each parameter array; a count above 32767 overflows
                            // Convert.ToInt16 and the exception is handled by the catch block.
                            loDatacommand.ArrayBindCount = Convert.ToInt16(laMTFvalfactor.Count());

                            OracleParameter loFactorparameter = new OracleParameter("d101", OracleDbType.Char);
                            OracleParameter loSeqnoparameter = new OracleParameter("d102", OracleDbType.Double);

                            loFactorparameter.Value = laMTFvalfactor.ToArray();
                            loSeqnoparameter.Value = laMTFvalfactorseqno.ToArray();

                            loDatacommand.Parameters.Clear();
                            loDatacommand.Parameters.Add(loFactorparameter);
                            loDatacommand.Parameters.Add(loSeqnoparameter);

                            // A failure on any element throws before Commit, so the catch block
                            // rolls back every row inserted by this call.
                            loDatacommand.ExecuteNonQuery();
                            loLdcommon.gcErrormessage = "Succesfully inserted records.";

                            // commit transaction ,if and only if no error has occurred while saving records.
                            loTransaction.Commit();

                            // set variables to null
                            loFactorparameter?.Dispose();
                            loSeqnoparameter?.Dispose();
                            loFactorparameter = null;
                            loSeqnoparameter = null;
                        }

                        // Cleanup happens before the success return; the finally block then
                        // disposes the connection itself.
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        // clear objects if they are not null
                        dt?.Rows?.Clear();
                        dt?.Dispose();
                        dt = null;

                        loTransaction?.Dispose();
                        loTransaction = null;

                        loDatacommand?.Parameters?.Clear();
                        loDatacommand?.Dispose();
                        loDatacommand = null;

                        lcSql = null;

                        loStreamreader?.Dispose();
                        loStreamreader = null;

                        laMTFvalfactor.Clear();
                        laMTFvalfactorseqno.Clear();
                        laMTFvalfactor = null;
                        laMTFvalfactorseqno = null;

                        return "Succesfully inserted records.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Stays 0 when the stack trace carries no ":line N" text, for example when no
                // debug symbols are loaded.
                int lnLineno = 0;

                // get the line number in this function,where this function has failed
                if (Regex.IsMatch(ex.StackTrace, @":line (.*?)\r") == true)
                {
                    if (Regex.Match(ex.StackTrace, @":line (.*?)\r").Index > 0)
                    {
                        lnLineno = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (.*?)\r").Groups[1].Value);
                    }
                }

                // set error message and write it in error log file
                loLdcommon.gcErrormessage = "Error occurred while Importing StockData file.The error :" + ex.Message
                    + Environment.NewLine + "Error occurred in function :" + MethodBase.GetCurrentMethod().Name
                    + ", Line#" + lnLineno.ToString();

                // log the error occurred
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name,
                    ex.StackTrace,
                    loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid,
                    lcSql);

                // clear objects if they are not null
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (loStreamreader != null)
                {
                    loStreamreader.Close();
                }
                // The rollback runs only if a transaction was started, which happens only after
                // the file was read successfully and had at least one row.
                if (loTransaction != null && loTransaction.Connection != null)
                {
                    loTransaction.Rollback();
                }

                loStreamreader?.Dispose();
                loStreamreader = null;

                return null;
            }
            finally
            {
                // Runs after the try block's early returns, its success return and the catch
                // block, clearing the shared adapter and connection on ldclasslibrary so that
                // later callers see null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion MTF Value factor file processing - END

    }
}
