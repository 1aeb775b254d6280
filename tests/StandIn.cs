using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Xunit;

namespace LordaVio.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a new database loaded with sql/schema.sql, on the port of
    /// the program's connection string, and stops it after the tests.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly Process process;

        public StandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string port = new SqlConnectionStringBuilder(AppConfig.connectionString).DataSource.Split(',')[1];
            string db = Path.Combine(Path.GetTempPath(), "lordavio-tests-" + Guid.NewGuid().ToString("N") + ".db");
            ProcessStartInfo info = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --db \"{2}\" --load \"{3}\"",
                Path.Combine(root, "stubs", "sqlserver_standin.py"), port, db, Path.Combine(root, "sql", "schema.sql")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            // The stand-in prints one line once it listens.
            if (process.StandardOutput.ReadLine() == null)
            {
                throw new Exception("the SQL Server stand-in did not start");
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// Writes and reads the rows of a test; values are sent as text, as the program sends them.
    /// </summary>
    static class Db
    {
        private static int lastId;

        /// <summary>A new key, so that each test works on rows of its own.</summary>
        public static string id(string prefix)
        {
            return prefix + (++lastId).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Inserts one row; the arguments alternate column name and value.</summary>
        public static void insert(string table, params object[] columnsAndValues)
        {
            string columns = string.Empty, names = string.Empty;
            object[] values = new object[columnsAndValues.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                columns += (i > 0 ? "," : "") + columnsAndValues[2 * i];
                names += (i > 0 ? "," : "") + "@p" + i;
                values[i] = columnsAndValues[2 * i + 1];
            }
            scalar("INSERT INTO " + table + " (" + columns + ") VALUES (" + names + ")", values);
        }

        /// <summary>Runs one statement with its values bound to @p0, @p1, ... and returns the first value.</summary>
        public static object scalar(string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(AppConfig.connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i] == null ? (object)DBNull.Value : Convert.ToString(values[i], CultureInfo.InvariantCulture));
                }
                object value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public static int count(string table, string where, params object[] values)
        {
            return Convert.ToInt32(scalar("SELECT COUNT(1) FROM " + table + " WHERE " + where, values));
        }
    }
}
