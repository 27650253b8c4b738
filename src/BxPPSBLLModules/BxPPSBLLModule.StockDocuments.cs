/*
 * Posts inventory documents through the business-object DI layer: stock transfers and issues for
 * production that draw on purchase order line materials for outsourcing, goods receipts against
 * purchase orders, and an update of a production order line's completed and rejected quantities.
 * The session-level methods take a DAL module from the session and open a read-only ADO.NET
 * transaction for lookups and a DI transaction for writes. They change quantities on purchase
 * order line material rows, save those rows with UpdateUserTable inside the DI transaction, and
 * then post the document, so a rollback also undoes the saved quantities. For batch- or
 * serial-managed items that have no serial/batch request rows, the outsourcing paths generate them
 * before posting. The DI transaction is committed before the read transaction; on an exception,
 * whichever of the two is still open is rolled back and the error is wrapped with the original as
 * inner exception.
 */
using System;
using BxLibCore;
using BxPPS_BLL;
using BxPPS_DAL;
using BxPPSDALModules;
using BxDALInterfaces;
using BxDALforSBODIAPI;


using System.Collections.Generic;
using L = BxPPSLocalization.L;

namespace BxPPSBLLModules
{
    public partial class BxPPSBLLModule : BxBLLModule
    {

        /// <summary>
        /// Transfers stock for an outsourcing purchase order line identified by its extension code.
        /// It adds each request line's quantity to the matching material row's QuantityTransfered,
        /// fills in serial/batch requests where needed, saves the material rows and posts the
        /// transfer through dal.StockTransfer. The document number passed on is the extension's
        /// PurchaseOrderDocNum, with transaction type None. It returns the value dal.StockTransfer
        /// returns, and errorMessage carries whatever error text that call reports.
        /// </summary>
        public virtual int StockTransfer(BxDBConnectionParams session,
            BxPPSDataSets.BxPPSDataSet.StockTransferLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            string fromWarehouse,
            string supplier,
            string purchaseOrderLineExtCode,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage)
        {
            errorMessage = null;
            // A null table is replaced by a new empty one, so the search loop and the generator
            // below always have a table to read and append to.
            if (serialsBatches == null) serialsBatches = BxPPSDataSets.BxPPSDataSet.Me.NewIssueReceiptLineSerialBatchRequestDataTable();

            // The nested using blocks dispose the DI transaction first, then the read transaction,
            // then the DAL module.
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            {

                using (BxIADONETTransaction atx_read = StartADONETReadOnlyTransaction(dal, session))
                {

                    using (BxISBODITransaction tx = StartSBODITransaction(dal, session, false))
                    {


                        try
                        {

                            // The extension row must exist; otherwise the exception carries the
                            // filter text and is wrapped by the catch below as "Error in
                            // StockTransfer".
                            String filter = ClauseEQ(BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineExtension.CodeColumn, purchaseOrderLineExtCode);
                            BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineExtensionRow puOLineExt = dal.PurchaseOrderLineExtensionQuery(atx_read, filter, null);

                            if (puOLineExt == null)
                                throw new Exception(L.NoPurchaseOrderLineExtensionFoundForFilterFormat(filter));

                            // Collects distinct item codes in first-seen order, for example lines
                            // with items A, B, A give the list A, B, so the IN clause lists each
                            // code once.
                            List<string> materialCodes = new List<string>();
                            foreach (BxPPSDataSets.BxPPSDataSet.StockTransferLineRequestRow row in lines)
                            {
                                if (!materialCodes.Contains(row.ItemCodeTrans))
                                    materialCodes.Add(row.ItemCodeTrans);
                            }
                            filter = BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineMaterials.PurchaseOrderLineExtensionCodeColumn.ClauseEQ(purchaseOrderLineExtCode);
                            // With no request lines the list is empty and the filter keeps only
                            // the extension-code clause, because an IN clause with no values is
                            // never built.
                            if (materialCodes.Count > 0)
                                filter = filter + " AND " + BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineMaterials.MaterialCodeColumn.ClauseIN(materialCodes);

                            BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable puOLineMaterials = dal.PurchaseOrderLineMaterialsQuery(atx_read, filter, null);

                            foreach (BxPPSDataSets.BxPPSDataSet.StockTransferLineRequestRow lineRow in lines)
                            {
                                // Every request line must match a loaded material row by extension
                                // code and item code, or the whole call fails before anything is
                                // saved. Two lines for the same item add to the same row:
                                // quantities 3 and 2 raise QuantityTransfered by 5.
                                BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsRow puOLineMaterial = puOLineMaterials.FindRowByPuOLineExtCodeAndItemCode(purchaseOrderLineExtCode, lineRow.ItemCodeTrans);
                                if (puOLineMaterial == null)
                                    throw new Exception(L.NoPurchaseOrderLineMaterialFoundForFilterFormat(filter));
                                puOLineMaterial.QuantityTransfered += lineRow.QuantityTrans;

                                BxPPSDataSets.BxPPSDataSet.ItemsRow itemRow = ItemsGetByItemCode_InTX(atx_read, lineRow.ItemCodeTrans, true);

                                // Only batch- or serial-managed items need request rows. If any
                                // row in serialsBatches already points at this line's Code through
                                // StockTransferLineReqCodeTrans, the caller's rows are kept and
                                // nothing is generated.
                                if (itemRow.ManageBatchNumbersSBO || itemRow.ManageSerialNumbersSBO)
                                {
                                    bool found = false;
                                    foreach (BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow reqRow in serialsBatches)
                                    {
                                        if (reqRow.StockTransferLineReqCodeTrans == lineRow.Code)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        // Here the line code goes into the second of the two code
                                        // arguments and null into the first; the
                                        // issue-for-production call below does the reverse, and
                                        // each fills the matching link field of the generated
                                        // rows.
                                        GenerateSerialBatchQuantitiesForMaterialFromUserQuery_Outsourcing(
                                            atx_read
                                            , itemRow
                                            , serialsBatches
                                            , puOLineMaterial
                                            , lineRow.QuantityTrans
                                            , null
                                            , lineRow.Code
                                            , BxPPS_BLLModulesManager.Get(session).GetSequenceService()
                                            , fromWarehouse
                                        );
                                    }
                                }
                            }

                            // The material rows are written inside the DI transaction before the
                            // transfer is posted, so a rollback of tx also discards the added
                            // quantities.
                            tx.UpdateUserTable(puOLineMaterials);

                            int res = dal.StockTransfer(atx_read, tx, lines, serialsBatches, fromWarehouse, supplier, puOLineExt.PurchaseOrderDocNum, docDate, ref2, comments, journalMemo
                                 , throwExceptionOnError, out errorMessage, BxPPSDataSets.BxPPSDataSet.VVPDCTransactionTypeEnum.None);

                            // The DI transaction commits first, then the read transaction. A
                            // failure before either commit rolls back whichever is still open; a
                            // transfer that reports an error rolls back the material quantities.
                            if (errorMessage.IsEmpty()) tx.Commit(); else tx.Rollback();
                            // Reached only after tx has been committed or rolled back, so the read
                            // transaction is always closed last.
                            atx_read.Commit();

                            return res;
                        }
                        catch (Exception ex)
                        {
                            // The InTransaction checks skip a transaction that is already closed.
                            // For example, if tx has committed and atx_read.Commit throws, only
                            // atx_read is rolled back.
                            if (tx.InTransaction) tx.Rollback();
                            if (atx_read.InTransaction) atx_read.Rollback();
                            throw new Exception("Error in StockTransfer", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts a transfer directly against a purchase order document number with a caller-chosen
        /// transaction type. It does no material bookkeeping and no serial/batch generation. The DI
        /// transaction is committed whatever errorMessage holds, and an exception is rethrown with
        /// its own message wrapped around it.
        /// </summary>
        public virtual int StockTransfer(BxDBConnectionParams session,
            BxPPSDataSets.BxPPSDataSet.StockTransferLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable batches,
            string fromWarehouse,
            string supplier,
            int puODocNum,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            BxPPSDataSets.BxPPSDataSet.VVPDCTransactionTypeEnum pdcTransactionType)
        {
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            {

                using (BxIADONETTransaction atx_read = StartADONETReadOnlyTransaction(dal, session))
                {

                    using (BxISBODITransaction tx = StartSBODITransaction(dal, session, false))
                    {

                        try
                        {
                            int res = dal.StockTransfer(atx_read, tx, lines, batches, fromWarehouse, supplier, puODocNum, docDate, ref2, comments, journalMemo
                                , throwExceptionOnError, out errorMessage, pdcTransactionType);
                            tx.Commit();
                            atx_read.Commit();
                            return res;
                        }
                        catch (Exception ex)
                        {
                            if (tx.InTransaction) tx.Rollback();
                            if (atx_read.InTransaction) atx_read.Rollback();
                            throw new Exception(ex.Message, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload that passes null for both price lists. For standard-costed lines, the unit
        /// price can then come only from the bill-of-materials line price.
        /// </summary>
        public virtual int IssueForProduction(BxIADONETTransaction atx, BxISBODITransaction tx,
            BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            int prodOrderDocEntry,
            int puODocNum,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            DateTime postingDate,
            int documentNumberingSeries)
        {
            return IssueForProduction(atx, tx, lines, serialsBatches, prodOrderDocEntry, puODocNum, docDate, ref2, comments, journalMemo
                , throwExceptionOnError, out errorMessage, postingDate, documentNumberingSeries, null, null);
        }

        /// <summary>
        /// Builds one goods issue document whose lines are based on lines of the given production
        /// order, adds it through DI and returns the parsed new object key from the company. The
        /// caller owns both transactions and commits or rolls them back; errorMessage is the text
        /// returned by doc.Add.
        /// </summary>
        public virtual int IssueForProduction(BxIADONETTransaction atx, BxISBODITransaction tx,
            BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            int prodOrderDocEntry,
            int puODocNum,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            DateTime postingDate,
            int documentNumberingSeries,
            string buyPriceList,
            string makePriceList)
        {
            // Lines are priced explicitly only when the perpetual inventory state read through atx
            // is exactly "N"; any other value leaves the unit price to DI.
            bool costingMethodIsStandard = false;

            string perpetualInventory = DAL.GetPerpentualInventoryState(atx);

            BxPPSDataSets.BxPPSDataSet.ProductionOrdersRow prodOrderRow = null;
            // The production order is read through the DI transaction and only its first row is
            // used. If none is found, prodOrderRow stays null and the per-line distribution rule
            // and pricing steps are skipped.
            BxPPSDataSets.BxPPSDataSet.ProductionOrdersDataTable prodOrderTable = tx.QueryDataTable<BxPPSDataSets.BxPPSDataSet.ProductionOrdersDataTable>(
                BxPPSDataSets.BxPPSDataSet.Me.ProductionOrders.AbsoluteEntrySBOColumn.ClauseEQ(prodOrderDocEntry), null);

            if (prodOrderTable.Count > 0)
            {
                prodOrderRow = prodOrderTable[0];
            }

            if (perpetualInventory == "N")
            {
                costingMethodIsStandard = true;
            }

            DAL.DoDummyUpdateToAvoidConcurrencyProblemsForDI(tx);

            using (SBODIBOInventoryGenExit doc = new SBODIBOInventoryGenExit(((BxSBODITransaction)tx).Company))
            {
                // The document's current line is filled by the setters below. Document_Lines_Add
                // is called between request lines and never after the last. With three lines:
                // lastLine 1 ≠ 3 adds a line, 2 ≠ 3 adds a line, 3 = 3 adds none.
                int lastLine = 1;

                foreach (BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestRow lineRow in lines)
                {
                    // A zero or negative quantity on any line aborts the whole document before Add
                    // is called; the decimal quantity is converted to double for DI.
                    if (lineRow.QuantityTrans <= 0.0m) throw new Exception(L.QuantityMustBeGreaterThanZero);
                    doc.Document_Lines_BaseType = SBODIBODocuments.Document_Lines_BaseTypeEnum.PRODUCTION;

                    doc.Document_Lines_BaseEntry = prodOrderDocEntry;
                    doc.Document_Lines_BaseLine = lineRow.ProductionOrderDocLineTrans;
                    doc.Document_Lines_Quantity = lineRow.QuantityTrans.DecimalToDouble();

                    // Empty account or warehouse codes leave those fields unset on the line rather
                    // than assigning an empty value.
                    if (!lineRow.AccountCodeTrans.IsEmpty()) doc.Document_Lines_AccountCode = lineRow.AccountCodeTrans;
                    if (!lineRow.WarehouseTrans.IsEmpty()) doc.Document_Lines_WarehouseCode = lineRow.WarehouseTrans;

                    // Serial or batch numbers are attached to a line only when the table is
                    // non-null and has at least one row; the posting date is used only by this
                    // step.
                    if (serialsBatches != null && serialsBatches.Count > 0) DAL.AddSerialOrBatchNumbersToDocLine(lineRow, serialsBatches, doc, tx, false, postingDate);

                    if (prodOrderRow != null)
                    {
                        // The production order line is looked up by document entry and line
                        // number; a distribution rule on it is copied to the issue line only when
                        // non-empty.
                        string prodOrderLineFilter = BxPPSDataSets.BxPPSDataSet.Me.ProductionOrders_Lines.DocEntryColumn.ClauseEQ(prodOrderDocEntry) + " AND " +
                            BxPPSDataSets.BxPPSDataSet.Me.ProductionOrders_Lines.LineNumberSBOColumn.ClauseEQ(lineRow.ProductionOrderDocLineTrans);
                        BxPPSDataSets.BxPPSDataSet.ProductionOrders_LinesDataTable poLineTable = tx.QueryDataTable<BxPPSDataSets.BxPPSDataSet.ProductionOrders_LinesDataTable>(prodOrderLineFilter, null);
                        if (poLineTable.Count > 0)
                        {
                            if (!poLineTable[0].DistributionRuleSBO.IsEmpty())
                            {
                                doc.Document_Lines_DistibutionRule = poLineTable[0].DistributionRuleSBO;
                            }
                            // For standard costing the unit price is resolved in order. An item
                            // procured by Buy uses buyPriceList and one procured by Make uses
                            // makePriceList, each only when named. If that gives no price, the
                            // price of the bill-of-materials line whose component is this item and
                            // whose parent is the production order's item is used. Example: the
                            // buy list gives nothing and the BOM line price is 12.5, so the unit
                            // price is 12.5.
                            if (costingMethodIsStandard)
                            {
                                decimal lineGrossPrice; string lineGrossPriceCurrency;
                                lineGrossPrice = 0;

                                BxPPSDataSets.BxPPSDataSet.ItemsRow itemRow = ItemsGetByItemCode_InTX(tx, poLineTable[0].ItemNoSBO, false);

                                if (itemRow != null)
                                {
                                    if (itemRow.ProcurementMethodSBO == BxPPSDataSets.BxPPSDataSet.VVProcurementMethodEnum.Buy)
                                    {
                                        if (!buyPriceList.IsEmpty())
                                        {
                                            // The price-list lookups run on DBConnectionParams
                                            // rather than through tx or atx.
                                            BxPPSDataSets.BxPPSDataSet.PriceListRow buyPriceListRow = PriceListGetByName(DBConnectionParams, buyPriceList);
                                            ItemGetPriceAndCurrencyForPriceList(DBConnectionParams, poLineTable[0].ItemNoSBO, buyPriceListRow.PriceListNoSBO,
                                            out lineGrossPrice, out lineGrossPriceCurrency);
                                        }
                                    }
                                    else if (itemRow.ProcurementMethodSBO == BxPPSDataSets.BxPPSDataSet.VVProcurementMethodEnum.Make)
                                    {
                                        if (!makePriceList.IsEmpty())
                                        {
                                            BxPPSDataSets.BxPPSDataSet.PriceListRow makePriceListRow = PriceListGetByName(DBConnectionParams, makePriceList);
                                            ItemGetPriceAndCurrencyForPriceList(DBConnectionParams, poLineTable[0].ItemNoSBO, makePriceListRow.PriceListNoSBO,
                                            out lineGrossPrice, out lineGrossPriceCurrency);
                                        }

                                    }

                                }


                                if (lineGrossPrice.IsEmpty())
                                {
                                    string bomLineFilter = BxPPSDataSets.BxPPSDataSet.Me.ProductTrees_Lines.CodeColumn.ClauseEQ(poLineTable[0].ItemNoSBO) + " AND " +
                                        BxPPSDataSets.BxPPSDataSet.Me.ProductTrees_Lines.FatherColumn.ClauseEQ(prodOrderRow.ItemNoSBO);
                                    BxPPSDataSets.BxPPSDataSet.ProductTrees_LinesDataTable bomLineTable = tx.QueryDataTable<BxPPSDataSets.BxPPSDataSet.ProductTrees_LinesDataTable>(bomLineFilter, null);
                                    if (bomLineTable.Count > 0)
                                    {
                                        lineGrossPrice = bomLineTable[0].PriceSBO;
                                    }
                                }

                                // The unit price is set only when a price was found; otherwise the
                                // line keeps whatever price DI assigns.
                                if (!lineGrossPrice.IsEmpty())
                                {
                                    doc.Document_Lines_UnitPrice = (double)lineGrossPrice;
                                }
                            }
                        }

                    }

                    if (lastLine != lines.Count) doc.Document_Lines_Add();
                    lastLine++;
                }

                // A series of zero or less leaves the document on its default numbering series.
                if (documentNumberingSeries > 0) doc.Series = documentNumberingSeries;
                doc.DocDate = docDate;
                // Null reference, comments or memo leave those fields unset, while an empty string
                // is still assigned.
                if (ref2 != null) doc.Reference2 = ref2;
                if (comments != null) doc.Comments = comments;
                if (journalMemo != null) doc.JournalMemo = journalMemo;

                // The purchase order document number is written to the goods issue's outsourcing
                // user field only when it is not empty, so a zero from the non-outsourcing path
                // leaves the field unset.
                if (!puODocNum.IsEmpty()) doc.Document_SetUserFieldValue(BxPPSDataSets.BxPPSDataSet.Me.GoodsIssue.OutsourcingPuODocNumberColumn.DBColumnName(), puODocNum);

                errorMessage = doc.Add(throwExceptionOnError);
                return ((BxSBODITransaction)tx).Company.GetNewObjectKey().IntParse();
            }
        }

        /// <summary>
        /// Overload that uses the current time from the transaction's connection parameters as the
        /// posting date, which affects only serial/batch assignment.
        /// </summary>
        public virtual int IssueForProduction(BxIADONETTransaction atx, BxISBODITransaction tx,
            BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            int prodOrderDocEntry,
            int puODocNum,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            int documentNumberingSeries)
        {
            return IssueForProduction(atx, tx, lines, serialsBatches, prodOrderDocEntry, puODocNum, docDate, ref2, comments, journalMemo
                , throwExceptionOnError, out errorMessage, tx.DBConnectionParams.GetDateTimeNow(), documentNumberingSeries);
        }


        #region Issue for Production - Outsourcing
        /// <summary>
        /// Overload without a purchase order line extension code. It passes null, so the
        /// outsourcing block below is skipped, no serial/batch rows are generated and puODocNum
        /// stays 0.
        /// </summary>
        public virtual int IssueForProduction(BxDBConnectionParams session,
            BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            int prodOrderDocEntry,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            string fromWarehouse)
        {
            return IssueForProduction(session, lines, serialsBatches, prodOrderDocEntry, docDate, null, ref2, comments, journalMemo
            , throwExceptionOnError, out errorMessage, fromWarehouse);
        }

        /// <summary>
        /// Issues materials for an outsourced production order. For each request line it finds the
        /// single purchase order line material row for the production order material line, adds the
        /// issued quantity to QuantityDelivered and generates serial/batch requests where needed.
        /// It then saves the changed rows and posts the issue through the transaction-level
        /// overload, using the numbering series read from tx.
        /// </summary>
        public virtual int IssueForProduction(BxDBConnectionParams session,
            BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestDataTable lines,
            BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            int prodOrderDocEntry,
            DateTime docDate,
            string purchaseOrderLineExtCode,
            string ref2,
            string comments,
            string journalMemo,
            Boolean throwExceptionOnError,
            out String errorMessage,
            string fromWarehouse)
        {
            errorMessage = null;
            if (serialsBatches == null) serialsBatches = BxPPSDataSets.BxPPSDataSet.Me.NewIssueReceiptLineSerialBatchRequestDataTable();

            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            {

                using (BxIADONETTransaction atx_read = StartADONETReadOnlyTransaction(dal, session))
                {

                    using (BxISBODITransaction tx = StartSBODITransaction(dal, session, false))
                    {

                        try
                        {
                            int puODocNum = 0;
                            // The production order's AbsoluteEntrySBO from this row, not the
                            // prodOrderDocEntry argument, is what the issue document is based on.
                            BxPPSDataSets.DataObjects.BxPPSDataObjectSet.ProductionOrdersObjectRow prodOrderRow =
                                dal.ProdOrderQuery(atx_read, ClauseEQ(BxPPSDataSets.BxPPSDataSet.Me.ProductionOrders.AbsoluteEntrySBOColumn, prodOrderDocEntry), null);

                            List<BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable> purchOrderLineMaterialRows = new List<BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable>();

                            foreach (BxPPSDataSets.BxPPSDataSet.IssueForProductionLineRequestRow lineRow in lines)
                            {
                                // The filter pairs the extension code with the request line's
                                // production order material line ID, and exactly one material row
                                // must match: none or more than one aborts the whole call.
                                if (!purchaseOrderLineExtCode.IsEmpty())
                                {
                                    string filter = BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineMaterials.PurchaseOrderLineExtensionCodeColumn.ClauseEQ(purchaseOrderLineExtCode) +
                                        " AND " + BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineMaterials.ProductionOrderMaterialLineIDColumn.ClauseEQ(lineRow.ProductionOrderMaterialLineIDTrans);
                                    BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable puOLineMaterials = dal.PurchaseOrderLineMaterialsQuery(atx_read, filter, null);

                                    if (puOLineMaterials.Count > 1)
                                        throw new Exception(L.MoreThanOnePurchaseOrderLineMaterialFoundForFilterFormat(filter));

                                    if (puOLineMaterials.Count == 0)
                                        throw new Exception(L.NoPurchaseOrderLineMaterialFoundForFilterFormat(filter));

                                    // Delivered quantity is accumulated here and persisted before
                                    // the issue is posted, inside the same DI transaction. A material
                                    // row already read for an earlier line is counted on that copy.
                                    BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable earlier = purchOrderLineMaterialRows.Find(dt => dt[0].Code == puOLineMaterials[0].Code);
                                    // Example: two request lines for the same material line with
                                    // quantities 4 and 6. The first stores its table and adds 4,
                                    // the second finds that table and adds 6, so the row is saved
                                    // once with QuantityDelivered increased by 10.
                                    if (earlier == null) purchOrderLineMaterialRows.Add(puOLineMaterials); else puOLineMaterials = earlier;
                                    puOLineMaterials[0].QuantityDelivered += lineRow.QuantityTrans;

                                    // The extension row is read again for every line; each read
                                    // uses the same code, so puODocNum ends up as that extension's
                                    // purchase order document number.
                                    filter = BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrderLineExtension.CodeColumn.ClauseEQ(purchaseOrderLineExtCode);
                                    BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineExtensionRow puOLineExt = dal.PurchaseOrderLineExtensionQuery(atx_read, filter, null);

                                    puODocNum = puOLineExt.PurchaseOrderDocNum;
                                    // The item checked for batch or serial management is the
                                    // material row's MaterialCode, not an item code on the request
                                    // line.
                                    BxPPSDataSets.BxPPSDataSet.ItemsRow itemRow = ItemsGetByItemCode_InTX(atx_read, puOLineMaterials[0].MaterialCode, true);

                                    if (itemRow.ManageBatchNumbersSBO || itemRow.ManageSerialNumbersSBO)
                                    {
                                        bool found = false;
                                        // Existing request rows are matched on
                                        // IssueForProductionLineReqCodeTrans; any match keeps the
                                        // caller's rows for this line.
                                        foreach (BxPPSDataSets.BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow reqRow in serialsBatches)
                                        {
                                            if (reqRow.IssueForProductionLineReqCodeTrans == lineRow.Code)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            GenerateSerialBatchQuantitiesForMaterialFromUserQuery_Outsourcing(
                                                atx_read
                                                , itemRow
                                                , serialsBatches
                                                , puOLineMaterials[0]
                                                , lineRow.QuantityTrans
                                                , lineRow.Code
                                                , null
                                                , BxPPS_BLLModulesManager.Get(session).GetSequenceService()
                                                , fromWarehouse
                                            );
                                        }
                                    }
                                }
                            }

                            // Each distinct material table is saved once, inside the DI
                            // transaction and before the issue is posted.
                            foreach (BxPPSDataSets.BxPPSDataSet.PurchaseOrderLineMaterialsDataTable dt in purchOrderLineMaterialRows)
                            {
                                tx.UpdateUserTable(dt);
                            }

                            // The read transaction is passed as atx, so the perpetual inventory
                            // state is read through it, and the posting date used is the current
                            // time from tx.
                            int res = IssueForProduction(atx_read, tx, lines, serialsBatches, prodOrderRow.AbsoluteEntrySBO, puODocNum, docDate, ref2, comments, journalMemo
                                , throwExceptionOnError, out errorMessage, GetDocumentNumberingSeries_IssueForProduction(tx));
                            // An issue that reports an error keeps no delivered quantities.
                            if (errorMessage.IsEmpty()) tx.Commit(); else tx.Rollback();
                            atx_read.Commit();
                            return res;
                        }
                        catch (Exception ex)
                        {
                            if (tx.InTransaction) tx.Rollback();
                            if (atx_read.InTransaction) atx_read.Rollback();
                            throw new Exception("Error in IssueForProduction", ex);
                        }
                    }
                }
            }
        }
        #endregion
        #region Goods Receipt PO
        /// <summary>
        /// Creates a goods receipt for one item of a purchase order and copies the order's text
        /// lines onto it. The receipt is tagged with a new sequence number, its document entry is
        /// looked up by that number, and the text lines are created against it before tx commits.
        /// Any failure rolls back tx in the inner catch and atx_read in the outer catch, so an
        /// error is wrapped twice with the same message.
        /// </summary>
        public virtual void GoodsReceiptPOCreate(BxDBConnectionParams session,
            string supplierCode,
            int puOrderDocEntry,
            string itemCode,
            double quantity,
            DateTime docDate,
            string ref2,
            string comments,
            string journalMemo,
            string vendorRefNo,
            Boolean throwExceptionOnError,
            out String errorMessage
            )
        {
            errorMessage = null;
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            {

                using (BxIADONETTransaction atx_read = StartADONETReadOnlyTransaction(dal, session))
                {

                    try
                    {
                        using (BxISBODITransaction tx = StartSBODITransaction(dal, session, false))
                        {

                            try
                            {
                                String filter = ClauseEQ(BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrders_TextLines.DocEntryColumn, puOrderDocEntry);

                                // Text lines are read before anything is created, through the read
                                // transaction, so they come from the purchase order as it stood at
                                // the start of the call.
                                BxPPSDataSets.BxPPSDataSet.PurchaseOrders_TextLinesDataTable puOrderTextLines =
                                    atx_read.QueryDataTable<BxPPSDataSets.BxPPSDataSet.PurchaseOrders_TextLinesDataTable>(filter, null);

                                filter = ClauseEQ(BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrders_Lines.DocEntrySBOColumn, puOrderDocEntry) + " AND " +
                                ClauseEQ(BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrders_Lines.ItemCodeSBOColumn, itemCode);

                                string orderBy = BxPPSDataSets.BxPPSDataSet.Me.PurchaseOrders_Lines.LineNumSBOColumn.QDBColumnName();
                                BxPPSDataSets.BxPPSDataSet.PurchaseOrders_LinesDataTable puOrderLines =
                                    atx_read.QueryDataTable<BxPPSDataSets.BxPPSDataSet.PurchaseOrders_LinesDataTable>(filter, orderBy, 1);

                                if (puOrderLines == null || puOrderLines.Count == 0)
                                {
                                    throw new Exception("No purchase order line found for doc entry " + puOrderDocEntry + " and item " + itemCode);
                                }

                                // This sequence number links the receipt created next to the
                                // lookup that finds its document entry; -1 from that lookup means
                                // no receipt carries it.
                                string bxID = GetNextSequenceNumber(session).ToString();

                                dal.GoodsReceiptPOCreate(tx, supplierCode, puOrderDocEntry, puOrderLines[0].LineNumSBO, itemCode, quantity, bxID, docDate, ref2, comments, journalMemo, vendorRefNo
                                    , throwExceptionOnError, ref errorMessage);

                                int goodsReceiptDocEntryBxID = dal.GoodsReceiptPOGetDocEntryForBxID(tx, bxID);
                                if (goodsReceiptDocEntryBxID == -1) throw new Exception("Cannot get DocEntry for GoodsReceiptPO, BXID=" + bxID);

                                GoodsReceiptPOTextLinesCreate(tx, goodsReceiptDocEntryBxID, puOrderDocEntry, puOrderTextLines);

                                tx.Commit();
                            }
                            catch (Exception ex)
                            {
                                // Runs for any failure inside the DI block, including failures of
                                // the text-line creation, so a receipt whose text lines fail is
                                // not kept.
                                tx.Rollback();
                                throw new Exception(ex.Message, ex);
                            }
                        }
                        atx_read.Commit();
                    }
                    catch (Exception ex)
                    {
                        atx_read.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }
        }
        #endregion
        #region production order
        /// <summary>
        /// Saves one production order line's completed and rejected quantities. It uses a writable
        /// ADO.NET transaction rather than the read-only one, commits on success, and rolls back
        /// and rethrows with the same message on failure.
        /// </summary>
        public virtual void ProdOrderLineUpdateCompletedAndRejectedQuantities(BxDBConnectionParams session,
            BxPPSDataSets.BxPPSDataSet.ProductionOrders_LinesRow poLine)
        {

            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            {

                using (BxIADONETTransaction atx = StartADONETTransaction(dal, session))
                {

                    try
                    {
                        dal.ProdOrderLineRowUpdateCompletedAndRejectedQuantities(atx, poLine);
                        atx.Commit();
                    }
                    catch (Exception ex)
                    {
                        atx.Rollback();
                        throw new Exception(ex.Message, ex);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Creates one text line on the goods receipt for each row of the purchase order's text
        /// lines, numbered from 0 in table order. It uses its own DAL module but writes through the
        /// caller's DI transaction, so the lines are committed or rolled back with the receipt. An
        /// empty table creates nothing.
        /// </summary>
        protected virtual void GoodsReceiptPOTextLinesCreate(BxISBODITransaction sboTx, int goodsReceiptDocEntry, int puOrderDocEntry, BxPPSDataSets.BxPPSDataSet.PurchaseOrders_TextLinesDataTable puOrderTextLines)
        {
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(sboTx.DBConnectionParams).GetDALModule())
            {
                int lineNum = 0;
                foreach (BxPPSDataSets.BxPPSDataSet.PurchaseOrders_TextLinesRow textRow in puOrderTextLines)
                {
                    dal.GoodsReceiptPOTextLineCreate(sboTx, goodsReceiptDocEntry, lineNum, textRow.LineTextSBO);
                    lineNum++;
                }
            }
        }

    }
}
