// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// Row access to one table by its primary key.
    /// </summary>
    public class UserTable
    {
        private readonly Company company;
        private readonly Dictionary<string, object> row = new Dictionary<string, object>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string[] keyColumns;
        private object[] loadedKey;

        internal UserTable(Company company, string tableName)
        {
            this.company = company;
            TableName = tableName;
        }

        private string TableName { get; set; }

        /// <summary>
        /// Takes the value of every primary key column, in key order, as one argument list. The DI
        /// API's UserTable.GetByKey takes a single Code string instead.
        /// </summary>
        public bool GetByKey(params object[] keyValues)
        {
            row.Clear();
            values.Clear();
            loadedKey = null;
            try
            {
                string[] columns = KeyColumns();
                if (keyValues == null || keyValues.Length != columns.Length)
                {
                    throw new ArgumentException("Table " + TableName + " has " + columns.Length + " key column(s).");
                }
                using (NpgsqlCommand command = company.CreateCommand(""))
                {
                    command.CommandText = "SELECT * FROM " + Company.Quote(TableName) + " WHERE " + KeyCondition(command, keyValues);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            company.SetError(-1, "No row in " + TableName + " with that key.");
                            return false;
                        }
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                    }
                }
                loadedKey = KeyOf(row);
                return true;
            }
            catch (Exception ex)
            {
                company.SetError(ex);
                return false;
            }
        }

        /// <summary>
        /// Any column, Code and Name included, is set here by its column name. The DI API sets
        /// these through the Code and Name properties and the UserFields collection.
        /// </summary>
        public void SetValue(string columnName, object value)
        {
            values[columnName] = value ?? DBNull.Value;
        }

        public int Add()
        {
            int result = company.Execute(() =>
            {
                using (NpgsqlCommand command = company.CreateCommand(""))
                {
                    var columns = new StringBuilder();
                    var parameters = new StringBuilder();
                    int i = 0;
                    foreach (KeyValuePair<string, object> value in values)
                    {
                        string separator = i == 0 ? "" : ", ";
                        columns.Append(separator).Append(Company.Quote(value.Key));
                        parameters.Append(separator).Append("@v").Append(i);
                        Company.AddParameter(command, "v" + i, value.Value);
                        i++;
                    }
                    command.CommandText = "INSERT INTO " + Company.Quote(TableName) +
                        (i == 0 ? " DEFAULT VALUES" : " (" + columns + ") VALUES (" + parameters + ")");
                    command.ExecuteNonQuery();
                }
            });
            if (result == 0)
            {
                row.Clear();
                foreach (KeyValuePair<string, object> value in values)
                {
                    row[value.Key] = value.Value;
                }
                values.Clear();
                loadedKey = null;
            }
            return result;
        }

        public int Update()
        {
            if (loadedKey == null)
            {
                return company.SetError(-1, "No row loaded; call GetByKey first.");
            }
            if (values.Count == 0)
            {
                return 0;
            }
            int result = company.Execute(() =>
            {
                using (NpgsqlCommand command = company.CreateCommand(""))
                {
                    var assignments = new StringBuilder();
                    int i = 0;
                    foreach (KeyValuePair<string, object> value in values)
                    {
                        assignments.Append(i == 0 ? "" : ", ").Append(Company.Quote(value.Key)).Append(" = @v").Append(i);
                        Company.AddParameter(command, "v" + i, value.Value);
                        i++;
                    }
                    command.CommandText = "UPDATE " + Company.Quote(TableName) + " SET " + assignments +
                        " WHERE " + KeyCondition(command, loadedKey);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new InvalidOperationException("No row in " + TableName + " with the loaded key.");
                    }
                }
            });
            if (result == 0)
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    row[value.Key] = value.Value;
                }
                values.Clear();
                loadedKey = KeyOf(row);
            }
            return result;
        }

        public int Remove()
        {
            if (loadedKey == null)
            {
                return company.SetError(-1, "No row loaded; call GetByKey first.");
            }
            int result = company.Execute(() =>
            {
                using (NpgsqlCommand command = company.CreateCommand(""))
                {
                    command.CommandText = "DELETE FROM " + Company.Quote(TableName) + " WHERE " + KeyCondition(command, loadedKey);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new InvalidOperationException("No row in " + TableName + " with the loaded key.");
                    }
                }
            });
            if (result == 0)
            {
                row.Clear();
                values.Clear();
                loadedKey = null;
            }
            return result;
        }

        // The primary key columns in key order, read once from the catalog.
        private string[] KeyColumns()
        {
            if (keyColumns != null)
            {
                return keyColumns;
            }
            var columns = new List<string>();
            using (NpgsqlCommand command = company.CreateCommand(
                "SELECT a.attname FROM pg_index i JOIN pg_attribute a ON a.attrelid = i.indrelid AND a.attnum = ANY (i.indkey) " +
                "WHERE i.indrelid = @table::regclass AND i.indisprimary ORDER BY array_position(i.indkey::smallint[], a.attnum)"))
            {
                Company.AddParameter(command, "table", Company.Quote(TableName));
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(0));
                    }
                }
            }
            if (columns.Count == 0)
            {
                throw new InvalidOperationException("Table " + TableName + " has no primary key.");
            }
            keyColumns = columns.ToArray();
            return keyColumns;
        }

        // "k1" = @k0 AND "k2" = @k1 ..., with the key values added as parameters.
        private string KeyCondition(NpgsqlCommand command, object[] keyValues)
        {
            var condition = new StringBuilder();
            for (int i = 0; i < keyColumns.Length; i++)
            {
                condition.Append(i == 0 ? "" : " AND ").Append(Company.Quote(keyColumns[i])).Append(" = @k").Append(i);
                Company.AddParameter(command, "k" + i, keyValues[i]);
            }
            return condition.ToString();
        }

        private object[] KeyOf(Dictionary<string, object> source)
        {
            var key = new object[keyColumns.Length];
            for (int i = 0; i < keyColumns.Length; i++)
            {
                object value;
                source.TryGetValue(keyColumns[i], out value);
                key[i] = value;
            }
            return key;
        }
    }
}
