/*
 * Holds a login's session in public fields that callers fill before use: the connection, firm,
 * user, branch, financial year and branch-access filters, plus the two message fields the
 * library's methods report through. The helpers here work on that session. The database helpers
 * run on gcConn, filter or stamp their rows with gcFirmnumber (and gcUserid for the file record),
 * and bind their parameters by position. Failures come back through fields rather than exceptions:
 * a helper sets gcErrormessage or gcWarningmessage and returns a marker (0, false, an empty string
 * or the error text). The two database helpers also append an entry through WriteToErrorLog to the
 * static ErrorLogFile, which every instance shares.
 */
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    // The caller's session: the open connection, the login (firm, user, branch, financial year),
    // the branch-access filters and the messages that the jobs hand back.
    public class ldclasslibrary
    {
        /// <summary>
        /// Never opened or closed in this class: the caller assigns a connection that is already
        /// open, and getStockexchangecode and setUserImportFilesstat run their commands on it.
        /// </summary>
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter = new OracleDataAdapter();   // the jobs dispose it in their finally

        /// <summary>
        /// Written across the library: with a failure reason here, with a text beginning "OK" by
        /// the LdAddon reads, and with "Info..." by Serverfileupload. No method in this class
        /// clears it on success, so an earlier value stays until it is overwritten.
        /// </summary>
        public string gcErrormessage = string.Empty;
        /// <summary>
        /// Only getStockexchangecode writes it here, for a missing code and for a failed read
        /// alike.
        /// </summary>
        public string gcWarningmessage = string.Empty;

        public string gcFirmnumber = string.Empty;
        public string gcUserid = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcBranchid = string.Empty;      // "HO" for a head-office login
        public string gcBranchcode = string.Empty;
        public string gcFinancialyear = string.Empty;  // e.g. "2024-2025"
        public int gnFinancialyear;                    // e.g. 2024
        public string gcResearchDB = string.Empty;     // schema of the research users
        public string gcBaselanguage = string.Empty;
        public string gcOracledmpdir = string.Empty;   // the database's directory for files

        public string[] gaSubbranchcode = new string[0];
        public string[] gaSubbranchho = new string[0];

        public int gnSubho;
        public int gnIndividuallogin;
        public int gnAccessControl;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;

        // Where WriteToErrorLog appends its entries.
        public static string ErrorLogFile = Path.Combine(AppContext.BaseDirectory, "Errorlog", "Errorlog.txt");

        /// <summary>
        /// Writes an entry to ErrorLogFile and never reports back whether the write succeeded.
        /// </summary>
        public void WriteToErrorLog(string tcModule, string tcStackTrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            // Only an IOException is swallowed, so a failed log write does not stand in for the
            // error being logged. Other exceptions from the file system, such as
            // UnauthorizedAccessException, still reach the caller.
            try
            {
                // Creates the Errorlog folder on first use; a folder that already exists is not an
                // error.
                Directory.CreateDirectory(Path.GetDirectoryName(ErrorLogFile));
                // Each entry is a header line with the local time (the month abbreviated in the
                // current culture), the module, the firm and the user. The message, the stack
                // trace and the SQL follow, each on its own line, and 80 dashes close the entry;
                // an empty tcSql leaves a blank line.
                File.AppendAllText(ErrorLogFile,
                    DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " | " + tcModule + " | firm " + tcFirmnumber + " | " + tcUser + Environment.NewLine
                    + tcMessage + Environment.NewLine + tcStackTrace + Environment.NewLine + tcSql + Environment.NewLine
                    + new string('-', 80) + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Also gives true when tcPath already exists. On failure gcErrormessage gets the reason
        /// and false comes back, but nothing is logged.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Unable to create the directory " + tcPath + " : " + ex.Message;
                return false;
            }
        }

        // 1 when the period tdStartdate..tdEnddate is in order and lies in the login's financial year
        // (from tdLoginyearstart for a year) and not before the firm's first year (tdYearstartdt).
        public int datecheck(DateTime tdStartdate, DateTime tdEnddate, DateTime tdYearstartdt, DateTime tdLoginyearstart)
        {
            // The checks run in this order and the first failure wins. Because .Date drops the
            // time, 10 Apr 2024 18:00 to 10 Apr 2024 09:00 passes.
            if (tdStartdate.Date > tdEnddate.Date)
            {
                gcErrormessage = "From date should not be greater than To date";
                return 0;
            }
            // The firm's first year limits only the start date; the end date is held by the
            // start-before-end check above.
            if (tdStartdate.Date < tdYearstartdt.Date)
            {
                gcErrormessage = "From date should not be before the year start date " + tdYearstartdt.ToString("dd-MMM-yyyy");
                return 0;
            }
            // The year runs from tdLoginyearstart up to, but not including, the same day a year
            // later. With 1 Apr 2024 the end date may be 31 Mar 2025 at the latest, and 15 Mar
            // 2025 to 2 Apr 2025 fails with "01-Apr-2024 to 31-Mar-2025" in the message.
            if (tdStartdate.Date < tdLoginyearstart.Date || tdEnddate.Date >= tdLoginyearstart.Date.AddYears(1))
            {
                gcErrormessage = "Dates should be within the financial year " + tdLoginyearstart.ToString("dd-MMM-yyyy") + " to " + tdLoginyearstart.AddYears(1).AddDays(-1).ToString("dd-MMM-yyyy");
                return 0;
            }
            return 1;
        }
    
        // The stock exchange code (e.g. "NSE") of an exchange operation, from stock_exchange_code for the login's firm;
        // an empty string when the operation has none (gcErrormessage tells why).
        public string getStockexchangecode(string tcExchangeoperation)
        {
            // BindByName is not set, so the parameters bind by position. They are added in the
            // order :FIRMNUMBER and :EXCHANGE_OPERATION appear, and swapping the Add calls would
            // swap the values.
            string lcSql = "SELECT STOCK_EXCHANGE_CODE FROM STOCK_EXCHANGE_CODE WHERE FIRMNUMBER = :FIRMNUMBER AND EXCHANGE_OPERATION = :EXCHANGE_OPERATION";
            try
            {
                using OracleCommand loCommand = new OracleCommand(lcSql, gcConn);
                loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", gcFirmnumber));
                loCommand.Parameters.Add(new OracleParameter("EXCHANGE_OPERATION", (tcExchangeoperation ?? string.Empty).Trim()));
                object loCode = loCommand.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the column is null,
                // and both mean no code. If several rows match, only the first row's value is
                // used.
                if (loCode == null || loCode == DBNull.Value)
                {
                    gcWarningmessage = "No stock exchange code for the exchange operation " + tcExchangeoperation;
                    return string.Empty;
                }
                return Convert.ToString(loCode).Trim();
            }
            catch (Exception ex)
            {
                // A failed read gives the same empty string as a missing code. Only
                // gcWarningmessage tells the two apart, and gcErrormessage is left as it was.
                gcWarningmessage = "Unable to read the stock exchange code of " + tcExchangeoperation + " : " + ex.Message;
                WriteToErrorLog("Ldcommon-getStockexchangecode", ex.StackTrace, gcWarningmessage, gcFirmnumber, gcUserid, lcSql);
                return string.Empty;
            }
        }

        // Records a file imported or exported in user_import_filesstat (read by FileImportExportstat) for the
        // login's firm and user; gives "OK", or the error's text.
        public string setUserImportFilesstat(DateTime tdTransactiondate, string tcFiletype, string tcFilename, string tcImportmode, string tcFilemode,
                                             int tnSkipped, long tnTotalrecords, long tnProcessedrecords, long tnFilesize, DateTime tdFiledatetime,
                                             int tnRejected, int tnDuplicates)
        {
            // Binding is by position again, so the Add calls below follow the VALUES list.
            // CREATEDDATE is the database's SYSDATE, not a bound value.
            string lcSql = "INSERT INTO USER_IMPORT_FILESSTAT (FIRMNUMBER, USERID, TRANSACTIONDATE, FILETYPE, FILENAME, IMPORTMODE, FILEMODE, SKIPPEDRECORDS,"
                         + " TOTALRECORDS, PROCESSEDRECORDS, FILESIZE, FILEDATETIME, REJECTEDRECORDS, DUPLICATERECORDS, CREATEDDATE)"
                         + " VALUES (:FIRMNUMBER, :USERID, :TRANSACTIONDATE, :FILETYPE, :FILENAME, :IMPORTMODE, :FILEMODE, :SKIPPEDRECORDS,"
                         + " :TOTALRECORDS, :PROCESSEDRECORDS, :FILESIZE, :FILEDATETIME, :REJECTEDRECORDS, :DUPLICATERECORDS, SYSDATE)";
            try
            {
                using OracleCommand loCommand = new OracleCommand(lcSql, gcConn);
                loCommand.Parameters.Add(new OracleParameter("FIRMNUMBER", gcFirmnumber));
                loCommand.Parameters.Add(new OracleParameter("USERID", gcUserid));
                // Only the date part is stored for TRANSACTIONDATE, while FILEDATETIME below keeps
                // its time.
                loCommand.Parameters.Add(new OracleParameter("TRANSACTIONDATE", tdTransactiondate.Date));
                loCommand.Parameters.Add(new OracleParameter("FILETYPE", tcFiletype));
                loCommand.Parameters.Add(new OracleParameter("FILENAME", tcFilename));
                loCommand.Parameters.Add(new OracleParameter("IMPORTMODE", tcImportmode));
                loCommand.Parameters.Add(new OracleParameter("FILEMODE", tcFilemode));
                loCommand.Parameters.Add(new OracleParameter("SKIPPEDRECORDS", tnSkipped));
                loCommand.Parameters.Add(new OracleParameter("TOTALRECORDS", tnTotalrecords));
                loCommand.Parameters.Add(new OracleParameter("PROCESSEDRECORDS", tnProcessedrecords));
                loCommand.Parameters.Add(new OracleParameter("FILESIZE", tnFilesize));
                loCommand.Parameters.Add(new OracleParameter("FILEDATETIME", tdFiledatetime));
                loCommand.Parameters.Add(new OracleParameter("REJECTEDRECORDS", tnRejected));
                loCommand.Parameters.Add(new OracleParameter("DUPLICATERECORDS", tnDuplicates));
                loCommand.ExecuteNonQuery();
                // "OK" comes back only as the return value; gcErrormessage is not touched on
                // success.
                return "OK";
            }
            catch (Exception ex)
            {
                gcErrormessage = "Unable to record the file " + tcFilename + " : " + ex.Message;
                WriteToErrorLog("Ldcommon-setUserImportFilesstat", ex.StackTrace, gcErrormessage, gcFirmnumber, gcUserid, lcSql);
                // The caller gets the same text that is now in gcErrormessage and in the log
                // entry.
                return gcErrormessage;
            }
        }
    }
}
