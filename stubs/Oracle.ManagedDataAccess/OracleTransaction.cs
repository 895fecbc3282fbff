// Stand-in for Oracle.ManagedDataAccess.Client.OracleTransaction, not Oracle's code: an NpgsqlTransaction.
// As in ODP.NET, Connection is null once the transaction is no longer valid (committed, rolled back, or its
// connection closed), which is how callers tell whether a Rollback is still due.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection moConnection;
        internal readonly NpgsqlTransaction Inner;

        internal OracleTransaction(OracleConnection toConnection, NpgsqlTransaction toInner)
        {
            moConnection = toConnection;
            Inner = toInner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        private bool mlEnded;
        public new OracleConnection Connection => mlEnded || moConnection.State != ConnectionState.Open ? null : moConnection;
        protected override DbConnection DbConnection => Connection;
        public override void Commit() { Inner.Commit(); mlEnded = true; }
        public override void Rollback() { Inner.Rollback(); mlEnded = true; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
