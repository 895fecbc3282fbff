/*
 * Builds a comma-separated journal file of cheque charge entries and returns the query rows it was
 * built from. It checks the connection, the process bitness, the XML input file and the four
 * charge codes. It then reads the XML into a table and keeps one signed paid amount per cheque
 * number. Those amounts are array-inserted into tmprepgenerate, and a query assembled from
 * StringTable fragments, with an optional service-state filter, returns the rows to post. Each
 * posted row gets a cheque line, followed one iteration later by balancing lines for the offset
 * account and the GST charge codes. Failures return null, and the finally block disposes the
 * adapter and the connection, so loLdcommon.gcConn is null after every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using Microsoft.VisualBasic;
using EmbeddedAssets;
namespace genericfunctions
{
    public partial class genfunction : BllDisposable  {

        /// <summary>
        /// Returns the fetched rows as a new table and sets tcOutputfile to the written file path,
        /// or returns null with tcOutputfile null. The connection held in loLdcommon.gcConn is
        /// consumed by every call, because the finally block disposes it and sets it to null. A
        /// caller must therefore assign a fresh, open connection before calling again.
        /// </summary>
        public DataTable generalcharge(Ldcommon.ldclasslibrary loLdcommon, int tnDatasessionid, string tcFilepath, string tcSeriescode, string tcSeriestag, string tcExchcode, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4, string tcSpecialjv, string tcOffsetaccount, DateTime tdJournaldate  , string tcSpecialbooktypecode, int tnSpecialvallan, out string tcOutputfile  , string tcCgstchargecode  , string tcSgstchargecode , string tcIgstchargecode  , string tcUgstchargecode, string tcServicestate  , string tcXmlFileName)
        {
            string lcSqlcmd = string.Empty;
            
            // This runs before the try, so an exception thrown here reaches the caller without
            // passing through the catch or the finally.
            OracleCommand loOracmd =loLdcommon.gcConn.CreateCommand();
            // Most failure branches below close the connection and return null. The finally block
            // still runs on those returns, so the adapter and connection are disposed on every
            // path inside the try.
            try
            {
                tcOutputfile = null;

                // The connection is only checked here, not opened. A closed connection ends the
                // call with a message, and finally still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "This function requires DataBase Connection...";
                    return null;

                }

                // On a 64-bit OS, a 32-bit process is rejected. On a 32-bit OS, the check passes.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This Utility Will Work on x64 platform only...";

                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                // The XML file is loaded at the ReadXml call below. Its rows must carry
                // Paidamount, Chequenumber and Servicetag columns, which the paid-amount loop
                // reads by name.
                if (File.Exists(tcXmlFileName) == false)
                {
                    loLdcommon.gcErrormessage = "Xml File ( " + tcXmlFileName + " ) Does not Exist for Generate File...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }


                // All four GST charge codes are required, because each one becomes the account
                // column of its own balancing line in the output file. Null and empty values are
                // both rejected.
                if (string.IsNullOrEmpty(tcCgstchargecode  ))
                {
                    loLdcommon.gcErrormessage = "CGST Chargecode is Blank...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                if (string.IsNullOrEmpty(tcSgstchargecode))
                {
                    loLdcommon.gcErrormessage = "SGST Chargecode is Blank...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                if (string.IsNullOrEmpty(tcIgstchargecode ))
                {
                    loLdcommon.gcErrormessage = "IGST Chargecode is Blank...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                if (string.IsNullOrEmpty(tcUgstchargecode ))
                {
                    loLdcommon.gcErrormessage = "UGST Chargecode is Blank...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }


                DataTable lotable =new DataTable();

                // ReadXml infers columns from the file, so the Convert calls in the loop below
                // depend on the values in those columns being convertible.
                lotable.ReadXml(tcXmlFileName);

                string lcFilePath;
                // Blank or whitespace-only paths fall back to the system temp folder. A null path
                // throws at Trim and ends in the catch block.
                if (tcFilepath.Trim() == "")
                { lcFilePath = System.IO.Path.GetTempPath(); }
                else
                { lcFilePath = tcFilepath.Trim(); }

                // No message is set here when directory creation fails. Whatever Createdirectory
                // leaves in gcErrormessage is what the caller sees.
                if (loLdcommon.Createdirectory(lcFilePath) == false)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // Becomes true once any XML row has a non-zero Paidamount. Without one, nothing
                // would be inserted, so the call stops with an invalid cheque message.
                bool llPaidfound = false;

                // These two lists stay parallel: index k of laPaidamount is the signed amount for
                // the cheque number at index k of laChequenumber.
                List<string> laChequenumber = new List<string>();
                List<double> laPaidamount = new List<double>();


                for (int i = 0; i <= lotable.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(lotable.Rows[i]["Paidamount"]) != 0)
                    {
                        llPaidfound = true;

                        // Only the first non-zero row for each cheque number is kept, and later
                        // rows with the same number are ignored even when their amounts differ.
                        // For example, rows (Q1, 500, "C"), (Q1, 700, "D") and (Q2, 300, "D")
                        // yield Q1 → 500 and Q2 → -300.
                        if (laChequenumber.IndexOf(Convert.ToString(lotable.Rows[i]["Chequenumber"])) < 0)
                        {
                            laChequenumber.Add(Convert.ToString(lotable.Rows[i]["Chequenumber"]));

                            // Servicetag "C" keeps the amount positive, and any other tag,
                            // including blank, negates it.
                            if (Convert.ToString(lotable.Rows[i]["Servicetag"]) == "C")
                                laPaidamount.Add(Convert.ToDouble(lotable.Rows[i]["Paidamount"]));
                            else
                                laPaidamount.Add(Convert.ToDouble(lotable.Rows[i]["Paidamount"]) * -1);
                        }
                    }
                }


                if (llPaidfound == false)
                {
                    loLdcommon.gcErrormessage = "Invalid Clearing Cheque Reference...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    if (lotable !=null)
                    {
                        if (lotable.Rows !=null)
                        { lotable.Rows.Clear(); }
                        lotable.Dispose();
                    }

                    return null;
                }

                DataTable lotableout = new DataTable();

                if (laChequenumber.Count > 0)
                {
                    // Chequenumber is bound as a fixed-length Char of size 10. Paidamount is bound
                    // as Double, matching the list element types.
                    OracleParameter lochequeno = new OracleParameter("Chequenumber", OracleDbType.Char, 10, ParameterDirection.Input);
                    OracleParameter loPaidamount = new OracleParameter("Paidamount", OracleDbType.Double);

                    // One row is selected from dual per bound element, so with array binding each
                    // cheque becomes its own row tagged with the session id in Tempint1.
                    lcSqlcmd = "INSERT INTO tmprepgenerate (Tempint1,temptext1,tempnum1) " +
                                           "SELECT :Datasessionid,:Chequenumber,:Paidamount " +
                                                "FROM dual ";

                    loOracmd.CommandText = lcSqlcmd;
                    loOracmd.CommandType = CommandType.Text;
                    // BindByName is needed because the parameters are added in a different order
                    // from their placeholders in the SQL text.
                    loOracmd.BindByName = true;


                    // ArrayBindCount tells ODP.NET to execute the insert once per array element in
                    // a single call. Both array-valued parameters must hold exactly this many
                    // values.
                    loOracmd.ArrayBindCount = laChequenumber.Count;

                    lochequeno.Value = laChequenumber.ToArray();
                    loPaidamount.Value = laPaidamount.ToArray();

                    loOracmd.Parameters.Clear();
                    loOracmd.Parameters.Add(lochequeno);
                    loOracmd.Parameters.Add(loPaidamount);
                    loOracmd.Parameters.Add(new OracleParameter("Datasessionid", tnDatasessionid));

                    loOracmd.ExecuteNonQuery();

                    // Removes temp rows whose tempnum1 is null or zero. This statement carries no
                    // session-id condition.
                    loOracmd.CommandText = "DELETE tmprepgenerate WHERE NVL(tmprepgenerate.tempnum1,0)=0 ";
                    loOracmd.Parameters.Clear();
                    // ArrayBindCount is reset to 0 so the delete runs once as a plain statement
                    // instead of inheriting the earlier array count.
                    loOracmd.ArrayBindCount = 0;
                    loOracmd.CommandType = CommandType.Text;

                    loOracmd.ExecuteNonQuery();




                    lochequeno.Dispose(); loPaidamount.Dispose();
                    lochequeno = null; loPaidamount = null;
                }


                if (laChequenumber != null)
                { laChequenumber.Clear(); }
                if (laPaidamount != null)
                { laPaidamount.Clear(); }

                laChequenumber = null; laPaidamount = null;


                lcSqlcmd = string.Empty;

                // The select is assembled from StringTable fragments whose text is resolved at run
                // time. Later code relies only on its column names: Chequenumber, cncvalue,
                // bookingentry, and the four rate columns read in the posting loop.
                lcSqlcmd = lcSqlcmd + StringTable.GetString(610592) + StringTable.GetString(610679) +
                                      StringTable.GetString(610766) + StringTable.GetString(610849) +
                                      StringTable.GetString(610932) + StringTable.GetString(611023) +
                                      StringTable.GetString(611114) + StringTable.GetString(611223) +
                                      StringTable.GetString(611340) + StringTable.GetString(611427);


                // When no service state is given, the fragments contain no bind placeholder.
                // Otherwise the :Servicestate placeholder is spliced in, and a matching parameter
                // is added only in that case.
                if (string.IsNullOrEmpty(tcServicestate ))
                {
                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(611706) + StringTable.GetString(611829) +
                                          StringTable.GetString(611928) + StringTable.GetString(611520) +
                                          StringTable.GetString(612033) + StringTable.GetString(612158) +
                                          StringTable.GetString(612255) + StringTable.GetString(456219) +
                                          StringTable.GetString(107408) + StringTable.GetString(456219) +
                                          StringTable.GetString(612385);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(611706) + StringTable.GetString(612158) +
                                          StringTable.GetString(612255) + StringTable.GetString(612442) +
                                          StringTable.GetString(611520) + StringTable.GetString(612033) +
                                          StringTable.GetString(612158) + StringTable.GetString(612255) +
                                          StringTable.GetString(456219) + StringTable.GetString(107408) +
                                          StringTable.GetString(456219) + StringTable.GetString(612547);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(611706) + StringTable.GetString(611829) +
                                          StringTable.GetString(612604) + StringTable.GetString(611520) +
                                          StringTable.GetString(612033) + StringTable.GetString(611829) +
                                          StringTable.GetString(612639) + StringTable.GetString(107408) +
                                          StringTable.GetString(612604) + StringTable.GetString(612726);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(611706) + StringTable.GetString(612158) +
                                          StringTable.GetString(612783) + StringTable.GetString(612913) +
                                          StringTable.GetString(611520) + StringTable.GetString(612033) +
                                          StringTable.GetString(612158) + StringTable.GetString(613000) +
                                          StringTable.GetString(612604) + StringTable.GetString(107408) +
                                          StringTable.GetString(612604) + StringTable.GetString(613111);
                }

                else
                {
                    // :Servicestate appears several times in this branch. With BindByName set, the
                    // single parameter added later serves every occurrence.
                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(613168) + ":Servicestate" + StringTable.GetString(613293) +
                                          StringTable.GetString(613308) + StringTable.GetString(611520) +
                                          StringTable.GetString(613395) + ":Servicestate AND " +
                                          StringTable.GetString(613000) + StringTable.GetString(612604) +
                                          StringTable.GetString(107408) + StringTable.GetString(612604) +
                                          StringTable.GetString(613522);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(613579) + ":Servicestate AND " +
                                          StringTable.GetString(613000) + StringTable.GetString(613702) +
                                          StringTable.GetString(611520) +
                                          StringTable.GetString(613789) + ":Servicestate AND " +
                                          StringTable.GetString(613000) + StringTable.GetString(612604) +
                                          StringTable.GetString(263248) + StringTable.GetString(613898) +
                                          StringTable.GetString(612547);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(613168) + ":Servicestate" + StringTable.GetString(613293) +
                                          StringTable.GetString(612604) + StringTable.GetString(611520) +
                                          StringTable.GetString(613395) + ":Servicestate" + StringTable.GetString(613293) +
                                          StringTable.GetString(613931) + StringTable.GetString(107408) +
                                          StringTable.GetString(613898) + StringTable.GetString(612726);

                    lcSqlcmd = lcSqlcmd + StringTable.GetString(63720) + StringTable.GetString(611520) +
                                          StringTable.GetString(613168) + ":Servicestate AND " +
                                          StringTable.GetString(612783) + StringTable.GetString(612913) +
                                          StringTable.GetString(611520) +
                                          StringTable.GetString(613395) + ":Servicestate AND " +
                                          StringTable.GetString(612255) + StringTable.GetString(612604) +
                                          StringTable.GetString(107408) + StringTable.GetString(612604) +
                                          StringTable.GetString(614036);
                }

                // The firm number is concatenated into the SQL text rather than bound, so its
                // value becomes part of the statement.
                lcSqlcmd = lcSqlcmd + StringTable.GetString(614091) + StringTable.GetString(614233) +
                                      StringTable.GetString(614346) +
                                      StringTable.GetString(614421) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                                      StringTable.GetString(614500) + StringTable.GetString(614642) +
                                      StringTable.GetString(614725) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                                      StringTable.GetString(614808) + StringTable.GetString(614954) +
                                      StringTable.GetString(615057) + loLdcommon.gcFirmnumber + StringTable.GetString(386) +
                                      StringTable.GetString(615150);

                // The service-state choice is repeated here because the closing part of the query
                // differs too. Only the non-empty branch embeds :Servicestate.
                if (string.IsNullOrEmpty(tcServicestate))
                {
                    lcSqlcmd = lcSqlcmd + StringTable.GetString(52427) + StringTable.GetString(615306) +
                                          StringTable.GetString(615409) + StringTable.GetString(52181) +
                                          StringTable.GetString(615504) + StringTable.GetString(615636) +
                                          StringTable.GetString(615759) + StringTable.GetString(615866) +
                                          StringTable.GetString(616018);
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + StringTable.GetString(52427) + StringTable.GetString(615306) +
                                          StringTable.GetString(615409) + StringTable.GetString(52181) +
                                          StringTable.GetString(615504) + StringTable.GetString(615636) +
                                          StringTable.GetString(615759) +
                                          ":Servicestate" +
                                          StringTable.GetString(616151);
                }

                lcSqlcmd = lcSqlcmd + StringTable.GetString(616242) + StringTable.GetString(616275);


                // The adapter is stored on loLdcommon so the finally block can dispose it. The
                // posting loop reassigns the same field for its series lookups.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Adding this parameter when the SQL has no :Servicestate placeholder, or omitting
                // it when the SQL has one, would make Fill fail. That is why both conditions test
                // tcServicestate the same way.
                if (!string.IsNullOrEmpty(tcServicestate))
                { loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("Servicestate", tcServicestate)); }
                loLdcommon.moDataadapter.Fill(lotableout);

                // No rows means no file is created. The input table is released, and the call
                // returns null with a message.
                if (lotableout.Rows.Count == 0)
                {

                    loLdcommon.gcErrormessage = "No Records For File / Report...";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    if (lotable != null)
                    {
                        if (lotable.Rows != null)
                        { lotable.Rows.Clear(); }
                        lotable.Dispose();
                    }

                    lotable = null;

                    lcSqlcmd = null;

                    return null;

                }

                lotableout.TableName = "Generate_Output";

                DataTable lotable1 = new DataTable();

                StreamWriter lostrmwrt = null;
                // The name is built from a timestamp formatted down to seconds.
                // StreamWriter(string) overwrites an existing file, so two calls with the same
                // timestamp write to the same path.
                string lcOutputFile = lcFilePath + @"/CC" + DateTime.Now.ToString("ddmmyyhhmmss") + "W.txt";

                lostrmwrt = new StreamWriter(lcOutputFile);

                // lcSeriesno is the voucher number for the current group. lcSseriesno carries the
                // row's bookingentry value. Both are written into every output line.
                string lcSeriesno;
                string lcSseriesno;


                lcSeriesno = string.Empty;
                lcSseriesno = string.Empty;

                // These five accumulators hold the pending balancing amounts from the previous
                // posting row. They are flushed and zeroed at the top of the next iteration, or
                // after the loop ends.
                double lnCommamt1;
                double lnCgstcomm1;
                double lnSgstcomm1;
                double lnIgstcomm1;
                double lnUgstcomm1;

                lnCommamt1 = 0;
                lnCgstcomm1 = 0;
                lnSgstcomm1 = 0;
                lnIgstcomm1 = 0;
                lnUgstcomm1 = 0;

                // Each row with non-zero cncvalue writes its cheque line at once, and its
                // balancing lines at the start of the next iteration. For cncvalue 1000 with rates
                // 9, 9, 0 and 0, the cheque line is 1180 C. The next iteration then writes offset
                // 1000 D, CGST 90 D and SGST 90 D.
                for (int i = 0; i <= lotableout.Rows.Count - 1; i++)
                {

                    // This flush must come before the series lookup below, so the pending lines
                    // still carry the series number of the row that produced them.
                    if (lnCommamt1 != 0)
                    {
                        // The line fields are, in order: series no, journal date, exchange code,
                        // special vallan, book type code, booking entry, special JV, account,
                        // absolute amount, D or C, and four narration lines. The line ends with a
                        // trailing comma.
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                              tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcOffsetaccount + "," + Math.Abs(lnCommamt1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                        lnCommamt1 = 0;
                    }

                    // The tax flushes decide D or C from their own accumulated sign. Like the
                    // offset line, they are debits when the amount is positive.
                    if (lnCgstcomm1 != 0)
                    {
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                           tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcCgstchargecode + "," + Math.Abs(lnCgstcomm1) + "," + ((lnCgstcomm1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                        lnCgstcomm1 = 0;
                    }

                    if (lnSgstcomm1 != 0)
                    {
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                                  tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcSgstchargecode + "," + Math.Abs(lnSgstcomm1) + "," + ((lnSgstcomm1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                        lnSgstcomm1 = 0;
                    }

                    if (lnIgstcomm1 != 0)
                    {
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                        tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcIgstchargecode + "," + Math.Abs(lnIgstcomm1) + "," + ((lnIgstcomm1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                        lnIgstcomm1 = 0;
                    }

                    if (lnUgstcomm1 != 0)
                    {
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                        tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcUgstchargecode + "," + Math.Abs(lnUgstcomm1) + "," + ((lnUgstcomm1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                        lnUgstcomm1 = 0;
                    }

                    // The first row always gets a series number, even when its cncvalue is zero.
                    // Later rows fetch a new number only when they will post.
                    if ((i == 0) || (Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) != 0))
                    {
                        // lotable1 is reused for every lookup, so it is cleared first. That keeps
                        // Rows[0] pointing at the latest result.
                        lotable1.Clear();

                        // The firm number and financial year are spliced into the text. The series
                        // code and tag are bound by name.
                        lcSqlcmd = StringTable.GetString(616563) + loLdcommon.gcFirmnumber + StringTable.GetString(514234);
                        lcSqlcmd = lcSqlcmd + StringTable.GetString(478309) + loLdcommon.gcFinancialyear + "', :Seriescode, :Seriestag" + StringTable.GetString(616638);

                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("Seriescode", tcSeriescode));
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("Seriestag", tcSeriestag));
                        loLdcommon.moDataadapter.Fill(lotable1);

                        // A missing series ends the call with an error. The partly written output
                        // file is closed but left on disk, and tcOutputfile stays null.
                        if (lotable1.Rows.Count == 0)
                        {
                            if (lostrmwrt != null) lostrmwrt.Close();

                            loLdcommon.gcErrormessage = "Invalid Series Code....";

                            if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                            lostrmwrt?.Dispose();
                            lostrmwrt = null;
                            if (lotable != null)
                            {
                                if (lotable.Rows != null)
                                { lotable.Rows.Clear(); }
                                lotable.Dispose();
                            }
                            lotable = null;


                            if (lotable1 != null)
                            {
                                if (lotable1.Rows != null)
                                { lotable1.Rows.Clear(); }
                                lotable1.Dispose();
                            }
                            lotable1 = null;


                            lcSqlcmd = null;
                            return null;
                        }


                        // Throws into the catch block if doceffect is null or not numeric.
                        int lnDocno = Convert.ToInt32(lotable1.Rows[0]["doceffect"]);
                        string lcDocno = lnDocno.ToString().Trim();

                        // The code is padded on the right to 5 and the document number on the left
                        // to 7 with zeros. Series code "AB" with doceffect 42 gives "WAB
                        // 0000042". Codes longer than 5 characters are not cut.
                        lcSeriesno = "W" + tcSeriescode.PadRight(5, ' ') + lcDocno.PadLeft(7, '0');
                        
                       lcSseriesno = Convert.ToString(lotableout.Rows[i]["bookingentry"]);

                    }

                    // Rows with zero cncvalue add nothing and write no line.
                    if (Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) != 0)
                    {
                        lnCommamt1 = lnCommamt1 + Convert.ToDouble(lotableout.Rows[i]["cncvalue"]);
                        // Each tax is cncvalue times its rate column divided by 100, rounded to 2
                        // places with Math.Round's default banker's rounding. For example, 250 at
                        // rate 18 gives 45.
                        lnCgstcomm1 = lnCgstcomm1 + Math.Round(Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) * Convert.ToDouble(lotableout.Rows[i]["surchaexpeinsurancesp"]) / 100, 2);
                        lnSgstcomm1 = lnSgstcomm1 + Math.Round(Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) * Convert.ToDouble(lotableout.Rows[i]["surchaexpematurityso1"]) / 100, 2);
                        lnIgstcomm1 = lnIgstcomm1 + Math.Round(Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) * Convert.ToDouble(lotableout.Rows[i]["surchaexpematurityso2"]) / 100, 2);
                        lnUgstcomm1 = lnUgstcomm1 + Math.Round(Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) * Convert.ToDouble(lotableout.Rows[i]["surchaexpesurrendersp"]) / 100, 2);

                        // The amount is cncvalue plus all four freshly accumulated taxes, shown as
                        // an absolute value. Because the accumulators were flushed to zero above,
                        // they hold only this row's taxes here. Positive cncvalue gives C and
                        // otherwise D, the reverse of the balancing lines.
                        lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," + tcExchcode + "," + tnSpecialvallan.ToString() +
                            "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + Convert.ToString(lotableout.Rows[i]["Chequenumber"]) +
                            "," + Convert.ToString(Math.Abs(Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) + lnCgstcomm1 + lnSgstcomm1 + lnIgstcomm1 + lnUgstcomm1)) + "," +
                        ((Convert.ToDouble(lotableout.Rows[i]["cncvalue"]) > 0) ? "C" : "D") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                    }


                }

                // Flushes the balancing lines for the last posting row, since no later iteration
                // exists to write them.
                if (lnCommamt1 != 0)
                {
                    lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                          tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcOffsetaccount + "," + Math.Abs(lnCommamt1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                }


                if (lnCgstcomm1 != 0)
                {
                    // After the loop, the tax lines take their D or C from the sign of lnCommamt1,
                    // not from their own accumulator.
                    lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                           tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcCgstchargecode + "," + Math.Abs(lnCgstcomm1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                }


                if (lnSgstcomm1 != 0)
                {
                    lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                              tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcSgstchargecode + "," + Math.Abs(lnSgstcomm1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                }


                if (lnIgstcomm1 != 0)
                {
                    lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                    tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcIgstchargecode + "," + Math.Abs(lnIgstcomm1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                }


                if (lnUgstcomm1 != 0)
                {
                    lostrmwrt.WriteLine(lcSeriesno + "," + tdJournaldate.ToString("dd/MM/yyyy") + "," +
                                                    tcExchcode + "," + tnSpecialvallan.ToString() + "," + tcSpecialbooktypecode + "," + lcSseriesno + "," + tcSpecialjv + "," + tcUgstchargecode + "," + Math.Abs(lnUgstcomm1) + "," + ((lnCommamt1 > 0) ? "D" : "C") + "," + tcNarrationline1 + "," + tcNarrationline2 + "," + tcNarrationline3 + "," + tcNarrationline4 + ",");
                }


                // The writer is closed before the file path is handed back, so its buffered lines
                // are on disk when the caller opens the file.
                if (lostrmwrt != null) lostrmwrt.Close();

                tcOutputfile = lcOutputFile;

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lostrmwrt?.Dispose();
                lostrmwrt = null;
                if (lotable != null)
                {
                    if (lotable.Rows != null)
                    { lotable.Rows.Clear(); }
                    lotable.Dispose();
                }
                lotable = null;


                if (lotable1 != null)
                {
                    if (lotable1.Rows != null)
                    { lotable1.Rows.Clear(); }
                    lotable1.Dispose();
                }
                lotable1 = null;




                // On success, gcErrormessage carries the row count instead of an error. Callers
                // distinguish the two cases by a null versus non-null return.
                loLdcommon.gcErrormessage = "Records No :" + lotableout.Rows.Count;


                // DataView.ToTable builds a new DataTable from lotableout's default view, and that
                // new table is returned.
                return lotableout.DefaultView.ToTable();

            }


            catch (Exception ex)
            {

                string lcRoutine = string.Empty;
                // The routine text keeps the stack trace from six characters past the start of the
                // first " at ". If " at " first appears at index 2, the text from index 8 onward
                // is kept. A match at index 0 leaves the routine text empty.
                if (Regex.IsMatch(ex.StackTrace, " at "))
                {
                    if (Regex.Match(ex.StackTrace, " at ").Index > 0)
                    { lcRoutine = ex.StackTrace.Substring(ex.StackTrace.IndexOf(@" at ", 0) + 6); }
                }

                loLdcommon.gcErrormessage = "While Executing Process....  " + ex.Message + Environment.NewLine + "Error Occurred at :" + MethodBase.GetCurrentMethod().Name + "" + lcRoutine;
                // lcSqlcmd holds whichever statement was last assigned, so the log shows the SQL
                // that was being built or run when the exception occurred.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", StringTable.GetString(15175), lcSqlcmd);

                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // tcOutputfile is reset because an out parameter must be assigned on this path
                // too, and a failure must not report a file.
                tcOutputfile = null;

                return null;
            }
            finally
            {
                // Runs after every return and after the catch. The connection is disposed here
                // even when an earlier branch has already closed it.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }



        }


    }
}
