/*
 * Gives the site one-shot SQLite calls: each call opens its own connection through Open, builds a
 * parameterised command with Command, and disposes both before it returns. Open also runs the
 * schema the first time the process meets an empty database, guarded by a lock and a flag that all
 * threads share.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Mono.Data.Sqlite;

namespace Jalsano.TDS.DataLayer.DataObjects
{
    /// <summary>
    /// The site's database (SQLite). The schema in App_Data/schema.sql is applied on first use.
    /// Statements take their values as parameters @p0, @p1, ... in the order given; enums are
    /// stored as numbers, characters as text.
    /// </summary>
    public static class DB
    {
        private static readonly object SchemaLock = new object();
        /// <summary>
        /// Set after the first check whether or not the schema was run, so later opens skip the
        /// table count; it stays false if that first check throws.
        /// </summary>
        private static bool schemaApplied;

        public static string ConnectionString
        {
            get
            {
                string text = ConfigurationManager.ConnectionStrings["System.Data.SqlClient"].ConnectionString;
                // The |DataDirectory| token becomes the data folder followed by a path separator,
                // so a relative file name written after the token lands inside that folder.
                return text.Replace("|DataDirectory|", DataDirectory + Path.DirectorySeparatorChar);
            }
        }

        private static string DataDirectory
        {
            get
            {
                string folder = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                // A DataDirectory value set on the app domain wins; otherwise the App_Data folder
                // under the web application's root is used.
                return folder ?? Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
            }
        }

        public static SqliteConnection Open()
        {
            var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            lock (SchemaLock)
            {
                if (!schemaApplied)
                {
                    using (var command = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master", connection))
                    {
                        // Only an entirely empty database, with no rows in sqlite_master, gets the
                        // schema file; a database that already has tables is left as it is.
                        if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                        {
                            command.CommandText = File.ReadAllText(Path.Combine(DataDirectory, "schema.sql"));
                            command.ExecuteNonQuery();
                        }
                    }
                    schemaApplied = true;
                }
            }
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Parameter @pi takes values[i]: an enum member becomes its number, the char 'Y'
                // becomes the text "Y", and null becomes DBNull so that it binds as SQL NULL.
                object value = values[i];
                if (value is Enum)
                {
                    value = Convert.ToInt32(value);
                }
                else if (value is char)
                {
                    value = value.ToString();
                }
                command.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
            }
            return command;
        }

        public static int ExecuteNonQuery(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        public static DataTable ExecuteDataTable(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// Inserts the rows of the table into the named table, each column into the column of the
        /// same name.
        /// </summary>
        public static bool BulkInsert(DataTable table, string tableName)
        {
            if (table.Columns.Count == 0)
            {
                // A table with no columns writes nothing and returns false; a table with columns
                // but no rows still opens the database, commits an empty transaction and returns
                // true.
                return false;
            }
            List<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // For columns A and B of table T this builds INSERT INTO T (A, B) VALUES (@p0, @p1),
            // and the same text serves every row because ItemArray lists each row's values in
            // column order.
            string sql = "INSERT INTO " + tableName + " (" + string.Join(", ", columns) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (DataRow row in table.Rows)
                {
                    using (var command = Command(connection, sql, row.ItemArray))
                    {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }
                }
                // All rows go in one transaction: if any insert throws, Commit is skipped, and
                // disposing the transaction rolls back the rows already inserted.
                transaction.Commit();
            }
            return true;
        }
    }
}
