/*
 * Wraps one SQLite connection to a local database file and turns lists of ColumnDefinition into
 * parameterized insert, update and delete statements. Open must run before any query, since the
 * constructor only creates the connection. BuilRow turns a selected grid row into column
 * definitions, and RemovePrimaryKey and IsEmpty prepare or check such lists before they reach
 * AddData, UpdateData or DeleteData. Those three share BuildQuery, which binds each value through
 * AddParameter on the same command that later executes.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;


// A second LocalDB and ColumnDefinition, apart from the pair in DataBase/LocalDB.cs that the
// window uses; their own namespace lets both pairs compile.
namespace CertificateCreator.DataBase.Keyed
{
    public class LocalDB
    {
        public enum SqlOperation
        {
            INSERT,
            UPDATE,
            DELETE
        }

        /// <summary>
        /// Shared by every query method; it is opened once through Open and never closed here.
        /// </summary>
        public SqliteConnection Connection;

        public LocalDB()
        {
            // The relative file name resolves against the process working directory.
            Connection = new SqliteConnection("Data Source=localdb.db");
        }

        public void Open()
        {
            Connection.Open();
        }

        /// <summary>
        /// The table name and filter are placed into the SQL text as given; a null or blank filter
        /// selects every row.
        /// </summary>
        public DataTable GetData(string table, string filter = null)
        {
            using SqliteCommand command = Connection.CreateCommand();
            if (string.IsNullOrWhiteSpace(filter))
            {
                command.CommandText = string.Format("select * from {0}", table);
            }
            else
            {
                command.CommandText = string.Format("select * from {0} where {1}", table, filter);
            }

            using SqliteDataReader reader = command.ExecuteReader();
            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable(table);
            // Load reads every row before the using declarations dispose the reader and command at
            // method exit.
            dataTable.Load(reader);
            // The returned table stays owned by this DataSet.
            dataSet.Tables.Add(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Changes the caller's list in place and returns that same instance.
        /// </summary>
        public static List<ColumnDefinition> RemovePrimaryKey(List<ColumnDefinition> columns)
        {
            columns.RemoveAll(x => x.isPrimaryKey == true);
            return columns;
        }

        /// <summary>
        /// True when every Value is null or whitespace, and also for an empty list; one filled
        /// value makes it false.
        /// </summary>
        public static bool IsEmpty(List<ColumnDefinition> columns)
        {
            bool isEmpty = false;
            foreach (var item in columns)
            {
                isEmpty |= !string.IsNullOrWhiteSpace(item.Value);
            }

            return !isEmpty;
        }

        /// <summary>
        /// Returns null when no row is selected.
        /// </summary>
        public static List<ColumnDefinition> BuilRow(DataRowView item)
        {
            if (item == null)
            {
                return null;
            }

            List<ColumnDefinition> columns = new List<ColumnDefinition>();
            foreach (DataColumn column in item.DataView.Table.Columns)
            {
                ColumnDefinition columnDef = new ColumnDefinition();

                // Type names such as Int32, Int64 or UInt16 contain "int" and map to INT; every
                // other type maps to STRING.
                if (column.DataType.Name.ToLower().Contains("int"))
                {
                    columnDef.Type = ColumnDefinition.ColumnType.INT;
                }
                else
                {
                    columnDef.Type = ColumnDefinition.ColumnType.STRING;
                }

                columnDef.Name = column.ColumnName;
                // A database null turns into an empty string here, so Value is never null for
                // built rows.
                columnDef.Value = item[column.ColumnName].ToString();
                // A unique column is treated as the primary key, which UpdateData later uses for
                // its where clause.
                columnDef.isPrimaryKey = column.Unique;
                columns.Add(columnDef);
            }

            return columns;
        }

        public long AddData(string table, ColumnDefinition[] columns)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = BuildQuery(command, table, SqlOperation.INSERT, columns);
            command.ExecuteNonQuery();
            // Clears the insert's parameters before the same command is reused.
            command.Parameters.Clear();
            // last_insert_rowid reports the rowid of the latest insert on this connection, so it
            // must run right after the insert on the shared connection.
            command.CommandText = "select last_insert_rowid()";
            return (long)command.ExecuteScalar();
        }

        public int DeleteData(string table, ColumnDefinition[] columns)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = BuildQuery(command, table, SqlOperation.DELETE, columns);
            return command.ExecuteNonQuery();
        }

        public int UpdateData(string table, ColumnDefinition[] columns)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = BuildQuery(command, table, SqlOperation.UPDATE, columns);
            return command.ExecuteNonQuery();
        }

        static string AddParameter(DbCommand command, string value)
        {
            // Names follow the command's parameter count, giving @p0, @p1 and so on, each unique
            // within the command.
            string name = string.Format("@p{0}", command.Parameters.Count);
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is bound as DBNull.
            parameter.Value = (object)value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return name;
        }

        static string BuildQuery(DbCommand command, string table, SqlOperation operationType, ColumnDefinition[] columns)
        {
            string query = "";

            // A null column array yields a null query.
            if (columns == null)
            {
                return null;
            }

            switch (operationType)
            {
                case SqlOperation.INSERT:
                    {
                        string names = "";
                        string values = "";
                        string delimiter = "";

                        foreach (ColumnDefinition column in columns)
                        {
                            // Column names go into the SQL text unparameterized.
                            names += string.Format("{1}{0}", column.Name, delimiter);
                            if (column.Value == null)
                            {
                                // A null value is written as the literal NULL and takes no
                                // parameter, so parameter numbers skip it.
                                values += string.Format("{0}NULL", delimiter);
                            }
                            else
                            {
                                // INT and STRING both bind the value as a string parameter.
                                switch (column.Type)
                                {
                                    case ColumnDefinition.ColumnType.INT:
                                        {
                                            values += string.Format("{1}{0}", AddParameter(command, column.Value), delimiter);
                                            break;
                                        }
                                    case ColumnDefinition.ColumnType.STRING:
                                        {
                                            values += string.Format("{1}{0}", AddParameter(command, column.Value), delimiter);
                                            break;
                                        }
                                }
                            }
                            delimiter = ",";
                        }

                        // For example Id null and Name "a" give "insert into T(Id,Name) values
                        // (NULL,@p0)".
                        query = string.Format("insert into {0}({1}) values ({2})", table, names, values);

                        break;
                    }
                case SqlOperation.DELETE:
                    {
                        string where = "";
                        string and = "";
                        foreach (ColumnDefinition column in columns)
                        {
                            // Only columns with a value become equality conditions, joined with "
                            // and ".
                            if (column.Value != null)
                            {
                                switch (column.Type)
                                {
                                    case ColumnDefinition.ColumnType.INT:
                                        {
                                            where += string.Format("{0}{1}={2}", and, column.Name, AddParameter(command, column.Value));
                                            break;
                                        }
                                    case ColumnDefinition.ColumnType.STRING:
                                        {
                                            where += string.Format("{0}{1}={2}", and, column.Name, AddParameter(command, column.Value));
                                            break;
                                        }
                                }

                                // Set only after the first condition, so the list never begins
                                // with " and ".
                                and = " and ";
                            }
                        }

                        query = string.Format("delete from {0} where {1}", table, where);

                        break;
                    }
                case SqlOperation.UPDATE:
                    {
                        string set = "";
                        string where = "";
                        string setDelimiter = "";
                        string whereDelimiter = "";
                        foreach (ColumnDefinition column in columns)
                        {
                            // Key columns form the where clause; every other column goes into the
                            // set list.
                            if (column.isPrimaryKey)
                            {
                                where += string.Format("{0}{1}={2}", whereDelimiter, column.Name, AddParameter(command, column.Value));
                                whereDelimiter = " and ";
                            }
                            else
                            {
                                if (column.Value == null)
                                {
                                    // A null non-key value sets the column to NULL with no
                                    // parameter.
                                    set += string.Format("{0}{1}=NULL", setDelimiter, column.Name);
                                }
                                else
                                {
                                    switch (column.Type)
                                    {
                                        case ColumnDefinition.ColumnType.INT:
                                            {
                                                set += string.Format("{0}{1}={2}", setDelimiter, column.Name, AddParameter(command, column.Value));
                                                break;
                                            }
                                        case ColumnDefinition.ColumnType.STRING:
                                            {
                                                set += string.Format("{0}{1}={2}", setDelimiter, column.Name, AddParameter(command, column.Value));
                                                break;
                                            }
                                    }
                                }

                                setDelimiter = ",";
                            }
                        }

                        // For example key Id "5" then Name "x" give "update T set Name=@p1 where
                        // Id=@p0", because parameters are numbered in column order.
                        query = string.Format("update {0} set {1} where {2}", table, set, where);

                        break;
                    }
            }

            return query;
        }
    }
}
