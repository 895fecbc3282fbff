// Part of the Oracle.ManagedDataAccess stand-in, not Oracle's code: turns the Oracle SQL that genericfunctions
// sends into SQL that PostgreSQL with orafce runs. General rules only, applied outside quotes and comments:
//   :name binds            -> $n (OracleCommand chooses which parameter each $n takes)
//   bare SYSDATE           -> sysdate()             (orafce's function)
//   seq.NEXTVAL / CURRVAL  -> nextval('seq') / currval('seq')
//   DECODE(e, s1, r1, ..., d) -> CASE (orafce's decode takes few arguments and one type only)
//   MINUS                  -> EXCEPT
//   DELETE table WHERE ... -> DELETE FROM table WHERE ... (Oracle's FROM is optional, PostgreSQL's is not)
//   column = 123           -> column = '123'  (Oracle converts between a character column and a number;
//                             PostgreSQL takes the quoted literal as the column's type)
//   a, b WHERE a.x = b.x(+) -> a LEFT JOIN b ON a.x = b.x   (Oracle's outer-join marker)
//   FROM (SELECT ...) WHERE -> FROM (SELECT ...) sq_n WHERE (PostgreSQL 15 wants an alias on a subquery)
//   INSERT INTO t alias (  -> INSERT INTO t AS alias (   (PostgreSQL wants AS before an INSERT's alias)
//   DECLARE/BEGIN ... END; -> DO block with the bound values written in as literals (IsBlock, Inline; PostgreSQL's DO takes no binds)
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Rewrites Oracle SQL text into PostgreSQL text in one pass of Translate. Mask first swaps
    /// every quoted string and comment for a numbered marker, so the regex rules that follow see
    /// only bare SQL, and Unmask puts them back at the end. DECODE calls are expanded one at a
    /// time, leftmost first, until none is left or one can't be parsed, and each (+) becomes a
    /// single marker character. Blocks then handles every parenthesised part before its own level,
    /// which SplitSet cuts at set operators so that Block rewrites each SELECT's FROM list and
    /// WHERE apart. Binds are numbered only after this, since Block can move conditions from WHERE
    /// into ON, so $1, $2 follow the final text and taBinds lists their names in that order, a
    /// repeated name once per use. Inline and Renumber mask again, so a $n inside quotes is left
    /// alone.
    /// </summary>
    internal static class OracleSql
    {
        private const char Open = '\u0001', Close = '\u0002', Plus = '\u0003';
        private static readonly Regex moSysdate = new Regex(@"\bsysdate\b(?!\s*\()", RegexOptions.IgnoreCase);
        private static readonly Regex moSequence = new Regex(@"\b([A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?)\.(nextval|currval)\b", RegexOptions.IgnoreCase);
        private static readonly Regex moBind = new Regex(@"(?<![:\w]):([A-Za-z_][\w$#]*|\d+)(?!=)");
        private static readonly Regex moPlace = new Regex(@"\$(\d+)");
        private static readonly Regex moInsertAlias = new Regex(@"\b(INSERT\s+INTO\s+[\w$#.]+\s+)(?!(?:VALUES|SELECT|WITH|DEFAULT|AS|OVERRIDING)\b)([A-Za-z_][\w$#]*)(?=\s*(?:\(|VALUES\b|SELECT\b))", RegexOptions.IgnoreCase);
        private static readonly Regex moMinus = new Regex(@"\bMINUS\b", RegexOptions.IgnoreCase);
        private static readonly Regex moDeleteFrom = new Regex(@"^(\s*DELETE)\s+(?!FROM\b)(?=[A-Za-z_])", RegexOptions.IgnoreCase);
        private static readonly Regex moColumnNumber = new Regex(@"(?<=(?<![\w$#.])[A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?\s*)=(\s*)(\d+)(?![\w.$#])");
        private static readonly Regex moDecode = new Regex(@"\bdecode\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex moOuterMark = new Regex(@"\(\s*\+\s*\)");
        private static readonly Regex moClauseEnd = new Regex(@"^(GROUP\s+BY|ORDER\s+BY|HAVING|UNION|INTERSECT|EXCEPT|MINUS|CONNECT\s+BY|START\s+WITH|FOR\s+UPDATE)\b", RegexOptions.IgnoreCase);
        private static readonly Regex moSetOperator = new Regex(@"^(UNION(\s+ALL)?|INTERSECT|EXCEPT|MINUS)\b", RegexOptions.IgnoreCase);
        private static readonly Regex moFromEnd = new Regex(@"^(WHERE|GROUP\s+BY|ORDER\s+BY|HAVING|UNION|INTERSECT|EXCEPT|MINUS|CONNECT\s+BY|START\s+WITH|FOR\s+UPDATE|LEFT|RIGHT|INNER|FULL|CROSS|JOIN|ON)\b", RegexOptions.IgnoreCase);

        // Quoted text and comments are set aside as Open+index+Close while the rules run on the rest.
        private static string Mask(string tcSql, List<string> taHidden)
        {
            var loOut = new StringBuilder();
            int i = 0;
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
                if (lnEnd < 0) { loOut.Append(lc); i++; continue; }
                taHidden.Add(tcSql.Substring(i, lnEnd - i));
                loOut.Append(Open).Append(taHidden.Count - 1).Append(Close);
                i = lnEnd;
            }
            return loOut.ToString();
        }

        private static string Unmask(string tcSql, List<string> taHidden)
            => Regex.Replace(tcSql, Open + @"(\d+)" + Close, m => taHidden[int.Parse(m.Groups[1].Value)]);

        public static string Translate(string tcSql, out List<string> taBinds)
        {
            var laHidden = new List<string>();
            string lcSql = Mask(tcSql.TrimEnd().TrimEnd(';'), laHidden);
            lcSql = moSysdate.Replace(lcSql, "sysdate()");
            lcSql = moSequence.Replace(lcSql, m => m.Groups[2].Value.ToLowerInvariant() + "('" + m.Groups[1].Value + "')");
            lcSql = moMinus.Replace(lcSql, "EXCEPT");
            lcSql = moDeleteFrom.Replace(lcSql, "$1 FROM ");
            lcSql = moColumnNumber.Replace(lcSql, "=$1'$2'");
            lcSql = moInsertAlias.Replace(lcSql, "$1AS $2");
            lcSql = Decode(lcSql);
            int lnAlias = 0;
            lcSql = Blocks(moOuterMark.Replace(lcSql, Plus.ToString()), ref lnAlias);
            var laBinds = new List<string>();
            lcSql = moBind.Replace(lcSql, m => { laBinds.Add(m.Groups[1].Value); return "$" + laBinds.Count; });
            taBinds = laBinds;
            return Unmask(lcSql, laHidden);
        }

        // An anonymous PL/SQL block: DECLARE or BEGIN ... END;
        public static bool IsBlock(string tcSql) => Regex.IsMatch(tcSql, @"^\s*(DECLARE|BEGIN)\b", RegexOptions.IgnoreCase);

        // The translated block as a PostgreSQL DO statement, each $n (outside quotes) replaced by toLiteral(n)
        public static string Inline(string tcSql, System.Func<int, string> toLiteral)
        {
            var laHidden = new List<string>();
            string lcSql = moPlace.Replace(Mask(tcSql, laHidden), m => toLiteral(int.Parse(m.Groups[1].Value)));
            return "DO $gf$ " + Unmask(lcSql, laHidden) + "; $gf$";
        }

        // $k (the k-th bind as written) -> $n, where n = taPositions[k-1]
        public static string Renumber(string tcSql, List<int> taPositions)
        {
            var laHidden = new List<string>();
            string lcSql = moPlace.Replace(Mask(tcSql, laHidden), m => "$" + taPositions[int.Parse(m.Groups[1].Value) - 1]);
            return Unmask(lcSql, laHidden);
        }

        // index of the parenthesis closing the one at tnOpen
        private static int Match(string tcSql, int tnOpen)
        {
            int lnDepth = 0;
            for (int i = tnOpen; i < tcSql.Length; i++)
            {
                if (tcSql[i] == '(') lnDepth++;
                else if (tcSql[i] == ')' && --lnDepth == 0) return i;
            }
            return -1;
        }

        // the pieces of tcSql split at tcSeparator where no parenthesis is open
        private static List<string> SplitTop(string tcSql, Regex toSeparator)
        {
            var laParts = new List<string>();
            int lnDepth = 0, lnStart = 0;
            for (int i = 0; i < tcSql.Length; i++)
            {
                if (tcSql[i] == '(') lnDepth++;
                else if (tcSql[i] == ')') lnDepth--;
                else if (lnDepth == 0 && (i == 0 || !char.IsLetter(tcSql[i]) || !char.IsLetterOrDigit(tcSql[i - 1]) && tcSql[i - 1] != '_'))
                {
                    Match loMatch = toSeparator.Match(tcSql.Substring(i));
                    if (loMatch.Success && loMatch.Index == 0)
                    {
                        laParts.Add(tcSql.Substring(lnStart, i - lnStart));
                        i += loMatch.Length - 1;
                        lnStart = i + 1;
                    }
                }
            }
            laParts.Add(tcSql.Substring(lnStart));
            return laParts;
        }

        private static string Decode(string tcSql)
        {
            Match loMatch;
            while ((loMatch = moDecode.Match(tcSql)).Success)
            {
                int lnOpen = loMatch.Index + loMatch.Length - 1, lnClose = Match(tcSql, lnOpen);
                if (lnClose < 0) break;
                List<string> laArgs = SplitTop(tcSql.Substring(lnOpen + 1, lnClose - lnOpen - 1), new Regex("^,"));
                if (laArgs.Count < 3) break;
                string lcExpr = laArgs[0].Trim();
                var loCase = new StringBuilder("(CASE");
                int k = 1;
                for (; k + 1 < laArgs.Count; k += 2)
                {
                    string lcSearch = laArgs[k].Trim();
                    loCase.Append(lcSearch.Equals("NULL", System.StringComparison.OrdinalIgnoreCase)
                        ? " WHEN (" + lcExpr + ") IS NULL"
                        : " WHEN (" + lcExpr + ") = (" + lcSearch + ")");
                    loCase.Append(" THEN ").Append(laArgs[k + 1].Trim());
                }
                if (k < laArgs.Count) loCase.Append(" ELSE ").Append(laArgs[k].Trim());
                loCase.Append(" END)");
                tcSql = tcSql.Substring(0, loMatch.Index) + loCase + tcSql.Substring(lnClose + 1);
            }
            return tcSql;
        }

        // Rewrites each query block, innermost first: outer-join markers and subqueries without an alias.
        private static string Blocks(string tcSql, ref int tnAlias)
        {
            var loOut = new StringBuilder();
            int lnFrom = 0;
            for (int i = 0; i < tcSql.Length; i++)
            {
                if (tcSql[i] != '(') continue;
                int lnClose = Match(tcSql, i);
                if (lnClose < 0) break;
                loOut.Append(tcSql, lnFrom, i + 1 - lnFrom).Append(Blocks(tcSql.Substring(i + 1, lnClose - i - 1), ref tnAlias)).Append(')');
                lnFrom = i = lnClose;
                lnFrom++;
            }
            loOut.Append(tcSql.Substring(lnFrom));
            var loLevel = new StringBuilder();
            foreach (string lcPart in SplitSet(loOut.ToString()))
                loLevel.Append(moSetOperator.IsMatch(lcPart.TrimStart()) ? lcPart : Block(lcPart, ref tnAlias));
            return loLevel.ToString();
        }

        // a level split into its SELECTs and the set operators between them
        private static IEnumerable<string> SplitSet(string tcSql)
        {
            int lnDepth = 0, lnStart = 0;
            for (int i = 0; i < tcSql.Length; i++)
            {
                if (tcSql[i] == '(') lnDepth++;
                else if (tcSql[i] == ')') lnDepth--;
                else if (lnDepth == 0 && (i == 0 || !char.IsLetterOrDigit(tcSql[i - 1])))
                {
                    Match loMatch = moSetOperator.Match(tcSql.Substring(i));
                    if (loMatch.Success)
                    {
                        yield return tcSql.Substring(lnStart, i - lnStart);
                        yield return loMatch.Value + " ";
                        i += loMatch.Length - 1;
                        lnStart = i + 1;
                    }
                }
            }
            yield return tcSql.Substring(lnStart);
        }

        private static int FindTop(string tcSql, Regex toWord, int tnStart)
        {
            int lnDepth = 0;
            for (int i = 0; i < tcSql.Length; i++)
            {
                if (tcSql[i] == '(') lnDepth++;
                else if (tcSql[i] == ')') lnDepth--;
                else if (i >= tnStart && lnDepth == 0 && (i == 0 || !char.IsLetterOrDigit(tcSql[i - 1]) && tcSql[i - 1] != '_' && tcSql[i - 1] != '.')
                         && toWord.Match(tcSql.Substring(i)).Success)
                    return i;
            }
            return -1;
        }

        private static string Block(string tcSql, ref int tnAlias)
        {
            int lnFrom = FindTop(tcSql, new Regex(@"^FROM\b", RegexOptions.IgnoreCase), 0);
            if (lnFrom < 0) return tcSql;
            int lnFromEnd = FindTop(tcSql, moFromEnd, lnFrom + 4);
            if (lnFromEnd < 0) lnFromEnd = tcSql.Length;
            string lcFrom = tcSql.Substring(lnFrom + 4, lnFromEnd - lnFrom - 4);
            List<string> laItems = SplitTop(lcFrom, new Regex("^,"));
            // subqueries in FROM get an alias where they have none
            for (int k = 0; k < laItems.Count; k++)
            {
                string lcItem = laItems[k].TrimEnd();
                if (Regex.IsMatch(lcItem.TrimStart(), @"^\(\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase) && lcItem.EndsWith(")"))
                    laItems[k] = laItems[k].TrimEnd() + " sq_" + (++tnAlias) + " ";
            }
            string lcRest = tcSql.Substring(lnFromEnd);
            string lcHead = tcSql.Substring(0, lnFrom + 4);
            if (!lcRest.TrimStart().StartsWith("WHERE", System.StringComparison.OrdinalIgnoreCase) || lcRest.IndexOf(Plus) < 0)
                return lcHead + string.Join(",", laItems) + lcRest;

            // outer-join markers in this block's WHERE: the marked table is the optional side
            lcRest = lcRest.TrimStart().Substring(5);
            int lnWhereEnd = FindTop(lcRest, moClauseEnd, 0);
            if (lnWhereEnd < 0) lnWhereEnd = lcRest.Length;
            string lcWhere = lcRest.Substring(0, lnWhereEnd), lcTail = lcRest.Substring(lnWhereEnd);
            List<string> laConds = SplitTop(lcWhere, new Regex(@"^AND\b", RegexOptions.IgnoreCase));
            if (SplitTop(lcWhere, new Regex(@"^OR\b", RegexOptions.IgnoreCase)).Count > 1)
                return lcHead + string.Join(",", laItems) + " WHERE " + lcRest.Replace(Plus.ToString(), "");
            var laAlias = laItems.Select(p => Regex.Match(p.Trim(), @"([\w$#]+)$").Groups[1].Value).ToList();
            var laOptional = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);
            var laPlain = new List<string>();
            foreach (string lcCond in laConds)
            {
                Match loMarked = Regex.Match(lcCond, @"([\w$#]+)\.[\w$#]+\s*" + Plus);
                if (!loMarked.Success) { laPlain.Add(lcCond.Trim()); continue; }
                string lcOptional = loMarked.Groups[1].Value;
                if (!laOptional.ContainsKey(lcOptional)) laOptional[lcOptional] = new List<string>();
                laOptional[lcOptional].Add(lcCond.Replace(Plus.ToString(), "").Trim());
            }
            var laOrder = new List<int>();
            for (int k = 0; k < laItems.Count; k++)
                if (!laOptional.ContainsKey(laAlias[k])) laOrder.Add(k);
            var laPending = Enumerable.Range(0, laItems.Count).Where(k => laOptional.ContainsKey(laAlias[k])).ToList();
            while (laPending.Count > 0)
            {
                // next, an optional table whose join conditions name only tables already placed
                int lnNext = laPending.FirstOrDefault(k => Regex.Matches(string.Join(" ", laOptional[laAlias[k]]), @"([\w$#]+)\.[\w$#]+")
                    .Select(m => laAlias.FindIndex(a => a.Equals(m.Groups[1].Value, System.StringComparison.OrdinalIgnoreCase)))
                    .All(j => j < 0 || j == k || laOrder.Contains(j)), laPending[0]);
                laOrder.Add(lnNext);
                laPending.Remove(lnNext);
            }
            var loFrom = new StringBuilder(" ");
            for (int n = 0; n < laOrder.Count; n++)
            {
                int k = laOrder[n];
                string lcItem = laItems[k].Trim();
                if (laOptional.TryGetValue(laAlias[k], out List<string> laOn))
                    loFrom.Append(" LEFT JOIN ").Append(lcItem).Append(" ON ").Append(string.Join(" AND ", laOn));
                else
                    loFrom.Append(n == 0 ? "" : " CROSS JOIN ").Append(lcItem);
            }
            return lcHead + loFrom + " " + (laPlain.Count > 0 ? "WHERE " + string.Join(" AND ", laPlain) + " " : "") + lcTail;
        }
    }
}
