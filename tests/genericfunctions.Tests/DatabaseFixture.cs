using System;
using System.IO;
using System.Linq;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace genericfunctions.Tests
{
    // A database built from db/schema.sql for the whole test run, and a fresh session (open connection)
    // per call: the jobs close and dispose it. The server comes from the setting GENFUNC_TEST_CONNECTION.
    public sealed class DatabaseFixture : IDisposable
    {
        public const string DefaultConnection = "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=genfunc_test";
        public readonly string ConnectionString;

        /// <summary>
        /// Every run starts from an empty database rebuilt from db/schema.sql; data from an earlier
        /// run is dropped.
        /// </summary>
        public DatabaseFixture()
        {
            var loBuilder = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("GENFUNC_TEST_CONNECTION") ?? DefaultConnection);
            string lcDatabase = loBuilder.Database;
            ConnectionString = loBuilder.ConnectionString;
            // DROP and CREATE DATABASE must run from another database, so the admin connection
            // uses postgres.
            loBuilder.Database = "postgres";
            using (var loAdmin = new NpgsqlConnection(loBuilder.ConnectionString))
            {
                loAdmin.Open();
                // WITH (FORCE) ends other sessions on the test database, so the drop does not fail
                // while they are open. The name is double-quoted, so it is used as written, case
                // included.
                new NpgsqlCommand("DROP DATABASE IF EXISTS \"" + lcDatabase + "\" WITH (FORCE)", loAdmin).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE \"" + lcDatabase + "\"", loAdmin).ExecuteNonQuery();
            }
            Execute(File.ReadAllText(FindRepoFile("db/schema.sql")));
            NpgsqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Walks up from the test binaries' folder to the first ancestor holding tcRelative. Throws
        /// FileNotFoundException if none does.
        /// </summary>
        public static string FindRepoFile(string tcRelative)
        {
            for (var loDir = new DirectoryInfo(AppContext.BaseDirectory); loDir != null; loDir = loDir.Parent)
                if (File.Exists(Path.Combine(loDir.FullName, tcRelative)))
                    return Path.Combine(loDir.FullName, tcRelative);
            throw new FileNotFoundException(tcRelative);
        }

        // Runs SQL (rows a test sets up, or reads back) straight on PostgreSQL.
        public void Execute(string tcSql)
        {
            using var loConn = new NpgsqlConnection(ConnectionString);
            loConn.Open();
            // The oracle schema goes first on the path, so test SQL sees the same unqualified
            // tables and functions as the jobs.
            new NpgsqlCommand("SET search_path = oracle, \"$user\", public, pg_catalog; " + tcSql, loConn).ExecuteNonQuery();
        }

        /// <summary>
        /// Unlike Execute, this sets no search_path, so names resolve on the connection's default
        /// path.
        /// </summary>
        public object Scalar(string tcSql)
        {
            using var loConn = new NpgsqlConnection(ConnectionString);
            loConn.Open();
            return new NpgsqlCommand(tcSql, loConn).ExecuteScalar();
        }

        // A new empty folder for the files a job reads or writes.
        public static string NewFolder()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "gf_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcFolder);
            return lcFolder;
        }

        // An input file with tcText, in a new folder.
        public static string WriteFile(string tcText)
        {
            string lcFile = Path.Combine(NewFolder(), "in.txt");
            File.WriteAllText(lcFile, tcText);
            return lcFile;
        }

        // The session with its connection closed, for the jobs' connection check.
        public static Ldcommon.ldclasslibrary Closed(Ldcommon.ldclasslibrary toSession)
        {
            toSession.gcConn.Close();
            return toSession;
        }

        // A head-office session as the callers fill it; the sub-branch arrays end with an empty entry.
        public Ldcommon.ldclasslibrary Session()
        {
            var loConn = new OracleConnection(ConnectionString);
            loConn.Open();
            return new Ldcommon.ldclasslibrary
            {
                gcConn = loConn,
                gcFirmnumber = "1",
                gcUserid = "ADMIN",
                gcLoginipaddress = "127.0.0.1",
                gcBranchid = "HO",
                gcBranchcode = "HO",
                gcFinancialyear = "2024-2025",
                gnFinancialyear = 2024,
                gaSubbranchcode = new[] { "" },
                gaSubbranchho = new[] { "" },
            };
        }

        // A branch login; with sub-branches, a sub-HO login whose list ends with the empty entry, as the callers fill it.
        public Ldcommon.ldclasslibrary Branch(string tcBranchid, string tcBranchcode, params string[] taSubho)
        {
            var loSession = Session();
            loSession.gcBranchid = tcBranchid;
            loSession.gcBranchcode = tcBranchcode;
            if (taSubho.Length > 0)
            {
                loSession.gnSubho = 1;
                // The trailing empty entry is appended here, so callers pass only branch codes.
                loSession.gaSubbranchho = taSubho.Append("").ToArray();
            }
            return loSession;
        }

        // A job's rows as text, and the same job called under a culture whose month names aren't English.
        public static string Dump(System.Data.DataTable toTable) => toTable == null ? "null"
            : string.Join("|", toTable.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));

        /// <summary>
        /// Runs the job under fr-FR and restores the previous culture even if the job throws. Only
        /// CurrentCulture changes.
        /// </summary>
        public static System.Data.DataTable French(Func<System.Data.DataTable> toJob)
        {
            var loCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Data.DataTable loTable;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                loTable = toJob();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = loCulture;
            }
            return loTable;
        }

        /// <summary>
        /// Nothing to release; the next run's constructor drops the database.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// Classes in the "db" collection share this one fixture, and xUnit runs them one at a time.
    /// The table wipes at the start of each test rely on that.
    /// </summary>
    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}
