/*
 * Declares protected code constants on this partial module class, usable by derived classes.
 */
using System;

namespace BxPPSBLLModules
{
    public partial class BxPPSBLLModule : BxDALInterfaces.BxBLLModule
    {
        protected const int DOCTYPE_GoodsIssue = 60;

        /// <summary>
        /// These form-type codes are strings, unlike the integer document-type code, so compare
        /// them as text.
        /// </summary>
        protected const String FORMTYPE_Warehouses = "62";
        protected const String FORMTYPE_BusinessPartners = "134";
        protected const String FORMTYPE_Employees = "60100";
        protected const String FORMTYPE_ItemGroup = "63";
        protected const String FORMTYPE_ItemMasterData = "150";
    }
}
