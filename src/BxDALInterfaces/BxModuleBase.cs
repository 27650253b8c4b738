using System;
using System.Data;
using BxDALforADONET;
using BxDALforSBODIAPI;
using BxLibCore;

namespace BxDALInterfaces
{
    /// <summary>
    /// Base of the business and data access modules; its clauses are the ones of BxCoreUtility.
    /// </summary>
    public class BxModuleBase
    {
        public static string ClauseEQ(DataColumn column, string value)
        {
            return BxCoreUtility.ClauseEQ(column, value);
        }

        public static string ClauseEQ(DataColumn column, int value)
        {
            return BxCoreUtility.ClauseEQ(column, value);
        }
    }

    public class BxDALModuleBase : BxModuleBase, IDisposable
    {
        public BxDALModuleBase(BxDBConnectionParams session)
        {
            DBConnectionParams = session;
        }

        public BxDBConnectionParams DBConnectionParams { get; private set; }

        public virtual BxIADONETTransaction StartADONETTransaction(BxDBConnectionParams session, bool readOnly)
        {
            return new BxADONETTransaction(session, readOnly);
        }

        public virtual BxISBODITransaction StartSBODITransaction(BxDBConnectionParams session, bool useSharedCompany)
        {
            return new BxSBODITransaction(session, useSharedCompany);
        }

        public virtual void Dispose()
        {
        }
    }

    public class BxBLLModule : BxModuleBase
    {
        protected BxIADONETTransaction StartADONETTransaction(BxDALModuleBase dal, BxDBConnectionParams session)
        {
            return dal.StartADONETTransaction(session, false);
        }

        protected BxIADONETTransaction StartADONETReadOnlyTransaction(BxDALModuleBase dal, BxDBConnectionParams session)
        {
            return dal.StartADONETTransaction(session, true);
        }

        /// <summary>
        /// A DI transaction on the shared company of the session's database, or, with
        /// useSharedCompany false, on a company connected for this transaction alone.
        /// </summary>
        protected BxISBODITransaction StartSBODITransaction(BxDALModuleBase dal, BxDBConnectionParams session, bool useSharedCompany = true)
        {
            return dal.StartSBODITransaction(session, useSharedCompany);
        }
    }
}
