/*
 * Implements the transaction through the ERP's DI API Company object. The transaction either
 * connects a company of its own or borrows the one BxSBODITransactionCache keeps for the company
 * database, and it starts a DI transaction in the constructor. Reads run a DI Recordset and copy
 * every value into a BxRecordset, so the BLL can use them the same way as ADO.NET reads.
 * User-table writes go row by row through the DI UserTable object and throw on the first DI error.
 * Dispose rolls back what is still open and disconnects only a company this transaction connected
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BxDALforADONET;
using BxDALInterfaces;
using BxLibCore;
using SAPbobsCOM;

namespace BxDALforSBODIAPI
{
    /// <summary>
    /// A transaction of the ERP's DI API: documents and user-table writes made through its company
    /// commit or roll back together. Disposing it rolls back what is still open.
    /// </summary>
    public class BxSBODITransaction : BxISBODITransaction
    {
        /// <summary>
        /// True when the company was connected for this transaction alone; only then does Dispose
        /// disconnect it.
        /// </summary>
        private readonly bool m_OwnCompany;

        public BxSBODITransaction(BxDBConnectionParams session, bool useSharedCompany)
        {
            DBConnectionParams = session;
            m_OwnCompany = !useSharedCompany;
            // Both ways go through BxSBODITransactionCache.Connect, which throws with the DI error
            // text when connecting fails, so the company is connected before StartTransaction
            // runs.
            Company = useSharedCompany ? BxSBODITransactionCache.Me.GetSharedCompany(session) : BxSBODITransactionCache.Connect(session);
            Company.StartTransaction();
        }

        public Company Company { get; private set; }

        public BxDBConnectionParams DBConnectionParams { get; private set; }

        public bool InTransaction
        {
            // Taken from the company, so on a shared company it reflects whatever transaction that
            // company has open.
            get { return Company.InTransaction; }
        }

        public void Commit()
        {
            Company.EndTransaction(BoWfTransOpt.wf_Commit);
        }

        public void Rollback()
        {
            // Ends the transaction only while one is open, so Dispose after Commit is harmless.
            if (Company.InTransaction) Company.EndTransaction(BoWfTransOpt.wf_RollBack);
        }

        public BxIRecordset GetRecordset(string sql)
        {
            Recordset records = Company.GetRecordset();
            records.DoQuery(sql);
            // Field names are read after DoQuery, in result order.
            string[] names = Enumerable.Range(0, records.FieldCount).Select(records.FieldName).ToArray();
            List<object[]> rows = new List<object[]>();
            // Every value of every row is copied before returning, so the BxRecordset no longer
            // needs the DI recordset.
            for (; !records.EoF; records.MoveNext())
                rows.Add(Enumerable.Range(0, names.Length).Select(records.GetValue).ToArray());
            return new BxRecordset(names, rows);
        }

        public T QueryDataTable<T>(string whereClause, string orderBy = null, int maxRows = 0) where T : DataTable, new()
        {
            T table = new T();
            using (BxIRecordset records = GetRecordset(BxCoreUtility.SelectSQL(table, whereClause, orderBy, maxRows)))
            {
                ((BxRecordset)records).LoadInto(table);
            }
            return table;
        }

        /// <summary>
        /// Writes the changed rows one at a time through the DI user-table object.
        /// </summary>
        public void UpdateUserTable<T>(T table) where T : DataTable
        {
            // Only stored columns are passed to SetValue.
            DataColumn[] stored = table.Columns.Cast<DataColumn>().Where(BxCoreUtility.IsStoredColumn).ToArray();
            foreach (DataRow row in table.Rows.Cast<DataRow>().ToArray())
            {
                // Unchanged rows are skipped; every other row gets a fresh UserTable object for
                // the table's name.
                if (row.RowState == DataRowState.Unchanged) continue;
                UserTable userTable = Company.GetUserTable(table.TableName);
                int result;
                if (row.RowState == DataRowState.Added)
                {
                    // Value maps DBNull to null before SetValue.
                    foreach (DataColumn column in stored) userTable.SetValue(column.ColumnName, Value(row[column]));
                    result = userTable.Add();
                }
                else
                {
                    // The Original key values find the stored row even when the key was changed; a
                    // deleted row has only Original values.
                    object[] key = table.PrimaryKey.Select(c => row[c, DataRowVersion.Original]).ToArray();
                    // A row that is not stored stops the whole write with an exception that names
                    // the table and key.
                    if (!userTable.GetByKey(key))
                        throw new Exception("No row of " + table.TableName + " with key " + string.Join(", ", key));
                    if (row.RowState == DataRowState.Deleted)
                    {
                        result = userTable.Remove();
                    }
                    else
                    {
                        foreach (DataColumn column in stored) userTable.SetValue(column.ColumnName, Value(row[column]));
                        result = userTable.Update();
                    }
                }
                // DI methods return 0 on success. Any other result throws with the company's last
                // error text; rows written before stay in the open DI transaction, and
                // AcceptChanges is not reached.
                if (result != 0) throw new Exception(Company.GetLastErrorDescription());
            }
            table.AcceptChanges();
        }

        private static object Value(object value)
        {
            return value == DBNull.Value ? null : value;
        }

        public void Dispose()
        {
            Rollback();
            if (m_OwnCompany) Company.Disconnect();
        }
    }

    /// <summary>
    /// One connected company per company database, shared by the DI transactions that ask for it.
    /// </summary>
    public class BxSBODITransactionCache
    {
        /// <summary>
        /// One process-wide cache.
        /// </summary>
        public static readonly BxSBODITransactionCache Me = new BxSBODITransactionCache();

        /// <summary>
        /// Keyed by company database name only, so sessions that differ only in server or user
        /// share one company.
        /// </summary>
        private readonly Dictionary<string, Company> m_SharedCompanies = new Dictionary<string, Company>();

        public static Company Connect(BxDBConnectionParams session)
        {
            Company company = new Company
            {
                Server = session.Server, CompanyDB = session.CompanyDB, DbUserName = session.DBUserName, DbPassword = session.DBPassword
            };
            // Connect returns 0 on success; any other value throws with the DI error text.
            if (company.Connect() != 0) throw new Exception(company.GetLastErrorDescription());
            return company;
        }

        public Company GetSharedCompany(BxDBConnectionParams session)
        {
            lock (m_SharedCompanies)
            {
                Company company;
                // Connects when the database has no entry or its company is no longer connected,
                // and the new company replaces the old entry.
                if (!m_SharedCompanies.TryGetValue(session.CompanyDB, out company) || !company.Connected)
                {
                    company = Connect(session);
                    m_SharedCompanies[session.CompanyDB] = company;
                }
                return company;
            }
        }

        /// <summary>
        /// Disconnects and forgets the company, so the next GetSharedCompany for that database
        /// connects again; an unknown name does nothing.
        /// </summary>
        public void RemoveFromSharedCompanies(string companyDB)
        {
            lock (m_SharedCompanies)
            {
                Company company;
                if (m_SharedCompanies.TryGetValue(companyDB, out company))
                {
                    company.Disconnect();
                    m_SharedCompanies.Remove(companyDB);
                }
            }
        }
    }
}
