// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection (ODP.NET), not Oracle's code:
// the members genericfunctions calls, handed on to an NpgsqlConnection (PostgreSQL with orafce).
// The connection string is an Npgsql one (Host=...;Username=...;Password=...;Database=...).
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public OracleConnection() { Inner = new NpgsqlConnection(); }
        public OracleConnection(string connectionString) { Inner = new NpgsqlConnection(connectionString); }

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        /// <summary>
        /// Gives the PostgreSQL server's version, not an Oracle one.
        /// </summary>
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            try
            {
                Inner.Open();
                using var loCommand = new NpgsqlCommand(GlobalTemporaryTables, Inner);
                loCommand.ExecuteNonQuery();
            }
            catch (NpgsqlException ex) { throw new OracleException(ex); }
        }

        // Oracle's global temporary tables, whose rows each session sees alone: db/schema.sql keeps their definitions
        // in the schema global_temporary, and each session gets its own temporary copy of each (found before the
        // schemas of search_path), which the connection's reset (DISCARD ALL) drops when it goes back to the pool.
        private const string GlobalTemporaryTables = "DO $$ DECLARE t name; BEGIN FOR t IN SELECT tablename FROM pg_tables "
            + "WHERE schemaname = 'global_temporary' LOOP EXECUTE format('CREATE TEMP TABLE IF NOT EXISTS %I "
            + "(LIKE global_temporary.%I INCLUDING ALL)', t, t); END LOOP; END $$";
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public new OracleTransaction BeginTransaction() => new OracleTransaction(this, Inner.BeginTransaction());
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new OracleTransaction(this, Inner.BeginTransaction(isolationLevel));

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
