/*
 * Implements the ADO.NET transaction on PostgreSQL through Npgsql; each instance owns its own
 * connection and transaction. QueryDataTable builds a SELECT from the typed table through
 * BxCoreUtility.SelectSQL, reads every row into an in-memory BxRecordset and loads them into a new
 * typed table as unchanged rows. UpdateUserTable turns each row's DataRowState into a
 * parameterized INSERT, UPDATE or DELETE. Commit or Rollback ends the transaction once, and
 * Dispose rolls back anything still open before closing the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BxDALInterfaces;
using BxLibCore;
using Npgsql;

namespace BxDALforADONET
{
    /// <summary>
    /// A transaction on a database connection of its own; the read-only kind is READ ONLY.
    /// Disposing it rolls back what is still open.
    /// </summary>
    public class BxADONETTransaction : BxIADONETTransaction
    {
        /// <summary>
        /// The connection lives as long as this object and is closed only by Dispose.
        /// </summary>
        private NpgsqlConnection m_Connection;
        /// <summary>
        /// Set to null once the transaction is committed or rolled back; InTransaction and Rollback
        /// depend on that.
        /// </summary>
        private NpgsqlTransaction m_Transaction;

        public BxADONETTransaction(BxDBConnectionParams session, bool readOnly)
        {
            DBConnectionParams = session;
            m_Connection = new NpgsqlConnection(session.ConnectionString);
            m_Connection.Open();
            m_Transaction = m_Connection.BeginTransaction();
            if (readOnly)
            {
                // PostgreSQL accepts SET TRANSACTION only before the transaction's first query, so
                // this must run straight after BeginTransaction.
                using (NpgsqlCommand command = CreateCommand("SET TRANSACTION READ ONLY")) command.ExecuteNonQuery();
            }
        }

        public BxDBConnectionParams DBConnectionParams { get; private set; }

        public bool InTransaction
        {
            get { return m_Transaction != null; }
        }

        /// <summary>
        /// Needs an open transaction: after Commit or Rollback the field is null, so Commit can be
        /// called only once.
        /// </summary>
        public void Commit()
        {
            m_Transaction.Commit();
            m_Transaction = null;
        }

        public void Rollback()
        {
            // Returns quietly when nothing is open, so Dispose after Commit does not fail.
            if (m_Transaction == null) return;
            m_Transaction.Rollback();
            m_Transaction = null;
        }

        public NpgsqlCommand CreateCommand(string sql)
        {
            // After Commit or Rollback the transaction passed here is null, so later commands do
            // not join the transaction begun in the constructor.
            return new NpgsqlCommand(sql, m_Connection, m_Transaction);
        }

        public T QueryDataTable<T>(string whereClause, string orderBy = null, int maxRows = 0) where T : DataTable, new()
        {
            T table = new T();
            // The cast holds because GetRecordset always returns a BxRecordset.
            using (BxIRecordset records = GetRecordset(BxCoreUtility.SelectSQL(table, whereClause, orderBy, maxRows)))
            {
                ((BxRecordset)records).LoadInto(table);
            }
            return table;
        }

        public BxIRecordset GetRecordset(string sql)
        {
            using (NpgsqlCommand command = CreateCommand(sql))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                // Column names are read once, in result order; GetFieldInt looks them up by exact
                // name.
                string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                // The reader is read to the end before command and reader are disposed, so the
                // recordset does not keep the connection busy.
                return new BxRecordset(names, rows);
            }
        }

        public void UpdateUserTable<T>(T table) where T : DataTable
        {
            // Only stored columns are written, and the same array fixes the order that links
            // column i to parameter @p i.
            DataColumn[] stored = table.Columns.Cast<DataColumn>().Where(BxCoreUtility.IsStoredColumn).ToArray();
            // UPDATE and DELETE find the row by the table's primary key columns, bound as @k0, @k1
            // and so on.
            string where = string.Join(" AND ", table.PrimaryKey.Select((c, i) => c.QDBColumnName() + " = @k" + i));
            foreach (DataRow row in table.Rows.Cast<DataRow>().ToArray())
            {
                string sql;
                // Unchanged and detached rows fall through to continue and send nothing to the
                // database.
                if (row.RowState == DataRowState.Added)
                    sql = "INSERT INTO " + BxCoreUtility.QDBTableName(table) + " (" + string.Join(", ", stored.Select(c => c.QDBColumnName()))
                        + ") VALUES (" + string.Join(", ", stored.Select((c, i) => "@p" + i)) + ")";
                else if (row.RowState == DataRowState.Modified)
                    sql = "UPDATE " + BxCoreUtility.QDBTableName(table) + " SET "
                        + string.Join(", ", stored.Select((c, i) => c.QDBColumnName() + " = @p" + i)) + " WHERE " + where;
                else if (row.RowState == DataRowState.Deleted)
                    sql = "DELETE FROM " + BxCoreUtility.QDBTableName(table) + " WHERE " + where;
                else
                    continue;

                using (NpgsqlCommand command = CreateCommand(sql))
                {
                    // A deleted row's current values cannot be read, so only inserts and updates
                    // bind the column values.
                    if (row.RowState != DataRowState.Deleted)
                    {
                        for (int i = 0; i < stored.Length; i++) command.Parameters.AddWithValue("p" + i, row[stored[i]]);
                    }
                    if (row.RowState != DataRowState.Added)
                    {
                        // The key comes from the Original version, so an update that changed a key
                        // column still reaches the stored row, and a deleted row, which has only
                        // Original values, can be bound.
                        for (int i = 0; i < table.PrimaryKey.Length; i++)
                            command.Parameters.AddWithValue("k" + i, row[table.PrimaryKey[i], DataRowVersion.Original]);
                    }
                    command.ExecuteNonQuery();
                }
            }
            // Reached only when every statement succeeded: deleted rows leave the table and the
            // rest become Unchanged. If a statement throws, the row states stay as they were.
            table.AcceptChanges();
        }

        public void Dispose()
        {
            // Rolls back only what was not committed; Rollback does nothing when the transaction
            // is already over.
            Rollback();
            m_Connection.Dispose();
        }
    }

    /// <summary>
    /// Rows of a query, read to the end before the command is closed.
    /// </summary>
    public class BxRecordset : BxIRecordset
    {
        private readonly string[] m_Names;
        private readonly List<object[]> m_Rows;
        /// <summary>
        /// Starts at 0, before the first row; EoF is true at once when there are no rows.
        /// </summary>
        private int m_Position;

        public BxRecordset(string[] names, List<object[]> rows)
        {
            m_Names = names;
            m_Rows = rows;
        }

        public bool EoF
        {
            get { return m_Position >= m_Rows.Count; }
        }

        public void MoveNext()
        {
            m_Position++;
        }

        public int FieldCount
        {
            get { return m_Names.Length; }
        }

        /// <summary>
        /// Reads the current row; at EoF the list index is out of range and this throws.
        /// </summary>
        public object GetFieldValue(int index)
        {
            return m_Rows[m_Position][index];
        }

        public int GetFieldInt(string fieldName)
        {
            // An unknown field name gives index -1 from Array.IndexOf, which cannot be read from
            // the row.
            object value = GetFieldValue(Array.IndexOf(m_Names, fieldName));
            // A database NULL becomes BxCoreUtility.NULL_Int instead of throwing in
            // Convert.ToInt32.
            return value == DBNull.Value ? BxCoreUtility.NULL_Int : Convert.ToInt32(value);
        }

        /// <summary>
        /// Fills a typed table with every row and accepts them as stored.
        /// </summary>
        public void LoadInto(DataTable table)
        {
            foreach (object[] values in m_Rows) BxCoreUtility.AddLoadedRow(table, m_Names, values);
            // Accepting the rows marks them Unchanged, so a later UpdateUserTable on this table
            // writes only what the caller changes afterwards.
            table.AcceptChanges();
        }

        public void Dispose()
        {
        }
    }
}
