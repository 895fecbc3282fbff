/*
 * Loads margin data from files into the database and builds a square-off text file from XML
 * position data. Both public methods use the same connection held on the loLdcommon object, and
 * report failure by returning null with gcErrormessage set, or success by returning "OK". Every
 * early validation exit closes the connection before any file or database write. Each method's
 * finally block disposes the connection and the shared data adapter and sets both to null, so the
 * caller must supply a fresh open connection before every call. Exceptions are caught, written to
 * the error log with the line number parsed from the stack trace, and any open transaction is
 * rolled back.
 */
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Microsoft.VisualBasic;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Reads a pipe-delimited shortfall file, checks every row first, then writes all rows in
        /// one array-bound statement inside a single transaction. Returns "OK" on success,
        /// including when the file has no data rows, and null on any failure.
        /// </summary>
        public string UpdatePoaMarginshortfall(Ldcommon.ldclasslibrary loLdcommon,DateTime tdTransactiondate,string tcPoaFilename)
        {


            // The command is created before the try block, so a null gcConn throws straight to the
            // caller without reaching the catch or finally below.
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            OracleTransaction oTrans = null;
            string _sql = string.Empty;
            StreamReader loReader = null;
            // These four lists run in parallel: index i of each list comes from the same file row.
            // They must stay the same length, because each one becomes one bound array of
            // ArrayBindCount elements.
            List<string> oAgiTradeAcno = null;
            List<string> oAgiTransactionDate = null;
            List<double> oAgiTmsHaircutValue = null;
            List<double> oAgiTmsMsAmount = null;
            string lcReturnvalue;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // Every value of gcBaselanguage, "E" or any other, gets the same message. The
                    // connection is not open, so nothing is closed here; the finally block still
                    // disposes it.
                    switch (loLdcommon.gcBaselanguage)
                    {
                        case "E":
                        default:
                            loLdcommon.gcErrormessage = "No connection";
                            break;
                    }
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }

               
              
                // Only a 32-bit process on a 64-bit OS is rejected. A 64-bit process, or any
                // process on a 32-bit OS, passes this check.
                if ( Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Binaries compiled for local machine frame work does not match";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        lcReturnvalue = null;
                        return lcReturnvalue;
                    }
                      
                }



                // A blank or whitespace-only name is rejected before File.Exists is called, so the
                // error message can report it as null.
                if (string.IsNullOrWhiteSpace(tcPoaFilename))
                {
                    loLdcommon.gcErrormessage = "Invalid file name [null]";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }
                if (!File.Exists(tcPoaFilename))
                {
                    loLdcommon.gcErrormessage = "Failed to find file " + tcPoaFilename.Trim() + " in the path specified";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }
               
                oAgiTradeAcno    = new List<string>();
                oAgiTransactionDate   = new List<string>(); 
                oAgiTmsHaircutValue     = new List<double>();
                oAgiTmsMsAmount      = new List<double>();
                // The first line is treated as a header and discarded. For an empty file, ReadLine
                // returns null and the loop never runs, so the method ends with no rows and "OK".
                loReader = File.OpenText(tcPoaFilename);
                loReader.ReadLine();
                while (loReader.Peek() != -1)
                {
                    // Each row must split into exactly four fields: account, transaction date,
                    // haircut value and shortfall amount. For example, "ACC1|<date>|12.5|300"
                    // gives 12.5 and 300 as doubles. Any other count aborts the whole load before
                    // anything is written.
                    string[] arrStr = loReader.ReadLine().Split('|');
                    if (arrStr.Length != 4)
                    {
                        loReader.Close();
                        loLdcommon.gcErrormessage = "Invalid column count found in the file loaded";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        lcReturnvalue = null;
                        return lcReturnvalue;
                    }

                    // DateTime equality compares the full value, so a tdTransactiondate that
                    // carries a time of day will not match a date-only field. A date that cannot
                    // be parsed throws FormatException into the catch. No transaction exists yet
                    // at that point, so nothing has been written.
                    if (tdTransactiondate != Convert.ToDateTime(arrStr[1]))
                    {
                        loReader.Close();
                        loLdcommon.gcErrormessage = "File uploaded with invalid business date. Transaction date " + arrStr[1];
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        lcReturnvalue = null;
                        return lcReturnvalue;
                    }
                    oAgiTradeAcno.Add(arrStr[0]);
                    // The date is kept as the original text from the file and is bound below as a
                    // Char parameter, not as a DateTime.
                    oAgiTransactionDate.Add(arrStr[1]);
                    oAgiTmsHaircutValue.Add(Convert.ToDouble(arrStr[2]));
                    oAgiTmsMsAmount.Add(Convert.ToDouble(arrStr[3]));
                }

                if (loReader != null) loReader.Close();

                // With zero data rows the database is not touched at all, and the method still
                // reports "OK".
                if (oAgiTradeAcno.Count > 0)
                {
                    oTrans = loLdcommon.gcConn.BeginTransaction();
                    loCommand.Transaction = oTrans;
                    // BindByName is set below, so these parameter names must match the
                    // :placeholders in the SQL text exactly.
                    OracleParameter oprmTradeaccno = new OracleParameter("r_akshar_tradeac_no", OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter oprmTransactiondate = new OracleParameter("r_akshar_trans_date", OracleDbType.Char, ParameterDirection.Input);
                    OracleParameter oprmTmsHaircutValue = new OracleParameter("r_tms_haircut_value", OracleDbType.Double, ParameterDirection.Input);
                    OracleParameter oprmTmsMSAmount = new OracleParameter("r_tms_marginshortfall_amt", OracleDbType.Double, ParameterDirection.Input);
                    // tms_id comes from the sequence and created_by/created_date from the database
                    // session. The firm number is concatenated into the SQL text, so it is the
                    // same for every row in the batch.
                    _sql = "insert into cmdv_tms_marginshortfall (tms_id , akshar_tradeac_no , akshar_trans_date , tms_haircut_value , tms_marginshortfall_amt , akshar_firm_number  , created_by , created_date ) " 
                         + "values (cmdv_tms_marginshortfall_seq.nextval, :r_akshar_tradeac_no, :r_akshar_trans_date ,:r_tms_haircut_value , :r_tms_marginshortfall_amt ," + loLdcommon.gcFirmnumber + " ,user , sysdate ) ";
                    // When a row hits the AK_CMDV_TMS_MARGINSHORTFALL constraint, only the haircut
                    // value, the shortfall amount and last_updated_by are updated; the other
                    // columns keep their values.
                    _sql += " on conflict on constraint AK_CMDV_TMS_MARGINSHORTFALL do update set  tms_haircut_value=EXCLUDED.tms_haircut_value , tms_marginshortfall_amt=EXCLUDED.tms_marginshortfall_amt ,last_updated_by = user " ;



                    loCommand.Parameters.Clear();
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = _sql;
                    loCommand.BindByName = true;
                    // ArrayBindCount makes the single ExecuteNonQuery run the statement once for
                    // each array element. For example, three file rows give arrays of length 3 and
                    // three row operations in one round trip.
                    loCommand.ArrayBindCount = oAgiTradeAcno.Count;
                    loCommand.Parameters.Add(oprmTradeaccno);
                    loCommand.Parameters.Add(oprmTransactiondate);
                    loCommand.Parameters.Add(oprmTmsHaircutValue);
                    loCommand.Parameters.Add(oprmTmsMSAmount);
                    
                    oprmTradeaccno.Value = oAgiTradeAcno.ToArray();
                    oprmTransactiondate.Value = oAgiTransactionDate.ToArray();
                    oprmTmsHaircutValue.Value = oAgiTmsHaircutValue.ToArray();
                    oprmTmsMSAmount.Value = oAgiTmsMsAmount.ToArray();
                    loCommand.ExecuteNonQuery();
                    // Commit comes only after the whole array executes. If any row fails, the
                    // exception reaches the catch, which rolls back the transaction, so earlier
                    // rows of the batch are undone too.
                    oTrans.Commit();
                    oprmTradeaccno?.Dispose();
                    oprmTransactiondate?.Dispose();
                    oprmTmsHaircutValue?.Dispose();
                    oprmTmsMSAmount?.Dispose();
                    oprmTradeaccno = null;
                    oprmTransactiondate = null;
                    oprmTmsHaircutValue = null;
                    oprmTmsMSAmount = null;
                }


                // On success the connection is closed here, and the finally block then disposes
                // it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                loReader?.Dispose();
                loReader = null;
                oAgiTradeAcno?.Clear();
                oAgiTransactionDate?.Clear();
                oAgiTmsHaircutValue?.Clear();
                oAgiTmsMsAmount?.Clear();
                oAgiTradeAcno = null;
                oAgiTransactionDate = null;
                oAgiTmsHaircutValue = null;
                oAgiTmsMsAmount =null;
                
              
                lcReturnvalue = "OK";
                return lcReturnvalue;
            }
            catch (Exception ex)
            {
                // Stays 0 when no line number can be taken from the stack trace.
                Int32 lnErrorLineNumber = 0;
                if (oTrans != null) oTrans.Rollback();
                if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrorLineNumber);
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "System error in " + MethodBase.GetCurrentMethod().Name + " at line " + lnErrorLineNumber;

                // Write to Error log
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, _sql);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                if (loReader!= null) loReader.Close();
                loReader?.Dispose();
                loReader = null;
                lcReturnvalue = null;
                return lcReturnvalue;
            }
            finally
            {
                // The finally block runs after every return, including the validation exits. So
                // gcConn is always disposed and set to null, and the shared data adapter is
                // cleared as well.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Turns position rows from an XML file into a pipe-delimited square-off file and hands it
        /// to CopyFiletoServer. Returns "OK" only if the copy succeeds; otherwise it returns null
        /// with gcErrormessage set.
        /// </summary>
        public string OTPNonConfSqOffsave(Ldcommon.ldclasslibrary loLdcommon,string tcSebimtfxmlfile, string tcFilepath, string tcProducttype, DateTime tdTransactiondate, int tnProductcode, string tcSqExchangecode, string tcSqBooktype, string tcSqBooktypecode, int tnSqSettlement, string tcSqExchangeOperation)
        {
            string _sql = string.Empty;

            // The table is created before the checks so that every exit path can clear and dispose
            // it.
            DataTable loDatatable = new DataTable();
            StreamWriter oSw = null;
            OracleTransaction loTransaction = null;
            OracleCommand loCommand;
            string lcReturnvalue;

            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    switch (loLdcommon.gcBaselanguage)
                    {
                        case "E":
                        default:
                            loLdcommon.gcErrormessage = "No connection";
                            break;
                    }
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }

                
                if ( Environment.Is64BitOperatingSystem &&  !Environment.Is64BitProcess)
                {
                    
                    loLdcommon.gcErrormessage = "Binaries compiled for local machine frame work does not match";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }
                        

                // The checks run in this order: product code, product type, input file, book type
                // code. Each failure returns before any output file or transaction is created.
                if (tnProductcode == 0)
                {
                    loLdcommon.gcErrormessage = "No product code";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }

                // Only product type "E" is accepted after trimming. A null tcProducttype throws
                // here and is handled by the catch.
                if (tcProducttype.Trim() != "E") 
                {
                    loLdcommon.gcErrormessage = "Insert product sebi file type";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;

                }

                if (!File.Exists(tcSebimtfxmlfile))
                {
                    loLdcommon.gcErrormessage = "Invalid sebimtf text file " + tcSebimtfxmlfile + " to upload ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }
                // Only book type code "07" passes, which fixes the record type chosen inside the
                // loop.
                if (tcSqBooktypecode.Trim() != "07")
                {
                    loLdcommon.gcErrormessage = "Only default and client position allowed to insert";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;

                }
                

                // The loop below reads the POSNQTY, BRANCH, ISINCODE and SECID columns by name. If
                // one of them is missing from the loaded table, an exception is thrown into the
                // catch.
                loDatatable.ReadXml(tcSebimtfxmlfile);
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No records found in the sebimtf text file to upload";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }
                string lcFilefullpath = string.Empty;
                // Createdirectory receives the raw path even when it is blank. A blank path then
                // falls back to the system temp directory.
                loLdcommon.Createdirectory(tcFilepath);
                if (tcFilepath.Trim() == "")
                {
                    lcFilefullpath = Path.GetTempPath();
                }  
                else
                {
                    lcFilefullpath = tcFilepath.Trim();
                       
                        
                }
              
                string lcOutputfile = string.Empty;
                // The random prefix gives each call its own file name, such as
                // "<random>OTP_SQ_MARGIN.TXT". A failed delete only sets a warning, and the
                // StreamWriter below overwrites any existing file.
                lcOutputfile = Path.Combine(lcFilefullpath, Path.GetRandomFileName() + "OTP_SQ_MARGIN.TXT");
                try
                {
                    if (File.Exists(lcOutputfile))
                    {
                        File.Delete(lcOutputfile);
                    }
                }
                catch (Exception)
                {

                    loLdcommon.gcWarningmessage ="Unable to delete the file " +  lcOutputfile + " in the working directory";
                }
                // The stock exchange code derived from the operation code is written as the sixth
                // field of every record.
                string lcExchangetype = loLdcommon.getStockexchangecode(tcSqExchangeOperation);
                oSw = new StreamWriter(lcOutputfile);
                loCommand = loLdcommon.gcConn.CreateCommand();
                loCommand.CommandType = CommandType.Text;
                // The transaction opened here is committed only after the file has been copied
                // successfully, and rolled back if the copy fails.
                loTransaction = loLdcommon.gcConn.BeginTransaction();
                loCommand.Transaction = loTransaction;
                for (Int32 lnRow = 0; lnRow <= loDatatable.Rows.Count - 1; lnRow++)
                {
                    // Rows with zero quantity are skipped. When tcSqExchangecode is empty, every
                    // row is skipped and the file holds only the trailing blank line.
                    if (Convert.ToDouble(loDatatable.Rows[lnRow]["POSNQTY"]) != 0)
                    {
                        if (!string.IsNullOrEmpty(tcSqExchangecode))
                        {

                            #region writeXMLData
                            // The earlier check requires "07", so recType is always "MAR" here.
                            string recType = tcSqBooktypecode.Trim() == "07" ? "MAR" : "VAR";
                            string gwsSettlement = "";
                            string posType = "";
                            string crdrBal = "";
                            double totalCollAmount = 0;

                            string totmrg = "";
                            double totmrgamt = 0;

                            string filler = "";
                            short startIndex = 0;
                            short endDate = 0;
                            short strikePrice = 0;
                            string reservedLegFields = "";

                            // Writes 29 fields, each ending with a pipe. Unset strings appear as
                            // empty fields and unset numbers as "0". The quantity sign sets both
                            // CR/DR fields. For example, POSNQTY -150 writes CR, CR and quantity
                            // 150, while 200 writes DR, DR and 200. Both dates are written as day,
                            // month and four-digit year with no separators.
                            oSw.WriteLine(
                                recType + "|" //Record type
                                + tcSqExchangecode + "|" //Exchange code
                                + tcSqBooktypecode + "|" //Booktype code
                                + tnSqSettlement + "|" //Settlement number
                                + Convert.ToString(loDatatable.Rows[lnRow]["BRANCH"]).Trim() + "|" //Branch Code
                                + lcExchangetype.Trim() + "|" //Stock exchange code
                                + ((Convert.ToDouble(loDatatable.Rows[lnRow]["POSNQTY"]) < 0) ? "CR" : "DR" ) + "|" //CRDR
                                + Convert.ToString(loDatatable.Rows[lnRow]["ISINCODE"]) + "|" //ISIN code
                                + ((Convert.ToDouble(loDatatable.Rows[lnRow]["POSNQTY"]) > 0) ? "DR" : "CR") + "|" //CRDR bal
                                + "0".PadLeft(20, '0') + "|"
                                + "0".PadLeft(16, '0') + "|"
                                + "DC" + "|"
                                + gwsSettlement + "|"
                                + posType + "|"
                                + Convert.ToString(System.Math.Abs(Convert.ToDouble(loDatatable.Rows[lnRow]["POSNQTY"]))) + "|" //Quantity
                                + "20" + "|"
                                + crdrBal + "|"
                                + totalCollAmount + "|"
                                + totmrg + "|"
                                + Convert.ToString(loDatatable.Rows[lnRow]["SECID"]) + "|" //Security id
                                + totmrgamt + "|"
                                + Convert.ToString(tnProductcode) + "|" //Product code
                                + filler + "|"
                                + startIndex + "|"
                                + endDate + "|"
                                + tdTransactiondate.ToString("ddMMyyyy") + "|" //Business date
                                + strikePrice + "|"
                                + reservedLegFields + "|"
                                + tdTransactiondate.ToString("ddMMyyyy") //Transaction date
                                + "|"
                            );

                            #endregion
                        }
                    }
                }

                // Closing the writer flushes the records to disk before the copy reads the file.
                if (oSw != null)
                {
                    oSw.WriteLine("");
                    oSw.Close();
                }
                
                // The copy receives the file path together with the exchange code, book type, book
                // type code and settlement number.
                if (!CopyFiletoServer(lcOutputfile, loLdcommon, tcSqExchangecode, tcSqBooktype, tcSqBooktypecode, tnSqSettlement))
                {
                    // The transaction's Connection is non-null only while the transaction is still
                    // pending, so Rollback is called only on a live transaction.
                    if (loTransaction.Connection != null) loTransaction.Rollback();
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loTransaction?.Dispose();
                    loTransaction = null;
                    loCommand?.Parameters?.Clear();
                    loCommand?.Dispose();
                    loCommand = null;
                    oSw?.Dispose();
                    oSw = null;
                    loDatatable?.Rows?.Clear();
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcReturnvalue = null;
                    return lcReturnvalue;
                }

                // Reached only after a successful copy, so the commit happens after the file has
                // been delivered.
                loTransaction.Commit();
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                loTransaction?.Dispose();
                loTransaction = null;
                loCommand?.Parameters?.Clear();
                loCommand?.Dispose();
                loCommand = null;
                oSw?.Dispose();
                oSw = null;
                loDatatable?.Rows?.Clear();
                loDatatable?.Dispose();
                loDatatable = null;
                lcReturnvalue = "OK";
                return lcReturnvalue;
            }
            catch (Exception ex)
            {
                Int32 lnErrorLineNumber = 0;
                // Uses the same line-number extraction as the catch in UpdatePoaMarginshortfall.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)

                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnErrorLineNumber);

                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "System error in " + MethodBase.GetCurrentMethod().Name + " at line " + lnErrorLineNumber;

                // Rolls back only a transaction that is still pending. Closing the writer releases
                // the output file handle if the failure happened while writing.
                if (loTransaction?.Connection != null) loTransaction.Rollback();
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                if (oSw != null) oSw.Close();
                // The user id and the login IP address are joined with no separator into the log's
                // user field.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, _sql);
                lcReturnvalue = null;
                return lcReturnvalue;
            }
            finally
            {
                // As in UpdatePoaMarginshortfall, the connection and data adapter are disposed and
                // set to null on every exit path.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        
    }
}
