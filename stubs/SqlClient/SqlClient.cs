// Stand-in for SQL Server's client and server (System.Data.SqlClient): SQL Server does not run on these machines.
// It holds only the members that ContentHelper calls, and keeps the rows in a SQLite database file through Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// With no ColumnMappings, SqlBulkCopy copies columns by ordinal; this stub builds its column
    /// and parameter lists only from the mappings, so it then has none.
    /// </summary>
    public class SqlConnection : IDisposable
    {
        //The connection string names the SQLite database file, e.g. "Data Source=dmoz.db"
        internal SqliteConnection Connection;

        public SqlConnection(string connectionString)
        {
            this.Connection = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            this.Connection.Open();
        }

        public void Dispose()
        {
            this.Connection.Dispose();
        }
    }

    public class SqlBulkCopy : IDisposable
    {
        private SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection)
        {
            this.connection = connection;
            this.ColumnMappings = new Dictionary<int, int>();
        }

        //source column ordinal -> destination column ordinal
        public Dictionary<int, int> ColumnMappings { get; private set; }

        public string DestinationTableName { get; set; }

        /// <summary>
        /// SqlBulkCopy defaults this to 30 seconds; here it starts at 0 and is passed on as
        /// SqliteCommand.CommandTimeout.
        /// </summary>
        public int BulkCopyTimeout { get; set; }

        public void WriteToServer(DataTable table)
        {
            //find the destination table's columns, in their order
            List<string> columns = new List<string>();
            using (SqliteCommand info = this.connection.Connection.CreateCommand())
            {
                info.CommandText = "SELECT name FROM pragma_table_info($table)";
                info.Parameters.AddWithValue("$table", this.DestinationTableName);
                using (SqliteDataReader reader = info.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(reader.GetString(0));
                }
            }
            if (columns.Count == 0)
                throw new InvalidOperationException("Cannot access destination table '" + this.DestinationTableName + "'.");

            List<string> names = new List<string>();
            List<string> values = new List<string>();
            foreach (KeyValuePair<int, int> mapping in this.ColumnMappings)
            {
                names.Add("[" + columns[mapping.Value] + "]");
                values.Add("$p" + mapping.Key);
            }

            using (SqliteTransaction transaction = this.connection.Connection.BeginTransaction())
            using (SqliteCommand insert = this.connection.Connection.CreateCommand())
            {
                insert.Transaction = transaction;
                insert.CommandTimeout = this.BulkCopyTimeout;
                insert.CommandText = "INSERT INTO [" + this.DestinationTableName + "] (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + ")";
                foreach (DataRow row in table.Rows)
                {
                    insert.Parameters.Clear();
                    foreach (KeyValuePair<int, int> mapping in this.ColumnMappings)
                        insert.Parameters.AddWithValue("$p" + mapping.Key, row[mapping.Key]);
                    insert.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        public void Dispose()
        {
        }
    }
}
