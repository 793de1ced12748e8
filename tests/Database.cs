/*
 * Opens the site's SQLite file with a new connection on each call, so no connection or transaction
 * is shared between calls or tests. Execute and Query take SQL with positional values bound as
 * @p0, @p1 and so on; FileOriginalStatement uses Execute to clear branch 1's rows for a form and
 * quarter and insert a filed deductor and acknowledgement.
 */
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Tests
{
    /// <summary>
    /// The site's database file, for the rows a test needs before it starts (the original statement
    /// as filed) and for checking what the site stored.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Four directories up from the test binaries' folder, the root that holds web/App_Data.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        private static string ConnectionString
        {
            get { return "Data Source=" + Path.Combine(Root, "web", "App_Data", "tds.db"); }
        }

        /// <summary>
        /// Returns the affected row count.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = Command(connection, sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The whole result is loaded into a DataTable before the connection closes.
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = Command(connection, sql, values))
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            // Value i is bound as @pi, so SQL must name parameters @p0, @p1 and so on in the order
            // of values.
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        /// <summary>
        /// The original statement of the form and quarter as filed (its deductor and
        /// acknowledgement), with no correction begun.
        /// </summary>
        public static void FileOriginalStatement(int formID, int quarterID, string tan = "MUMA12345B", string rrNo = "123456789012345")
        {
            // These six tables key by FORMID and QUARTERID; the four below use FORMTYPE and
            // QUARTER, so they need their own statement.
            foreach (string table in new[] { "DEDUCTOR", "ACKNOWLEDGEMENT", "ACKNOWLEDGEMENTDETAILS", "CORRECTIONDETAILS", "CORRDEDUCTOR", "FORM27A" })
            {
                Execute("DELETE FROM " + table + " WHERE BRANCHID = 1 AND FORMID = @p0 AND QUARTERID = @p1", formID, quarterID);
            }
            foreach (string table in new[] { "CORRCHALLANDETAIL", "CORRDEDUCTEEDETAIL", "CORRDEDUCTIONDETAIL", "CORRSALARYDETAIL" })
            {
                Execute("DELETE FROM " + table + " WHERE BRANCHID = 1 AND FORMTYPE = @p0 AND QUARTER = @p1", formID, quarterID);
            }
            // The deductor's ORIGINALRRRNO and the acknowledgement's RRNO get the same rrNo; the
            // acknowledgement is marked uploaded and valid for 2019.
            Execute("INSERT INTO DEDUCTOR (BRANCHID, FORMID, QUARTERID, TAN, DEDUCTORNAME, ORIGINALRRRNO) VALUES (1, @p0, @p1, @p2, 'ACME TRADERS PRIVATE LIMITED', @p3)",
                formID, quarterID, tan, rrNo);
            Execute("INSERT INTO ACKNOWLEDGEMENT (BRANCHID, FORMID, QUARTERID, FINYEAR, RRNO, ISUPLOADED, ISVALID) VALUES (1, @p0, @p1, 2019, @p2, 1, 1)",
                formID, quarterID, rrNo);
        }
    }
}
