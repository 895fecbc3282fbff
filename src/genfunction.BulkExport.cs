/*
 * Converts a journal table saved as XML into a comma-separated file and returns that file's path,
 * or null on any failure with the reason left in gcErrormessage. It first requires an open
 * connection on loLdcommon and a 64-bit process on a 64-bit OS. It then reads the XML into a
 * DataTable and writes one or two lines for each row of transfer type C. Once those checks pass,
 * the finally block disposes the connection and data adapter held by loLdcommon and sets them to
 * null, so callers need a new connection afterwards.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BLL;
using EmbeddedAssets;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;


namespace genericfunctions
{
	public partial class genfunction : BllDisposable
	{
		public string BulkExport(string tcXmlFileName, ldclasslibrary loLdcommon, string tcFilePath, DateTime tdTransactiondate)
		{
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "DATABASE CONNECTION IS NOT OPEN ...";
				return null;
			}
			// A 32-bit process on a 64-bit OS is rejected here. This return comes before the try,
			// so the connection is closed but not disposed.
			if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
			{
				loLdcommon.gcErrormessage = "INVALID PLATFORM CHOICE : CHANGE IT TO 64 BITS ...";
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			string logDetail = string.Empty;
			StreamWriter streamWriter = null;
			try
			{
				string directoryPath;
				// A blank or whitespace-only path falls back to the temp directory. A null path
				// throws here and ends in the catch below, which returns null.
				if (tcFilePath.Trim() == "")
				{
					directoryPath = Path.GetTempPath();
				}
				else
				{
					directoryPath = tcFilePath.Trim();
				}
				try
				{
					// This call also succeeds when the directory already exists, so only a path
					// that cannot be created reaches the catch.
					Directory.CreateDirectory(directoryPath);
				}
				catch (Exception ex)
				{
					loLdcommon.gcErrormessage = "Backup Directory Not Exist: " + directoryPath + " Does Not Exist.....";
					loLdcommon.WriteToErrorLog(StringTable.GetString(386383), ex.StackTrace, loLdcommon.gcErrormessage, "", "", logDetail);
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				if (!File.Exists(tcXmlFileName))
				{
					loLdcommon.gcErrormessage = "BACKUP FILE SELECTED (" + tcXmlFileName + ") NOT EXISTS FOR RETRIVAL ...";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				DataTable dataTable = new DataTable();
				dataTable.ReadXml(tcXmlFileName);
				// The name depends only on today's date, so a second export on the same day
				// overwrites the first file.
				string fileName = StringTable.GetString(386514) + DateTime.Today.ToString(StringTable.GetString(216765)) + StringTable.GetString(386523);
				string filePath = Path.Combine(directoryPath, fileName);
				streamWriter = new StreamWriter(filePath);
				int rowIndex = 0;
				// a description or reference holding a comma, quote or line break is quoted, as CSV reads it
				string CsvField(object value) { string text = Convert.ToString(value); return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\""; }
				while (rowIndex < dataTable.Rows.Count)
				{
					// Rows of any other type are skipped. One row can yield both a debit line and
					// a credit line, each written only when its amount is above zero.
					if (Convert.ToString(dataTable.Rows[rowIndex]["tsf_typ"]).Trim() == "C")
					{
						if (Convert.ToDouble(dataTable.Rows[rowIndex]["dr_amt"]) > 0.0)
						{
							// Example: dr_amt 150 writes the debit as 150 in the sixth field. The
							// seventh field comes from another amount column of the row.
							streamWriter.WriteLine(Convert.ToString(dataTable.Rows[rowIndex]["glmast_id"]) + "," + Convert.ToString(dataTable.Rows[rowIndex]["glmast_id"]) + "," + CsvField(dataTable.Rows[rowIndex]["description"]) + "," + CsvField(dataTable.Rows[rowIndex]["ref_no"]) + ",GEN-JV," + Convert.ToDouble(dataTable.Rows[rowIndex]["dr_amt"]).ToString() + "," + Convert.ToDouble(dataTable.Rows[rowIndex][StringTable.GetString(386626)]).ToString() + "," + tdTransactiondate.ToString("dd-MMM-yyyy"));
						}
						if (Convert.ToDouble(dataTable.Rows[rowIndex]["cr_amt"]) > 0.0)
						{
							// Example: cr_amt 40 writes 0 in the sixth field and 40 in the
							// seventh. The eighth field comes from a further column of the row.
							streamWriter.WriteLine(Convert.ToString(dataTable.Rows[rowIndex]["glmast_id"]) + "," + Convert.ToString(dataTable.Rows[rowIndex]["glmast_id"]) + "," + CsvField(dataTable.Rows[rowIndex]["description"]) + "," + CsvField(dataTable.Rows[rowIndex]["ref_no"]) + ",GEN-JV,0" + "," + Convert.ToDouble(dataTable.Rows[rowIndex]["cr_amt"]).ToString() + "," + Convert.ToDouble(dataTable.Rows[rowIndex][StringTable.GetString(386677)]).ToString() + "," + tdTransactiondate.ToString("dd-MMM-yyyy"));
						}
					}
					rowIndex++;
				}
				// Closing the writer flushes the buffered lines to disk before the path is
				// returned.
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
				streamWriter = null;
				logDetail = null;
				if (dataTable.Rows != null)
				{
					dataTable.Rows.Clear();
				}
				if (dataTable != null)
				{
					dataTable.Dispose();
				}
				dataTable = null;
				loLdcommon.gcErrormessage = "EXPORT OF XML TO .CSV HAS BEEN COMPELETED ... ";
				return filePath;
			}
			catch (Exception ex)
			{
				int lineNumber = 0;
				// If the stack trace holds a matching file-and-line marker, its number is put in
				// the message. Otherwise the number stays 0.
				if (Regex.IsMatch(ex.StackTrace, "(?<=genericfunction.cs:line )\\d+") && Regex.Match(ex.StackTrace, "(?<=genericfunction.cs:line )\\d+").Index > 0)
				{
					lineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, "(?<=genericfunction.cs:line )\\d+").Value);
				}
				loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Module: " + MethodBase.GetCurrentMethod().Name + " : " + lineNumber;
				loLdcommon.WriteToErrorLog(StringTable.GetString(386383), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, logDetail);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				return null;
			}
			finally
			{
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}

	}
}
