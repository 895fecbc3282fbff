// Stand-in for Oracle.ManagedDataAccess.Client.OracleDataAdapter, not Oracle's code: a DbDataAdapter over
// OracleCommand. Oracle names unquoted result columns in capitals, PostgreSQL in small letters: Fill gives
// the all-lower-case names back in capitals, as Oracle would.
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }
        public OracleDataAdapter(OracleCommand toSelectCommand) { SelectCommand = toSelectCommand; }
        public OracleDataAdapter(string tcSelectCommandText, OracleConnection toConnection)
        {
            SelectCommand = new OracleCommand(tcSelectCommandText, toConnection);
        }

        public new OracleCommand SelectCommand
        {
            get => (OracleCommand)base.SelectCommand;
            set => base.SelectCommand = value;
        }

        protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords, IDbCommand command, CommandBehavior behavior)
        {
            int lnRows = base.Fill(dataTables, startRecord, maxRecords, command, behavior);
            foreach (DataTable loTable in dataTables)
                Capitalise(loTable);
            return lnRows;
        }

        protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable, IDbCommand command, CommandBehavior behavior)
        {
            int lnRows = base.Fill(dataSet, startRecord, maxRecords, srcTable, command, behavior);
            foreach (DataTable loTable in dataSet.Tables)
                Capitalise(loTable);
            return lnRows;
        }

        /// <summary>
        /// Any all-lower-case name is capitalised, even one quoted in the SQL: a column aliased
        /// "abc" comes back as ABC here, while Oracle keeps it as abc.
        /// </summary>
        private static void Capitalise(DataTable toTable)
        {
            foreach (DataColumn loColumn in toTable.Columns)
                if (loColumn.ColumnName == loColumn.ColumnName.ToLowerInvariant())
                    loColumn.ColumnName = loColumn.ColumnName.ToUpperInvariant();
        }
    }
}
