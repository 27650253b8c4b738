using BxDALInterfaces;
using Npgsql;

namespace BxPPS_BLL
{
    /// <summary>
    /// Hands out the services of a session.
    /// </summary>
    public class BxPPS_BLLModulesManager
    {
        private readonly BxDBConnectionParams m_Session;

        private BxPPS_BLLModulesManager(BxDBConnectionParams session)
        {
            m_Session = session;
        }

        public static BxPPS_BLLModulesManager Get(BxDBConnectionParams session)
        {
            return new BxPPS_BLLModulesManager(session);
        }

        public BxISequenceService GetSequenceService()
        {
            return new BxPPSSequenceService(m_Session);
        }
    }

    /// <summary>
    /// Numbers from the database sequence "BxPPSSequence"; a number once taken is never given back,
    /// even when the transaction that used it rolls back.
    /// </summary>
    public class BxPPSSequenceService : BxISequenceService
    {
        private readonly BxDBConnectionParams m_Session;

        public BxPPSSequenceService(BxDBConnectionParams session)
        {
            m_Session = session;
        }

        public int GetNextNumber()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(m_Session.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT nextval('\"BxPPSSequence\"')", connection))
                {
                    return (int)(long)command.ExecuteScalar();
                }
            }
        }
    }
}
