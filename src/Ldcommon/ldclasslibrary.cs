using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    // The caller's session: the open connection, the login (firm, user, branch, financial year),
    // the branch-access filters and the messages that the jobs hand back.
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;

        public string gcErrormessage = string.Empty;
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

        public void WriteToErrorLog(string tcModule, string tcStackTrace, string tcMessage, string tcFirmnumber, string tcUser, string tcSql)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ErrorLogFile));
                File.AppendAllText(ErrorLogFile,
                    DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " | " + tcModule + " | firm " + tcFirmnumber + " | " + tcUser + Environment.NewLine
                    + tcMessage + Environment.NewLine + tcStackTrace + Environment.NewLine + tcSql + Environment.NewLine
                    + new string('-', 80) + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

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
            if (tdStartdate.Date > tdEnddate.Date)
            {
                gcErrormessage = "From date should not be greater than To date";
                return 0;
            }
            if (tdStartdate.Date < tdYearstartdt.Date)
            {
                gcErrormessage = "From date should not be before the year start date " + tdYearstartdt.ToString("dd-MMM-yyyy");
                return 0;
            }
            if (tdStartdate.Date < tdLoginyearstart.Date || tdEnddate.Date >= tdLoginyearstart.Date.AddYears(1))
            {
                gcErrormessage = "Dates should be within the financial year " + tdLoginyearstart.ToString("dd-MMM-yyyy") + " to " + tdLoginyearstart.AddYears(1).AddDays(-1).ToString("dd-MMM-yyyy");
                return 0;
            }
            return 1;
        }
    
        public string getStockexchangecode(string tcExchangeoperation)
        {
            throw new NotImplementedException("getStockexchangecode: issue 5");
        }

        public string setUserImportFilesstat(DateTime tdTransactiondate, string tcFiletype, string tcFilename, string tcImportmode, string tcFilemode,
                                             int tnSkipped, long tnTotalrecords, long tnProcessedrecords, long tnFilesize, DateTime tdFiledatetime,
                                             int tnRejected, int tnDuplicates)
        {
            throw new NotImplementedException("setUserImportFilesstat: issue 6");
        }
    }
}
