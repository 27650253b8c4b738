// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

using System;
using System.Data;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// One connection to the company database, with at most one open transaction.
    /// </summary>
    public class Company
    {
        /// <summary>
        /// Connect runs this script, which creates this stub's document tables if they are missing;
        /// the DI API's Connect creates no tables.
        /// </summary>
        private const string CreateTablesSql =
            "SELECT pg_advisory_xact_lock(5347000501);" +
            "CREATE TABLE IF NOT EXISTS \"SBODocuments\" (\"DocEntry\" serial PRIMARY KEY, \"ObjType\" integer, " +
            "\"Series\" integer, \"DocDate\" timestamp, \"TaxDate\" timestamp, \"CardCode\" text, \"NumAtCard\" text, " +
            "\"FromWarehouse\" text, \"Reference2\" text, \"Comments\" text, \"JournalMemo\" text);" +
            "CREATE TABLE IF NOT EXISTS \"SBODocumentLines\" (\"DocEntry\" integer, \"LineNum\" integer, \"ItemCode\" text, " +
            "\"Quantity\" numeric, \"WarehouseCode\" text, \"FromWarehouseCode\" text, \"AccountCode\" text, " +
            "\"UnitPrice\" numeric, \"DistributionRule\" text, \"BaseType\" integer, \"BaseEntry\" integer, " +
            "\"BaseLine\" integer, PRIMARY KEY (\"DocEntry\", \"LineNum\"));" +
            "CREATE TABLE IF NOT EXISTS \"SBODocumentSerialBatch\" (\"DocEntry\" integer, \"LineNum\" integer, " +
            "\"IsSerial\" boolean, \"Number\" text, \"Quantity\" numeric);" +
            "CREATE TABLE IF NOT EXISTS \"SBODocumentUserFields\" (\"DocEntry\" integer, \"FieldName\" text, \"Value\" text);" +
            "CREATE TABLE IF NOT EXISTS \"SBODocumentTextLines\" (\"DocEntry\" integer, \"LineNum\" integer, \"LineText\" text);";

        private NpgsqlConnection connection;
        private NpgsqlTransaction transaction;
        private string lastErrorDescription = "";
        private string newObjectKey = "";

        public string Server { get; set; }

        public string CompanyDB { get; set; }

        public string DbUserName { get; set; }

        public string DbPassword { get; set; }

        public bool Connected
        {
            get { return connection != null && connection.State == ConnectionState.Open; }
        }

        public bool InTransaction
        {
            get { return transaction != null; }
        }

        /// <summary>
        /// Uses only Server, CompanyDB, DbUserName and DbPassword to open a PostgreSQL connection.
        /// The DI API's Connect also logs on with a company user and a licence server, for which
        /// this stub has no properties.
        /// </summary>
        public int Connect()
        {
            if (Connected)
            {
                return 0;
            }
            NpgsqlConnection newConnection = null;
            try
            {
                var builder = new NpgsqlConnectionStringBuilder();
                builder.Host = Server;
                builder.Database = CompanyDB;
                builder.Username = DbUserName;
                builder.Password = DbPassword;
                newConnection = new NpgsqlConnection(builder.ConnectionString);
                newConnection.Open();
                using (NpgsqlTransaction setup = newConnection.BeginTransaction())
                {
                    using (var command = new NpgsqlCommand(CreateTablesSql, newConnection, setup))
                    {
                        command.ExecuteNonQuery();
                    }
                    setup.Commit();
                }
                connection = newConnection;
                return 0;
            }
            catch (Exception ex)
            {
                if (newConnection != null)
                {
                    newConnection.Dispose();
                }
                return SetError(ex);
            }
        }

        public void Disconnect()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        public void StartTransaction()
        {
            if (transaction != null)
            {
                throw new InvalidOperationException("A transaction is already open.");
            }
            if (!Connected)
            {
                throw new InvalidOperationException("The company is not connected.");
            }
            transaction = connection.BeginTransaction();
        }

        public void EndTransaction(BoWfTransOpt option)
        {
            if (transaction == null)
            {
                throw new InvalidOperationException("No transaction is open.");
            }
            NpgsqlTransaction current = transaction;
            transaction = null;
            try
            {
                if (option == BoWfTransOpt.wf_Commit)
                {
                    current.Commit();
                }
                else
                {
                    current.Rollback();
                }
            }
            catch (Exception ex)
            {
                SetError(ex);
                throw;
            }
            finally
            {
                current.Dispose();
            }
        }

        public string GetNewObjectKey()
        {
            return newObjectKey;
        }

        public string GetLastErrorDescription()
        {
            return lastErrorDescription;
        }

        /// <summary>
        /// The DI API hands out documents through GetBusinessObject with an object type, cast to
        /// Documents; this stub has GetDocuments instead.
        /// </summary>
        public Documents GetDocuments(BoObjectTypes type)
        {
            return new Documents(this, type);
        }

        public Recordset GetRecordset()
        {
            return new Recordset(this);
        }

        public UserTable GetUserTable(string tableName)
        {
            return new UserTable(this, tableName);
        }

        internal void SetNewObjectKey(int docEntry)
        {
            newObjectKey = docEntry.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        internal int SetError(int code, string description)
        {
            lastErrorDescription = description ?? "";
            return code;
        }

        internal int SetError(Exception ex)
        {
            return SetError(-1, ex.Message);
        }

        // A command on the company's connection, inside the open transaction if there is one.
        internal NpgsqlCommand CreateCommand(string sql)
        {
            if (!Connected)
            {
                throw new InvalidOperationException("The company is not connected.");
            }
            return new NpgsqlCommand(sql, connection, transaction);
        }

        // Runs the work in the open transaction, or in a transaction of its own when none is open;
        // returns 0, or the error code with the error kept.
        internal int Execute(Action work)
        {
            bool ownTransaction = transaction == null;
            try
            {
                if (ownTransaction)
                {
                    StartTransaction();
                }
                work();
                if (ownTransaction)
                {
                    EndTransaction(BoWfTransOpt.wf_Commit);
                }
                return 0;
            }
            catch (Exception ex)
            {
                if (ownTransaction && transaction != null)
                {
                    try
                    {
                        EndTransaction(BoWfTransOpt.wf_RollBack);
                    }
                    catch (Exception)
                    {
                        // the error of the work is the one to report
                    }
                }
                return SetError(ex);
            }
        }

        internal static void AddParameter(NpgsqlCommand command, string name, object value)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        internal static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
