// Stand-in for Oracle.ManagedDataAccess.Client.OracleCommand, not Oracle's code: the members genericfunctions
// calls, run as NpgsqlCommands after OracleSql.Translate. Oracle's binds (:name, positional unless BindByName)
// become $n parameters; ArrayBindCount runs the statement once for each element of the array values.
// As Oracle, BindByName refuses a bound parameter that the statement does not name (ORA-01036).
// An anonymous block runs as a DO block, with the values of its binds written in (OracleSql.Inline).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection moParameters = new OracleParameterCollection();

        public OracleCommand() { }
        public OracleCommand(string tcCommandText) { CommandText = tcCommandText; }
        public OracleCommand(string tcCommandText, OracleConnection toConnection) { CommandText = tcCommandText; Connection = toConnection; }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 0;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }

        public new OracleConnection Connection { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        public new OracleTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }
        public new OracleParameterCollection Parameters => moParameters;
        protected override DbParameterCollection DbParameterCollection => moParameters;

        /// <summary>
        /// Does nothing in this stub, whereas ODP.NET's Cancel asks the server to stop the command
        /// running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        public new OracleParameter CreateParameter() => new OracleParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        public override int ExecuteNonQuery()
        {
            Statement loStatement = Plan();
            if (ArrayBindCount <= 0)
                return Run(loStatement, -1, c => c.ExecuteNonQuery());
            int lnRows = 0;
            for (int lnRow = 0; lnRow < ArrayBindCount; lnRow++)
                lnRows += Math.Max(0, Run(loStatement, lnRow, c => c.ExecuteNonQuery()));
            return lnRows;
        }

        public override object ExecuteScalar() => Run(Plan(), -1, c => c.ExecuteScalar());

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(Plan(), -1, c => c.ExecuteReader(behavior));

        // The translated statement and the parameters its $n take, worked out once for every array row.
        private sealed class Statement
        {
            public string Sql;
            public bool Block;
            public List<OracleParameter> Inputs;
        }

        /// <summary>
        /// Only the values go to PostgreSQL, and nothing is copied back into the OracleParameters
        /// afterwards. An Output or ReturnValue parameter therefore keeps its old Value, unlike in
        /// ODP.NET, which fills it after the call.
        /// </summary>
        private T Run<T>(Statement toStatement, int tnArrayRow, Func<NpgsqlCommand, T> toExecute)
        {
            using var loCommand = new NpgsqlCommand(toStatement.Sql) { Connection = Connection?.Inner, Transaction = Transaction?.Inner, CommandTimeout = CommandTimeout };
            foreach (OracleParameter loParam in toStatement.Inputs)
                loCommand.Parameters.Add(ToNpgsql(loParam, tnArrayRow));
            if (toStatement.Block)
            {
                loCommand.CommandText = OracleSql.Inline(toStatement.Sql, n => Literal(loCommand.Parameters[n - 1].Value));
                loCommand.Parameters.Clear();
            }
            try { return toExecute(loCommand); }
            catch (NpgsqlException ex) { throw new OracleException(ex); }
        }

        private Statement Plan()
        {
            List<string> laBinds;
            string lcSql = OracleSql.Translate(CommandText, out laBinds);
            IReadOnlyList<OracleParameter> laParams = moParameters.Items;
            var laInputs = new List<OracleParameter>();
            if (CommandType == CommandType.StoredProcedure)
            {
                var laPlaces = new List<string>();
                foreach (OracleParameter loParam in laParams) { laInputs.Add(loParam); laPlaces.Add("$" + laInputs.Count); }
                lcSql = "CALL " + lcSql.Trim() + "(" + string.Join(", ", laPlaces) + ")";
            }
            else if (!BindByName && laParams.Count == laBinds.Count)
                laInputs.AddRange(laParams);                      // Oracle's default: bound by position
            else
            {
                // Also reached when BindByName is false but the number of parameters differs from
                // the number of placeholders. This stub then matches them by name, whereas ODP.NET
                // binds by position whenever BindByName is false.
                var laSeen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                var laPositions = new List<int>();
                foreach (string lcBind in laBinds)
                {
                    if (!laSeen.TryGetValue(lcBind, out int lnIndex))
                    {
                        int lnParam = moParameters.IndexOf(lcBind);
                        if (lnParam < 0)
                            throw new OracleException(new NpgsqlException("ORA-01008: not all variables bound: " + lcBind));
                        laInputs.Add(laParams[lnParam]);
                        lnIndex = laInputs.Count;
                        laSeen[lcBind] = lnIndex;
                    }
                    laPositions.Add(lnIndex);
                }
                foreach (OracleParameter loParam in laParams)
                    if (BindByName && !laSeen.ContainsKey(loParam.ParameterName.TrimStart(':')))
                        throw new OracleException(new NpgsqlException("ORA-01036: illegal variable name/number: " + loParam.ParameterName));
                lcSql = OracleSql.Renumber(lcSql, laPositions);
            }
            return new Statement { Sql = lcSql, Block = OracleSql.IsBlock(CommandText), Inputs = laInputs };
        }

        // a bound value as a PostgreSQL literal, for a DO block
        private static string Literal(object toValue)
        {
            if (toValue == null || toValue == DBNull.Value)
                return "NULL";
            if (toValue is DateTime ldValue)
                return "TIMESTAMP '" + ldValue.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture) + "'";
            if (toValue is string lcValue)
                return "'" + lcValue.Replace("'", "''") + "'";
            return Convert.ToString(toValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static NpgsqlParameter ToNpgsql(OracleParameter toParam, int tnArrayRow)
        {
            object loValue = toParam.Value;
            if (tnArrayRow >= 0 && loValue is Array laValues && !(loValue is byte[]))
                loValue = laValues.GetValue(tnArrayRow);
            if (loValue == null || loValue == DBNull.Value)
                return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown };
            if (loValue is string lcValue)
            {
                // Oracle converts a character bind to the type the statement needs: let PostgreSQL infer it too
                if (toParam.TypeSet && toParam.OracleDbType == OracleDbType.Date && DateTime.TryParse(lcValue, out DateTime ldValue))
                    return new NpgsqlParameter { Value = ldValue, NpgsqlDbType = NpgsqlDbType.Timestamp };
                return new NpgsqlParameter { Value = lcValue, NpgsqlDbType = NpgsqlDbType.Unknown };
            }
            if (loValue is DateTime ldDate)
                return new NpgsqlParameter { Value = DateTime.SpecifyKind(ldDate, DateTimeKind.Unspecified), NpgsqlDbType = NpgsqlDbType.Timestamp };
            if (toParam.TypeSet && (toParam.OracleDbType == OracleDbType.Char || toParam.OracleDbType == OracleDbType.NChar || toParam.OracleDbType == OracleDbType.Varchar2))
                return new NpgsqlParameter { Value = Convert.ToString(loValue, System.Globalization.CultureInfo.InvariantCulture), NpgsqlDbType = NpgsqlDbType.Unknown };
            return new NpgsqlParameter { Value = loValue };
        }
    }
}
