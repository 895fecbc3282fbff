/*
 * Exports client registration rows from an Oracle database into three text files and returns a
 * table listing those files. The method first checks the connection shared on loLdcommon. It then
 * fills a file-list table from one query and builds a large client query from StringTable
 * fragments plus client, date and firm filters. It fills tblNeatclient through
 * loLdcommon.moDataadapter and writes each row to one of three StreamWriters according to its
 * CLOUD and PARTNERSOLUTIONID values. Once the try block is entered, the finally block disposes
 * both the adapter and the connection held by loLdcommon, so each call needs a freshly opened
 * connection.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using System.Text;
using System.Security.Cryptography;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;
using Ldcommon;
using BLL;
namespace genericfunctions
{ 
   public  partial class genfunction : BllDisposable
   {
      
      /// <summary>
      /// Returns loFiletable with FileName and FileType rows for the three written files, or null
      /// on failure, with the reason left in loLdcommon.gcErrormessage. tblNeatclient comes back
      /// null on the early exits and on an empty result; on the catch path it keeps whatever had
      /// been filled.
      /// </summary>
      public DataTable Neatregistrationexport(int tnEntireclients, string tcClientcode, string tcExportdatafor, int tnIgnoreFirmnumber, int tnTimeselection, string tcExportcriteria,
                                 DateTime tdStartdate, DateTime tdEnddate, string tcFilepath, string tcFilename, string tcSecondFilename, ldclasslibrary loLdcommon, string tcThirdFilename, string tcFirmfilter, int tnExportactiveclients, string tcVersioncontrol, out DataTable tblNeatclient)
      {
         // This check and the next one sit outside the try block, so on these exits the finally
         // block does not run and gcConn is not disposed.
         if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
         {
            loLdcommon.gcErrormessage = StringTable.GetString(122);
            tblNeatclient = null;
            return null;
         }

         // A 32-bit process on a 64-bit system is refused; the connection is closed here but not
         // disposed.
         if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
         {
            loLdcommon.gcErrormessage = StringTable.GetString(1);
            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
            {
               loLdcommon.gcConn.Close();
            }
            tblNeatclient = null;
            return null;
         }

         string lcSqlcommand = string.Empty;

         string lcFilter = string.Empty;
         string lcFilter2 = string.Empty;
         string lcFirmfilter = string.Empty;
         string[] laFirms = new string[0];
         string lcFirmbinds = string.Empty;
         string lcPath;
         string lcPath2;
         string lcPath3;
         string lcPath4;

         int lnCount;
         long lnCountrec;
         long lnCountrec2;

         StreamWriter loWrt1 = null;
         StreamWriter loWrt2 = null;
         StreamWriter loWrt3 = null;

         // Assigned before the try so the out parameter is definitely set on every path that
         // reaches the catch block.
         tblNeatclient = new DataTable();

         DataTable loFiletable = new DataTable();
         
        //----------------------------------------------------------------------------
         try
         {          
            // The :CCLIENTID placeholder only enters the SQL when tnEntireclients is 0, which is
            // also the only case where the matching parameter is bound below.
            if (tnEntireclients == 0)
            {
               lcFilter = " AND CLIENTS.CCLIENTID IN( :CCLIENTID)";
            }

            // time sensitive selection
            if (tnTimeselection == 1 )
            {
               // Dates are written into the SQL as literal text in MM/dd/yyyy form to match the
               // 'mm/dd/yyyy' mask. The comparison is case-sensitive, and this filter applies only
               // when tnTimeselection is also 1.
               if (tcExportcriteria == "SELECTED-DATES")
               {
                  lcFilter = lcFilter + " AND CLIENTS.DLASTLOGIN >= " + "to_date('" + tdStartdate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')";
                  lcFilter = lcFilter + " AND CLIENTS.DLASTLOGIN <= " + "to_date('" + tdEnddate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')";
               }
            }

            // An empty or all-blank path falls back to the user's temp folder; a null tcFilepath
            // throws and is handled by the outer catch.
            if (tcFilepath.Trim() == "")
            {
               lcPath = System.IO.Path.GetTempPath();
            }
            else
            {
               lcPath = tcFilepath.Trim();
            }

            if (!System.IO.Directory.Exists(lcPath))
            {
               try
               {
                  // This failure returns from inside the try block, so the finally block still
                  // disposes the adapter and connection.
                  System.IO.Directory.CreateDirectory(lcPath);
               }
               catch (Exception ex)
               {

                  if (Regex.IsMatch(ex.StackTrace, @"(:line )\d+"))
                  {
                     Match lomatch1 = Regex.Match(ex.StackTrace, @"(:line )\d+");

                     if (lomatch1.Index > 0)
                     {
                        var lcExLinenum2 = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6));
                     }
                  }


                  loLdcommon.gcErrormessage = "Error trying to create Directory - " + lcPath + " - Check user permissions.";

                  loLdcommon.WriteToErrorLog(StringTable.GetString(501464), ex.StackTrace,  loLdcommon.gcErrormessage, "", "AD", lcSqlcommand);

                  if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                  {
                     loLdcommon.gcConn.Close();
                  }

                  tblNeatclient = null;
                  loFiletable = null;

                  return null;
               }
            }

            // Whatever columns this query returns become loFiletable's schema, and they must
            // include FileName and FileType for the rows added later. Any rows it returns stay in
            // the table ahead of the three file rows.
            lcSqlcommand = StringTable.GetString(501545);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(501616);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(501659);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(501680);

            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);

            loLdcommon.moDataadapter.Fill(loFiletable);

            // -------------------  FIRM NUMBER FILTER ------------------------------------
            lcFirmfilter = string.Empty;
            lcFilter2 = string.Empty;

            // Outer whitespace and single quotes are stripped before splitting on commas, but each
            // value is not trimmed afterwards. For example, "'01,02,03'" gives 01, 02 and 03, and
            // lcFirmbinds becomes ":FIRM0, :FIRM1, :FIRM2".
            if (!string.IsNullOrEmpty(tcFirmfilter.Trim()))
            {
               laFirms = tcFirmfilter.Trim().Trim('\'').Split(',');
               for (lnCount = 0; lnCount <= laFirms.Length - 1; lnCount++)
               {
                  lcFirmbinds = lcFirmbinds + (lnCount == 0 ? ":FIRM0" : ", :FIRM" + lnCount);
               }
               // The same bind list feeds three exclusions: on CLIENTS here, on NU_COMPANY through
               // lcFilter2, and in the fragment appended further down.
               lcFirmfilter = lcFirmfilter + " AND CLIENTS.CFIRMNUMBER NOT IN ( " + lcFirmbinds  + ")";
               lcFilter2 = lcFilter2 + " AND NU_COMPANY.CFIRMNUMBER NOT IN ( " + lcFirmbinds + ")";
            }
            //--------------------------------------------------------------------------------
            lcSqlcommand = string.Empty;

            // Outside SELECTED-DATES mode, a leading block with the start and end dates written in
            // is prepended. In SELECTED-DATES mode the dates apply only through lcFilter, so with
            // tnTimeselection other than 1 no date filter is used at all.
            if (tcExportcriteria != "SELECTED-DATES")
            {
               lcSqlcommand = lcSqlcommand + StringTable.GetString(501943);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(157903);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502000);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502142);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502257) + tdStartdate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')";
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502376) + tdEnddate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')";
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502495);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(502687);

               // When tnIgnoreFirmnumber is 0, the query is tied to loLdcommon.gcFirmnumber,
               // written in as text. Otherwise it uses the exclusion list, which is empty if no
               // firm filter was given.
               if (tnIgnoreFirmnumber == 0)
               {
                  lcSqlcommand = lcSqlcommand + StringTable.GetString(502726) + loLdcommon.gcFirmnumber + StringTable.GetString(386);
               }
               else
               {
                  lcSqlcommand = lcSqlcommand + lcFilter2;
               }

               lcSqlcommand = lcSqlcommand + StringTable.GetString(502825);
            }
            //--------------------------------------------------------------------------------
            lcSqlcommand = lcSqlcommand + StringTable.GetString(502840);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(502949);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(18946);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503036);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503105);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503184);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503253);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503326);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503407);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503492);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503579);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(491012);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503682);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(381379);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503783);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503878);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(503907);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504099);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504243);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504284);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504099);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504490);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504531);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504099);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504721);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504762);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504813);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504874);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(504981);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505106);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505240);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505331);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505479);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505623);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505734);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505892);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506046);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506101);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506231);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506356);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506419);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506553);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(506683);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505623);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505734);
            lcSqlcommand = lcSqlcommand + StringTable.GetString(505892);

            if (tcExportcriteria != "SELECTED-DATES")
            {
               lcSqlcommand = lcSqlcommand + StringTable.GetString(506756);
               lcSqlcommand = lcSqlcommand + StringTable.GetString(506847);
            }

            // With no firm filter the text is simply closed with "))"; otherwise the exclusion
            // fragment, the bind list and a closing bracket are added.
            lcSqlcommand = lcSqlcommand + (string.IsNullOrEmpty(tcFirmfilter.Trim()) ? "))" : StringTable.GetString(506987) + lcFirmbinds + ")");

            // Only the exact value 1 adds the active-clients restriction.
            if (tnExportactiveclients == 1)
            {
               lcSqlcommand = lcSqlcommand + StringTable.GetString(507067);
            }

            lcSqlcommand = lcSqlcommand + StringTable.GetString(507126) + lcFirmfilter;
            // lcFilter goes last and carries the optional :CCLIENTID test and the optional date
            // range.
            lcSqlcommand = lcSqlcommand + StringTable.GetString(507231) + lcFilter;

            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
            // ODP.NET binds by position unless BindByName is set. Each :FIRMn name appears more
            // than once in the text but is added only once as a parameter, so binding by name is
            // needed for the values to line up.
            loLdcommon.moDataadapter.SelectCommand.BindByName = true;
            if (tnEntireclients == 0)
            {
               loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("CCLIENTID", tcClientcode.Trim()));
            }
            // laFirms starts as an empty array, so with no firm filter no firm parameters are
            // added.
            for (lnCount = 0; lnCount <= laFirms.Length - 1; lnCount++)
            {
               loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("FIRM" + lnCount, laFirms[lnCount]));
            }

            loLdcommon.moDataadapter.Fill(tblNeatclient);

            // An empty result counts as a failure: the message is set and null is returned, and
            // the finally block still disposes the adapter and connection.
            if (tblNeatclient.Rows.Count == 0)
            {
               if( loLdcommon.gcConn.State == System.Data.ConnectionState.Open )
               {
                    loLdcommon.gcConn.Close();
               }                  

               loLdcommon.gcErrormessage = "There were no clients matching your export criteria - please select another set of clients.";
                
               loFiletable?.Dispose();
               loFiletable = null;
               tblNeatclient?.Dispose();
               tblNeatclient = null;
               lcSqlcommand = null;

               return null;
            }

            // Each output path is lcPath, then a StringTable fragment, then the caller's file
            // name. StreamWriter creates the file or truncates an existing one.
            lcPath2 = lcPath + StringTable.GetString(507558) + tcFilename;

            loWrt1 = new StreamWriter(lcPath2);

            lcPath3 = lcPath + StringTable.GetString(507575) + tcSecondFilename;
         
            loWrt2 = new StreamWriter(lcPath3);

            lcPath4 = lcPath + StringTable.GetString(507588) + tcThirdFilename;

            loWrt3 = new StreamWriter(lcPath4);

            // The first file is tagged FileType 0 and the other two FileType 1.
            DataRow loDatarow = loFiletable.NewRow();

            loDatarow["FileName"] = lcPath2;
               loDatarow["FileType"] = 0;

            loFiletable.Rows.Add(loDatarow);

            loDatarow = loFiletable.NewRow();

            loDatarow["FileName"] = lcPath3;
               loDatarow["FileType"] = 1;

            loFiletable.Rows.Add(loDatarow);

            loDatarow = loFiletable.NewRow();

            loDatarow["FileName"] = lcPath4;
               loDatarow["FileType"] = 1;

            loFiletable.Rows.Add(loDatarow);

            tblNeatclient.TableName = "NU_CLIMGR";

            lnCountrec  = tblNeatclient.Rows.Count;
            lnCountrec2 = 0;

            // The three tests are independent, and a row matching none of them is skipped but
            // still counted, so lnCountrec2 ends equal to lnCountrec. CLOUD is trimmed before
            // comparing, but PARTNERSOLUTIONID must match exactly. A row with code "A1 ", key "K"
            // and version "5" is written as "A1,K" followed by a tab and "5"; DBNull values become
            // empty text.
            for (lnCount = 0; lnCount <= tblNeatclient.Rows.Count - 1; lnCount++)
            {
               if (Convert.ToString(tblNeatclient.Rows[lnCount]["CLOUD"]).Trim() == "1")
               {
                  if (Convert.ToString(tblNeatclient.Rows[lnCount]["PARTNERSOLUTIONID"]) == "id3-1")
                  {
                     loWrt1.WriteLine(Convert.ToString(tblNeatclient.Rows[lnCount]["CCLIENTCODE"]).Trim() + "," + Convert.ToString(tblNeatclient.Rows[lnCount]["APIKEY_EN"]).Trim() + "\t" + Convert.ToString(tblNeatclient.Rows[lnCount]["NEATVERSIO"]));
                  }
               }

               if (Convert.ToString(tblNeatclient.Rows[lnCount]["CLOUD"]).Trim() == "1")
               {
                  if (Convert.ToString(tblNeatclient.Rows[lnCount]["PARTNERSOLUTIONID"]) == "id4-1")
                  {
                     loWrt2.WriteLine(Convert.ToString(tblNeatclient.Rows[lnCount]["CCLIENTCODE"]).Trim() + "," + Convert.ToString(tblNeatclient.Rows[lnCount]["APIKEY_EN"]).Trim() + "\t" + Convert.ToString(tblNeatclient.Rows[lnCount]["NEATVERSIO"]));
                  }
               }

               if (Convert.ToString(tblNeatclient.Rows[lnCount]["CLOUD"]).Trim() == StringTable.GetString(507705))
               {
                  if (Convert.ToString(tblNeatclient.Rows[lnCount]["PARTNERSOLUTIONID"]) == "id1-32")
                  {
                     loWrt3.WriteLine(Convert.ToString(tblNeatclient.Rows[lnCount]["CCLIENTCODE"]).Trim() + "," + Convert.ToString(tblNeatclient.Rows[lnCount]["APIKEY_EN"]).Trim() + "\t" + Convert.ToString(tblNeatclient.Rows[lnCount]["NEATVERSIO"]));
                  }
               }
               lnCountrec2 = lnCountrec2 + 1;
            }
            // The writers are closed before the file length is read below, so buffered text is
            // flushed and the recorded size is accurate.
            if (loWrt1 != null) loWrt1.Close();
            if (loWrt2 != null)  loWrt2.Close();
            if (loWrt3 != null)  loWrt3.Close();

            // Statistics are recorded for the first file only, with tcVersioncontrol appended to
            // its path after "||".
            loLdcommon.setUserImportFilesstat(tdStartdate, StringTable.GetString(507713), lcPath2 + "||" + tcVersioncontrol, "AD", "AD", 0, lnCountrec, lnCountrec2, new FileInfo(lcPath2).Length, File.GetLastWriteTime(lcPath2), 0, 0);
            
            // The message reports all rows fetched, not only the lines written to the three files.
            loLdcommon.gcErrormessage = "Total Number of Native Neat Export Records - " + (tblNeatclient.Rows.Count).ToString();
               
            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
            {
                loLdcommon.gcConn.Close();
            }

            lcSqlcommand = null;

            loWrt1?.Dispose();
            loWrt2?.Dispose();
            loWrt3?.Dispose();
            loWrt1 = null;
            loWrt2 = null;
            loWrt3 = null;

            // The connection was closed above; the finally block then disposes it before the table
            // reaches the caller.
            return loFiletable;

         }

         catch (Exception loError)
         {
            // Picks the number after ":line " in the stack trace. lnRow stays 0 when the trace has
            // no line information or the match starts at position 0.
            int lnRow = 0;

            if (Regex.IsMatch(loError.StackTrace, @"(:line )\d+"))
            {
               Match lomatch = Regex.Match(loError.StackTrace, @"(:line )\d+");

               if (lomatch.Index > 0)
               {
                  lnRow = Convert.ToInt32(Regex.Match(lomatch.Value, @"\d+").Value);
               }
            }

            loLdcommon.gcErrormessage = "Error Encountered - " + loError.Message + Environment.NewLine + "Method - " + MethodInfo.GetCurrentMethod().Name + ", Line - " + lnRow.ToString();

            // lcSqlcommand holds whatever query text had been built when the failure happened, so
            // the log shows the statement in progress.
            loLdcommon.WriteToErrorLog(StringTable.GetString(507773), loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcommand);

            if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
            {
               loLdcommon.gcConn.Close();
            }

            // Writers are closed so the file handles are released, but files already created, and
            // any text in them, stay on disk.
            if (loWrt1 != null)
             loWrt1.Close();

            if (loWrt2 != null)
             loWrt2.Close();

            if (loWrt3 != null)
              loWrt3.Close();

            return null;
         }
         finally
         {
            // Runs for every exit from the try block, including its three returns. Afterwards
            // gcConn is null, so loLdcommon must be given a new connection before it is used
            // again.
            loLdcommon.moDataadapter?.Dispose();
            loLdcommon.moDataadapter = null;
            loLdcommon.gcConn.Dispose();
            loLdcommon.gcConn = null;
         }
      }
   }
}
