using System;
using Npgsql;

namespace BxDALInterfaces
{
    /// <summary>
    /// The session: where the company database is and who logs on to it. The DI API connects with
    /// the same four values.
    /// </summary>
    public class BxDBConnectionParams
    {
        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public string DBUserName { get; set; }
        public string DBPassword { get; set; }

        public string ConnectionString
        {
            get
            {
                return new NpgsqlConnectionStringBuilder
                {
                    Host = Server, Database = CompanyDB, Username = DBUserName, Password = DBPassword
                }.ConnectionString;
            }
        }

        /// <summary>
        /// The database server's current time, so that every client stamps with one clock.
        /// </summary>
        public DateTime GetDateTimeNow()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT LOCALTIMESTAMP", connection))
                {
                    return (DateTime)command.ExecuteScalar();
                }
            }
        }
    }
}
