/*
 * Wraps DI API document objects for inventory postings. The base class gets a document object of
 * the kind its subclass names from the company, and passes header fields through to it. The
 * Document_Lines_ members read and write whichever line is current in the document's Lines. A
 * caller fills the header, sets fields on the first line, calls Document_Lines_Add before each
 * further line, and then calls Add to post the document, or GetByKey followed by changes and
 * Update to change a stored one. DI failures come back as the company's last error text, or as an
 * exception when the caller asks for one.
 */
using System;
using SAPbobsCOM;

namespace BxDALforSBODIAPI
{
    /// <summary>
    /// A DI document of one kind. A new document starts with one open line; Document_Lines_Add
    /// opens the next one, and the Document_Lines_ members set the current line.
    /// </summary>
    public class SBODIBODocuments : IDisposable
    {
        /// <summary>
        /// The value is cast to int and stored as the current line's BaseType; the getter casts
        /// back, so a stored base type not listed here reads as a bare number.
        /// </summary>
        public enum Document_Lines_BaseTypeEnum
        {
            PURCHASEORDER = 22,
            PRODUCTION = 202
        }

        /// <summary>
        /// Kept to read the last error text after Add or Update.
        /// </summary>
        protected readonly Company m_Company;
        protected readonly Documents m_Document;

        protected SBODIBODocuments(Company company, BoObjectTypes objectType)
        {
            m_Company = company;
            // The document object is created empty, of the kind given by the subclass.
            m_Document = company.GetDocuments(objectType);
        }

        public int Series { get { return m_Document.Series; } set { m_Document.Series = value; } }
        public DateTime DocDate { get { return m_Document.DocDate; } set { m_Document.DocDate = value; } }
        public DateTime TaxDate { get { return m_Document.TaxDate; } set { m_Document.TaxDate = value; } }
        public string CardCode { get { return m_Document.CardCode; } set { m_Document.CardCode = value; } }
        public string NumAtCard { get { return m_Document.NumAtCard; } set { m_Document.NumAtCard = value; } }
        public string FromWarehouse { get { return m_Document.FromWarehouse; } set { m_Document.FromWarehouse = value; } }
        public string Reference2 { get { return m_Document.Reference2; } set { m_Document.Reference2 = value; } }
        public string Comments { get { return m_Document.Comments; } set { m_Document.Comments = value; } }
        public string JournalMemo { get { return m_Document.JournalMemo; } set { m_Document.JournalMemo = value; } }

        /// <summary>
        /// Like every Document_Lines_ member, this acts only on the current line; after
        /// Document_Lines_Add that is the newly added line.
        /// </summary>
        public Document_Lines_BaseTypeEnum Document_Lines_BaseType { get { return (Document_Lines_BaseTypeEnum)m_Document.Lines.BaseType; } set { m_Document.Lines.BaseType = (int)value; } }
        public int Document_Lines_BaseEntry { get { return m_Document.Lines.BaseEntry; } set { m_Document.Lines.BaseEntry = value; } }
        public int Document_Lines_BaseLine { get { return m_Document.Lines.BaseLine; } set { m_Document.Lines.BaseLine = value; } }
        public string Document_Lines_ItemCode { get { return m_Document.Lines.ItemCode; } set { m_Document.Lines.ItemCode = value; } }
        public double Document_Lines_Quantity { get { return m_Document.Lines.Quantity; } set { m_Document.Lines.Quantity = value; } }
        public string Document_Lines_AccountCode { get { return m_Document.Lines.AccountCode; } set { m_Document.Lines.AccountCode = value; } }
        public string Document_Lines_WarehouseCode { get { return m_Document.Lines.WarehouseCode; } set { m_Document.Lines.WarehouseCode = value; } }
        public string Document_Lines_FromWarehouseCode { get { return m_Document.Lines.FromWarehouseCode; } set { m_Document.Lines.FromWarehouseCode = value; } }
        public string Document_Lines_DistibutionRule { get { return m_Document.Lines.DistributionRule; } set { m_Document.Lines.DistributionRule = value; } }
        public double Document_Lines_UnitPrice { get { return m_Document.Lines.UnitPrice; } set { m_Document.Lines.UnitPrice = value; } }

        /// <summary>
        /// Call this only between lines: fields set afterwards go to the new line, not the one
        /// filled before.
        /// </summary>
        public void Document_Lines_Add()
        {
            m_Document.Lines.Add();
        }

        /// <summary>
        /// Serial and batch numbers attach to the current line, so add them before
        /// Document_Lines_Add moves on.
        /// </summary>
        public void Document_Lines_SerialNumbers_Add(string serialNumber, double quantity)
        {
            m_Document.Lines.AddSerialNumber(serialNumber, quantity);
        }

        public void Document_Lines_BatchNumbers_Add(string batchNumber, double quantity)
        {
            m_Document.Lines.AddBatchNumber(batchNumber, quantity);
        }

        /// <summary>
        /// Text lines are placed by lineNum in the document, independent of the current item line.
        /// </summary>
        public void Document_TextLines_Add(int lineNum, string lineText)
        {
            m_Document.AddTextLine(lineNum, lineText);
        }

        public void Document_SetUserFieldValue(string fieldName, object value)
        {
            m_Document.SetUserField(fieldName, value);
        }

        /// <summary>
        /// Loads a stored document into this object so that Update writes changes to it; returns
        /// false when there is no document with that entry.
        /// </summary>
        public bool GetByKey(int docEntry)
        {
            return m_Document.GetByKey(docEntry);
        }

        /// <summary>
        /// Adds the document; returns null, or the DI error text (thrown when throwExceptionOnError).
        /// </summary>
        public string Add(bool throwExceptionOnError)
        {
            return Result(m_Document.Add(), throwExceptionOnError);
        }

        public string Update(bool throwExceptionOnError)
        {
            return Result(m_Document.Update(), throwExceptionOnError);
        }

        /// <summary>
        /// A zero return code means success and gives null. Otherwise the company's last error is
        /// read at once, so it belongs to this Add or Update, and it is thrown or returned.
        /// </summary>
        private string Result(int code, bool throwExceptionOnError)
        {
            if (code == 0) return null;
            string error = m_Company.GetLastErrorDescription();
            if (throwExceptionOnError) throw new Exception(error);
            return error;
        }

        /// <summary>
        /// Holds no resources of its own to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Goods issue, also the issue for production.</summary>
    public class SBODIBOInventoryGenExit : SBODIBODocuments
    {
        /// <summary>
        /// Only the document kind differs from the base class.
        /// </summary>
        public SBODIBOInventoryGenExit(Company company) : base(company, BoObjectTypes.oInventoryGenExit) { }
    }

    /// <summary>Goods receipt, also the receipt from production.</summary>
    public class SBODIBOInventoryGenEntry : SBODIBODocuments
    {
        public SBODIBOInventoryGenEntry(Company company) : base(company, BoObjectTypes.oInventoryGenEntry) { }
    }

    /// <summary>
    /// Stock transfer document between warehouses.
    /// </summary>
    public class SBODIBOStockTransfer : SBODIBODocuments
    {
        public SBODIBOStockTransfer(Company company) : base(company, BoObjectTypes.oStockTransfer) { }
    }

    /// <summary>Goods receipt for a purchase order.</summary>
    public class SBODIBOPurchaseDeliveryNotes : SBODIBODocuments
    {
        /// <summary>
        /// Posts against purchase order lines when lines are given base type PURCHASEORDER.
        /// </summary>
        public SBODIBOPurchaseDeliveryNotes(Company company) : base(company, BoObjectTypes.oPurchaseDeliveryNotes) { }
    }
}
