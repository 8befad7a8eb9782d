using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// Opens the sessions database file in a folder, applies the embedded schema, and runs the
    /// stores' statements with their values bound as parameters.
    /// </summary>
    public static class SessionDatabase
    {
        public const string FileName = "Sessions.db";

        /// <summary>
        /// Creates the folder and the file when missing and applies Schema.sql; the result hands
        /// out a fresh connection per call under its read/write lock.
        /// </summary>
        public static MethodSite Open(string folder)
        {
            Directory.CreateDirectory(folder);
            var builder = new SqliteConnectionStringBuilder { DataSource = Path.Combine(folder, FileName) };
            var db = new MethodSite(builder.ToString());
            string schema;
            using (var stream = typeof(SessionDatabase).Assembly.GetManifestResourceStream("Schema.sql"))
            using (var reader = new StreamReader(stream))
                schema = reader.ReadToEnd();
            db.PublishAssembly(conn => Execute(conn, schema));
            return db;
        }

        /// <summary>
        /// values alternate parameter name and value.
        /// </summary>
        public static int Execute(SqliteConnection conn, string sql, params object[] values)
        {
            using (var cmd = Command(conn, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static long Scalar(SqliteConnection conn, string sql, params object[] values)
        {
            using (var cmd = Command(conn, sql, values))
                return Convert.ToInt64(cmd.ExecuteScalar() ?? 0L);
        }

        public static List<T> Query<T>(SqliteConnection conn, Func<SqliteDataReader, T> read, string sql, params object[] values)
        {
            var list = new List<T>();
            using (var cmd = Command(conn, sql, values))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    list.Add(read(reader));
            return list;
        }

        private static SqliteCommand Command(SqliteConnection conn, string sql, object[] values)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i + 1 < values.Length; i += 2)
                cmd.Parameters.AddWithValue((string)values[i], values[i + 1] ?? DBNull.Value);
            return cmd;
        }
    }
}
