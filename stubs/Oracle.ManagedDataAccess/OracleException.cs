// Stand-in for Oracle.ManagedDataAccess.Client.OracleException, not Oracle's code: wraps the Npgsql error.
using System;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        /// <summary>
        /// Unlike Oracle's, Number here never gives an ORA- number.
        /// </summary>
        internal OracleException(NpgsqlException toInner) : base(toInner.Message, toInner) { }

        // the PostgreSQL SQLSTATE stands where Oracle gives its ORA- number
        public int Number => (InnerException as PostgresException)?.SqlState is string lcState && int.TryParse(lcState, out int lnState) ? lnState : ErrorCode;
    }
}
