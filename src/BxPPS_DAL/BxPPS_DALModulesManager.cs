/*
 * Wraps one session's connection parameters. Get builds a new manager on every call, and
 * GetDALModule builds a new BxPPSDALModule for that session each time, so nothing is cached or
 * shared.
 */
using BxDALInterfaces;
using BxPPSDALModules;

namespace BxPPS_DAL
{
    /// <summary>
    /// Hands out the data access module of a session.
    /// </summary>
    public class BxPPS_DALModulesManager
    {
        private readonly BxDBConnectionParams m_Session;

        private BxPPS_DALModulesManager(BxDBConnectionParams session)
        {
            m_Session = session;
        }

        public static BxPPS_DALModulesManager Get(BxDBConnectionParams session)
        {
            return new BxPPS_DALModulesManager(session);
        }

        public BxPPSDALModule GetDALModule()
        {
            return new BxPPSDALModule(m_Session);
        }
    }
}
