/*
 * Gives each test a throwaway PostgreSQL database. The constructor chooses a unique name, drops
 * any database already under that name, creates it through the maintenance database and loads the
 * schema script into it. Exec, Rows and Scalar each open their own connection to the test
 * database, bind the given values as @p0, @p1… and run one statement. Dispose clears the
 * connection pools, then drops the database. The assembly attribute turns off parallel runs across
 * test collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BxDALInterfaces;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BxPPSBLLModules.Tests
{
    /// <summary>
    /// A fresh company database made from BxPPSDataSet.sql, with the settings BXPPS_DB_* of the
    /// environment; dropped again when disposed.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// Counts instances in this process, so together with the process id each name differs,
        /// e.g. bxpps_test_4242_1 and then bxpps_test_4242_2.
        /// </summary>
        private static int s_Count;

        public TestDatabase()
        {
            Session = new BxDBConnectionParams
            {
                Server = Environment.GetEnvironmentVariable("BXPPS_DB_SERVER") ?? "localhost",
                CompanyDB = (Environment.GetEnvironmentVariable("BXPPS_DB_NAME") ?? "bxpps") + "_test_" + Environment.ProcessId + "_" + ++s_Count,
                DBUserName = Environment.GetEnvironmentVariable("BXPPS_DB_USER"),
                DBPassword = Environment.GetEnvironmentVariable("BXPPS_DB_PASSWORD")
            };
            // Removes a database left under the same name; FORCE ends its open sessions first.
            AdminExec("DROP DATABASE IF EXISTS \"" + Session.CompanyDB + "\" WITH (FORCE)");
            AdminExec("CREATE DATABASE \"" + Session.CompanyDB + "\"");
            // The script is read from the build output folder, so it must be copied there by the
            // build.
            Exec(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BxPPSDataSets", "BxPPSDataSet.sql")));
        }

        public BxDBConnectionParams Session { get; private set; }

        /// <summary>Runs SQL with the values as parameters @p0, @p1, …</summary>
        public int Exec(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(Session.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = Command(sql, connection, values)) return command.ExecuteNonQuery();
            }
        }

        /// <summary>The rows of a query, each as its values by column name.</summary>
        public List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (NpgsqlConnection connection = new NpgsqlConnection(Session.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = Command(sql, connection, values))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        // SQL NULL becomes null rather than DBNull; if a column name repeats, the
                        // last value wins.
                        for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public object Scalar(string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = Rows(sql, values);
            if (rows.Count == 0) return null;
            // Yields the first value of the first row; null when the query returns no rows or no
            // columns.
            foreach (object value in rows[0].Values) return value;
            return null;
        }

        private static NpgsqlCommand Command(string sql, NpgsqlConnection connection, object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            // Null becomes DBNull.Value, so it is sent as SQL NULL; the name "p0" matches @p0 in
            // the SQL.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        private void AdminExec(string sql)
        {
            // Connects to the postgres database, since a database cannot be created or dropped
            // over a connection to itself; pooling is off so this connection really closes.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(Session.ConnectionString) { Database = "postgres", Pooling = false };
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Idle pooled connections left by Exec and Rows would otherwise keep sessions open on
            // the test database.
            NpgsqlConnection.ClearAllPools();
            AdminExec("DROP DATABASE IF EXISTS \"" + Session.CompanyDB + "\" WITH (FORCE)");
        }
    }
}
