using System.Text.RegularExpressions;

namespace OracleErrortrap
{
    // Turns a database error into the message that the caller shows in gcErrormessage.
    public static class oraerror
    {
        public static void Oraclegenericerror(string tcMessage, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcMessage = (tcMessage ?? string.Empty).Trim();
            Match loCode = Regex.Match(lcMessage, @"ORA-\d+|^\d{5}(?=:)");
            loLdcommon.gcErrormessage = "Database error" + (loCode.Success ? " " + loCode.Value : string.Empty) + ": " + lcMessage;
        }
    }
}
