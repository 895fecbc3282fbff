using System;
using System.IO;

namespace ftpservertransfer
{
    public static class WebRequestput
    {
        // Puts tcSourcefile, as tcTargetfile, in the folder where the database's procedures read their files:
        // the session's gcOracledmpdir, a folder on this machine (the database server; tcServer "" is that server).
        // Sets gcErrormessage to a text starting "In" on success, as the callers test, else to the error.
        public static void Serverfileupload(string tcServer, string tcSourcefile, string tcTargetfile, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcTarget = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(loLdcommon.gcOracledmpdir))
                {
                    loLdcommon.gcErrormessage = "Server folder for the files (gcOracledmpdir) is not set";
                    return;
                }
                if (!File.Exists(tcSourcefile))
                {
                    loLdcommon.gcErrormessage = "File " + tcSourcefile + " to upload does not exist";
                    return;
                }
                Directory.CreateDirectory(loLdcommon.gcOracledmpdir.Trim());
                lcTarget = Path.Combine(loLdcommon.gcOracledmpdir.Trim(), Path.GetFileName(tcTargetfile));
                File.Copy(tcSourcefile, lcTarget, true);
                loLdcommon.gcErrormessage = "Info: file " + tcSourcefile + " uploaded to " + (string.IsNullOrWhiteSpace(tcServer) ? "the database server" : tcServer) + " as " + lcTarget;
            }
            catch (Exception ex)
            {
                loLdcommon.gcErrormessage = "Unable to upload the file " + tcSourcefile + " to " + lcTarget + " : " + ex.Message;
                loLdcommon.WriteToErrorLog("ftpservertransfer-Serverfileupload", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, "");
            }
        }
    }
}
