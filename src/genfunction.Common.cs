using System.Collections.Generic;
using System.Text;
using Oracle.ManagedDataAccess.Client;
using EmbeddedAssets;

namespace genericfunctions
{
    public partial class genfunction : BLL.BllDisposable
    {
        public genfunction()
        {
        }

        // The SQL texts of the given StringTable ids, in their order.
        private static string ConcatStringTableParts(params int[] anPartIds)
        {
            StringBuilder loParts = new StringBuilder();
            foreach (int lnPartId in anPartIds)
            {
                loParts.Append(StringTable.GetString(lnPartId));
            }
            return loParts.ToString();
        }

        // A value written into an SQL text literal, its quotes doubled.
        private static string EscapeSqlText(string tcValue)
        {
            // Doubling keeps the value inside a single literal, so it's becomes it''s. Null stays
            // null.
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        // A caller's comma list as a list of binds (":<prefix>0,:<prefix>1,…"), each value, unquoted and trimmed, a parameter of toParameters.
        private static string BuildInList(string tcFilter, string tcPrefix, List<OracleParameter> toParameters)
        {
            var loNames = new List<string>();
            foreach (string lcItem in (tcFilter ?? string.Empty).Split(','))
            {
                string lcValue = lcItem.Replace("'", string.Empty).Trim();
                if (lcValue == string.Empty)
                {
                    continue;
                }
                // Names count only the kept items, so blanks leave no gaps: "a,,b" with prefix p
                // gives ":p0,:p1" and two parameters.
                string lcName = tcPrefix + loNames.Count;
                loNames.Add(":" + lcName);
                toParameters.Add(new OracleParameter(lcName, lcValue));
            }
            return string.Join(",", loNames);
        }

        // A caller's comma list as binds joined by tcSeparator (e.g. " OR A.BRANCH_NUM = "), each value a parameter of toParameters.
        private static string BindFilterlist(string tcList, string tcName, string tcSeparator, List<OracleParameter> toParameters)
        {
            // Items are neither trimmed nor skipped when blank, and a null tcList throws. "10,20"
            // with name branch gives ":branch0", the separator, then ":branch1". Names restart at
            // 0 on each call, so one parameter list cannot take two calls with the same tcName.
            string[] laBinds = tcList.Split(',');
            for (int lnI = 0; lnI <= laBinds.Length - 1; lnI++)
            {
                toParameters.Add(new OracleParameter(tcName + lnI, laBinds[lnI]));
                laBinds[lnI] = ":" + tcName + lnI;
            }
            return string.Join(tcSeparator, laBinds);
        }
    }
}
