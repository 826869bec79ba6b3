/*
 * Wraps a single SQLite connection for generic table access, where each row is passed around as a
 * list of ColumnDefinition name/value pairs held as strings. Open must run first, because every
 * other instance method uses the connection it creates. GetData builds its column list from
 * GetColumns, and AddData, UpdateData and DeleteData build parameterised statements from
 * ColumnDefinition arrays. The static helpers turn a grid row into that array: BuilRow copies it,
 * RemovePrimaryKey drops the first entry before an insert, and IsEmpty checks whether anything was
 * filled in.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CertificateCreator.DataBase
{
    /// <summary>
    /// Holds one column's name and value, with the value kept as a string whatever its type, so a
    /// whole row can be passed as an array or list.
    /// </summary>
    public class ColumnDefinition
    {
        /// <summary>
        /// AddData reads only FLOAT, and BuilRow sets only INT and STRING.
        /// </summary>
        public enum ColumnType
        {
            INT,
            STRING,
            FLOAT,

        };

        public string Name { get; set; }
        public string Value { get; set; }
        public ColumnType Type { get; set; }
    };

    public class LocalDB
    {
        /// <summary>
        /// Default database file name, a relative path, used when Open gets no name.
        /// </summary>
        string db = "SQLiteDB.db";
        SqliteConnection connection = null;

        public SqliteConnection Connection { set => connection = value; get => connection; }

        /// <summary>
        /// Passing null keeps the default file, and any other string is used as the file name as
        /// given.
        /// </summary>
        public void Open(string dbName = null)
        {
            string dbNameParam = dbName == null ? this.db : dbName;
            connection = new SqliteConnection($"Filename={dbNameParam}");
            // Runs schema.sql from the program folder on every open. A missing file makes
            // File.ReadAllText throw after the connection is already open.
            connection.Open();
            // The schema file beside the program makes any missing table or view.
            using (SqliteCommand schema = new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), connection))
                schema.ExecuteNonQuery();
        }

        public List<string> GetColumns(string table_name)
        {
            string Sql = "SELECT name FROM PRAGMA_TABLE_INFO(:tableName);";
            using SqliteCommand command = new SqliteCommand(Sql, connection);
            command.Parameters.AddWithValue(":tableName", table_name);

            // Read the Columns
            List<string> columns = new List<string>();
            using SqliteDataReader rdr = command.ExecuteReader();
            while (rdr.Read())
                columns.Add((string)rdr[0]);
            return columns;
        }

        /// <summary>
        /// Selects the table's own column names, listed out explicitly rather than with *, and
        /// appends filter as a raw WHERE clause when it is not blank.
        /// </summary>
        public DataTable GetData(string table_name, string filter = null)
        {
            // Generaet Columns Based on columns in tableName
            List<string> columns = this.GetColumns(table_name);
            string Columns = "";

            for (int i = 0; i < columns.Count; i++)
            {
                Columns += columns[i];
                if (i != (columns.Count - 1))
                {
                    Columns += ",";
                }
            }

            // Read the Rows
            String Sql = $"SELECT {Columns} FROM {table_name}";
            DataTable dt = new DataTable();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Splits on single spaces, so a word such as ":Name" matches only if it stands
                // alone between spaces.
                string[] split = filter.Split(' ');
                for (int i = 0; i < split.Length; i++)
                {
                    bool isParameter = split[i].StartsWith(":") && split[i].Length > 1;
                    if (isParameter)
                    {
                        string repl = split[i].Substring(1, split[i].Length - 1);
                        // A parameter-like word becomes a bare column name only when the table has
                        // that column, so ":Name = 'Bob'" turns into "Name = 'Bob'", while
                        // ":other" is left unchanged.
                        if (columns.Contains(repl))
                        {
                            split[i] = repl;
                        }
                    }
                }
                filter = String.Join(" ", split);
                Sql += $" WHERE {filter}";
            }

            SqliteCommand command = new SqliteCommand(Sql, connection);
            using (SqliteDataReader rdr = command.ExecuteReader())
            {
                // DataTable.Load takes its columns from the reader, so the result keeps the
                // table's column order.
                dt.Load(rdr);
            }
            return dt;
        }
        public long AddData(String tbl_Name, ColumnDefinition[] columns)
        {
            long LastRowId = -1;

            String ColumnName = "";
            String ParameterName = "";

            for (int i = 0; i < columns.Length; i++)
            {
                ColumnName += columns[i].Name;
                if (i != (columns.Length - 1))
                {
                    ColumnName += ",";
                }
            }

            for (int i = 0; i < columns.Length; i++)
            {
                ParameterName += $"@{columns[i].Name}";
                if (i != (columns.Length - 1))
                {
                    ParameterName += ",";
                }
            }

            string sql = $"INSERT INTO {tbl_Name} ({ColumnName}) VALUES ({ParameterName})";

            SqliteCommand cmd = new SqliteCommand(sql, connection);

            for (int i = 0; i < columns.Length; i++)
            {
                // For float numbers add replace ',' to '.'
                // Convert Result of type "," to "."
                if (columns[i].Type == ColumnDefinition.ColumnType.FLOAT)
                {
                    // This changes the caller's ColumnDefinition, so "3,5" is stored as "3.5" and
                    // the array also holds "3.5" afterwards.
                    columns[i].Value = columns[i].Value.Replace(",", ".");
                }
                cmd.Parameters.AddWithValue("@" + columns[i].Name, columns[i].Value);
            }
            cmd.ExecuteNonQuery();
            // last_insert_rowid() is per connection, so it must run on the same connection
            // straight after the insert to return that insert's row.
            string sql2 = "Select last_insert_rowid()";
            using (SqliteCommand cmd2 = new SqliteCommand(sql2, connection))
            {
                LastRowId = (long)cmd2.ExecuteScalar();
            }

            return LastRowId;
        }

        public bool DeleteData(String tbl_Name, ColumnDefinition[] columns)
        {
            if (connection == null)
                return false;
            if (columns.Length == 0)
                return false;

            try
            {
                String CondName = ""; 

                CondName += $"{columns[0].Name}=@{columns[0].Name}";

                string sql = $"DELETE FROM {tbl_Name} WHERE {CondName}";

                SqliteCommand cmd = new SqliteCommand(sql, connection);
                // A null value is bound as an empty string, so it matches only rows whose key is
                // an empty string, not rows whose key is NULL.
                cmd.Parameters.AddWithValue("@" + columns[0].Name, columns[0].Value ?? string.Empty);

                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The new exception keeps only the message text and not the original exception.
                throw new Exception($"SQLite Error: { ex.Message}");
            }

            return true;
        }

        public bool UpdateData(string tbl_Name, ColumnDefinition[] columns)
        {
            if (connection == null)
                return false;
            if (columns.Length == 0)
                return false;

            try
            {
                String ColumnName = "";
                String CondName = "";

                for (int i = 1; i < columns.Length; i++)
                {
                    ColumnName += $"{columns[i].Name}=@{columns[i].Name}";
                    if (i != (columns.Length - 1))
                    {
                        ColumnName += ",";
                    }
                }

                CondName += $"{columns[0].Name}=@{columns[0].Name}";


                string sql = $"UPDATE {tbl_Name} SET {ColumnName} WHERE {CondName}";

                SqliteCommand cmd = new SqliteCommand(sql, connection);
                for (int i = 0; i < columns.Length; i++)
                {
                    // Binds every entry including the key, and null values become empty strings.
                    cmd.Parameters.AddWithValue("@" + columns[i].Name, columns[i].Value ?? string.Empty);
                }

                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected <= 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"SQLite Error: { ex.Message}");
            }
            return true;
        }

        /// <summary>
        /// Help function for getting Key-Value from DataRowView
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static List<ColumnDefinition> BuilRow(DataRowView row)
        {
            // Null in gives null out, and RemovePrimaryKey and IsEmpty both accept that null.
            if (row == null)
                return null;

            List<ColumnDefinition> columns = new List<ColumnDefinition>();
            foreach (DataColumn column in row.Row.Table.Columns)
            {

                // Values are copied with ToString, so a DBNull cell becomes an empty string.
                ColumnDefinition newCol = new ColumnDefinition() { Name = column.ColumnName, Value = row.Row[column.ColumnName].ToString() };

                // Only Int32 columns map to INT and everything else maps to STRING, so BuilRow
                // never marks a column as FLOAT for AddData's comma handling.
                switch (column.DataType.ToString())
                {
                    case "System.Int32":
                        newCol.Type = ColumnDefinition.ColumnType.INT;
                        break;
                    default:
                        newCol.Type = ColumnDefinition.ColumnType.STRING;
                        break;
                }

                columns.Add(newCol);
            }
            return columns;
        }

        /// <summary>
        /// Helpfull for removing pk when creation new row
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        public static List<ColumnDefinition> RemovePrimaryKey(List<ColumnDefinition> columns)
        {
            if (columns == null)
                return null;
            if (columns.Count > 0)
                columns.RemoveAt(0);
            return columns;
        }

        /// <summary>
        /// True for null or when every Value is an empty string, so a row copied by BuilRow counts
        /// as empty only if all its cells were blank or DBNull.
        /// </summary>
        public static bool IsEmpty(List<ColumnDefinition> columns)
        {
            if (columns == null)
                return true;

            foreach (ColumnDefinition column in columns)
            {
                if (!column.Value.Equals(string.Empty))
                {
                    return false;
                }
            }
            return true;
        }

    }

}
