using System;
using System.Data;
using Npgsql;

namespace BxDALInterfaces
{
    public interface BxIDALTransaction : IDisposable
    {
        BxDBConnectionParams DBConnectionParams { get; }
        bool InTransaction { get; }
        void Commit();
        void Rollback();

        /// <summary>
        /// Reads the rows of the typed table's stored table that match the filter.
        /// </summary>
        T QueryDataTable<T>(string whereClause, string orderBy = null, int maxRows = 0) where T : DataTable, new();

        /// <summary>
        /// Writes the table's added, modified and deleted rows by its primary key, then accepts the
        /// changes.
        /// </summary>
        void UpdateUserTable<T>(T table) where T : DataTable;

        /// <summary>
        /// Runs a query given as text in this transaction.
        /// </summary>
        BxIRecordset GetRecordset(string sql);
    }

    public interface BxIADONETTransaction : BxIDALTransaction
    {
        NpgsqlCommand CreateCommand(string sql);
    }

    public interface BxISBODITransaction : BxIDALTransaction
    {
    }

    public interface BxIRecordset : IDisposable
    {
        bool EoF { get; }
        void MoveNext();
        int FieldCount { get; }
        object GetFieldValue(int index);
        int GetFieldInt(string fieldName);
    }

    public interface BxISequenceService
    {
        int GetNextNumber();
    }
}
