using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;

namespace Mobile_Socket.Tests
{
    /// <summary>
    /// Creates a fresh Firebird database from src/Database/schema.sql for one test. Connection
    /// settings come from the environment that scripts/test.sh sets (FB_HOST, FB_USER,
    /// FB_PASSWORD, FB_DIR).
    /// </summary>
    public static class TestDb
    {
        static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        public static string Create()
        {
            var file = Path.Combine(Env("FB_DIR", "/var/lib/firebird/3.0/data"), "test_" + Guid.NewGuid().ToString("N") + ".fdb");
            var cs = new FbConnectionStringBuilder
            {
                DataSource = Env("FB_HOST", "localhost"),
                Database = file,
                UserID = Env("FB_USER", "SYSDBA"),
                Password = Env("FB_PASSWORD", ""),
                Charset = "UTF8",
            }.ToString();
            FbConnection.CreateDatabase(cs, 16384, true, false);
            var script = new FbScript(File.ReadAllText(SchemaPath()));
            script.Parse();
            using (var con = new FbConnection(cs))
            {
                var batch = new FbBatchExecution(con);
                batch.AppendSqlStatements(script);
                batch.Execute();
            }
            return cs;
        }

        static string SchemaPath()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "Database", "schema.sql")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "src", "Database", "schema.sql");
        }

        /// <summary>Runs one statement with parameters @p0, @p1 … on the database.</summary>
        public static void Exec(string cs, string sql, params object[] values) => Scalar(cs, sql, values);

        /// <summary>Inserts a row with a new Oid and the given column/value pairs; returns the Oid.</summary>
        public static string Insert(string cs, string table, params object[] kv)
        {
            var cols = new List<string> { "\"Oid\"" }; var vals = new List<object> { Guid.NewGuid().ToString() };
            for (int i = 0; i < kv.Length; i += 2) { cols.Add("\"" + kv[i] + "\""); vals.Add(kv[i + 1]); }
            Exec(cs, "insert into \"" + table + "\" (" + string.Join(",", cols) + ") values ("
                + string.Join(",", cols.Select((c, i) => "@p" + i)) + ")", vals.ToArray());
            return (string)vals[0];
        }

        /// <summary>Reads the first column of the first row, or null.</summary>
        public static object Scalar(string cs, string sql, params object[] values)
        {
            using (var con = new FbConnection(cs))
            {
                con.Open();
                using (var cmd = new FbCommand(sql, con))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    var v = cmd.ExecuteScalar();
                    return v == DBNull.Value ? null : v;
                }
            }
        }
    }
}
