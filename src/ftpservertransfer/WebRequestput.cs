using System;

namespace ftpservertransfer
{
    public static class WebRequestput
    {
        public static void Serverfileupload(string tcServer, string tcSourcefile, string tcTargetfile, Ldcommon.ldclasslibrary loLdcommon)
        {
            throw new NotImplementedException("Serverfileupload: issue 6");
        }
    }
}
