/*
 * Uploads a branch stock file to the server under a random .zip name, then has the stored
 * procedure br_process.br_stockfilecopy pick that file up using firm, year, exchange, book and
 * settlement values. The two steps share loLdcommon: the upload reports through gcErrormessage,
 * and the procedure runs on the connection held in gcConn. The method returns true only when the
 * upload message starts with "In" and the procedure call completes. On failure it sets
 * gcErrormessage, writes the error log and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Microsoft.VisualBasic;
using Ldcommon;
using ftpservertransfer;
using OracleErrortrap;
using BLL;
namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// <para>Use For Copying stock file from Branch to Server</para>
        /// </summary>
        /// <param name="tcStkfilename">Created StockFileName</param>
        public bool CopyFiletoServer(string tcStkfilename, ldclasslibrary loLdcommon, string tcExchangecode,string tcBooktype,string tcBooktypecode,int tnSettlement)
        {
            OracleTransaction loOtransaction = null;
            try
            {
                // GetRandomFileName gives a name such as "abcdefgh.ijk", so the result is
                // "abcdefgh.ijk.zip". The same name goes to the upload and to the procedure, which
                // is how the server side locates the file.
                string lcFilename = Path.GetRandomFileName() + ".zip";
                WebRequestput.Serverfileupload("", tcStkfilename, lcFilename, loLdcommon);
       
             
            
                // Only a message beginning with "In" counts as a good upload. Any other message is
                // left in place for the caller, and false is returned. A message shorter than two
                // characters makes Substring throw, and the general catch then returns false.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "In")
                {
                    return false;
                }
                else
                {
                    using OracleCommand cmd = new OracleCommand();
                    cmd.CommandText = "br_process.br_stockfilecopy";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The shared connection is used as it stands; this method does not open it.
                    cmd.Connection = loLdcommon.gcConn;
                    cmd.Transaction = loOtransaction;
                    // For first parameter
                    OracleParameter p1 = new OracleParameter("lcFirmnumber", OracleDbType.Char, 10);
                    cmd.Parameters.Add(p1).Value = loLdcommon.gcFirmnumber;

                    OracleParameter p2 = new OracleParameter("lcFincyear", OracleDbType.Char, 9);
                    cmd.Parameters.Add(p2).Value = loLdcommon.gcFinancialyear;

                    OracleParameter p3 = new OracleParameter("lcExchcode", OracleDbType.Char, 4);
                    cmd.Parameters.Add(p3).Value = tcExchangecode;

                    OracleParameter p4 = new OracleParameter("lcBooktype", OracleDbType.Char, 15);
                    cmd.Parameters.Add(p4).Value = tcBooktype;

                    OracleParameter p5 = new OracleParameter("lcBookcode", OracleDbType.Char, 2);
                    cmd.Parameters.Add(p5).Value = tcBooktypecode;

                    OracleParameter p6 = new OracleParameter("lnSettlement", OracleDbType.Int32);
                    cmd.Parameters.Add(p6).Value = tnSettlement;

                    OracleParameter p7 = new OracleParameter("lcFilename", OracleDbType.Char, 100);
                    cmd.Parameters.Add(p7).Value = lcFilename;

                    OracleParameter p8 = new OracleParameter("lcOracledmpdir", OracleDbType.Char, 100);
                    cmd.Parameters.Add(p8).Value = loLdcommon.gcOracledmpdir;


                    // Errors raised by the procedure surface as OracleException and go to the
                    // first catch.
                    cmd.ExecuteNonQuery();
                  

                    p1.Dispose();
                    p2.Dispose();
                    p3.Dispose();
                    p4.Dispose();
                    p5.Dispose();
                    p6.Dispose();
                    p7.Dispose();
                    p8.Dispose();

                    p1 = null;
                    p2 = null;
                    p3 = null;
                    p4 = null;
                    p5 = null;
                    p6 = null;
                    p7 = null;
                    p8 = null;
                    
                    // Cleared so the upload's "In..." text is not read as an error after success.
                    loLdcommon.gcErrormessage = "";

                    return true;
                }
                

            }
            catch (OracleException loError)
            {
                string lcErrordetail = "Error Code:" + loError.ErrorCode.ToString() + " " + loError.Message;
                // The log call comes after Oraclegenericerror, so it records whatever
                // gcErrormessage holds then, with the Oracle code and text as detail.
                OracleErrortrap.oraerror.Oraclegenericerror(loError.Message, loLdcommon);
                loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), lcErrordetail);
               
                return false;
            }
            catch (Exception loError)
            {
                string lcErrorlocation = string.Empty;
                // Looks for a "(digits)" group in the trace before extracting a location.
                if (Regex.IsMatch(loError.StackTrace, "(\\()(\\d+)(\\))"))
                {
                    Match loMatch = Regex.Match(loError.StackTrace, "(\\()(\\d+)(\\))");
                    if (loMatch.Index > 0)
                    {
                        //Pick index of at first
                        lcErrorlocation = loError.StackTrace.Substring((loError.StackTrace.IndexOf("at", 0) + 6));
                    }
                }
                loLdcommon.gcErrormessage = "Error message: " + loError.Message + Environment.NewLine + "System Stack Trace:" + System.Reflection.MethodInfo.GetCurrentMethod().Name + lcErrorlocation;
               
                if (loOtransaction != null && loOtransaction.Connection != null)
                {
                    loOtransaction.Rollback();
                }
                // Unlike the Oracle path, this path closes the shared connection, so the caller
                // finds it closed afterwards.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, (loLdcommon.gcUserid + loLdcommon.gcLoginipaddress), "");
          
                return false;
            }
        }

    }

    

    



}
