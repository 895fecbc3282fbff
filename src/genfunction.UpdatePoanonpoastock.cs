/*
 * Loads purchase-order stock rows from an XML file and writes them to Oracle in one transaction,
 * using array binding so each statement runs once per row in a single call. The rows are copied
 * into parallel per-column lists, and the flag argument picks which pair of SQL texts is used.
 * Each path first runs a six-array statement, then builds a second statement that the shared tail
 * executes with thirteen arrays before committing. SQL texts and several column and parameter
 * names come from StringTable lookups, with the firm number spliced into the text. The caller's
 * connection is disposed and nulled on every return from the try block, so loLdcommon needs a new
 * gcConn before another call; null is returned on failure, with the reason in gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using BLL;
using EmbeddedAssets;


namespace genericfunctions
{

    public partial class genfunction : BllDisposable
    {
        /// <summary>
        /// Needs gcConn already open and tcPoaXmlfilename naming an existing XML file whose table
        /// holds every column read in the loop below.
        /// </summary>
        public string updatepoanonpoastock(ldclasslibrary loLdcommon, string tcPoaXmlfilename,string tcPoaflag,DateTime  tdTransactiondate)
        {
            // The command is created outside the try, so a failure here skips the finally block
            // and the connection is not disposed.
            OracleCommand     moCommand      = loLdcommon.gcConn.CreateCommand();

            DataTable         dt;
            // Parallel lists, one entry per XML row: index i in every list describes the same row,
            // which the array-bound statements rely on to pair values.
            List<string>      lcStockcode, lcpono, lcpurtype, lcpoanostk, lcOnos, lcOrderref, lcwarecode, lccategory;
            List<DateTime>    ltdate;
            List<double>      lnOrdqty, lnRate;
            List<Int32>       lnVatper;
            List<string>      lcstrtype;
            List<double>      lnRate_bf, lnDiscount, lnNetvalue;
            List<Int32>       lnToqty;
            // Stays null until the batch starts, so the catch block rolls back only when database
            // writes may have begun.
            OracleTransaction loTrn  = null;

            try
            {
                // Returns without closing, since the connection is not open; the finally block
                // still disposes it and nulls the field.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection Not Open";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the check is skipped
                // entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Not Compatible 64Bit Environment\n Framework Setting/System Configuration";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // A null, empty or whitespace-only path is rejected before the file system is
                // touched.
                if (string.IsNullOrWhiteSpace(tcPoaXmlfilename))
                {
                    loLdcommon.gcErrormessage = "Can't able to get XML file from shell script excutable";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (File.Exists(tcPoaXmlfilename) == false)
                {
                    loLdcommon.gcErrormessage = "File " + tcPoaXmlfilename.Trim() + " not Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // DataTable.ReadXml takes its columns from a schema in the file; without one, or
                // with malformed XML, it throws and control goes to the catch block before any
                // transaction exists.
                dt= new DataTable();
                dt.ReadXml(tcPoaXmlfilename);
                lcStockcode = new List<string> (); lcpono = new List<string>(); lcpurtype = new List<string>();
                lcpoanostk= new List<string>();     lcOnos = new List<string>(); lcOrderref = new List<string>();
                lcwarecode= new List<string>(); lccategory=new List<string>();
                ltdate = new List<DateTime>();
                lnOrdqty = new List<double>(); 
                lnRate = new List<double>();
                lnVatper = new List<Int32>();   lcstrtype = new List<string>();
                lnRate_bf = new List<double>();lnDiscount = new List<double>();
                lnNetvalue = new List<double>();
                lnToqty = new List<Int32>();
                // A missing column or an unconvertible value in any row throws and aborts the
                // whole load, so nothing is written when even one row is bad.
                for (Int32 i = 0; i < dt.Rows.Count; i++)
                {
                    // Keys are right-padded to fixed widths so they line up with fixed-width CHAR
                    // values: a 4-character value gains 6 trailing spaces to reach 10. PadRight
                    // never truncates, so a value longer than the width is kept whole.
                    lcStockcode.Add(Convert.ToString(dt.Rows[i]["pono"]).PadRight(10, ' '));
                    lcpono.Add(Convert.ToString(dt.Rows[i][StringTable.GetString(600278)]));
                    lcpurtype.Add(Convert.ToString(dt.Rows[i]["ordtype"]));
                    lcpoanostk.Add(Convert.ToString(dt.Rows[i]["stockcode"]).PadRight(10, ' '));
                    lcOnos.Add(Convert.ToString(dt.Rows[i]["oskzeile"]));
                    // The order reference is padded to 12 characters rather than 10.
                    lcOrderref.Add(Convert.ToString(dt.Rows[i][StringTable.GetString(122577)]).PadRight(12, ' '));

                    if (tcPoaflag == StringTable.GetString(181427))
                    {
                        lcwarecode.Add(Convert.ToString(dt.Rows[i]["warecode"]).PadRight(10, ' '));
                        lccategory.Add(Convert.ToString(dt.Rows[i]["catcode"]).PadRight(10, ' '));
                    }
                    else
                    {
                        lcwarecode.Add(Convert.ToString(dt.Rows[i]["warecode"]).PadRight(10, ' '));
                        lccategory.Add(Convert.ToString(dt.Rows[i]["catcode"]).PadRight(10, ' '));
                    }
                    // When the column holds text, Convert.ToDateTime parses it with the current
                    // culture, so the date format in the XML must suit the machine's culture
                    // settings.
                    ltdate.Add(Convert.ToDateTime(dt.Rows[i]["potrandate"]));
                    lnOrdqty.Add(Convert.ToDouble(dt.Rows[i]["ordqty"]));
                    // toqty is collected only for this flag value, so in other modes this list
                    // stays empty.
                    if (tcPoaflag == StringTable.GetString(485669))
                    {
                        lnToqty.Add(Convert.ToInt32(dt.Rows[i]["toqty"]));
                    }
                    lnRate.Add(Convert.ToDouble(dt.Rows[i]["rate"]));
                    // For a fractional numeric value, Convert.ToInt32 rounds to the nearest
                    // integer with ties to even (12.5 becomes 12, 13.5 becomes 14); fractional
                    // text fails to parse and sends control to the catch block.
                    lnVatper.Add(Convert.ToInt32(dt.Rows[i][StringTable.GetString(600456)]));
                    lcstrtype.Add(Convert.ToString(dt.Rows[i][StringTable.GetString(600481)]));
                    lnRate_bf.Add(Convert.ToDouble(dt.Rows[i]["csttax"]));
                    lnDiscount.Add(Convert.ToDouble(dt.Rows[i][StringTable.GetString(600535)]));
                    lnNetvalue.Add(Convert.ToDouble(dt.Rows[i][StringTable.GetString(600572)]));
                }
                // A file with no rows opens no transaction and runs no SQL, yet still falls
                // through to the success return.
                if (lcStockcode.Count > 0)
                {
                    // All statements below share this transaction, so they commit or roll back
                    // together.
                    loTrn = loLdcommon.gcConn.BeginTransaction();
                    moCommand.Transaction = loTrn;

                    // These named, typed parameters are bound only for the final statement; the
                    // first statement adds parameters by name with bare arrays, leaving the
                    // provider to infer each type from the array.
                    OracleParameter param_stockcode = new OracleParameter(StringTable.GetString(600605), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_poanostk = new OracleParameter(StringTable.GetString(600686), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_orderref = new OracleParameter(StringTable.GetString(600736), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_warecode = new OracleParameter(StringTable.GetString(600759), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_category = new OracleParameter(StringTable.GetString(600790), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_date = new OracleParameter(StringTable.GetString(600817), OracleDbType.Date, ParameterDirection.Input);
                    OracleParameter param_ordqty = new OracleParameter(StringTable.GetString(600840), OracleDbType.Double, ParameterDirection.Input);
                    OracleParameter param_rate = new OracleParameter(StringTable.GetString(600890), OracleDbType.Double, ParameterDirection.Input);
                    OracleParameter param_vat_per = new OracleParameter(StringTable.GetString(600917), OracleDbType.Int32, ParameterDirection.Input);
                    OracleParameter param_strtype = new OracleParameter(StringTable.GetString(600946), OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter param_rate_bf = new OracleParameter(StringTable.GetString(600979), OracleDbType.Double, ParameterDirection.Input);
                    OracleParameter param_discount = new OracleParameter(StringTable.GetString(601008), OracleDbType.Double, ParameterDirection.Input);
                    OracleParameter param_netvalue = new OracleParameter(StringTable.GetString(601049), OracleDbType.Double, ParameterDirection.Input);
                    string lcString = "";
                    if (tcPoaflag == StringTable.GetString(485669))
                    {
                        // The firm number is concatenated into the SQL text rather than bound, so
                        // it becomes part of the statement itself.
                        lcString = StringTable.GetString(601086) + loLdcommon.gcFirmnumber + StringTable.GetString(601218);
                        lcString = lcString + StringTable.GetString(601283);
                        lcString = lcString + StringTable.GetString(601402);

                        moCommand.Parameters.Clear();
                        moCommand.CommandType = System.Data.CommandType.Text;
                        moCommand.CommandText = lcString;
                        // BindByName matches parameters to placeholders by name, so the order of
                        // Add calls need not follow the SQL. ArrayBindCount makes one
                        // ExecuteNonQuery run the statement once per element: with 3 XML rows it
                        // is 3, each bound array must hold 3 values, and rows 0, 1 and 2 are sent
                        // in one call.
                        moCommand.BindByName = true;
                        moCommand.ArrayBindCount = lcStockcode.Count();

                        moCommand.Parameters.Add(StringTable.GetString(601616), lcStockcode.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601641), lcOrderref.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601662), ltdate.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601683), lcpoanostk.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601706), lcwarecode.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601739), lccategory.ToArray());
                        // The first statement of this branch runs here, inside the transaction.
                        moCommand.ExecuteNonQuery();

                        // The second statement is only assembled here; it is executed after the
                        // if/else, so both branches reach the same binding code.
                        lcString = StringTable.GetString(601768);
                        lcString = lcString + StringTable.GetString(601819) + loLdcommon.gcFirmnumber + StringTable.GetString(601860);
                        lcString = lcString + StringTable.GetString(602192);
                        lcString = lcString + StringTable.GetString(602572);
                        lcString = lcString + StringTable.GetString(602750);
                        lcString = lcString + StringTable.GetString(602791);
                        lcString = lcString + StringTable.GetString(603249);
                        lcString = lcString + StringTable.GetString(603300);
                        lcString = lcString + StringTable.GetString(603337);
                        lcString = lcString + StringTable.GetString(603629);
                        lcString = lcString + StringTable.GetString(603686);
                        lcString = lcString + StringTable.GetString(603723);
                        lcString = lcString + StringTable.GetString(604127);
                        lcString = lcString + StringTable.GetString(604162);
                    }
                    else
                    {
                        // Same binding pattern as the other branch, with different SQL pieces
                        // before and after the firm number.
                        lcString = StringTable.GetString(604650) + loLdcommon.gcFirmnumber + StringTable.GetString(604755);
                        lcString = lcString + StringTable.GetString(604814);
                        lcString = lcString + StringTable.GetString(604929);

                        moCommand.Parameters.Clear();
                        moCommand.CommandType = System.Data.CommandType.Text;
                        moCommand.CommandText = lcString;
                        moCommand.BindByName = true;
                        moCommand.ArrayBindCount = lcStockcode.Count();

                        moCommand.Parameters.Add(StringTable.GetString(601616), lcStockcode.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601641), lcOrderref.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601662), ltdate.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601683), lcpoanostk.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601706), lcwarecode.ToArray());
                        moCommand.Parameters.Add(StringTable.GetString(601739), lccategory.ToArray());
                        moCommand.ExecuteNonQuery();

                        // This text shares most of its pieces with the other branch's second
                        // statement, differing only in the opening piece and a few middle pieces.
                        lcString = StringTable.GetString(605103);
                        lcString = lcString + StringTable.GetString(601819) + loLdcommon.gcFirmnumber + StringTable.GetString(601860);
                        lcString = lcString + StringTable.GetString(602192);
                        lcString = lcString + StringTable.GetString(602572);
                        lcString = lcString + StringTable.GetString(602750);
                        lcString = lcString + StringTable.GetString(605166);
                        lcString = lcString + StringTable.GetString(603249);
                        lcString = lcString + StringTable.GetString(603300);
                        lcString = lcString + StringTable.GetString(605676);
                        lcString = lcString + StringTable.GetString(603629);
                        lcString = lcString + StringTable.GetString(603686);
                        lcString = lcString + StringTable.GetString(605970);
                        lcString = lcString + StringTable.GetString(604127);
                        lcString = lcString + StringTable.GetString(606402);
                    }

                    // Clearing drops the six arrays bound to the first statement; reusing them
                    // would leave parameter names the new text may not contain.
                    moCommand.Parameters.Clear();
                    moCommand.CommandType = System.Data.CommandType.Text;
                    moCommand.CommandText = lcString;
                    moCommand.BindByName = true;
                    // Every one of the thirteen arrays below comes from a list filled once per
                    // row, so each has exactly this many elements.
                    moCommand.ArrayBindCount = lcStockcode.Count();
                    moCommand.Parameters.Add(param_stockcode).Value = lcStockcode.ToArray();
                    moCommand.Parameters.Add(param_orderref).Value = lcOrderref.ToArray();
                    moCommand.Parameters.Add(param_warecode).Value = lcwarecode.ToArray();
                    moCommand.Parameters.Add(param_category).Value = lccategory.ToArray();
                    moCommand.Parameters.Add(param_poanostk).Value = lcpoanostk.ToArray();
                    moCommand.Parameters.Add(param_date).Value = ltdate.ToArray();
                    moCommand.Parameters.Add(param_ordqty).Value = lnOrdqty.ToArray();
                    moCommand.Parameters.Add(param_rate).Value = lnRate.ToArray();
                    moCommand.Parameters.Add(param_vat_per).Value = lnVatper.ToArray();
                    moCommand.Parameters.Add(param_strtype).Value = lcstrtype.ToArray();
                    moCommand.Parameters.Add(param_rate_bf).Value = lnRate_bf.ToArray();
                    moCommand.Parameters.Add(param_discount).Value = lnDiscount.ToArray();
                    moCommand.Parameters.Add(param_netvalue).Value = lnNetvalue.ToArray();
                    // If this or the earlier statement throws, loTrn is still set and the catch
                    // block rolls back both.
                    moCommand.ExecuteNonQuery();
                    // The commit happens only after both statements have run for every row.
                    loTrn.Commit();

                    // These parameters are disposed only on this path; after an exception they are
                    // left to the garbage collector.
                    param_stockcode.Dispose();
                    param_poanostk.Dispose();
                    param_orderref.Dispose();
                    param_warecode.Dispose();
                    param_category.Dispose();
                    param_date.Dispose();
                    param_ordqty.Dispose();
                    param_rate.Dispose();
                    param_vat_per.Dispose();
                    param_strtype.Dispose();
                    param_rate_bf.Dispose();
                    param_discount.Dispose();
                    param_netvalue.Dispose();
                }
                // The null-conditional call covers the no-rows case, where no transaction was
                // begun.
                loTrn?.Dispose();
                loTrn = null;
                moCommand.Parameters.Clear();
                moCommand.Dispose();
                // This StringTable string is the success result; callers tell success from failure
                // by null.
                return StringTable.GetString(22440);
             }
            catch (Exception ex)
            {
                // lnError stays 0 unless the stack trace carries "Line:" followed by a digit
                // somewhere after its first character.
                int lnError = 0;
                if (loTrn != null)
                {
                    // Rolling back undoes whichever array-bound statements already ran, so a
                    // failure mid-batch leaves no partial rows.
                    loTrn.Rollback();
                }
                if (Regex.IsMatch(ex.StackTrace, @"Line:\d"))
                {
                    if (Regex.Match(ex.StackTrace, @"Line:\d").Index > 0)
                    {
                        // The text from six characters past a StringTable marker to the end of the
                        // trace is read as the line number.
                        lnError = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(StringTable.GetString(22458), 0) + 6));
                    }
                }

                // The message combines the exception text with the method name and the line number
                // found above, then goes to the error log with firm and user ids.
                loLdcommon.gcErrormessage = ("Error in function...: " + ex.Message) + Environment.NewLine;
                loLdcommon.gcErrormessage = loLdcommon.gcErrormessage + "Line No.: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "@" + lnError;
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                // The connection is closed here before the finally block disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {

                // The finally block runs after every return inside the try, including the early
                // validation returns, so the shared data adapter and the connection are always
                // released and their fields nulled.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
