// This is a plain stand-in for the ERP's DI API, so that the module's code runs against PostgreSQL;
// it posts no stock, prices nothing and checks none of the ERP's rules.

namespace SAPbobsCOM
{
    /// <summary>
    /// Kinds of documents the stand-in can store.
    /// </summary>
    public enum BoObjectTypes
    {
        oPurchaseDeliveryNotes = 20,
        oInventoryGenEntry = 59,
        oInventoryGenExit = 60,
        oStockTransfer = 67
    }

    /// <summary>
    /// How Company.EndTransaction ends the open transaction.
    /// </summary>
    public enum BoWfTransOpt
    {
        wf_Commit,
        wf_RollBack
    }
}
