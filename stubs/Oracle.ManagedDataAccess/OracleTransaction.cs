// Stand-in for Oracle.ManagedDataAccess.Client.OracleTransaction, not Oracle's code: an NpgsqlTransaction.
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
        protected override DbConnection DbConnection => moConnection;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
