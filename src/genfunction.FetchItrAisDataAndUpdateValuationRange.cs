/*
 * Two Oracle operations that share the connection, adapter and status fields of an ldclasslibrary
 * instance. FetchItrAisData assembles a SELECT from string-table fragments, a date range, the firm
 * number, an optional branch or hierarchy filter and bound client codes, then fills and returns a
 * DataTable. UpdateValuationRange reads range rows from an XML file and array-binds them into one
 * statement, first deleting the firm's existing rows when asked, all in one transaction. Both need
 * gcConn already open, report status through gcErrormessage and return null on failure. Their
 * finally blocks dispose gcConn and moDataadapter and set both to null, so every call needs a
 * freshly opened connection.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using Ldcommon;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        /// <summary>
        /// Get ITR All the branches data from oracle
        /// </summary>
        /// <param name="tdStartdate">From date</param>
        /// <param name="tdEnddate">To date</param>
        /// <param name="loLdcommon">Common class</param>
        /// <param name="tcClientcode">Client code</param>
        /// <returns></returns>
        public DataTable FetchItrAisData(DateTime tdStartdate, DateTime tdEnddate, ldclasslibrary loLdcommon, string tcClientcode)
        {
            // Returned on success; when the query yields no rows it is disposed and null is
            // returned instead.
            DataTable loDatatable = new DataTable();

            // Declared outside the try so the catch block can pass the statement built so far to
            // the error log.
            string lcSqlStatement = string.Empty;

            try
            {
                //Check oracle connection
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // Early returns still pass through the finally block, which disposes the
                    // connection and sets it to null.
                    loLdcommon.gcErrormessage = "Oracle not connected";
                    return null;
                }

                #region IS 64Bit OS
                // A 32-bit process on a 64-bit OS is rejected before any query runs; on a 32-bit
                // OS this check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please change Platform target to x64";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                #endregion
                
				// Stays empty, adding no restriction, when gcBranchid is "0000" or does not start
				// with "0"; an empty gcBranchid makes Substring throw, which the catch block
				// reports.
				string lcStrBranch = string.Empty;
				
				if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                {
                    if (loLdcommon.gcBranchid != "0000")
                    {
						//Subho filter
						if (loLdcommon.gnSubho == 1)
						{
							// Builds " And (A.BRANCH_NUM = 'x' OR ...)"; the loop stops at the
							// first blank entry. Example: gaSubbranchho {"B1","B2",""} gives B1,
							// then " OR" because B2 is not blank, then B2, then ")" and break
							// because the next entry is blank.
							int i = 0;
							lcStrBranch = " And (";
							
							//Branch Current
							for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
							{
								lcStrBranch = lcStrBranch + "   A.BRANCH_NUM = '" + loLdcommon.gaSubbranchho[i] + "'";
								
								if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
								{
									if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
									{
										lcStrBranch = lcStrBranch + " OR";
									}
									else
									{
										lcStrBranch = lcStrBranch + ")";
										break;
									}
								}
								else
								{
									lcStrBranch = lcStrBranch + ")";
								}
							}

							//Family Code, Branch From Tbl_Ldebranchbankconnect & Filter seleected Or Not
							if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter ==1)
							{
								// A second parenthesised group is ANDed on, built from
								// gaSubbranchcode with the same blank-entry stop rule.
								i = 0;
								lcStrBranch = lcStrBranch + " And (";
								
								for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
								{
									// The column follows the first set flag in this order: family,
									// subfamily, dealer, current dealer, team leader, introducer.
									// The current-dealer check comes before team leader here, even
									// though the outer condition lists them in another order.
									if (loLdcommon.gnFamilyfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.FAMILY_CODE = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnSubFamilyfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.SUBFAMILY_CODE = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnDealerfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.DEALER_CODE = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnCurDealerfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.CUR_DEALER_CODE = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnTeamleaderfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.TEAM_LEADER = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnIntroducerfilter == 1)
									{
										lcStrBranch = lcStrBranch + " A.INTRODUCER_CODE = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else// For Relationship and else condition
									{
										// The outer condition guarantees that at least one flag is
										// set, so this branch is reached only when
										// gnRelationshipfilter alone applies.
										lcStrBranch = lcStrBranch + " A.RELATIONSHIP_ID = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									
									if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
									{
										if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
										{
											lcStrBranch = lcStrBranch + " OR";
										}
										else
										{
											lcStrBranch = lcStrBranch + ")";
											break;
										}
									}
									else
									{
										lcStrBranch = lcStrBranch + ")";
									}
								}
							}
						}
						else
						{
							// Without the gnSubho option, only the single branch in gcBranchcode
							// is matched. That is a different field from the gcBranchid tested
							// above.
							lcStrBranch = " And A.BRANCH_NUM = '" + loLdcommon.gcBranchcode + "'";
						}
					}
				}
				
				#region SQL Statement
				// The statement is a fixed sequence of string-table fragments interleaved with
				// values; the fragments must be appended in exactly this order.
				lcSqlStatement = string.Empty;

				foreach (int lnLine in new int[] { 616988, 617033, 617132, 617247, 617332, 617429, 617611, 617664, 617735, 617856, 617969, 618080 })
				{
					lcSqlStatement = lcSqlStatement + StringTable.GetString(lnLine);
				}

				// Both dates use a format string from the string table with the invariant culture,
				// so the text does not vary with the server's regional settings.
				lcSqlStatement = lcSqlStatement + StringTable.GetString(618185) + tdStartdate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);
				lcSqlStatement = lcSqlStatement + StringTable.GetString(618290) + tdEnddate.ToString(StringTable.GetString(17069), CultureInfo.InvariantCulture) + StringTable.GetString(17090);

				foreach (int lnLine in new int[] { 618395, 618557, 618689, 618794 })
				{
					lcSqlStatement = lcSqlStatement + StringTable.GetString(lnLine);
				}

				// The firm number is inserted as literal text, followed by a closing quote.
				lcSqlStatement = lcSqlStatement + StringTable.GetString(618877) + loLdcommon.gcFirmnumber + "'";

				foreach (int lnLine in new int[] { 618990, 619049, 619154 })
				{
					lcSqlStatement = lcSqlStatement + StringTable.GetString(lnLine);
				}

				lcSqlStatement = lcSqlStatement + StringTable.GetString(619267) + loLdcommon.gcFirmnumber + "'";
				// The branch or hierarchy filter built above goes here; it adds nothing when it is
				// empty.
				lcSqlStatement = lcSqlStatement + StringTable.GetString(619336) + lcStrBranch;
				// Each comma-separated client code gets its own named bind. Example: "C1,C2,C3"
				// yields ":CLIENT0, :CLIENT1, :CLIENT2", and ")" then closes the list. Values are
				// not trimmed, and a null tcClientcode throws into the catch block.
				string[] laClientcodes = tcClientcode.Split(',');
				string lcClientbinds = string.Empty;
				for (int lnClient = 0; lnClient <= laClientcodes.Length - 1; lnClient++)
				{
					lcClientbinds = lcClientbinds + (lnClient == 0 ? ":CLIENT0" : ", :CLIENT" + lnClient);
				}
				lcSqlStatement = lcSqlStatement + StringTable.GetString(619409) + lcClientbinds + ")";

				foreach (int lnLine in new int[] { 619515, 619550, 619621, 619682, 619755, 619941, 619978, 620079, 620178, 620368, 620526, 620672, 620749, 620921, 621024, 621200, 621289, 621439, 621532, 621784, 621885, 622004, 622119, 622224, 622376, 622552, 622762, 622813, 622920, 623070, 623268 })
				{
					lcSqlStatement = lcSqlStatement + StringTable.GetString(lnLine);
				}

				lcSqlStatement = lcSqlStatement + StringTable.GetString(623345) + loLdcommon.gcFirmnumber + "'";
				lcSqlStatement = lcSqlStatement + StringTable.GetString(623420);
				lcSqlStatement = lcSqlStatement + StringTable.GetString(623527);
				#endregion

				#region Data Adapter
				//Data Adapter is used as data reader is not used in this system
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
				// Binding by name is needed because the parameters are matched to ":CLIENTn" by
				// name. Each name added below must correspond index for index to the binds
				// generated above.
				loLdcommon.moDataadapter.SelectCommand.BindByName = true;
				for (int lnClient = 0; lnClient <= laClientcodes.Length - 1; lnClient++)
				{
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("CLIENT" + lnClient, laClientcodes[lnClient]));
				}
                loLdcommon.moDataadapter.Fill(loDatatable);

                // An empty result is reported as null with a string-table message in
                // gcErrormessage. Callers can tell this apart from an error only by reading
                // gcErrormessage.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(43264);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loDatatable?.Dispose();
                    loDatatable = null;
                    lcSqlStatement = null;
                    return null;
                }
                // On success the message is "OK" followed by the row count, for example "OK42".
                loLdcommon.gcErrormessage = "OK" + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlStatement = null;
                return loDatatable;
                #endregion
            }
            catch (Exception ex)
            { 
                string ExTrace = string.Empty;

                if (Regex.IsMatch(ex.StackTrace, ":line"))
                {
                    if (Regex.Match(ex.StackTrace, ":line").Index > 0)
                    {
                        ExTrace = ex.StackTrace.Substring((Regex.Match(ex.StackTrace, ":line").Index + 6));
                    }
                }
                
				loLdcommon.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + " Source : " + MethodBase.GetCurrentMethod().Name + " Column No : " + ExTrace;

				// The partially or fully built SQL is logged alongside the error details.
				loLdcommon.WriteToErrorLog(StringTable.GetString(623580), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.GetString(15175), lcSqlStatement);
                
				if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
				// Runs on every exit path, including the early returns, so loLdcommon always comes
				// back without a connection or adapter.
				loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// For Updating Valuation Range from Batch Visual Basic Process To Either From Auto Upload / Manual Upload
        /// </summary>
        /// <param name="tcXmlFile"></param>
        /// <param name="loLdcommon"></param>
        /// <param name="cUserState"></param>
        /// <returns></returns>
        public string UpdateValuationRange(string tcXmlFile, ldclasslibrary loLdcommon, string cUserState)
        {            
            string lcSqlStatement = string.Empty;
            // The command is created before the try, so a null gcConn throws here and is not
            // caught by this method.
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            // Kept outside the try so the catch block can roll back whatever the transaction has
            // done.
            OracleTransaction lomytransaction = null;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Oracle not connected";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please change Platform target to x64";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }


                //Check XML File Path Blank OR Not EXISTS at Server
                if (string.IsNullOrEmpty(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = "Valuation Range Not Updated XML File Not Defined";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (System.IO.File.Exists(tcXmlFile) == false)
                {
                    loLdcommon.gcErrormessage = "Ldiclientmaster_Valuationrange.xml File(" + tcXmlFile.Trim() + ") Not Found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                //FOR ALL - TRUNCATE - CHECKING SHALLOW LEVEL
                if (cUserState == "ALL")
                {
                    lomytransaction = loLdcommon.gcConn.BeginTransaction();
                    loCommand.Transaction = lomytransaction;
                    lcSqlStatement = "DELETE FROM TBL_LDICLIENTMASTER_VALUATIONRANGE";
                    lcSqlStatement = lcSqlStatement + " WHERE FIRMNUMBER = :BiFirmnumber";
                    loCommand.CommandText = lcSqlStatement;
                    // A one-element array with ArrayBindCount 1 binds the firm number once; the
                    // command is then discarded and recreated below.
                    loCommand.ArrayBindCount = 1;
                    loCommand.Parameters.Add("BiFirmnumber", new string[] { loLdcommon.gcFirmnumber });
                    loCommand.ExecuteNonQuery();
                    loCommand.Dispose();
                    loCommand = null;
                }

                //For Manual Upload Clicking Page Init And Upload & Auto Upload Windows OS 
                if (cUserState == "ALL" || cUserState == "ASK1")
                {
                    DataTable lodt = new DataTable();
                    lodt.ReadXml(tcXmlFile);

                    #region INSERT_VALUATION_RANGE_DTL
                    List<double> laLBound = new List<double>();
                    List<double> laUBound = new List<double>();
                    List<double> laSIfaRate = new List<double>();

                    if (loCommand == null)
                    {
                        loCommand = loLdcommon.gcConn.CreateCommand();
                    }

                    //txn (for ALL, the one the delete runs in)
                    lomytransaction = lomytransaction ?? loLdcommon.gcConn.BeginTransaction();
                    loCommand.Transaction = lomytransaction;

                    #region Get Values From XML File

                    int i = 0;
                    while (i < lodt.Rows.Count)
                    {
                        laLBound.Add(Convert.ToDouble(lodt.Rows[i]["LBOUND"]));
                        laUBound.Add(Convert.ToDouble(lodt.Rows[i]["UBOUND"]));
                        laSIfaRate.Add(Convert.ToDouble(lodt.Rows[i]["IFARATE"]));
                        i++;
                    }

                    #endregion

                    lcSqlStatement = StringTable.GetString(623988);
                    // The firm number is embedded as literal text, while the bounds and the rate
                    // are supplied as bound arrays.
                    lcSqlStatement = lcSqlStatement + StringTable.GetString(624053) + loLdcommon.gcFirmnumber + StringTable.GetString(624092);

                    foreach (int lnLine in new int[] { 624193, 624341, 603249, 603300, 624497, 603629, 624641, 624674, 624799, 624832 })
                    {
                        lcSqlStatement = lcSqlStatement + StringTable.GetString(lnLine);
                    }

                    // Clears any parameters left over on the command before the array binds are
                    // added.
                    loCommand.Parameters?.Clear();
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = lcSqlStatement;
                    // Array binding runs the statement once per element in a single call. Example:
                    // three XML rows produce three doubles in each of BiLbound, BiUbound and
                    // BiIfaRate, giving three executions.
                    loCommand.ArrayBindCount = laLBound.Count();
                    loCommand.BindByName = true;

                    loCommand.Parameters.Add("BiLbound", laLBound.ToArray());
                    loCommand.Parameters.Add("BiUbound", laUBound.ToArray());
                    loCommand.Parameters.Add("BiIfaRate", laSIfaRate.ToArray());

                    loCommand.ExecuteNonQuery();
                    // In "ALL" mode this commit also makes the earlier delete permanent.
                    lomytransaction.Commit();

                    loCommand.Dispose();
                    loCommand = null;
                    // Cleared after the commit so that a later exception does not attempt to roll
                    // back a transaction that has already completed.
                    lomytransaction = null;

                    #endregion

                    return "OK";
                }

                return "Call with wrong parameter.";
            }
            catch (Exception ex)
            {
                int lnLineno = 0;
                if (lomytransaction != null)
                {
                    // Rolls back the insert and, in "ALL" mode, the delete, leaving the firm's
                    // previous ranges intact.
                    lomytransaction.Rollback();
                }
                if (Regex.IsMatch(ex.StackTrace, ":line"))
                {
                    if (Regex.Match(ex.StackTrace, ":line").Index > 0)
                    {
                        int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
                    }
                }
                loLdcommon.gcErrormessage = "Error - " + ex.Message + Environment.NewLine + " Source : " + MethodBase.GetCurrentMethod().Name + " Column No : " + lnLineno.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage,
                  loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // The same cleanup as in the fetch method: the connection and adapter are disposed
                // and set to null on every exit path.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
