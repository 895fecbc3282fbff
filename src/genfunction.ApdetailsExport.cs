/*
 * Turns the rows of an XML file into a comma-separated text file in a chosen or temporary folder.
 * It returns the written file's full path, or null with the reason left in the shared
 * gcErrormessage field. Before writing, it requires an open connection and a 64-bit process, then
 * reads an exchange parameter and the firm record over the shared Oracle connection. The exchange
 * operation picks one of two line layouts. On every exit the finally block disposes the shared
 * data adapter and connection and sets them to null, so the ldcommon object needs a new connection
 * before another call.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using LdAddon;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Reflection;

namespace genericfunctions
{
	public partial class genfunction : BLL.BllDisposable
	{
		/// <summary>
		/// The caller must pass an already open gcConn and should check the result for null before
		/// using the path.
		/// </summary>
		public string ApdetailsExport(string tcXmlFileName, Ldcommon.ldclasslibrary loLdcommon, string tcFilePath, string tcExchangeOperation, string tcExchangecode, string tcBackend, LdAddon.ldclasslibrary loLdAddon)
		{
			if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Establish Connection Failed";
				return null;
			}
			// Only a 32-bit process on a 64-bit OS is refused; a 32-bit process on a 32-bit OS
			// passes this check.
			if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
			{
				loLdcommon.gcErrormessage = "This application is not supported in 32 bit. Please use in 64 bit.";
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}

			string erpath = string.Empty;
			StreamWriter oWrite = null;
			try
			{
				string lcPath;
				// An empty or whitespace-only path falls back to the user's temp folder.
				if (tcFilePath.Trim() == "")
				{
					lcPath = Path.GetTempPath();
				}
				else
				{
					lcPath = tcFilePath.Trim();
				}
				try
				{
					// CreateDirectory does nothing when the folder already exists, so this only
					// fails on a path that cannot be created.
					Directory.CreateDirectory(lcPath);
				}
				catch (Exception ex)
				{
					loLdcommon.gcErrormessage = "Folder path " + lcPath + " is not valid";
					loLdcommon.WriteToErrorLog("genericfunction-Apdetailsexport", ex.StackTrace, loLdcommon.gcErrormessage, "", "", erpath);
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				if (File.Exists(tcXmlFileName) == false)
				{
					loLdcommon.gcErrormessage = "File '" + tcXmlFileName + "' you are trying to import does not exist ";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					oWrite?.Dispose();
					oWrite = null;
					return null;
				}
				DataTable objresult = loLdAddon.getExchangeparameter(1, 1, "GENRACC", "GENRACC", tcBackend, "V", tcExchangecode, tcExchangeOperation, loLdcommon);
				// getExchangeparameter reports success through gcErrormessage, which must start
				// with "OK"; its own message is left in place for the caller.
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					objresult?.Rows?.Clear();
					objresult?.Dispose();
					objresult = null;
					oWrite?.Dispose();
					oWrite = null;
					return null;
				}
				// Padding turns a trimmed value such as "12" into "0012".
				string firmid = Convert.ToString(objresult.Rows[0]["EXCPARVAL"]).Trim().PadLeft(4, '0');
				DataTable dtfirm = new DataTable();
				string sqlfirm = string.Empty;
				sqlfirm += "SELECT * FROM LSFIRM ";
				sqlfirm += "WHERE FIRMNUMBER=:FIRMNUMBER";
				OracleCommand cmdfirm = new OracleCommand(sqlfirm, loLdcommon.gcConn);
				// The firm is looked up by gcFirmnumber from the ldcommon object, not by the
				// exchange parameter value.
				cmdfirm.Parameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
				loLdcommon.moDataadapter = new OracleDataAdapter(cmdfirm);
				loLdcommon.moDataadapter.Fill(dtfirm);
				if (dtfirm.Rows.Count == 0)
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = "Firm record not available";
					objresult?.Rows?.Clear();
					objresult?.Dispose();
					objresult = null;
					dtfirm?.Rows?.Clear();
					dtfirm?.Dispose();
					dtfirm = null;
					sqlfirm = null;
					oWrite?.Dispose();
					oWrite = null;
					return null;
				}
				// The agency code appears only in the second line layout.
				string agencynoforimport = dtfirm.Rows[0]["AGENCYCODEFORAPEXPORT"].ToString().Trim();
				DataTable dt = new DataTable();
				// ReadXml infers the columns from the file; a row that lacks an expected column
				// throws later, and the catch below handles it.
				dt.ReadXml(tcXmlFileName);
				// The name has only the day in it, so a second export on the same day overwrites
				// the earlier file.
				string lcFilename = "APTRANSREPORT" + DateTime.Today.ToString("ddMMMMyyyy") + ".txt";
				string lcFullpath = Path.Combine(lcPath, lcFilename);

				oWrite = new StreamWriter(lcFullpath);
				// Both operations use a five-field layout ending with a trailing comma.
				if (tcExchangeOperation.Trim() == "ApDetailsExp" || tcExchangeOperation.Trim() == "ArTransExp")
				{
					for (int lnRow = 0; lnRow <= dt.Rows.Count - 1; lnRow++)
					{
						oWrite.WriteLine(Convert.ToString(dt.Rows[lnRow]["ACCTCODE"]) + "," + Convert.ToString(dt.Rows[lnRow]["BILLADATE"]) + "," + Convert.ToString(dt.Rows[lnRow]["CHQAMT"]) + "," + Convert.ToString(dt.Rows[lnRow]["DESCRIPTION"]) + "," + Convert.ToString(dt.Rows[lnRow]["BILLNO"]) + ",");
						
					}
				}
				else
				{
					// Each line here has nine fields: exchange value, agency code, account, bill
					// number, BILLADATE, description, amount, payment date and bill date.
					for (int lnRow = 0; lnRow <= dt.Rows.Count - 1; lnRow++)
					{
						string lcBilldate;
						if (String.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[lnRow]["BILLDATE"])))
							lcBilldate = "";
						else

						{
							DateTime ldBilldate;
							ldBilldate = Convert.ToDateTime(dt.Rows[lnRow]["BILLDATE"]);
							// Formatting to dd-MMM-yy and parsing it back drops the time of day,
							// and the result is then written as yyyyMMdd.
							DateTime ldResult = DateTime.ParseExact(ldBilldate.ToString("dd-MMM-yy", new CultureInfo("en-GB")), "dd-MMM-yy", new CultureInfo("en-GB"));
							lcBilldate = ldResult.ToString("yyyyMMdd");
						}
						string lcPaymentdate;
						if (String.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[lnRow]["PAYMENTDATE"])))
							lcPaymentdate = "";
						else
						{
							DateTime ldPaymentdate;
							ldPaymentdate = Convert.ToDateTime(dt.Rows[lnRow]["PAYMENTDATE"]);
							DateTime ldResult = DateTime.ParseExact(ldPaymentdate.ToString("dd-MMM-yy", new CultureInfo("en-GB")), "dd-MMM-yy", new CultureInfo("en-GB"));
							lcPaymentdate = ldResult.ToString("yyyyMMdd");
						}
						oWrite.WriteLine(Convert.ToString(objresult.Rows[0]["EXCPARVAL"]).Trim()+","+agencynoforimport.Trim() + "," + Convert.ToString(dt.Rows[lnRow]["ACCTCODE"]) + "," + Convert.ToString(dt.Rows[lnRow]["BILLNO"]) + "," + Convert.ToString(dt.Rows[lnRow]["BILLADATE"]).Trim() + "," + Convert.ToString(dt.Rows[lnRow]["DESCRIPTION"]).Trim() + "," + Convert.ToString(dt.Rows[lnRow]["CHQAMT"]).Trim() + "," + lcPaymentdate + "," + lcBilldate);
					}

				}
				// Closing flushes the buffered lines so the file is complete before its path is
				// returned.
				if (oWrite != null) { oWrite.Close(); }
				loLdcommon.gcErrormessage = "OK";
				dt?.Rows?.Clear();
				dt?.Dispose();
				dt = null;
				objresult?.Rows?.Clear();
				objresult?.Dispose();
				objresult = null;
				dtfirm?.Rows?.Clear();
				dtfirm?.Dispose();
				dtfirm = null;
				sqlfirm = null;
				oWrite?.Dispose();
				oWrite = null;
				return lcFullpath;
			}
			catch (Exception ex)
			{
				int lnLineno = 0;
				// Reads the number from a trailing ":line N" in the stack trace; when no line
				// information is present, the code stays 0.
				if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":\bline\s\d+$"))
				{
					if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":\bline\s\d+$").Index > 0)
						int.TryParse(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value, out lnLineno);
				}
				loLdcommon.gcErrormessage = "Failed at " + ex.Message + System.Environment.NewLine + "with StackTrace Error " +
				MethodInfo.GetCurrentMethod().Name + " And Errorcode " + lnLineno.ToString();
				loLdcommon.WriteToErrorLog("genericfunction-Apdetailsexport", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, erpath);
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				if (oWrite != null) { oWrite.Close(); }
				return null;
			}
			finally
			{
				// This also runs after the early returns, so the connection is disposed and set to
				// null even where it was already closed.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
