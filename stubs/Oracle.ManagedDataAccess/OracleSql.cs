// Part of the Oracle.ManagedDataAccess stand-in, not Oracle's code: turns the Oracle SQL that genericfunctions
// sends into SQL that PostgreSQL with orafce runs. General rules only, applied outside quotes and comments:
//   :name binds            -> $n (OracleCommand chooses which parameter each $n takes)
//   bare SYSDATE           -> sysdate()             (orafce's function)
//   seq.NEXTVAL / CURRVAL  -> nextval('seq') / currval('seq')
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        private static readonly Regex moSysdate = new Regex(@"\bsysdate\b(?!\s*\()", RegexOptions.IgnoreCase);
        private static readonly Regex moSequence = new Regex(@"\b([A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?)\.(nextval|currval)\b", RegexOptions.IgnoreCase);
        private static readonly Regex moBind = new Regex(@"(?<![:\w]):([A-Za-z_][\w$#]*|\d+)(?!=)");
        private static readonly Regex moPlace = new Regex(@"\$(\d+)");

        // Calls toRewrite on each stretch of text outside '...', "...", -- and /* */ comments.
        private static string OutsideQuotes(string tcSql, System.Func<string, string> toRewrite)
        {
            var loOut = new StringBuilder();
            int lnStart = 0, i = 0;
            while (i < tcSql.Length)
            {
                char lc = tcSql[i];
                int lnEnd = -1;
                if (lc == '\'' || lc == '"')
                {
                    lnEnd = i + 1;
                    while (lnEnd < tcSql.Length && !(tcSql[lnEnd] == lc && (lnEnd + 1 >= tcSql.Length || tcSql[lnEnd + 1] != lc)))
                        lnEnd += tcSql[lnEnd] == lc ? 2 : 1;
                    lnEnd = System.Math.Min(lnEnd + 1, tcSql.Length);
                }
                else if (lc == '-' && i + 1 < tcSql.Length && tcSql[i + 1] == '-')
                {
                    lnEnd = tcSql.IndexOf('\n', i);
                    if (lnEnd < 0) lnEnd = tcSql.Length;
                }
                else if (lc == '/' && i + 1 < tcSql.Length && tcSql[i + 1] == '*')
                {
                    lnEnd = tcSql.IndexOf("*/", i + 2, System.StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd + 2;
                }
                if (lnEnd < 0) { i++; continue; }
                loOut.Append(toRewrite(tcSql.Substring(lnStart, i - lnStart)));
                loOut.Append(tcSql, i, lnEnd - i);
                lnStart = i = lnEnd;
            }
            loOut.Append(toRewrite(tcSql.Substring(lnStart)));
            return loOut.ToString();
        }

        public static string Translate(string tcSql, out List<string> taBinds)
        {
            var laBinds = new List<string>();
            string lcSql = OutsideQuotes(tcSql.TrimEnd().TrimEnd(';'), lcCode =>
            {
                lcCode = moSysdate.Replace(lcCode, "sysdate()");
                lcCode = moSequence.Replace(lcCode, m => m.Groups[2].Value.ToLowerInvariant() + "('" + m.Groups[1].Value + "')");
                return moBind.Replace(lcCode, m => { laBinds.Add(m.Groups[1].Value); return "$" + laBinds.Count; });
            });
            taBinds = laBinds;
            return lcSql;
        }

        // $k (the k-th bind as written) -> $n, where n = taPositions[k-1]
        public static string Renumber(string tcSql, List<int> taPositions)
            => OutsideQuotes(tcSql, lcCode => moPlace.Replace(lcCode, m => "$" + taPositions[int.Parse(m.Groups[1].Value) - 1]));
    }
}
